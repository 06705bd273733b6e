/*
 * Uploads one local file to a remote host as a profile command, either over SFTP through the
 * WinSCP class or over FTP through FtpWebRequest. buildFromXmlNode reads the attributes once;
 * process expands them through Profile.prepare on every run, resolves the host and hands off to
 * the chosen transfer method. Both transfers run on a new thread and report through the shared
 * result field, which process turns into the command's outcome.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using System.Net;
using System.Net.Sockets;


namespace WelveLio
{
    public class SendFile : Command
    {
        public override string[] attributes { 
            get
            {
                return new string[] {"localfile", "remotefile", "username", "password", "ip", "hostname", "sftp", "wait", "hostkey"};
            }
        }
        
        public string fileName = string.Empty;
        public string remoteFile = string.Empty;
        public string ip = string.Empty;
        public string hostname = string.Empty;
        public string username = string.Empty;
        public string password = string.Empty;
        public bool sftp = false;
        public bool wait = true;
        public string script = "";
        /// <summary>
        /// Outcome of the last transfer, written by the transfer threads as well as by process.
        /// </summary>
        public bool result = true;

        public string hostkey = "";
        public bool error = false;

        public SendFile()
        {
            
        }

        public override bool process()
        {
            try
            {
                string printableIp = ip;
                if(hostname != ""){
                    printableIp = hostname;
                }
                Profile.log("SendFile: sending " + fileName + " to " + remoteFile + " at " + printableIp);

                string file = Profile.prepare(fileName);
                // A prepared path that does not exist as given is treated as relative to the
                // profile directory, e.g. data.csv becomes the profile directory followed by
                // data.csv.
                if (!File.Exists(file))
                    file = Profile.profileDirectory + file;

                string remote = Profile.prepare(remoteFile);
                string user = Profile.prepare(username);
                string pass = Profile.prepare(password);

                // A hostname takes priority over ip: it is resolved on each run, and the first
                // returned address overwrites the ip field.
                if(!hostname.Equals(string.Empty))
                    ip = Dns.GetHostAddresses(hostname)[0].ToString();

                if(sftp)
                    processSftp(user, pass, ip, file, remote);
                else
                    processFtp(user, pass, ip, file, remote);
            }
            catch(Exception e)
            {
                Profile.log("SendFile ERROR: " + e.Message);
                result = false;
            }
            
            if(wait)
            {
                if(result)
                    Profile.log("SendFile: File sent successfully.");
                else
                    Profile.log("SendFile ERROR: File could not be sent.");
            }

            // When the transfer failed, the command's outcome is whatever failure() returns.
            return result || failure();
        }

        public bool processSftp(string user, string pass, string ip, string src, string dst)
        {
            // result is reset before the thread starts. With wait false, the method returns this
            // true at once, and the thread later overwrites result with the real outcome.
            result = true;

            try
            {
				ThreadStart ts = () =>
				{
					WinSCP sftp = new WinSCP(ip, user, pass);
					// A host key given in the profile is the one the server must present; without
					// one, the key the server presents is taken.
					sftp.hostkey = Profile.prepare(hostkey);
					// The file is sent only if getHostKey returns true; otherwise the transfer
					// counts as failed.
					if(sftp.getHostKey()){
						result = sftp.sendFile(src, dst);
					}
					else
						result = false;
				};
				
                Thread connect = new Thread(ts);
                connect.Start();
                if(wait)
					connect.Join();
            }
            catch(Exception e)
            {
                result = false;
            }

            return result;
        }

        public bool processFtp(string user, string pass, string ip, string src, string dst)
        {
            // With wait false, this returns result as it stands before the upload thread finishes.
            Thread connect = new Thread(delegate ()
            {
                try
                {
                    FtpWebRequest request = (FtpWebRequest) WebRequest.Create("ftp://" + ip + "/" + dst);
                    request.Method = WebRequestMethods.Ftp.UploadFile;
                    request.Credentials = new NetworkCredential(user, pass);
                    request.UsePassive = true;
                    request.UseBinary = true;

                    byte[] data;
                    // The whole file is read into memory before the upload stream is opened.
                    using(FileStream streamFileToUpload = File.OpenRead(src))
                    {
                        data = new byte[streamFileToUpload.Length];
                        streamFileToUpload.Read(data, 0, data.Length);
                    }

                    using(Stream myFtpStream = request.GetRequestStream())
                        myFtpStream.Write(data, 0, data.Length);

                    result = true;
                }
                catch(Exception e)
                {
                    Profile.log("SendFile ERROR: " + e.Message);
                    result = false;
                }
            });
            connect.Start();

            if(wait)
                connect.Join();

            return result;
        }

        public override void buildFromXmlNode(XmlNode XmlNode)
        {
            // localfile, remotefile, username and password are required: a missing one leaves
            // GetNamedItem null, and reading its Value throws.
            fileName = XmlNode.Attributes.GetNamedItem("localfile").Value;
            remoteFile = XmlNode.Attributes.GetNamedItem("remotefile").Value;
            username = XmlNode.Attributes.GetNamedItem("username").Value;
            password = XmlNode.Attributes.GetNamedItem("password").Value;
            if(XmlNode.Attributes.GetNamedItem("ip") != null)
                ip = XmlNode.Attributes.GetNamedItem("ip").Value;
            if(XmlNode.Attributes.GetNamedItem("hostname") != null)
                hostname = XmlNode.Attributes.GetNamedItem("hostname").Value;
            if(XmlNode.Attributes.GetNamedItem("sftp") != null)
                sftp = bool.Parse(XmlNode.Attributes.GetNamedItem("sftp").Value);
            if(XmlNode.Attributes.GetNamedItem("wait") != null)
                wait = bool.Parse(XmlNode.Attributes.GetNamedItem("wait").Value);
            if(XmlNode.Attributes.GetNamedItem("hostkey") != null)
                hostkey = XmlNode.Attributes.GetNamedItem("hostkey").Value;

            // script gets a file name built from the current time's binary form under the profile
            // directory: the profile directory, then a long number, then .txt.
            script = Profile.profileDirectory + DateTime.Now.ToBinary().ToString() + ".txt";
        }
    }
}
