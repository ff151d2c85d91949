/*
 * A setting key attribute that can be put once on a property and is not passed on to overriding
 * properties. Besides the key it carries two flags: one for initial settings and one for keeping
 * the setting off the settings screen.
 */
using System;

namespace JALVINO.SH.Service.Infrastructure {
    /// <summary>设置定义属性</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class SettingKeyAttribute : Attribute {
        /// <summary>创建SettingKeyAttribute实例</summary>
        public SettingKeyAttribute(string name) {
            // Only Key comes from the constructor. IsInitialSetting and Hidden stay false unless
            // they are set as named arguments.
            this.Key = name;
        }

        /// <summary>是否初始化设置属性，true为初始化，false不是</summary>
        public bool IsInitialSetting { get; set; }

        /// <summary>设置键</summary>
        public string Key { get; set; }

        /// <summary>是否隐藏（避免出现在设置界面上）</summary>
        public bool Hidden { get; set; }
    }
}
