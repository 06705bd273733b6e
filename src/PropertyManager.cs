using System.Collections.Generic;

namespace WelveLio
{
    /// <summary>
    /// A set of named text properties.
    /// </summary>
    public class PropertyManager
    {
        private Dictionary<string, string> properties = new Dictionary<string, string>();

        /// <summary>
        /// Returns null for a property that was never set.
        /// </summary>
        public string get(string name)
        {
            string value;
            properties.TryGetValue(name, out value);
            return value;
        }

        public void set(string name, string value)
        {
            properties[name] = value;
        }

        public Dictionary<string, string> getProperties()
        {
            return properties;
        }
    }
}
