// The program's version, read by EVMETOREngine.Version and compared with head office's by PreUpgrader.
using System.Reflection;

[assembly: AssemblyTitle("JALVINO.SH.Service")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
