namespace MelbeMex.Sys.ContextProvider
{
    /// <summary>
    /// Raised when the value at a context path has changed.
    /// </summary>
    public delegate void ContextProviderChangedDelegate(IContextProvider provider, string path);

    /// <summary>
    /// Reads and writes values by dotted context path.
    /// </summary>
    public interface IContextProvider
    {
        object this[string path] { get; set; }
        bool Contains(string path);
        void RegisterChange(string path);
        object SyncRoot { get; }
        event ContextProviderChangedDelegate Change;
    }
}
