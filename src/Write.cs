/*
 * Appends a string to a file under the profile directory, with both the text and the file name
 * passed through Profile.prepare at run time so they can contain variable references.
 */
using System;
using System.Xml;
using System.IO;

namespace WelveLio
{
    /// <summary>
    /// Write concantenates a string onto a server-side file.
    /// 
    /// Usage:
    /// <command type="write" file="myfile.txt" string="${var1} and ${var2}\n"/>
    /// </summary>
    public class Write : Command
    {
        public override string[] attributes
        {
            get
            {
                return new string[] { "file", "string" };
            }
        }

        public string file;
        public string stringToWrite;

        public Write()
        {
        }

        public override bool process()
        {
            try
            {
                string str = Profile.prepare(stringToWrite);
                string fname = Profile.prepare(file);

                Profile.log("Write: writing "+str.Trim()+" to " + fname);
                // The path is a plain concatenation, so fname is joined to profileDirectory with
                // no separator added; createFile runs before the file is opened for appending.
                Profile.createFile(Profile.profileDirectory + fname);
                TextWriter tw = File.AppendText(Profile.profileDirectory + fname);
                // The prepared text is written as is, with no line break added; only the logged
                // copy is trimmed.
                tw.Write(str);
                tw.Close();
                return true;
            }
            catch (Exception e)
            {
                Profile.log("Write: ERROR - " + e.Message);
                return failure();
            }
        }

        public override void buildFromXmlNode(XmlNode XmlNode)
        {
            // Both attributes are required; a missing one makes GetNamedItem return null and
            // building throws.
            file = XmlNode.Attributes.GetNamedItem("file").Value;
            stringToWrite = XmlNode.Attributes.GetNamedItem("string").Value;
        }


    }
}
