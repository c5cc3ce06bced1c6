using System;
using MelbeMex.Sys.Config;
namespace MelbeMex.Sys.ContextProvider
{
    /// <summary>
    /// This context provider is constructed using objects specified in the configuration
    /// file.
    /// As an example, an element could look like this:
    /// &lt;object key="config" type="MelbeMex.Sys.Config.AsqConfig" config:access="true"&gt;
    ///  &lt;path&gt;settings.xml&lt;/path&gt;
    /// &lt;/object&gt;
    /// The 'path' inside the element is applied as a parameter to the object's constructor.
    /// </summary>
    public class Model : ContextProviderStandard, IDisposable
    {
        /// <summary>
        /// Constructor method
        /// </summary>
        public Model()
        {
        }

        /// <summary>
        /// This method is used to create a ContextProvider from a Config object.
        /// </summary>
        /// <param name="config">The config that encapsulates the Model that will be 
        /// constructed</param>
        /// <param name="path">The path to the context providers settings in the
        /// config file</param>
        /// <param name="context">The application context</param>
        /// <returns>A fully formed ContextProvider</returns>
        public static Model CreateFromConfig(Config.Config config, string path, object context)
        {
            // Entries are registered in the order GetSectionNames returns them, and each section
            // is built with this partly filled model as its context, so an object can only find
            // siblings registered before it.
            Model cp = new Model();

            string[] objectNames = config.GetSectionNames(path);

            // We loop through, registering each of the items specified in the 
            // configuration file.
            foreach (string name in objectNames)
            {
                object o = config.GetSection(path + "/" + name, cp);
                // A failing GetSection or Register stops the loop and the exception leaves this
                // method, so no model is returned for a partly read section.
                cp.Register(name, o);
            }

            return cp;
        }

        /// <summary>
        /// Dispose method.
        /// </summary>
        public void Dispose()
        {
            // Every registered value that implements IDisposable is disposed here, so the model
            // owns those objects; values registered under two names are disposed twice.
            ContextEntry[] objects = GetContextEntries();
            foreach (ContextEntry ce in objects)
            {
                if (ce.Value is IDisposable)
                {
                    ((IDisposable)ce.Value).Dispose();
                }
            }
        }


    }
}
