/*
 * Contract for creating a guest from its host and a string argument array.
 */
namespace MelbeMex.Sys.Runtime.Hosting
{
    public interface IGuestFactory
    {
        IGuest Create(IHost host, string[] args);
    }
}
