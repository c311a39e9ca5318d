/*
 * Derives installer settings from the install context and reads the host application's per-version
 * registry values. GetInstallationPath and GetFramemakerVersion normalize the "target" and
 * "fmversion" parameters. FramemakerVersionToRegVersion turns a year-style version into the subkey
 * name that the two registry readers open under HKLM\SOFTWARE. Each registry lookup swallows
 * failures and returns an empty string, so callers test for empty instead of catching.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Configuration.Install;
using System.IO;

namespace Finisher.Core
{
    public static class Utils
    {
        /// <summary>
        /// Year-style release names mapped to registry subkey names, e.g. "2019" to "15"; lookups
        /// use the default case-sensitive string comparer.
        /// </summary>
        static readonly IDictionary<string, string> fmVersionToRegVersionMap = new Dictionary<string, string>
        {
            {"2015", "13"},
            {"2017", "14"},
            {"2019", "15"},
            {"2020", "16"},
            {"2022", "17"}
        };

        private const string CalvimexRegistryPath = @"SOFTWARE\TELROREX\Calvimex8.0\FrameMaker";
        /// <summary>
        /// Relative, so when "target" is missing the returned path resolves against the process's
        /// current directory.
        /// </summary>
        private const string DefaultInstallationPath = @"fminit\plugins\toolbox\";
        public static string GetInstallationPath(InstallContext context, string suffix = null)
        {
            // Parameters gives null for an absent key, which IsNullOrEmpty treats like an empty
            // value; trimming happens after the choice, so a target of only spaces is kept and
            // ends up as a lone backslash.
            string path = string.IsNullOrEmpty(context.Parameters["target"]) ? DefaultInstallationPath : context.Parameters["target"];
            path = path.Trim();
            if (!string.IsNullOrEmpty(suffix))
            {
                path = Path.Combine(path, suffix);
            }

            // Collapses doubled backslashes, so "C:\\a\\\\b" becomes "C:\a\b"; a UNC prefix
            // "\\server" keeps its two backslashes.
            path = (path.StartsWith(@"\\") && !path.StartsWith(@"\\\\") ? @"\" : "") + path.Replace(@"\\", @"\");
            // Guarantees a trailing backslash so callers can append a name by plain concatenation,
            // e.g. "C:\Tools" becomes "C:\Tools\".
            if (!path.EndsWith(@"\"))
            {
                path += @"\";
            }

            return path;
        }

        public static string GetFramemakerVersion(InstallContext context)
        {
            string version = context.Parameters["fmversion"];
            if (string.IsNullOrEmpty(version))
            {
                // Default for an absent parameter; it is already a registry-style name, so
                // FramemakerVersionToRegVersion passes it through unchanged.
                version = "17";
            }
            // remove invalid whitespaces from version
            version = version.Trim();

            // remove x64
            if (version.ToLower().EndsWith("x64"))
            {
                // Case-insensitive suffix strip after trimming, so " 2022X64 " yields "2022"; a
                // value of only "x64" yields an empty string.
                version = version.Substring(0, version.Length - 3);
            }

            return version;
        }

        public static string GetFramemakerIniFile(string version)
        {
            try
            {
                // Get FrameMaker ini File
                RegistryKey adobe = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Adobe");
                // OpenSubKey returns null for a missing key, so the next call throws; the catch
                // turns any such gap into an empty result.
                RegistryKey frameMaker = adobe.OpenSubKey("FrameMaker");
                RegistryKey frameMakerVersion = frameMaker.OpenSubKey(version);
                string iniFile = frameMakerVersion.GetValue("IniFile", string.Empty).ToString();

                // Close registry handling and return FrameMaker ini File
                adobe.Close();
                frameMaker.Close();
                frameMakerVersion.Close();

                return iniFile;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return string.Empty;
        }

        public static string GetFramemakerInstallationPath(string version)
        {
            try
            {
                // Get FM installation dir from registry
                RegistryKey adobe = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Adobe");
                RegistryKey frameMaker = adobe.OpenSubKey("FrameMaker");
                RegistryKey frameMakerVersion = frameMaker.OpenSubKey(version);
                string fmHome = frameMakerVersion.GetValue("FMHome", string.Empty).ToString();

                // Close registry handling and return FrameMaker Installation Path
                adobe.Close();
                frameMaker.Close();
                frameMakerVersion.Close();

                return fmHome;
            }
            catch (Exception e){
                Console.WriteLine(e.Message);
            }

            return string.Empty;
        }

        public static string FramemakerVersionToRegVersion(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                return string.Empty;
            }

            string registryVersion;
            // Unmapped names pass through, so "12" stays "12" while "2022" becomes "17".
            if (!fmVersionToRegVersionMap.TryGetValue(version, out registryVersion))
            {
                registryVersion = version;
            }

            return registryVersion;
        }

        public static bool CheckIfInstallationIsGerman(string version)
        {
            string fmHome = GetFramemakerInstallationPath(version);

            // The short-circuit skips the probe when no home path was found, since combining with
            // an empty path would test a folder relative to the current directory.
            return !string.IsNullOrEmpty(fmHome) && Directory.Exists(Path.Combine(fmHome, "Beispiel"));
        }
    }
}
