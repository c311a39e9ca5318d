using System.Collections.Generic;
using InstallExtScripts;

namespace Finisher.Core.Interfaces
{
    /// <summary>
    /// One add-on installation whose configuration groups are shared with the others and written
    /// to its cfg files.
    /// </summary>
    public interface IAppInstallation
    {
        IEnumerable<ConfigGroup> ConfigGroups { get; }

        void AddConfigGroups(IEnumerable<ConfigGroup> cfgGroups);

        void WriteConfigEntries();
    }
}
