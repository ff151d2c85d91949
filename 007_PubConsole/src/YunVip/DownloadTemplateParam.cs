/*
 * Request carrying only the progress token for downloading a template.
 */
namespace PubConsole.YunVip
{
    public class DownloadTemplateParam
    {
        /// <summary>
        /// 进度令牌
        /// </summary>
        public string progressToken { get; set; }
    }
}
