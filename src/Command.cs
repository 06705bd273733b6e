using System;
using System.Xml;

namespace WelveLio
{
    /// <summary>
    /// Base of every script command. CommandScript creates a command from its element name, calls
    /// beforeParse and buildFromXmlNode on the element, and process on each run.
    /// </summary>
    public abstract class Command
    {
        /// <summary>
        /// Copied into Profile.logging while the command runs; an optional logging attribute on
        /// any command sets it.
        /// </summary>
        public bool logging = Profile.logging;

        public abstract string[] attributes { get; }

        public virtual bool validateAttributes
        {
            get { return true; }
        }

        public abstract bool process();

        public abstract void buildFromXmlNode(XmlNode XmlNode);

        /// <summary>
        /// Reads the logging attribute and, with validateAttributes, refuses any attribute that the
        /// command does not list.
        /// </summary>
        public void beforeParse(XmlNode XmlNode)
        {
            if(XmlNode.Attributes.GetNamedItem("logging") != null)
                logging = bool.Parse(XmlNode.Attributes.GetNamedItem("logging").Value);

            if(!validateAttributes)
                return;
            foreach(XmlAttribute a in XmlNode.Attributes)
            {
                if(a.Name != "logging" && Array.IndexOf(attributes, a.Name) == -1)
                    throw new Exception("The command \"" + XmlNode.Name + "\" has no attribute named \"" + a.Name + "\".");
            }
        }

        /// <summary>
        /// The result of a failing command: false, unless <set onfail="continue"/> has been run.
        /// </summary>
        public bool failure()
        {
            if(Profile.getVariable("_onFail") == "continue")
            {
                Profile.log(GetType().Name + ": failure ignored, onfail is continue");
                return true;
            }
            return false;
        }
    }
}
