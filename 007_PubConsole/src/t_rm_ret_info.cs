/*
 * Carries the data of one goods return as a serializable set of properties: flags for how the
 * return is made, the original receipt and card identifiers, the refund method, and DataTables for
 * returned items and payments. It has no behaviour; callers set the properties and pass the object
 * along. Every field is a string, Boolean, decimal or DataTable, all serializable types, so binary
 * serialization carries the whole instance.
 */
using System;
using System.Data;

namespace PubConsole
{
    /// <summary>
    /// 退货类
    /// </summary>
    [Serializable]
    public class t_rm_ret_info
    {
        Boolean _isReturnBySheet = false;
        Boolean _isAllReturn = false;
        string _returnSrcFlowNo = "";
        string _returnMemo = "";
        /// <summary>
        /// The refund method defaults to the literal RMB, so a return that never sets ReturnPayWay
        /// keeps that value.
        /// </summary>
        string _returnPayWay = "RMB";
        string _returnSavCardNo = "";
        /// <summary>
        /// SaleDt and PayDt start as empty tables with no columns; a caller must add a schema or
        /// assign a filled table before adding rows, because the getters hand back these same
        /// instances.
        /// </summary>
        DataTable _saleDt = new DataTable();
        DataTable _payDt = new DataTable();
        string _rdmNo = string.Empty;
        /// <summary>
        /// Unlike SaleDt and PayDt, this table starts null, so readers must check for null before
        /// touching its rows or columns.
        /// </summary>
        DataTable _payWayDt = null;

        string _kzNo = string.Empty;

        /// <summary>
        /// 卡券手机号
        /// </summary>
        string _kzMobile = string.Empty;

        /// <summary>
        /// 卡券金额
        /// </summary>
        decimal _kzAmt = 0;

        /// <summary>
        /// 是否按小票号退货
        /// </summary>
        public Boolean IsReturnBySheet { get { return _isReturnBySheet; } set { _isReturnBySheet = value; } }


        /// <summary>
        /// 是否全部退货
        /// </summary>
        public Boolean IsAllReturn { get { return _isAllReturn; } set { _isAllReturn = value; } }

        /// <summary>
        /// 退货原销售小票号
        /// </summary>
        public string ReturnSrcFlowNo { get { return _returnSrcFlowNo; } set { _returnSrcFlowNo = value; } }

        /// <summary>
        /// 退货备注
        /// </summary>
        public string ReturnMemo { get { return _returnMemo; } set { _returnMemo = value; } }

        /// <summary>
        /// 储值卡退款方式
        /// </summary>
        public string ReturnPayWay { get { return _returnPayWay; } set { _returnPayWay = value; } }

        /// <summary>
        /// 返回储值卡资金的卡号
        /// </summary>
        public string ReturnSavCardNo { get { return _returnSavCardNo; } set { _returnSavCardNo = value; } }

        /// <summary>
        /// 商品退货的明细表(结构同销售小票)
        /// </summary>
        public DataTable SaleDt { get { return _saleDt; } set { _saleDt = value; } }

        /// <summary>
        /// 商品退货的付款表(结构同付款小票)
        /// </summary>
        public DataTable PayDt { get { return _payDt; } set { _payDt = value; } }

        /// <summary>
        /// 积分卡(原积分消费信息)
        /// </summary>
        public string RdmNo { get { return _rdmNo; } set { _rdmNo = value; } }

        /// <summary>
        /// 多种付款方式(原收款信息)
        /// </summary>
        public DataTable PayWayDt { get { return _payWayDt; } set { _payWayDt = value; } }

        /// <summary>
        /// Wraps the card-voucher number field, which starts empty like every other string field
        /// here except the refund method.
        /// </summary>
        public string KzNo { get { return _kzNo; } set { _kzNo = value; } }

        /// <summary>
        /// 卡券手机号
        /// </summary>
        public string KzMobile { get { return _kzMobile; } set { _kzMobile = value; } }

        /// <summary>
        /// 卡券金额
        /// </summary>
        public decimal KzAmt { get { return _kzAmt; } set { _kzAmt = value; } }
    }
}
