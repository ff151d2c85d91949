/*
 * Wraps an InvoiceDal built from a shared DBHelper. Each query or write method passes its
 * arguments straight to the DAL method of the same name and returns the DataTable or bool it gets
 * back. The Convert methods then turn such DataTables into typed lists, one object per row,
 * reading fixed column names through SISString helpers. A caller fetches a table here and hands it
 * to the matching converter, for example GetInvoiceFlow followed by ConvertToInoviceList, or
 * GetInvoiceSetting followed by ConvertToSettingList. The DAL instance is the only state the class
 * keeps.
 */
using PubConsole.DAL;
using PubConsole.Invoice;
using System;
using System.Collections.Generic;
using System.Data;

namespace PubConsole.BLL
{
    public class InvoiceBll
    {
        /// <summary>
        /// Created once in the constructor and used by every data method; the converters never
        /// touch it.
        /// </summary>
        InvoiceDal _dal;

        public InvoiceBll(DBHelper helper)
        {
            // The DAL is bound to the helper passed in, so every call from this object uses that
            // helper.
            _dal = new InvoiceDal(helper);
        }

        /// <summary>
        /// 获取开票信息
        /// </summary>
        /// <param name="orderno">订单号</param>
        public DataTable GetInvoiceFlow(string orderno)
        {
            // No validation happens at this layer; an empty or null orderno reaches the DAL
            // unchanged.
            return _dal.GetInvoiceFlow(orderno);
        }

        /// <summary>
        /// 获取重量商品信息
        /// </summary>
        public DataTable GetItem_Unit()
        {
            return _dal.GetItem_Unit();
        }

        /// <summary>
        /// 保存开票流水
        /// </summary>
        public bool InsertInvoiceFlow(string orderno, string flow_no, string oper_no,
            string kptype, string qrcodeUrl, string branch_no, decimal invoice_amt)
        {
            // The bool result comes from the DAL as is; invoice_amt and the other values are not
            // checked here.
            return _dal.InsertInvoiceFlow(orderno, flow_no, oper_no,
                 kptype, qrcodeUrl, branch_no, invoice_amt);
        }

        public DataTable GetInvoiceSetting()
        {
            return _dal.GetInvoiceSetting();
        }

        public DataTable GetInvoiceToken()
        {
            return _dal.GetInvoiceToken();
        }

        /// <summary>
        /// 保存开票Token
        /// </summary>
        public bool InsertInvoiceToken(string taxnum_no, string token)
        {
            return _dal.InsertInvoiceToken(taxnum_no, token);
        }

        /// <summary>
        /// 添加开票设置
        /// </summary>
        /// <param name="invoiceLine">开票查询天数设置</param>
        public bool InsertInvoiceSetting(string BranchNo, string Url, string Identity, string Appsecret, string TaxNo,
            string Phone, string Address, string Account, string invoiceLine)
        {
            // invoiceLine stays a string and is passed on without parsing.
            return _dal.InsertInvoiceSetting(BranchNo, Url, Identity, Appsecret, TaxNo,
             Phone, Address, Account, invoiceLine);
        }

        /// <summary>
        /// 删除开票设置
        /// </summary>
        public bool DelInvoiceSetting(int Id)
        {
            return _dal.DelInvoiceSetting(Id);
        }

        /// <summary>
        /// 添加消息通知
        /// </summary>
        public bool InsertNewMessageLog(string cust_no, string openid, string operid)
        {
            return _dal.InsertNewMessageLog(cust_no, openid, operid);
        }


        /// <summary>
        /// 获取小票开具查询
        /// </summary>
        public DataTable GetRtmInvoiceQuery(string beginDate, string endDate, string branchNo, string flowNo,
            string orderStr, int pageIndex, int pageSize, bool getAllData)
        {
            // getAllData is forwarded together with the paging values; how it combines with
            // pageIndex and pageSize is left to the DAL.
            return _dal.GetRtmInvoiceQuery(beginDate, endDate, branchNo, flowNo, orderStr, pageIndex,
                pageSize, getAllData);
        }

        /// <summary>
        /// 获取开票流水
        /// </summary>
        public List<t_rm_invoice_flow> ConvertToInoviceList(DataTable invoice_flow)
        {
            List<t_rm_invoice_flow> ts = new List<t_rm_invoice_flow>();
            // A null table or one with no rows yields an empty list rather than null, so callers
            // can iterate the result without a null check; the same holds for every converter
            // below.
            if (invoice_flow != null && invoice_flow.Rows.Count > 0)
            {
                // Rows keep their table order, and the DataRow indexer throws if any of the named
                // columns is missing from the table.
                foreach (DataRow dr in invoice_flow.Rows)
                {
                    t_rm_invoice_flow t = new t_rm_invoice_flow();
                    t.kpflow_no = SISString.TryStr(dr["kpflow_no"]);
                    t.flow_no = SISString.TryStr(dr["flow_no"]);
                    t.kptype = SISString.TryStr(dr["kptype"]);
                    t.oper_no = SISString.TryStr(dr["oper_no"]);
                    t.qrcode_url = SISString.TryStr(dr["qrcode_url"]);
                    // The current time is passed as the second argument to TryDateTime and is
                    // taken again for each row.
                    t.invoice_date = SISString.TryDateTime(dr["invoice_date"], DateTime.Now);
                    t.branch_no = SISString.TryStr(dr["branch_no"]);
                    t.invoice_amt = SISString.TryDec(dr["invoice_amt"]);
                    ts.Add(t);
                }
            }
            return ts;
        }

