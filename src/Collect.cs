/*
 * Collect is a command that configures the shared Profile.device, sends an optional string or file
 * through it, and then finishes the collection file and any collection behavior. buildFromXmlNode
 * must run before process or setupCollectionBehavior, because it fills properties, chooses the
 * behavior and copies named attributes over the field defaults. process resets and configures the
 * device and attaches or clears the behavior. It then substitutes variables into the send data and
 * calls beginTransmission. Afterwards it appends afterCollection text to any open collection file,
 * closes that file, runs the behavior's completion hooks and resets the device again.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace WelveLio
{
    public class Collect : Command
    {

        /// <summary>
        /// Every attribute of the XML element, keyed by attribute name; null until buildFromXmlNode
        /// fills it, so setupCollectionBehavior cannot run before that.
        /// </summary>
        protected Dictionary<string, string> properties;

        protected string sendString = string.Empty;
        protected string sendFile = string.Empty;
        protected string sendChars = string.Empty;
        protected string sendLines = string.Empty;
        protected string start = string.Empty;
        protected string file = string.Empty;
        protected string var = string.Empty;
        /// <summary>
        /// Passed to the device on every process unless the type attribute sets it to an empty
        /// string, in which case setType is skipped.
        /// </summary>
        protected string type = "Text";
        protected string trigger = string.Empty;
        protected string terminator = string.Empty;
        protected string onFound = string.Empty;
        protected string onNotFound = string.Empty;
        protected string onFoundArgs = string.Empty;
        protected string onNotFoundArgs = string.Empty;
        protected string afterCollection = string.Empty;
        /// <summary>
        /// Kept as text so variables can be substituted at process time; prepareInt turns "0", or
        /// any text that does not parse as a number, into 0.
        /// </summary>
        protected string timeout = "0";
        protected string milliseconds = "0";
        protected string bytes = "0";

        protected bool keepTrigger = false;
        protected bool keepTerminator = false;
        /// <summary>
        /// True by default, so the device is flushed before each transmission unless the element
        /// says flush="false".
        /// </summary>
        protected bool flush = true;

        /// <summary>
        /// Set only by setupCollectionBehavior when a behavior attribute exists; process uses it to
        /// decide whether to attach the behavior and run its completion hooks.
        /// </summary>
        protected bool hasBehavior = false;

        public CollectionBehavior collectionBehavior;

        public override bool validateAttributes
        {
            get { return false; }
        }
        public override string[] attributes
        {
            get { return new string[] {}; }
        }

        public Collect()
            : base()
        {
        }

        /// <summary>
        /// Resets the device's collection settings first, so timeout and type left by an earlier
        /// command do not carry over into this one.
        /// </summary>
        private void configureDevice()
        {
            Profile.device.resetCollectionSettings();
            Profile.device.timeout = Profile.prepareInt(timeout);
            if (type != string.Empty) Profile.device.setType(type);
            // A failed flush is only reported through debug output and does not stop the
            // transmission.
            try
            {
                if (flush) Profile.device.flush();
            }
            catch (System.Exception e)
            {
                Profile.debug("Collect#configureDevice: " + e.Message);
            }
        }


        /// <summary>
        /// Any behavior attribute produces a behavior: "tt" and "triggerterminator" are synonyms,
        /// and an unrecognised value also falls back to TriggerTerminator. Without the attribute
        /// nothing is created and hasBehavior stays false.
        /// </summary>
        public void setupCollectionBehavior()
        {
            if (properties.ContainsKey("behavior"))
            {
                switch (properties["behavior"])
                {
                    case "tt":
                    case "triggerterminator":
                        this.collectionBehavior = new TriggerTerminator();
                        break;
                    case "chars":
                        this.collectionBehavior = new Chars();
                        break;
                    case "numberofbytes":
                        this.collectionBehavior = new NumberOfBytes();
                        break;
                    default:
                        this.collectionBehavior = new TriggerTerminator();
                        break;
                }
                // The behavior receives the whole attribute set, so it reads its own settings from
                // the same element.
                this.collectionBehavior.setProperties(properties);
                this.hasBehavior = true;
            }
        }

        /// <summary>
        /// Returns true when beginTransmission succeeds; otherwise it logs the failure and returns
        /// whatever failure() gives.
        /// </summary>
        public override bool process()
        {
            this.configureDevice();

            if (hasBehavior)
            {
                this.collectionBehavior.configure(Profile.device);
                Profile.device.setBehavior(this.collectionBehavior);
                Profile.debug(this.collectionBehavior.get("file"));
            }
            else
            {
                // The device is shared across commands, so clearing its behavior keeps one
                // attached by an earlier Collect from being used here.
                Profile.device.collectionBehavior = null;
            }

            // send string parsing
            string s = sendString;
            // An empty send string is left empty. Otherwise variables are substituted before
            // logging, and {n} codes are converted only afterwards, so the log shows "AT{13}"
            // while the device receives "AT" plus character 13.
            if (s != string.Empty)
            {
                s = Profile.subVars(s);
                Profile.log("Collect: Sending command: " + s);
                s = Profile.convertAsciiChars(s);
            }


            // Stays empty when no sendfile is given. Otherwise the file, start, chars and lines
            // values are each variable-substituted before being passed to beginTransmission.
            Dictionary<string, string> fileProps = new Dictionary<string, string>();
            if (sendFile != string.Empty)
            {
                fileProps["file"] = Profile.subVars(sendFile);
                fileProps["start"] = Profile.subVars(start);
                fileProps["chars"] = Profile.subVars(sendChars);
                fileProps["lines"] = Profile.subVars(sendLines);
            }
            // begin transmission
            bool fail = !Profile.device.beginTransmission(s, fileProps);
            // Runs only when a collection file is open. afterCollection text is appended only
            // after a successful transmission, but the file is closed either way, leaving
            // Profile.collectionFile null.
            if (Profile.collectionFile != null)
            {
                if (!fail)
                {
                    if (afterCollection != "")
                    {
                        Profile.log("Collect: Writing AfterCollection String: " + Profile.subVars(afterCollection));
                        // Written through prepare, so both variables and {n} codes are expanded,
                        // whereas the log line above shows only the variable substitution.
                        Profile.collectionFile.Write(Profile.prepare(afterCollection));
                    }
                }
                if (hasBehavior)
                {
                    Profile.debug("Closing Collection File" + this.collectionBehavior.get("file"));
                }

                Profile.closeCollectionFile();
            }

            // The hooks are called on the device's behavior rather than this.collectionBehavior.
            // afterCompletion always runs, and onSuccess runs only when the behavior reports
            // complete.
            if (hasBehavior)
            {
                Profile.device.collectionBehavior.afterCompletion();
                if (Profile.device.collectionBehavior.complete)
                {
                    Profile.device.collectionBehavior.onSuccess();
                }
            }

            // Reset again so the next command starts from clean collection settings, whether this
            // transmission failed or not.
            Profile.device.resetCollectionSettings();
            if (fail)
            {
                Profile.log("Collect: Data Transmission Failed");
                return this.failure();
            }
            return true;
        }

        /// <summary>
        /// Attributes are copied into properties before anything else, because
        /// setupCollectionBehavior reads them. Named attributes then overwrite the field defaults,
        /// and absent ones keep them. keeptrigger, keepterminator and flush go through bool.Parse,
        /// so values other than true/false (any case) throw FormatException.
        /// </summary>
        public override void buildFromXmlNode(XmlNode XmlNode)
        {
			
            this.properties = new Dictionary<string, string>();
            foreach (XmlAttribute att in XmlNode.Attributes)
            {
                this.properties[att.Name] = att.Value;
            }

			this.setupCollectionBehavior();

            if (XmlNode.Attributes.GetNamedItem("type") != null) type = XmlNode.Attributes.GetNamedItem("type").Value;
            if (XmlNode.Attributes.GetNamedItem("ms") != null) milliseconds = XmlNode.Attributes.GetNamedItem("ms").Value;
            if (XmlNode.Attributes.GetNamedItem("timeout") != null) timeout = XmlNode.Attributes.GetNamedItem("timeout").Value;
            if (XmlNode.Attributes.GetNamedItem("terminator") != null) terminator = XmlNode.Attributes.GetNamedItem("terminator").Value;
            if (XmlNode.Attributes.GetNamedItem("trigger") != null) trigger = XmlNode.Attributes.GetNamedItem("trigger").Value;
            if (XmlNode.Attributes.GetNamedItem("file") != null) file = XmlNode.Attributes.GetNamedItem("file").Value;
            if (XmlNode.Attributes.GetNamedItem("onfound") != null) onFound = XmlNode.Attributes.GetNamedItem("onfound").Value;
            if (XmlNode.Attributes.GetNamedItem("onnotfound") != null) onNotFound = XmlNode.Attributes.GetNamedItem("onnotfound").Value;
            if (XmlNode.Attributes.GetNamedItem("onfoundargs") != null) onFoundArgs = XmlNode.Attributes.GetNamedItem("onfoundargs").Value;
            if (XmlNode.Attributes.GetNamedItem("onnotfoundargs") != null) onNotFoundArgs = XmlNode.Attributes.GetNamedItem("onnotfoundargs").Value;
            if (XmlNode.Attributes.GetNamedItem("aftercollection") != null) afterCollection = XmlNode.Attributes.GetNamedItem("aftercollection").Value;
            if (XmlNode.Attributes.GetNamedItem("keeptrigger") != null) keepTrigger = bool.Parse(XmlNode.Attributes.GetNamedItem("keeptrigger").Value);
            if (XmlNode.Attributes.GetNamedItem("keepterminator") != null) keepTerminator = bool.Parse(XmlNode.Attributes.GetNamedItem("keepterminator").Value);
            if (XmlNode.Attributes.GetNamedItem("var") != null) var = XmlNode.Attributes.GetNamedItem("var").Value;
            if (XmlNode.Attributes.GetNamedItem("bytes") != null) bytes = XmlNode.Attributes.GetNamedItem("bytes").Value;
            if (XmlNode.Attributes.GetNamedItem("flush") != null) flush = bool.Parse(XmlNode.Attributes.GetNamedItem("flush").Value);
            // "string" holds the text to send; "sendfile" together with start, sendchars and
            // sendlines describes a file to send, and these are substituted later in process.
            if (XmlNode.Attributes.GetNamedItem("string") != null) this.sendString = XmlNode.Attributes.GetNamedItem("string").Value;
            if (XmlNode.Attributes.GetNamedItem("sendfile") != null) this.sendFile = XmlNode.Attributes.GetNamedItem("sendfile").Value;
            if (XmlNode.Attributes.GetNamedItem("sendchars") != null) this.sendChars = XmlNode.Attributes.GetNamedItem("sendchars").Value;
            if (XmlNode.Attributes.GetNamedItem("sendlines") != null) this.sendLines = XmlNode.Attributes.GetNamedItem("sendlines").Value;
            if (XmlNode.Attributes.GetNamedItem("start") != null) start = XmlNode.Attributes.GetNamedItem("start").Value ;
        }
    }
}
