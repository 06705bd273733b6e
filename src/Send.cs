/*
 * Send behaves exactly like Collect, built from the same attributes.
 */
using System.Xml;

namespace WelveLio
{
    public class Send : Collect
    {
        public Send() : base()
        {}

        public override void buildFromXmlNode(XmlNode XmlNode)
        {
			base.buildFromXmlNode(XmlNode);
		}
    }
}
