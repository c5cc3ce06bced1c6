namespace MelbeMex.Sys.Runtime.Hosting
{
    /// <summary>
    /// The host that guests are created for.
    /// </summary>
    public interface IHost
    {
    }
}
