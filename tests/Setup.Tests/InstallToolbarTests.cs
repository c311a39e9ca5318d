using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

namespace Setup.Tests
{
    /// <summary>007 InstallToolbar through the InstallUtil stand-in.</summary>
    public class InstallToolbarTests
    {
        private const string Toolbars = "Calvimex8.0/AdobeFrameMaker2022/toolbars/";
        private const string Cmds = "FM/fminit/configui/cmds.cfg";
        /// <summary>
        /// On mono the per-user application data folder follows XDG_CONFIG_HOME, which Run points
        /// at Config. This is where the user copies of the workspaces live.
        /// </summary>
        private const string Local = "Config/Adobe/FrameMaker/17/";
        /// <summary>
        /// These are the three workspace toolbars of the FM install and the same three in the user
        /// folder. Each of them must gain the product toolbars.
        /// </summary>
        private static readonly string[] FMToolbars =
        {
            "FM/fminit/WorkSpaces/Author/fmtoolbar.xml", "FM/fminit/WorkSpaces/Author/fmtoolbar_review.xml", "FM/fminit/WorkSpaces/Structured/fmtoolbar.xml",
            Local + "WorkSpaces/Author/fmtoolbar.xml", Local + "WorkSpaces/Author/fmtoolbar_review.xml", Local + "WorkSpaces/Structured/fmtoolbar.xml"
        };
        private static readonly string[] Products = { "calvimex.xml", "review.xml" };

        /// <summary>FrameMaker and the product's files; with installed, as an install leaves them.</summary>
        internal static void Prepare(Sandbox sandbox, bool installed = false)
        {
            // The trailing slash on FMHome checks that the job copes with a trailing separator.
            sandbox.SetValue(@"SOFTWARE\Adobe\FrameMaker\17", "FMHome", sandbox.PathOf("FM") + "/");
            foreach (var product in Products)
            {
                var name = product.Replace(".xml", "");
                // The name attribute starts empty. Install fills name and tooltip from the _EN or
                // _DE attributes: EN on a first run, DE once FM has a Beispiel folder.
                sandbox.Write(Toolbars + product,
                    "<TOOLBARS><TOOLBAR name=\"\" name_EN=\"" + name + " EN\" name_DE=\"" + name + " DE\">" +
                    "<BUTTON command=\"" + name + "Run\" tooltip_EN=\"Run\" tooltip_DE=\"Starten\" />" +
                    "<DROPDOWN command=\"" + name + "Menu\" tooltip_EN=\"Menu\" tooltip_DE=\"Menü\" /></TOOLBAR></TOOLBARS>");
            }
            sandbox.Write(Toolbars + "calvimex_toolbar/icon.png", "png");
            // With installed, each product toolbar follows a separator and has a copy beside every
            // workspace file. cmds.cfg also holds a marked commands block, and the icon folder
            // exists.
            var added = installed ? "<SEPARATOR /><TOOLBAR file=\"calvimex.xml\" /><SEPARATOR /><TOOLBAR file=\"review.xml\" />" : "";
            foreach (var file in FMToolbars)
            {
                sandbox.Write(file, "<TOOLBARS><TOOLBAR file=\"fm.xml\" />" + added + "</TOOLBARS>");
                foreach (var product in installed ? Products : new string[0])
                {
                    sandbox.Write(System.IO.Path.GetDirectoryName(file) + "/" + product, "copy");
                }
            }
            // Uninstall removes only what lies between the Begin and End markers; the lines before
            // them must stay.
            sandbox.Write(Cmds, "<Command Existing\n   <Mode All>>\n" + (installed ? "\n**** Begin Calvimex commands ****\n<Command calvimexRun\n**** End Calvimex commands ****\n" : ""));
            if (installed) sandbox.Write(Local + "calvimex_toolbar/icon.png", "png");
        }

        internal static void Run(Sandbox sandbox, params string[] arguments)
        {
            // The original value is restored in finally so that later tests do not see the sandbox
            // folder.
            var config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", sandbox.PathOf("Config"));
            try
            {
                // Extra arguments follow the defaults; RulesTests passes /fmversion=2019 here and
                // expects no file to change.
                Sandbox.Run("InstallToolbar", new[] { "/target=" + sandbox.Root, "/fmversion=2022" }.Concat(arguments).ToArray());
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            }
        }

        private static XmlDocument Load(Sandbox sandbox, string file)
        {
            var document = new XmlDocument();
            document.Load(sandbox.PathOf(file));
            return document;
        }

