using System.Xml;

namespace MelbeMex.Sys.Config
{
    /// <summary>
    /// Configures itself from its node in a configuration file.
    /// </summary>
    public interface IConfigurable
    {
        void Configure(object context, Config config, string path, XmlNode configNode);
    }
}
