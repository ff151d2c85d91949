/*
 * Connects the console's vip-card operations to the yun member service through one shared
 * YunMember client. Most methods fill a request object, call the client once or a few times, and
 * turn the reply into the console's own models or into a ReVipItfcResult. Decimal amounts going
 * out are multiplied by 100 into whole numbers, and balances coming back are divided by 100. Reads
 * such as GetVipInfoMod merge the card, stored-value and points lookups into one t_zt_vip_info,
 * and translate code tables (status, sex, marriage, nation, blood type, salary level) in both
 * directions. The card-type table is fetched once and kept in yunVipType, where the type-flag and
 * type-name lookups read it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;
using PubConsole;
using PubConsole.YunVip;
namespace PubConsole.YunVip
{
    /// <summary>
    /// Holds one YunMember client and one cached card-type table for the life of the instance. The
    /// cache is replaced only when GetYunVipType() runs again and succeeds.
    /// </summary>
    public class YunVipBll
    {
        /// <summary>
        /// The single client behind every remote call in this class. No method here retries, so
        /// each reply is handled exactly once.
        /// </summary>
        YunMember yun = new YunMember();

        /// <summary>
        /// Card types as rows with the columns type_no, type_name, acc_flag, saving_flag,
        /// scoredPay, start_date, end_date and limit_qty. It stays null until GetYunVipTypeCheck,
        /// GetYunVipTypeName or GetYunVipType() fills it. After that, the two lookups read it and
        /// never fetch again on their own.
        /// </summary>
        private DataTable yunVipType = null;
        #region 存储过程

        #region sp_sav_vip_pos_pay_sp pos端充值卡消费,sp_acc_sav_pos_pay_ok
        /// <summary>
        /// pos端充值卡消费
        /// </summary>
        public ReVipItfcResult<string> SavVipPOSPay(string vipNo, string branchNo,
            string flowNo, decimal saleAmt, decimal payAmt, string operId, string memo)
        {
            // Builds a consume order against the card's stored value. The same amount is sent as
            // both amount and rechargeAmount, and the rebate and petty parts are 0.
            FinanceOrderAddParam re = new FinanceOrderAddParam();
            // payAmt is scaled to hundredths before conversion, so 12.34 becomes 1234.00.
            // SISString.TryLong then turns that into the long that is sent.
            long amount = SISString.TryLong(payAmt * 100);
            re.amount = amount;
            re.branchNo = branchNo;
            re.cardNo = vipNo;
            // Only a null memo falls back to the fixed description; an empty string is sent as
            // given.
            re.description = memo == null ? "接口储值卡消费." : memo;
            // This path sends limit-quantity flag YES, while SaveVipSavingAdd and BatchRecharge
            // send NO.
            re.limitQuantityFlag = (int)YunVipIsNoLimitQuantity.YES;
            re.operateOrderNo = flowNo;
            re.operateSubType = (int)YunVipOperateSubType.TransactionConsumption;
            re.operateTime = YunMember.GetTimeStamp(null);
            re.operateType = (int)YunVipOperateType.Consume;
            // Fixed pay-way code 41, the same code CardSmallAmtByRMB sends for its Pay case.
            re.payWay = 41;
            re.pettyAmount = 0;
            re.rebateAmount = 0;
            re.rechargeAmount = amount;
            re.status = (int)YunVipStatus.Success;
            re.operateBy = operId;

            // One remote call; its reply selects one of the three result branches below.
            var msg = yun.SaveVipSavingAdd(re);
            ReVipItfcResult<string> itfcResult = new ReVipItfcResult<string>();
            // 1000 is the success code throughout this class. On success only returnCode is
            // copied, and message stays unset.
            if (msg != null && msg.returnCode == 1000)//--更新成功
            {
                itfcResult.returnCode = msg.returnCode;
            }
            else if (msg != null && msg.returnCode != 1000)
            {
                // Any other code is passed through with the service message prefixed, so callers
                // can still branch on the number.
                itfcResult.returnCode = msg.returnCode;
                itfcResult.message = "错误信息：" + msg.message;
            }
            else
            {
                // A null reply sets only a message and leaves returnCode at the result type's
                // initial value. Callers must not read that value as success.
                itfcResult.message = "会员信息失败！";
            }

            return itfcResult;
        }
        #endregion
        #region sp_vip_pagevip_bytype 根据会员卡类型获取会员列表
        /// <summary>
        /// 根据会员卡类型获取会员列表
        /// </summary>
        /// <param name="cardType">会员卡类型</param>
        /// <param name="pageNum">页码</param>
        /// <param name="pageSize">数量</param>
        /// <param name="total">总数</param>
        /// <returns>会员列表</returns>
        public List<VipInfoByCardType> GetVipListByType(string cardType, int pageNum, int pageSize, out int total)
        {
            // total starts at 0, so every exit, including a null reply, leaves the out parameter
            // assigned.
            total = 0;
            List<VipInfoByCardType> vipList = new List<VipInfoByCardType>();
            // Filters on one level number with fixed codes sortField 3, sortMode 1 and status 1.
            // PageAccountViewByType sends the same values except sortField 1.
            pageMemberBase para = new pageMemberBase()
            {
                levelNo = cardType,
                pageNum = pageNum,
                pageSize = pageSize,
                sortField = 3,
                sortMode = 1,
                status = 1
            };

            pageMemberVipResponse backVipInfo = yun.GetVipBaseInfoList(para);
            // A null reply returns the empty list with total 0 and raises nothing, unlike a reply
            // that carries an error code.
            if (backVipInfo != null)
            {
                // Rows are copied only on code 1000 with a non-null record list. Code 1000 with
                // null records gives an empty list and total 0.
                if (backVipInfo != null && backVipInfo.returnCode == 1000
                && backVipInfo.records != null)
                {
                    foreach (VipInfoCheck model in backVipInfo.records)
                    {
                        VipInfoByCardType vip_item = new VipInfoByCardType();

                        vip_item.vip_no = model.cardNo;
                        vip_item.card_flowno = model.cardFaceNo;
                        vip_item.vip_name = model.memberName;
                        vip_item.type_no = model.levelNo;
                        vip_item.branch_no = model.branchNo;
                        // status is copied as the raw number's text, without the 0 to 4
                        // translation that GetVipInfoMod and PageAccountViewByType apply.
                        vip_item.status = model.status.ToString();
                        // Any sex value other than Man, including a missing one, becomes female.
                        vip_item.vip_sex = (model.memberSex == (int)YunMemberSex.Man) ? "男" : "女";
                        vip_item.start_date = YunMember.StampToDateTime(model.startDate);
                        vip_item.end_date = YunMember.StampToDateTime(model.endDate);
                        vip_item.birthday = YunMember.StampToDateTime(model.memberBirthday);
                        // In this list, birthFlag 1 becomes "0" and every other value becomes "1".
                        vip_item.bth_flag = (model.birthFlag == 1) ? "0" : "1";
                        vip_item.mobile = model.memberMobile;
                        // issuedDate is formatted as yyyy-MM-dd text, while start, end and
                        // birthday stay DateTime values.
                        vip_item.issuedDate = YunMember.StampToDateTime(model.issuedDate).ToString("yyyy-MM-dd");
                        vip_item.bindRealCard = model.bindRealCard;
                        vipList.Add(vip_item);
                    }

                    // Total is set only after a successful page.
                    total = backVipInfo.total;
                }

                // An error code becomes an exception carrying the service message. The list is
                // still empty at that point, because the copy loop runs only on 1000.
                if (backVipInfo != null && backVipInfo.returnCode != 1000)
                {
                    throw new Exception(backVipInfo.message);
                }
            }
            return vipList;
        }

        #endregion
        #region sp_vip_view_bycard获取会员信息
        /// <summary>
        /// 获取会员信息
        /// </summary>
        /// <param name="vipNo">会员号</param>
        /// <returns>会员信息</returns>
        public t_zt_vip_info GetVipInfoMod(string vipNo)
        {
            // Three independent lookups for one card number: card details, stored-value account
            // and points account. Each reply's dataInfo is read directly, any of the three may be
            // null, and the result is built from whichever are present.
            VipInfoMod mod = yun.GetVipInfoMod(vipNo).dataInfo;

            FinanceAccount savmod = yun.GetSavVipInfoMod(vipNo).dataInfo;

            AccVipAccount accmod = yun.GetAccVipInfoMod(vipNo).dataInfo;
            t_zt_vip_info return_model = null;

            // Card fields are filled first because the stored-value block below overwrites vip_no
            // and branch_no.
            if (mod != null)
            {
                return_model = new t_zt_vip_info();

                string card_status = "0";
                // Translates the service card states to the console codes "0" to "4". Any state
                // not listed becomes "1", the same code as YBKJZT_YBF.
                switch (mod.status)
                {
                    case (int)YunVipType.YBKJZT_ZC:
                        card_status = "0";
                        break;
                    case (int)YunVipType.YBKJZT_YBF:
                        card_status = "1";
                        break;
                    case (int)YunVipType.YBKJZT_YSS:
                        card_status = "2";
                        break;
                    case (int)YunVipType.YBKJZT_YSX:
                        card_status = "3";
                        break;
                    case (int)YunVipType.YBKJZT_YZX:
                        card_status = "4";
                        break;
                    default:
                        card_status = "1";
                        break;
                }

                return_model.status = card_status;
                return_model.start_date = YunMember.StampToDateTime(mod.startDate);
                // A missing end date becomes a date 100 years later. The base is the converted
                // start date when startDate is present, otherwise the current time, so a card with
                // neither stamp gets now plus 100 years.
                if (mod.endDate == null)
                {
                    if (mod.startDate!=null)
                    {
                        return_model.end_date = return_model.start_date.Value.AddYears(100);
                    }
                    else
                    {
                        return_model.end_date = DateTime.Now.AddYears(100);
                    }
                    
                }
                else
                {
                    return_model.end_date = YunMember.StampToDateTime(mod.endDate);
                }

                return_model.branch_no = mod.branchNo;
                return_model.vip_no = mod.cardNo;
                return_model.card_flowno = mod.cardFaceNo;
                return_model.mobile = mod.memberMobile;
                return_model.type_no = mod.levelNo;
                return_model.father_card = mod.parentCardNo;
                return_model.recommend_card = mod.recommendId;
                return_model.branch_no = mod.branchNo;
                // limit_qty and vip_tax go through the SISString converters. memberFee is
                // multiplied by 100, so 0.5 becomes 50, the opposite direction from the balances
                // divided by 100 further down.
                return_model.limit_qty = SISString.TryInt(mod.limitQuantity);
                return_model.vip_tax = SISString.TryDec(mod.memberFee * 100);
                return_model.oper_id = mod.updatedBy;
                return_model.oper_date = YunMember.StampToDateTime(mod.updatedTime);

                //根据会员类型赋值积分 储值规则
                MemberLevelView type = yun.GetYunVipType(return_model.type_no);
                // Each flag is "1" only when the level reply and its dataInfo exist and the
                // ability equals Yes. A failed level lookup gives "0" for both flags.
                return_model.acc_flag = (type != null && type.dataInfo != null && type.dataInfo.scoredAbility == (int)YunVipYesOrNo.Yes) ? "1" : "0";
                return_model.saving_flag = (type != null && type.dataInfo != null && type.dataInfo.financeAbility == (int)YunVipYesOrNo.Yes) ? "1" : "0";

                // Personal details come from the nested memberInfo. When it is absent, only sex,
                // birthday flag and marriage get defaults, and the other personal fields stay
                // unset.
                if (mod.memberInfo != null)
                {
                    return_model.vip_name = mod.memberInfo.memberName;
                    return_model.social_id = mod.memberInfo.certNo;
                    return_model.vip_sex = mod.memberInfo.memberSex == (int)YunMemberSex.Man ? "男" : "女";
                    return_model.birthday = YunMember.StampToDateTime(mod.memberInfo.memberBirthday);
                    // Birthday flag Yes becomes "1" and anything else becomes "0". UpdateVipInfo
                    // and UpdateVipInfoN map "1" back to Yes.
                    return_model.bth_flag = mod.memberInfo.birthFlag == (int)YunMemberBth.Yes ? "1" : "0";
                    // Marriage OTHER becomes "0", and any other code is parsed and shifted down by
                    // one, so code 2 becomes "1". The update methods map the text back through
                    // named enum members.
                    return_model.marriage = (mod.memberInfo.marriage == (int)YunMemberMarriage.OTHER) ? "0" : (SISString.TryInt(mod.memberInfo.marriage) - 1).ToString();
                    string nation = string.Empty;
                    // Codes "1" to "6" become one-character names, and any other code, null
                    // included, becomes "其他". UpdateVipInfo reverses this by searching the text
                    // for each name.
                    switch (mod.memberInfo.nation)
                    {
                        case "1":
                            nation = "汉";
                            break;
                        case "2":
                            nation = "满";
                            break;
                        case "3":
                            nation = "蒙";
                            break;
                        case "4":
                            nation = "回";
                            break;
                        case "5":
                            nation = "藏";
                            break;
                        case "6":
                            nation = "壮";
                            break;
                        default:
                            nation = "其他";
                            break;
                    }

                    return_model.nation = nation;
                    return_model.vip_tel = mod.memberInfo.telephone;
                    return_model.vip_email = mod.memberInfo.email;
                    return_model.vip_add = mod.memberInfo.address;
                    // Blood type follows the same rule as marriage: OTHER becomes "0", otherwise
                    // the parsed code minus one, so "3" gives "2". The update methods add the one
                    // back.
                    return_model.blood_type = SISString.TryInt(mod.memberInfo.bloodType) == (int)YunBloodType.OTHER ? "0" : (SISString.TryInt(mod.memberInfo.bloodType) - 1).ToString();

                    return_model.homeplace = mod.memberInfo.birthPlace;
                    return_model.reg_place = mod.memberInfo.registerPlace;
                    return_model.live_place = mod.memberInfo.livePlace;
                    // Salary level follows the same rule: OTHER becomes "0", otherwise the parsed
                    // code minus one.
                    return_model.salary_level = SISString.TryInt(mod.memberInfo.salaryLevel) == (int)YunSalaryLevel.OTHER ? "0" : (SISString.TryInt(mod.memberInfo.salaryLevel) - 1).ToString();
                    return_model.duty = mod.memberInfo.duty;
                    return_model.height = mod.memberInfo.height;
                    return_model.weight = mod.memberInfo.weight;
                    return_model.degree = mod.memberInfo.degree;
                    return_model.favor = mod.memberInfo.hobby;
                    return_model.vip_zip = mod.memberInfo.postcode;
                }
                else
                {
                    // Without memberInfo the defaults are female, birthday flag "0" and marriage
                    // "0".
                    return_model.vip_sex = "女";
                    return_model.bth_flag = "0";
                    return_model.marriage = "0";
                }

                // company is read from the card record here, while GetVipInfoModByMobile reads it
                // from memberInfo.
                return_model.company = mod.company;
                return_model.bindRealCard = mod.bindRealCard;
                return_model.memo = mod.remark;
            }

            // The points account can create the result on its own. A card with only account data
            // therefore still yields an object whose card fields are unset.
            if (accmod != null)
            {
                if (return_model == null)
                {
                    return_model = new t_zt_vip_info();
                }


                // Remaining, accrued and used points are copied as they are, with no scaling.
                return_model.acc_integral = accmod.surplusScore;
                return_model.sum_salenum = accmod.accruedScore;
                return_model.sum_deductionnum = accmod.haveUsedScore;
            }

            if (savmod != null)
            {
                if (return_model == null)
                {
                    return_model = new t_zt_vip_info();
                }
                // vip_no and branch_no are overwritten from the stored-value account because this
                // block runs last.
                return_model.vip_no = savmod.cardNo;
                // Balances arrive in hundredths and are divided by 100 as decimals, so 1234
                // becomes 12.34.
                return_model.residual_amt = SISString.TryDec(Convert.ToDecimal(savmod.balance) / 100.00m);
                return_model.rechargeBalance = SISString.TryDec(Convert.ToDecimal(savmod.rechargeBalance) / 100.00m);
                return_model.rebateBalance = SISString.TryDec(Convert.ToDecimal(savmod.rebateBalance) / 100.00m);
                // A null or empty rebate end stamp becomes an empty string instead of a converted
                // date.
                if (SISString.Str2Str(savmod.rebateEndDate) == "")
                {
                    return_model.rebateEndDate = "";
                }
                else
                {
                    return_model.rebateEndDate = YunMember.StampToDateTime(savmod.rebateEndDate).ToString("yyyy-MM-dd");
                }
                return_model.branch_no = savmod.branchNo;
                return_model.rechargeAmount = SISString.TryDec(Convert.ToDecimal(savmod.rechargeAmount) / 100.00m);
                // The consumed amount is divided by 100d, in double arithmetic rather than
                // decimal, before SISString.TryDec, so 1999 gives 19.99.
                return_model.pay_sumamt = SISString.TryDec(savmod.consumeAmount / 100d);
                return_model.pay_qty = SISString.TryDec(savmod.consumeQuantity);
            }

            return return_model;
        }
        #endregion
        #region sp_vip_view_bymobile使用手机号码获取会员信息
        /// <summary>
        /// 使用手机号码获取会员信息
        /// </summary>
        /// <param name="mobile">会员手机号</param>
        /// <returns>会员信息</returns>
        internal List<t_zt_vip_info> GetVipInfoModByMobile(string mobile)
        {
            // When the mobile lookup yields no cards this returns null, not an empty list, so
            // callers need to handle both.
            List<t_zt_vip_info> reList = new List<t_zt_vip_info>();

            //会员对象
            List<VipInfoVO> modList = yun.GetVipInfoMobile(mobile).dataInfo;
            if (modList == null || (modList != null && modList.Count == 0))
            {
                return null;
            }
            // Each card found for the mobile costs up to four remote calls (card, stored value,
            // points, and the level when the card exists), made one card after another.
            for (int i = 0; i < modList.Count; i++)
            {
                string cardNo = modList[i].cardNo;
                VipInfoMod mod = yun.GetVipInfoMod(cardNo).dataInfo;//会员信息

                FinanceAccount savmod = yun.GetSavVipInfoMod(cardNo).dataInfo;//储值信息

                AccVipAccount accmod = yun.GetAccVipInfoMod(cardNo).dataInfo;//积分信息


                // Built as in GetVipInfoMod with these differences: end_date is converted without
                // the 100-year default, company and bindRealCard are set only inside the
                // memberInfo branch, and vip_zip is not filled.
                t_zt_vip_info return_model = null;

                if (mod != null)
                {
                    return_model = new t_zt_vip_info();

                    string card_status = "0";
                    switch (mod.status)
                    {
                        case (int)YunVipType.YBKJZT_ZC:
                            card_status = "0";
                            break;
                        case (int)YunVipType.YBKJZT_YBF:
                            card_status = "1";
                            break;
                        case (int)YunVipType.YBKJZT_YSS:
                            card_status = "2";
                            break;
                        case (int)YunVipType.YBKJZT_YSX:
                            card_status = "3";
                            break;
                        case (int)YunVipType.YBKJZT_YZX:
                            card_status = "4";
                            break;
                        default:
                            card_status = "1";
                            break;
                    }

                    return_model.status = card_status;
                    return_model.start_date = YunMember.StampToDateTime(mod.startDate);
                    // A missing endDate goes to StampToDateTime as it is, with no default.
                    return_model.end_date = YunMember.StampToDateTime(mod.endDate);
                    return_model.branch_no = mod.branchNo;
                    return_model.vip_no = mod.cardNo;
                    return_model.card_flowno = mod.cardFaceNo;
                    return_model.mobile = mod.memberMobile;
                    return_model.type_no = mod.levelNo;
                    return_model.father_card = mod.parentCardNo;
                    return_model.recommend_card = mod.recommendId;
                    return_model.branch_no = mod.branchNo;
                    return_model.limit_qty = SISString.TryInt(mod.limitQuantity);
                    return_model.vip_tax = SISString.TryDec(mod.memberFee * 100);
                    return_model.oper_id = mod.updatedBy;
                    return_model.oper_date = YunMember.StampToDateTime(mod.updatedTime);

                    //根据会员类型赋值积分 储值规则
                    MemberLevelView type = yun.GetYunVipType(return_model.type_no);
                    return_model.acc_flag = (type != null && type.dataInfo != null && type.dataInfo.scoredAbility == (int)YunVipYesOrNo.Yes) ? "1" : "0";
                    return_model.saving_flag = (type != null && type.dataInfo != null && type.dataInfo.financeAbility == (int)YunVipYesOrNo.Yes) ? "1" : "0";

                    if (mod.memberInfo != null)
                    {
                        return_model.vip_name = mod.memberInfo.memberName;
                        return_model.social_id = mod.memberInfo.certNo;
                        return_model.vip_sex = mod.memberInfo.memberSex == (int)YunMemberSex.Man ? "男" : "女";
                        return_model.birthday = YunMember.StampToDateTime(mod.memberInfo.memberBirthday);
                        return_model.bth_flag = mod.memberInfo.birthFlag == (int)YunMemberBth.Yes ? "1" : "0";
                        return_model.marriage = (mod.memberInfo.marriage == (int)YunMemberMarriage.OTHER) ? "0" : (SISString.TryInt(mod.memberInfo.marriage) - 1).ToString();
                        string nation = string.Empty;
                        switch (mod.memberInfo.nation)
                        {
                            case "1":
                                nation = "汉";
                                break;
                            case "2":
                                nation = "满";
                                break;
                            case "3":
                                nation = "蒙";
                                break;
                            case "4":
                                nation = "回";
                                break;
                            case "5":
                                nation = "藏";
                                break;
                            case "6":
                                nation = "壮";
                                break;
                            default:
                                nation = "其他";
                                break;
                        }
                        return_model.nation = nation;
                        return_model.vip_tel = mod.memberInfo.telephone;
                        return_model.vip_email = mod.memberInfo.email;
                        // The address field is filled from the address, as in GetVipInfoMod.
                        return_model.vip_add = mod.memberInfo.address;
                        return_model.blood_type = SISString.TryInt(mod.memberInfo.bloodType) == (int)YunBloodType.OTHER ? "0" : (SISString.TryInt(mod.memberInfo.bloodType) - 1).ToString();
                        return_model.company = mod.memberInfo.company;
                        return_model.homeplace = mod.memberInfo.birthPlace;
                        return_model.reg_place = mod.memberInfo.registerPlace;
                        return_model.live_place = mod.memberInfo.livePlace;
                        return_model.salary_level = SISString.TryInt(mod.memberInfo.salaryLevel) == (int)YunSalaryLevel.OTHER ? "0" : (SISString.TryInt(mod.memberInfo.salaryLevel) - 1).ToString();
                        return_model.duty = mod.memberInfo.duty;
                        return_model.height = mod.memberInfo.height;
                        return_model.weight = mod.memberInfo.weight;
                        return_model.degree = mod.memberInfo.degree;
                        return_model.favor = mod.memberInfo.hobby;
                        return_model.bindRealCard = mod.bindRealCard;
                    }
                    else
                    {
                        return_model.vip_sex = "女";
                        return_model.bth_flag = "0";
                        return_model.marriage = "0";
                    }

                    return_model.memo = mod.remark;
                }

                if (accmod != null)
                {
                    if (return_model == null)
                    {
                        return_model = new t_zt_vip_info();
                    }


                    return_model.acc_integral = accmod.surplusScore;
                    return_model.sum_salenum = accmod.accruedScore;
                    return_model.sum_deductionnum = accmod.haveUsedScore;
                }

                if (savmod != null)
                {
                    if (return_model == null)
                    {
                        return_model = new t_zt_vip_info();
                    }
                    return_model.vip_no = savmod.cardNo;
                    return_model.residual_amt = SISString.TryDec(Convert.ToDecimal(savmod.balance) / 100.00m);
                    return_model.rechargeBalance = SISString.TryDec(Convert.ToDecimal(savmod.rechargeBalance) / 100.00m);
                    return_model.rebateBalance = SISString.TryDec(Convert.ToDecimal(savmod.rebateBalance) / 100.00m);
                    if (SISString.Str2Str(savmod.rebateEndDate) == "")
                    {
                        return_model.rebateEndDate = "";
                    }
                    else
                    {
                        return_model.rebateEndDate = YunMember.StampToDateTime(savmod.rebateEndDate).ToString("yyyy-MM-dd");
                    }

                    return_model.branch_no = savmod.branchNo;
                    return_model.rechargeAmount = SISString.TryDec(Convert.ToDecimal(savmod.rechargeAmount) / 100.00m);
                    return_model.pay_sumamt = SISString.TryDec(savmod.consumeAmount / 100d);
                    return_model.pay_qty = SISString.TryDec(savmod.consumeQuantity);
                }

                // The entry is added even when all three lookups returned nothing, so the list can
                // contain null items.
                reList.Add(return_model);
            }
            return reList;
        }
        #endregion
        //--t_cxf_base函数 is_yun_viptype
        internal bool GetYunVipTypeCheck(string typeNo, string column)
        {
            // A null type number answers false before the cache is touched, so it never triggers a
            // fetch.
            if (typeNo == null)
            {
                return false;
            }
            // The first use loads the card-type table and caches it even when the fetch failed and
            // the table is empty. Later calls then answer from that empty table until
            // GetYunVipType() runs again and succeeds.
            if (yunVipType == null)
            {
                yunVipType = GetYunVipType();
            }
            bool re = false;

            foreach (DataRow datarow in yunVipType.Rows)
            {
                // Type numbers are compared after trimming both sides, so padded values still
                // match.
                if (datarow["type_no"].ToString().Trim() == typeNo.Trim())
                {
                    // Only acc_flag, saving_flag and scoredPay can give true, and only when the
                    // cell text is exactly "1"; any other column name answers false. A matching
                    // row whose flag is not "1" does not stop the scan, so a later duplicate row
                    // can still match.
                    if (column == "acc_flag" && datarow[column].ToString() == "1")
                    {
                        re = true;
                        break;
                    }
                    else if (column == "saving_flag" && datarow[column].ToString() == "1")
                    {
                        re = true;
                        break;
                    }
                    else if (column == "scoredPay" && datarow[column].ToString() == "1")
                    {
                        re = true;
                        break;
                    }
                }

            }
            return re;
        }
        //--t_cxf_base函数 GetYunVipTypeCheck
        internal string GetYunVipTypeName(string typeNo)
        {
            // The cache is loaded before typeNo is checked. Unlike GetYunVipTypeCheck, a null type
            // number still causes the first fetch here.
            if (yunVipType == null)
            {
                yunVipType = GetYunVipType();
            }
            string name = string.Empty;
            if (typeNo == null)
            {
                return name;
            }
            // Returns the name of the first row whose trimmed type number matches. It returns an
            // empty string when the type is unknown or the cache is empty.
            foreach (DataRow datarow in yunVipType.Rows)
            {
                if (datarow["type_no"].ToString().Trim() == typeNo.Trim())
                {
                    name = datarow["type_name"].ToString();
                    break;
                }
            }
            return name;
        }
        #region	查询云会员类型列表
        internal DataTable GetYunVipType()
        {
            ReMemberLevel backYunMemberInfo = yun.GetYunVipType();
            // The table gets its schema before the reply is checked, so callers can read its
            // columns even when the result has no rows.
            DataTable rows = new DataTable("Datas");

            // Flags and dates are stored as strings and limit_qty as decimal. GetYunVipTypeCheck
            // compares the flag columns with the text "1".
            rows.Columns.Add("type_no", Type.GetType("System.String"));//--卡类型
            rows.Columns.Add("type_name", Type.GetType("System.String"));//--卡类型名称
            rows.Columns.Add("acc_flag", Type.GetType("System.String"));//--是否积分
            rows.Columns.Add("saving_flag", Type.GetType("System.String"));//--是否储值
            rows.Columns.Add("scoredPay", Type.GetType("System.String"));//--积分抵现
            rows.Columns.Add("start_date", Type.GetType("System.String"));//--有效开始日期
            rows.Columns.Add("end_date", Type.GetType("System.String"));//--有效结束日期
            rows.Columns.Add("limit_qty", Type.GetType("System.Decimal"));//--每日消费限制次数

            // Rows are filled, and yunVipType is replaced, only on code 1000. A failed or null
            // reply returns an empty table and leaves the cache as it was inside this method.
            if (backYunMemberInfo != null && backYunMemberInfo.returnCode == 1000)
            {
                foreach (ReMemberVipType model in backYunMemberInfo.dataInfo)
                {
                    DataRow row = rows.NewRow();
                    row["type_no"] = model.levelNo;
                    row["type_name"] = model.levelName;
                    // Abilities are stored as their ToString text, so the "1" test in
                    // GetYunVipTypeCheck depends on how these values print.
                    row["acc_flag"] = (model.scoredAbility).ToString();
                    row["saving_flag"] = (model.financeAbility).ToString();
                    row["scoredPay"] = (model.scoredPay).ToString();
                    // Missing effective dates are stored as empty strings rather than left as
                    // DBNull.
                    row["start_date"] = model.effectiveStartDate == null ? "" : model.effectiveStartDate;
                    row["end_date"] = model.effectiveEndDate == null ? "" : model.effectiveEndDate;
                    row["limit_qty"] = SISString.TryDec(model.limitQuantity);
                    rows.Rows.Add(row);
                }
                yunVipType = rows;
            }

            return rows;
        }
        #endregion

        #region 查询会员类型
        internal bool GetYunVipType(string typeNo, ref string msg, ref MemberLevelView rettype)
        {
            MemberLevelView backYunMemberInfo = yun.GetYunVipType(typeNo);
            // There are three outcomes. Code 1002 returns false with msg emptied. Any other
            // failure, or a null reply, returns false with a message. Code 1000 returns true and
            // hands back the reply, so callers can tell a missing type from an error by whether
            // msg is empty.
            if (backYunMemberInfo != null && backYunMemberInfo.returnCode == 1002)//表示没记录
            {
                msg = "";
                return false;
            }
            else if (backYunMemberInfo == null || (backYunMemberInfo != null && backYunMemberInfo.returnCode != 1000))
            {
                if (backYunMemberInfo != null)
                {
                    msg = backYunMemberInfo.message;
                }
                else
                {
                    msg = "查询云会员信息出错！";
                }

                return false;
            }
            else
            {
                // rettype is assigned only on success; on failure the caller's value is left as it
                // was.
                rettype = backYunMemberInfo;
                return true;
            }
        }
        #endregion

        #region    查询会员类型列表（完整的返回）
        internal ReMemberLevel GetYunVipTypeList()
        {
            // Returns the raw reply with its code and message, unlike GetYunVipType(), which
            // flattens it into a table.
            return yun.GetYunVipType();
        }
        #endregion

        #region	删除云会员类型ID

        internal ReVipInfoDTO DelYunVipTypeId(string typeNo)
        {
            // The delete, update and insert calls forward their arguments and return the client
            // reply unchanged. None of them touches yunVipType, so a cached table keeps its old
            // rows until GetYunVipType() runs again.
            return yun.DelYunVipType(typeNo);
        }
        #endregion

        #region 更新云会员类型
        internal ReVipInfoDTO UpdateYunVipType(ParamMemberVipType type)
        {
            return yun.UpdateYunVipType(type);
        }
        #endregion

        #region 新增云会员类型
        internal ReVipInfoDTO InsertYunVipType(ParamMemberVipType type)
        {
            return yun.InsertYunVipType(type);
        }
        #endregion

        #region 储值卡退款
        public ReVipItfcResult<string> SaveVipSavingRet(t_zt_vip_recharge_flow vipSavAdd, string retFlow)
        {
            // Builds a refund order. operateOrderNo carries the original recharge's flow number
            // and refundOrderNo carries the new refund number.
            FinanceOrderRefundParam re = new FinanceOrderRefundParam();
            // Math.Abs makes the amount positive whatever the sign of add_amt, so -50 gives 5000.
            long amount = Math.Abs(SISString.TryLong(vipSavAdd.add_amt * 100));

            re.amount = amount;
            re.branchNo = vipSavAdd.branch_no;
            re.cardNo = vipSavAdd.vip_no;
            re.description = "储值卡退款.";
            re.operateSubType = (int)YunVipOperateSubType.SavingRefund;
            re.operateType = (int)YunVipOperateType.Refund;
            // The whole refund is sent as rechargeAmount; no rebate part is set.
            re.rechargeAmount = amount;
            re.operateOrderNo = vipSavAdd.flow_no;
            re.refundOrderNo = retFlow;
            re.operateBy = vipSavAdd.oper_id;

            var msg = yun.SaveVipSavingRet(re);
            ReVipItfcResult<string> itfcResult = new ReVipItfcResult<string>();
            if (msg != null && msg.returnCode == 1000)//--更新成功
            {
                itfcResult.returnCode = msg.returnCode;
            }
            else if (msg != null && msg.returnCode != 1000)
            {
                itfcResult.returnCode = msg.returnCode;
                itfcResult.message = "错误信息：" + msg.message;
            }
            else
            {
                // A null reply gives a refund-specific message and leaves returnCode unset.
                itfcResult.message = "储值卡退款失败！";
            }

            return itfcResult;
        }
        #endregion
        #region	增加储值卡储值
        internal ReVipInfoDTO SaveVipSavingAdd(t_zt_vip_recharge_flow vipSavAdd)
        {
            FinanceOrderAddParam re = new FinanceOrderAddParam();
            String returnOrderNo = String.Empty;
            // Maps the console pay code to the service pay type with the same table as GetPayWay.
            // Any unlisted code, null included, becomes YinLianPos.
            int cashTypeNO = (int)YunVipAddAmtType.cash;
            if (vipSavAdd.pay_way == "RMB")
            {
                cashTypeNO = (int)YunVipAddAmtType.cash;
            }
            else if (vipSavAdd.pay_way == "SXP")
            {
                cashTypeNO = (int)YunVipAddAmtType.creditCard;
            }
            else if (vipSavAdd.pay_way == "CRD")
            {
                cashTypeNO = (int)YunVipAddAmtType.vipAccount;
            }
            else if (vipSavAdd.pay_way == "WXZ")
            {
                cashTypeNO = (int)YunVipAddAmtType.WXZ;
            }
            else if (vipSavAdd.pay_way == "ZFB")
            {
                cashTypeNO = (int)YunVipAddAmtType.ZFB;
            }
            else if (vipSavAdd.pay_way == "SUP")
            {
                cashTypeNO = (int)YunVipAddAmtType.Sup;
            }
            else if (vipSavAdd.pay_way == "SWX")
            {
                cashTypeNO = (int)YunVipAddAmtType.SWX;
            }
            else if (vipSavAdd.pay_way == "SZF")
            {
                cashTypeNO = (int)YunVipAddAmtType.SZF;
            }
            else if (vipSavAdd.pay_way == "ZZF")
            {
                cashTypeNO = (int)YunVipAddAmtType.ZZF;
            }
            else if (vipSavAdd.pay_way == "SHP")
            {
                cashTypeNO = (int)YunVipAddAmtType.SHP;
            }
            else
            {
                cashTypeNO = (int)YunVipAddAmtType.YinLianPos;
            }

            String flowNo = vipSavAdd.flow_no;

            // amount, rechargeAmount and rebateAmount are all made positive. For add_amt 120 and
            // pay_amt 100 they come to 12000, 10000 and 2000, the rebate being the amount added
            // beyond what was paid.
            long amount = Math.Abs(SISString.TryLong(vipSavAdd.add_amt * 100));
            re.amount = amount;
            re.branchNo = vipSavAdd.branch_no;
            re.cardNo = vipSavAdd.vip_no;
            re.limitQuantityFlag = (int)YunVipIsNoLimitQuantity.NO;
            re.operateOrderNo = vipSavAdd.flow_no == null ? flowNo : vipSavAdd.flow_no;
            // The sign of add_amt picks the sub-type before oper_type is read. A negative amount
            // is always a reverse recharge, "5" marks points turned into stored value, and
            // anything else is an ordinary recharge.
            if (vipSavAdd.add_amt < 0)
            {
                re.description = "储值卡反充值";//描述
                re.operateSubType = (int)YunVipOperateSubType.FanSaving;
            }
            else if (vipSavAdd.oper_type == "5")//--积分转化储值
            {
                re.description = "积分转储值";
                re.operateSubType = (int)YunVipOperateSubType.ScoreToSaving;
            }
            else
            {
                re.description = "储值卡充值";//描述
                re.operateSubType = (int)YunVipOperateSubType.Saving;
            }
            // Every branch sends operate type refill, the reverse recharge included; only the
            // sub-type tells them apart.
            re.operateType = ((int)YunVipOperateType.refill);//操作类型 1 充值 2 消费 3 退款 
            re.payWay = cashTypeNO;
            re.pettyAmount = 0;//赠送接待费金额
            re.rebateAmount = Math.Abs(SISString.TryLong((vipSavAdd.add_amt - vipSavAdd.pay_amt) * 100));
            re.rechargeAmount = Math.Abs(SISString.TryLong(vipSavAdd.pay_amt * 100));
            re.status = ((int)YunVipStatus.Success);
            re.operateId = vipSavAdd.oper_id;
            re.operateBy = vipSavAdd.oper_id;
            re.remark = vipSavAdd.memo;
            re.cleanRebateFlag = vipSavAdd.cleanRebateFlag;
            // An empty rebate end date is sent as null rather than as an empty string.
            if (!String.IsNullOrEmpty(vipSavAdd.rebateEndDate))
            {
                re.rebateEndDate = vipSavAdd.rebateEndDate;
            }
            else
            {
                re.rebateEndDate = null;
            }
            // A positive gift amount replaces the rebate computed above and is added to the total.
            // With add_amt 120, pay_amt 100 and giv_amt 10, rebateAmount becomes 1000 and amount
            // becomes 13000.
            if (vipSavAdd.giv_amt > 0)
            {
                re.rebateAmount = SISString.TryLong(vipSavAdd.giv_amt * 100);
                amount = amount + SISString.TryLong(vipSavAdd.giv_amt * 100);
                re.amount = amount;
            }
            else if (vipSavAdd.giv_acc > 0)
            {
                // Gift points are used only when there is no gift amount, and they are written
                // through VipAddAcc before the deposit. random.Next(0, 99) yields 0 to 98 without
                // padding, so the generated flow number varies in length.
                Random random = new Random();
                String randomNum = SISString.TryStr(random.Next(0, 99));
                String flow_no = vipSavAdd.branch_no + vipSavAdd.vip_no + YunMember.GetTimeStamp(null) + randomNum;

                t_zt_vip_acc_flow accFlow = new t_zt_vip_acc_flow();
                accFlow.flow_no = flow_no;
                accFlow.vip_no = re.cardNo;
                accFlow.acc_num = vipSavAdd.giv_acc;
                accFlow.memo = "储值卡充值赠送";
                accFlow.branchNo = re.branchNo;
                // VipAddAcc treats oper_type "1" as a refill with sub-type SalesGetScore.
                accFlow.oper_type = "1";
                accFlow.oper_id = vipSavAdd.oper_id;

                ReVipItfcResult<String> accAddResult = this.VipAddAcc(accFlow);
                //--如果积分添加错误，阻止本次储值
                if (accAddResult.returnCode != 1000)
                {
                    // A failed points write stops here and returns its code and message as a
                    // ReVipInfoDTO, and no deposit is attempted. A successful points write stays
                    // in place even if the deposit below fails.
                    return new ReVipInfoDTO()
                    {
                        returnCode = accAddResult.returnCode,
                        message = accAddResult.message

                    };
                }
            }



            // The client reply is returned unchanged, so callers check its returnCode themselves.
            return yun.SaveVipSavingAdd(re);
        }
        #endregion   
        #region	批量充值储值卡

        internal ReVipDTOBase BatchRecharge(BatchRechargeParam param, int MerchantId)
        {
            // Every item in paramObjList goes out in a single client call. Branch, operator and
            // merchant come from the batch, and amounts, card and pay way come from each item.
            List<FinanceOrderAddParam> list = new List<FinanceOrderAddParam>();
            foreach (var model in param.paramObjList)
            {
                FinanceOrderAddParam item = new FinanceOrderAddParam();
                long amount = Math.Abs(SISString.TryLong(model.add_amt * 100));
                item.amount = amount;
                item.branchNo = param.branchNo;
                item.cardNo = model.cardNo;
                // cleanRebateFlag is set to 0 here and later overwritten with the item's own
                // value.
                item.cleanRebateFlag = 0;
                item.remark = model.memo;
                item.limitQuantityFlag = (int)YunVipIsNoLimitQuantity.NO;
                item.merchantId = MerchantId;
                item.operateBy = param.operId;

                // A negative amount gets an order number from branch, card and the last 13
                // characters of GetTimeStamp10 with dots removed; that string must have at least
                // 13 characters or Substring throws. A positive amount uses GetTimeStamp instead.
                // Two items for the same card get the same number if the stamp has not changed
                // between them.
                if (model.add_amt < 0)
                {
                    string timeStamp = (YunMember.GetTimeStamp10(null)).Replace(".","");
                    timeStamp = timeStamp.Substring(timeStamp.Length-13);
                    item.operateOrderNo = param.branchNo + model.cardNo + timeStamp;
                    item.description = "储值卡反充值";//描述
                    item.operateSubType = (int)YunVipOperateSubType.FanSaving;
                }
                else
                {
                    item.operateOrderNo = param.branchNo + model.cardNo + YunMember.GetTimeStamp(null);
                    item.operateSubType = (int)YunVipOperateSubType.Saving;

                    item.description = "储值卡充值";//描述
                    
                }
                item.operateTime = YunMember.GetTimeStamp(null);
                item.payWay = GetPayWay(model.pay_way);
                item.pettyAmount = 0;//赠送接待费金额
                // Uses the same arithmetic as SaveVipSavingAdd: amount, recharge and rebate are
                // |add_amt|, |pay_amt| and |add_amt − pay_amt|, each times 100. Items get no
                // gift-amount or gift-point handling.
                item.rebateAmount = Math.Abs(SISString.TryLong((model.add_amt - model.pay_amt) * 100));
                item.rechargeAmount = Math.Abs(SISString.TryLong(model.pay_amt * 100));
                item.status = ((int)YunVipStatus.Success);
                item.cleanRebateFlag = model.cleanRebateFlag;

                list.Add(item);
            }
            return yun.BatchRecharge(list);

        }
        #endregion
        #region	获取充值方式
        public int GetPayWay(string pay_way)
        {
            // Three-letter pay codes map to YunVipAddAmtType values. The RMB branch repeats the
            // default, and every unmatched code, null included, becomes YinLianPos rather than
            // cash.
            int cashTypeNO = (int)YunVipAddAmtType.cash;
            if (pay_way == "RMB")
            {
                cashTypeNO = (int)YunVipAddAmtType.cash;
            }
            else if (pay_way == "SXP")
            {
                cashTypeNO = (int)YunVipAddAmtType.creditCard;
            }
            else if (pay_way == "CRD")
            {
                cashTypeNO = (int)YunVipAddAmtType.vipAccount;
            }
            else if (pay_way == "WXZ")
            {
                cashTypeNO = (int)YunVipAddAmtType.WXZ;
            }
            else if (pay_way == "ZFB")
            {
                cashTypeNO = (int)YunVipAddAmtType.ZFB;
            }
            else if (pay_way == "SUP")
            {
                cashTypeNO = (int)YunVipAddAmtType.Sup;
            }
            else if (pay_way == "SWX")
            {
                cashTypeNO = (int)YunVipAddAmtType.SWX;
            }
            else if (pay_way == "SZF")
            {
                cashTypeNO = (int)YunVipAddAmtType.SZF;
            }
            else if (pay_way == "ZZF")
            {
                cashTypeNO = (int)YunVipAddAmtType.ZZF;
            }
            else if (pay_way == "SHP")
            {
                cashTypeNO = (int)YunVipAddAmtType.SHP;
            }
            else
            {
                cashTypeNO = (int)YunVipAddAmtType.YinLianPos;
            }
            return cashTypeNO;
        }
        #endregion
        #region 根据会员卡类型获取会员账户信息列表		

        /// <summary>
        /// 根据会员卡类型获取会员账户信息列表
        /// </summary>
        /// <param name="cardType">会员卡类型</param>
        /// <param name="pageNum">页码</param>
        /// <param name="pageSize">数量</param>
        /// <param name="total">总数</param>
        /// <returns>会员账户列表</returns>
        public List<VipInfoByCardType> PageAccountViewByType(string cardType, int pageNum, int pageSize, out int total)
        {
            total = 0;
            // The single card type is wrapped into levelNoList, the list filter this endpoint
            // takes, instead of the levelNo field used by GetVipListByType.
            string[] cardTypes = { cardType };
            List<VipInfoByCardType> vipList = new List<VipInfoByCardType>();
            pageMemberBase para = new pageMemberBase()
            {
                levelNoList = cardTypes,
                pageNum = pageNum,
                pageSize = pageSize,
                sortField = 1,
                sortMode = 1,
                status = 1
            };

            PageAccountViewDTO backVipInfo = yun.PageAccountView(para);
            // Reply handling matches GetVipListByType: null gives an empty list without error,
            // code 1000 with records fills the list and total, and any other code throws with the
            // service message.
            if (backVipInfo != null)
            {
                if (backVipInfo != null && backVipInfo.returnCode == 1000
                && backVipInfo.records != null)
                {
                    foreach (FinanceAccountView model in backVipInfo.records)
                    {
                        VipInfoByCardType vip_item = new VipInfoByCardType();

                        vip_item.vip_no = model.cardNo;
                        vip_item.card_flowno = model.cardFaceNo;
                        vip_item.vip_name = model.memberName;
                        vip_item.type_no = model.levelNo;
                        vip_item.branch_no = model.branchNo;
                        // Uses the same 0 to 4 state table as GetVipInfoMod, with unlisted states
                        // becoming "1".
                        string card_status = "0";
                        switch (model.status)
                        {
                            case (int)YunVipType.YBKJZT_ZC:
                                card_status = "0";
                                break;
                            case (int)YunVipType.YBKJZT_YBF:
                                card_status = "1";
                                break;
                            case (int)YunVipType.YBKJZT_YSS:
                                card_status = "2";
                                break;
                            case (int)YunVipType.YBKJZT_YSX:
                                card_status = "3";
                                break;
                            case (int)YunVipType.YBKJZT_YZX:
                                card_status = "4";
                                break;
                            default:
                                card_status = "1";
                                break;
                        }

                        vip_item.status = card_status;
                        // The account view carries no sex or birthday flag, so both are blank and
                        // bindRealCard is fixed at 0.
                        vip_item.vip_sex = "";

                        vip_item.bth_flag = "";
                        vip_item.mobile = model.memberMobile;
                        vip_item.issuedDate = YunMember.StampToDateTime(model.issuedDate).ToString("yyyy-MM-dd");
                        vip_item.bindRealCard = 0;

                        //账户信息

                        vip_item.rechargeBalance = SISString.TryDec(Convert.ToDecimal(model.rechargeBalance) / 100.00m);
                        // Balances are divided by 100 as in GetVipInfoMod, so 2500 becomes 25.00.
                        // The rebate end date stays a DateTime rather than formatted text.
                        vip_item.rebateBalance = SISString.TryDec(Convert.ToDecimal(model.rebateBalance) / 100.00m);
                        vip_item.rebateEndDate = YunMember.StampToDateTime(model.rebateEndDate);


                        vipList.Add(vip_item);
                    }

                    total = backVipInfo.total;
                }

                if (backVipInfo != null && backVipInfo.returnCode != 1000)
                {
                    throw new Exception(backVipInfo.message);
                }
            }
            return vipList;
        }
        #endregion

        #region 消费、充值(小额额度)
        public ReVipInfoDTO CardSmallAmtByRMB(string cardNo, string flowNo, decimal pettyAmount
           , CardSmallAmtType type, string operId, string operName)
        {
            // Moves money into or out of the card's petty amount. The same truncated value goes
            // into amount and pettyAmount, and rechargeAmount is 0.
            FinanceOrderAddParamDTO re = new FinanceOrderAddParamDTO();
            re.cardNo = cardNo;
            // Math.Truncate drops anything below a hundredth before Amount2Int, so 12.345 becomes
            // 1234.
            re.amount = YunMember.Amount2Int(Math.Truncate(pettyAmount * 100));
            re.rechargeAmount = 0;
            re.operateOrderNo = flowNo;

            // Pay is a consume with pay-way 41. AddAmt and ReturnLEP both send a refill of
            // sub-type Saving with pay-way 11 and differ only in their texts. Any other type value
            // leaves these fields unset.
            switch (type)
            {
                case CardSmallAmtType.Pay://消费
                    re.payWay = 41;
                    re.description = "零钱包支付";
                    re.operateType = (int)YunVipOperateType.Consume;
                    re.operateSubType = (int)YunVipOperateSubType.TransactionConsumption;
                    re.remark = "零钱包支付";
                    break;
                case CardSmallAmtType.AddAmt://充值
                    re.payWay = 11;
                    re.description = "零钱包存卡";
                    re.operateType = (int)YunVipOperateType.refill;
                    re.operateSubType = (int)YunVipOperateSubType.Saving;
                    re.remark = "零钱包存卡";
                    break;
                case CardSmallAmtType.ReturnLEP://退款
                    re.payWay = 11;
                    re.description = "零钱包支付退款";
                    re.operateType = (int)YunVipOperateType.refill;
                    re.operateSubType = (int)YunVipOperateSubType.Saving;
                    re.remark = "零钱包支付退款";
                    break;

            }


            re.limitQuantityFlag = (int)YunVipIsNoLimitQuantity.YES;
            re.pettyAmount = YunMember.Amount2Int(Math.Truncate(pettyAmount * 100));
            String re_flow_no = String.Empty;
            // A fallback flow number is always generated but used only when the caller passed a
            // null or empty flowNo.
            String flow_no = GetNewFlowNo(ref re_flow_no);

            if (String.IsNullOrEmpty(re.operateOrderNo))
            {
                re.operateOrderNo = flow_no;
            }

            re.status = (int)YunVipStatus.Success;
            // Operator id and name go to the client as separate arguments, not inside the request.
            ReVipInfoDTO backMsg = yun.AddFinanceOrder(re, operId, operName);
            return backMsg;
        }
        #endregion

        #region/// 取得流水号
        public string GetNewFlowNo(ref string Flow_no_Val)
        {
            try
            {
                // Yields 14 digits, from a two-digit year down to hundredths of a second, so two
                // calls within the same hundredth return the same number. The catch returns an
                // empty string.
                string strDate = DateTime.Now.ToString("yyMMddHHmmssff");
                return strDate;
            }
            catch
            {
                return "";
            }
        }
        #endregion

        #region 增加会员积分
        public ReVipItfcResult<string> VipAddAcc(t_zt_vip_acc_flow accFlow)
        {
            string flow_no = string.Empty;
            // Without a caller flow number, one is built from branch, card and GetTimeStamp(null).
            // The same value is then used as both main and operate order number.
            if (string.IsNullOrEmpty(accFlow.flow_no))
            {
                flow_no = accFlow.branchNo + accFlow.vip_no + YunMember.GetTimeStamp(null);
            }
            else
            {
                flow_no = accFlow.flow_no;
            }

            ScoredOrderAddRequest para = new ScoredOrderAddRequest();
            para.cardNo = accFlow.vip_no;
            para.operateTime = YunMember.GetTimeStamp(null);
            para.mainOrderNo = flow_no;
            para.operateOrderNo = flow_no;
            para.scored = accFlow.acc_num;
            para.description = accFlow.memo;
            para.operateBy = accFlow.oper_id;
            para.scoredOrderFlag = accFlow.scoredOrderFlag;
            // branchNo is sent only when it is non-empty; otherwise the request keeps its default.
            if (!string.IsNullOrEmpty(accFlow.branchNo))
            {
                para.branchNo = accFlow.branchNo;
            }
            // Codes "3", "4", "6" and "7" are point deductions (Consume): "3" and "7" both use
            // sub-type FanSaving, "4" uses TransactionConsumption and "6" uses ScoreToAmt. Every
            // other code, null included, is a refill.
            if (accFlow.oper_type == "3" || accFlow.oper_type == "4" || accFlow.oper_type == "6" || accFlow.oper_type == "7")//消费 积分兑现金 反充值消费
            {
                para.operateType = (int)YunVipOperateType.Consume;
                para.status = (int)YunVipStatus.Success;
                if (accFlow.oper_type == "3")
                {
                    para.operateSubType = (int)YunVipOperateSubType.FanSaving;
                }
                else if (accFlow.oper_type == "4")
                {
                    para.operateSubType = (int)YunVipOperateSubType.TransactionConsumption;
                }
                else if (accFlow.oper_type == "6")
                {
                    para.operateSubType = (int)YunVipOperateSubType.ScoreToAmt;
                }
                else if (accFlow.oper_type == "7")//积分兑换礼品
                {
                    para.operateSubType = (int)YunVipOperateSubType.FanSaving;
                }

            }
            else
            {
                para.operateType = (int)YunVipOperateType.refill;
                para.status = (int)YunVipStatus.Success;
                // Code "2" also sends the sale amount in hundredths, so 45.60 gives 4560, with
                // limit flag YES. Any other refill code uses SalesGetScore and sends no amount.
                if (accFlow.oper_type == "2")
                {
                    para.amount = SISString.TryLong(accFlow.sale_amt * 100.00m);
                    para.limitQuantityFlag = (int)YunVipIsNoLimitQuantity.YES;
                    para.operateSubType = (int)YunVipOperateSubType.SavingToScore;
                }
                else
                {
                    para.operateSubType = (int)YunVipOperateSubType.SalesGetScore;
                }
            }
            var msg = yun.VipAddScoredOrder(para);
            ReVipItfcResult<string> itfcResult = new ReVipItfcResult<string>();
            if (msg != null && msg.returnCode == 1000)//--更新成功
            {
                itfcResult.returnCode = msg.returnCode;
            }
            else if (msg != null && msg.returnCode != 1000)
            {
                itfcResult.returnCode = msg.returnCode;
                itfcResult.message = "写入积分信息失败！错误信息：" + msg.message;
            }
            else
            {
                // A null reply is reported as the service being unreachable, with returnCode left
                // unset.
                itfcResult.message = "云会员地址连接不上，请稍后重试！";
            }

            return itfcResult;

        }
        public ReVipItfcResult<string> BatchVipAddAcc(List<t_zt_vip_acc_flow> accFlowList)
        {
            // Builds each request with the same rules as VipAddAcc and sends the whole list in one
            // call, so the batch gets a single result rather than one per entry.
            List<ScoredOrderAddRequest> reqList = new List<ScoredOrderAddRequest>();
            foreach (var accFlow in accFlowList)
            {
                string flow_no = string.Empty;
                // Generated flow numbers depend only on branch, card and timestamp, so two entries
                // for the same card built at the same stamp share a number.
                if (string.IsNullOrEmpty(accFlow.flow_no))
                {
                    flow_no = accFlow.branchNo + accFlow.vip_no + YunMember.GetTimeStamp(null);
                }
                else
                {
                    flow_no = accFlow.flow_no;
                }
                ScoredOrderAddRequest para = new ScoredOrderAddRequest();
                para.cardNo = accFlow.vip_no;
                para.operateTime = YunMember.GetTimeStamp(null);
                para.mainOrderNo = flow_no;
                para.operateOrderNo = flow_no;
                para.scored = accFlow.acc_num;
                para.description = accFlow.memo;
                para.operateBy = accFlow.oper_id;
                para.scoredOrderFlag = accFlow.scoredOrderFlag;
                if (!string.IsNullOrEmpty(accFlow.branchNo))
                {
                    para.branchNo = accFlow.branchNo;
                }
                // This code table matches VipAddAcc line for line, which keeps single and batch
                // point writes the same.
                if (accFlow.oper_type == "3" || accFlow.oper_type == "4" || accFlow.oper_type == "6" || accFlow.oper_type == "7")//消费 积分兑现金 反充值消费
                {
                    para.operateType = (int)YunVipOperateType.Consume;
                    para.status = (int)YunVipStatus.Success;
                    if (accFlow.oper_type == "3")
                    {
                        para.operateSubType = (int)YunVipOperateSubType.FanSaving;
                    }
                    else if (accFlow.oper_type == "4")
                    {
                        para.operateSubType = (int)YunVipOperateSubType.TransactionConsumption;
                    }
                    else if (accFlow.oper_type == "6")
                    {
                        para.operateSubType = (int)YunVipOperateSubType.ScoreToAmt;
                    }
                    else if (accFlow.oper_type == "7")//积分兑换礼品
                    {
                        para.operateSubType = (int)YunVipOperateSubType.FanSaving;
                    }

                }
                else
                {
                    para.operateType = (int)YunVipOperateType.refill;
                    para.status = (int)YunVipStatus.Success;
                    if (accFlow.oper_type == "2")
                    {
                        para.amount = SISString.TryLong(accFlow.sale_amt * 100.00m);
                        para.limitQuantityFlag = (int)YunVipIsNoLimitQuantity.YES;
                        para.operateSubType = (int)YunVipOperateSubType.SavingToScore;
                    }
                    else
                    {
                        para.operateSubType = (int)YunVipOperateSubType.SalesGetScore;
                    }
                }

                reqList.Add(para);
            }

            var msg = yun.BatchAddScoredOrder(reqList);
            ReVipItfcResult<string> itfcResult = new ReVipItfcResult<string>();
            if (msg != null && msg.returnCode == 1000)//--更新成功
            {
                itfcResult.returnCode = msg.returnCode;
            }
            else if (msg != null && msg.returnCode != 1000)
            {
                itfcResult.returnCode = msg.returnCode;
                itfcResult.message = "写入积分信息失败！错误信息：" + msg.message;
            }
            else
            {
                itfcResult.message = "云会员地址连接不上，请稍后重试！";
            }

            return itfcResult;

        }
        #endregion
        #region 积分转储值
        public ReVipItfcResult<string> BatchScoredToCharge(List<t_zt_vip_acc_flow> accFlowList)
        {
            // Turns points into stored value for each entry and sends all entries in one call.
            List<ScoredToChargeAddParam> reqList = new List<ScoredToChargeAddParam>();
            foreach (var accFlow in accFlowList)
            {
                string flow_no = string.Empty;
                if (string.IsNullOrEmpty(accFlow.flow_no))
                {
                    flow_no = accFlow.branchNo + accFlow.vip_no + YunMember.GetTimeStamp(null);
                }
                else
                {
                    flow_no = accFlow.flow_no;
                }
                // Unlike VipAddAcc, no operate type, sub-type or branch is set, and only
                // mainOrderNo carries the flow number.
                ScoredToChargeAddParam para = new ScoredToChargeAddParam();
                para.cardNo = accFlow.vip_no;
                para.operateTime = YunMember.GetTimeStamp(null);
                para.mainOrderNo = flow_no;
                // acc_num is sent as scored. after_num is scaled by 100, so 8.5 gives 850, and
                // that value is used as both rechargeAmount and amount.
                para.scored = accFlow.acc_num;
                para.remark = accFlow.memo;
                para.operateBy = accFlow.oper_id;
                para.rechargeAmount = SISString.TryLong(accFlow.after_num * 100.00m);
                para.amount = para.rechargeAmount;
                para.scoredOrderFlag = accFlow.scoredOrderFlag;

                reqList.Add(para);
            }

            var msg = yun.BatchScoredToCharge(reqList);
            ReVipItfcResult<string> itfcResult = new ReVipItfcResult<string>();
            if (msg != null && msg.returnCode == 1000)//--更新成功
            {
                itfcResult.returnCode = msg.returnCode;
            }
            else if (msg != null && msg.returnCode != 1000)
            {
                itfcResult.returnCode = msg.returnCode;
                itfcResult.message = "写入积分转储值信息失败！错误信息：" + msg.message;
            }
            else
            {
                itfcResult.message = "云会员地址连接不上，请稍后重试！";
            }

            return itfcResult;

        }
        #endregion
        #region 检查会员是否存在
        internal bool GetVipNoCheck(string vipNo)
        {
            VipInfoModDTO mod = yun.GetVipInfoMod(vipNo);
            // True only when the reply exists, has code 1000 and carries card data. A failed call
            // and a card with no data both answer false.
            if (mod != null && mod.returnCode == 1000 && mod.dataInfo != null)
            {
                return true;
            }
            return false;
        }
        #endregion
        #region 新增会员信息
        internal ReVipItfcResult<string> SaveVipInset(t_zt_vip_info vip)
        {
            RegVipOfflineParam re = new RegVipOfflineParam();

            re.branchNo = vip.branch_no;
            re.cardFaceNo = vip.card_flowno;
            re.cardNo = vip.vip_no;
            // Text dates are parsed by SISString.TryDateTime before GetTimeStamp turns them into
            // service stamps.
            re.endDate = YunMember.GetTimeStamp(SISString.TryDateTime(vip.end_date));
            re.levelNo = vip.type_no;
            // The card number also serves as the member account.
            re.memberAccount = vip.vip_no;
            re.memberBirthday = YunMember.GetTimeStamp(SISString.TryDateTime(vip.birthday));
            re.memberMobile = vip.mobile;
            re.memberName = vip.vip_name;
            // Sex "男" and "女" map to Man and Woman; any other text, empty included, is sent as 3.
            re.memberSex = vip.vip_sex == "男" ? (int)YunMemberSex.Man :
                (vip.vip_sex == "女" ? (int)YunMemberSex.Woman : 3);
            re.@operator = vip.oper_id;
            re.startDate = YunMember.GetTimeStamp(SISString.TryDateTime(vip.start_date));
            // A status of null or "0" registers the card as Normal; any other status text
            // registers it as Stop.
            re.status = vip.status == null ? (int)YunVipStatus.Normal :
                (vip.status == "0" ? (int)YunVipStatus.Normal : (int)YunVipStatus.Stop);

            // The limit quantity and birthday flag are fixed at 99999 and No here rather than
            // taken from vip.
            re.limitQuantity = 99999;
            re.birthFlag = (int)YunMemberBth.No;
            re.parentCardNo = vip.father_card;
            re.appAccount = null;

            var msg = yun.SaveVipInfo(re);
            ReVipItfcResult<string> itfcResult = new ReVipItfcResult<string>();
            if (msg != null && msg.returnCode == 1000)//--更新成功
            {
                itfcResult.returnCode = msg.returnCode;
            }
            else if (msg != null && msg.returnCode != 1000)
            {
                itfcResult.returnCode = msg.returnCode;
                itfcResult.message = "新增会员信息失败！错误信息：" + msg.message;
            }
            else
            {
                itfcResult.message = "新增会员信息失败！";
            }

            return itfcResult;
        }
        #endregion
        #region 更新会员信息
        internal ReVipItfcResult<string> UpdateVipInfoNew(t_zt_vip_info vip)
        {
            // A two-step update. Card fields go first through the client's UpdateVipInfoNew, and
            // personal details follow through UpdateVipInfo, which runs only if the first step
            // returned 1000.
            VipInfoObject vipInfo = new VipInfoObject();
            vipInfo.appAccount = null;
            // bindRealCard is always sent as 0 and status as Normal, whatever vip holds.
            vipInfo.bindRealCard = 0;
            vipInfo.birthFlag = vip.bth_flag == "1" ? (int)YunMemberBth.Yes : (int)YunMemberBth.No;
            vipInfo.cardFaceNo = vip.card_flowno;
            vipInfo.cardNo = vip.vip_no;
            vipInfo.certNo = vip.social_id;
            vipInfo.certType = (int)YunMemberCertType.IDCard;
            vipInfo.levelNo = vip.type_no;
            // Here the dates go to GetTimeStamp directly, without the SISString.TryDateTime step
            // used in SaveVipInset.
            vipInfo.startDate = YunMember.GetTimeStamp(vip.start_date);
            vipInfo.endDate = YunMember.GetTimeStamp(vip.end_date);
            vipInfo.memberBirthday = YunMember.GetTimeStamp(vip.birthday);
            vipInfo.memberMobile = vip.mobile;
            vipInfo.memberSex = vip.vip_sex == "男" ? (int)YunMemberSex.Man :
                (vip.vip_sex == "女" ? (int)YunMemberSex.Woman : 3);
            vipInfo.memberName = vip.vip_name;
            vipInfo.status = (int)YunMemberVIPStatus.Normal;
            vipInfo.limitQuantity = vip.limit_qty;
            vipInfo.parentCardNo = vip.father_card;
            var msg1 = yun.UpdateVipInfoNew(vipInfo, vip.vip_no);
            ReVipItfcResult<string> itfcResult = new ReVipItfcResult<string>();
            if (msg1 != null && msg1.returnCode == 1000)//--更新成功
            {
                itfcResult.returnCode = msg1.returnCode;
                ReVipItfcResult<string> msg = this.UpdateVipInfo(vip);
                // A failure in the second step replaces the result with that step's code and
                // message, which already carry their own prefix. The card changes from the first
                // step stay in place.
                if (msg.returnCode != 1000)
                {
                    itfcResult.returnCode = msg.returnCode;
                    itfcResult.message = msg.message;
                }
            }
            else if (msg1 != null && msg1.returnCode != 1000)
            {
                itfcResult.returnCode = msg1.returnCode;
                itfcResult.message = "更新会员卡信息失败！错误信息：" + msg1.message;
            }
            else
            {
                itfcResult.message = "更新会员卡信息失败！";
            }

            return itfcResult;
        }
        #endregion
        #region 更新会员详细信息
        internal ReVipItfcResult<string> UpdateVipInfo(t_zt_vip_info vip)
        {

            MemberInfoParam info = new MemberInfoParam();
            info.birthFlag = vip.bth_flag == "1" ? (int)YunMemberBth.Yes : (int)YunMemberBth.No;
            // featureFlag, memberStatus and certType are fixed to Yes, Normal and IDCard, whatever
            // vip holds.
            info.featureFlag = (int)YunMemberIsImproved.Yes;
            info.memberName = vip.vip_name;
            info.memberSex = vip.vip_sex == "男" ? (int)YunMemberSex.Man :
                (vip.vip_sex == "女" ? (int)YunMemberSex.Woman : 3);
            info.memberMobile = vip.mobile;
            info.updatedBy = vip.oper_id;
            info.memberStatus = (int)YunMemberVIPStatus.Normal;
            info.birthPlace = vip.homeplace;
            info.certType = (int)YunMemberCertType.IDCard;
            info.certNo = vip.social_id;
            info.company = vip.company;
            info.degree = vip.degree;
            info.duty = vip.duty;
            info.email = vip.vip_email;
            info.height = vip.height;
            info.hobby = vip.favor;
            info.livePlace = vip.live_place;
            int marriage = 0;
            // Maps the console marriage codes "0" to "4" back to enum members. Any other text,
            // empty or null included, sends 0.
            if (vip.marriage == "0")
            {
                marriage = (int)YunMemberMarriage.Single;
            }
            else if (vip.marriage == "1")
            {
                marriage = (int)YunMemberMarriage.Marriage;
            }
            else if (vip.marriage == "2")
            {
                marriage = (int)YunMemberMarriage.Widowed;
            }
            else if (vip.marriage == "3")
            {
                marriage = (int)YunMemberMarriage.widowed;
            }
            else if (vip.marriage == "4")
            {
                marriage = (int)YunMemberMarriage.other;
            }
            info.marriage = marriage;
            info.memberBirthday = YunMember.GetTimeStamp(vip.birthday);
            string nation = string.Empty;
            // Picks the first listed name found in the text, checked in this order, so a value
            // holding two names maps to the earlier one. "其他" gives "7", and null, empty or
            // unmatched text sends an empty string.
            if (!string.IsNullOrEmpty(vip.nation) && vip.nation.IndexOf("汉") >= 0)
            {
                nation = "1";
            }
            else if (!string.IsNullOrEmpty(vip.nation) && vip.nation.IndexOf("满") >= 0)
            {
                nation = "2";
            }
            else if (!string.IsNullOrEmpty(vip.nation) && vip.nation.IndexOf("蒙") >= 0)
            {
                nation = "3";
            }
            else if (!string.IsNullOrEmpty(vip.nation) && vip.nation.IndexOf("回") >= 0)
            {
                nation = "4";
            }
            else if (!string.IsNullOrEmpty(vip.nation) && vip.nation.IndexOf("藏") >= 0)
            {
                nation = "5";
            }
            else if (!string.IsNullOrEmpty(vip.nation) && vip.nation.IndexOf("壮") >= 0)
            {
                nation = "6";
            }
            else if (!string.IsNullOrEmpty(vip.nation) && vip.nation.IndexOf("其他") >= 0)
            {
                nation = "7";
            }

            info.nation = nation;
            // Blood type "0" stays "0" and other codes go up by one, so "2" becomes "3", reversing
            // the shift applied when reading.
            info.bloodType = vip.blood_type == "0" ? "0" : SISString.TryStr(SISString.TryInt(vip.blood_type) + 1);
            info.registerPlace = vip.reg_place;
            info.remark = vip.memo;
            // Salary level "0" stays "0", and other codes are shifted up by one, reversing the
            // shift used when reading.
            info.salaryLevel = vip.salary_level == "0" ? "0" : SISString.TryStr(SISString.TryInt(vip.salary_level) + 1);
            info.telephone = vip.vip_tel;
            info.weight = vip.weight;


            // address and postcode are not part of this request; only UpdateVipInfoN sends them.
            var msg = yun.UpdateVipInfo(info, vip.vip_no);
            ReVipItfcResult<string> itfcResult = new ReVipItfcResult<string>();
            if (msg != null && msg.returnCode == 1000)//--更新成功
            {
                itfcResult.returnCode = msg.returnCode;
            }
            else if (msg != null && msg.returnCode != 1000)
            {
                itfcResult.returnCode = msg.returnCode;
                itfcResult.message = "更新会员信息失败！错误信息：" + msg.message;
            }
            else
            {
                itfcResult.message = "更新会员信息失败！";
            }

            return itfcResult;
        }
        #endregion
        #region 更新会员详细信息--(新)
        internal ReVipItfcResult<string> UpdateVipInfoN(t_zt_vip_info vip)
        {

            // A single-call update that sends card fields and personal details together, with
            // memberInfo nested inside the card request.
            UpdateMemberParam para = new UpdateMemberParam();
            para.allowEdit = (int)YunMemberIsImproved.Yes;
            para.cardNo = vip.vip_no;
            // The same status rule as SaveVipInset: null or "0" is Normal, and anything else is
            // Stop.
            para.status = vip.status == null ? (int)YunVipStatus.Normal :
                (vip.status == "0" ? (int)YunVipStatus.Normal : (int)YunVipStatus.Stop);

            para.remark = vip.memo;
            para.company = vip.company;
            para.updatedBy = vip.oper_id;
            // updatedTime is stamped from the local clock at the moment of the call.
            para.updatedTime = YunMember.GetTimeStamp(DateTime.Now);
            para.branchNo = vip.branch_no;
            para.levelNo = vip.type_no;
            // limitQuantity is fixed at 999999 here, while SaveVipInset registers 99999.
            para.limitQuantity = 999999;
            para.memberName = vip.vip_name;
            para.memberSex = vip.vip_sex == "男" ? (int)YunMemberSex.Man :
                (vip.vip_sex == "女" ? (int)YunMemberSex.Woman : 3);
            para.memberMobile = vip.mobile;

            MemberInfoParam info = new MemberInfoParam();
            info.birthFlag = vip.bth_flag == "1" ? (int)YunMemberBth.Yes : (int)YunMemberBth.No;
            info.featureFlag = (int)YunMemberIsImproved.Yes;
            info.birthPlace = vip.homeplace;
            info.certType = (int)YunMemberCertType.IDCard;
            info.certNo = vip.social_id;
            info.company = vip.company;
            info.degree = vip.degree;
            info.duty = vip.duty;
            info.email = vip.vip_email;
            info.height = vip.height;
            info.hobby = vip.favor;
            info.livePlace = vip.live_place;
            // Marriage, nation, blood type and salary level use the same reverse mappings as
            // UpdateVipInfo.
            int marriage = 0;
            if (vip.marriage == "0")
            {
                marriage = (int)YunMemberMarriage.Single;
            }
            else if (vip.marriage == "1")
            {
                marriage = (int)YunMemberMarriage.Marriage;
            }
            else if (vip.marriage == "2")
            {
                marriage = (int)YunMemberMarriage.Widowed;
            }
            else if (vip.marriage == "3")
            {
                marriage = (int)YunMemberMarriage.widowed;
            }
            else if (vip.marriage == "4")
            {
                marriage = (int)YunMemberMarriage.other;
            }
            info.marriage = marriage;
            info.memberBirthday = YunMember.GetTimeStamp(vip.birthday);
            string nation = string.Empty;
            if (!string.IsNullOrEmpty(vip.nation) && vip.nation.IndexOf("汉") >= 0)
            {
                nation = "1";
            }
            else if (!string.IsNullOrEmpty(vip.nation) && vip.nation.IndexOf("满") >= 0)
            {
                nation = "2";
            }
            else if (!string.IsNullOrEmpty(vip.nation) && vip.nation.IndexOf("蒙") >= 0)
            {
                nation = "3";
            }
            else if (!string.IsNullOrEmpty(vip.nation) && vip.nation.IndexOf("回") >= 0)
            {
                nation = "4";
            }
            else if (!string.IsNullOrEmpty(vip.nation) && vip.nation.IndexOf("藏") >= 0)
            {
                nation = "5";
            }
            else if (!string.IsNullOrEmpty(vip.nation) && vip.nation.IndexOf("壮") >= 0)
            {
                nation = "6";
            }
            else if (!string.IsNullOrEmpty(vip.nation) && vip.nation.IndexOf("其他") >= 0)
            {
                nation = "7";
            }

            info.nation = nation;
            info.bloodType = vip.blood_type == "0" ? "0" : SISString.TryStr(SISString.TryInt(vip.blood_type) + 1);
            info.registerPlace = vip.reg_place;
            info.salaryLevel = vip.salary_level == "0" ? "0" : SISString.TryStr(SISString.TryInt(vip.salary_level) + 1);
            info.telephone = vip.vip_tel;
            info.weight = vip.weight;

            // Only this update path sends address and postcode.
            info.address = vip.vip_add;
            info.postcode = vip.vip_zip;

            para.memberInfo = info;

            var msg = yun.UpdateVipInfoN(para, vip.vip_no);
            ReVipItfcResult<string> itfcResult = new ReVipItfcResult<string>();
            if (msg != null && msg.returnCode == 1000)//--更新成功
            {
                itfcResult.returnCode = msg.returnCode;
            }
            else if (msg != null && msg.returnCode != 1000)
            {
                itfcResult.returnCode = msg.returnCode;
                itfcResult.message = "更新会员信息失败！错误信息：" + msg.message;
            }
            else
            {
                itfcResult.message = "更新会员信息失败！";
            }

            return itfcResult;
        }
        #endregion

        #region 修改会员卡状态
        internal ReVipItfcResult<string> UpdateVipStatus(UpdateVipParam vipParam)
        {
            // vipParam is passed through unchanged; only the reply is wrapped, with a
            // status-specific message prefix.
            var msg = yun.UpdateVipStatus(vipParam);
            ReVipItfcResult<string> itfcResult = new ReVipItfcResult<string>();
            if (msg != null && msg.returnCode == 1000)//--更新成功
            {
                itfcResult.returnCode = msg.returnCode;
            }
            else if (msg != null && msg.returnCode != 1000)
            {
                itfcResult.returnCode = msg.returnCode;
                itfcResult.message = "修改会员卡状态失败！错误信息：" + msg.message;
            }
            else
            {
                itfcResult.message = "修改会员卡状态失败！";
            }

            return itfcResult;
        }

        #endregion

        #region 绑定实体卡
        internal ReVipItfcResult<string> BindRealCardByCardNo(UpdateVipParam vipParam)
        {
            // Same wrapping as UpdateVipStatus, with a prefix for the real-card binding flag.
            var msg = yun.BindRealCardByCardNo(vipParam);
            ReVipItfcResult<string> itfcResult = new ReVipItfcResult<string>();
            if (msg != null && msg.returnCode == 1000)//--更新成功
            {
                itfcResult.returnCode = msg.returnCode;
            }
            else if (msg != null && msg.returnCode != 1000)
            {
                itfcResult.returnCode = msg.returnCode;
                itfcResult.message = "绑定实体卡更新实体卡绑定标识失败！错误信息：" + msg.message;
            }
            else
            {
                itfcResult.message = "绑定实体卡更新实体卡绑定标识失败！";
            }

            return itfcResult;
        }
        #endregion
        #region	添加已授权账户
        internal ReVipDTOBase OperatorAdd(OperatorAddRequest oper)
        {
            // Platform, manager type and permission target are overwritten on the caller's object,
            // whatever it held.
            oper.authPlatform = (int)ReVipType.Bravetia;
            oper.managerType = (int)ReOperType.Store;
            oper.permissionTarget = (int)ReMemberType.ZT;
            // A sex outside Male, Female and Unknown becomes Male, and a state outside NoStatus,
            // InUse and StopUsing becomes InUse. The request therefore always carries one of those
            // values.
            if (oper.sex != (int)ReSexType.Male && oper.sex != (int)ReSexType.Female && oper.sex != (int)ReSexType.Unknown)
            {
                oper.sex = (int)ReSexType.Male;
            }
            if (oper.state != (int)ReStateType.NoStatus && oper.state != (int)ReStateType.InUse && oper.state != (int)ReStateType.StopUsing)
            {
                oper.state = (int)ReStateType.InUse;
            }
            // The caller's object is sent with these changes, and the changes stay visible to the
            // caller afterwards.
            return yun.OperatorAdd(oper);
        }
        #endregion
        #region	删除已授权账户
        internal ReVipDTOBase OperatorDel(string[] managerAccounts)
        {
            // All accounts in the array are removed with one request.
            OperatorDelRequest oper = new OperatorDelRequest()
            {
                managerAccounts = managerAccounts
            };
            return yun.OperatorDel(oper);
        }
        #endregion
        #region	修改授权账户密码
        internal ReVipDTOBase OperatorUpdatePassword(string managerAccount, string oldPassword, string newPassword)
        {
            // Old and new passwords travel together in one request; nothing here checks that they
            // differ or are non-empty.
            OperatorPasswordRequest oper = new OperatorPasswordRequest()
            {
                managerAccount = managerAccount,
                newPassword = newPassword,
                oldPassword = oldPassword
            };
            return yun.OperatorUpdatePassword(oper);
        }
        #endregion
        #region	授权账户权限设置
        internal ReVipDTOBase OperatorPermission(string managerAccount, int[] resourceIdList)
        {
            // resourceIdList is sent as given, without filtering or removing duplicates.
            AuthPermissionRequest oper = new AuthPermissionRequest()
            {
                managerAccount = managerAccount,
                resourceIdList = resourceIdList
            };
            return yun.OperatorPermission(oper);
        }
        #endregion
        #region	商户资源授权清单
        internal ReMerchantResourceList GetMerchantResourceList(int platformId)
        {
            // platformId is forwarded unchanged and the typed reply is returned as it is.
            return yun.GetMerchantResourceList(platformId);
        }

        #endregion
        #region 获取授权账号详情
        internal string OperatoDetail(string managerAccount)
        {
            // Returns the reply as a raw string rather than a typed object, so parsing is left to
            // the caller.
            return yun.OperatoDetail(managerAccount);
        }
        #endregion
        #region	授权账户列表查询
        //授权账户列表查询
        //业务类型 0 零售 1 电商 2 全渠道 3 CC系列
        //请注意，管理员账号不会被返回
        //关键字 账号 手机号 门店
        internal string OperatorQuery(int businessType, string keyword)
        {
            // Like OperatoDetail, returns a raw string. businessType and keyword are forwarded
            // without checks.
            return yun.OperatorQuery(businessType, keyword);
        }
        #endregion


        #region	商户隐私号码开关
        internal ReVipInfoDTO MerchantPrivacyConfig(int clickShowFlag, int showFlag)
        {
            // Both switches are passed through as integers without range checks.
            return yun.MerchantPrivacyConfig(clickShowFlag, showFlag);
        }

        #endregion

        #region	店铺新增
        internal ReVipInfoDTO BranchAdd(BranchVipDTO branch)
        {
            // This and the branch methods below forward their arguments unchanged and return the
            // client reply, so each caller checks returnCode itself.
            return yun.BranchAdd(branch);
        }

        #endregion
        #region	店铺修改

        internal ReVipInfoDTO BranchUpdate(BranchVipDTO branch)
        {
            return yun.BranchUpdate(branch);
        }

        #endregion
        #region	店铺查询
        internal ReVipInfoDTO BranchQuery(string branchNo)
        {
            return yun.BranchQuery(branchNo);
        }

        #endregion
        #region	店铺删除
        internal ReVipInfoDTO BranchDelete(string branchNo)
        {
            return yun.BranchDelete(branchNo);
        }

        #endregion
        #region	店铺列表查询
        internal ReVipInfoDTO BranchList()
        {
            return yun.BranchList();
        }
        #endregion

        #region	获取商户域名
        internal ReVipUriDomainDTO GetMerchantDomain()
        {
            return yun.GetMerchantDomain();
        }

        #endregion

        #region	更新门店软件版本
        /// <summary>
        /// 更新门店软件版本
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        internal string UpdateProductVersion(string version)
        {
            try
            {
                // Any exception from the client call reaches the caller; the catch adds no
                // handling of its own.
                return yun.UpdateProductVersion(version);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }
        #endregion
        #region 发送短信通知,返回信息
        /// <summary>
        /// 发送短信通知,返回信息
        /// </summary>
        /// <param name="cardNo">会员卡号</param>
        /// <param name="noticeType">通知类型   5登录成功通知   6实时消费通知     7余额变动通知   99其他类型</param>
        /// <param name="recipient">通知对象   0会员本人    1会员上级    2商家     3商家授权人       9123456789    9123456789,9223456789,9323456789</param>
        /// <param name="noticeContent">通知内容   匹配110字内的消息通知，类型为5的登录成功通知不需要传值</param>
        /// <returns></returns>
        public ReVipDTOBase SendNoticeMessage(string cardNo, string noticeType, string recipient, string noticeContent)
        {
            // All four texts are forwarded unchanged; noticeContent gets no length check here.
            return yun.SendNoticeMessage(cardNo, noticeType, recipient, noticeContent);
        }
        #endregion
        #endregion
    }
}
