/*
 * Holds one excluded-item entry with an item number and a memo, both null until set.
 */
using System;

namespace PubConsole
{
    /// <summary>
    /// 商品信息
    /// </summary>
    public class t_rm_like_ext : BaseEntity, ICloneable
    {
        /// <summary>
        /// 说明
        /// </summary>
        public string memo
        {
            get;
            set;
        }
        /// <summary>
        /// 规则编号
        /// </summary>
        public string item_no
        {
            get;
            set;
        }

        #region ICloneable 成员

        /// <summary>
        /// Returns a field-by-field copy; both fields are strings, so the copy stands on its own.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion
    }
}
