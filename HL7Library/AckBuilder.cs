using System;
using System.Text.RegularExpressions;
using IHL7;

namespace HL7Library
{
    /// <summary>
    /// Builds the acknowledgement (ACK) of an incoming message: MSA-1 AA, AE or AR, MSA-2 the
    /// incoming MSH-10, the error text in MSA-3 and an ERR segment. The incoming message may be
    /// null or empty when it could not be parsed.
    /// </summary>
    public class AckBuilder
    {
        public enum ErrorType { MessageParseFailed, BasicSecurityCheckFailed, MessageTypeNotSupported }
        public enum AckCode { AppAck, AppError, AppReject }

        private string _msgVersion;
        private string _segmentSeparator;

        public string Facility { get; set; }
        public string ApplicationName { get; set; }
        /// <summary>
        /// Takes the ACK's sending application and facility from the receiving ones of the
        /// incoming message instead of ApplicationName and Facility.
        /// </summary>
        public bool GetSendingFromIncomingMessage { get; set; }

        public AckBuilder(string msgVersion, string segmentSeparator)
        {
            _msgVersion = msgVersion;
            _segmentSeparator = segmentSeparator;
            Facility = "";
            ApplicationName = "";
        }

        public IMessage BuildAckMessage(IMessage incoming)
        {
            return Build(incoming, "AA", null, "");
        }

        public IMessage BuildErrorMessage(IMessage incoming, ErrorType errorType, string text)
        {
            return Build(incoming, "AE", errorType, text);
        }

        public IMessage BuildRejectMessage(IMessage incoming, ErrorType errorType, string text)
        {
            return Build(incoming, "AR", errorType, text);
        }

        /// <summary>
        /// HL7 table 0357 code of each error.
        /// </summary>
        private static string ErrorCode(ErrorType errorType)
        {
            switch (errorType)
            {
                case ErrorType.MessageParseFailed: return "100^Segment sequence error^HL70357";
                case ErrorType.MessageTypeNotSupported: return "200^Unsupported message type^HL70357";
                default: return "207^Application internal error^HL70357";
            }
        }

        private IMessage Build(IMessage incoming, string ackCode, ErrorType? errorType, string text)
        {
            // MSH-3 .. MSH-6, MSH-9 trigger, MSH-10 .. MSH-12 of the incoming message
            string[] msh = new string[13];
            bool parsed = incoming != null && incoming.ReadFirstSegm() == "MSH";
            if (parsed)
            {
                for (int i = 3; i <= 12; i++)
                    msh[i] = incoming.ReadFieldValue(i);
            }
            string[] type = (msh[9] ?? "").Split('^');
            // without an incoming version, the flavor's: ".v25" gives "2.5"
            string version = msh[12];
            if (string.IsNullOrEmpty(version))
            {
                version = "";
                foreach (char digit in Regex.Replace(_msgVersion, "[^0-9]", ""))
                    version += (version == "" ? "" : ".") + digit;
            }

            string sendingApp = ApplicationName, sendingFacility = Facility;
            if (GetSendingFromIncomingMessage && parsed)
            {
                sendingApp = msh[5];
                sendingFacility = msh[6];
            }

            string text7 = (text ?? "").Replace("|", " ").Replace("\r", " ").Replace("\n", " ");
            string ack = "MSH|^~\\&|" + sendingApp + "|" + sendingFacility + "|" + msh[3] + "|" + msh[4] + "|" +
                DateTime.Now.ToString("yyyyMMddHHmmss") + "||ACK" + (type.Length > 1 ? "^" + type[1] + "^ACK" : "") + "|" +
                DateTime.Now.ToString("yyyyMMddHHmmssfff") + "|" + (string.IsNullOrEmpty(msh[11]) ? "P" : msh[11]) + "|" + version + _segmentSeparator +
                "MSA|" + ackCode + "|" + msh[10] + (text7 != "" ? "|" + text7 : "") + _segmentSeparator;
            if (errorType != null)
                ack += "ERR|||" + ErrorCode(errorType.Value) + "|E||||" + text7 + _segmentSeparator;

            string folder = Environment.GetCommandLineArgs()[0];
            folder = folder.Remove(folder.LastIndexOf("\\") + 1);
            IMessage msg = FlavorFactory.CreateFlavor(folder, _msgVersion, _segmentSeparator).CreateMessage();
            msg.Read(ack);
            return msg;
        }
    }
}
