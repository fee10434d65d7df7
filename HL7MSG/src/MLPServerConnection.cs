/*
 * Server side of an MLP exchange over an accepted Socket. Reads go through MLPParser.ReadMessage
 * with this object as the byte source. Responses are framed either by MLPParser.Message2Wire or by
 * sending the start bytes, the body and the end bytes as three writes. Socket errors are rethrown
 * with added text, and a SocketException becomes a plain Exception, so callers cannot catch it by
 * its own type.
 */
using System;
using System.Net.Sockets;
using IHL7;

namespace HL7MSG
{
    public class MLPServerConnection : IServerConnection, INetStream//for ReceivingThreadImpl
    {
        public MLPServerConnection(Socket inSocket)
        {
            _socket = inSocket;
        }

        private Socket _socket;

        #region IServerConnection Members

        public bool IsConnected()
        {
            try
            {
                // Poll with SelectRead is true for waiting data or a closed peer; an empty receive
                // queue then means closed, so false is returned, and a socket error also counts as
                // disconnected.
                return !(_socket.Poll(1, SelectMode.SelectRead) && _socket.Available == 0);
            }
            catch (SocketException)
            {
                return false;
            }
        }

        

        int INetStream.Read(byte[] buffer, int pos, int len)
        {
            int bytesRead = 0;
            try
            {
                // Receive blocks until at least one byte arrives or the peer closes, and it
                // returns 0 in that case, which ReadTo treats as end of stream; a receive timeout
                // surfaces as a SocketException and so as the plain Exception below.
                bytesRead = _socket.Receive(buffer, pos, len, SocketFlags.None);
            }
            catch (ArgumentNullException ex)
            {
                throw new ArgumentNullException(ex.ParamName, ex.ParamName + " is a null reference: " + ex.Message.ToString());
            }
            catch (ArgumentOutOfRangeException ex)
            {
                throw new ArgumentOutOfRangeException(ex.ParamName, ex.ParamName + " is out of range: " + ex.Message.ToString());
            }
            catch (ObjectDisposedException ex)
            {
                throw new ObjectDisposedException(ex.ObjectName, ex.ObjectName + " is has been closed: " + ex.Message.ToString());
            }
            catch (SocketException ex)
            {
                throw new System.Exception("An error occurred when attempting to access the socket: " + ex.Message.ToString());
            }
            return bytesRead;
        }

        public int Available
        {
            get { return _socket.Available; }
        }

        IHL7.IMessage IServerConnection.ReadRequest(ConfigurationHandler config, byte[] envelopStart, byte[] envelopEnd, out string SendAppName, 
            out string SendAppFacility, out bool XMLArrived, out string msgStr)
        {
            // ReadMessage assigns XMLArrived again, so the value set here is not what the caller
            // sees.
            XMLArrived = false;
            return MLPParser.ReadMessage(this, config, envelopStart, envelopEnd, config.MaxMessageLength, out SendAppName, out SendAppFacility, out XMLArrived, out msgStr);
        }

        void IServerConnection.SendResponse(IHL7.IMessage msg, byte[] envelopStart, byte[] envelopEnd, int MaxMessageLength, bool SendAsXML)
        {
            byte[] toSend = MLPParser.Message2Wire(msg,envelopStart, envelopEnd, MaxMessageLength, SendAsXML);
            try
            {
                _socket.Send(toSend);
            }
            catch (ArgumentNullException ex)
            {
                throw new ArgumentNullException(ex.ParamName, ex.ParamName + " is a null reference: " + ex.Message.ToString());
            }
            catch (ObjectDisposedException ex)
            {
                throw new ObjectDisposedException(ex.ObjectName, ex.ObjectName + " is has been closed: " + ex.Message.ToString());
            }
            catch (SocketException ex)
            {
                throw new System.Exception("An error occurred when attempting to access the socket: " + ex.Message.ToString());
            }
        }

        void IServerConnection.SendResponse(byte[] respBuffer, byte[] envelopStart, byte[] envelopEnd, int MaxMessageLength)
        {
            try
            {
                // The frame goes out as three writes in the order start, body, end; an exception
                // part-way through leaves the earlier parts already sent.
                _socket.Send(envelopStart);
                _socket.Send(respBuffer);
                _socket.Send(envelopEnd);
            }
            catch (ArgumentNullException ex)
            {
                throw new ArgumentNullException(ex.ParamName, ex.ParamName + " is a null reference: " + ex.Message.ToString());
            }
            catch (ObjectDisposedException ex)
            {
                throw new ObjectDisposedException(ex.ObjectName, ex.ObjectName + " is has been closed: " + ex.Message.ToString());
            }
            catch (SocketException ex)
            {
                throw new System.Exception("An error occurred when attempting to access the socket: " + ex.Message.ToString());
            }
        }


        /// <summary>
        /// Exposes the underlying socket, which is null after Dispose.
        /// </summary>
        public System.Net.Sockets.Socket SocketInfo
        {
            get { return this._socket; }
        }

        #endregion




        #region IDisposable Members

        /// <summary>
        /// Shuts down both directions before closing; the socket is closed even when the shutdown
        /// fails, and clearing it makes a second Dispose do nothing.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (_socket != null)
            {
                try
                {
                    _socket.Shutdown(SocketShutdown.Both);
                }
                finally
                {
                    _socket.Close();
                    _socket = null;
                }
            }
        }

        #endregion
    }
}
