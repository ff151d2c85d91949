namespace PubConsole.YunVip
{
    /// <summary>
    /// Request that checks a verification code against a mobile number; both fields travel
    /// together.
    /// </summary>
    public class MobileCheckValidDTO
    {
        /// <summary>
        /// 验证码
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 手机号
        /// </summary>
        public string mobile { get; set; }
    }
}
