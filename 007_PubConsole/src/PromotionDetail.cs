/*
 * Models one line of a sales promotion and decides whether a sale-flow item falls under it. Gift
 * settings arrive as name/value pairs through AddGift, which groups them into PromotionItem
 * entries in Gifts by a numeric suffix and a type. Exists first applies the exclusion and
 * inclusion lists. It then matches the item by exact number, class prefix or brand prefix, using
 * whichever of ItemNo, ClsNo and BrandNo is set first, and builds the readable Description along
 * the way. PromotionGroup holds several details and matches an item if any of them does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PubConsole
{
    /// <summary>
    /// 促销详细信息
    /// </summary>
    public class PromotionDetail
    {
        /// <summary>
        /// 序号ID
        /// </summary>
        public decimal Id { get; set; }

        /// <summary>
        /// 促销指定商品货号
        /// </summary>
        public string ItemNo { get; set; }

        /// <summary>
        /// 市场指定品牌编码
        /// </summary>
        public string BrandNo { get; set; }

        /// <summary>
        /// 市场指定类别编码
        /// </summary>
        public string ClsNo { get; set; }

        /// <summary>
        /// 促销折扣信息
        /// </summary>
        public decimal Discount { get; set; }

        /// <summary>
        /// 促销特价信息
        /// </summary>
        public decimal PriceOnSale { get; set; }

        /// <summary>
        /// 偶数特价
        /// </summary>
        public bool EvenNumOnSale { get; set; }

        /// <summary>
        /// 限制时段开始
        /// </summary>
        public string BeginTime { get; set; }

        /// <summary>
        /// 限制时段结束
        /// </summary>
        public string EndTime { get; set; }

        /// <summary>
        /// 满额条件
        /// </summary>
        public decimal AmtC { get; set; }

        /// <summary>
        /// 满量条件
        /// </summary>
        public decimal QtyC { get; set; }

        /// <summary>
        /// 满额赠送
        /// </summary>
        public decimal AmtB { get; set; }

        /// <summary>
        /// 成交折扣
        /// </summary>
        public decimal AmtP { get; set; }

        /// <summary>
        /// 会员折扣
        /// </summary>
        public decimal AmtM { get; set; }

        /// <summary>
        /// 综合折扣
        /// </summary>
        public decimal AmtT { get; set; }

        /// <summary>
        /// 会员限量
        /// </summary>
        public bool LimitForMember { get; set; }

        /// <summary>
        /// 是否为促销活动商品累优惠计算
        /// </summary>
        public bool Accumulative { get; set; }

        /// <summary>
        /// 限量
        /// </summary>
        public decimal LimitQty { get; set; }

        /// <summary>
        /// 限次
        /// </summary>
        public decimal LimitTime { get; set; }

        /// <summary>
        /// 活动描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 不参与活动的商品货号
        /// </summary>
        public List<string> OutItems { get; set; }

        /// <summary>
        /// 仅参与活动的商品货号
        /// </summary>
        public List<string> InItems { get; set; }

        /// <summary>
        /// 满额赠送的商品列表
        /// </summary>
        public List<PromotionItem> Gifts { get; set; }

        /// <summary>
        /// 所属促销单
        /// </summary>
        public SalesPromotion Master { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// The lists start empty rather than null, so AddGift, Exists and LoadDescription can read
        /// and add to them without null checks. Discount and PriceOnSale start at -1 because
        /// LoadDescription prints them only when they are above -1. An explicit 0 therefore still
        /// shows: Discount 0 prints as 0.0折.
        /// </summary>
        public PromotionDetail()
        {
            OutItems = new List<string>();
            InItems = new List<string>();
            Gifts = new List<PromotionItem>();
            Discount = -1;
            PriceOnSale = -1;
        }

        /// <summary>
        /// 填加赠送条件
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void AddGift(string name, string value)
        {
            // A name that matches none of the prefixes below leaves id and type at 0. It still
            // finds or creates a gift entry with Id 0 and type 0, but sets none of its fields.
            int id = 0;
            int type = 0;
            // BARCODE is tested before R, and both give type 0, so BARCODE2 and R2 land on the
            // same gift entry. The first sets its item number and the second its quantity. For
            // BARCODE2, Substring(7) is "2", so id is 2.
            if (name.StartsWith("BARCODE"))
            {
                id = SISString.TryInt(name.Substring(7));
                type = 0;
            }
            else if (name.StartsWith("R"))
            {
                id = SISString.TryInt(name.Substring(1));
                type = 0;
            }
            else if (name.StartsWith("GID") || name.StartsWith("GQT") || name.StartsWith("GAM"))
            {
                // A bare GID, GQT or GAM counts as gift 1, so it pairs with GID1, GQT1 and GAM1. A
                // longer name takes the text after the three-letter prefix as the id. SFL and SAM
                // below follow the same rule for type 2.
                if (name.Length == 3)
                {
                    id = 1;
                }
                else
                {
                    id = SISString.TryInt(name.Substring(3));
                }
                type = 1;
            }
            else if (name.StartsWith("SFL") || name.StartsWith("SAM"))
            {
                if (name.Length == 3)
                {
                    id = 1;
                }
                else
                {
                    id = SISString.TryInt(name.Substring(3));
                }
                type = 2;
            }

            // Gifts is keyed by the pair of Id and ItemType, so voucher 1 and stored value 1 stay
            // separate entries. Entries added here never share a key, but SingleOrDefault throws
            // if the list was filled elsewhere with two entries that do.
            PromotionItem item = Gifts.SingleOrDefault(t => t.Id == id && t.ItemType == type);
            if (item == null)
            {
                item = new PromotionItem();
                item.Id = id;
                Gifts.Add(item);
            }
            item.ItemType = type;

            // This second dispatch picks the field the value fills. GID and SFL hold an item
            // number, R and GQT a quantity, and GAM and SAM an amount. Quantities and amounts go
            // through SISString.TryDec, while item numbers are stored as given.
            if (name.StartsWith("BARCODE") || name.StartsWith("GID") || name.StartsWith("SFL"))
            {
                item.ItemNo = value;
            }
            else if (name.StartsWith("R") || name.StartsWith("GQT"))
            {
                item.Qty = SISString.TryDec(value);
            }
            else if (name.StartsWith("GAM") || name.StartsWith("SAM"))
            {
                item.Amount = SISString.TryDec(value);
            }
        }

        /// <summary>
        /// 检查指定商品是否参与了本促销活动
        /// </summary>
        /// <param name="item"></param>
        public bool Exists(t_rm_saleflow item)
        {
            // Each membership check also builds Description, but only the first time, because
            // LoadDescription returns at once when Description already has text.
            LoadDescription();
            // Only the incoming item number is uppercased. OutItems, InItems, ItemNo, ClsNo and
            // BrandNo are compared as stored, so they must hold uppercase codes to match.
            string itemNo = item.item_no.ToUpper();
            // Exclusion wins: an item listed in OutItems is rejected even if InItems also lists
            // it. A non-empty InItems then admits only the items it lists, while an empty one
            // imposes no restriction.
            if (OutItems.Count > 0 && OutItems.Contains(itemNo))
            {
                return false;
            }
            if (InItems.Count > 0 && !InItems.Contains(itemNo))
            {
                return false;
            }
            bool exists = false;
            // Only the most specific target that is set is used, so when ItemNo is set, ClsNo and
            // BrandNo are ignored. ClsNo and BrandNo match by prefix: ClsNo 01 matches class 0102
            // but not 1001. With none of the three set, every item that passed the lists
            // qualifies.
            if (!string.IsNullOrEmpty(ItemNo))
            {
                if (ItemNo == itemNo)
                {
                    exists = true;
                }
            }
            else if (!string.IsNullOrEmpty(ClsNo))
            {
                itemNo = item.item_clsno.ToUpper();
                if (itemNo.StartsWith(ClsNo))
                {
                    exists = true;
                }
            }
            else if (!string.IsNullOrEmpty(BrandNo))
            {
                itemNo = item.item_brand.ToUpper();
                if (itemNo.StartsWith(BrandNo))
                {
                    exists = true;
                }
            }
            else
            {
                exists = true;
            }
            return exists;
        }

        /// <summary>
        /// 加载描述信息
        /// </summary>
        public void LoadDescription()
        {
            // Once Description holds text, later changes to the conditions or gifts do not show in
            // it unless Description is cleared first. A description that comes out empty is
            // rebuilt on every call.
            if (!string.IsNullOrEmpty(Description))
            {
                return;
            }
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(ItemNo))
            {
                sb.AppendFormat("单品[{0}]", ItemNo);
            }
            else if (!string.IsNullOrEmpty(ClsNo))
            {
                sb.AppendFormat("类别[{0}]", ClsNo);
            }
            else if (!string.IsNullOrEmpty(BrandNo))
            {
                sb.AppendFormat("品牌[{0}]", BrandNo);
            }
            // Each clause is added only when its value is positive, and amounts print with two
            // decimals. Clauses from AmtB on begin with a full-width comma, so AmtB 10 adds
            // ，赠送10.00元.
            if (AmtC > 0)
            {
                sb.AppendFormat("买满{0:F2}元", AmtC);
            }
            if (QtyC > 0)
            {
                if (Accumulative)
                {
                    sb.AppendFormat("累计买满数量{0:F2}", QtyC);
                }
                else
                {
                    sb.AppendFormat("买满数量{0:F2}", QtyC);
                }
            }
            if (AmtB > 0)
            {
                sb.AppendFormat("，赠送{0:F2}元", AmtB);
            }
            if (AmtM > 0)
            {
                sb.AppendFormat("，立减{0:F2}元", AmtM);
            }
            if (AmtP > 0)
            {
                sb.AppendFormat("，加{0:F2}元", AmtP);
            }
            if (AmtT > 0)
            {
                sb.AppendFormat("，合计金额{0:F2}元", AmtT);
            }
            if (LimitQty > 0)
            {
                if (LimitForMember)
                {
                    sb.AppendFormat("，每会员限量{0:F2}", LimitQty);
                }
                else
                {
                    sb.AppendFormat("，限量{0:F2}", LimitQty);
                }
            }
            // The wording of LimitTime depends on the parent promotion. A Master whose RuleNo is
            // PT makes it a per-order limit, and this is checked before LimitForMember. Without a
            // Master, it falls through to the member or plain wording. The count prints with no
            // decimals.
            if (LimitTime > 0)
            {
                if (Master != null && Master.RuleNo == "PT")
                {
                    sb.AppendFormat("，每单限量{0:F0}", LimitTime);
                }
                else if (LimitForMember)
                {
                    sb.AppendFormat("，每会员限次{0:F0}", LimitTime);
                }
                else
                {
                    sb.AppendFormat("，限次{0:F0}", LimitTime);
                }
            }
            if (EvenNumOnSale)
            {
                sb.Append("，偶数特价");
            }
            if (!string.IsNullOrEmpty(BeginTime))
            {
                sb.AppendFormat("，促销时段{0}-{1}", BeginTime, EndTime);
            }
            // Discount is held as a fraction and shown in tenths by multiplying by 10, so 0.85
            // prints as 8.5折.
            if (Discount > -1)
            {
                sb.AppendFormat("，享受促销折扣{0:F1}折", Discount * 10);
            }
            if (PriceOnSale > -1)
            {
                sb.AppendFormat("，享受促销特价{0:F2}", PriceOnSale);
            }
            // Gifts are listed one per line in list order. Type 1 shows a voucher count and face
            // value. Any type other than 0 or 1 is shown as stored value: ItemNo "0" means Amount
            // is a fixed sum, and any other ItemNo means Amount is a ratio.
            if (Gifts.Count > 0)
            {
                sb.Append("，赠送：");
                foreach (PromotionItem item in Gifts)
                {
                    if (item.ItemType == 0)
                    {
                        sb.AppendFormat("\r\n<商品[{0}]，数量{1:F2}>", item.ItemNo, item.Qty);
                    }
                    else if (item.ItemType == 1)
                    {
                        sb.AppendFormat("\r\n<礼券，数量{0:F0}，面额{1:F2}>", item.Qty, item.Amount);
                    }
                    else
                    {
                        if (item.ItemNo == "0")
                        {
                            sb.AppendFormat("\r\n<储值，金额{0:F2}>", item.Amount);
                        }
                        else
                        {
                            sb.AppendFormat("\r\n<储值，按{0:F2}比率>", item.Amount);
                        }
                    }
                }
            }
            Description = sb.ToString();
        }
    }

    /// <summary>
    /// 促销活动，一条规则可能有多个活动，只能取一个
    /// </summary>
    public class PromotionGroup
    {
        /// <summary>
        /// 活动组ID
        /// </summary>
        public int GroupId { get; set; }

        /// <summary>
        /// 促销活动各明细条目
        /// </summary>
        public List<PromotionDetail> Details { get; set; }

        public PromotionGroup()
        {
            Details = new List<PromotionDetail>();
        }

        /// <summary>
        /// 检查指定商品是否参与了本组促销活动
        /// </summary>
        /// <param name="item"></param>
        public bool Exists(t_rm_saleflow item)
        {
            // List.Exists stops at the first matching detail, so only the details checked up to
            // that point get their descriptions built. A group with no details matches nothing.
            return Details.Exists(d => d.Exists(item));
        }
    }

    /// <summary>
    /// 促销商品
    /// </summary>
    public class PromotionItem
    {
        /// <summary>
        /// 与明细表关联ID
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 商品货号
        /// </summary>
        public string ItemNo { get; set; }

        /// <summary>
        /// 0=商品，1=礼券，2=卡值
        /// </summary>
        public int ItemType { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal Qty { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public decimal Amount { get; set; }
    }
}
