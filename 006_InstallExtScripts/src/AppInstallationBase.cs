/*
 * Collects named configuration groups and a list of target files for one installation, splices the
 * groups into each file's installer-managed block, and generates a batch script that copies
 * startup files. Subclasses set AppShort, AppVersion and AppStartupName through the protected
 * setters, then register values with AddConfigEntry and files with AddFile. A caller later runs
 * WriteConfigEntries. The identity properties must be set before entries are added, because the
 * default group's name is computed from them on each call.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Finisher.Core.Interfaces;

namespace InstallExtScripts
{
    public abstract class AppInstallationBase : IAppInstallation
    {
        private readonly List<String> _cfgFiles = new List<string>();
        /// <summary>
        /// Maps each group name to one group. AddConfigGroups replaces a whole group, while the
        /// AddConfigEntry overloads merge into an existing one.
        /// </summary>
        private readonly Dictionary<String, ConfigGroup> _cfgGroups = new Dictionary<String, ConfigGroup>();
        private String _instPath = String.Empty;
        private String _appShort = String.Empty;
        private String _appName = String.Empty;
        private String _appStartupName = String.Empty;
        private String _appVersion = String.Empty;

        private String _appInstRegKey = String.Empty;
        private String _appInstRegValueName = String.Empty;

        #region IAppInstallation Member

        public AppInstallationBase(String instPath, String appName)
        {
            // Example: "C:\T" and "App" give "C:\T\App", which the check below turns into
            // "C:\T\App\". Subclasses write InstPath out as a path value, so it keeps a closing
            // separator.
            _instPath = Path.Combine(instPath, appName);

            if (_instPath[_instPath.Length - 1] != '\\')
            {
                _instPath += '\\';
            }

            _appName = appName;
        }

        public string AppInstRegKey
        {
            get { return _appInstRegKey; }
            protected set { _appInstRegKey = value; }
        }

        public string AppInstRegValueName
        {
            get { return _appInstRegValueName; }
            protected set { _appInstRegValueName = value; }
        }

        public String AppName
        {
            get { return _appName; }
            protected set { _appName = value; }
        }

        public String AppShort
        {
            get { return _appShort; }
            protected set { _appShort = value; }
        }

        public String AppStartupName
        {
            get { return _appStartupName; }
            protected set { _appStartupName = value; }
        }

        public String AppVersion
        {
            get { return _appVersion; }
            protected set { _appVersion = value; }
        }

        public String InstPath
        {
            get { return _instPath; }
            // Unlike the constructor, this setter adds no trailing backslash, and entries already
            // built from the old path keep their values.
            set { _instPath = value; }
        }

        #endregion IAppInstallation Member

        /// <summary>
        /// returns a List with all ConfigGroups for this Installation.
        /// </summary>
        public IEnumerable<ConfigGroup> ConfigGroups
        {
            get { return _cfgGroups.Values; }
        }

        /// <summary>
        /// add a file for writint the Configuration.
        /// </summary>
        /// <param name="file">Path and Filename</param>
        protected void AddFile(String file)
        {
            // Null and empty paths are ignored. Duplicates are kept, so a file added twice is
            // processed twice.
            if (file == null)
            {
                return;
            }

            if (file == String.Empty)
            {
                return;
            }

            _cfgFiles.Add(file);
        }

        public void AddConfigEntry(String varName, String path)
        {
            if (varName == null || varName == String.Empty)
            {
                return;
            }

            // Backslashes are doubled because ConfigGroup.ToString writes the value between double
            // quotes, so "C:\T\" is stored as "C:\\T\\". Values given to the ConfigEntry overload
            // are stored as passed.
            path = path.Replace("\\", "\\\\");
            AddConfigEntry(DefaultGroupName, new ConfigEntry(varName, path));
        }

        public void AddConfigEntry(String cfgGroupName, ConfigEntry entry)
        {
            // Creates the group on first use, or when the key maps to null. Entries for one name
            // therefore collect in one ConfigGroup, where a repeated entry name replaces the
            // earlier value.
            if (!_cfgGroups.ContainsKey(cfgGroupName) || _cfgGroups[cfgGroupName] == null)
            {
                _cfgGroups[cfgGroupName] = new ConfigGroup(cfgGroupName);
            }

            _cfgGroups[cfgGroupName].AddEntry(entry);
        }

        public void AddConfigEntries(String cfgGroupName, IEnumerable<ConfigEntry> cfgEntries)
        {
            if (!_cfgGroups.ContainsKey(cfgGroupName) || _cfgGroups[cfgGroupName] == null)
            {
                _cfgGroups[cfgGroupName] = new ConfigGroup(cfgGroupName);
            }

            _cfgGroups[cfgGroupName].AddEntries(cfgEntries);
        }

        public void AddConfigGroups(IEnumerable<ConfigGroup> cfgGroups)
        {
            foreach (var cfgGroup in cfgGroups)
            {
                // A group whose name is already present is replaced, together with every entry
                // added to it before.
                _cfgGroups[cfgGroup.Name] = cfgGroup;
            }
        }

        #region IAppInstallation Member
        protected virtual String DefaultGroupName
        {
            // With AppShort "FM" and AppVersion "2022" this name ends in
            // "FN_FM2022_ScriptConstants". The name is recomputed on every read, so changing
            // AppShort or AppVersion after entries were added leaves those entries in a group that
            // WriteConfigEntries no longer treats as the default.
            get { return String.Format("calvimexStartup.Config.FN_{0}{1}_ScriptConstants", AppShort, AppVersion); }
        }

        public virtual void WriteConfigEntries()
        {
            foreach (var fileName in _cfgFiles)
            {
                WriteConfigEntries(fileName);
            }
        }
        #endregion

        /// <summary>
        /// A file that does not exist is skipped, so only existing targets are rewritten. Text
        /// outside the installer-managed block is kept, and a new block is appended after it.
        /// </summary>
        private void WriteConfigEntries(String file)
        {
            if (!File.Exists(file))
            {
                return;
            }

            // Added on each call, replacing the existing entry of that name rather than
            // duplicating it. Example value before escaping: "C:\T\App\..\Common\scripts\lib\",
            // with the parent step left unresolved.
            AddConfigEntry("COMMON_LIB_PATH", Path.Combine(InstPath, @"..\Common\scripts\lib\"));

            var cfg = new StringBuilder();
            var currentLine = String.Empty;
            StreamReader reader = null;

            try
            {
                reader = new StreamReader(file);
                var writeEntries = true;

                // The start marker turns writeEntries off before the append test, so that marker
                // line is dropped. The end marker turns it back on and is skipped by continue.
                // Markers are compared after Trim. A start marker with no end marker discards
                // everything after it.
                while (!reader.EndOfStream)
                {
                    currentLine = reader.ReadLine();

                    if (currentLine.Trim() == "/* dynamic part added by the installer starts here */")
                    {
                        writeEntries = false;
                    }

                    if (currentLine.Trim() == "/* dynamic part added by the installer ends here */")
                    {
                        writeEntries = true;
                        continue;
                    }

                    if (writeEntries)
                    {
                        cfg.AppendLine(currentLine);
                    }
                }

                reader.Close();
            }
            catch (Exception e)
            {
                if (reader != null)
                {
                    reader.Close();
                }

                Console.WriteLine(e.Message);
                throw;
            }

            // The new block goes after all the retained text, so a block that sat in the middle of
            // the file moves to the end on the first rewrite.
            cfg.AppendLine("/* dynamic part added by the installer starts here */");
            cfg.AppendLine("/* **** Don't change this section **** */");
            cfg.AppendLine("// overwrite part of FN_ScriptConstants (and leave the default -values untouched except the values in the next lines)");
            cfg.AppendLine("/* -------------------------------------------------------------- */");

            foreach (var cfgGroup in _cfgGroups.Values)
            {
                // Groups other than the default are preceded by getClassDeclation's output, while
                // the default group is written as bare assignments. Groups follow the dictionary's
                // enumeration order.
                if (cfgGroup.Name != DefaultGroupName)
                {
                    cfg.Append(cfgGroup.getClassDeclation());
                }

                cfg.Append(cfgGroup);
            }

            cfg.AppendLine("/* **** Don't change this section **** */");
            cfg.AppendLine("/* -------------------------------------------------------------- */");
            cfg.AppendLine("/* dynamic part added by the installer ends here */");

            StreamWriter writer = null;

            try
            {
                writer = new StreamWriter(file);
                writer.Write(cfg.ToString());
                writer.Close();
            }
            catch (Exception e)
            {
                if (writer != null)
                {
                    writer.Close();
                }

                Console.WriteLine(e.Message);
                throw;
            }
        }

        #region IAppInstallation Member
        public virtual void RemoveConfigEntries()
        {
            foreach (var file in _cfgFiles)
            {
                RemoveConfigEntries(file);
            }
        }
        #endregion

        private void RemoveConfigEntries(String file)
        {
        }

        protected virtual void WriteStartupBatch()
        {
            WriteStartupBatch(Path.Combine(InstPath, @"scripts\startup\"), GetStartupScriptPath());
        }

        #region IAppInstallation Member

        /// <summary>
        /// Uses the caller's file list instead of the three default Calvimex startup files.
        /// </summary>
        public virtual void WriteStartupBatch(string[] fileNamesToCopy)
        {
            WriteStartupBatch(Path.Combine(InstPath, @"scripts\startup\"), GetStartupScriptPath(), fileNamesToCopy);
        }
        #endregion

        protected virtual void WriteStartupBatch(String srcFolder, string destFolder)
        {
            // With AppShort "FM" and AppVersion "2022", all three names contain "FM2022Startup",
            // ending in .jsxbin, .cfg and .txt.
            String[] fileNamesToCopy = new String[3];
            fileNamesToCopy[0] = "Calvimex" + AppShort + AppVersion + "Startup.jsxbin";
            fileNamesToCopy[1] = "Calvimex" + AppShort + AppVersion + "Startup.cfg";
            fileNamesToCopy[2] = "Calvimex" + AppShort + AppVersion + "Startup.txt";

            WriteStartupBatch(srcFolder, destFolder, fileNamesToCopy);
        }

        public virtual void WriteStartupBatch(String srcFolder, String destFolder, String[] fileNamesToCopy)
        {
            // The batch lines join folder and file name directly, so each folder needs a trailing
            // backslash. An empty folder stays empty.
            if (srcFolder.Length > 0 && srcFolder[srcFolder.Length - 1] != '\\')
            {
                srcFolder += '\\';
            }

            if (destFolder.Length > 0 && destFolder[destFolder.Length - 1] != '\\')
            {
                destFolder += '\\';
            }

            var bat = new StringBuilder();
            bat.AppendLine(@"echo off");
            bat.AppendLine(@"REM Copyright © 2011-2012, TELROREX, Nuremberg (Germany)");
            bat.AppendLine(@"REM http://www.vendor.example | http://www.product.example | http://www.product-de.example");
            // The {0} and {1} in these header lines stay literal until the final String.Format,
            // which fills them with _appStartupName and the destination folder.
            bat.AppendLine(@"REM Install Scripts to '{0}' startup folder!");
            bat.AppendLine(@"if not exist ""{1}"" (");
            bat.AppendLine(@"    echo destination folder doesn't exist!");
            bat.AppendLine(@"    echo it seems app '{0}' isn't installed!");
            bat.AppendLine(@"    echo please contact your system administrator!");
            bat.AppendLine(@"    goto END");
            bat.AppendLine(@")");

            int i = 1;
            foreach (var file in fileNamesToCopy)
            {
                // The labels NEXTSTEP_1, NEXTSTEP_2 and so on let a file already present in the
                // destination jump past its own xcopy. A missing source jumps to END and stops all
                // later copies.
                var gotoStatementName = "NEXTSTEP_" + i++;
                var cpStepCmd = new StringBuilder();
                cpStepCmd.AppendLine(@"if not exist ""{1}{2}"" (");
                cpStepCmd.AppendLine(@"    echo {2} source File doesn't exist!");
                cpStepCmd.AppendLine(@"    echo process canceled!");
                cpStepCmd.AppendLine(@"    goto END");
                cpStepCmd.AppendLine(@")");
                cpStepCmd.AppendLine(@"if exist ""{0}{2}"" (");
                cpStepCmd.AppendLine(@"    echo {2} allready exists in destination folder!");
                cpStepCmd.AppendLine(@"    echo file not copied!");
                cpStepCmd.AppendLine(@"    goto " + gotoStatementName);
                cpStepCmd.AppendLine(@")");
                cpStepCmd.AppendLine(@"xcopy ""{1}{2}"" ""{0}"" /Y");
                cpStepCmd.AppendLine(@":" + gotoStatementName);
                bat.AppendLine();
                // Each step is formatted here with destination, source and file name as {0}, {1}
                // and {2}. Its placeholders are used up before the whole script is formatted
                // again, where {0} and {1} mean something else.
                bat.AppendFormat(cpStepCmd.ToString(), destFolder, srcFolder, file);
                bat.AppendLine();
            }

            bat.AppendLine(@":END");
            bat.AppendLine(@"pause");

            // The script is written only if InstallStartups.bat already exists in the source
            // folder, and it replaces that file's content. Otherwise the generated text is
            // dropped.
            if (File.Exists(Path.Combine(srcFolder, "InstallStartups.bat")))
            {
                File.WriteAllText(Path.Combine(srcFolder, "InstallStartups.bat"), String.Format(bat.ToString(), _appStartupName, destFolder));
            }
        }

        protected virtual String GetStartupScriptPath()
        {
            // The 32-bit variable is tried first, then the plain one. With neither set the result
            // is empty, which gives WriteStartupBatch an empty destination.
            var programFilesx86 = Environment.GetEnvironmentVariable("CommonProgramFiles(x86)");

            if (programFilesx86 == null || programFilesx86 == String.Empty)
            {
                programFilesx86 = Environment.GetEnvironmentVariable("CommonProgramFiles");
            }

            if (programFilesx86 == null || programFilesx86 == String.Empty)
            {
                return String.Empty;
            }

            var jsxBinScripts = @"Adobe\Startup Scripts " + AppVersion + @"\" + AppStartupName + @"\";

            return Path.Combine(programFilesx86, jsxBinScripts);
        }
    }
}
