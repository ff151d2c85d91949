/*
 * Loads gift-certificate type definitions for the point of sale and turns each row into a
 * t_rm_gift_type with display text for its usage condition and purchase range. The constructor
 * picks one GConn from the current SpContext. Every query then goes to that connection's server
 * DAL when IsConnectServer is true, or to its local DAL otherwise. DataRowToGiftType can issue a
 * second query that resolves range codes into names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PubConsole
{
    public class CertificateBll_Pos
    {     
        private SpContext spCont;    
        /// <summary>
        /// Default connection, kept when none of the context's parameter objects is set.
        /// </summary>
        private GConn _gConn = new GConn();
        /// <summary>
        /// 构造器
        /// </summary>
        public CertificateBll_Pos()
        {
            spCont = SpContext.GetMcContext();
            // Parameter objects are checked in a fixed order and the first non-null one supplies
            // the connection; with both SParam and SPicParam set, SParam's SGConn wins.
            if (spCont.SParam != null)
            {
                _gConn = spCont.SParam.SGConn;
            }
            else if (spCont.SGiftParam != null)
            {
                _gConn = spCont.SGiftParam.SGConn;
            }
            else if (spCont.SPicParam != null)
            {
                _gConn = spCont.SPicParam.SGConn;
            }
            else if (spCont.SRecoParam != null)
            {
                _gConn = spCont.SRecoParam.SGConn;
            }
        }

        /// <summary>
        /// 根据券类型编码集合获取对应集合
        /// </summary>
        /// <param name="typeIds">券类型编码集合</param>
        /// <returns></returns>
        public List<t_rm_gift_type> GetGiftTypes(string[] typeIds)
        {
            List<t_rm_gift_type> ienGiftType = null;
            DataTable dtGiftType = null;

            if (_gConn.IsConnectServer)
            {
                dtGiftType = _gConn.ServerDal.GetGiftTypes(typeIds);
            }
            else
            {
                dtGiftType = _gConn.LocalDal.GetGiftTypes(typeIds);
            }
                        
            // A null or empty table yields null rather than an empty list, so callers must
            // null-check the result.
            if (dtGiftType == null || dtGiftType.Rows.Count == 0)
            {
                return ienGiftType;
            }

            return dtGiftType.Rows.Cast<DataRow>().ToList().Select(row => DataRowToGiftType(row)).ToList();           
        }

        private t_rm_gift_type DataRowToGiftType(DataRow row)
        {
            #region 变量申明
            string sFiled = string.Empty, sText = string.Empty, sTable = string.Empty;
            DataTable dtRangeName;
            int MAX_SHOWRANGENUM = 2000;
            #endregion

            t_rm_gift_type entity = new t_rm_gift_type();
            entity.gift_type_id = SISString.TryStr(row["gift_type"]);
            entity.gift_type_name = SISString.TryStr(row["gift_type_name"]);
            entity.type_flag = SISString.TryStr(row["type_flag"]);
            entity.gift_range = string.Empty;
            entity.gift_cond = string.Empty;
            entity.gift_sum = 0;
            // gift_type2 is optional in the result set; when the column is absent, gift_type keeps
            // its default.
            if (row.Table.Columns.Contains("gift_type2"))
            {
                entity.gift_type = SISString.TryStr(row["gift_type2"]);
            }

            #region 券使用限制条件判断
            // A zero gift_sum means no threshold; otherwise the text names the kind from gift_cond
            // (1 amount, 2 quantity) and appends the sum to two decimals, e.g. 100 becomes
            // [100.00].
            if (entity.gift_sum == 0)
            {
                entity.ApplyCondition = "使用条件：不限";
            }
            else
            {
                entity.ApplyCondition = "使用条件：消费买满";
                if (entity.gift_cond == "1")
                {
                    entity.ApplyCondition += "金额";
                }
                else if (entity.gift_cond == "2")
                {
                    entity.ApplyCondition += "数量";
                }

                entity.ApplyCondition += string.Format("[{0:N2}]", entity.gift_sum);
            }
            #endregion

            #region 券使用范围限制条件判断
            if (entity.gift_range.Length > 0)
            {
                // The range is a '|'-separated code list with empty segments dropped, so "01||02|"
                // gives ["01","02"].
                entity.Items = entity.gift_range.Split('|').Where(t => t.Length > 0).ToList();
            }

            if (entity.type_flag == "通用券")
            {
                entity.ConsumeRange = "购买范围：全场通用";
            }
            else if (entity.type_flag == "计次项目")
            {
                entity.ConsumeRange = "购买范围：计次项目";
            }
            else
            {
                entity.ConsumeRange = "购买范围：";
            }

            // Only category, brand and single-item types map to a lookup field, name column and
            // table; other types leave sTable empty and skip the name lookup.
            if (entity.type_flag == "品类券")
            {
                sFiled = "item_clsno";
                sText = "item_clsname";
                sTable = "t_bd_item_cls";
                entity.ConsumeRange += "类别";
            }
            else if (entity.type_flag == "品牌券")
            {
                sFiled = "item_brandno";
                sText = "item_brandname";
                sTable = "t_bd_item_brand";
                entity.ConsumeRange += "品牌";
            }
            else if (entity.type_flag == "单品券")
            {
                sFiled = "item_no";
                sText = "item_name";
                sTable = "t_bd_item_info";
                entity.ConsumeRange += "单品";
            }

            // Names are looked up only when a table was chosen and a range exists, which also
            // ensures entity.Items was filled.
            if (sTable.Length > 0 && entity.gift_range.Length > 0)
            {
                #region 从本地数据库获取数据
                dtRangeName = null;

                if (_gConn.IsConnectServer)
                {
                    dtRangeName = _gConn.ServerDal.GetTypeRangeName(sFiled, sText, sTable, entity.Items.ToArray());
                }
                else
                {
                    dtRangeName = _gConn.LocalDal.GetTypeRangeName(sFiled, sText, sTable, entity.Items.ToArray());
                }


                if (dtRangeName != null && dtRangeName.Rows.Count > 0)
                {
                    // Takes the first column of each row, skipping null and DBNull, keeps at most
                    // 2000 names and appends them '|'-joined in brackets.
                    var clslist = dtRangeName.Rows.Cast<DataRow>().Where(x => x[0] != null && x[0] != DBNull.Value).Take(MAX_SHOWRANGENUM).Select(x => x[0].ToString()).ToList<string>();
                    entity.ConsumeRange += string.Format("[{0}]", string.Join("|", clslist));
                    dtRangeName.Dispose();
                }
                #endregion
            }
            #endregion
            return entity;
        }       
    }
}
