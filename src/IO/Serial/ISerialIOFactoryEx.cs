/*
 * Contract for building a serial I/O object with no arguments, unlike the configuration-driven
 * factory.
 */
namespace MelbeMex.Sys.IO.Serial
{
    public interface ISerialIOFactoryEx
    {
        ISerialIO Create();
    }
}
