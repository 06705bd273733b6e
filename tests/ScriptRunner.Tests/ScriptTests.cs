/*
 * Runs one-script profiles through Harness to check control flow, expressions, variable rules,
 * failure handling and logging.
 */
using System;
using System.IO;
using System.Threading;
using WelveLio;
using Xunit;

namespace ScriptRunner.Tests
{
    public class ScriptTests
    {
        [Fact]
        public void SetJsAndMathWithKeywordOperators()
        {
            // c is 2 * 3 = 6 and d is 5. 6 GT 5, 5 LTE 5 and NOT(false OR false) all hold, so 6,5
            // is written.
            Harness.RunOnce("<script name='main'>"
                + "<set vars='a, b' values='2, 3' types='int, int'/>"
                + "<js var='c' expression='[a] * [b]'/><math var='d' expression='[c] - 1'/>"
                + "<if condition='[c] GT 5 AND [d] LTE 5 AND NOT([a] == 3 OR [b] LT 3)'><write file='o.txt' string='[c],[d]'/></if>"
                + "</script>");

            Assert.Equal("6,5", Harness.Read("o.txt"));
            // The type given through types stays with b.
            Assert.Equal("int", Profile.variables["b"].get("type"));
        }

        [Fact]
        public void IfElseAndWhileWithBreak()
        {
            // The else branch writes i at 1 and 2, break at 3 leaves the loop before writing, and
            // the final write adds |3.
            Harness.RunOnce("<script name='main'><set var='i' value='0'/>"
                + "<while condition='[i] LT 10'><math var='i' expression='[i] + 1'/>"
                + "<if condition='[i] == 3'><break/><else><write file='o.txt' string='[i]'/></else></if></while>"
                + "<write file='o.txt' string='|[i]'/></script>");

            Assert.Equal("12|3", Harness.Read("o.txt"));
        }

        [Fact]
        public void SwitchRunsTheMatchingCaseOrTheDefault()
        {
            string cases = "<case value='a'><write file='o.txt' string='A'/></case><case value='b'><write file='o.txt' string='B'/></case>"
                + "<default><write file='o.txt' string='D'/></default>";
            // x=b picks case b, while x=z matches no case and falls to default, giving BD.
            Harness.RunOnce("<script name='main'><set var='x' value='b'/><switch var='x'>" + cases + "</switch>"
                + "<set var='x' value='z'/><switch var='x'>" + cases + "</switch></script>");

            Assert.Equal("BD", Harness.Read("o.txt"));
        }

        [Fact]
        public void MultitaskRunsItsBodyBesideTheScript()
        {
            // The script writes early while the body is still pausing, so late lands after it; 9
            // is the length of earlylate.
            Harness.RunOnce("<script name='main'><multitask><pause ms='300'/><write file='o.txt' string='late'/></multitask>"
                + "<write file='o.txt' string='early'/></script>");

            Harness.WaitFor(() => Harness.Read("o.txt").Length == 9);
            Assert.Equal("earlylate", Harness.Read("o.txt"));
        }

        [Fact]
        public void MultitaskTimeoutStopsItsBody()
        {
            // A 200 ms timeout stops the body inside its 700 ms pause, so late is never written.
            Harness.RunOnce("<script name='main'><multitask timeout='200'><pause ms='700'/><write file='o.txt' string='late'/></multitask></script>");

            Thread.Sleep(500);
            Assert.Equal("", Harness.Read("o.txt"));
        }

