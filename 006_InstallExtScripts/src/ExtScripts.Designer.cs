namespace InstallExtScripts
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration.Install;
    using Finisher.Core.Interfaces;

    /// <summary>
    /// Installer for extension script of calvimex
    /// </summary>
    [RunInstaller(true)]
    public class ExtScripts : System.Configuration.Install.Installer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;
        private string InstallationPath { get; set; }
        private string FramemakerVersion { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtScripts"/> class.
        /// </summary>
        public ExtScripts()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// OnCommitted method
        /// </summary>
        /// <param name="savedState">State being committed</param>
        protected override void OnCommitted(IDictionary savedState)
        {
            try
            {
                base.OnCommitted(savedState);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// OnBeforeInstall
        /// </summary>
        /// <param name="savedState">State before the install</param>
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

        /// <summary>
        /// The custom installer Install method.
        /// </summary>
        /// <param name="stateSaver">The stateSaver parameter contains the state of the computer 
        /// before the installation begins.</param>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand)]
        public override void Install(IDictionary stateSaver)
        {
            try
            {
                this.Init();     
                base.Install(stateSaver);
                this.InstallScripts();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Override base.Commit to manage Commit process of the MSI
        /// </summary>
        /// <param name="savedState">An IDictionary object that contains the state 
        /// of the computer when the Install method is called.</param>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand)]
        public override void Commit(IDictionary savedState)
        {
            try
            {
                base.Commit(savedState);           
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Override base.Rollback to manage the rollback of process of the MSI
        /// </summary>
        /// <param name="savedState">An IDictionary object that contains the state 
        /// of the computer when the Install method is called.</param>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand)]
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

        /// <summary>
        /// Override base.Uninstall to uninstall custom process during uninstalling of the MSI
        /// </summary>
        /// <param name="savedState">An IDictionary object that contains the state 
        /// of the computer when the Install method is called.</param>
        [System.Security.Permissions.SecurityPermissionAttribute(
            System.Security.Permissions.SecurityAction.Demand)]
        public override void Uninstall(IDictionary savedState)
        {
            try
            {
                base.Uninstall(savedState);
                this.Init();
                this.RemoveStartupConfig();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void Init()
        {
            if (string.IsNullOrEmpty(this.InstallationPath))
            {
                this.InstallationPath = Finisher.Core.Utils.GetInstallationPath(this.Context, "Calvimex8.0");
            }

            if (string.IsNullOrEmpty(this.FramemakerVersion))
            {
                this.FramemakerVersion = Finisher.Core.Utils.GetFramemakerVersion(this.Context);
            }
        }

        private void InstallScripts()
        {
            IList<IAppInstallation> installations = new List<IAppInstallation>();

            if (this.FramemakerVersion == "17" || this.FramemakerVersion == "2022")
            {
                installations.Add(new FM2022x64AppInstallation(this.InstallationPath));
            }

            foreach (var appInstallation in installations)
            {
                foreach (var innerInstallation in installations)
                {
                    if (!ReferenceEquals(innerInstallation, appInstallation))
                    {
                        appInstallation.AddConfigGroups(innerInstallation.ConfigGroups);
                    }                    
                }

                appInstallation.WriteConfigEntries();
            }
        }

        private void RemoveStartupConfig()
        {
            var defaultInstallation = new FM2022x64AppInstallation(this.InstallationPath);
            defaultInstallation.RemoveStartupConfigFile();
            defaultInstallation.RemoveFMScriptsConfig();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; 
        /// otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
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
