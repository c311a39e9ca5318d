/*
 * Applies the base add or remove step to each fmtoolbar.xml, then each fmtoolbar_review.xml, found
 * recursively under fmHome\fminit\WorkSpaces. Each global file is paired with the same relative
 * path under the roaming FrameMaker 16 WorkSpaces folder. The pair is stored in fields just before
 * each base call, and the two file overrides return it.
 */
using System.IO;

namespace InstallToolbar
{
    public class FM2020x64Application : FMApplicationBase
    {
        string _currentLocalFile = string.Empty;
        string _currentGlobalFile = string.Empty;

        string _baseGlobal = string.Empty;
        string _baseLocal = string.Empty;

        public FM2020x64Application(string instPath, string fmHome, bool isGerman) : base(instPath, fmHome, isGerman, "2020")
        {
            _baseGlobal = Path.Combine(fmHome, @"fminit\WorkSpaces");
            // The local root uses folder 16, while the version string passed to base is "2020".
            _baseLocal = Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)
                , @"Adobe\FrameMaker\16\WorkSpaces");
            this._copyToolbarToLocal = true;
        }

        public override void AddToolbars()
        {


            // If the global folder is absent, GetFiles throws. If no file matches, the loop body
            // and the base step never run.
            foreach (var file in Directory.GetFiles(_baseGlobal, "fmtoolbar.xml", SearchOption.AllDirectories))
            {
                _currentGlobalFile = file;
                // Example: the global root C:\FM\fminit\WorkSpaces and the file
                // C:\FM\fminit\WorkSpaces\Std\fmtoolbar.xml give Std\fmtoolbar.xml. The separator
                // is trimmed so that Path.Combine keeps the local root.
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

            // Removal repeats the add traversal exactly, so every add pass has a matching remove
            // pass.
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

        protected override string GetLocalFMDirectory()
        {
            // The ".." is resolved to Adobe\FrameMaker\16 under ApplicationData.
            return Path.GetFullPath(Path.Combine(_baseLocal, @".."));
        }
        protected override string GetGlobalToolbarFile()
        {
            return _currentGlobalFile;
        }

        protected override string GetLocalToolbarFile()
        {
            return _currentLocalFile;
        }
    }
}
