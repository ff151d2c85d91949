/*
 * Checks and fills in a promotion grid row once a cell edit ends, picking the logic from the
 * edited column's name. Most branches compare the new value with _backUpData, look codes up
 * through _bll, copy names and prices into the row, and on bad input write _backUpData back and
 * refocus the cell. Item codes go through a lookup chain: direct code, then barcode, then a fuzzy
 * count that may open a chooser dialog. Edits that change a value mark the control changed,
 * refresh footer totals and commit the row view. Last, an Enter key press set on FrmProm starts
 * ProcessCellFocus on a background task.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace PubConsole {
	/// <summary>
	/// 促销活动,商品行项信息
	/// </summary>
	public partial class UCPromData : UserControl {

		public void dgvData_CellEndEdit(object sender, DataGridViewCellEventArgs e) {
			// With full-row select on and _bDeleteRow set, the end-edit work is skipped
			// completely, including the focus move at the end.
			if (_spCon.SParam.PromSheetFullRowSelect && _bDeleteRow) {
				return;
			}
			if (e.RowIndex < 0) {
				return;
			}
			string sItem_no = string.Empty;
			string sItem_no2 = string.Empty;
			DataTable dtItem = null;
			DataGridViewColumn dgvCol = dgvData.Columns[e.ColumnIndex];
			DataRowView drv = null;
			try {
				// The row is read through DefaultView, so e.RowIndex is taken in view (sorted or
				// filtered) order. A DataSource that is not a DataTable, or an index out of range,
				// throws here and the handler returns quietly.
				drv = ((sender as DataGridView).DataSource as DataTable).DefaultView[e.RowIndex];
			} catch (Exception) {
				return;
			}
			if (drv == null) {
				return;
			}
			// These are set before the switch, so they keep the edited cell even when a branch
			// later rejects the value and returns.
			_curRIndex = e.RowIndex;
			_curCIndex = e.ColumnIndex;
			if (FrmProm != null) {
				// Cleared on every edit; the spec_price branch sets it to true only while its
				// Yes/No dialog is open.
				FrmProm.bTipChoose = false;
			}
			// Starts true, so an edited column that no case handles still marks the control
			// changed and refreshes. Each case sets it to false when the value matches
			// _backUpData.
			bool bRefresh = true;
			// Cases that return early skip both the refresh block and the Enter focus handling
			// below; cases that break reach both.
			switch (dgvCol.Name) {
				case "valid_day_mode":
					#region 消费送礼,有效期方式
					if (_typeFlag == PromDataType.SendGift) {
						string sVMode = SISString.Str2Str(SISString.TryStr(drv[dgvCol.Name]));
						if (SISString.Str2Str(SISString.TryStr(_backUpData)) != sVMode) {
							// Mode "0" works by day count: the day columns are passed false, the
							// date columns true, both dates are cleared and valid_day defaults to
							// 30. Any other mode does the opposite and clears valid_day and, if
							// the column exists, start_day.
							if (sVMode == "0") {
								LockCumon(false, "valid_day");
								LockCumon(false, "start_day");
								LockCumon(true, "valid_begin_date");
								LockCumon(true, "valid_end_date");
								drv["valid_begin_date"] = DBNull.Value;
								drv["valid_end_date"] = DBNull.Value;
								drv["valid_day"] = 30;
							}
							else {
								LockCumon(true, "valid_day");
								LockCumon(true, "start_day");
								LockCumon(false, "valid_begin_date");
								LockCumon(false, "valid_end_date");
								drv["valid_day"] = DBNull.Value;
								if(dgvData.Columns.Contains("start_day"))
									drv["start_day"] = DBNull.Value;
							}
						}
						else {
							bRefresh = false;
						}
					}
					#endregion
					break;

				case "gift_type":
					#region 消费送礼,礼品分类
					// Under SendGift, a new gift type resets validity to mode "0" with 30 days and
					// no dates, the same state the valid_day_mode "0" branch sets up.
					if (SISString.Str2Str(SISString.TryStr(_backUpData)) != SISString.Str2Str(SISString.TryStr(drv[dgvCol.Name]))) {
						if (_typeFlag == PromDataType.SendGift) {
							drv["valid_day_mode"] = "0";
							drv["valid_day"] = 30;
							drv["valid_begin_date"] = DBNull.Value; ;
							drv["valid_end_date"] = DBNull.Value; ;
							LockCumon(false, "valid_day");
							LockCumon(true, "valid_begin_date");
							LockCumon(true, "valid_end_date");
						}
					}
					else {
						bRefresh = false;
					}
					#endregion
					break;

				case "item_clsno":
					#region 类别编码
					if (SISString.Str2Str(SISString.TryStr(_backUpData)) != SISString.Str2Str(SISString.TryStr(drv[dgvCol.Name]))) {
						sItem_no = SISString.Str2Str(drv["item_clsno"].ToString().Trim());
						// Clearing the code clears its name and returns at once, so this edit does
						// not mark the control changed.
						if (sItem_no == "") {
							drv["item_clsname"] = "";
							return;
						}
						else {
							dtItem = _bll.GetItemClsInfo(sItem_no);
							if (dtItem == null || dtItem.Rows.Count == 0) {
								MsgBox.Show("类别[" + sItem_no + "]不存在！");
								// The old value is written back, and AcceptChanges marks every row
								// of DtSource as unchanged, so the rejected edit is not left
								// pending.
								drv["item_clsno"] = _backUpData;
								dgvData.DtSource.AcceptChanges();
								dgvDataCellFocus(e.RowIndex, e.ColumnIndex);
								return;
							}
							drv["item_clsname"] = dtItem.Rows[0]["item_clsname"].ToString().Trim();
							// Filling in a valid code on the last row adds a fresh blank row when
							// the add button is enabled, so the user can keep typing down the
							// grid.
							if (btnAdd.Enabled && e.RowIndex == dgvData.RowCount - 1) {
								AddNew();
							}
						}
					}
					else {
						bRefresh = false;
					}
					#endregion
					break;

				case "brand_no":
					#region 品牌编码
					if (SISString.Str2Str(SISString.TryStr(_backUpData)) != SISString.Str2Str(SISString.TryStr(drv[dgvCol.Name]))) {
						sItem_no = SISString.Str2Str(drv["brand_no"].ToString().Trim());
						// Unlike item_clsno, an empty brand code breaks instead of returning, so
						// the Enter focus handling below still runs.
						if (sItem_no == "") {
							drv["brand_name"] = "";
							bRefresh = false;
						}
						else {
							dtItem = _bll.GetItemBrandInfo(sItem_no);
							if (dtItem == null || dtItem.Rows.Count == 0) {
								MsgBox.Show("品牌[" + sItem_no + "]不存在！");
								drv["brand_no"] = _backUpData;
								dgvData.DtSource.AcceptChanges();
								dgvDataCellFocus(e.RowIndex, e.ColumnIndex);
								return;
							}
							drv["brand_name"] = dtItem.Rows[0]["item_brandname"].ToString().Trim();
							if (btnAdd.Enabled && e.RowIndex == dgvData.RowCount - 1) {
								AddNew();
							}

						}
					}
					else {
						bRefresh = false;
					}
					#endregion
					break;

				case "sup_no":
					#region 供应商编码
					if (SISString.Str2Str(SISString.TryStr(_backUpData)) != SISString.Str2Str(SISString.TryStr(drv[dgvCol.Name]))) {
						sItem_no = SISString.Str2Str(drv["sup_no"].ToString().Trim());
						if (sItem_no == "") {
							drv["sup_name"] = "";
							bRefresh = false;
						}
						else {
							dtItem = _bll.GetSupInfo(sItem_no);
							if (dtItem == null || dtItem.Rows.Count == 0) {
								MsgBox.Show("供应商[" + sItem_no + "]不存在！");
								drv["sup_no"] = _backUpData;
								dgvData.DtSource.AcceptChanges();
								dgvDataCellFocus(e.RowIndex, e.ColumnIndex);
								return;
							}
							drv["sup_name"] = dtItem.Rows[0]["sup_name"].ToString().Trim();
							if (btnAdd.Enabled && e.RowIndex == dgvData.RowCount - 1) {
								AddNew();
							}
						}
					}
					else {
						bRefresh = false;
					}
					#endregion
					break;

				case "rate":
					#region 折扣方式
					if (SISString.Str2Str(SISString.TryStr(_backUpData)) != SISString.Str2Str(SISString.TryStr(drv[dgvCol.Name]))) {
						if (_typeFlag == PromDataType.MainItem) {
							decimal rate = SISString.TryDec(drv["rate"].ToString().Trim());
							// The valid range is 0 up to but not including 1: 0.85 passes, 1 and
							// -0.1 are rejected.
							if (rate < 0 || rate >= 1) {
								MsgBox.Show("折扣值必须在0-1之间(不含1)！");
								if (_backUpData == null) {
									_backUpData = DBNull.Value;
								}
								drv["rate"] = _backUpData;
								dgvDataCellFocus(e.RowIndex, e.ColumnIndex);
								return;
							}
							else {
								if (dgvData.Columns.Contains("spec_price") && dgvData.Columns["spec_price"].ReadOnly) {
									// spec_price is derived only when its column is read-only,
									// e.g. rate 0.8 × sale_price 12.50 = 10.00.
									drv["spec_price"] = SISString.TryDec(rate * SISString.TryDec(drv["sale_price"].ToString().Trim()));
								}
								if (dgvData.Columns.Contains("profit_rate") && dgvData.Columns.Contains("in_price")) {
									decimal specPrice = SISString.TryDec(drv["spec_price"]);
									decimal inPrice = SISString.TryDec(drv["in_price"]);
									// Margin on the special price, e.g. spec 8, in 6: (8 - 6) / 8
									// = 0.25, kept as "0.2500" rounded to four places; a zero
									// price leaves the margin empty.
									if (specPrice != 0) {
										drv["profit_rate"] = SISString.TryDec(((specPrice - inPrice) / specPrice).ToString("#0.0000"));
									}
									else {
										drv["profit_rate"] = DBNull.Value;
									}
								}
								if (_spCon.SParam.UseSpecPriceDis) {
									if (dgvData.Columns.Contains("dis_price")) {
										// With UseSpecPriceDis on, dis_price is rate times
										// spec_price, e.g. 0.8 × 10.00 = 8.00.
										drv["dis_price"] = SISString.TryDec(rate * SISString.TryDec(drv["spec_price"].ToString().Trim()));
									}
								}
							}
						}
					}
					else {
						bRefresh = false;
					}
					#endregion
					break;

				case "dec_rate":
					#region 扣率
					if (SISString.Str2Str(SISString.TryStr(_backUpData)) != SISString.Str2Str(SISString.TryStr(drv[dgvCol.Name]))) {
						if (_typeFlag == PromDataType.MainItem) {
							decimal decRate = SISString.TryDec(drv["dec_rate"].ToString().Trim());
							// Only negatives are refused here; zero and any positive value are
							// accepted with no upper bound.
							if (decRate < 0) {
								MsgBox.Show("联营扣率必须大于或等于0！");
								if (_backUpData == null) {
									_backUpData = DBNull.Value;
								}
								drv["dec_rate"] = _backUpData;
								dgvDataCellFocus(e.RowIndex, e.ColumnIndex);
								return;
							}
						}
					}
					else {
						bRefresh = false;
					}
					#endregion
					break;

				case "item_no":
					#region 商品编码
					if (SISString.Str2Str(SISString.TryStr(_backUpData)) != SISString.Str2Str(SISString.TryStr(drv[dgvCol.Name]))) {
						sItem_no = SISString.Str2Str(drv["item_no"].ToString());
						sItem_no2 = sItem_no;
						int iCount = 0;
						// An emptied item code clears every column that lookup fills, leaving the
						// optional columns alone when the grid does not have them.
						if (sItem_no == "") {
							drv["item_name"] = "";
							drv["item_subno"] = "";
							drv["unit_no"] = "";
							drv["item_size"] = "";
							drv["sale_price"] = DBNull.Value;
							if (dgvData.Columns.Contains("in_price")) {
								drv["in_price"] = DBNull.Value;
							}
							if (dgvData.Columns.Contains("profit_rate")) {
								drv["profit_rate"] = DBNull.Value;
							}
							if (dgvData.Columns.Contains("spec_price")) {
								drv["spec_price"] = DBNull.Value;
							}
							if (dgvData.Columns.Contains("dec_rate")) {
								drv["dec_rate"] = DBNull.Value;
							}
							if (dgvData.Columns.Contains("base_rate")) {
								drv["base_rate"] = DBNull.Value;
							}
							if (dgvData.Columns.Contains("stock_qty")) {
								drv["stock_qty"] = DBNull.Value;
							}
						}
						else {
							// The loop makes at most two item lookups: the first with the typed
							// code, and one more after a barcode match, a single fuzzy match or a
							// chooser pick swaps sItem_no2. A second miss ends with the error
							// under iCount > 0.
							while (true) {
								string stockNo = string.Empty;
								// Substring test of the lower-cased product id against a fixed
								// list; a listed product looks items up by BranchNo, any other by
								// StockNo.
								if ("hbposepro/hbposev9/estore10/hbposv10/hbposv11/hbfsv10/issbakev10/okbh11".IndexOf(_spCon.SParam.ProductId.ToLower()) >= 0) {
									stockNo = _spCon.SParam.BranchNo;
								}
								else {
									stockNo = _spCon.SParam.StockNo;
								}
								if (FrmProm != null && !string.IsNullOrEmpty(FrmProm.TxtBranchList.Text)) {
									// A trailing "|" is appended before splitting and the first
									// non-empty part wins, e.g. "0102|0103" gives "0102".
									string tempBranch = FrmProm.TxtBranchList.Text.Trim() + "|";
									string[] strs = tempBranch.Split('|');
									if (strs != null && strs.Length > 0) {
										for (int i = 0; i < strs.Length; i++) {
											if (SISString.Str2Str(strs[i]).Trim().Length > 0) {
												stockNo = strs[i].Trim();
												break;
											}
										}
									}
									if ("hbposepro/hbposev9/estore10/hbposv10/hbposv11/hbfsv10/issbakev10/okbh11".IndexOf(_spCon.SParam.ProductId.ToLower()) >= 0) {
										//指定系统用门店查询
										if (stockNo.Length > 0 && stockNo.Length > _spCon.SParam.BranchNo.Length) {
											//以分店登陆的
											stockNo = stockNo.Substring(0, _spCon.SParam.BranchNo.Length);
										}
									}
								}
								dtItem = _bll.GetItemInfo(sItem_no2, stockNo, _spCon.SParam.ItemStatusSQL); //以门店取商品信息,确保查询数据与POS中的一致性
								if (dtItem != null && dtItem.Rows.Count > 0) {
									// Duplicates are checked only for JoinItem, SendItem, or
									// MainItem when _ruleNo occurs as a substring of the rule
									// list.
									if (_typeFlag == PromDataType.JoinItem || _typeFlag == PromDataType.SendItem
										|| (_typeFlag == PromDataType.MainItem && "PSI/PTI/PEI/DDI".IndexOf(_ruleNo) >= 0)) {
										//商品重复性判断
										DataTable dtTemp = dgvData.DtSource.DefaultView.ToTable();
										int iRow = 0;
										string sItemCode = SISString.Str2Str(dtItem.Rows[0]["item_no"].ToString().Trim());
										if (dtTemp != null) {
											iRow = 0;
											for (int i = 0; i < dtTemp.Rows.Count; i++) {
												if (i != e.RowIndex && SISString.Str2Str(dtTemp.Rows[i]["item_no"].ToString()).ToLower() == sItemCode.ToLower()) {
													// iRow is 1-based because it appears in the message.
													// The edited row itself is skipped, so the first
													// other match in view order counts.
													iRow = (i + 1);
													break;
												}
											}
											if (iRow > 0 && iRow - 1 != e.RowIndex) {
												MsgBox.Show(string.Format("编码为[{0}]的商品已存在第[{1}]行，不允许重复输入!", sItemCode, iRow));
												drv["item_no"] = _backUpData;
												dgvData.DtSource.AcceptChanges();
												dgvDataCellFocus(e.RowIndex, e.ColumnIndex);
												return;
											}
										}
									}
									// The adjust-price notice needs three things: a matching rule,
									// AdjustPriceShow on, and one of three exact product ids.
									if ("PSI/PTI/PEI/PGI/PQI/PMI".IndexOf(_ruleNo) >= 0) {//价格变动促销需求
										if (_spCon.SParam.AdjustPriceShow) {//调价历史后显示标记
											if (_spCon.SParam.ProductId == "hbposv10" || _spCon.SParam.ProductId == "hbposv11" || _spCon.SParam.ProductId == "okbh11") {//目前只针对这几个系统
												AdjustPriceShow(SISString.Str2Str(dtItem.Rows[0]["item_no"].ToString().Trim())); //判断当前有效的调价单需求(便于门店的采购知道有调价)
											}
										}
									}
									// The row takes the looked-up item_no, so a barcode or fuzzy
									// text the user typed is replaced by the matched item code.
									drv["item_no"] = SISString.Str2Str(dtItem.Rows[0]["item_no"].ToString().Trim());
									drv["item_subno"] = SISString.Str2Str(dtItem.Rows[0]["item_subno"].ToString().Trim());
									drv["item_name"] = SISString.Str2Str(dtItem.Rows[0]["item_name"].ToString().Trim());
									drv["unit_no"] = SISString.Str2Str(dtItem.Rows[0]["unit_no"].ToString().Trim());
									drv["item_size"] = SISString.Str2Str(dtItem.Rows[0]["item_size"].ToString().Trim());
									drv["sale_price"] = SISString.TryDec(dtItem.Rows[0]["sale_price"].ToString().Trim());
									if (dgvData.Columns.Contains("base_rate")) {
										drv["base_rate"] = dtItem.Rows[0]["sup_ly_rate"];
										// dec_rate copies sup_ly_rate only while that column's
										// header text is the joint-venture rate label.
										if (dgvData.Columns.Contains("dec_rate") && SISString.Str2Str(dgvData.Columns["dec_rate"].HeaderText) == "联营扣率") {//补货折扣也要相应变动为联营扣率
											drv["dec_rate"] = dtItem.Rows[0]["sup_ly_rate"];
										}
									}
									if (dgvData.Columns.Contains("in_price")) {
										drv["in_price"] = SISString.TryDec(dtItem.Rows[0]["in_price"].ToString().Trim());
									}
									if (dgvData.Columns.Contains("profit_rate") && dgvData.Columns.Contains("in_price")) {
										decimal salePrice = SISString.TryDec(drv["sale_price"]);
										decimal inPrice = SISString.TryDec(drv["in_price"]);
										if (salePrice != 0) {
											drv["profit_rate"] = SISString.TryDec(((salePrice - inPrice) / salePrice).ToString("#0.0000"));
										}
										else {
											drv["profit_rate"] = DBNull.Value;
										}
									}
									if (dgvData.Columns.Contains("spec_price")) {
										// An editable spec_price starts from the item's sale
										// price, stored as a string; a read-only one is left to
										// the rate branch.
										if (!dgvData.Columns["spec_price"].ReadOnly) {
											//可编辑列时取原价
											drv["spec_price"] = SISString.TryDec(dtItem.Rows[0]["sale_price"].ToString().Trim()).ToString();
										}
									}
									if (ExistsCol("begin_time")) {
										drv["begin_time"]= "00:00:00";
									}
									if(ExistsCol("end_time")) {
										drv["end_time"] = "00:00:00";
									}
									if (_typeFlag == PromDataType.JoinItem) {
										// For JoinItem, flag records which radio button is
										// checked: "E" for rbExtItem, otherwise "F".
										drv["flag"] = rbExtItem.Checked == true ? "E" : "F";
									}
									// For the DDI, DAI and DQI rules on main items, GetCurDDPrice
									// can return a warning message; answering No clears the row
									// just as an empty code does, commits, refocuses and returns.
									if (_ruleNo == "DDI" || _ruleNo == "DAI" || _ruleNo == "DQI") {//普通买一赠一(促销商品:存在最低采购)
										if (_typeFlag == PromDataType.MainItem) {
											string valBranchs = string.Empty;
											// Without FrmProm, the branch list is empty and the
											// start date is now.
											DateTime valBeginDate = System.DateTime.Now;
											if (FrmProm != null) {
												valBranchs = FrmProm.TxtBranchList.Text;
												valBeginDate = FrmProm.DtStart;
											}
											string msg = "";
											_bll.GetCurDDPrice(valBranchs, sItem_no2, valBeginDate, out msg);
											if (msg.Length > 0) {
												DialogResult dr1 = MsgBox.ShowYesNo(msg);
												if (dr1 == DialogResult.No) {
													drv["item_no"] = "";
													drv["item_name"] = "";
													drv["item_subno"] = "";
													drv["unit_no"] = "";
													drv["item_size"] = "";
													drv["sale_price"] = DBNull.Value;
													if (dgvData.Columns.Contains("in_price")) {
														drv["in_price"] = DBNull.Value;
													}
													if (dgvData.Columns.Contains("profit_rate")) {
														drv["profit_rate"] = DBNull.Value;
													}
													if (dgvData.Columns.Contains("spec_price")) {
														drv["spec_price"] = DBNull.Value;
													}
													if (dgvData.Columns.Contains("dec_rate")) {
														drv["dec_rate"] = DBNull.Value;
													}
													if (dgvData.Columns.Contains("base_rate")) {
														drv["base_rate"] = DBNull.Value;
													}
													if (dgvData.Columns.Contains("stock_qty")) {
														drv["stock_qty"] = DBNull.Value;
													}
													dgvData.DtSource.AcceptChanges();
													dgvDataCellFocus(e.RowIndex, e.ColumnIndex);
													return;
												}
											}
										}
									}
									if (_ruleNo == "PSI" || _ruleNo == "PTI" || _ruleNo == "PQI" || _ruleNo == "PGI"
										|| _ruleNo == "PEI" || _ruleNo == "PMI") { //商品类价格促销(促销商品:存在促销中实价参考,专柜实价,调价单实价源)
										if (_typeFlag == PromDataType.MainItem) {
											string valBranchs = string.Empty;
											string showBranchs = string.Empty;
											DateTime valBeginDate = System.DateTime.Now;
											DateTime valEndDate = System.DateTime.Now;
											int iValFlag = 0;
											if (FrmProm != null) {
												valBranchs = FrmProm.TxtBranchList.Text;
												valBeginDate = FrmProm.DtStart;
												valEndDate = FrmProm.DtEnd;
											}
											// -1 lets the code tell whether GetPromInPriceRemind
											// filled in a purchase price; only values of 0 or more
											// replace in_price and its margin.
											decimal inPrice = -1;
											_bll.GetPromInPriceRemind(valBranchs, sItem_no2, valBeginDate, valEndDate, ref showBranchs, ref iValFlag, ref inPrice);
											// The notice and price override apply only when the
											// call sets iValFlag to 1 and returns branch text.
											if (iValFlag == 1 && showBranchs != "") { //统一所有开店不一致,有促销中的也需要提示.
												MsgBox.Show(showBranchs);
												if (inPrice >= 0) {
													if (dgvData.Columns.Contains("in_price")) {
														drv["in_price"] = inPrice;
													}
													if (dgvData.Columns.Contains("profit_rate") && dgvData.Columns.Contains("in_price")) {
														decimal salePrice = SISString.TryDec(drv["sale_price"]);
														if (salePrice != 0) {
															// The margin here uses sale_price and the reminded
															// in_price, e.g. sale 10, in 7: (10 - 7) / 10 =
															// 0.3000.
															drv["profit_rate"] = SISString.TryDec(((salePrice - inPrice) / salePrice).ToString("#0.0000"));
														}
														else {
															drv["profit_rate"] = DBNull.Value;
														}
													}
												}

											}
											string msg = "";
											// A non-empty message from GetCurSpecPrice asks
											// Yes/No; No clears the row, commits, refocuses and
											// returns, so no refresh happens.
											_bll.GetCurSpecPrice(valBranchs, sItem_no2, valBeginDate, out msg);
											if (msg.Length > 0) {
												DialogResult dr1 = MsgBox.ShowYesNo(msg);
												if (dr1 == DialogResult.No) {
													drv["item_no"] = "";
													drv["item_name"] = "";
													drv["item_subno"] = "";
													drv["unit_no"] = "";
													drv["item_size"] = "";
													drv["sale_price"] = DBNull.Value;
													if (dgvData.Columns.Contains("in_price")) {
														drv["in_price"] = DBNull.Value;
													}
													if (dgvData.Columns.Contains("profit_rate")) {
														drv["profit_rate"] = DBNull.Value;
													}
													if (dgvData.Columns.Contains("spec_price")) {
														drv["spec_price"] = DBNull.Value;
													}
													if (dgvData.Columns.Contains("dec_rate")) {
														drv["dec_rate"] = DBNull.Value;
													}
													if (dgvData.Columns.Contains("base_rate")) {
														drv["base_rate"] = DBNull.Value;
													}
													if (dgvData.Columns.Contains("stock_qty")) {
														drv["stock_qty"] = DBNull.Value;
													}
													dgvData.DtSource.AcceptChanges();
													dgvDataCellFocus(e.RowIndex, e.ColumnIndex);
													return;
												}
											}
										}
									}
									#region 库存
									if (dgvData.Columns.Contains("stock_qty")) {
										string branchs = FrmProm != null ? FrmProm.StockQtyBranch : ""; //必须用临时参数，使她不受影响！！！
										if (string.IsNullOrEmpty(branchs)) {
											branchs = "";
                                        }

                                        // The code is passed as a parenthesized quoted list with
                                        // single quotes doubled, e.g. AB'1 becomes ('AB''1'),
                                        // together with the length of zbBranchNo.
                                        DataTable dtStock = _bll.GetStockQty(branchs, "('" + sItem_no2.Replace("'", "''") + "')", _spCon.SParam.zbBranchNo.Length,_spCon.SParam.ProductId);

                                        if (dtStock != null && dtStock.Rows.Count > 0) {
											drv["stock_qty"] = dtStock.Rows[0]["stock_qty"];
										}
										else {
											// When no stock row comes back, stock_qty is set to 0,
											// not left empty.
											drv["stock_qty"] = 0;
										}
									}
									#endregion
									// Only JoinItem moves focus to the new blank row; other types
									// leave focus to the Enter handling below.
									if (btnAdd.Enabled && e.RowIndex == dgvData.RowCount - 1) {
										AddNew();
										if (_typeFlag == PromDataType.JoinItem) {
											dgvDataCellFocus(dgvData.RowCount - 1, e.ColumnIndex);
										}
									}
									//商品新增才需要
									if (_typeFlag == PromDataType.MainItem) {
										// The relation panel is updated only for main items and
										// only while it is visible, using the code just written to
										// the row.
										if (ucItemRela.Visible) { //商品关系信息
											string itemNo = SISString.TryStr(drv["item_no"]).Trim();
											ShowItemRelaInfo(itemNo);
										}
									}
									// Leaves the while loop after a successful fill; the switch
									// case then breaks too.
									break;
								}
								else {
									// A second miss, after the code was swapped for a barcode or
									// fuzzy match, is final: error, restore, commit, refocus.
									if (iCount > 0) {
										MsgBox.Show("商品[" + sItem_no + "]，不存在或非正常状态，请重新输入！");
										drv["item_no"] = _backUpData;
										dgvData.DtSource.AcceptChanges();
										dgvDataCellFocus(e.RowIndex, e.ColumnIndex);
										return;
									}
									#region 存在按商品条码模糊查询情况
									// The barcode hit's item_no replaces sItem_no2, and the loop
									// tries the direct lookup again with it.
									DataTable dtItemTemp = _bll.GetItemInfoByBarcode(sItem_no2, stockNo, _spCon.SParam.ItemStatusSQL);
									if (dtItemTemp != null && dtItemTemp.Rows.Count > 0) {
										iCount++;
										sItem_no2 = SISString.Str2Str(dtItemTemp.Rows[0]["item_no"].ToString());
										continue;
									}
									#endregion
									BDItemInfoBll choose = new BDItemInfoBll(_helper);
									// GetItemNumByLike returns the match count and gives a code
									// through sItem_no2; a count of 1 retries the loop with that
									// code.
									int iNum = choose.GetItemNumByLike(sItem_no, "PS", _spCon.SParam.ItemStatusSQL, out sItem_no2);
									if (iNum <= 0) {
										MsgBox.Show("商品[" + sItem_no + "]，不存在或非正常状态，请重新输入！");
										drv["item_no"] = _backUpData;
										dgvData.DtSource.AcceptChanges();
										dgvDataCellFocus(e.RowIndex, e.ColumnIndex);
										return;
									}
									else if (iNum == 1) {
										iCount++;
									}
									else {
										// With several matches the user picks one in
										// FrmItemChoose. Closing it with no pick puts back the old
										// code and returns without committing or refocusing.
										FrmItemChoose itemChoose = new FrmItemChoose(sItem_no, "PS", InterfaceFlag.Prom, FrmProm != null ? FrmProm.StockQtyBranch : "");
										itemChoose.ShowDialog();
										sItem_no2 = itemChoose.Item_No;
										if (string.IsNullOrEmpty(sItem_no2)) {
											sItem_no2 = "";
											drv["item_no"] = _backUpData;
											return;
										}
										iCount++;
									}
								}
							}
						}
					}
					else {
						bRefresh = false;
					}
					#endregion
					break;

				case "icb_type":
					#region 商品分类
					if (SISString.Str2Str(SISString.TryStr(_backUpData)) != SISString.Str2Str(SISString.TryStr(drv[dgvCol.Name]))) {
						// Changing the class-or-brand type empties the code and name, since an old
						// code belongs to the other lookup.
						drv["icb_no"] = "";
						drv["icb_name"] = "";
					}
					else {
						bRefresh = false;
					}
					#endregion
					break;

				case "icb_no":
					#region 类别分类编码
					if (SISString.Str2Str(SISString.TryStr(_backUpData)) != SISString.Str2Str(SISString.TryStr(drv[dgvCol.Name]))) {
						string iType = SISString.Str2Str(SISString.TryStr(drv["icb_type"]));
						sItem_no = SISString.Str2Str(SISString.TryStr(drv["icb_no"]));
						if (sItem_no == "") {
							drv["icb_name"] = "";
							bRefresh = false;
						}
						else {
							// The type must be "C" (looked up as a class) or "B" (looked up as a
							// brand) before a code is accepted.
							if (iType != "C" && iType != "B") {
								MsgBox.Show("请先选择类型！");
								drv["icb_no"] = _backUpData;
								dgvDataCellFocus(e.RowIndex, e.ColumnIndex);
								return;
							}
							if (iType == "C") {
								dtItem = _bll.GetItemClsInfo(sItem_no);
								if (dtItem == null || dtItem.Rows.Count == 0) {
									MsgBox.Show("类别[" + sItem_no + "]不存在！");
									drv["icb_no"] = _backUpData;
									dgvDataCellFocus(e.RowIndex, e.ColumnIndex);
									return;
								}
								drv["icb_name"] = dtItem.Rows[0]["item_clsname"].ToString().Trim();
							}
							if (iType == "B") {
								dtItem = _bll.GetItemBrandInfo(sItem_no);
								if (dtItem == null || dtItem.Rows.Count == 0) {
									MsgBox.Show("品牌[" + sItem_no + "]不存在！");
									drv["icb_no"] = _backUpData;
									dgvDataCellFocus(e.RowIndex, e.ColumnIndex);
									return;
								}
								drv["icb_name"] = dtItem.Rows[0]["item_brandname"].ToString().Trim();
							}
						}
					}
					else {
						bRefresh = false;
					}
					#endregion
					break;

				case "spec_price":
					#region 特价
					if (SISString.Str2Str(SISString.TryStr(_backUpData)) != SISString.Str2Str(SISString.TryStr(drv[dgvCol.Name]))) {
						decimal salePrice = SISString.TryDec(drv["sale_price"].ToString());
						decimal specPrice = SISString.TryDec(drv["spec_price"].ToString());
						// A special price above the sale price is allowed only when the user
						// answers Yes; No puts back the old value, and the margin below is then
						// worked out from that.
						if (specPrice > salePrice) {
							if (FrmProm != null) {
								FrmProm.bTipChoose = true;
							}
							if (MsgBox.Show("新价大于原价，是否继续输入?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) {
								drv["spec_price"] = _backUpData;
							}
							if (FrmProm != null) {
								FrmProm.bTipChoose = false;
							}
						}
						if (dgvData.Columns.Contains("profit_rate") && dgvData.Columns.Contains("in_price")) {
							decimal specPrice1 = SISString.TryDec(drv["spec_price"]);
							decimal inPrice = SISString.TryDec(drv["in_price"]);
							if (specPrice1 != 0) {
								drv["profit_rate"] = SISString.TryDec(((specPrice1 - inPrice) / specPrice1).ToString("#0.0000"));
							}
							else {
								drv["profit_rate"] = DBNull.Value;
							}
						}
						if (_spCon.SParam.UseSpecPriceDis) {
							if (dgvData.Columns.Contains("dis_price")) {
								// dis_price is rate times the new spec_price, e.g. rate 0.9 × spec
								// 8 = 7.2.
								drv["dis_price"] = SISString.TryDec(SISString.TryDec(drv["rate"].ToString().Trim()) * SISString.TryDec(drv["spec_price"].ToString().Trim()));
							}
						}
					}
					else {
						bRefresh = false;
					}
					#endregion
					break;

				case "limit_vip":
					#region 每会员限次
					if (SISString.Str2Str(SISString.TryStr(_backUpData)) != SISString.Str2Str(SISString.TryStr(drv[dgvCol.Name]))) {
						// Applies only when both limit columns exist and _ruleNo occurs in
						// "PQI/PGI". limit_vip must be 0 or more, and when it is above 0, limit
						// may not exceed it; 0 puts no cap on limit.
						if (dgvData.Columns.Contains("limit_vip") && dgvData.Columns.Contains("limit") && "PQI/PGI".IndexOf(_ruleNo) >= 0) {
							decimal dLimitVip = SISString.TryDec(drv["limit_vip"].ToString());
							decimal dLimit = SISString.TryDec(drv["limit"].ToString());
							if (dLimitVip < 0) {
								MsgBox.Show(string.Format("每会员限次不能小于0!"));
								drv["limit_vip"] = _backUpData;
								dgvData.DtSource.AcceptChanges();
								dgvDataCellFocus(e.RowIndex, e.ColumnIndex);
								return;
							}
							// E.g. limit 3 with limit_vip 2 is refused, limit 3 with limit_vip 0
							// passes.
							if (dLimit > dLimitVip && dLimitVip > 0) {
								MsgBox.Show(string.Format("会员每日限次不允许大于每会员限次!"));
								drv["limit_vip"] = _backUpData;
								dgvData.DtSource.AcceptChanges();
								dgvDataCellFocus(e.RowIndex, e.ColumnIndex);
								return;
							}
						}
					}
					else {
						bRefresh = false;
					}
					#endregion
					break;

				case "limit":
					#region 会员每日限次
					if (SISString.Str2Str(SISString.TryStr(_backUpData)) != SISString.Str2Str(SISString.TryStr(drv[dgvCol.Name]))) {
						if (dgvData.Columns.Contains("limit_vip") && dgvData.Columns.Contains("limit") && "PQI/PGI".IndexOf(_ruleNo) >= 0) {
							decimal dLimitVip = SISString.TryDec(drv["limit_vip"].ToString());
							decimal dLimit = SISString.TryDec(drv["limit"].ToString());
							if (dLimit < 0) {
								MsgBox.Show(string.Format("会员每日限次不能小于0!"));
								drv["limit"] = _backUpData;
								dgvData.DtSource.AcceptChanges();
								dgvDataCellFocus(e.RowIndex, e.ColumnIndex);
								return;
							}
							// Same rule checked from the other side: limit 5 against limit_vip 4
							// is refused, and limit 5 against limit_vip 0 passes.
							if (dLimit > dLimitVip && dLimitVip > 0) {
								MsgBox.Show(string.Format("会员每日限次不允许大于每会员限次!"));
								drv["limit"] = _backUpData;
								dgvData.DtSource.AcceptChanges();
								dgvDataCellFocus(e.RowIndex, e.ColumnIndex);
								return;
							}
						}
					}
					else {
						bRefresh = false;
					}
					#endregion
					break;

				case "is_Specsav":
					#region 专柜送券
					if (_typeFlag == PromDataType.SendGift) {
						string sAdd = SISString.Str2Str(SISString.TryStr(drv[dgvCol.Name]));
						if (SISString.Str2Str(SISString.TryStr(_backUpData)) != sAdd) {
							// Both branches clear send_Specsav and check_cls and set pay_rate back
							// to 100; they differ only in the flags passed to LockCumon for
							// send_Specsav and pay_rate.
							if (sAdd == "0") {
								LockCumon(true, "send_Specsav");
								LockCumon(true, "check_cls");
								LockCumon(true, "pay_rate");
								drv["send_Specsav"] = DBNull.Value;
								drv["check_cls"] = DBNull.Value;
								drv["pay_rate"] = 100;
							}
							else {
								LockCumon(false, "send_Specsav");
								LockCumon(true, "check_cls");
								LockCumon(false, "pay_rate");
								drv["send_Specsav"] = DBNull.Value;
								drv["check_cls"] = DBNull.Value;
								drv["pay_rate"] = 100;
							}
						}
						else {
							bRefresh = false;
						}
					}
					#endregion
					break;

				case "pay_rate":
					#region 付款比率
					if (SISString.Str2Str(SISString.TryStr(_backUpData)) != SISString.Str2Str(SISString.TryStr(drv[dgvCol.Name]))) {
						if (_typeFlag == PromDataType.SendGift && "FVC/FVB/FVI/FVA".IndexOf(_ruleNo) >= 0) {
							decimal dPayRate = SISString.TryDec(drv["pay_rate"].ToString());
							// Bounds are inclusive: 0 and 100 pass, 101 or -1 are refused;
							// fractions are not checked here.
							if (dPayRate < 0 || dPayRate > 100) {
								MsgBox.Show(string.Format("请录入正确的付款比率范围(0到100的正整数，0或者置空表示100)!"));
								drv["pay_rate"] = _backUpData;
								dgvData.DtSource.AcceptChanges();
								dgvDataCellFocus(e.RowIndex, e.ColumnIndex);
								return;
							}
						}
					}
					else {
						bRefresh = false;
					}
					#endregion
					break;

				case "send_Specsav":
					#region 关联专柜
					if (SISString.Str2Str(SISString.TryStr(_backUpData)) != SISString.Str2Str(SISString.TryStr(drv[dgvCol.Name]))) {
						// A new linked counter empties check_cls, so a value chosen for the old
						// counter is not kept.
						drv["check_cls"] = DBNull.Value;
					}
					else {
						bRefresh = false;
					}
					#endregion
					break;
			}
			// Reached only by cases that break; rejected values and cleared rows returned earlier
			// and leave _isChange and the footer as they were.
			if (bRefresh) {
				_isChange = true; //改变了
				if (FrmProm != null) {
					FrmProm.ChangeToEditingStatus();
				}
				//based on the updated values perform the total calculation here
				dgvData.FooterDataRefresh(dgvData.DtSource.DefaultView); //采用更佳的方式刷新表尾统计数
				dgvData.Refresh();

				//datasourcetable需要提交
				drv.EndEdit();
			}


			// The Enter flag is read from FrmProm; without the form, no focus move happens.
			bool bPressEnter = false;
			if (FrmProm != null) {
				bPressEnter = FrmProm.bPressEnter;
			}
			// The focus move is skipped while _isFormmuala is set or when IsNetCall is "1".
			if (!_isFormmuala && _spCon.SParam.IsNetCall != "1") {
				if (bPressEnter) {
					try {
						// ProcessCellFocus runs on a thread-pool task and bPressEnter is reset
						// right away, so one key press triggers one move; the catch covers only
						// starting the task.
						Task.Factory.StartNew(() => {
							ProcessCellFocus();
						});
						FrmProm.bPressEnter = false;
					}
					catch (Exception x) {
						LogWriter.WriteLog("异步调用焦点处理函数出错：" + x.Message, false);
					}
				}
			}
		}
	}
}
