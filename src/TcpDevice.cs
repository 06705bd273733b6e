/*
 * A device that talks over TCP. openConnection resolves ip, or dns when that is set, after
 * Profile.prepare, replaces the TcpClient, connects to the first address and keeps its stream.
 * sendMessage writes the message as ASCII text or as hex decoded to bytes, according to transType.
 * startWatchingConnection starts a background thread that polls the stream every 100 ms and passes
 * each chunk, as text or hex, to collectionBehavior.process. Most errors are logged rather than
 * thrown.
 */
using System;
using System.Xml;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace WelveLio
{
	public class TcpDevice:Device
	{
		#region Variables

		private string ip = "";
		private string dns = "";
		/// <summary>
		/// Kept as a string and passed through Profile.prepare and int.Parse at each connect.
		/// </summary>
		private string port = "80";
		public TcpClient tcpClient;
		private NetworkStream networkStream;
		private bool watching = false;
		private Thread watchForData;

		IPHostEntry host;

		/// <summary>
		/// Only flush reads into this buffer, to discard pending bytes.
		/// </summary>
		private byte[] readBuffer = new byte[10];

		public TransmissionType currentTransmissionType;
		
		public class StreamPacket
		{
			public NetworkStream networkStream = null;
			public byte[] dataBuffer = new byte[10];
		}
		#endregion Variables

		#region Constructors

		public TcpDevice ()
		{
			// Starts with an unconnected client, so isConnected can be called before
			// openConnection.
			tcpClient = new TcpClient();
		}

		#endregion Constructors

		#region Methods

		public override bool buildFromXmlNode (XmlNode XmlNode)
		{
			if(XmlNode.Attributes.GetNamedItem("ip")!=null) {
				ip = XmlNode.Attributes.GetNamedItem("ip").Value;
			}

			if(XmlNode.Attributes.GetNamedItem("dns")!=null) {
				dns = XmlNode.Attributes.GetNamedItem("dns").Value;
			}

			if(XmlNode.Attributes.GetNamedItem("port")!=null) {
				port = XmlNode.Attributes.GetNamedItem("port").Value;
			}

			if(XmlNode.Attributes.GetNamedItem("name")!=null) {
				this.name = XmlNode.Attributes.GetNamedItem("name").Value;
			}
			
			return true;
		}

		public override void sendMessage (string msg)
		{
			try {
				// When the client is not connected, the message is dropped without any log entry.
				// A transType other than Text or Hex sends nothing.
				if (tcpClient.Connected && networkStream.CanWrite) {
					byte[] bytes;
					switch(this.transType)
					{
						case Device.TransmissionType.Text:
							Profile.debug("Sending TEXT: "+msg);
							// Encoding.ASCII replaces characters outside ASCII with '?'.
							bytes = Encoding.ASCII.GetBytes(msg);
							networkStream.Write(bytes, 0, bytes.Length);
							break;
						case Device.TransmissionType.Hex:
							Profile.debug("Sending HEX: "+msg);
							bytes = HexToByte(msg);
							networkStream.Write(bytes, 0, bytes.Length);
							break;
					}
					Profile.debug("SENT");
				}
			} catch (Exception e) {
				Profile.log("SendMessage Exception: "+e.Message);
			}
		}

		public override void stopWatchingConnection ()
		{
			// watching is cleared first so the polling loop ends on its next check; Abort covers a
			// thread that has not checked it yet.
			watching = false;
			networkStream.Flush ();
			Profile.debug ("stop watching connection");
			if (watchForData != null) {
				if (watchForData.IsAlive) {
					watchForData.Abort ();
				}
			}
		}

		public override void startWatchingConnection ()
		{
			// WaitForData starts the polling thread only while this flag is set and the client is
			// connected.
			this.watching = true;
			networkStream.Flush ();
			Profile.debug ("start watching");
			WaitForData ();
		}

		/// <summary>
		/// Drops whatever input is waiting.
		/// </summary>
		public override void flush ()
		{
			// Reads and discards up to 10 bytes at a time until the stream reports no more data.
			while (networkStream != null && networkStream.DataAvailable) {
				networkStream.Read (readBuffer, 0, readBuffer.Length);
			}
		}

		public override void closeConnection () {
			tcpClient.Close ();
			// A closed client has no socket left for isConnected and openConnection.
			tcpClient = new TcpClient ();
		}
		
		public override bool isConnected () {
			return tcpClient.Connected;
		}

		public override void openConnection ()
		{
			// Does nothing when the client is already connected.
			if (!isConnected ()) {
				Profile.debug ("TcpDevice#openConnection: not connected");
				try {
					int portNum = int.Parse (Profile.prepare(port));
					if(dns != ""){
						// dns overwrites the ip field, so from then on ip holds the host name.
						ip = dns;
					}
					ip = Profile.prepare(ip);
					// Errors here and in the connect below are logged, not thrown, so callers
					// check isConnected. An address is taken as it is, with no lookup.
					host = new IPHostEntry { AddressList = Dns.GetHostAddresses(ip) };
					if (host.AddressList.Length > 0) {
						if (networkStream != null) {
							networkStream.Flush ();
							networkStream.Close ();
						}
						// The previous stream and socket are closed, and a new client is made for
						// each connect attempt.
						if (tcpClient.Client.Connected) {
							tcpClient.Client.Disconnect (true);
						}
						tcpClient.Close ();
						tcpClient = new TcpClient ();
						// Only the first resolved address is tried.
						tcpClient.Connect (host.AddressList [0], portNum);
						networkStream = tcpClient.GetStream ();
						Profile.debug ("Created new connection!");
						Profile.log (name + " connected at " + DateTime.Now);
					}else{
						Profile.log ("OpenConnection Error: Could not resolve host");
					}
				} catch (Exception e) {
					Profile.log ("OpenConnection Error: " + e.Message);
				}
			} else {
				Profile.debug ("TcpDevice#openConnection: already connected");
			}
		}

		public void WaitForData ()
		{
			if (watching == true) {
				try {
					if (tcpClient.Connected == true) {
						Profile.debug ("Waiting... TCP Client is Connected");
						this.watchForData = new Thread (
								delegate () {
								// collectionBehavior must be set before watching starts. The loop
								// ends on disconnect, on stopWatchingConnection, or when the
								// behavior reports complete.
								while (tcpClient.Connected && watching && !collectionBehavior.complete) {
									try {
										if (networkStream.DataAvailable) {
											Profile.debug("data available");
											byte[] bytes = new byte[128];

											// Reads up to 128 bytes per poll. A read error is only
											// written to debug, and polling continues.
											int numBytesRead = networkStream.Read(bytes, 0, bytes.Length);
											switch (this.transType) {
												case Device.TransmissionType.Text:
													string buffer = Encoding.ASCII.GetString(bytes, 0, numBytesRead);
													Profile.debug("TcpDevice#WaitForData: received "+buffer);
													collectionBehavior.process(buffer);
													break;
												case Device.TransmissionType.Hex:
													// Only the bytes actually read are copied. For
													// example, 3 bytes read give 6 hex characters, with
													// no trailing zeros from the buffer.
													byte[] received = new byte[numBytesRead];
													Array.Copy(bytes, received, numBytesRead);
													collectionBehavior.process(ByteToHex(received));
													break;
											}
										}
									} catch (Exception e) {
										Profile.debug ("TcpDevice#WaitForData:  Exception in watchForData thread: "+ e.Message);
									}
									
									Thread.Sleep(100);
								}
								Profile.debug("Collection Complete");
							});

						watchForData.Name = "Watch For Data";
						watchForData.IsBackground = true;
						watchForData.Start ();
					} else {
					Profile.debug ("TCP Client is  NOT Connected");
					}
				} catch (Exception e) {
					Profile.log ("TcpDevice Exception: " + e.Message);
				}
			}
		}

		/// <summary>
		/// A callback for an asynchronous read, whose AsyncState must be a StreamPacket. It decodes
		/// the bytes read as UTF-8, hands the text to the collection behavior, and then calls
		/// WaitForData, which starts the polling thread if watching is still on.
		/// </summary>
		public void dataReceived (IAsyncResult asyn)
		{

			if (watching) {
				Profile.debug("TcpDevice#dataReceived: watching is true");
				try {
					StreamPacket dataPackage = (StreamPacket)asyn.AsyncState;
					int byteRead = dataPackage.networkStream.EndRead (asyn);
					// The string holds only the chars decoded.
					char[] chars = new char[byteRead + 1];
					Decoder d = Encoding.UTF8.GetDecoder ();
					int charCount = d.GetChars (dataPackage.dataBuffer, 0, byteRead, chars, 0);
					string s = new String (chars, 0, charCount);
					collectionBehavior.process (s);
					Profile.debug ("Collected: " + s.Length);
					WaitForData ();
				} catch (Exception e) {
					Profile.log ("Error - " + e.Message);
				}
			}
		}
		#endregion Methods
	}
}
