using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Security.Permissions;
using Finisher.Core;
using System.IO.Compression;

namespace InstallToolbar
{
    /// <summary>
    /// This class makes the component ready for its installation process.
    /// </summary>
    [RunInstaller(true)]
    public class Toolbar : Installer
    {
        private IContainer components;

        private bool IsGermanInstallation { get; set; }

        private string InstallationPath { get; set; }

        private string FramemakerVersion { get; set; }

        private string FramemakerHome { get; set; }

        private string FramemakerRegistryVersion { get; set; }

        /// <summary>
        /// C'tor.
        /// </summary>
        public Toolbar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// You can override this method to provide your own custom Install behavior. To commit the install, just invoke
        /// the base implementation of this method, passing it savedState. You can use the savedState parameter to store
        /// state that can be used by the Rollback method.
        /// </summary>
        /// <param name="stateSaver">An information containig the current state of a installation.</param>
        [SecurityPermission(SecurityAction.Demand)]
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            try
            {
                // base.Install runs first, so a failure in Init or AddToolbars happens after the
                // base install has already completed.
                base.Install(stateSaver);

                // Init properties:
                Init();

                FMApplicationBase fm = null;
                // Only registry version "17" gets an application object; for any other value fm
                // stays null and no toolbars are added.
                if (FramemakerRegistryVersion == "17")
                {
                    fm = new FM2022x64Application(InstallationPath, FramemakerHome, IsGermanInstallation);
                }

                // With fm null this does nothing, and the install finishes without any toolbar
                // changes.
                fm?.AddToolbars();
            }
            catch (System.Exception ex)
            {
                // Exceptions are written to the console and rethrown, so the setup sees the
                // failure and rolls back.
                Console.WriteLine(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// You can override this method to provide your own custom Commit behavior.
        /// </summary>
        /// <param name="savedState">An information containig the current state of a installation.</param>
        [SecurityPermission(SecurityAction.Demand)]
        public override void Commit(System.Collections.IDictionary savedState)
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
        /// You can override this method to provide your own custom Rollback behavior.
        /// </summary>
        /// <param name="savedState">An information containig the current state of a installation.</param>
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

        /// <summary>
        /// You can override this method to provide your own custom uninstallation behavior.
        /// </summary>
        /// <param name="savedState">An information containig the current state of a installation.</param>
        [SecurityPermission(SecurityAction.Demand)]
        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            try
            {
                // init property
                Init();

                FMApplicationBase fm = null;
                if (FramemakerRegistryVersion == "17")
                {
                    fm = new FM2022x64Application(InstallationPath, FramemakerHome, IsGermanInstallation);
                }

                // Toolbars are removed before the base uninstall runs; if removal throws,
                // base.Uninstall still runs below.
                fm?.RemoveToolbars();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                // uninstall externaly
                base.Uninstall(savedState);
            }
        }

        /// <summary>
        /// Prepares the specific properties.
        /// </summary>
        private void Init()
        {
            // Each value is looked up only while it is still empty, so a second call on the same
            // instance keeps the earlier results.
            if (string.IsNullOrEmpty(FramemakerVersion))
            {
                FramemakerVersion = Utils.GetFramemakerVersion(this.Context);
            }

            if (string.IsNullOrEmpty(FramemakerRegistryVersion))
            {
                // This must follow the version lookup, because the registry version is derived
                // from FramemakerVersion.
                FramemakerRegistryVersion = Utils.FramemakerVersionToRegVersion(FramemakerVersion);
            }

            if (string.IsNullOrEmpty(InstallationPath))
            {
                // The relative path is Calvimex8.0\AdobeFrameMaker followed by
                // FramemakerVersion, so it also needs the version first.
                InstallationPath = Utils.GetInstallationPath(this.Context, Path.Combine("Calvimex8.0", "AdobeFrameMaker" + FramemakerVersion));
            }

            // These two are refreshed on every call and depend on the registry version set above.
            FramemakerHome = Utils.GetFramemakerInstallationPath(FramemakerRegistryVersion);
            IsGermanInstallation = Utils.CheckIfInstallationIsGerman(FramemakerRegistryVersion);
        }

        /// <summary>
        /// Releases the used components.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }

}
