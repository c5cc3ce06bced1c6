/*
 * Holds named strings and network endpoints in two separate dictionaries, filled either through
 * AddTag and AddNetworkEndPoint or from NetworkEndPoint and String child elements in Configure,
 * and looks them up by tag, returning null for unknown tags.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.IO.Network;

namespace MelbeMex.Sys.Services.TagExpansion
{
	public class StaticTagProvider : ProviderBaseClass, ITagExpansionProvider, IConfigurable
	{
		private Dictionary<string, NetworkEndPoint> _endPoints = new Dictionary<string, NetworkEndPoint>();
		private Dictionary<string, string> _strings = new Dictionary<string, string>();

		public StaticTagProvider()
			: base("StaticTagProvider", "Static Tags loaded form config file or programmatically")
		{
		}

		public void AddTag(string tag, string value)
		{
			// Dictionary.Add throws on a duplicate tag, including one already loaded by Configure.
			_strings.Add(tag, value);
		}

		public void AddNetworkEndPoint(string tag, NetworkEndPoint endPoint)
		{
			_endPoints.Add(tag, endPoint);
		}

		#region ITagExpansionProvider

		public string GetString(string tag)
		{
			string text = null;
			if (_strings.TryGetValue(tag, out text)) return text;
			return null;
		}

		public NetworkEndPoint GetNetworkEndPoint(string tag)
		{
			NetworkEndPoint endPoint = null;
			if (_endPoints.TryGetValue(tag, out endPoint)) return endPoint;
			return null;
		}

		#endregion

		#region Implement IConfigurable

		public void Configure(object context, Config.Config config, string path, XmlNode configNode)
		{
			if (configNode != null)
			{
				Loader.Loader.PopulatePropertiesFromNode(this, configNode);

				// Each element needs Name, IPAddress and Port attributes; a missing one leaves
				// GetNamedItem returning null and fails on .Value, and a non-numeric Port fails in
				// int.Parse.
				XmlNodeList nodeList = configNode.SelectNodes("NetworkEndPoint");
				foreach (XmlNode node in nodeList)
				{
					string name = node.Attributes.GetNamedItem("Name").Value;
					string address = node.Attributes.GetNamedItem("IPAddress").Value;
					int port = int.Parse(node.Attributes.GetNamedItem("Port").Value);
					_endPoints.Add(name, new NetworkEndPoint(address, port));
				}

				// Strings share no key space with endpoints, so one name may appear in both lists.
				nodeList = configNode.SelectNodes("String");
				foreach (XmlNode node in nodeList)
				{
					string name = node.Attributes.GetNamedItem("Name").Value;
					// InnerText undoes entity escapes, so "a &amp; b" gives "a & b".
					_strings.Add(name, node.InnerText);
				}
			}
		}

		#endregion

	}
}
