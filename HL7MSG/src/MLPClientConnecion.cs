/*
 * Client side of an MLP exchange over a TcpClient. It frames outgoing XML text or messages through
 * MLPParser and writes them to the stream, and it reads a response by handing itself to
 * MLPParser.ReadMessage as the byte source. The interface members are implemented explicitly, so
 * callers reach them only through IClientConnection, INetStream or IDisposable.
 */
using System;
using System.Net.Sockets;
using IHL7;

namespace HL7MSG
{
    public class MLPClientConnecion : IClientConnection, INetStream, IDisposable
    {
        public MLPClientConnecion(TcpClient inTcpClient)
        {
            _tcpClient = inTcpClient;
        }

        private TcpClient _tcpClient;

        #region IClientConnection Members


        int INetStream.Read(byte[] buffer, int pos, int len)
        {
            // Each call fetches the stream anew and may return fewer bytes than len; MLPParser
            // asks for one byte at a time.
            return _tcpClient.GetStream().Read(buffer, pos, len);
        }

        void IClientConnection.SendRequest(string XMLV2, byte[] _envelopStart, byte[] _envelopEnd, int MaxMessageLength)
        {
            byte[] toSend = MLPParser.XML2Wire(XMLV2, _envelopStart, _envelopEnd, MaxMessageLength);
            try
            {
                _tcpClient.GetStream().Write(toSend, 0, toSend.Length);
            }
            catch (ObjectDisposedException ex)
            {
                // Disposal and not-connected errors are rethrown with the same type and a clearer
                // message; other stream errors, such as IO failures, pass through unchanged.
                throw new ObjectDisposedException(ex.ObjectName, ex.ObjectName + "  has been closed: " + ex.Message.ToString());
            }
            catch (InvalidOperationException ex)
            {
                throw new InvalidOperationException("The TCPClient is not connected to a remote host: " + ex.Message.ToString());
            }
        }

        void IClientConnection.SendRequest(IHL7.IMessage msg, byte[] _envelopStart, byte[] _envelopEnd, int MaxMessageLength)
        {
            byte[] toSend = null;
            if (_envelopStart == null)
            {
                toSend = MLPParser.Message2Wire(msg, _envelopStart, _envelopEnd, MaxMessageLength, false);
            }
            else
            {
                toSend = MLPParser.Message2Wire(msg, _envelopStart, _envelopEnd, MaxMessageLength, false);
            }
            try
            {
                _tcpClient.GetStream().Write(toSend, 0, toSend.Length);
            }
            catch (ObjectDisposedException ex)
            {
                throw new ObjectDisposedException(ex.ObjectName, ex.ObjectName + "  has been closed: " + ex.Message.ToString());
            }
            catch (InvalidOperationException ex)
            {
                throw new InvalidOperationException("The TCPClient is not connected to a remote host: " + ex.Message.ToString());
            }
        }

        IHL7.IMessage IClientConnection.ReadResponse(ConfigurationHandler config, byte[] envelopStart, byte[] envelopEnd, out string msgStr)
        {
            string sendAppName = string.Empty;
            string sendAppFacility = string.Empty;
            bool XMLArrived = false;
            // The sending application name, the facility and the XML flag filled in by ReadMessage
            // are dropped; only the message and its raw text reach the caller.
            return MLPParser.ReadMessage(this, config, envelopStart, envelopEnd, config.MaxMessageLength, out sendAppName, out sendAppFacility, out XMLArrived, out msgStr);
        }

        bool IClientConnection.IsConnected()
        {
            try
            {
                // Poll with SelectRead is true when data is waiting or the peer has closed; with
                // nothing available, that means closed, so this returns false then and true
                // otherwise.
                return !(_tcpClient.Client.Poll(1, SelectMode.SelectRead) && _tcpClient.Client.Available == 0);
            }
            catch (SocketException)
            {
                return false;
            }

        }
        #endregion

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            #region Implement IDisposable

            if (_tcpClient != null)
            {
                _tcpClient.Close();
                _tcpClient = null;
            }


            #endregion
        }
        #endregion
    }
}
