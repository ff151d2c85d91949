/*
 * Names the service uses for itself.
 */
namespace JALVINO.SH.Service
{
    public static class Constant
    {
        /// <summary>本服务在Windows服务中的名称</summary>
        public const string WinServiceName = "JALVINOSHService";
    }
}
