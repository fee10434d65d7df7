/*
 * Server-side connection contract: read one request with its sender's details, reply either as a
 * message or as raw bytes, and release resources through IDisposable.
 */
using System;
using System.Net.Sockets;
using HL7MSG;

namespace HL7MSG
{
	public interface IServerConnection : IDisposable
	{
		IHL7 .IMessage ReadRequest(ConfigurationHandler config, byte[] envelopStart, byte[] envelopEnd, out string SendAppName, out string SendAppFacility, out bool XMLArrived,out string msgStr);
		void SendResponse(IHL7 .IMessage msg, byte[] envelopStart,byte[] envelopEnd,int MaxMessageLength,bool SendAsXML);
		void SendResponse(byte[] respBuffer,byte[] envelopStart,byte[] envelopEnd,int MaxMessageLength);
		bool IsConnected();

    	/// <summary>
    	/// FileServerConnection answers this and SocketInfo with the constant 9999 and null.
    	/// </summary>
    	Int32 Available
        {
            get;
        }
        Socket SocketInfo
        {
            get;
        }

	}
}
