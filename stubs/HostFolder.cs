// Stand-in support for machines without Windows: where the WMI and Event Log stand-ins
// (stubs/) read their host data. Not part of HardwareDiag on Windows.
using System;
using System.IO;

namespace HardwareDiag.Stubs
{
    internal static class HostFolder
    {
        // HARDWAREDIAG_HOST, else host/ beside HardwareDiag.exe
        public static string PathOf(string fileName)
        {
            string dir = Environment.GetEnvironmentVariable("HARDWAREDIAG_HOST");
            if (string.IsNullOrEmpty(dir))
                dir = Path.Combine(Path.GetDirectoryName(typeof(HostFolder).Assembly.Location), "host");
            return Path.Combine(dir, fileName);
        }
    }
}