        [Fact]
        public void DateElapsedTimeTypeTestAndSizeOf()
        {
            // 12 is an int and x is no double. 0A1B is 2 bytes as hex but 4 characters long. The
            // 200 ms pause sets the lower bound for e.
            Harness.RunOnce("<script name='main'><date var='y' format='yyyy'/>"
                + "<elapsedtime reset='true'/><pause ms='200'/><elapsedtime var='e' format='ms'/>"
                + "<set vars='n, s, h' values='12, x, 0A1B'/>"
                + "<typetest var='n' type='int' result='ni'/><typetest var='s' type='double' result='sd'/>"
                + "<sizeof var='h' result='bytes' type='bytes'/><sizeof var='h' result='length'/></script>");

            Assert.Equal(DateTime.Now.Year.ToString(), Profile.getVariable("y"));
            Assert.InRange(double.Parse(Profile.getVariable("e")), 200, 5000);
            Assert.Equal("True|False|2|4", Profile.prepare("[ni]|[sd]|[bytes]|[length]"));
        }

        [Fact]
        public void FailingPassRunsTheFailscriptAndStops()
        {
            // loadvars fails on the missing file, main stops before !, and failscript runs
            // recover, which adds f.
            Harness.RunOnce("<script name='main'><write file='o.txt' string='m'/><loadvars file='missing.xml'/><write file='o.txt' string='!'/></script>"
                + "<script name='recover'><write file='o.txt' string='f'/></script>", "failscript='recover'");

            Assert.Equal("mf", Harness.Read("o.txt"));
        }

        [Fact]
        public void OnfailContinueGoesOnPastAFailure()
        {
            // onfail continue lets main go on past the same failure.
            Harness.RunOnce("<script name='main'><set onfail='continue'/><loadvars file='missing.xml'/><write file='o.txt' string='on'/></script>");

            Assert.Equal("on", Harness.Read("o.txt"));
        }

        [Fact]
        public void SetRefusesReservedAndFinalVariables()
        {
            // Setting the final k keeps 1 without stopping main, whose ! is the only one written.
            // Setting the reserved _debug makes second fail before its write.
            Harness.Lay("<script name='main'><loadvars file='v.xml'/><set var='k' value='2'/><write file='o.txt' string='!'/></script>"
                + "<script name='second'><set var='_debug' value='true'/><write file='o.txt' string='!'/></script>");
            Harness.Put("v.xml", "<variables><var name='k' value='1' final='true'/></variables>");
            Harness.RunOnce(null);
            Assert.Equal("1", Profile.getVariable("k"));
            Assert.False(Profile.commandScriptHash["second"].run());
            Assert.Equal("!", Harness.Read("o.txt"));
        }

        [Fact]
        public void LoggingSettingsOfTheProfileAndOfCommands()
        {
            // logging='false' keeps only that command's line out of the log.
            Harness.RunOnce("<script name='main'><write file='o.txt' string='hidden' logging='false'/><write file='o.txt' string='shown'/></script>");
            Assert.DoesNotContain("writing hidden", Harness.Read("log.txt"));
            Assert.Contains("writing shown", Harness.Read("log.txt"));

            // Only the line before the profile's attributes are read is logged.
            Harness.RunOnce("<script name='main'><write file='o.txt' string='x'/></script>", "logfile='false'");
            // logfile='false' leaves just the parsing line, so the log ends with it.
            Assert.EndsWith(" - Parsing profile\n", Harness.Read("log.txt"));

            StringWriter console = new StringWriter();
            TextWriter saved = Console.Out;
            // Console output is captured here and restored in finally, even if the run throws.
            Console.SetOut(console);
            try
            {
                Harness.RunOnce("<script name='main'><write file='o.txt' string='x'/><set logfile='false'/><write file='o.txt' string='y'/></script>",
                    "consoleoutput='false' debug='true'");
            }
            finally
            {
                Console.SetOut(saved);
            }
            // debug='true' prints build messages to the console although consoleoutput is false,
            // while command messages stay off it. The mid-script set logfile='false' keeps later
            // lines out of the log.
            Assert.Contains("*****Building command 'write'", console.ToString());
            Assert.DoesNotContain("Write:", console.ToString());
            Assert.Contains("writing x", Harness.Read("log.txt"));
            Assert.DoesNotContain("writing y", Harness.Read("log.txt"));
        }
    }
}
