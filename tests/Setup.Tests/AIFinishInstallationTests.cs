using Xunit;

namespace Setup.Tests
{
    /// <summary>002 AIFinishInstallation through the InstallUtil stand-in.</summary>
    public class AIFinishInstallationTests
    {
        /// <summary>
        /// Both the native and the Wow6432Node registry view are seeded and checked, so the job
        /// must stamp the items under each root.
        /// </summary>
        private static readonly string[] Roots = { @"SOFTWARE\TELROREX\Calvimex7.0\Illustrator", @"SOFTWARE\Wow6432Node\TELROREX\Calvimex7.0\Illustrator" };

        [Fact]
        public void InstallStampsEveryItemKeepsAStampAndStartsTheSetupQuietly()
        {
            using (var sandbox = new Sandbox())
            {
                foreach (var root in Roots)
                {
                    sandbox.SetValue(root + @"\Modules\Core", "Version", "7");
                    // Export already has a Stamp, and the assertion below expects it kept rather
                    // than replaced with today's.
                    sandbox.SetValue(root + @"\Modules\Export", "Stamp", "SSSSSSSS");
                    sandbox.SetValue(root + @"\Scripts\Batch", "Version", "7");
                }
                var log = sandbox.PlaceLicManSetup(@"Calvimex7.0/_Installers");

                Sandbox.Run("AIFinishInstallation", "/target=" + sandbox.Root);

                foreach (var root in Roots)
                {
                    Assert.Equal(Sandbox.TodayStamp(), Sandbox.GetValue(root + @"\Modules\Core", "Stamp"));
                    Assert.Equal(Sandbox.TodayStamp(), Sandbox.GetValue(root + @"\Scripts\Batch", "Stamp"));
                    Assert.Equal("SSSSSSSS", Sandbox.GetValue(root + @"\Modules\Export", "Stamp"));
                }
                // The setup runs apart from the job, so the test waits for its log, which must
                // hold exactly "/quiet".
                Assert.Equal("/quiet", Sandbox.WaitForFile(log).Trim());
            }
        }
    }
}
