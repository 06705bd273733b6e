/*
 * FileIO is a Run command that starts, in the background, the program named by the "node-webkit"
 * variable, running either the reader or the writer script. It passes the profile directory and
 * the config value as arguments, then hands off to Run's own process.
 */
using System;
using System.Xml;
using System.Diagnostics;

namespace WelveLio
{
    public class FileIO : Run
    {
        public string config = String.Empty;
		public string mode = String.Empty;

		public override string[] attributes
		{
			get { return new string[] { "config", "mode" }; }
		}

		#region Configure Process
		protected override bool configureProcess(Process p)
		{
			// The launched process gets a normal visible window.
			p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
			return true;
		}
		#endregion
		
		#region Process
		public override bool process()
		{
			this.background = true;
			this.file = Profile.getVariable("node-webkit");
			
			
			// Only "r" or "read" selects the reader; any other mode, including an empty one,
			// selects the writer.
			if (this.mode == "r" || this.mode == "read") {
				this.args = "comscript_io/reader";
			} else {
				this.args = "comscript_io/writer";
			}
			// For profile "lab" on Windows this appends " -d ..\..\profiles\lab\", followed by the
			// config text.
			this.args += " -d .." + Profile.ds + ".." + Profile.ds + Profile.profileDirectory;
			this.args += " " + this.config;
			
			return base.process();
		}
		#endregion
		
		#region Build From XML Node
        public override void buildFromXmlNode(XmlNode XmlNode)
        {
			if (XmlNode.Attributes.GetNamedItem("config") != null) this.config = XmlNode.Attributes.GetNamedItem("config").Value;
			if (XmlNode.Attributes.GetNamedItem("mode") != null) this.mode = XmlNode.Attributes.GetNamedItem("mode").Value;
        }
		#endregion
    }
}
