using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using WelveLio;
using WelveLio.Versioning;
using Xunit;

// Profile keeps all its state in statics: one profile at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ScriptRunner.Tests
{
    /// <summary>
    /// Lays out a folder holding profiles/test/Profile.xml, as the program expects, and runs the
    /// profile there: in this process as Program joins Profile and the Logger, or as
    /// ScriptRunner.exe under Mono.
    /// </summary>
    public static class Harness
    {
        public static string dir;

        public static string ProfileDir
        {
            get { return Path.Combine(dir, "profiles", "test"); }
        }

        public static void Lay(string scripts, string profileAttributes = "")
        {
            dir = Path.Combine(Path.GetTempPath(), "scriptrunner-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ProfileDir);
            Put("Profile.xml", "<profile " + profileAttributes + ">" + scripts + "</profile>");
        }

        public static void Put(string name, string text)
        {
            File.WriteAllText(Path.Combine(ProfileDir, name), text);
        }

        public static string Read(string name)
        {
            string path = Path.Combine(ProfileDir, name);
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        /// <summary>
        /// Runs one pass (startup, main, and the failscript on failure) behind the trial check;
        /// false when the profile does not parse. Null scripts run the profile already laid.
        /// </summary>
        public static bool RunOnce(string scripts, string profileAttributes = "")
        {
            if(scripts != null)
                Lay(scripts, profileAttributes);
            VersionManager manager = new VersionManager();
            if(!manager.isFullVersion())
                manager.checkTrial();
            Assert.True(manager.FullVersion || !manager.Expired, "the trial has expired");

            Directory.SetCurrentDirectory(dir);
            Profile.debugMode = false;
            Profile.logging = true;
            Profile.consoleOutput = true;
            Profile.failScript = "";
            Profile.startTime = DateTime.MinValue;
            Profile.logFileDateFormat = "MM/dd/yyyy HH:mm:ss";
            Profile.collectionFile = null;
            Profile.device = null;
            Profile.currentScript = null;
            Profile.init("test");
            ComScript.Logger logger = new ComScript.Logger(Profile.logFilePath());
            logger.start();
            Profile.logger = logger;
            try
            {
                if(!Profile.parse())
                    return false;
                // One pass: the next would start after the interval, past the end.
                Profile.interval = 1;
                Profile.endTime = DateTime.Now.AddMilliseconds(500);
                Profile.start();
                return true;
            }
            finally
            {
                logger.stop();
            }
        }

        /// <summary>
        /// Starts ScriptRunner.exe in the laid folder, with one environment variable NAME=value.
        /// </summary>
        public static Process Start(string args, string environment = null)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + typeof(Profile).Assembly.Location + "\" " + args);
            info.WorkingDirectory = dir;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            if(environment != null)
                info.EnvironmentVariables[environment.Split('=')[0]] = environment.Substring(environment.IndexOf('=') + 1);
            return Process.Start(info);
        }

        /// <summary>
        /// Runs ScriptRunner.exe to its end, which must be a normal one, and returns what it printed.
        /// </summary>
        public static string Exe(string args, string environment = null)
        {
            using(Process p = Start(args, environment))
            {
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                Assert.True(p.ExitCode == 0, output);
                return output;
            }
        }

        public static void WaitFor(Func<bool> condition, int ms = 5000)
        {
            for(int waited = 0; !condition() && waited < ms; waited += 50)
                Thread.Sleep(50);
        }
    }
}
