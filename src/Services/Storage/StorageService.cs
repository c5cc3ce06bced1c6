/*
 * Registers under the name StorageService by default. Each call finds the service in a
 * ServicesList, then finds one of the providers built from its settings sub-sections by name, and
 * forwards the call to it. Each lookup throws its own exception when the name is missing or the
 * object lacks the needed interface.
 */
using System.Xml;

namespace MelbeMex.Sys.Services.Storage
{
    /// <summary>
    /// Reaches storage providers by name; registered as "StorageService" by default.
    /// </summary>
    public class StorageService : ServiceBaseClass, IStorageService
    {
        public StorageService()
            : base("StorageService")
        {
        }

        public static IStorageService GetStorageService()
        {
            return GetStorageService("StorageService");
        }

        public static IStorageService GetStorageService(string name)
        {
            return GetStorageService(ServicesList.Instance, name);
        }

        public static IStorageService GetStorageService(ServicesList servicesList, string name)
        {
            IService service = servicesList[name];
            if (service == null) throw new ServiceNotFoundException(name);
            // A service found under the name but of another type throws instead of returning null.
            if ((service as IStorageService) == null) throw new ServiceInterfaceNotSupportedException(name, "IStorageService");

            return service as IStorageService;
        }

        private IStorageProvider GetStorageProvider(string provider)
        {
            // GetProvider also returns null for a null name, so a null provider throws
            // ServiceProviderNotFoundException; DefaultProvider is not used here.
            IProvider p = GetProvider(provider);
            if (p == null) throw new ServiceProviderNotFoundException(Name, provider);
            if ((p as IStorageProvider) == null) throw new ProviderInterfaceNotSupportedException(Name, "IStorageProvider", provider);

            return p as IStorageProvider;
        }

        #region IStorageService Members

        public XmlDocument LoadXmlDocument(string provider, string filePath)
        {
            return GetStorageProvider(provider).LoadXmlDocument(filePath);
        }

        #endregion
    }
}
