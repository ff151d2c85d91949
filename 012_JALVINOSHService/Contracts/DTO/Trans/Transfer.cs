// The service's own protocol with head office: download/upload parameters and responses, the
// download and upload kinds with their flags, and the rows exchanged.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace EVMETOR.SH.Trans.Contracts.DTO.Trans
{
    /// <summary>数据分类</summary>
    public enum DataCategory
    {
        Basic,
        Gift,
        Member,
        Promotion,
        VipBasic
    }

    /// <summary>下载标记: 名称、本地表、分类和处理方式</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class DownloadFlagAttribute : Attribute
    {
        public DownloadFlagAttribute(string displayName, string tableName, DataCategory category)
        {
            DisplayName = displayName;
            TableName = tableName;
            Category = category;
        }

        public string DisplayName { get; set; }
        public string TableName { get; set; }
        public DataCategory Category { get; set; }
        /// <summary>由 {DownloadType}DownloadHandler 自行写库</summary>
        public bool IsCustomHandle { get; set; }
        /// <summary>全量下载(先清空本地表)</summary>
        public bool IsFullDownload { get; set; }
        /// <summary>同步总部删除的数据</summary>
        public bool SyncDeleteData { get; set; }
    }

    /// <summary>上传标记</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class UploadFlagAttribute : Attribute
    {
        public UploadFlagAttribute(string displayName, string tableName)
        {
            DisplayName = displayName;
            TableName = tableName;
        }

        public string DisplayName { get; set; }
        public string TableName { get; set; }
    }

    /// <summary>下载类型: 名称即 DTO.Trans 中数据类的名称, 数值在网络上传递</summary>
    public enum DownloadType
    {
        [DownloadFlag("门店信息", "t_bd_branch_info", DataCategory.Basic, IsCustomHandle = true)]
        Branch = 1,
        [DownloadFlag("商品信息", "t_bd_item_info", DataCategory.Basic, SyncDeleteData = true)]
        ItemData = 2,
        [DownloadFlag("商品库存价格", "t_bd_branch_price", DataCategory.Basic, SyncDeleteData = true)]
        StockPriceData = 3,
        [DownloadFlag("商品价格", "t_bd_item_price", DataCategory.Basic, IsCustomHandle = true)]
        ItemPrice = 4,
        [DownloadFlag("系统参数", "t_sys_system", DataCategory.Basic, IsCustomHandle = true)]
        SysParameter = 5,
        [DownloadFlag("双屏设置", "t_sys_dual", DataCategory.Basic, IsCustomHandle = true)]
        DualSetting = 6,
        [DownloadFlag("POS流水", "t_rm_posflow_ipad", DataCategory.Basic, IsCustomHandle = true)]
        PosFlow = 7,
        [DownloadFlag("WDD支付方式修复", "wxsf_order_repair_payway", DataCategory.Basic, IsCustomHandle = true)]
        WddRepairPayway = 8,
        [DownloadFlag("积分规则", "t_rm_vip_set", DataCategory.Member, IsCustomHandle = true)]
        IntegralRuleCollection = 20,
        [DownloadFlag("会员参数", "t_rm_vip_set", DataCategory.Member, IsCustomHandle = true)]
        VipSetParameter = 21,
        [DownloadFlag("会员系统参数", "t_vip_system", DataCategory.VipBasic, IsCustomHandle = true)]
        VipSysParameter = 22,
        [DownloadFlag("PLUS会员", "t_vip_plus_info", DataCategory.Member, IsCustomHandle = true)]
        PlusVip = 23,
        [DownloadFlag("PLUS会员商品", "t_vip_plus_item", DataCategory.Member, IsCustomHandle = true)]
        PlusItemData = 24,
        [DownloadFlag("会员提成方案", "t_vip_father_card_plan", DataCategory.VipBasic, IsCustomHandle = true)]
        VipDeductPlan = 25,
        [DownloadFlag("会员返利方案", "t_vip_rebate_plan", DataCategory.VipBasic, IsCustomHandle = true)]
        VipRebatePlan = 26
    }

    /// <summary>上传类型</summary>
    public enum UploadType
    {
        [UploadFlag("门店日结", "t_rm_daysum")]
        Daysum = 1,
        [UploadFlag("收银员日结", "t_rm_casher_daysum")]
        CasherDaySum = 2,
        [UploadFlag("营业员日结", "t_rm_saleman_daysum")]
        CashierDayEnd = 3,
        [UploadFlag("门店日结(逐行)", "t_rm_daysum")]
        PerRowPerRequest = 4
    }

    /// <summary>下载请求</summary>
    public class DownloadParameter
    {
        public string BranchNo { get; set; }
        public DownloadType DownloadType { get; set; }
        /// <summary>本地断点: 已下载到的时间戳</summary>
        public byte[] LastTimestamp { get; set; }
        /// <summary>本地断点: 已同步到的删除序号</summary>
        public decimal DeleteIndex { get; set; }
        /// <summary>分批下载每批行数, 0为一次下载</summary>
        public int BatchSize { get; set; }
        public int TotalRowCount { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public DownloadFlagAttribute DownloadFlag
        {
            get
            {
                var member = typeof(DownloadType).GetField(DownloadType.ToString());
                return member == null ? null : member.GetCustomAttribute<DownloadFlagAttribute>(false);
            }
        }

        public string TableName
        {
            get { return DownloadFlag == null ? null : DownloadFlag.TableName; }
        }
    }

    /// <summary>总部应答: Data 为 JSON 数据</summary>
    public class DataTransResponseDTO : IDisposable
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public JToken Data { get; set; }

        public T GetResponseData<T>()
        {
            return Data == null || Data.Type == JTokenType.Null ? default(T) : Data.ToObject<T>();
        }

        public virtual void Dispose()
        {
            Data = null;
        }
    }

    /// <summary>下载应答: 数据、被删除的数据和新的断点</summary>
    public class DownloadResponseDTO : DataTransResponseDTO
    {
        /// <summary>本次返回的行数</summary>
        public int Rows { get; set; }
        public byte[] CurrentTimestamp { get; set; }
        public decimal CurrentDeletedIndex { get; set; }
        public JToken DeletedData { get; set; }

        public T GetDeletedData<T>()
        {
            return DeletedData == null || DeletedData.Type == JTokenType.Null ? default(T) : DeletedData.ToObject<T>();
        }

        public override void Dispose()
        {
            base.Dispose();
            DeletedData = null;
        }
    }

    /// <summary>上传请求</summary>
    public class UploadParameter
    {
        public string BranchNo { get; set; }
        public UploadType UploadType { get; set; }
        public byte[] Starting { get; set; }
        public byte[] Ending { get; set; }
        public byte[] CurrentTimestamp { get; set; }
        public int RowCount { get; set; }
        public object Data { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public UploadFlagAttribute UploadFlag
        {
            get
            {
                var member = typeof(UploadType).GetField(UploadType.ToString());
                return member == null ? null : member.GetCustomAttribute<UploadFlagAttribute>(false);
            }
        }
    }

    /// <summary>上传数据核对请求</summary>
    public class UploadDataVerifyParameter
    {
        public string BranchNo { get; set; }
        public string TableName { get; set; }
        public DateTime CheckDate { get; set; }
    }

    /// <summary>增量上传的行(按time_stamp)</summary>
    public abstract class IncrementUploadData
    {
        public byte[] time_stamp { get; set; }
    }

    /// <summary>分批增量下载的数据</summary>
    public abstract class BatchIncrementData
    {
    }

    /// <summary>待上传统计</summary>
    public class DaysumSummary
    {
        public string name { get; set; }
        public byte[] time_stamp { get; set; }
        public string end { get; set; }
        public int? total { get; set; }
    }
}
