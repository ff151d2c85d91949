// The service's own protocol with the licence service: requests, signed responses, grant info and
// the licensed users online. (The licence-server stand-in always refuses.)
namespace EVMETOR.SH.Trans.Contracts.DTO
{
    /// <summary>许可服务请求号</summary>
    public static class LicenseRequestId
    {
        public const int iRequestCheckFunValueV2 = 1;
        public const int iRequestCheckFaceRecognitionV2 = 2;
        public const int iRequestGrantInfoV2 = 3;
        public const int iRequestPrint = 4;
        public const int iRequestForciblyOut = 5;
    }

    public class LicenseRequest
    {
        public int RequId { get; set; }
        public int ProductId { get; set; }
        public string BranchNo { get; set; }
        public string OperId { get; set; }
        public string DbHost { get; set; }
        public string DbName { get; set; }
        public int Flag { get; set; }
        public string SysGuid { get; set; }
        public string Data { get; set; }
    }

    public class Request<T>
    {
        public string Version { get; set; }
        public T Data { get; set; }
    }

    public class Default
    {
        public string Content { get; set; }
    }

    public class Response<T>
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
    }

    /// <summary>加密内容及其签名</summary>
    public class DataContent
    {
        public string Content { get; set; }
        public string Sign { get; set; }
    }

    /// <summary>授权信息</summary>
    public class LicenseGrantInfo
    {
        public string ProductId { get; set; }
        public string KeyId { get; set; }
        public string SerialNo { get; set; }
        public string GrantName { get; set; }
        public string RegNum { get; set; }
        public string UserName { get; set; }
        public string AreaName { get; set; }
        public string RegDate { get; set; }
        public string BuyDate { get; set; }
        public string AgentsName { get; set; }
        public string BranchRegNum { get; set; }
        public string KeyFlag { get; set; }
    }

    /// <summary>在线的授权用户</summary>
    public class BranchLicenseUserAccount
    {
        public int RowNo { get; set; }
        public string BranchNo { get; set; }
        public string OperId { get; set; }
        public bool IsPos { get; set; }
        public bool IsWebOnline { get; set; }
        public bool IsPosOnline { get; set; }
        public string WebTime { get; set; }
        public string PosTime { get; set; }
        public string WebId { get; set; }
        public string PosId { get; set; }
    }
}
