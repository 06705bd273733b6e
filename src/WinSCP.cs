/*
 * Uploads a file by driving the WinSCP.com console program through its standard input. getHostKey
 * opens a session without a host key and captures the server key from the program's output in
 * dataReceived; sendFile needs that key in hostkey and does nothing without it. Both methods start
 * the process the same way, write one command per line, close input and wait for the program to
 * exit.
 */
using System;
using System.Diagnostics;

namespace WelveLio
{
    class WinSCP
    {
        public string ip;
        public string user;
        public string pass;
        /// <summary>
        /// Empty means no key is known yet; dataReceived fills it once, and getHostKey skips its
        /// run when it is already set.
        /// </summary>
        public string hostkey = "";
        
        public WinSCP(string ip, string user, string pass)
        {
            this.ip = ip;
            this.user = user;
            this.pass = pass;
        }

        private static string singleLine(string s)
        {
            if (s == null)
                return s;
            // Removing carriage returns and line feeds keeps each value inside the one script line
            // it is written into, since every WriteLine is read as a separate command.
            return s.Replace("\r", "").Replace("\n", "");
        }

        public bool sendFile(string source, string dest)
        {
            // Without a host key no process is started; getHostKey must succeed first, or hostkey
            // must be set directly.
            if (hostkey == "")
                return false;

            Process wscp = new Process();
            wscp.StartInfo.FileName = "utils" + Profile.ds + "winscp" + Profile.ds + "WinSCP.com";
            wscp.StartInfo.UseShellExecute = false;
            wscp.StartInfo.RedirectStandardInput = true;
            wscp.StartInfo.RedirectStandardOutput = true;
            wscp.StartInfo.CreateNoWindow = true;
            wscp.StartInfo.RedirectStandardError = true;
            wscp.OutputDataReceived += new DataReceivedEventHandler(dataReceived);
            wscp.ErrorDataReceived += new DataReceivedEventHandler(dataReceived);

            wscp.EnableRaisingEvents = true;
            wscp.Start();

            // Reading starts before any command is written, so dataReceived sees the output while
            // the commands run.
            wscp.BeginErrorReadLine();
            wscp.BeginOutputReadLine();
            wscp.StandardInput.WriteLine("option batch abort");
            wscp.StandardInput.WriteLine("option confirm off");
            // The session URL takes the user and password URL-encoded, and put takes quoted paths.
            wscp.StandardInput.WriteLine("open " + Uri.EscapeDataString(singleLine(user)) + ":" + Uri.EscapeDataString(singleLine(pass)) + "@" + singleLine(ip) + " -hostkey=\""+singleLine(hostkey)+"\"");
            wscp.StandardInput.WriteLine("put \""+singleLine(source) +"\" \""+singleLine(dest)+"\"");
            wscp.StandardInput.WriteLine("exit");
            // Closing standard input ends the command stream, after which WaitForExit blocks until
            // the program quits.
            wscp.StandardInput.Close();
            wscp.WaitForExit();
            int exitCode = wscp.ExitCode;
            wscp.Dispose();

            // A nonzero exit code, such as from a failed open or put, gives false.
            if (exitCode != 0)
            {
                return false;
            }

            return true;
        }

        public bool getHostKey()
        {
            if (hostkey != "")
                return true;

            Process wscp = new Process();
            wscp.StartInfo.FileName = "utils" + Profile.ds + "winscp" + Profile.ds + "WinSCP.com";
            wscp.StartInfo.UseShellExecute = false;
            wscp.StartInfo.RedirectStandardInput = true;
            wscp.StartInfo.RedirectStandardOutput = true;
            wscp.StartInfo.CreateNoWindow = true;
            wscp.StartInfo.RedirectStandardError = true;
            wscp.OutputDataReceived += new DataReceivedEventHandler(dataReceived);
            wscp.ErrorDataReceived += new DataReceivedEventHandler(dataReceived);

            wscp.EnableRaisingEvents = true;
            wscp.Start();

            wscp.BeginOutputReadLine();
            wscp.BeginErrorReadLine();

            wscp.StandardInput.WriteLine("option batch abort");
            wscp.StandardInput.WriteLine("option confirm off");
            // This open carries no -hostkey switch; what getHostKey takes from it is the output
            // line naming the server key.
            wscp.StandardInput.WriteLine("open " + Uri.EscapeDataString(singleLine(user)) + ":" + Uri.EscapeDataString(singleLine(pass)) + "@" + singleLine(ip));
            wscp.StandardInput.WriteLine("exit");
            wscp.StandardInput.Close();
            wscp.WaitForExit();
            wscp.Dispose();

            // The exit code is not read; the result depends only on whether dataReceived captured
            // a key line.
            if (hostkey != "")
                return true;

            return false;
        }

        protected void dataReceived(object sender, DataReceivedEventArgs e)
        {
            if (hostkey == "")
            {
                if (e.Data != null)
                {
                    // Only the first output line naming an RSA, DSA, Ed25519 or ECDSA key is taken,
                    // and the whole line becomes the hostkey.
                    if (e.Data.Contains("ssh-rsa")||e.Data.Contains("ssh-dsa")||e.Data.Contains("ssh-dss")||e.Data.Contains("ssh-ed25519")||e.Data.Contains("ecdsa-sha2"))
                    {
                        hostkey = e.Data;
                        Profile.debug("WinSCP: setting hostkey to "+e.Data);
                    }
                }
            }
            
            // Every line, including the null that ends each stream, is also written to the debug
            // log.
            Profile.debug("WinSCP: "+e.Data);
        }
    }
}
