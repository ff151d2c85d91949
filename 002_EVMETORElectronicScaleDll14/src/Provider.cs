using Mdll;
using Mdll.DAL;
using System;
using System.Collections.Generic;
using System.Data;

namespace EVMETOR.ElectronicScale.Dll14
{
    public class Provider
    {
        /// <summary>
        /// 下载商品资料
        /// </summary>
        /// <param name="balanceItem">device_supermarket_goods的记录</param>
        public static string Download(string iPAddr, DataRow[] items, DataTable balanceItem, bool _isInternalCode)
        {
            try
            {
                main mainFun = new main();
                string msg_log = "";
                if (!mainFun.SetIP(iPAddr, ref msg_log))
                {
                    return "佰伦斯LNA设置IP地址失败，请检查秤或使用秤测试工具测试正常后重新设置！";
                }

                List<goods> goodsList = new List<goods>();
                foreach (DataRow row in items)
                {
                    if ((balanceItem == null) || (balanceItem.Rows.Count <= 0) || (balanceItem.Select(String.Format(" item_no = '{0}' ", row["item_no"].ToString().Trim().Replace("'", "''"))).Length > 0))
                    {
                        goods item = new goods();
                        item.goodsid = row["row_id"].ToString().Trim();
                        item.goodsname = row["item_name"].ToString();
                        item.unit = row["unit_no"].ToString().Trim();
                        item.item_no = _isInternalCode ? row["item_subno"].ToString().Trim() : row["item_no"].ToString().Trim();
                        item.deptid = row["partno"].ToString().Trim();
                        
                        item.price = Decimal.Parse(row["sale_price"].ToString().Trim());
                        if (row["weighing"].ToString().Trim() == "2" || row["weighing"].ToString().Trim() == "计数")
                        {
                            item.price_model = 1;
                        }
                        else
                        {
                            item.price_model = 0;
                        }
                        item.label_no = 0;
                        item.barcode_type = int.Parse(row["bartype"].ToString().Trim());
                        decimal price_factor = 1.0M;
                        if (row.Table.Columns.Contains("price_factor"))
                        {
                            // 秤的商品价格没有小数点，系数需要控制
                            price_factor = decimal.Parse(row["price_factor"]?.ToString().Trim());
                            if (price_factor == 0)
                            {
                                price_factor = 1.0M;
                            }
                        }
                        if (row.Table.Columns.Contains("vip_price"))
                        {
                            item.price2 = (decimal.Parse(row["vip_price"].ToString().Trim()) / price_factor);
                        }
                        if (row.Table.Columns.Contains("backup_sale_price"))
                        {
                            item.price4 = (decimal.Parse(row["backup_sale_price"].ToString().Trim()) / price_factor);
                        }

                        goodsList.Add(item);
                    }
                }

                string msg = "";
                if (!mainFun.BeginTransferPLU(goodsList, ref msg))
                {
                    mainFun.CloseConnect();
                    return msg;
                }

                mainFun.CloseConnect();
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
