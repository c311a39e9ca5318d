using System.IO;
using Xunit;

namespace Setup.Tests
{
    /// <summary>001 Register through the InstallUtil stand-in.</summary>
    public class RegisterTests
    {
        private const string Key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\LicenseModule.exe";

        [Fact]
        public void InstallWritesTheKeyAndCommitDeletesTheEarlierFolderWithItsEmptyParent()
        {
            using (var sandbox = new Sandbox())
            {
                sandbox.Write(@"old/LicenseManager/LicenseModule.exe", "old");
                // Run goes through install and commit. Commit deletes the folder the earlier Path
                // named, and its parent once empty.
                sandbox.SetValue(Key, "Path", sandbox.PathOf("old") + @"\LicenseManager\");

                Sandbox.Run("Register", "/target=" + sandbox.PathOf("New"));

                var licMan = sandbox.PathOf("New") + @"\LicenseManager\";
                // The default value holds the exe path, and Path keeps its trailing backslash.
                Assert.Equal(licMan + "LicenseModule.exe", Sandbox.GetValue(Key, ""));
                Assert.Equal(licMan, Sandbox.GetValue(Key, "Path"));
                Assert.Equal("true", Sandbox.GetValue(Key, "Blowfish"));
                Assert.Equal("/lizenz_server.php", Sandbox.GetValue(Key, "PHP_PATH"));
                Assert.Equal("licensemanager.vendor.example", Sandbox.GetValue(Key, "SERVER_IP"));
                Assert.Equal("80", Sandbox.GetValue(Key, "SERVER_PORT"));
                // OldPath only carries the earlier folder from install to commit and is gone
                // afterwards.
                Assert.Null(Sandbox.GetValue(Key, "OldPath"));
                Assert.False(Directory.Exists(sandbox.PathOf("old")));
            }
        }

        [Fact]
        public void CommitKeepsAParentThatStillHoldsFiles()
        {
            using (var sandbox = new Sandbox())
            {
                sandbox.Write(@"old/LicenseManager/LicenseModule.exe", "old");
                // A parent that still holds files is kept; only the LicenseManager folder goes.
                sandbox.Write(@"old/other.txt", "other");
                sandbox.SetValue(Key, "Path", sandbox.PathOf("old") + @"\LicenseManager\");

                Sandbox.Run("Register", "/target=" + sandbox.PathOf("New"));

                Assert.False(Directory.Exists(sandbox.PathOf("old/LicenseManager")));
                Assert.True(sandbox.Exists("old/other.txt"));
            }
        }

        [Fact]
        public void UninstallDeletesTheKey()
        {
            using (var sandbox = new Sandbox())
            {
                sandbox.SetValue(Key, "Path", @"C:\Prog\LicenseManager\");

                Sandbox.Run("Register", "/u", "/target=" + sandbox.PathOf("New"));

                // Uninstall deletes the whole key, not just its values.
                Assert.Null(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Key));
            }
        }
    }
}
