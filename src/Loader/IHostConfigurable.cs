/*
 * Contract for an object that reports through one flag whether it has been configured.
 */
namespace MelbeMex.Sys.Loader
{
    public interface IHostConfigurable
    {
        bool Configured { get; }
    }
}
