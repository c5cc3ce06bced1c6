using System;
using System.Xml;
using System.Text;

namespace MelbeMex.Sys.TaxiConfig.InstalledOptions
{
	public class InstalledOptionsHandler
	{
		public InstalledOptionsHandler()
		{
		}

		/// <summary>
		/// Wraps the fragment in a Fragment root so text with several top-level elements, or none,
		/// still parses. Malformed text throws XmlException.
		/// </summary>
		public static XmlDocument ParseXMLFragment(String fragment)
		{
			StringBuilder xml = new StringBuilder();
			xml.Append("<?xml version='1.0'?><Fragment>");
			xml.Append(fragment);
			xml.Append("</Fragment>");

			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.XmlResolver = null;
			xmlDocument.LoadXml(xml.ToString());

			return xmlDocument;
		}


		/// <summary>
		/// Gives back the inner markup of the root, undoing ParseXMLFragment.
		/// </summary>
		public static String ExtractXmlFragment(XmlDocument document)
		{
			return document.DocumentElement.InnerXml;
		}


		/// <summary>
		/// The default applies only when the attribute is missing.
		/// </summary>
		public static string GetAttributeFromNode(XmlNode node, string attributeName, string defaultValue)
		{
			XmlNode attributeNode = node.Attributes.GetNamedItem(attributeName);

			if (attributeNode != null && attributeNode.Value != null)
				return attributeNode.Value;

			return defaultValue;
		}


		/// <summary>
		/// Creates the attribute when missing and overwrites it otherwise.
		/// </summary>
		public static void SetAttributeForNode(XmlNode node, string attributeName, string value)
		{
			XmlNode attributeNode = node.Attributes.GetNamedItem(attributeName);
			if (attributeNode == null)
			{
				attributeNode = node.OwnerDocument.CreateAttribute(attributeName);
				node.Attributes.SetNamedItem(attributeNode);
			}
			attributeNode.Value = value;
		}


		/// <summary>
		/// Given a path, a path being comprised of node names delimited by '/', return the specified node if any in the tree 
		/// relative to the specified parent node
		/// </summary>
		public static XmlNode GetNodeFromPath(XmlNode parentNode, string path)
		{
			string[] pathSegments = path.Split(new char[] { '/' });
			XmlNode node = null;

			for (int i = 0; i < pathSegments.Length; i ++)
			{
				node = parentNode.SelectSingleNode(pathSegments[i]);
				if (node == null)
				{
					// No suitable node found, so create the entry
					node = parentNode.OwnerDocument.CreateNode(XmlNodeType.Element, pathSegments[i], "");
					parentNode.AppendChild(node);
				}

				parentNode = node;
			}

			return node;
		}


		/// <summary>
		/// Given a parent node name and child node name, create a new node, append it to the
		/// parent and return it
		/// </summary>
		public static XmlNode AppendChildNode(XmlNode parentNode, String nodeName)
		{
			XmlNode childNode = parentNode.OwnerDocument.CreateNode(XmlNodeType.Element, nodeName, "");
			parentNode.AppendChild(childNode);
			return childNode;
		}
	}
}
