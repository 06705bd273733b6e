/*
 * Registers an SMTP account that Email uses to send. buildFromXmlNode must run first, because it
 * builds the SmtpClient from server, the address and password as credentials, an optional port,
 * and the ssl flag. process then stores this account under its address and, with default, makes it
 * the profile's default. A second account with the same address replaces the first, and the last
 * default account processed wins.
 */
using System.Net.Mail;
using System.Net;
using System.Xml;

namespace WelveLio{
	public class EmailAccount: Command {
		public string address;
		public bool defaultAddress = false;
		public bool ssl = false;
		public SmtpClient smtp;

		public override string[] attributes {
			get {
				return new string[]{"address", "server", "password", "default", "port", "ssl"};
			}
		}

		public string server = "";
		public string password = "";
		public string port = "";

		public EmailAccount(){
		}

		public override bool process(){
			Profile.emailAccounts[address] = this;
			if(defaultAddress){
				Profile.defaultEmail = this.address;
			}
			Profile.log("Added email account for "+address);
			return true;
		}

		public override void buildFromXmlNode(XmlNode XmlNode){
			// address is required: a missing attribute makes reading Value throw.
			address = XmlNode.Attributes.GetNamedItem("address").Value;

			if(XmlNode.Attributes.GetNamedItem("server") != null){
				server = XmlNode.Attributes.GetNamedItem("server").Value;
			}
			
			if(XmlNode.Attributes.GetNamedItem("password") != null){
				password = XmlNode.Attributes.GetNamedItem("password").Value;
			}

			if(XmlNode.Attributes.GetNamedItem("default") != null){
				defaultAddress = bool.Parse(XmlNode.Attributes.GetNamedItem("default").Value);
			}

			if(XmlNode.Attributes.GetNamedItem("port") != null){
				port = XmlNode.Attributes.GetNamedItem("port").Value;
			}

			if(XmlNode.Attributes.GetNamedItem("ssl") != null){
				ssl = bool.Parse(XmlNode.Attributes.GetNamedItem("ssl").Value);
			}

			smtp = new SmtpClient();
			smtp.Host = server;
			smtp.Credentials = new NetworkCredential(address, password);
			// An empty port leaves SmtpClient's own default port in place. A non-numeric port
			// makes int.Parse throw here.
			if(port != ""){
				smtp.Port = int.Parse(port);
			}		
			smtp.EnableSsl = ssl;
		}
	}
}
