/*
 * Runs the built program through Harness.Exe with a profile name and options, then checks its
 * console output, the files its scripts write and its log.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace ScriptRunner.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void StartRunsStartupOnceAndMainEachIntervalUntilEnd()
        {
            // Whole seconds: the end falls 3 to 4 seconds ahead.
            string end = DateTime.Now.AddSeconds(4).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            // With interval 1, startup writes S once and main writes M about once a second until
            // end. dateformat sets the log's time prefix checked below. consoleoutput false keeps
            // profile messages off the console.
            Harness.Lay("<script name='startup'><write file='o.txt' string='S'/></script>"
                + "<script name='main'><write file='o.txt' string='M'/></script>",
                "interval='1' end='" + end + "' consoleoutput='false' dateformat='yyyy|MM'");

            string output = Harness.Exe("test");

            // One S followed by 2 to 5 M's leaves room for timing at either end.
            Assert.Matches("^SM{2,5}$", Harness.Read("o.txt"));
            Assert.DoesNotContain("Executing profile", output);
            Assert.Contains(DateTime.Now.ToString("yyyy|MM") + " - Executing startup script\n", Harness.Read("log.txt"));
        }

        [Fact]
        public void ParseReportsUnknownCommandsAttributesAndMissingProfilesAndRunsNothing()
        {
            Harness.Lay("<script name='main'><write file='o.txt' string='x'/></script>");
            // -p parses the profile and reports the result without running it.
            Assert.Contains("Profile parsing complete", Harness.Exe("test -p"));

            Harness.Put("Profile.xml", "<profile><script name='main'><write file='o.txt' string='x'/><bogus/></script></profile>");
            Assert.Contains("\"bogus\" is not a recognized", Harness.Exe("test -p"));

            Harness.Put("Profile.xml", "<profile><script name='main'><write file='o.txt' string='x' colour='red'/></script></profile>");
            // An unknown attribute is reported even without -p, and the script does not run, as
            // the absent o.txt shows.
            Assert.Contains("\"write\" has no attribute named \"colour\"", Harness.Exe("test"));
            Assert.False(File.Exists(Path.Combine(Harness.ProfileDir, "o.txt")));

            // A profile name with no folder is reported the same way, and the program ends normally.
            string missing = Harness.Exe("nosuch");
            Assert.Contains("Profile Parsing Exception: ", missing);
            Assert.Contains(Path.Combine("profiles", "nosuch", "Profile.xml"), missing);
        }

        [Fact]
        public void TrialRecordsTheFirstRunAndRefusesOnceExpired()
        {
            // A user of its own: the first run of a new user's trial, and its expiry, leave the
            // trial of the user who runs the tests as it was.
            Harness.Lay("<script name='main'><write file='o.txt' string='x'/></script>",
                "end='" + DateTime.Now.AddSeconds(3).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "'");
            // HOME points at a folder of the test's own, so the per-user Mono registry store,
            // which holds the install date, is created there.
            string home = Path.Combine(Harness.dir, "home");
            string today = DateTime.Today.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);

            Harness.Exe("test", "HOME=" + home);

            string values = Path.Combine(home, ".mono", "registry", "CurrentUser", "software", "welvelio", "values.xml");
            Assert.Contains(">" + today + "<", File.ReadAllText(values));
            // StartsWith is used because main may run more than once before end.
            Assert.StartsWith("x", Harness.Read("o.txt"));

            string aged = DateTime.Today.AddDays(-31).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            // Moves DateInstalled 31 days back, far enough that the next run refuses with the
            // expiry message and writes nothing.
            File.WriteAllText(values, Regex.Replace(File.ReadAllText(values), "(DateInstalled\"\\s+type=\"string\">)[^<]*", "${1}" + aged));
            File.Delete(Path.Combine(Harness.ProfileDir, "o.txt"));

            Assert.Contains("ERROR: Trial version has expired.", Harness.Exe("test", "HOME=" + home));
            Assert.False(File.Exists(Path.Combine(Harness.ProfileDir, "o.txt")));
        }
    }
}
