/*
 * Contracts for the pluggable component that builds outbound HL7 messages from queued database
 * rows and keeps the outbound queue up to date. Its Set methods hand it collaborators, most of
 * them typed by interfaces with no members. OutboundThread drives it in a fixed cycle: fetch the
 * queue, regroup it per remote application, Create a message for each row, send it, judge the
 * response, and write the row back through UpdateQueueRow.
 */
using System;
using System.Collections.Generic;
using IHL7;
using System.Data.Odbc;
using DAL;
using System.Collections;
using System.ComponentModel.Design;

namespace HL7MSG
{
    public interface IMessageCreator
    {
        Type GenericType { get; }    
        void SetAckLogger(IAckLogger ackLogger);
        void SetDataBaseDomainClassRelationshipMapper(IDataBaseDomainClassRelationshipMapper mapper);
        void SetDomainClassProperitesMapper(IDomainClassProperitesMapper mapper);
        void SetMessageDataBaseAccess(IMessageDataBaseAccess persister);
        void SetErrorLogger(IErrorLogger logger);
        void SetGenericTypeQuery(ITableQuery query);
        void SetMessageTypeVersion(string msgVersion);
        void SetIDirectoryServices(IDirectoryServices service);
        void SetInitializationMessage(string message);
        void SetObjectWithPropertiesAccess(IObjectWithPropertiesAccess access);
        void SetQueueRowEditor(IQueueRowEditor editor);        
        void SetSegmentSeparator(string separator);
        void SetValidator(IValidator validator);

        void Initialize();

        bool CheckAckEvent(string messageType, out string ackTable);
        bool CheckAckStatus(List<QueueRow> queuesList);
        void DeleteTemplatedXML(QueueRow queueRow);

        /// <summary>
        /// Create returns the message and, through clientData, an object that OutboundThread later
        /// passes to MapAckIfNeed together with the ACK read for that message; it is not passed on
        /// when no ACK arrived.
        /// </summary>
        IHL7.IMessage Create(string messageType, string startTable, string startColumn, string startNumber, string queueID, string appName,
            string appFacility, out object clientData);

        List<QueueRow> GetMessagesQueue();

        string GetMessageVersion();
        string GetFlavourLocation();
        IHL7.IMessage InsertMSHIntoMessage(IHL7.IMessage msg, ConfigurationHandler config);
        IHL7.MessageStatus ProcessAlternativeResponse(IHL7.IMessage ack, QueueRow row, string msgStr);
        bool ProcessMessageType(string messageType, out string eventType, out string event_table);
        QueueRow UpdateMessagesQueue(QueueRow row);
        bool UpdateQueueRow(QueueRow queueRow);
        /// <summary>
        /// OutboundThread treats an empty string here as the normal case of checking the MSA
        /// segment; any other value is the expected response type, compared with carets removed,
        /// and that response is then judged by ProcessAlternativeResponse.
        /// </summary>
        string WaitForAlternativeResponse();
        List<QueueRow> MultipleQueueForRemoteApplicationsList(List<QueueRow> queue);
        void MapAckIfNeed(object clientData, IHL7.IMessage ack, string msgAckStr);
    }

    /// <summary>
    /// These interfaces declare no members, so they only mark the types passed to the matching
    /// setters.
    /// </summary>
    public interface IErrorLogger
    { 
    }

    public interface IAckLogger 
    { 
    }

    public interface IValidator 
    {
    }

    public interface ITableQuery
    { 
    }

    public interface IQueueRowEditor 
    {
    }

    public interface IObjectWithPropertiesAccess
    {
        object GetProperty(string name);
    }

    public interface IMessageDataBaseAccess 
    {
        QueueRow GetNextQueueRow();
        QueueRow GetRow(long queueId);
        IList<QueueRow> GetRowsForAllOtherAppications(string[] selectedAppNames);
        IList<QueueRow> GetRowsForSelectedAppications(string[] selectedAppNames);
        bool GetRowByEventID(string queueID, out QueueRow row);
        bool UpdateQueueRow(QueueRow queueRow);
        bool MessageExists(string  queueID, out int count);
        ArrayList GetPipeTypeList();
    }



    public interface IDirectoryServices
    {
        /// <summary>
        /// The callbacks are write-only, so a caller can install handlers but cannot read back the
        /// one in place.
        /// </summary>
        GetNextObjectElementHandler GetNextObjectElementDelegate{ set; }
        ElementFoundHandler ElementFoundDelegate { set; }
        ElementProcessedHandler ElementProcessedDelegate { set; }
        ElementProcessingFailedHandler ElementProcessingFailedDelegate { set; }
    }

    public interface IDomainClassProperitesMapper
    {
        object GetProperty(string messageType, string edPropName, ConfigurationParser xml);
    }

    public interface IDataBaseDomainClassRelationshipMapper
    {
        object GetReference(string messageType, string edRef, ConfigurationParser xml);
    }

    
}
