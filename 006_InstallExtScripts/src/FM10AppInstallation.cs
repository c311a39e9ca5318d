/*
 * Fixes version "10", which names the folder, files and registry subkey.
 */
using System;

namespace InstallExtScripts
{
    public class FM10AppInstallation : FMAppInstallation
    {
        public FM10AppInstallation(String instPath)
            : base(instPath, "10")
        {
        }
    }
}
