/*
 * Closes one device's connection. That is the profile's current device when the device attribute
 * is empty, otherwise the device named by it after Profile.prepare. Any exception from the lookup
 * or the close is logged and turns into failure().
 */
using System;
using System.Xml;

namespace WelveLio{

	public class ClosePort: Command {
		public string device = string.Empty;

		#region implemented abstract members of WelveLio.Command

		public override string[] attributes {
			get { 
				return new string[]{"device"};
			}
		}

		public ClosePort(){}
		
		public override bool process ()
		{
			try { 
				Device d;

				if(device == ""){
					d = Profile.device;
				}else{
					// The name is passed through Profile.prepare before the lookup, so the stored
					// attribute stays unprepared.
					d = Profile.deviceHash[Profile.prepare(device)];
				}

				Profile.log("ClosePort: Closing connection to "+d.name);
				d.closeConnection();
				return true;
			} catch (Exception) {
				Profile.log("ClosePort: Could not close connection");
				return this.failure();
			}
		}

		public override void buildFromXmlNode(XmlNode XmlNode){
			if(XmlNode.Attributes.GetNamedItem("device")!=null) {
				device = XmlNode.Attributes.GetNamedItem("device").Value;
			}
		}

		#endregion
	}
}
