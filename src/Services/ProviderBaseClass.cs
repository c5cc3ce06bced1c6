using System;
using MelbeMex.Sys.Config;

namespace MelbeMex.Sys.Services
{
    /// <summary>
    /// Base of the providers: a name, a description, and properties set from the provider's
    /// settings section.
    /// </summary>
    public class ProviderBaseClass : IProvider
    {
        private string _name;
        private string _description;

        public ProviderBaseClass(string name, string description)
        {
            _name = name;
            _description = description;
        }

        #region IProvider Members

        public string Name
        {
            get { return _name; }
        }

        public string Description
        {
            get { return _description; }
        }

        public Version Version
        {
            get { return GetType().Assembly.GetName().Version; }
        }

        /// <summary>
        /// Takes the name and sets each public writable property named by a key of the section;
        /// keys with no such property, such as type, are passed over.
        /// </summary>
        public virtual void Initialise(string name, IConfigSection configSection)
        {
            _name = name;
            ServiceBaseClass.SetProperties(this, configSection);
        }

        public virtual void Dispose()
        {
        }

        #endregion
    }
}
