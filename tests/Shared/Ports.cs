// Test helper: a TCP port on 127.0.0.1 that is free at the moment, for a stand-in server a test starts.
using System.Net;
using System.Net.Sockets;

namespace Shared
{
    public static class Ports
    {
        public static int Free()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
