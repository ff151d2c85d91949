namespace PubConsole.YunVip
{
    /// <summary>
    /// 验证码输入错误次数请求参数
    /// </summary>
    public class MobileValidDTO
    {
        /// <summary>
        /// 手机号
        /// </summary>
        public string mobile { get; set; }
    }
}
