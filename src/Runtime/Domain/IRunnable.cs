/*
 * Contract for a parameterless Execute method, separate from the Services IRunnable, which exposes
 * Run instead.
 */
namespace MelbeMex.Sys.Runtime.Domain
{
    public interface IRunnable
    {
        void Execute();
    }
}
