using System.Collections.Generic;

namespace WelveLio
{
    /// <summary>
    /// Decides what a device transmission collects from the data it receives, and when it is
    /// complete. The properties are the attributes of the collect or send element.
    /// </summary>
    public abstract class CollectionBehavior
    {
        protected Dictionary<string, string> properties = new Dictionary<string, string>();
        protected Device device;

        public bool complete = false;
        public string collectedData = "";
        public int sleepTime = 100;

        public abstract void configure(Device d);
        public abstract void start();
        public abstract void waitForCompletion();
        public abstract void destroy();
        public abstract void process(string msg);
        public abstract void afterCompletion();
        public abstract void onSuccess();

        public void setProperties(Dictionary<string, string> properties)
        {
            this.properties = properties;
        }

        /// <summary>
        /// Returns "" for a property that is not given.
        /// </summary>
        public string get(string key)
        {
            return properties.ContainsKey(key) ? properties[key] : "";
        }

        /// <summary>
        /// The value is stored as received, without variable or {n} substitution.
        /// </summary>
        public void set(string variable, object value)
        {
            Profile.varStream.setVariable(variable, value.ToString(), true);
        }

        protected void baseConfigure(Device d)
        {
            device = d;
            complete = false;
            collectedData = "";
            Profile.startCollectionFile(get("file"));
        }

        protected void log(string text)
        {
            Profile.logBuffer(text);
        }

        protected void saveMessage(string text)
        {
            collectedData = text;
            if(Profile.collectionFile != null)
                Profile.logCollection(text);
        }
    }
}
