// Stand-in for the Windows setup host (InstallUtil run by the Windows Installer): it loads an
// installer assembly, hands each public [RunInstaller(true)] installer its /name=value parameters
// and runs its phases on one instance, as the host does on Windows; Mono's installutil.exe and
// Mono's Installer base class do neither.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;

namespace InstallUtil
{
    public static class Program
    {
        private static readonly string[] InstallPhases = { "OnBeforeInstall", "Install", "OnAfterInstall", "OnCommitting", "Commit", "OnCommitted" };
        private static readonly string[] UninstallPhases = { "OnBeforeUninstall", "Uninstall", "OnAfterUninstall" };

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: InstallUtil.exe [/u] [/name=value ...] Assembly.dll");
                return 1;
            }

            // Mono's InstallContext(null, args) keeps the '/' in each name and lowercases every
            // value, so the parameters are set one by one.
            var context = new InstallContext();
            var uninstall = false;
            foreach (var arg in args.Take(args.Length - 1))
            {
                var option = arg.TrimStart('/', '-');
                var separator = option.IndexOf('=');
                if (separator < 0)
                    uninstall |= option.Equals("u", StringComparison.OrdinalIgnoreCase) || option.Equals("uninstall", StringComparison.OrdinalIgnoreCase);
                else
                    context.Parameters[option.Substring(0, separator)] = option.Substring(separator + 1);
            }

            var assembly = Assembly.LoadFrom(args[args.Length - 1]);
            foreach (var type in assembly.GetTypes().Where(IsRunInstaller))
            {
                var installer = (Installer)Activator.CreateInstance(type);
                installer.Context = context;
                IDictionary state = new Hashtable();
                foreach (var phase in uninstall ? UninstallPhases : InstallPhases)
                {
                    Console.WriteLine("{0}: {1}", type.FullName, phase);
                    type.GetMethod(phase, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(installer, new object[] { state });
                }
            }
            return 0;
        }

        private static bool IsRunInstaller(Type type)
        {
            var attribute = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
            return type.IsPublic && !type.IsAbstract && typeof(Installer).IsAssignableFrom(type) && attribute != null && attribute.RunInstaller;
        }
    }
}
