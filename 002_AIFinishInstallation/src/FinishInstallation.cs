/*
 * Installer class run by a Windows setup: it normalizes the folder passed in the "target" context
 * parameter, stamps an encoded install date into plugin registry keys after installing, hides the
 * bundled installers folder on commit, and launches a license manager setup once commit completes.
 * Install, Commit and Uninstall each fill the cached _instPath before calling the base step, and
 * later helpers read that field. Every override writes exceptions to the console and swallows
 * them, so exceptions raised in them never propagate to the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Security.Permissions;

namespace AIFinishInstallation
{
    /// <summary>
    /// RunInstaller(true) lets installer tooling and setup custom actions find and run this class.
    /// </summary>
    [RunInstaller(true)]
    public class FinishInstallation : Installer
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }


        /// <summary>
        /// Cached normalized install folder, ending in one backslash once set; while it is empty,
        /// GetInstPath recomputes it on each call.
        /// </summary>
        private string _instPath = string.Empty;

        //============================================================================

        public FinishInstallation()
        {
            InitializeComponent();
        }

        //============================================================================

        protected override void OnBeforeInstall(System.Collections.IDictionary savedState)
        {
            try
            {
                base.OnBeforeInstall(savedState);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            try
            {
                // sets value for _instPath;
                GetInstPath();

                base.Install(stateSaver);

                // Runs after base.Install, so the stamping follows the base install work; a
                // failure here is caught like any other.
                SetInstDate();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Commit(System.Collections.IDictionary savedState)
        {
            try
            {
                // sets value for _instPath;
                GetInstPath();

                base.Commit(savedState);

                // The folder is hidden only after base.Commit has finished; HideInstallerDirectory
                // catches its own errors, so a failure leaves the attributes unchanged and the
                // commit continues.
                HideInstallerDirectory();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        protected override void OnCommitted(System.Collections.IDictionary savedState)
        {
            try
            {
                // _instPath is not set here; this relies on Commit having called GetInstPath
                // first, because Installer.Commit raises the committed step from inside
                // base.Commit.
                base.OnCommitted(savedState);

                // Run FNLicManSetup.exe
                ExecuteLicenseManagerSetup(true);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Rollback(System.Collections.IDictionary savedState)
        {
            try
            {
                base.Rollback(savedState);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            try
            {
                // sets value for _instPath;
                GetInstPath();

                base.Uninstall(savedState);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Returns the cached path when set; otherwise reads "target", trims it, collapses doubled
        /// backslashes and reduces trailing backslashes to one. Example: " C:\\Apps\\ " becomes
        /// "C:\Apps\". A missing parameter gives null, so Trim throws and the caller's catch
        /// absorbs it.
        /// </summary>
        private string GetInstPath()
        {
            // Get install path with simultaneous normalization of that path
            if (_instPath != string.Empty)
                return _instPath;

            _instPath = Context.Parameters["target"];
            _instPath = _instPath.Trim();
            _instPath = _instPath.Replace(@"\\", @"\");

            // Scans back to the last character that is not a backslash, cuts after it and appends
            // one separator. If the string is empty or holds only backslashes, the loop never
            // breaks and the value stays as the replace left it.
            for (int i = _instPath.Length - 1; i >= 0; i--)
            {
                if (_instPath[i] != '\\')
                {
                    _instPath = _instPath.Substring(0, i + 1);
                    _instPath += @"\";

                    break;
                }
            }
            return _instPath;
        }

        private void SetInstDate()
        {
            Microsoft.Win32.RegistryKey key_LM = Microsoft.Win32.Registry.LocalMachine;

            // Both the native path and the 32-bit redirected path are tried; a missing key yields
            // null, which the overload below skips.
            Microsoft.Win32.RegistryKey key_Calvimex = key_LM.OpenSubKey(@"SOFTWARE\TELROREX\Calvimex7.0\Illustrator");
            SetInstDate(key_Calvimex);
            if (key_Calvimex != null)
                key_Calvimex.Close();

            key_Calvimex = key_LM.OpenSubKey(@"SOFTWARE\Wow6432Node\TELROREX\Calvimex7.0\Illustrator");
            SetInstDate(key_Calvimex);
            if (key_Calvimex != null)
                key_Calvimex.Close();

            key_LM.Close();
        }

        private void SetInstDate(Microsoft.Win32.RegistryKey key)
        {
            if (key == null)
                return;

            SetInstDate(key, "Modules");
            SetInstDate(key, "Scripts");
        }

        private void SetInstDate(Microsoft.Win32.RegistryKey key, string subKeyName)
        {
            if (key == null)
                return;

            // The parent keys are opened read-only; only the per-item keys below are opened
            // writable, because that is where the value is written. The date is encoded once, so
            // every item in this pass gets the same stamp.
            Microsoft.Win32.RegistryKey key_Plugin = key.OpenSubKey(@subKeyName);
            if (key_Plugin == null)
                return;

            string dateEncoded = EncodeInstDate();

            foreach (string keyname in key_Plugin.GetSubKeyNames())
            {
                Microsoft.Win32.RegistryKey key_Item = key_Plugin.OpenSubKey(keyname, true);
                if (key_Item != null)
                {
                    SetInstDateToReg(key_Item, dateEncoded);
                    key_Item.Close();
                }
            }

            key_Plugin.Close();
        }

        private void SetInstDateToReg(Microsoft.Win32.RegistryKey key, string dateEncoded)
        {
            if (key == null)
                return;

            // An absent Stamp reads as empty, so only items without a stamp get one, and an
            // existing stamp survives a reinstall.
            string value = key.GetValue("Stamp", string.Empty).ToString();
            if (value == string.Empty)
            {
                key.SetValue("Stamp", dateEncoded);
            }
        }

        private string EncodeInstDate()
        {
            // Year, month and day as an eight-digit yyyymmdd string, zero padded.
            string date = string.Format("{0:D4}{1:D2}{2:D2}", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

            string result = string.Empty;
            // Each digit is replaced by a fixed letter, for example 0 becomes S, 1 becomes Y and 2
            // becomes Z, so the result has eight letters; any character not listed in the switch
            // would be dropped.
            for (int i = 0; i < date.Length; i++)
            {
                switch (date[i])
                {
                    case '0':
                        result += "S";
                        break;

                    case '1':
                        result += "Y";
                        break;

                    case '2':
                        result += "Z";
                        break;

                    case '3':
                        result += "T";
                        break;

                    case '4':
                        result += "E";
                        break;

                    case '5':
                        result += "C";
                        break;

                    case '6':
                        result += "G";
                        break;

                    case '7':
                        result += "M";
                        break;

                    case '8':
                        result += "B";
                        break;

                    case '9':
                        result += "H";
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Starts the setup program from the installers folder under _instPath without waiting for
        /// it to exit; silent adds /quiet. A missing executable makes Process.Start throw, which
        /// OnCommitted catches.
        /// </summary>
        private void ExecuteLicenseManagerSetup(bool silent)
        {
            // Run FNLicManSetup.exe
            string installersPath = Path.Combine(_instPath, @"Calvimex7.0\_Installers");
            string licManSetupPath = Path.Combine(installersPath, "FNLicManSetup.exe");

            string commandLineArguments = string.Empty;

            if (silent)
                commandLineArguments = "/quiet";

            System.Diagnostics.ProcessStartInfo licManSetup_ProcessStartInfo = new System.Diagnostics.ProcessStartInfo(licManSetupPath, commandLineArguments);

            Process.Start(licManSetup_ProcessStartInfo);
        }

        private void HideInstallerDirectory()
        {
            string installerDirectoryPath = Path.Combine(_instPath, @"Calvimex7.0\_Installers\");

            try
            {
                if (!Directory.Exists(installerDirectoryPath))
                    return;

                DirectoryInfo directoryInfo = new DirectoryInfo(installerDirectoryPath);
                // Assigning replaces the whole attribute set with Hidden; Refresh then reloads the
                // cached state of this DirectoryInfo.
                directoryInfo.Attributes = FileAttributes.Hidden;
                directoryInfo.Refresh();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
