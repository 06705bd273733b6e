/*
 * Stores the length of a variable's value into result through a Set command. With type "bytes",
 * the length is halved, to count the bytes in a hex string.
 */
using System.Xml;

namespace WelveLio
{
	public class SizeOf : Command		
	{
		public string var = "";
		public string result = "";
		public string type = "length";

		public override string[] attributes {
			get {
				return new string[]{"var", "result", "type"};
			}
		}

		public SizeOf(){}

		public override bool process(){
			int size;

			switch(type)
			{
				case "bytes":
					// For example, "0AFF" gives 2. An odd length rounds down.
					size = Profile.variables[var].Value.Length / 2;
					break;
				default:
					size = Profile.variables[var].Value.Length;
					break;
			}

			Profile.log("SizeOf: Getting size of " + var);
	        return new Set (result, size.ToString ()).process ();
 		}

		public override void buildFromXmlNode(XmlNode XmlNode){
			var = XmlNode.Attributes.GetNamedItem("var").Value;
			result = XmlNode.Attributes.GetNamedItem("result").Value;

			if (XmlNode.Attributes.GetNamedItem ("type") != null) {
				type = XmlNode.Attributes.GetNamedItem ("type").Value;
			}
		}
	}
}
