/*
 * Contract exposing a single untyped result object to callers.
 */
namespace MelbeMex.Sys.Runtime.Domain
{
    public interface IResultProvider
    {
        object Result { get; }
    }
}
