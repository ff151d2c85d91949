/*
 * Business layer for promotion plans: almost every public method hands its arguments to one
 * PromSheetMasterDal held in _dal and returns that layer's result unchanged. The constructor binds
 * _dal to the current context, and InitPromList reads the product id from that context to decide
 * which promotion types to offer. The query methods map DataTables into model objects one row at a
 * time, giving null or an empty list when no rows come back. EndSheetDetail closes a single detail
 * row and then closes the whole plan once no detail rows remain. GenBranchList turns a
 * '|'-separated list of branch codes into a quoted, parenthesised SQL list.
 */
using System;
using System.Collections.Generic;
using PubConsole.Model;
using System.Data;
using System.Data.SqlClient;
using PubConsole.DAL;
using System.Windows.Forms;
using PubConsole.Properties;

namespace PubConsole
{
    /// <summary>
    /// 促销单业务层
    /// </summary>
    public class PromSheetMasterBll : BaseSheetBll
    {
        /// <summary>
        /// Data object behind nearly every method here. It is the one instance whose SpCont the
        /// constructor sets, so InitPromList depends on this field and not on CommDal.
        /// </summary>
        PromSheetMasterDal _dal;

        #region 初始构造方法
        /// <summary>
        /// 构造方法
        /// </summary>
        public PromSheetMasterBll()
        {
           
            // Base-class data object, created separately from _dal. The constructor sets SpCont
            // only on _dal and never on this instance.
            this.CommDal = new PromSheetMasterDal(InterfaceFlag.Prom);

            _dal = new PromSheetMasterDal(InterfaceFlag.Prom);
            // Must run before InitPromList, which reads _dal.SpCont.SParam.ProductId to decide
            // whether to add the PM and FW types.
            _dal.SpCont = SpContext.GetMcContext();
            
        }
        #endregion

        /// <summary>
        /// 根据id获得一个实体
        /// </summary>
        public override IEntity GetEntity(string plan_no)
        {
            // Runs the same master query as GetMasterByPlanNo. Only the first row is mapped, so
            // any further matching rows are ignored.
            DataTable dt = _dal.GetMasterByPlanNo(plan_no);
            if (dt != null && dt.Rows.Count > 0)
                return DataRowToIEntityNew(dt.Rows[0]);
            // A missing plan is reported as null, not as an empty entity, so callers must check
            // the result before casting or using it.
            return null;
        }
        /// <summary>
        /// 调用存储过程生成促销方案
        /// </summary>
        /// <param name="param"></param>
        /// <param name="branch_no"></param>
        public void PromTrans(PromTransClass param, string branch_no)
        {
            try
            {
                // The data layer does all the work; this layer adds no checks on param or
                // branch_no.
                _dal.PromTrans(param, branch_no);
            }
            catch (Exception err)
            {
                // Any exception from the data layer goes back to the caller unchanged in type;
                // nothing is recovered or logged here.
                throw err;
            }
        }

        /// <summary>
        /// 获取活动方案对应的shop码
        /// </summary>
        /// <param name="plan_no"></param>
        /// <returns></returns>
        public string GetPlanRuleNo(string plan_no)
        {
            // Plain pass-through; the plan number is not checked here.
            return _dal.GetPlanRuleNo(plan_no);
        }

