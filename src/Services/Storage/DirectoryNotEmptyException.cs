using System.IO;

namespace MelbeMex.Sys.Services.Storage
{
    /// <summary>
    /// A folder could not be deleted without recursion because it still holds files or folders.
    /// </summary>
    public class DirectoryNotEmptyException : IOException
    {
        public DirectoryNotEmptyException(string message, string path)
            : base(string.Format("{0}: '{1}'", message, path))
        {
        }
    }
}
