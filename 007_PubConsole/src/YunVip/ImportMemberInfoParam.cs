namespace PubConsole.YunVip
{
    /// <summary>
    /// Import request; progressToken ties this upload to later progress and template calls.
    /// </summary>
    public class ImportMemberInfoParam
    {
        /// <summary>
        /// 日期格式
        /// </summary>
        public string datePattern { get; set; }
        /// <summary>
        /// 进度令牌
        /// </summary>
        public string progressToken {get;set;}
        /// <summary>
        /// 文件路径
        /// </summary>
        public string file { get; set; }
    }
}
