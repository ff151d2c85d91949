// Stand-in for CSock.SockClient (outside socket client library), on TcpClient. Wire format (own,
// since the head-office server is not available): one JSON frame per line, UTF-8.
//   client -> server  {"Type":"hello","ClientId":..}                      once, after connecting
//   server -> client  {"Type":"message","Message":{ClientId,MessageType,MessageBody}}
//   server -> client  {"Type":"invoke","Id":n,"Invoke":{Action:"Service:Method",MessageBody:"[args]"}}
//   client -> server  {"Type":"return","Id":n,"Data":<ReturnData>,"Error":null|"text"}
//   client -> server  {"Type":"message","Message":{..}}                   Send()
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CSock.Message;
using ErrorEventArgs = SuperSocket.ClientEngine.ErrorEventArgs;

namespace CSock
{
    public class SockFrame
    {
        public string Type { get; set; }
        public long Id { get; set; }
        public string ClientId { get; set; }
        public MessageDataPacket Message { get; set; }
        public InvokeMessage Invoke { get; set; }
        public object Data { get; set; }
        public string Error { get; set; }
    }

    public class SockClient
    {
        private readonly object _sendLock = new object();
        private TcpClient _client;
        private StreamWriter _writer;

        /// <summary>The JSON serializer for frames; the host sets it before connecting.</summary>
        public static IJsonSerialization Serialization { get; set; }

        public SockClient(string clientId, int bufferSize)
        {
            ClientID = clientId;
            BufferSize = bufferSize;
        }

        public string ClientID { get; private set; }
        public int BufferSize { get; private set; }
        public bool Connected { get; private set; }

        public event EventHandler OnConnected;
        public event EventHandler OnClosed;
        public event EventHandler<ErrorEventArgs> OnError;
        public event EventHandler<MessageReceivedEventArgs> OnMessageReceived;
        public event EventHandler<InvokeMessageEventArgs> OnServerInvoking;

        public bool Connect(IPEndPoint remote)
        {
            if (Connected) return true;
            try
            {
                var client = new TcpClient();
                client.ReceiveBufferSize = BufferSize;
                client.Connect(remote);
                var stream = client.GetStream();
                _client = client;
                _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                var reader = new StreamReader(stream, Encoding.UTF8);
                Connected = true;
                Write(new SockFrame { Type = "hello", ClientId = ClientID });
                new Thread(() => ReadLoop(client, reader)) { IsBackground = true, Name = "SockClient" }.Start();
                OnConnected?.Invoke(this, EventArgs.Empty);
                return true;
            }
            catch (Exception ex)
            {
                Connected = false;
                RaiseError(ex);
                return false;
            }
        }

        public void Close()
        {
            var client = _client;
            if (client != null) client.Close();
        }

        public void Send(MessageDataPacket message)
        {
            Write(new SockFrame { Type = "message", ClientId = ClientID, Message = message });
        }

        private void Write(SockFrame frame)
        {
            var line = Serialization.Serialize(frame).Replace("\r", "").Replace("\n", "");
            lock (_sendLock)
                _writer.WriteLine(line);
        }

        private void ReadLoop(TcpClient client, StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0) continue;
                    var frame = (SockFrame)Serialization.Deserialize(line, typeof(SockFrame));
                    ThreadPool.QueueUserWorkItem(_ => Handle(frame));
                }
            }
            catch (Exception ex)
            {
                if (client.Connected) RaiseError(ex);
            }
            finally
            {
                Connected = false;
                client.Close();
                OnClosed?.Invoke(this, EventArgs.Empty);
            }
        }

        private void Handle(SockFrame frame)
        {
            try
            {
                if (frame.Type == "message" && frame.Message != null)
                {
                    OnMessageReceived?.Invoke(this, new MessageReceivedEventArgs(frame.Message));
                }
                else if (frame.Type == "invoke" && frame.Invoke != null)
                {
                    var args = new InvokeMessageEventArgs(frame.Invoke);
                    var reply = new SockFrame { Type = "return", Id = frame.Id, ClientId = ClientID };
                    try
                    {
                        OnServerInvoking?.Invoke(this, args);
                        reply.Data = args.ReturnData;
                    }
                    catch (Exception ex)
                    {
                        reply.Error = (ex.InnerException ?? ex).Message;
                    }
                    Write(reply);
                }
            }
            catch (Exception ex)
            {
                RaiseError(ex);
            }
        }

        private void RaiseError(Exception ex)
        {
            OnError?.Invoke(this, new ErrorEventArgs(ex));
        }
    }
}
