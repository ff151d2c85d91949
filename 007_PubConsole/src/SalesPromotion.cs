/*
 * Holds one promotion plan and decides whether a sale line falls inside it. Exists first builds
 * the plan's summary text once through LoadDescription. It then screens the line's uppercased item
 * number against the plan-level exclude and include lists and matches the item, class and brand
 * ranges. Last, it checks the plan's groups or details and refills DetailDescripitons with their
 * text. SalesPromotionCache fills the lists after construction, and it uppercases the stored codes
 * to match the uppercased sale values compared here.
 */
namespace PubConsole
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public class SalesPromotion
    {
        public string PlanNo { get; set; }
        public string PlanName { get; set; }
        public DateTime ConfirmDate { get; set; }
        public string VipType { get; set; }
        public bool IsTimeLimited { get; set; }
        public string BeginTime { get; set; }
        public string EndTime { get; set; }
        public string RuleNo { get; set; }
        public string RangeFlag { get; set; }
        public string CrossFlag { get; set; }
        public bool SectDis { get; set; }
        public bool OverNoDis { get; set; }
        public string LimitType { get; set; }
        public bool DiscountOnMemberPrice { get; set; }
        public bool IsMutiplied { get; set; }
        public int MaxSelectNum { get; set; }
        public bool MemberOnly { get; set; }

        public string Description { get; set; }
        /// <summary>
        /// Rebuilt on every call to Exists, so it always holds the texts for the most recently
        /// checked sale line.
        /// </summary>
        public List<string> DetailDescripitons { get; set; }
        public List<PromotionDetail> Details { get; set; }
        public List<PromotionGroup> Groups { get; set; }

        /// <summary>
        /// Set by SalesPromotionCache.AddDetail once details are attached; GetValidPromotions
        /// ignores plans where this is false.
        /// </summary>
        public bool IsLoaded { get; set; }
        /// <summary>
        /// Plan-level item, class and brand ranges; SalesPromotionCache fills these only for rules
        /// parsed by ConvertToDetailMode2. An empty list means that dimension does not restrict the
        /// plan.
        /// </summary>
        public List<string> ItemNos { get; set; }
        public List<string> ClsNos { get; set; }
        public List<string> BrandNos { get; set; }
        /// <summary>
        /// OutItems excludes item numbers outright, and a non-empty InItems restricts the plan to
        /// exactly those item numbers.
        /// </summary>
        public List<string> OutItems { get; set; }
        public List<string> InItems { get; set; }

        /// <summary>
        /// Every list starts empty, so Exists and LoadDescription can read Count without null
        /// checks.
        /// </summary>
        public SalesPromotion()
        {
            this.Details = new List<PromotionDetail>();
            this.DetailDescripitons = new List<string>();

            this.ItemNos = new List<string>();
            this.BrandNos = new List<string>();
            this.ClsNos = new List<string>();
            this.OutItems = new List<string>();
            this.InItems = new List<string>();
            this.Groups = new List<PromotionGroup>();
        }

        /// <summary>
        /// Returns true when the sale line passes the exclude/include screen, the range test and at
        /// least one group or detail, leaving the matching texts in DetailDescripitons.
        /// </summary>
        public bool Exists(t_rm_saleflow item)
        {
            this.LoadDescription();

            // The same variable is reused: it holds the item number here, then the class and later
            // the brand before those comparisons.
            string value = item.item_no.ToUpper();
            // Exclusion is checked before anything else, so an excluded item fails even when it is
            // also in ItemNos.
            if (this.OutItems.Count > 0 && this.OutItems.Contains(value))
            {
                return false;
            }

            if (this.InItems.Count > 0 && !this.InItems.Contains(value))
            {
                return false;
            }

            var itemMatch = true;
            if (this.ItemNos.Count > 0)
            {
                // Item numbers must match exactly, while classes and brands below match by prefix,
                // e.g. class "01" matches item class "0105".
                itemMatch = this.ItemNos.Exists(t => t == value);
            }

            var clsMatch = true;
            if (this.ClsNos.Count > 0)
            {
                value = item.item_clsno.ToUpper();
                clsMatch = this.ClsNos.Exists(c => value.StartsWith(c));
            }

            var brandMatch = true;
            if (this.BrandNos.Count > 0)
            {
                value = item.item_brand.ToUpper();
                brandMatch = this.BrandNos.Exists(b => value.StartsWith(b));
            }

            // For a mixed range without cross_flag "1", a match on item, class or brand is enough.
            // Otherwise every range that is configured must match.
            if (this.RangeFlag == "M" && this.CrossFlag != "1")   //满足范围内任意条件
            {
                // The empty branch means the line passes; only a dimension that is configured can
                // supply the match.
                if ((this.ItemNos.Count > 0 && itemMatch) ||
                   (this.ClsNos.Count > 0 && clsMatch) ||
                   (this.BrandNos.Count > 0 && brandMatch))
                {
                    
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Unconfigured dimensions stay true, so a plan with only ClsNos reduces to
                // clsMatch.
                if (!itemMatch || !clsMatch || !brandMatch)
                {
                    return false;
                }
            }

            this.DetailDescripitons.Clear();
            if (this.Groups.Count > 0)
            {
                // The line must satisfy at least one group, but then every group's details are
                // listed, labelled by group position starting at 1.
                if (!this.Groups.Exists(g => g.Exists(item)))
                {
                    return false;
                }

                for (int i = 0; i < this.Groups.Count; i++)
                {
                    this.DetailDescripitons.Add(string.Format("分组{0}：", i + 1));
                    foreach (var p in this.Groups[i].Details)
                    {
                        this.DetailDescripitons.Add(string.Format(">{0}", p.Description));
                    }
                }
            }
            else
            {
                // Only matching details are listed, numbered by their position in Details, so a
                // match on the first and third gives "(1)" and "(3)".
                for (int i = 0; i < this.Details.Count; i++)
                {
                    if (this.Details[i].Exists(item))
                    {
                        this.DetailDescripitons.Add(string.Format("({0}){1}", i + 1, this.Details[i].Description));
                    }
                }
            }

            // A plan whose range matches but has no groups and no matching details, including an
            // empty Details, returns false.
            return this.DetailDescripitons.Count > 0;
        }

        /// <summary>
        /// Builds the summary once and caches it in Description; later changes to the flags are not
        /// reflected while Description is non-empty.
        /// </summary>
        private void LoadDescription()
        {
            if (!string.IsNullOrEmpty(this.Description)) { return; }

            var sb = new StringBuilder();
            sb.AppendFormat("[{0}][{1}]", this.PlanNo, this.PlanName);

            // An unrecognised RangeFlag adds no label, but the separator after it is still
            // appended.
            switch (this.RangeFlag)
            {
                case "A":
                    sb.Append("全场促销");
                    break;
                case "I":
                    sb.Append("单品促销");
                    break;
                case "C":
                    sb.Append("类别促销");
                    break;
                case "B":
                    sb.Append("品牌促销");
                    break;
                case "M":
                    sb.Append("混合促销");
                    break;
            }
            sb.Append("，");

            // MemberOnly changes the wording only for the "无" and "N" cases; any unlisted VipType
            // is shown as a member level carrying its raw value.
            switch (this.VipType)
            {
                case "无":
                    {
                        if (this.MemberOnly)
                            sb.Append("仅限会员");
                        else
                            sb.Append("所有用户");
                        break;
                    }
                case "Y":
                    sb.Append("所有会员");
                    break;
                case "N":
                    {
                        if (this.MemberOnly)
                            sb.Append("仅限会员");
                        else
                            sb.Append("所有非会员");
                        break;
                    }
                default:
                    sb.AppendFormat("会员等级[{0}]", this.VipType); break;
            }

            if (this.DiscountOnMemberPrice)
            {
                sb.Append("，会员价基础上折扣");
            }

            if (this.SectDis)
            {
                sb.Append("，N件N折");
            }

            if (this.OverNoDis)
            {
                sb.Append("，超出部分不打折");
            }

            if (this.IsMutiplied)
            {
                sb.Append("，按倍数计算");
            }

            // A plan with rule DM or MP and RangeFlag "M" gets both heading lines.
            if (this.RuleNo == "DM" ||
                this.RuleNo == "MP")
            {
                sb.Append("，以下范围任选：\r\n");
            }


            if (this.RangeFlag == "M")
            {
                if (this.CrossFlag != "1")
                    sb.Append("，满足以下任意条件：\r\n");
                else
                    sb.Append("，同时满足以下条件：\r\n");
            }
            // Each code is appended with a ">" prefix and no separator between entries.
            if (this.ItemNos.Count > 0)
            {
                foreach (string item in this.ItemNos)
                {
                    sb.AppendFormat(">单品[{0}]", item);
                }
            }
            if (this.ClsNos.Count > 0)
            {
                foreach (string cls in this.ClsNos)
                {
                    sb.AppendFormat(">类别[{0}]", cls);
                }
            }
            if (this.BrandNos.Count > 0)
            {
                foreach (string brand in this.BrandNos)
                {
                    sb.AppendFormat(">品牌[{0}]", brand);
                }
            }

            if (this.Groups.Count > 0)
            {
                sb.Append("，条件组合特价");
            }

            // Empty or "0" means no limit; an unmapped code still appends the comma, followed by
            // the empty name.
            if (!string.IsNullOrEmpty(this.LimitType) && this.LimitType != "0")
            {
                sb.AppendFormat("，{0}", this.GetLimitTypeName());
            }

            if (this.MaxSelectNum > 0)
            {
                sb.AppendFormat("，赠送最大可选项数{0}", this.MaxSelectNum);
            }

            this.Description = sb.ToString();
        }

        /// <summary>
        /// Maps limit codes "1" to "7" to their display names and returns an empty string for any
        /// other code.
        /// </summary>
        private string GetLimitTypeName()
        {
            string s = string.Empty;
            switch (this.LimitType)
            {
                case "1":
                    s = "会员限量";
                    break;
                case "2":
                    s = "每单限量";
                    break;
                case "3":
                    s = "会员每日限量";
                    break;
                case "4":
                    s = "会员每周限量";
                    break;
                case "5":
                    s = "会员每月限量";
                    break;
                case "6":
                    s = "会员每日限次";
                    break;
                case "7":
                    s = "全场限量";
                    break;
            }

            return s;
        }
    }
}
