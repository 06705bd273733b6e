/*
 * Writes small shell scripts, marks them executable with chmod, and checks how run and fileio
 * start them.
 */
using System.IO;
using System.Diagnostics;
using Xunit;

namespace ScriptRunner.Tests
{
    public class RunTests
    {
        private static void Tool(string path, string body)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            Process.Start("chmod", "+x " + path).WaitForExit();
        }

        [Fact]
        public void RunStartsTheProgramInItsOwnFolderAndChecksItsExitCode()
        {
            // say.sh writes its first argument to said.txt in its own folder and exits with its
            // second. Exit 3 fails the script, so only again remains and o.txt is never written.
            Harness.Lay("<script name='main'><set var='word' value='hello'/><run file='tools/say.sh' args='[word] 0'/>"
                + "<run file='tools/say.sh' args='again 3'/><write file='o.txt' string='!'/></script>");
            Tool(Path.Combine(Harness.dir, "tools", "say.sh"), "echo $1 > said.txt\nexit $2");
            Harness.RunOnce(null);

            Assert.Equal("again\n", File.ReadAllText(Path.Combine(Harness.dir, "tools", "said.txt")));
            Assert.Equal("", Harness.Read("o.txt"));
        }

        [Fact]
        public void FileioStartsTheNodeWebkitToolOnTheProfileFolder()
        {
            Harness.Lay("<script name='main'><set var='node-webkit' value='utils/nw/nw'/><fileio config='io.json' mode='r'/></script>");
            Tool(Path.Combine(Harness.dir, "utils", "nw", "nw"), "echo \"$@\" > \"$3/seen.txt\"");
            Harness.RunOnce(null);

            Harness.WaitFor(() => Harness.Read("seen.txt") != "");
            // The tool records its arguments; the third is the profile folder relative to the
            // program, so seen.txt lands there.
            Assert.Equal("comscript_io/reader -d ../../profiles/test/ io.json\n", Harness.Read("seen.txt"));
        }
    }
}
