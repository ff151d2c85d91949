// The service's own protocol with head office: common DTOs (transfer log, socket query, versions).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace EVMETOR.SH.Trans.Contracts.DTO
{
    /// <summary>传输方向</summary>
    public enum TransDirection
    {
        Download,
        Upload,
        UploadData,
        Network,
        Other,
        D,
        UPLOAD
    }

    /// <summary>数据传输日志 (sys_DataTransferJournal)</summary>
    public class DataTransLogDTO
    {
        public TransDirection Dir { get; set; }
        public string DisplayName { get; set; }
        public string TableName { get; set; }
        public int RowCount { get; set; }
        public bool Success { get; set; }
        public string Error { get; set; }
        public string StackTrace { get; set; }
        public decimal ElapsedTime { get; set; }
        public DateTime TransTime { get; set; }
    }

    /// <summary>总部通过Socket发来的查询参数</summary>
    public class SocketQueryParameter
    {
        public SocketQueryParameter()
        {
            param = new Dictionary<string, JToken>();
        }

        public Dictionary<string, JToken> param { get; set; }
        public string sort { get; set; }
        public bool asc { get; set; }
        public int? beginPosition { get; set; }
        public int? endPosition { get; set; }
    }

    /// <summary>升级文件</summary>
    public class FileItem
    {
        public string Name { get; set; }
        public string Ver { get; set; }
        public string Link { get; set; }
        public string Hash { get; set; }
    }

    /// <summary>版本描述</summary>
    public class VersionDescription
    {
        public VersionDescription()
        {
            Files = new List<FileItem>();
        }

        public EVMETOR.Core.AppVersion Version { get; set; }
        public List<FileItem> Files { get; set; }
    }
}
