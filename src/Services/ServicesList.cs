using System.Collections.Generic;
using MelbeMex.Sys.Config;

namespace MelbeMex.Sys.Services
{
    /// <summary>
    /// The services of a program by name, made from the Services section of its settings file.
    /// </summary>
    public class ServicesList
    {
        private static ServicesList _instance = new ServicesList();
        private Dictionary<string, IService> _services = new Dictionary<string, IService>();

        /// <summary>
        /// The list the static Get...Service calls look in.
        /// </summary>
        public static ServicesList Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The service added under the name, or null.
        /// </summary>
        public IService this[string name]
        {
            get
            {
                IService service = null;
                _services.TryGetValue(name, out service);
                return service;
            }
        }

        /// <summary>
        /// Adds the service under its Name, replacing any service already there.
        /// </summary>
        public void Add(IService service)
        {
            _services[service.Name] = service;
        }

        /// <summary>
        /// Makes a service for each sub-section from its type value, initialises it with the
        /// sub-section's key and adds it.
        /// </summary>
        public void Initialise(IConfigSection servicesSection)
        {
            foreach (IConfigSection serviceSection in servicesSection.GetSections())
            {
                IService service = (IService)serviceSection.CreateInstance("type");
                service.Initialise(serviceSection.Key, serviceSection);
                Add(service);
            }
        }
    }
}
