using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Setup.Tests
{
    /// <summary>006 InstallExtScripts through the InstallUtil stand-in.</summary>
    public class InstallExtScriptsTests
    {
        private const string Startup = "Calvimex8.0/AdobeFrameMaker2022/scripts/startup/";
        private const string Cfg = "CalvimexFM2022Startup.cfg";
        /// <summary>
        /// Text outside the two marker comments must survive. Only the part between them is
        /// replaced.
        /// </summary>
        private const string OldCfg = "var keep = 1;\n/* dynamic part added by the installer starts here */\nOLD = 1;\n/* dynamic part added by the installer ends here */\n";

        [Fact]
        public void InstallReplacesTheInstallerBlockOfBothStartupConfigsAndRefreshesTheBatch()
        {
            using (var sandbox = new Sandbox())
            {
                // FM 2022 maps to registry key 17. FMHome there names the FM folder whose startup
                // copy of the config is rewritten too.
                sandbox.SetValue(@"SOFTWARE\Adobe\FrameMaker\17", "FMHome", sandbox.PathOf("FM"));
                sandbox.Write(Startup + Cfg, OldCfg);
                sandbox.Write("FM/startup/" + Cfg, OldCfg);
                sandbox.Write(Startup + "InstallStartups.bat", "old");

                Sandbox.Run("InstallExtScripts", "/target=" + sandbox.Root, "/fmversion=2022");
                // The second run checks that the block is replaced rather than appended, so the
                // start marker must occur only once.
                Sandbox.Run("InstallExtScripts", "/target=" + sandbox.Root, "/fmversion=2022");

                const string constants = "calvimexStartup.Config.FN_FM_ScriptConstants.";
                foreach (var cfg in new[] { sandbox.Read(Startup + Cfg), sandbox.Read("FM/startup/" + Cfg) })
                {
                    Assert.StartsWith("var keep = 1;", cfg);
                    Assert.DoesNotContain("OLD", cfg);
                    Assert.Single(Regex.Matches(cfg, "installer starts here").Cast<Match>());
                    // ROOT_PATH ends in a backslash and has every backslash doubled, as in a
                    // script string literal.
                    Assert.Contains(constants + "ROOT_PATH=\"" + (sandbox.PathOf("Calvimex8.0") + @"\AdobeFrameMaker2022\").Replace(@"\", @"\\") + "\";", cfg);
                    // FMHOME_PATH keeps the registry value as it is; only the appended trailing
                    // backslash is doubled.
                    Assert.Contains(constants + "FMHOME_PATH=\"" + sandbox.PathOf("FM") + "\\\\\";", cfg);
                    foreach (var name in new[] { "CUSTOM_SCRIPTS_PATH", "CALVIMEX_SCRIPTS_PATH", "LIB_SCRIPTS_PATH", "SAMPLES_SCRIPTS_PATH", "FMSCRIPTSTARTUP_PATH", "COMMON_LIB_PATH" })
                    {
                        Assert.Contains(constants + name + "=\"", cfg);
                    }
                }
                // The batch is rewritten: its xcopy copies the product's startup config into FM's
                // startup folder with /Y.
                var bat = sandbox.Read(Startup + "InstallStartups.bat");
                Assert.Contains("xcopy \"" + sandbox.PathOf("Calvimex8.0") + @"\AdobeFrameMaker2022\scripts\startup\" + Cfg + "\" \"" + sandbox.PathOf("FM") + @"\startup\"" /Y", bat);
                Assert.Contains("CalvimexFM2022Startup.jsxbin", bat);
            }
        }

        [Fact]
        public void InstallFailsAndKeepsAStartupConfigThatCannotBeRead()
        {
            using (var sandbox = new Sandbox())
            {
                sandbox.SetValue(@"SOFTWARE\Adobe\FrameMaker\17", "FMHome", sandbox.PathOf("FM"));
                sandbox.Write(Startup + Cfg, OldCfg);

                // Another program holds the file open for reading and lets others only write.
                using (new FileStream(sandbox.PathOf(Startup + Cfg), FileMode.Open, FileAccess.Read, FileShare.Write))
                {
                    Assert.ThrowsAny<Exception>(() => Sandbox.Run("InstallExtScripts", "/target=" + sandbox.Root, "/fmversion=2022"));
                }

                // Install must fail before writing, so the unreadable file keeps its old content
                // even though the lock allows writes.
                Assert.Equal(OldCfg, sandbox.Read(Startup + Cfg));
            }
        }

        [Fact]
        public void UninstallDeletesBothStartupConfigsAndTheCalvimexLinesOfScriptingCfg()
        {
            // APPDATA is pointed at the sandbox so that SCRIPTING.cfg edits hit test copies. The
            // finally block restores it even when Run throws.
            var appData = Environment.GetEnvironmentVariable("APPDATA");
            using (var sandbox = new Sandbox())
            {
                sandbox.SetValue(@"SOFTWARE\Adobe\FrameMaker\17", "FMHome", sandbox.PathOf("FM"));
                sandbox.Write(Startup + Cfg, OldCfg);
                sandbox.Write("FM/startup/" + Cfg, OldCfg);
                sandbox.Write(Startup + "Other.cfg", "other");
                foreach (var version in new[] { "2022", "17" })
                {
                    // The year folder and the registry number folder are both cleaned. Every line
                    // naming Calvimex is dropped, wherever the name appears in the line.
                    sandbox.Write("AppData/Adobe/FrameMaker/" + version + "/SCRIPTING.cfg", "Keep.jsx\nC:\\Calvimex\\Start.jsx\nAlso.jsx\nCalvimexFM.jsx\n");
                }
                Environment.SetEnvironmentVariable("APPDATA", sandbox.PathOf("AppData"));
                try
                {
                    Sandbox.Run("InstallExtScripts", "/u", "/target=" + sandbox.Root, "/fmversion=2022");
                }
                finally
                {
                    Environment.SetEnvironmentVariable("APPDATA", appData);
                }

                Assert.False(sandbox.Exists(Startup + Cfg));
                Assert.False(sandbox.Exists("FM/startup/" + Cfg));
                // Only the named startup config is deleted; other files in the folder stay.
                Assert.True(sandbox.Exists(Startup + "Other.cfg"));
                foreach (var version in new[] { "2022", "17" })
                {
                    Assert.Equal(new[] { "Keep.jsx", "Also.jsx" }, sandbox.Read("AppData/Adobe/FrameMaker/" + version + "/SCRIPTING.cfg").Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));
                }
            }
        }
    }
}
