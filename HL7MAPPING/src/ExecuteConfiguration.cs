/*
 * Stores twelve string settings given to one constructor and exposes each through a get-only
 * property, so none can be changed through the public members after construction. Nothing is
 * validated or derived: each property returns exactly the string that was passed in, null or empty
 * values included.
 */
using System.Data.SqlClient;
namespace HL7MAPPING
{
    public class ExecuteConfiguration
    {
        private string _EncodingCharacters;
        public string EncodingCharacters
        {
            get { return _EncodingCharacters;}
        }

        private string _SendingApplication;
        public string SendingApplication
        {
            get { return _SendingApplication; }
        }


        private string _SendingFacility;
        public string SendingFacility
        {
            get { return _SendingFacility; }
        }

        private string _ReceivingApplication;
        public string ReceivingApplication
        {
            get { return _ReceivingApplication; }
        }

        private string _ReceivingFacility;
        public string ReceivingFacility
        {
            get { return _ReceivingFacility; }
        }

        private string _Security;
        public string Security
        {
            get { return _Security; }
        }

        private string _EventType;
        public string EventType
        {
            get { return _EventType; }
        }

        private string _MessageControlID;
        public string MessageControlID
        {
            get { return _MessageControlID; }
        }

        private string _ProcessingID;
        public string ProcessingID
        {
            get { return _ProcessingID; }
        }

        private string _VersionID;
        public string VersionID
        {
            get { return _VersionID; }
        }

        private string _SequenceNumber;
        public string SequenceNumber
        {
            get { return _SequenceNumber; }
        }

        private string _ContinuationPointer;
        public string ContinuationPointer
        {
            get { return _ContinuationPointer; }
        }

        //-------
        public ExecuteConfiguration(string encodingCharacters, string sendingApplication, string sendingFacility, string receivingApplication, string receivingFacility, string security, string eventType, string messageControlID, string processingID, string versionID, string sequenceNumber, string continuationPointer)
        {
            // Parameters are assigned by position, so callers must follow the declared order.
            // Swapping two neighbours, such as the sending and receiving facility, still compiles
            // because every parameter is a string.
            _EncodingCharacters = encodingCharacters;
            _SendingApplication = sendingApplication;
            _SendingFacility = sendingFacility;
            _ReceivingApplication = receivingApplication;
            _ReceivingFacility = receivingFacility;
            _Security = security;
            _EventType = eventType;
            _MessageControlID = messageControlID;
            _ProcessingID = processingID;
            _VersionID = versionID;
            _SequenceNumber = sequenceNumber;
            _ContinuationPointer = continuationPointer;
        }

    }
}
