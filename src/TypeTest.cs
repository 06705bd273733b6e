/*
 * Tests whether a variable's current text parses as an int or a double and stores the answer, as
 * the text of a bool, in a result variable.
 */
using System.Xml;

namespace WelveLio
{
    /// <summary>
    /// Checks the type of a variable and saves the results int a variable
    /// </summary>
    public class TypeTest : Command
    {
        public override string[] attributes
        {

            get
            {
                return new string[] { "var", "result", "type" };
            }

        }
        public string var = "";
        public string result = "";
        public string type = "";

        public TypeTest()
        {
        }

        public override bool process()
        {
            int i;
            double d;

            Profile.log("TypeTest: checking if " + var + "(" + Profile.getVariable(var) + ") is a " + type);

            // Only int and double are recognised and any other type name stores False; for
            // example, "3.5" gives False for int and True for double.
            switch (type)
            {
                case "int": Profile.setVariable(result, int.TryParse(Profile.getVariable(var), out i).ToString());
                    break;
                case "double": Profile.setVariable(result, double.TryParse(Profile.getVariable(var), out d).ToString());
                    break;
                default: Profile.setVariable(result,false.ToString());
                    break;
            }
            // Returns true whatever the outcome, so a failed parse never reaches failure().
            return true;
        }
        public override void buildFromXmlNode(XmlNode XmlNode)
        {
            // All three attributes are required; a missing one makes GetNamedItem return null and
            // building throws.
            var = XmlNode.Attributes.GetNamedItem("var").Value;
            result = XmlNode.Attributes.GetNamedItem("result").Value;
            type = XmlNode.Attributes.GetNamedItem("type").Value;
        }
    }
}
