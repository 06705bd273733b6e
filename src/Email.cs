/*
 * Sends mail from the profile's default account on a separate thread. Profile.subVars substitutes
 * into the recipient, subject and body, and files is a comma-separated list resolved by
 * Profile.prepFile and attached. With wait the caller blocks until sending ends. Otherwise it
 * returns at once, and the outcome shows only in the log and in the optional result variable, set
 * to "true" or "false".
 */
using System;
using System.Net.Mail;
using System.Threading;
using System.Xml;

namespace WelveLio {
	public class Email: Command {
		public string to;
		public string message = "";
		public string subject = "";
		public string files = "";
		public string resultVar = "";
		public bool wait = false;
		public string attachments = "";

		public override string[] attributes {
			get { 
				return new string[]{"to", "message", "files", "subject", "wait", "result"};
			}
		}

		public Email(){
		}

		public override bool process() {
			// Only the sending thread sets this to false. Without wait, the method returns before
			// that can happen, so it returns true.
			bool result = true;

			Thread t = new Thread(
				delegate(){
					MailMessage m = null;
					try{
						Profile.log("Email: Sending '"+subject+"' to "+to);
						// Profile.defaultEmail is set by an EmailAccount marked default. The
						// lookup sits inside the try, so a missing account is logged like any send
						// error.
						EmailAccount fromAct = Profile.emailAccounts[Profile.defaultEmail];
						m = new MailMessage();

						m.From = new MailAddress(fromAct.address);
						m.To.Add(Profile.subVars(to));
						m.Subject = Profile.subVars(subject);
						m.Body = Profile.subVars(message);

						if(files != ""){
							string[] attachments = files.Split(',');
							foreach(string f in attachments){
								m.Attachments.Add(new Attachment(Profile.prepFile(f.Trim())));
							}
						 }

						fromAct.smtp.Send(m);

						if(resultVar != ""){
							Profile.setVariable(resultVar, "true");
						}
					}catch(Exception e){
						Profile.log("Email ERROR: "+e.Message);
						result = false;
						if(resultVar != ""){
							Profile.setVariable(resultVar, "false");
						}
					}finally{
						// Closes the attachments' files; Mono's MailMessage.Dispose leaves them open.
						if(m != null){
							m.Attachments.Dispose();
							m.Dispose();
						}
					}
				});

			t.Start();
			if(wait){
				t.Join();
			}

			return result || this.failure();
		}

		public override void buildFromXmlNode(XmlNode XmlNode){
			// to is required: a missing attribute makes reading Value throw.
			to = XmlNode.Attributes.GetNamedItem("to").Value;

			if(XmlNode.Attributes.GetNamedItem("message") != null){
				message = XmlNode.Attributes.GetNamedItem("message").Value;
			}

			if(XmlNode.Attributes.GetNamedItem("files") != null){
				files = XmlNode.Attributes.GetNamedItem("files").Value;
			}

			if(XmlNode.Attributes.GetNamedItem("subject") != null){
				subject = XmlNode.Attributes.GetNamedItem("subject").Value;
			}

			if(XmlNode.Attributes.GetNamedItem("wait") != null){
				wait = bool.Parse(XmlNode.Attributes.GetNamedItem("wait").Value);
			}

			if(XmlNode.Attributes.GetNamedItem("result") != null){
				resultVar = XmlNode.Attributes.GetNamedItem("result").Value;
			}
		}
	}
}
