/*
 * Runs the nightly recommendation jobs through stored procedures, guarded by settings in
 * t_sys_system. DaySum stops when use_Pub_RecoIF is off. It runs only when reco_daysum_flag reads
 * '0'. It sets that flag to '1' while the procedures run and resets it to '0' afterwards.
 */
using JALVINO.SH.Service.Utils;
using EVMETOR.Core.Data;
using System;
using System.Data;

namespace JALVINO.SH.Service.Business.Trans
{
    public class RecoDaySumHandler : BaseTransHandler
    {
        public RecoDaySumHandler() : base("") { }

        /// <summary>
        /// Each argument selects one procedure: a blank value is treated as "1", "1" runs it, and
        /// any other value skips it.
        /// </summary>
        public void DaySum(string itemDaySum = "1",string vipDaySum = "1")
        {
            itemDaySum = String.IsNullOrWhiteSpace(itemDaySum) ? "1" : itemDaySum;
            vipDaySum = String.IsNullOrWhiteSpace(vipDaySum) ? "1" : vipDaySum;
            try
            {
                //当前分店未开启千人千面功能
                if (_dbHelper.ExecuteQueryAsSingle("SELECT ISNULL(sys_var_value,'0') FROM t_sys_system where sys_var_id = 'use_Pub_RecoIF'", CommandType.Text).TryStr("0").Equals("0"))
                {
                    ReportProgress("千人千面推荐功能未启用，推荐商品AI运算已停止运行");
                    return;
                }

                string configKeyStr = "SELECT ISNULL(sys_var_value,'0') FROM t_sys_system where sys_var_id = 'reco_daysum_flag' ";
                // The job proceeds only when the flag reads '0', so a run that finds it at '1'
                // does nothing.
                if (_dbHelper.ExecuteQueryAsSingle(configKeyStr, CommandType.Text).TryStr("0").Equals("0"))
                {
                    ReportProgress("推荐商品AI运算开始");
                    // Creates the flag row on first use, or else sets it to '1'.
                    _dbHelper.ExecuteNonQuery(@"IF NOT EXISTS(SELECT 1 FROM t_sys_system WHERE sys_var_id='reco_daysum_flag')
                        BEGIN
	                        INSERT INTO t_sys_system(sys_var_id ,sys_var_name ,sys_var_value ,sys_var_desc ) VALUES  ('reco_daysum_flag' ,'reco_daysum_flag' ,'1' ,'正在进行推荐商品日结')
                        END 
                        ELSE
                        BEGIN
                            UPDATE t_sys_system SET sys_var_value='1' WHERE sys_var_id='reco_daysum_flag'
                        END");

                    // Raised before the procedures, which can run far longer than an ordinary
                    // query.
                    _dbHelper.CommandTimeout = 10800;

                    try
                    {

                    if (itemDaySum.Equals("1"))
                    {
                        _dbHelper.ExecuteNonQuery("pr_gen_item_like", CommandType.StoredProcedure);
                    }
                    if (vipDaySum.Equals("1"))
                    {
                        _dbHelper.ExecuteNonQuery("pr_gen_vip_buy_his", CommandType.StoredProcedure);
                    }
                    
                    }
                    finally
                    {
                        _dbHelper.ExecuteNonQuery("update t_sys_system SET sys_var_value = '0' where sys_var_id = 'reco_daysum_flag'", CommandType.Text);
                    }
                    ReportProgress("推荐商品AI运算结束");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("上传支付方式汇总数据异常:" + ex.Message);
            }
        }
    }
}
