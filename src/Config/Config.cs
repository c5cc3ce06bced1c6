using System;
using System.Xml;
using System.IO;
using MelbeMex.Sys.IO;
using System.Configuration;
using MelbeMex.Sys.Loader;
using MelbeMex.Sys.Config;

using System.Collections.Generic;
using System.Collections;
using log4net;

namespace MelbeMex.Sys.Config
{
    /// <summary>
    /// Reads sections from an XML configuration document. A static stack holds the current
    /// instance, so a caller can push another configuration and pop it to restore the previous one.
    /// </summary>
    public class Config
    {
        private static string _configFileName = null;
        private static Stack<Config> _instanceStack = new Stack<Config>();

        public static void Push(Config config)
        {
            _instanceStack.Push(config);
        }

        /// <summary>
        /// Returns null instead of throwing when the stack is empty.
        /// </summary>
        public static Config Pop()
        {
            if(_instanceStack.Count > 0)
            {
                return _instanceStack.Pop();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Lazily taken from the application domain's configuration file. Set it before the first
        /// default Config is built, because the stack keeps that instance.
        /// </summary>
        public static string ConfigFileName
        {
            get
            {
                //see MS 'Implementing Singleton in C#' for why this looks weierd
                if (_configFileName == null)
                {
                    lock (typeof(Config))
                    {
                        if (_configFileName == null)
                        {
                            _configFileName = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                        }
                    }
                }
                
                return _configFileName;
            }
            set
            {
                _configFileName = value;
            }
        }

        /// <summary>
        /// Returns the top of the stack, creating one from ConfigFileName if the stack is empty.
        /// After Pop empties the stack, the next read builds a fresh instance and reloads the file.
        /// </summary>
        public static Config ConfigurationManager
        {
            get
            {
                if (_instanceStack.Count == 0)
                {
                    lock (typeof(Config))
                    {
                        if (_instanceStack.Count == 0)
                        {
                            _instanceStack.Push(new Config());
                        }
                    }
                }

                return _instanceStack.Peek();
            }
        }

        /// <summary>
        /// Create a configuration manager based on the xml node provided.  Use this method if 
        /// your loading configuration from an embedded resource
        /// </summary>
        /// <param name="configuration"></param>
        public Config(XmlNode configuration)
        {
            _fileName = null;
            _document = null;
            _configurationNode = configuration;
        }

        /// <summary>
        /// Create a configuration manager based top the filename and path 
        /// specified by AppDomain.CurrentDomain.SetupInformation.ConfigurationFile.
        /// </summary>
        public Config()
            : this(ConfigFileName)
        {
        }

        /// <summary>
        /// Create a configuration manager based on the filename and path variable.
        /// </summary>
        /// <param name="fileName"></param>
        public Config(string fileName)
        {
            // An explicit name is loaded as given; only the fallback name is resolved through
            // SatelliteFile.
            if (fileName != null)
            {
                _fileName = fileName;
            }
            else if (ConfigFileName != null)
            {
                _fileName = SatelliteFile.ResolveFileName(ConfigFileName);
            }
            else
            {
                throw new ArgumentNullException("Config Filename not specified");
            }

            // Load throws if the file is missing or not well-formed XML, so a Config built from a
            // file always has a document.
            _document = new XmlDocument();
            _document.Load(_fileName);
            _configurationNode = _document.DocumentElement;
        }

        /// <summary>
        /// Every segment of the path must be a sectionGroup, and a missing group or configSections
        /// throws. For "a/b" this returns the names of the section elements directly inside
        /// sectionGroup a, then b.
        /// </summary>
        public string[] GetSectionNames(string path)
        {
            List<string> sections = new List<string>();
            
            XmlNode node = this.GetSectionDefinitionNode(path, true, true);
            XmlNodeList list = node.SelectNodes("section");

            foreach (XmlNode child in list)
            {
                // A section element without a name attribute causes a NullReferenceException here.
                sections.Add(child.Attributes.GetNamedItem("name").Value);
            }

            return sections.ToArray();
        }

        /// <summary>
        /// Get a statically configured section from a .Net config file
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public object GetSection(string path)
        {
            return GetSection(path, null);
        }

        /// <summary>
        /// Get instance of configuration file node, as defined by the path. Path details the xml path
        /// not the .Net configuration hierarchy.
        /// </summary>
        /// <param name="path">The path of the configuration node in the existing xml configuration file.</param>
        /// <returns></returns>
        internal XmlNode GetSectionConfigNode(string path)
        {
            return _configurationNode.SelectSingleNode(path);
        }

        /// <summary>
        /// Get a statically configured section from a .Net config file
        /// </summary>
        /// <param name="path">The path of the configuration node in the existing xml
        /// configuration file.</param>
        /// <param name="context">The context passed through to created objects.</param>
        /// <remarks>
        /// Uses reflection to instantiate a new object to create a new instance of the 
        /// System.Configuration.IConfigurationSectionHandler passed to the constructor. 
        /// A call to create is made to retrieve the requested configuration section object.
        /// </remarks>
        /// <returns>Instance of the required configuration object.</returns>
        public object GetSection(string path, object context)
        {
            //Get configuration type

            XmlNode sectionNode = this.GetSectionDefinitionNode(path, true, false);

            // Only the last segment names a section here. For "a/b" the definition is section b
            // inside sectionGroup a, and a missing step throws.
            XmlNode typeNode = sectionNode.Attributes.GetNamedItem("type");

            if (typeNode == null)
            {
                throw new Exception(string.Format("No type node available for path {0}", path));
            }

            // Type.GetType searches only the calling assembly and mscorlib unless the name is
            // assembly-qualified. Activator.CreateInstance then needs a public parameterless
            // constructor.
            string typeString = typeNode.Value;

            //use the type string to get the type
            Type type = Type.GetType(typeString);

            //if the type is not found throw exception
            if (type == null)
            {
                throw new Exception(string.Format("The Type '{0}' not available for path {1}", typeString, path));
            }

            //instatiate the configuration handler
            object result = Activator.CreateInstance(type);

            if (result == null)
            {
                throw new Exception(string.Format("The Type '{0}' could not be instantiated from path {1}", 
                    typeString, path));
            }

            // The same path is evaluated as XPath from the document root, so the data must sit
            // where the definition says. For "a/b" that is element b inside element a.
            XmlNode configNode = _configurationNode.SelectSingleNode(path);

            if (configNode == null)
            {
                throw new ArgumentNullException(string.Format(
                      "Node for path '{0}' could not be found in the configuration document", path));
            }

            // The interfaces are tested in this order. An IConfigurable is configured in place and
            // returned itself. A section handler is replaced by whatever Create returns. Any other
            // type gets its properties filled from the node.
            if (result is IConfigurable)
            {
                ((IConfigurable)result).Configure(context, this, path, configNode);
            }
            else if (result is IConfigurationSectionHandler)
            {
                result = ((IConfigurationSectionHandler)result).Create(this, context, configNode);
            }
            else
            {
                Loader.Loader.PopulatePropertiesFromNode(result, configNode);
            }
            
            return result;
        }


        /// <summary>
        /// Builds one XPath step. The name goes between single quotes without escaping, so a name
        /// containing a quote makes the expression invalid and SelectSingleNode throws.
        /// </summary>
        private XmlNode GetSectionDefinitionNode(XmlNode currentNode, string nodeName, bool group)
        {
            string path = "section[@name='{0}']";

            if (group)
            {
                path = "sectionGroup[@name='{0}']";
            }

            return currentNode.SelectSingleNode(String.Format(path, nodeName));
        }

        /// <summary>
        /// Walks configSections one segment at a time. With required false, a missing node gives
        /// null instead of an exception. With groupOnly false, the last segment is matched as a
        /// section and the earlier ones as groups.
        /// </summary>
        private XmlNode GetSectionDefinitionNode(string path, bool required, bool groupOnly)
        {
            string[] pathSegments = path.Split('/');

            XmlNode sectionDef = _configurationNode.SelectSingleNode("configSections");

            if (sectionDef == null)
            {
                if (required)
                {
                    throw new Exception(string.Format(
                     "Path not found - Path : {0}; Section : configSections;", path));
                }
                
            }

            if (sectionDef != null)
            {
                //iniitialise to 0 in case path array is empty
                for (int i = 0; i < pathSegments.Length; i++)
                {
                    sectionDef = GetSectionDefinitionNode(sectionDef, pathSegments[i],
                        groupOnly || (i != (pathSegments.Length - 1)));

                    if (sectionDef == null)
                    {
                        if (required)
                        {
                            throw new Exception(string.Format(
                                "Path not found - Path : {0}; Section : {1};", path, pathSegments[i]));
                        }

                        // Stops at the first missing segment, so null is returned.
                        break;
                    }
                }
            }

            return sectionDef;
        }

        /// <summary>
        /// The complete list of Key Values from the appSettings node in a configuration file
        /// </summary>
        public KeyedList AppSettings
        {
            get
            {
                // Built once on first read, and later reads return the same list. Without an
                // appSettings element the list is returned without being configured.
                if (_appSettings == null)
                {
                    lock (this)
                    {
                        if (_appSettings == null)
                        {
                            _appSettings = new KeyedList();  
                            string path = "appSettings";

                            XmlNode configNode = _configurationNode.SelectSingleNode(path);

                            if (configNode != null)
                            {
                                _appSettings.Configure(null, this, path, configNode);
                            }
                        }
                    }
                }

                return _appSettings;
            }
        }

        private string _fileName;
        private XmlDocument _document;
        private XmlNode _configurationNode;
        private KeyedList _appSettings;
    }
    
}

#region ConfigurationSection
namespace MelbeMex.Sys.Config
{
    /*
     * A ConfigurationSection is flagged as secure if its MD5 attribute validates successfully
     * Key-Value pairs may be removed by a <remove/>, or replaced by an <add/>
     * <filter> xml key-value pair, filters out config sections at runtime based upon the filter setting
     * <custom> xml node is kept for use by a factory
     */

