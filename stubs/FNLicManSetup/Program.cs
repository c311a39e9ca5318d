// Stand-in for the licence-manager setup FNLicManSetup.exe that 002 and 005 start after
// installing: it only appends its command line to FNLicManSetup.log beside itself.
using System;
using System.IO;
using System.Reflection;

namespace FNLicManSetup
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var log = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "FNLicManSetup.log");
            File.AppendAllText(log, string.Join(" ", args) + Environment.NewLine);
        }
    }
}
