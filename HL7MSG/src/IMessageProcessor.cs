/*
 * Contracts for both sides of message handling. IMessageProcessor consumes an incoming message
 * together with its sender's application, facility and raw text. IMessageCreator builds outgoing
 * messages from a queue of rows and handles the acknowledgments that come back.
 */
using System.Collections.Generic;
using DAL;

namespace HL7MSG
{
	public interface IMessageProcessor
	{
		void Process(IHL7.IMessage inMessage, string RemoteAppName, string RemoteAppFacility, string msgStr);
		byte[] GetAlternativeResponseMessage(bool asXML2);
	}

	public interface IMessageCreator
    {
		/// <summary>
		/// ruls is typed as object, so the value returned here is opaque to callers. It is the same
		/// kind of value that MapAckIfNeed takes back.
		/// </summary>
		IHL7.IMessage Create(string EventType, string StartTable, string StartField, long StartValue, string MessageControlID, string RemoteAppName, string RemoteAppFacility, out object ruls);
        void MapAckIfNeed(object ruls, IHL7.IMessage ack, string ackMsgText);
        List<QueueRow> GetMessagesQueue();      
        void UpdateQueueRow(QueueRow rowToUpdate);
        List<QueueRow> MultipleQueueForRemoteApplicationsList(List<QueueRow> queue);
        IHL7.MessageStatus ProcessAlternativeResponse(IHL7.IMessage ack, QueueRow row, string msgStr);
        string WaitForAlternativeResponse();        
        string GetFlavourLocation();
        string GetMessageVersion();
    }
}
