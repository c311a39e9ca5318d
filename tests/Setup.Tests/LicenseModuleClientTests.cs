using System.Diagnostics;
using System.IO;
using Xunit;

namespace Setup.Tests
{
    /// <summary>
    /// 004 run as a user runs it: the built exe under mono, with its own temp folder.
    /// </summary>
    public class LicenseModuleClientTests
    {
        private static int Run(Sandbox sandbox, out string output, params string[] args)
        {
            // The built exe runs under mono from the bin folder. TMPDIR sends the
            // LicMan_<module>.txt report into the sandbox.
            var info = new ProcessStartInfo("mono", "Calvimex.LicenseModule.Client.exe " + string.Join(" ", args))
            {
                WorkingDirectory = Sandbox.Bin,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            info.EnvironmentVariables["TMPDIR"] = sandbox.Root;
            using (var process = Process.Start(info))
            {
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // An exit code of -1 arrives as 255 because Unix keeps only the low byte, so it is
                // mapped back.
                return process.ExitCode == 255 ? -1 : process.ExitCode;
            }
        }

        [Fact]
        public void CheckReportsTheModuleNotValidInConsoleFileAndExitCode()
        {
            using (var sandbox = new Sandbox())
            {
                // The report file is named after the module only; the suffix x does not appear in
                // its name.
                Assert.Equal(-1, Run(sandbox, out var output, "-check", "Core", "-licfileSuffix=x"));
                Assert.Contains("Module: Core", output);
                Assert.Contains("Status: not valid", output);
                var file = File.ReadAllText(Path.Combine(sandbox.Root, "LicMan_Core.txt"));
                Assert.Contains("Core = not valid", file);
                Assert.Contains("status=error", file);
            }
        }

        [Fact]
        public void ActivateAndDeactivateReportTheRefusalWithExitCodeMinusOne()
        {
            using (var sandbox = new Sandbox())
            {
                foreach (var command in new[] { "-activate", "-deactivate" })
                {
                    Assert.Equal(-1, Run(sandbox, out var output, command));
                    Assert.Contains("Error checking license", output);
                    Assert.Contains("refused", output);
                }
            }
        }

        [Fact]
        public void NoArgumentOrCheckWithoutModulePrintsTheUsage()
        {
            using (var sandbox = new Sandbox())
            {
                // No argument, -check without a module and an unknown option all print the usage
                // and exit 0.
                foreach (var args in new[] { new string[0], new[] { "-check" }, new[] { "-unknown" } })
                {
                    Assert.Equal(0, Run(sandbox, out var output, args));
                    Assert.Contains("Calvimex License Check - Usage", output);
                }
            }
        }
    }
}
