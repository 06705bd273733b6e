/*
 * Moves file to to after Profile.prepFile resolves both paths. It fails when the source is
 * missing, or when the target exists and replace is false. Any other exception is logged and turns
 * into failure().
 */
using System;
using System.Xml;
using System.IO;

namespace WelveLio{
	public class Rename: Command {
		public override string[] attributes {
			get { 
				return new string[]{"file", "to", "replace"};
			}
		}

		public string to = "";
		public string file = "";
		public bool replace = true;

		public Rename(){
		}

		public override bool process(){
			try {
				// These locals shadow the fields, so the stored paths stay unresolved for later
				// runs.
				string file = Profile.prepFile(this.file);
				string to = Profile.prepFile(this.to);
				Profile.log("Rename: moving "+file+" to "+to);

				if(!File.Exists(file)){
					Profile.log("ERROR (Rename): "+file+" does not exist.");
					return failure();
				}

				if(File.Exists(to) && !replace){
					Profile.log("ERROR (Rename): "+to+" already exists.");
					return failure();
				}
				// File.Move throws when the destination exists, so with replace the old target is
				// deleted first.
				if(File.Exists(to)){
					File.Delete(to);
				}

				File.Move(file, to);
			} catch(Exception e){
				Profile.log("EXCEPTION (Rename): "+e.Message);
				return failure();
			}
			return true;
		}

		public override void buildFromXmlNode(XmlNode XmlNode){
			file = XmlNode.Attributes.GetNamedItem("file").Value;
			to = XmlNode.Attributes.GetNamedItem("to").Value;

			if(XmlNode.Attributes.GetNamedItem("replace") != null) {
				replace = bool.Parse(XmlNode.Attributes.GetNamedItem("replace").Value);
			}
		}
	}
}
