/*
 * Client-side counterpart of IServerConnection: it sends a request as a message or as XML text and
 * reads the reply using the configuration.
 */
namespace HL7MSG
{
	public interface IClientConnection
	{
		void SendRequest(IHL7.IMessage msg, byte[] envelopStart, byte[] envelopEnd, int MaxMessageLength);
		void SendRequest(string XMLV2, byte[] envelopStart, byte[] envelopEnd, int MaxMessageLength);
		IHL7.IMessage ReadResponse(ConfigurationHandler config, byte[] envelopStart, byte[] envelopEnd, out string msgStr);
		bool IsConnected();
	}
}
