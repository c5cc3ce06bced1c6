using System;
using System.Collections;
using System.Collections.Generic;
using MelbeMex.Sys.Config;

namespace MelbeMex.Sys.Services
{
    /// <summary>
    /// Base of the services: a name, a default provider, and the providers made from the
    /// service's settings section, reached by name.
    /// </summary>
    public class ServiceBaseClass : IService
    {
        private string _name;
        private string _defaultProvider;
        private Dictionary<string, IProvider> _providers = new Dictionary<string, IProvider>();

        public ServiceBaseClass(string name)
        {
            _name = name;
        }

        public string DefaultProvider
        {
            get { return _defaultProvider; }
            set { _defaultProvider = value; }
        }

        /// <summary>
        /// The provider added under the name, or null.
        /// </summary>
        public IProvider GetProvider(string name)
        {
            IProvider provider = null;
            if (name != null)
            {
                _providers.TryGetValue(name, out provider);
            }
            return provider;
        }

        protected virtual void AddProvider(IProvider provider)
        {
            _providers[provider.Name] = provider;
        }

        /// <summary>
        /// Sets the target's public writable properties from the section's key-values.
        /// </summary>
        internal static void SetProperties(object target, IConfigSection configSection)
        {
            System.Collections.Specialized.NameValueCollection values = configSection.GetStrings();
            foreach (string key in values.Keys)
            {
                if (values[key] != null)
                {
                    Loader.Loader.SetProperty(target, key, values[key]);
                }
            }
        }

        #region IService Members

        public string Name
        {
            get { return _name; }
        }

        public Version Version
        {
            get { return GetType().Assembly.GetName().Version; }
        }

        void IService.AddProvider(IProvider provider)
        {
            AddProvider(provider);
        }

        /// <summary>
        /// Takes the name, sets properties from the section's key-values, and adds a provider
        /// for each sub-section, made from its type value and initialised with its key; an
        /// IConfigurable provider is then configured from the sub-section's custom node.
        /// </summary>
        public virtual void Initialise(string name, IConfigSection configSection)
        {
            _name = name;
            SetProperties(this, configSection);
            foreach (IConfigSection providerSection in configSection.GetSections())
            {
                IProvider provider = (IProvider)providerSection.CreateInstance("type");
                provider.Initialise(providerSection.Key, providerSection);
                if (provider is IConfigurable && providerSection.CustomNode != null)
                {
                    ((IConfigurable)provider).Configure(this, null, null, providerSection.CustomNode);
                }
                AddProvider(provider);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _providers.Values.GetEnumerator();
        }

        public virtual void Dispose()
        {
            foreach (IProvider provider in _providers.Values)
            {
                provider.Dispose();
            }
        }

        #endregion
    }
}
