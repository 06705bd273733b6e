/*
 * A script command around the shared Profile.byteParser. A type of "hex2vars" decodes hexvar into
 * vars, and any other type encodes vars into hexvar. Each branch logs its progress and returns
 * failure() when the parser reports false.
 */
using System.Xml;

namespace WelveLio
{
	public class Parse : Command
	{
		public bool reverse = false;
		public string hexVar = string.Empty;
		public string vars = string.Empty;
		public string type = "hex2vars";

		public override string[] attributes {
			get { 
				return new string[]{"hexvar", "vars", "type", "reverse"};
			}
		}

		public Parse(){}

		public override bool process() {
			// The parser is shared across commands, so reverse is set on every run. This command's
			// default of false replaces the parser's own default.
			Profile.byteParser.reverse = reverse;

			if(type == "hex2vars"){
                return hex2vars();
            }else{
                return vars2hex();
            }
        }

        public bool hex2vars ()
		{
            Profile.log("Parse: parsing "+hexVar+" into "+vars);

			if (Profile.byteParser.hexToVars (hexVar, vars)) {
				Profile.log ("Parse: parsing successful");
				return true;
			}
			Profile.log ("Parse: an error has occurred");
			return (this.failure ());
		}

		public bool vars2hex()
		{
            Profile.log("Parse: parsing "+vars+" into "+hexVar);

			if(Profile.byteParser.varsToHex(hexVar, vars)){
				Profile.log("Parse: parsing successful");
				return true;
			}
			Profile.log("Parse: an error has occurred");
			return(this.failure());
		}

		public override void buildFromXmlNode(XmlNode XmlNode){
			// hexvar, vars and type are all required, and a missing one makes reading Value throw.
			hexVar = XmlNode.Attributes.GetNamedItem("hexvar").Value;
			vars = XmlNode.Attributes.GetNamedItem("vars").Value;
			type = XmlNode.Attributes.GetNamedItem("type").Value;

			if (XmlNode.Attributes.GetNamedItem ("reverse") != null) {
				reverse = bool.Parse (XmlNode.Attributes.GetNamedItem ("reverse").Value);
			}
		}
	}
}
