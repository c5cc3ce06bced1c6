namespace MelbeMex.Sys.IO.Network
{
    /// <summary>
    /// A network address and port, as tag expansion hands them out.
    /// </summary>
    public class NetworkEndPoint
    {
        private string _address;
        private int _port;

        public NetworkEndPoint(string address, int port)
        {
            _address = address;
            _port = port;
        }

        public string Address
        {
            get { return _address; }
        }

        public int Port
        {
            get { return _port; }
        }
    }
}
