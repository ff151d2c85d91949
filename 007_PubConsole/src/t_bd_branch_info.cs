/*
 * Holds one branch record as a serializable entity derived from BaseEntity, plus a plain
 * serializable class with a few branch identity auto-properties. Each property of the record reads
 * and writes its own private field with no checks. Many flag fields start with string codes such
 * as "0" or "1", so a new instance already carries those defaults. IsNew is kept beside the model
 * fields, and Clone returns a shallow member-by-member copy of the whole object.
 */
using System;

namespace PubConsole
{
    /// <summary>
    /// Model:t_bd_branch_info
    /// </summary>
    /// <summary>
    /// 机构表
    /// </summary>
    [Serializable]
    public class t_bd_branch_info:BaseEntity,ICloneable
    {
           
       
        #region Model
        private string _branch_no;
        private string _branch_name;
        /// <summary>
        /// The initializers give a new record its defaults. display_flag, trade_type and com_grant
        /// start as "1". account, com_init, indep_bal, vip_type, acc_flag, query_local_flag,
        /// operator_flag, zbtg_flag, version_flag and query_self start as "0". The other string
        /// fields start null.
        /// </summary>
        private string _display_flag="1";
        private string _property;
        private string _branch_man;
        private string _address;
        private string _zip;
        private string _branch_email;
        private string _branch_tel;
        private string _branch_fax;
        private decimal? _area;
        private string _trade_type="1";
        private string _com_grant="1";
        private string _account="0";
        private string _com_init="0";
        private DateTime? _init_date;
        private string _indep_bal="0";
        private string _dc_no;
        private DateTime? _com_date_up;
        private DateTime? _com_date_down;
        private string _com_oper_up;
        private string _com_oper_down;
        private decimal? _pi_limited;
        /// <summary>
        /// dec_rate is nullable but starts at 0, so a new record reads 0 rather than null, and it
        /// becomes null only if a caller assigns null. The other decimal? and DateTime? fields
        /// start null.
        /// </summary>
        private decimal? _dec_rate=0M;
        private decimal? _price_ratio;
        private string _price_option;
        private string _vip_flag;
        private decimal? _vip_quota;
        private string _vip_type="0";
        private string _acc_flag="0";
        private string _query_local_flag="0";
        private string _operator_flag="0";
        private string _branch_clsno;
        private string _zbtg_flag="0";
        private string _version_flag="0";
        private string _num_oper;
        private string _query_self="0";
           
