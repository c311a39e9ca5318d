/*
 * Resolves install-time settings for a plugin installer from InstallContext parameters and the
 * local machine registry. GetInstallationPath builds the target folder from the "target"
 * parameter, and GetFramemakerVersion reads "fmversion". FramemakerVersionToRegVersion turns a
 * year-style version into the number that the two registry readers use as the version subkey name.
 * Both readers return an empty string on any failure, and CheckIfInstallationIsGerman builds on
 * the home folder reader.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;

namespace Finisher.Core
{
    static public class Utils
    {
        private const string CalvimexRegistryPath = @"SOFTWARE\TELROREX\Calvimex8.0\FrameMaker";
        /// <summary>
        /// Maps a year-style version to its registry subkey number, e.g. "2019" to "15"; lookups
        /// use exact, case-sensitive string matches.
        /// </summary>
        private static readonly IDictionary<string, string> fmVersionToRegVersionMap = new Dictionary<string, string>() {
            { "2015", "13" },
            { "2017", "14" },
            { "2019", "15" },
            { "2020", "16" },
            { "2022", "17" }
        };
        private const string DefaultInstallationPath = @"fminit\plugins\toolbox\";

        public static string GetInstallationPath(InstallContext context, string suffix = null)
        {
            // An absent or empty "target" falls back to the relative default, and the result
            // always ends in a backslash; e.g. suffix "x" with no target gives
            // "fminit\plugins\toolbox\x\".
            string returnValue = string.IsNullOrEmpty(context.Parameters["target"])
                                ? DefaultInstallationPath
                                : context.Parameters["target"];
            returnValue = returnValue.Trim();

            if (!string.IsNullOrEmpty(suffix))
            {
                returnValue = Path.Combine(returnValue, suffix);
            }

            // Collapses doubled separators, e.g. a target ending in "\" joined with a suffix, or a
            // parameter passed with escaped backslashes, so "C:\\Plugins\\x" becomes
            // "C:\Plugins\x". A UNC prefix "\\server" keeps its two backslashes.
            returnValue = (returnValue.StartsWith(@"\\") && !returnValue.StartsWith(@"\\\\") ? @"\" : "") + returnValue.Replace(@"\\", @"\");

            if (!returnValue.EndsWith(@"\"))
            {
                returnValue += @"\";
            }

            return returnValue;
        }

        public static string GetFramemakerVersion(InstallContext context)
        {
            string value = context.Parameters["fmversion"];
            // With no parameter the default is already a registry number rather than a year, so
            // FramemakerVersionToRegVersion passes it through unchanged.
            if (string.IsNullOrEmpty(value))
            {
                // sanity check
                value = "17";
            }

            value = value.Trim();

            // remove x64
            if (value.ToLower().EndsWith("x64"))
            {
                value = value.Substring(0, value.Length - 3);
            }

            return value;
        }

        public static string GetFramemakerIniFile(string version)
        {
            try
            {
                RegistryKey adobe = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Adobe");
                // A missing key makes OpenSubKey return null and the next call throws; the catch
                // turns that into an empty result.
                RegistryKey framemaker = adobe.OpenSubKey("FrameMaker");
                RegistryKey mainKey = framemaker.OpenSubKey(version);
                var value = mainKey.GetValue("IniFile", string.Empty).ToString();

                adobe.Close();
                framemaker.Close();
                mainKey.Close();

                return value;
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
                RegistryKey adobe = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Adobe");
                RegistryKey framemaker = adobe.OpenSubKey("FrameMaker");
                RegistryKey mainKey = framemaker.OpenSubKey(version);
                // Reads the home folder with the same failure handling as GetFramemakerIniFile, so
                // callers must treat an empty string as not found.
                var value = mainKey.GetValue("FMHome", string.Empty).ToString();

                adobe.Close();
                framemaker.Close();
                mainKey.Close();

                return value;
            }
            catch (Exception e)
            {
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

            string returnValue;

            // Unknown values pass through, so an already numeric "16" stays "16".
            if (!fmVersionToRegVersionMap.TryGetValue(version, out returnValue))
            {
                returnValue = version;
            }

            return returnValue;
        }

        public static bool CheckIfInstallationIsGerman(string version)
        {
            string path = GetFramemakerInstallationPath(version);

            // An empty home path, as returned on any registry failure, yields false without
            // touching the file system.
            return string.IsNullOrEmpty(path) ? false : Directory.Exists(Path.Combine(path, @"Beispiel"));
        }
    }
}
