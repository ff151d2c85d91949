using System;

namespace PubConsole
{
    /// <summary>
    /// 公众号消息发送流水 (t_msp_mess_flow)
    /// </summary>
    [Serializable]
    public class t_msp_mess_flow
    {
        public string cust_no { get; set; }
        public string mobile { get; set; }
        public string openid { get; set; }
        public string oper_id { get; set; }
        public string mess { get; set; }
        public string region { get; set; }
        public string memo { get; set; }
        public string error { get; set; }
        public string first { get; set; }
        public string keyword1 { get; set; }
        public string keyword2 { get; set; }
        public string keyword3 { get; set; }
        public string keyword4 { get; set; }
        public string keyword5 { get; set; }
        public string remark { get; set; }
    }
}
