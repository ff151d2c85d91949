using System;
using System.IO;
using JALVINO.NorraNix;
using JALVINO.NorraNix.Models;
using StandIns;
using Xunit;

public class NorraNixDbTests
{
    static string Database(SqlStandIn sql)
    {
        string cs = sql.ConnectionString("bo");
        SqlStandIn.RunScript(cs, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", "003_schema.sql"));
        return cs;
    }

    [Fact]
    public void RulesLoadFromTheDatabase()
    {
        using (var sql = new SqlStandIn())
        {
            string cs = Database(sql);
            SqlStandIn.Exec(cs, "insert into t_sys_system(sys_var_id, sys_var_value) values(@p0, @p1)", "POS_CONSUME_TYPE", " 1 ");
            SqlStandIn.Exec(cs, "insert into t_sys_system(sys_var_id, sys_var_value) values(@p0, @p1)", "gl_itm_cls_nolen", "2");
            SqlStandIn.Exec(cs, "insert into t_sys_system(sys_var_id, sys_var_value) values(@p0, @p1)", "pos_vip_weekn_double", "1/星期三");
            SqlStandIn.Exec(cs, "insert into t_rm_vip_set(vip_item_cls, vip_amt) values(@p0, @p1)", "01", 10m);
            // One time slot running now, one whose day is over.
            SqlStandIn.Exec(cs, "insert into t_pc_price_flow_master values(@p0, 'JF', '0001,0002', '1111111', @p1, @p2, '0', '1', @p3)", "JF1", DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1), DateTime.Today);
            SqlStandIn.Exec(cs, "insert into t_pc_price_flow_detail values(@p0, @p1, @p2, '00:00:00', '23:59:59')", "JF1", "ALL", 2m);
            SqlStandIn.Exec(cs, "insert into t_pc_price_flow_master values(@p0, 'JF', '0001', '1111111', @p1, @p2, '0', '1', @p3)", "JF2", DateTime.Today.AddDays(-9), DateTime.Today.AddDays(-2), DateTime.Today);
            SqlStandIn.Exec(cs, "insert into t_pc_price_flow_detail values(@p0, @p1, @p2, '00:00:00', '23:59:59')", "JF2", "01", 5m);
            GAccParam.InitFlag = false;

            Assert.True(new VipAcc().InitAccParam(cs));

            Assert.True(GAccParam.InitFlag);
            Assert.Equal("1", GAccParam.ls_consume_type);
            Assert.Equal(2, GAccParam.li_clslen);
            Assert.Equal("1/星期三", GAccParam.pos_vip_weekn_double);
            Assert.Equal("", GAccParam.ls_tj);
            var set = Assert.Single(GAccParam.listVipSet);
            Assert.Equal("01", set.vip_item_cls);
            Assert.Equal(10m, set.vip_amt);
            var slot = Assert.Single(GAccParam.listPriceFlow);
            Assert.Equal("ALL", slot.item_no);
            Assert.Equal(2m, slot.num1);
            Assert.Equal("0001,0002", slot.branchlist);
        }
    }

    [Fact]
    public void NoClassRatesLeavesTheRulesUnloaded()
    {
        using (var sql = new SqlStandIn())
        {
            string cs = Database(sql);
            GAccParam.InitFlag = false;
            Assert.False(new VipAcc().InitAccParam(cs));
            Assert.False(GAccParam.InitFlag);
        }
    }
}