        /// <summary>
        /// 初始化促销方式信息
        /// </summary>
        /// <returns></returns>
        public List<PromInfo> InitPromList()
        {
            // Types are added in groups tagged by the fifth argument: P first, then D, F and M.
            // Callers receive them in exactly this Add order, so moving a line changes the order
            // users see.
            List<PromInfo> list = new List<PromInfo>();
            #region 已更改
            //----------------商品促销BEGIN---------------
            //添加促销类型
            list.Add(new PromInfo("PS", "商品特价", "商品特价促销", "商品特价促销", "P", Resources._2001));
            list.Add(new PromInfo("PT", "时段特价", "商品在日期范围内的指定时间里执行特价", "商品在日期范围内的指定时间里执行特价", "P", Resources._2002));
            list.Add(new PromInfo("PQ", "件数特价", "商品买满一定数量执行特价", "选择的商品买满一定数量时执行新价格，\r\n例如：原价150元的玉兰油买满2瓶则每瓶特价140元。", "P", Resources._2003));
            list.Add(new PromInfo("PG", "条件组合特价", "不同组之间商品组合销售时享受特价", "不同组之间商品组合销售时享受特价。", "P", Resources._2004));
            list.Add(new PromInfo("PE", "偶数特价", "选择的商品购买数量为双数时，偶数行特价，奇数行保持原价", "选择的商品购买数量为双数时，偶数行特价，奇数行保持原价，\r\n例如：原价50的饮料买第一杯原价，第二杯特价，第三杯原价，第四杯特价，以此类推。", "P", Resources._2005));
            // The product id is lowercased and looked up as a substring of the slash-joined list.
            // When it is found, PM is added right after PE and reuses the same resource as PS.
            if ("hbposv10/hbposv11/hbposev9/hbposepro/okbh11".IndexOf(_dal.SpCont.SParam.ProductId.ToLower()) >= 0)//pc端增加DM促销
            {
                // Only this P-group entry depends on the product id; every other P entry is added
                // unconditionally.
                list.Add(new PromInfo("PM", "DM促销单", "商品在指定日期范围内执行特价", "商品在指定日期范围内执行特价", "P", Resources._2001));
            }
            #endregion
            #region 外购
            //----------------商品促销BEGIN---------------
            list.Add(new PromInfo("DD", "直接折扣", "针对选择的范围，进行直接折扣", "针对选择的范围，进行直接折扣，例如：全场打95折、某一类别/品牌打9折、特定商品打8折。", "D", Resources._1001));
            // Each D entry gets its own resource, from _1001 to _1004, in the order they are
            // added.
            list.Add(new PromInfo("DA", "买满多少金额折扣", "针对选择的范围，买满多少金额进行折扣", "针对选择的范围，买满多少金额进行折扣，\r\n例如：全场买满100元打95折、某一类别品牌买满100元打9折、特定商品买满100元打8折。", "D", Resources._1002));
            list.Add(new PromInfo("DQ", "件数折(量贩促销)", "针对选择的范围，买满多少数量进行折扣", "针对选择的范围，买满多少数量进行折扣，\r\n例如：全场买满10个打95折、某一类别/品牌买满10个打9折、特定商品买满10个打8折。\r\n编码重复录入，即可实现量贩促销。 ", "D", Resources._1003));
            list.Add(new PromInfo("DM", "任选折(混合)", "买满任选数量享受不同的折扣", "买满任选数量享受不同的折扣，\r\n例如：任选2件8折，任选3件7折。", "D", Resources._1004));

            //----------------单品多买促销BEGIN---------------
            list.Add(new PromInfo("FS", "买满N元送M元", "买满一定金额，送一定金额", "买满一定金额，送一定金额，例如买满100元送20元。", "F", Resources._3001));
            // In the F group the resource numbers mostly rise with the Add order. FM and FH both
            // use _3010, and FV uses _30101.
            list.Add(new PromInfo("FR", "买满N元减M元", "买满一定金额，减一定金额", "买满一定金额，减一定金额，例如买满100元减10元。", "F", Resources._3002));
            list.Add(new PromInfo("FI", "买满N元加M元送商品", "买满一定金额，加一定金额，赠送商品", "买满一定金额，加一定金额，赠送商品，\r\n例如买满100元加10元送商品A或者B。", "F", Resources._3003));
            list.Add(new PromInfo("FG", "买满N个商品加M元送赠品/礼券", "买满一定数量，加一定金额，赠送商品/礼券", "买满一定数量，加一定金额，赠送商品/礼券，\r\n例如买1个牙膏加10元送赠品A或者B。", "F", Resources._3004));
            list.Add(new PromInfo("FL", "买满N元送购物券", "买满一定金额送一定金额购物券", "买满一定金额送一定金额购物券,例如买满100元送20元购物券。", "F", Resources._3005));
            list.Add(new PromInfo("FQ", "累计买满N个数量赠送M个商品/礼券", "累计买满一定的数量即可赠送商品", "累计买满一定的数量即可赠送商品，固定送，\r\n例如累计买满10个送1个，累计买满20个还是送1个。 ", "F", Resources._3006));
            list.Add(new PromInfo("FM", "买满N个商品减M元", "买满一定数量，减一定金额", "买满一定数量，减一定金额，\r\n例如买1罐奶粉立减10元。", "F", Resources._3010));
            // Same resource as FM, so these two types share the same artwork or icon wherever the
            // resource is shown.
            list.Add(new PromInfo("FH", "N件商品M元", "购买N件商品M元", "购买N件商品M元，例如2件商品100元。", "F", Resources._3010));
            //买满 n 送储值
            list.Add(new PromInfo("FV", "买满N元送储值", "买满一定金额送一定储值金额", "买满一定金额送一定储值金额,\r\n例如买满100元送20元储值。", "F", Resources._30101));
            // This product-id list differs from the PM list above. It uses the same lowercase
            // substring test, and when the id matches, FW is added after FV.
            if ("hbposv10/okbh11/hbposepro/hbposev9".IndexOf(_dal.SpCont.SParam.ProductId.ToLower()) >= 0)//pc端增加随机立减单
            {

                // Reuses the FS resource rather than a resource of its own.
                list.Add(new PromInfo("FW", "随机立减/送券", "买满一定金额，随机减金额或送券", "买满一定金额，随机减金额或送券，例如买满100元随机减1到10元或随机送一张10元购物券。", "F", Resources._3001));

            }

            //----------------自由搭配促销BEGIN---------------
            //混合
            list.Add(new PromInfo("MS", "混合买满N元送M元", "混合买满一定金额，送一定金额", "混合买满一定金额，送一定金额，例如买满100元送20元。", "M", Resources._4001));
            // The M entries mirror several F entries (MS/FS, MR/FR, MI/FI, MG/FG, ML/FL, MM/FM,
            // MH/FH) and have their own 4xxx resources. MM and MH share _4010.
            list.Add(new PromInfo("MR", "混合买满N元减M元", "混合买满一定金额，减一定金额", "混合买满一定金额，减一定金额，例如买满100元减10元。", "M", Resources._4002));
            list.Add(new PromInfo("MI", "混合买满N元加M元送商品", "混合买满一定金额，加一定金额，赠送商品", "混合买满一定金额，加一定金额，赠送商品，\r\n例如买满100元加10元送商品A或者B。", "M", Resources._4003));
            list.Add(new PromInfo("MG", "混合买满N个商品加M元送赠品/礼券", "混合买满一定数量，加一定金额，赠送商品/礼券", "混合买满一定数量，加一定金额，赠送商品/礼券，\r\n例如买1个牙膏加10元送赠品A或者B。", "M", Resources._4004));
            list.Add(new PromInfo("ML", "混合买满N元送购物券", "混合买满一定金额送一定金额购物券", "混合买满一定金额送一定金额购物券,\r\n例如买满100元送20元购物券。", "M", Resources._4005));

            // MP has no F counterpart and is the only entry that uses _4007.
            list.Add(new PromInfo("MP", "混合买满N个商品低价商品折扣", "混合买满N个商品其中最低价的M个商品折扣", "混合买满N个商品其中最低价的M个商品折扣，\r\n例如买2件其中1件折扣，折扣为0时，表示赠送。", "M", Resources._4007));
            list.Add(new PromInfo("MM", "混合买满N个商品减M元", "混合买满一定数量，减一定金额", "混合买满一定数量，减一定金额，例如买1罐奶粉立减10元。", "M", Resources._4010));
            list.Add(new PromInfo("MH", "混合N件商品M元", "混合购买N件商品M元", "混合购买N件商品M元，例如2件商品100元。", "M", Resources._4010));
            #endregion

            // A new list is built on every call, so callers can change it without affecting later
            // calls.
            return list;
        }

