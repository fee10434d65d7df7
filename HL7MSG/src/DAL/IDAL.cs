/*
 * Declares the data-access contracts. IDALReader returns the next unprocessed queue row, main
 * message records and one segment record per segment type, each looked up by a long id, plus lists
 * filtered by status and time or by a date range. IDALWriter saves status changes and each segment
 * type, and has begin, commit and rollback calls alongside them. IDALSession is disposable and
 * reports whether the tables exist.
 */
using System;
using System.Collections.Generic;

using System.Data.Odbc;
using IHL7;
using System.Collections;

namespace DAL
{
    public interface IDALReader
    {
        void Close();

        QueueRow GetOneUnProcessedMessage();

        void ResetMessageCycle();

        HL7MessageMain GetMainMessage(long id);

        HL7MessageMain GetLastMainMessage();

        HL7OBX  GetOBXSegment(long id);

        HL7MSA GetMSASegment(long id);

        HL7PV1 GetPV1Segment(long id);

        HL7ERR GetERRSegment(long id);

        HL7PID GetPIDSegment(long id);

        HL7OBR GetOBRSegment(long id);

        HL7RF1 GetRF1Segment(long id);

        HL7ORC GetORCSegment(long id);

        HL7SCH GetSCHSegment(long id);

        HL7TQ1 GetTQ1Segment(long id);

        HL7ROL GetROLSegment(long id);

        HL7MessageView GetMainMessageView(long id);
        IList GetMainMessageListByStatusTimeAgent(int moduleCode, long status, DateTime endTime, byte ProcessInterval);

        /// <summary>
        /// The date-range lists take their bounds as strings, so the expected text format is set by
        /// the implementation.
        /// </summary>
        IList GetSortedMessagesNewestFirst(string date1, string date2);

        IList GetSortedMessagesNewestFirstFullPack(string date1, string date2);

        HL7TQ1 GetTQ1SegmentViewByMessageID(long Id);

        IList GetChildMessagesIDList(long messageId, MessageLevel messageLevel);
    }

    public interface IDALWriter
    {
        void Close();

        void BeginTransaction();

        void CommitTransaction();

        void RollbackTransaction();

        void UpdateMessageStatus(long status, DateTime endTime);

        void UpdateMessageStatus(long id, long status, DateTime endTime, byte processInterval);

        void UpdateMainMessage(HL7MessageMain msg);

        void UpdatePV1Message(HL7PV1 msg);

        void UpdatePIDMessage(HL7PID msg);

        void UpdateOBXMessage(HL7OBX msg);

        void UpdateMSAMessage(HL7MSA msg);

        void UpdateORCMessage(HL7ORC msg);

        void UpdateOBRMessage(HL7OBR msg);

        void UpdateRF1Message(HL7RF1 msg);

        void UpdateSCHMessage(HL7SCH msg);

        void UpdateTQ1Message(HL7TQ1 msg);

        void UpdateROLMessage(HL7ROL msg);
    }

    /// <summary>
    /// Extending IDisposable lets a session sit in a using block, which disposes it when the block
    /// exits, even on an exception.
    /// </summary>
    public interface IDALSession : IDisposable
    {
        void Close();
        bool TablesExist();
    }
}
