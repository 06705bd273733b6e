/*
 * Checks the file commands through Harness profiles: saving and loading variables, splitting text
 * lines and strings into variables, appending writes, renames, imports, and parse between typed
 * variables and hex.
 */
using System.IO;
using WelveLio;
using Xunit;

namespace ScriptRunner.Tests
{
    public class FileTests
    {
        [Fact]
        public void SavevarsThenLoadvarsKeepsValuesAndTypes()
        {
            Harness.RunOnce("<script name='main'><set var='count' value='7' type='int'/><set debug='false'/><savevars file='vars.xml'/></script>");
            string saved = Harness.Read("vars.xml");
            // The _debug setting stays out of the saved variables.
            Assert.DoesNotContain("_debug", saved);

            Harness.Lay("<script name='main'><loadvars file='vars.xml'/><write file='o.txt' string='[count]'/></script>");
            Harness.Put("vars.xml", saved);
            Harness.RunOnce(null);

            Assert.Equal("7", Harness.Read("o.txt"));
            // Loading restores the saved type as well as the value.
            Assert.Equal("int", Profile.variables["count"].get("type"));
        }

        [Fact]
        public void LoadvarsFromATextLineAndFromAString()
        {
            Harness.Lay("<script name='main'><loadvars type='text' file='in.txt' line='2' delimiter=';' vars='a, , c'/>"
                + "<loadvars string='XXYYZ' chars='2' vars='d,e,f'/>"
                + "<loadvars string='1  2 3' delimiter=' ' multi='true' vars='g,h,i'/>"
                + "<loadvars string='4{9}{9}5' multi='true' vars='j,k'/>"
                + "<write file='o.txt' string='[a][c]|[d][e][f]|[g][h][i]|[j][k]'/>"
                + "<loadvars type='text' file='in.txt' line='5' vars='x'/></script>");
            Harness.Put("in.txt", "skip;me;now\nA;B;C\n");
            Harness.RunOnce(null);

            Assert.Equal("AC|XXYY[f]|123|45", Harness.Read("o.txt"));
            Assert.Contains("Looking for line 5 but only found 2", Harness.Read("log.txt"));
        }

        [Fact]
        public void WriteAppendsAndRenameMoves()
        {
            // [n] is prepared into a.txt for every command, the second write appends to the first,
            // and rename moves the result to b.txt.
            Harness.RunOnce("<script name='main'><set var='n' value='a'/><write file='[n].txt' string='1'/><write file='[n].txt' string='2{10}'/>"
                + "<rename file='[n].txt' to='b.txt'/></script>");

            Assert.False(File.Exists(Path.Combine(Harness.ProfileDir, "a.txt")));
            Assert.Equal("12\n", Harness.Read("b.txt"));
        }

        [Fact]
        public void RenameFailsOnAMissingFileOrAKeptTarget()
        {
            // replace='false' leaves the existing b.txt untouched; second renames a file that does
            // not exist, so it fails.
            Harness.Lay("<script name='main'><rename file='a.txt' to='b.txt' replace='false'/></script>"
                + "<script name='second'><rename file='none.txt' to='c.txt'/></script>");
            Harness.Put("a.txt", "new");
            Harness.Put("b.txt", "old");
            Harness.RunOnce(null);

            Assert.Equal("old", Harness.Read("b.txt"));
            Assert.False(Profile.commandScriptHash["second"].run());
        }

        [Fact]
        public void RenameReplacesAnExistingTargetAndPreparesItsPathsOnEachRun()
        {
            // Without replace the target is overwritten. Inside the loop i is raised before the
            // rename, so the passes move in1 to out1, then in2 to out2, then in3 to out3.
            Harness.Lay("<script name='main'><rename file='a.txt' to='b.txt'/><set var='i' value='0'/>"
                + "<while condition='[i] LT 3'><math var='i' expression='[i] + 1'/><rename file='in[i].txt' to='out[i].txt'/></while></script>");
            Harness.Put("a.txt", "new");
            Harness.Put("b.txt", "old");
            for(int i = 1; i <= 3; i++)
                Harness.Put("in" + i + ".txt", "" + i);
            Harness.RunOnce(null);

            Assert.Equal("new|1|2|3", Harness.Read("b.txt") + "|" + Harness.Read("out1.txt") + "|" + Harness.Read("out2.txt") + "|" + Harness.Read("out3.txt"));
        }

        [Fact]
        public void ImportLoadsScriptsFromAnotherFile()
        {
            // main exists only in more.xml, so o.txt shows the import added it.
            Harness.Lay("<script name='startup'><import file='more.xml'/></script>");
            Harness.Put("more.xml", "<scripts><script name='main'><write file='o.txt' string='imported'/></script></scripts>");
            Harness.RunOnce(null);

            Assert.Equal("imported", Harness.Read("o.txt"));
        }

        [Fact]
        public void ParseConvertsTypedVariablesToHexAndBack()
        {
            // 258 as int16 is 0102, 255 as byte is FF and -2 as int32 is FFFFFFFE. With reverse
            // set in both directions, the values come back unchanged.
            Harness.RunOnce("<script name='main'><set vars='a, b, c' values='258, 255, -2' types='int16, byte, int32'/>"
                + "<parse type='vars2hex' hexvar='h' vars='a, b, c' reverse='true'/>"
                + "<set vars='x, y, z' types='int16, byte, int32'/>"
                + "<parse type='hex2vars' hexvar='h' vars='x, y, z' reverse='true'/></script>");

            Assert.Equal("0102FFFFFFFFFE|258|255|-2", Profile.prepare("[h]|[x]|[y]|[z]"));
        }

        [Fact]
        public void ParseReversesTheBytesOnlyWhenAsked()
        {
            // Without reverse, 258 is written low byte first as 0201, and reverse gives 0102; each
            // reads back as 258 under the matching setting.
            Harness.RunOnce("<script name='main'><set var='a' value='258' type='int16'/><set vars='x, y' types='int16, int16'/>"
                + "<parse type='vars2hex' hexvar='plain' vars='a'/><parse type='hex2vars' hexvar='plain' vars='x'/>"
                + "<parse type='vars2hex' hexvar='reversed' vars='a' reverse='true'/><parse type='hex2vars' hexvar='reversed' vars='y' reverse='true'/></script>");

            Assert.Equal("0201|258|0102|258", Profile.prepare("[plain]|[x]|[reversed]|[y]"));
        }

        [Fact]
        public void ParseFailsOnHexTooShortForTheTypes()
        {
            // One byte cannot fill an int32, so parse fails and the write after it never runs.
            Harness.RunOnce("<script name='main'><set var='h' value='01'/><set var='x' type='int32'/>"
                + "<parse type='hex2vars' hexvar='h' vars='x'/><write file='o.txt' string='!'/></script>");

            Assert.Equal("", Harness.Read("o.txt"));
        }
    }
}
