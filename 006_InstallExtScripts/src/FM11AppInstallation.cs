/*
 * Fixes version "11", which names the folder, files and registry subkey.
 */
using System;

namespace InstallExtScripts
{
    public class FM11AppInstallation : FMAppInstallation
    {
        public FM11AppInstallation(String instPath)
            : base(instPath, "11")
        {
        }
    }
}
