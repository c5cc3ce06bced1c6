/*
 * Exposes time zone lookups and UTC conversions as a registered service and passes every call to
 * the provider configured as this service's default. Static helpers find the service by name in
 * ServicesList, and the default name is "TimezoneService". The provider is fetched again on each
 * call, so no zone data is held here and all caching lives in the provider.
 */
using System;
using System.Collections.Generic;
using MelbeMex.Sys.Timezone;

namespace MelbeMex.Sys.Services.Timezone
{
    public class TimezoneService : ServiceBaseClass, ITimezoneService
    {
        public TimezoneService()
            : base("TimezoneService")
        {
        }

        public static ITimezoneService GetTimezoneService()
        {
            return GetTimezoneService("TimezoneService");
        }

        public static ITimezoneService GetTimezoneService(string name)
        {
            return GetTimezoneService(ServicesList.Instance, name);
        }

        /// <summary>
        /// Throws ServiceNotFoundException for an unregistered name, and
        /// ServiceInterfaceNotSupportedException when the registered service does not implement
        /// ITimezoneService.
        /// </summary>
        public static ITimezoneService GetTimezoneService(ServicesList servicesList, string name)
        {
            IService service = servicesList[name];
            if (service == null) throw new ServiceNotFoundException(name);
            if ((service as ITimezoneService) == null) throw new ServiceInterfaceNotSupportedException(name, "ITimezoneService");

            return service as ITimezoneService;
        }

        /// <summary>
        /// Fails with ServiceProviderNotFoundException when DefaultProvider yields nothing, and
        /// with ProviderInterfaceNotSupportedException when the provider does not implement
        /// ITimezoneProvider.
        /// </summary>
        private ITimezoneProvider GetTimezoneProvider()
        {
            // Get the provider object
            IProvider provider = GetProvider(DefaultProvider);
            if (provider == null) throw new ServiceProviderNotFoundException(Name, DefaultProvider);

            // Check that it implements the timezone provider interface
            if ((provider as ITimezoneProvider) == null) throw new ProviderInterfaceNotSupportedException(Name, "ITimezoneProvider", DefaultProvider);

            return provider as ITimezoneProvider;
        }
        #region ITimezoneService Members

        ITimezone ITimezoneService.GetTimezoneByID(int id)
        {
            return GetTimezoneProvider().GetTimezoneByID(id);
        }

        ITimezone ITimezoneService.GetTimezoneByName(string name)
        {
            return GetTimezoneProvider().GetTimezoneByName(name);
        }

        DateTime ITimezoneService.ToUtc(string timezoneName, DateTime dateTime)
        {
            // Each conversion looks the zone up through the provider and calls the zone's own
            // ToUtc or FromUtc, so the result and the handling of unknown names follow the
            // provider's lookup.
            return GetTimezoneProvider().GetTimezoneByName(timezoneName).ToUtc(dateTime);
        }

        DateTime ITimezoneService.FromUtc(string timezoneName, DateTime dateTime)
        {
            return GetTimezoneProvider().GetTimezoneByName(timezoneName).FromUtc(dateTime);
        }

        DateTime ITimezoneService.ToUtc(int timezoneID, DateTime dateTime)
        {
            return GetTimezoneProvider().GetTimezoneByID(timezoneID).ToUtc(dateTime);
        }

        DateTime ITimezoneService.FromUtc(int timezoneID, DateTime dateTime)
        {
            return GetTimezoneProvider().GetTimezoneByID(timezoneID).FromUtc(dateTime);
        }

        System.Collections.Generic.IList<ITimezone> ITimezoneService.GetTimezones()
        {
            return GetTimezoneProvider().GetTimezones();
        }

        #endregion
    }
}
