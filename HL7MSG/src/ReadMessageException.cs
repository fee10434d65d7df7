/*
 * Exception that carries the message object the reader produced, possibly only partly read, so
 * that ServiceRequest can still build an error reply from it.
 */
using System;
using IHL7;

namespace HL7MSG
{
    public class ReadMessageException : System.ApplicationException
    {
        private IMessage _msg;

        public ReadMessageException(IMessage msg, string errorMessage) : base(errorMessage)
        {
            _msg = msg;
        }

        public IMessage Msg { get { return _msg; } }
    }
}
