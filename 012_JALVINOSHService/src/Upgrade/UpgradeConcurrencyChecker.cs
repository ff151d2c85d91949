/*
 * Holds one process-wide flag, read and written under a single lock, that shows whether an update
 * check is running.
 */
namespace JALVINO.SH.Service.Upgrade
{
    /// <summary>
    /// 用于保证更新时的并发安全。
    /// </summary>
    internal static class UpgradeConcurrencyChecker
    {
        /// <summary>
        /// Starts false and is touched only through the locked property below.
        /// </summary>
        private static bool _isUpgradeChecking = false;

        private static object _locker = new object();

        internal static bool IsUpgradeChecking
        {
            get
            {
                lock (_locker)
                {
                    return _isUpgradeChecking;
                }
            }
            set
            {
                lock (_locker)
                {
                    _isUpgradeChecking = value;
                }
            }
        }
    }
}
