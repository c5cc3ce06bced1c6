/*
 * Answers tag-expansion lookups about installed options: the first dot-separated segment of a tag
 * names an InstalledOptions value, and the second chooses between its installed flag ("Enabled")
 * and a walk through its XML settings ("Data"). GetNetworkEndPoint builds an endpoint from two
 * GetString lookups, so both methods share the same tag rules and errors.
 */
using System;
using System.Xml;

using MelbeMex.Sys;
using MelbeMex.Sys.Services;
using MelbeMex.Sys.Services.TagExpansion;

using log4net;

namespace MelbeMex.Sys.TaxiConfig.InstalledOptions
{
    #region TaxiInstalledOptionTagProvider

    public class TaxiInstalledOptionTagProvider : ProviderBaseClass, ITagExpansionProvider
    {

        public TaxiInstalledOptionTagProvider()
            : base("TaxiInstalledOptionTagProvider", "Provides Tag Expansion services for installed options settings")
        {
        }

        #region ITagExpansionProvider Members

        public string GetString(string tag)
        {
            String strRet = null;
            // Example: "Opt.Data.Server.Port" splits into four segments; a tag with fewer than two
            // segments is rejected.
            String[] tagArray = tag.Split('.');
            if (tagArray.Length < 2)
            {
                throw new ArgumentException(String.Format("Tag '{0}' not valid for provider '{1}'", tag, Name));
            }
            // Enum.IsDefined matches the name exactly as written, so the option segment is
            // case-sensitive and must be a declared member name.
            if (!Enum.IsDefined(typeof(InstalledOptions), tagArray[0]))
            {
                throw new ArgumentException(String.Format("Tag '{0}' not valid for provider '{1}'", tag, Name));
            }
            InstalledOptions opt = (InstalledOptions)Enum.Parse(typeof(InstalledOptions), tagArray[0]);

            InstalledOptionsDAO dao = new InstalledOptionsDAO();
            bool installed = dao.GetInstalled(opt);

            // A second segment other than "Enabled" or "Data" throws; "Enabled" returns the bool's
            // text form and ignores any further segments.
            if (tagArray[1].Equals("Enabled"))
            {
                strRet = installed.ToString();
            }
            else if (tagArray[1].Equals("Data"))
            {
                // When the option is not installed or has no settings, a Data tag returns null
                // rather than throwing.
                if (installed)
                {
                    InstalledOptionSettings settings = dao.GetSettings(opt);
                    if (settings != null)
                    {
                        XmlNode node = settings.DocumentElement;
                        for (int x = 2; x < tagArray.Length; x++)
                        {
                            String el = tagArray[x];
                            // Each remaining segment is tried first as an XPath child selection,
                            // then as an attribute of the current node; e.g. "Opt.Data.a.b"
                            // selects a under the document element, then an element or attribute b
                            // under that.
                            XmlNode child = node.SelectSingleNode(el);
                            if (child == null && node.Attributes != null)
                            {
                                child = node.Attributes.GetNamedItem(el);
                            }
                            if (child == null)
                            {
                                throw new ArgumentException(String.Format("Tag '{0}' not valid for provider '{1}'", tag, Name));
                            }
                            node = child;
                        }
                        // An attribute yields its value and an element its inner markup, so
                        // "Opt.Data" alone returns the document element's whole InnerXml.
                        if (node is XmlAttribute)
                        {
                            strRet = node.Value;
                        }
                        else
                        {
                            strRet = node.InnerXml;
                        }
                    }
                }
            }
            else
            {
                throw new ArgumentException(String.Format("Tag '{0}' not valid for provider '{1}'", tag, Name));
            }
            return (strRet);
        }

        public IO.Network.NetworkEndPoint GetNetworkEndPoint(string tag)
        {
            IO.Network.NetworkEndPoint networkEndpoint = null;

            // The suffixes are appended without a dot, so tag "Opt.Data.Host" reads
            // "Opt.Data.HostIP" and "Opt.Data.HostPort".
            String ipAddress = GetString(tag + "IP");
            String portString = GetString(tag + "Port");
            int port = 0;
            if (portString != null && int.TryParse(portString, out port))
            {
                networkEndpoint = new IO.Network.NetworkEndPoint(ipAddress, port);
            }

            // A missing or non-numeric port leaves the endpoint null and is reported as an invalid
            // tag.
            if (networkEndpoint == null)
            {
                throw new ArgumentException(String.Format("Tag '{0}' not valid for EndPoint for provider '{1}'", tag, Name));
            }

            return (networkEndpoint);
        }
        #endregion
    }
    #endregion
}
