using Xunit;

namespace Setup.Tests
{
    /// <summary>003 CreateESLicManConfigFile through the InstallUtil stand-in.</summary>
    public class CreateESLicManConfigFileTests
    {
        private const string Key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\LicenseModule.exe";

        [Fact]
        public void InstallWritesTheConfigIntoEachCalvimexFolderAndUninstallDeletesAll()
        {
            using (var sandbox = new Sandbox())
            {
                sandbox.SetValue(Key, "Path", @"C:\Prog\LicenseManager\");
                // The config is expected in folders named like Calvimex at any depth and in any
                // case, including the calvimexTools parent. It is not expected in lib, Other or
                // the root.
                foreach (var folder in new[] { "Calvimex7.0", "calvimexTools/lib/CalvimexDeep", "Other" })
                {
                    sandbox.Write(folder + "/readme.txt", "x");
                }

                Sandbox.Run("CreateESLicManConfigFile", "/AiTarget=" + sandbox.Root);

                // The registry Path is written with every backslash doubled, so C:\Prog\ becomes
                // C:\\Prog\\.
                const string content = "{LicManRootDir : \"C:\\\\Prog\\\\LicenseManager\\\\\"}";
                Assert.Equal(content, sandbox.Read("Calvimex7.0/CalvimexLicMan.cfg"));
                Assert.Equal(content, sandbox.Read("calvimexTools/CalvimexLicMan.cfg"));
                Assert.Equal(content, sandbox.Read("calvimexTools/lib/CalvimexDeep/CalvimexLicMan.cfg"));
                Assert.False(sandbox.Exists("calvimexTools/lib/CalvimexLicMan.cfg"));
                Assert.False(sandbox.Exists("Other/CalvimexLicMan.cfg"));
                Assert.False(sandbox.Exists("CalvimexLicMan.cfg"));

                // Uninstall deletes the config from every folder, even Other where install wrote
                // none, and leaves other files alone.
                sandbox.Write("Other/CalvimexLicMan.cfg", content);
                Sandbox.Run("CreateESLicManConfigFile", "/u", "/AiTarget=" + sandbox.Root);

                foreach (var folder in new[] { "Calvimex7.0", "calvimexTools", "calvimexTools/lib/CalvimexDeep", "Other" })
                {
                    Assert.False(sandbox.Exists(folder + "/CalvimexLicMan.cfg"));
                }
                Assert.True(sandbox.Exists("Other/readme.txt"));
            }
        }
    }
}
