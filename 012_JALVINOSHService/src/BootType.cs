namespace JALVINO.SH.Service {

    /// <summary>
    /// 启动类型
    /// </summary>
    public enum BootType {
        /// <summary>
        /// 常规配置
        /// </summary>
        Config,

        /// <summary>
        /// 操作服务时
        /// </summary>
        Service,

        /// <summary>
        /// 升级
        /// </summary>
        Upgrade
    }
}
