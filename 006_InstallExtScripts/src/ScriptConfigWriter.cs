/*
 * Declares an internal class whose constructor takes an IAppInstallation.
 */
using Finisher.Core.Interfaces;

namespace InstallExtScripts
{
    class ScriptConfigWriter
    {
        public ScriptConfigWriter(IAppInstallation app)
        {
        }
    }
}
