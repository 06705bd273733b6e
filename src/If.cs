/*
 * Evaluates a condition string and runs one of two nested command scripts, both built from the
 * command's XML element. buildFromXmlNode must run before process: it splits a trailing else child
 * off into elseScript and builds commandScript from the remaining children. process resolves the
 * condition through Profile, tests it with Profile.compare, and sends a false script result or any
 * exception through failure().
 */
using System;
using NCalc;
using System.Xml;

namespace WelveLio
{
    /// <summary>
    /// If evaluates a conditional statement on variables and
    /// executes the following commands if the conditional is true.
    /// 
    /// Usage:
    /// <command type="if" condition="${iteration} < 10">
    /// </summary>
    public class If : Command
    {
        public override string[] attributes
        {
            get
            {
                return new string[] { "condition" };
            }
        }

        public string condition = String.Empty;
        public string type = String.Empty;

        public CommandScript commandScript;
        /// <summary>
        /// Stays null unless the element's last child is named else, so process checks it before
        /// falling back to a plain skip.
        /// </summary>
        public CommandScript elseScript;

        public If()
        {
        }

        public override bool process()
        {
            bool result = true;
            try
            {
                // The raw condition goes through Profile.prepare before Profile.compare sees it,
                // and the trimmed text is also what gets logged.
                string ifCond = Profile.prepare(condition).Trim();

                Profile.log("If: Checking condition " + ifCond);

                if (Profile.compare(ifCond))
                {
                    Profile.log("    Condition passed, executing commands.");
                    result = commandScript.run();
                }
                else if (elseScript != null)
                {
                    Profile.log("    Condition not me, executing else.");
                    result = elseScript.run();
                }
                else
                {
                    Profile.log("    Conditions not met, skipping commands.");
                    // A false condition with no else counts as success, so failure() is not
                    // reached.
                    result = true;
                }
            }
            catch (Exception e)
            {
                Profile.log("If: ERROR - " + e.Message);
                result = false;
            }
            // A false script result and a caught exception both arrive here, so failure() decides
            // the final outcome for either.
            if (!result)
            {
                result = failure();
            }
            return result;
        }

        public override void buildFromXmlNode(XmlNode XmlNode)
        {
            condition = XmlNode.Attributes.GetNamedItem("condition").Value;

            // check for the last node to be an else
            if (XmlNode.ChildNodes.Count > 0 && XmlNode.ChildNodes[XmlNode.ChildNodes.Count - 1].Name == "else")
            {
                elseScript = new CommandScript();
                elseScript.verbose = false;
                elseScript.buildFromXmlNode(XmlNode.ChildNodes[XmlNode.ChildNodes.Count - 1]);

                // remove the last node if it is an else
                XmlNode.RemoveChild(XmlNode.ChildNodes[XmlNode.ChildNodes.Count - 1]);
            }
            // By now any trailing else has been removed from XmlNode, so commandScript holds only
            // the commands for a true condition; the caller's node is changed by that removal.
            commandScript = new CommandScript();
            commandScript.verbose = false;
            commandScript.buildFromXmlNode(XmlNode);
        }
    }

}
