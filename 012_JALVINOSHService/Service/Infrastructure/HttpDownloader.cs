/*
 * Talks HTTP to the head-office web service at Config.ServerAddress: PostData sends an object as
 * JSON to a route and reads the JSON answer as T; DownloadFile fetches a file (a full URL, or a
 * route under ServerAddress) into the given path, or into a new file under the download folder when
 * the path is empty. Both go through the proxy set in t_sys_system (AppUtil).
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using JALVINO.SH.Service.Utils;
using Newtonsoft.Json;

namespace JALVINO.SH.Service.Infrastructure
{
    public class HttpDownloader
    {
        /// <summary>下载的POS版本文件存放目录</summary>
        public static string PosVerDir
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PosVer"); }
        }

        /// <summary>下载文件的临时目录</summary>
        public static string DownloadDir
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download"); }
        }

        private static string BuildUrl(string path)
        {
            if (Uri.IsWellFormedUriString(path, UriKind.Absolute)) return path;
            return EVMETOREngine.Instance.Config.ServerAddress.TrimEnd('/') + "/" + path.TrimStart('/');
        }

        public T PostData<T>(string path, object data, int timeout)
        {
            var url = BuildUrl(path);
            var postData = JsonConvert.SerializeObject(data);
            using (var client = AppUtil.CreateHttpClient())
            {
                client.Timeout = TimeSpan.FromMilliseconds(timeout);
                HttpResponseMessage response;
                try
                {
                    response = client.PostAsync(url, new StringContent(postData, Encoding.UTF8, "application/json")).Result;
                }
                catch (Exception ex)
                {
                    throw new CommunicationException(url, "总部服务请求失败：" + (ex.InnerException ?? ex).Message, postData, ex);
                }
                var json = response.Content.ReadAsStringAsync().Result;
                if (!response.IsSuccessStatusCode)
                {
                    throw new CommunicationException(url, "总部服务请求失败：" + (int)response.StatusCode, postData, null) { ServerError = json };
                }
                return JsonConvert.DeserializeObject<T>(json);
            }
        }

        public bool DownloadFile(string url, ref string filePath)
        {
            try
            {
                if (string.IsNullOrEmpty(filePath))
                {
                    Directory.CreateDirectory(DownloadDir);
                    var name = Path.GetFileName(new Uri(BuildUrl(url)).LocalPath);
                    filePath = Path.Combine(DownloadDir, string.IsNullOrEmpty(name) ? Guid.NewGuid().ToString("N") : name);
                }
                using (var client = AppUtil.CreateHttpClient())
                {
                    client.Timeout = TimeSpan.FromMinutes(10);
                    var response = client.GetAsync(BuildUrl(url)).Result;
                    if (!response.IsSuccessStatusCode)
                    {
                        Logger.Error(string.Format("文件下载失败：{0} {1}", url, (int)response.StatusCode));
                        return false;
                    }
                    var dir = Path.GetDirectoryName(filePath);
                    if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                    File.WriteAllBytes(filePath, response.Content.ReadAsByteArrayAsync().Result);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("文件下载失败：{0}", url), ex);
                return false;
            }
        }
    }
}
