/*
 * Holds one operator account as a mutable, serializable record. It carries identity and password
 * strings, status and type text, branch and data scope, and a set of permission flags and discount
 * limits. Defaults give a new object the status "正常", the type "用户", data scope "0", price_grant
 * "1111" and a save discount of 1. Setters store values unchecked. IsNew lets callers mark
 * records, and Clone returns a shallow copy.
 */
using System;

namespace PubConsole
{
    /// <summary>
    /// 操作员表:501:操作员表
    /// </summary>
    [Serializable]
    public class t_sys_operator : BaseEntity, ICloneable
    {
        #region  单元ID字段
        /// <summary>
        /// oper_id has the char(7) width used by the operator fields on the member record. It has
        /// no default and starts null.
        /// </summary>
        private string _oper_id;
        /// <summary>
        /// 代码: char(7)
        /// </summary>
        public string oper_id
        {
            get { return _oper_id; }
            set { _oper_id = value; }
        }
        private string _oper_name;
        /// <summary>
        /// 名称: char(10)
        /// </summary>
        public string oper_name
        {
            get { return _oper_name; }
            set { _oper_name = value; }
        }
        /// <summary>
        /// oper_pw and confirm_pw are separate strings with column widths 32 and 15. The setters
        /// store them as given, and nothing in this class compares them.
        /// </summary>
        private string _oper_pw;
        /// <summary>
        /// 密码: char(32)
        /// </summary>
        public string oper_pw
        {
            get { return _oper_pw; }
            set { _oper_pw = value; }
        }
        /// <summary>
        /// oper_status and oper_type start as the literal text "正常" and "用户", so a new object
        /// carries those exact strings rather than null or a short code.
        /// </summary>
        private string _oper_status = "正常";
        /// <summary>
        /// 是否将操作员作废: char(4)
        /// </summary>
        public string oper_status
        {
            get { return _oper_status; }
            set { _oper_status = value; }
        }
        private string _oper_type = "用户";
        /// <summary>
        /// 操作员类型: char(4)
        /// </summary>
        public string oper_type
        {
            get { return _oper_type; }
            set { _oper_type = value; }
        }
        /// <summary>
        /// last_time is nullable, so null marks an operator with no recorded password reset.
        /// </summary>
        private DateTime? _last_time;
        /// <summary>
        /// 最后一次重新设置密码的时间: datetime
        /// </summary>
        public DateTime? last_time
        {
            get { return _last_time; }
            set { _last_time = value; }
        }
        private decimal? _output_rate;
        /// <summary>
        /// 总部分店之间能差异率(已作废): money(16,2)
        /// </summary>
        public decimal? output_rate
        {
            get { return _output_rate; }
            set { _output_rate = value; }
        }
        private string _branch_no;
        /// <summary>
        /// 所属门店: char(3)
        /// </summary>
        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }
        /// <summary>
        /// data_grant defaults to "0", the first of the four codes in its summary, but any other
        /// string is also accepted.
        /// </summary>
        private string _data_grant = "0";
        /// <summary>
        /// 数据权限。0表示本门店，1表示下属门店，2表示所有门店，3表示中心型: char(1)
        /// </summary>
        public string data_grant
        {
            get { return _data_grant; }
            set { _data_grant = value; }
        }
        private string _confirm_pw;
        /// <summary>
        /// 确认密码: char(15)
        /// </summary>
        public string confirm_pw
        {
            get { return _confirm_pw; }
            set { _confirm_pw = value; }
        }
        private string _cash_grant;
        /// <summary>
        /// 现金权限的开通与关闭: char(1)
        /// </summary>
        public string cash_grant
        {
            get { return _cash_grant; }
            set { _cash_grant = value; }
        }
        /// <summary>
        /// limit_discount starts null while save_discount starts at 1, so a new operator has no
        /// discount limit set but a save discount rate of 1.
        /// </summary>
        private decimal? _limit_discount;
        /// <summary>
        /// 允许折扣比: money(16,3)
        /// </summary>
        public decimal? limit_discount
        {
            get { return _limit_discount; }
            set { _limit_discount = value; }
        }
        private decimal? _save_discount = 1;
        /// <summary>
        /// 会员储值折扣率: money(16,3)
        /// </summary>
        public decimal? save_discount
        {
            get { return _save_discount; }
            set { _save_discount = value; }
        }
        /// <summary>
        /// contral_center defaults to "0" rather than null.
        /// </summary>
        private string _contral_center = "0";
        /// <summary>
        /// 是否控制中心: char(1)
        /// </summary>
        public string contral_center
        {
            get { return _contral_center; }
            set { _contral_center = value; }
        }
        /// <summary>
        /// price_grant defaults to four '1' characters, filling its char(4) column, and is held as
        /// one string rather than four fields.
        /// </summary>
        private string _price_grant = "1111";
        /// <summary>
        /// 是否允许更改售价: char(4)
        /// </summary>
        public string price_grant
        {
            get { return _price_grant; }
            set { _price_grant = value; }
        }
        private string _group_id;
        /// <summary>
        /// 所属组权限: char(7)
        /// </summary>
        public string group_id
        {
            get { return _group_id; }
            set { _group_id = value; }
        }
        /// <summary>
        /// oper_flag has the same summary as group_id but is a char(1) string rather than char(7),
        /// so the two fields hold different values.
        /// </summary>
        private string _oper_flag;
        /// <summary>
        /// 所属组权限: char(1)
        /// </summary>
        public string oper_flag
        {
            get { return _oper_flag; }
            set { _oper_flag = value; }
        }
        private string _charge;
        /// <summary>
        /// 收银或是销售标志: char(1)
        /// </summary>
        public string charge
        {
            get { return _charge; }
            set { _charge = value; }
        }
        private string _area_manager;
        /// <summary>
        /// 区域经理: char(1)
        /// </summary>
        public string area_manager
        {
            get { return _area_manager; }
            set { _area_manager = value; }
        }
        /// <summary>
        /// grant_type has no default, so a new operator holds null here rather than either code
        /// from its summary.
        /// </summary>
        private string _grant_type;
        /// <summary>
        /// 授权类型，0为事前授权，1为事后授权: char(1)
        /// </summary>
        public string grant_type
        {
            get { return _grant_type; }
            set { _grant_type = value; }
        }
        #endregion
      


        /// <summary>
        /// IsNew lies outside the column region. It starts false and is changed only by callers.
        /// </summary>
        private bool _isNew = false;

        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

      
        public object Clone()
        {
            // MemberwiseClone copies each field. The fields declared here are strings and value
            // types, so editing the copy leaves the original as it was. Fields inherited from
            // BaseEntity are copied the same shallow way.
            return this.MemberwiseClone();
        }
    }
}
