using System;
using System.Xml;
using MelbeMex.Sys.IO;

namespace MelbeMex.Sys.TaxiConfig
{
    /// <summary>
    /// The site's TaxiConfig file, TaxiConfig.xml beside the application:
    /// &lt;TaxiConfig&gt;&lt;DSN Name="System"&gt;connection string&lt;/DSN&gt;&lt;/TaxiConfig&gt;
    /// </summary>
    public class Config
    {
        private const string FileName = "TaxiConfig.xml";

        private XmlDocument _document;

        public Config()
        {
            _document = new XmlDocument();
            _document.XmlResolver = null;
            _document.Load(SatelliteFile.ResolveFileName(FileName));
        }

        /// <summary>
        /// The connection string of the named DSN, or null when there is none.
        /// </summary>
        public String DSN(String name)
        {
            foreach (XmlNode node in _document.DocumentElement.SelectNodes("DSN"))
            {
                if (XmlHelper.GetAttribute(node, "Name", (string)null) == name)
                {
                    return node.InnerText;
                }
            }
            return null;
        }
    }
}
