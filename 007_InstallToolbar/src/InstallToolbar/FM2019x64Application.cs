/*
 * Finds every fmtoolbar.xml and fmtoolbar_review.xml under the installation's fminit\WorkSpaces
 * tree and pairs each with the same relative path under the user's roaming FrameMaker 15
 * WorkSpaces folder. For each pair it runs the base add or remove step. The current-file fields
 * act as a cursor: each loop pass overwrites them, so the Get...ToolbarFile overrides return the
 * file just found.
 */
using System.IO;

namespace InstallToolbar
{
    public class FM2019x64Application : FMApplicationBase
    {
        /// <summary>
        /// Both stay empty until a search finds a match, and keep the last match afterwards.
        /// </summary>
        string _currentLocalFile = string.Empty;
        string _currentGlobalFile = string.Empty;

        string _baseGlobal = string.Empty;
        string _baseLocal = string.Empty;

        public FM2019x64Application(string instPath, string fmHome, bool isGerman) : base(instPath, fmHome, isGerman, "2019")
        {
            _baseGlobal = Path.Combine(fmHome, @"fminit\WorkSpaces");
            _baseLocal = Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)
                , @"Adobe\FrameMaker\15\WorkSpaces");
            this._copyToolbarToLocal = true;
        }

        public override void AddToolbars()
        {

            // The search is recursive. Directory.GetFiles throws if the global folder is missing,
            // and if nothing matches, the base step never runs. Plain toolbar files go before
            // review files.
            foreach (var file in Directory.GetFiles(_baseGlobal, "fmtoolbar.xml", SearchOption.AllDirectories))
            {
                _currentGlobalFile = file;
                // Example: C:\FM\fminit\WorkSpaces\Authoring\fmtoolbar.xml becomes
                // Authoring\fmtoolbar.xml. The leading separator is trimmed because Path.Combine
                // returns a rooted second argument unchanged.
                var fileDir = file.Replace(_baseGlobal, string.Empty).Trim().TrimStart('\\', '/');
                _currentLocalFile = Path.Combine(_baseLocal, fileDir);
                base.AddToolbars();
            }

            foreach (var file in Directory.GetFiles(_baseGlobal, "fmtoolbar_review.xml", SearchOption.AllDirectories))
            {
                _currentGlobalFile = file;
                var fileDir = file.Replace(_baseGlobal, string.Empty).Trim().TrimStart('\\', '/');
                _currentLocalFile = Path.Combine(_baseLocal, fileDir);
                base.AddToolbars();
            }
        }

        public override void RemoveToolbars()
        {
            foreach (var file in Directory.GetFiles(_baseGlobal, "fmtoolbar.xml", SearchOption.AllDirectories))
            {
                _currentGlobalFile = file;
                var fileDir = file.Replace(_baseGlobal, string.Empty).Trim().TrimStart('\\', '/');
                _currentLocalFile = Path.Combine(_baseLocal, fileDir);
                base.RemoveToolbars();
            }

            foreach (var file in Directory.GetFiles(_baseGlobal, "fmtoolbar_review.xml", SearchOption.AllDirectories))
            {
                _currentGlobalFile = file;
                var fileDir = file.Replace(_baseGlobal, string.Empty).Trim().TrimStart('\\', '/');
                _currentLocalFile = Path.Combine(_baseLocal, fileDir);
                base.RemoveToolbars();
            }

        }

        protected override string GetGlobalToolbarFile()
        {
            return _currentGlobalFile;
        }

        protected override string GetLocalToolbarFile()
        {
            return _currentLocalFile;
        }
        protected override string GetLocalFMDirectory()
        {
            // GetFullPath collapses the "..", giving the roaming Adobe\FrameMaker\15 folder.
            return Path.GetFullPath(Path.Combine(_baseLocal, @".."));
        }
    }
}
