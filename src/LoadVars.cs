/*
 * Loads variables into Profile from one of three sources chosen by type: an XML file of var
 * elements, one numbered line of a text file, or a literal string. buildFromXmlNode fills the
 * settings from attributes, and process dispatches on type, treating an unknown type as xml. Text
 * lines and literal strings both end in parseString, which either splits on a delimiter or cuts
 * fixed-width fields, depending on whether chars is set. A false result is logged and passed
 * through failure().
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.IO;

namespace WelveLio
{
    /// <summary>
    /// LoadVars imports variables from an xml file, a line of a text file, or a text string
    /// 
    /// Usage:
    /// <command type="loadVars" file="myvars.xml"/>
    /// or
    /// <command type="loadVars" string="mystringvar1-delim_mystringvar2-delim"/>
    /// </summary>
    public class LoadVars : Command
    {
        public override string[] attributes
        {
            get
            {
                return new string[] { "file", "type", "string", "delimiter","vars","line", "chars", "multi" };
            }
        }

        public string file;
        public string type = "xml";
        /// <summary>
        /// Handed unchanged to Profile.parseStringIntoVars when the element has no delimiter
        /// attribute.
        /// </summary>
        public string delimiter="{9}";
        public string vars="";
        /// <summary>
        /// Kept as text so it can hold variable references; parseTextFile runs it through
        /// Profile.prepare before int.Parse.
        /// </summary>
        public string lineNumber = "1";
        /// <summary>
        /// Empty selects delimiter splitting; any other value must parse as an int and selects
        /// Profile.parseStringChars instead.
        /// </summary>
        public string chars = "";
        public bool multi;
        public string stringToParse = String.Empty;

        public LoadVars()
        {
        }

        public override bool process()
        {
            bool result;
            switch (type)
            {
                case "xml":
                    Profile.log("LoadVars: loading vars from " + file);
                    // File paths go through Profile.prepFile, while the string case below uses
                    // stringToParse exactly as read from the attribute.
                    result = parseXmlFile(Profile.prepFile(file));
                    break;
                case "text":
                    Profile.log("LoadVars: loading vars from " + file);
                    result = parseTextFile(Profile.prepFile(file));
                    break;
                case "string":
                    Profile.log("LoadVars: loading vars from " + stringToParse);
                    result = parseString(stringToParse);
                    break;
                default: //xml
                    Profile.log("LoadVars: loading vars from " + file);
                    result = parseXmlFile(Profile.prepFile(file));
                    break;
            }
            if (!result)
            {
                Profile.log("LoadVars: ERROR - Could not load variables");
                result = failure();
            }
            return result;
        }

        private bool parseXmlFile(string file)
        {
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreWhitespace = true;
                settings.IgnoreComments = true;
                XmlDocument xdoc;

                // The using block closes the reader once the document is loaded; comment and
                // whitespace nodes are skipped, so they never reach the DOM.
                using (XmlReader reader = XmlReader.Create(file, settings))
                {
                    xdoc = new XmlDocument();
                    xdoc.Load(reader);
                }

                // Matches var elements at any depth, not only direct children of the root.
                XmlNodeList vars = xdoc.GetElementsByTagName("var");

                for (int i = 0; i < vars.Count; i++)
                {
                    Variable v = new Variable();
                    v.buildFromXmlNode(vars[i]);
                    // Indexing by name replaces any existing variable with that name, so a later
                    // duplicate var wins; each one is pushed to varStream right after it is
                    // stored.
                    Profile.variables[v.get("name")] = v;
                    Profile.varStream.sendVariable(v.get("name"));
                }
                // Also returns true when the file holds no var elements.
                return true;
            }
            catch (Exception e)
            {
                Profile.log("LoadVars: ERROR - " + e.Message);
                return false;
            }
        }

        private bool parseString(string str)
        {
            if (chars == String.Empty)
            {
                return Profile.parseStringIntoVars(str, delimiter, vars, multi);
            }
            else
            {
                // int.Parse throws FormatException for a non-numeric chars value and parseString
                // does not catch it; on the text path the catch in parseTextFile turns that into
                // false.
                return Profile.parseStringChars(str, vars, int.Parse(chars));
            }       
        }

        private bool parseTextFile(string file)
        {
            try
            {
                // Line numbers start at 1; the loop reads that many lines and keeps the last one.
                // The number is read before the file is opened, so a bad one leaves no file open.
                int number = int.Parse(Profile.prepare(lineNumber));
                StreamReader sr = new StreamReader(file);
                string line = "";
                int count = 0;
                // Example: with lineNumber "3" and a five-line file the loop stops at count 3
                // holding the third line; with a two-line file ReadLine returns null and count
                // stays 2.
                while (count < number && (line = sr.ReadLine()) != null)
                {
                    count++;
                }
                sr.Close();
                // A line number of 0 reads nothing and passes this check, so an empty string is
                // parsed; a negative number leaves count 0 and fails here.
                if (count != number)
                {
                    Profile.log("LoadVars: ERROR - Not enough lines in text file.  Looking for line " + lineNumber + " but only found " + count);
                    return false;
                }

                return parseString(line);
            }
            catch (Exception e)
            {
                Profile.log("LoadVars: ERROR - " + e.Message);
                return false;
            }
        }


        public override void buildFromXmlNode(XmlNode XmlNode)
        {

            if (XmlNode.Attributes.GetNamedItem("file") != null)
            {
                file = XmlNode.Attributes.GetNamedItem("file").Value;
            }

            if (XmlNode.Attributes.GetNamedItem("type") != null)
            {
                type = XmlNode.Attributes.GetNamedItem("type").Value;
            }

            if (XmlNode.Attributes.GetNamedItem("string") != null)
            {
                stringToParse = XmlNode.Attributes.GetNamedItem("string").Value;
                // A string attribute forces type to string, overriding any type attribute whatever
                // their order in the element.
                type = "string";
            }

            if (XmlNode.Attributes.GetNamedItem("delimiter") != null)
            {
                delimiter = XmlNode.Attributes.GetNamedItem("delimiter").Value;
            }

            if (XmlNode.Attributes.GetNamedItem("vars") != null)
            {
                vars = XmlNode.Attributes.GetNamedItem("vars").Value;
            }

            if (XmlNode.Attributes.GetNamedItem("line") != null)
            {
                lineNumber = XmlNode.Attributes.GetNamedItem("line").Value;
            }

            if (XmlNode.Attributes.GetNamedItem("chars") != null)
            {
                chars = XmlNode.Attributes.GetNamedItem("chars").Value;
            }

            if (XmlNode.Attributes.GetNamedItem("multi") != null)
            {
                // bool.Parse accepts only true or false, in any case, and throws on other text
                // while the command is being built.
                multi = bool.Parse(XmlNode.Attributes.GetNamedItem("multi").Value);
            }
        }
    }
}
