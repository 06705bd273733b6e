/*
 * Writes the profile's current variables to a file whose name may contain variable references,
 * resolved by Profile.prepare at run time. The write itself is done by Profile.saveVariableFile,
 * and any exception it throws is logged and passed through failure().
 */
using System;
using System.Xml;

namespace WelveLio
{
    /// <summary>
    /// SaveVars saves out the current set of variables to an xml file.
    /// 
    /// Usage:
    /// <command type="saveVars" file="filename.xml"/>
    /// </summary>
    public class SaveVars : Command
    {
        #region Attributes
        public override string[] attributes
        {
            get
            {
                return new string[] { "file" };
            }
        }
        #endregion

        public string file;

        public SaveVars()
        {
        }

        public override bool process()
        {
            string fname = Profile.prepare(file);
            Profile.log("SaveVars: saving vars to "+fname);
            try
            {
                Profile.saveVariableFile(fname);
                return true;
            }
            catch (Exception e)
            {
                Profile.log("SaveVars: ERROR - "+e.Message);
                return failure();
            }
        }

        public override void buildFromXmlNode(XmlNode XmlNode)
        {
            // The file attribute is required: GetNamedItem returns null for a missing one, and
            // reading Value then throws while building.
            file = XmlNode.Attributes.GetNamedItem("file").Value;
        }
    }
}
