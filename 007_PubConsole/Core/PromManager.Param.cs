using System;
using Newtonsoft.Json;

namespace PubConsole
{
    /// <summary>
    /// 促销计算参数与相关业务参数 (Init 联网时从服务端系统参数读取; 门店未设时取总部的)
    /// </summary>
    public partial class PromManager
    {
        /// <summary>
        /// 初始化计算相关参数: 取的是 POS 端下载到本地的那些促销参数 (SqliteDal.DownLoadSystem)
        /// </summary>
        private void InitCalculateParam(SpContext spCont)
        {
            GParm parm = spCont.SParam;
            parm.IsSpePriceJoinFull = GetCalculteParam(spCont, "pos_cx_ma_sepcitem", "0") == "1";
            parm.IsSpePriceJoinFullex = GetCalculteParam(spCont, "pos_cx_ma_sepcitemex", "0") == "1";
            parm.IsNotPosCxMaMultiple = GetCalculteParam(spCont, "pos_cx_ma_NoMultiple", "0") == "1";
            parm.PosOnePromotionForFgMg = GetCalculteParam(spCont, "pos_one_fgmg", "0") == "1";
            parm.Pos_cx_num_modify = GetCalculteParam(spCont, "pos_cx_num_modify", "0") == "1";
            parm.gift_num = SISString.TryDec(GetCalculteParam(spCont, "gift_num", "1"), 1);
            parm.PosReturnTj = GetCalculteParam(spCont, "pos_return_tj", "0") == "1";
            parm.SalesPromotionHint = GetCalculteParam(spCont, "pos_sp_hint", "0") == "1";
            parm.IsNotPosCxMaMultiplePlan = GetCalculteParam(spCont, "pub_NoMultiplePlan", "0") == "1";
            parm.IsItemQtyCtrol = GetCalculteParam(spCont, "pub_prom_IsItemQtyCtrol", "0") == "1";
            parm.IsRecordPosIoParam = GetCalculteParam(spCont, "pos_io_param", "0") == "1";
            parm.IPosLogDays = SISString.TryInt(GetCalculteParam(spCont, "pos_log_days", "-1"), -1);
            parm.IsPsNoPu = GetCalculteParam(spCont, "pos_ps_nopu", "0") == "1";
            parm.IsUnenDisNodis = GetCalculteParam(spCont, "unen_dis_nodis", "0") == "1";
            parm.IsAutoSelForOne = GetCalculteParam(spCont, "pos_autoSelForOne", "0") == "1";
            parm.SynLoadLocalProm = GetCalculteParam(spCont, "pub_synloadlocalprom", "0") == "1";
            parm.PosNoChangeitem = GetCalculteParam(spCont, "pos_no_changeitem", "0") == "1";
            parm.PosPlanAutoSelALL = GetCalculteParam(spCont, "pos_plan_auto_selaLL", "0") == "1";
            parm.PosLimitSpec = GetCalculteParam(spCont, "pos_limit_spec", "0") == "1";
            parm.IsFRMultiplePlan = GetCalculteParam(spCont, "pub_fr_nomultiplan", "0") == "1";
            parm.IsSpecPriceNotJoinPE = GetCalculteParam(spCont, "pos_pe_nospecitem", "0") == "1";
            InitYunParam(spCont);
            try
            {
                LogWriter.WriteLog("记录计算促销参数：" + JsonConvert.SerializeObject(new
                {
                    parm.IsSpePriceJoinFull,
                    parm.IsSpePriceJoinFullex,
                    parm.IsNotPosCxMaMultiple,
                    parm.gift_num,
                    parm.IPosLogDays,
                    parm.IsUnenDisNodis
                }), false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 获取计算促销参数 (门店取不到时取总部)
        /// </summary>
        private string GetCalculteParam(SpContext spCont, string sys_var_id, string defalutVal)
        {
            GCommonBll gCommonBll = new GCommonBll(spCont.SParam.dbHelper);
            string value = gCommonBll.GetSysParm(spCont.SParam.BranchNo, sys_var_id, defalutVal);
            if (value == defalutVal && spCont.SParam.BranchNo != spCont.SParam.zbBranchNo)
            {
                value = gCommonBll.GetSysParm(spCont.SParam.zbBranchNo, sys_var_id, defalutVal);
            }
            return value;
        }

        /// <summary>
        /// 初始化相关业务参数 (显示格式, 回车跳格)
        /// </summary>
        private void InitRelaParam(SpContext spCont)
        {
            GCommonBll gCom = new GCommonBll(spCont.SParam.dbHelper);
            spCont.SParam.AmountFormat = gCom.GetSysParm(spCont.SParam.zbBranchNo, "MoneyMask", "N2");
            spCont.SParam.NumberFormat = gCom.GetSysParm(spCont.SParam.zbBranchNo, "NumberMask", "N2");
            spCont.SParam.PriceFormat = gCom.GetSysParm(spCont.SParam.zbBranchNo, "MoneyMask", "N2");
            spCont.SParam.enabled_wcf = gCom.GetSysParm(spCont.SParam.zbBranchNo, "enabled_wcf", "0");
            SpContext.EnterToNextCell = gCom.GetSysParm(spCont.SParam.zbBranchNo, "ProcessEnterKey", "1") == "1";
        }

        /// <summary>
        /// 关闭数据库连接: 每次操作自行开关连接, 这里只检查是否已Init
        /// </summary>
        public string CloseDbConnet()
        {
            ResultClass info = new ResultClass();
            try
            {
                SpContext spCont = SpContext.GetMcContext();
                if (spCont.SParam == null)
                {
                    info.ErrorCode = "0";
                    info.ErrorMessage = "请先调用类库函数Init初始化！";
                }
                else
                {
                    info.ErrorCode = "1";
                    info.ErrorMessage = "";
                }
            }
            catch (Exception ex)
            {
                info.ErrorCode = "0";
                info.ErrorMessage = ex.Message;
                LogWriter.WriteErrLog(ex);
            }
            return JsonConvert.SerializeObject(info);
        }
    }
}