    public class ConfigurationSection : IConfigSection
    {
        /// <summary>
        /// An empty configuration section returns from getConfigSection
        /// Allows for easier recursuve treatmet of configuration settings
        /// </summary>
        public static readonly ConfigurationSection EmptyConfigurationSection
                                = new ConfigurationSection(null, null);
        protected static ILog _log =
            LogManager.GetLogger(typeof(ConfigurationSection));
        protected string _key;
        protected XmlNode _customNode;
        protected bool _isSecure;
        /// <summary>
        /// Maps attribute names to required values. Sub-sections share the parent's table.
        /// </summary>
        protected System.Collections.Hashtable _filter;

        /// <summary>
        /// A default NameValueCollection compares keys case-insensitively, so "Port" and "port" are
        /// one entry.
        /// </summary>
        protected System.Collections.Specialized.NameValueCollection _singleValues
            = new System.Collections.Specialized.NameValueCollection();
        /// <summary>
        /// _sections gives keyed lookup and _orderedSections keeps first-appearance order. Both
        /// must be updated together.
        /// </summary>
        protected System.Collections.Hashtable _sections
            = new System.Collections.Hashtable();
        protected System.Collections.ArrayList _orderedSections
            = new System.Collections.ArrayList();

        public ConfigurationSection(string key)
        {
            _key = key;
            _filter = null;
        }
		
