/*
 * Reads and writes the invoice tables of an electronic-invoicing feature through one shared
 * DBHelper. These tables hold invoice flow records, per-branch invoice settings, tax-number
 * tokens, item unit mappings, message-log rows and POS lookups. Each method builds SQL text, binds
 * any inputs as SqlParameter values, and hands both to the helper. Reads return a DataTable.
 * Writes return true when ExecuteSql gives back a positive count. GetRtmInvoiceQuery fills a
 * PagingDataModel and passes it to GetPagingData, which picks between a full fetch and a paged
 * fetch. The only state kept between calls is the helper supplied to the constructor.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Windows.Forms;

namespace PubConsole.DAL
{
    public class InvoiceDal
    {
        /// <summary>
        /// Every query and write in this class runs through this helper, so its connection settings
        /// decide which database is used.
        /// </summary>
        private DBHelper _helper;

        public InvoiceDal(DBHelper helper)
        {
            this._helper = helper;
        }

        /// <summary>
        /// 获取本地发票流水表
        /// </summary>
        /// <returns></returns>
        public DataTable GetInvoiceFlow(string orderno)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append(@" SELECT a.kpflow_no,a.flow_no,a.kptype,a.invoice_date,a.oper_no,a.qrcode_url,a.branch_no,invoice_amt  from t_rm_invoice_flow a
               where a.flow_no = @flow_no");
            // A null order number is bound as DBNull rather than a C# null. The value is matched
            // against flow_no, which InsertInvoiceFlow fills from its flow_no argument, not from
            // its orderno argument.
            return _helper.GetData(sql.ToString(), new SqlParameter[] { new SqlParameter("@flow_no", (object)orderno ?? DBNull.Value) });
        }
        //获取行项目明细
        public DataTable GetItem_Unit()
        {
            StringBuilder sql = new StringBuilder();
            sql.Append(@"select item_no,unit_no,zunit_no,zqty from t_rm_invoice_item_unit");
            // The query has no filter, so every unit-mapping row is returned.
            return _helper.GetData(sql.ToString());
        }

        /// <summary>
        /// 添加开票流水
        /// </summary>
        /// <returns></returns>
        public bool InsertInvoiceFlow(string orderno, string flow_no, string oper_no, string kptype, string qrcodeUrl, string branch_no, decimal invoice_amt)
        {
            string hostName = SystemInformation.ComputerName;

            string strSql = @"insert into t_rm_invoice_flow(flow_no,kptype,invoice_date,oper_no,qrcode_url,branch_no,invoice_amt,kpflow_no)
                                                      VALUES(@flow_no, @kptype, @invoice_date, @oper_no, @qrcode_url, @branch_no,@invoice_amt,@kpflow_no)";

            SqlParameter result_flow_no = new SqlParameter("@flow_no", flow_no);

            SqlParameter result_kptype = new SqlParameter("@kptype", kptype);

            // The date is bound as a text string built from the local clock in the form
            // year-month-day hour:minute:second, so the stored value depends on this machine's
            // time.
            SqlParameter result_invoice_date = new SqlParameter("@invoice_date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            SqlParameter result_oper_no = new SqlParameter("@oper_no", oper_no);

            SqlParameter result_qrcode_url = new SqlParameter("@qrcode_url", qrcodeUrl);

            SqlParameter result_branch_no = new SqlParameter("@branch_no", branch_no);

            SqlParameter result_invoice_amt = new SqlParameter("@invoice_amt", invoice_amt);

            // The orderno argument goes into kpflow_no, while flow_no is stored from its own
            // argument. Readers filtering by flow_no must therefore pass the flow number, not this
            // order number.
            SqlParameter result_kpflow_no = new SqlParameter("@kpflow_no", orderno);

            int j = _helper.ExecuteSql(strSql, result_flow_no, result_kptype, result_invoice_date, result_oper_no,
                result_qrcode_url, result_branch_no, result_invoice_amt, result_kpflow_no);
            return j > 0;
        }

        /// <summary>
        /// 获取门店相关配置
        /// </summary>
        /// <returns></returns>
        public DataTable GetInvoiceSetting()
        {
            StringBuilder sql = new StringBuilder();
            sql.Append(@"select * from t_rm_invoice_setting ");
            // Uses select *, so the columns returned follow the table definition. No branch filter
            // is applied, so all settings rows come back.
            return _helper.GetData(sql.ToString());
        }

        /// <summary>
        /// 获取机构参数（适用于第三方）
        /// </summary>
        /// <returns></returns>
        public DataTable GetInvoiceToken()
        {
            StringBuilder sql = new StringBuilder();
            sql.Append(@"select * from t_rm_invoice_taxnum ");
            return _helper.GetData(sql.ToString());
        }

        /// <summary>
        /// 添加开票token
        /// </summary>
        /// <returns></returns>
        public bool InsertInvoiceToken(string taxnum_no, string token)
        {
            string hostName = SystemInformation.ComputerName;

            // A plain insert with no existence check, unlike InsertInvoiceSetting. Each call adds
            // a row whenever the table accepts it.
            string strSql = @"insert into t_rm_invoice_taxnum(taxnum_no,token)
                                                      VALUES(@taxnum_no, @token)";

            SqlParameter result_taxnum_no = new SqlParameter("@taxnum_no", taxnum_no);
            SqlParameter result_token = new SqlParameter("@token", token);
            int j = _helper.ExecuteSql(strSql, result_taxnum_no, result_token);
            return j > 0;
        }

        /// <summary>
        /// 添加门店相关配置
        /// </summary>
        /// <returns></returns>
        public bool InsertInvoiceSetting(string BranchNo, string Url, string Identity, string Appsecret, string TaxNo, string Phone, string Address, string Account, string invoiceLine)
        {
            StringBuilder strSql = new StringBuilder();
            // Builds one batch that updates the settings row for the branch if one exists and
            // inserts it otherwise. invoice_branch_no is the key for both paths. The leading and
            // trailing spaces in each appended piece keep keywords such as end, else and begin
            // from running into the text around them.
            strSql.Append(@"if exists(SELECT invoice_branch_no FROM t_rm_invoice_setting where  invoice_branch_no =@BranchNo) ");
            strSql.Append(@" begin ");
            strSql.Append(@"Update t_rm_invoice_setting set invoice_api_url=@Url,invoice_api_identity=@Identity,invoice_api_appsecret=@Appsecret,invoice_api_taxno=@TaxNo,invoice_api_phone=@Phone,invoice_api_address=@Address,invoice_api_account=@Account,invoiceLine=@invoiceLine where invoice_branch_no = @BranchNo");
            strSql.Append(@" end ");
            strSql.Append(@"else ");
            strSql.Append(@" begin ");
            strSql.Append(@"insert into t_rm_invoice_setting(invoice_branch_no,invoice_api_url,invoice_api_identity,invoice_api_appsecret,invoice_api_taxno,invoice_api_phone,invoice_api_address,invoice_api_account,invoiceLine");
            strSql.Append(@") values (");
            strSql.Append(@"@BranchNo,@Url,@Identity,@Appsecret,@TaxNo,@Phone,@Address,@Account,@invoiceLine");
            strSql.Append(@") ");
            strSql.Append(@" end ");

            // The same nine parameters serve both the update and the insert, so each name must
            // appear identically in both statements.
            SqlParameter result_BranchNo = new SqlParameter("@BranchNo", BranchNo);

            SqlParameter result_Url = new SqlParameter("@Url", Url);

            SqlParameter result_Identity = new SqlParameter("@Identity", Identity);

            SqlParameter result_Appsecret = new SqlParameter("@Appsecret", Appsecret);

            SqlParameter result_TaxNo = new SqlParameter("@TaxNo", TaxNo);

            SqlParameter result_Phone = new SqlParameter("@Phone", Phone);

            SqlParameter result_Address = new SqlParameter("@Address", Address);

            SqlParameter result_Account = new SqlParameter("@Account", Account);

            SqlParameter invoice_Line = new SqlParameter("@invoiceLine", invoiceLine);

            int j = _helper.ExecuteSql(strSql.ToString(), result_BranchNo, result_Url, result_Identity, result_Appsecret, result_TaxNo,
                result_Phone, result_Address, result_Account, invoice_Line);
            return j > 0;
        }

        /// <summary>
        /// 删除门店开票设置
        /// </summary>
        /// <returns></returns>
        public bool DelInvoiceSetting(int Id)
        {
            // Deletes by the id column, not by branch number, so callers need the row id from
            // GetInvoiceSetting.
            string strSql = @" delete from t_rm_invoice_setting where id=@Id ";

            SqlParameter result_Id = new SqlParameter("@Id", Id);
            int j = _helper.ExecuteSql(strSql, result_Id);
            return j > 0;
        }

        /// <summary>
        /// 发票查询
        /// </summary>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <param name="branchNo"></param>
        /// <param name="flowNo"></param>
        /// <param name="orderStr"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="getAllData"></param>
        /// <returns></returns>
        public DataTable GetRtmInvoiceQuery(string beginDate, string endDate, string branchNo,
              string flowNo, string orderStr, int pageIndex, int pageSize, bool getAllData)
        {
            try
            {
                PagingDataModel dataModel = new PagingDataModel();
                dataModel.GeAllData = getAllData;
                dataModel.OrderStr = orderStr;
                dataModel.PageIndex = pageIndex;
                dataModel.PageSize = pageSize;
                // A blank branch or flow number becomes the LIKE wildcard, which matches any
                // non-null value. A non-blank value is used as given, so it acts as an exact match
                // unless the caller includes % or _ itself.
                if (string.IsNullOrWhiteSpace(branchNo))
                {
                    branchNo = "%";
                }
                if (string.IsNullOrWhiteSpace(flowNo))
                {
                    flowNo = "%";
                }
                // The operator and branch names come from correlated subqueries, so they are null
                // when no matching row exists. The date filter converts invoice_date with style
                // 120 to its first ten characters, which gives year-month-day text. That text is
                // compared with beginDate and endDate inclusively, as strings, so callers must
                // pass dates in the same form. A row from any time on the end day passes.
                string strSql = @" select   t_rm_invoice_flow.kpflow_no,
                                            t_rm_invoice_flow.flow_no,
                                            t_rm_invoice_flow.kptype,
                                            t_rm_invoice_flow.invoice_date,
                                            t_rm_invoice_flow.oper_no,
                                            (select oper_name from t_sys_operator where t_sys_operator.oper_id = t_rm_invoice_flow.oper_no) as oper_name,
                                            t_rm_invoice_flow.qrcode_url,
                                            t_rm_invoice_flow.invoice_amt,
                                            t_rm_invoice_flow.branch_no,
                                            (select branch_name from t_bd_branch_info where t_bd_branch_info.branch_no = t_rm_invoice_flow.branch_no) as branch_name
                                   from t_rm_invoice_flow 
                                   where  ( CONVERT(varchar(10),t_rm_invoice_flow.invoice_date,120) between @beginDate and @endDate ) 
                                     and (t_rm_invoice_flow.branch_no like @branchNo)
                                     and  t_rm_invoice_flow.flow_no like @flowno ";

                SqlParameter[] parameters = new SqlParameter[]
                {
                        new SqlParameter("@beginDate",beginDate),
                        new SqlParameter("@endDate",endDate),
                         new SqlParameter("@branchNo",branchNo),
                       new SqlParameter("@flowno",flowNo)
                };
                // With no sort given, results are ordered by invoice date ascending, so the paging
                // helpers always receive an order string.
                if (string.IsNullOrWhiteSpace(dataModel.OrderStr))
                {
                    dataModel.OrderStr = "invoice_date asc ";
                }
               
                return GetPagingData(dataModel, strSql, parameters);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //获取单据分页数据
        public DataTable GetPagingData(PagingDataModel dataModel, string sql, SqlParameter[] parameters)
        {
            int rowCount = 0;
            if (dataModel.GeAllData)
            {
                string orderByStr = dataModel.OrderStr;
                // A column sort string, when set, replaces OrderStr in both the full and the paged
                // path.
                if (!string.IsNullOrEmpty(dataModel.ColSortStr))
                {
                    orderByStr = dataModel.ColSortStr;
                }
                dataModel.ResultDt = _helper.GetAllDataTable(sql, null, parameters, orderByStr, dataModel.DicSum, "0", out rowCount);
            }
            else
            {
                string orderByStr = dataModel.OrderStr;
                if (!string.IsNullOrEmpty(dataModel.ColSortStr))
                {
                    orderByStr = dataModel.ColSortStr;
                }
                // PageIndex is treated as 1-based. For example, PageIndex 3 with PageSize 20
                // passes a start of (3-1)*20 = 40 and a count of 20. A PageIndex of 0 would give a
                // negative start.
                dataModel.ResultDt = _helper.GetPagingDataTable(sql, parameters, orderByStr, (dataModel.PageIndex - 1) * dataModel.PageSize, dataModel.PageSize, dataModel.DicSum, out rowCount);
            }
            // rowCount comes from the out parameter of whichever helper method ran, so it is set
            // on both paths.
            dataModel.RowCount = rowCount;
            return dataModel.ResultDt;
        }

        /// <summary>
        /// 写入消息发送数据
        /// </summary>
        /// <param name="cust_no"></param>
        /// <param name="openid"></param>
        /// <param name="operid"></param>
        public bool InsertNewMessageLog(string cust_no, string openid, string operid)
        {
            // The column list and the values list are built in matching order. The array entries
            // are then filled by position, so adding or moving a column means changing all three
            // in step.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into mess_t_wx_flow (cust_no,openid,oper_id,oper_date,send_date,mess,region,memo,cust_name,first,keyword1,keyword2,keyword3,keyword4,keyword5,remark,smstype)");
            strSql.Append("values(@cust_no,@openid,@oper_id,@oper_date,@send_date,@mess,@region,@memo,@cust_name,@first,@keyword1,@keyword2,@keyword3,@keyword4,@keyword5,@remark,@smstype)");

            // Each parameter declares its SQL type and size up front. Values are assigned
            // afterwards by array index, so index 0 is @cust_no through to index 16 for @smstype.
            SqlParameter[] arParms = new SqlParameter[]{
                new SqlParameter("@cust_no",SqlDbType.Char,20),
                new SqlParameter("@openid",SqlDbType.VarChar,60),
                new SqlParameter("@oper_id",SqlDbType.VarChar,6),
                new SqlParameter("@oper_date",SqlDbType.DateTime,20),
                new SqlParameter("@send_date",SqlDbType.DateTime,20),
                new SqlParameter("@mess",SqlDbType.VarChar,200),
                new SqlParameter("@region",SqlDbType.Char,1),
                new SqlParameter("@memo",SqlDbType.VarChar,100),
                new SqlParameter("@cust_name",SqlDbType.VarChar,20),
                new SqlParameter("@first",SqlDbType.VarChar,100),
                 new SqlParameter("@keyword1",SqlDbType.VarChar,100),
                new SqlParameter("@keyword2",SqlDbType.VarChar,600),
                new SqlParameter("@keyword3",SqlDbType.VarChar,100),
                new SqlParameter("@keyword4",SqlDbType.VarChar,100),
                new SqlParameter("@keyword5",SqlDbType.VarChar,100),
                new SqlParameter("@remark",SqlDbType.VarChar,100),
                 new SqlParameter("@smstype",SqlDbType.VarChar,10)};
            arParms[0].Value = cust_no;
            arParms[1].Value = openid;
            arParms[2].Value = operid;
            // oper_date and send_date each read the clock separately, so the two can differ
            // slightly.
            arParms[3].Value = DateTime.Now;
            arParms[4].Value = DateTime.Now;
            // Apart from cust_no, openid and the operator, every column receives fixed text, empty
            // strings or fixed codes. The message content is the same for every call.
            arParms[5].Value = "尊敬的用户：您好，您已开具电子发票成功！"; ;
            arParms[6].Value = "0";
            arParms[7].Value = "电子发票自动发送";
            arParms[8].Value = "示例公司";
            arParms[9].Value = "电子发票自动发送";
            arParms[10].Value = "";
            arParms[11].Value = "尊敬的用户：您好，您已开具电子发票成功！";
            // keyword3 gets the current time as text in the format of the running culture, not a
            // typed date.
            arParms[12].Value = DateTime.Now.ToString();
            arParms[13].Value = "";
            arParms[14].Value = "";
            arParms[15].Value = "";
            arParms[16].Value = "17";
            int j = _helper.ExecuteSql(strSql.ToString(), arParms);
            return j > 0;
        }

        /// <summary>
        /// 获取pos机号
        /// </summary>
        /// <param name="machineIp">机器IP</param>
        /// <returns></returns>
        public DataTable GetMachinePosId(string machineIp)
        {
            // The argument is matched against the hostname column, and the query returns the POS
            // id, status and host IP of the matching rows. An unknown host gives an empty table.
            string sql = "SELECT posid,status,hostip FROM t_sys_pos_status WHERE hostname = @hostname";
            DataTable posInfo = _helper.GetData(sql, new SqlParameter("@hostname", machineIp));
            return posInfo;

        }
    }
}
