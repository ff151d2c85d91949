// Stand-in for CSock.Computer (outside socket client library): the facts about this machine that the
// heartbeat sends to the server.
using System;
using System.Diagnostics;

namespace CSock
{
    public class Computer
    {
        private static readonly Computer _instance = new Computer();

        public static Computer Instance { get { return _instance; } }

        public string MachineName { get; private set; }
        public string OSVersion { get; private set; }
        public int ProcessorCount { get; private set; }
        public long WorkingSet { get; private set; }
        public DateTime Time { get; private set; }

        private Computer()
        {
            Refresh();
        }

        public void Refresh()
        {
            MachineName = Environment.MachineName;
            OSVersion = Environment.OSVersion.ToString();
            ProcessorCount = Environment.ProcessorCount;
            WorkingSet = Process.GetCurrentProcess().WorkingSet64;
            Time = DateTime.Now;
        }
    }

    /// <summary>JSON for the frames and invoke results; the host supplies it (SockClient.Serialization).</summary>
    public interface IJsonSerialization
    {
        object Deserialize(string json, Type dataType);
        string Serialize(object obj);
        string Serialize(object[] array);
    }
}
