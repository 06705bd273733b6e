/*
 * Starts the program as its own process with an output and an input named pipe. It checks that the
 * program streams name,value lines out and takes such lines in to change variables while main
 * repeats each second. The random id keeps pipe names apart between runs. end, set eight seconds
 * ahead, bounds the program's run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using Xunit;

namespace ScriptRunner.Tests
{
    public class PipeTests
    {
        [Fact]
        public void PipesStreamVariablesOutAndTakeValuesIn()
        {
            string id = Guid.NewGuid().ToString("N").Substring(0, 8);
            // Invariant culture keeps the date format fixed whatever the machine's culture.
            string end = DateTime.Now.AddSeconds(8).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            Harness.Lay("<script name='startup'><set var='knob' value='off'/><loadvars file='shown.xml'/></script>"
                + "<script name='main'><set var='tick' value='[knob]'/><loadvars file='loaded.xml'/><write file='w.txt' string='[knob][nocomma]{10}'/></script>",
                "interval='1' consoleoutput='false' end='" + end + "'");
            Harness.Put("shown.xml", "<variables><var name='shown' value='1' visible='true'/><var name='also' value='3' visible='true'/><var name='hidden' value='0'/></variables>");
            Harness.Put("loaded.xml", "<variables><var name='loaded' value='2'/></variables>");

            using(Process program = Harness.Start("test out" + id + " in" + id))
            using(NamedPipeClientStream output = new NamedPipeClientStream(".", "out" + id, PipeDirection.In))
            using(NamedPipeClientStream input = new NamedPipeClientStream(".", "in" + id, PipeDirection.Out))
            {
                // Connected after startup, the client gets each visible variable, then each one
                // that main sets or loads.
                Harness.WaitFor(() => Harness.Read("w.txt") != "", 10000);
                output.Connect(10000);
                input.Connect(10000);
                StreamReader reader = new StreamReader(output);
                HashSet<string> expected = new HashSet<string> { "shown,1", "also,3", "tick,off", "loaded,2" };
                HashSet<string> lines = new HashSet<string>();
                string line;
                // A set is used because lines arrive in no fixed order and tick repeats each pass.
                // Reading stops once every expected line is seen or the pipe closes.
                while(!lines.IsSupersetOf(expected) && (line = reader.ReadLine()) != null)
                    lines.Add(line);
                Assert.Superset(expected, lines);
                // hidden lacks visible='true', so it is never streamed.
                Assert.DoesNotContain("hidden,0", lines);

                StreamWriter writer = new StreamWriter(input);
                // nocomma has no comma and sets nothing, which leaves [nocomma] literal in w.txt.
                // knob,on changes knob, and the next main pass copies it into tick.
                writer.Write("nocomma\nknob,on\n");
                writer.Flush();
                while((line = reader.ReadLine()) != null && line != "tick,on") {}
                Assert.Equal("tick,on", line);
                Harness.WaitFor(() => Harness.Read("w.txt").Contains("on[nocomma]"));
                Assert.Contains("off[nocomma]\n", Harness.Read("w.txt"));
                Assert.Contains("on[nocomma]\n", Harness.Read("w.txt"));
                // Kill ends the program before its end time.
                program.Kill();
            }
        }
    }
}
