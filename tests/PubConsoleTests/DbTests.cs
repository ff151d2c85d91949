using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using PubConsole;
using StandIns;
using Xunit;

namespace PubConsoleTests
{
    public class DbTests : IDisposable
    {
        readonly SqlStandIn _sql = new SqlStandIn();
        readonly DBHelper _helper = new DBHelper();

        public DbTests()
        {
            _helper.ConnectString = _sql.ConnectionString("pubdb");
            _helper.ExecuteSql("create table t_test_item(item_no varchar(20) primary key, qty numeric(16,4))");
            for (int i = 1; i <= 5; i++)
                _helper.ExecuteSql("insert into t_test_item(item_no, qty) values(@no, @qty)", new SqlParameter("@no", "I" + i), new SqlParameter("@qty", i));
        }

        public void Dispose()
        {
            _sql.Dispose();
        }

        [Fact]
        public void Paging_GivesThePageTheTotalAndTheSums()
        {
            var sums = new Dictionary<string, decimal> { { "qty", 0 }, { "big:sum(case when qty > 3 then qty else 0 end)", 0 } };
            int total;
            DataTable dt = _helper.GetPagingDataTable("select item_no, qty from t_test_item where qty >= @min", new[] { new SqlParameter("@min", 1) }, "item_no", 2, 2, sums, out total);
            Assert.Equal(5, total);
            Assert.Equal(new[] { "I3", "I4" }, new[] { dt.Rows[0]["item_no"].ToString(), dt.Rows[1]["item_no"].ToString() });
            Assert.Equal(15m, sums["qty"]);
            Assert.Equal(9m, sums["big"]);

            DataTable all = _helper.GetAllDataTable("select item_no, qty from t_test_item", null, null, "item_no desc", null, "0", out total);
            Assert.Equal(5, total);
            Assert.Equal("I5", all.Rows[0]["item_no"].ToString());
        }

        [Fact]
        public void Transactions_CommitAndRollBack()
        {
            SqlTransaction tran = _helper.BeginSQLTrans();
            _helper.ExecuteSql("update t_test_item set qty = 10 where item_no = 'I1'", tran);
            tran.Commit();
            Assert.Equal(10m, Convert.ToDecimal(_helper.GetSingle("select qty from t_test_item where item_no = 'I1'")));

            var list = new List<string> { "update t_test_item set qty = 20 where item_no = 'I2'", "insert into t_test_item(item_no, qty) values('I1', 1)" };
            Assert.ThrowsAny<Exception>(() => _helper.ExecuteSqlTran(list));
            Assert.Equal(2m, Convert.ToDecimal(_helper.GetSingle("select qty from t_test_item where item_no = 'I2'")));

            Assert.True(_helper.TabExists("t_test_item"));
            Assert.True(_helper.ColumnExists("t_test_item", "qty"));
            Assert.False(_helper.ColumnExists("t_test_item", "nothing"));
        }

        [Fact]
        public void GConn_FollowsIsConnectServer()
        {
            SpContext ctx = SpContext.GetMcContext();
            GParm old = ctx.SParam;
            try
            {
                ctx.SParam = new GParm { dbHelper = _helper, IsConnectServer = true };
                Assert.True(new GConn().IsConnectServer);
                ctx.SParam.IsConnectServer = false;
                GConn offline = new GConn();
                Assert.False(offline.IsConnectServer);
                Assert.NotNull(offline.LocalDal);
            }
            finally
            {
                ctx.SParam = old;
            }
        }
    }
}
