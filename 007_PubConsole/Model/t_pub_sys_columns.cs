using System;

namespace PubConsole
{
    /// <summary>
    /// 用户表格列设置 (t_pub_sys_columns), 主键 frm_id, table_id, oper_id
    /// </summary>
    [Serializable]
    public class t_pub_sys_columns : BaseEntity
    {
        public string frm_id { get; set; }
        public int table_id { get; set; }
        public string oper_id { get; set; }
        public string frm_name { get; set; }
        public DateTime? oper_date { get; set; }
        public int? page_size { get; set; }
        public int? def_page_size { get; set; }
        public string col_id { get; set; }
        public string col_order { get; set; }
        public string col_name { get; set; }
        public string col_flag { get; set; }
        public string col_format { get; set; }
        public string col_defname { get; set; }
        public string col_width { get; set; }
        public string col_defwidth { get; set; }
        public string col_visible { get; set; }
        public string col_defvisible { get; set; }
        public string col_print { get; set; }
    }
}
