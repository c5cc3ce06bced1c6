namespace MelbeMex.Sys.ContextProvider
{
    /// <summary>
    /// Registers named objects at the top level of a context.
    /// </summary>
    public interface IContextProviderRegistration
    {
        void Register(string name, object value);
        void UnRegister(string name, object value);
    }
}
