/*
 * Listener contract: start with send and receive timeouts, obtain connections one at a time, then
 * stop.
 */
using System.Net.Sockets; 
using HL7Library;


namespace HL7MSG
{
	//-----------------------------------------------------------------------------------
	internal interface IServer
	{
		void StartListening(int SendTimeout,int ReceiveTimeout);
		void StopListening();
		IServerConnection WaitForConnection();
	}
}
