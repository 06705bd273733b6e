using System;
using System.Collections.Generic;
using System.Xml;


namespace WelveLio
{
    /// <summary>
    /// For greater conditions you can provide a list of cases and a set of 
    /// commands will be run for that case if it is true.
    /// 
    /// Usage:
    /// <command type="switch" var="variable name">
    ///     <case value="someValue">
    ///         -- Put commands for case someValue here --
    ///     </case>
    ///     <default>
    ///         -- Default commands go here --
    ///     </default>
    /// </command>
    /// 
    /// case required parameter "value" is the value options of the variable to test.
    /// default happens if no matches are found
    /// 
    /// </summary>
    /// 
    public class Switch : Command
    {
        /// <summary>
        /// Only "var" is listed; the case and default children are read from nested elements in
        /// buildFromXmlNode, not from attributes.
        /// </summary>
        public override string[] attributes
        {
            get
            {
                return new string[] { "var" };
            }
        }

        public string var = String.Empty;
        public string type = String.Empty;
        public Dictionary<string, CommandScript> cases;
        public CommandScript defaultCommandScript;

        public Switch()
        {
        }

        public override bool process()
        {
            bool result = true;
            try
            {
                // A missing variable throws here and lands in the catch, so the command fails
                // instead of falling through to default.
                string value = Profile.variables[var].Value;

                // Matching is exact and case-sensitive on the raw value; the value is trimmed only
                // for the log, so " a" does not match a case of "a".
                if (cases.ContainsKey(value))
                {
                    Profile.log("Switch: Running case for "+var+" = " + value.Trim());
                    result = cases[value].run();
                }
                else
                {
                    Profile.log("Switch: Running default case");
                    // With no default element, defaultCommandScript is null; an unmatched value
                    // then throws and is reported as an error rather than doing nothing.
                    result = defaultCommandScript.run();
                }
            }
            catch (Exception e)
            {
                Profile.log("Switch: ERROR - " + e.Message);
                result = false;
            }
            // A failing case script and a thrown exception both go through failure(), which
            // decides the final result.
            if (!result)
            {
                result = failure();
            }
            return result;
        }

        public override void buildFromXmlNode(XmlNode XmlNode)
        {
            var = XmlNode.Attributes.GetNamedItem("var").Value;
            cases = new Dictionary<string, CommandScript>();

            for (int i = 0; i < XmlNode.ChildNodes.Count; i++)
            {
                if (XmlNode.ChildNodes[i].Name == "case")
                {
                    CommandScript caseCommandScript = new CommandScript();
                    caseCommandScript.verbose = false;
                    caseCommandScript.buildFromXmlNode(XmlNode.ChildNodes[i]);
                    // A repeated case value overwrites the earlier one, so the last case with that
                    // value wins.
                    cases[XmlNode.ChildNodes[i].Attributes.GetNamedItem("value").Value] = caseCommandScript;
                }
                else if(XmlNode.ChildNodes[i].Name == "default")
                {
                    defaultCommandScript = new CommandScript();
                    defaultCommandScript.verbose = false;
                    defaultCommandScript.buildFromXmlNode(XmlNode.ChildNodes[i]);
                }
                else
                {
                    // Any child other than case or default, including whitespace or comment nodes
                    // if the document kept them, stops the build.
                    throw new Exception("The switch command does not accept a nested command named "+ XmlNode.ChildNodes[i].Name+".");
                }
            }
        }
    }
}
