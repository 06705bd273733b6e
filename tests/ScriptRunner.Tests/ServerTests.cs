using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using WelveLio;
using Xunit;

namespace ScriptRunner.Tests
{
    /// <summary>
    /// E-mail, FTP and SFTP upload and the watchdog, each against a server that the test starts on
    /// 127.0.0.1: Debian's aiosmtpd, pyftpdlib and OpenSSH, and the watchdog stand-in in stubs/.
    /// </summary>
    public class ServerTests
    {
        private static int FreePort()
        {
            // Binding to port 0 makes the OS assign an unused port; the listener is stopped at
            // once so the server can bind the same number.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Starts the server, waits until its port answers, runs the program against it, and ends
        /// the server.
        /// </summary>
        private static void Serve(int port, string file, string args, Action run)
        {
            using(Process server = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }))
            {
                // Each attempt opens and closes a connection; a SocketException means nothing is
                // listening yet, so the condition is retried within the 10000 limit.
                Harness.WaitFor(() =>
                {
                    try
                    {
                        new TcpClient("127.0.0.1", port).Close();
                        return true;
                    }
                    catch(SocketException)
                    {
                        return false;
                    }
                }, 10000);
                try
                {
                    run();
                }
                finally
                {
                    // Inside finally, so the server also ends when an assertion in the callback
                    // throws.
                    server.Kill();
                }
            }
        }

