extern alias FinishInstallation;
using System.Configuration.Install;
using Finisher.Core;
using Xunit;

namespace Setup.Tests
{
    /// <summary>
    /// The error paths and rules the jobs rest on: no exception escapes the host, and what the
    /// installers cannot use leaves files and registry as they were.
    /// </summary>
    public class RulesTests
    {
        private const string LicManKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\LicenseModule.exe";

        [Fact]
        public void AMissingTargetOrAiTargetLeavesEverythingAsItWas()
        {
            using (var sandbox = new Sandbox())
            {
                sandbox.SetValue(LicManKey, null, null);
                sandbox.SetValue(@"SOFTWARE\TELROREX\Calvimex7.0\Illustrator\Modules\Core", "Version", "7");
                sandbox.PlaceLicManSetup(@"Calvimex7.0/_Installers");
                sandbox.Write("Calvimex7.0/CalvimexLicMan.cfg", "kept");
                var files = sandbox.Files();

                // Without target or AiTarget each job must return without throwing and leave
                // registry and files as they were.
                Sandbox.Run("Register");
                Sandbox.Run("AIFinishInstallation");
                Sandbox.Run("CreateESLicManConfigFile");
                Sandbox.Run("CreateESLicManConfigFile", "/u");

                Assert.Null(Sandbox.GetValue(LicManKey, ""));
                Assert.Null(Sandbox.GetValue(LicManKey, "Path"));
                Assert.Null(Sandbox.GetValue(@"SOFTWARE\TELROREX\Calvimex7.0\Illustrator\Modules\Core", "Stamp"));
                // Gives a setup started in the background time to write its log before the file
                // lists are compared.
                System.Threading.Thread.Sleep(500);
                Assert.Equal(files, sandbox.Files());
            }
        }

        [Fact]
        public void AnFmVersionNoPartSupportsLeavesTheFilesAsTheyWere()
        {
            using (var sandbox = new Sandbox())
            {
                InstallToolbarTests.Prepare(sandbox);
                sandbox.Write("Calvimex8.0/AdobeFrameMaker2022/scripts/startup/CalvimexFM2022Startup.cfg", "var keep = 1;\n");
                sandbox.Write("FM/startup/CalvimexFM2022Startup.cfg", "var keep = 1;\n");
                var files = sandbox.Files();

                // No part supports FM 2019, so both jobs must leave every file unchanged.
                Sandbox.Run("InstallExtScripts", "/target=" + sandbox.Root, "/fmversion=2019");
                InstallToolbarTests.Run(sandbox, "/fmversion=2019");

                Assert.Equal(files, sandbox.Files());
            }
        }

        [Fact]
        public void InstallationPathIsTrimmedCollapsedAndEndsInOneBackslash()
        {
            var context = new InstallContext();
            // Without a target the default relative path is returned.
            Assert.Equal(@"fminit\plugins\toolbox\", Utils.GetInstallationPath(context));
            // Spaces are trimmed, doubled backslashes collapsed and one trailing backslash kept: "
            // C:\\Prog\\  " becomes C:\Prog\.
            context.Parameters["target"] = @"  C:\\Prog\\  ";
            Assert.Equal(@"C:\Prog\", Utils.GetInstallationPath(context));
            Assert.Equal(@"C:\Prog\Calvimex8.0\AdobeFrameMaker2022\", Utils.GetInstallationPath(context, @"Calvimex8.0\AdobeFrameMaker2022"));
            // The leading UNC backslashes must survive the collapsing, checked on the
            // FinishInstallation copy of Utils through the extern alias.
            context.Parameters["target"] = @"\\server\share";
            Assert.Equal(@"\\server\share\", FinishInstallation::Finisher.Core.Utils.GetInstallationPath(context));
        }

        [Fact]
        public void FramemakerVersionDefaultsTo17DropsX64AndMapsYearsToRegistryKeys()
        {
            var context = new InstallContext();
            Assert.Equal("17", Utils.GetFramemakerVersion(context));
            // The value is trimmed and the suffix dropped in any case: " 2022X64 " becomes 2022.
            context.Parameters["fmversion"] = " 2022X64 ";
            Assert.Equal("2022", Utils.GetFramemakerVersion(context));
            // Years map to registry keys, 2022 to 17 and 2015 to 13. A non-year passes through,
            // null gives empty, and an unknown key has no ini file.
            Assert.Equal("17", Utils.FramemakerVersionToRegVersion("2022"));
            Assert.Equal("13", Utils.FramemakerVersionToRegVersion("2015"));
            Assert.Equal("15", Utils.FramemakerVersionToRegVersion("15"));
            Assert.Equal(string.Empty, Utils.FramemakerVersionToRegVersion(null));
            Assert.Equal(string.Empty, Utils.GetFramemakerIniFile("99"));
        }
    }
}
