using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using MireTro;
using Xunit;

public class MireTroTests
{
    private static SqliteHelper NewDb()
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".db");
        var helper = new SqliteHelper { ConnectString = "Data Source=" + path, LocalDbPath = path };
        helper.ExecuteSql("create table t_cfg(k varchar(20) primary key, v varchar(50))");
        return helper;
    }

    private static SqlLiteTranParm Insert(string k, string v)
    {
        return new SqlLiteTranParm
        {
            CommandText = "insert into t_cfg(k, v) values(@k, @v)",
            SqlParam = new List<SQLiteParameter> { new SQLiteParameter("@k", k), new SQLiteParameter("@v", v) }
        };
    }

    [Fact]
    public void BatchWritesInOneTransactionAndReadsBack()
    {
        var db = NewDb();
        db.ExecuteSql(new List<SqlLiteTranParm> { Insert("shop_id", "1001"), Insert("db_name", "pos") });

        var table = db.GetData("select k, v from t_cfg order by k");
        Assert.Equal(2, table.Rows.Count);
        Assert.Equal("pos", table.Rows[0]["v"]);
        Assert.Equal("1001", db.GetSingle("select v from t_cfg where k = @k", new[] { new SQLiteParameter("@k", "shop_id") }));
    }

    [Fact]
    public void FailingStatementRollsBackTheWholeBatch()
    {
        var db = NewDb();
        Assert.Throws<SQLiteException>(() => db.ExecuteSql(new List<SqlLiteTranParm> { Insert("a", "1"), Insert("a", "2") }));
        Assert.Equal(0L, db.GetSingle("select count(*) from t_cfg"));
    }
}
