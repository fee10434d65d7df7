using System;
using System.Net.Sockets;
using IHL7;
using System.Threading;

namespace HL7MSG
{
    public class NetworkServer : IServer
    {
        /// <summary>
        ///Initializes a new instance of the NetworkServer class.
        /// </summary>
        /// <param name="hostname">name of host accepting connections</param>
        /// <param name="port">port to listen on</param>
        public NetworkServer(string hostname, int port)
        {

            _hostname = hostname;
            _port = port;
        }

        #region Interface implementation

        ///<summary>
        /// This method wait for incoming connected
        ///</summary>
        public IServerConnection WaitForConnection()
        {
            Socket socket = null;
            try
            {
               

                if (_listener.Pending())
                {
                    socket = _listener.AcceptSocket();
                }
            }
            catch (System.InvalidOperationException ex)
            {
                throw new System.InvalidOperationException("The listener has not been started with a call to Start: " + ex.Message.ToString());
            }
            if(socket != null)
            {
                return new MLPServerConnection(socket);
            }
            return null;
        }

        ///<summary>
        /// This method initilize a new TcpListner class and set the Send Timeout and the Receive Timeout.
        ///</summary>
        public void StartListening(int SendTimeout, int ReceiveTimeout)
        {
            // The timeouts are set on the listening socket before Start.
            _listener = new TcpListener(_port);
            _listener.Server.SendTimeout = SendTimeout;
            _listener.Server.ReceiveTimeout = ReceiveTimeout;
            _listener.Start();
        }

        public void StopListening()
        {
            _listener.Stop();
        }
        #endregion
        #region Private members

        private string _hostname;
        private int _port;
        private TcpListener _listener;
        #endregion
    }
}
