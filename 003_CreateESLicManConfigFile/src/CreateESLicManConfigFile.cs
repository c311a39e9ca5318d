/*
 * An installer class whose install-phase overrides save the target directory from the "AiTarget"
 * context parameter. After commit it reads the LicenseModule.exe folder from the registry App
 * Paths key and writes a one-line config file into matching folders under the target. On uninstall
 * it deletes that file across the target tree. GetAiInstPath caches the normalized path in
 * _instPath, and the create and delete helpers do nothing while that field is empty. Each override
 * catches exceptions and prints the message to the console, so a failure there does not stop the
 * installation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Configuration.Install;
using System.ComponentModel;
using System.Security.Permissions;
using Microsoft.Win32;


namespace CreateESLicManConfigFile
{
    [RunInstaller(true)]
    public class CreateESLicManConfigFile : Installer
    {
        /// <summary>
        /// File name written into matching folders and searched for on uninstall.
        /// </summary>
        private const string _licManEsConfigFileName = "CalvimexLicMan.cfg";

        private IContainer components;

        /// <summary>
        /// Disposes the container made in InitializeComponent only when called with disposing true,
        /// then defers to the base installer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        private string _instPath = string.Empty;
                
        public CreateESLicManConfigFile()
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
                Console.WriteLine(ex.Message);
            }
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Install(IDictionary stateSaver)
        {
            try
            {
                // Return value is discarded; the call only fills _instPath so later steps can read
                // it.
                GetAiInstPath();
                base.Install(stateSaver);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Commit(IDictionary savedState)
        {
            try
            {
                // Fills _instPath again so it is set before OnCommitted writes the config files.
                GetAiInstPath();
                base.Commit(savedState);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        protected override void OnCommitted(IDictionary savedState)
        {
            try
            {
                base.OnCommitted(savedState);
                // Runs after the base commit and reads the _instPath cached during Install or
                // Commit.
                CreateLicManConfigFile();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        [SecurityPermission(SecurityAction.Demand)]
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

        [SecurityPermission(SecurityAction.Demand)]
        public override void Uninstall(IDictionary savedState)
        {
            try
            {
                GetAiInstPath();
                // Files are removed before the base uninstall runs.
                DeleteLicManEsConfigFiles();
                base.Uninstall(savedState);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the path by trimming, collapsing doubled backslashes and replacing any
        /// trailing backslashes with exactly one. For example, "C:\Prog\\" becomes "C:\Prog\" after
        /// the replace, the loop stops at 'g', and the result is "C:\Prog\". "C:\Prog" also ends as
        /// "C:\Prog\".
        /// </summary>
        private string GetAiInstPath()        
        {
            // A non-empty cached value is returned without reading the parameter again.
            if (_instPath != string.Empty)
                return _instPath;

            _instPath = Context.Parameters["AiTarget"];
            // A missing or empty parameter leaves _instPath null or empty, which disables creation
            // and deletion.
            if (string.IsNullOrEmpty(_instPath))
                return _instPath;
            _instPath = _instPath.Trim();
            
            _instPath = _instPath.Replace("\\\\", "\\");
            int len = _instPath.Length;
            for (int i = (len - 1); i >= 0; i--)
            {
                if (_instPath[i] == '\\')
                    continue;
                _instPath = _instPath.Substring(0, (i + 1));
                _instPath += "\\";
                break;
            }
                
            return _instPath;
        }

        private void CreateLicManConfigFile()
        {
            if (string.IsNullOrEmpty(_instPath))
                return;

            // Doubles each backslash so the path can sit inside the quoted value. For example,
            // C:\Lic gives {LicManRootDir : "C:\\Lic"}.
            string licManInstDir = GetLicManInstDir().Replace("\\", "\\\\");
            // Empty when the registry key or its Path value is missing.
            if (string.IsNullOrEmpty(licManInstDir))
                return;

            string content = "{" + string.Format("LicManRootDir : \"{0}\"", licManInstDir) + "}";

            CreateLicManConfigFile(_instPath, content);
        }

        /// <summary>
        /// Writes the file into this directory if its lower-cased name starts with the prefix, then
        /// recurses into every subdirectory. Nested matching folders each get a copy, and write
        /// failures are ignored.
        /// </summary>
        private void CreateLicManConfigFile(string directory, string content)
        {
            if (string.IsNullOrEmpty(directory))
                return;

            if (!Directory.Exists(directory))
                return;

            DirectoryInfo dirInfo = new DirectoryInfo(directory);
            if (dirInfo.Name.ToLower().StartsWith("calvimex"))
            {
                try
                {
                    File.WriteAllText(Path.Combine(directory, _licManEsConfigFileName), content);
                }
                catch
                {
                }
            }

            string[] subdirectories = Directory.GetDirectories(directory);
            foreach (string subdirectory in subdirectories)
                CreateLicManConfigFile(subdirectory, content);
        }

        private string GetLicManInstDir()
        {
            string dir = string.Empty;

            RegistryKey LicManRegKey = GetLicManRegKey();
            if (LicManRegKey == null)
                return dir;

            // Falls back to an empty string when the key has no Path value.
            dir = LicManRegKey.GetValue("Path", string.Empty).ToString();
            
            return dir;
        }

        private RegistryKey GetLicManRegKey()
        {
            try
            {
                RegistryKey localMachine = Registry.LocalMachine;                
                // CreateSubKey opens the key, creating it empty if absent, and needs write access
                // to the machine hive. An exception such as a denied write returns null, and a new
                // empty key yields an empty path.
                RegistryKey result = localMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\LicenseModule.exe");
                if (result != null)
                    return result;
                return localMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\App Paths\LicenseModule.exe");                
            }
            catch
            {
                return null;
            }                 
        }

        private void DeleteLicManEsConfigFiles()
        {
            if (string.IsNullOrEmpty(_instPath))
                return;
            // Deletes every file with this name anywhere under the install directory, not only in
            // folders named calvimex.
            string[] files = Directory.GetFiles(_instPath, _licManEsConfigFileName, SearchOption.AllDirectories);
            foreach (string s in files)
            {
                try
                {
                    // A failed delete is ignored so the remaining files are still tried.
                    File.Delete(s);
                }
                catch
                {  
                }                
            }            
        }
    }
}
