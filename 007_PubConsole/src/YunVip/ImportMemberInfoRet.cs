using System.Collections.Generic;

namespace PubConsole.YunVip
{
    /// <summary>
    /// Import progress reply; completeSize counts toward totalSize, so 40 of 200 means 20 percent
    /// done.
    /// </summary>
    public class ImportMemberInfoRet:ReVipDTOBase
    {
        /// <summary>
        /// 已处理数量
        /// </summary>
        public int completeSize { get; set; }
        /// <summary>
        /// 标识
        /// </summary>
        public long id { get; set; }
        /// <summary>
        /// 总数
        /// </summary>
        public int totalSize { get; set; }
        /// <summary>
        /// 解析失败数据
        /// </summary>
        public List<PageData> errRecords { get; set; }
    }
}
