using MelbeMex.Sys.IO.Network;

namespace MelbeMex.Sys.Services.TagExpansion
{
    /// <summary>
    /// Expands tags of the form "tag" (default provider) or "@Provider:tag".
    /// </summary>
    public interface ITagExpansionService
    {
        string GetString(string tag);
        NetworkEndPoint GetNetworkEndPoint(string tag);
    }
}
