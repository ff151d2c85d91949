// Stands in for SQL Server: a TDS server on 127.0.0.1 that SqlClient connects to. Each login's
// database name picks (or creates) a SQLite file <dataDir>/<database>.db.
// Usage: dotnet SqlServerStandIn.dll <port> [dataDir]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        public static string DataDir;

        static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
            DataDir = Path.GetFullPath(args.Length > 1 ? args[1] : "sqldata");
            Directory.CreateDirectory(DataDir);
            SQLitePCL.Batteries_V2.Init();
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + ", data in " + DataDir);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                var t = new Thread(() => new Session(client).Run()) { IsBackground = true };
                t.Start();
            }
        }
    }

    /// <summary>One client connection: login, then requests until the socket closes.</summary>
    class Session
    {
        readonly TcpClient _client;
        readonly TdsStream _ts;
        Engine _engine;
        public const string ServerName = "STANDIN";

        public Session(TcpClient c) { _client = c; _client.NoDelay = true; _ts = new TdsStream(c.GetStream()); }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte type = _ts.ReadMessage(out var body);
                    if (_ts.ResetConnection) _engine?.Reset();
                    switch (type)
                    {
                        case PacketType.PreLogin: PreLogin(); break;
                        case PacketType.Login7: Login(body); break;
                        case PacketType.SqlBatch: Reply(w => _engine.Batch(w, body)); break;
                        case PacketType.Rpc: Reply(w => _engine.Rpc(w, body)); break;
                        case PacketType.TransactionManager: Reply(w => _engine.TransactionRequest(w, body)); break;
                        case PacketType.BulkLoad: Reply(w => _engine.BulkLoad(w, body)); break;
                        case PacketType.Attention: { var w = new TdsWriter(); w.Done(Token.Done, 0x20, 0, 0); _ts.WriteMessage(PacketType.Reply, w.ToArray()); break; }
                        default: throw new IOException("unexpected packet type " + type);
                    }
                }
            }
            catch (EndOfStreamException) { }
            catch (IOException) { }
            catch (Exception e) { Console.Error.WriteLine("session ended: " + e); }
            finally { _engine?.Dispose(); _client.Close(); }
        }

        void Reply(Action<TdsWriter> act)
        {
            var w = new TdsWriter();
            act(w);
            _ts.WriteMessage(PacketType.Reply, w.ToArray());
        }

        void PreLogin()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS
            var opts = new List<(byte, byte[])> {
                (0, new byte[] { 11, 0, 0x0C, 0x38, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, new byte[0]), (4, new byte[] { 0 }) };
            var w = new TdsWriter();
            int off = opts.Count * 5 + 1;
            foreach (var (tok, data) in opts) { w.U8(tok); w.U8(off >> 8); w.U8(off); w.U8(data.Length >> 8); w.U8(data.Length); off += data.Length; }
            w.U8(0xFF);
            foreach (var (_, data) in opts) w.Raw(data);
            _ts.WriteMessage(PacketType.Reply, w.ToArray());
        }

        void Login(byte[] b)
        {
            var r = new TdsReader(b);
            int packetSize = BitConverter.ToInt32(b, 8);
            string Field(int at) { int ib = BitConverter.ToUInt16(b, at), cch = BitConverter.ToUInt16(b, at + 2); return Encoding.Unicode.GetString(b, ib, cch * 2); }
            string db = Field(68);
            if (string.IsNullOrEmpty(db)) db = "master";
            var w = new TdsWriter();
            try
            {
                _engine = new Engine(db);
            }
            catch (Exception e)
            {
                w.Error(new SqlError(4060, "Cannot open database \"" + db + "\" requested by the login. " + e.Message), ServerName);
                w.Done(Token.Done, 0x02, 0, 0);
                _ts.WriteMessage(PacketType.Reply, w.ToArray());
                return;
            }
            if (packetSize < 512 || packetSize > 32767) packetSize = 4096;
            w.EnvChange(1, db, "master");
            w.EnvChange(7, TdsType.DefaultCollation, new byte[0]);
            w.EnvChange(2, "us_english", "");
            var ack = new TdsWriter();
            ack.U8(1); ack.Raw(new byte[] { 0x74, 0, 0, 4 }); ack.BVarChar("Microsoft SQL Server"); ack.Raw(new byte[] { 11, 0, 0x0C, 0x38 });
            var ab = ack.ToArray();
            w.U8(Token.LoginAck); w.U16(ab.Length); w.Raw(ab);
            w.EnvChange(4, packetSize.ToString(), "4096");
            w.Done(Token.Done, 0, 0, 0);
            _ts.WriteMessage(PacketType.Reply, w.ToArray());
            _ts.PacketSize = packetSize;
        }
    }
}
