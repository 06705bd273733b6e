using System.Xml;

namespace WelveLio
{
    /// <summary>
    /// Variables are further described inside the variable class.  
    /// Variables hold values and types for the following types:
    ///     - double: floating point value, don't use for money
    ///     - int: integer 
    ///     - string
    ///     - text: same as string, but only text input is allowed
    ///     - number: Number input that can handle both double and int types
    ///     - money: a 2 decimal floating point value, good for currency
    /// 
    /// Variables also store their visibility, label, and whether or not they are editable.
    /// This data is used when creating inputs for that variable.
    /// </summary>
    public class Variable : PropertyManager
    {
        /// <summary>
        /// Every setting is stored as text, and the is... methods below parse it; a value other
        /// than true or false makes them throw.
        /// </summary>
        private string _visible="false";
        private string _editable="true";
        private string _final = "false";
        private string _label="";
        private string _type="string";
        private string _value="";

        public string Value
        {
            get 
            { 
                return get("value");
            }
            set 
            {
                set("value", value);
            }
        }

        /// <summary>
        /// Setting defaults first means every variable has all six properties even when its XML
        /// gives only some of them.
        /// </summary>
        public Variable()
        {
            set("value", _value);
            set("editable", _editable);
            set("final", _final);
            set("visible", _visible);
            set("label", _label);
            set("type", _type);
        }

        public bool isEditable()
        {
            return bool.Parse(get("editable"));
        }

        public bool isFinal()
        {
            return bool.Parse(get("final"));
        }

        public bool isVisible()
        {
            return bool.Parse(get("visible"));
        }

        public void buildFromXmlNode(System.Xml.XmlNode XmlNode)
        {
            // Any attribute is copied in under its own name, so an XML value overrides the default
            // and unknown names are kept too.
            foreach (System.Xml.XmlAttribute a in XmlNode.Attributes)
            {
                set(a.Name, a.Value);
            }
        }
    }
}
