using System;

using MelbeMex.Sys.Config;

namespace MelbeMex.Sys.Services
{
    /// <summary>
    /// Supports the ability to initialise a provider by name with a configuration sstring 
    /// and provides access to the providers name, description and version.
    /// </summary>
    public interface IProvider : IDisposable, IVersion
    {
        /// <summary>
        /// Gets the name of the provider.
        /// </summary>
        /// <value>The name.</value>
        string Name { get; }

        /// <summary>
        /// Gets the description of the provider.
        /// </summary>
        /// <value>The description.</value>
        string Description { get; }

        /// <summary>
        /// Initialises the provider with the given name and configuration string.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="configSection">Configuration.</param>
        void Initialise(string name, IConfigSection configSection);

    }
}
