/*
 * Entry point: builds the engine, which reads the boot type from the first argument
 * (-Config, -Service or -Upgrade <argument>) and runs that type's boot task.
 */
namespace JALVINO.SH.Service
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            EVMETOREngine.Initialize(false);
        }
    }
}
