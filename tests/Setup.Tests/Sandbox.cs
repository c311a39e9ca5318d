using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Xunit;

// The registry is one per machine, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Setup.Tests
{
    /// <summary>
    /// A temp folder and the registry keys a test adds, both removed at the end.
    /// </summary>
    internal sealed class Sandbox : IDisposable
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        private readonly List<string> _keys = new List<string>();

        public Sandbox()
        {
            Root = Path.Combine(Path.GetTempPath(), "setup-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
        }

        public string Root { get; }

        public string PathOf(string relative) => Path.Combine(Root, relative);

        public string Write(string relative, string content)
        {
            var path = PathOf(relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        public string Read(string relative) => File.ReadAllText(PathOf(relative));

        public bool Exists(string relative) => File.Exists(PathOf(relative));

        /// <summary>Every file under the folder with its content.</summary>
        public Dictionary<string, string> Files() => Directory.GetFiles(Root, "*", SearchOption.AllDirectories).ToDictionary(f => f, File.ReadAllText);

        /// <summary>Sets a value under HKLM, creating the key; the key goes at the end.</summary>
        public void SetValue(string key, string name, object value)
        {
            if (!_keys.Contains(key)) _keys.Add(key);
            using (var created = Registry.LocalMachine.CreateSubKey(key))
            {
                if (name != null) created.SetValue(name, value);
            }
        }

        public static object GetValue(string key, string name)
        {
            using (var open = Registry.LocalMachine.OpenSubKey(key))
            {
                return open?.GetValue(name);
            }
        }

        /// <summary>Puts the licence-manager setup stand-in where 002 and 005 start it.</summary>
        public string PlaceLicManSetup(string folder)
        {
            Directory.CreateDirectory(PathOf(folder));
            File.Copy(Path.Combine(Bin, "FNLicManSetup.exe"), Path.Combine(PathOf(folder), "FNLicManSetup.exe"));
            return Path.Combine(PathOf(folder), "FNLicManSetup.log");
        }

        /// <summary>The setup is started without waiting, so its log is waited for.</summary>
        public static string WaitForFile(string path)
        {
            for (var i = 0; i < 150 && !File.Exists(path); i++) Thread.Sleep(100);
            Thread.Sleep(100);
            return File.ReadAllText(path);
        }

        /// <summary>Runs the InstallUtil stand-in on an installer assembly of the test output.</summary>
        public static void Run(string assembly, params string[] arguments)
        {
            var dll = Path.Combine(Bin, assembly + ".dll");
            Assert.Equal(0, InstallUtil.Program.Main(arguments.Concat(new[] { dll }).ToArray()));
        }

        /// <summary>The install-date stamp: each digit of yyyyMMdd as a fixed letter.</summary>
        public static string TodayStamp() => string.Concat(DateTime.Now.ToString("yyyyMMdd").Select(c => "SYZTECGMBH"[c - '0']));

        public void Dispose()
        {
            foreach (var key in _keys)
            {
                // Deletes the key, then each parent that it leaves empty.
                for (var path = key; path.Contains("\\"); path = path.Substring(0, path.LastIndexOf('\\')))
                {
                    using (var open = Registry.LocalMachine.OpenSubKey(path))
                    {
                        if (open != null && path != key && open.SubKeyCount + open.ValueCount > 0) break;
                    }
                    Registry.LocalMachine.DeleteSubKeyTree(path, false);
                }
            }
            Directory.Delete(Root, true);
        }
    }
}
