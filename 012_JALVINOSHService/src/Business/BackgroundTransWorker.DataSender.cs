namespace JALVINO.SH.Service.Business {

    /// <summary>
    /// 后台数据发送器
    /// </summary>
    public partial class BackgroundTransWorker {

    }
}
