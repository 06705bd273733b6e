/*
 * Sleeps the current thread for the seconds or ms attribute, with seconds taking precedence when
 * both are given. With neither, it returns true at once.
 */
using System.Xml;
using System.Threading;

namespace WelveLio{
	public class Pause: Command{
		public string seconds = string.Empty;
		public string milliseconds = string.Empty;

		#region implemented abstract members of WelveLio.Command

		public override string[] attributes {
			get { 
				return new string[]{"ms", "seconds"};
			}
		}

		public Pause(){}
		
		public override bool process ()
		{
			string amount;
			int multiplier;

			if(seconds != string.Empty){
				amount = seconds;
				multiplier = 1000;
			}else if(milliseconds != string.Empty){
				amount = milliseconds;
				multiplier = 1;
			}else{
				return true;
			}

			// For example, seconds="2" gives 2000 ms. A negative result other than -1 makes
			// Thread.Sleep throw, and that exception is not caught here.
			int milliSeconds = Profile.prepareInt(amount) * multiplier;

			Profile.log("Pause: processing stopped for " + milliSeconds + " milliseconds");
			Thread.Sleep(milliSeconds);
			Profile.log("Pause: resuming processing");
			return true;
		}
		
		public override void buildFromXmlNode(XmlNode XmlNode){
			if(XmlNode.Attributes.GetNamedItem("seconds")!=null) {
				seconds = XmlNode.Attributes.GetNamedItem("seconds").Value;
			}
			if(XmlNode.Attributes.GetNamedItem("ms")!=null) {
				milliseconds = XmlNode.Attributes.GetNamedItem("ms").Value;
			}
		}

		#endregion
	}
}