		public ConfigurationSection(string key,
			System.Collections.Hashtable filter)
		{
			_key = key;
			_filter = filter;
		}

        protected void SetFilter(string name, string value)
        {
            if (_filter == null)
            {
                _filter = new System.Collections.Hashtable();
            }
            _filter[name] = value;
        }

        /// <summary>
        /// Children are applied in document order, so a later add overrides an earlier one and a
        /// remove after an add clears it. Non-element nodes and unknown element names are skipped.
        /// </summary>
        protected void loadFromConfiguration(XmlElement configurationElm)
        {
            // Runs for every element loaded, including filter and nested section elements.
            // _isSecure is only ever set to true, so one validated element marks the whole
            // section.
            checkSecured(configurationElm);

            string name;
            string value;
            ConfigurationSection configSection;
            foreach (System.Xml.XmlNode oNode in configurationElm)
            {
                if (oNode.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (oNode.Name)
                    {
                        case "filter":
                            // A matching filter element is merged into this same section rather
                            // than creating a new one.
                            if (!MatchesFilter(oNode))
                                continue;
                            loadFromConfiguration((XmlElement)oNode);
                            break;
                        case "custom":
                            // Only the last custom element is kept.
                            _customNode = oNode;
                            break;
                        case "add":
                            // A missing key or value attribute throws a NullReferenceException.
                            name = oNode.Attributes["key"].Value;
                            value = oNode.Attributes["value"].Value;
                            _singleValues[name] = value;
                            if (_log.IsDebugEnabled)
                            {
                                _log.Debug("Configuration[" + name + "] = " + value);
                            }
                            break;
                        case "remove":
                            name = oNode.Attributes["key"].Value;
                            // Setting null keeps the key in the collection. Lookups then fall back
                            // to their defaults, and GetValue returns null.
                            _singleValues[name] = null;
                            if (_log.IsDebugEnabled)
                            {
                                _log.Debug("Configuration[" + name + "] = null");
                            }
                            break;
                        case "section":
                            name = oNode.Attributes["key"].Value;
                            // A repeated section key merges into the existing sub-section and
                            // keeps its first position in the ordered list.
                            configSection = (ConfigurationSection)_sections[name];
                            if (configSection == null)
                            {
                                // The sub-section gets this section's filter table, so the same
                                // environment and platform rules apply at every depth.
                                configSection = new ConfigurationSection(name,_filter);
                                _sections[name] = configSection;
                                _orderedSections.Add(configSection);
                            }
                            configSection.loadFromConfiguration(oNode as XmlElement);
                            if (_log.IsDebugEnabled)
                            {
                                _log.Debug("Configuration Section [" + name + "]");
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets _isSecure only when mtd_secure is exactly "MD5", an MD5 attribute is present, and
        /// IsUnchanged returns true for the element's InnerXml. InnerXml excludes the element's own
        /// attributes, so the MD5 value is not part of the checked text.
        /// </summary>
        private void checkSecured(XmlElement elm)
        {
            //<configuration mtd_secure="MD5">
            XmlAttribute secureAttr = elm.Attributes["mtd_secure"];
            if (secureAttr == null)
                return; //this configuration is not flagged as secure
            if (secureAttr.Value == "MD5")
            {
                string val = elm.InnerXml;
                XmlAttribute md5Attr = elm.Attributes["MD5"];
                if (md5Attr != null)
                {
                    string encr = md5Attr.Value;
                    if (encr != null)
                    {
                        if (MelbeMex.Sys.Encryption.MaliciousChangeProtection.IsUnchanged
                            (val, encr))
                            _isSecure = true;
                    }
                }
            }
        }

        public string GetFileName(string key, string defaultFileName)
        {
            return SatelliteFile.ResolveFileName(this[key, defaultFileName]);
        }

        public object CreateInstance(string key)
        {
            // Returns null when the key is absent. A type name that cannot be resolved throws, and
            // the type needs a public parameterless constructor.
            string typeName = this[key, (string)null];
            if (typeName == null)
                return null;
            Type type = TypeHelper.GetType(typeName);
            if (type == null)
                throw new System.NullReferenceException("CreateInstance() Could not load Type " + typeName);
            return System.Activator.CreateInstance(type);
        }

        public bool IsSecure
        {
            get
            {
                return _isSecure;
            }
        }

        /// <summary>
        /// Find a value in this Configuration Section, ignoring the case of the key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetValue(string key)
        {
            // A null key throws here.
            key = key.ToLower();

            foreach (string currKey in _singleValues.Keys)
            {
                if (currKey.ToLower() == key)
                {
                    return _singleValues[currKey];
                }
            }

            return null;
        }

        /// <summary>
        /// Set the string valued keyedValue to equal the value as defined in the Configuration 
        /// file. If the item is not set in the Configuration file the provided defaultValue is retruned.
        /// </summary>
        public string this[string key, string defaultValue]
        {
            get
            {
                string result = this._singleValues[key];
                if (result == null)
                    return defaultValue;
                return result;
            }
        }

        /// <summary>
        /// Set the int valued keyedValue to equal the value as defined in the Configuration 
        /// file. If the item is not set in the Configuration file the provided defaultValue is retruned.
        /// </summary>
        public int this[string key, int defaultValue]
        {
            get
            {
                // A missing or unparsable value yields the default: "abc" or "1.5" returns
                // defaultValue, "42" returns 42.
                string result = this._singleValues[key];
                if (result == null)
                    return defaultValue;
                try
                {
                    return int.Parse(result);
                }
                catch (Exception)
                {
                    return defaultValue;
                }
            }
        }

        /// <summary>
        /// Set the bool valued keyedValue to equal the value as defined in the Configuration 
        /// file. If the item is not set in the Configuration file the provided defaultValue is retruned.
        /// </summary>
        public bool this[string key, bool defaultValue]
        {
            get
            {
                // bool.Parse accepts only true or false in any case, so "1" or "yes" falls back to
                // defaultValue.
                string result = this._singleValues[key];
                if (result == null)
                    return defaultValue;
                try
                {
                    return bool.Parse(result);
                }
                catch (Exception)
                {
                    return defaultValue;
                }
            }
        }

        /// <summary>
        /// Get the string only key-values for this ConfigurationSection
        /// </summary>
        /// <returns>The read-only string values of this ConfigurationSection</returns>
        public System.Collections.Specialized.NameValueCollection GetStrings()
        {
            // This is the section's own collection, so changes made through it affect later
            // lookups.
            return this._singleValues;
        }

        /// <summary>
        /// get a sub-section from this configuration section
        /// </summary>
        /// <param name="section"></param>
        /// <param name="ignoreCase">If true, will ignore case when comparing the section name</param>
        /// <returns>Never Returns Null, Returns IConfigSection.Empty if the section is not found</returns>
        public IConfigSection GetConfigSection(string section, bool ignoreCase)
        {
            // The case-insensitive branch scans the Hashtable. If two keys differ only by case,
            // which one is returned depends on enumeration order.
            if (!ignoreCase)
                return GetConfigSection(section);

            section = section.ToLower();
            foreach(System.Collections.DictionaryEntry entry in _sections)
            {
                if(entry.Key.ToString().ToLower()==section)
                {
                    return (entry.Value as IConfigSection);
                }
            }
            
            // Misses return the shared empty section, so callers can chain lookups without null
            // checks.
            return EmptyConfigurationSection;
        }

        /// <summary>
        /// get a sub-section from this configuration section
        /// </summary>
        /// <param name="section"></param>
        /// <returns>Never Returns Null, Returns IConfigSection.Empty if the section is not found</returns>
        public IConfigSection GetConfigSection(string section)
        {
            if (_log.IsInfoEnabled)
            {
                _log.Info("Loading " + section);
            }
            // Hashtable lookup is case-sensitive, unlike lookup of the value keys.
            IConfigSection configSection = (IConfigSection)_sections[section];
            if (configSection == null)
            {
                if (_log.IsInfoEnabled)
                {
                    _log.Info("section " + section + " not found");
                }
                return EmptyConfigurationSection;
            }
            return configSection;
        }
        /// <summary>
        /// get all the sub-sections. the order in the returned array is important
        /// </summary>
        /// <returns></returns>
        public IConfigSection[] GetSections()
        {
            // the order in the returned array is the order in which the config xml was written.
            return (IConfigSection[])_orderedSections.ToArray(typeof(IConfigSection));
        }

        /// <summary>
        /// Unique id for this section
        /// </summary>
        public string Key
        {
            get { return _key; }
        }

        /// <summary>
        /// This Custom Node can be used by a factory to create object instances
        /// </summary>
        public XmlNode CustomNode
        {
            get { return _customNode; }
        }

        public System.Collections.Hashtable Filter
        {
            get { return _filter; }
        }

        /// <summary>
        /// An element is rejected only when it carries a filter attribute with a different value,
        /// compared case-insensitively. With environment=prod, environment="PROD" passes, "test" is
        /// rejected, and an element with no environment attribute passes.
        /// </summary>
        protected bool MatchesFilter(XmlNode configElm)
        {
            if (_filter != null)
            {
                foreach (System.Collections.DictionaryEntry entry in _filter)
                {
                    XmlAttribute att = configElm.Attributes[entry.Key.ToString()];
                    if (att != null)
                    {
                        if (String.Compare(att.Value, entry.Value.ToString(), true) != 0)
                        {
                            if (_log.IsDebugEnabled)
                            {
                                _log.Debug("MatchesFilter " 
                                    + att.Value + " != " + entry.Value.ToString());
                            }
                            return false;
                        }
                    }
                }
            }
            // if no filters, or noneof the filter attributes are there
            // return true
            return true;
        }
    }
}
#endregion
namespace MelbeMex.Sys.Config
{
    /// <summary>
    /// Root section loaded from configurations elements in a file or stream, applying environment
    /// and platform filters and following includes.
    /// </summary>
    public class ConfigurationSettings : ConfigurationSection
	{
        /// <summary>
        /// The first instance built becomes the singleton, and later instances never replace it.
        /// GetForType reads it, so GetForType throws a NullReferenceException before any instance
        /// exists.
        /// </summary>
        private static ConfigurationSettings _singleton;
        private bool _initialised;
        private int? _versionMajor = null;
        private int? _versionMinor = null;
        private string _configName;

        public int? VersionMajor
        {
            get
            {
                return _versionMajor;
            }
        }

        public int? VersionMinor
        {
            get
            {
                return _versionMinor;
            }
        }

        public string ConfigName
        {
            get
            {
                return _configName;
            }
            set
            {
                _configName = value;
            }
        }

        public static ConfigurationSettings Singleton
        {
            get
            {
                return _singleton;
            }
        }

        /// <summary>
        /// Filters are set before parsing, so they apply to every configuration, filter and include
        /// element, including those in included files. A null argument leaves that attribute
        /// unfiltered.
        /// </summary>
        public ConfigurationSettings(string fileName, string environment, string platform)
			: base("root")
		{
			if(environment!=null)
			{
				this.SetFilter("environment", environment);
			}
			if(platform!=null)
			{
				this.SetFilter("platform", platform);
			}
			this.SharedConstruction(fileName);
		}

        /// <summary>
        /// Creates a configuration using a stream
        /// </summary>
        /// <param name="fileStream"></param>
        /// <param name="environment"></param>
        /// <param name="platform"></param>
        public ConfigurationSettings(System.IO.Stream fileStream, string environment, string platform)
            : base("root")
        {
            if (environment != null)
            {
                this.SetFilter("environment", environment);
            }
            if (platform != null)
            {
                this.SetFilter("platform", platform);
            }
            this.SharedConstruction(fileStream);
        }

		public ConfigurationSettings(string fileName,
			System.Collections.Hashtable filter) : base("root", filter)
		{
			this.SharedConstruction(fileName);
		}

       
        
        private void SharedConstruction(string fileName)
        {
            if (_singleton == null)
            {
                _singleton = this;
            }
            // A missing file leaves the settings empty instead of failing. Other errors, such as
            // malformed XML, still propagate.
            try
            {
                string resolvedFileName = MelbeMex.Sys.IO.SatelliteFile.ResolveFileName(fileName);
                if (!System.IO.File.Exists(resolvedFileName))
                {
                    throw new System.IO.FileNotFoundException("Configuration File '" + resolvedFileName + "' Not Found");
                }
                parseFile(resolvedFileName);
            }
            catch (System.IO.FileNotFoundException)
            {
                // if not found assume no worries
            }
        }

        /// <summary>
        /// Shared construction methods manages configuring the settings from a stream
        /// </summary>
        /// <param name="fileStream"></param>
        private void SharedConstruction(System.IO.Stream fileStream)
        {
            if (_singleton == null)
            {
                _singleton = this;
            }
            // Unlike the file path, errors from the stream are not caught.
            parseFile(fileStream);               
        }

        private void parseFile(System.IO.Stream configFile)
        {
            if (_log.IsDebugEnabled)
            {
                _log.Debug("ParseFile " + configFile.ToString());
            }
            System.Xml.XmlDocument oXml = new System.Xml.XmlDocument();
            oXml.Load(configFile);
            FindPlatformConfig(oXml);
        }

        private void parseFile(string configFile)
        {
            if (_log.IsDebugEnabled)
            {
                _log.Debug("ParseFile " + configFile);
            }
            System.Xml.XmlDocument oXml = new System.Xml.XmlDocument();

            oXml.Load(configFile);

            FindPlatformConfig(oXml);
        }

        private void FindPlatformConfig(System.Xml.XmlDocument oXml)
        {
            // Only top-level configurations elements are read. Any other root leaves the settings
            // empty.
            foreach (System.Xml.XmlNode oNode in oXml.ChildNodes)
            {
                System.Xml.XmlElement configElm = oNode as System.Xml.XmlElement;
                if (configElm != null 
                    && configElm.NodeType == System.Xml.XmlNodeType.Element
                    && configElm.Name == "configurations")
                {
                    //found the configurations element

                    int? configVersionMajor = null;
                    int? configVersionMinor = null;
                    string configName = null;

                    if (configElm.HasAttribute("versionMajor"))
                    {
                        try
                        {
                            // An unparsable version is ignored and treated as absent.
                            configVersionMajor = Convert.ToInt32(configElm.Attributes["versionMajor"].Value);
                        }
                        catch { }
                    }

                    if (configElm.HasAttribute("versionMinor"))
                    {
                        try
                        {
                            configVersionMinor = Convert.ToInt32(configElm.Attributes["versionMinor"].Value);
                        }
                        catch { }
                    }

                    if (configElm.HasAttribute("name"))
                    {
                        try
                        {
                            configName = configElm.Attributes["name"].Value;
                        }
                        catch { }
                    }

                    //if the settings have been initialised, we need to check
                    //within the same major version only keep the settings with the highest minor version
                    if (_initialised)
                    {
                        // With nullable ints, null == null is true and > with a null operand is
                        // false. So with 2.3 loaded: 2.3 is skipped, 2.4 loads, 3.0 loads, and a
                        // block with no minor version is skipped whenever the major matches.
                        if (configVersionMajor == _versionMajor)
                        {
                            //continue to next settings if the minor version of the configurations is not higher than
                            //the currently loaded configuration
                            if (!(configVersionMinor > _versionMinor))
                                continue;
                        }
                    }

                    // A loaded block merges into the existing values rather than clearing them.
                    // Only the name and version fields are replaced.
                    _configName = configName;
                    _versionMajor = configVersionMajor;
                    _versionMinor = configVersionMinor;
                    // _initialised is set only after this returns, so a block reached through
                    // includes of the first block can load without the version check and overwrite
                    // the version fields. For example, a 1.0 file including a 1.2 file ends with
                    // VersionMinor 2.
                    loadFromConfigurations(configElm);
                    _initialised = true;

                }
            }
        }

        /// <summary>
        /// Merges directly, without the version check and without changing the name or version
        /// fields.
        /// </summary>
        public void Merge(System.Xml.XmlElement configurationsElm)
        {
            if (_log.IsDebugEnabled)
            {
                _log.Debug("Merging from " + configurationsElm.InnerText);
            }

            if (configurationsElm.NodeType == System.Xml.XmlNodeType.Element)
            {
                switch (configurationsElm.Name)
                {
                    case "configurations":
                        loadFromConfigurations(configurationsElm);
                        break;
                }
            }
        }
        /// <summary>
        /// Configuration and includes children are handled in document order. A configuration
        /// placed after an includes element therefore overrides values from the included files.
        /// </summary>
        private void loadFromConfigurations(XmlElement configurationsElm)
        {
            foreach (System.Xml.XmlNode oNode in configurationsElm.ChildNodes)
            {
                if (oNode.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (oNode.Name)
                    {
                        case "configuration":
                            if (!MatchesFilter(oNode))
                                continue;
                            loadFromConfiguration(oNode as XmlElement);
                            break;
                        case "includes":
                            processIncludes(oNode);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

		private void processIncludes(System.Xml.XmlNode includesElm)
		{
			foreach(System.Xml.XmlNode oNode in includesElm.ChildNodes)
			{
				if(oNode.NodeType == System.Xml.XmlNodeType.Element)
				{
					switch(oNode.Name)
					{
						case "include":
							processInclude(oNode);
							break;
						default: 
							break;
					}
				}
			}
		}
		private void processInclude(System.Xml.XmlNode includeElm)
		{
			// An include without a value attribute is ignored.
			System.Xml.XmlAttribute relativeFileNode = includeElm.Attributes["value"];
			if(relativeFileNode==null)
				return;

			if(MatchesFilter(includeElm))
			{
				string absoluteFileName = MelbeMex.Sys.IO.SatelliteFile.ResolveFileName(relativeFileNode.Value);
				string path = System.IO.Path.GetDirectoryName(absoluteFileName);
				string filename = System.IO.Path.GetFileName(absoluteFileName);
				string[] files = System.IO.Directory.GetFiles(path, filename);
				foreach(string file in files)
				{
					// Each included file goes through the same version check and may include
					// further files.
					parseFile(file);
				}
			}  

		}


        public static IConfigSection GetForType(Type type)
        {
            // Looks in the Types section for a sub-section keyed by the type's full name, such as
            // "System.String". The key is matched case-sensitively.
            IConfigSection typesSection = _singleton.GetConfigSection("Types");
            IConfigSection assembliesSection = typesSection.GetConfigSection(type.FullName);
            if (assembliesSection == null)
            {
                
                return NullConfigSection;
            }
            else
            {
                return assembliesSection;
            }
        }

        /// <summary>
        /// If there is a matching Type section, provide
        /// the IConfigSection reference
        /// </summary>
        /// <param name="o">Use the Type of the object
        /// o to find the matching config setting</param>
        /// <returns></returns>
        public static IConfigSection GetForType(object o)
        {
            return GetForType(o.GetType());
        }

        /// <summary>
        /// This holds the NullConfigSection which has no settings
        /// But allows recursion down the settings file to be more efficient
        /// </summary>
        private static IConfigSection NullConfigSection
            = new ConfigurationSection(string.Empty, null);
	}
}
namespace MelbeMex.Sys.Config
{

    /// <summary>
    /// A new Loader is built for every section created.
    /// </summary>
    public class TypedConfigSectionHandler : IConfigurationSectionHandler
    {

        #region IConfigurationSectionHandler Members

        public object Create(object parent, object configContext, XmlNode section)
        {
            MelbeMex.Sys.Loader.Loader l = new MelbeMex.Sys.Loader.Loader();
            return l.Create(configContext, section);
        }

        #endregion
    }
}
namespace MelbeMex.Sys.Config
{
    public class XmlConfigSectionHandler : IConfigurationSectionHandler
    {
        #region IConfigurationSectionHandler Members


        /// <summary>
        /// Clone is deep and detached from the document, so callers cannot alter the loaded
        /// configuration through the result.
        /// </summary>
        public object Create(object parent, object configContext, XmlNode section)
        {
            // return the node for later inspection
            XmlNode o = section.Clone();
            return o;
        }

        #endregion
    }
}
