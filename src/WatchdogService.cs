/*
 * Profile command that reports to a watchdog web service with a JSON PUT holding the prepared key
 * and app attributes. Any failure is logged, and the command's outcome is left to failure().
 */
using System;
using ComScript.Utils;
using System.Net;
using System.Xml;

namespace WelveLio
{
	public class WatchdogService : Command
    {
		protected const string url = "http://watchdog.example/api/v1/watchdog/service";
		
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
				serviceWatchdog();
				return true;
			}
			catch(Exception e)
            {
                Profile.log("WatchdogService: " + e.Message);
                return failure();
            }
        }
        
		protected void serviceWatchdog()
		{
			Profile.log("Servicing the watchdog.");
			string data = "{\"auth_key\":\"" + Profile.prepare(key) + "\", \"alert_key\":\"" + Profile.prepare(application) + "\"}";
			HttpWebResponse resp = JsonRequest.put(url, data);
			// Only 201 Created counts as success. Any other status throws, and so does an error
			// status raised inside the request; both end in the catch in process.
			if(resp.StatusCode != HttpStatusCode.Created)
			{
				throw new Exception("Could not service watchdog.");
			}
		}
	}
}
