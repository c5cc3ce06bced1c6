using System.Collections.Generic;
using System.Xml;

namespace MelbeMex.Sys.Config
{
    /// <summary>
    /// Key-values read from &lt;add key value/&gt; and &lt;remove key/&gt; children, as in
    /// appSettings.
    /// </summary>
    public class KeyedList : IConfigurable
    {
        private Dictionary<string, string> _values = new Dictionary<string, string>();

        /// <summary>
        /// The value for the key, or null when it is not set.
        /// </summary>
        public string this[string key]
        {
            get
            {
                string value = null;
                _values.TryGetValue(key, out value);
                return value;
            }
        }

        #region IConfigurable Members

        public void Configure(object context, Config config, string path, XmlNode configNode)
        {
            foreach (XmlNode node in configNode.ChildNodes)
            {
                if (node.Name == "add")
                {
                    _values[node.Attributes["key"].Value] = node.Attributes["value"].Value;
                }
                else if (node.Name == "remove")
                {
                    _values.Remove(node.Attributes["key"].Value);
                }
            }
        }

        #endregion
    }
}
