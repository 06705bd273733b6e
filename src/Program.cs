/*
 * Entry point: checks the licence state, then loads the named profile, starts its logger, parses
 * the profile and, unless -p was passed, runs it. The unhandled-exception handler stops the
 * logger, so a crash still ends logging.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using ComScript;
using System.Xml.Schema;

using WelveLio.Versioning;
using System.Net.NetworkInformation;

namespace WelveLio
{
    class Program
    {
        protected static Logger logger;

        public static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception) e.ExceptionObject;
            Console.WriteLine("UnhandledException: " + ex.Message);
            if(logger != null)
                logger.stop();
        }

        /** Main function: Initiates the configuration file. Loads all of the settings from
         *  and begins executing the startScript.
         *  @arg args The first argument is the name of the configuration file in the profiles directory or the full path to the configuration file.
         */
        static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException); 

            VersionManager manager = new VersionManager();
            // The trial dates are checked only when no full-version mark is in the registry; for a
            // full version, Expired is never consulted.
            if(manager.isFullVersion() == false)
                manager.checkTrial();
            if(manager.FullVersion == false)
            {
                if(manager.Expired)
                {
                    Console.WriteLine("ERROR: Trial version has expired.");
                    return;
                }
            }

            if(args.Length >= 1)
            {
                Profile.init( args[0] );

                logger = new Logger( Profile.logFilePath() );
                logger.start();
                Profile.logger = logger;
				
				// -p anywhere in the arguments means parse only: the profile is checked, but
				// Profile.start is never called.
				bool execute = Array.IndexOf(args, "-p") == -1;
				
                // With exactly three arguments, the second and third name the output and input
                // variable streams; any other count leaves those settings as they are.
                if(args.Length == 3)
                {
                    Profile.variableOutStream = args[1];
                    Profile.variableInStream = args[2];
                }

                if(Profile.parse())
                {
					if(execute)
                    	Profile.start();
                }
                logger.stop();
            }
            else
            {
                Console.WriteLine("ERROR: Must provide the name of the profile directory in W2W/profiles/");
                return;
            }
        }
    }
}
