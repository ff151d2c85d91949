/*
 * Holds one item-brand record as a serializable BaseEntity subclass whose properties read and
 * write private fields without checks. item_flag and trans_flag start as "0", display_flag as "1",
 * and the other strings start null. IsNew starts false, and Clone makes a shallow copy.
 */
using System;

namespace PubConsole
{
    /// <summary>
    ///Model
    /// </summary>
    [Serializable]
    public class t_bd_item_brand:BaseEntity,ICloneable
    {        
           
        #region Model
        private string _item_brandno;
        private string _item_brandname;
        private string _item_flag="0";
        private string _brand_parent;
        private string _display_flag="1";
        /// <summary>
        /// return_rate is nullable and starts at 0, while comp_rate is a plain decimal that starts
        /// at 1. A new brand therefore reads 0 and 1 unless they are set.
        /// </summary>
        private decimal? _return_rate=0M;
        private decimal _comp_rate=1M;
        private string _trans_flag="0";
           
        public string item_brandno
        {
            set{ _item_brandno=value;}
            get{return _item_brandno;}
        }
        public string item_brandname
        {
            set{ _item_brandname=value;}
            get{return _item_brandname;}
        }
        public string item_flag
        {
            set{ _item_flag=value;}
            get{return _item_flag;}
        }
        public string brand_parent
        {
            set{ _brand_parent=value;}
            get{return _brand_parent;}
        }
        public string display_flag
        {
            set{ _display_flag=value;}
            get{return _display_flag;}
        }
        public decimal? return_rate
        {
            set{ _return_rate=value;}
            get{return _return_rate;}
        }
        public decimal comp_rate
        {
            set{ _comp_rate=value;}
            get{return _comp_rate;}
        }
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
            // Because only strings and value types are declared here, the clone's own fields can
            // be changed without affecting the source.
            return this.MemberwiseClone();
        }

        #endregion
    }
}