        /// <summary>
        /// 根据计划单号获取计划明细
        /// </summary>
        /// <param name="plan_no"></param>
        /// <returns></returns>
        public List<t_pub_plan_detail> GetDetailData(string plan_no)
        {
            // Starts empty, so a null table or a table with no rows gives an empty list rather
            // than null.
            List<t_pub_plan_detail> goodsList = new List<t_pub_plan_detail>();
            DataTable dt = _dal.GetDetaiByPlanNo(plan_no);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    // Rows are mapped in table order, so the list keeps whatever order the data
                    // layer's query returns.
                    t_pub_plan_detail model = DataRowToDetailModel(row);
                    goodsList.Add(model);
                }
            }
            return goodsList;
        }

        /// <summary>
        /// 获取打印报表中打印数据
        /// </summary>
        /// <param name="objWhere"></param>
        /// <returns></returns>
        public virtual DataTable GetDataForSheetProm(SheetQueryParamsEntity objWhere)
        {
            // Virtual, so a subclass can supply different print data; by default it returns the
            // data layer's table unchanged.
            return _dal.GetDataForSheetProm(objWhere);
        }

        /// <summary>
        /// 获取主表数据表
        /// </summary>
        /// <param name="plan_no"></param>
        /// <returns></returns>
        public DataTable GetMasterByPlanNo(string plan_no)
        {
            // Returns the same rows GetEntity reads, without mapping them; callers must handle
            // null or an empty table themselves.
            return _dal.GetMasterByPlanNo(plan_no);
        }

        /// <summary>
        /// 获取会员价格类型
        /// </summary>
        /// <returns></returns>
        public DataTable GetPromVipType()
        {
            // Raw table from the data layer; no rows are filtered or reshaped here.
            return _dal.GetPromVipType();
        }

        /// <summary>
        /// 获取促销单名称
        /// </summary>
        /// <param name="rule_no"></param>
        /// <param name="range_flag"></param>
        /// <returns></returns>
        public string GetRuleNmae(string rule_no, string range_flag)
        {
            // Both arguments are passed through unchanged; the data layer decides how range_flag
            // affects the lookup.
            return _dal.GetRuleNmae(rule_no, range_flag);
        }

        /// <summary>
        /// 获取辅柜
        /// </summary>
        /// <param name="plan_no"></param>
        /// <returns></returns>
        public DataTable GetDetail_bByPlanNo(string plan_no)
        {
            // This overload takes only the plan number, while GetDetail_bData calls the
            // two-argument form that also takes a branch.
            return _dal.GetDetail_bByPlanNo(plan_no);
        }

        /// <summary>
        /// 获取限定条件
        /// </summary>
        /// <returns></returns>
        public DataTable GetLimit()
        {
            // Takes no arguments and returns the data layer's table as is.
            return _dal.GetLimit();
        }

        /// <summary>
        /// 获取参与门店
        /// </summary>
        /// <param name="plan_no"></param>
        /// <returns></returns>
        public DataTable GetPlanBranchName(string plan_no)
        {
            // The result is not cached; every call queries again through _dal.
            return _dal.GetPlanBranchName(plan_no);
        }

        /// <summary>
        /// 获取流程表流程描述
        /// </summary>
        /// <param name="plan_no"></param>
        /// <returns></returns>
        public List<t_pub_plan_flow> GetDetailFlowData(string plan_no)
        {
            // A null or empty table gives an empty list, never null.
            List<t_pub_plan_flow> goodsList = new List<t_pub_plan_flow>();
            DataTable dt = _dal.GetDetailFlowByPlanNo(plan_no);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    // Each row is mapped by DataRowToDetailFlowModel, which parses begin_date and
                    // end_date only when they are non-empty.
                    t_pub_plan_flow model = DataRowToDetailFlowModel(row);
                    goodsList.Add(model);
                }
            }
            return goodsList;
        }

        /// <summary>
        /// 查询辅柜数据
        /// </summary>
        /// <param name="plan_no"></param>
        /// <param name="branch_no"></param>
        /// <returns></returns>
        public List<t_pub_plan_detail_b> GetDetail_bData(string plan_no, string branch_no)
        {
            // Same pattern as GetDetailData, but the branch number narrows the query through the
            // two-argument data-layer overload.
            List<t_pub_plan_detail_b> goodsList = new List<t_pub_plan_detail_b>();
            DataTable dt = _dal.GetDetail_bByPlanNo(plan_no, branch_no);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    // Every mapped row has base_rate set either to the sup_ly_rate value or to
                    // null.
                    t_pub_plan_detail_b model = DataRowToDetail_bModel(row);
                    goodsList.Add(model);
                }
            }
            return goodsList;
        }

        /// <summary>
        /// 查询促送商品数据
        /// </summary>
        /// <param name="plan_no"></param>
        /// <param name="branch_no"></param>
        /// <param name="productId"></param>
        /// <returns></returns>
        public List<t_pub_plan_sendext> GetDetailSendExtData(string plan_no, string branch_no,string  productId="")
        {
            // productId is not used by the query. It only reaches the row mapping, where it
            // decides whether the extra gift columns are read.
            List<t_pub_plan_sendext> goodsList = new List<t_pub_plan_sendext>();
            DataTable dt = _dal.GetSendExtByPlanNo(plan_no, branch_no);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    // Passing productId through means each row checks the product list and
                    // item_flag on its own.
                    t_pub_plan_sendext model = DataRowToSendExtModel(row,productId);
                    goodsList.Add(model);
                }
            }
            return goodsList;
        }

        #region 根据表记录适应调整为实体信息
        /// <summary>
        /// 根据表记录适应调整为实体信息
        /// </summary>
        public IEntity DataRowToIEntityNew(System.Data.DataRow row)
        {
            // Builds the master model field by field; the caller receives it typed as IEntity.
            t_pub_plan_master model = new t_pub_plan_master();

            // Calling ToString first turns a DBNull column into an empty string before TryStr sees
            // it.
            model.plan_no = SISString.TryStr(row["plan_no"].ToString());//计划单号
            model.plan_name = SISString.TryStr(row["plan_name"].ToString());//计划名称
            model.plan_memo = SISString.TryStr(row["plan_memo"].ToString());//计划说明
            // Dates are parsed only when the column text is non-empty, so an empty column leaves
            // the model's default. DateTime.Parse throws on non-empty text it cannot read, and
            // nothing here catches that.
            if (row["begin_date"] != null && row["begin_date"].ToString() != "")//开始时间
            {
                model.begin_date = DateTime.Parse(row["begin_date"].ToString());
            }
            if (row["end_date"] != null && row["end_date"].ToString() != "")//截止时间
            {
                model.end_date = DateTime.Parse(row["end_date"].ToString());
            }
            // Going by the inline note, week is a seven-character mask; it is stored exactly as
            // read.
            model.week = SISString.TryStr(row["week"].ToString());//星期(七位字符1允许0不允许)
            model.vip_type = SISString.TryStr(row["vip_type"].ToString());//会员价格类型

            if (row["oper_date"] != null && row["oper_date"].ToString() != "")
            { model.oper_date = DateTime.Parse(row["oper_date"].ToString()); }//录入日期

            model.oper_man = SISString.TryStr(row["oper_man"].ToString());//录入员
            if (row["confirm_date"] != null && row["confirm_date"].ToString() != "")//确认日期
            {
                model.confirm_date = DateTime.Parse(row["confirm_date"].ToString());
            }
            model.confirm_man = SISString.TryStr(row["confirm_man"].ToString());//确认员
            if (row["stop_date"] != null && row["stop_date"].ToString() != "")//取消日期
            {
                model.stop_date = DateTime.Parse(row["stop_date"].ToString());
            }
            model.stop_man = SISString.TryStr(row["stop_man"].ToString());//取消员
            
            model.approve_flag = SISString.TryStr(row["approve_flag"].ToString());//审批标记
            
            model.rule_no = SISString.TryStr(row["rule_no"].ToString());//计划类型编码
            
            model.range_flag = SISString.TryStr(row["range_flag"].ToString());//门店参与范围标记
            model.oper_branch = SISString.TryStr(row["oper_branch"].ToString());//录入营业部
            
            model.Multiple_Flag = SISString.TryStr(row["multiple_flag"].ToString());//累计销售标记
            
            // Decimal columns are assigned only when non-empty; otherwise the model keeps its
            // default. The same applies to ex_amt, ex_amt1, sale_price, et_give_qty and
            // vipnew_inqty.
            if (row["amt"] != null && row["amt"].ToString() != "")
                model.amt = SISString.TryDec(row["amt"].ToString());//累计销售金额

            if (row["ex_amt"] != null && row["ex_amt"].ToString() != "")
                model.ex_amt = SISString.TryDec(row["ex_amt"].ToString());//附加金额
            if (row["ex_amt1"] != null && row["ex_amt1"].ToString() != "")
                model.ex_amt1 = SISString.TryDec(row["ex_amt1"].ToString());//附加金额
            model.is_time = SISString.TryStr(row["is_time"].ToString());//是否时段促销
            model.time_begin = SISString.TryStr(row["time_begin"].ToString());
            // The time strings are validated by putting today's date, in yyyy-MM-dd form, in front
            // and trying to parse the result. Only the outcome matters: a time that parses is kept
            // as read, and one that fails is replaced.
            DateTime dtChkTime = System.DateTime.Now;
            string dtToday = dtChkTime.ToString("yyyy-MM-dd");
            DateTime dtValSql;
            // For example, '08:30' parses and stays '08:30', while '25:00' or an empty value fails
            // and becomes '00:00:00', the start of the day.
            if (!System.DateTime.TryParse(dtToday + " " + model.time_begin, out dtValSql))
            {
                model.time_begin = "00:00:00";
            }
            model.time_end = SISString.TryStr(row["time_end"].ToString());
            // A failed end time falls back to '23:59:59'. With both fallbacks, a missing or
            // unreadable window covers the whole day.
            if (!System.DateTime.TryParse(dtToday + " " + model.time_end, out dtValSql))
            {
                model.time_end = "23:59:59";
            }
            model.card_limit = SISString.TryStr(row["card_limit"].ToString());
            model.cross_flag = SISString.TryStr(row["cross_flag"].ToString());//跨日促销标记
            if (row["sale_price"] != null && row["sale_price"].ToString() != "")
                model.sale_price = SISString.TryDec(row["sale_price"].ToString());
            model.notacc_flag = SISString.TryStr(row["notacc_flag"].ToString());
            model.gift_type = SISString.TryStr(row["gift_type"].ToString());
            model.sect_dis = SISString.TryStr(row["sect_dis"].ToString());
            model.over_nodis = SISString.TryStr(row["over_nodis"].ToString());
            if (row["et_give_qty"] != null && row["et_give_qty"].ToString() != "")
                model.et_give_qty = SISString.TryDec(row["et_give_qty"].ToString());
            // Only the exact text '1' maps to true; '0', empty or any other value gives false. The
            // same holds for orgi_compute and pub_flag.
            model.orgi_cond = SISString.TryStr(row["orgi_cond"].ToString()) == "1" ? true : false;
            model.orgi_compute = SISString.TryStr(row["orgi_compute"].ToString()) == "1" ? true : false;
            model.pub_flag = SISString.TryStr(row["pub_flag"].ToString()) == "1" ? true : false;
            model.oper_branch = SISString.TryStr(row["oper_branch"].ToString());
            // VipNew_Flag stays a string, while the related quantity below is read as a decimal
            // only when present.
            model.VipNew_Flag = SISString.TryStr(row["vipnew_flag"].ToString());
            
            if (row["vipnew_inqty"] != null && row["vipnew_inqty"].ToString() != "")
            {
                model.VipnewInqty = SISString.TryDec(row["vipnew_inqty"].ToString());
            }
            //促销单互斥标志
            if (row["mutex_plan"] != null && row["mutex_plan"].ToString() != "")
            { model.mutex_plan = SISString.TryStr(row["mutex_plan"].ToString()); }
            //促销单付款方式限制
            if (row["no_paywaylist"] != null && row["no_paywaylist"].ToString() != "")
            { model.no_paywaylist = SISString.TryStr(row["no_paywaylist"].ToString()); }
            // other1 to other3 are copied as text with no interpretation.
            model.other1 = SISString.TryStr(row["other1"].ToString());
            model.other2 = SISString.TryStr(row["other2"].ToString());
            model.other3 = SISString.TryStr(row["other3"].ToString());
            return model;
        }

        /// <summary>
        /// 根据表记录适应调整为实体信息
        /// </summary>
        public t_pub_plan_detail_b DataRowToDetail_bModel(System.Data.DataRow row)
        {
            // Unlike the master mapping, numeric columns here go through TryDec or TryInt without
            // a non-empty check. Empty text is therefore left to those helpers.
            t_pub_plan_detail_b model = new t_pub_plan_detail_b();

            model.plan_no = SISString.TryStr(row["plan_no"].ToString());
            // row_id is converted with TryInt; the other row mappers also read their row_id this
            // way.
            model.row_id = SISString.TryInt(row["row_id"].ToString());//行号
            model.range_flag = SISString.TryStr(row["range_flag"].ToString());//范围标志
            model.item_no = SISString.TryStr(row["item_no"].ToString());//参与品牌,商品类别,门店号，或促销商品
            model.item_subno = SISString.TryStr(row["item_subno"].ToString());//促销类别
            // According to the inline notes, value, extvalue and limit_qty mean different things
            // depending on range_flag and rule_no. This mapper copies them as is, so their meaning
            // must be worked out at the point of use.
            model.value = SISString.TryDec(row["value"].ToString());//汇总进货价(if range_flag='G' then val2)折扣(if rule_no='D' then val2)指定金额(if rule_no='M' then val2)(满赠_赠送商品数量)
            model.extvalue = SISString.TryDec(row["extvalue"].ToString());//附加条件(if range_flag='G' then val3)加价金额(if rule_no='D' then val3)附加金额(if rule_no='M' then val3)(满赠_赠送比例)
            model.limit_qty = SISString.TryDec(row["limit_qty"].ToString());//限购量(if range_flag='G' then val3)每笔赠送上限(if rule_no='M' then val1)
            // group_id stays text even though, per the note, it holds a group number.
            model.group_id = SISString.TryStr(row["group_id"].ToString());//组号(0停用1启用)(if rule_no='M' or range_flag='D' then group_id='0'否则group_id='1')(这个是用在条件组合特价的组号-->区分套餐内商品的组号)
            model.begin_time = SISString.TryStr(row["begin_time"].ToString());
            model.end_time = SISString.TryStr(row["end_time"].ToString());
            model.num1 = SISString.TryDec(row["num1"].ToString());
            model.num2 = SISString.TryDec(row["num2"].ToString());
            model.num3 = SISString.TryDec(row["num3"].ToString());
            model.other1 = SISString.TryStr(row["other1"].ToString());
            model.other2 = SISString.TryStr(row["other2"].ToString());
            model.other3 = SISString.TryStr(row["other3"].ToString());
            model.memo = SISString.TryStr(row["memo"].ToString());
            model.item_name = SISString.TryStr(row["item_name"].ToString());
            model.unit_no = SISString.TryStr(row["unit_no"].ToString());
            model.item_size = SISString.TryStr(row["item_size"].ToString());
            model.sale_price = SISString.TryDec(row["sale_price"].ToString());
            model.in_price = SISString.TryDec(row["in_price"].ToString());

            //UI展示扣率
            try
            {
                // sup_ly_rate is optional. DBNull gives null, and the object is passed to TryDec
                // directly rather than as a string.
                if (row["sup_ly_rate"] != null && row["sup_ly_rate"] != DBNull.Value)
                {
                    model.base_rate = SISString.TryDec(row["sup_ly_rate"]);
                }
                else
                {
                    model.base_rate = null;
                }

            }
            catch (Exception)
            {
                // The catch also turns a table without a sup_ly_rate column into null, because the
                // DataRow indexer throws for an unknown column name. Mapping therefore never fails
                // on this column.
                model.base_rate = null;
            }
            return model;
        }
        #endregion


        #region 根据表记录适应调整实体信息
        /// <summary>
        /// 根据表记录适应调整实体信息
        /// </summary>
        public t_pub_plan_detail DataRowToDetailModel(System.Data.DataRow row)
        {
            // Maps only four columns; any other columns in the row are ignored.
            t_pub_plan_detail detail = new t_pub_plan_detail();

            detail.plan_no = SISString.TryStr(row["plan_no"].ToString());//计划单号
            detail.row_id = SISString.TryInt(row["row_id"].ToString());//行号
            // rule_para and rule_val are both kept as text and converted later by whatever code
            // reads them.
            detail.rule_para = SISString.TryStr(row["rule_para"].ToString());//规则参数
            detail.rule_val = SISString.TryStr(row["rule_val"].ToString());//规则值
            return detail;
        }
        #endregion

        #region 根据表记录适应调整实体信息
        /// <summary>
        /// 根据表记录适应调整实体信息
        /// </summary>
        public t_pub_plan_flow DataRowToDetailFlowModel(System.Data.DataRow row)
        {
            // Flow rows have their own begin_time and end_time. Unlike time_begin and time_end in
            // the master mapping, these are not checked or defaulted.
            t_pub_plan_flow reModel = new t_pub_plan_flow();

            reModel.plan_no = SISString.TryStr(row["plan_no"].ToString());//计划单号
            reModel.plan_name = SISString.TryStr(row["plan_name"].ToString());//计划名称
            reModel.plan_desc = SISString.TryStr(row["plan_desc"].ToString());//计划描述
            reModel.rule_no = SISString.TryStr(row["rule_no"].ToString());//规则编号
            reModel.vip_type = SISString.TryStr(row["vip_type"].ToString());//VIP类型
            // Same empty-check-then-Parse rule as the master mapping: empty leaves the default,
            // and unreadable text throws.
            if (row["begin_date"] != null && row["begin_date"].ToString() != "")
            {
                reModel.begin_date = System.DateTime.Parse(row["begin_date"].ToString());//开始日期
            }
            if (row["end_date"] != null && row["end_date"].ToString() != "")
            {
                reModel.end_date = System.DateTime.Parse(row["end_date"].ToString());//结束时期
            }
            reModel.week = SISString.TryStr(row["week"].ToString());//促销星期
            reModel.begin_time = SISString.TryStr(row["begin_time"].ToString());//开始时间
            reModel.end_time = SISString.TryStr(row["end_time"].ToString());//结束时间
            // group_no is converted to an int here, whereas t_pub_plan_detail_b keeps its group_id
            // as a string.
            reModel.group_no = SISString.TryInt(row["group_no"].ToString());//商品组号
            reModel.item_clsno = SISString.TryStr(row["item_clsno"].ToString());//商品类别编码
            reModel.item_brandno = SISString.TryStr(row["item_brandno"].ToString());//商品品牌编码
            reModel.item_no = SISString.TryStr(row["item_no"].ToString());//商品编码
            reModel.branch_no = SISString.TryStr(row["branch_no"].ToString());//门店编码
            // Amount, rate and price columns are read through TryDec with no empty check.
            reModel.amt = SISString.TryDec(row["amt"].ToString());//累计销售金额
            reModel.ex_amt = SISString.TryDec(row["ex_amt"].ToString());
            reModel.rate = SISString.TryDec(row["rate"].ToString());//折扣率
            reModel.sale_price = SISString.TryDec(row["sale_price"].ToString());//折后价
            reModel.price = SISString.TryDec(row["price"].ToString());//原价
            reModel.limit = SISString.TryDec(row["limit"].ToString());
            reModel.limit_vip = SISString.TryDec(row["limit_vip"].ToString());//vip限量
            reModel.ex_amt1 = SISString.TryDec(row["ex_amt1"].ToString());
            reModel.gift_type = SISString.TryStr(row["gift_type"].ToString());

            return reModel;
        }
        #endregion

        #region 根据表记录适应调整实体信息
        /// <summary>
        /// 根据表记录适应调整实体信息
        /// </summary>
        public t_pub_plan_sendext DataRowToSendExtModel(System.Data.DataRow row, string productId="")
        {
            // productId only controls the optional block at the end; all other columns are read
            // for every row.
            t_pub_plan_sendext model = new t_pub_plan_sendext();

            model.plan_no = SISString.TryStr(row["plan_no"].ToString());//计划单号
            model.row_id = SISString.TryInt(row["row_id"].ToString());//行号
            model.item_flag = SISString.TryStr(row["item_flag"].ToString());//执行状态
            model.item_no = SISString.TryStr(row["item_no"].ToString());//商品编码
            model.item_subno = SISString.TryStr(row["item_subno"].ToString());//商品子码
            model.qty = SISString.TryDec(row["qty"].ToString());//商品数量
            model.amt = SISString.TryDec(row["amt"].ToString());//商品金额
            model.valid_day_mode = SISString.TryStr(row["valid_day_mode"].ToString());//券的有效期计算模式
            // valid_day goes through TryInt, while the validity dates below are parsed only when
            // present.
            model.valid_day = SISString.TryInt(row["valid_day"].ToString());//有效天数
            // The validity dates follow the same rule as elsewhere: empty leaves the default, and
            // unreadable text throws from DateTime.Parse.
            if (row["valid_begin_date"] != null && row["valid_begin_date"].ToString() != "")
            {
                model.valid_begin_date = System.DateTime.Parse(row["valid_begin_date"].ToString());//券有效期开始时间
            }
            if (row["valid_end_date"] != null && row["valid_end_date"].ToString() != "")
            {
                model.valid_end_date = System.DateTime.Parse(row["valid_end_date"].ToString());//券有效期终止时间
            }
            model.item_name = SISString.TryStr(row["item_name"].ToString());//商品名称
            model.unit_no = SISString.TryStr(row["unit_no"].ToString());//商品单位
            model.item_size = SISString.TryStr(row["item_size"].ToString());//商品规格
            model.sale_price = SISString.TryDec(row["sale_price"].ToString());//商品售价            
            // start_day is read as an integer with no empty check.
            model.start_day = SISString.TryInt(row["start_day"].ToString());

            //是否配眼镜赠送，配眼镜赠送项目，考核类别
            if ("/issabmyv7/62/isszmv10/48/".IndexOf(productId.ToLower()) >= 0 && model.item_flag == "G")
            {
                // Any exception while reading them, such as a missing column, is swallowed. Fields
                // set before the failure keep their values, the rest stay at their defaults, and
                // the model is still returned.
                try
                {
                    if (row["is_Specsav"] != null && row["is_Specsav"].ToString() != "")
                    {
                        model.is_Specsav = SISString.TryStr(row["is_Specsav"].ToString());//是否配眼镜赠送
                    }
                    if (row["send_Specsav"] != null && row["send_Specsav"].ToString() != "")
                    {
                        model.send_Specsav = SISString.TryStr(row["send_Specsav"].ToString());//项目编号
                    }
                    if (row["check_cls"] != null && row["check_cls"].ToString() != "")
                    {
                        model.check_cls = SISString.TryStr(row["check_cls"].ToString());//考核类别
                    }
                    if (row["pay_rate"] != null && row["pay_rate"].ToString() != "")
                    {
                        model.pay_rate = SISString.TryDec(row["pay_rate"].ToString());
                    }
                }
                catch (Exception)
                {
                }
            }

            // Always returns a model; only the optional fields can be missing.
            return model;
        }
        #endregion

        #region ""

        /// <summary>
        /// Both this method and GetPayInSum take the same four arguments, pass them straight
        /// through and return the data layer's decimal.
        /// </summary>
        public decimal GetCashierDaySum(DateTime dtiOperDate, string cashierNo, string branchNo, string payWay)
        {
            return _dal.GetCashierDaySum(dtiOperDate, cashierNo, branchNo, payWay);
        }

        /// <summary>
        /// 查询促销单参与门店表及相关同步门店
        /// </summary>
        /// <param name="plan_no"></param>
        /// <returns></returns>
        public DataTable GetPromBranch(string plan_no)
        {
            // Returns the data layer's table for the plan; this layer adds no filtering.
            return _dal.GetPromBranch(plan_no);
        }

        /// <summary>
        /// 根据门店LIST获取门店信息
        /// </summary>
        /// <param name="branchList"></param>
        /// <returns></returns>
        public DataTable GetPromBranchList(string branchList)
        {
            // branchList is passed through as given; its format is set by the data layer.
            return _dal.GetPromBranchList(branchList);
        }

        /// <summary>
        /// 根据促销单LIST查询促销单约束
        /// </summary>
        /// <param name="planList"></param>
        /// <returns></returns>
        public DataTable GetPromPlanList(string planList)
        {
            // Like GetPromBranchList, it passes a list string straight through.
            return _dal.GetPromPlanList(planList);
        }

        /// <summary>
        /// 查询不同付款方式促销
        /// </summary>
        /// <param name="planList"></param>
        /// <returns></returns>
        public DataTable GetPromPaywayList(string planList)
        {
            // Takes the same kind of plan list as GetPromPlanList.
            return _dal.GetPromPaywayList(planList);
        }

        /// <summary>
        /// 获取应设置的备货金
        /// </summary>
        /// <param name="dtiOperDate"></param>
        /// <param name="cashierNo"></param>
        /// <param name="branchNo"></param>
        /// <param name="payWay"></param>
        /// <returns></returns>
        public decimal GetPayInSum(DateTime dtiOperDate, string cashierNo, string branchNo, string payWay)
        {
            // No rounding or checks here; the decimal comes straight from the data layer.
            return _dal.GetPayInSum(dtiOperDate, cashierNo, branchNo, payWay);
        }

        #endregion

        #region 一.审核(结案)--重新格式化进行操作.
        /// <summary>
        /// 结案
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public override bool EndSheet(IEntity entity)
        {
            // Closes the whole plan through _dal. EndSheetDetail also reaches this same data-layer
            // call once the last detail row is gone.
            return _dal.EndSheet(entity);
        }

        /// <summary>
        /// 结案(根据促销单号,当前行级结案)
        /// </summary>
        /// <param name="plan_no"></param>
        /// <param name="ruleNo"></param>
        /// <param name="itemNo"></param>
        /// <param name="amt"></param>
        /// <param name="rowid"></param>
        /// <param name="oper_id"></param>
        /// <returns></returns>
        public bool EndSheetDetail(string plan_no, string ruleNo, string itemNo, string amt, long rowid = 0, string oper_id = "1001")
        {
            //1.先进行行级结案
            bool rse = _dal.EndSheetDetail(plan_no, ruleNo, itemNo, amt, rowid, oper_id);

            //2.检查明细中是否存在数据,如果存在则不结案,如果不存在则进行主单结案.
            if (rse && !(this.ExistSheetDetail(plan_no)))
            {
                // The data layer's EndSheet is given a bare master entity in which only plan_no
                // and stop_man are set; every other field keeps its default.
                t_pub_plan_master entity = new t_pub_plan_master();
                entity.plan_no = plan_no;
                // The operator who closed the row is recorded as the one who stopped the plan.
                entity.stop_man = oper_id;
                // The master close runs only after a successful row close and only when
                // ExistSheetDetail reports no remaining rows. The order matters: checking first
                // would still see the row being closed.
                rse = _dal.EndSheet(entity);
            }
            // A failed row close returns false and skips the master step. If rows remain, the row
            // result is returned. Otherwise the master close result replaces it.
            return rse;
        }

        /// <summary>
        /// 判断单据是否存在明细行
        /// </summary>
        /// <param name="plan_no"></param>
        /// <returns></returns>
        public bool ExistSheetDetail(string plan_no)
        {
            // Used by EndSheetDetail to decide whether the master should be closed.
            return _dal.ExistSheetDetail(plan_no);
        }

        /// <summary>
        /// 结案辅柜数据
        /// </summary>
        /// <param name="plan_no"></param>
        /// <returns></returns>
        public bool EndSheetBranchDetail(string plan_no, string branch, string itemNo, long rowid, long row_id, string amt, string oper_id = "1001")
        {
            // Takes both rowid and row_id and passes them unchanged in that order. Unlike
            // EndSheetDetail, it never goes on to close the master.
            return _dal.EndSheetBranchDetail(plan_no, branch, itemNo, rowid, row_id, amt, oper_id);
        }
        #endregion

        #region 二.审批--重新格式化进行操作.
        /// <summary>
        /// 审批
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public override bool Approve(IEntity entity)
        {
            // The base-class override goes straight to _dal rather than through CommDal.
            return _dal.Approve(entity);
        }
        #endregion

        #region	"获取审批标记--从主表中获取"
        public string GetApproveFlag(string plan_no)
        {
            // Reads the approval flag from the master table as text and does not interpret it.
            return _dal.GetApproveFlag(plan_no);
        }
        #endregion

        #region 三.删除单据--重新格式化进行操作.
        /// <summary>
        /// 删除单据(只在收银服务里使用)
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public override bool DeleteSheet(IEntity entity)
        {
            // Overrides the base deletion and sends it to _dal. Any cascade to detail rows is up
            // to the data layer.
            return _dal.DeleteSheet(entity);
        }
        #endregion

        #region 附加.获取赠品券种类信息
        /// <summary>
        /// 获取赠品券种类信息
        /// </summary>
        /// <returns></returns>
        public DataTable GetGiftType()
        {
            // Returns the data layer's table unchanged.
            return _dal.GetGiftType();
        }
        #endregion

        #region 四附加.自动生成促销单号
        /// <summary>
        /// 自动生产单据号码,函数前缀是GetNo
        /// </summary>
        public string GetMaxPlanNo(string branch_no, string today)
        {
            // today is a string, so its format is whatever the data layer expects; it is not
            // checked here.
            return _dal.GetMaxPlanNo(branch_no, today);
        }
        #endregion

        #region 四附加.获取商品信息
        public System.Data.DataTable GetItemInfo(string item_no, string branch_no, string statusSql)
        {
            // statusSql is passed through as text into the data layer's query.
            return _dal.GetItemInfo(item_no, branch_no, statusSql);
        }

        public decimal GetItemSupLyRate(string item_no, string branch_no)
        {
            // Returns a decimal straight from the data layer, with no default applied here.
            return _dal.GetItemSupLyRate(item_no, branch_no);
        }
        #endregion

        #region 四附加.根据货号或条码获取商品信息
        /// <summary>
        /// 根据货号获取商品信息
        /// </summary>
        /// <param name="item_subno"></param>
        /// <returns></returns>
        public System.Data.DataTable GetItemInfoBySubNo(string item_subno, string branch_no, string statusSql)
        {
            // Same three-argument shape as GetItemInfo, but keyed by item_subno.
            return _dal.GetItemInfoBySubNo(item_subno, branch_no, statusSql);
        }

        /// <summary>
        /// 根据条码获取商品信息
        /// </summary>
        /// <param name="barcode"></param>
        /// <returns></returns>
        public System.Data.DataTable GetItemInfoByBarcode(string barcode, string branch_no, string statusSql)
        {
            // The barcode lookup uses the same branch and status arguments as the other item
            // lookups.
            return _dal.GetItemInfoByBarcode(barcode, branch_no, statusSql);
        }
        #endregion

        #region 四附加.获取商品类别信息
        /// <summary>
        /// 根据商品类别编码查询商品类别
        /// </summary>
        /// <returns></returns>
        public System.Data.DataTable GetItemClsInfo(string cls_no)
        {
            // Pass-through by category code.
            return _dal.GetItemClsInfo(cls_no);
        }
        #endregion

        #region 四附加.获取商品品牌信息
        /// <summary>
        /// 根据商品品牌编码查询商品品牌
        /// </summary>
        /// <param name="brand_no"></param>
        /// <returns></returns>
        public System.Data.DataTable GetItemBrandInfo(string brand_no)
        {
            // Pass-through by brand code.
            return _dal.GetItemBrandInfo(brand_no);
        }
        #endregion

        #region 四附加.获取供应商信息
        /// <summary>
        /// 根据供应商编码查询供应商名称
        /// </summary>
        /// <returns></returns>
        public System.Data.DataTable GetSupInfo(string sup_no)
        {
            // Pass-through by supplier code.
            return _dal.GetSupInfo(sup_no);
        }
        #endregion

        #region 四(2)操作日志记录
        /// <summary>
        /// 操作日志记录
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="oper_id"></param>
        /// <param name="trans_no"></param>
        /// <param name="branch_no"></param>
        /// <returns></returns>
        public bool OperatorLog(string msg, string oper_id, string trans_no, string branch_no)
        {
            // Returns the data layer's success flag; a failed log write is not raised as an
            // exception here.
            return _dal.OperatorLog(msg, oper_id, trans_no, branch_no);
        }
        #endregion

        public bool CheckEndSheet(string plan_no, string oper_GrantBranch)
        {
            // Both arguments go to the data layer, which decides whether the plan may be closed
            // for that granted branch.
            return _dal.CheckEndSheet(plan_no, oper_GrantBranch);
        }

        #region 附加.检查互斥商品
        /// <summary>
        /// 检查互斥商品是否存在
        /// </summary>
        public bool CheckNotBranch(string plan_no1, string item_no1, long rowid1, string plan_no2, string item_no2, long rowid2)
        {
            // Compares two plan, item and row triples; the argument order is kept as given.
            return _dal.CheckNotBranch(plan_no1, item_no1, rowid1, plan_no2, item_no2, rowid2);
        }
        #endregion


        #region 输入价格 起始时间门店存在的 即将要执行的价格
        public void GetPromInPriceRemind(string branch_list, string item_no, DateTime begin_date, DateTime end_date, ref string return_info, ref int result, ref decimal spec_price)
        {
            // The three ref parameters carry the caller's values in and come back with whatever
            // the data layer writes into them.
            _dal.GetPromInPriceRemind(branch_list, item_no, begin_date, end_date, ref return_info, ref result, ref spec_price);
        }

        public void GetCurDDPrice(string branch_list, string item_no, DateTime begin_date, out string specInfo)
        {
            // specInfo is an out parameter, so the data layer must assign it before this returns.
            _dal.GetCurDDPrice(branch_list, item_no, begin_date, out specInfo);
        }
        
        /// <summary>
        /// 根据门店id,商品助记码(商品编码)查询门店商品当天价格和开始时间
        /// </summary>
        /// <param name="branch_list"></param>
        /// <param name="item_no"></param>
        /// <param name="begin_date"></param>
        /// <param name="specInfo"></param>
        public void GetCurSpecPrice(string branch_list, string item_no, DateTime begin_date, out string specInfo)
        {
            // Same signature as GetCurDDPrice, but calls the data layer's special-price lookup
            // instead.
            _dal.GetCurSpecPrice(branch_list, item_no, begin_date, out specInfo);
        }
        #endregion

        #region 六.检查促送单是否已经存在
        /// <summary>
        /// 检查促送单是否已经存在
        /// </summary>
        /// <param name="plan_no"></param>
        /// <returns></returns>
        public bool ExistsPlan(string plan_no)
        {
            // Returns the data layer's existence flag for this one plan number.
            return _dal.ExistsPlan(plan_no);
        }
        #endregion

        #region 七附加.压促单
        public string GetInsertSql(IEntity entity, int index)
        {
            // Returns SQL text built by the data layer for the given entity and index; it must be
            // used with the matching GetInsertParamete result.
            return _dal.GetInsertSql(entity, index);
        }

        public SqlParameter[] GetInsertParamete(IEntity entity, int index)
        {
            // Use the same entity and index as GetInsertSql so that the parameters line up with
            // that statement.
            return _dal.GetInsertParamete(entity, index);
        }

        /// <summary>
        /// 获取促送单是否存在记录
        /// </summary>
        /// <returns></returns>
        public bool ExistsPromPlan()
        {
            // Takes no plan number and reports only whether any such record exists.
            return _dal.ExistsPromPlan();
        }
        #endregion

        #region 获取促销规格图谱数据--spec_price
        /// <summary>
        /// 获取促销规格图谱数据--spec_price
        /// </summary>
        public DataTable GetRmSpecPrice(string branch_no)
        {
            // Returns the data layer's table for one branch.
            return _dal.GetRmSpecPrice(branch_no);
        }
        #endregion

        #region 促销规格图谱数据迁移

        /// <summary>
        /// 获取促销规格图谱数据
        /// </summary>
        /// <param name="branch_no"></param>
        /// <param name="trans_no"></param>
        /// <param name="clsflag">R代表DD促销,S代表特价促销</param>
        /// <returns></returns>
        public DataTable GetSpecSheet(string branch_no, string trans_no, string clsflag)
        {
            // Per the parameter note, clsflag selects R or S data. Other values are passed through
            // unchecked.
            return _dal.GetSpecSheet(branch_no, trans_no, clsflag);
        }

        /// <summary>
        /// 删除门店的全部压促单数据
        /// </summary>
        /// <param name="branch_no"></param>
        public void DeleteALLPromPlan(string branch_no)
        {
            // Removes every stored promotion plan for the branch through the data layer; nothing
            // here asks for confirmation.
            _dal.DeleteALLPromPlan(branch_no);
        }
        public void ConvetSpecFromPcMater(DataTable dt, string sheet_flag, string sheet_name, string branch_no, out string errMsg, out int sheetNums)
        {
            // Takes a whole DataTable, whereas ConvetSpec below takes an array of rows. Both fill
            // errMsg and sheetNums through out parameters.
            _dal.ConvetSpecFromPcMater(dt, sheet_flag, sheet_name, branch_no, out errMsg, out sheetNums);
        }
        /// <summary>
        /// 转换规格图谱
        /// </summary>
        /// <param name="drs">规格图谱数据行</param>
        /// <param name="sheet_flag">促销方式,目前只考虑单品折扣(DD)和特价(PS)</param>
        /// <param name="sheet_name">单据名称</param>
        /// <param name="branch_no">门店编码</param>
        /// <param name="errMsg">返回错误信息</param>
        /// <param name="sheetNums">生成单据数</param>
        public void ConvetSpec(DataRow[] drs, string sheet_flag, string sheet_name, string branch_no, out string errMsg, out int sheetNums)
        {
            // errMsg and sheetNums are out parameters, assigned by the data layer on every return.
            _dal.ConvetSpec(drs, sheet_flag, sheet_name, branch_no, out errMsg, out sheetNums);
        }

        #endregion

        #region "统一优化调用接口 计算价格的数据结构"

        public String GenBranchList(string branch_list, int branch_len, string productid)
        {
            // Accumulates the quoted list; it stays empty until the first code is added.
            String pstr_branch_list = "";
            // Null or empty input returns an empty string, not '()'.
            if (branch_list == null || branch_list == "" || string.IsNullOrEmpty(branch_list))
                return "";

            // Lowercased once, before the loop; productid itself must not be null.
            productid = productid.ToLower();
            // Codes are separated by '|'. Blank entries after trimming are skipped below.
            string[] branch_no = branch_list.Split('|');
            if (branch_no.Length > 0)
            {
                for (int ic = 0; ic < branch_no.Length; ic++)
                {
                    string branchno = branch_no[ic].Trim();
                    if (branchno.Length <= 0)
                        continue;
                    // The product id test has the same result for every code, so the whole list
                    // goes through one branch or the other.
                    if ("hbposepro/hbposev9/estore10/hbposv10/hbposv11/hbfsv10/issbakev10/okbh11".IndexOf(productid) >= 0)
                    {
                        //根据产品扩 被参与方必须同步到门店
                        if (branchno.Length > branch_len)
                            branchno = branchno.Substring(0, 2);

                        // The first code opens the list with '(' and later ones are added after
                        // commas. Single quotes are doubled so that each code is a valid SQL
                        // string literal.
                        if (pstr_branch_list == "")
                            pstr_branch_list = "('" + branchno.Replace("'", "''") + "'";
                        else
                            pstr_branch_list = pstr_branch_list + "," + "'" + branchno.Replace("'", "''") + "'";
                    }
                    else//数据不同步标记
                    {
                        // Only codes whose length equals branch_len are expanded through
                        // GetStockNo. Codes of any other length are added as they are in the else
                        // branch.
                        if (branchno.Length == branch_len)//门店编码
                        {

                            // Each non-empty branch_no returned by this lookup is added in place
                            // of the code itself. No rows adds nothing for that code.
                            DataTable stockDt = _dal.GetStockNo(branchno);//1公司   2 分公   3 门店
                            if (stockDt != null && stockDt.Rows.Count > 0)
                            {
                                string branchFlag = "";
                                foreach (DataRow dr in stockDt.Rows)
                                {
                                    // Empty branch_no values from the lookup are skipped by the
                                    // length check below.
                                    branchFlag = SISString.TryStr(dr["branch_no"]);

                                    if (branchFlag.Length > 0)
                                    {
                                        if (pstr_branch_list == "")
                                            pstr_branch_list = "('" + branchFlag.Replace("'", "''") + "'";
                                        else
                                            pstr_branch_list = pstr_branch_list + "," + "'" + branchFlag.Replace("'", "''") + "'";
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Codes not expanded by GetStockNo go into the list unchanged, apart
                            // from quote doubling.
                            if (pstr_branch_list == "")
                                pstr_branch_list = "('" + branchno.Replace("'", "''") + "'";
                            else
                                pstr_branch_list = pstr_branch_list + "," + "'" + branchno.Replace("'", "''") + "'";
                        }
                    }
                }

                // The list is closed only if at least one code was added. If every entry was blank
                // or no lookup returned a branch, the result is an empty string.
                if (pstr_branch_list.Length > 0)
                {
                    pstr_branch_list += ")";
                }
            }
            // Example with a product id not in the list: '01|0101|' with branch_len 2. The code
            // '01' expands through GetStockNo, say to rows '0101' and '0102'. '0101' is added as
            // is, and the empty tail is skipped. The result is ('0101','0102','0101'), with the
            // duplicate kept.
            return pstr_branch_list;
        }

        public DataTable GetStockQty(string branch_list, string item_list, int branch_lien, string productid)
        {
            // productid is lowercased before it reaches the data layer, unlike GetCostPrice, which
            // passes its product id unchanged.
            return _dal.GetStockQty(branch_list, item_list, branch_lien, productid.ToLower());
        }

        public DataTable GetItemPrice(string branchNo, string item_list)
        {
            // Returns the data layer's price table for one branch and the given item list.
            return _dal.GetItemPrice(branchNo, item_list);
        }

        public object GetCostPrice(string itemNo, string branchNo, int branchLen, string productId)
        {
            // Returned as object, so callers must cast it and handle whatever the data layer
            // returns when no cost is found.
            return _dal.GetCostPrice(itemNo, branchNo, branchLen, productId);
        }

        public DataTable GetItemRelaSaleData(ItemRelaSaleQueryCond queryCond)
        {
            // The query condition object is passed through unchanged.
            return _dal.GetItemRelaSaleData(queryCond);
        }

        #endregion

        #region "调价历史查询"
        /// <summary>
        /// 调价历史查询
        /// </summary>
        /// <param name="item"></param>
        public string AdjustPriceShow(string item)
        {
            // The history comes back as one string built by the data layer.
            return _dal.AdjustPriceShow(item);
        }
        #endregion

        #region 下载DM单促销明细数据
        /// <summary>
        /// DM单延期
        /// </summary>
        /// <param name="enddate">结束时间</param>
        /// <param name="plan_no">促销单号</param>
        public bool PromDelay(string enddate, string plan_no)
        {
            // The new end date goes through as a string; any parsing or checking happens in the
            // data layer.
            return _dal.PromDelay(enddate, plan_no);
        }
        /// <summary>
        /// 从数据库下载二维码
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="qrCode_type"></param>
        /// <param name="ret"></param>
        public void DownLoadQRCodeFromDb(string fileName, string qrCode_type, out string ret)
        {
            // ret is an out parameter filled by the data layer; this method returns nothing else.
            _dal.DownLoadQRCodeFromDb(fileName, qrCode_type, out ret);
        }
        #endregion

    }
}
