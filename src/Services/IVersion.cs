using System;

namespace MelbeMex.Sys.Services
{
    /// <summary>
    /// Gives access to the version of a service or provider.
    /// </summary>
    public interface IVersion
    {
        Version Version { get; }
    }
}
