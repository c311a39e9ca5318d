/*
 * A console tool that reads a command from its first argument and passes it to a license validator
 * built with an optional license-file suffix taken from the last argument. For "-check", it runs
 * the validator's Check, looks up the named module, prints the module's state, writes that state
 * to a temp file and sets the process exit code. Activate and Deactivate only forward to the
 * validator. Any exception that escapes a command is printed in Main and turns the exit code into
 * -1.
 */
using System;
using Calvimex.FrameWork.Licensing;

namespace Calvimex.LicenseModule.Client
{
	class Program
	{
		/// <summary>
		/// With no arguments it prints usage and exits with code 0, because ExitCode is never set
		/// on that path.
		/// </summary>
		static void Main(string[] args)
		{           
            // Get command
            if (args.Length == 0)
            {
                WriteUsage(args);
                return;
            }
            
            string cmd = args[0];

			// get licFileSuffix
			string licFileSuffix = args[args.Length - 1];
			// The suffix is only recognised as the last argument, so for "-check Reports
			// -licfileSuffix=dev" the suffix becomes "dev" and the module name "Reports".
			if (licFileSuffix.StartsWith("-licfileSuffix="))
			{
				licFileSuffix = licFileSuffix.Substring("-licfileSuffix=".Length);
			}
			else
			{
				// Any other last argument, including the module name itself, leaves the suffix
				// empty.
				licFileSuffix = string.Empty;
			}

            // The validator is built inside the try, so a failure while constructing it is
            // reported in the same way as a failure in a command.
            try
            {
                // Manager
                SquiddsLicenseValidator mgr = new SquiddsLicenseValidator(string.Empty, licFileSuffix);

                switch (cmd)
                {
                    case "-check":
                        // "-check" needs a module name in args[1]; the other commands read nothing
                        // but the optional suffix.
                        if (args.Length < 2)
                        {
                            WriteUsage(args);
                            return;
                        }
                        Check(mgr, args[1]);
                        break;
                    case "-activate":
                        Activate(mgr);
                        break;
                    case "-deactivate":
                        Deactivate(mgr);
                        break;
                    default:
                        WriteUsage(args);
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine();
                Console.WriteLine("=================================================");
                Console.WriteLine("Error checking license");
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                Console.WriteLine("=================================================");
                Environment.ExitCode = -1;
            }
		}
        
        /// <summary>
        /// Check must run before GetModule so that the module's State reflects this check.
        /// </summary>
        private static void Check(ILicenseValidator licMan, string moduleName)
        {
            licMan.Check();
            ILicenseModule module = licMan.GetModule(moduleName);
            WriteCheckStatusToConsole(module);
            WriteCheckStatusToFile(module);
            // Trial and Activated count as success here, the same split used for the "status="
            // line of the temp file.
            if ((module.State == LicenseState.NotValid) ||
                (module.State == LicenseState.NotChecked) ||
                (module.State == LicenseState.TrialExpired))
            {
                // Setting Environment.ExitCode rather than returning a value lets Main stay void.
                // An exception that reaches Main's catch sets it to -1 there.
                Environment.ExitCode = -1;
            }
            else
            {
                Environment.ExitCode = 0;
            }
        }

        /// <summary>
        /// Neither Activate nor Deactivate sets ExitCode, so the exit code stays at its default 0
        /// unless an exception reaches Main.
        /// </summary>
        private static void Activate(ILicenseValidator licMan)
        {
            licMan.Activate();
        }

        private static void Deactivate(ILicenseValidator licMan)
        {
            licMan.Deactivate();
        }

        private static void WriteUsage(string[] args)
        {
            Console.WriteLine();
            Console.WriteLine("=================================================");
            Console.WriteLine("Calvimex License Check - Usage");
            Console.WriteLine("Check:");
			Console.WriteLine("    Calvimex.LicenseModule.Client.exe -check moduleName [-licfileSuffix=suffix]");
            Console.WriteLine("Activate:");
            Console.WriteLine("    Calvimex.LicenseModule.Client.exe -activate [-licfileSuffix=suffix]");
            Console.WriteLine("Deactivate:");
			Console.WriteLine("    Calvimex.LicenseModule.Client.exe -deactivate [-licfileSuffix=suffix]");
            Console.WriteLine("Exit codes:");
            Console.WriteLine("    0 = OK");
            Console.WriteLine("   -1 = License not valid");
            Console.WriteLine("=================================================");
        }

        /// <summary>
        /// Errors are caught and printed here rather than passed up, so a failed file write never
        /// changes the exit code that Check sets.
        /// </summary>
        private static void WriteCheckStatusToFile(ILicenseModule module)
        {
            try
            {
                // Init
                string tmpFileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "LicMan_" + module.Name + ".txt");
                // Removing the old file first means a failure later in this method leaves no stale
                // result behind.
                if (System.IO.File.Exists(tmpFileName))
                {
                    System.IO.File.Delete(tmpFileName);
                }
                // For module "Reports" in Trial state the file holds "Reports = trial", a newline,
                // then "status=ok".
                string content = module.Name + " = " + GetCheckStatusText(module) + Environment.NewLine + "status=";
                // This repeats Check's success test, so the file and the exit code agree.
                if ((module.State == LicenseState.NotValid) ||
                    (module.State == LicenseState.NotChecked) ||
                    (module.State == LicenseState.TrialExpired))
                {
                    content += "error";
                }
                else
                {
                    content += "ok";
                }

                // Write file
                System.IO.File.WriteAllText(tmpFileName, content);
            }
            catch (Exception ex)
            {
                Console.WriteLine();
                Console.WriteLine("=================================================");
                Console.WriteLine("Error writing temp file");
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                Console.WriteLine("=================================================");
            }
        }

        private static void WriteCheckStatusToConsole(ILicenseModule module)
        {
            Console.WriteLine();
            Console.WriteLine("=================================================");
            Console.WriteLine("Calvimex License Check");
            Console.WriteLine("Module: " + module.Name);
            Console.WriteLine("Status: " + GetCheckStatusText(module));
            // Remaining trial days are shown only for Trial, not for TrialExpired.
            if (module.State == LicenseState.Trial)
            {
                Console.WriteLine("Time remaining: " + module.TrialRestDays.ToString());
            }
            Console.WriteLine("=================================================");
        }

        /// <summary>
        /// A State that none of the cases handles yields an empty string, so the console and file
        /// then show a blank status text.
        /// </summary>
        private static string GetCheckStatusText(ILicenseModule module)
        {
            string text = string.Empty;
            switch (module.State)
            {
                case LicenseState.Activated:
                    text = "activated";
                    break;
                case LicenseState.NotChecked:
                    text = "not checked";
                    break;
                case LicenseState.NotValid:
                    text = "not valid";
                    break;
                case LicenseState.Trial:
                    text = "trial";
                    break;
                case LicenseState.TrialExpired:
                    text = "trial expired";
                    break;
            }
            return text;
        }
    }
}
