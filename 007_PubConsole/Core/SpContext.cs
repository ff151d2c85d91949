using PubConsole.Gift;
using PubConsole.Invoice;
using PubConsole.Reco;
using PubConsole.YunVip;

namespace PubConsole
{
    /// <summary>
    /// 进程内唯一的上下文: 各模块Init后的参数包与本地库操作对象
    /// </summary>
    public class SpContext
    {
        private static readonly object lockObj = new object();
        private static SpContext _context;

        /// <summary>
        /// 正在执行促销计算 (此时拒绝Init)
        /// </summary>
        public static bool PromCaculateState = false;
        /// <summary>
        /// 回车跳到下一单元格
        /// </summary>
        public static bool EnterToNextCell = false;

        internal GParm SParam;
        internal GParm SPicParam;
        internal GGiftParm SGiftParam;
        internal GRecoParm SRecoParam;
        internal InvoiceParm SInvoiceParm;
        internal YunParm YunParam;
        public SqliteHelper sqlliteHelper;

        private SpContext()
        {
        }

        public static SpContext GetMcContext()
        {
            lock (lockObj)
            {
                if (_context == null)
                    _context = new SpContext();
                return _context;
            }
        }
    }
}
