using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Setup.Tests
{
    /// <summary>008 RegisterClients through the InstallUtil stand-in, on a maker.ini of its own.</summary>
    public class RegisterClientsTests
    {
        private const string Key = @"SOFTWARE\Adobe\FrameMaker\17";
        /// <summary>
        /// 3DServi.dll comes first in APIClients, and the sections around it must come through
        /// unchanged.
        /// </summary>
        private const string MakerIni =
            "[Preferences]\r\nLanguage=English\r\n\r\n[APIClients]\r\n3DServi.dll=Standard, Fn6.0 ,C:\\3D\\3DServi.dll, all\r\n" +
            "Other.dll=Standard, Fn6.0 ,C:\\Other.dll, all\r\n\r\n[Fonts]\r\nSans=Arial\r\n";
        /// <summary>
        /// This is the order the clients must have after Other.dll; the job appends them in this
        /// order.
        /// </summary>
        private static readonly string[] Clients =
        {
            "ToolBox", "Formats", "BkTransf.dll", "MifTrans.dll", "SavAsMif.dll", "Statists.dll", "StBksIBk.dll", "BkIBkPdf.dll",
            "FmtName.dll", "ReplText.dll", "EnterIXM.dll", "CndChFmt.dll", "RnElDefs.dll", "FormList.dll", "DefEdit.dll", "NamedDes.dll",
            "GraphImp.dll", "GraphOEC.dll", "GraphExp.dll", "ObjAlign.dll", "UpTocDoc.dll", "PgfPropc.dll", "Symbols.dll", "PgfOrLst.dll",
            "BkUtilis.dll", "HelpAbout", "FNExtScript"
        };

        /// <summary>The key=value lines of one section, in order.</summary>
        private static List<KeyValuePair<string, string>> Section(string ini, string name)
        {
            // Lines are split on CRLF, so the job must keep CRLF endings. Skip(1) drops the header
            // and the next header ends the section.
            return ini.Split(new[] { "\r\n" }, StringSplitOptions.None)
                .SkipWhile(line => line != "[" + name + "]").Skip(1)
                .TakeWhile(line => !line.StartsWith("["))
                .Where(line => line.Contains("="))
                .Select(line => new KeyValuePair<string, string>(line.Substring(0, line.IndexOf('=')), line.Substring(line.IndexOf('=') + 1)))
                .ToList();
        }

        [Fact]
        public void InstallBacksUpMakerIniWritesTheEntriesAndMoves3DServiToTheEnd()
        {
            using (var sandbox = new Sandbox())
            {
                // IniFile in the registry names the ini the job edits.
                sandbox.SetValue(Key, "IniFile", sandbox.Write("FM/maker.ini", MakerIni));

                Sandbox.Run("RegisterClients", "/target=" + sandbox.Root, "/fmversion=2022");

                // Values are compared as strings, so the separators here must match the job's
                // output exactly.
                var plugins = sandbox.PathOf("Calvimex8.0") + "/AdobeFrameMaker2022\\plugins\\";
                var ini = sandbox.Read("FM/maker.ini");
                // The backup holds the untouched original.
                Assert.Equal(MakerIni, sandbox.Read("FM/maker.org.ini"));
                // 3DServi.dll is taken from its place and re-added last with its value unchanged,
                // so Other.dll becomes the first entry.
                Assert.StartsWith("[Preferences]\r\nLanguage=English\r\n\r\n[APIClients]\r\nOther.dll=Standard, Fn6.0 ,C:\\Other.dll, all\r\n", ini);
                Assert.Equal(new[] { "Sans=Arial" }, Section(ini, "Fonts").Select(e => e.Key + "=" + e.Value));
                // A Directories section is written with exactly these two entries.
                Assert.Equal(new[] { "AlwaysOnTopPaletteDir=" + plugins + "palette", "OnlineManuals=Documents" }, Section(ini, "Directories").Select(e => e.Key + "=" + e.Value));
                var clients = Section(ini, "APIClients");
                Assert.Equal(new[] { "Other.dll" }.Concat(Clients).Concat(new[] { "3DServi.dll" }), clients.Select(e => e.Key));
                Assert.All(clients.Skip(1).Take(Clients.Length), e => Assert.Contains("," + plugins, e.Value));
                // HelpAbout points to hlpabout.dll with Basic Fn6.0, and RnElDefs is limited to
                // structured documents.
                Assert.Equal("Standard, Basic Fn6.0 ," + plugins + "hlpabout.dll, all", clients.Single(e => e.Key == "HelpAbout").Value);
                Assert.Equal("Standard, Fn6.0 ," + plugins + "RnElDefs.dll, structured", clients.Single(e => e.Key == "RnElDefs.dll").Value);
                Assert.Equal("Standard, Fn6.0 ,C:\\3D\\3DServi.dll, all", clients.Last().Value);
            }
        }

        [Fact]
        public void UninstallDeletesTheListedEntriesAndKeepsTheRest()
        {
            using (var sandbox = new Sandbox())
            {
                // DitaServ.dll and 3dserv.dll are removed as well, while 3DServi.dll is a
                // different name and must stay.
                var listed = Clients.Concat(new[] { "DitaServ.dll", "3dserv.dll" }).Select(client => client + "=Standard, x\r\n");
                sandbox.SetValue(Key, "IniFile", sandbox.Write("FM/maker.ini",
                    "[Directories]\r\nAlwaysOnTopPaletteDir=C:\\palette\r\nOnlineManuals=Documents\r\nFmInit=C:\\fminit\r\n" +
                    "[APIClients]\r\n" + string.Concat(listed) + "3DServi.dll=Standard, 3D\r\nOther.dll=Standard, x\r\n"));

                Sandbox.Run("RegisterClients", "/u", "/target=" + sandbox.Root, "/fmversion=2022");

                // Uninstall also drops AlwaysOnTopPaletteDir and OnlineManuals but keeps FmInit.
                Assert.Equal("[Directories]\r\nFmInit=C:\\fminit\r\n[APIClients]\r\n3DServi.dll=Standard, 3D\r\nOther.dll=Standard, x\r\n", sandbox.Read("FM/maker.ini"));
            }
        }

        [Fact]
        public void WithoutIniFileInTheRegistryTheIniIsNotTouched()
        {
            using (var sandbox = new Sandbox())
            {
                // With only FMHome and no IniFile, neither install nor uninstall may change any
                // file, not even by writing a backup.
                sandbox.SetValue(Key, "FMHome", sandbox.PathOf("FM"));
                sandbox.Write("FM/maker.ini", MakerIni);
                var files = sandbox.Files();

                Sandbox.Run("RegisterClients", "/target=" + sandbox.Root, "/fmversion=2022");
                Sandbox.Run("RegisterClients", "/u", "/target=" + sandbox.Root, "/fmversion=2022");

                Assert.Equal(files, sandbox.Files());
            }
        }
    }
}
