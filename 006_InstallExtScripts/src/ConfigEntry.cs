/*
 * Pairs a configuration variable name, fixed at construction, with a mutable value. The
 * one-argument constructor leaves the value empty, and ConfigGroup keys entries by the name.
 */
using System;

namespace InstallExtScripts
{
    public class ConfigEntry
    {
        private String _varName = String.Empty;
        private String _varValue = String.Empty;

        public ConfigEntry(String name)
        {
            _varName = name;
        }

        public ConfigEntry(String name, String value)
        {
            _varName = name;
            _varValue = value;
        }

        public String Name
        {
            get { return _varName; }
        }

        public String Value
        {
            get { return _varValue; }
            set { _varValue = value; }
        }
    }
}
