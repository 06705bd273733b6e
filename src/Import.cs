/*
 * Loads an XML file from the profile directory and builds a CommandScript from each "script"
 * element anywhere in it. Each script is registered in Profile.commandScriptHash under its name.
 * Building stops at the first script that fails; the scripts already built stay registered, and so
 * does the failing one, since it is stored before the loop condition is checked.
 */
using System;
using System.Xml;

namespace WelveLio
{
	public class Import : Command
	{
		public string fileName = string.Empty;

		public override string[] attributes {
			get { 
				return new string[]{"file"};
			}
		}

		public Import(){
		}

		public Import(string fileName){
			this.fileName = fileName;	
		}

		public override bool process ()
		{
			bool success = true;
			XmlReaderSettings settings = new XmlReaderSettings ();
			settings.IgnoreWhitespace = true;
			settings.IgnoreComments = true;
	        // The path is a plain concatenation with profileDirectory. A missing or malformed file
	        // throws out of process rather than returning failure().
	        using(XmlReader xmlReader = XmlReader.Create (Profile.profileDirectory + fileName, settings)) {
				XmlDocument XmlDoc = new XmlDocument ();
				XmlDoc.Load (xmlReader);
				
				XmlNodeList nodeList = XmlDoc.GetElementsByTagName("script");
				for (int nodeIdx=0; nodeIdx < nodeList.Count && success; nodeIdx++) {
					CommandScript c = new CommandScript ();
					success = c.buildFromXmlNode (nodeList[nodeIdx]);
					// A script with a name that is already registered replaces the earlier entry.
					Profile.commandScriptHash [c.name] = c;
				}

				if (success) {
					Profile.log ("Import: Successfully imported " + fileName);
					return true;
				} else {
					Profile.log ("Import: ERROR - could not import " + fileName);
					return (this.failure ());
				}
            }
 		}

		public override void buildFromXmlNode(XmlNode XmlNode){
			fileName = XmlNode.Attributes.GetNamedItem ("file").Value;
		}
	}
}
