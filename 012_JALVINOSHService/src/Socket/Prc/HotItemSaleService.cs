/*
 * Serves two item-pairing queries over the sales data. The first is a pageable grid that pairs
 * each item in t_rm_like with a related item, together with their sale times, class and brand
 * names. The second, MobileQuery, recommends related items for one receipt. If the receipt carries
 * a card number, the recommendation is keyed on that card. Otherwise it is keyed on the receipt's
 * own items. GetSqlString, GetSumSqlString and DefaultSortField supply the SQL text, the totals
 * expression and the default ordering for the grid query.
 */
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Prc;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.SH.Trans.Contracts.Socket.Prc;
using CSock.Dependency;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MsData = System.Data;

namespace JALVINO.SH.Service.Socket.Prc
{
    /// <summary>
    /// Marked with SockService and implements IHotItemSaleService, so socket requests for the
    /// pairing grid and the mobile recommendation are served here.
    /// </summary>
    [SockService]
    public class HotItemSaleService : BaseRequestService<HotItemSaleQueryDTO>, IHotItemSaleService
    {
        /// <summary>
        /// 货品畅缺分析
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            // The list is created before any filter is checked, so the out parameter is always
            // assigned, even when no filter applies.
            parameters = new List<FakeParameter>();
            // The base query uses the t_rm_sale_times table twice. The alias main holds the item's
            // own count and tog holds the related item's count. Items b and c each get their class
            // and their brand name, where the brand is the t_bd_base_code row with type_no 'PP'.
            // Filters are appended as extra AND clauses.
            StringBuilder sb = new StringBuilder(@"SELECT  a.item_no ,b.item_subno,b.item_name,item_clsname = e.item_clsname,b.sale_price,a.rela_item_no,rela_item_name = c.item_name,
                                   rela_item_clsname=f.item_clsname, rela_sale_price = c.sale_price,main.item_times,tog.item_times as rela_item_times,a.tog_times,a.sim, 
								   item_brandname = g.code_name ,rela_item_brandname = h.code_name  
								   from t_rm_like a,t_rm_item_sale_times main,t_rm_item_sale_times tog,t_bd_item_info b 
                                   left join t_bd_item_cls e on (e.item_clsno = b.item_clsno)  left join t_bd_base_code g on ( g.type_no='PP' and g.code_id = b.item_brand), t_bd_item_info c
                                    left join t_bd_item_cls f on (f.item_clsno = c.item_clsno)  left join t_bd_base_code h on ( h.type_no='PP' and h.code_id = c.item_brand) 
									 where a.item_no = b.item_no and a.item_no = main.item_no and a.rela_item_no = tog.item_no AND
                                     a.rela_item_no = c.item_no ");
            // A missing key and an empty value both leave the filter out.
            string value = conditions.ContainsKey("item_no") ? conditions["item_no"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrEmpty(value))
            {
                sb.Append(" and a.item_no like @itemNo ");
                // This is a prefix match. For example, "0102" becomes "0102%" and matches every
                // item number that starts with 0102.
                parameters.Add(new FakeMsSqlParameter("@itemNo", value + "%") { SqlDbType = MsData.SqlDbType.VarChar, Size = 20 });
            }
            value = conditions.ContainsKey("item_clsno") ? conditions["item_clsno"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrEmpty(value))
            {
                // The class filter is also a prefix match. It applies to the main item's class
                // b.item_clsno, not to the related item's class.
                sb.Append(" and b.item_clsno like @ItemClsNo ");
                parameters.Add(new FakeMsSqlParameter("@ItemClsNo", value + "%") { SqlDbType = MsData.SqlDbType.VarChar, Size = 20 });
            }

            return sb.ToString();
        }

        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            // The three counts are summed over the filtered rows. isnull turns the NULL sum of an
            // empty result into 0.
            return string.Format(@"isnull(sum(item_times),0) as item_times,isnull(sum(rela_item_times),0) as rela_item_times,isnull(sum(tog_times),0) as tog_times");
        }
        protected override string DefaultSortField
        {
            // With no sort requested, the most-sold main items come first, and ties are broken by
            // the related item's count.
            get { return "item_times desc,rela_item_times desc"; }
        }

