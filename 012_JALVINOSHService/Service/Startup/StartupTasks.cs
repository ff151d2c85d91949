/*
 * The start-up tasks StartService runs, lowest Order first, once the database answers: connect to
 * head office's socket server, then start the scheduled transfer jobs.
 */
using CSock;
using EVMETOR.Core;

namespace JALVINO.SH.Service.Infrastructure
{
    public class OpenSocketConnectionTask : IStartupTask
    {
        public int Order { get { return 10; } }

        public string Description { get { return "连接总部Socket服务"; } }

        public void Execute()
        {
            SockClient.Serialization = new JsonSerialization();
            EVMETOREngine.Instance.SocketHost.OpenConnection();
        }
    }

    public class StartBackgroundWorkerTask : IStartupTask
    {
        public int Order { get { return 20; } }

        public string Description { get { return "启动后台数据传输"; } }

        public void Execute()
        {
            EVMETOREngine.Instance.BackgroundWorker.Start();
        }
    }
}
