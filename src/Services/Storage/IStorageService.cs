using System.Xml;

namespace MelbeMex.Sys.Services.Storage
{
    /// <summary>
    /// Reaches storage providers by name.
    /// </summary>
    public interface IStorageService
    {
        XmlDocument LoadXmlDocument(string provider, string filePath);
    }
}
