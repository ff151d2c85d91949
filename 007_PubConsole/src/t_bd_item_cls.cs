/*
 * Holds one item-class record with the same shape and defaults as the brand entity: item_flag and
 * trans_flag start as "0", display_flag as "1", return_rate as 0 and comp_rate as 1. Properties
 * store values unchanged, IsNew starts false, and Clone copies shallowly. The extra type_id
 * auto-property starts null.
 */
using System;

namespace PubConsole
{
    /// <summary>
    ///Model
    /// </summary>
    [Serializable]
    public class t_bd_item_cls:BaseEntity,ICloneable
    {
           
        #region Model
        private string _item_clsno;
        private string _item_clsname;
        private string _item_flag="0";
        /// <summary>
        /// Starts null. Nothing here checks that it names an existing class or that it differs from
        /// item_clsno.
        /// </summary>
        private string _cls_parent;
        private string _display_flag="1";
        /// <summary>
        /// return_rate can be set back to null. comp_rate is non-nullable, so it always holds a
        /// number and reads 1 until changed.
        /// </summary>
        private decimal? _return_rate=0M;
        private decimal _comp_rate=1M;
        private string _trans_flag="0";
           
        /// <summary>
        /// 编码
        /// </summary>
        public string item_clsno
        {
            set{ _item_clsno=value;}
            get{return _item_clsno;}
        }
        /// <summary>
        /// 名称
        /// </summary>
        public string item_clsname
        {
            set{ _item_clsname=value;}
            get{return _item_clsname;}
        }
        /// <summary>
        /// 类别结构
        /// </summary>
        public string item_flag
        {
            set{ _item_flag=value;}
            get{return _item_flag;}
        }
        /// <summary>
        /// 上级部门
        /// </summary>
        public string cls_parent
        {
            set{ _cls_parent=value;}
            get{return _cls_parent;}
        }
        /// <summary>
        /// 显示方式
        /// </summary>
        public string display_flag
        {
            set{ _display_flag=value;}
            get{return _display_flag;}
        }
        /// <summary>
        /// 核算差异率
        /// </summary>
        public decimal? return_rate
        {
            set{ _return_rate=value;}
            get{return _return_rate;}
        }
        /// <summary>
        /// 业绩计算系数
        /// </summary>
        public decimal comp_rate
        {
            set{ _comp_rate=value;}
            get{return _comp_rate;}
        }
        /// <summary>
        /// 转单标记
        /// </summary>
        public string trans_flag
        {
            set{ _trans_flag=value;}
            get{return _trans_flag;}
        }
        #endregion Model
        private bool _isNew;

        /// <summary>
        /// 是否新增
        /// </summary>
        public bool IsNew
        {
            get
            {
                return _isNew;
            }
            set
            {
                _isNew = value;
            }
        }

        #region ICloneable 成员

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // MemberwiseClone also copies type_id's hidden backing field and IsNew, so a clone
            // matches the source in every field.
            return this.MemberwiseClone();
        }

        #endregion

        #region 自定义字段
        /// <summary>
        /// 进货价核算方式
        /// </summary>
        public string type_id { get; set; }
        #endregion
    }
}