        /// <summary>
        /// 机构编码
        /// </summary>
        public string branch_no
        {
            // Setters store the value as given, with no trimming, case change or length check.
            set{ _branch_no=value;}
            get{return _branch_no;}
        }
        /// <summary>
        /// 机构名称
        /// </summary>
        public string branch_name
        {
            set{ _branch_name=value;}
            get{return _branch_name;}
        }
        /// <summary>
        /// 机构定义属性
        /// </summary>
        public string property
        {
            set{ _property=value;}
            get{return _property;}
        }
        /// <summary>
        /// 负责人
        /// </summary>
        public string branch_man
        {
            set{ _branch_man=value;}
            get{return _branch_man;}
        }
        /// <summary>
        /// 地址
        /// </summary>
        public string address
        {
            set{ _address=value;}
            get{return _address;}
        }
        /// <summary>
        /// 邮编
        /// </summary>
        public string zip
        {
            set{ _zip=value;}
            get{return _zip;}
        }
        /// <summary>
        /// 电子邮件
        /// </summary>
        public string branch_email
        {
            set{ _branch_email=value;}
            get{return _branch_email;}
        }
        /// <summary>
        /// 电话
        /// </summary>
        public string branch_tel
        {
            set{ _branch_tel=value;}
            get{return _branch_tel;}
        }
        /// <summary>
        /// 传真
        /// </summary>
        public string branch_fax
        {
            set{ _branch_fax=value;}
            get{return _branch_fax;}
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
        /// 面积
        /// </summary>
        public decimal? area
        {
            set{ _area=value;}
            get{return _area;}
        }
        /// <summary>
        /// 经营方式
        /// </summary>
        public string trade_type
        {
            set{ _trade_type=value;}
            get{return _trade_type;}
        }
        /// <summary>
        /// 独立结算:总部自由增加可填写1,分店增加时为默认值
        /// </summary>
        public string com_grant
        {
            set{ _com_grant=value;}
            get{return _com_grant;}
        }
        /// <summary>
        /// 账目控制
        /// </summary>
        public string account
        {
            set{ _account=value;}
            get{return _account;}
        }
        /// <summary>
        /// 只做机构往来
        /// </summary>
        public string com_init
        {
            set{ _com_init=value;}
            get{return _com_init;}
        }
        /// <summary>
        /// 成立日期
        /// </summary>
        public DateTime? init_date
        {
            set{ _init_date=value;}
            get{return _init_date;}
        }
        /// <summary>
        /// 独立核算
        /// </summary>
        public string indep_bal
        {
            set{ _indep_bal=value;}
            get{return _indep_bal;}
        }
        /// <summary>
        /// 对应物流公司
        /// </summary>
        public string dc_no
        {
            set{ _dc_no=value;}
            get{return _dc_no;}
        }
        /// <summary>
        /// 统计上限
        /// </summary>
        public DateTime? com_date_up
        {
            set{ _com_date_up=value;}
            get{return _com_date_up;}
        }
        /// <summary>
        /// 统计时限
        /// </summary>
        public DateTime? com_date_down
        {
            set{ _com_date_down=value;}
            get{return _com_date_down;}
        }
        /// <summary>
        /// 录入人
        /// </summary>
        public string com_oper_up
        {
            set{ _com_oper_up=value;}
            get{return _com_oper_up;}
        }
        /// <summary>
        /// 审核人
        /// </summary>
        public string com_oper_down
        {
            set{ _com_oper_down=value;}
            get{return _com_oper_down;}
        }
        /// <summary>
        /// 单笔最高限额
        /// </summary>
        public decimal? pi_limited
        {
            set{ _pi_limited=value;}
            get{return _pi_limited;}
        }
        /// <summary>
        /// 允许差异
        /// </summary>
        public decimal? dec_rate
        {
            set{ _dec_rate=value;}
            get{return _dec_rate;}
        }
        /// <summary>
        /// 商品价格浮动率
        /// </summary>
        public decimal? price_ratio
        {
            set{ _price_ratio=value;}
            get{return _price_ratio;}
        }
        /// <summary>
        /// 商品价格体系
        /// </summary>
        public string price_option
        {
            set{ _price_option=value;}
            get{return _price_option;}
        }
        /// <summary>
        /// 会员体制
        /// </summary>
        public string vip_flag
        {
            set{ _vip_flag=value;}
            get{return _vip_flag;}
        }
        /// <summary>
        /// 会员卡储值限额
        /// </summary>
        public decimal? vip_quota
        {
            set{ _vip_quota=value;}
            get{return _vip_quota;}
        }
        /// <summary>
        /// 会员卡判别方式
        /// </summary>
        public string vip_type
        {
            set{ _vip_type=value;}
            get{return _vip_type;}
        }
        public string acc_flag
        {
            set{ _acc_flag=value;}
            get{return _acc_flag;}
        }
        /// <summary>
        /// 柜台零售前台是否允许本机构销售业务查询其他机构商品流水 0-不允许 1-允许
        /// </summary>
        public string query_local_flag
        {
            // These flags are strings, so comparisons must use the string codes, such as "0" or
            // "1", not bools or numbers. The setter accepts any string, including codes outside
            // those listed.
            set{ _query_local_flag=value;}
            get{return _query_local_flag;}
        }
        /// <summary>
        /// 操作员权限标志
        /// </summary>
        public string operator_flag
        {
            set{ _operator_flag=value;}
            get{return _operator_flag;}
        }
        /// <summary>
        /// 商品类别
        /// </summary>
        public string branch_clsno
        {
            set{ _branch_clsno=value;}
            get{return _branch_clsno;}
        }
        /// <summary>
        /// 通过标志 1:已通过 0:未通过
        /// </summary>
        public string zbtg_flag
        {
            set{ _zbtg_flag=value;}
            get{return _zbtg_flag;}
        }
        /// <summary>
        /// 版本标志
        /// </summary>
        public string version_flag
        {
            set{ _version_flag=value;}
            get{return _version_flag;}
        }
        /// <summary>
        /// 日区间营业额上限值
        /// </summary>
        public string num_oper
        {
            set{ _num_oper=value;}
            get{return _num_oper;}
        }
        /// <summary>
        /// 流水单查询本人会员卡下的会员
        /// </summary>
        public string query_self
        {
            set{ _query_self=value;}
            get{return _query_self;}
        }
        #endregion Model
        /// <summary>
        /// Starts false, and nothing in this class sets it, so callers must mark a record as new
        /// themselves.
        /// </summary>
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
            // MemberwiseClone copies every field, inherited ones included, into a new object of
            // the same runtime type. All fields declared here are strings or value types, so the
            // copy can be changed without touching the source, while any reference fields from
            // BaseEntity end up shared. IsNew is copied too.
            return this.MemberwiseClone();
        }

        #endregion
    }

    /// <summary>
    /// 机构AI模版
    /// </summary>
    [Serializable]
    public class t_bd_branch_infoAI
    {
        /// <summary>
        /// 加密狗号
        /// </summary>
        public string Dongle_no { get; set; }
        /// <summary>
        /// 产品ID
        /// </summary>
        public string Product_id { get; set; }
        /// <summary>
        /// 机构编码
        /// </summary>
        public string Branch_no { get; set; }
        /// <summary>
        /// 机构名称
        /// </summary>
        public string Branch_name { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string Branch_addr { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string Branch_tel { get; set; }
 	
    }
}
