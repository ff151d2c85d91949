/*
 * Pairs one plan number with one branch number. Clone's shallow copy is complete here because both
 * fields are strings.
 */
using System;

namespace PubConsole
{
    public class t_pub_plan_branch : BaseEntity, ICloneable
    {
        public string plan_no { get; set; }
        public string branch_no { get; set; }
        #region ICloneable 成员

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion
    }
}
