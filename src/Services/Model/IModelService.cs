/*
 * Context provider that also accepts model registrations.
 */
using MelbeMex.Sys.ContextProvider;

namespace MelbeMex.Sys.Services.Model
{
    public interface IModelService : IContextProvider
    {
        void RegisterModel(IModelProvider model);
    }
}