        private static void Call(string file, string args, string input = null)
        {
            // Standard input is always redirected and closed, so the child sees end of input even
            // when nothing is written; chpasswd reads its "user:password" line from it.
            Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardInput = true });
            if(input != null)
                p.StandardInput.Write(input);
            p.StandardInput.Close();
            p.WaitForExit();
        }

        private static string Stubs(string path)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs parent directories from the test binaries until one contains stubs; at the
            // filesystem root GetDirectoryName returns null and Path.Combine throws.
            while(!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "stubs", path);
        }

        [Fact]
        public void EmailWithAnAttachmentArrivesAtTheSmtpServer()
        {
            int port = FreePort();
            // The startup script sends mail before any account is declared, with
            // onfail='continue', so its failure is recorded in early; main then appends to a.txt
            // right after sending.
            Harness.Lay("<script name='startup'><set onfail='continue'/><email to='you@example.test' subject='early' wait='true' result='early'/></script>"
                + "<script name='main'><emailaccount address='me@example.test' server='127.0.0.1' port='" + port + "' default='true'/>"
                + "<email to='you@example.test' subject='hello' message='body' files='a.txt' wait='true' result='sent'/><write file='a.txt' string=' more'/></script>");
            Harness.Put("a.txt", "attached");
            string mail = Path.Combine(Harness.dir, "mail");
            Serve(port, "/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:" + port + " -c aiosmtpd.handlers.Mailbox " + mail, () =>
            {
                Harness.RunOnce(null);
            });

            // false|true: the early send failed and the configured one succeeded.
            Assert.Equal("false|true", Profile.prepare("[early]|[sent]"));
            Assert.Equal("attached more", Harness.Read("a.txt"));
            // The Mailbox handler stores messages in maildir form, so delivered mail appears under
            // new.
            string message = File.ReadAllText(Directory.GetFiles(Path.Combine(mail, "new"))[0]);
            Assert.Contains("Subject: hello", message);
            // The attachment carries only "attached", which shows it was read before the later
            // write appended " more".
            Assert.Contains(Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("attached")), message);
        }

        [Fact]
        public void FtpUploadSendsTheSameBytes()
        {
            int port = FreePort();
            Harness.Lay("<script name='main'><sendfile localfile='blob.bin' remotefile='up.bin' username='user' password='pw' ip='127.0.0.1:" + port + "'/></script>"
                + "<script name='bad'><sendfile localfile='blob.bin' remotefile='bad.bin' username='user' password='wrong' ip='127.0.0.1:" + port + "'/></script>");
            byte[] blob = new byte[3000];
            new Random().NextBytes(blob);
            File.WriteAllBytes(Path.Combine(Harness.ProfileDir, "blob.bin"), blob);
            string root = Path.Combine(Harness.dir, "ftp");
            Directory.CreateDirectory(root);
            // -w allows uploads into root, and only user/pw may log in, so the bad script's wrong
            // password must be refused.
            Serve(port, "/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + port + " -w -d " + root + " -u user -P pw", () =>
            {
                Harness.RunOnce(null);
                Assert.False(Profile.commandScriptHash["bad"].run());
            });

            Assert.Equal(blob, File.ReadAllBytes(Path.Combine(root, "up.bin")));
            Assert.False(File.Exists(Path.Combine(root, "bad.bin")));
        }

        [Fact]
        public void SftpUploadThroughTheWinscpStandIn()
        {
            int port = FreePort();
            // The remote name contains a space, as does the local blob file, and the password
            // contains '@' and ':'.
            string name = "up " + port + ".bin";
            string send = "<sendfile localfile='blob file.bin' username='scriptrunner' ip='127.0.0.1:" + port + "' sftp='true' ";
            Harness.Lay("<script name='main'>" + send + "remotefile='" + name + "' password='s3c@r:t'/></script>"
                + "<script name='pinned'>" + send + "remotefile='pinned.bin' password='s3c@r:t' hostkey='[key]'/></script>"
                + "<script name='forged'>" + send + "remotefile='forged.bin' password='s3c@r:t' hostkey='ssh-ed25519 AAAAforged'/></script>"
                + "<script name='bad'>" + send + "remotefile='bad.bin' password='wrong'/></script>");
            byte[] blob = new byte[3000];
            new Random().NextBytes(blob);
            File.WriteAllBytes(Path.Combine(Harness.ProfileDir, "blob file.bin"), blob);
            Directory.CreateDirectory(Path.Combine(Harness.dir, "utils", "winscp"));
            // The sftp uploads go through the program at stubs/winscp/WinSCP.com, copied to where
            // the program expects it under utils/winscp.
            File.Copy(Stubs("winscp/WinSCP.com"), Path.Combine(Harness.dir, "utils", "winscp", "WinSCP.com"));

            string ssh = Path.Combine(Harness.dir, "sshd");
            Directory.CreateDirectory(ssh);
            // OpenSSH's sshd refuses to start without its privilege-separation directory.
            Directory.CreateDirectory("/run/sshd");
            Call("ssh-keygen", "-q -t ed25519 -N \"\" -f " + ssh + "/key");
            // UsePAM no with password authentication makes sshd check the local account password
            // set by chpasswd below.
            File.WriteAllText(ssh + "/config", "Port " + port + "\nListenAddress 127.0.0.1\nHostKey " + ssh + "/key\nPidFile " + ssh + "/pid\n"
                + "PasswordAuthentication yes\nUsePAM no\nSubsystem sftp internal-sftp\n");
            // The account persists between runs, so it is created only once; the password is reset
            // every time.
            if(!Directory.Exists("/home/scriptrunner"))
                Call("useradd", "-m scriptrunner");
            Call("chpasswd", "", "scriptrunner:s3c@r:t\n");
            Serve(port, "/usr/sbin/sshd", "-D -f " + ssh + "/config", () =>
            {
                Harness.RunOnce(null);
                // key.pub holds "type base64 comment"; joining the first two fields drops the
                // comment, and the result fills [key] for the pinned script, whose host key then
                // matches while the forged one does not.
                Profile.setVariable("key", string.Join(" ", File.ReadAllText(ssh + "/key.pub").Split(' '), 0, 2));
                Assert.True(Profile.commandScriptHash["pinned"].run());
                Assert.False(Profile.commandScriptHash["forged"].run());
                Assert.False(Profile.commandScriptHash["bad"].run());
            });

            Assert.Equal(blob, File.ReadAllBytes("/home/scriptrunner/" + name));
            Assert.Equal(blob, File.ReadAllBytes("/home/scriptrunner/pinned.bin"));
            // Uploaded files stay in the account's home, so they are removed so a later run cannot
            // pass on stale copies.
            foreach(string file in new[] { name, "pinned.bin" })
                File.Delete("/home/scriptrunner/" + file);
            Assert.False(File.Exists("/home/scriptrunner/forged.bin") || File.Exists("/home/scriptrunner/bad.bin"));
        }

        [Fact]
        public void WatchdogServiceAndStopReachTheService()
        {
            int port = FreePort();
            // An end time five seconds ahead, in invariant MM/dd/yyyy HH:mm:ss form, is passed to
            // Lay with the scripts.
            string end = DateTime.Now.AddSeconds(5).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            Harness.Lay("<script name='main'><watchdogservice key='k' app='one'/><watchdogservice key='k' app='two'/><watchdogstop key='k' app='two'/>"
                + "<watchdogservice key='' app='three'/><write file='o.txt' string='!'/></script>", "end='" + end + "'");
            string state = Path.Combine(Harness.dir, "state.json");
            Serve(port, Stubs("watchdog/watchdog.py"), port + " " + state, () =>
            {
                // The program is run with http_proxy pointing at the watchdog script's port, so
                // its HTTP calls reach that script, which records state in state.json.
                Harness.Exe("test", "http_proxy=http://127.0.0.1:" + port);
            });

            // one ends serviced with a timestamp, and two ends stopped because of the later
            // watchdogstop.
            Assert.Matches("\"one\": \\{\"state\": \"serviced\", \"time\": \"[-0-9T:]+\"\\}, \"two\": \\{\"state\": \"stopped\"", File.ReadAllText(state));
            Assert.Contains("WatchdogService: The remote server returned an error: (400) Bad Request.", Harness.Read("log.txt"));
            // The empty key drew a 400 response, and the write after it left o.txt empty, so the
            // failure ended the script there.
            Assert.Equal("", Harness.Read("o.txt"));
        }
    }
}
