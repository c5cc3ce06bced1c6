/*
 * Contract for a host that configures a guest object, given a caller-supplied context.
 */
namespace MelbeMex.Sys.Loader
{
    public interface IHostConfigProvider
    {
        void ConfigureGuest(object context, IHostConfigurable guest);
    }
}