        /// <summary>
        /// One Begin marker per product toolbar file, so a repeated install must not add blocks.
        /// </summary>
        private static int Blocks(Sandbox sandbox) => Regex.Matches(sandbox.Read(Cmds), @"\*\*\*\* Begin Calvimex commands \*\*\*\*").Count;

        private static void AssertLanguage(Sandbox sandbox, string language, string tooltip)
        {
            foreach (var product in Products)
            {
                var toolbar = (XmlElement)Load(sandbox, Toolbars + product).SelectSingleNode("/*/TOOLBAR");
                Assert.Equal(product.Replace(".xml", " " + language), toolbar.GetAttribute("name"));
                Assert.Equal(tooltip, ((XmlElement)toolbar.SelectSingleNode("BUTTON")).GetAttribute("tooltip"));
            }
        }

        [Fact]
        public void InstallFitsTheToolbarsRecordsTheirCommandsAndAddsThemToEveryFMToolbar()
        {
            using (var sandbox = new Sandbox())
            {
                Prepare(sandbox);

                Run(sandbox);

                AssertLanguage(sandbox, "EN", "Run");
                var cmds = sandbox.Read(Cmds);
                Assert.StartsWith("<Command Existing\n   <Mode All>>\n", cmds.Replace("\r", ""));
                Assert.Contains("<Command calvimexRun", cmds);
                // DROPDOWN commands are recorded as Menu entries and BUTTON commands as Command
                // entries.
                Assert.Contains("<Menu reviewMenu >", cmds);
                Assert.Equal(Products.Length, Blocks(sandbox));
                foreach (var file in FMToolbars)
                {
                    var root = Load(sandbox, file).DocumentElement;
                    // A separator precedes each product toolbar, and the FM toolbar stays first.
                    Assert.Equal(new[] { "TOOLBAR", "SEPARATOR", "TOOLBAR", "SEPARATOR", "TOOLBAR" }, root.ChildNodes.Cast<XmlNode>().Select(n => n.Name));
                    Assert.Equal(new[] { "fm.xml", "calvimex.xml", "review.xml" }, root.SelectNodes("TOOLBAR").Cast<XmlElement>().Select(e => e.GetAttribute("file")));
                    foreach (var product in Products)
                    {
                        Assert.True(sandbox.Exists(System.IO.Path.GetDirectoryName(file) + "/" + product));
                    }
                }
                Assert.True(sandbox.Exists(Local + "calvimex_toolbar/icon.png"));

                sandbox.Write("FM/Beispiel/sample.fm", "x");
                // The second install must switch to DE without duplicating separators or command
                // blocks.
                Run(sandbox);

                AssertLanguage(sandbox, "DE", "Starten");
                Assert.Equal(Products.Length, Blocks(sandbox));
                foreach (var file in FMToolbars)
                {
                    Assert.Equal(2, Load(sandbox, file).SelectNodes("/*/SEPARATOR").Count);
                }
            }
        }

        [Fact]
        public void InstallFailsWhenFrameMakerHasNoWorkSpaces()
        {
            using (var sandbox = new Sandbox())
            {
                Prepare(sandbox);
                // An FMHome without fminit/WorkSpaces must make install throw.
                sandbox.SetValue(@"SOFTWARE\Adobe\FrameMaker\17", "FMHome", sandbox.PathOf("Empty") + "/");

                Assert.ThrowsAny<Exception>(() => Run(sandbox));
            }
        }

        [Fact]
        public void UninstallRemovesCommandsReferencesAndCopiesAndKeepsTheRest()
        {
            using (var sandbox = new Sandbox())
            {
                Prepare(sandbox, true);

                Run(sandbox, "/u");

                // After uninstall only the original lines remain; blank lines are ignored when
                // comparing.
                Assert.Equal(new[] { "<Command Existing", "   <Mode All>>" }, sandbox.Read(Cmds).Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));
                foreach (var file in FMToolbars)
                {
                    var root = Load(sandbox, file).DocumentElement;
                    Assert.Equal(new[] { "TOOLBAR" }, root.ChildNodes.Cast<XmlNode>().Select(n => n.Name));
                    Assert.Equal("fm.xml", ((XmlElement)root.FirstChild).GetAttribute("file"));
                    foreach (var product in Products)
                    {
                        Assert.False(sandbox.Exists(System.IO.Path.GetDirectoryName(file) + "/" + product));
                    }
                }
                Assert.False(System.IO.Directory.Exists(sandbox.PathOf(Local + "calvimex_toolbar")));
                // The product's own toolbar files in the install folder are not removed.
                Assert.True(sandbox.Exists(Toolbars + "calvimex.xml"));
            }
        }
    }
}
