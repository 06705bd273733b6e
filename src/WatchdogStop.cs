/*
 * Profile command that sends the stop request to the watchdog web service, built the same way as
 * the service request: key and app are read from the element and expanded through Profile.prepare
 * when sent.
 */
using System;
using ComScript.Utils;
using System.Net;
using System.Xml;

namespace WelveLio
{
	public class WatchdogStop : Command
    {
		protected const string url = "http://watchdog.example/api/v1/watchdog/stop";
		
		protected string key;
		protected string application;
				
		public override string[] attributes { 
            get { return new string[] {"key", "app"}; }
		}

		public override void buildFromXmlNode(XmlNode XmlNode)
        {
			key = XmlNode.Attributes.GetNamedItem("key").Value;
            application = XmlNode.Attributes.GetNamedItem("app").Value;
        }
        
		public override bool process()
		{
			try
			{
				stopWatchdog();
				return true;
			}
			catch(Exception e)
            {
                Profile.log("WatchdogStop: " + e.Message);
                return failure();
            }
        }
        
		protected void stopWatchdog()
		{
			Profile.log("Stopping the watchdog.");
			string data = "{\"auth_key\":\"" + Profile.prepare(key) + "\", \"alert_key\":\"" + Profile.prepare(application) + "\"}";
			HttpWebResponse resp = JsonRequest.put(url, data);
			// A response other than 201 Created throws here, so process logs it and returns
			// failure().
			if(resp.StatusCode != HttpStatusCode.Created)
			{
				throw new Exception("Could not stop watchdog.");
			}
		}
	}
}