        /// <summary>
        /// 手机端门店消费推荐自营商品
        /// </summary>
        /// <param name="requestPar"></param>
        /// <returns></returns>
        public GridResponseDTO MobileQuery(SocketQueryParameter requestPar)
        {
            var resp = new GridResponseDTO();
            try
            {
                var conditions = requestPar.param;
                var branch_no = conditions.ContainsKey("branchNo") ? conditions["branchNo"].ToObject<string>() : string.Empty;
                var pos_no = conditions.ContainsKey("posNo") ? conditions["posNo"].ToObject<string>() : string.Empty;
                // When the client sends no pageSize, it defaults to 20. The same value is passed
                // to the procedures as QtyPerBat.
                int pageSize = conditions.ContainsKey("pageSize") ? conditions["pageSize"].ToObject<int>() : 20;//默认推荐20件商品

                // A receipt number with no flow rows stops here with success false, and the branch
                // and receipt are logged.
                int cnt = _dbContext.SqlQuery<int>(@"SELECT COUNT(0) FROM t_rm_posflow where pos_no=@pos_no", new { pos_no = pos_no }, MsData.CommandType.Text).FirstOrDefault();
                if (cnt == 0)
                {
                    Logger.Info(string.Format("branchNo:{0},posNo:{1}", branch_no, pos_no));
                    return new GridResponseDTO { success = false, message = "未找到消费记录。" };
                }
                // Only the first flow row's vip_no is read. A null or blank value chooses the
                // item-based path below.
                string cardId = _dbContext.SqlQuery<string>(@"SELECT vip_no FROM t_rm_posflow where pos_no=@pos_no", new { pos_no = pos_no }, MsData.CommandType.Text).FirstOrDefault();
                string commandText = string.Empty;
                List<HotSpecItemDTO> hotDTOList = new List<HotSpecItemDTO>();
                //判断销售单是否有会员卡号，以便判断是否启用会员关联商品
                if (!string.IsNullOrWhiteSpace(cardId))
                {

                    commandText = "EXEC pr_get_vip_rela_item @card_id,@branch_no,@QtyPerBat ";
                    hotDTOList = _dbContext.SqlQuery<HotSpecItemDTO>(commandText,
                        new { card_id = cardId.Trim(), branch_no = branch_no, QtyPerBat = pageSize }, MsData.CommandType.Text).ToList();
                }
                else
                {
                    //获取小票中商品，如果可能，优先处理
                    commandText = "select distinct rtrim(item_no) from t_rm_possale where pos_no = @pos_no ";
                    // Item numbers are right-trimmed and deduplicated. They are then joined with
                    // commas, so items A1 and B2 are passed to pr_get_rela_item as "A1,B2".
                    List<string> itemList = _dbContext.SqlQuery<string>(commandText, new { pos_no = pos_no }, MsData.CommandType.Text).ToList();
                    string itemNos = string.Join(",", itemList);
                    commandText = "EXEC pr_get_rela_item @item_no,@branch_no,@QtyPerBat ";
                    hotDTOList = _dbContext.SqlQuery<HotSpecItemDTO>(commandText,
                        new { item_no = itemNos, branch_no = branch_no, QtyPerBat = pageSize }, MsData.CommandType.Text).ToList();
                }
                // total counts the rows the procedure returned. rows is filled through Distinct
                // keyed on the related item, its name, its prices and spec_enddate, so rows can
                // hold fewer entries than total.
                resp.total = hotDTOList.Count();
                resp.rows.AddRange(hotDTOList.Distinct(d => new { d.rela_item_no, d.rela_item_name, d.sale_price, d.spec_price, d.spec_enddate }));
            }
            catch (Exception ex)
            {
                // Any database or conversion error is logged and returned as success false, with
                // the exception message.
                Logger.Error(ex);
                resp.success = false;
                resp.message = ex.Message;
            }
            return resp;

        }
    }
}
