/*
 * Contract for an object that emits messages through its MessageOut event, with the
 * MessageDelegate signature.
 */
namespace MelbeMex.Sys.Runtime.Domain
{
    public interface IMessageSource
    {
        event MessageDelegate MessageOut;
    }
}
