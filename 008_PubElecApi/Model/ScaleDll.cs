using System.Collections.Generic;

namespace PubElecApi
{
    /// <summary>
    /// 秤驱动信息：秤类型、描述、名称、版本及驱动文件
    /// </summary>
    internal class ScaleDll
    {
        public string ScaleType { get; set; }
        public string ScaleDesc { get; set; }
        public string ScaleName { get; set; }
        public string Version { get; set; }
        public string DllVersion { get; set; }
        public List<string> Files { get; set; }
        public string MD5 { get; set; }
    }
}
