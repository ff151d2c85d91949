/*
 * CommDataVip wraps an untyped paramData payload with branch, software, permission and source
 * fields. CommonDataDTO is a plain id and text pair.
 */
namespace JALVINO.SH.Service.DTO
{
    public class CommDataVip
    {
        public CommDataVip()
        {
            // sourceCode is preset on construction and keeps this value unless a caller overwrites
            // it.
            sourceCode = "300001";
        }

        public string branchNo { get; set; }
        public string appSoftwareNo { get; set; }
        public int dataPermissionFlag { get; set; }
        public string dataBranchNoArr { get; set; }

        public object paramData { get; set; }
        public string softDogId { get; set; }
        public string softDogNo { get; set; }
        public string sourceCode { get; set; }
    }

    /// <summary>
    /// 公共数据
    /// </summary>
    public class CommonDataDTO
    {
        public string id { get; set; }
        public string text { get; set; }
    }
}
