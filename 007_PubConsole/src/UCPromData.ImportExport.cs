/*
 * Handles the promotion-detail grid's data moves: it exports item numbers to a text file, imports
 * items from a text or Excel file, and adds items picked in an item selection form. The text and
 * Excel readers both produce the same three-column table (item_no, sepc_price, dec_rate). The
 * import handler walks that table, looks up each item through _bll, and builds a row in
 * dgvData.DtSource for each one it finds. The selection callback builds rows the same way, but it
 * takes most values from the chosen rows instead of from a lookup. Both the import handler and the
 * callback pick a branch number from _spCon settings or the parent form's branch list, run
 * rule-specific price checks that can ask the user to skip an item, fill in the derived columns,
 * and collect messages to show once at the end.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Data.OleDb;

namespace PubConsole
{
    /// <summary>
    /// 促销单明细列表用户控件
    /// </summary>
    public partial class UCPromData : System.Windows.Forms.UserControl
    {
        #region dgvDataCellClick

        /// <summary>
        /// dgvDataCellClick
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void dgvData_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            //第一列选择整行
            if (e.ColumnIndex < 1)
            {
                // A RowIndex of -1 is the column header row, so a header click leaves the
                // selection unchanged.
                if (e.RowIndex > -1)
                {
                    // The grid's SelectionMode stays as set here. A first-column click switches
                    // the whole grid to full-row mode until a click in another column switches it
                    // back to cell mode.
                    dgvData.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                    dgvData.Rows[e.RowIndex].Selected = true;
                }
            }
            else
            {//其它列选择单元格
                if (e.RowIndex > -1)
                {
                    // Clicks in any other column switch the grid to single-cell mode and select
                    // only the clicked cell.
                    dgvData.SelectionMode = DataGridViewSelectionMode.CellSelect;
                    dgvData.Rows[e.RowIndex].Cells[e.ColumnIndex].Selected = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Accept列表数据修改
        /// </summary>
        protected void AcceptChanges()
        {
            // EndEdit pushes a cell that is still being edited into the bound table first. This
            // way its value is included when AcceptChanges marks every row unchanged and drops
            // added, modified and original-value states.
            dgvData.EndEdit();
            dgvData.DtSource.AcceptChanges();
        }

        #region 导出促销货号文件
        /// <summary>
        /// 导出促销货号文件
        /// </summary>
        private void ExportData(string saveFileName, bool isQty)
        {
            FileStream fs = null;
            StreamWriter sw = null;
            try
            {
                // FileMode.Create replaces any existing file of that name, so each export writes a
                // fresh file.
                fs = new FileStream(saveFileName, FileMode.Create, FileAccess.Write);
                sw = new StreamWriter(fs);

                string strItemNo = string.Empty;
                string strItemQty = string.Empty;
                // Rows are read from the bound table in table order, not in the grid's current
                // sort or filter order.
                foreach (DataRow dr in dgvData.DtSource.Rows)
                {
                    strItemNo = SISString.TryStr(dr["item_no"]);
                    // Rows with an empty item number, such as a blank trailing entry row, are left
                    // out of the file.
                    if (strItemNo == string.Empty)
                    {
                        continue;
                    }
                    if (isQty)
                    {
                    }
                    else
                    {
                        // Each output line is one item number followed by a tab. The only caller
                        // here passes false, so this branch writes every line.
                        sw.WriteLine(strItemNo + "\t");
                    }
                }
                // On success the writer and stream are closed here. The catch block closes them
                // only when an exception stops the method before this point.
                sw.Flush();
                sw.Close();
                fs.Close();
                MsgBox.Show("导出货号成功！");
            }
            catch (Exception ex)
            {
                // Failures are reported to the user and not rethrown, so the caller cannot tell
                // success from failure.
                if (sw != null)
                {
                    sw.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
                MsgBox.Show("导出货号失败：" + ex.Message);
            }
        }
        #endregion

        #region 将txt文本中数据转换为DataTable
        /// <summary>
        /// 将txt文本中数据转换为DataTable
        /// </summary>
        private DataTable GetDataImportTxt(string fileName)
        {
            // The table is returned whether or not reading fails. After an error it holds the
            // lines parsed before the exception.
            DataTable dt = new DataTable();
            FileStream fs = null;
            StreamReader sr = null;
            try
            {
                //分割符为tab(制表符)或逗号
                dt.Columns.Add("item_no", Type.GetType("System.String"));
                // btnImport_Click reads these column names, so the text and Excel readers must
                // keep them identical.
                dt.Columns.Add("sepc_price", Type.GetType("System.Decimal"));
                dt.Columns.Add("dec_rate", Type.GetType("System.Decimal"));

                // A missing or locked file throws here. The error is caught below and leaves an
                // empty table.
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(fs);
                string str = String.Empty;
                string[] valueArry = null;
                while ((str = sr.ReadLine()) != null)
                {
                    // Blank or whitespace-only lines are skipped, so trailing empty lines do not
                    // produce rows.
                    if (str.Trim() == String.Empty)
                        continue;
                    // The separator is chosen per line. A line with any tab is split on tabs only,
                    // so "A1\t1,5" gives "A1" and "1,5", and a comma inside a field then survives.
                    if (str.Contains("\t"))
                    {
                        valueArry = str.Split('\t');
                    }
                    else
                    {
                        valueArry = str.Split(',');
                    }

                    string item_no = string.Empty;
                    decimal sepc_price = -1;
                    decimal dec_rate = -1;

                    //计算列
                    DataRow dr = dt.NewRow();

                    // A line with one field sets only item_no and leaves the price and rate cells
                    // DBNull. Lines with four or more fields match no branch and are not added.
                    if (valueArry.Length == 1)
                    {
                        item_no = valueArry[0];
                        dr["item_no"] = item_no;
                        dt.Rows.Add(dr);
                    }
                    else if (valueArry.Length == 2)
                    {
                        // Two fields give a price, and the rate is stored as -1, which marks "not
                        // given" for the import handler.
                        item_no = valueArry[0];
                        sepc_price = SISString.TryDec(valueArry[1]);
                        dr["item_no"] = item_no;
                        dr["sepc_price"] = sepc_price;
                        dr["dec_rate"] = -1;
                        dt.Rows.Add(dr);
                    }
                    else if (valueArry.Length == 3)
                    {
                        // With three fields, an empty price or rate field becomes -1. For example,
                        // "A1,,0.15" stores price -1 and rate 0.15.
                        item_no = valueArry[0];
                        string _str = SISString.TryStr(valueArry[1], "");
                        if (!string.IsNullOrEmpty(_str))
                        {
                            sepc_price = SISString.TryDec(_str);
                        }
                        else
                        {
                            sepc_price = -1;
                        }
                        _str = SISString.TryStr(valueArry[2], "");
                        if (!string.IsNullOrEmpty(_str))
                        {
                            dec_rate = SISString.TryDec(_str);
                        }
                        else
                        {
                            dec_rate = -1;
                        }
                        dr["item_no"] = item_no;
                        dr["sepc_price"] = sepc_price;
                        dr["dec_rate"] = dec_rate;
                        dt.Rows.Add(dr);
                    }
                }

                // This closes the reader and stream on success. The catch block covers failures
                // before this point.
                sr.Close();
                fs.Close();
            }
            catch (Exception ex)
            {
                // An error shows a message and falls through to return the partly filled table.
                if (sr != null)
                {
                    sr.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
                MsgBox.Show("txt导入异常：" + ex.Message);
            }
            // The caller treats an empty table as nothing to import.
            return dt;
        }
        #endregion

        #region 将Excel文本中数据转换为DataTable
        private DataTable GetDataImportExcel(string fileName)
        {
            // This has the same three-column shape as the text reader, so btnImport_Click can
            // handle both sources alike.
            DataTable dtExcel = new DataTable();
            OleDbConnection conn = null;
            OleDbDataAdapter oda = null;
            try
            {
                dtExcel.Columns.Add("item_no", Type.GetType("System.String"));
                dtExcel.Columns.Add("sepc_price", Type.GetType("System.Decimal"));
                dtExcel.Columns.Add("dec_rate", Type.GetType("System.Decimal"));
                string connStr = "";
                // Names containing ".xlsx" use the ACE 12.0 provider, and every other name uses
                // Jet 4.0. HDR=NO makes the first sheet row data, so a header row would be
                // imported as an item. IMEX=1 reads mixed-type columns as text.
                if (fileName.ToLower().IndexOf(".xlsx") > 0) // 处理Excel2007
                    connStr = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + fileName + ";" + "Extended Properties='Excel 12.0;HDR=NO;IMEX=1'";
                else
                    connStr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + fileName + ";Extended Properties=\"Excel 8.0;HDR=NO;IMEX=1;\"";
                conn = new OleDbConnection(connStr);
                conn.Open();

                // The fourth restriction filters the schema rows to TABLE_TYPE "Table", whose
                // TABLE_NAME values are used as sheet names.
                DataTable sheetNames = conn.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables, new object[] { null, null, null, "Table" });

                string[] excelSheets = new string[sheetNames.Rows.Count];
                for (int i = 0; i < sheetNames.Rows.Count; i++)
                {
                    excelSheets[i] = sheetNames.Rows[i]["TABLE_NAME"].ToString();
                }

                #region 读取第1个sheet

                DataTable dt = new DataTable();
                // Only the first schema row's sheet is read. A workbook with no matching sheet
                // makes excelSheets empty, so this index throws, the catch reports it, and an
                // empty table is returned.
                string strExcel = "select * from [" + excelSheets[0] + "]";
                // The adapter is given the connection string, not conn, so Fill opens and closes a
                // separate connection of its own.
                oda = new OleDbDataAdapter(strExcel, connStr);
                dt = new DataTable();
                oda.Fill(dt);

                #region 用数据表转换
                if (dt != null && dt.Rows.Count > 0)
                {
                    string item_no = string.Empty;
                    decimal sepc_price = -1;
                    decimal dec_rate = -1;

                    // All three values are reset for each sheet row, so a short row cannot inherit
                    // the previous row's price or rate.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        sepc_price = -1;
                        dec_rate = -1;
                        item_no = string.Empty;
                        //计算列
                        DataRow dr = dtExcel.NewRow();
                        if (dt.Columns.Count > 0)
                        {
                            // Column 0 is the item number. Rows where it is blank or whitespace
                            // are skipped entirely.
                            item_no = SISString.TryStr(dt.Rows[i][0], "");
                            if (!string.IsNullOrWhiteSpace(item_no))
                            {
                                // Missing columns leave -1. For example, a two-column sheet yields
                                // a price for each row and a rate of -1.
                                if (dt.Columns.Count > 1)
                                {
                                    sepc_price = SISString.TryDec(dt.Rows[i][1]);
                                }
                                if (dt.Columns.Count > 2)
                                {
                                    dec_rate = SISString.TryDec(dt.Rows[i][2]);
                                }

                                dr["item_no"] = item_no;
                                dr["sepc_price"] = sepc_price;
                                dr["dec_rate"] = dec_rate;
                                dtExcel.Rows.Add(dr);
                            }
                        }
                    }
                }
                #endregion

                #endregion

                // This closes the connection and adapter on success. The catch block repeats the
                // cleanup when an exception stops the method earlier.
                conn.Close();
                oda.Dispose();
            }
            catch (Exception ex)
            {
                if (oda != null)
                {
                    oda.Dispose();
                }
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
                MsgBox.Show("导入异常：" + ex.Message);
            }
            // dtExcel is returned even after an error, holding any rows converted before it.
            return dtExcel;
        }
        #endregion

        #region 导入
        /// <summary>
        /// 导入
        /// </summary>
        private void btnImport_Click(object sender, EventArgs e)
        {
            // Import is offered only for these three detail types. For any other _typeFlag the
            // button does nothing.
            if (_typeFlag != PromDataType.MainItem
                && _typeFlag != PromDataType.JoinItem
                && _typeFlag != PromDataType.SendItem)
            {
                return;
            }

            OpenFileDialog of = new OpenFileDialog();
            of.Filter = "文本文件|*.txt|Excel文件|*.xls;*.xlsx";
            of.FilterIndex = 0;
            of.RestoreDirectory = true;
            of.Title = "请选择要导入的文件（只支持导入货号）";
            // This is a substring test on the slash-separated rule list. For the listed rules the
            // title explains the optional price and rate fields.
            if (_typeFlag == PromDataType.MainItem && "PSI/PTI/PEI/PGI/PQI/PMI".IndexOf(_ruleNo) >= 0)
            {
                of.Title = "选择文件（TXT文件：如需导入特价、联营扣率，请以逗号分隔；Excel文件：请勿带标题行）";
            }
            if (of.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            try
            {
                string _err = "";
                string _msg = "";
                string saveFileName = of.FileName;
                string todoShow = "";

                string _branch_list = string.Empty;
                DateTime _start_date = DateTime.Now;//单据开始时间
                DateTime _end_date = DateTime.Now;//单据结束时间

                // Without a parent form, the branch list stays empty and both dates default to the
                // current time for the price checks below.
                if (FrmProm != null)
                {
                    _branch_list = FrmProm.TxtBranchList.Text;
                    _start_date = FrmProm.DtStart;
                    _end_date = FrmProm.DtEnd;
                }

                DataTable dtImport = new DataTable();
                //判断文件格式
                if (of.FileName.Substring(saveFileName.LastIndexOf('.') + 1).ToString().ToLower() != "txt")
                {
                    dtImport = GetDataImportExcel(saveFileName);
                }
                else
                {
                    dtImport = GetDataImportTxt(saveFileName);
                }

                // Both readers report their own errors and return a table, so a failed read just
                // skips the loop. InitDetailStockQty still runs afterwards.
                if (dtImport != null && dtImport.Rows.Count > 0)
                {
                    string item_no = string.Empty;
                    decimal sepc_price = -1;
                    decimal dec_rate = -1;

                    decimal inPrice = 0;

                    foreach (DataRow dr in dtImport.Rows)
                    {
                        // The fallbacks 0 and -1 are passed for cells the readers left DBNull, for
                        // example the price and rate of a one-field text line.
                        item_no = SISString.TryStr(dr["item_no"], "");
                        sepc_price = SISString.TryDec(dr["sepc_price"], 0);
                        dec_rate = SISString.TryDec(dr["dec_rate"], -1);

                        if (item_no.Length > 0)
                        {
                            // Duplicates are checked only for join and send items. Main-item
                            // imports can add an item already in the list, or the same file item
                            // twice.
                            if (_typeFlag == PromDataType.JoinItem
                                || _typeFlag == PromDataType.SendItem)
                            {
                                // Single quotes are doubled so the filter expression stays valid.
                                // For example, item A'1 becomes the literal 'A''1'.
                                DataRow[] drss = dgvData.DtSource.DefaultView.ToTable().Select(string.Format(" item_no = '{0}'", item_no.Replace("'", "''")));
                                if (drss != null && drss.Length > 0)
                                {
                                    int _rowNumY = dgvData.DtSource.Rows.IndexOf(drss[0]) + 1;
                                    // Each failure is added to one message on its own line, and
                                    // the message is shown once after the loop.
                                    if (_err == "")
                                    {
                                        _err = "商品[" + item_no + "]在列表中已存在；";
                                    }
                                    else
                                    {
                                        _err = _err + "\r\n" + "商品[" + item_no + "]在列表中已存在；";
                                    }
                                    continue;
                                }
                            }

                            string _fillterTransIds = string.Empty;
                            string tmpBranchNo = string.Empty;

                            // The default lookup branch is the configured BranchNo for the listed
                            // product ids (compared in lower case), and StockNo otherwise.
                            if ("hbposepro/hbposev9/estore10/hbposv10/hbposv11/hbfsv10/issbakev10/okbh11".IndexOf(_spCon.SParam.ProductId.ToLower()) >= 0)
                            {
                                tmpBranchNo = _spCon.SParam.BranchNo;
                            }
                            else
                            {
                                tmpBranchNo = _spCon.SParam.StockNo;
                            }

                            // The first non-empty entry of the '|'-separated branch list overrides
                            // that default. For example, " |0102|0103" picks "0102".
                            if (FrmProm != null && !string.IsNullOrEmpty(FrmProm.TxtBranchList.Text))
                            {
                                string nstr = FrmProm.TxtBranchList.Text.Trim() + "|";
                                string[] arrStr = nstr.Split(new char[] { '|' });
                                if (arrStr != null && arrStr.Length > 0)
                                {
                                    for (int i = 0; i < arrStr.Length; i++)
                                    {
                                        if (SISString.Str2Str(arrStr[i]).Trim().Length > 0)
                                        {
                                            tmpBranchNo = arrStr[i].Trim();
                                            break;
                                        }
                                    }
                                }
                                // For the listed product ids, a branch taken from the list is cut
                                // to the length of the configured BranchNo. With BranchNo "01",
                                // "0101" becomes "01". As in the same check in the selection
                                // callback, this comparison lower-cases ProductId.
                                if ("hbposepro/hbposev9/estore10/hbposv10/hbposv11/hbfsv10/issbakev10/okbh11".IndexOf(_spCon.SParam.ProductId.ToLower()) >= 0 && tmpBranchNo.Length > 0 && tmpBranchNo.Length > _spCon.SParam.BranchNo.Length)
                                {
                                    tmpBranchNo = tmpBranchNo.Substring(0, _spCon.SParam.BranchNo.Length);
                                }
                            }

                            // The lookup tries item number, then sub number, then barcode, and the
                            // first non-empty result wins. If all three are empty, the item is
                            // recorded as missing and skipped.
                            DataTable dtItem = _bll.GetItemInfo(item_no, tmpBranchNo, _spCon.SParam.ItemStatusSQL);

                            if (dtItem == null || dtItem.Rows.Count == 0)
                            {
                                dtItem = _bll.GetItemInfoBySubNo(item_no, tmpBranchNo, _spCon.SParam.ItemStatusSQL);
                                if (dtItem == null || dtItem.Rows.Count == 0)
                                {
                                    dtItem = _bll.GetItemInfoByBarcode(item_no, tmpBranchNo, _spCon.SParam.ItemStatusSQL);
                                    if (dtItem == null || dtItem.Rows.Count == 0)
                                    {
                                        if (_err == "")
                                        {
                                            _err = "商品[" + item_no + "]不存在；";
                                        }
                                        else
                                        {
                                            _err = _err + "\r\n" + "商品[" + item_no + "]不存在；";
                                        }
                                        continue;
                                    }
                                }
                            }

                            if (dtItem != null && dtItem.Rows.Count > 0)
                            {
                                // The found row's own item_no is used for every later call and
                                // stored in the grid. A file line holding a barcode therefore ends
                                // up under the item number.
                                _fillterTransIds = SISString.Str2Str(dtItem.Rows[0]["item_no"].ToString().Trim());

                                // For these rules on main items, a non-empty message about a
                                // current special price asks the user. Answering No skips only
                                // this item, and the loop goes on with the next.
                                if (_ruleNo == "PSI" || _ruleNo == "PTI" || _ruleNo == "PQI" || _ruleNo == "PMI")
                                {
                                    if (_typeFlag == PromDataType.MainItem)
                                    {
                                        string _msg1 = "";
                                        _bll.GetCurSpecPrice(_branch_list, _fillterTransIds, _start_date, out _msg1);
                                        if (_msg1.Length > 0)
                                        {
                                            if (MsgBox.ShowYesNo(_msg1) == DialogResult.No)
                                            {
                                                continue;
                                            }
                                        }
                                    }
                                }

                                // The same confirm-or-skip step applies to these rules, using
                                // GetCurDDPrice instead.
                                if (_ruleNo == "DDI"
                                    || _ruleNo == "DAI"
                                    || _ruleNo == "DQI")
                                {
                                    if (_typeFlag == PromDataType.MainItem)
                                    {
                                        string _msg1 = "";
                                        _bll.GetCurDDPrice(_branch_list, _fillterTransIds, _start_date, out _msg1);
                                        if (_msg1.Length > 0)
                                        {
                                            if (MsgBox.ShowYesNo(_msg1) == DialogResult.No)
                                            {
                                                continue;
                                            }
                                        }
                                    }
                                }

                                // AdjustPriceShow runs only when the setting is on and ProductId
                                // exactly equals one of the three listed ids; this comparison does
                                // not lower-case.
                                if ("PSI/PTI/PEI/PGI/PQI/PMI".IndexOf(_ruleNo) >= 0
                                    && _spCon.SParam.AdjustPriceShow)
                                {
                                    if (_spCon.SParam.ProductId == "hbposv10" || _spCon.SParam.ProductId == "hbposv11" || _spCon.SParam.ProductId == "okbh11")
                                    {
                                        AdjustPriceShow(_fillterTransIds);
                                    }
                                }

                                // NewRow gives a row with DtSource's schema, but the row is not
                                // part of the table until Rows.Add below.
                                DataRow nrow = dgvData.DtSource.NewRow();
                                nrow["item_no"] = _fillterTransIds;
                                nrow["item_subno"] = SISString.Str2Str(dtItem.Rows[0]["item_subno"].ToString().Trim());
                                nrow["item_name"] = SISString.Str2Str(dtItem.Rows[0]["item_name"].ToString().Trim());
                                nrow["unit_no"] = SISString.Str2Str(dtItem.Rows[0]["unit_no"].ToString().Trim());
                                nrow["item_size"] = SISString.Str2Str(dtItem.Rows[0]["item_size"].ToString().Trim());
                                nrow["sale_price"] = SISString.TryDec(dtItem.Rows[0]["sale_price"].ToString().Trim());

                                // base_rate always takes the supplier sup_ly_rate. dec_rate is set
                                // only when that column's header equals the fixed header text. A
                                // file rate above 0 wins, and -1 or 0 falls back to sup_ly_rate,
                                // so 0.15 stays 0.15.
                                if (dgvData.Columns.Contains("base_rate"))
                                {
                                    nrow["base_rate"] = dtItem.Rows[0]["sup_ly_rate"];
                                    if (dgvData.Columns.Contains("dec_rate") && SISString.Str2Str(dgvData.Columns["dec_rate"].HeaderText) == "联营扣率")
                                    {
                                        if (dec_rate > 0)
                                        {
                                            nrow["dec_rate"] = dec_rate;
                                        }
                                        else
                                        {
                                            nrow["dec_rate"] = dtItem.Rows[0]["sup_ly_rate"];
                                        }
                                    }
                                }
                                if (dgvData.Columns.Contains("in_price"))
                                {
                                    nrow["in_price"] = SISString.TryDec(dtItem.Rows[0]["in_price"].ToString().Trim());
                                }
                                // The profit rate is (sale - cost) / sale, rounded to four places
                                // through the format string and parsed back. For example, sale 10
                                // and cost 7.5 give "0.2500", or 0.25. A sale price of 0 stores
                                // DBNull to avoid dividing by zero.
                                if (dgvData.Columns.Contains("profit_rate")
                                    && dgvData.Columns.Contains("in_price"))
                                {
                                    decimal p_sale_price = SISString.TryDec(nrow["sale_price"]);
                                    decimal p_in_price = SISString.TryDec(nrow["in_price"]);

                                    if (p_sale_price != 0)
                                    {
                                        nrow["profit_rate"] = SISString.TryDec(((p_sale_price - p_in_price) / p_sale_price).ToString("#0.0000"));
                                    }
                                    else
                                    {
                                        nrow["profit_rate"] = DBNull.Value;
                                    }
                                }
                                // Only an editable spec_price column is filled. A file price above
                                // 0 is used, otherwise the item's sale price. For example, 8.8
                                // stays 8.8 and -1 becomes the sale price.
                                if (dgvData.Columns.Contains("spec_price") && !dgvData.Columns["spec_price"].ReadOnly)
                                {
                                    if (sepc_price > 0)
                                    {
                                        nrow["spec_price"] = sepc_price;
                                    }
                                    else
                                    {
                                        nrow["spec_price"] = SISString.TryDec(dtItem.Rows[0]["sale_price"].ToString().Trim());
                                    }
                                }
                                // Time columns default to midnight strings when the grid has them.
                                if (ExistsCol("begin_time"))
                                {
                                    nrow["begin_time"] = "00:00:00";
                                }
                                if (ExistsCol("end_time"))
                                {
                                    nrow["end_time"] = "00:00:00";
                                }

                                // Main-data rows get the next id after GetMaxRowId. Other rows
                                // share this control's RowId, which links them to their main row.
                                if (ExistsCol("row_id"))
                                {
                                    if (IsMainData)
                                    {
                                        int maxRowId = GetMaxRowId();
                                        int _id = maxRowId + 1;
                                        nrow["row_id"] = _id;
                                    }
                                    else
                                    {
                                        nrow["row_id"] = RowId;
                                    }
                                }

                                // Join-item rows are tagged "E" or "F" from the radio button at
                                // the moment of import.
                                if (_typeFlag == PromDataType.JoinItem)
                                {
                                    nrow["flag"] = rbExtItem.Checked ? "E" : "F";
                                }
                                // The row is added without AcceptChanges here, so it stays in the
                                // Added state until something commits the table.
                                dgvData.DtSource.Rows.Add(nrow);

                                // This marks the control as having unsaved changes.
                                _isChange = true;

                                // The in-price reminder runs only for these rules and only for
                                // main items, after the row has been added.
                                if (_ruleNo == "PSI"
                                    || _ruleNo == "PTI"
                                    || _ruleNo == "PQI"
                                    || _ruleNo == "PGI"
                                    || _ruleNo == "PEI"
                                    || _ruleNo == "PMI")
                                {
                                    if (_typeFlag == PromDataType.MainItem)
                                    {
                                        int _isRefuse = 0;
                                        // inPrice is reset to 0 for every item, and the reminder call
                                        // fills it by ref. The new row already exists in the table
                                        // at this point, so the reminder result can still change
                                        // its in_price and profit rate.
                                        inPrice = 0;
                                        _bll.GetPromInPriceRemind(_branch_list, _fillterTransIds, _start_date, _end_date, ref _msg,
                                            ref _isRefuse, ref inPrice);
                                        // The row is adjusted only when the call sets the refuse
                                        // flag to 1 and returns a message. A non-negative inPrice then
                                        // replaces the cost price, and the profit rate is worked
                                        // out again from that cost.
                                        if (_isRefuse == 1 && _msg != "")
                                        {
                                            if (inPrice >= 0)
                                            {
                                                if (dgvData.Columns.Contains("in_price"))
                                                {
                                                    nrow["in_price"] = inPrice;
                                                }
                                                if (dgvData.Columns.Contains("profit_rate")
                                                    && dgvData.Columns.Contains("in_price"))
                                                {
                                                    decimal salePrice = SISString.TryDec(nrow["sale_price"]);
                                                    if (salePrice != 0)
                                                    {
                                                        nrow["profit_rate"] = SISString.TryDec(((salePrice - inPrice) / salePrice).ToString("#0.0000"));
                                                    }
                                                    else
                                                    {
                                                        nrow["profit_rate"] = DBNull.Value;
                                                    }
                                                }
                                            }
                                            // Reminder messages are collected and shown together
                                            // after the loop, separately from the error list.
                                            if (todoShow == "")
                                            {
                                                todoShow = _msg;
                                            }
                                            else
                                            {
                                                todoShow = todoShow + "\r\n" + _msg;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (_err == "")
                                {
                                    _err = "商品[" + item_no + "]不存在；";
                                }
                                else
                                {
                                    _err = _err + "\r\n" + "商品[" + item_no + "]不存在；";
                                }
                            }
                        }
                    }
                }
                // The parent form refreshes stock quantities after every import attempt, including
                // one that added no rows, and before any message is shown.
                if (FrmProm != null)
                {
                    FrmProm.InitDetailStockQty();
                }
                // The collected per-item failures are shown once, under a fixed heading line.
                if (_err.Length > 0)
                {
                    _err = "以下商品导入失败：" + _err;
                    MsgBox.Show(_err);
                }
                if (todoShow.Length > 0)
                {
                    MsgBox.Show(todoShow);
                }
            }
            catch (Exception ex)
            {
                // An unexpected exception ends the loop. Rows added before it stay in the table.
                MsgBox.Show("导入货号出错：" + ex.Message);
            }
        }
        #endregion

        #region 导出
        /// <summary>
        /// 导出
        /// </summary>
        private void btnExport_Click(object sender, EventArgs e)
        {
            // Export is limited to the same three detail types as import.
            if (_typeFlag != PromDataType.MainItem
                && _typeFlag != PromDataType.JoinItem
                && _typeFlag != PromDataType.SendItem)
            {
                return;
            }

            // An empty table shows a message and stops, so no empty file is written.
            if (dgvData.DtSource.Rows.Count == 0)
            {
                MsgBox.Show("当前明细数据为空！");
                return;
            }
            // Without an item_no column there is nothing to write, and the method returns with no
            // message.
            if (!dgvData.DtSource.Columns.Contains("item_no"))
            {
                return;
            }

            // Pending edits are committed first, so a cell still being typed into is included in
            // the export.
            AcceptChanges();

            // The suggested file name is a fixed prefix plus a timestamp to the second, so
            // repeated exports get distinct names.
            string excelName = string.Format("{0}{1}", "促销导出", DateTime.Now.ToString("yyyyMMdd_HHmmss"));

            SaveFileDialog saveXLSDialog = new SaveFileDialog();
            saveXLSDialog.DefaultExt = "txt";
            saveXLSDialog.Filter = "文本文件|*.txt";
            saveXLSDialog.FileName = @excelName;

            if (saveXLSDialog.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }
            string saveFileName = saveXLSDialog.FileName;
            // A chosen path with no colon, such as a UNC share path, ends the export without a
            // message.
            if (saveFileName.IndexOf(":") < 0)
            {
                return;
            }
            // Passing false selects the item-number-only format.
            ExportData(saveFileName, false);
        }
        #endregion

        #region 选择商品回调
        /// <summary>
        /// 商品选择窗口回调，将选中的商品添加到列表
        /// </summary>
        private void dgvData_SelectItemsCallback(object sender, SelectItemEventArgs e)
        {
            // An empty selection adds nothing and leaves the grid as it is.
            if (e.DataGridViewRows.Count <= 0)
            {
                return;
            }
            // Only callbacks raised by the item selection form are handled.
            FrmItemSelect frmSelect = sender as FrmItemSelect;
            if (frmSelect == null)
            {
                return;
            }
            //移除末尾空行
            if (dgvData.Rows.Count > 0 && dgvData.DtSource.Rows[dgvData.Rows.Count - 1]["item_no"].ToString() == "")
            {
                dgvData.DtSource.Rows.RemoveAt(dgvData.Rows.Count - 1);
            }

            string todoShow = string.Empty;
            string item_no = string.Empty;
            string item_subno = string.Empty;
            string item_name = string.Empty;
            string unit_no = string.Empty;
            string item_size = string.Empty;
            decimal sale_price = 0;
            string _branch_list = string.Empty;
            string _msg = string.Empty;
            DateTime _start_date = DateTime.Now;//单据开始时间
            DateTime _end_date = DateTime.Now;//单据结束时间

            if (FrmProm != null)
            {
                _branch_list = FrmProm.TxtBranchList.Text;
                _start_date = FrmProm.DtStart;
                _end_date = FrmProm.DtEnd;
            }

            // The lookup branch for GetItemSupLyRate is chosen exactly as in the import handler: a
            // configured default, overridden by the first branch-list entry and cut to the
            // BranchNo length for the listed product ids.
            string tmpBranchNo = string.Empty;
            if ("hbposepro/hbposev9/estore10/hbposv10/hbposv11/hbfsv10/issbakev10/okbh11".IndexOf(_spCon.SParam.ProductId.ToLower()) >= 0)
            {
                tmpBranchNo = _spCon.SParam.BranchNo;
            }
            else
            {
                tmpBranchNo = _spCon.SParam.StockNo;
            }

            if (FrmProm != null && !string.IsNullOrEmpty(FrmProm.TxtBranchList.Text))
            {
                string nstr = FrmProm.TxtBranchList.Text.Trim() + "|";
                string[] arrStr = nstr.Split(new char[] { '|' });
                if (arrStr != null && arrStr.Length > 0)
                {
                    for (int i = 0; i < arrStr.Length; i++)
                    {
                        if (SISString.Str2Str(arrStr[i]).Trim().Length > 0)
                        {
                            tmpBranchNo = arrStr[i].Trim();
                            break;
                        }
                    }
                }
                if ("hbposepro/hbposev9/estore10/hbposv10/hbposv11/hbfsv10/issbakev10/okbh11".IndexOf(_spCon.SParam.ProductId.ToLower()) >= 0 && tmpBranchNo.Length > 0 && tmpBranchNo.Length > _spCon.SParam.BranchNo.Length)
                {
                    tmpBranchNo = tmpBranchNo.Substring(0, _spCon.SParam.BranchNo.Length);
                }
            }

            // The selected rows are walked from last to first, and each kept row is appended to
            // the end of the table.
            for (int rowIdx = e.DataGridViewRows.Count - 1; rowIdx >= 0; rowIdx--)
            {
                item_no = SISString.TryStr(e.DataGridViewRows[rowIdx].Cells["item_no"].Value);

                //判断是否重复
                if (_typeFlag == PromDataType.JoinItem
                    || _typeFlag == PromDataType.SendItem
                    || (_typeFlag == PromDataType.MainItem && "PSI/PTI/PEI/DDI".IndexOf(_ruleNo) >= 0))
                {
                    // The view is rebuilt for each selected row, so rows added earlier in this
                    // loop also count as duplicates. The comparison ignores case, and existRowNum
                    // is the 1-based position in view order, so a match at index 2 reports row
                    // [3].
                    DataTable dtView = dgvData.DtSource.DefaultView.ToTable();
                    int existRowNum = 0;
                    if (dtView != null)
                    {
                        existRowNum = 0;
                        for (int j = 0; j < dtView.Rows.Count; j++)
                        {
                            if (SISString.Str2Str(dtView.Rows[j]["item_no"].ToString()).ToLower() == SISString.Str2Str(item_no).ToLower())
                            {
                                existRowNum = j + 1;
                                break;
                            }
                        }
                        if (existRowNum > 0)
                        {
                            MsgBox.Show(string.Format("编码为[{0}]的商品已存在第[{1}]行，不允许重复输入!", item_no.Trim(), existRowNum));
                            continue;
                        }
                    }
                }

                // This is the same confirm-or-skip special-price check as on import, but here it
                // is called with the selected item number directly.
                if (_ruleNo == "PSI" || _ruleNo == "PTI" || _ruleNo == "PQI" || _ruleNo == "PMI")
                {
                    if (_typeFlag == PromDataType.MainItem)
                    {
                        string _msg1 = "";
                        _bll.GetCurSpecPrice(_branch_list, item_no, _start_date, out _msg1);
                        if (_msg1.Length > 0)
                        {
                            if (MsgBox.ShowYesNo(_msg1) == DialogResult.No)
                            {
                                continue;
                            }
                        }
                    }
                }

                if (_ruleNo == "DDI"
                    || _ruleNo == "DAI"
                    || _ruleNo == "DQI")
                {
                    if (_typeFlag == PromDataType.MainItem)
                    {
                        string _msg1 = "";
                        _bll.GetCurDDPrice(_branch_list, item_no, _start_date, out _msg1);
                        if (_msg1.Length > 0)
                        {
                            if (MsgBox.ShowYesNo(_msg1) == DialogResult.No)
                            {
                                continue;
                            }
                        }
                    }
                }

                // AdjustPriceShow runs under the same conditions as on import.
                if ("PSI/PTI/PEI/PGI/PQI/PMI".IndexOf(_ruleNo) >= 0
                    && _spCon.SParam.AdjustPriceShow)
                {
                    if (_spCon.SParam.ProductId == "hbposv10" || _spCon.SParam.ProductId == "hbposv11" || _spCon.SParam.ProductId == "okbh11")
                    {
                        AdjustPriceShow(item_no);
                    }
                }

                // Descriptive values come from the selection form's cells, not from a fresh item
                // lookup.
                item_subno = SISString.TryStr(e.DataGridViewRows[rowIdx].Cells["item_subno"].Value);
                item_name = SISString.TryStr(e.DataGridViewRows[rowIdx].Cells["item_name"].Value);
                unit_no = SISString.TryStr(e.DataGridViewRows[rowIdx].Cells["unit_no"].Value);
                item_size = SISString.TryStr(e.DataGridViewRows[rowIdx].Cells["item_size"].Value);
                sale_price = SISString.TryDec(e.DataGridViewRows[rowIdx].Cells["sale_price"].Value);

                DataRow nrow = dgvData.DtSource.NewRow();
                nrow["item_no"] = item_no;
                nrow["item_subno"] = item_subno;
                nrow["item_name"] = item_name;
                nrow["unit_no"] = unit_no;
                nrow["item_size"] = item_size;
                nrow["sale_price"] = SISString.TryDec(sale_price);

                if (dgvData.Columns.Contains("in_price"))
                {
                    // The cost price is copied from the selection row's "price" cell.
                    nrow["in_price"] = e.DataGridViewRows[rowIdx].Cells["price"].Value;
                }
                if (dgvData.Columns.Contains("base_rate"))
                {
                    // A supplier rate below 0 stores DBNull in base_rate and leaves dec_rate
                    // unset. A rate of 0 or more fills both when the header matches.
                    decimal supLyRate = _bll.GetItemSupLyRate(item_no, tmpBranchNo);
                    if (supLyRate >= 0)
                    {
                        nrow["base_rate"] = supLyRate;
                        if (dgvData.Columns.Contains("dec_rate") && SISString.Str2Str(dgvData.Columns["dec_rate"].HeaderText) == "联营扣率")
                        {
                            nrow["dec_rate"] = supLyRate;
                        }
                    }
                    else
                    {
                        nrow["base_rate"] = DBNull.Value;
                    }
                }
                if (dgvData.Columns.Contains("profit_rate")
                    && dgvData.Columns.Contains("in_price"))
                {
                    decimal p_sale_price = SISString.TryDec(nrow["sale_price"]);
                    decimal p_in_price = SISString.TryDec(nrow["in_price"]);

                    if (p_sale_price != 0)
                    {
                        nrow["profit_rate"] = SISString.TryDec(((p_sale_price - p_in_price) / p_sale_price).ToString("#0.0000"));
                    }
                    else
                    {
                        nrow["profit_rate"] = DBNull.Value;
                    }
                }
                // An editable special price starts at the item's sale price.
                if (dgvData.Columns.Contains("spec_price") && !dgvData.Columns["spec_price"].ReadOnly)
                {
                    nrow["spec_price"] = sale_price;
                }
                if (ExistsCol("begin_time"))
                {
                    nrow["begin_time"] = "00:00:00";
                }
                if (ExistsCol("end_time"))
                {
                    nrow["end_time"] = "00:00:00";
                }

                if (ExistsCol("row_id"))
                {
                    if (IsMainData)
                    {
                        int _id = GetMaxRowId() + 1;
                        nrow["row_id"] = _id;
                    }
                    else
                    {
                        nrow["row_id"] = RowId;
                    }
                }

                if (_typeFlag == PromDataType.JoinItem)
                {
                    nrow["flag"] = rbExtItem.Checked ? "E" : "F";
                }
                dgvData.DtSource.Rows.Add(nrow);

                _isChange = true;

                if (_ruleNo == "PSI"
                    || _ruleNo == "PTI"
                    || _ruleNo == "PQI"
                    || _ruleNo == "PGI"
                    || _ruleNo == "PEI"
                    || _ruleNo == "PMI")
                {
                    if (_typeFlag == PromDataType.MainItem)
                    {
                        // The reminder can still replace in_price and the profit rate of the row
                        // that was just added.
                        int _isRefuse = 0;
                        // inPrice starts at -1 here, so a call that leaves it untouched does not
                        // overwrite the cost price.
                        decimal inPrice = -1;
                        _bll.GetPromInPriceRemind(_branch_list, item_no, _start_date, _end_date, ref _msg,
                            ref _isRefuse, ref inPrice);
                        if (_isRefuse == 1 && _msg != "")
                        {
                            if (inPrice >= 0)
                            {
                                if (dgvData.Columns.Contains("in_price"))
                                {
                                    nrow["in_price"] = inPrice;
                                }
                                if (dgvData.Columns.Contains("profit_rate")
                                    && dgvData.Columns.Contains("in_price"))
                                {
                                    decimal salePrice = SISString.TryDec(nrow["sale_price"]);
                                    if (salePrice != 0)
                                    {
                                        nrow["profit_rate"] = SISString.TryDec(((salePrice - inPrice) / salePrice).ToString("#0.0000"));
                                    }
                                    else
                                    {
                                        nrow["profit_rate"] = DBNull.Value;
                                    }
                                }
                            }
                            if (todoShow == "")
                            {
                                todoShow = _msg;
                            }
                            else
                            {
                                todoShow = todoShow + "\r\n" + _msg;
                            }
                        }
                    }
                }

                // Stock quantity is copied from the selection cells after the row is already in
                // the table.
                if (dgvData.Columns.Contains("stock_qty"))
                {
                    decimal stockQty = SISString.TryDec(e.DataGridViewRows[rowIdx].Cells["stock_qty"].Value);
                    nrow["stock_qty"] = SISString.TryDec(stockQty);
                }
            }

            // Unlike the import path, this commits all rows, marking the new ones unchanged, and
            // then rebinds the grid.
            dgvData.DtSource.AcceptChanges();
            dgvData.DataBind();
            // Focus moves to the last grid row and its first editable column, ready for input.
            int focusRowIndex = dgvData.RowCount - 1;
            int focusColIndex = GetFirstEditColIndex();
            dgvDataCellFocus(focusRowIndex, focusColIndex);
            // Reminder messages gathered in the loop are shown once after the grid is refreshed.
            if (todoShow.Length > 0)
            {
                MsgBox.Show(todoShow);
            }
        }
        #endregion
    }
}
