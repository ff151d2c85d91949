using System;
using System.IO;
using PubConsole;
using Xunit;

namespace PubConsoleTests
{
    public class LocalDbTests
    {
        [Fact]
        public void Offline_GConn_CreatesTheLocalCache()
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
                conn.LocalDal.AlterPubDb("hbposv10");
                Assert.Equal(1L, Convert.ToInt64(ctx.sqlliteHelper.GetSingle("select count(*) from sqlite_master where type='table' and name='t_pub_plan_master'")));
                Assert.Equal(1L, Convert.ToInt64(ctx.sqlliteHelper.GetSingle("select count(*) from sqlite_master where type='table' and name='t_sys_system'")));
            }
            finally
            {
                ctx.SParam = oldParm;
                ctx.sqlliteHelper = oldHelper;
            }
        }
    }
}
