/*
 * Runs one data sync at a time on a background thread. Start creates a single shared instance on
 * first use and asks it to begin, and a call made while a run is active returns false and does
 * nothing. If the first requested code is "-1", the worker runs only the upload chain. Otherwise
 * it downloads each listed category, then member basics, then uploads daily sums. The idle flag is
 * reset in finally, so a failed run still frees the shuttle for the next request.
 */
using System;
using System.Linq;
using System.Threading;
using JALVINO.SH.Service.Business.Trans;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;

namespace JALVINO.SH.Service.Business
{
    /// <summary>
    /// 后台数据射梭器
    /// </summary>
    public class BackgroundDataShuttle
    {
        /// <summary>
        /// Holds the worker of the most recent run and is replaced each time a new run starts.
        /// </summary>
        private Thread backgroundWorkThread;

        private static object _locker = new object();
        /// <summary>
        /// True while no run is active. It is cleared when a thread starts and set back by the
        /// worker when it ends.
        /// </summary>
        private bool idle = true;
        /// <summary>
        /// Shared instance created by the first Start call and reused for every later request.
        /// </summary>
        private static BackgroundDataShuttle dataShuttle = null;

        /// <summary>
        /// Passes dataTypes through unchanged to the worker. The result tells whether a new run
        /// began.
        /// </summary>
        internal static bool Start(string[] dataTypes)
        {
            lock (_locker)
            {
                if (dataShuttle == null)
                {
                    dataShuttle = new BackgroundDataShuttle();
                }
            }

            return dataShuttle.StartWork(dataTypes);
        }

        private bool StartWork(string[] dataTypes)
        {
            if (this.idle)
            {
                // The thread is started before idle is cleared, both under the lock that the
                // worker's finally block also takes.
                lock (_locker)
                {
                    if (!this.idle)
                    {
                        return false;
                    }
                    this.backgroundWorkThread = new Thread(DataSyncWork);
                    this.backgroundWorkThread.IsBackground = true;
                    this.backgroundWorkThread.Start(dataTypes);
                    this.idle = false;
                }
                return true;
            }
            return false;
        }

        private void DataSyncWork(object data)
        {
            try
            {
                // A null or empty array ends the run without any transfer, but idle is still reset
                // in finally.
                var dataTypes = data as string[];
                if (dataTypes != null && dataTypes.Count() > 0)
                {
                    // For example, {"-1"} runs only the upload path. {"0","2"} downloads Basic and
                    // Member, then VipBasic, then uploads daily sums. A "-1" later in a download
                    // array falls to the switch default and is ignored.
                    if (dataTypes[0] != "-1")
                    {
                        var downloadHandler = EVMETOREngine.Instance.Container.Get<DownloadHandler>();
                        downloadHandler.OnException = (e) =>
                        {
                           Logger.Error(e);
                        };

                        foreach (var d in dataTypes)
                        {
                            switch (d)
                            {
                                case "0":
                                    downloadHandler.Download(DataCategory.Basic);
                                    break;
                                case "1":
                                    downloadHandler.Download(DataCategory.Promotion);
                                    break;
                                case "2":
                                    downloadHandler.Download(DataCategory.Member);
                                    break;
                                case "3":
                                    downloadHandler.Download(DataCategory.Gift);
                                    break;
                                // Unknown codes are skipped without logging.
                                default:
                                    break;
                            }
                        }

                        // VipBasic is downloaded on every download run, whatever codes were
                        // passed, and always before the daily-sum upload.
                        downloadHandler.Download(DataCategory.VipBasic);

                        var handler = EVMETOREngine.Instance.Container.Get<DaysumUploadHandler>();
                        handler.OnException = (e) =>
                        {
                            Logger.Error(e);
                        };
                        handler.UploadData(true);
                    }
                    else
                    {
                        DataSyncUpload();
                    }

                }
            }
            catch (Exception e)
            {
                // Any exception escaping the handlers is logged here so the background thread ends
                // quietly instead of terminating the process.
                Logger.Error(e);
            }
            finally
            {
                // Taken under the same lock as StartWork so this flag change is ordered with the
                // thread start.
                lock (_locker)
                {
                    this.idle = true;
                }
            }
        }

        /// <summary>
        /// Runs the uploads in a fixed sequence: payments, sales analysis, POS cash-ins, rebate
        /// orders, then the general upload. Each handler is resolved from the container and given a
        /// logging callback before its call.
        /// </summary>
        private void DataSyncUpload()
        {
            var paywayItemNoUploadHandler = EVMETOREngine.Instance.Container.Get<PaywayItemNoUploadHandler>();
            paywayItemNoUploadHandler.OnException = (e) =>
            {
                Logger.Error(e);
            };
            paywayItemNoUploadHandler.UploadData();

            var saleAnalyseHandler = EVMETOREngine.Instance.Container.Get<SaleAnalyseHandler>();
            saleAnalyseHandler.OnException = (e) =>
            {
                Logger.Error(e);
            };

            saleAnalyseHandler.SaleAnalyseUpload();

            //POS交款记录上传
            var posPayInUploadHandler = EVMETOREngine.Instance.Container.Get<PosPayInHandler>();
            posPayInUploadHandler.OnException = (e) =>
            {
                Logger.Error(e);
            };
            posPayInUploadHandler.Upload();

            //返点单
            var vipDeductHandler = EVMETOREngine.Instance.Container.Get<VipDeductHandler>();
            vipDeductHandler.OnException = (e) =>
            {
                Logger.Error(e);
            };
            vipDeductHandler.VipDeductUpload(string.Empty, string.Empty);

            // UploadAll receives true plus this class's progress and error callbacks. Progress
            // messages are dropped because ReportProgress has no body.
            BaseTransHandler.UploadAll(true, this.ReportProgress, this.LogException);

        }


        /// <summary>
        /// Has no body, so every progress message passed in is discarded.
        /// </summary>
        private void ReportProgress(string message)
        {
        }

        /// <summary>
        /// Logs upload errors with a fixed prefix so they can be told apart from other worker
        /// errors.
        /// </summary>
        private void LogException(Exception exception)
        {
            Logger.Error("后台上传任务异常：", exception);
        }
    }



}
