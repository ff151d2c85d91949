using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using PubConsole;
using Xunit;

namespace PubConsoleTests
{
    [Collection("SpContext")]
    public class LocalDbTests
    {
        [Fact]
        public void Offline_GConn_CreatesTheLocalCache()
        {
            WithLocalDb((conn, db) =>
            {
                conn.LocalDal.AlterPubDb("hbposv10");
                Assert.Equal(1L, Convert.ToInt64(db.GetSingle("select count(*) from sqlite_master where type='table' and name='t_pub_plan_master'")));
                Assert.Equal(1L, Convert.ToInt64(db.GetSingle("select count(*) from sqlite_master where type='table' and name='t_sys_system'")));
            });
        }

        /// <summary>Runs the body on a new local cache (PubIData.db) as the offline POS uses it.</summary>
        static void WithLocalDb(Action<GConn, SqliteHelper> body)
        {
            string dir = Path.Combine(Path.GetTempPath(), "pubconsole-local-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "PubIData.db");
            SpContext ctx = SpContext.GetMcContext();
            GParm oldParm = ctx.SParam;
            SqliteHelper oldHelper = ctx.sqlliteHelper;
            try
            {
                ctx.sqlliteHelper = new SqliteHelper { ConnectString = string.Format("Data Source={0};Emulator=True;Encoding=UTF8;", file), LocalDbPath = file };
                ctx.SParam = new GParm { dbHelper = new DBHelper(), IsConnectServer = false, ProductId = "hbposv10" };
                GConn conn = new GConn();
                conn.LocalDal.CreatePubDb();
                body(conn, ctx.sqlliteHelper);
            }
            finally
            {
                ctx.SParam = oldParm;
                ctx.sqlliteHelper = oldHelper;
            }
        }

        [Fact]
        public void Offline_SpecialPrice_NonMemberGetsThePlansForAllAndWithoutVipType()
        {
            WithLocalDb((conn, db) =>
            {
                foreach (string[] p in new[] { new[] { "PS01", "ALL", "I1" }, new[] { "PS02", "", "I2" } })
                {
                    db.ExecuteSql(string.Format("insert into t_pub_plan_master(plan_no, begin_date, end_date, week, vip_type, approve_flag, rule_no, range_flag, is_time, pub_flag, confirm_date) " +
                        "values('{0}', date('now', 'localtime', '-1 day'), date('now', 'localtime', '+30 days'), '1111111', '{1}', '1', 'PS', 'I', '0', '1', datetime('now', 'localtime'))", p[0], p[1]));
                    db.ExecuteSql(string.Format("insert into t_pub_plan_detail_b(plan_no, row_id, range_flag, item_no, value) values('{0}', 1, 'I', '{1}', 8)", p[0], p[2]));
                }
                Assert.Equal(8m, Convert.ToDecimal(conn.LocalDal.GetPSPrice("000", "I1", "10:00:00").Rows[0]["spec_price"]));
                Assert.Equal("PS02", conn.LocalDal.GetPSPrice("000", "I2", "10:00:00").Rows[0]["plan_no"]);
                Assert.Equal(2, conn.LocalDal.GetPSPrice2("000", "", "10:00:00", "", new System.Collections.Generic.List<t_rm_saleflow> { new t_rm_saleflow { item_no = "I1" }, new t_rm_saleflow { item_no = "I2" } }).Rows.Count);
            });
        }

        [Fact]
        public void Offline_WideningTheVipTypeKeepsThePlansOtherColumns()
        {
            WithLocalDb((conn, db) =>
            {
                // a cache from before vip_type was widened, with the plan columns added later
                string create = db.GetSingle("select sql from sqlite_master where type = 'table' and name = 't_pub_plan_master'").ToString();
                db.ExecuteSql("drop table t_pub_plan_master");
                db.ExecuteSql(create.Replace("vip_type varchar(255)", "vip_type varchar(6)"));
                db.ExecuteSql("insert into t_pub_plan_master(plan_no, vip_type, pub_flag, vipnew_flag, vipnew_inqty, mutex_plan, no_paywaylist) values('P1', 'ALL', '1', '1', 3, 'P2', '01')");
                conn.LocalDal.CreatePubDb();
                Assert.Equal("VARCHAR(255)", conn.LocalDal.GetColumnType("t_pub_plan_master", "vip_type"));
                DataRow row = db.GetData("select vipnew_flag, vipnew_inqty, mutex_plan, no_paywaylist from t_pub_plan_master where plan_no = 'P1'").Rows[0];
                Assert.Equal("1", row["vipnew_flag"].ToString());
                Assert.Equal(3m, Convert.ToDecimal(row["vipnew_inqty"]));
                Assert.Equal("P2", row["mutex_plan"].ToString());
                Assert.Equal("01", row["no_paywaylist"].ToString());
            });
        }

        [Fact]
        public void Offline_GetReader_ReadsTheRows()
        {
            WithLocalDb((conn, db) =>
            {
                db.ExecuteSql("insert into t_sys_system(sys_var_id, sys_var_name, sys_var_value) values('a', 'A', 'x')");
                using (SQLiteDataReader rd = db.GetReader("select sys_var_value from t_sys_system where sys_var_id = @id", new SQLiteParameter("@id", "a")))
                {
                    Assert.True(rd.Read());
                    Assert.Equal("x", rd.GetString(0));
                }
            });
        }
    }
}
