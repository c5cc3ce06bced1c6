using MelbeMex.Sys.IO.Network;

namespace MelbeMex.Sys.Services.TagExpansion
{
    /// <summary>
    /// Provides string and network end-point tag expansion services by providing mmethods for retreiving
    /// strings and network end-points.  Likely use of this is to double-up as a service locator
    /// and a universal substitution mechanism.  Should allow for local logical network end-points to be referred
    /// to by teh code and then substituted for actuals at runtime.
    /// </summary>
    public interface ITagExpansionProvider
    {
        /// <summary>
        /// Expands a tag to its string value.
        /// </summary>
        string GetString(string tag);
        /// <summary>
        /// Resolves a logical end-point tag to the actual network end-point used at runtime.
        /// </summary>
        NetworkEndPoint GetNetworkEndPoint(string tag);
    }
}
