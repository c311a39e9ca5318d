namespace InstallExtScripts
{
    class ScriptConfigWriter
    {
        public ScriptConfigWriter(IAppInstallation app)
        {
        }
    }
}
