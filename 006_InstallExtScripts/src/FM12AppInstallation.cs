/*
 * Fixes version "12", which names the folder, files and registry subkey.
 */
using System;

namespace InstallExtScripts
{
    public class FM12AppInstallation : FMAppInstallation
    {
        public FM12AppInstallation(String instPath)
            : base(instPath, "12")
        {
        }
    }
}
