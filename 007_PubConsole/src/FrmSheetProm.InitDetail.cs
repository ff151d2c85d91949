/*
 * Loads a promotion plan's saved detail and gift data from the business layer into the form's
 * grids, then fills in stock quantities. InitDetail reads the plan number and the chosen branch,
 * builds one row per detail record in ucData, and decides which rule-specific columns to fill by
 * switching on _currentRuleNo. It then splits the shared _sendExtList by item_flag across three
 * more grids: ucSendItem, ucSendGift and ucExtItem. InitDetailStockQty runs after the ucData rows
 * exist, because it reads their item_no values to query stock. StockQtyBranch comes from
 * InitStockQtybranchList and must be set before the stock lookup uses it.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Web;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;



using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PubConsole
{
    /// <summary>
    /// 营销管理-促销资料-手工单(催生需求)
    /// </summary>
    public partial class FrmSheetProm : FrmBase
    {
        #region 公用方法
        /// <summary>
        /// 初始化明细表的值
        /// </summary>
        private void InitDetail()
        {
            // Runs before any data is read. The row-building code below relies on ExistsCol, so it
            // only writes to columns that are present on ucData.
            this.SetDetail();
            // The plan-level lists are kept in fields. The grid itself is filled from the
            // branch-filtered _detailList_b, not from this list.
            this._detailList = this._bll.GetDetailData(this._planNO);
            this._flowList = this._bll.GetDetailFlowData(this._planNO);  //流向明细表的数据
            string selBranch = "";//查询某个门店的明细
            // If ProductId appears in this slash-separated list, the detail is filtered by
            // BranchNo; otherwise it is filtered by StockNo.
            if (("hbposepro/hbposev9/estore10/hbposv10/hbposv11/hbfsv10/issbakev10/okbh11".IndexOf(_spCon.SParam.ProductId) >= 0))
            {
                selBranch = _spCon.SParam.BranchNo;
            }
            else
            {
                selBranch = _spCon.SParam.StockNo;
            }
            //当基于门店单据时，只能查询对应门店的明细
            if (this._planBranch != null && this._planBranch.Rows.Count > 0)
            {
                // A plan tied to branches overrides the default, and only the first row of
                // _planBranch is used.
                selBranch = SISString.TryStr(this._planBranch.Rows[0]["branch_no"]).Trim();
                // For the listed products, a longer plan branch code is cut to the length of
                // BranchNo. For example, with a 4-character BranchNo, "000101" becomes "0001".
                if (("hbposepro/hbposev9/estore10/hbposv10/hbposv11/hbfsv10/issbakev10/okbh11".IndexOf(_spCon.SParam.ProductId) >= 0) && selBranch.Length > 0 && selBranch.Length > _spCon.SParam.BranchNo.Length)
                {
                    selBranch = selBranch.Substring(0, _spCon.SParam.BranchNo.Length);
                }
            }
            // Both the detail rows and the send/extra rows are fetched with the same selBranch, so
            // every grid shows the same branch.
            this._detailList_b = this._bll.GetDetail_bData(this._planNO, selBranch);  //得到详细的信息
            this._sendExtList = this._bll.GetDetailSendExtData(this._planNO, selBranch, _spCon.SParam.ProductId);

            //this._detailList包含多门店的促销资料
            if (this._detailList_b.Count > 0 && this.ucData.DgvData.DtSource != null)
            {
                // seq is the 1-based position of the record in _detailList_b. Some rule codes
                // below replace row_id with it.
                int seq = 0;
                foreach (t_pub_plan_detail_b td in this._detailList_b)
                {
                    seq += 1;
                    DataRow dr = this.ucData.DgvData.DtSource.NewRow();
                    if (this.ucData.ExistsCol("row_id"))
                    {
                        dr["row_id"] = td.row_id;
                    }
                    if (this.ucData.ExistsCol("item_no"))
                    {
                        dr["item_no"] = td.item_no;
                    }
                    // The class, brand, supplier and icb number columns all receive td.item_no.
                    // The single item_no field holds whatever code the plan's range uses, and
                    // ExistsCol decides which of these columns actually gets it.
                    if (this.ucData.ExistsCol("item_clsno"))
                    {
                        dr["item_clsno"] = td.item_no;
                    }
                    if (this.ucData.ExistsCol("brand_no"))
                    {
                        dr["brand_no"] = td.item_no;
                    }
                    if (this.ucData.ExistsCol("sup_no"))
                    {
                        dr["sup_no"] = td.item_no;
                    }
                    if (this.ucData.ExistsCol("icb_no"))
                    {
                        dr["icb_no"] = td.item_no;
                    }
                    if (this.ucData.ExistsCol("icb_type"))
                    {
                        dr["icb_type"] = td.range_flag;
                    }
                    if (this.ucData.ExistsCol("item_subno"))
                    {
                        dr["item_subno"] = td.item_subno;
                    }
                    if (this.ucData.ExistsCol("item_name"))
                    {
                        dr["item_name"] = td.item_name;
                    }
                    // The name columns follow the same pattern: whichever name column is present
                    // receives td.item_name.
                    if (this.ucData.ExistsCol("item_clsname"))
                    {
                        dr["item_clsname"] = td.item_name;
                    }
                    if (this.ucData.ExistsCol("brand_name"))
                    {
                        dr["brand_name"] = td.item_name;
                    }
                    if (this.ucData.ExistsCol("sup_name"))
                    {
                        dr["sup_name"] = td.item_name;
                    }
                    if (this.ucData.ExistsCol("icb_name"))
                    {
                        dr["icb_name"] = td.item_name;
                    }
                    if (this.ucData.ExistsCol("item_size"))
                    {
                        dr["item_size"] = td.item_size;
                    }
                    if (this.ucData.ExistsCol("unit_no"))
                    {
                        dr["unit_no"] = td.unit_no;
                    }
                    if (this.ucData.ExistsCol("sale_price"))
                    {
                        // The value is formatted with AmountFormat and then parsed back, which
                        // rounds it to the configured decimals. For example, if AmountFormat were
                        // "0.00", 3.456 would become "3.46" and then 3.46.
                        dr["sale_price"] = SISString.TryDec(td.sale_price.ToString(this._spCon.SParam.AmountFormat));  
                    }
                    if (this.ucData.ExistsCol("in_price"))
                    {
                        dr["in_price"] = SISString.TryDec(td.in_price.ToString(this._spCon.SParam.AmountFormat));
                    }
                    if (this.ucData.ExistsCol("group_id"))
                    {
                        dr["group_id"] = td.group_id;
                    }
                    if (this.ucData.ExistsCol("begin_time"))
                    {
                        dr["begin_time"] = td.begin_time;
                    }
                    if (this.ucData.ExistsCol("end_time"))
                    {
                        dr["end_time"] = td.end_time;
                    }

                    // Each rule code decides which of value, extvalue and limit_qty go into which
                    // grid column. These writes do not check ExistsCol, so the grid must already
                    // have the named columns for that rule, or the DataRow indexer throws.
                    switch (this._currentRuleNo)
                    {
                        case "DDB":
                        case "DDS":
                            //15-打折-商品折扣额,dr["rate"]为折扣
                            dr["rate"] = td.value.ToString(this._spCon.SParam.RateFormat);
                            break;
                        //建议超级特价
                        case "DDI":
                        case "DDA":
                        case "DDC":
                            //23-打折-商品折扣额,dr["rate"]为折扣
                            dr["rate"] = td.value.ToString(this._spCon.SParam.RateFormat);
                            break;
                        // For these codes, value is an amount and extvalue is a rate. Both DAB/DQB
                        // and the DA/DQ groups map the fields the same way.
                        case "DAB":
                        case "DQB":
                            //25-满减-商品折扣额
                            //26-满额减-整单折扣额
                            dr["value"] = SISString.TryDec(td.value.ToString(this._spCon.SParam.AmountFormat));
                            dr["rate"] = td.extvalue.ToString(this._spCon.SParam.RateFormat);
                            break;
                        case "DAI":
                        case "DQI":
                        case "DAA":
                        case "DQA":
                        case "DAC":
                        case "DQC":
                            //25-满减-商品折扣额
                            //26-满额减-整单折扣额
                            dr["value"] = SISString.TryDec(td.value.ToString(this._spCon.SParam.AmountFormat));
                            dr["rate"] = td.extvalue.ToString(this._spCon.SParam.RateFormat);
                            break;
                        // For these codes, row_id is replaced with seq, so the grid numbers rows
                        // 1, 2, 3… in load order instead of using the stored row_id.
                        case "PSI":  //01-特惠价
                        case "PMI": //09-满送抢购
                            dr["spec_price"] = SISString.TryDec(td.value.ToString(this._spCon.SParam.AmountFormat));
                            // limit_vip is only set for a positive limit_qty. A zero or negative
                            // value leaves the cell at its default.
                            if (td.limit_qty > 0)
                            {
                                dr["limit_vip"] = td.limit_qty.ToString(this._spCon.SParam.NumberFormat);
                            }
                            if (this.ucData.ExistsCol("row_id"))
                            {
                                dr["row_id"] = seq;
                            }
                            if (this._currentRuleNo == "PMI")
                            {
                                dr["from_date"] = td.other2;
                                dr["to_date"] = td.other3;
                                dr["exp_sale_qty"] = td.extvalue.ToString(this._spCon.SParam.NumberFormat);
                            }
                            //特卖活动折扣参数
                            if (this._spCon.SParam.UseSpecPriceDis && this._currentRuleNo == "PSI")
                            {
                                dr["rate"] = td.extvalue.ToString(this._spCon.SParam.NumberFormat);
                                decimal disPrice = SISString.TryDec(dr["rate"]) * td.value;//折扣明细                                
                                dr["dis_price"] = SISString.TryDec(disPrice.ToString(this._spCon.SParam.AmountFormat));                                    
                            }
                            break;
                        // extvalue becomes the quantity. The limit column is set only when other2
                        // is non-empty.
                        case "PQI":
                        case "PGI": //05-牵引商品 65-限时秒杀
                            dr["spec_price"] = SISString.TryDec(td.value.ToString(this._spCon.SParam.AmountFormat));
                            dr["qty"] = td.extvalue.ToString(this._spCon.SParam.NumberFormat);
                            if (td.limit_qty > 0)
                            {
                                dr["limit_vip"] = td.limit_qty.ToString(this._spCon.SParam.NumberFormat);
                            }
                            if (td.other2.Length > 0)
                            {
                                dr["limit"] = td.other2;
                            }
                            if (this.ucData.ExistsCol("row_id"))
                            {
                                dr["row_id"] = seq;
                            }
                            break;
                        // For these two codes, limit_qty is shown as time_limit rather than a
                        // quantity limit.
                        case "PEI":
                        case "PTI":  //打包特价-limit_qty为活动时间限制
                            dr["spec_price"] = SISString.TryDec(td.value.ToString(this._spCon.SParam.AmountFormat));
                            if (td.limit_qty > 0)
                            {
                                dr["time_limit"] = td.limit_qty.ToString(this._spCon.SParam.NumberFormat);
                            }
                            break;
                        case "FQB":
                        case "FQC":
                        case "FQI":
                            dr["value"] = SISString.TryDec(td.value.ToString(this._spCon.SParam.AmountFormat));
                            break;
                        // The fields are mapped in rotation: extvalue becomes value, value becomes
                        // limit_qty, and limit_qty becomes rate.
                        case "FPC":
                        case "FPB":
                            dr["value"] = td.extvalue.ToString(this._spCon.SParam.RateFormat);
                            dr["limit_qty"] = td.value.ToString(this._spCon.SParam.NumberFormat);
                            dr["rate"] = td.limit_qty.ToString(this._spCon.SParam.NumberFormat);
                            break;
                        case "FMI":
                        case "FSI":
                        case "FHI":
                        case "FRI":
                        case "FSA":
                        case "FRA":
                        case "FMA":
                        case "FHA":
                        case "FMC":
                        case "FSC":
                        case "FRC":
                        case "FHC":
                        case "FMB":
                        case "FSB":
                        case "FRB":
                        case "FRS":
                        case "FHB":
                            dr["value"] = SISString.TryDec(td.value.ToString(this._spCon.SParam.AmountFormat));
                            dr["je"] = SISString.TryDec(td.extvalue.ToString(this._spCon.SParam.AmountFormat));
                            break;
                        //限时特惠vip (明细vip限制横向显示 vip_time_limit)
                        case "FLI":
                        case "FLA":
                        case "FLC":
                        case "FLB": 
                            dr["value"] = SISString.TryDec(td.value.ToString(this._spCon.SParam.AmountFormat));
                            // je is filled from extvalue only when giftFlag is not "1".
                            if (this._spCon.SParam.giftFlag != "1")
                            {
                                dr["je"] = SISString.TryDec(td.extvalue.ToString(this._spCon.SParam.AmountFormat));
                            }
                            if (td.limit_qty > 0)
                            {
                                dr["vip_time_limit"] = td.limit_qty.ToString(this._spCon.SParam.NumberFormat);
                            }
                            break;
                        //指定优惠vip
                        case "FVI":
                        case "FVA":
                        case "FVC":
                        case "FVB":
                            dr["value"] = SISString.TryDec(td.value.ToString(this._spCon.SParam.AmountFormat));
                            if (td.limit_qty > 0)
                            {
                                dr["vip_time_limit"] = td.limit_qty.ToString(this._spCon.SParam.NumberFormat);
                            }
                            break;
                        //特惠vip优惠多级特价/扣率
                        case "FII":
                        case "FGI":
                        case "FGA":
                        case "FIA":
                        case "FGC":
                        case "FIC":
                        case "FGB":
                        case "FIB":
                            dr["value"] = SISString.TryDec(td.value.ToString(this._spCon.SParam.AmountFormat));
                            dr["je"] = SISString.TryDec(td.extvalue.ToString(this._spCon.SParam.AmountFormat));
                            if (td.limit_qty > 0)
                            {
                                dr["vip_time_limit"] = td.limit_qty.ToString(this._spCon.SParam.NumberFormat);
                            }
                            break;
                        case "FWA":
                        case "FWC":
                        case "FWB":
                            // The four range columns are filled only when _randMode is "0". Rate
                            // and value are filled in every mode.
                            if (_randMode == "0")
                            {
                                dr["num_start"] = SISString.TryDec(td.num1.ToString(this._spCon.SParam.AmountFormat));
                                dr["num_end"] = SISString.TryDec(td.num2.ToString(this._spCon.SParam.AmountFormat));
                                dr["max_qty"] = td.limit_qty.ToString(this._spCon.SParam.NumberFormat);
                                dr["max_money"] = SISString.TryDec(td.num3.ToString(this._spCon.SParam.AmountFormat));
                            }
                            dr["rate"] = td.extvalue.ToString(this._spCon.SParam.RateFormat);
                            dr["value"] = SISString.TryDec(td.value.ToString(this._spCon.SParam.AmountFormat));
                            break;
                        default:
                            break;
                    }
                    // memo is copied only for item-level ranges (_rangeFlag "I").
                    if (this._rangeFlag == "I" && this.ucData.ExistsCol("memo"))
                    {
                        dr["memo"] = SISString.TryStr(td.memo);
                    }
                    // With a read-only spec_price column on an item range (PSI excluded),
                    // spec_price is derived rather than loaded: rate × sale_price. For example,
                    // 0.9 × 20.00 gives 18.00. It uses the rate just written by the switch above.
                    if (this._rangeFlag == "I" && this.ucData.ExistsCol("spec_price") && this.ucData.DgvData.Columns["spec_price"].ReadOnly && this._currentRuleNo != "PSI" && this.ucData.ExistsCol("rate") && this.ucData.ExistsCol("sale_price"))
                    {
                        dr["spec_price"] = SISString.TryDec(dr["rate"]) * td.sale_price;
                    }

                    //扣率，基准扣率
                    if (this.ucData.ExistsCol("dec_rate") && td.num1 >= 0)
                    {
                        // When the product matches and the column header equals the shown text,
                        // dec_rate uses NumberFormat; otherwise it uses RateFormat.
                        if (("/hbposev9/".IndexOf(_spCon.SParam.ProductId.ToLower()) >= 0) && SISString.Str2Str(this.ucData.DgvData.Columns["dec_rate"].HeaderText) == "联营扣率")
                        {
                            dr["dec_rate"] = td.num1.ToString(this._spCon.SParam.NumberFormat);
                        }
                        else
                        {
                            dr["dec_rate"] = td.num1.ToString(this._spCon.SParam.RateFormat);
                        }
                    }
                    if (this.ucData.ExistsCol("base_rate"))
                    {
                        // A null base_rate is stored as DBNull so the cell shows empty instead of
                        // zero.
                        if (td.base_rate != null)
                        {
                            if (("/hbposev9/".IndexOf(_spCon.SParam.ProductId.ToLower()) >= 0) && SISString.Str2Str(this.ucData.DgvData.Columns["base_rate"].HeaderText) == "档案联营扣率")
                            {
                                dr["base_rate"] = SISString.TryDec(td.base_rate).ToString(this._spCon.SParam.NumberFormat);
                            }
                            else
                            {
                                dr["base_rate"] = SISString.TryDec(td.base_rate).ToString(this._spCon.SParam.RateFormat);
                            }
                        }
                        else
                        {
                            dr["base_rate"] = DBNull.Value;
                        }
                    }            

                    //毛利率
                    if (this.ucData.ExistsCol("profit_rate") && this.ucData.ExistsCol("in_price"))
                    {
                        decimal xjPrice = 0;

                        if (this.ucData.ExistsCol("spec_price"))
                        {
                            xjPrice = SISString.TryDec(dr["spec_price"]);
                        }
                        else if (this.ucData.ExistsCol("sale_price"))
                        {
                            xjPrice = SISString.TryDec(dr["sale_price"]);
                        }

                        decimal inPrice = SISString.TryDec(dr["in_price"]);
                        if (xjPrice != 0)
                        {
                            dr["profit_rate"] = SISString.TryDec(((xjPrice - inPrice) / xjPrice).ToString("#0.0000"));
                        }
                        else
                        {
                            dr["profit_rate"] = DBNull.Value;
                        }
                    }

                    // The row is added only after every column is set, so the derived values read
                    // back from dr above are already the ones that get stored.
                    this.ucData.DgvData.DtSource.Rows.Add(dr);

                    //更新组合明细
                    if (ucMix.Visible || this._currentRuleNo.Substring(0, 1) == "M")
                    {
                        ucMix.TxtValue.Text = td.value.ToString(this._spCon.SParam.AmountFormat);
                        ucMix.TxtJe.Text = td.extvalue.ToString(this._spCon.SParam.AmountFormat);
                        ucMix.TxtPrice.Text = td.limit_qty.ToString(this._spCon.SParam.AmountFormat);
                    }
                }
                // The grid is bound once, after all rows are added, not row by row.
                this.ucData.DgvData.DataBind();

                //count 0 no row
                if (this.ucData.DgvData.Rows.Count > 0)
                {
                    // When there is a first editable column index greater than zero, focus moves
                    // to that cell in the first row. The grid is focused before CurrentCell is
                    // set.
                    int colIndex = this.ucData.GetFirstEditColIndex();
                    if (colIndex > 0)
                    {
                        if (!this.ucData.DgvData.Focused)
                        {
                            this.ucData.DgvData.Focus();
                        }
                        this.ucData.DgvData.CurrentCell = this.ucData.DgvData.Rows[0].Cells[colIndex];
                    }
                }
            }
            // Runs even when no detail rows were loaded. It then finds no item codes and leaves
            // the grid unchanged.
            this.InitDetailStockQty();  //初始化库存		
            if (_operTypeTemp == "C" || _operType == "C")
            {
                // Selling prices are refreshed only when either operation type is "C".
                this.InitDetailItemPrice();  //初始化商品的售价
            }

            //促销赠送的页面
            if (_sendExtList.Count > 0 && this.ucSendItem.DgvData.DtSource != null)
            {
                foreach (t_pub_plan_sendext ts in _sendExtList)
                {
                    if (ts.item_flag == "I")
                    {
                        DataRow dr = this.ucSendItem.DgvData.DtSource.NewRow();
                        if (this.ucSendItem.ExistsCol("row_id"))
                        {
                            dr["row_id"] = ts.row_id;
                        }
                        dr["item_no"] = ts.item_no;
                        dr["item_subno"] = ts.item_subno;
                        dr["item_name"] = ts.item_name;
                        dr["unit_no"] = ts.unit_no;
                        dr["item_size"] = ts.item_size;
                        dr["qty"] = ts.qty.ToString(this._spCon.SParam.NumberFormat);
                        dr["sale_price"] = SISString.TryDec(ts.sale_price.ToString(this._spCon.SParam.AmountFormat));
                        this.ucSendItem.DgvData.DtSource.Rows.Add(dr);
                    }
                    else if (ts.item_flag == "R")
                    {
                        DataRow dr = this.ucSendItem.DgvData.DtSource.NewRow();
                        if (this.ucSendItem.ExistsCol("row_id"))
                        {
                            dr["row_id"] = ts.row_id;
                        }
                        dr["value"] = ts.qty.ToString(this._spCon.SParam.NumberFormat);
                        dr["rate"] = ts.amt.ToString(this._spCon.SParam.RateFormat);
                        this.ucSendItem.DgvData.DtSource.Rows.Add(dr);
                    }
                }
                // AcceptChanges marks the loaded rows as unchanged, so only later edits count as
                // changes to the table.
                this.ucSendItem.DgvData.DtSource.AcceptChanges();
                this.ucSendItem.DgvData.DataBind();
                //光标处理
                //count 0 no row
                if (this.ucSendItem.DgvData.Rows.Count > 0)
                {
                    int colIndex = this.ucSendItem.GetFirstEditColIndex();
                    if (colIndex > 0)
                    {
                        if (!this.ucSendItem.DgvData.Focused)
                        {
                            this.ucSendItem.DgvData.Focus();
                        }
                        this.ucSendItem.DgvData.CurrentCell = this.ucSendItem.DgvData.Rows[0].Cells[colIndex];
                    }
                }
            }
            //赠品 G
            if (_sendExtList.Count > 0 && this.ucSendGift.DgvData.DtSource != null)
            {
                foreach (t_pub_plan_sendext ts in _sendExtList)
                {
                    if (ts.item_flag == "G")
                    {
                        DataRow dr = this.ucSendGift.DgvData.DtSource.NewRow();
                        if (this.ucSendGift.ExistsCol("row_id"))
                        {
                            dr["row_id"] = ts.row_id;
                        }
                        // For rule FV or MV, item_no is the send flag. For other rules, it is the
                        // gift type together with a quantity.
                        if (_ruleNo == "FV" || _ruleNo == "MV")
                        {
                            dr["send_flag"] = ts.item_no;  
                        }
                        else
                        {
                            dr["gift_type"] = ts.item_no;
                            dr["qty"] = ts.qty;
                        }
                        dr["sale_price"] = ts.amt;   
                        //起始日期，终止日期
                        dr["valid_day_mode"] = ts.valid_day_mode;
                        // valid_day is copied only when valid_day_mode is "0". Begin and end dates
                        // are copied only when they are not null.
                        if (ts.valid_day_mode == "0") {
                            dr["valid_day"] = ts.valid_day;
                        }
                        if (ts.valid_begin_date != null)
                        {
                            dr["valid_begin_date"] = ts.valid_begin_date;
                        }
                        if (ts.valid_end_date != null)
                        {
                            dr["valid_end_date"] = ts.valid_end_date;
                        }
                        if (this.ucSendGift.DgvData.Columns.Contains("start_day"))
                        {
                            dr["start_day"] = ts.start_day;
                        }
                        //门店赠送权限(依赖门店添加的权限)
                        ucSendGift.btnChoose.Visible = false;
                        if (("/issabmyv7/62/isszmv10/48/".IndexOf(_spCon.SParam.ProductId.ToLower()) >= 0))
                        {
                            ucSendGift.btnChoose.Visible = true;
                            // The optional gift columns are written only when the grid has them,
                            // because the DataRow indexer throws on an unknown column.
                            if (this.ucSendGift.DgvData.Columns.Contains("is_Specsav")) {
                                dr["is_Specsav"] = ts.is_Specsav;
                            }
                            if (this.ucSendGift.DgvData.Columns.Contains("send_Specsav")) {
                                dr["send_Specsav"] = ts.send_Specsav;
                            }
                            if (this.ucSendGift.DgvData.Columns.Contains("check_cls")) {
                                dr["check_cls"] = ts.check_cls;
                            }
                            if (this.ucSendGift.DgvData.Columns.Contains("pay_rate")) {
                                dr["pay_rate"] = ts.pay_rate;
                            }
                        }
                        this.ucSendGift.DgvData.DtSource.Rows.Add(dr);
                    }
                }
                this.ucSendGift.DgvData.DtSource.AcceptChanges();
                this.ucSendGift.DgvData.DataBind();
                //光标处理
                //count 0 no row
                if (this.ucSendGift.DgvData.Rows.Count > 0)
                {
                    int colIndex = this.ucSendGift.GetFirstEditColIndex();
                    if (colIndex > 0)
                    {
                        if (!this.ucSendGift.DgvData.Focused)
                        {
                            this.ucSendGift.DgvData.Focus();
                        }
                        this.ucSendGift.DgvData.CurrentCell = this.ucSendGift.DgvData.Rows[0].Cells[colIndex];
                    }
                }
            }

            //卡券商品
            if (_sendExtList.Count > 0 && this.ucExtItem.DgvData.DtSource != null)
            {
                foreach (t_pub_plan_sendext ts in _sendExtList)
                {
                    if (ts.item_flag == "E" || ts.item_flag == "F")
                    {
                        DataRow dr = this.ucExtItem.DgvData.DtSource.NewRow();
                        if (this.ucExtItem.ExistsCol("row_id"))
                        {
                            dr["row_id"] = ts.row_id;
                        }
                        dr["item_no"] = ts.item_no;
                        dr["item_subno"] = ts.item_subno;
                        dr["item_name"] = ts.item_name;
                        dr["unit_no"] = ts.unit_no;
                        dr["item_size"] = ts.item_size;
                        dr["flag"] = ts.item_flag;
                        dr["sale_price"] = ts.sale_price.ToString(this._spCon.SParam.AmountFormat);
                        this.ucExtItem.DgvData.DtSource.Rows.Add(dr);
                    }                    
                }
                this.ucExtItem.DgvData.DtSource.AcceptChanges();
                this.ucExtItem.DgvData.DataBind();

                //判断是卡券商品，还是许可商品
                if (this.ucExtItem.DgvData.DtSource.Rows.Count > 0)
                {
                    string flag = SISString.TryStr(this.ucExtItem.DgvData.DtSource.Rows[0]["flag"]);
                    if (flag == "E")
                    {
                        this.ucExtItem.RbExtItem.Checked = true;
                    }
                    else
                    {
                        this.ucExtItem.RbOnlItem.Checked = true;
                    }
                }
            }
        }
        /// <summary>
        /// 生成库存的查询条码，mip库因为需要index，性能
        /// </summary>
        private void InitStockQtybranchList()
        {
            // A trailing "|" is appended to the branch list text before it goes to GenBranchList,
            // along with the length of zbBranchNo. The result is stored in StockQtyBranch for
            // InitDetailStockQty.
            StockQtyBranch = _bll.GenBranchList(this.txtBranchList.Text.Trim() + "|", _spCon.SParam.zbBranchNo.Length,_spCon.SParam.ProductId);
        }
        /// <summary>
        /// 初始化明细的库存量
        /// </summary>
        public void InitDetailStockQty()
        {
            // Any failure while querying or writing stock is logged and not rethrown, so loading
            // the detail continues.
            try
            {
                // Nothing happens unless the grid has a stock_qty column.
                if (ucData.DgvData.Columns.Contains("stock_qty"))
                {
                    string sItem = "";
                    // Builds a parenthesised, quoted list of item codes, doubling each single
                    // quote. For example, A1 and B'2 become ('A1','B''2'). Rows with an empty
                    // item_no are skipped.
                    foreach (DataRow dr in this.ucData.DgvData.DtSource.Rows)
                    {
                        string itemno = SISString.TryStr(dr["item_no"]);
                        if (itemno.Length > 0)
                        {
                            if (sItem == "")
                            {
                                sItem = "('" + itemno.Replace("'", "''") + "'";
                            }
                            else
                            {
                                sItem = sItem + ",'" + itemno.Replace("'", "''") + "'";
                            }
                        }
                    }
                    // An empty list means no query is made and no rows change.
                    if (sItem.Length > 0)
                    {
                        sItem = sItem + ")";
                        // The branch list comes from StockQtyBranch, so InitStockQtybranchList
                        // must have run first.
                        DataTable tbf = this._bll.GetStockQty(this.StockQtyBranch, sItem, _spCon.SParam.zbBranchNo.Length, _spCon.SParam.ProductId);
                        if (tbf != null && tbf.Rows.Count > 0)
                        {
                            foreach (DataRow dr in this.ucData.DgvData.DtSource.Rows)
                            {
                                string itemno = SISString.TryStr(dr["item_no"]);
                                // Only the first matching stock row is used. The item code is
                                // escaped the same way inside the Select filter.
                                DataRow[] drList = tbf.Select("item_no='" + itemno.Replace("'", "''") + "'");
                                if (drList.Length > 0)
                                {
                                    decimal d = SISString.TryDec(drList[0]["stock_qty"]);
                                    dr["stock_qty"] = d;
                                }
                                else
                                {
                                    // Items missing from the result are shown with a stock of 0
                                    // rather than left empty.
                                    dr["stock_qty"] = 0;
                                }
                            }
                        }
                        else
                        {
                            // If the query returns no rows or null, every row gets 0.
                            foreach (DataRow dr in this.ucData.DgvData.DtSource.Rows)
                            {
                                dr["stock_qty"] = 0;
                            }
                        }
                        // AcceptChanges marks the filled stock values as unchanged. It also
                        // accepts any pending changes in the detail table.
                        this.ucData.DgvData.DtSource.AcceptChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("刷新明细库存失败：" + ex.Message, false);
            }
        }
        #endregion
    }
}
