/*
 * Runs a nested CommandScript on a background thread and returns true at once, so the calling
 * script carries on in parallel. A watcher thread starts the command thread and waits for it, for
 * at most timeout milliseconds when that is positive, and aborts it if it is still running. Both
 * threads are background threads, so they do not keep the process alive.
 */
using System.Threading;
using System.Xml;

namespace WelveLio{
	public class MultiTask: Command {
		public CommandScript commandScript;

		public override string[] attributes {
			get {
				return new string[]{"timeout"};
			}
		}

		public string timeout = "0";

		public MultiTask(){
		}

		public override bool process(){
			// timeout goes through Profile.prepare and int.Parse before any thread starts, so a
			// bad value throws here and nothing runs. A value of 0 or below means no limit.
			int timeoutMs = int.Parse(Profile.prepare(timeout));

			Thread command = new Thread(
				delegate(){
					commandScript.run();
				});

			command.IsBackground = true;			

			Thread watcher = new Thread(
				delegate(){
					command.Start();

					if(timeoutMs > 0){
						// When the timeout runs out first, the watcher ends the command thread.
						if(!command.Join(timeoutMs)){
							command.Abort();
						}
					}else{
						command.Join();
					}
				}
			);
			watcher.IsBackground = true;

			watcher.Start();			

			return true;
		}

		public override void buildFromXmlNode(XmlNode XmlNode){
			// The nested script is built from this same node, with verbose turned off.
			commandScript = new CommandScript();
			commandScript.verbose = false;
			commandScript.buildFromXmlNode(XmlNode);

			if(XmlNode.Attributes.GetNamedItem("timeout") != null){
				timeout = XmlNode.Attributes.GetNamedItem("timeout").Value;
			}
		}
	}
}
