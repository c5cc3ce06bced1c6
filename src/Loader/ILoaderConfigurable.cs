/*
 * Contract for an object configured from an XML node, which also receives the loader and a
 * context.
 */
using System.Xml;

namespace MelbeMex.Sys.Loader
{
    public interface ILoaderConfigurable
    {
        void Configure(Loader loader, object context, XmlNode configNode);
    }
}
