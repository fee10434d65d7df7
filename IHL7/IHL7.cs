namespace IHL7
{
    /// <summary>
    /// One HL7 v2 message of a flavor (a definition version): parsed from ER7 text, walked segment by
    /// segment, and written as ER7 or as the XML that the mapping engine and the editor read.
    /// </summary>
    public interface IMessage
    {
        /// <summary>Parses ER7 text (segments split by the flavor's segment separator).</summary>
        void Read(string message);
        /// <summary>MSH-9 message type and trigger event, e.g. "ADT^A01".</summary>
        string GetMessageType();
        /// <summary>Moves to the first segment and gives its name ("" when there is none).</summary>
        string ReadFirstSegm();
        /// <summary>Moves to the next segment and gives its name ("" at the end).</summary>
        string ReadNextSegment();
        /// <summary>Field of the current segment by its HL7 number (MSH-1 is the field separator).</summary>
        string ReadFieldValue(int field);
        /// <summary>The message as XML: root HL7, groups and segments, one element per field.</summary>
        string WriteXML();
        /// <summary>The empty structure of an event (type without ^) in the same XML shape.</summary>
        string WriteMessageStructureToXML(string eventType);
        /// <summary>Writes the ER7 bytes; returns their count, throws when maxLength is too small.</summary>
        unsafe int WriteHL7Message(byte* buffer, int maxLength);
    }

    /// <summary>A set of definitions of one HL7 version that creates messages.</summary>
    public interface IFlavor
    {
        IMessage CreateMessage();
    }

    /// <summary>States of a queue row (que_status). Triggers insert 2; 6 is retried.</summary>
    public enum MessageStatus
    {
        DONE = 1,
        Waiting = 2,
        Processing = 3,
        Sent = 4,
        ERROR = 5,
        SendingFailed = 6
    }
}
