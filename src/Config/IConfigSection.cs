/*
 * Reads one section of settings: typed lookups that fall back to a default, the raw strings, named
 * or listed sub-sections, and an object built from a key's type value.
 */
using System.Collections.Specialized;
using System.Xml;

namespace MelbeMex.Sys.Config
{
    /// <summary>
    /// A section of a layered settings file: key-values and ordered sub-sections.
    /// </summary>
    public interface IConfigSection
    {
        string Key { get; }
        bool IsSecure { get; }
        XmlNode CustomNode { get; }
        string this[string key, string defaultValue] { get; }
        int this[string key, int defaultValue] { get; }
        bool this[string key, bool defaultValue] { get; }
        string GetValue(string key);
        NameValueCollection GetStrings();
        IConfigSection GetConfigSection(string section);
        IConfigSection GetConfigSection(string section, bool ignoreCase);
        IConfigSection[] GetSections();
        /// <summary>
        /// ServicesList and ServiceBaseClass call this with "type" and cast the result to a service
        /// or provider without checking it first.
        /// </summary>
        object CreateInstance(string key);
        string GetFileName(string key, string defaultFileName);
    }
}
