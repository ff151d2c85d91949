// Stand-in for the EVMETOR.Core file extensions (outside library).
using System.IO;
using System.Security.Cryptography;

namespace EVMETOR.Core.Extensions
{
    public static class FileExtensions
    {
        /// <summary>MD5 of the file's content as 32 lower-case hex digits, read in blocks of bufferSize KB.</summary>
        public static string MD5File(this FileInfo file, int bufferSize)
        {
            using (var md5 = MD5.Create())
            using (var stream = new BufferedStream(file.OpenRead(), bufferSize * 1024))
                return StringExtensions.ToHex(md5.ComputeHash(stream));
        }
    }
}
