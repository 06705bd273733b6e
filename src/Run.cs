/*
 * Starts a program without the shell, using the prepared file and args, and reports the result as
 * a command outcome. A file name containing Profile.ds is made absolute, and the program runs in
 * the folder that holds it. A subclass can adjust or veto the start through configureProcess.
 * Unless background is set, the command waits for the program and treats a nonzero exit code, like
 * any exception, as a logged failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace WelveLio
{
    /// <summary>
    /// Runs a program in its own folder and, unless background, waits for it; exit code 0 is
    /// success.
    /// </summary>
    public class Run : Command
    {
        public string file = String.Empty;
        public string args = String.Empty;
        public bool background = false;

        public override string[] attributes
        {
            get { return new string[] { "file", "args", "background" }; }
        }

        /// <summary>
        /// Returning false skips the start and reaches failure() without a log line.
        /// </summary>
        protected virtual bool configureProcess(Process p)
        {
            return true;
        }

        public override bool process()
        {
            try
            {
                Process p = new Process();
                p.StartInfo.FileName = Profile.prepare(file);
                p.StartInfo.Arguments = Profile.prepare(args);
                p.StartInfo.UseShellExecute = false;
                // A name without Profile.ds is left as given, with no working directory set.
                if(p.StartInfo.FileName.Contains(Profile.ds))
                {
                    p.StartInfo.FileName = Path.GetFullPath(p.StartInfo.FileName);
                    p.StartInfo.WorkingDirectory = Path.GetDirectoryName(p.StartInfo.FileName);
                }
                if(configureProcess(p))
                {
                    Profile.log("Run: " + p.StartInfo.FileName + " " + p.StartInfo.Arguments);
                    p.Start();
                    // A background run counts as success once it has started; its exit code is
                    // never read.
                    if(background)
                        return true;
                    p.WaitForExit();
                    if(p.ExitCode == 0)
                        return true;
                    Profile.log("Run: ERROR - exit code " + p.ExitCode);
                }
            }
            catch(Exception e)
            {
                Profile.log("Run: ERROR - " + e.Message);
            }
            return failure();
        }

        public override void buildFromXmlNode(XmlNode XmlNode)
        {
            if(XmlNode.Attributes.GetNamedItem("file") != null)
                file = XmlNode.Attributes.GetNamedItem("file").Value;
            if(XmlNode.Attributes.GetNamedItem("args") != null)
                args = XmlNode.Attributes.GetNamedItem("args").Value;
            if(XmlNode.Attributes.GetNamedItem("background") != null)
                background = bool.Parse(XmlNode.Attributes.GetNamedItem("background").Value);
        }
    }
}
