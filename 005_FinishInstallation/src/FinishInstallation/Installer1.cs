/*
 * Installer custom actions run after the main product install, and each step works on folders and
 * registry keys under a resolved installation root. Install, Commit and Uninstall first resolve
 * that root and the FrameMaker version, caching both so that repeated calls reuse them. After the
 * base install, Install stamps each module and script registry key with an encoded install date,
 * adjusts a module's load order and carries an older activation file forward. Commit hides the
 * bundled installers folder, and the Committed stage then launches the license manager setup and
 * moves its XML file. Every override catches and prints exceptions, so no step here makes the
 * installation fail.
 */
using Finisher.Core;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Security.Permissions;

namespace FinishInstallation
{
    [RunInstaller(true)]
    public class Installer1 : Installer
    {
        /// <summary>
        /// Names the platform subfolder that CopyOldActivationFile writes into.
        /// </summary>
        private const string Platform = "x64";
        /// <summary>
        /// Registry value name that holds the encoded installation date on each module and script
        /// key.
        /// </summary>
        private const string TrialKey = "Stamp";
        private const string CalvimexRegistryPath = @"SOFTWARE\TELROREX\Calvimex8.0\FrameMaker";
        private const string DefaultInstallationPath = @"fminit\plugins\toolbox\";
        /// <summary>
        /// Maps each decimal digit to one letter, so an eight-digit yyyyMMdd date becomes eight
        /// letters; for example each '0' becomes "S".
        /// </summary>
        private static Dictionary<Char, String> ENIGMA = new Dictionary<Char, String>() {
                {'0', "S"},
                {'1', "Y"},
                {'2', "Z"},
                {'3', "T"},
                {'4', "E"},
                {'5', "C"},
                {'6', "G"},
                {'7', "M"},
                {'8', "B"},
                {'9', "H"}
        };

        private IContainer components;

        public Installer1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stays null until GetInstallationPath fills it; every path-building helper combines onto
        /// it.
        /// </summary>
        private String InstallationPath { get; set; } = null;

        private String FramemakerVersion { get; set; } = null;

