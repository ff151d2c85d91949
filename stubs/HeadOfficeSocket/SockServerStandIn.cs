// Stand-in for head office's socket server (not available): accepts branch clients on 127.0.0.1,
// speaks SockClient's line-of-JSON frames, pushes a command to a client and invokes a client's
// "Service:Method" with JSON arguments, returning the client's answer.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CSock;
using CSock.Message;

namespace HeadOfficeSocket
{
    public class SockServerStandIn : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly ConcurrentDictionary<string, StreamWriter> _clients = new ConcurrentDictionary<string, StreamWriter>();
        private readonly ConcurrentDictionary<long, TaskCompletionSource<SockFrame>> _calls = new ConcurrentDictionary<long, TaskCompletionSource<SockFrame>>();
        private long _nextId;

        public SockServerStandIn(int port = 0)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public int Port { get; private set; }

        /// <summary>Messages the clients sent (heartbeats and others).</summary>
        public BlockingCollection<MessageDataPacket> Received { get; } = new BlockingCollection<MessageDataPacket>();

        public bool WaitForClient(string clientId, TimeSpan timeout)
        {
            var until = DateTime.Now + timeout;
            while (!_clients.ContainsKey(clientId))
            {
                if (DateTime.Now > until) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>Pushes a command ("command/data") to the client.</summary>
        public void Push(string clientId, string messageBody)
        {
            Write(clientId, new SockFrame { Type = "message", Message = new MessageDataPacket { ClientId = clientId, MessageType = MessageType.Default, MessageBody = messageBody } });
        }

        /// <summary>Calls "Service:Method" on the client; argumentsJson is a JSON array. Returns the answer frame.</summary>
        public SockFrame Invoke(string clientId, string action, string argumentsJson, TimeSpan timeout)
        {
            var id = Interlocked.Increment(ref _nextId);
            var tcs = new TaskCompletionSource<SockFrame>();
            _calls[id] = tcs;
            Write(clientId, new SockFrame { Type = "invoke", Id = id, Invoke = new InvokeMessage { Action = action, MessageBody = argumentsJson } });
            if (!tcs.Task.Wait(timeout)) throw new TimeoutException("no answer to " + action);
            return tcs.Task.Result;
        }

        private void Write(string clientId, SockFrame frame)
        {
            StreamWriter writer;
            if (!_clients.TryGetValue(clientId, out writer)) throw new InvalidOperationException("client not connected: " + clientId);
            lock (writer) writer.WriteLine(SockClient.Serialization.Serialize(frame).Replace("\r", "").Replace("\n", ""));
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            string clientId = null;
            try
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.UTF8);
                var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var frame = (SockFrame)SockClient.Serialization.Deserialize(line, typeof(SockFrame));
                    if (frame.Type == "hello") { clientId = frame.ClientId; _clients[clientId] = writer; }
                    else if (frame.Type == "message" && frame.Message != null) Received.Add(frame.Message);
                    else if (frame.Type == "return")
                    {
                        TaskCompletionSource<SockFrame> tcs;
                        if (_calls.TryRemove(frame.Id, out tcs)) tcs.SetResult(frame);
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                StreamWriter removed;
                if (clientId != null) _clients.TryRemove(clientId, out removed);
                client.Close();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            foreach (var w in _clients.Values) try { w.BaseStream.Close(); } catch (Exception) { }
        }
    }
}
