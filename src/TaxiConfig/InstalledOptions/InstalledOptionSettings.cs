/*
 * Stores an option's settings as an XML document, made by wrapping a fragment in a root element,
 * and gives the fragment back as that root's inner XML.
 */
using System;
using System.Xml;

namespace MelbeMex.Sys.TaxiConfig.InstalledOptions
{
	public class InstalledOptionSettings
	{
		// Member variables
		private XmlDocument _document;

		public InstalledOptionSettings() : this(null)
		{}


		public InstalledOptionSettings(String settingFragment)
		{
			XmlFragment = settingFragment;
		}

		/// <summary>
		/// Provides default fragment applicable for the derived classes
		/// </summary>
		public virtual String GetDefaultFragment()
		{
			return "";
		}

		public XmlNode DocumentElement
		{
			get { return _document.DocumentElement; }
		}


		public String XmlFragment
		{
			get
			{
				return InstalledOptionsHandler.ExtractXmlFragment(_document);
			}
			set
			{
				// A null or empty fragment falls back to GetDefaultFragment, which derived classes
				// override; in this class it yields an empty root.
				if ((value != null) && (value != ""))
					_document = InstalledOptionsHandler.ParseXMLFragment(value);
				else
					_document = InstalledOptionsHandler.ParseXMLFragment(GetDefaultFragment());
			}
		}
	}
}
