/*
 * Drives the collect and send commands against EchoPeer, a loopback listener that echoes every
 * byte back, so each string a script sends returns as the reply its behavior collects. Each test
 * wraps a profile around peer.Device, the device element aimed at the peer's port. It then checks
 * the variables, files or log left behind.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using WelveLio;
using Xunit;

namespace ScriptRunner.Tests
{
    /// <summary>
    /// A TCP peer on 127.0.0.1 that sends back whatever it receives.
    /// </summary>
    public sealed class EchoPeer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which is read back later through LocalEndpoint.
        /// </summary>
        private TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public EchoPeer()
        {
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while(true)
                    {
                        // This loop ends only when AcceptTcpClient throws after Dispose stops the
                        // listener; the outer catch swallows that.
                        NetworkStream stream = listener.AcceptTcpClient().GetStream();
                        new Thread(() =>
                        {
                            byte[] buffer = new byte[256];
                            int read;
                            try
                            {
                                // Read returns 0 when the client closes, which ends this
                                // connection's thread.
                                while((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                                    stream.Write(buffer, 0, read);
                            }
                            catch(Exception) {}
                        }) { IsBackground = true }.Start();
                    }
                }
                catch(Exception) {}
            }) { IsBackground = true }.Start();
        }

        public string Device
        {
            get { return "<device name='peer' ip='127.0.0.1' port='" + ((IPEndPoint)listener.LocalEndpoint).Port + "'/>"; }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }

    public class DeviceTests
    {
        [Fact]
        public void CollectWithTriggerAndTerminatorFillsTheVariableAndTheCollectionFile()
        {
            using(EchoPeer peer = new EchoPeer())
            {
                // The trigger START and terminator END cut out " abc " with its spaces.
                // keeptrigger and keepterminator keep both markers. Nothing between the markers
                // gives an empty value. c.txt gets each collected text, with aftercollection
                // appended only after the first.
                Harness.RunOnce("<script name='main'>" + peer.Device + "<closeport/>"
                    + "<collect string='noise START abc END{13}' behavior='tt' trigger='START' terminator='END' var='got' file='c.txt' aftercollection='{10}' timeout='3000'/>"
                    + "<collect string='xSTARTdefENDx' behavior='tt' trigger='START' terminator='END' keeptrigger='true' keepterminator='true' var='kept' file='c.txt' timeout='3000'/>"
                    + "<collect string='xSTARTEND' behavior='tt' trigger='START' terminator='END' var='none' timeout='3000'/>"
                    + "<closeport/></script>");

                Assert.Equal(" abc |STARTdefEND|", Profile.prepare("[got]|[kept]|[none]"));
                Assert.Equal(" abc \nSTARTdefEND", Harness.Read("data/c.txt"));
                // The last closeport leaves the device disconnected.
                Assert.False(Profile.device.isConnected());
            }
        }

        [Fact]
        public void CollectWithoutAFileAfterOneWithAFile()
        {
            using(EchoPeer peer = new EchoPeer())
            {
                Harness.RunOnce("<script name='main'>" + peer.Device
                    + "<collect string='a;' behavior='tt' terminator=';' file='c.txt' aftercollection='|' timeout='3000'/>"
                    + "<collect string='b;' behavior='tt' terminator=';' var='v' aftercollection='|' timeout='3000'/>"
                    + "<write file='o.txt' string='[v]'/></script>");

                // The second collect has no file, so c.txt keeps only the first text;
                // aftercollection goes to the file, never into v.
                Assert.Equal("a|", Harness.Read("data/c.txt"));
                Assert.Equal("b", Harness.Read("o.txt"));
            }
        }

        [Fact]
        public void HexBytesCharsAndSendfile()
        {
            using(EchoPeer peer = new EchoPeer())
            {
                // 0102A0FF goes out as four bytes, and the first three come back as 0102A0 with a
                // count of 3. chars='5' keeps abcde of abcdefgh. The file slice follows the
                // readFile example and gives line2\nlin.
                Harness.Lay("<script name='main'>" + peer.Device
                    + "<collect string='0102A0FF' type='Hex' behavior='numberofbytes' bytes='3' var='hex' bytescollected='n' timeout='3000'/>"
                    + "<send string='abcdefgh' behavior='chars' chars='5' var='five' timeout='3000'/>"
                    + "<collect sendfile='lines.txt' start='2' sendlines='2' sendchars='9' behavior='chars' chars='9' var='file' timeout='3000'/>"
                    + "</script>");
                Harness.Put("lines.txt", "line1\nline2\nline3\nline4\n");
                Harness.RunOnce(null);

                Assert.Equal("0102A0|3|abcde|line2\nlin", Profile.prepare("[hex]|[n]|[five]|") + Profile.getVariable("file"));
            }
        }

        [Fact]
        public void CollectFlushesWaitingInputFirst()
        {
            using(EchoPeer peer = new EchoPeer())
            {
                // The echoed junk arrives during the pause; v holding just ok shows that collect
                // clears waiting input before it sends.
                Harness.RunOnce("<script name='main'>" + peer.Device + "<send string='junk'/><pause ms='300'/>"
                    + "<collect string='ok;' behavior='tt' terminator=';' var='v' timeout='3000'/></script>");

                Assert.Equal("ok", Profile.getVariable("v"));
            }
        }

        [Fact]
        public void CollectFailsOnTimeoutAnUnreachableDeviceAndAnUnknownPort()
        {
            using(EchoPeer peer = new EchoPeer())
            {
                // A 300 ms timeout fails main before its write, with the message beginTransmission
                // logs. closed expects nothing to listen on loopback port 1, and unknown names a
                // device that is never declared.
                Harness.RunOnce("<script name='main'>" + peer.Device
                    + "<collect string='never' behavior='tt' terminator=';' timeout='300'/><write file='o.txt' string='!'/></script>"
                    + "<script name='closed'><device name='none' ip='127.0.0.1' port='1'/><collect string='x'/></script>"
                    + "<script name='unknown'><closeport device='other'/></script>");

                Assert.Equal("", Harness.Read("o.txt"));
                Assert.Contains("timed out after 300 ms", Harness.Read("log.txt"));
                Assert.False(Profile.commandScriptHash["closed"].run());
                Assert.False(Profile.commandScriptHash["unknown"].run());
            }
        }
    }
}
