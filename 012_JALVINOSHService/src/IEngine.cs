using EVMETOR.Core;
using JALVINO.SH.Service.Business;
using JALVINO.SH.Service.Infrastructure;
using JALVINO.SH.Service.Infrastructure.DependencyManagement;
using System;

namespace JALVINO.SH.Service
{

    /// <summary>
    /// 引擎接口
    /// </summary>
    public interface IEngine
    {
        /// <summary>
        /// 版本号
        /// </summary>
        AppVersion Version { get; }

        /// <summary>
        /// 服务是否在运行
        /// </summary>
        bool IsServiceRunning { get; }

        /// <summary>
        /// 运行类型
        /// </summary>
        BootType RunningType { get; }

        /// <summary>
        /// 启动参数
        /// </summary>
        string[] StartupArgs { get; }

        /// <summary>
        /// 当前版本
        /// </summary>
        BranchConfig Config { get; }

        /// <summary>
        /// 网络连接类
        /// </summary>
        SocketHost SocketHost { get; }

        /// <summary>
        /// 容器实例
        /// </summary>
        IObjectContainer Container { get; }

        /// <summary>
        /// 后台数据传输器
        /// </summary>
        BackgroundTransWorker BackgroundWorker { get; }

        /// <summary>
        /// 日志记录
        /// </summary>
        IDbLoggerUtil DbLogger { get; }

        /// <summary>
        /// 启动服务
        /// </summary>
        void StartService();
    }
}