        /// <summary>
        /// 获取开票流水，有操作员姓名、门店名称
        /// </summary>
        public List<ResInvoiceQueryJson> ConvertToInoviceList2(DataTable invoice_flow)
        {
            List<ResInvoiceQueryJson> ts = new List<ResInvoiceQueryJson>();
            if (invoice_flow != null && invoice_flow.Rows.Count > 0)
            {
                foreach (DataRow dr in invoice_flow.Rows)
                {
                    ResInvoiceQueryJson t = new ResInvoiceQueryJson();
                    t.kpflow_no = SISString.TryStr(dr["kpflow_no"]);
                    t.flow_no = SISString.TryStr(dr["flow_no"]);
                    t.kptype = SISString.TryStr(dr["kptype"]);
                    t.oper_no = SISString.TryStr(dr["oper_no"]);
                    t.qrcode_url = SISString.TryStr(dr["qrcode_url"]);
                    t.invoice_date = SISString.TryDateTime(dr["invoice_date"], DateTime.Now);
                    t.branch_no = SISString.TryStr(dr["branch_no"]);
                    t.invoice_amt = SISString.TryDec(dr["invoice_amt"]);
                    // Unlike ConvertToInoviceList, this also reads oper_name and branch_name, so
                    // the table must come from a query that selects those two columns.
                    t.oper_name = SISString.TryStr(dr["oper_name"]);
                    t.branch_name = SISString.TryStr(dr["branch_name"]);
                    ts.Add(t);
                }
            }
            return ts;
        }

        /// <summary>
        /// 获取重量商品 转换单位信息
        /// </summary>
        public List<ResItemUnitJson> ConvertToItemUnitList(DataTable itemUnit)
        {
            List<ResItemUnitJson> ts = new List<ResItemUnitJson>();
            if (itemUnit != null && itemUnit.Rows.Count > 0)
            {
                foreach (DataRow dr in itemUnit.Rows)
                {
                    // Each row maps to item_no, unit_no, zunit_no and zqty; zqty is the only
                    // numeric field and is read as a decimal.
                    ResItemUnitJson t = new ResItemUnitJson();
                    t.item_no = SISString.TryStr(dr["item_no"]);
                    t.unit_no = SISString.TryStr(dr["unit_no"]);
                    t.zunit_no = SISString.TryStr(dr["zunit_no"]);
                    t.zqty = SISString.TryDec(dr["zqty"]);
                    ts.Add(t);
                }
            }
            return ts;
        }

        /// <summary>
        /// 获取开票设置
        /// </summary>
        public List<t_rm_invoice_setting> ConvertToSettingList(DataTable Setting)
        {
            List<t_rm_invoice_setting> ts = new List<t_rm_invoice_setting>();
            if (Setting != null && Setting.Rows.Count > 0)
            {
                foreach (DataRow dr in Setting.Rows)
                {
                    t_rm_invoice_setting t = new t_rm_invoice_setting();
                    // id is the only integer field; every other setting value, including
                    // invoiceLine, is kept as a string.
                    t.id = SISString.TryInt(dr["id"]);
                    t.invoice_branch_no = SISString.TryStr(dr["invoice_branch_no"]);
                    t.invoice_api_url = SISString.TryStr(dr["invoice_api_url"]);
                    t.invoice_api_identity = SISString.TryStr(dr["invoice_api_identity"]);
                    t.invoice_api_appsecret = SISString.TryStr(dr["invoice_api_appsecret"]);
                    t.invoice_api_taxno = SISString.TryStr(dr["invoice_api_taxno"]);
                    t.invoice_api_phone = SISString.TryStr(dr["invoice_api_phone"]);
                    t.invoice_api_address = SISString.TryStr(dr["invoice_api_address"]);
                    t.invoice_api_account = SISString.TryStr(dr["invoice_api_account"]);
                    t.invoiceLine = SISString.TryStr(dr["invoiceLine"]);
                    ts.Add(t);
                }
            }
            return ts;
        }

        /// <summary>
        /// 获取token
        /// </summary>
        public List<t_rm_invoice_taxnum> ConvertTotokenList(DataTable dttoken)
        {
            List<t_rm_invoice_taxnum> ts = new List<t_rm_invoice_taxnum>();
            if (dttoken != null && dttoken.Rows.Count > 0)
            {
                foreach (DataRow dr in dttoken.Rows)
                {
                    // Each row gives one taxnum_no and token pair, the same two values
                    // InsertInvoiceToken takes.
                    t_rm_invoice_taxnum t = new t_rm_invoice_taxnum();
                    t.taxnum_no = SISString.TryStr(dr["taxnum_no"]);
                    t.token = SISString.TryStr(dr["token"]);
                    ts.Add(t);
                }
            }
            return ts;
        }
    }
}
