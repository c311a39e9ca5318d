/*
 * Holds the entries of one named group, keyed by entry name, and renders them as script text.
 * getClassDeclation yields a declaration for the group, and ToString yields one quoted assignment
 * per entry.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace InstallExtScripts
{
    public class ConfigGroup
    {
        private String _cfgGroupName = String.Empty;

        private Dictionary<String, ConfigEntry> _cfgEntries =
             new Dictionary<String, ConfigEntry>();

        public ConfigGroup(String cfgGroupName)
        {
            _cfgGroupName = cfgGroupName;
        }

        public String Name
        {
            get { return _cfgGroupName; }
        }

        /// <summary>
        /// add entry to the Dictionary using ConfigEntry.Name
        /// as Key
        /// </summary>
        /// <param name="name">name of entry</param>
        /// <param name="value">value of entry</param>
        public ConfigEntry AddEntry(string name, string value)
        {
            if (name == null || name == String.Empty)
            {
                return null;
            }

            return AddEntry(new ConfigEntry(name, value));
        }

        /// <summary>
        /// add entry to the Dictionary using ConfigEntry.Name 
        /// as Key
        /// </summary>
        /// <param name="entry">a ConfigEntry Object</param>
        public ConfigEntry AddEntry(ConfigEntry entry)
        {
            // A repeated name replaces the stored entry, so the later add wins. An empty name is
            // refused with null.
            if (entry.Name != String.Empty)
            {
                return _cfgEntries[entry.Name] = entry;
            }
            else
            {
                return null;
            }
        }

        public IEnumerable<ConfigEntry> AddEntries(
            IEnumerable<ConfigEntry> cfgEntries)
        {
            foreach (var xcfgEntry in cfgEntries)
            {
                AddEntry(xcfgEntry);
            }

            // Returns the input sequence, not the stored entries, so entries refused for an empty
            // name still appear in it.
            return cfgEntries;
        }

        public String getClassDeclation()
        {
            var buf = new StringBuilder();

            buf.AppendLine();
            // Emits a blank line, then "Name=", followed by an empty brace pair on separate lines.
            buf.AppendLine(String.Format("{0}=", Name));
            buf.AppendLine(@"{");
            buf.AppendLine(@"}");

            return buf.ToString();
        }

        public override String ToString()
        {
            var buf = new StringBuilder();

            foreach (var entry in _cfgEntries.Values)
            {
                // Values go between double quotes unescaped, so callers must escape backslashes
                // first, as AddConfigEntry(varName, path) does. Example: group G, entry X and
                // value "a" give G.X="a";
                buf.AppendLine(String.Format("{0}.{1}=\"{2}\";", Name, entry.Name, entry.Value));
            }

            buf.AppendLine();

            return buf.ToString();
        }
    }
}