        /// <summary>
        /// Runs inside base.Commit, so it relies on Commit having resolved InstallationPath and
        /// FramemakerVersion beforehand.
        /// </summary>
        protected override void OnCommitted(IDictionary savedState)
        {
            try
            {
                base.OnCommitted(savedState);
                ExecuteLicenseManagerSetup(true);
                CopyFN10WFileToLicManDirectory();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            try
            {
                base.OnBeforeInstall(savedState);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Commit(IDictionary savedState)
        {
            try
            {
                // These must come before base.Commit, because that call raises OnCommitted, which
                // builds paths from both values.
                GetInstallationPath();

                GetFramemakerVersion();

                base.Commit(savedState);

                HideInstallerDirectory();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Install(IDictionary stateSaver)
        {
            try
            {
                GetInstallationPath();
                GetFramemakerVersion();
                base.Install(stateSaver);
                // The steps after base.Install run in sequence inside one try, so an exception in
                // any of them skips the ones that follow.
                SetInstallationDate();
                RegisterLoadOrder();
                CopyOldActivationFile();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Uninstall(IDictionary savedState)
        {
            try
            {
                GetInstallationPath();

                GetFramemakerVersion();

                base.Uninstall(savedState);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Rollback(IDictionary savedState)
        {
            try
            {
                base.Rollback(savedState);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Asks Finisher.Core.Utils only while the cached value is null or empty; once it is set,
        /// later calls do nothing.
        /// </summary>
        private void GetInstallationPath()
        {
            if (string.IsNullOrEmpty(this.InstallationPath))
            {
                this.InstallationPath = Finisher.Core.Utils.GetInstallationPath(this.Context, null);
            }
        }

        private void GetFramemakerVersion()
        {
            if (string.IsNullOrEmpty(this.FramemakerVersion))
            {
                this.FramemakerVersion = Finisher.Core.Utils.GetFramemakerVersion(this.Context);
            }
        }

        private void HideInstallerDirectory()
        {
            // Targets the folder that ExecuteLicenseManagerSetup later starts FNLicManSetup.exe
            // from.
            var installerDirectory = Path.Combine(InstallationPath, @"Calvimex8.0\_Installers\");
            try
            {
                if (!Directory.Exists(installerDirectory)) return;
                var info = new DirectoryInfo(installerDirectory);
                // Assigning the attributes replaces any existing flags with Hidden alone, rather
                // than adding Hidden to them.
                info.Attributes = FileAttributes.Hidden;
                info.Refresh();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        private void SetInstallationDate()
        {
            var key = Registry.LocalMachine;
            // Opened read-only, which is enough here because the helper reopens each child key as
            // writable before changing it.
            var subKey = key.OpenSubKey(CalvimexRegistryPath);
            // If the product key is missing, subKey is null and both calls return at once through
            // the null-conditional open.
            SetInstallationDate(subKey, "Modules");
            SetInstallationDate(subKey, "Scripts");
            subKey?.Close();
            key.Close();
        }

        private void SetInstallationDate(RegistryKey key, string subKeyName)
        {
            var subKey = key?.OpenSubKey(subKeyName);
            if (subKey == null) return;
            // The date is encoded once, so every child key written in this pass gets the same
            // stamp.
            var value = EncodeInstallationDate(DateTime.Now);
            foreach (var name in subKey.GetSubKeyNames())
            {
                var subSubKey = subKey.OpenSubKey(name, true);
                if (subSubKey == null) continue;
                SetInstallationDateToRegistryKey(subSubKey, value);
                subSubKey.Close();
            }
        }

        private void SetInstallationDateToRegistryKey(RegistryKey key, string value)
        {
            if (key == null) return;
            // Only fills a missing or empty stamp, so reinstalling keeps the date written by the
            // first install.
            if (!string.IsNullOrEmpty(key.GetValue(TrialKey)?.ToString())) return;
            key.SetValue(TrialKey, value);
        }

        private string EncodeInstallationDate(DateTime? date = null)
        {
            string result;
            // The yyyyMMdd pattern yields exactly eight digits, each of which must be a key in
            // ENIGMA.
            string str = (date ?? DateTime.Now).ToString("yyyyMMdd");
            result = string.Empty;
            foreach (var c in str)
            {
                if (!ENIGMA.TryGetValue(c, out var output))
                {
                    // Raised for any character that has no mapping, and the caller's catch absorbs
                    // it.
                    throw new IndexOutOfRangeException();
                }
                result += output;
            }
            return result;
        }

        private void ExecuteLicenseManagerSetup(bool silent)
        {
            var path = Path.Combine(Path.Combine(this.InstallationPath, @"Calvimex8.0\_Installers"), "FNLicManSetup.exe");
            var switches = string.Empty;
            if (silent) switches = "/quiet";
            // Starts the process without waiting, so the commit goes on while the setup runs.
            Process.Start(new ProcessStartInfo(path, switches));
        }

        private void CopyFN10WFileToLicManDirectory()
        {
            var dest = Path.Combine(this.InstallationPath, @"LicenseManager\FN10W.xml");
            // The source folder name includes the version from GetFramemakerVersion, so an empty
            // version gives a different folder.
            var src = Path.Combine(this.InstallationPath, $@"Calvimex8.0\AdobeFrameMaker{this.FramemakerVersion}\plugins\FN10W.xml");
            if (File.Exists(src))
            {
                // The move happens only when the source exists, so a second commit with the file
                // already moved does nothing.
                MoveFile(src, dest);
            }
        }

        private void MoveFile(string src, string dest)
        {
            try
            {
                // When the destination already exists, a number below 10000 and the ".sav..xml"
                // suffix are added to the new name, so the existing file is kept.
                if (File.Exists(dest))
                {
                    var rnd = new Random(10000);
                    dest = dest + rnd.Next(10000).ToString() + ".sav..xml";
                }
                File.Copy(src, dest, true);
                // The source is deleted only after the copy succeeds; any exception is swallowed,
                // so a failed copy leaves the source in place.
                File.Delete(src);
            }
            catch
            {
                return;
            }
        }

        private void RegisterLoadOrder()
        {
            var key = Registry.LocalMachine;
            var subKey = key.OpenSubKey(@"SOFTWARE\TELROREX\Calvimex8.0\FrameMaker\Modules\3DServi.dll", true);
            if (subKey == null) return;
            // A missing LoadOrder defaults to "-1", which ends the method; a value that is not a
            // number throws, and Install's catch absorbs that.
            var currentNumber = Convert.ToInt32(subKey.GetValue("LoadOrder", "-1").ToString());
            if (currentNumber == -1)
            {
                subKey.Close();
                return;
            }

            var helpKey = key.OpenSubKey(@"SOFTWARE\TELROREX\Calvimex8.0\FrameMaker\Modules\HelpAbout", true);
            if (helpKey == null) { subKey.Close(); return; }
            var helpNumber = Convert.ToInt32(helpKey.GetValue("LoadOrder", "-1").ToString());
            if (helpNumber == -1) { helpKey.Close(); subKey.Close(); return; }
            // Puts HelpAbout directly after 3DServi.dll: a 3DServi.dll LoadOrder of 12 gives
            // HelpAbout 13.
            SetLoadOrder(helpKey, currentNumber + 1);

            helpKey.Close();
            subKey.Close();
            key.Close();
        }

        /// <summary>
        /// A null key is ignored; otherwise LoadOrder is written as a number, replacing the
        /// previous value.
        /// </summary>
        private void SetLoadOrder(RegistryKey key, int value)
        {
            if (key == null) return;
            key.SetValue("LoadOrder", value);
        }

        private void CopyOldActivationFile()
        {
            // The Calvimex1.0 activation file is copied to the 2022 x64 plugins folder. This only
            // happens when that folder exists and has no such file, so an existing file is never
            // overwritten.
            string sourceFile = Path.Combine(this.InstallationPath, @"Calvimex1.0", @"AdobeFrameMaker10" + "\\plugins", @"FN10W.xml");
            if(!File.Exists(sourceFile))
            {
                return;
            }
            // Nests the Platform folder under the 2022 plugins folder; this folder is never
            // created here, so the copy needs it to exist already.
            string destPath = Path.Combine(Path.Combine(this.InstallationPath, @"Calvimex8.0"), $@"AdobeFrameMaker2022\plugins\{Platform}");
            string destFile = Path.Combine(destPath, @"FN10W.xml");
            if(Directory.Exists(destPath) && !File.Exists(destFile))
            {
                File.Copy(sourceFile, destFile);
            }
        }

        /// <summary>
        /// Releases the container made in InitializeComponent before the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion    
    }
}
