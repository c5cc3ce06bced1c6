using System;
using System.Xml;

namespace MelbeMex.Sys
{
    /// <summary>
    /// Helper file for retriving from XML files.
    /// </summary>
    public class XmlHelper
    {
        /// <summary>
        /// Only static helpers, so no instances.
        /// </summary>
        private XmlHelper()
        {
        }

        /// <summary>
        /// Gets an Xml attribute as a string
        /// </summary>
        /// <param name="node">The node that containst the attribute</param>
        /// <param name="attributeName">The attribute name</param>
        /// <param name="defaultValue">The default value</param>
        /// <returns>The default value if the attribute does not exist, otherwise the Xml attribute value</returns>
        public static String GetAttribute(XmlNode node, String attributeName, String defaultValue)
        {
            // Attribute names match case-sensitively. A missing attribute returns the default,
            // including null.
            XmlAttribute attr = node.Attributes[attributeName];
            if (attr == null)
            {
                return (defaultValue);
            }
            return (attr.Value);
        }

        /// <summary>
        /// Gets an Xml attribute as a integer
        /// </summary>
        /// <param name="node">The node that containst the attribute</param>
        /// <param name="attributeName">The attribute name</param>
        /// <param name="defaultValue">The default value</param>
        /// <returns>The default value if the attribute does not exist or cannot be parsed, otherwise the Xml attribute value</returns>
        public static int GetAttribute(XmlNode node, String attributeName, int defaultValue)
        {
            XmlAttribute attr = node.Attributes[attributeName];
            if (attr == null)
            {
                return (defaultValue);
            }
            try
            {
                // Parsing uses the current culture. Any parse failure, including overflow, gives
                // the default.
                return (int.Parse(attr.Value));
            }
            catch (Exception)
            {
                return (defaultValue);
            }
        }

        /// <summary>
        /// Gets an Xml attribute as a boolean type
        /// </summary>
        /// <param name="node">The node that containst the attribute</param>
        /// <param name="attributeName">The attribute name</param>
        /// <param name="defaultValue">The default value</param>
        /// <returns>The default value if the attribute does not exist or cannot be parsed, otherwise the Xml attribute value</returns>
        public static bool GetAttribute(XmlNode node, String attributeName, bool defaultValue)
        {
            XmlAttribute attr = node.Attributes[attributeName];
            if (attr == null)
            {
                return (defaultValue);
            }
            try
            {
                // Accepts only "true" or "false", in any case and with surrounding whitespace. "1"
                // gives the default.
                return (bool.Parse(attr.Value));
            }
            catch (Exception)
            {
                return (defaultValue);
            }
        }

        /// <summary>
        /// Gets an Xml attribute as a decimal type
        /// </summary>
        /// <param name="node">The node that containst the attribute</param>
        /// <param name="attributeName">The attribute name</param>
        /// <param name="defaultValue">The default value</param>
        /// <returns>The default value if the attribute does not exist or cannot be parsed, otherwise the Xml attribute value</returns>
        public static decimal GetAttribute(XmlNode node, String attributeName, decimal defaultValue)
        {
            XmlAttribute attr = node.Attributes[attributeName];
            if (attr == null)
            {
                return (defaultValue);
            }
            try
            {
                // Culture-dependent parse, so a value like "1,5" may parse differently between
                // machines.
                return (decimal.Parse(attr.Value));
            }
            catch (Exception)
            {
                return (defaultValue);
            }
        }

        /// <summary>
        /// Gets an Xml attribute as a double type
        /// </summary>
        /// <param name="node">The node that containst the attribute</param>
        /// <param name="attributeName">The attribute name</param>
        /// <param name="defaultValue">The default value</param>
        /// <returns>The default value if the attribute does not exist or cannot be parsed, otherwise the Xml attribute value</returns>
        public static double GetAttribute(XmlNode node, String attributeName, double defaultValue)
        {
            XmlAttribute attr = node.Attributes[attributeName];
            if (attr == null)
            {
                return (defaultValue);
            }
            try
            {
                // Culture-dependent parse. Overflow or bad text gives the default.
                return (double.Parse(attr.Value));
            }
            catch (Exception)
            {
                return (defaultValue);
            }
        }
    }
}
