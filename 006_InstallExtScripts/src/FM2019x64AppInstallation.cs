/*
 * Version "2019" names the folders and files, while the install path is read from registry subkey
 * "15", which the version map in Utils pairs with "2019". The FMAppInstallation constructor calls
 * GetFMInstPath before this class's constructor body runs, so the override relies on no state of
 * its own.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace InstallExtScripts
{
    public class FM2019x64AppInstallation : FMAppInstallation
    {
        public FM2019x64AppInstallation(String instPath)
            : base(instPath, "2019")
        {
        }

        protected override string GetFMInstPath()
        {
            var fminstPath = String.Empty;

            try
            {
                RegistryKey lm = Registry.LocalMachine.OpenSubKey("SOFTWARE");
                RegistryKey adobe = lm.OpenSubKey("Adobe");
                RegistryKey frameMaker = adobe.OpenSubKey("FrameMaker");
                // This fixed subkey replaces the base lookup by AppVersion, which would open
                // "2019".
                RegistryKey frameMakerVersion = frameMaker.OpenSubKey("15");
                fminstPath = frameMakerVersion.GetValue("FMHome", String.Empty).ToString();

                // With an empty FMHome this indexes position -1 and throws. The catch prints the
                // message, and the empty string is returned.
                if (fminstPath[fminstPath.Length - 1] != '\\')
                {
                    fminstPath += '\\';
                }

                lm.Close();
                adobe.Close();
                frameMaker.Close();
                frameMakerVersion.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return fminstPath;
        }

        /// <summary>
        /// The base call uses the year ("2019") as the folder name. This override also cleans the
        /// "15" folder, dropping every line that contains "Calvimex".
        /// </summary>
        public override void RemoveFMScriptsConfig()
        {
            // The "2019" folder is filtered first by the base, then the "15" folder below with the
            // same rule.
            base.RemoveFMScriptsConfig();

            var cfgFile = @"%APPDATA%\Adobe\FrameMaker\15\SCRIPTING.cfg";
            cfgFile = Environment.ExpandEnvironmentVariables(cfgFile);

            if (!File.Exists(cfgFile))
            {
                return;
            }

            var newConfig = new StringBuilder();
            var lines = File.ReadAllLines(cfgFile);

            foreach (var line in lines)
            {
                if (!line.Contains("Calvimex"))
                {
                    newConfig.AppendLine(line);
                }
            }

            File.WriteAllText(cfgFile, newConfig.ToString());
        }
    }
}
