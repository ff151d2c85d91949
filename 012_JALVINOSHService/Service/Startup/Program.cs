/*
 * Entry point: builds the engine, which reads the boot type from the first argument
 * (-Config, -Service or -Upgrade <argument>) and runs that type's boot task. Windows names the
 * default domain after the program file (the engine's version and the upgrader's backup read it);
 * Mono leaves it unnamed, so it is named here first.
 */
using System;
using System.IO;
using System.Reflection;

namespace JALVINO.SH.Service
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (string.IsNullOrEmpty(AppDomain.CurrentDomain.SetupInformation.ApplicationName))
                ((AppDomainSetup)typeof(AppDomain).GetMethod("getSetup", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(AppDomain.CurrentDomain, null)).ApplicationName = Path.GetFileName(typeof(Program).Assembly.Location);
            EVMETOREngine.Initialize(false);
        }
    }
}
