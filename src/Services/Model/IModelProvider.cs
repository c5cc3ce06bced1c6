namespace MelbeMex.Sys.Services.Model
{
    /// <summary>
    /// A model handed to the model service, which mounts it under its Name.
    /// </summary>
    public interface IModelProvider : IProvider
    {
    }
}
