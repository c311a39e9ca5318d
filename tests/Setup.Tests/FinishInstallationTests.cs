using Xunit;

namespace Setup.Tests
{
    /// <summary>005 FinishInstallation through the InstallUtil stand-in.</summary>
    public class FinishInstallationTests
    {
        private const string Root = @"SOFTWARE\TELROREX\Calvimex8.0\FrameMaker";

        [Fact]
        public void InstallStampsSetsLoadOrderCopiesAndMovesTheActivationFileAndStartsTheSetup()
        {
            using (var sandbox = new Sandbox())
            {
                // After the run HelpAbout must have LoadOrder 6, one past the highest seeded value
                // (5 on 3DServi.dll).
                sandbox.SetValue(Root + @"\Modules\3DServi.dll", "LoadOrder", 5);
                sandbox.SetValue(Root + @"\Modules\HelpAbout", "LoadOrder", 2);
                sandbox.SetValue(Root + @"\Modules\Export", "Stamp", "SSSSSSSS");
                sandbox.SetValue(Root + @"\Scripts\Batch", "Version", "8");
                // This activation file from the 1.0 tree must be copied into the x64 plugins
                // folder of the 2022 tree, because fmversion is 2022x64.
                sandbox.Write("Calvimex1.0/AdobeFrameMaker10/plugins/FN10W.xml", "activation");
                sandbox.Write("Calvimex8.0/AdobeFrameMaker2022/plugins/x64/toolbox.dll", "x");
                // The FN10W.xml already in the 2022 plugins folder must be moved to
                // LicenseManager, so its old place must be empty afterwards.
                sandbox.Write("Calvimex8.0/AdobeFrameMaker2022/plugins/FN10W.xml", "plugin activation");
                sandbox.Write("LicenseManager/LicenseModule.exe", "x");
                var log = sandbox.PlaceLicManSetup("Calvimex8.0/_Installers");

                Sandbox.Run("FinishInstallation", "/target=" + sandbox.Root, "/fmversion=2022x64");

                foreach (var item in new[] { @"\Modules\3DServi.dll", @"\Modules\HelpAbout", @"\Scripts\Batch" })
                {
                    Assert.Equal(Sandbox.TodayStamp(), Sandbox.GetValue(Root + item, "Stamp"));
                }
                Assert.Equal("SSSSSSSS", Sandbox.GetValue(Root + @"\Modules\Export", "Stamp"));
                Assert.Equal(6, Sandbox.GetValue(Root + @"\Modules\HelpAbout", "LoadOrder"));
                Assert.Equal("activation", sandbox.Read("Calvimex8.0/AdobeFrameMaker2022/plugins/x64/FN10W.xml"));
                Assert.Equal("plugin activation", sandbox.Read("LicenseManager/FN10W.xml"));
                Assert.False(sandbox.Exists("Calvimex8.0/AdobeFrameMaker2022/plugins/FN10W.xml"));
                Assert.Equal("/quiet", Sandbox.WaitForFile(log).Trim());
            }
        }
    }
}
