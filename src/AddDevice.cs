using System.Xml;

namespace WelveLio
{
    /// <summary>
    /// The device element: registers a TCP device under its name and makes it the current device.
    /// </summary>
    public class AddDevice : Command
    {
        public TcpDevice device = new TcpDevice();

        public override string[] attributes
        {
            get { return new string[] { "name", "ip", "dns", "port" }; }
        }

        public override bool process()
        {
            Profile.deviceHash[device.name] = device;
            Profile.device = device;
            Profile.log("Device: added " + device.name);
            return true;
        }

        public override void buildFromXmlNode(XmlNode XmlNode)
        {
            device.buildFromXmlNode(XmlNode);
        }
    }
}
