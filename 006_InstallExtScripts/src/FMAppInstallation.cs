/*
 * Specialises the installation base for one application version. The constructor fixes the
 * identity properties, looks up the application's home folder in the registry, and registers path
 * entries and two target files. WriteConfigEntries then rewrites those files and generates the
 * copy script. The Remove methods delete the startup config files and filter the per-user
 * SCRIPTING.cfg.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace InstallExtScripts
{
    public abstract class FMAppInstallation : AppInstallationBase
    {
        private String _fmHome = String.Empty;

        public FMAppInstallation(String instPath, String appVersion)
            : base(instPath, "AdobeFrameMaker" + appVersion)
        {
            AppShort = @"FM";
            AppStartupName = "";
            // These setters run after the base constructor and must precede the lines below:
            // DefaultGroupName reads AppShort, and GetFMInstPath and the file names read
            // AppVersion.
            AppVersion = appVersion;
            AppInstRegValueName = "InstPath";
            AppInstRegKey = "";

            var scriptsPath = Path.Combine(InstPath, @"scripts\");
            // _fmHome must be set before the entries and the second AddFile, since
            // GetStartupScriptPath reads it. If the lookup fails it is empty, and the startup path
            // becomes the relative "startup\".
            _fmHome = GetFMInstPath();

            // Each value has its backslashes doubled by AddConfigEntry and lands in the default
            // group.
            AddConfigEntry("ROOT_PATH", InstPath);
            AddConfigEntry("CUSTOM_SCRIPTS_PATH", Path.Combine(scriptsPath, @"custom\"));
            AddConfigEntry("CALVIMEX_SCRIPTS_PATH", Path.Combine(scriptsPath, @"common\"));
            AddConfigEntry("LIB_SCRIPTS_PATH", Path.Combine(scriptsPath, @"lib\"));
            AddConfigEntry("SAMPLES_SCRIPTS_PATH", Path.Combine(scriptsPath, @"samples\"));
            AddConfigEntry("FMHOME_PATH", _fmHome);
            AddConfigEntry("FMSCRIPTSTARTUP_PATH", Path.Combine(_fmHome, @"startup\"));

            AddFile(Path.Combine(scriptsPath, @"startup\Calvimex" + AppShort + AppVersion + "Startup.cfg"));
            // The second target lies in the home folder's startup subfolder, and
            // WriteConfigEntries skips it if it is missing there.
            AddFile(GetStartupScriptPath() + "Calvimex" + AppShort + AppVersion + "Startup.cfg");
        }

        protected override String DefaultGroupName
        {
            get
            {
                // Leaves AppVersion out of the name, so every version shares one default group
                // name ending in "FN_FM_ScriptConstants".
                return String.Format("calvimexStartup.Config.FN_{0}_ScriptConstants", AppShort);
            }
        }

        protected virtual String GetFMInstPath()
        {
            String fminstPath = String.Empty;

            try
            {
                RegistryKey lm = Registry.LocalMachine.OpenSubKey("SOFTWARE");
                RegistryKey adobe = lm.OpenSubKey("Adobe");
                RegistryKey frameMaker = adobe.OpenSubKey("FrameMaker");
                // The subkey is AppVersion itself, and the year-version subclasses override this
                // method with a fixed subkey. A missing key or an empty FMHome value throws inside
                // the try, and the catch leads to the empty string being returned.
                RegistryKey frameMakerVersion = frameMaker.OpenSubKey(AppVersion);
                fminstPath = frameMakerVersion.GetValue("FMHome", String.Empty).ToString();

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

        protected override String GetStartupScriptPath()
        {
            return Path.Combine(_fmHome, @"startup\");
        }

        #region IAppInstallation Member
        public override void WriteConfigEntries()
        {
            base.WriteConfigEntries();
            // The files are rewritten first. The script is then generated to copy from
            // InstPath\scripts\startup\ to the home folder's startup subfolder.
            base.WriteStartupBatch();
        }
        #endregion

        public void RemoveStartupConfigFile()
        {
            var scriptsPath = Path.Combine(InstPath, @"scripts\startup\");
            var file = "Calvimex" + AppShort + AppVersion + "Startup.cfg";

            // Each deletion has its own try, so a failure in one location does not stop the other.
            try
            {
                if (File.Exists(Path.Combine(GetStartupScriptPath(), file)))
                {
                    File.Delete(Path.Combine(GetStartupScriptPath(), file));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            try
            {
                if (File.Exists(Path.Combine(scriptsPath, file)))
                {
                    File.Delete(Path.Combine(scriptsPath, file));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Removes every line containing "Calvimex" from the per-user SCRIPTING.cfg whose folder
        /// name is AppVersion. Nothing happens if that file does not exist.
        /// </summary>
        public virtual void RemoveFMScriptsConfig()
        {
            var cfgFile = @"%APPDATA%\Adobe\FrameMaker\" + AppVersion + @"\SCRIPTING.cfg";
            cfgFile = Environment.ExpandEnvironmentVariables(cfgFile);

            if (!File.Exists(cfgFile))
            {
                return;
            }

            var newConfig = new StringBuilder();
            var lines = File.ReadAllLines(cfgFile);

            foreach (var line in lines)
            {
                // Lines are matched by substring, so any line containing that text is dropped. The
                // rewrite joins the kept lines with Environment.NewLine and ends with one.
                if (!line.Contains("Calvimex"))
                {
                    newConfig.AppendLine(line);
                }
            }

            File.WriteAllText(cfgFile, newConfig.ToString());
        }
    }
}
