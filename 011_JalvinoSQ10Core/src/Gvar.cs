/*
 * Holds process-wide settings and session state as static properties: service addresses, app and
 * branch codes, credentials, card-reader configuration, the signed-in user, discount and grant
 * data. It also defines CardSetting, which describes a card reader. IsMagneticCard checks the
 * reader's name against the static MagneticCardGroup list. Every value is shared by the whole
 * process and has no locking.
 */
using System;
using System.Linq;

namespace Jalvino.SQ10.Core
{
    public class Gvar
    {
        /// <summary>
        /// IsMagneticCard compares names with these entries exactly, with case, so a reader name
        /// must be spelled the same way to count.
        /// </summary>
        public static string[] MagneticCardGroup = { "YLE-300系列", "SJE300系列", "SJE353HU", "LK60X系列", "YD606", "YD606新", "金诚信825H" };

        public static bool DEBUG { get; set; }

        /// <summary>
        /// Points to AppConfig.ini in the folder of the running executable, and is fixed when the
        /// class is first used.
        /// </summary>
        public static string IniFile = System.Windows.Forms.Application.StartupPath + @"\AppConfig.ini";

        public static string Id { get; set; }
        public static string Key { get; set; }
        public static string Secret { get; set; }
        /// <summary>
        /// 主板与RW设备交互之间的密钥
        /// </summary>
        public static string CardRWSecret { get; set; }

        public static string OffsetIV { get; set; }

        // 云VIP接口路径
        public static string CloudVipUrl { get; set; }
        // 下一代接口路径
        public static string Url { get; set; }
        public static string AppCode { get; set; }
        public static string BranchCode { get; set; }
        /// <summary>
        /// 排队机
        /// </summary>
        public static CardSetting ICCardConf { get; set; }

        /// <summary>
        /// 当前登录用户的Id
        /// </summary>
        public static string LoginUserId { get; set; }

        /// <summary>
        /// 当前登录用户的姓名
        /// </summary>
        public static string LoginUserName { get; set; }

        /// <summary>
        /// 排队机读卡器
        /// </summary>
        public static CardSetting MagneticCard { get; set; }

        /// <summary>
        /// 开启集团授权
        /// </summary>
        public static bool IsOpenBranchGrant { get; set; }

        /// <summary>
        /// 折扣
        /// </summary>
        public static decimal SaveDiscount { get; set; }

        /// <summary>
        /// 管理权限
        /// </summary>
        public static string BranchGrantList { get; set; }

        /// <summary>
        /// 访问秘钥
        /// </summary>
        public static string accessToken { get; set; }

        /// <summary>
        /// 功能授权
        /// </summary>
        public static string menu_grant { get; set; }
    }

    /// <summary>
    /// The settings of one card reader, with its name, port, type and default password.
    /// </summary>
    public class CardSetting
    {
        public string name { get; set; }
        public string portname { get; set; }
        public string port { get; set; }
        public string type { get; set; }
        public string defaultpassword { get; set; }
        /// <summary>
        /// 打印当前选项
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Gives name and type joined by an underscore, for example "A_B" when name is "A" and
            // type is "B".
            return string.Format(name + "_" + type);
        }

        /// <summary>
        /// True only when name appears in Gvar.MagneticCardGroup. A null name gives false.
        /// </summary>
        public bool IsMagneticCard { get { return Gvar.MagneticCardGroup.Contains(name); } }
    }
}
