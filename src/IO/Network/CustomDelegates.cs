/*
 * Callback signatures for network errors and received data, each passing the sender and an
 * argument object.
 */
namespace MelbeMex.Sys.IO.Network
{
    public delegate void ErrorDelegate(object sender, ErrorArgs args);

    public delegate void ReceiveDelegate(object sender, ReceiveArgs args);
}
