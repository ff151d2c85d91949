/*
 * Keeps one socket connection from the branch to the headquarters server and acts on what the
 * server sends. The constructor reads a reconnect interval from t_sys_system. OpenConnection
 * parses the configured host and port, creates the SockClient, wires its events, then connects at
 * once or after waiting in the background for the network. On connect it checks for a new version
 * and starts a heartbeat. On close, unless CloseConnection asked for shutdown, one background loop
 * retries at the interval. Messages trigger day-sum, deduct upload or downloads, and server
 * invocations call handler methods by reflection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CSock;
using CSock.Message;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JALVINO.SH.Service.Business.Trans;
using JALVINO.SH.Service.Upgrade;
using JALVINO.SH.Service.Utils;
using EVMETOR.Core;
using EVMETOR.Core.Data.Flying;
using EVMETOR.Core.Utils;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using ErrorEventArgs = SuperSocket.ClientEngine.ErrorEventArgs;

namespace JALVINO.SH.Service.Infrastructure
{
    //Socket客户端
    public class SocketHost
    {
        /// <summary>
        /// Set by CloseConnection and cleared by OpenConnection. SockClient_OnClosed starts
        /// reconnecting only while it is false.
        /// </summary>
        private bool _isShutdowning = false;
        /// <summary>
        /// Filled by OpenConnection. ConnectSocket, the reconnect loop and the network checks all
        /// read it, so they must run after OpenConnection.
        /// </summary>
        private IPEndPoint _remoteAddress;

        //singleton
        public const string INSTANCE_NAME = "branch_socket_client";

        private readonly IDbContext _dbContext;

        public SocketHost()
        {
            // The container must already hold an IDbContext when this host is constructed.
            _dbContext = EVMETOREngine.Instance.Container.Get<IDbContext>();
            string intervalStr = _dbContext.SqlQuery<string>(
                "SELECT sys_var_value FROM dbo.t_sys_system WHERE sys_var_id = 'socket_reconnect_interval'", CommandType.Text).FirstOrDefault();
            // Only an integer above 10 replaces the default: "60" gives 60 seconds, while "10",
            // "5", a missing value or non-numeric text leave 30.
            if (!string.IsNullOrWhiteSpace(intervalStr) && intervalStr.IsInt())
            {
                int interval = intervalStr.TryConvert(0);
                if (interval > 10) //最小10秒
                {
                    // Field initializers run before the constructor body, so this assignment
                    // overrides the declared 30; a readonly field may still be set here.
                    _reconnect_interval = interval;
                }
            }
        }

        //重连间隔，单位：秒
        private readonly int _reconnect_interval = 30; //seconds

        //Socket客户端
        public SockClient SockClient
        {
            // Only OpenConnection assigns a client; before a successful OpenConnection this is
            // null.
            get; private set;
        }

        /// <summary>
        /// Optional status sink. When unset, connect, close and debug texts are simply not shown.
        /// </summary>
        public Action<string> DisplayMsg { get; set; }

        //打开Socket连接
        public void OpenConnection()
        {
            // Clearing the flag first means that after a reopen, a later remote close starts
            // reconnecting again even if an earlier CloseConnection(true) set it.
            _isShutdowning = false;
            // Without an initialized config the method logs and returns, creating no client.
            if (!EVMETOREngine.Instance.Config.SystemInitilized)
            {
                Logger.Error("程序尚未初始化。");
                return;
            }
            // The address must split on ':' into exactly two non-empty parts. A value with no
            // colon, or an IPv6 literal with several, takes the else branch and throws.
            var strs = EVMETOREngine.Instance.Config.SocketAddress.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
            if (strs.Length == 2)
            {
                var ipStr = strs.First();
                IPAddress ipAddress = IPAddress.None;
                // A host name is looked up by DNS, preferring an IPv4 address and falling back to
                // the first of any family. If none comes back, ipStr stays the host name and the
                // IPAddress.Parse below throws.
                if (!IPAddress.TryParse(ipStr, out ipAddress))
                {
                    var addresses = Dns.GetHostEntry(ipStr).AddressList;
                    ipAddress = addresses.Where(a => a.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault() ?? addresses.FirstOrDefault();
                    if (ipAddress != null)
                    {
                        ipStr = ipAddress.ToString();
                    }
                }
                // The port is the text after the colon, and Convert.ToInt32 throws on non-numeric
                // text.
                _remoteAddress = new IPEndPoint(IPAddress.Parse(ipStr), Convert.ToInt32(strs.Last()));
                // The client id is the configured branch number. The handlers are attached before
                // any connect so that OnConnected and OnClosed fire from the first attempt.
                SockClient = new SockClient(EVMETOREngine.Instance.Config.BranchNo, 4096);
                SockClient.OnClosed += SockClient_OnClosed;
                SockClient.OnError += SockClient_OnError;
                SockClient.OnConnected += SockClient_OnConnected;
                SockClient.OnMessageReceived += SockClient_OnMessageReceived;
                SockClient.OnServerInvoking += SockClient_OnServerInvoking;
            }
            else
            {
                var err = "总部Socket服务地址格式不正确。";
                Logger.Error(err);
                throw new ApplicationException(err);
            }
            if (SockClient != null && !SockClient.Connected)
            {
                // With the server address reachable it connects on the calling thread. Otherwise
                // the method returns at once and a background task polls before connecting.
                if (NetworkHelper.CheckInternet(_remoteAddress.Address.ToString()))
                {
                    ConnectSocket();
                }
                else
                {
                    Logger.Error("建立Socket连接时未检测到可用的Internet网络，将尝试后台异步方式检测联网状态后再进行连接。");
                    DetectInternetAndConnectSocket();
                }
            }
        }

        void SockClient_OnError(object sender, ErrorEventArgs e)
        {
            Logger.Error("Socket内部错误", e.Exception);
        }

        //建立Socket连接，失败时启动重连
        private void ConnectSocket()
        {
            // This guard makes a call from the background detector harmless if a connection is
            // already up.
            if (SockClient.Connected)
            {
                return;
            }
            // A failed synchronous Connect is handed to the reconnect loop instead of being
            // retried here.
            if (!SockClient.Connect(_remoteAddress))
            {
                Logger.Debug("客户端未建立连接，开始尝试重试...");
                StartReconnecting();
            }
        }

        //启动后台尝试链接
        private void DetectInternetAndConnectSocket()
        {
            // The only exit from the loop is a successful network check, so the task wakes every 3
            // seconds until the server address is reachable.
            Task.Factory.StartNew(() =>
            {
                do
                {
                    Thread.Sleep(3000);
                } while (!NetworkHelper.CheckInternet(_remoteAddress.Address.ToString()));
                ConnectSocket();
            });
        }

        //关闭Socket连接并取消底层的Socket连接，isShutdowning断开时是否重连，程序正常关闭时为true
        public void CloseConnection(bool isShutdowning = false)
        {
            // Pass true on normal shutdown so the close handler does not start reconnecting. Only
            // a connected client is closed; otherwise just the flag changes.
            _isShutdowning = isShutdowning;
            if (SockClient != null && SockClient.Connected)
            {
                SockClient.Close();
            }
        }

        //处理服务端通知些消息
        private void SockClient_OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            var msgData = e.ReceivedMessage;
            // Incoming messages are echoed only when a display callback is set and debug mode is
            // on.
            if (DisplayMsg != null && EVMETOREngine.Instance.Config.IsDebugMode)
            {
                DisplayMsg.Invoke(string.Format("SockClient_OnMessageReceived: 客户端:{0},ReceivedMessage:{1}", (sender as SockClient).ClientID, JsonConvert.SerializeObject(msgData)));
            }
            try
            {
                //处理推送的日结命令
                if (msgData.MessageBody.IndexOf("reco_auto_daysum") > -1)
                {
                    var daySumFlags = msgData.MessageBody.Substring(msgData.MessageBody.Length - 2).ToCharArray();
                    EVMETOREngine.Instance.Container.Get<RecoDaySumHandler>().DaySum(daySumFlags[0].ToString(), daySumFlags[1].ToString());
                    return;
                }
                //处理积分通知消费信息
                if (msgData.MessageBody.IndexOf("vip_deduct_job_execute") > -1)
                {
                    var dates = msgData.MessageBody.Split('/').ToList();
                    if (dates.Count >= 3)
                    {
                        EVMETOREngine.Instance.Container.Get<VipDeductHandler>().VipDeductUpload(dates[1].ToString(), dates[2].ToString());
                    }
                    return;
                }
                // Other bodies are parsed as notification commands, and commands matching neither
                // branch are ignored.
                var command = NotificationData.ResloveCommand(msgData.MessageBody);
                if (command == Commands.NotificationNewData)
                {
                    //执行收银服务器下载程序
                    var downloadType = NotificationData.ResloveCommandData<DownloadType>(msgData.MessageBody);
                    // Downloads run on a background task so the receive handler returns at once.
                    // Exceptions inside the task do not reach the catch below.
                    Task.Factory.StartNew(() =>
                    {
                        DownloadHandler downloadHandler = EVMETOREngine.Instance.Container.Get<DownloadHandler>();
                        downloadHandler.Download(downloadType);
                        if (downloadType == DownloadType.ItemData)
                        {
                            // An item-data download is followed by a stock price download in the
                            // same task.
                            downloadHandler.Download(DownloadType.StockPriceData);
                        }
                    });
                }
                else if (command == Commands.DataTrans)
                {
                    // The part after the first '/' is a comma list of enum numbers. Entries that
                    // are not integers or not defined DownloadType values are dropped, so
                    // "x/3,abc,999" keeps only 3, if 3 is defined. A body without '/' throws and
                    // is caught below.
                    var downloadTypes = msgData.MessageBody.Split('/')[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Where(t => t.IsInt()).Where(t => Enum.IsDefined(typeof(DownloadType), Convert.ToInt32(t)))
                        .Select(t => (DownloadType)Enum.Parse(typeof(DownloadType), t))
                        .ToList();
                    Task.Factory.StartNew(() =>
                    {
                        DownloadHandler downloadHandler = EVMETOREngine.Instance.Container.Get<DownloadHandler>();
                        // The types download one after another in list order on a single task.
                        foreach (var dt in downloadTypes)
                        {
                            downloadHandler.Download(dt);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown synchronously in this handler are logged and not rethrown.
                Logger.Error(ex);
            }
        }

        //处理服务端的调用请求
        private void SockClient_OnServerInvoking(object sender, InvokeMessageEventArgs e)
        {
            if (DisplayMsg != null && EVMETOREngine.Instance.Config.IsDebugMode)
            {
                DisplayMsg.Invoke(string.Format("SockClient_OnServerInvoking:  客户端:{0},ReceivedMessage:{1}", (sender as SockClient).ClientID, JsonConvert.SerializeObject(e.InvokeMessage)));
            }
            // Action has the form "A:B": the text before the first colon names a container
            // component, and the text after the last colon names the method. With no colon, both
            // parts are the whole string.
            var actionSegs = e.InvokeMessage.Action.Split(':');
            var businessHandlerName = actionSegs.First();
            var methodName = actionSegs.Last();

            // Resolved by component name, so the handler must be registered under exactly that
            // name.
            var handlerService = EVMETOREngine.Instance.Container.Get(businessHandlerName);

            // GetMethod matches by name only: a name with several public overloads throws
            // AmbiguousMatchException, and an unknown name returns null.
            var method = handlerService.GetType().GetMethod(methodName);

            var parameterValues = new List<object>();

            // MessageBody must be a JSON array of arguments in parameter order, such as [5,"x"]
            // for (int, string). Each element is converted to the declared parameter type; a
            // shorter array throws on indexing, and extra elements are ignored.
            var paramsArray = JArray.Parse(e.InvokeMessage.MessageBody);

            var pIdx = 0;
            foreach (var parameter in method.GetParameters())
            {
                parameterValues.Add(paramsArray[pIdx].ToObject(parameter.ParameterType));
                pIdx++;
            }
            // The method's return value goes back through e.ReturnData; exceptions from the
            // invoked method are not caught here.
            var result = method.Invoke(handlerService, parameterValues.ToArray());
            e.ReturnData = result;
        }

        //连接成功
        private void SockClient_OnConnected(object sender, EventArgs e)
        {
            if (DisplayMsg != null)
            {
                DisplayMsg.Invoke(string.Format("客户端{0}连接成功！", (sender as SockClient).ClientID));
            }
            try
            {
                // The version check comes first, then the heartbeat. An exception from either is
                // logged and does not propagate.
                CheckNewVersion();
                StartHeartbeating();
                ScanInternetConnection();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        //检查新版本并升级
        private void CheckNewVersion()
        {
            // When an update starts, the background worker is stopped and after a one-second pause
            // the process exits with code 1.
            Action checkUpdate = () =>
            {
                PreUpgrader upgrader = new PreUpgrader();
                if (upgrader.CheckAndStartUpdate())
                {
                    EVMETOREngine.Instance.BackgroundWorker.Stop();
                    Thread.Sleep(1000);
                    Environment.Exit(1);//强制退出程序以更新
                }
            };
            //如果启动时未配置检测时间间隔，那么进行随机延时再检测更新，避免所有终端同时检测导致JAVA端不堪重负
            var notDelayUpdate = EVMETOREngine.Instance.Container.Get<IDbContext>().SqlQuery<string>(
                "select sys_var_value from t_sys_system where sys_var_id = 'not_delay_update'", new object(), CommandType.Text).FirstOrDefault();
            // Unless the setting reads true, the check runs on a background task after a random
            // delay. Random.Next excludes its upper bound, so a CheckUpdateDelay of 60 waits 1 to
            // 59 seconds. With the setting true, the check runs at once on the connect event's
            // thread.
            if (!notDelayUpdate.IsTrue())
            {
                Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(TimeSpan.FromSeconds(Math.Abs(new Random().Next(1, EVMETOREngine.Instance.Config.CheckUpdateDelay))));
                    checkUpdate.Invoke();
                });
            }
            else
            {
                checkUpdate.Invoke();
            }
        }

        private void ScanInternetConnection()
        {
        }

        #region 心跳
        //启动后台心跳监测
        private bool _isHeartbeatWorking = false;
        private void StartHeartbeating()
        {
            if (!EVMETOREngine.Instance.Config.EnableHeartbeating)
            {
                return;
            }
            // Reconnects fire OnConnected again; this flag keeps them from starting a second
            // heartbeat loop.
            if (_isHeartbeatWorking)
            {
                return;
            }
            _isHeartbeatWorking = true;
            // HeartbeatingInterval is in minutes: 2 gives 120000 ms, while 0 or a negative value
            // gives 180000 ms.
            var interval = 60000 * EVMETOREngine.Instance.Config.HeartbeatingInterval;
            if (interval < 1)
            {
                interval = 180000;//180000毫秒 = 3分钟
            }
            var t = Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    // The loop sleeps before sending, so the first heartbeat goes out one interval
                    // after connecting. While disconnected it keeps waking but sends nothing.
                    Thread.Sleep(interval);
                    if (SockClient != null)
                    {
                        if (SockClient.Connected)
                        {
                            Computer instance = Computer.Instance;
                            instance.Refresh();
                            // The heartbeat body is the refreshed Computer snapshot serialized to
                            // JSON.
                            var msgData = new MessageDataPacket()
                            {
                                ClientId = SockClient.ClientID,
                                MessageType = MessageType.Default,
                                MessageBody = JsonConvert.SerializeObject(instance)
                            };
                            SockClient.Send(msgData);
                        }
                    }
                }
            });
            // The loop never exits normally, so this continuation only clears the flag if the task
            // ends by an exception.
            t.ContinueWith(task => { _isHeartbeatWorking = false; });
        }
        #endregion

        //远程断开连接
        private void SockClient_OnClosed(object sender, EventArgs e)
        {
            var client = sender as SockClient;
            if (DisplayMsg != null)
            {
                DisplayMsg.Invoke(string.Format("{0}连接断开！", client.ClientID));
            }
            // After CloseConnection(true) the drop is only reported; otherwise the retry loop
            // starts.
            if (!_isShutdowning)
            {
                StartReconnecting();
            }
        }

        //按重连间隔定时重连
        private bool _reconnectStarted = false;
        private readonly object _reconnectLock = new object();
        private void StartReconnecting()
        {
            // Reconnecting needs a client from OpenConnection and an actual disconnect; otherwise
            // it just logs.
            if (SockClient == null)
            {
                Logger.Debug("重连错误：客户端未实例化。");
                return;
            }
            if (SockClient.Connected)
            {
                Logger.Debug("重连错误：客户端已连接。");
                return;
            }
            // The lock makes the check and the set of _reconnectStarted one step, so concurrent
            // close events and failed connects launch only one loop.
            lock (_reconnectLock)
            {
                if (_reconnectStarted)
                {
                    return;
                }
                _reconnectStarted = true;
            }
            // The continuation clears the flag when the loop ends, so a later drop can start a new
            // loop.
            Task.Factory.StartNew(() =>
            {
                while (!SockClient.Connected)
                {
                    // Each round waits first, then tries Connect only if the network check passes.
                    // With an interval of 30, attempts come about every 30 seconds until one
                    // succeeds.
                    Task.Delay(TimeSpan.FromSeconds(_reconnect_interval)).Wait();
                    if (NetworkHelper.CheckInternet(_remoteAddress.Address.ToString()))
                    {
                        if (SockClient.Connect(_remoteAddress))
                        {
                            break;
                        }
                    }
                }
                Logger.DebugFormat("重连完成，当前连接状态：{0}", SockClient.Connected.ToString());
            }).ContinueWith(t => { _reconnectStarted = false; });
        }

        //与总部WEB服务间歇性通信
        private void RequestWebSite()
        {
            try
            {
                // A failed request to the headquarters web service is logged, not thrown.
                EVMETOREngine.Instance.Container.Get<HttpDownloader>().PostData<DataTransResponseDTO>("/BranchConfiguration/TestConnection", null, 100000);
            }
            catch (Exception ex)
            {
                Logger.Error("总部Web请求失败，总部服务可能未启动。", ex);
            }
        }

        private bool _isNetworkScannerWorking = false;

        //网络断开后关闭客户端连接
        private void WaitInternetLostAndClose()
        {
            // Polls every 3 seconds and leaves only when the network check fails, then closes the
            // client if it is still connected.
            while (true)
            {
                if (!NetworkHelper.CheckInternet(_remoteAddress.Address.ToString()))
                {
                    break;
                }
                Thread.Sleep(3000);
            }
            if (SockClient.Connected)
            {
                SockClient.Close();
            }
        }
        /// <summary>
        /// Clears the scanner flag once its task has completed.
        /// </summary>
        private void OnNetworkScannerCompleted(Task t)
        {
            _isNetworkScannerWorking = false;
        }
    }
}
