/*
 * Carries a paged query's SQL, parameters and one page of results, and turns that page into a grid
 * response. ToDataGridModel needs SelectSql and derives a cache key from its hash, which it passes
 * to ToObjectList for the rows and, under a prefixed key, for the footer. When a summary footer is
 * requested, it looks in Subtotal for the row whose GroupField equals '合计'. It then builds a
 * one-row footer table with PageData's columns, labels it and copies each listed subtotal field.
 * Without that row, or without a footer request, only rows and total are filled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using JALVINO.SH.Service.Utils;
using EVMETOR.Core;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;

namespace JALVINO.SH.Service.DTO
{
    /// <summary>
    /// 数据分页查询模型
    /// </summary>
    [Serializable]
    public class PaginationQueryModel
    {
        /// <summary>
        /// 小计行标识
        /// </summary>
        public const string SUBTOTAL_ROW_FLAG = "IsSubtotalRow";
        /// <summary>
        /// 查询SQL
        /// </summary>
        public string SelectSql { get; set; }
        /// <summary>
        /// SQL参数
        /// </summary>
        public IList<FakeParameter> Parameters { get; set; }
        /// <summary>
        /// 分组字段
        /// </summary>
        public string GroupField { get; set; }
        /// <summary>
        /// 分组头字段
        /// </summary>
        [Obsolete("不在提供分组功能")]
        public string GroupTitleField { get; set; }
        /// <summary>
        /// 排序字段
        /// </summary>
        public string OrderByField { get; set; }
        /// <summary>
        /// 小计字段
        /// </summary>
        [Obsolete("不在提供分组功能")]
        public IList<string> SubtotalFields { get; set; }
        /// <summary>
        /// 页码
        /// </summary>
        public int PageIndex { get; set; }
        /// <summary>
        /// 分页大小
        /// </summary>
        public int PageSize { get; set; }
        /// <summary>
        /// 未分页行数
        /// </summary>
        public int TotalRowCount { get; set; }
        /// <summary>
        /// 当前页数据
        /// </summary>
        public DataTable PageData { get; set; }
        /// <summary>
        /// 小计行数据
        /// </summary>
        [Obsolete("不在提供分组功能")]
        public DataTable Subtotal { get; set; }
        /// <summary>
        /// 启用分页
        /// </summary>
        public bool EnablePagination { get; set; }

        /// <summary>
        /// 将数据转换为前端EasyUI Datagrid支持的Json数据格式
        /// </summary>
        /// <returns></returns>
        public GridResponseDTO ToDataGridModel(bool showSummaryFooter)
        {
            // The cache key comes from SelectSql, so blank or whitespace-only SQL throws before
            // any data is read.
            if (string.IsNullOrWhiteSpace(SelectSql))
            {
                throw new InvalidOperationException("SelectSql属性值不正确");
            }
            // The key depends only on the SQL text's MD5 hash, so two models with the same
            // SelectSql get the same key even when their Parameters differ.
            var cacheKey = string.Format("PaginationQuery_{0}", SelectSql.MD5Hash());
            var model = new GridResponseDTO()
            {
                success = true
            };
            if (showSummaryFooter)
            {
                // GroupField is put into a DataTable.Select filter. SingleOrDefault throws if two
                // or more '合计' rows exist, and yields null when there are none, which falls
                // through to the plain result.
                var subTotalRow = Subtotal.Select(string.Format("{0}='合计'", GroupField)).SingleOrDefault();
                if (subTotalRow != null)
                {
                    // Clone copies PageData's columns but none of its rows, so pd ends up holding
                    // only the summary row.
                    DataTable pd = PageData.Clone();
                    DataRow summaryRow = pd.NewRow();
                    // GroupTitleField must name a column of PageData, because the "合计：" label is
                    // written into it.
                    summaryRow[GroupTitleField] = "合计：";
                    // Fields absent from Subtotal are skipped and keep the new row's column
                    // default.
                    foreach (var field in SubtotalFields)
                    {
                        if (Subtotal.Columns.Contains(field))
                        {
                            if (!string.IsNullOrWhiteSpace(subTotalRow[field].ToString()))
                            {
                                // JToken.Parse turns text such as "12.5" into a numeric token.
                                // Text that is not valid JSON, such as a bare word, makes Parse
                                // throw.
                                summaryRow[field] = Newtonsoft.Json.Linq.JToken.Parse(subTotalRow[field].ToString());
                            }
                            else
                            {
                                summaryRow[field] = DBNull.Value;
                            }
                        }
                    }
                    pd.Rows.Add(summaryRow);
                    // Rows still come from the unmodified PageData; only the footer comes from pd,
                    // under a key prefixed with "Summary_".
                    model.rows = PageData.ToObjectList(cacheKey);
                    model.total = TotalRowCount;
                    var summaryCacheKey = string.Format("Summary_{0}", cacheKey);
                    model.footer = pd.ToObjectList(summaryCacheKey);
                    return model;
                }
            }
            // Reached when no footer is requested or Subtotal has no '合计' row.
            model.rows = PageData.ToObjectList(cacheKey);
            model.total = TotalRowCount;
            return model;
        }
    }
}
