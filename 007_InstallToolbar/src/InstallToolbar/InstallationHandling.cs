/*
 * Merges the plug-in's toolbar definitions into the host application's toolbar XML files and
 * command configuration, and reverses that on removal. FMApplicationBase holds the steps: for each
 * XML file in the plug-in's toolbars folder it localizes the file in place, writes its commands as
 * a marked block into cmds.cfg, appends a SEPARATOR and TOOLBAR reference to the home and the
 * per-user toolbar file, and, when copying is on, puts the plug-in file and its resource folder
 * beside them. Version subclasses only supply paths; most set a current home/user pair in fields
 * and call the base method once per pair, so the abstract getters are read during that call. A
 * flag and a set kept per instance stop cmds.cfg from being cleared or written more than once
 * across those repeated calls.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using System.Text;
using System.Xml;
using Finisher.Core;

namespace InstallToolbar
{
    /// <summary>
    /// Handles one fixed pair: the home file under fminit\toolbars and the per-user file under the
    /// "10" version folder in roaming application data. Copying stays off, so toolbar references
    /// carry the plug-in file's full path.
    /// </summary>
    public class FM10Application : FMApplicationBase
    {
        public FM10Application(string instPath, string fmHome, bool isGerman) : base(instPath, fmHome, isGerman, "10") { }

        protected override string GetGlobalToolbarFile()
        {
            // Plain concatenation, so _fmHome must end with a backslash; "C:\App\" gives
            // "C:\App\fminit\toolbars\fmtoolbar.xml".
            return _fmHome + @"fminit\toolbars\fmtoolbar.xml";
        }

        protected override string GetLocalToolbarFile()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                @"Adobe\FrameMaker\" + _fmversion + @"\toolbars\fmtoolbar.xml");
        }

        protected override string GetLocalFMDirectory()
        {
            // Parent of the user toolbars folder, e.g. "...\10\toolbars\fmtoolbar.xml" gives
            // "...\10".
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(this.GetLocalToolbarFile()), ".."));
        }
    }

    /// <summary>
    /// Works through four fixed toolbar files, main and review for the Structured and UnStructured
    /// workspaces, setting the current pair before each base call.
    /// </summary>
    public class FM11Application : FMApplicationBase
    {
        /// <summary>
        /// Pair returned by the getters below; it only has meaning while a base toolbar method runs
        /// for it.
        /// </summary>
        private string _currentLocalFile = string.Empty;
        private string _currentGlobalFile = string.Empty;
        private string _baseGlobal = string.Empty;
        private string _baseLocal = string.Empty;

        public FM11Application(string instPath, string fmHome, bool isGerman)
            : base(instPath, fmHome, isGerman, "11")
        {
            // Home and user WorkSpaces roots; each pair appends the same workspace-relative path
            // to both.
            _baseGlobal = Path.Combine(fmHome, @"fminit\WorkSpaces");
            _baseLocal = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Adobe\FrameMaker\" + _fmversion + @"\WorkSpaces");
            // Switches on name-only references and copying the plug-in file beside each toolbar
            // file.
            _copyToolbarToLocal = true;
        }

        public override void AddToolbars()
        {
            _currentGlobalFile = Path.Combine(_baseGlobal, @"Structured\toolbars\fmtoolbar.xml");
            _currentLocalFile = Path.Combine(_baseLocal, @"Structured\toolbars\fmtoolbar.xml");
            // Each base call runs over every plug-in XML file for this pair and localizes those
            // files again; commands reach cmds.cfg only on the first pass per plug-in file.
            base.AddToolbars();

            _currentGlobalFile = Path.Combine(_baseGlobal, @"Structured\toolbars\fmtoolbar_review.xml");
            _currentLocalFile = Path.Combine(_baseLocal, @"Structured\toolbars\fmtoolbar_review.xml");
            base.AddToolbars();

            _currentGlobalFile = Path.Combine(_baseGlobal, @"UnStructured\toolbars\fmtoolbar.xml");
            _currentLocalFile = Path.Combine(_baseLocal, @"UnStructured\toolbars\fmtoolbar.xml");
            base.AddToolbars();

            _currentGlobalFile = Path.Combine(_baseGlobal, @"UnStructured\toolbars\fmtoolbar_review.xml");
            _currentLocalFile = Path.Combine(_baseLocal, @"UnStructured\toolbars\fmtoolbar_review.xml");
            base.AddToolbars();
        }

        public override void RemoveToolbars()
        {
            _currentGlobalFile = Path.Combine(_baseGlobal, @"Structured\toolbars\fmtoolbar.xml");
            _currentLocalFile = Path.Combine(_baseLocal, @"Structured\toolbars\fmtoolbar.xml");
            // The first base call strips the command block from cmds.cfg; the three later calls
            // find that done and skip it.
            base.RemoveToolbars();

            _currentGlobalFile = Path.Combine(_baseGlobal, @"Structured\toolbars\fmtoolbar_review.xml");
            _currentLocalFile = Path.Combine(_baseLocal, @"Structured\toolbars\fmtoolbar_review.xml");
            base.RemoveToolbars();

            _currentGlobalFile = Path.Combine(_baseGlobal, @"UnStructured\toolbars\fmtoolbar.xml");
            _currentLocalFile = Path.Combine(_baseLocal, @"UnStructured\toolbars\fmtoolbar.xml");
            base.RemoveToolbars();

            _currentGlobalFile = Path.Combine(_baseGlobal, @"UnStructured\toolbars\fmtoolbar_review.xml");
            _currentLocalFile = Path.Combine(_baseLocal, @"UnStructured\toolbars\fmtoolbar_review.xml");
            base.RemoveToolbars();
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
            // The version folder that holds WorkSpaces, where the calvimex_toolbar folder is
            // copied.
            return Path.GetFullPath(Path.Combine(this._baseLocal, ".."));
        }
    }

    /// <summary>
    /// Same four-pair handling as the version 11 class, with "12" as the user version folder.
    /// </summary>
    public class FM12Application : FMApplicationBase
    {
        private string _currentLocalFile = string.Empty;
        private string _currentGlobalFile = string.Empty;
        private string _baseGlobal = string.Empty;
        private string _baseLocal = string.Empty;

        public FM12Application(string instPath, string fmHome, bool isGerman)
            : base(instPath, fmHome, isGerman, "12")
        {
            _baseGlobal = Path.Combine(fmHome, @"fminit\WorkSpaces");
            _baseLocal = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Adobe\FrameMaker\" + _fmversion + @"\WorkSpaces");
            _copyToolbarToLocal = true;
        }

        public override void AddToolbars()
        {
            _currentGlobalFile = Path.Combine(_baseGlobal, @"Structured\toolbars\fmtoolbar.xml");
            _currentLocalFile = Path.Combine(_baseLocal, @"Structured\toolbars\fmtoolbar.xml");
            base.AddToolbars();

            _currentGlobalFile = Path.Combine(_baseGlobal, @"Structured\toolbars\fmtoolbar_review.xml");
            _currentLocalFile = Path.Combine(_baseLocal, @"Structured\toolbars\fmtoolbar_review.xml");
            base.AddToolbars();

            _currentGlobalFile = Path.Combine(_baseGlobal, @"UnStructured\toolbars\fmtoolbar.xml");
            _currentLocalFile = Path.Combine(_baseLocal, @"UnStructured\toolbars\fmtoolbar.xml");
            base.AddToolbars();

            _currentGlobalFile = Path.Combine(_baseGlobal, @"UnStructured\toolbars\fmtoolbar_review.xml");
            _currentLocalFile = Path.Combine(_baseLocal, @"UnStructured\toolbars\fmtoolbar_review.xml");
            base.AddToolbars();
        }

        public override void RemoveToolbars()
        {
            _currentGlobalFile = Path.Combine(_baseGlobal, @"Structured\toolbars\fmtoolbar.xml");
            _currentLocalFile = Path.Combine(_baseLocal, @"Structured\toolbars\fmtoolbar.xml");
            base.RemoveToolbars();

            _currentGlobalFile = Path.Combine(_baseGlobal, @"Structured\toolbars\fmtoolbar_review.xml");
            _currentLocalFile = Path.Combine(_baseLocal, @"Structured\toolbars\fmtoolbar_review.xml");
            base.RemoveToolbars();

            _currentGlobalFile = Path.Combine(_baseGlobal, @"UnStructured\toolbars\fmtoolbar.xml");
            _currentLocalFile = Path.Combine(_baseLocal, @"UnStructured\toolbars\fmtoolbar.xml");
            base.RemoveToolbars();

            _currentGlobalFile = Path.Combine(_baseGlobal, @"UnStructured\toolbars\fmtoolbar_review.xml");
            _currentLocalFile = Path.Combine(_baseLocal, @"UnStructured\toolbars\fmtoolbar_review.xml");
            base.RemoveToolbars();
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
            return Path.GetFullPath(Path.Combine(this._baseLocal, ".."));
        }
    }

    /// <summary>
    /// Finds toolbar files by searching the whole home WorkSpaces tree instead of a fixed list; the
    /// user side mirrors each found path under the "13" folder, the subkey the Utils map gives for
    /// "2015".
    /// </summary>
    public class FM2015Application : FMApplicationBase
    {
        private string _currentLocalFile = string.Empty;
        private string _currentGlobalFile = string.Empty;
        private string _baseGlobal = string.Empty;
        private string _baseLocal = string.Empty;

        public FM2015Application(string instPath, string fmHome, bool isGerman)
            : base(instPath, fmHome, isGerman, "2015")
        {
            _baseGlobal = Path.Combine(fmHome, @"fminit\WorkSpaces");
            _baseLocal = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Adobe\FrameMaker\13\WorkSpaces");
            _copyToolbarToLocal = true;
        }

        public override void AddToolbars()
        {
            // GetFiles throws when the home WorkSpaces folder is absent, and the exception leaves
            // this method before any pair is processed.
            string[] files = Directory.GetFiles(_baseGlobal, "fmtoolbar.xml", SearchOption.AllDirectories);
            foreach (string file in files)
            {
                this._currentGlobalFile = file;

                // Makes the path workspace-relative:
                // "C:\App\fminit\WorkSpaces\Structured\toolbars\fmtoolbar.xml" minus the base
                // gives "\Structured\toolbars\fmtoolbar.xml", then
                // "Structured\toolbars\fmtoolbar.xml". The leading separator must go, because
                // Path.Combine returns a rooted second argument unchanged and the user root would
                // be dropped.
                string relfile = file.Replace(_baseGlobal, string.Empty).Trim().TrimStart(new char[] { '\\', '/' });
                this._currentLocalFile = Path.Combine(_baseLocal, relfile);

                base.AddToolbars();
            }

            // Review toolbars are handled after all main toolbars, in a second search.
            files = Directory.GetFiles(_baseGlobal, "fmtoolbar_review.xml", SearchOption.AllDirectories);
            foreach (string file in files)
            {
                this._currentGlobalFile = file;

                string relfile = file.Replace(_baseGlobal, string.Empty).Trim().TrimStart(new char[] { '\\', '/' });
                this._currentLocalFile = Path.Combine(_baseLocal, relfile);

                base.AddToolbars();
            }
        }

        public override void RemoveToolbars()
        {
            string[] files = Directory.GetFiles(_baseGlobal, "fmtoolbar.xml", SearchOption.AllDirectories);
            foreach (string file in files)
            {
                this._currentGlobalFile = file;

                string relfile = file.Replace(_baseGlobal, string.Empty).Trim().TrimStart(new char[] { '\\', '/' });
                this._currentLocalFile = Path.Combine(_baseLocal, relfile);

                base.RemoveToolbars();
            }

            files = Directory.GetFiles(_baseGlobal, "fmtoolbar_review.xml", SearchOption.AllDirectories);
            foreach (string file in files)
            {
                this._currentGlobalFile = file;

                string relfile = file.Replace(_baseGlobal, string.Empty).Trim().TrimStart(new char[] { '\\', '/' });
                this._currentLocalFile = Path.Combine(_baseLocal, relfile);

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
            return Path.GetFullPath(Path.Combine(this._baseLocal, ".."));
        }
    }

    /// <summary>
    /// Same search-and-mirror handling as the 2015 class; the version passed is "2022" and the user
    /// folder is "17", matching the Utils map.
    /// </summary>
    public class FM2022x64Application : FMApplicationBase
    {
        private string _currentLocalFile = string.Empty;
        private string _currentGlobalFile = string.Empty;
        private string _baseGlobal = string.Empty;
        private string _baseLocal = string.Empty;

        public FM2022x64Application(string instPath, string fmHome, bool isGerman)
            : base(instPath, fmHome, isGerman, "2022")
        {
            _baseGlobal = Path.Combine(fmHome, @"fminit\WorkSpaces");
            _baseLocal = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Adobe\FrameMaker\17\WorkSpaces");
            _copyToolbarToLocal = true;
        }

        public override void AddToolbars()
        {
            string[] files = Directory.GetFiles(_baseGlobal, "fmtoolbar.xml", SearchOption.AllDirectories);
            foreach (string file in files)
            {
                this._currentGlobalFile = file;

                string relfile = file.Replace(_baseGlobal, string.Empty).Trim().TrimStart(new char[] { '\\', '/' });
                this._currentLocalFile = Path.Combine(_baseLocal, relfile);

                base.AddToolbars();
            }

            files = Directory.GetFiles(_baseGlobal, "fmtoolbar_review.xml", SearchOption.AllDirectories);
            foreach (string file in files)
            {
                this._currentGlobalFile = file;

                string relfile = file.Replace(_baseGlobal, string.Empty).Trim().TrimStart(new char[] { '\\', '/' });
                this._currentLocalFile = Path.Combine(_baseLocal, relfile);

                base.AddToolbars();
            }
        }

        public override void RemoveToolbars()
        {
            string[] files = Directory.GetFiles(_baseGlobal, "fmtoolbar.xml", SearchOption.AllDirectories);
            foreach (string file in files)
            {
                this._currentGlobalFile = file;

                string relfile = file.Replace(_baseGlobal, string.Empty).Trim().TrimStart(new char[] { '\\', '/' });
                this._currentLocalFile = Path.Combine(_baseLocal, relfile);

                base.RemoveToolbars();
            }

            files = Directory.GetFiles(_baseGlobal, "fmtoolbar_review.xml", SearchOption.AllDirectories);
            foreach (string file in files)
            {
                this._currentGlobalFile = file;

                string relfile = file.Replace(_baseGlobal, string.Empty).Trim().TrimStart(new char[] { '\\', '/' });
                this._currentLocalFile = Path.Combine(_baseLocal, relfile);

                base.RemoveToolbars();
            }
        }

        protected override string GetLocalFMDirectory()
        {
            return Path.GetFullPath(Path.Combine(this._baseLocal, ".."));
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

    /// <summary>
    /// Runs the add and remove steps against whatever home and user toolbar file pair the subclass
    /// getters return at call time. The once-only guards in the fields below hold per instance, so
    /// they cover repeated base calls made by one subclass object.
    /// </summary>
    public abstract class FMApplicationBase
    {
        /// <summary>
        /// _instPath and _fmHome are joined to subpaths by concatenation, so both must end with a
        /// backslash.
        /// </summary>
        protected string _instPath = string.Empty;
        protected string _fmHome = string.Empty;
        protected string _fmversion = string.Empty;
        /// <summary>
        /// Selects the _DE or the _EN variants of the name and tooltip attributes.
        /// </summary>
        protected bool _isGermanInst;
        /// <summary>
        /// Set after the first cleanup of cmds.cfg, even a failed one, so later calls, including
        /// the one inside WriteToCommandCfg, skip cleanup for this object's life.
        /// </summary>
        private bool _commandsRemoved;
        /// <summary>
        /// The toolbar files whose commands this object has written to cmds.cfg, so a file is
        /// written once even when the toolbar methods run for several file pairs.
        /// </summary>
        private readonly HashSet<string> _commandsWritten = new HashSet<string>();
        /// <summary>
        /// When true, references use the bare file name and the copy and delete-copy steps run;
        /// when false those steps return at once.
        /// </summary>
        protected bool _copyToolbarToLocal;

        /// <summary>
        /// A subclass may return a different file on each base call; within one call the value is
        /// read several times and must stay the same.
        /// </summary>
        protected abstract string GetGlobalToolbarFile();
        protected abstract string GetLocalToolbarFile();

        /// <summary>
        /// Folder that receives the resource folder copy on the user side.
        /// </summary>
        protected abstract string GetLocalFMDirectory();

        public FMApplicationBase(string instPath, string fmHome, bool isGerman, string fmversion)
        {
            this._instPath = instPath;
            this._fmHome = fmHome;
            this._isGermanInst = isGerman;
            this._fmversion = fmversion;
        }

        public virtual void AddToolbars()
        {
            // Assumes the plug-in toolbars folder exists; GetFiles throws otherwise.
            string[] files = Directory.GetFiles(_instPath + "toolbars\\", "*.xml");
            foreach (string file in files)
            {
                // Localizing comes first so the references and copies made next point at, and
                // duplicate, the rewritten file.
                FitToolbarForInstallation(file);
                // true targets the home toolbar file, false the per-user one.
                AddCalvimexToolbarToFMToolbar(file, true);
                AddCalvimexToolbarToFMToolbar(file, false);
                // The user-side copy also brings the resource folder along.
                CopyToLocal(file, false);
                CopyToLocal(file, true);
            }
        }

        public virtual void RemoveToolbars()
        {
            // Runs before the folder check so the command block is stripped even when the plug-in
            // toolbars folder is already gone.
            RemoveCommandsFromCommandCfg();

            string toolbarDir = _instPath + "toolbars\\";
            if (!Directory.Exists(toolbarDir))
            {
                return;
            }

            string[] files = Directory.GetFiles(toolbarDir, "*.xml");
            foreach (string file in files)
            {
                RemoveCalvimexToolbarFromFMToolbar(file, true);
                RemoveCalvimexToolbarFromFMToolbar(file, false);
                RemoveFromLocal(file, true);
                RemoveFromLocal(file, false);
            }

        }

        /// <summary>
        /// Rewrites the plug-in XML file in place and gathers commands from every action under each
        /// root-level TOOLBAR. The set check lets cmds.cfg receive a file's commands once per
        /// object; a file that fails to load is still marked, with an empty list, so later passes
        /// do not retry it.
        /// </summary>
        protected virtual void FitToolbarForInstallation(string file)
        {
            IList<string> commands = new List<string>();

            try
            {
                XmlDocument calvimexToolbars = new XmlDocument();
                calvimexToolbars.Load(file);

                // Only TOOLBAR elements directly under the root are processed; the node type
                // checks skip comments and text among the children.
                var toolbars = calvimexToolbars.SelectNodes("/*/TOOLBAR");
                foreach (XmlNode toolbar in toolbars)
                {
                    if (toolbar.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    this.SetToolbarName(toolbar as XmlElement);

                    foreach (XmlNode child in toolbar.ChildNodes)
                    {
                        if (child.NodeType != XmlNodeType.Element)
                        {
                            continue;
                        }

                        this.SetTooltip(child as XmlElement);
                        this.SetImagePaths(child as XmlElement);
                        this.AddCommandToList(child as XmlElement, commands);
                    }
                }

                // Saved back to the plug-in file itself, so localized names and tooltips persist
                // into the copies and later runs.
                calvimexToolbars.Save(file);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            // Write cmds to cmds.cfg
            if (_commandsWritten.Add(file)) WriteToCommandCfg(commands);
        }

        /// <summary>
        /// Copies name_DE or name_EN into name; if the chosen variant is missing the existing name
        /// stays as it is.
        /// </summary>
        protected virtual void SetToolbarName(XmlElement toolbar)
        {
            if (toolbar == null)
            {
                return;
            }

            XmlAttribute nameAttr;
            if (_isGermanInst)
            {
                nameAttr = toolbar.Attributes["name_DE"];
            }
            else
            {
                nameAttr = toolbar.Attributes["name_EN"];
            }

            if (nameAttr == null)
            {
                return;
            }

            toolbar.SetAttribute("name", nameAttr.Value);
        }

        /// <summary>
        /// Same pattern for tooltip_DE or tooltip_EN into tooltip on each action element.
        /// </summary>
        protected virtual void SetTooltip(XmlElement action)
        {
            if (action == null)
            {
                return;
            }

            XmlAttribute tooltipAttr;
            if (_isGermanInst)
            {
                tooltipAttr = action.Attributes["tooltip_DE"];
            }
            else
            {
                tooltipAttr = action.Attributes["tooltip_EN"];
            }

            if (tooltipAttr == null)
            {
                return;
            }

            action.SetAttribute("tooltip", tooltipAttr.Value);
        }

        /// <summary>
        /// Does nothing here; an override can call SetImageAttribute for each image attribute of an
        /// action.
        /// </summary>
        protected virtual void SetImagePaths(XmlElement action)
        {
        }

        /// <summary>
        /// Keeps only the file name and re-roots it under the plug-in toolbars folder, e.g.
        /// "icons\save.png" becomes _instPath + "toolbars\save.png". An absent attribute reads as
        /// empty and leaves the element unchanged.
        /// </summary>
        protected virtual void SetImageAttribute(XmlElement elem, string attrName)
        {
            if (attrName == string.Empty)
            {
                return;
            }

            string imageFilePath = elem.GetAttribute(attrName);
            if (imageFilePath == string.Empty)
            {
                return;
            }

            imageFilePath = Path.GetFileName(imageFilePath);

            if (imageFilePath == string.Empty)
            {
                return;
            }

            elem.SetAttribute(attrName, _instPath + "toolbars\\" + imageFilePath);
        }

        /// <summary>
        /// Dropdowns get a marker prefix so WriteToCommandCfg emits a Menu entry instead of a
        /// Command entry; duplicates are kept and written twice.
        /// </summary>
        protected virtual void AddCommandToList(XmlElement action, IList<string> commands)
        {
            if (action == null)
            {
                return;
            }

            string commandToAdd = action.GetAttribute("command");
            if (commandToAdd == "")
            {
                return;
            }

            if (action.Name == "DROPDOWN")
                commands.Add("%%DROPDOWN%%" + commandToAdd);
            else
                commands.Add(commandToAdd);
        }

        /// <summary>
        /// Appends one marked block per call, after the old blocks were removed on the first call.
        /// With commands "A" and "%%DROPDOWN%%B" the block holds "&lt;Command A", the Definition
        /// and Mode lines, then "&lt;Menu B &gt;". A second plug-in file adds its own block, since
        /// cleanup does not run again.
        /// </summary>
        protected virtual void WriteToCommandCfg(IList<string> commands)
        {
            if (commands.Count == 0)
            {
                return;
            }

            // Remove old Entries
            RemoveCommandsFromCommandCfg();

            // Write our commands
            StreamWriter sw = null;

            try
            {
                // Append mode keeps the existing content and creates the file if it is missing.
                sw = new StreamWriter(_fmHome + @"fminit\configui\cmds.cfg", true);

                sw.WriteLine("");
                // These lines must match, after trimming, the marker strings
                // RemoveCommandsFromCommandCfg looks for, or later removal misses the block.
                sw.WriteLine("**** Begin Calvimex commands ****");
                sw.WriteLine("**** Don't change this section ****");
                sw.WriteLine("");

                foreach (string s in commands)
                {
                    if (s.StartsWith("%%DROPDOWN%%"))
                    {
                        sw.WriteLine("<Menu " + s.Replace("%%DROPDOWN%%", "") + " >");
                    }
                    else
                    {
                        sw.WriteLine("<Command " + s);
                        sw.WriteLine("   <Definition \\x302>");
                        sw.WriteLine("   <Mode All>>");
                    }
                }

                sw.WriteLine("");
                sw.WriteLine("**** Don't change this section ****");
                sw.WriteLine("**** End Calvimex commands ****");
                sw.WriteLine("");

                sw.Close();
            }
            catch (Exception e)
            {
                if (sw != null)
                {
                    sw.Close();
                }
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Appends a SEPARATOR and a TOOLBAR element to the end of the root; a target file that
        /// does not exist is skipped, and a TOOLBAR already carrying the same file value makes the
        /// call a no-op, so repeated installs add no duplicates.
        /// </summary>
        protected virtual void AddCalvimexToolbarToFMToolbar(string file, bool fmhome)
        {
            string installFile;
            if (fmhome)
            {
                installFile = this.GetGlobalToolbarFile();
            }
            else
            {
                installFile = this.GetLocalToolbarFile();
            }

            if (!File.Exists(installFile))
            {
                return;
            }

            string relativePath = file;
            // With copying on, the plug-in file will sit beside the target file, so only the name
            // is stored, e.g. "mybar.xml" instead of "C:\Plugin\toolbars\mybar.xml".
            if (this._copyToolbarToLocal)
            {
                relativePath = Path.GetFileName(file);
            }

            try
            {
                XmlDocument toolbars = new XmlDocument();
                toolbars.Load(installFile);

                XmlNodeList fmToolbars = toolbars.SelectNodes("/*/TOOLBAR");
                foreach (XmlNode toolbar in fmToolbars)
                {
                    XmlElement toolbarElem = toolbar as XmlElement;
                    // Exact string match, so a reference stored with a full path does not count as
                    // a duplicate of a name-only one.
                    if (toolbarElem != null && toolbarElem.GetAttribute("file") == relativePath)
                    {
                        return;
                    }
                }

                if (toolbars.DocumentElement == null)
                {
                    return;
                }

                XmlElement separator = toolbars.CreateElement("SEPARATOR");
                XmlElement elem = toolbars.CreateElement("TOOLBAR");
                elem.SetAttribute("file", relativePath);

                // The separator goes directly before the toolbar; removal relies on that order to
                // drop both.
                toolbars.DocumentElement.AppendChild(separator);
                toolbars.DocumentElement.AppendChild(elem);

                toolbars.Save(installFile);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Rewrites cmds.cfg with the lines from the Begin marker to the End marker removed.
        /// </summary>
        protected virtual void RemoveCommandsFromCommandCfg()
        {
            // Guarded by _commandsRemoved, so the file is rewritten at most once per object.
            if (this._commandsRemoved)
            {
                return;
            }

            StreamReader sr = null;
            StringBuilder cmdcfg = new StringBuilder();
            string cmdcfgfile = _fmHome + @"fminit\configui\cmds.cfg";

            try
            {
                sr = new StreamReader(cmdcfgfile);

                // True while outside a marked block. The Begin line clears it before the copy
                // check and is dropped; the End line takes the first branch, so it is dropped too
                // and lines after it are kept. Several blocks are all removed; a Begin without End
                // drops everything to the end of the file.
                bool newComm = true;
                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();
                    if (line.Trim() == "**** Begin Calvimex commands ****")
                    {
                        newComm = false;
                    }

                    if (line.Trim() == "**** End Calvimex commands ****")
                    {
                        newComm = true;
                    }
                    else if (newComm)
                    {
                        cmdcfg.AppendLine(line);
                    }
                }

                sr.Close();
            }
            catch (Exception e)
            {
                if (sr != null)
                {
                    sr.Close();
                }
                Console.WriteLine(e.Message);
            }

            // The file is rewritten whole from the kept lines rather than edited in place.
            StreamWriter sw = null;
            try
            {
                sw = new StreamWriter(cmdcfgfile);
                sw.Write(cmdcfg.ToString());

                sw.Close();
            }
            catch (Exception e)
            {
                if (sw != null)
                {
                    sw.Close();
                }
                Console.WriteLine(e.Message);
            }

            this._commandsRemoved = true;
        }

        /// <summary>
        /// Removes each root-level TOOLBAR whose file value names the plug-in file, comparing by
        /// file name; a rooted value is reduced to its name first, so both reference forms written
        /// by the add step match.
        /// </summary>
        protected virtual void RemoveCalvimexToolbarFromFMToolbar(string file, bool fmhome)
        {
            string installFile;
            if (fmhome)
            {
                installFile = this.GetGlobalToolbarFile();
            }
            else
            {
                installFile = this.GetLocalToolbarFile();
            }

            if (!File.Exists(installFile))
            {
                return;
            }

            try
            {
                XmlDocument toolbars = new XmlDocument();
                toolbars.Load(installFile);

                if (toolbars.DocumentElement == null)
                {
                    return;
                }

                var fmToolbars = toolbars.SelectNodes("/*/TOOLBAR");
                foreach (XmlNode toolbar in fmToolbars)
                {
                    if (toolbar.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    string toolbarFile = ((XmlElement)toolbar).GetAttribute("file");
                    if (toolbarFile == string.Empty)
                    {
                        continue;
                    }

                    if (Path.IsPathRooted(toolbarFile))
                    {
                        toolbarFile = Path.GetFileName(toolbarFile);
                    }

                    if (Path.GetFileName(file) != toolbarFile)
                    {
                        continue;
                    }

                    // Steps back over whitespace and comment nodes to the nearest element; that
                    // element is removed only if it is a SEPARATOR, so a toolbar entered without
                    // one loses nothing else.
                    XmlNode sibling = toolbar.PreviousSibling;
                    while (sibling.NodeType != XmlNodeType.Element)
                    {
                        sibling = sibling.PreviousSibling;
                    }

                    XmlElement separator = sibling as XmlElement;
                    if (separator != null && separator.Name == "SEPARATOR")
                    {
                        toolbars.DocumentElement.RemoveChild(separator);
                    }

                    toolbars.DocumentElement.RemoveChild(toolbar);
                }

                // Saved even when nothing matched.
                toolbars.Save(installFile);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Copies the plug-in's toolbar file beside the target toolbar file; for the local side it
        /// also copies the calvimex_toolbar folder into the version folder.
        /// </summary>
        protected virtual void CopyToLocal(string file, bool fmhome)
        {
            if (!_copyToolbarToLocal)
            {
                return;
            }

            string toFile;
            if (fmhome)
            {
                toFile = Path.GetDirectoryName(this.GetGlobalToolbarFile());
            }
            else
            {
                toFile = Path.GetDirectoryName(this.GetLocalToolbarFile());
            }

            // The plug-in file keeps its name in the target's folder, e.g.
            // "C:\Plugin\toolbars\mybar.xml" beside "...\Structured\toolbars\fmtoolbar.xml" lands
            // at "...\Structured\toolbars\mybar.xml".
            toFile = Path.Combine(toFile, Path.GetFileName(file));

            try
            {
                // Overwrite is on, so a rerun refreshes the copy; a failure such as a missing
                // target folder is ignored and the user-side folder step still runs.
                File.Copy(file, toFile, true);
            }
            catch
            {
                //ignored
            }

            if (!fmhome)
            {
                try
                {
                    string fmdir = this.GetLocalFMDirectory();
                    if (!Directory.Exists(fmdir))
                    {
                        return;
                    }

                    // The resource folder is looked for beside the plug-in XML files; the copy is
                    // skipped when it or the version folder is absent.
                    string sourceTBDir = Path.Combine(Path.GetDirectoryName(file), "calvimex_toolbar");
                    if (!Directory.Exists(sourceTBDir))
                    {
                        return;
                    }

                    // Existing files are overwritten, so a second copy updates an existing folder.
                    DirectoryCopy(sourceTBDir, Path.Combine(fmdir, "calvimex_toolbar"), true);
                }
                catch
                {
                    //ignored
                }
            }
        }

        /// <summary>
        /// Undoes CopyToLocal: deletes the copied toolbar file and, for the local side, the whole
        /// calvimex_toolbar folder.
        /// </summary>
        protected virtual void RemoveFromLocal(string file, bool fmhome)
        {
            if (!_copyToolbarToLocal)
            {
                return;
            }

            string toFile;
            if (fmhome)
            {
                toFile = Path.GetDirectoryName(this.GetGlobalToolbarFile());
            }
            else
            {
                toFile = Path.GetDirectoryName(this.GetLocalToolbarFile());
            }

            // Rebuilds the same target path CopyToLocal wrote to.
            toFile = Path.Combine(toFile, Path.GetFileName(file));

            if (!File.Exists(toFile) && fmhome)
            {
                // A missing copy on the home side leaves nothing else to clean up.
                return;
            }

            try
            {
                // File.Delete does not throw for a missing file, so the user side falls through to
                // the folder removal.
                File.Delete(toFile);
            }
            catch
            {
                //ignored
            }

            if (!fmhome)
            {
                try
                {
                    string tbDir = Path.Combine(this.GetLocalFMDirectory(), "calvimex_toolbar");
                    if (!Directory.Exists(tbDir))
                    {
                        return;
                    }

                    // Recursive delete; with several file pairs the first user-side pass removes
                    // the folder and later passes stop at the existence check.
                    Directory.Delete(tbDir, true);
                }
                catch
                {
                    //ignored
                }
            }
        }

        /// <summary>
        /// Recursive copy; existing files in the destination are overwritten.
        /// </summary>
        static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                // Thrown to the caller; CopyToLocal's catch absorbs it.
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // Get the subdirectories for the specified directory.
            var dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it.
            Directory.CreateDirectory(destDirName);

            var files = dir.GetFiles();
            // Get the files in the directory and copy them to the new location.
            foreach (FileInfo file in files)
            {
                // Existing files are replaced; destination files with no source counterpart are
                // left in place.
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, true);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    // Recurses with the same flag, so the whole tree below the source is mirrored.
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }
    }

    /// <summary>
    /// Same search-and-mirror handling as the 2015 class, with "2017" as the version and the "14"
    /// user folder, matching the Utils map.
    /// </summary>
    public class FM2017Application : FMApplicationBase
    {
        private string _currentLocalFile = string.Empty;
        private string _currentGlobalFile = string.Empty;
        private string _baseGlobal = string.Empty;
        private string _baseLocal = string.Empty;

        public FM2017Application(string instPath, string fmHome, bool isGerman)
            : base(instPath, fmHome, isGerman, "2017")
        {
            _baseGlobal = Path.Combine(fmHome, @"fminit\WorkSpaces");
            _baseLocal = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Adobe\FrameMaker\14\WorkSpaces");
            _copyToolbarToLocal = true;
        }

        public override void AddToolbars()
        {
            string[] files = Directory.GetFiles(_baseGlobal, "fmtoolbar.xml", SearchOption.AllDirectories);
            foreach (string file in files)
            {
                this._currentGlobalFile = file;

                string relfile = file.Replace(_baseGlobal, string.Empty).Trim().TrimStart(new char[] { '\\', '/' });
                this._currentLocalFile = Path.Combine(_baseLocal, relfile);

                base.AddToolbars();
            }

            files = Directory.GetFiles(_baseGlobal, "fmtoolbar_review.xml", SearchOption.AllDirectories);
            foreach (string file in files)
            {
                this._currentGlobalFile = file;

                string relfile = file.Replace(_baseGlobal, string.Empty).Trim().TrimStart(new char[] { '\\', '/' });
                this._currentLocalFile = Path.Combine(_baseLocal, relfile);

                base.AddToolbars();
            }
        }

        public override void RemoveToolbars()
        {
            string[] files = Directory.GetFiles(_baseGlobal, "fmtoolbar.xml", SearchOption.AllDirectories);
            foreach (string file in files)
            {
                this._currentGlobalFile = file;

                string relfile = file.Replace(_baseGlobal, string.Empty).Trim().TrimStart(new char[] { '\\', '/' });
                this._currentLocalFile = Path.Combine(_baseLocal, relfile);

                base.RemoveToolbars();
            }

            files = Directory.GetFiles(_baseGlobal, "fmtoolbar_review.xml", SearchOption.AllDirectories);
            foreach (string file in files)
            {
                this._currentGlobalFile = file;

                string relfile = file.Replace(_baseGlobal, string.Empty).Trim().TrimStart(new char[] { '\\', '/' });
                this._currentLocalFile = Path.Combine(_baseLocal, relfile);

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
            return Path.GetFullPath(Path.Combine(this._baseLocal, ".."));
        }
    }
}
