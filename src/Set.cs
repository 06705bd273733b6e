/*
 * Sets one or more variables and optionally their types through Profile, or, when no name is
 * given, writes the reserved underscore-prefixed settings for console output, file logging,
 * on-fail handling and debug mode. Names, values and types arrive as comma-separated lists and are
 * paired by position. buildFromXmlNode clears setValue and turns it back on only for a value or
 * values attribute, so an element carrying only a type changes the type and leaves the value
 * alone. The first rejected name, value or type stops the loop through failure(), keeping the
 * assignments made before it.
 */
using System;
using System.Xml;
using NCalc;

namespace WelveLio
{
    /// <summary>
    /// Set creates variables based on input or given values.
    /// 
    /// Variables can be created by their input type.  This sets
    /// how data in the variable is interpreted.
    /// 
    /// Usage:
    /// <command type="set" var="testString1" value="Hello world"/>
    /// <command type="set" vars="first, second" values="1, 2"/>
    /// </summary>
    public class Set : Command
    {
        public override string[] attributes
        {
            get
            {
                return new string[] { "var", "vars", "consoleoutput" , "onfail", "logfile", "debug",
                                      "value", "values", "type", "types" };
            }
        }

        public string key = "";
        public string value = "";
        /// <summary>
        /// True after the two-argument constructor; buildFromXmlNode recomputes it from the value
        /// attributes.
        /// </summary>
        public bool setValue = true;
        public string logFile = "";
        public string consoleOutput = "";
        /// <summary>
        /// Filled from the onfail attribute and written to _onFail at run time.
        /// </summary>
        public string onFailGlobal = "";
        public string debug = "";
        public string type = "";

        public Set()
        {

        }

        public Set(string key, string value)
        {
            this.key= key;
            this.value = value;
            setValue = true;
        }

        public override bool process()
        {
            if (key != "")
            {
                string[] keylist, typelist, valuelist;

                // Only a comma in key triggers splitting; with a single name, commas in value or
                // type stay part of that one value.
                if (key.Contains(",")) {
                    keylist = key.Split(',');
                    typelist = type.Split(',');
                    valuelist = value.Split(',');
                }
                else {
                    keylist = new [] { key };
                    typelist = new [] { type };
                    valuelist = new [] { value };
                }

                // The lists may differ in length: with vars="a, b, c" and values="1, 2", c gets no
                // value, and missing types are skipped the same way.
                for (int i = 0; i < keylist.Length; i++)
                {
                    keylist[i] = keylist[i].Trim();
                    // Names starting with an underscore are the reserved settings written by the
                    // else branch, so this check runs before anything is written for the name; the
                    // log shows the whole key list.
                    if (keylist[i].StartsWith("_"))
                    {
                        Profile.log("Set ERROR: Cannot modify variables that start with _ (" + key + ")");
                        return failure();
                    }

                    // setValue is false when the element had no value or values attribute, so only
                    // the type is changed.
                    if(valuelist.Length > i && setValue) {
                        valuelist[i] = valuelist[i].Trim();
                        Profile.log("Set: " + keylist[i] + " = " + valuelist[i]);
                        if (!Profile.setVariable(keylist[i], valuelist[i]))
                        {
                            Profile.log("Set ERROR: Cannot modify the value of " + keylist[i]);
                            return failure();
                        }
                    }

                    // The empty check runs before Trim, so a blank entry such as the second one in
                    // types="int, " is trimmed to empty and still passed to setVariableType.
                    if (typelist.Length > i && typelist[i] != "")
                    {
                        typelist[i] = typelist[i].Trim();
                        Profile.log("Set: " + keylist[i] + ".type = " + typelist[i]);
                        if(!Profile.setVariableType(keylist[i], typelist[i]))
                        {
                            Profile.log("Set ERROR: Cannot modify the type of " + keylist[i]);
                            return failure();
                        }
                    }
                }
                return true;
            }
            else
            {
                // The four settings are independent here; any combination may be given, and each
                // one present is written to its reserved variable.
                if (consoleOutput != "")
                {
                    Profile.log("Set: setting console output to " + consoleOutput);
                    Profile.setVariable("_consoleOutput", consoleOutput);
                }

                if (logFile != "")
                {
                    Profile.log("Set: setting file logging to " + logFile);
                    Profile.setVariable("_logFile", logFile);
                }

                if (onFailGlobal != "")
                {
                    Profile.log("Set: setting on fail to " + onFailGlobal);
                    Profile.setVariable("_onFail", onFailGlobal);
                }

                if (debug != "")
                {
                    Profile.log("Set: setting debug mode to " + debug);
                    Profile.setVariable("_debug", debug);
                }
                
                return true;
            }
        }

        public override void buildFromXmlNode(XmlNode XmlNode)
        {
            // Reset first so the presence of a value attribute, not the field's default, decides
            // whether process writes values.
            setValue = false;
            if (XmlNode.Attributes.GetNamedItem("var") != null)
            {
                key = XmlNode.Attributes.GetNamedItem("var").Value;
            }

            if (XmlNode.Attributes.GetNamedItem("vars") != null)
            {
                // vars is read after var, so vars wins when both are present; the same order makes
                // values beat value and types beat type.
                key = XmlNode.Attributes.GetNamedItem("vars").Value;
            }

            if (XmlNode.Attributes.GetNamedItem("consoleoutput") != null)
            {
                consoleOutput = XmlNode.Attributes.GetNamedItem("consoleoutput").Value;
            }

            if (XmlNode.Attributes.GetNamedItem("onfail") != null)
            {
                onFailGlobal = XmlNode.Attributes.GetNamedItem("onfail").Value;
            }

            if (XmlNode.Attributes.GetNamedItem("logfile") != null)
            {
                logFile = XmlNode.Attributes.GetNamedItem("logfile").Value;
            }

            if (XmlNode.Attributes.GetNamedItem("debug") != null)
            {
                debug = XmlNode.Attributes.GetNamedItem("debug").Value;
            }

            if (XmlNode.Attributes.GetNamedItem("value") != null)
            {
                value = XmlNode.Attributes.GetNamedItem("value").Value;
                setValue = true;
            }

            if (XmlNode.Attributes.GetNamedItem("values") != null)
            {
                value = XmlNode.Attributes.GetNamedItem("values").Value;
                setValue = true;
            }

            if (XmlNode.Attributes.GetNamedItem("type") != null)
            {
                type = XmlNode.Attributes.GetNamedItem("type").Value;
            }

            if (XmlNode.Attributes.GetNamedItem("types") != null)
            {
                type = XmlNode.Attributes.GetNamedItem("types").Value;
            }
        }
    }
}
