using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using Finisher.Core;

namespace RegisterClients
{
    /// <summary>
    /// RunInstaller(true) lets the installer tooling find and run this class.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class Register : System.Configuration.Install.Installer
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private String InstallationPath { get; set; }
        private String FramemakerVersion { get; set; }
        private String FramemakerIniFile { get; set; }
        private String FramemakerRegistryVersion { get; set; }

        /// <summary>
        /// The Unicode entry points are bound by exact name, so strings are passed as UTF-16.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "WritePrivateProfileStringW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true,
                    CallingConvention = CallingConvention.StdCall)]
        private static extern int WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFilename);

        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true,
                    CallingConvention = CallingConvention.StdCall)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public Register()
        {
            InitializeComponent();
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            try
            {
                base.OnBeforeInstall(savedState);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Install(IDictionary stateSaver)
        {
            // Every exception is only printed, so Install never fails the setup. A throw at any
            // step skips the steps after it; for example, a failed backup means no entries are
            // written.
            try
            {
                Init();
                base.Install(stateSaver);
                // The backup must come before the writes so that it holds the file as it was
                // before the add-on entries.
                SaveMakerIni();
                WriteMakerIniEntries();
                WriteMakerIni3DServices();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Commit(IDictionary savedState)
        {
            try
            {
                Init();
                base.Commit(savedState);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Rollback(IDictionary savedState)
        {
            try
            {
                // Rollback leaves the ini file and its .org.ini backup as they are.
                base.Rollback(savedState);
                /* Attention: Don't call init here, since we don't rollout something here (and so the init fails)*/
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Uninstall(IDictionary savedState)
        {
            try
            {
                Init();
                // This uses the ini path resolved by Init just above. If that path is empty,
                // nothing is removed.
                RemoveMakerIniEntries();
                base.Uninstall(savedState);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// The version, registry version and path are only looked up while still empty, so later
        /// calls keep the first results. The ini file is resolved again on every call.
        /// </summary>
        private void Init()
        {
            if (String.IsNullOrEmpty(FramemakerVersion))
            {
                FramemakerVersion = Utils.GetFramemakerVersion(Context);
            }
            if (String.IsNullOrEmpty(FramemakerRegistryVersion))
            {
                // This must follow the version lookup, because it is derived from
                // FramemakerVersion.
                FramemakerRegistryVersion = Utils.FramemakerVersionToRegVersion(FramemakerVersion);
            }
            if (String.IsNullOrEmpty(InstallationPath))
            {
                // For a version string "12" the relative folder is
                // "Calvimex8.0\AdobeFrameMaker12".
                InstallationPath = Utils.GetInstallationPath(Context, System.IO.Path.Combine("Calvimex8.0", "AdobeFrameMaker" + FramemakerVersion));
            }
            FramemakerIniFile = Utils.GetFramemakerIniFile(FramemakerRegistryVersion);
        }

        private void SaveMakerIni()
        {
            // An empty ini path means no settings file was found. Every step that touches the file
            // stops on this same check.
            if (FramemakerIniFile == string.Empty)
            { return; }
            //save a backup of the last file
            var orginalFile = Path.Combine(Path.GetDirectoryName(FramemakerIniFile), Path.GetFileNameWithoutExtension(FramemakerIniFile) + ".org.ini");
            if (File.Exists(orginalFile))
            {
                File.Delete(orginalFile);
            }
            File.Copy(FramemakerIniFile, orginalFile, true);
        }

        private void WriteMakerIniEntries()
        {
            // InstallationPath is joined to "plugins\..." without a separator, so it must end with
            // a backslash. For example, "C:\Tools\" gives "C:\Tools\plugins\palette".
            WriteMakerIniEntry("Directories", "AlwaysOnTopPaletteDir", InstallationPath + @"plugins\palette");
            WriteMakerIniEntry("Directories", "OnlineManuals", "Documents");
            // Each value is a comma-separated list ending in a path and a mode. All clients use
            // "all" except RnElDefs.dll, which uses "structured". ToolBox and the two Basic
            // entries below differ in their first fields.
            WriteMakerIniEntry("APIClients", "ToolBox", "TakeControl, Basic Fn6.0 ," + InstallationPath + @"plugins\toolbox.dll, all");
            WriteMakerIniEntry("APIClients", "Formats", "Standard, Fn6.0 ," + InstallationPath + @"plugins\Formats.dll, all");
            WriteMakerIniEntry("APIClients", "BkTransf.dll", "Standard, Fn6.0 ," + InstallationPath + @"plugins\BkTransf.dll, all");
            WriteMakerIniEntry("APIClients", "MifTrans.dll", "Standard, Fn6.0 ," + InstallationPath + @"plugins\MifTrans.dll, all");
            WriteMakerIniEntry("APIClients", "SavAsMif.dll", "Standard, Fn6.0 ," + InstallationPath + @"plugins\SavAsMif.dll, all");
            WriteMakerIniEntry("APIClients", "Statists.dll", "Standard, Fn6.0 ," + InstallationPath + @"plugins\Statists.dll, all");
            WriteMakerIniEntry("APIClients", "StBksIBk.dll", "Standard, Fn6.0 ," + InstallationPath + @"plugins\StBksIBk.dll, all");
            WriteMakerIniEntry("APIClients", "BkIBkPdf.dll", "Standard, Fn6.0 ," + InstallationPath + @"plugins\BkIBkPdf.dll, all");
            WriteMakerIniEntry("APIClients", "FmtName.dll", "Standard, Fn6.0 ," + InstallationPath + @"plugins\FmtName.dll, all");
            WriteMakerIniEntry("APIClients", "ReplText.dll", "Standard, Fn6.0 ," + InstallationPath + @"plugins\ReplText.dll, all");
            WriteMakerIniEntry("APIClients", "EnterIXM.dll", "Standard, Fn6.0 ," + InstallationPath + @"plugins\EnterIXM.dll, all");
            WriteMakerIniEntry("APIClients", "CndChFmt.dll", "Standard, Fn6.0 ," + InstallationPath + @"plugins\CndChFmt.dll, all");
            WriteMakerIniEntry("APIClients", "RnElDefs.dll", "Standard, Fn6.0 ," + InstallationPath + @"plugins\RnElDefs.dll, structured");
            WriteMakerIniEntry("APIClients", "FormList.dll", "Standard, Fn6.0 ," + InstallationPath + @"plugins\FormList.dll, all");
            WriteMakerIniEntry("APIClients", "DefEdit.dll", "Standard, Fn6.0 ," + InstallationPath + @"plugins\DefEdit.dll, all");
            WriteMakerIniEntry("APIClients", "NamedDes.dll", "Standard, Fn6.0 ," + InstallationPath + @"plugins\NamedDes.dll, all");
            WriteMakerIniEntry("APIClients", "GraphImp.dll", "Standard, Fn6.0 ," + InstallationPath + @"plugins\GraphImp.dll, all");
            WriteMakerIniEntry("APIClients", "GraphOEC.dll", "Standard, Fn6.0 ," + InstallationPath + @"plugins\GraphOEC.dll, all");
            WriteMakerIniEntry("APIClients", "GraphExp.dll", "Standard, Fn6.0 ," + InstallationPath + @"plugins\GraphExp.dll, all");
            WriteMakerIniEntry("APIClients", "ObjAlign.dll", "Standard, Fn6.0 ," + InstallationPath + @"plugins\ObjAlign.dll, all");
            WriteMakerIniEntry("APIClients", "UpTocDoc.dll", "Standard, Fn6.0 ," + InstallationPath + @"plugins\UpTocDoc.dll, all");
            WriteMakerIniEntry("APIClients", "PgfPropc.dll", "Standard, Fn6.0 ," + InstallationPath + @"plugins\PgfPropc.dll, all");
            WriteMakerIniEntry("APIClients", "Symbols.dll", "Standard, Fn6.0 ," + InstallationPath + @"plugins\Symbols.dll, all");
            WriteMakerIniEntry("APIClients", "PgfOrLst.dll", "Standard, Fn6.0 ," + InstallationPath + @"plugins\PgfOrLst.dll, all");
            WriteMakerIniEntry("APIClients", "BkUtilis.dll", "Standard, Fn6.0 ," + InstallationPath + @"plugins\BkUtilis.dll, all");

            WriteMakerIniEntry("APIClients", "HelpAbout", "Standard, Basic Fn6.0 ," + InstallationPath + @"plugins\hlpabout.dll, all");
            WriteMakerIniEntry("APIClients", "FNExtScript", "Standard, Basic Fn6.0 ," + InstallationPath + @"plugins\FnExtScripts.dll, all");
        }

        private void WriteMakerIniEntry(string section, string key, string value)
        {
            // The return value is ignored, so callers cannot tell whether the write happened.
            if (FramemakerIniFile == string.Empty)
            { return; }
            WritePrivateProfileString(section, key, value, FramemakerIniFile);
        }

        private void RemoveMakerIniEntries()
        {
            // Passing null as the value makes WritePrivateProfileString delete the key. Uninstall
            // also deletes DitaServ.dll and 3dserv.dll, which Install never writes.
            WriteMakerIniEntry("Directories", "AlwaysOnTopPaletteDir", null);
            WriteMakerIniEntry("Directories", "OnlineManuals", null);
            WriteMakerIniEntry("APIClients", "ToolBox", null);
            WriteMakerIniEntry("APIClients", "Formats", null);
            WriteMakerIniEntry("APIClients", "BkTransf.dll", null);
            WriteMakerIniEntry("APIClients", "MifTrans.dll", null);
            WriteMakerIniEntry("APIClients", "SavAsMif.dll", null);
            WriteMakerIniEntry("APIClients", "Statists.dll", null);
            WriteMakerIniEntry("APIClients", "StBksIBk.dll", null);
            WriteMakerIniEntry("APIClients", "BkIBkPdf.dll", null);
            WriteMakerIniEntry("APIClients", "FmtName.dll", null);
            WriteMakerIniEntry("APIClients", "ReplText.dll", null);
            WriteMakerIniEntry("APIClients", "EnterIXM.dll", null);
            WriteMakerIniEntry("APIClients", "CndChFmt.dll", null);
            WriteMakerIniEntry("APIClients", "RnElDefs.dll", null);
            WriteMakerIniEntry("APIClients", "FormList.dll", null);
            WriteMakerIniEntry("APIClients", "DefEdit.dll", null);
            WriteMakerIniEntry("APIClients", "NamedDes.dll", null);
            WriteMakerIniEntry("APIClients", "GraphImp.dll", null);
            WriteMakerIniEntry("APIClients", "GraphOEC.dll", null);
            WriteMakerIniEntry("APIClients", "GraphExp.dll", null);
            WriteMakerIniEntry("APIClients", "ObjAlign.dll", null);
            WriteMakerIniEntry("APIClients", "UpTocDoc.dll", null);
            WriteMakerIniEntry("APIClients", "PgfPropc.dll", null);
            WriteMakerIniEntry("APIClients", "Symbols.dll", null);
            WriteMakerIniEntry("APIClients", "PgfOrLst.dll", null);
            WriteMakerIniEntry("APIClients", "BkUtilis.dll", null);
            WriteMakerIniEntry("APIClients", "DitaServ.dll", null);
            WriteMakerIniEntry("APIClients", "3dserv.dll", null);

            WriteMakerIniEntry("APIClients", "HelpAbout", null);
            WriteMakerIniEntry("APIClients", "FNExtScript", null);
        }

        private void WriteMakerIni3DServices()
        {
            if (FramemakerIniFile == string.Empty)
            { return; }

            var readValue = new StringBuilder(255);
            // The buffer holds 255 characters including the terminating null, so a value longer
            // than 254 characters comes back cut short and is rewritten that way.
            GetPrivateProfileString("APIClients", "3DServi.dll", "", readValue, 255, FramemakerIniFile);

            WriteMakerIniEntry("APIClients", "3DServi.dll", null);
            // The key was deleted just above, so this writes it back as a new key with its old
            // value. If the key was missing or empty, it stays deleted.
            if (readValue.ToString() != "")
            {
                WriteMakerIniEntry("APIClients", "3DServi.dll", readValue.ToString());
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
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
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
