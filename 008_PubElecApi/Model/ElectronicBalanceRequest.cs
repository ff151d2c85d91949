namespace PubElecApi.Model
{
    /// <summary>
    /// 上传的秤驱动文件信息
    /// </summary>
    public class ElectronicBalanceRequest
    {
        public string DogNo { get; set; }
        public string CollectIp { get; set; }
        public string OperatingSys { get; set; }
        public int SysBits { get; set; }
        public string BalanceCode { get; set; }
        public string BalanceName { get; set; }
        public int UseQty { get; set; }
        public string OriginalFilename { get; set; }
        public string MainVersion { get; set; }
        public string ProductID { get; set; }
        public string ProductVersion { get; set; }
        public string ProductName { get; set; }
        public string CompanyName { get; set; }
        public string InternalName { get; set; }
        public string Version { get; set; }
        public string LegalCopyright { get; set; }
        public string FileDescription { get; set; }
        public string FullPath { get; set; }
        public int Size { get; set; }
        public string Md5 { get; set; }
    }
}
