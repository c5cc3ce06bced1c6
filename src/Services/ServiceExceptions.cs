using System;

namespace MelbeMex.Sys.Services
{
    /// <summary>
    /// No service is registered under the name.
    /// </summary>
    public class ServiceNotFoundException : Exception
    {
        public ServiceNotFoundException(string service)
            : base(string.Format("Service '{0}' not found", service))
        {
        }
    }

    /// <summary>
    /// The service registered under the name does not implement the interface asked for.
    /// </summary>
    public class ServiceInterfaceNotSupportedException : Exception
    {
        public ServiceInterfaceNotSupportedException(string service, string interfaceName)
            : base(string.Format("Service '{0}' does not support interface '{1}'", service, interfaceName))
        {
        }
    }

    /// <summary>
    /// The service has no provider under the name.
    /// </summary>
    public class ServiceProviderNotFoundException : Exception
    {
        public ServiceProviderNotFoundException(string service, string provider)
            : base(string.Format("Service '{0}' has no provider '{1}'", service, provider))
        {
        }
    }

    /// <summary>
    /// The service's provider does not implement the interface the service needs.
    /// </summary>
    public class ProviderInterfaceNotSupportedException : Exception
    {
        public ProviderInterfaceNotSupportedException(string service, string interfaceName, string provider)
            : base(string.Format("Provider '{2}' of service '{0}' does not support interface '{1}'", service, interfaceName, provider))
        {
        }
    }
}
