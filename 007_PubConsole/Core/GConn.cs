namespace PubConsole
{
    /// <summary>
    /// 数据访问选择: 联网时用服务端(SqlDal), 不联网时用本地缓存库(SqliteDal).
    /// 取上下文中第一个已设置的参数包 (促销, 礼券, 拍照, 返利, 发票); 只有促销参数包可以不联网.
    /// </summary>
    public class GConn
    {
        public bool IsConnectServer;
        public SqlDal ServerDal;
        public SqliteDal LocalDal;

        public GConn()
        {
            SpContext ctx = SpContext.GetMcContext();
            DBHelper helper = null;
            IsConnectServer = true;
            if (ctx.SParam != null)
            {
                IsConnectServer = ctx.SParam.IsConnectServer;
                helper = ctx.SParam.dbHelper;
            }
            else if (ctx.SGiftParam != null) helper = ctx.SGiftParam.dbHelper;
            else if (ctx.SPicParam != null) helper = ctx.SPicParam.dbHelper;
            else if (ctx.SRecoParam != null) helper = ctx.SRecoParam.dbHelper;
            else if (ctx.SInvoiceParm != null) helper = ctx.SInvoiceParm.dbHelper;
            else IsConnectServer = false;
            ServerDal = new SqlDal(helper);
            LocalDal = new SqliteDal(ctx.sqlliteHelper, helper);
        }
    }
}
