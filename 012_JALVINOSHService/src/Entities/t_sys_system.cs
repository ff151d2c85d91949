/*
 * Maps one row of the system parameter table. SocketHost queries that table by sys_var_id and
 * reads the string in sys_var_value, for example socket_reconnect_interval.
 */
namespace JALVINO.SH.Service.Entities
{
    /// <summary>
    /// 系统参数配置表
    /// </summary>
    public class t_sys_system
    {
        public string is_changed { get; set; }
        public string sys_ver_flag { get; set; }
        public string sys_inited { get; set; }
        public string memo { get; set; }
        public string vch_file { get; set; }
        public string sys_var_id { get; set; }
        public string sys_var_name { get; set; }
        public string sys_var_value { get; set; }
        public string sys_var_desc { get; set; }
    }
}
