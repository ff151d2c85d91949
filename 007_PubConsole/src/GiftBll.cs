/*
 * Decides whether a gift voucher may be used on the current sale, and passes plain voucher lookups
 * and saves straight to a GifttDal built on the given DBHelper. A cash voucher goes from
 * StartUseCert through StartGiftValid, InputGift and ValidGift to CheckGiftUseRange, which counts
 * qualifying sale lines, applies the mixing, daily and same-type limits and sets the usable
 * amount. A discount voucher goes from StartGiftValid to ConfirmByDiscount, which rewrites sale
 * line prices after ValidInputByDiscount passes. Refusals go to giftUse.result, a dialog or the
 * log, depending on the self-service and auto-use settings. The _dicType cache and the sale line
 * list inside G_giftuse are shared and changed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Reflection;
using PubConsole.Gift;

namespace PubConsole
{
    /// <summary>
    /// One instance keeps its type cache for as long as it lives, so a GiftBll reused across sales
    /// answers later range checks from types read earlier. A new instance starts with an empty
    /// cache and its own data layer object.
    /// </summary>
    public class GiftBll 
    {
        /// <summary>
        /// All lookups and saves in this class go through this one data layer object; the class
        /// itself holds no connection or transaction state.
        /// </summary>
        private GifttDal _dal;
        /// <summary>
        /// Cache of gift types keyed by gift type id, filled only inside CheckGiftUseRange. Entries
        /// are stored and handed out as copies made by SISString.CopyType, so setting fields on a
        /// returned type does not change the cached one. Nothing in this class removes or refreshes
        /// an entry, so a type edited in the database after its first read keeps its old values for
        /// this instance.
        /// </summary>
        public Dictionary<string, t_rm_gift_type> _dicType = new Dictionary<string, t_rm_gift_type>();

        /// <summary>
        /// Only the data layer is created here; the type cache is already initialised by its field
        /// declaration, so every instance starts empty.
        /// </summary>
        public GiftBll(DBHelper helper)
        {
            _dal = new GifttDal(helper);
        }

        #region DJQ

        #region 根据条件查询库中记录
        /// <summary>
        /// 根据id验证指定的礼券类型是否已经存在
        /// </summary>
        /// <param name="id">礼券类型编号</param>
        /// <returns>是否存在</returns>
        public bool ExistsGiftTypeId(string id)
        {
            // The lookups in this region forward their arguments unchanged to the data layer and
            // add no checks of their own, so null or empty arguments reach GifttDal exactly as
            // given.
            return _dal.ExistsGiftTypeId(id);
        }
        /// <summary>
        /// 根据传入的券号查询是否存在
        /// </summary>
        /// <param name="no">购物券号</param>
        /// <returns></returns>
        public bool ExistsGiftCertNo(string no)
        {
            return _dal.ExistsGiftCertNo(no);
        }

        /// <summary>
        /// 根据礼券号和status，验证是否已经存在
        /// </summary>
        /// <param name="giftcert_no"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool ExistsGiftCertNoByStatus(string giftcert_no, string status)
        {
            // Both the number and the status are passed through as strings; the status codes are
            // compared by the data layer, not here.
            return _dal.ExistsGiftCertNoByStatus(giftcert_no, status);
        }

        /// <summary>
        /// 根据条件查询记录的实体类
        /// </summary>
        /// <param name="giftcert_no"></param>
        /// <returns></returns>
        public t_rm_gift_certificate GetGiftCertNoModel(string giftcert_no)
        {
            // Returns whatever entity the data layer builds, which may be null when no record
            // matches; callers in this class use GetCertificate instead for validation.
            return _dal.GetGiftCertNoModel(giftcert_no);
        }


        /// <summary>
        /// 根据礼券号和status，验证是否已经存在
        /// </summary>
        /// <param name="giftcert_no"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public t_rm_gift_certificate GetGiftCertNoByStatusModel(string giftcert_no, string status)
        {
            return _dal.GetGiftCertNoByStatusModel(giftcert_no, status);
        }
        #endregion

        #region 查询前台页面需要参数数据
        /// <summary>
        /// 根据条件查询礼券类型
        /// </summary>
        /// <param name="objWhere">查询条件类</param>
        /// <returns>礼券类型数据集</returns>
        public DataTable GetGiftType(SheetQueryParamsEntity objWhere)
        {
            // The query conditions travel inside the SheetQueryParamsEntity; this layer neither
            // reads nor changes them.
            return _dal.GetGiftType(objWhere);
        }
        /// <summary>
        /// 根据条件查询礼券券号
        /// </summary>
        /// <param name="objWhere">查询条件类</param>
        /// <returns>礼券</returns>
        public DataTable GetGiftCert(SheetQueryParamsEntity objWhere)
        {
            return _dal.GetGiftCert(objWhere);
        }

        /// <summary>
        /// 获取礼券使用门店范围
        /// </summary>
        /// <param name="id">礼券类型编号</param>
        /// <returns></returns>
        public DataTable GetPubGiftType(string id)
        {
            return _dal.GetPubGiftType(id);
        }

        /// <summary>
        /// 获取礼券使用门店范围
        /// </summary>
        /// <param name="id">礼券类型编号</param>
        /// <returns></returns>
        public DataTable GetGiftTypeBranch(string id)
        {
            // The single-id form of the branch lookup; ValidGift and ValidInputByDiscount read its
            // use_branch column and treat an empty result as no branch restriction.
            return _dal.GetGiftTypeBranch(id);
        }

        /// <summary>
        /// 获取礼券使用门店明细
        /// </summary>
        /// <param name="id">礼券类型编号</param>
        /// <returns></returns>
        public DataTable GetGiftTypeItem(string id)
        {
            return _dal.GetGiftTypeItem(id);
        }

        /// <summary>
        /// 获取礼券使用门店
        /// </summary>
        /// <param name="listParms"></param>
        /// <param name="operGrantBranch"></param>
        /// <returns></returns>
        public DataTable GetGiftTypeBranchList(ListParams listParms, string operGrantBranch)
        {
            // Filters the data layer result in place and returns the same DataTable object, so
            // rows the operator may not see are gone from the returned table itself.
            DataTable dt = _dal.GetGiftTypeBranchList(listParms);
            // An empty grant string means no restriction, so every branch row is kept. Matching
            // looks for the quoted number, as the grant list holds "('001','002')", so a branch
            // number that is only part of another granted number does not pass. For example "01"
            // does not match inside "('0101')".
            if (operGrantBranch .Length > 0)
            {
                // Rows are walked from the last index down so that removing row i does not shift
                // rows still to be visited; a forward loop would skip the row after each removal.
                for (int i = dt.Rows.Count - 1; i >= 0; i-- )
                {
                    // The branch number is trimmed before matching, so values padded with spaces
                    // by the database still match the quoted entries in the grant list.
                    string branch_no = dt.Rows[i]["branch_no"].ToString().Trim();
                    if (operGrantBranch.IndexOf("'" + branch_no + "'") == -1)
                    {
                        dt.Rows.Remove(dt.Rows[i]);
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// 根据查询条件，查询礼券使用的门店明细信息 
        /// </summary>
        /// <param name="item_no">商品编号</param>
        /// <param name="ItemStatusSQL">商品状态</param>
        /// <returns>礼券使用的门店明细信息 </returns>
        public DataTable GetGiftTypeItemInfo(string item_no, string ItemStatusSQL)
        {
            // ItemStatusSQL is forwarded as a piece of query text and is not inspected here.
            return _dal.GetGiftTypeItemInfo(item_no, ItemStatusSQL);
        }

        /// <summary>
        /// 根据条件查询礼券信息
        /// </summary>
        /// <param name="id">券号</param>
        /// <returns>是否存在</returns>
        public bool ExistsGiftCert(string id)
        {
            return _dal.ExistsGiftCert(id);
        }
        #endregion

        #region 用于增删改的方法

        /// <summary>
        /// 删除礼券类型信息
        /// </summary>
        /// <param name="id">类型编号</param>
        /// <param name="errMsg">错误信息</param>
        /// <returns>删除是否成功</returns>
        public bool DelGiftType(string id, out string errMsg)
        {
            // Saves and deletes in this region forward to the data layer, which fills errMsg;
            // nothing here checks arguments or groups several calls into one unit of work.
            return _dal.DelGiftType(id, out errMsg);
        }

        /// <summary>
        /// 保存礼券类型
        /// </summary>
        /// <param name="operType">新增/修改标志位</param>
        /// <param name="gtype">礼券类型实体类</param>
        /// <param name="errMsg">错误信息</param>
        /// <returns>保存是否成功</returns>
        public bool SaveGiftType(string operType, t_pub_gift_type gtype, out string errMsg)
        {
            return _dal.SaveGiftType(operType, gtype, out errMsg);
        }

        /// <summary>
        /// 保存礼券使用门店
        /// </summary>
        /// <param name="id">礼券类型ID</param>
        /// <param name="bList">礼券门店</param>
        /// <param name="errMsg">错误信息</param>
        /// <returns>保存是否成功</returns>
        public bool SaveGiftTypeBranch(string id, List<t_pub_gift_type_branch> bList, out string errMsg)
        {
            // The whole branch list for one type id is handed over in one call; how existing rows
            // are replaced is decided by the data layer.
            return _dal.SaveGiftTypeBranch(id, bList, out errMsg);
        }

        /// <summary>
        /// 保存礼券使用门店明细
        /// </summary>
        /// <param name="id">礼券类型ID</param>
        /// <param name="iList">礼券门店明细</param>
        /// <param name="errMsg">错误信息</param>
        /// <returns>保存是否成功</returns>
        public bool SaveGiftTypeItem(string id, List<t_pub_gift_type_extitem> iList, out string errMsg)
        {
            return _dal.SaveGiftTypeItem(id, iList, out errMsg);
        }

        /// <summary>
        /// 保存礼券
        /// </summary>
        /// <param name="operType">新增/修改标志位</param>
        /// <param name="cert">礼券实体类</param>
        /// <param name="errMsg">错误信息</param>
        /// <returns>保存是否成功</returns>
        public bool SaveGiftCert(string operType, t_pub_gift_certificate cert, out string errMsg)
        {
            return _dal.SaveGiftCert(operType, cert, out errMsg);
        }

        /// <summary>
        /// 保存礼券
        /// </summary>
        /// <param name="certList">礼券实体类</param>
        /// <param name="errMsg">错误信息</param>
        /// <returns>保存是否成功</returns>
        public bool SaveGiftCertList(List<t_pub_gift_certificate> certList, out string errMsg)
        {
            // Batch form of SaveGiftCert: the list goes to the data layer in a single call, and
            // only one errMsg comes back for the whole list.
            return _dal.SaveGiftCertList(certList, out errMsg);
        }

        /// <summary>
        /// 根据礼券类别或者门店查询名称
        /// </summary>
        /// <param name="range">礼券类别或者门店</param>
        /// <param name="flag">标识位</param>
        /// <returns>名字</returns>
        public string GetRangeClassName(string range, string flag)
        {
            // flag chooses between a voucher class and a branch lookup in the data layer; this
            // layer passes both values through untouched.
            return _dal.GetRangeClassName(range, flag);
        }

        /// <summary>
        /// 根据礼券类别或者门店查询
        /// </summary>
        /// <param name="range">礼券类别或者门店</param>
        /// <param name="flag">标识位</param>
        /// <returns>名字列表</returns>
        public DataTable GetRangeDataList(string range, string flag)
        {
            return _dal.GetRangeDataList(range, flag);
        }

        /// <summary>
        /// 根据会员编号获取会员名称
        /// </summary>
        /// <param name="card_id">会员编号</param>
        /// <returns>会员名称</returns>
        public string GetVipName(string card_id)
        {
            return _dal.GetVipName(card_id);
        }

        /// <summary>
        /// 根据会员号查询会员卡信息
        /// </summary>
        /// <param name="card_id">会员编号</param>
        /// <returns>是否存在</returns>
        public bool ExistsCardInfo(string card_id)
        {
            return _dal.ExistsCardInfo(card_id);
        }

        /// <summary>
        ///根据会员号查询会员卡状态日期信息
        /// </summary>
        /// <param name="card_id">会员编号</param>
        /// <returns>是否存在</returns> 
        public bool ExistsCardStatusDate(string card_id)
        {
            return _dal.ExistsCardStatusDate(card_id);
        }

        /// <summary>
        /// 根据操作员编号，获取操作人
        /// </summary>
        /// <param name="oper_id">操作员编号</param>
        /// <returns>操作人</returns>
        public string GetOperName(string oper_id)
        {
            return _dal.GetOperName(oper_id);
        }

        /// <summary>
        /// 根据门店编号获取门店名称
        /// </summary>
        /// <param name="branch_no">门店编号</param>
        /// <returns>门店名称</returns>
        public string GetBranchName(string branch_no)
        {
            return _dal.GetBranchName(branch_no);
        }

        /// <summary>
        /// 删除礼券信息
        /// </summary>
        /// <param name="no">券号</param>
        /// <param name="errMsg">错误信息</param>
        /// <returns></returns>
        public bool DelGiftCert(string no, out string errMsg)
        {
            return _dal.DelGiftCert(no, out errMsg);
        }

        /// <summary>
        /// 作废礼券
        /// </summary>
        /// <param name="no">券号</param>
        /// <param name="errMsg">错误信息</param>
        /// <returns></returns>
        public bool CancelGiftCert(string no, out string errMsg)
        {
            // Cancelling goes through its own data layer method, separate from DelGiftCert, so a
            // cancelled voucher is handled differently from a deleted one by the data layer.
            return _dal.CancelGiftCert(no, out errMsg);
        }

        /// <summary>
        /// POS商品销售单礼券使用
        /// </summary>
        /// <param name="optType">操作类型</param>
        /// <param name="no">礼券号</param>
        /// <param name="flow_no">流水单号</param>
        /// <param name="pay_oper">支付人</param>
        /// <param name="pay_branch">支付人门店</param>
        /// <param name="memo">备注</param>
        /// <param name="errMsg">返回错误信息</param>
        /// <returns></returns>
        public bool GiftCertUse(string optType, string no, string flow_no, string pay_oper, string pay_branch, string memo, out string errMsg)
        {
            // Per-voucher overload: the operation type, sale flow number, paying operator and
            // branch are all forwarded as given, and errMsg carries the data layer's reason on
            // failure.
            return _dal.GiftCertUse(optType, no, flow_no, pay_oper, pay_branch, memo, out errMsg);
        }

        /// <summary>
        /// 批量更新礼券使用状态
        /// </summary>
        /// <param name="useJson">券json</param>
        /// <param name="errMsg">返回错误信息</param>
        /// <returns></returns>
        public bool GiftCertUse(GiftUseJson useJson,out string errMsg)
        {
            // Batch overload taking a GiftUseJson object; like the per-voucher form it only
            // forwards to the data layer.
            return _dal.GiftCertUse(useJson, out errMsg);
        }

        /// <summary>
        /// POS商品销售单礼券增加
        /// </summary>
        /// <param name="list">操作列表</param>
        /// <param name="errMsg">返回错误信息</param>
        /// <returns></returns>
        public bool GiftCertAdd(List<G_CertAdd> list, out string errMsg)
        {
            // List overload returns one result and one errMsg for the whole list; the single-item
            // overload below has no errMsg.
            return _dal.GiftCertAdd(list, out errMsg);
        }

        /// <summary>
        /// POS礼券增加一条
        /// </summary>
        /// <param name="giftAdd"></param>
        /// <returns></returns>
        public bool GiftCertAdd(G_CertAdd giftAdd)
        {
            return _dal.GiftCertAdd(giftAdd);
        }

        /// <summary>
        /// 根据销售单获取使用的所有优惠券
        /// </summary>
        /// <param name="flowNo"></param>
        /// <returns></returns>
        public string GetFlowNoGift(string flowNo)
        {
            // Joins the voucher numbers used in a sale into one string with a bar after each, so
            // rows A1 and B2 give "A1|B2|". A null table or no rows give an empty string, which
            // CheckGiftUseRange reads as no vouchers used when such a string arrives as
            // UsedGiftList.
            string str = string.Empty;
            DataTable dt = _dal.GetFlowNoGift(flowNo);
            if (dt != null && dt.Rows.Count > 0)
            {
                string giftNo;
                foreach (DataRow row in dt.Rows)
                {
                    // SISString.TryStr turns the cell into a string, so a DBNull cell still
                    // produces an entry, followed by its bar.
                    giftNo = SISString.TryStr(row["giftcert_no"]);
                    str += giftNo + "|";
                }
            }

            return str;
        }

        /// <summary>
        /// Returns the data layer table for the sale unchanged, unlike GetFlowNoGift, which
        /// flattens the voucher numbers into a string.
        /// </summary>
        public DataTable GetFlowNoGiftQueryDetails(string flowNo)
        {
            DataTable dt = _dal.GetFlowNoGiftQueryDetails(flowNo);
            return dt;
        }
        #endregion

        /// <summary>
        /// 根据当前交易号查询礼券
        /// </summary>
        /// <param name="flowNo"></param>
        /// <returns></returns>
        public DataTable GetFlowNoGiftsByFlowNo(string flowNo)
        {
            return _dal.GetFlowNoGiftsByFlowNo(flowNo);
        }

        public List<t_rm_gift_certificate> GetPubGiftCertificateInfo(string sale_flow_no, string branchNo)
        {
            // Loads the certificates of a sale at a branch and attaches each one's type through
            // GetGiftType. That is three queries per certificate and the _dicType cache is not
            // used. A certificate whose type is missing gets a null TypeInfo; a null or empty list
            // is returned unchanged.
            List<t_rm_gift_certificate> listCert = _dal.GetPubGiftCertificate(sale_flow_no, branchNo);
            if (listCert != null && listCert.Count > 0)
            {
                t_rm_gift_type giftType;
                foreach (t_rm_gift_certificate cert in listCert)
                {
                    giftType = this.GetGiftType(cert.gift_type);
                    cert.TypeInfo = giftType;
                }
            }

            return listCert;
        }

        public List<t_rm_gift_certificate> GetPubGiftCertificateInfoDetail(string sale_flow_no, string branchNo)
        {
            // Same as GetPubGiftCertificateInfo but built on the data layer's detail query; each
            // certificate again triggers its own type lookup.
            List<t_rm_gift_certificate> listCert = _dal.GetPubGiftCertificateDetail(sale_flow_no, branchNo);
            if (listCert != null && listCert.Count > 0)
            {
                t_rm_gift_type giftType;
                foreach (t_rm_gift_certificate cert in listCert)
                {
                    giftType = this.GetGiftType(cert.gift_type);
                    cert.TypeInfo = giftType;
                }
            }

            return listCert;
        }
        #endregion

        #region 礼券发行和使用之校验
        /// <summary>
        /// 礼券使用开始
        /// </summary>
        /// <param name="giftUse"></param>
        /// <param name="spCont"></param>
        /// <returns></returns>
        public bool StartUseCert(G_giftuse  giftUse,SpContext spCont)
        {
            // The IsCertUse setting is logged before it is tested, so the log shows which path
            // ran; with IsCertUse off the use is accepted at once, without any lookup or offline
            // check.
            LogWriter.WriteLog("礼券核销开始："+spCont.SGiftParam.IsCertUse.ToString(),false);
            if (!spCont.SGiftParam.IsCertUse)
            {
                return true;
            }

            // IsConnectServer must be exactly "1"; any other value, including null or empty,
            // counts as offline and the use is refused. Self-service POS gets the text in
            // result.ErrorMessage instead of a dialog, a split repeated through this class.
            if (giftUse.IsConnectServer != "1")//断网
            {
                if (spCont.SGiftParam.is_SelfPos)
                {
                    giftUse.result.ErrorMessage ="礼券使用需要验证有效性，断网下无法使用！";
                }
                else
                {
                    MsgBox.Show("礼券使用需要验证有效性，断网下无法使用！");
                }
                return false;
            }
            // With the pay list option on and no number typed, a dialog takes over:
            // UsedGiftListTemp is set to UsedGiftList and the dialog receives giftUse. An OK
            // result returns true and anything else false; StartGiftValid is not called on this
            // path.
            if (spCont.SGiftParam.ShowPosPayGiftList &&(string.IsNullOrEmpty(giftUse.giftcert_no)))
            {
                //显示付款明细
                giftUse.UsedGiftListTemp = giftUse.UsedGiftList;
                FrmGiftCerfPayList frm = new FrmGiftCerfPayList(giftUse,null);
                System.Windows.Forms.DialogResult res = frm.ShowDialog();
                if (res == System.Windows.Forms.DialogResult.OK)
                {
                    return true;
                }
                return false;
            }

            // Reached when a number was entered or the pay list option is off; the full validation
            // decides the result.
            return StartGiftValid(giftUse, spCont);
        }

        /// <summary>
        /// 礼券使用开始(带礼券号)
        /// </summary>
        /// <param name="giftUse">礼券校验实体</param>
        /// <param name="spCont">SpContext</param>
        /// <returns></returns>
        public bool StartGiftValid(G_giftuse giftUse, SpContext spCont)
        {
            // Repeats the offline refusal of StartUseCert, so a caller that enters this public
            // method directly gets the same answer.
            if (giftUse.IsConnectServer != "1")//断网
            {
                if (spCont.SGiftParam.is_SelfPos)
                {
                    giftUse.result.ErrorMessage = "礼券使用需要验证有效性，断网下无法使用！";
                }
                else
                {
                    MsgBox.Show("礼券使用需要验证有效性，断网下无法使用！");
                }
                return false;
            }

            #region 没有输入礼券号

            // giftcert_no must not be null here, because its Length is read; an empty number is
            // refused before any database lookup.
            if (giftUse.giftcert_no.Length == 0)
            {
                if (spCont.SGiftParam.is_SelfPos) 
                {
                    giftUse.result.ErrorMessage = "礼券号不能为空!";
                }
                else 
                {
                    MsgBox.Show("礼券号不能为空!");
                }
                return false;
            }

            // GetCertificate returns the first row of the data layer's certificate query as an
            // entity, or null. The message names a missing voucher, a changed status and a date
            // range outside today together, because a null result alone does not say which
            // applied.
            t_rm_gift_certificate gift = this.GetCertificate(giftUse.giftcert_no);
            if (gift == null)
            {
                if (spCont.SGiftParam.is_SelfPos) 
                {
                    giftUse.result.ErrorMessage = string.Format("礼券[{0}]不存在,或者状态已发生变化,或者不在有效日期范围内!",
                        giftUse.giftcert_no);
                }
                else
                {
                    MsgBox.Show(string.Format("礼券[{0}]不存在,或者状态已发生变化,或者不在有效日期范围内!",
                        giftUse.giftcert_no));
                }

                return false;
            }
            #endregion

            #region 未支付输入礼券号（断网状态）加价券回退
            // Only on self-service POS is bsFlag derived here: the certificate is stored on
            // giftUse, and a type whose gift_type is "0" sets bsFlag "0", any other value "1". On
            // other terminals bsFlag must already be set by the caller.
            if (spCont.SGiftParam.is_SelfPos)
            {
                giftUse.certificate = gift;
                t_rm_gift_type type = this.GetGiftType(gift.gift_type);
                if (type.gift_type== "0")
                {
                    giftUse.bsFlag = "0";
                }
                else
                {
                    giftUse.bsFlag = "1";
                }
            }
            #endregion

            #region 根据礼券折扣或者代金-0代金，1折扣

            LogWriter.WriteLog("礼券核销前台礼券折扣或代金："+giftUse.bsFlag,false);
            // bsFlag "0" selects the cash voucher path through InputGift; any other value,
            // including null or empty, goes to the discount path.
            if (giftUse.bsFlag == "0")
            {
                return this.InputGift(spCont, giftUse);
                ;
            }
            else
            {
                return this.ConfirmByDiscount(spCont, giftUse);
            }

            #endregion
        }

        /// <summary>
        /// 输入礼券方式使用
        /// </summary>
        /// <param name="spCont"></param>
        /// <param name="giftUse"></param>
        /// <returns></returns>
        public bool InputGift(SpContext spCont, G_giftuse giftUse)
        {
            // Unlike StartGiftValid, this method always writes the error text to
            // result.ErrorMessage; a terminal that is not self-service also shows it, or only logs
            // it when PubGiftAutoUse is on. Most refusals here and in the helpers below follow
            // that pattern.
            string giftNo = giftUse.giftcert_no;
            if (giftNo.Length == 0)
            {
                giftUse.result.ErrorMessage = "礼券号不能为空!";
                if (!spCont.SGiftParam.is_SelfPos)
                {
                    if (!spCont.SGiftParam.PubGiftAutoUse)
                    {
                        MsgBox.Show(giftUse.result.ErrorMessage);
                    }
                    else
                    {
                        LogWriter.WriteLog("自动核销--" + giftUse.result.ErrorMessage,false);
                    }

                }
                return false;
            }
            #region 当前交易有使用上海银联券

            // With Sale_Use_OneCoupons on, a second voucher is refused when the payments contain
            // any SHP entry or listGift has at least one entry. The && binds before ||, so the
            // listGift part is still tested when listPay is null.
            if (giftUse.listPay != null && giftUse.listPay.Exists(a=>a.pay_way =="SHP") ||(giftUse.listGift!=null && giftUse.listGift.Count>=1) )
            {
                if (spCont.SGiftParam.Sale_Use_OneCoupons)
                {
                    giftUse.result.ErrorMessage = "一单只能使用一张优惠券,请使用其他付款方式";
                    if (!spCont.SGiftParam.is_SelfPos)
                    {
                        if (!spCont.SGiftParam.PubGiftAutoUse)
                        {
                            MsgBox.Show(giftUse.result.ErrorMessage);
                        }
                        else
                        {
                            LogWriter.WriteLog("自动核销--一" + giftUse.result.ErrorMessage, false);
                        }
                       
                    }
                    return false;
                }
            }
            if (giftUse.listSaleFlow != null)
            {
                // Sale lines with spec_flag "py" count as a voucher already used under the same
                // one-coupon rule; the comparison is exact and case-sensitive.
                if (giftUse.listSaleFlow.Exists(a => a.spec_flag == "py")
                    && spCont.SGiftParam.Sale_Use_OneCoupons)
                {
                    giftUse.result.ErrorMessage = "一单只能使用一张优惠券,请使用其他付款方式";
                    if (!spCont.SGiftParam.is_SelfPos)
                    {
                        if (!spCont.SGiftParam.PubGiftAutoUse)
                        {
                            MsgBox.Show(giftUse.result.ErrorMessage);
                        }
                        else
                        {
                            LogWriter.WriteLog("自动核销--一" + giftUse.result.ErrorMessage, false);
                        }
                    }
                    return false;
                }
            }

           
            #endregion

            #region 礼券是否已在当前交易中录入

            // The same number already present as the card_no of an SHP payment, or as a listGift
            // entry, is refused. Comparison is exact, so "ab1" and "AB1" are treated as different
            // vouchers.
            if (giftUse.listPay != null && giftUse.listPay.FindIndex(p => p.pay_way == "SHP" && p.card_no == giftNo) > -1
                || (giftUse.listGift!=null && giftUse.listGift.FindIndex(p => p.giftcert_no == giftNo) > -1) )
            {
                giftUse.result.ErrorMessage = string.Format("礼券号[{0}]已在当前支付中使用，不能重复录入！", giftNo);
                if (!spCont.SGiftParam.is_SelfPos)
                {
                    if (!spCont.SGiftParam.PubGiftAutoUse)
                    {
                        MsgBox.Show(giftUse.result.ErrorMessage);
                    }
                    else
                    {
                        LogWriter.WriteLog("自动核销--" + giftUse.result.ErrorMessage, false);
                    }

                }         
                return false;
            }

            #endregion

            // A negative amount still due accepts the voucher with no further checks; zero still
            // goes through all the checks below.
            if (giftUse.needPayAmt < 0)
            {
                return true;
            }
            //这边是礼券表里的所以跟券类型无关
            t_rm_gift_certificate gift = this.GetCertificate(giftNo);
            // On the StartUseCert path IsCertUse is already true here, so this early acceptance of
            // an unknown number only matters for callers that reach InputGift another way.
            if (!spCont.SGiftParam.IsCertUse && gift == null)
            {
                return true;
            }

            if (gift == null)
            {
                giftUse.result.ErrorMessage = string.Format("礼券[{0}]不存在,或者不在有效日期范围内!", giftNo);
                if (!spCont.SGiftParam.is_SelfPos)
                {
                    if (!spCont.SGiftParam.PubGiftAutoUse)
                    {
                        MsgBox.Show(giftUse.result.ErrorMessage);
                    }
                    else
                    {
                        LogWriter.WriteLog("自动核销--" + giftUse.result.ErrorMessage, false);
                    }

                }
                return false;
            }

            // 如果礼券指定了会员信息，需要匹配会员信息
            if (!string.IsNullOrEmpty(gift.card_id) && gift.card_id != giftUse.card_id)
            {
                if (string.IsNullOrEmpty(giftUse.card_id))
                {
                    giftUse.result.ErrorMessage = string.Format("未录入会员，请先录入会员再使用此礼券[{0}]!", giftNo);
                }
                else
                {
                    giftUse.result.ErrorMessage = string.Format("礼券[{0}]指定会员可用,此单录入的会员与此礼券指定会员不一致!", giftNo);
                }
                if (!spCont.SGiftParam.is_SelfPos)
                {
                    if (!spCont.SGiftParam.PubGiftAutoUse)
                    {
                        MsgBox.Show(giftUse.result.ErrorMessage);
                    }
                    else
                    {
                        LogWriter.WriteLog("自动核销--" + giftUse.result.ErrorMessage, false);
                    }

                }
                return false;
            }

            // ValidGift reloads the voucher and runs the face value, status and branch checks,
            // then the range and amount logic; its answer is returned unchanged.
            if (!ValidGift(giftUse, spCont))
            {
                return false;
            }
           
            return true;
        }

        /// <summary>
        /// 验证礼券
        /// </summary>
        /// <param name="giftUse"></param>
        /// <param name="spCont"></param>
        /// <returns></returns>
        private bool ValidGift(G_giftuse giftUse,SpContext spCont)
        {
            // The certificate is read again by the number on giftUse rather than passed in, so the
            // checks below work on a freshly loaded row.
            t_rm_gift_certificate gift = this.GetCertificate(giftUse.giftcert_no);
            // A voucher with no face value is refused before anything else here, because the range
            // section later reads gift_money.Value for messages and for the usable amount.
            if (!gift.gift_money.HasValue)
            {
                giftUse.result.ErrorMessage = string.Format("礼券[{0}]的面值为空!", gift.giftcert_no);
                if (!spCont.SGiftParam.is_SelfPos)
                {
                    if (!spCont.SGiftParam.PubGiftAutoUse)
                    {
                        MsgBox.Show(giftUse.result.ErrorMessage);
                    }
                    else
                    {
                        LogWriter.WriteLog("自动核销--" + giftUse.result.ErrorMessage, false);
                    }

                }
                return false;
            }

            // Only status "1" is accepted for the voucher being used; vouchers already in the pay
            // list are checked more loosely in CheckGiftUseRange, where "2" also passes.
            if (gift.status != "1")
            {
                giftUse.result.ErrorMessage = string.Format("礼券[{0}]状态不是可用的!", gift.giftcert_no);
                if (!spCont.SGiftParam.is_SelfPos)
                {
                    if (!spCont.SGiftParam.PubGiftAutoUse)
                    {
                        MsgBox.Show(giftUse.result.ErrorMessage);
                    }
                    else
                    {
                        LogWriter.WriteLog("自动核销--" + giftUse.result.ErrorMessage, false);
                    }

                }
                return false;
            }
            // No branch rows for the type means the voucher works at every branch; otherwise a row
            // equal to the current BranchNo or to "ALL" is needed. Example: rows 001 and ALL at
            // branch 005 pass through ALL; rows 001 and 002 at branch 005 refuse.
            using (System.Data.DataTable dtType = this.GetGiftTypeBranch(gift.gift_type))
            {
                if (dtType != null && dtType.Rows.Count > 0)
                {
                    dtType.DefaultView.RowFilter = string.Format("use_branch = '{0}' or use_branch = 'ALL'", spCont.SGiftParam.BranchNo);
                    if (dtType.DefaultView.Count == 0)
                    {
                        giftUse.result.ErrorMessage = string.Format("礼券[{0}]不能在当前门店使用!", gift.giftcert_no);
                        if (!spCont.SGiftParam.is_SelfPos)
                        {
                            if (!spCont.SGiftParam.PubGiftAutoUse)
                            {
                                MsgBox.Show(giftUse.result.ErrorMessage);
                            }
                            else
                            {
                                LogWriter.WriteLog("自动核销--" + giftUse.result.ErrorMessage,false);
                            }

                        }
                        return false;
                    }
                }
            }

            // All earlier checks passed; the range, limit and amount logic gives the final answer
            // and sets use_amt on success.
            return CheckGiftUseRange(giftUse);
        }

        /// <summary>
        /// 验证礼券的消费范围
        /// </summary>
        /// <param name="giftUse"></param>
        /// <returns></returns>
        private bool CheckGiftUseRange(G_giftuse giftUse)
        {
            // Settings come from SpContext.GetMcContext() here, not from the SpContext the callers
            // pass along, and they drive both the refusal style and the counting rules.
            SpContext spCont = SpContext.GetMcContext();
            // ClearGift is reset on every call; it becomes true only in the restore-original-price
            // block when the type does not keep gift lines.
            giftUse.ClearGift = false;
            // This is the same list object as giftUse.listSaleFlow, so the removals and price
            // rewrites further down act on the caller's sale lines directly.
            List<G_saleflow> listSaleFlow = giftUse.listSaleFlow;

            #region 检查已使用礼券类型

            // Collects the vouchers already in the pay list, each with TypeInfo attached, for the
            // mixing, daily limit and same-type rules below.
            List<t_rm_gift_certificate> usedList = new List<t_rm_gift_certificate>();

            if (giftUse.UsedGiftList != null)
            {
                // Empty parts are dropped after splitting on '|', so "A1||B2|" yields A1 and B2,
                // and an empty string yields nothing.
                List<string> listUsedGift = giftUse.UsedGiftList.Split('|').Where(t => t.Length > 0).ToList();

                foreach (string item in listUsedGift)
                {
                    //Cgw 是指针贴用的，通过这个可以扣除优惠券的固定金额，不占用次数
                    if ((item.Substring(0, 1) == "=") || (item.StartsWith("Cgw")) && (item.Length > 30))
                    {
                        continue;
                    }
                    t_rm_gift_certificate usedGift = null;
                    // When lstTmpCertificate has entries it is the only source: a number missing
                    // from it is treated as not found, without a database read. A found entry is
                    // copied so that setting TypeInfo below leaves the shared list untouched.
                    if (giftUse.lstTmpCertificate != null && giftUse.lstTmpCertificate.Count > 0)
                    {
                        usedGift = giftUse.lstTmpCertificate.Find(t => t.giftcert_no == item);  //t_rm_gift_certificate 这个对象是一张券有一条记录
                        if (usedGift != null)
                        {
                            usedGift = SISString.CopyType(usedGift);
                        }
                    }
                    else
                    {
                        usedGift = this.GetCertificateNoStatus(item);
                    }
                    // A used voucher passes with status "1" or "2"; any other status, or not
                    // found, refuses the whole check, not just that entry.
                    if (usedGift == null || (usedGift.status != "1" && usedGift.status != "2"))//如果已经退款也允许支付，兼容退礼券方式
                    {
                        giftUse.result.ErrorMessage = string.Format("支付列表中的礼券[{0}]不存在,或者不在有效日期范围内！", item.ToString());
                        if (!spCont.SGiftParam.is_SelfPos)
                        {
                            if (!spCont.SGiftParam.PubGiftAutoUse)
                            {
                                MsgBox.Show(giftUse.result.ErrorMessage);
                            }
                            else
                            {
                                LogWriter.WriteLog("自动核销0--" + giftUse.result.ErrorMessage,false);
                            }

                        }
                        return false;
                    }
                    t_rm_gift_type typeInfo = null;
                    // On a cache hit the caller gets a copy; on a miss the type is loaded and a
                    // copy is cached, so the object assigned to TypeInfo is never the cached one.
                    if (_dicType.ContainsKey(usedGift.gift_type))
                    {
                        typeInfo = SISString.CopyType(_dicType[usedGift.gift_type]);
                    }
                    else
                    {
                        typeInfo = this.GetGiftType(usedGift.gift_type);
                        _dicType[usedGift.gift_type] = SISString.CopyType(typeInfo);
                    }
                    usedGift.TypeInfo = typeInfo;

                    usedList.Add(usedGift);
                }
            }
            #endregion

            t_rm_gift_type giftType = null;

            #region 获取当前使用优惠券信息
            t_rm_gift_certificate gift = null;
            if (giftUse.lstTmpCertificate != null && giftUse.lstTmpCertificate.Count > 0)
            {
                // For the voucher being used, an entry of the temporary list with status "1" is
                // preferred and copied; if there is none, the database is read through
                // GetCertificate.
                gift = SISString.CopyType(giftUse.lstTmpCertificate.Find(t => t.giftcert_no == giftUse.giftcert_no && t.status == "1"));//解决校验未获取完成多线程问题
            }
            if (gift == null)
            {
                gift = this.GetCertificate(giftUse.giftcert_no);
            }
            if (gift == null)
            {
                giftUse.result.ErrorMessage = string.Format("礼券号[{0}]状态不可用，请确认！", giftUse.giftcert_no);
                if (!spCont.SGiftParam.is_SelfPos)
                {
                    if (!spCont.SGiftParam.PubGiftAutoUse)
                    {
                        MsgBox.Show(giftUse.result.ErrorMessage);
                    }
                    else
                    {
                        LogWriter.WriteLog("自动核销range--" + giftUse.result.ErrorMessage, false);
                    }
                    
                }
                return false;
            }
            // Same cache scheme as for the used vouchers; a type id missing from the database is
            // caught just below.
            if (_dicType.ContainsKey(gift.gift_type))
            {
                giftType = SISString.CopyType(_dicType[gift.gift_type]);
            }
            else
            {
                giftType = this.GetGiftType(gift.gift_type);
                _dicType[gift.gift_type] = SISString.CopyType(giftType);
            }
            
            if (giftType == null)
            {
                giftUse.result.ErrorMessage = string.Format("礼券号[{0}]对应的类别[{1}]不存在，请确认！", gift.giftcert_no, gift.gift_type);
                if (!spCont.SGiftParam.is_SelfPos)
                {
                    if (!spCont.SGiftParam.PubGiftAutoUse)
                    {
                        MsgBox.Show(giftUse.result.ErrorMessage);
                    }
                    else
                    {
                        LogWriter.WriteLog("自动核销--" + giftUse.result.ErrorMessage, false);
                    }

                }
                return false;
            }
            // Returns -1 when a discount voucher already in the sale forbids mixing; the reason is
            // also kept in result here. It returns the number of discount vouchers in the sale, or 0
            // when there are none.
            int index = ValidDiscountGift(listSaleFlow, spCont);
            // The -1 case sets the message and returns without showing or logging it here;
            // ValidDiscountGift has already shown its own dialog when neither auto use nor
            // self-service POS is on.
            if (index == -1)
            {
                giftUse.result.ErrorMessage = "当前销售单已使用折扣券，不能与其他礼券同时使用！";
                return false;
            }
            else if (index > 0 && giftType.not_giftflag == "1")
            {
                giftUse.result.ErrorMessage = string.Format("礼券[{0}]不能与其他礼券同时使用，当前销售单已使用折扣券！", gift.giftcert_no);
                if (!spCont.SGiftParam.is_SelfPos)
                {
                    if (!spCont.SGiftParam.PubGiftAutoUse)
                    {
                        MsgBox.Show(giftUse.result.ErrorMessage);
                    }
                    else
                    {
                        LogWriter.WriteLog("自动核销1--" + giftUse.result.ErrorMessage,false);
                    }

                }
                return false;
            }
            else
            {
                // With vouchers already in the pay list, either side marked not_giftflag "1"
                // blocks the mix: first the current type is tested, then each used voucher in list
                // order, the first match naming its voucher in the message.
                if (usedList.Count > 0)
                {
                    if (giftType.not_giftflag == "1")
                    {
                        giftUse.result.ErrorMessage = string.Format("付款明细中已包含礼券支付，当前礼券[{0}]不能与其他礼券同时使用！", gift.giftcert_no);
                        if (!spCont.SGiftParam.is_SelfPos)
                        {
                            if (!spCont.SGiftParam.PubGiftAutoUse)
                            {
                                MsgBox.Show(giftUse.result.ErrorMessage);
                            }
                            else
                            {
                                LogWriter.WriteLog("自动核销2--" + giftUse.result.ErrorMessage,false);
                            }
                            
                        }
                        return false;
                    }
                    foreach (t_rm_gift_certificate item in usedList)
                    {
                        if (item.TypeInfo.not_giftflag == "1")
                        {
                            giftUse.result.ErrorMessage = string.Format("付款明细中礼券[{0}]不能与其他礼券同时使用！", item.giftcert_no);
                            if (!spCont.SGiftParam.is_SelfPos)
                            {
                                if (!spCont.SGiftParam.PubGiftAutoUse)
                                {
                                    MsgBox.Show(giftUse.result.ErrorMessage);
                                }
                                else
                                {
                                    LogWriter.WriteLog("自动核销3--" + giftUse.result.ErrorMessage, false);
                                }
                                
                            }
                            return false;
                        }
                    }

                }
                #region 检查每会员每天可使用数量，不包括当前交易的已用礼券
                // The daily per-member limit applies only when EverydayUse is positive and a
                // member card is entered. useNum starts at 1 for the voucher being checked, then
                // counts SHP payments of the same type and same-type used vouchers with gift_type
                // "0".
                if (giftType.EverydayUse > 0 && !string.IsNullOrEmpty(giftUse.card_id))
                {
                    int useNum = 1;
                    // listPay is dereferenced without a null check here, although the earlier code
                    // allows for a null list. Each SHP card_no must be found by
                    // GetCertificateNoStatus.
                    foreach (G_payflow pay in giftUse.listPay)
                    {
                        // Payment entries whose card_no starts with "=" are skipped before any
                        // lookup; the amount section below treats such entries by their payAmt.
                        if (pay.card_no.StartsWith("=", StringComparison.Ordinal))
                        {
                            continue;
                        }
                        // Every remaining payment is looked up, whatever its pay_way; only SHP
                        // entries whose voucher has the same type id raise the count.
                        t_rm_gift_certificate gft = this.GetCertificateNoStatus(pay.card_no);
                        if (pay.pay_way == "SHP" && gft.gift_type == giftType.gift_type_id)
                        {
                            useNum++;
                        }
                    }

                    if (usedList.Count > 0)
                    {
                        foreach (t_rm_gift_certificate usedGift in usedList)
                        {
                            // Used vouchers already present as SHP payments were counted in the
                            // loop above and are skipped here so that none is counted twice.
                            if (giftUse.listPay != null && giftUse.listPay.FindIndex(p => p.pay_way == "SHP" && p.card_no == usedGift.giftcert_no) > -1)
                            {
                                continue;
                            }

                            if (usedGift.TypeInfo.gift_type == "0" && giftType.gift_type_id == usedGift.TypeInfo.gift_type_id)
                            {
                                useNum++;
                            }
                        }
                    }

                    // surplus is the limit minus the vouchers in this sale. Example: EverydayUse 2
                    // and one same-type SHP payment give useNum 2 and surplus 0, which passes; a
                    // second such payment gives surplus -1 and refuses.
                    int surplus = giftType.EverydayUse - useNum;
                    if (surplus < 0)
                    {
                        giftUse.listSaleFlow = listSaleFlow;
                        giftUse.result.ErrorMessage = string.Format("每会员每天可使用礼券[{0}]{1}张,当前选择礼券已超出限制数量！", giftType.gift_type_name, giftType.EverydayUse);
                        if (!spCont.SGiftParam.is_SelfPos)
                        {
                            if (!spCont.SGiftParam.PubGiftAutoUse)
                            {
                                MsgBox.Show(giftUse.result.ErrorMessage);
                            }
                            else
                            {
                                LogWriter.WriteLog("自动核销4--" + giftUse.result.ErrorMessage, false);
                            }
                        }
                        return false;
                    }
                    //当前礼券存储过程也会验证当天是否已达到上限开始验证
                    int todayUsed = this.GetTodayGiftTypeUseNum(giftType.gift_type_id, giftUse.card_id);
                    surplus -= todayUsed;
                    if (surplus < 0)
                    {
                        giftUse.listSaleFlow = listSaleFlow;
                        giftUse.result.ErrorMessage = string.Format("每会员每天可使用礼券[{0}]{1}张,该会员今日已达到使用限制数量，礼券[{2}]今日不能使用！", giftType.gift_type_name, giftType.EverydayUse, gift.giftcert_no);
                        if (!spCont.SGiftParam.is_SelfPos)
                        {
                            if (!spCont.SGiftParam.PubGiftAutoUse)
                            {
                                MsgBox.Show(giftUse.result.ErrorMessage);
                            }
                            else
                            {
                                LogWriter.WriteLog("自动核销5--" + giftUse.result.ErrorMessage, false);
                            }  
                        }
                        return false;
                    }

                }
                #endregion

                #region 检查同类型限制
                // Same-type rule, active only with PosUseOneTypeGiftPerSale on. Cash vouchers with
                // a money threshold are judged by type_flag and the double-use option; every other
                // type is refused when a used voucher has the same type_flag and the same range
                // entries.
                if (spCont.SGiftParam.PosUseOneTypeGiftPerSale)
                {
                    if (giftType.gift_type == "0" && giftType.gift_cond == "1")
                    {
                        //通用美容劵只允许每单使用一张，除非勾选该字段即可使用同类型大于1
                        int count = usedList.Count(t => t.TypeInfo.type_flag == giftType.type_flag);
                        if (!giftType.IsDoubleUse && count >0 )
                        {
                            giftUse.result.ErrorMessage = "同类型券本单只允许使用1张";
                            if (!spCont.SGiftParam.is_SelfPos)
                            {
                                if (!spCont.SGiftParam.PubGiftAutoUse)
                                {
                                    MsgBox.Show(giftUse.result.ErrorMessage);
                                }
                                else
                                {
                                    LogWriter.WriteLog(giftUse.result.ErrorMessage, false);
                                }
                                
                            }
                            return false;
                        }

                        //如果勾选该字段，则需要验证金额满足情况加算通过
                        if (giftType.IsDoubleUse)
                        {
                            decimal sum = 0;//合计金额要满足多少倍数
                            // existsNum matches used vouchers by type id, which is narrower than
                            // the type_flag match used for count above.
                            int existsNum = usedList.Count(t => t.gift_type == gift.gift_type);
                            foreach (G_saleflow item in listSaleFlow)
                            {
                                // A line is left out when it has a plan number and the type
                                // excludes promotions, or when it sells below its source price and
                                // the type excludes special prices.
                                if (giftType.not_promotion_item == "1" && !string.IsNullOrEmpty(item.plan_no) || (giftType.not_spec_item == "1" && item.source_price > item.sale_price))//如果是特价，则不满足
                                {
                                    continue;
                                }
                                // Lines add their sale_money when a range entry is a prefix of the
                                // class ("1"), brand ("2") or item number ("3"); any other
                                // type_flag adds every remaining line. Range "10" therefore also
                                // covers class "1020". The single-item range check further down
                                // needs an exact item number instead.
                                if (giftType.type_flag == "1")
                                {
                                    if (giftType.Items.FindIndex(t => item.item_clsno.StartsWith(t)) >= 0)
                                    {
                                        sum += item.sale_money;
                                    }
                                }
                                else if (giftType.type_flag == "2")
                                {
                                    if (giftType.Items.FindIndex(t => item.item_brand.StartsWith(t)) >= 0)
                                    {
                                        sum += item.sale_money;
                                    }
                                }
                                else if (giftType.type_flag == "3")
                                {
                                    if (giftType.Items.FindIndex(t => item.item_no.StartsWith(t)) >= 0)
                                    {
                                        sum += item.sale_money;
                                    }
                                }
                                else
                                {
                                    sum += item.sale_money;
                                }
                            }
                            string errMsg = "";
                            // A total of zero means no line qualified. The outer condition already
                            // requires gift_cond "1", so the threshold test applies whenever the
                            // total is positive.
                            if (sum == 0)
                            {
                                errMsg = "存在都是促销商品或者特价商品，不享受优惠";
                            }
                            else if (giftType.gift_cond == "1" && sum < giftType.gift_sum)
                            {
                                errMsg = string.Format("合计金额[{0:N2}]小于礼券限定买满金额[{1:F2}]，无法使用该券。\n{2}", sum
                                                                     , giftType.gift_sum, gift.gift_msg);
                            }
                            if (!string.IsNullOrWhiteSpace(errMsg))
                            {
                                giftUse.result.ErrorMessage = errMsg;
                                if (!spCont.SGiftParam.is_SelfPos)
                                {
                                    if (!spCont.SGiftParam.PubGiftAutoUse)
                                    {
                                        MsgBox.Show(giftUse.result.ErrorMessage);
                                    }
                                    else
                                    {
                                        LogWriter.WriteLog("自动核销6--" + giftUse.result.ErrorMessage,false);
                                    }
                                }
                                return false;
                            }
                            int plusNum = 0;//加算之后的次数
                            // maxNum is how many whole thresholds fit into the total, with a
                            // threshold of zero or less taken as 1. Example: total 250 and
                            // gift_sum 100 give maxNum 2.
                            decimal maxNum = Math.Floor(sum / (giftType.gift_sum > 0 ? giftType.gift_sum : 1));//最大可用
                            if (!string.IsNullOrWhiteSpace(giftUse.UsedGiftListTemp))//临时已用加权列表
                            {
                                // Outer bars are trimmed before splitting, so "|A1|B2|" counts 2;
                                // an inner empty part such as in "A1||B2" still counts as an
                                // entry.
                                plusNum = giftUse.UsedGiftListTemp.Trim('|').Split('|').Length;
                            }
                            // Refused once the vouchers already counted fill the allowance: with
                            // maxNum 2, existsNum 1 and plusNum 1 the total is 2, so the voucher
                            // being checked would be the third.
                            if ((existsNum + plusNum) >= maxNum)
                            {
                                giftUse.result.ErrorMessage = string.Format("礼券类别[{0}]付款明细中已使用{1}张,本单最大只允许使用{2}张!", gift.gift_type, (existsNum + plusNum), maxNum);
                                if (!spCont.SGiftParam.is_SelfPos)
                                {
                                    if (!spCont.SGiftParam.PubGiftAutoUse)
                                    {
                                        MsgBox.Show(giftUse.result.ErrorMessage);
                                    }
                                    else
                                    {
                                        LogWriter.WriteLog("自动核销7--" + giftUse.result.ErrorMessage,false);
                                    }
                                }
                                return false;
                            }
                        }
                    }
                    else
                    {
                        // For other types, a used voucher with the same type_flag and the same set
                        // of range entries blocks this one; CheckSameListItems ignores the order
                        // of entries.
                        foreach (t_rm_gift_certificate item in usedList)
                        {
                            if (item.TypeInfo.type_flag == giftType.type_flag
                            && this.CheckSameListItems(item.TypeInfo.Items, giftType.Items))
                            {
                                giftUse.result.ErrorMessage = string.Format("礼券[{0}]限定范围[{1}:{2}]，付款明细中已存在同限定范围礼券，相同类型礼券只能使用一张！", gift.giftcert_no, GetGiftTypeName(giftType.type_flag), giftType.gift_range);
                                if (!spCont.SGiftParam.is_SelfPos)
                                {
                                    if (!spCont.SGiftParam.PubGiftAutoUse)
                                    {
                                        MsgBox.Show(giftUse.result.ErrorMessage);
                                    }
                                    else
                                    {
                                        LogWriter.WriteLog("自动核销8--" + giftUse.result.ErrorMessage,false);
                                    }
                                    
                                }
                                return false;
                            }
                        }
                    }
                }
               
                #endregion

                // TypeInfo is attached only after all mixing and limit checks passed; the range
                // section reads gift.TypeInfo for its special-price exclusion.
                gift.TypeInfo = giftType;
            }
            #endregion

            #region 检查消费范围
            // itemNum sums quantities and giftAmt amounts of the sale lines the voucher may pay
            // for; sb lists excluded item numbers, and sbMsg builds the description later stored
            // in gift_msg.
            decimal itemNum = 0;
            decimal giftAmt = 0;
            StringBuilder sbMsg = new StringBuilder();
            StringBuilder sb = new StringBuilder();
            // All-items vouchers skip lines in ExtItems (listed in sb), lines with no positive
            // amount, excluded promotion lines and excluded special-price lines. This block is
            // followed by an independent if, not an else-if, unlike the other kinds.
            if (giftType.type_flag == "0")
            {
            	#region 0通用券
                foreach (G_saleflow sale in listSaleFlow)
                {
                    if (giftType.ExtItems.Contains(sale.item_no))
                    {
                        sb.AppendFormat("{0}|", sale.item_no);
                        continue;
                    }
                    if (sale.sale_money <= 0)
                    {
                        continue;
                    }
                    if (giftType.not_promotion_item == "1" && !string.IsNullOrEmpty(sale.plan_no))
                    {
                        continue;
                    }
                    if (gift.TypeInfo.not_spec_item == "1" && gift.TypeInfo.not_spec_item == "1" && sale.source_price > sale.sale_price)
                    {
                        continue;
                    }

                    // CheckIfSpecialPromote is true only with PosVipGiftNormalPrice on and a line
                    // that has a plan number or sells below source price; such lines add nothing
                    // to quantity or amount.
                    itemNum += CheckIfSpecialPromote(sale) ? 0 : sale.sale_qnty;//特价商品是否可用[售价 < 吊牌价即特价]

                    // With iorgi_flag "1" the counted amount is source price times quantity, or
                    // member price times quantity when vipsale_ispv is "1" and VipSaleState is on;
                    // otherwise it is sale_money. Example: 2 units, source 50, sale 40 count 100
                    // with the flag and 80 without.
                    if (giftType.iorgi_flag == "1")   //按原价购买 1 恢复原销售价购买
                    {
                        if (giftType.vipsale_ispv == "1" && giftUse.VipSaleState)
                        {
                            var vipPrice = sale.vip_price;
							 giftAmt += CheckIfSpecialPromote(sale) ? 0 : vipPrice*sale.sale_qnty;//来存储会员价格                    
                        }
                        else
                        {
						    giftAmt += CheckIfSpecialPromote(sale) ? 0 : sale.source_price * sale.sale_qnty;
                        }
                    }
                    else
                    {
						                       
						giftAmt += CheckIfSpecialPromote(sale) ? 0 : sale.sale_money;
                    }
                }
                
                // With PosVipGiftNormalPrice off and nothing counted, the not-in-range sentence
                // leads the message; the refusal itself happens after every kind has been handled.
                if (!spCont.SGiftParam.PosVipGiftNormalPrice && itemNum == 0)
                { 
                    sbMsg.AppendFormat("当前销售商品不在礼券[{0}]的限定范围内，无法使用该券！\n", gift.giftcert_no);
                }

                sbMsg.AppendFormat("礼券范围：通用券，礼券面额[{0:F2}]",gift.gift_money.Value);
                #endregion
            }
            // Class vouchers count a line when one range entry is a prefix of its item_clsno. A
            // type_flag of "1" to "3" with no range entries skips all counting and leaves itemNum
            // at zero.
            if (giftType.type_flag == "1" && giftType.Items.Count > 0)
            {
                #region 1品类券
                foreach (G_saleflow sale in listSaleFlow)
                {
                    if (giftType.ExtItems.Contains(sale.item_no))
                    {
                        sb.AppendFormat("{0}|", sale.item_no);
                        continue;
                    }
                    if (sale.sale_money <= 0)
                    {
                        continue;
                    }
                    if (giftType.Items.FindIndex(t => sale.item_clsno.StartsWith(t)) < 0)
                    {
                        continue;
                    }

                    if (giftType.not_promotion_item == "1" && !string.IsNullOrEmpty(sale.plan_no))
                    {
                        continue;
                    }
                    if (gift.TypeInfo.not_spec_item == "1" && gift.TypeInfo.not_spec_item == "1" && sale.source_price > sale.sale_price)
                    {
                        continue;
                    }

                    itemNum += CheckIfSpecialPromote(sale) ? 0 : sale.sale_qnty;

                    if (giftType.iorgi_flag == "1")   //按原价购买 1 恢复原销售价购买
                    {
                        if (giftType.vipsale_ispv == "1" && giftUse.VipSaleState)
                        {
                            var vipPrice = sale.vip_price;
                            giftAmt += CheckIfSpecialPromote(sale) ? 0 : vipPrice * sale.sale_qnty;//特价商品是否可用[售价 < 吊牌价即特价]
                        }
                        else
                        {
                            giftAmt += CheckIfSpecialPromote(sale) ? 0 : sale.source_price * sale.sale_qnty;
                        }
                    }
                    else
                    {
                        giftAmt += CheckIfSpecialPromote(sale) ? 0 : sale.sale_money;
                    }
                }

                if (!spCont.SGiftParam.PosVipGiftNormalPrice && itemNum == 0)
                {
                    sbMsg.AppendFormat("当前销售商品不在礼券[{0}]的限定类别范围内({1})，无法使用该券！\n", gift.giftcert_no, giftType.gift_range);
                }
                sbMsg.AppendFormat("礼券范围：品类券，限定类别({0})，礼券面额[{1:F2}]", giftType.gift_range,gift.gift_money.Value);

                #endregion
            }
            else if (giftType.type_flag == "2" && giftType.Items.Count > 0)
            {
                #region 2品牌券
                // Brand vouchers use the same steps as class vouchers, with the prefix test
                // applied to item_brand.
                foreach (G_saleflow sale in listSaleFlow)
                {
                    if (giftType.ExtItems.Contains(sale.item_no))
                    {
                        sb.AppendFormat("{0}|", sale.item_no);
                        continue;
                    }
                    if (sale.sale_money <= 0)
                    {
                        continue;
                    }
                    if (giftType.Items.FindIndex(t => sale.item_brand.StartsWith(t)) < 0)
                    {
                        continue;
                    }

                    if (giftType.not_promotion_item == "1" && !string.IsNullOrEmpty(sale.plan_no))
                    {
                        continue;
                    }
                    if (gift.TypeInfo.not_spec_item == "1" && gift.TypeInfo.not_spec_item == "1" && sale.source_price > sale.sale_price)
                    {
                        continue;
                    }

                    itemNum += CheckIfSpecialPromote(sale) ? 0 : sale.sale_qnty;

                    if (giftType.iorgi_flag == "1")   //按原价购买 1 恢复原销售价购买
                    {
                        if (giftType.vipsale_ispv == "1" && giftUse.VipSaleState)
                        {
                            var vipPrice = sale.vip_price;
                            giftAmt += CheckIfSpecialPromote(sale) ? 0 : vipPrice * sale.sale_qnty;//特价商品是否可用[售价 < 吊牌价即特价]
                        }
                        else
                        {
                            giftAmt += CheckIfSpecialPromote(sale) ? 0 : sale.source_price * sale.sale_qnty;
                        }
                    }
                    else
                    {
                        giftAmt += CheckIfSpecialPromote(sale) ? 0 : sale.sale_money;
                    }
                }

                if (!spCont.SGiftParam.PosVipGiftNormalPrice && itemNum == 0)
                {
                    sbMsg.AppendFormat("当前销售商品不在礼券[{0}]的限定品牌范围内({1})，无法使用该券！\n", gift.giftcert_no, giftType.gift_range);
                }
                sbMsg.AppendFormat("礼券范围：品牌券，限定品牌({0})，礼券面额[{1:F2}]", giftType.gift_range, gift.gift_money.Value);

                #endregion
            }
            else if (giftType.type_flag == "3" && giftType.Items.Count > 0)
            {
                #region 3单品券
                // Single-item vouchers need item_no to equal a range entry exactly; there is no
                // prefix matching in this block.
                foreach (G_saleflow sale in listSaleFlow)
                {
                    if (giftType.ExtItems.Contains(sale.item_no))
                    {
                        sb.AppendFormat("{0}|", sale.item_no);
                        continue;
                    }
                    if (sale.sale_money <= 0)
                    {
                        continue;
                    }
                    if (giftType.Items.FindIndex(t => sale.item_no == t) < 0)
                    {
                        continue;
                    }

                    if (giftType.not_promotion_item == "1" && !string.IsNullOrEmpty(sale.plan_no))
                    {
                        continue;
                    }
                    if (gift.TypeInfo.not_spec_item == "1" && gift.TypeInfo.not_spec_item == "1" && sale.source_price > sale.sale_price)
                    {
                        continue;
                    }
                	itemNum += CheckIfSpecialPromote(sale) ? 0 : sale.sale_qnty;

                    if(giftType.iorgi_flag == "1")   //按原价购买 1 恢复原销售价购买
                    {
                        if (giftType.vipsale_ispv =="1" && giftUse.VipSaleState)
                        {
                            var vipPrice = sale.vip_price;
                            giftAmt += CheckIfSpecialPromote(sale) ? 0 : vipPrice * sale.sale_qnty;//特价商品是否可用[售价 < 吊牌价即特价]
                        }    
                        else           
                        {
						    giftAmt += CheckIfSpecialPromote(sale) ? 0 : sale.source_price * sale.sale_qnty;
                        }					
                    }
                    else
                    {
						                       
						giftAmt += CheckIfSpecialPromote(sale) ? 0 : sale.sale_money; 
                    }
                }
                if (!spCont.SGiftParam.PosVipGiftNormalPrice && itemNum == 0)
                {
                    sbMsg.AppendFormat("当前销售商品不在礼券[{0}]的限定单品范围内({1})，无法使用该券！\n", gift.giftcert_no, giftType.gift_range);
                }
                sbMsg.AppendFormat("礼券范围：单品券，限定单品({0})，礼券面额[{1:F2}]", giftType.gift_range,gift.gift_money.Value);

                #endregion
            }

            // These notes are added whether or not any line matched, so they appear in every later
            // message that includes gift_msg.
            if (giftType.not_promotion_item == "1")
            {
                sbMsg.Append("\n(礼券不可用于购买促销商品)");
            }
            if (giftType.not_spec_item == "1")
            {
                sbMsg.Append("\n(礼券不可用于购买特价商品:售价小于原价即为特价)");
            }
            if (giftType.iorgi_flag == "1")
            {
                if (giftType.vipsale_ispv == "1")
                {
                    sbMsg.Append("\n(使用礼券购买商品恢复原价[若为会员，则恢复会员价])");
                }
                else
                {
                    sbMsg.Append("\n(使用礼券购买商品恢复原价)");
                }
              
                
            }
            if (sb.Length > 0)
            {
                sbMsg.AppendFormat("\n礼券不可购买商品[{0}]", sb.ToString());
            }

            // Refusal when nothing matched and PosVipGiftNormalPrice is off. A terminal that is
            // neither self-service nor auto-use shows the text without setting
            // result.ErrorMessage; with auto use the text is both logged and stored.
            if (!spCont.SGiftParam.PosVipGiftNormalPrice && itemNum == 0)
            {
                if (spCont.SGiftParam.is_SelfPos)
                {
                    giftUse.result.ErrorMessage = sbMsg.ToString();
                }
                else
                {
                    if (!spCont.SGiftParam.PubGiftAutoUse)
                    {
                        MsgBox.Show(sbMsg.ToString());
                    }
                    else
                    {
                        LogWriter.WriteLog(sbMsg.ToString(), false);
                        giftUse.result.ErrorMessage = sbMsg.ToString();
                    }
                }
                return false;
            }

            // gift_msg carries the range description into the threshold and amount messages below
            // and into the final confirmation prompt.
            gift.gift_msg = sbMsg.ToString();
            // gift_cond "1" requires the counted amount to reach gift_sum, "2" the counted
            // quantity. Example: gift_sum 100 with lines counting 60 and 30 gives 90 and refuses
            // under "1".
            if (giftType.gift_cond == "1")
            {
                if (giftAmt < giftType.gift_sum)
                {
                    giftUse.result.ErrorMessage = string.Format("合计金额[{0:N2}]小于礼券限定买满金额[{1:F2}]，无法使用该券！\n{2}", giftAmt
                        , giftType.gift_sum, gift.gift_msg);
                    if (!spCont.SGiftParam.is_SelfPos)
                    {
                        if (!spCont.SGiftParam.PubGiftAutoUse)
                        {
                            MsgBox.Show(giftUse.result.ErrorMessage);
                        }
                        else
                        {
                            LogWriter.WriteLog("自动核销8--" + giftUse.result.ErrorMessage, false);
                        }

                    }

                    return false;
                }
            }
            else if (giftType.gift_cond == "2" && itemNum < giftType.gift_sum)
            {
                giftUse.result.ErrorMessage = string.Format("合计数量[{0:N2}]小于礼券限定买满数量[{1:F2}]，无法使用该券！\n{2}"
                    , itemNum, giftType.gift_sum, gift.gift_msg);
                if (!spCont.SGiftParam.is_SelfPos)
                {
                    if (!spCont.SGiftParam.PubGiftAutoUse)
                    {
                        MsgBox.Show(giftUse.result.ErrorMessage);
                    }
                    else
                    {
                        LogWriter.WriteLog("自动核销9--" + giftUse.result.ErrorMessage, false);
                    }

                }

                return false;
            }

            // The amount still due is read before the restore-price block rewrites sale lines; the
            // voucher amount is capped at this value further down.
            decimal needPayAmt = giftUse.needPayAmt; 
            //恢复原价 商品过来 以下逻辑解决 特价商品 折价问题 以及 礼券满赠问题 满赠问题要提示和加价？  VIP会员价不改原价
            if (giftType.iorgi_flag == "1")
            {
                //会员价和原价
                bool existsGift = false;
                for (int i = listSaleFlow.Count - 1; i >= 0; i--)
                {
                    // The test reads (plan number and sell_way "C") or spec_flag "fi" or
                    // is_sale_gift; spec_flag must not be null, since ToLower is called on it.
                    if (!string.IsNullOrEmpty(listSaleFlow[i].plan_no) && listSaleFlow[i].sell_way == "C" || (listSaleFlow[i].spec_flag.ToLower() == "fi" || listSaleFlow[i].is_sale_gift))
                    {
                        if (giftType.keep_send_lqorgift != "1")
                        {
                            listSaleFlow.RemoveAt(i);
                            existsGift = true;
                        }

                        continue;
                    }
                    // Lines sold as "C" that were not caught by the test above keep their price
                    // and flags.
                    if (listSaleFlow[i].sell_way != "C")
                    {
                        decimal resetPrice = listSaleFlow[i].source_price;
                        if (giftType.keep_send_lqorgift == "1" && (listSaleFlow[i].spec_flag.ToLower() == "fi" || listSaleFlow[i].is_sale_gift))
                        {

                        }
                        else
                        {
                            if (giftType.vipsale_ispv == "1" && giftUse.VipSaleState)
                            {
                                var vipPrice = listSaleFlow[i].vip_price;
                                resetPrice = vipPrice;
                            }
                            else
                            {
                                resetPrice = listSaleFlow[i].source_price;
                            }

                            // The extra gift amount is added to the price only when gifts are
                            // kept. sale_money still uses resetPrice without that amount.
                            listSaleFlow[i].sale_price = ((listSaleFlow[i].giftAddMoney > 0) && (giftType.keep_send_lqorgift == "1")) ? resetPrice + listSaleFlow[i].giftAddMoney : resetPrice;
                            // Example: source 50, quantity 2, giftAddMoney 5 with gifts kept gives
                            // sale_price 55 and sale_money 100; without kept gifts, sale_price 50,
                            // sale_money 100 and the promotion fields below are cleared.
                            listSaleFlow[i].sale_money = resetPrice * listSaleFlow[i].sale_qnty;
                            if (giftType.keep_send_lqorgift != "1")
                            {
                                listSaleFlow[i].spec_flag = String.Empty;
                                listSaleFlow[i].plan_no = String.Empty;
                                listSaleFlow[i].giftAddMoney = 0;
                                listSaleFlow[i].memo = String.Empty;
                            }
                            // giftcert_no and pref_amt are cleared on every rewritten line, so
                            // ValidDiscountGift no longer counts a voucher on it; update_flag "1"
                            // marks the line as changed.
                            listSaleFlow[i].giftcert_no = String.Empty;
                            listSaleFlow[i].pref_amt = 0;//先解决吃赠品问题
                            listSaleFlow[i].update_flag = "1";
                            existsGift = true;
                        }
                    }
                }
                // ClearGift is set whenever gifts are not kept, even if no gift line was removed;
                // giftUse.update_flag is set only when some line was removed or rewritten.
                if (giftType.keep_send_lqorgift != "1")
                {
                    giftUse.ClearGift = true;
                }
                if (existsGift)
                {
                    giftUse.update_flag = "1";
                }
            }
            // pm totals the money already covered by SHP payments: "=" entries by their payAmt,
            // others by the face value of their voucher. Example: giftAmt 150 with one SHP voucher
            // of face 100 leaves 50; a face of 150 leaves 0 and refuses.
            decimal pm = 0.0M;
            if (giftUse.listPay.Count > 0)//支付页面已有使用券情况的处理
            {
                foreach (G_payflow item in giftUse.listPay)
                {
                    t_rm_gift_certificate gft = this.GetCertificateNoStatus(item.card_no);
                    if (item.pay_way == "SHP")
                    {
                        if (item.card_no.Substring(0, 1) == "=")//释放金额类的
                        {
                            pm += item.payAmt;
                        }
                        else
                        {
                            pm += SISString.TryDec( gft.gift_money);
                        }
                    }
                }
                giftAmt = giftAmt - pm;
                if (giftAmt <= 0)
                {
                    giftUse.result.ErrorMessage = string.Format("付款明细中已使用礼券金额已达到礼券[{0}]可使用金额，无法使用该券！\n{1}", gift.giftcert_no, gift.gift_msg);
                    if (!spCont.SGiftParam.is_SelfPos)
                    {
                        if (!spCont.SGiftParam.PubGiftAutoUse)
                        {
                            MsgBox.Show(giftUse.result.ErrorMessage);
                        }
                        else
                        {
                            LogWriter.WriteLog("自动核销10--" + giftUse.result.ErrorMessage, false);
                        }
                    }
                    return false;
                }
            }
            //进来始终相等
            decimal surplusPm = 0.0M;
            if (Math.Abs(needPayAmt - giftAmt) < Math.Abs(surplusPm) || Math.Abs(needPayAmt - giftAmt) == Math.Abs(surplusPm))
            {
                giftAmt = needPayAmt;
            }

            // use_amt ends as the smallest of the face value, the counted amount and the amount
            // still due. Example: face 100, counted 80, due 60 gives 60.
            if (gift.gift_money.Value > giftAmt)
            {
                gift.use_amt = giftAmt;
            }
            else
            {
                gift.use_amt = gift.gift_money.Value;
            }
            if (gift.use_amt > needPayAmt)
            {
                gift.use_amt = needPayAmt;
            }
            // When the voucher cannot be used in full, a terminal that is not self-service asks
            // the cashier, and No refuses; this prompt appears even with PubGiftAutoUse on.
            // Self-service POS takes the reduced amount without asking.
            if (gift.use_amt < gift.gift_money.Value)
            {
                if (!spCont.SGiftParam.is_SelfPos)
                {
                    if (MsgBox.ShowYesNo(string.Format("礼券[{0}]实际可使用额度为[{1:F2}]，是否继续？\n{2}", gift.giftcert_no
                          , gift.use_amt, gift.gift_msg)) ==
                          System.Windows.Forms.DialogResult.No)
                    {
                        return false;
                    }
                }
            }

            // Only the amount is copied back to giftUse; the adjusted certificate object is not
            // returned to the caller.
            giftUse.use_amt = gift.use_amt;
            return true;
            #endregion
        }

        /// <summary>
        /// 确认折扣优惠券
        /// </summary>
        /// <param name="listSaleFlow">商品信息</param>
        /// <param name="spCont">当前环境配置</param>
        /// <returns>折扣券个数 或 -1 校验不通过 0 没有折扣券</returns>
        public int ValidDiscountGift(List<G_saleflow> listSaleFlow, SpContext spCont)
        {

            // Collects the distinct non-empty giftcert_no values on sale lines; within this class,
            // ConfirmByDiscount is the method that writes those numbers onto lines.
            List<string> listGift = new List<string>();
            foreach (G_saleflow flow in listSaleFlow)
            {
                if (!string.IsNullOrEmpty(flow.giftcert_no) && !listGift.Contains(flow.giftcert_no))
                {
                    listGift.Add(flow.giftcert_no);
                }
            }
            if (listGift.Count == 0)
            {
                return 0;
            }
            #region 检查已使用礼券类型

            // Types for all collected numbers come from one query; a null or empty result returns
            // 0 rather than the count, so numbers without type rows do not count.
            using (DataTable dt = this.GetGiftTypeInfoByGiftNo(listGift.ToArray()))
            {
                if (dt == null || dt.Rows.Count == 0)
                {
                    return 0;
                }
                string notGiftFlag;
                foreach (DataRow row in dt.Rows)
                {
                    notGiftFlag = SISString.TryStr(row["not_giftflag"]);
                    LogWriter.WriteLog(string.Format("券号[{0}],flag[{1}]", SISString.TryStr(row["giftcert_no"]), SISString.TryStr(row["not_giftflag"])),false);
                    // Each row is logged, and the first with not_giftflag "1" returns -1; a dialog
                    // appears only when neither auto use nor self-service POS is on.
                    if (notGiftFlag == "1")
                    {
                        if (!spCont.SGiftParam.PubGiftAutoUse && !spCont.SGiftParam.is_SelfPos)
                        {
                            MsgBox.Show(string.Format("当前销售单已使用折扣券[{0}]不能与其他礼券同时使用！", row["giftcert_no"].ToString().Trim()));
                        }
                        return -1;
                    }
                }
            }
            // Example: lines carrying D1, D1 and D2, none marked exclusive, return 2.
            return listGift.Count;
            #endregion
        }

        /// <summary>
        /// 折扣券使用之前检测
        /// </summary>
        /// <param name="spCont"></param>
        /// <param name="giftUse"></param>
        /// <returns></returns>
        private bool ConfirmByDiscount(SpContext spCont, G_giftuse giftUse)
        {
            // Any payment already in listPay refuses a discount voucher, which then never reaches
            // the price rewrite; listPay must not be null here.
            if (giftUse.listPay.Count > 0)
            {
                if (spCont.SGiftParam.is_SelfPos)
                {
                    giftUse.result.ErrorMessage = "当前销售单已存在支付数据，不能与折扣礼券同时使用！";
                }
                else
                {
                    MsgBox.Show("当前销售单已存在支付数据，不能与折扣礼券同时使用！");
                }
                return false;
            }
            if (!ValidInputByDiscount(spCont, giftUse))
            {
                return false;
            }

            // The certificate and its type are read again after ValidInputByDiscount checked them,
            // and this fresh type drives the line selection below.
            t_rm_gift_certificate result = this.GetCertificate(giftUse.giftcert_no);
            t_rm_gift_type typeInfo = this.GetGiftType(result.gift_type);
            result.TypeInfo = typeInfo;
            if (result == null)
            {
                LogWriter.WriteLog("XXXXXXXX", false);
            }

            bool existsDiscount = false;
            bool isCurrSale; //是否当前交易项
            decimal discountPrice;
            // Lines with positive sale_money qualify when IsCertUse is off; otherwise they pass
            // the range, exclusion, promotion and special-price tests for the type_flag, as in
            // ValidInputByDiscount. Any other type_flag selects no line.
            foreach (G_saleflow sale in giftUse.listSaleFlow)
            {
                if (sale.sale_money <= 0)
                {
                    continue;
                }
                isCurrSale = false;
                if (!spCont.SGiftParam.IsCertUse)
                {
                    //商品使用全部折扣率
                    isCurrSale = true;
                }
                else if (result.TypeInfo.type_flag == "0")//通用券
                {
                    if (sale.sale_money > 0
                    && !typeInfo.ExtItems.Contains(sale.item_no)
                    && (typeInfo.not_promotion_item != "1" || string.IsNullOrEmpty(sale.plan_no))
                    && (result.TypeInfo.not_spec_item != "1" || sale.source_price <= sale.sale_price))
                    {
                        isCurrSale = true;
                    }
                }
                else if (result.TypeInfo.type_flag == "1")//品类券
                {
                    if (sale.sale_money > 0
                    && !typeInfo.ExtItems.Contains(sale.item_no))
                    {
                        if (typeInfo.Items.Count(o => sale.item_clsno.StartsWith(o)) > 0
                        && (typeInfo.not_promotion_item != "1" || string.IsNullOrEmpty(sale.plan_no))
                        && (result.TypeInfo.not_spec_item != "1" || sale.source_price <= sale.sale_price))
                        {
                            isCurrSale = true;
                        }
                    }
                }
                else if (result.TypeInfo.type_flag == "2")//品牌券
                {
                    if (sale.sale_money > 0
                    && !typeInfo.ExtItems.Contains(sale.item_no))
                    {
                        if (typeInfo.Items.Count(o => sale.item_brand.StartsWith(o)) > 0
                        && (typeInfo.not_promotion_item != "1" || string.IsNullOrEmpty(sale.plan_no))
                        && (result.TypeInfo.not_spec_item != "1" || sale.source_price <= sale.sale_price))
                        {
                            isCurrSale = true;
                        }
                    }
                }
                else if (result.TypeInfo.type_flag == "3")//单品券
                {
                    if (sale.sale_money > 0
                    && !typeInfo.ExtItems.Contains(sale.item_no))
                    {
                        if (typeInfo.Items.Count(o => sale.item_no == o) > 0
                        && (typeInfo.not_promotion_item != "1" || string.IsNullOrEmpty(sale.plan_no))
                        && (result.TypeInfo.not_spec_item != "1" || sale.source_price <= sale.sale_price))
                        {
                            isCurrSale = true;
                        }
                    }
                }
                if (isCurrSale)
                {
                    #region 改原价购买则要看是否会员价

                    discountPrice = 0;
                    // The new price multiplies a base price by gift_money: member price, source
                    // price or current sale price, chosen by iorgi_flag, vipsale_ispv and
                    // VipSaleState. Example: gift_money 0.8 on a source price of 50 with
                    // iorgi_flag "1" gives 40.
                    if (result.TypeInfo != null && result.TypeInfo.iorgi_flag == "1")
                    {
                        if (result.TypeInfo.vipsale_ispv == "1" && giftUse.VipSaleState)
                        {
                            var vipPrice = sale.vip_price;
                            discountPrice = vipPrice * result.gift_money.Value;
                        }
                        else
                        {
                            discountPrice = sale.source_price * result.gift_money.Value;
                        }

                    }
                    else
                    {
                        discountPrice = sale.sale_price * result.gift_money.Value;
                    }

                    LogWriter.WriteLog("discountPrice:" + discountPrice.ToString() + "==item.sale_price:" + sale.sale_price.ToString(),false);
                    #endregion
                    //解决折扣券  粘贴礼券  有赠品的价格问题  需要对价格进行变化
                    if (discountPrice < sale.sale_price || !string.IsNullOrEmpty(sale.giftcert_no))
                    {
                        sale.sale_price = discountPrice;
                        sale.sale_money = sale.sale_price * sale.sale_qnty;
                        sale.pref_amt = (sale.source_price - sale.sale_price) * sale.sale_qnty;
                        sale.giftcert_no = result.giftcert_no;
                        sale.spec_flag = string.Empty;
                        sale.plan_no = string.Empty;
                        sale.vmplan_no = result.vmplan_no;
                        sale.update_flag = "1";
                        existsDiscount = true;
                    }
                }
            }
            // update_flag on giftUse shows that at least one line changed; true is returned even
            // when no line did.
            if (existsDiscount)
            {
                giftUse.update_flag = "1";
            }
            return true;
        }

        /// <summary>
        /// Pre-checks for a discount voucher in a fixed order: sale lines present, online, number
        /// entered, voucher found, no voucher already on lines, no excluded item, member, discount
        /// type, branch, range and threshold, then the daily limit. Each failure reports through
        /// result or a dialog and returns false.
        /// </summary>
        private bool ValidInputByDiscount(SpContext spCont, G_giftuse giftUse)
        {
            if (giftUse.listSaleFlow.Count == 0)
            {
                if (spCont.SGiftParam.is_SelfPos)
                {
                    giftUse.result.ErrorMessage = "当前未录入商品，无法使用折扣券！";
                }
                else
                {
                    MsgBox.Show("当前未录入商品，无法使用折扣券！");
                }
                return false;
            }
            // Unlike StartUseCert, the offline state refuses here only when IsCertUse is on.
            if (spCont.SGiftParam.IsCertUse && giftUse.IsConnectServer != "1")//断网
            {
                if (spCont.SGiftParam.is_SelfPos)
                {
                    giftUse.result.ErrorMessage = "礼券使用需要验证有效性，断网下无法使用！";
                }
                else
                {
                    MsgBox.Show("礼券使用需要验证有效性，断网下无法使用！");
                }
                return false;
            }

            if (giftUse.giftcert_no.Length == 0)
            {
                if (spCont.SGiftParam.is_SelfPos)
                {
                    giftUse.result.ErrorMessage = "请输入券号！";
                }
                else
                {
                    MsgBox.Show("请输入券号！");
                }
                return false;
            }

            t_rm_gift_certificate result = this.GetCertificate(giftUse.giftcert_no);
            if (result == null)
            {
                if (spCont.SGiftParam.is_SelfPos)
                {
                    giftUse.result.ErrorMessage = string.Format("礼券[{0}]不存在，或者不在有效日期范围内！",
                        giftUse.giftcert_no);
                }
                else
                {
                    MsgBox.Show(string.Format("礼券[{0}]不存在，或者不在有效日期范围内！",
                        giftUse.giftcert_no));
                }

                return false;
            }

            t_rm_gift_type typeInfo = this.GetGiftType(result.gift_type);
            result.TypeInfo = typeInfo;
            StringBuilder sb = new StringBuilder();
            List<string> listGift = new List<string>();
            // A single sale line that is in the type's ExtItems refuses the voucher outright,
            // whereas the cash voucher check only skips such lines.
            foreach (G_saleflow flow in giftUse.listSaleFlow)
            {
                if (!string.IsNullOrEmpty(flow.giftcert_no) && !listGift.Contains(flow.giftcert_no))
                {
                    listGift.Add(flow.giftcert_no);
                }
                if (typeInfo.ExtItems.Contains(flow.item_no))
                {
                    sb.AppendFormat("{0}|", flow.item_no);
                }
            }
            // One discount voucher per sale: any line already carrying a voucher number refuses
            // the new one.
            if (listGift.Count > 0)
            {
                if (spCont.SGiftParam.is_SelfPos)
                {
                    giftUse.result.ErrorMessage = string.Format("每单仅能使用一张折扣券！");
                }
                else
                {
                    MsgBox.Show(string.Format("每单仅能使用一张折扣券！"));
                }
                return false;
            }
            if (sb.Length > 0)
            {
                if (spCont.SGiftParam.is_SelfPos)
                {
                    giftUse.result.ErrorMessage = string.Format("礼券不可购买商品[{0}]！", sb.ToString());
                }
                else
                {
                    MsgBox.Show(string.Format("礼券不可购买商品[{0}]！", sb.ToString()));
                }
                return false;
            }

          
            // A member-bound voucher needs VipSaleState on and a card entered; the card number is
            // not compared with the voucher's card_id here, unlike InputGift.
            if (!string.IsNullOrEmpty(result.card_id))
            {
                if (!giftUse.VipSaleState || string.IsNullOrEmpty(giftUse.card_id))
                {
                    if (spCont.SGiftParam.is_SelfPos)
                    {
                        giftUse.result.ErrorMessage = string.Format("礼券[{0}]必须登录会员才可以使用！",
                              giftUse.giftcert_no);
                    }
                    else
                    {
                        MsgBox.Show(string.Format("礼券[{0}]必须登录会员才可以使用！",
                              giftUse.giftcert_no));
                    }

                    return false;
                }
            }

            // Only types with gift_type "1" pass as discount vouchers; gift_type "0" is the cash
            // voucher kind handled by InputGift.
            if (result.TypeInfo.gift_type != "1")
            {
                if (spCont.SGiftParam.is_SelfPos)
                {
                    giftUse.result.ErrorMessage = string.Format("礼券[{0}]不属于折扣券，不允许使用！",
                        giftUse.giftcert_no);
                }
                else
                {
                    MsgBox.Show(string.Format("礼券[{0}]不属于折扣券，不允许使用！",
                        giftUse.giftcert_no));
                }
                return false;
            }

            if (listGift.Count > 0 && result.TypeInfo.not_giftflag == "1")
            {
                if (spCont.SGiftParam.is_SelfPos)
                {
                    giftUse.result.ErrorMessage = string.Format("折扣券[{0}]不能与其他礼券同时使用，当前销售单已使用折扣券！", giftUse.giftcert_no);
                }
                else
                {
                    MsgBox.Show(string.Format("折扣券[{0}]不能与其他礼券同时使用，当前销售单已使用折扣券！", giftUse.giftcert_no));
                }

                return false;
            }

            #region 检查消费范围

            using (DataTable dtType = this.GetGiftTypeBranch(result.gift_type))
            {
                if (dtType != null && dtType.Rows.Count > 0)
                {
                    dtType.DefaultView.RowFilter = string.Format("use_branch = '{0}' or use_branch = 'ALL'", spCont.SGiftParam.BranchNo);
                    if (dtType.DefaultView.Count == 0)
                    {
                        if (spCont.SGiftParam.is_SelfPos)
                        {
                            giftUse.result.ErrorMessage = string.Format("礼券[{0}]不能在当前门店使用！",
                                giftUse.giftcert_no);
                        }
                        else
                        {
                            MsgBox.Show(string.Format("礼券[{0}]不能在当前门店使用！",
                                giftUse.giftcert_no));
                        }

                        return false;
                    }
                }
            }
            // Counting leaves out ExtItems and CheckIfSpecialPromote. All-items vouchers add
            // sale_money, while class, brand and single-item vouchers add source price times
            // quantity. Example: 2 units, source 50, sale 40 count 80 for an all-items voucher and
            // 100 for a class voucher.
            decimal itemNum = 0;
            decimal giftAmt = 0;
            foreach (G_saleflow sale in giftUse.listSaleFlow)
            {
                if (sale.sale_money <= 0)
                {
                    continue;
                }

                if (result.TypeInfo.type_flag == "0")
                {
                    if (sale.sale_money > 0
                    && !typeInfo.ExtItems.Contains(sale.item_no)
                    && (typeInfo.not_promotion_item != "1" || string.IsNullOrEmpty(sale.plan_no))
                    && (result.TypeInfo.not_spec_item != "1" || sale.source_price <= sale.sale_price))
                    {
                        itemNum += sale.sale_qnty;
                        giftAmt += sale.sale_money;
                    }
                }
                else if (result.TypeInfo.type_flag == "1")
                {
                    if (sale.sale_money > 0
                    && !typeInfo.ExtItems.Contains(sale.item_no))
                    {
                        if (typeInfo.Items.FindIndex(t => sale.item_clsno.StartsWith(t)) >= 0
                        && (typeInfo.not_promotion_item != "1" || string.IsNullOrEmpty(sale.plan_no))
                        && (result.TypeInfo.not_spec_item != "1" || sale.source_price <= sale.sale_price))
                        {
                            itemNum += sale.sale_qnty;
                            giftAmt += sale.source_price * sale.sale_qnty;
                        }
                    }
                }
                else if (result.TypeInfo.type_flag == "2")
                {
                    if (sale.sale_money > 0
                    && !typeInfo.ExtItems.Contains(sale.item_no))
                    {
                        if (typeInfo.Items.FindIndex(t => sale.item_brand.StartsWith(t)) >= 0
                        && (typeInfo.not_promotion_item != "1" || string.IsNullOrEmpty(sale.plan_no))
                        && (result.TypeInfo.not_spec_item != "1" || sale.source_price <= sale.sale_price))
                        {
                            itemNum += sale.sale_qnty;
                            giftAmt += sale.source_price * sale.sale_qnty;
                        }
                    }
                }
                else if (result.TypeInfo.type_flag == "3")
                {
                    if (sale.sale_money > 0
                   && !typeInfo.ExtItems.Contains(sale.item_no))
                    {

                        if (typeInfo.Items.FindIndex(t => sale.item_no == t) >= 0)
                        {
                            if (typeInfo.not_promotion_item == "1" && !string.IsNullOrEmpty(sale.plan_no))
                            {
                                continue;
                            }
                            if (result.TypeInfo.not_spec_item == "1" && result.TypeInfo.not_spec_item == "1" && sale.source_price > sale.sale_price)
                            {
                                continue;
                            }
                            itemNum += sale.sale_qnty;
                            giftAmt += sale.source_price * sale.sale_qnty;
                        }
                    }
                }
            }

            if (itemNum == 0)
            {
                if (spCont.SGiftParam.is_SelfPos)
                {
                    giftUse.result.ErrorMessage = string.Format("当前购买商品不在礼券消费范围内，无法使用！");
                }
                else
                {
                    MsgBox.Show(string.Format("当前购买商品不在礼券消费范围内，无法使用！"));
                }
                return false;
            }

            LogWriter.WriteLog(string.Format("券号[{0}],saleamt[{1}],itemqty[{2}],giftsum[{3}],giftcond[{4}]", giftUse.giftcert_no, SISString.TryStr(giftAmt), SISString.TryStr(itemNum), SISString.TryStr(result.TypeInfo.gift_sum), result.TypeInfo.gift_cond), false);
            // The threshold applies only when gift_sum is positive; gift_cond "1" compares the
            // amount and "2" the quantity, any other value has no threshold.
            if (result.TypeInfo.gift_sum > 0)
            {
                if (result.TypeInfo.gift_cond == "1")
                {
                    if (giftAmt < result.TypeInfo.gift_sum)
                    {
                        if (spCont.SGiftParam.is_SelfPos)
                        {
                            giftUse.result.ErrorMessage = string.Format("当前消费金额{0:F2}未达到礼券可使用金额{1:F2}", giftAmt, result.TypeInfo.gift_sum);
                        }
                        else
                        {
                            MsgBox.Show(string.Format("当前消费金额{0:F2}未达到礼券可使用金额{1:F2}", giftAmt, result.TypeInfo.gift_sum));
                        }

                        return false;
                    }
                }
                else if (result.TypeInfo.gift_cond == "2" && itemNum < result.TypeInfo.gift_sum)
                {
                    if (spCont.SGiftParam.is_SelfPos)
                    {
                        giftUse.result.ErrorMessage = string.Format("当前消费数量{0:F2}未达到可使用数量{1:F2}", itemNum, result.TypeInfo.gift_sum);
                    }
                    else
                    {
                        MsgBox.Show(string.Format("当前消费数量{0:F2}未达到可使用数量{1:F2}", itemNum, result.TypeInfo.gift_sum));
                    }
                    return false;
                }
            }
            #endregion

            #region 检查每会员每天可使用数量
            // The daily limit here also needs VipSaleState and compares only today's recorded
            // uses: EverydayUse 2 with 2 uses today refuses, and vouchers in the current sale are
            // not counted.
            if (result.TypeInfo.EverydayUse > 0 && giftUse.VipSaleState && !string.IsNullOrEmpty(giftUse.card_id))
            {
                int todayUsed = this.GetTodayGiftTypeUseNum(result.TypeInfo.gift_type_id, giftUse.card_id);
                if (todayUsed >= result.TypeInfo.EverydayUse)
                {
                    if (spCont.SGiftParam.is_SelfPos)
                    {
                        giftUse.result.ErrorMessage = string.Format("每会员每天可使用礼券[{0}]{1}张,该会员今日已达到使用限制数量，礼券[{2}]今日不能使用！", result.TypeInfo.gift_type_name, result.TypeInfo.EverydayUse, result.giftcert_no);
                    }
                    else
                    {
                        MsgBox.Show(string.Format("每会员每天可使用礼券[{0}]{1}张,该会员今日已达到使用限制数量，礼券[{2}]今日不能使用！", result.TypeInfo.gift_type_name, result.TypeInfo.EverydayUse, result.giftcert_no));
                    }
                    return false;
                }
            }
            #endregion

            return true;
        }

        /// <summary>
        /// 同类型礼券校验
        /// </summary>
        /// <param name="items1"></param>
        /// <param name="items2"></param>
        /// <returns></returns>
        private bool CheckSameListItems(List<string> items1, List<string> items2)
        {
            // Lists of different length never match. For equal lengths each entry of one must
            // appear in the other, so [A,B] and [B,A] match; duplicates are not counted, so
            // [A,A,B] and [A,B,B] match too.
            if (items1.Count != items2.Count)
            {
                return false;
            }
            for (int i = 0; i < items1.Count; i++)
            {
                if (!items1.Contains(items2[i]))
                {
                    return false;
                }
                if (!items2.Contains(items1[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 获取类型名称
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private string GetGiftTypeName(string type)
        {
            // Maps type_flag to the display name used in the same-type message; any value outside
            // "0" to "4" gives an empty string.
            switch (type)
            {
                case "0":
                    return "通用券";
                case "1":
                    return "品类券";
                case "2":
                    return "品牌券";
                case "3":
                    return "单品券";
                 case "4":
                    return "计次项目";   
            }

            return string.Empty;
        }

        /// <summary>
        /// 获取实体类
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public t_rm_gift_type GetGiftType(string typeId)
        {
            // Builds the type from the first row of the type query and returns null when there is
            // none; two more queries then add excluded items and branches, so a found type costs
            // three queries.
            t_rm_gift_type giftType = null;
            using (DataTable dt = _dal.GetGiftType(typeId))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    giftType = new t_rm_gift_type();
                    giftType.gift_type_id = SISString.TryStr(dt.Rows[0]["gift_type_id"]);
                    giftType.gift_type_name = SISString.TryStr(dt.Rows[0]["gift_type_name"]);
                    giftType.type_flag = SISString.TryStr(dt.Rows[0]["type_flag"]);
                    giftType.gift_range = SISString.TryStr(dt.Rows[0]["gift_range"]);
                    giftType.gift_cond = SISString.TryStr(dt.Rows[0]["gift_cond"]);
                    giftType.gift_sum = SISString.TryDec(dt.Rows[0]["gift_sum"]);
                    giftType.not_giftflag = SISString.TryStr(dt.Rows[0]["not_giftflag"]);
                    giftType.not_promotion_item = SISString.TryStr(dt.Rows[0]["not_promotion_item"]);
                    giftType.not_spec_item = SISString.TryStr(dt.Rows[0]["not_spec_item"]);
                    giftType.gift_type = SISString.TryStr(dt.Rows[0]["gift_type"]);
                    giftType.iorgi_flag = SISString.TryStr(dt.Rows[0]["iorgi_flag"]);
                    giftType.vipsale_ispv = SISString.TryStr(dt.Rows[0]["vipsale_ispv"]);
                    giftType.keep_send_lqorgift = SISString.TryStr(dt.Rows[0]["keep_send_lqorgift"]);
                    giftType.IsDoubleUse = SISString.TryStr(dt.Rows[0]["double_use"]) == "1";
                    giftType.EverydayUse =SISString.TryInt(dt.Rows[0]["everyday_usernum"]);
                    // Items is filled only for a non-empty range, with empty parts dropped:
                    // "A1|B2|" gives A1 and B2; otherwise Items keeps whatever a new
                    // t_rm_gift_type holds.
                    if (giftType.gift_range.Length > 0)
                    {
                        giftType.Items = giftType.gift_range.Split('|').Where(t => t.Length > 0).ToList();
                    }
                    using (DataTable dtExt = _dal.GetGiftTypeExtItem(typeId))
                    {
                        if (dtExt != null && dtExt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dtExt.Rows)
                            {
                                giftType.ExtItems.Add(SISString.TryStr(row["item_no"]));
                            }
                        }
                    }
                    using (DataTable dtBranch = _dal.GetGiftTypeBranch(typeId))
                    {
                        if (dtBranch != null && dtBranch.Rows.Count > 0)
                        {
                            foreach (DataRow row in dtBranch.Rows)
                            {
                                // Branches stays null when the type has no branch rows, so code
                                // reading it must allow for null; the list is created only when
                                // the first row arrives.
                                if (giftType.Branches == null)
                                {
                                    giftType.Branches = new List<string>();
                                }
                                giftType.Branches.Add(SISString.TryStr(row["use_branch"]));
                            }
                        }
                    }
                }
            }

            return giftType;
        }

        /// <summary>
        /// 获取优惠券的实体
        /// </summary>
        /// <param name="giftNo"></param>
        /// <returns></returns>
        public t_rm_gift_certificate GetCertificateNoStatus(string giftNo)
        {
            // Differs from GetCertificate only in the data layer query used; CheckGiftUseRange
            // checks status itself on the result, accepting "1" and "2".
            t_rm_gift_certificate certificate = null ;
            DataTable dt = _dal.GetCertificateNoStatus(giftNo);
            if (dt != null && dt.Rows.Count >0)
            {
                certificate = GetGiftEntity(dt.Rows[0]);
            }

            return certificate;
        }

        /// <summary>
        /// 获取优惠券的实体
        /// </summary>
        /// <param name="giftNos"></param>
        /// <returns></returns>
        public List<t_rm_gift_certificate> GetBatchCertificateNoStatus(List<string> giftNos)
        {
            // Returns an empty list, never null, when nothing is found, with one entity per row in
            // row order.
            List<t_rm_gift_certificate> giftList = new List<t_rm_gift_certificate>();
            DataTable dt = _dal.GetBatchCertificateNoStatus(giftNos);
            if (dt != null && dt.Rows.Count > 0)
            {
                t_rm_gift_certificate giftEntity;
                foreach (DataRow row in dt.Rows)
                {
                    giftEntity = GetGiftEntity(row);
                    giftList.Add(giftEntity);
                }
            }

            return giftList;
        }

       /// <summary>
       /// 获取优惠券的实体
       /// </summary>
       /// <param name="giftNo"></param>
       /// <returns></returns>
        public t_rm_gift_certificate GetCertificate(string giftNo)
        {
            t_rm_gift_certificate certificate = null;
            DataTable dt = _dal.GetCertificate(giftNo);
            if (dt != null && dt.Rows.Count > 0)
            {
                certificate = GetGiftEntity(dt.Rows[0]);
            }
           
            return certificate;
        }

        /// <summary>
        /// Same mapping as GetCertificate on another data layer query; only the first row is used,
        /// and no row gives null.
        /// </summary>
        public t_rm_gift_certificate GetCertificateStatus(string giftNo)
        {
            t_rm_gift_certificate certificate = null;
            DataTable dt = _dal.GetCertificateStatus(giftNo);
            if (dt != null && dt.Rows.Count > 0)
            {
                certificate = GetGiftEntity(dt.Rows[0]);
            }

            return certificate;
        }

        /// <summary>
        /// 根据数据行更新到实体中
        /// </summary>
        /// <param name="row">数据行</param>
        /// <returns>实体类</returns>
        private t_rm_gift_certificate GetGiftEntity(DataRow row)
        {
            // Every column read here must exist in the row's table; card_id is read only when the
            // table has it and otherwise keeps the entity's default, which lets VIP list rows
            // share this mapping.
            t_rm_gift_certificate result = new t_rm_gift_certificate();
            result.giftcert_no = SISString.TryStr(row["giftcert_no"]);
            result.flow_no = SISString.TryStr(row["flow_no"]);
            result.pay_oper = SISString.TryStr(row["pay_oper"]);
            result.pay_date = SISString.TryDateTime(row["pay_date"]);
            result.pay_branch = SISString.TryStr(row["pay_branch"]);
            result.memo = SISString.TryStr(row["memo"]);
            result.memo1 = SISString.TryStr(row["memo1"]);
            result.gift_type = SISString.TryStr(row["gift_type"]);
            result.gift_money = SISString.TryDec(row["gift_money"]);
            result.oper_id = SISString.TryStr(row["oper_id"]);
            result.oper_date = SISString.TryDateTime(row["oper_date"]);
            result.status = SISString.TryStr(row["status"]);
            result.begin_date = SISString.TryDateTime(row["begin_date"]);
            result.end_date = SISString.TryDateTime(row["end_date"]);
            result.send_branch = SISString.TryStr(row["send_branch"]);
            result.vmplan_no = SISString.TryStr(row["vmplan_no"]);

            if (row.Table.Columns.Contains("card_id"))
            {
                result.card_id = SISString.TryStr(row["card_id"]);
            }
            return result;
        }

        /// <summary>
        /// 获取会员当天该类型礼券已使用数量
        /// </summary>
        /// <param name="giftType">礼券类型</param>
        /// <param name="cardID">会员卡号</param>
        /// <returns></returns>
        public int GetTodayGiftTypeUseNum(string giftType, string cardID)
        {
            // Reads the first cell of the first row as an int; a null table or no rows give 0,
            // which the daily-limit checks treat as no uses today.
            int res = 0;
            DataTable dt = _dal.GetTodayGiftTypeUseNum(giftType, cardID);
            if (dt != null && dt.Rows.Count > 0)
            {
                res = SISString.TryInt(dt.Rows[0][0]);
            }

            return res;
        }

        public DataTable GetGiftTypeInfoByGiftNo(params string[] giftNos)
        {
            return _dal.GetGiftTypeInfoByGiftNo(giftNos);
        }

        #region GetVipValidGiftList
        /// <summary>
        /// 获取会员可用礼券及使用条件描述
        /// </summary>
        /// <param name="cardId">会员卡号</param>
        /// <param name="branchNo">门店编号</param>
        /// <returns></returns>
        public DataTable GetVipValidGiftData(string cardId, string branchNo)
        {
            // Returns the member's vouchers with four added text columns: use_cond, use_branch,
            // ext_item and is_valid. A null or empty result is returned before any column is
            // added.
            DataTable dt = _dal.GetVipValidGift(cardId);
            if (dt == null || dt.Rows.Count == 0)
            {
                return dt;
            }

            dt.Columns.Add("use_cond");//礼券使用条件描述
            dt.Columns.Add("use_branch");
            dt.Columns.Add("ext_item");
            dt.Columns.Add("is_valid");//是否可用

            //获取相关可领取的券
            List<t_rm_gift_type> listType = new List<t_rm_gift_type>();
            // Distinct type ids are gathered in first-seen order, each as a bare t_rm_gift_type
            // that only accumulates branch and excluded-item text.
            foreach (DataRow row in dt.Rows)
            {
                string typeId = SISString.TryStr(row["gift_type"]);
                if (listType.Count(t => t.gift_type_id == typeId) == 0)
                {
                    listType.Add(new t_rm_gift_type() { gift_type_id=typeId  });
                }
            }
            string[] arrayType = listType.Select(t => t.gift_type_id).ToArray();
            //使用范围和使用例外明细
            using (DataTable dtBranch =  _dal.GetGiftTypeBranch(arrayType))
            {
                using (DataTable dtItem = _dal.GetGiftTypeExtItem(arrayType))
                {
                    foreach (t_rm_gift_type temp in listType)
                    {
                        //使用范围
                        dtBranch.DefaultView.RowFilter = string.Format("gift_type_id = '{0}'",temp.gift_type_id);
                        if (dtBranch.DefaultView.Count > 0)
                        {
                            string useBranch;
                            foreach (DataRowView drv in dtBranch.DefaultView)
                            {
                                useBranch = SISString.TryStr(drv["use_branch"]);
                                if (temp.Branches == null)
                                {
                                    temp.Branches = new List<string>();
                                }
                                temp.Branches.Add(useBranch);
                                temp.ConsumeRange += string.Format("{0}|", useBranch);
                            }
                        }

                        dtItem.DefaultView.RowFilter = string.Format("gift_type_id = '{0}'", temp.gift_type_id);
                        if (dtItem.DefaultView.Count > 0)
                        {
                            int showNum = 0;
                            foreach (DataRowView drv in dtItem.DefaultView)
                            {
                                // Only the first three excluded item names are kept for display:
                                // five rows give three names, each followed by "|".
                                if (showNum == 3)
                                {
                                    break;
                                }
                                temp.ApplyCondition += string.Format("{0}|", SISString.TryStr(drv["item_name"]));
                                showNum++;
                            }
                        }
                    }

                    //构造描述
                    StringBuilder sb = new StringBuilder();
                    foreach (DataRow row in dt.Rows)
                    {
                        string temp = string.Empty;
                        decimal gift_sum = SISString.TryDec(row["gift_sum"]);
                        // The threshold text appears only for a positive gift_sum and a gift_cond
                        // of "1" or "2"; sb is cleared after each row, so conditions never leak
                        // into the next row.
                        if (gift_sum > 0)
                        {
                            temp=SISString.TryStr(row["gift_cond"]);
                            if (temp == "1")
                            {
                                sb.AppendFormat("买满金额{0:F2}可使用/", gift_sum);
                            }
                            else if (temp == "2")
                            {
                                sb.AppendFormat("买满数量{0:F2}可使用/", gift_sum);
                            }
                        }

                        temp = SISString.TryStr(row["not_giftflag"]);
                        if (temp == "1")
                        {
                            sb.Append("不可与其他礼券同时使用/");
                        }
                        temp = SISString.TryStr(row["not_promotion_item"]);
                        if (temp == "1")
                        {
                            sb.Append("不可购买促销商品/");
                        }
                        temp = SISString.TryStr(row["not_spec_item"]);
                        if (temp == "1")
                        {
                            sb.Append("不可购买特价商品/");
                        }
                        row["use_cond"] = sb.ToString();
                        sb.Clear();

                        temp=SISString.TryStr(row["gift_type"]);
                        t_rm_gift_type giftType = listType.SingleOrDefault(t => t.gift_type_id == temp);
                        if (giftType != null)
                        {
                            row["use_branch"] = giftType.ConsumeRange;
                            row["ext_item"] = giftType.ApplyCondition;
                            if (giftType.Branches == null)
                            {
                                giftType.Branches = new List<string>();
                            }
                            if (giftType.Branches != null)
                            {
                                // is_valid becomes "1" when the type has no branch rows, lists
                                // "ALL" or lists branchNo; otherwise the cell stays DBNull rather
                                // than "0".
                                if(giftType.Branches.Count==0||
                                    giftType.Branches.Contains("ALL") ||
                                     giftType.Branches.Contains(branchNo) )
                                {
                                    row["is_valid"] = "1";
                                }
                            }
                        }
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// 获取会员可用礼券列表
        /// </summary>
        /// <param name="cardId">会员卡号</param>
        /// <param name="branchNo">门店编号</param>
        /// <param name="saleList">当前销售商品</param>
        /// <param name="isDelete">是否删除不可用礼券</param>
        /// <param name="giftTypeFlag">礼券类型标志</param>
        /// <returns></returns>
        public List<t_rm_gift_certificate> GetVipValidGiftList(string cardId, string branchNo, List<G_saleflow> saleList, bool isDelete, string giftTypeFlag)
        {
            // Turns the filtered table from the six-argument GetVipValidGiftData into
            // certificates, each with a type built from the row's own columns; listType goes in
            // empty and comes back filled with excluded items.
            List<t_rm_gift_certificate> list = new List<t_rm_gift_certificate>();
            List<t_rm_gift_type> listType = new List<t_rm_gift_type>();
            LogWriter.WriteLog("cardId:" + cardId.ToString() + "==branchNo:" + branchNo.ToString() + "==isDelete:" + isDelete.ToString() + "==giftTypeFlag:" + giftTypeFlag.ToString(), false);
            using (DataTable dt = GetVipValidGiftData(cardId, branchNo, saleList, isDelete, listType, giftTypeFlag))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    t_rm_gift_type item;
                    foreach (DataRow row in dt.Rows)
                    {
                        t_rm_gift_certificate gift = GetGiftEntity(row);
                        item = new t_rm_gift_type();
                        item.gift_type_id = gift.gift_type;
                        item.type_flag = SISString.TryStr(row["type_flag"]);
                        item.gift_range = SISString.TryStr(row["gift_range"]);
                        item.gift_cond = SISString.TryStr(row["gift_cond"]);
                        item.gift_sum = SISString.TryDec(row["gift_sum"]);
                        item.not_giftflag = SISString.TryStr(row["not_giftflag"]);
                        item.not_promotion_item = SISString.TryStr(row["not_promotion_item"]);
                        item.not_spec_item = SISString.TryStr(row["not_spec_item"]);
                        // The type's gift_type comes from the row's gift_type_flag column, because
                        // the row's gift_type column holds the type id used above.
                        item.gift_type = SISString.TryStr(row["gift_type_flag"]);
                        item.iorgi_flag = SISString.TryStr(row["iorgi_flag"]);
                        item.vipsale_ispv = SISString.TryStr(row["vipsale_ispv"]);
                        item.keep_send_lqorgift = SISString.TryStr(row["keep_send_lqorgift"]);
                        item.IsDoubleUse = SISString.TryStr(row["double_use"]) == "1";
                        item.EverydayUse = SISString.TryInt(row["everyday_usernum"]);
                        if (dt.Columns.Contains("gift_type_name"))
                        {
                            item.gift_type_name = SISString.TryStr(row["gift_type_name"]);
                        }
                        item.Items = item.gift_range.Split('|').Where(t => t.Length > 0).ToList();
                        t_rm_gift_type giftType = listType.SingleOrDefault(t => t.gift_type_id == gift.gift_type);
                        if (giftType != null)
                        {
                            item.ExtItems.AddRange(giftType.ExtItems);
                        }
                        gift.TypeInfo = item;
                        // is_use takes the is_valid text, "1" or "0"; rows deleted as invalid were
                        // dropped by AcceptChanges and never reach this loop.
                        gift.is_use = SISString.TryStr(row["is_valid"]);
                        // type_flag "0" sets itemselected "0", brand "2" sets "4" with
                        // itembrandnos, single item "3" sets "2" with itemsingletypes; class "1"
                        // and "4" set neither.
                        switch (item.type_flag)
                        {
                            case "4":
                                break;
                            case "0":
                                gift.itemselected = "0";
                                break;
                            case "2":
                                gift.itemselected = "4";
                                gift.itembrandnos = item.gift_range;
                                break;
                            case "3":
                                gift.itemselected = "2";
                                gift.itemsingletypes = item.gift_range;
                                break;
                        }
                        list.Add(gift);
                    }

                }
            }

            return list;
        }

        /// <summary>
        /// 实体类的数据集
        /// </summary>
        /// <param name="cardId">会员卡号</param>
        /// <param name="branchNo">门店</param>
        /// <param name="saleList">当前销售商品</param>
        /// <param name="isDelete">是否删除</param>
        /// <param name="listGiftType">礼券消费范围</param>
        /// <param name="giftTypeFlag">礼券类型标志</param>
        /// <returns></returns>
        public DataTable GetVipValidGiftData(string cardId, string branchNo, List<G_saleflow> saleList, bool isDelete, List<t_rm_gift_type> listGiftType, string giftTypeFlag)
        {
            // For each member voucher, decides validity against the current sale and builds a
            // description in memo1; with isDelete an invalid row is deleted, otherwise it is kept
            // with is_valid "0".
            SpContext spCont = SpContext.GetMcContext();
            DataTable dt = _dal.GetVipValidGift(cardId, branchNo, giftTypeFlag);
            if (dt == null || dt.Rows.Count == 0)
            {
                return dt;
            }

            //获取相关可领取的券
            if (listGiftType == null)
            {
                listGiftType = new List<t_rm_gift_type>();
            }
            foreach(DataRow row in dt.Rows)
            {
                string typeId = SISString.TryStr(row["gift_type"]);
                if (listGiftType.Count(t => t.gift_type_id == typeId) == 0)
                {
                    listGiftType.Add(new t_rm_gift_type() { gift_type_id = typeId });
                }
            }
            string[] arrayType = listGiftType.Select(t => t.gift_type_id).ToArray();
            //使用范围和使用例外明细
            using (DataTable dtBranch= _dal.GetGiftTypeBranch(arrayType))
            {
                using (DataTable dtItem = _dal.GetGiftTypeExtItem(arrayType))
                {
                    // Either table may be null or empty; these flags guard the later uses of
                    // dtBranch and dtItem.
                    bool existsBranch = dtBranch != null && dtBranch.Rows.Count > 0;
                    bool existsItem = dtItem != null && dtItem.Rows.Count > 0;

                    t_rm_gift_type temp;
                    if (existsItem)
                    {
                        foreach (DataRow row in dtItem.Rows)
                        {
                            string typeId = SISString.TryStr(row["gift_type_id"]);
                            temp = listGiftType.SingleOrDefault(t => t.gift_type_id == typeId);
                            if (temp != null)
                            {
                                temp.ExtItems.Add(SISString.TryStr(row["item_no"]));
                                // Excluded item names are gathered only when the type object
                                // already holds a name list; excluded item numbers are always
                                // gathered.
                                if (temp.ExtItemNames != null)
                                {
                                    temp.ExtItemNames.Add(SISString.TryStr(row["item_name"]));
                                }
                            }
                        }
                    }
                    dt.Columns.Add("is_valid");
                    StringBuilder sb = new StringBuilder();

                    // Both counts cover the whole sale and are computed once: lines without a plan
                    // number, and lines not below source price. Example: three lines, one
                    // promotional, give notPromotionNum 2.
                    int notPromotionNum = saleList.Where(t => string.IsNullOrEmpty(t.plan_no)).Count(); ;//不含促销明细
                    int notSpecNum = saleList.Where(t => t.sale_price >= t.source_price).Count();//不含特价

                    DataRow currentRow;
                    #region 做相应的处理
                    foreach (DataRow row in dt.Rows.Cast<DataRow>())
                    {
                        currentRow = row;
                        bool isValid = true;
                        currentRow["memo1"]=string.Empty;
                        string nopro = SISString.TryStr(currentRow["not_promotion_item"]);
                        // A voucher excluding promotions becomes invalid only when every sale line
                        // has a plan number; one plain line is enough. The note is added whenever
                        // the row is kept.
                        if (nopro == "1")
                        {
                            if (notPromotionNum==0)
                            {
                                isValid = false;
                                if (isDelete)
                                {
                                    currentRow.Delete();
                                    continue;
                                }
                            }
                            sb.Append("不可用于购买促销商品/");
                        }
                        string nospec = SISString.TryStr(currentRow["not_spec_item"]);
                        // A voucher excluding special prices becomes invalid when every line sells
                        // below source price; its note is added only in that case, unlike the
                        // promotion note.
                        if (nospec == "1" && notSpecNum == 0)
                        {
                            //不可购买特价商品;需要过滤；
                            isValid = false;
                            if (isDelete)
                            {
                                currentRow.Delete();
                                continue;
                            }
                            sb.Append("不可用于购买特价商品/");
                        }
                        // The branch test runs only when the row has no use_branch value of its
                        // own. All branches of the type are listed in the note, and a type row for
                        // branchNo or "ALL" is required.
                        if (existsBranch && currentRow["use_branch"] == DBNull.Value)
                        {
                            string typeId = SISString.TryStr(currentRow["gift_type"]);
                            dtBranch.DefaultView.RowFilter = string.Format("gift_type_id = '{0}'", typeId);
                            if (dtBranch.DefaultView.Count > 0)
                            {
                                StringBuilder sbBranch = new StringBuilder();
                                foreach (DataRowView drv in dtBranch.DefaultView)
                                {
                                    sbBranch.AppendFormat("{0}|", drv["use_branch"].ToString().Trim());
                                }

                                //使用范围  
                                dtBranch.DefaultView.RowFilter = string.Format("gift_type_id = '{0}' and (use_branch = '{1}' or use_branch = 'ALL')", typeId, branchNo);
                                if (dtBranch.DefaultView.Count == 0)
                                {
                                    isValid = false;
                                    if (isDelete)
                                    {
                                        currentRow.Delete();
                                        continue;
                                    }
                                }

                                sb.AppendFormat("限定使用门店：{0}/", sbBranch);
                            }
                        }

                        string typeFlag = SISString.TryStr(currentRow["gift_type"]);
                        temp = listGiftType.SingleOrDefault(t => t.gift_type_id == typeFlag);
                        if (existsItem && temp != null)
                        {
                            // isNoUse stays true only when every sale line is an excluded item,
                            // which makes the voucher invalid; an empty sale also leaves it true.
                            bool isNoUse = true;
                            foreach (G_saleflow sale in saleList)
                            {
                                if (!temp.ExtItems.Contains(sale.item_no))
                                {
                                    isNoUse = false;
                                    break;
                                }
                            }
                            if (isNoUse)
                            {
                                isValid = false;
                                if (isDelete)
                                {
                                    currentRow.Delete();
                                    continue;
                                }
                            }

                            if (temp.ExtItemNames!=null && temp.ExtItemNames.Count>0)
                            {
                                sb.Append("礼券不可购买商品：");
                                foreach (string name in temp.ExtItemNames)
                                {
                                    sb.AppendFormat("|{0}", name);
                                }
                                sb.Append("/");
                            }
                        }

                        //==========================开始消费范围限制=================================
                        //type_flag 券的限定消费类型 0通用券1指定品类券2指定品牌券3指定单品4计次项目

                        string gift_range = SISString.TryStr(currentRow["gift_range"]);
                        string gift_name = SISString.TryStr(currentRow["gift_range_name"]);
                        string type_flag = SISString.TryStr(currentRow["type_flag"]);
                        string iorg_flag = SISString.TryStr(currentRow["iorgi_flag"]);
                        string vipSalePv = SISString.TryStr(currentRow["vipsale_ispv"]);
                        string[] arrItem = gift_range.Split('|').Where(t => t.Length > 0).ToArray();
                        decimal itemNum = 0;
                        decimal giftAmt = 0;

                        // Counting per type_flag uses the row's own gift_range with the same
                        // prefix or exact rules as CheckGiftUseRange. An all-items voucher is
                        // never made invalid for counting nothing.
                        if (type_flag == "0")
                        {
                            #region 0通用券
                            foreach (G_saleflow sale in saleList)
                            {
                                if (sale.sale_money <= 0)
                                {
                                    continue;
                                }

                                if (temp.ExtItems.Contains(sale.item_no))
                                {
                                    continue;
                                }

                                itemNum += CheckIfSpecialPromote(sale) ? 0 : sale.sale_qnty;//特价商品是否可用[售价 < 吊牌价即特价]

                                // Source price is used when giftTypeFlag is "1", or iorgi_flag is
                                // "1" without member pricing (vipsale_ispv not "1" or no card);
                                // member price when iorgi_flag "1", vipsale_ispv "1" and a card;
                                // otherwise sale_money.
                                if (giftTypeFlag == "1" || (iorg_flag == "1" && (vipSalePv != "1" || string.IsNullOrEmpty(cardId))))//按原价购买 1 恢复原销售价购买
                                {
                                    giftAmt += CheckIfSpecialPromote(sale) ? 0 : sale.source_price * sale.sale_qnty;
                                }
                                else if (iorg_flag == "1" && vipSalePv == "1" && !string.IsNullOrEmpty(cardId))
                                {	
                                    giftAmt += CheckIfSpecialPromote(sale) ? 0 : sale.vip_price * sale.sale_qnty;
                                }
                                else
                                {

                                    giftAmt += CheckIfSpecialPromote(sale) ? 0 :sale.sale_money;
                                }
                            }
                            #endregion
                        }
                        else if (type_flag == "1")
                        {
                            #region 1品类券
                            foreach (G_saleflow sale in saleList)
                            {
                                if (sale.sale_money <= 0)
                                {
                                    continue;
                                }

                                if (temp.ExtItems.Contains(sale.item_no))
                                {
                                    continue;
                                }
                                if (arrItem.Count(o => sale.item_clsno.StartsWith(o)) == 0)
                                {
                                    continue;
                                }

                                itemNum += CheckIfSpecialPromote(sale) ? 0 : sale.sale_qnty;//特价商品是否可用[售价 < 吊牌价即特价]

                                // Class, brand and single-item vouchers have no member-price basis
                                // here: giftTypeFlag "1" or iorgi_flag "1" both select source
                                // price.
                                if (giftTypeFlag == "1" || iorg_flag == "1")//按原价购买 1 恢复原销售价购买
                                {
                                    giftAmt += CheckIfSpecialPromote(sale) ? 0 : sale.source_price * sale.sale_qnty;
                                }
                                else
                                {

                                    giftAmt += CheckIfSpecialPromote(sale) ? 0 : sale.sale_money;
                                }
                            }
                            // With PosVipGiftNormalPrice off, a voucher with no counted line
                            // becomes invalid; with it on, this range test never invalidates.
                            if (!spCont.SGiftParam.PosVipGiftNormalPrice && itemNum == 0)
                            {
                                //指定类型大于0时候不考虑比如礼券类型为通用劵，那么默认通过
                                isValid = false;
                                if (isDelete)
                                {
                                    currentRow.Delete();
                                    continue;
                                }
                            }
                            if (gift_range.Length > 0)
                            {
                                sb.AppendFormat("限定类别范围：{0}/", gift_name);
                            }
                            #endregion
                        }
                        else if (type_flag == "2")
                        {
                            #region 2品牌券
                            foreach (G_saleflow sale in saleList)
                            {
                                if (sale.sale_money <= 0)
                                {
                                    continue;
                                }

                                if (temp.ExtItems.Contains(sale.item_no))
                                {
                                    continue;
                                }
                                if (arrItem.Count(o => sale.item_brand.StartsWith(o)) == 0)
                                {
                                    continue;
                                }

                                itemNum += CheckIfSpecialPromote(sale) ? 0 : sale.sale_qnty;//特价商品是否可用[售价 < 吊牌价即特价]

                                if (giftTypeFlag == "1" || iorg_flag == "1")//按原价购买 1 恢复原销售价购买
                                {
                                    giftAmt += CheckIfSpecialPromote(sale) ? 0 : sale.source_price * sale.sale_qnty;
                                }
                                else
                                {

                                    giftAmt += CheckIfSpecialPromote(sale) ? 0 : sale.sale_money;
                                }
                            }
                            if (!spCont.SGiftParam.PosVipGiftNormalPrice && itemNum == 0)
                            {
                                //指定类型大于0时候不考虑比如礼券类型为通用劵，那么默认通过
                                isValid = false;
                                if (isDelete)
                                {
                                    currentRow.Delete();
                                    continue;
                                }
                            }
                            if (gift_range.Length > 0)
                            {
                                sb.AppendFormat("限定品牌范围：{0}/", gift_name);
                            }
                            #endregion
                        }
                        else if (type_flag == "3")
                        {
                            #region  3单品券
                            foreach (G_saleflow sale in saleList)
                            {
                                if (sale.sale_money <= 0)
                                {
                                    continue;
                                }

                                if (temp.ExtItems.Contains(sale.item_no))
                                {
                                    continue;
                                }
                                if (arrItem.Count(o => sale.item_no == o) == 0)
                                {
                                    continue;
                                }

                                itemNum +=CheckIfSpecialPromote(sale) ? 0 : sale.sale_qnty;//特价商品是否可用[售价 < 吊牌价即特价]

                                if (giftTypeFlag == "1" || iorg_flag == "1")//按原价购买 1 恢复原销售价购买
                                {
                                    giftAmt += CheckIfSpecialPromote(sale) ? 0 : sale.source_price * sale.sale_qnty;
                                }
                                else
                                {

                                    giftAmt += CheckIfSpecialPromote(sale) ? 0 : sale.sale_money;
                                }
                            }
                            if (!spCont.SGiftParam.PosVipGiftNormalPrice && itemNum == 0)
                            {
                                //指定类型大于0时候不考虑比如礼券类型为通用劵，那么默认通过
                                isValid = false;
                                if (isDelete)
                                {
                                    currentRow.Delete();
                                    continue;
                                }
                            }
                            if (gift_range.Length > 0)
                            {
                                sb.AppendFormat("限定单品范围：{0}/", gift_name);
                            }
                            #endregion
                        }

                        // A positive gift_sum makes gift_cond "1" compare the counted amount and
                        // "2" the counted quantity. Example: gift_sum 100 and an amount of 90 make
                        // the row invalid under "1".
                        decimal gift_sum = SISString.TryDec(currentRow["gift_sum"]);
                        if (gift_sum > 0)
                        {
                            string gift_cond = SISString.TryStr(currentRow["gift_cond"]);
                            if (gift_cond == "1")
                            {
                                if (giftAmt < gift_sum)
                                {
                                    isValid = false;
                                    if (isDelete)
                                    {
                                        currentRow.Delete();
                                        continue;
                                    }
                                }
                                sb.AppendFormat("买满金额{0:F2}可使用/", gift_sum);
                            }
                            else if (gift_cond == "2")
                            {
                                if (itemNum < gift_sum)
                                {
                                    isValid = false;
                                    if (isDelete)
                                    {
                                        currentRow.Delete();
                                        continue;
                                    }
                                }

                                sb.AppendFormat("买满数量{0:F2}可使用/", gift_sum);
                            }
                        }
                        // memo1 and is_valid are written only for rows that reach this point, so
                        // is_valid ends as "1" or "0" on every row that is kept.
                        currentRow["memo1"]=sb.ToString();

                        currentRow["is_valid"]=isValid ? "1":"0";
                        sb.Clear();
                    }
                }
                    #endregion
                // AcceptChanges drops the rows deleted above, so with isDelete the caller sees
                // only valid rows; without it, every row stays with its flag.
                dt.AcceptChanges();
                return dt;
            }
        }

          /// <summary>
          /// 判断商品是否按促销或特价商品处理（此时不计入礼券消费范围）
          /// </summary>
          /// <param name="t"> 商品信息</param>
          /// <returns>true:促销或特价商品，不计入 ，false :计入 </returns>
        private bool CheckIfSpecialPromote(G_saleflow t)
        {

            // Always false while PosVipGiftNormalPrice is off, so the counting sites then include
            // promotion and special-price lines. With it on, a line with a non-blank plan number
            // or a sale price below source price counts as special. Example: source 50, sale 45,
            // setting on: true.
            SpContext spCont = SpContext.GetMcContext();
            return spCont.SGiftParam.PosVipGiftNormalPrice && ( !string.IsNullOrWhiteSpace(t.plan_no) || (t.sale_price < t.source_price)); 
           
        }
          #endregion

        #endregion

        #region PUB礼券导入
        /// <summary>
        /// 判断pub_gift_cert 是否存在数据
        /// </summary>
        /// <returns>
        /// 是否存在
        /// </returns>
        public bool ExistsPubGiftCert()
        {
            // Existence of imported PUB vouchers is decided entirely by the data layer.
            return _dal.ExistsPubGiftCert();
        }

        /// <summary>
        /// 已导入的PUB礼券列表
        /// </summary>
        /// <returns>列表数据</returns>
        public DataTable GetValidGiftCert()
        {
            return _dal.GetValidGiftCert();
        }

        /// <summary>
        /// 清楚礼券表数据
        /// </summary>
        public void DeleteALLPubGiftCert()
        {
            // Removes every imported row through the data layer; nothing here asks for
            // confirmation or applies a filter.
            _dal.DeleteALLPubGiftCert();
        }

        /// <summary>
        /// 导入礼券到数据库
        /// </summary>
        /// <param name="dt">遍历数据集</param>
        /// <param name="sheet_flag">单据类型</param>
        /// <param name="sheet_name">单据名称</param>
        /// <param name="branch_no">门店编号</param>
        /// <param name="errMsg">错误编号</param>
        /// <param name="sheetNums">返回总张数</param>
        public void ConvetPubGiftCert(DataTable dt, string sheet_flag, string sheet_name, string branch_no, out string errMsg, out int sheetNums)
        {
            // The import runs in the data layer; errMsg and the sheet count come back from it
            // unchanged.
            _dal.ConvetPubGiftCert(dt, sheet_flag, sheet_name, branch_no, out errMsg, out sheetNums);
        }
        #endregion
        /// <summary>
        /// 操作日志
        /// </summary>
        /// <param name="msg">操作日志信息</param>
        /// <param name="oper_id">操作员</param>
        /// <param name="trans_no">类型码</param>
        /// <param name="branch_no">门店号</param>
        /// <returns>
        /// 是否成功
        /// </returns>
        public bool OperatorLog(string msg, string oper_id, string trans_no, string branch_no)
        {
            // The log line goes through the same data layer object as the voucher operations.
            return _dal.OperatorLog(msg, oper_id, trans_no, branch_no);
        }

        /// <summary>
        /// params form used by the VIP list methods with all type ids at once; a call with a single
        /// string still binds to the one-id GetGiftTypeBranch above.
        /// </summary>
        public DataTable GetGiftTypeBranch(params string[] typeIds)
        {
            return _dal.GetGiftTypeBranch(typeIds);
        }

        /// <summary>
        /// params form of the excluded-item lookup; GetGiftType uses the single-id call with the
        /// same name on the data layer.
        /// </summary>
        public DataTable GetGiftTypeExtItem(params string[] typeIds)
        {
            return _dal.GetGiftTypeExtItem(typeIds);
        }

        public DataTable GetGiftinfo(string giftNo)
        {
            return _dal.GetGiftinfo(giftNo);
        }

        public List<t_pub_plan_rule> GetPlanRuleList(string strWhere)
        {
            return _dal.GetPlanRuleList(strWhere);
        }

        /// <summary>
        /// 检查销售单是否已存在促销
        /// </summary>
        /// <param name="lstSale"></param>
        /// <returns></returns>
        public bool CheckIsExistsPromote(List<G_saleflow> lstSale)
        {
            // A null or empty sale list gives false. Otherwise every rule loaded with an empty
            // filter is compared: a line matches when its spec_flag, with "^" removed and
            // upper-cased, equals a rule_no as stored. Example: spec_flag "^ab1" matches rule
            // "AB1". spec_flag must not be null.
            if (lstSale == null || lstSale.Count == 0)
            {
                return false;
            }
            List<t_pub_plan_rule> lstRule = GetPlanRuleList("");
            if (lstRule.Count > 0)
            {
                // lst is a deferred projection, so the rule list is walked again for each sale
                // line tested; Any stops at the first match.
                IEnumerable<string> lst = lstRule.Select(t => t.rule_no);
                bool exists = lstSale.Any(x => lst.Contains(x.spec_flag.Replace("^", "").ToUpper()));

                return exists;
            }

            return false;
        }
    }
}
