/*
 * The branch service's configuration. The database connection string comes from the program's
 * config file (connectionStrings "BranchDb"); every property marked with SettingKey is an
 * appSettings entry of that file, read by Load (and by the constructor, over the defaults) and
 * written back by Save. The lock (dongle) data comes from the licence service, and the
 * cloud-member settings from t_sys_system.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using EVMETOR.Core.Data;
using JALVINO.SH.Service.DTO;
using JALVINO.SH.Service.Infrastructure;
using JALVINO.SH.Service.License;

namespace JALVINO.SH.Service
{
    public class BranchConfig
    {
        public const string ConnectionStringName = "BranchDb";

        public BranchConfig()
        {
            DownloadInterval = 5;
            UploadInterval = 5;
            UploadSaleInterval = 60;
            UploadPosPayInInterval = 30;
            FlushJournalLogDaysBefore = 30;
            CheckUpdateDelay = 600;
            EnableHeartbeating = true;
            HeartbeatingInterval = 3;
            DaysumUploadBatchSize = 500;
            // A new config starts from the file, so a save keeps the settings it isn't given.
            Load(false);
        }

        /// <summary>数据库连接串</summary>
        public string DbConnectionString { get; set; }

        /// <summary>调试模式(appSettings IsDebugMode)</summary>
        public bool IsDebugMode { get; set; }

        [SettingKey("branch_no", IsInitialSetting = true)]
        public string BranchNo { get; set; }

        /// <summary>门店已完成初始化</summary>
        [SettingKey("system_initilized", IsInitialSetting = true, Hidden = true)]
        public bool SystemInitilized { get; set; }

        /// <summary>总部Web服务地址, 如 http://host:port</summary>
        [SettingKey("server_address")]
        public string ServerAddress { get; set; }

        /// <summary>总部Socket服务地址, host:port</summary>
        [SettingKey("socket_address", IsInitialSetting = true)]
        public string SocketAddress { get; set; }

        /// <summary>下载间隔(分钟)</summary>
        [SettingKey("download_interval")]
        public int DownloadInterval { get; set; }

        /// <summary>上传间隔(分钟)</summary>
        [SettingKey("upload_interval")]
        public int UploadInterval { get; set; }

        [SettingKey("upload_sale_interval")]
        public int UploadSaleInterval { get; set; }

        [SettingKey("upload_pospayin_interval")]
        public int UploadPosPayInInterval { get; set; }

        /// <summary>传输日志保留天数</summary>
        [SettingKey("flush_journal_days_before")]
        public int FlushJournalLogDaysBefore { get; set; }

        /// <summary>检测更新的最大随机延时(秒)</summary>
        [SettingKey("check_update_delay")]
        public int CheckUpdateDelay { get; set; }

        [SettingKey("enable_heartbeating")]
        public bool EnableHeartbeating { get; set; }

        /// <summary>心跳间隔(分钟)</summary>
        [SettingKey("heartbeating_interval")]
        public int HeartbeatingInterval { get; set; }

        [SettingKey("daysum_upload_batch_size")]
        public int DaysumUploadBatchSize { get; set; }

        /// <summary>灰度更新: 一键更新</summary>
        [SettingKey("one_key_update", Hidden = true)]
        public string oneKeyUpdate { get; set; }

        /// <summary>云API免加密锁标志(总部参数 yunapi_no_lock)</summary>
        public string YunApiLockFlag { get; set; }

        private LockInfo _lockData;

        /// <summary>加密锁信息(许可服务), 取不到时为null</summary>
        public LockInfo LockData
        {
            get
            {
                if (_lockData == null)
                {
                    try
                    {
                        var grant = new JalviNoLicense().QueryLicenseInfo();
                        if (grant != null)
                            _lockData = new LockInfo { KeyId = grant.KeyId, SerialNo = grant.SerialNo };
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("读取加密锁信息失败：", ex);
                    }
                }
                return _lockData;
            }
        }

        public static string GetDatabaseConnectionString()
        {
            var setting = OpenConfigFile().ConnectionStrings.ConnectionStrings[ConnectionStringName];
            return setting == null ? string.Empty : setting.ConnectionString;
        }

        /// <summary>The file this program's settings live in (JALVINO.SH.Service.exe.config), read afresh.</summary>
        private static Configuration OpenConfigFile()
        {
            return ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile },
                ConfigurationUserLevel.None);
        }

        private static PropertyInfo[] SettingProperties
        {
            get
            {
                return typeof(BranchConfig).GetProperties()
                    .Where(p => p.IsDefined(typeof(SettingKeyAttribute), false)).ToArray();
            }
        }

        /// <summary>从配置文件读取设置</summary>
        /// <param name="initialSettingsOnly">只读初始化设置(门店号、总部地址)</param>
        public void Load(bool initialSettingsOnly)
        {
            var settings = OpenConfigFile().AppSettings.Settings;
            foreach (var p in SettingProperties)
            {
                var attr = p.GetCustomAttribute<SettingKeyAttribute>(false);
                if (initialSettingsOnly && !attr.IsInitialSetting) continue;
                var value = settings[attr.Key] == null ? null : settings[attr.Key].Value;
                if (value == null) continue;
                try
                {
                    p.SetValue(this, Convert.ChangeType(value, p.PropertyType), null);
                }
                catch (Exception ex)
                {
                    Logger.Error(string.Format("设置{0}的值{1}无效。", attr.Key, value), ex);
                }
            }
        }

        /// <summary>把设置写回配置文件。初始化设置(门店号、已初始化、Socket地址)不由此写入，未赋值的文字设置保留原值。</summary>
        public bool Save()
        {
            try
            {
                var config = OpenConfigFile();
                var settings = config.AppSettings.Settings;
                foreach (var p in SettingProperties)
                {
                    var attr = p.GetCustomAttribute<SettingKeyAttribute>(false);
                    var value = p.GetValue(this, null);
                    if (attr.IsInitialSetting || value == null) continue;
                    if (settings[attr.Key] == null)
                        settings.Add(attr.Key, value.ToString());
                    else
                        settings[attr.Key].Value = value.ToString();
                }
                config.Save(ConfigurationSaveMode.Modified);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("保存门店设置失败：", ex);
                return false;
            }
        }

        private YunMemberConfigDTO _yunMemberConfig;

        /// <summary>云会员对接设置(t_sys_system), 没有对接地址时为null</summary>
        public YunMemberConfigDTO GetYunMemberConfig(bool refresh)
        {
            if (_yunMemberConfig != null && !refresh) return _yunMemberConfig;
            var helper = EVMETOREngine.Instance.Container.Get<IDatabaseHelper>();
            Func<string, string> read = id => helper.ExecuteQueryAsSingle(
                "SELECT sys_var_value FROM t_sys_system WHERE sys_var_id = @id", System.Data.CommandType.Text,
                new System.Data.SqlClient.SqlParameter("@id", id)).TryStr().Trim();
            var url = read("vipurl");
            _yunMemberConfig = string.IsNullOrEmpty(url) ? null : new YunMemberConfigDTO
            {
                OnlineUrl = url,
                MerchantId = read("vip_merchant_id"),
                MerchantKey = read("vip_merchant_key"),
                SecretOffset = read("vip_secret_offset")
            };
            return _yunMemberConfig;
        }
    }

    /// <summary>加密锁信息</summary>
    public class LockInfo
    {
        public string KeyId { get; set; }
        public string SerialNo { get; set; }
        public string HqKeyId { get; set; }
        public string HqSerialNo { get; set; }
    }
}
