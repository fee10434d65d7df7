/*
 * Minimal read abstraction with a Stream-style buffer, offset and count signature.
 */
using System.Net.Sockets; 

namespace HL7MSG
{
	public interface INetStream
	{
		int Read(byte[] buffer,int pos,int len);
	}
}
