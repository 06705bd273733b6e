/*
 * Stores the current local time, formatted with format, into var through a Set command, and calls
 * failure() when that Set fails. The default format gives the year, month and day, then 24-hour
 * time.
 */
using System;
using System.Xml;

namespace WelveLio{
	public class Date: Command {
		public string format = "yyyy-MM-dd HH:mm:ss";
		public string var;

		public override string[] attributes {
			get { 
				return new string[]{"var", "format"};
			}
		}

		public Date(){}

		public Date(string var, string format){
			this.format = format;
			this.var = var;
		}

		public override bool process(){
			return new Set(var, DateTime.Now.ToString(format)).process() || this.failure();
		}

		public override void buildFromXmlNode(XmlNode XmlNode){
			// var is required: if the attribute is missing, GetNamedItem returns null and reading
			// Value throws.
			var = XmlNode.Attributes.GetNamedItem("var").Value;

			if(XmlNode.Attributes.GetNamedItem("format")!=null) {
				format = XmlNode.Attributes.GetNamedItem("format").Value;
			}
		}
	}
}
