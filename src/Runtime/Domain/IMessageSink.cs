/*
 * Contract for an object that accepts incoming messages of any type through one method.
 */
namespace MelbeMex.Sys.Runtime.Domain
{
    public interface IMessageSink
    {
        void MessageIn(object message);
    }

}
