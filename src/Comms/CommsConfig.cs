/*
 * Holds a bind address, a target address and a port taken from the bindIP, targetIP and port
 * attributes of one configuration node, and exposes them as read-only properties. Both Configure
 * entry points end up in the loader overload.
 */
using MelbeMex.Sys.Loader;
using System;
using System.Xml;
using MelbeMex.Sys.Config;

namespace MelbeMex.Sys.Comms
{
    public class CommsConfig : ILoaderConfigurable, IConfigurable
    {
        private int _portNumber = 0;
        private string _bindIP = "";
        private string _targetIP = "";

        public CommsConfig()
        {

        }

        /// <summary>
        /// A null node keeps the defaults of two empty strings and port 0. A missing attribute
        /// makes GetNamedItem return null, so reading Value throws. A non-numeric port makes
        /// Convert.ToInt32 throw FormatException.
        /// </summary>
        public void Configure(Loader.Loader loader, object context, XmlNode configNode)
        {
            if (configNode != null)
            {
                _bindIP = configNode.Attributes.GetNamedItem("bindIP").Value;
                _targetIP = configNode.Attributes.GetNamedItem("targetIP").Value;               
                _portNumber = Convert.ToInt32(configNode.Attributes.GetNamedItem("port").Value);   
            }
        }

        public string BindIP
        {
            get
            {
                return _bindIP;
            }
        }

        public string TargetIP
        {
            get
            {
                return _targetIP;
            }
        }

        public int PortNumber
        {
            get
            {
                return _portNumber;
            }
        }

        #region IConfigurable Members

        public void Configure(object context, Config.Config config, string path, XmlNode configNode)
        {
            // The loader argument is passed as null because the overload it calls reads only
            // configNode.
            this.Configure(null, context, configNode);
        }

        #endregion
    }


}
