/*
 * Contract for building a serial I/O object from a configuration section and a caller-supplied
 * context object.
 */
using MelbeMex.Sys.Config;

namespace MelbeMex.Sys.IO.Serial
{
    public interface ISerialIOFactory
    {
        ISerialIO Create(IConfigSection configSection, object context);
    }
}
