using System;
using System.Text;
using IHL7;

namespace HL7MSG
{
    partial class MLPParser
    {
        ///<summary>
        /// This method converts the bytes between the envelope markers (start to end, both
        /// included) to a message: XML v2 text through XMessage, else HL7 text through the flavor.
        /// A text that can't be parsed throws ReadMessageException, so an error ACK is sent.
        ///</summary>
        private static IMessage Wire2Message(byte[] buffer, int start, int end, out bool XMLArrived, out string msgStr)
        {
            msgStr = Encoding.UTF8.GetString(buffer, start, end - start + 1);
            XMLArrived = false;
            // Reading flv first also creates _xMess.
            IMessage msg = flv.CreateMessage();
            try
            {
                if (msgStr.TrimStart().StartsWith("<"))
                {
                    XMLArrived = true;
                    return _xMess.XMLV2HL7(msgStr, false);
                }
                msg.Read(msgStr.Replace("\r\n", "\r"));
                return msg;
            }
            catch (Exception ex)
            {
                throw new ReadMessageException(msg, ex.Message);
            }
        }
    }
}
