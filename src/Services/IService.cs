using System;
using System.Collections;
using System.Collections.Generic;

using MelbeMex.Sys.Config;

namespace MelbeMex.Sys.Services
{
    /// <summary>
    /// A service is a generic class that knows how to load single instances of a provider 
    /// type given a defintion.  The IService interface allows for the access of a service by
    /// its name and provides the members to add and initialise provider instances.
    /// </summary>
    public interface IService : IDisposable, IVersion, IEnumerable
    {
        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        /// <value>The name.</value>
        string Name { get; }

        /// <summary>
        /// Adds a new provider to the service.
        /// </summary>
        /// <param name="provider">Provider.</param>
        void AddProvider(IProvider provider);

        /// <summary>
        /// Initialises the service by the given name a configuration string.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="configSection">Config.</param>
        void Initialise(string name, IConfigSection configSection);

    }
}
