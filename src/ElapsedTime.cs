/*
 * Measures time against Profile.timeZero, a clock shared by every ElapsedTime command. With reset,
 * it restarts that clock and sets var to "0" when var is given. Otherwise it writes the time since
 * the last reset into var in the unit named by format. With no reset and an empty var, it does
 * nothing and returns true.
 */
using System;
using System.Xml;

namespace WelveLio{
	public class ElapsedTime: Command {
		public string format = "seconds";
		public string var = "";
		public bool reset = false;

		public override string[] attributes {
			get { 
				return new string[]{"var", "format", "reset"};
			}
		}

		public ElapsedTime(){}

		public ElapsedTime(string var, string format){
			this.format = format;
			this.var = var;
		}

		public override bool process(){
			bool success = true;

			if(reset){
				Profile.timeZero = DateTime.Now;
				if(var != ""){
					success = new Set(var, "0").process();
				}
			}else{
				if(var != ""){
					TimeSpan ts = DateTime.Now.Subtract(Profile.timeZero);

					double elapsedTime;

					// Unknown format names fall back to seconds. For example, 90 seconds elapsed
					// with "minutes" gives 1.5.
					switch(format){
						case "seconds":
							elapsedTime = ts.TotalSeconds;
							break;
						case "days":
							elapsedTime = ts.TotalDays;
							break;
						case "hours":
							elapsedTime = ts.TotalHours;
							break;
						case "minutes":
							elapsedTime = ts.TotalMinutes;
							break;
						case "ms":
							elapsedTime = ts.TotalMilliseconds;
							break;
						default:
							elapsedTime = ts.TotalSeconds;
							break;
					}

					// double.ToString uses the current culture, so the decimal separator follows
					// it.
					success = new Set(var, elapsedTime.ToString()).process();
				}
			}

			if(!success){
				success = this.failure ();
			}

			return success;
		}

		public override void buildFromXmlNode(XmlNode XmlNode){
			if(XmlNode.Attributes.GetNamedItem("var")!=null) {
				var = XmlNode.Attributes.GetNamedItem("var").Value;
			}
			if(XmlNode.Attributes.GetNamedItem("format")!=null) {
				format = XmlNode.Attributes.GetNamedItem("format").Value;
			}
			if(XmlNode.Attributes.GetNamedItem("reset")!=null) {
				reset = bool.Parse(XmlNode.Attributes.GetNamedItem("reset").Value);
			}
		}
	}
}
