using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.DB;
using JALVINO.Mall.Service.Util;

namespace JALVINO.Mall.Service.Business
{
    /// <summary>
    /// 支付有礼抽奖：规则、未上传记录、销售明细
    /// </summary>
    public class LotteryV3Biz : BizBase
    {
        /// <summary>
        /// 当前支付有礼规则(最新一条)及其奖励档次，没有规则时返回 null
        /// </summary>
        public PayReward GetPayRewardInfo()
        {
            List<PayReward> list = Query("select top 1 reward_id, condition_type, value from t_wxsf_pay_reward with(nolock) order by reward_id desc",
                r => new PayReward() { condition_type = UData.TryConvertInt(r["condition_type"]), value = UData.TryConvertString(r["value"]) },
                new SqlParameter[0]);
            if (list.Count == 0)
            {
                return null;
            }
            PayReward reward = list[0];
            reward.PrizeItems = Query("select i.lottery_activity_id, i.order_amount, i.git_value from t_wxsf_prize_item i with(nolock) where i.reward_id=(select max(reward_id) from t_wxsf_pay_reward)",
                r => new PrizeItem()
                {
                    lottery_activity_id = UData.TryConvertLong(r["lottery_activity_id"]),
                    order_amount = UData.TryConvertInt(r["order_amount"]),
                    git_value = UData.TryConvertInt(r["git_value"])
                });
            return reward;
        }

        /// <summary>
        /// 保存未上传成功的记录，单号已有记录时更新
        /// </summary>
        public void InsertRewardLoseData(List<RewardLose> list)
        {
            foreach (RewardLose m in list)
            {
                int n = ExecuteNonQuery("update t_wxsf_reward_lose set lottery_activity_id=@lottery_activity_id, git_value=@git_value, upload_flag=@upload_flag where flow_no=@flow_no",
                    new SqlParameter("@lottery_activity_id", m.lottery_activity_id),
                    new SqlParameter("@git_value", m.git_value),
                    new SqlParameter("@upload_flag", m.upload_flag ?? string.Empty),
                    new SqlParameter("@flow_no", m.flow_no));
                if (n > 0)
                {
                    continue;
                }
                ExecuteNonQuery("insert into t_wxsf_reward_lose(flow_no, card_id, branch_no, openid, lottery_activity_id, git_value, order_amount, upload_flag, oper_date) values(@flow_no, @card_id, @branch_no, @openid, @lottery_activity_id, @git_value, @order_amount, @upload_flag, getdate())",
                    new SqlParameter("@flow_no", m.flow_no),
                    new SqlParameter("@card_id", m.card_id ?? string.Empty),
                    new SqlParameter("@branch_no", m.branch_no ?? MSConfig.BranchNo ?? string.Empty),
                    new SqlParameter("@openid", m.openid ?? string.Empty),
                    new SqlParameter("@lottery_activity_id", m.lottery_activity_id),
                    new SqlParameter("@git_value", m.git_value),
                    new SqlParameter("@order_amount", m.order_amount),
                    new SqlParameter("@upload_flag", m.upload_flag ?? string.Empty));
            }
        }

        /// <summary>
        /// 更新补传结果
        /// </summary>
        public void UpdateRewardLoseData(List<RewardLose> list)
        {
            foreach (RewardLose m in list)
            {
                ExecuteNonQuery("update t_wxsf_reward_lose set lottery_activity_id=@lottery_activity_id, git_value=@git_value, upload_flag=@upload_flag where flow_no=@flow_no",
                    new SqlParameter("@lottery_activity_id", m.lottery_activity_id),
                    new SqlParameter("@git_value", m.git_value),
                    new SqlParameter("@upload_flag", m.upload_flag ?? string.Empty),
                    new SqlParameter("@flow_no", m.flow_no));
            }
        }

        /// <summary>
        /// 门店待补传的记录(未上传或上传失败)
        /// </summary>
        public List<RewardLose> GetRewardLoseData(string branchNo)
        {
            return Query("select flow_no, card_id, branch_no, openid, lottery_activity_id, git_value, order_amount, upload_flag from t_wxsf_reward_lose with(nolock) where branch_no=@branch_no and upload_flag in ('', '2')",
                r => new RewardLose()
                {
                    flow_no = UData.TryConvertString(r["flow_no"]),
                    card_id = UData.TryConvertString(r["card_id"]),
                    branch_no = UData.TryConvertString(r["branch_no"]),
                    openid = UData.TryConvertString(r["openid"]),
                    lottery_activity_id = UData.TryConvertLong(r["lottery_activity_id"]),
                    git_value = UData.TryConvertInt(r["git_value"]),
                    order_amount = UData.TryConvertDecimal(r["order_amount"]),
                    upload_flag = UData.TryConvertString(r["upload_flag"])
                },
                new SqlParameter("@branch_no", branchNo ?? string.Empty));
        }

        /// <summary>
        /// 销售明细(商品、类别、品牌、金额，退货为负)
        /// </summary>
        public List<MItem> GetSaleItems(List<string> flowNos)
        {
            SqlParameter[] parameters = flowNos.Select((no, i) => new SqlParameter("@flow_no" + i, no)).ToArray();
            string sql = "select a.flow_no, a.item_no, b.item_clsno, b.item_brand, a.sell_way, a.sale_money from t_rm_saleflow a with(nolock) left join t_bd_item_info b with(nolock) on a.item_no=b.item_no where a.flow_no in ("
                + string.Join(",", parameters.Select(p => p.ParameterName)) + ")";
            return Query(sql, r =>
            {
                string sellWay = UData.TryConvertString(r["sell_way"]);
                decimal amount = UData.TryConvertDecimal(r["sale_money"]);
                return new MItem()
                {
                    FlowNo = UData.TryConvertString(r["flow_no"]),
                    ItemNo = UData.TryConvertString(r["item_no"]),
                    ClsNo = UData.TryConvertString(r["item_clsno"]),
                    BrandNo = UData.TryConvertString(r["item_brand"]),
                    Amount = (sellWay == "B" || sellWay == "D") ? -amount : amount
                };
            }, parameters);
        }
    }
}
