using System;
using System.Configuration.Install;
using System.IO;
using System.Collections.Generic;

namespace Finisher.Core
{
    /// <summary>
    /// Static helpers that read installer parameters and the FrameMaker registry hive. Each lookup
    /// returns an empty string on failure instead of throwing.
    /// </summary>
    public static class Utils
    {
        private const string CalvimexRegistryPath = @"SOFTWARE\TELROREX\Calvimex8.0\FrameMaker";

        private const string DefaultInstallationPath = @"fminit\plugins\toolbox\";

        /// <summary>
        /// Returns the "target" parameter, or the default relative path when it is empty. The
        /// suffix is appended, doubled backslashes are collapsed and one trailing backslash is
        /// enforced. Example: "C:\X" with suffix "y" gives "C:\X\y\".
        /// </summary>
        public static string GetInstallationPath(InstallContext context, string suffix = null)
        {
            var target = string.IsNullOrEmpty(context.Parameters["target"]) ? DefaultInstallationPath : context.Parameters["target"];

            target = target.Trim();

            if (!string.IsNullOrEmpty(suffix))
            {
                target = Path.Combine(target, suffix);
            }

            // Collapses doubled separators, such as those produced when the target already ends in
            // a backslash. A UNC prefix "\\" keeps its two backslashes.
            target = (target.StartsWith(@"\\") && !target.StartsWith(@"\\\\") ? @"\" : "") + target.Replace(@"\\", @"\");

            if (!target.EndsWith(@"\"))
            {
                target = target + @"\";
            }

            return target;
        }

        /// <summary>
        /// The result is a registry key name such as "17", not a product year. A trailing "x64" is
        /// matched without regard to case, so "17x64" becomes "17".
        /// </summary>
        public static string GetFramemakerVersion(InstallContext context)
        {
            var fmversion = context.Parameters["fmversion"];

            // Use the default value when no version supplied.
            if (string.IsNullOrEmpty(fmversion))
            {
                fmversion = "17"; // The default is now fm2022
            }

            // Remove any white space.
            fmversion = fmversion.Trim();

            // Chop off the x64 bit if supplied.
            if (fmversion.ToLower().EndsWith("x64"))
            {
                fmversion = fmversion.Substring(0, fmversion.Length - 3);
            }

            // Return it.
            return fmversion;
        }

        /// <summary>
        /// Reads IniFile under HKLM\SOFTWARE\Adobe\FrameMaker\&lt;version&gt;. Any missing key
        /// causes a null dereference, which is caught, logged and turned into an empty result.
        /// </summary>
        public static string GetFramemakerIniFile(string version)
        {
            try
            {
                // Open the FrameMaker hive in the registry.
                var localMachine = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE");
                var adobe = localMachine.OpenSubKey("Adobe");
                var frameMaker = adobe.OpenSubKey("FrameMaker");
                var frameMakerVersion = frameMaker.OpenSubKey(version);

                var inifile = frameMakerVersion.GetValue("IniFile", string.Empty).ToString();

                localMachine.Close();
                adobe.Close();
                frameMaker.Close();
                frameMakerVersion.Close();

                return inifile;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            // Damn, something went wrong.
            return string.Empty;
        }

        /// <summary>
        /// Same registry walk as GetFramemakerIniFile, but reads FMHome. The returned path is not
        /// given a trailing backslash here.
        /// </summary>
        public static string GetFramemakerInstallationPath(string version)
        {
            try
            {
                // Open the FrameMaker hive in the registry.
                var localMachine = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE");
                var adobe = localMachine.OpenSubKey("Adobe");
                var frameMaker = adobe.OpenSubKey("FrameMaker");
                var frameMakerVersion = frameMaker.OpenSubKey(version);

                // Read the path to FrameMaker's installation path.
                var fminstPath = frameMakerVersion.GetValue("FMHome", string.Empty).ToString();

                localMachine.Close();
                adobe.Close();
                frameMaker.Close();
                frameMakerVersion.Close();

                // Return what we found.
                return fminstPath;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            // Damn, something went wrong.
            return string.Empty;
        }

        // This maps the versions of FrameMaker to their registry key.
        static readonly IDictionary<string, string> fmVersionToRegVersionMap = new Dictionary<string, string>
         {
             {"2015", "13"},
             {"2017", "14"},
             {"2019", "15"},
             {"2020", "16"},
             {"2022", "17"}
         };

        /// <summary>
        /// Maps a product year to its registry key, such as "2022" to "17". Unknown input is passed
        /// through unchanged, so a value that is already a key, such as "17", stays "17". Null or
        /// empty input gives an empty string.
        /// </summary>
        public static string FramemakerVersionToRegVersion(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                return string.Empty;
            }

            if (!fmVersionToRegVersionMap.TryGetValue(version, out string regValue))
            {
                regValue = version;
            }

            return regValue;
        }

        /// <summary>
        /// Decides whether the installation is German by checking for a "Beispiel" folder under
        /// FMHome. An unreadable registry entry counts as not German.
        /// </summary>
        public static bool CheckIfInstallationIsGerman(string version)
        {
            var path = GetFramemakerInstallationPath(version);

            return !string.IsNullOrEmpty(path) && Directory.Exists(Path.Combine(path, "Beispiel"));
        }
    }
}
