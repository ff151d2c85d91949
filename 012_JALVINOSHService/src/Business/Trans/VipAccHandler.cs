/*
 * Uploads point movements for sales recorded while offline to the cloud membership platform, and
 * also syncs member referrers into a local table. ScoreUpload drives the work: it reads pending
 * sale rows, looks up each member through QueryMemberCommonInfo (falling back to
 * QueryMemberAccount), copies the result into a t_rm_vip_info with dto2vip, and computes the
 * points with GetAccAmt. It then posts a consumption, point or refund order and writes a new
 * points_flag back to the sale row. Every platform call shares one pattern: read the membership
 * config, stamp merchant and branch fields, post through the Auth service, then parse the JSON
 * with null properties ignored. A returnCode of 1000 means success; any other code is logged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics.Contracts;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JALVINO.SH.Service.Business.Vip;
using JALVINO.SH.Service.DTO;
using EVMETOR.Core;
using EVMETOR.Core.Data;
using EVMETOR.SH.Trans.Contracts;
using VipAcc;
using JALVINO.NorraNix.Models;

namespace JALVINO.SH.Service.Business.Trans
{
    /// <summary>
    /// Holds one authentication client, built once, and reuses it for every platform call this
    /// handler makes.
    /// </summary>
    public class VipAccHandler : BaseTransHandler
    {
        /// <summary>
        /// Set only when the membership config exists at construction time; every calling method
        /// still checks the config again before using it.
        /// </summary>
        private Vip.AuthenticationService Auth;

        public VipAccHandler() : base("")
        {
            // Reads the config once to get the online URL; with no config the handler is still
            // created, but only an error is logged.
            var config = EVMETOREngine.Instance.Config.GetYunMemberConfig(false);
            if (config != null)
            {
                Auth = new Vip.AuthenticationService(config.OnlineUrl);
            }
            else
            {
                Logger.Error("云会员对接地址vipurl未配置！");
            }
        }

        /// <summary>
        /// 计算积分
        /// </summary>
        /// <param name="vip">会员信息</param>
        /// <param name="flow_no">订单编号</param>
        /// <returns></returns>
        public decimal GetAccAmt(t_rm_vip_info vip, string flow_no)
        {
            // Builds a point calculator on the local database, loads this branch's point
            // parameters, and computes the points for one flow number against the member data in
            // vip; only ln_vip_acc_amount is read from the returned JSON. A negative result is
            // what sends ScoreUpload down its return paths.
            SxVipAcc vipAcc = new SxVipAcc(EVMETOREngine.Instance.Config.DbConnectionString);
            vipAcc.InitAccParam(EVMETOREngine.Instance.Config.BranchNo);
            var accResultJson = vipAcc.ComputerAcc(vip, flow_no);
            return JsonConvert.DeserializeObject<VipAccResult>(accResultJson).ln_vip_acc_amount;
        }

        public ReVipInfoDTO SaveConsumeOrder(MemberScoredOrderInputDTO memberScoredOrderInput)
        {
            try
            {
                // A missing config returns null, and ScoreUpload then leaves the sale's flag
                // untouched, so the sale is tried again on a later run.
                var memberConfig = EVMETOREngine.Instance.Config.GetYunMemberConfig(false);
                if (memberConfig == null)
                {
                    return null;
                }
                // The merchant id is converted through TryDecimal with 0 as fallback before the
                // Int64 conversion, so a non-numeric setting sends merchant 0.
                memberScoredOrderInput.merchantId = Convert.ToInt64(memberConfig.MerchantId.TryDecimal(0));
                memberScoredOrderInput.branchNo = EVMETOREngine.Instance.Config.BranchNo;
                // The operator is always the fixed code 1001, and the time is a fresh stamp taken
                // for each call.
                memberScoredOrderInput.operateBy = "1001";
                memberScoredOrderInput.operateTime = VipCommon.GetTimeStamp(null);
                // The request object is posted to the consume-order path, together with the
                // merchant id, the merchant key and the secret offset from the config.
                var resultJson = Auth.AuthenticationAES(memberScoredOrderInput, "/member/system-service/app/consume/order/saveConsumeOrder", memberScoredOrderInput.merchantId, memberConfig.MerchantKey,memberConfig.SecretOffset);
                JsonSerializerSettings settin = new JsonSerializerSettings
                {
                    //转换类时将null值的属性忽略
                    NullValueHandling = NullValueHandling.Ignore,
                };
                var ret = JsonConvert.DeserializeObject<ReVipInfoDTO>(resultJson, settin);
                // A non-1000 code is logged but the response is still returned, so the caller
                // decides whether the sale counts as failed.
                if (ret.returnCode != 1000)
                {
                    Logger.Error(string.Format("云会员-保存会员消费订单信息失败:" + ret.returnCode.ToString() + ret.message));
                }
                return ret;
            }
            catch (Exception e)
            {
                Logger.Error("云会员-保存会员消费订单信息异常:" + e.Message);
                // Any exception becomes null, which callers treat the same as "no answer" rather
                // than as a failed upload.
                return null;
            }
        }

        /// <summary>
        /// 创建积分订单
        /// </summary>
        /// <param name="ScoredOrderSimpleBo"></param>
        /// <returns></returns>
        public ReVipInfoDTO AddScoredOrder(ScoredOrderSimpleBoDTO ScoredOrderSimpleBo)
        {
            try
            {
                var memberConfig = EVMETOREngine.Instance.Config.GetYunMemberConfig(false);
                if (memberConfig == null)
                {
                    return null;
                }
                // Same stamping as SaveConsumeOrder; the caller's DTO is changed in place before
                // it is posted.
                ScoredOrderSimpleBo.merchantId = Convert.ToInt64(memberConfig.MerchantId.TryDecimal(0));
                ScoredOrderSimpleBo.branchNo = EVMETOREngine.Instance.Config.BranchNo;
                ScoredOrderSimpleBo.operateBy = "1001";
                ScoredOrderSimpleBo.operateTime = VipCommon.GetTimeStamp(null);
                // Used both for positive returns of sales still to upload (subtype 103) and for
                // returns without a voucher (subtype 105, negative score).
                var resultJson = Auth.AuthenticationAES(ScoredOrderSimpleBo, "/member/scored-service/app/scored/order/addScoredOrder", ScoredOrderSimpleBo.merchantId, memberConfig.MerchantKey,memberConfig.SecretOffset);
                JsonSerializerSettings settin = new JsonSerializerSettings
                {
                    //转换类时将null值的属性忽略
                    NullValueHandling = NullValueHandling.Ignore,
                };
                var ret = JsonConvert.DeserializeObject<ReVipInfoDTO>(resultJson, settin);
                if (ret.returnCode != 1000)
                {
                    Logger.Error(string.Format("云会员-创建积分订单失败:" + ret.returnCode.ToString() + ret.message));
                }
                return ret;
            }
            catch (Exception e)
            {
                Logger.Error("云会员-创建积分订单异常:" + e.Message);
                return null;
            }
        }

        /// <summary>
        /// 退单积分订单
        /// </summary>
        /// <param name="ScoredOrderSimpleBo"></param>
        /// <returns></returns>
        public ReVipInfoDTO RefundScoredOrder(ScoredOrderSimpleBoDTO ScoredOrderSimpleBo)
        {
            try
            {
                var memberConfig = EVMETOREngine.Instance.Config.GetYunMemberConfig(false);
                if (memberConfig == null)
                {
                    return null;
                }
                ScoredOrderSimpleBo.merchantId = Convert.ToInt64(memberConfig.MerchantId.TryDecimal(0));
                ScoredOrderSimpleBo.branchNo = EVMETOREngine.Instance.Config.BranchNo;
                ScoredOrderSimpleBo.operateBy = "1001";
                ScoredOrderSimpleBo.operateTime = VipCommon.GetTimeStamp(null);
                var resultJson = Auth.AuthenticationAES(ScoredOrderSimpleBo, "/member/scored-service/app/scored/order/refundScoredOrder", ScoredOrderSimpleBo.merchantId, memberConfig.MerchantKey,memberConfig.SecretOffset);
                JsonSerializerSettings settin = new JsonSerializerSettings
                {
                    //转换类时将null值的属性忽略
                    NullValueHandling = NullValueHandling.Ignore,
                };
                var ret = JsonConvert.DeserializeObject<ReVipInfoDTO>(resultJson, settin);
                if (ret.returnCode != 1000)
                {
                    // The failure log carries the order number and branch, which makes a refused
                    // refund traceable to its sale row.
                    Logger.Error(string.Format("云会员-积分退单失败: 订单号{0},门店{1},{2}{3}", ScoredOrderSimpleBo.operateOrderNo, ScoredOrderSimpleBo.branchNo, ret.returnCode, ret.message));
                }
                return ret;
            }
            catch (Exception ex)
            {
                // Posts a refund tied to the original order through refundOrderNo; ScoreUpload
                // passes the absolute value of the points to take back.
                Logger.Error("云会员-积分退单异常:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// 查询会员基本信息
        /// </summary>
        /// <param name="memberNo"></param>
        /// <returns></returns>
        public ReMchCommonQueryDecDTO QueryMemberCommonInfo(string memberNo)
        {
            try
            {
                var memberConfig = EVMETOREngine.Instance.Config.GetYunMemberConfig(false);
                if (memberConfig == null)
                {
                    return null;
                }
                // Only the merchant, the branch and the lookup value are sent; this query carries
                // no operator or time stamp.
                MchCommonQueryDTO memberScoredOrderInput = new MchCommonQueryDTO();
                memberScoredOrderInput.merchantId = Convert.ToInt64(memberConfig.MerchantId.TryDecimal(0));
                // The lookup value is whatever vip_no the sale carries; a failing code from this
                // lookup makes ScoreUpload retry through QueryMemberAccount.
                memberScoredOrderInput.paramData = memberNo;
                memberScoredOrderInput.branchNo = EVMETOREngine.Instance.Config.BranchNo;
                var resultJson = Auth.AuthenticationAES(memberScoredOrderInput, "/member/system-service/app/user/member/queryMemberCommonInfo", memberScoredOrderInput.merchantId, memberConfig.MerchantKey,memberConfig.SecretOffset);

                JsonSerializerSettings settin = new JsonSerializerSettings
                {
                    //转换类时将null值的属性忽略
                    NullValueHandling = NullValueHandling.Ignore,
                };
                var ret = JsonConvert.DeserializeObject<ReMchCommonQueryDecDTO>(resultJson, settin);
                #region   将URL时间戳格式化为日期格式

                // Only successful answers are normalised; failures pass through unchanged so their
                // code and message can be logged below.
                if (ret != null&&ret.returnCode ==1000)
                {
                    if (ret.dataInfo == null)
                    {
                        // A success with no data is reported as null, and a null member lookup
                        // means ScoreUpload goes on with only the card number set.
                        return null;
                    }
                    // Timestamps are replaced in place by yyyy-MM-dd text, and datainfo2vip later
                    // parses that text back with Convert.ToDateTime.
                    if (!string.IsNullOrEmpty(ret.dataInfo.startDate))
                    {
                        DateTime startdate = VipCommon.StampToDateTime(ret.dataInfo.startDate);
                        ret.dataInfo.startDate = startdate.ToString("yyyy-MM-dd");
                    }

                    if (!string.IsNullOrEmpty(ret.dataInfo.endDate))
                    {
                        DateTime enddate = VipCommon.StampToDateTime(ret.dataInfo.endDate);
                        ret.dataInfo.endDate = enddate.ToString("yyyy-MM-dd");
                    }

                    if (!string.IsNullOrEmpty(ret.dataInfo.memberBirthday))
                    {
                        DateTime memberBirthday = VipCommon.StampToDateTime(ret.dataInfo.memberBirthday);
                        ret.dataInfo.memberBirthday = memberBirthday.ToString("yyyy-MM-dd");
                    }

                    // Money fields go through Amount2Decimal only when they are non-zero, so a
                    // zero stays exactly zero.
                    if (ret.dataInfo.balance != 0.0M)
                    {
                        ret.dataInfo.balance = VipCommon.Amount2Decimal(ret.dataInfo.balance);
                    }

                    if (ret.dataInfo.rebateAmount != 0.0M)
                    {
                        ret.dataInfo.rebateAmount = VipCommon.Amount2Decimal(ret.dataInfo.rebateAmount);
                    }

                    if (ret.dataInfo.rebateBalance != 0.0M)
                    {
                        ret.dataInfo.rebateBalance = VipCommon.Amount2Decimal(ret.dataInfo.rebateBalance);
                    }

                    if (ret.dataInfo.rechargeAmount != 0.0M)
                    {
                        ret.dataInfo.rechargeAmount = VipCommon.Amount2Decimal(ret.dataInfo.rechargeAmount);
                    }
                    if (ret.dataInfo.rechargeBalance != 0.0M)
                    {
                        ret.dataInfo.rechargeBalance = VipCommon.Amount2Decimal(ret.dataInfo.rechargeBalance);
                    }
                }
                #endregion

                // Logs the failure with card number and branch; the failing response is still
                // returned so ScoreUpload can fall back.
                if (ret != null && ret.returnCode != 1000)
                {
                    Logger.Error($"云会员-查询会员基本信息失败:卡号{memberNo},门店{EVMETOREngine.Instance.Config.BranchNo},{ret.returnCode}{ret.message}");
                }
                return ret;
            }
            catch (Exception e)
            {
                Logger.Error($"云会员-查询会员基本信息异常:卡号{memberNo},{e.Message}");
                return null;
            }
        }

        /// <summary>
        /// 查询账号基本信息
        /// </summary>
        /// <param name="memberNo"></param>
        /// <returns></returns>
        private ReMchCommonQueryDecDTO QueryMemberAccount(string memberNo)
        {
            // Finds an account by its account code, requires exactly one match, then re-queries
            // full member data by that account's card number.
            try
            {
                var memberConfig = EVMETOREngine.Instance.Config.GetYunMemberConfig(false);
                if (memberConfig == null)
                {
                    return null;
                }
                long merchantId = 0;
                // Parsed with long.TryParse, unlike the other calls; a value that doesn't parse as
                // a whole number leaves merchantId at 0.
                long.TryParse(memberConfig.MerchantId, out merchantId);
                // An anonymous object is posted, so the JSON field names come straight from these
                // property names.
                var accountQuery = new { merchantId = merchantId, accountCode = memberNo };
                var resultJson = Auth.AuthenticationAES(accountQuery, "/basic-program/user-service/app/memberinfo/queryMemberAccount", merchantId, memberConfig.MerchantKey,memberConfig.SecretOffset);
                JsonSerializerSettings settin = new JsonSerializerSettings
                {
                    //转换类时将null值的属性忽略
                    NullValueHandling = NullValueHandling.Ignore,
                };
                var ret = JsonConvert.DeserializeObject<ReMchCommonQueryDecLstDTO>(resultJson, settin);
                // Every failure below returns null and never a failing response, so a non-null
                // result always comes from QueryMemberCommonInfo.
                if (ret == null)
                {
                    Logger.Error(string.Format("云会员-查询会员账号信息返回空值：账号{0}", memberNo));
                    return null;
                }
                if (ret.returnCode != 1000)
                {
                    Logger.Error(string.Format("云会员-查询会员账号信息失败：账号{0}，[{1}]{2}", memberNo, ret.returnCode, ret.message));
                    return null;
                }
                if (ret.dataInfo == null || ret.dataInfo.Count == 0)
                {
                    Logger.Error(string.Format("云会员-查询会员账号信息未返回查询结果：账号{0}", memberNo));
                    return null;
                }
                // More than one match is refused rather than guessed; for example, two accounts
                // sharing a code give null and are logged with the count 2.
                if (ret.dataInfo.Count > 1)
                {
                    Logger.Error(string.Format("云会员-查询会员账号信息返回多条结果({1})：账号{0}", memberNo, ret.dataInfo.Count));
                    return null;
                }
                // The returned card number, not the original lookup value, is what the member
                // query and the later point orders see.
                return QueryMemberCommonInfo(ret.dataInfo[0].cardNo);
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("云会员-查询会员账号信息异常：账号{0}，{1}", memberNo, e.Message));
                return null;
            }
        }

        /// <summary>
        /// Copies platform member data onto the local vip record field by field; it changes the
        /// object that vip refers to, and dto2vip catches any exception thrown here.
        /// </summary>
        public void datainfo2vip(MemberCommonInfoDecDTO dataInfo, ref t_rm_vip_info vip)
        {
            if (dataInfo != null)
            {
                vip.acc_num = dataInfo.accruedScore;
                // Points used are accrued minus what is left: 500 accrued and 320 surplus give
                // dec_num 180.
                vip.dec_num = dataInfo.accruedScore - dataInfo.surplusScore;
                vip.residual_amt = dataInfo.balance.ToString("0.00");
                int financeConsumeQuantity = int.Parse(dataInfo.financeConsumeQuantity.ToString());
                int useNum = 0;
                // Round-trips through text; if the value's text isn't a plain integer, int.Parse
                // throws and the remaining fields keep their previous values.
                useNum = int.Parse(dataInfo.limitQuantity.ToString());
                vip.use_num = useNum;

                vip.card_id = dataInfo.cardNo;
                vip.vip_name = dataInfo.memberName;
                vip.type_name = dataInfo.levelName;
                // The card type now holds the platform's level number, not a local card type.
                vip.card_type = dataInfo.levelNo; //改为用云会员的等级
                if (!string.IsNullOrEmpty(dataInfo.startDate))
                {
                    vip.vip_start_date = Convert.ToDateTime(dataInfo.startDate);
                }

                if (!string.IsNullOrEmpty(dataInfo.endDate))
                {
                    vip.vip_end_date = Convert.ToDateTime(dataInfo.endDate);
                }
                vip.mobile = dataInfo.memberMobile;
                // Guarded like the dates above; an empty birthday text leaves the field as it
                // was.
                if (!string.IsNullOrEmpty(dataInfo.memberBirthday))
                {
                    vip.birthday = Convert.ToDateTime(dataInfo.memberBirthday);
                }
                //状态：1正常，2挂失, 3冻结, 4作废, 5失效
                vip.card_status = dataInfo.status.ToString().ToCharArray()[0];

                // Only these three preference items map to a price type; any other value leaves
                // price_type as it was.
                if (dataInfo.preferentialItem == "vip_price")
                {
                    vip.price_type = "0";
                }

                else if (dataInfo.preferentialItem == "vip_price1")
                {
                    vip.price_type = "1";
                }
                else if (dataInfo.preferentialItem == "vip_price2")
                {
                    vip.price_type = "2";
                }
                
                vip.discount = VipCommon.Amount2Decimal(dataInfo.preferentialDiscount);
                // Money spent from recharge is recharge minus remaining recharge, both already
                // converted in QueryMemberCommonInfo: 200 and 50 give 150.
                vip.consum_amt = dataInfo.rechargeAmount - dataInfo.rechargeBalance;
                vip.saving_flag = dataInfo.financeAbility == 1 ? "1" : "0";
                // The flags point opposite ways: financeAbility 1 gives saving_flag "1", but
                // scoredAbility 1 gives acc_flag "0".
                vip.acc_flag = dataInfo.scoredAbility == 1 ? "0" : "1";
                vip.acc_rate = 1;
            }
        }
      

        /// <summary>
        /// Creates the vip record when it is null and returns it through ref, so the caller always
        /// gets an object back even when no data was copied; returns false when the copy failed.
        /// </summary>
        public bool dto2vip(ReMchCommonQueryDecDTO tmpDto, ref t_rm_vip_info vip)
        {
            try
            {
                if (vip == null)
                {
                    vip = new t_rm_vip_info();
                }

                if (tmpDto!=null && tmpDto.dataInfo != null)
                {
                    //会员基本信息
                    datainfo2vip(tmpDto.dataInfo, ref vip);
                }
                return true;
            }
            catch (Exception e)
            {
                // The exception is logged and false returned, so the caller computes no points
                // from a partly filled record.
                Logger.Error("云会员-断网积分上传,会员转换信息异常:" + e.Message, e);
                return false;
            }
        }


        /// <summary>
        /// 云会员断网积分上传
        /// </summary>
        /// <returns></returns>
        public bool ScoreUpload()
        {
            // One read-committed transaction wraps the whole run; per-sale failures only clear
            // ret, and the transaction is still committed at the end.
            using (DbTransaction trans = _dbHelper.BeginTransaction(IsolationLevel.ReadCommitted))
            {
                try
                {
                    bool ret = true;
                    // Only flags 1 (sale to upload) and 3 (reverse to upload) are read; this
                    // method writes 0 on success and 2 on failure, so those rows leave the
                    // selection of later runs.
                    string strSql = " SELECT * FROM  dbo.t_rm_posflow WHERE points_flag  in ('1','3')  "; //查询要上传积分的单据号 POS会上传积分标志：1：未上传成功 2：完成  3逆单未上传
                    DataTable dtFlow = _dbHelper.ExecuteQueryAsDataTable(strSql, CommandType.Text);
                    if (dtFlow != null && dtFlow.Rows.Count > 0)
                    {
                        List<string> lstPosNos = dtFlow.AsEnumerable().Select(r => r.Field<string>("pos_no").Trim()).ToList();
                        // Payment rows are joined to their flow by pos_no and kept only for
                        // pending flows; the consumption branch reads sale_amount from here.
                        strSql = "SELECT t_rm_pospay.*,t_rm_posflow.points_flag FROM t_rm_pospay LEFT JOIN t_rm_posflow ON t_rm_pospay.pos_no=t_rm_posflow.pos_no  WHERE points_flag  in ('1','3')  ";
                        DataTable dtPay = _dbHelper.ExecuteQueryAsDataTable(strSql, CommandType.Text);

                        for (int i = 0; i < dtFlow.Rows.Count; i++)
                        {
                            string strFlowNo = dtFlow.Rows[i]["flow_no"].ToString();
                            string strVipNo = dtFlow.Rows[i]["vip_no"].ToString();
                            string pos_no = dtFlow.Rows[i]["pos_no"].ToString().Trim();
                            string points_flag = dtFlow.Rows[i]["points_flag"].ToString().Trim();
                            string voucher_no = dtFlow.Rows[i]["voucher_no"].ToString().Trim();
                            t_rm_vip_info vip = new t_rm_vip_info();
                            vip.card_id = strVipNo;

                            #region 会员信息查询和对比
                            // The lookup uses vip_no; if it returns null, the comparison below is
                            // skipped and points are computed with only card_id set.
                            ReMchCommonQueryDecDTO retCommonQueryDTO = QueryMemberCommonInfo(strVipNo);
                            if (retCommonQueryDTO != null)
                            {
                                //查会员接口,不成功的话，查卡接口
                                if (retCommonQueryDTO.returnCode != 1000)
                                {
                                     retCommonQueryDTO = QueryMemberAccount(strVipNo);
                                }

                                #region 会员账号查询,不成功的话，终止这张小票上传，但不影响其他小票上传
                                // A failing code here can only come from the re-query of the card
                                // found by account, since QueryMemberAccount returns null for its
                                // own failures.
                                if (retCommonQueryDTO == null || retCommonQueryDTO.returnCode != 1000)
                                {
                                    // The sale is marked 2 so it is not picked up again, and the
                                    // loop moves on to the next sale.
                                    _dbHelper.ExecuteNonQuery("UPDATE t_rm_posflow SET points_flag = '2' WHERE flow_no = @strFlowNo", CommandType.Text, new SqlParameter("@strFlowNo", strFlowNo) { SqlDbType = SqlDbType.VarChar, Size = 20 });
                                    ret = false;
                                    continue;
                                }
                                #endregion

                                #region 查询会员账号成功的话，对比数据库和云端会员资料
                                if (retCommonQueryDTO != null && retCommonQueryDTO.returnCode == 1000)
                                {
                                    // A member record that could not be copied fails the sale like a
                                    // failed lookup above.
                                    if (!dto2vip(retCommonQueryDTO, ref vip))
                                    {
                                        _dbHelper.ExecuteNonQuery("UPDATE t_rm_posflow SET points_flag = '2' WHERE flow_no = @strFlowNo", CommandType.Text, new SqlParameter("@strFlowNo", strFlowNo) { SqlDbType = SqlDbType.VarChar, Size = 20 });
                                        ret = false;
                                        continue;
                                    }
                                }
                                #endregion
                            }

                            #endregion
                            #region 使用积分方案服务端计算积分
                            ReVipInfoDTO tmpVipInfo = null;
                            decimal accAmt = GetAccAmt(vip, strFlowNo);
                            // Whether the points are zero or positive, the flag picks the order
                            // type: 1 posts a consumption order (subtype 201), 3 posts a point
                            // order (subtype 103).
                            if (accAmt >= 0 && points_flag == "1")
                            {
                                MemberScoredOrderInputDTO vipinput = new MemberScoredOrderInputDTO();
                                vipinput.cardNo = vip.card_id;
                                vipinput.scored = accAmt;
                                vipinput.remark = "会员消费加积分";
                                vipinput.description = "会员消费加积分";
                                vipinput.operateSubType = 201;
                                vipinput.operateOrderNo = strFlowNo;
                                vipinput.mainOrderNo = strFlowNo;
                                vipinput.status = 2;
                                vipinput.limitQuantityFlag = 1;
                                vipinput.mainOrderNo = strFlowNo;
                                //售卖
                                var result= dtPay.AsEnumerable().FirstOrDefault(f => f.Field<string>("pos_no").Trim() == pos_no);
                                // The sale amount is sent in hundredths: a sale_amount of 12.34 is
                                // sent as 1234.
                                vipinput.amount = result != null && result["sale_amount"] != null ? result["sale_amount"].TryDecimal(0) * 100 : 0.00m;
                                tmpVipInfo = SaveConsumeOrder(vipinput);
                            }
                            else if (accAmt >= 0 && points_flag == "3")
                            {
                                //退单
                                ScoredOrderSimpleBoDTO input = new ScoredOrderSimpleBoDTO();
                                input.cardNo = vip.card_id;
                                input.scored = accAmt;
                                input.description = "会员消费加积分";
                                input.operateSubType = 103;
                                input.limitQuantityFlag = 1;
                                input.operateOrderNo = strFlowNo;
                                input.mainOrderNo = strFlowNo;
                                input.status = 2;

                                tmpVipInfo = AddScoredOrder(input);
                            }
                            else if (accAmt < 0)
                            {
                                if (string.IsNullOrWhiteSpace(voucher_no))
                                {
                                    //非按单 退货
                                    ScoredOrderSimpleBoDTO input = new ScoredOrderSimpleBoDTO();
                                    input.mainOrderNo = strFlowNo;
                                    input.operateOrderNo = strFlowNo;
                                    input.cardNo = vip.card_id;
                                    input.operateSubType = 105;
                                    // Without a voucher the points stay negative and go out as a
                                    // point order with operateType 2; for example, -12 is sent as
                                    // -12.
                                    input.scored = accAmt;
                                    input.status = 2;
                                    input.operateType = 2;
                                    input.limitQuantityFlag = 1;
                                    input.description = "非按单退货退积分:" + strFlowNo;
                                    tmpVipInfo = AddScoredOrder(input);
                                }
                                else
                                {
                                    //按单退货
                                    ScoredOrderSimpleBoDTO input = new ScoredOrderSimpleBoDTO();
                                    input.operateOrderNo = strFlowNo;
                                    input.cardNo = vip.card_id;
                                    // With a voucher the sign is dropped, so -12 is sent as 12
                                    // against the voucher's order number.
                                    input.scored = Math.Abs(accAmt);
                                    input.description = "订单支付退积分";
                                    input.operateSubType = 301;
                                    input.limitQuantityFlag = 1;
                                    input.refundOrderNo = voucher_no;
                                    tmpVipInfo = RefundScoredOrder(input);
                                }
                            }
                            #endregion
                            // A null reply (no config or an exception) writes no flag, so the sale
                            // stays at 1 or 3 and is tried again on the next run.
                            if (tmpVipInfo != null)
                            {
                                if (tmpVipInfo.returnCode == 1000)
                                {
                                    // Success moves the sale to flag 0.
                                    _dbHelper.ExecuteNonQuery("UPDATE t_rm_posflow SET points_flag = '0' WHERE flow_no = @strFlowNo", CommandType.Text, new SqlParameter("@strFlowNo", strFlowNo) { SqlDbType = SqlDbType.VarChar, Size = 20 });
                                }
                                else
                                {
                                    // A refused order moves the sale to 2, so it is not retried,
                                    // and the method reports false.
                                    _dbHelper.ExecuteNonQuery("UPDATE t_rm_posflow SET points_flag = '2' WHERE flow_no = @strFlowNo", CommandType.Text, new SqlParameter("@strFlowNo", strFlowNo) { SqlDbType = SqlDbType.VarChar, Size = 20 });
                                    ret = false;
                                    Logger.Error("云会员-定时云会员断网积分上传，接口返回失败:" + tmpVipInfo.returnCode.ToString() + tmpVipInfo.message);
                                }
                            }
                        }
                    }
                    trans.Commit();
                    return ret;
                }
                catch (Exception ex)
                {
                    // Orders already posted to the platform during this run sit outside the
                    // database transaction, so the flags already written for them are kept.
                    trans.Commit();
                    Logger.Error("云会员-定时云会员断网积分上传异常:" + ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// 获取存储会员推荐人
        /// </summary>
        /// <returns></returns>
        public List<VipFatherDTO> GetVipFatherList(List<string> cardIds)
        {
            // Returns null when the config is missing, the reply is null, or an exception occurs;
            // a failing code returns the empty list.
            List<VipFatherDTO> lstVipFather = new List<VipFatherDTO>();
            var memberConfig = EVMETOREngine.Instance.Config.GetYunMemberConfig(false);
            if (memberConfig == null)
            {
                return null;
            }
            try
            {
                var shopNo = EVMETOREngine.Instance.Config.BranchNo;
                // The whole list of card numbers goes in one request, with the merchant id stamped
                // in the same way as the other calls.
                JObject json = JObject.FromObject(new
                {
                    merchantId = Convert.ToInt64(memberConfig.MerchantId.TryDecimal(0)),
                    cardList = cardIds
                });


                var resultJson = Auth.AuthenticationAES(json, "/basic-program/user-service/app/memberinfo/syncAccountRecommend", Convert.ToInt64(memberConfig.MerchantId.TryDecimal(0)),  memberConfig.MerchantKey,memberConfig.SecretOffset);
                if (resultJson == null)
                {
                    return null;
                }
                JsonSerializerSettings settin = new JsonSerializerSettings
                {
                    //转换类时将null值的属性忽略
                    NullValueHandling = NullValueHandling.Ignore,
                };
                ReVipInfoDTO ret = JsonConvert.DeserializeObject<ReVipInfoDTO>(resultJson, settin);
                if (ret.returnCode != 1000)
                {
                    Logger.Error(string.Format("云会员-获取会员上级推荐人失败:商户编号{0},{1}{2}", Convert.ToInt64(memberConfig.MerchantId.TryDecimal(0)), ret.returnCode, ret.message));
                }
                else
                {
                   // On success, dataInfo is turned back into JSON text and parsed as the list of
                   // referrer entries.
                   lstVipFather = JsonConvert.DeserializeObject<List<VipFatherDTO>>(ret.dataInfo.ToString());
                   foreach (var item in lstVipFather)
                   {
                       // Missing level or referrer values become empty strings, so the SQL
                       // parameters below never carry a null.
                       item.levelNo = string.IsNullOrWhiteSpace(item.levelNo) ? "" : item.levelNo;
                       item.recommendId = string.IsNullOrWhiteSpace(item.recommendId) ? "" : item.recommendId;
                       //写入存储
                       string SQL = @"IF EXISTS (SELECT 1 FROM t_vip_father_card_info WHERE card_no = @card_no )
                            BEGIN
	                            UPDATE t_vip_father_card_info SET level_no = @level_no,father_no = @father_no,oper_date = GETDATE() WHERE card_no = @card_no
                            END
                            ELSE
                            BEGIN
	                            INSERT INTO dbo.t_vip_father_card_info( card_no ,level_no ,father_no )
	                            VALUES  ( @card_no , @level_no , @father_no )
                            END";
                        _dbHelper.ExecuteNonQuery(SQL, new SqlParameter("@card_no", item.cardNo) { SqlDbType = SqlDbType.VarChar, Size = 100 }
                                                          , new SqlParameter("@level_no", item.levelNo ) { SqlDbType = SqlDbType.VarChar, Size = 100 }
                                                          , new SqlParameter("@father_no", item.recommendId) { SqlDbType = SqlDbType.VarChar, Size = 100 });
                   }
                }
                // The list returned is the one just written to the table, or empty if the platform
                // refused the request.
                return lstVipFather;
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("云会员-获取会员上级推荐人失败:商户编号{0},{1}", Convert.ToInt64(memberConfig.MerchantId.TryDecimal(0)), e.Message));
                return null;
            }
        }

    }

   
}
