/*
 * A collection behavior that completes once a given number of bytes has arrived as hex text, two
 * characters per byte. The device passes each received chunk to process, which appends it, while a
 * background thread polls the collected length every sleepTime and sets complete. configure must
 * run before start. afterCompletion trims the data to the exact count and can record the count,
 * and onSuccess stores the data in var.
 */
using System.Threading;

namespace WelveLio{
	public class NumberOfBytes: CollectionBehavior {
		protected int numBytes;
		protected int charsPerByte = 2;
		string var;
		string bytesCollectedVar;
		Thread waitForBytes;

		public NumberOfBytes(){}

		public override void configure(Device d){
			this.baseConfigure(d);
			this.numBytes = Profile.prepareInt(this.get ("bytes"));
			this.var = Profile.prepare(this.get ("var"));
			this.bytesCollectedVar = Profile.prepare (this.get ("bytescollected"));
		}
		public override void start(){
			waitForBytes = new Thread(
				delegate(){
					// For example, with bytes set to 4, the thread waits until 8 characters have
					// been collected.
					while(collectedData.Length < (numBytes*charsPerByte)){
						Thread.Sleep(sleepTime);
					}
					complete = true;
				}
			);
			waitForBytes.IsBackground = true;
			waitForBytes.Name = "Wait For Bytes";
			waitForBytes.Start ();
			Profile.debug ("Collection Behavior Started");
		}

		public override void waitForCompletion(){
			// Blocks with no time limit and needs start to have run, or the thread is null.
			this.waitForBytes.Join ();
		}

		public override void destroy(){
			if (waitForBytes != null) {
				if (waitForBytes.IsAlive) {
					waitForBytes.Abort ();
				}
			}
		}

		public override void process(string msg){
			this.log (msg);
			this.collectedData = this.collectedData + msg;
		}

		public override void afterCompletion(){
			// Extra data from the last chunk is cut off. For example, with numBytes 4,
			// "0102030405" becomes "01020304".
			if (collectedData.Length > numBytes * charsPerByte) {
				collectedData = collectedData.Substring (0, numBytes * charsPerByte);
			}

			if (bytesCollectedVar != "") {
				// This is the count in bytes. If fewer characters arrived, say 5, integer division
				// gives 2.
				this.set (bytesCollectedVar, collectedData.Length/charsPerByte);
			}


			Profile.debug (collectedData);
		}

		public override void onSuccess(){
			if (this.var != "") {
				this.set (var, collectedData);
			}
		}
	}
}
