using Belsavio.UserThings;
using Newtonsoft.Json;
using PrintLib.Helper;
using PubHelper;
using PubHelper.QYTool;
using PubInstance;
using PubInstance.QYModels;
using PubInstance.QYModels.Models;
using PubInstance.QYModels.ModelsAndTool.Common;
using PubInstance.QYModels.ModelsAndTool.Model;
using PubInstance.UserIdentity;
using PubInstance.WechatPayInRetailSys;
using PubInstance.Z_POS;
using PubInstance.Zhsm;
using PubRes;
using PubServices;
using PubServices.Vips;
using PubSvr;
using PubSvr.Services;
using PubSvr.Zt;
using PublishedDLL.publicClass;
using PubModel.QYModels;
using Quartz;
using SL.Common.Utilities;
using SuperMarket_POS.HuaXinWang;
using SuperPOS.Reports.XtReports;
using SuperPOS.SpZt;
using SuperPOS.SpZt.Services;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Timers;
using System.Windows.Forms;
using System.Threading;
using SuperPOS.Reports.CXLReports;
using Microsoft.Reporting.WinForms;
using PubHelper.Printer;
using SPc_POS.Y_ChuShou;
using SPc_POS.FZLib;
using PosDAL.Z_DAL.ClassDAL;
using PubInstance.Y_ChuShou;
using static SuperPOS.Reports.XtReports.FormReportPayment;
using static SuperPOS.DialogJieShuantwo;
using Timer = System.Timers.Timer;
using PubInstance.Model.CXLModels;
using PayLib.WeChat;
using System.Windows.Forms.Design;
using static PubInstance.LLpayConfig;
using NPOI.HPSF;
using PubInstance.PayAB;
using System.Linq.Expressions;
using NPOI.HSSF.Record.Chart;
using NPOI.Util.ArrayExtensions;
using NPOI.HSSF.Record;
using Microsoft.International.Formatters;
using Newtonsoft.Json.Linq;
using PubModel.WechatPayInRetailSys;
using SuperPOS.DsfPay;
using PubInstance.Model.JXZHtsfbModels;
using SuperPOS.SpZt.Models;

namespace PubConsole.Gift
{
    /// <summary>
    /// Holds amounts for one item key. Both decimals default to 0 and item defaults to null until
    /// they are set, so a new instance contributes nothing to a sum.
    /// </summary>
    public class GroupAmt
    {

        public string item { get; set; }
        public decimal total { get; set; }
        public decimal itemAmt { get; set; }

    }

    /// <summary>
    /// Groups the gift voucher entries that belong to one voucher number.
    /// </summary>
    public class GiftPayGroup
    {
        /// <summary>
        /// 赠送券号
        /// </summary>
        public string giftcert_id { get; set; }

        /// <summary>
        /// 关联赠送券
        /// </summary>
        public List<G_giftInfo> listGift;
    }
}
