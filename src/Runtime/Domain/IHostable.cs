/*
 * Untyped message callback signature, plus a start and stop contract for objects run by a host.
 */
namespace MelbeMex.Sys.Runtime.Domain
{
    public delegate void MessageDelegate(object sender, object message);

    public interface IHostable
    {
        void Start();
        void Stop();
    }

}
