using System.Xml;

namespace WelveLio
{
    /// <summary>
    /// Leaves the innermost while loop; outside a loop it does nothing.
    /// </summary>
    public class Break : Command
    {
        public override string[] attributes
        {
            get { return new string[] {}; }
        }

        public override bool process()
        {
            if(Profile.currentScript != null)
                Profile.currentScript.Broke = true;
            return true;
        }

        public override void buildFromXmlNode(XmlNode XmlNode)
        {
        }
    }
}
