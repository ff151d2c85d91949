using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("PubConsoleTests")]
