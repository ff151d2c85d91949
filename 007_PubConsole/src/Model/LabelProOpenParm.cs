/*
 * Collects start settings for label printing as plain auto-properties with no validation:
 * application identity, database connection values, login credentials, the operator and store, and
 * flags and ids for printing, window hiding, template, store choice and the sheet.
 */
namespace PubConsole.Model
{
    /// <summary>
    /// Every member is a string except AppId, an int, so unset strings stay null and AppId starts
    /// at zero.
    /// </summary>
    public class LabelProOpenParm
    {
        /// <summary>荷兰加密锁ID</summary>  
        public string DogID { get; set; }
        /// <summary>程序ID</summary>
        public int AppId { get; set; }
        /// <summary>程序CODE</summary>
        public string AppCode { get; set; }
        /// <summary>程序名称</summary>
        public string AppName { get; set; }
        /// <summary>程序版本</summary>
        public string AppVer { get; set; }
        /// <summary>DB服务器IP</summary>
        public string dbServer { get; set; }
        /// <summary>DB服务器PORT</summary>
        public string port { get; set; }
        /// <summary>
        /// Kept as a string like the other connection values and passed along without parsing or a
        /// default.
        /// </summary>
        public string dbName { get; set; }
        /// <summary>登录ID</summary>
        public string logID { get; set; }
        /// <summary>登录密码</summary>
        public string logPWD { get; set; }
        /// <summary>登录用户ID</summary>
        public string OperId { get; set; }
        /// <summary>登录用户名称</summary>
        public string UserNum { get; set; }
        /// <summary>登录用户门店</summary>
        public string BranchNo { get; set; }
        /// <summary>直接打印标志（Y/N）</summary>
        public string print { get; set; }
        /// <summary>隐藏界面标志（Y/N）</summary>
        public string hidewindow { get; set; }
        /// <summary>标签模板ID</summary>
        public string template { get; set; }
        /// <summary>门店选择功能启动标志</summary>
        public string branchchoose { get; set; }
        /// <summary>单据类型</summary>
        public string sheettype { get; set; }
        /// <summary>单据号</summary>
        public string sheetno { get; set; }

    }
}
