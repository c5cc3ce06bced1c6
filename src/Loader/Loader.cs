using System;
using System.Globalization;
using System.Reflection;
using System.Xml;
using MelbeMex.Sys.Config;

namespace MelbeMex.Sys.Loader
{
    /// <summary>
    /// Makes objects named by a configuration node's type attribute and configures them from
    /// that node.
    /// </summary>
    public class Loader
    {
        /// <summary>
        /// Makes the type named by the section's type attribute. An ILoaderConfigurable is handed
        /// this loader, an IConfigurable the node, and anything else gets its properties filled.
        /// </summary>
        public object Create(object context, XmlNode section)
        {
            string typeName = section.Attributes["type"].Value;
            Type type = TypeHelper.GetType(typeName);
            if (type == null)
            {
                throw new TypeLoadException(string.Format("The Type '{0}' could not be loaded", typeName));
            }
            object result = Activator.CreateInstance(type);
            if (result is ILoaderConfigurable)
            {
                ((ILoaderConfigurable)result).Configure(this, context, section);
            }
            else if (result is IConfigurable)
            {
                ((IConfigurable)result).Configure(context, null, null, section);
            }
            else
            {
                PopulatePropertiesFromNode(result, section);
            }
            return result;
        }

        /// <summary>
        /// Sets public writable properties from the node's attributes and from child elements
        /// that hold only text; names with no such property are passed over.
        /// </summary>
        public static void PopulatePropertiesFromNode(object target, XmlNode node)
        {
            foreach (XmlAttribute attribute in node.Attributes)
            {
                SetProperty(target, attribute.Name, attribute.Value);
            }
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.SelectSingleNode("*") == null)
                {
                    SetProperty(target, child.Name, child.InnerText);
                }
            }
        }

        /// <summary>
        /// Sets the named public writable property, converting the text to its type; a name
        /// with no such property is passed over.
        /// </summary>
        internal static void SetProperty(object target, string name, string value)
        {
            PropertyInfo property = target.GetType().GetProperty(name,
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null || !property.CanWrite)
            {
                return;
            }
            Type type = property.PropertyType;
            object converted = type.IsEnum
                ? Enum.Parse(type, value, true)
                : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            property.SetValue(target, converted, null);
        }
    }
}
