/*
 * Holds one popular-item entry with a memo, an item number and an optional sort number. Clone
 * returns a shallow copy.
 */
using System;

namespace PubConsole
{
    /// <summary>
    /// 商品信息
    /// </summary>
    public class t_rm_item_hot : BaseEntity, ICloneable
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

        /// <summary>
        /// 排序编号
        /// </summary>
        public Nullable<int> order_no
        {
            // order_no is nullable, so an entry may have no position at all. Code that sorts by it
            // has to handle that case.
            get;
            set;
        }

        #region ICloneable 成员

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion
    }
}
