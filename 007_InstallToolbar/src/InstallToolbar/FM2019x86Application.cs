/*
 * Mirrors each toolbar XML found below fmHome\fminit\WorkSpaces to the matching relative path
 * under the roaming FrameMaker 15 WorkSpaces folder, and calls the base add or remove step once
 * per file. The base step reaches the current file only through the two overrides that return the
 * cursor fields. Those fields are set just before each base call.
 */
using System.IO;

namespace InstallToolbar
{
    public class FM2019x86Application : FMApplicationBase
    {
        /// <summary>
        /// These fields are overwritten on every loop pass and hold only the most recent
        /// global/local pair.
        /// </summary>
        string _currentLocalFile = string.Empty;
        string _currentGlobalFile = string.Empty;

        string _baseGlobal = string.Empty;
        string _baseLocal = string.Empty;

        public FM2019x86Application(string instPath, string fmHome, bool isGerman) : base(instPath, fmHome, isGerman, "2019")
        {
            // Example: fmHome C:\FM gives the root C:\FM\fminit\WorkSpaces, which is later cut
            // from each found path.
            _baseGlobal = Path.Combine(fmHome, @"fminit\WorkSpaces");
            _baseLocal = Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)
                , @"Adobe\FrameMaker\15\WorkSpaces");
            this._copyToolbarToLocal = true;
        }

        public override void AddToolbars()
        {

            foreach (var file in Directory.GetFiles(_baseGlobal, "fmtoolbar.xml", SearchOption.AllDirectories))
            {
                _currentGlobalFile = file;
                // Example: C:\FM\fminit\WorkSpaces\Review\fmtoolbar.xml yields
                // Review\fmtoolbar.xml. Without TrimStart, the leading backslash would make
                // Path.Combine ignore _baseLocal.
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
            // This walks the same two file sets in the same order as AddToolbars, so removal
            // targets the same local paths.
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
            // This resolves to the parent of WorkSpaces, Adobe\FrameMaker\15 under
            // ApplicationData.
            return Path.GetFullPath(Path.Combine(_baseLocal, @".."));
        }
    }
}
