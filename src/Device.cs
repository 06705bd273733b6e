/*
 * The transmission works through beginTransmission in a fixed order: it reads the optional file
 * slice, opens the connection if it is down, and starts the collection behavior and the connection
 * watch before anything is sent. It then sends the string, then the file text, and waits for the
 * behavior on a background thread, bounded by timeout. Subclasses supply the transport through the
 * abstract members. timeout, transType and collectionBehavior hold per-transmission settings, and
 * resetCollectionSettings puts them back to their initial values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;

namespace WelveLio
{
    /// <summary>
    /// A connection that collect and send talk to. One transmission sends a string and a file's
    /// text, and lets the collection behavior gather the reply.
    /// </summary>
    public abstract class Device
    {
        public enum TransmissionType { Text, Hex }

        public string name = "";
        /// <summary>
        /// Milliseconds a transmission waits for its behavior; 0 waits without limit.
        /// </summary>
        public int timeout = 0;
        public TransmissionType transType = TransmissionType.Text;
        public CollectionBehavior collectionBehavior = null;

        public abstract bool buildFromXmlNode(XmlNode XmlNode);
        public abstract void openConnection();
        public abstract void closeConnection();
        public abstract bool isConnected();
        public abstract void sendMessage(string msg);
        public abstract void startWatchingConnection();
        public abstract void stopWatchingConnection();
        public abstract void flush();

        public void setType(string type)
        {
            // Case is ignored, so "hex" and "HEX" both select Hex; every other value, including an
            // empty one, falls back to Text.
            transType = type.ToLower() == "hex" ? TransmissionType.Hex : TransmissionType.Text;
        }

        public void setBehavior(CollectionBehavior behavior)
        {
            collectionBehavior = behavior;
        }

        public void resetCollectionSettings()
        {
            timeout = 0;
            transType = TransmissionType.Text;
            collectionBehavior = null;
        }

        public byte[] HexToByte(string msg)
        {
            return ByteParser.hexToBytes(msg);
        }

        public string ByteToHex(byte[] bytes)
        {
            return ByteParser.byteToHex(bytes);
        }

        /// <summary>
        /// Returns false when the device cannot be connected, the file cannot be read, or the
        /// behavior has not completed within timeout.
        /// </summary>
        public bool beginTransmission(string msg, Dictionary<string, string> fileProps)
        {
            // An empty text counts as nothing to send, so an empty file adds nothing below.
            string fileText = "";
            // Only "file" is checked here, but readFile also indexes "start", "lines" and "chars".
            // A missing key throws inside the try, and the transmission returns false.
            if(fileProps.ContainsKey("file"))
            {
                try
                {
                    fileText = readFile(fileProps);
                }
                catch(Exception e)
                {
                    Profile.log("Device: ERROR - " + e.Message);
                    return false;
                }
            }

            if(!isConnected())
                openConnection();
            // This second check catches an openConnection that returned without connecting.
            if(!isConnected())
                return false;

            // The behavior and the watch start before sending, so a reply that comes back at once
            // is still gathered.
            if(collectionBehavior != null)
            {
                collectionBehavior.start();
                startWatchingConnection();
            }
            if(msg != "")
                sendMessage(msg);
            if(fileText != "")
                sendMessage(fileText);
            if(collectionBehavior == null)
                return true;

            // Waiting on its own thread lets Join put a limit on the wait; a timeout of 0 or less
            // waits without end.
            Thread wait = new Thread(collectionBehavior.waitForCompletion);
            wait.IsBackground = true;
            wait.Start();
            bool completed = wait.Join(timeout > 0 ? timeout : Timeout.Infinite);
            // Cleanup runs whether or not the wait finished; after a timeout the wait thread may
            // still be running, but as a background thread it does not keep the process alive.
            collectionBehavior.destroy();
            stopWatchingConnection();
            if(!completed)
                Profile.log("Device: timed out after " + timeout + " ms");
            return completed;
        }

        /// <summary>
        /// The file's text from line start (1-based), at most lines lines and chars characters.
        /// </summary>
        private string readFile(Dictionary<string, string> fileProps)
        {
            string text = File.ReadAllText(Profile.prepFile(fileProps["file"]));
            int start = Profile.prepareInt(fileProps["start"]);
            int lines = Profile.prepareInt(fileProps["lines"]);
            int chars = Profile.prepareInt(fileProps["chars"]);
            if(start > 1)
                text = text.Substring(lineOffset(text, start - 1));
            if(lines > 0)
                text = text.Substring(0, lineOffset(text, lines));
            // A chars value of 0, or one at or beyond the text's length, leaves the text whole.
            if(chars > 0 && chars < text.Length)
                text = text.Substring(0, chars);
            return text;
        }

        private static int lineOffset(string text, int lines)
        {
            int offset = 0;
            for(int i = 0; i < lines && offset < text.Length; i++)
            {
                int newline = text.IndexOf('\n', offset);
                offset = newline < 0 ? text.Length : newline + 1;
            }
            return offset;
        }
    }
}
