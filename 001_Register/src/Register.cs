/*
 * Registers the license module under the App Paths key in HKLM when the product is installed, and
 * points it at a LicenseManager folder inside the install target. Install first saves any earlier
 * registered folder that differs from the new one as OldPath, then overwrites the key. Commit
 * deletes that old folder, and also its parent if it is left empty. Uninstall deletes the whole
 * key tree. Each phase catches every exception and writes it to the console, so an error in these
 * steps does not fail the setup.
 */
using System;
using System.Collections;
 using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Security.Permissions;
using Microsoft.Win32;

namespace Register
{
    [RunInstaller(true)]
    public class Register : System.Configuration.Install.Installer
    {
        private IContainer components = null;

        public Register()
        {
            InitializeComponent();
        }

        [SecurityPermissionAttribute(SecurityAction.Demand)]
        public override void Install(IDictionary stateSaver)
        {
            try
            {
                base.Install(stateSaver);
                // This must run before RegisterLicenceManager, because that call overwrites Path,
                // which is the value compared here to find the old location.
                this.MarkLicManToRemove();
                this.RegisterLicenceManager();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        [SecurityPermissionAttribute(SecurityAction.Demand)]
        public override void Commit(IDictionary savedState)
        {
            try
            {
                base.Commit(savedState);
                // The old folder is deleted at commit rather than at install, so it is removed
                // only after the new registration has been written.
                this.RemoveOldLicenceManager();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        [SecurityPermissionAttribute(SecurityAction.Demand)]
        public override void Rollback(IDictionary savedState)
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

        [SecurityPermissionAttribute(SecurityAction.Demand)]
        public override void Uninstall(IDictionary savedState)
        {
            try
            {
                // The registry key is removed before base.Uninstall runs.
                this.UnregisterLicenceManager();
                base.Uninstall(savedState);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Registers LicenceManager
        /// </summary>
        private void RegisterLicenceManager()
        {
            // CreateSubKey opens the key for writing and creates it if it is missing.
            RegistryKey LicManRegKey = GetLicManRegKey();
            if (LicManRegKey == null) return;

            string LicManPath = GetLicManPath();

            // The empty name sets the key's default value to the full executable path; for
            // example, target "C:\App" gives "C:\App\LicenseManager\LicenseModule.exe".
            LicManRegKey.SetValue("", LicManPath + "LicenseModule.exe");
            LicManRegKey.SetValue("Blowfish", "true");
            LicManRegKey.SetValue("Path", LicManPath);
            LicManRegKey.SetValue("PHP_PATH", "/lizenz_server.php");
            LicManRegKey.SetValue("SERVER_IP", "licensemanager.vendor.example");
            LicManRegKey.SetValue("SERVER_PORT", "80");
        }

        private void UnregisterLicenceManager()
        {
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\LicenseModule.exe");
        }

        private void MarkLicManToRemove()
        {
            //mark Lic Man for removal
            RegistryKey LicManRegKey = GetLicManRegKey();
            if (LicManRegKey == null) return;
            // If Path is missing it reads as empty, meaning nothing was registered before and
            // there is nothing to mark.
            string LicManPath = LicManRegKey.GetValue("Path", string.Empty).ToString();
            if (LicManPath == string.Empty) return;
            string OpenVetPath = GetLicManPath();
            // If the earlier folder is the same as the new one, this is a reinstall in place, and
            // that folder must not be scheduled for deletion.
            if (LicManPath == OpenVetPath) return;
            LicManRegKey.SetValue("OldPath", LicManPath);
        }

        private void RemoveOldLicenceManager()
        {
            RegistryKey LicManRegKey = GetLicManRegKey();
            if (LicManRegKey == null) return;
            if (LicManRegKey.GetValue("OldPath") == null) return;

            string LicManPath = LicManRegKey.GetValue("OldPath", string.Empty).ToString();
            // OldPath is cleared before deleting anything, so a later Commit does not act on the
            // same folder again.
            LicManRegKey.DeleteValue("OldPath", false);
            if (LicManPath == string.Empty) return;
            if (Directory.Exists(LicManPath))
                Directory.Delete(LicManPath, true);

            // LicManPath ends in a backslash, so "C:\Old\LicenseManager\" combined with ".."
            // refers to "C:\Old", the parent folder.
            if (!Directory.Exists(Path.Combine(LicManPath, ".."))) return;
            // The parent is deleted only when it has no files and no subfolders left.
            if (Directory.GetDirectories(Path.Combine(LicManPath, "..")).Length == 0 && Directory.GetFiles(Path.Combine(LicManPath, "..")).Length == 0)
                Directory.Delete(Path.Combine(LicManPath, ".."));
        }

        private string GetLicManPath()
        {
            // The target comes from the installer context. It is trimmed and given exactly one
            // trailing backslash: "C:\App" gains one, and a path ending in two backslashes loses
            // one.
            string LicManPath = Context.Parameters["target"];
            LicManPath = LicManPath.Trim();
            if (LicManPath[LicManPath.Length - 1] != '\\') LicManPath += "\\";
            else if (LicManPath[LicManPath.Length - 1] == '\\' && LicManPath[LicManPath.Length - 2] == '\\')
                LicManPath = LicManPath.Substring(0, LicManPath.Length - 1);
            LicManPath += "LicenseManager\\";
            return LicManPath;
        }

        private RegistryKey GetLicManRegKey()
        {
            return Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\LicenseModule.exe");
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer container is disposed only on an explicit Dispose, not during
            // finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
