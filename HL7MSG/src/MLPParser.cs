/*
 * Frames HL7 messages for a TCP stream between configurable envelope start and end bytes. Sending
 * builds one byte array of start, body and end, where the body is either the raw HL7 written by
 * the message itself or its XML form as UTF-8. Receiving reads one byte at a time up to the start
 * marker, then again up to the end marker, and parses the bytes between. Version and segment
 * separator are shared statics that ReadMessage replaces from the configuration before it parses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IHL7;
using System.IO;
using HL7Library;

namespace HL7MSG
{
    ///<summary>
    /// This class serializes XHL messages into and out of an NetStream stream
    ///</summary>
    partial class MLPParser
    {
        static private string _msgVers = ".251";
        static private string _SegmentSeparator = "\r";

        static private IFlavor _flv = null;
        static private IFlavor flv
        {
            get
            {
                if (_flv == null)
                {
                    // The flavor and _xMess are built together on first use from the executable's
                    // folder, so C:\svc\app.exe gives C:\svc\; they keep the version and separator
                    // in force at that moment.
                    string appPath = System.Environment.GetCommandLineArgs()[0];
                    appPath = appPath.Remove(appPath.LastIndexOf("\\") + 1);
                    _flv = FlavorFactory.CreateFlavor(appPath, _msgVers, _SegmentSeparator);
                    _xMess = new XMessage(appPath, _msgVers, System.IO.Path.Combine(appPath, "hl7types.xml"), _SegmentSeparator);
                }
                return _flv;
            }
        }

        static private XMessage _xMess = null;

        ///<summary>
        /// This method determines if an array of bytes marks the begining of an HL7 messages
        ///</summary>
        public static bool IsEnvelopeStart(byte[] buffer, byte[] envelopStart)
        {
            // Compares only the first envelopStart.Length bytes, so buffer must be at least that
            // long; an empty marker always matches.
            for (int i = 0; i < envelopStart.Length; i++)
            {
                if (buffer[i] != envelopStart[i])
                {
                    return false;
                }
            }
            return true;
        }

        public static int FindMarker(byte[] data, int len, byte[] marker)
        {
            // Compares the marker against the last marker.Length bytes of data[0..len), working
            // backwards from the end, and returns where the marker starts, or -1. With a 2-byte
            // marker and len 12, a match returns 10.
            int byteIndx = marker.Length - 1;
            int dataIndx = len - 1;
            while (byteIndx >= 0)
            {
                if (data[dataIndx--] != marker[byteIndx--])
                {
                    return -1;
                }
            }
            return dataIndx + 1;
        }

        ///<summary>
        /// This method converts an XHL message to serial format
        ///
        /// This method encapsulates an HL7 message with custom start and end bytes.
        ///</summary>
        public static byte[] Message2Wire(IHL7.IMessage msg, byte[] _envelopStart, byte[] _envelopEnd, int MaxMessageLength, bool SendAsXML)
        {
            if (SendAsXML)
            {
                return XML2Wire(_xMess.HL7XMLV2(msg).OuterXml, _envelopStart, _envelopEnd, MaxMessageLength);

            }
            else
            {
                // The message must fit in MaxMessageLength with the envelope bytes included.
                byte[] seqBuffer = new byte[MaxMessageLength];
                // The body is written straight after the start bytes into the room left between
                // both envelopes, and the end bytes go right after the count that the write
                // reports.
                _envelopStart.CopyTo(seqBuffer, 0);
                int numBytesWritten = 0;
                try
                {
                    unsafe
                    {
                        fixed (byte* byte_seq = seqBuffer)
                        {
                            // If writing throws, nothing is sent and the caller gets the error.
                            numBytesWritten = msg.WriteHL7Message(byte_seq + _envelopStart.Length, MaxMessageLength - _envelopStart.Length - _envelopEnd.Length);
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new ApplicationException("Failed to write the message: " + ex.Message, ex);
                }
                _envelopEnd.CopyTo(seqBuffer, _envelopStart.Length + numBytesWritten);

                // The result is trimmed to the bytes used: a 1-byte start, 100 written bytes and a
                // 2-byte end give 103 bytes.
                byte[] msgBytes = new byte[_envelopStart.Length + numBytesWritten + _envelopEnd.Length];
                for (int i = 0; i < msgBytes.Length; i++)
                {
                    msgBytes[i] = seqBuffer[i];
                }
                return msgBytes;
            }
        }

        public static byte[] XML2Wire(string XMLText, byte[] _envelopStart, byte[] _envelopEnd, int MaxMessageLength)
        {
            byte[] xmlBytes = System.Text.Encoding.UTF8.GetBytes(XMLText);
            int msgByteLen = _envelopStart.Length + xmlBytes.Length + _envelopEnd.Length;
            byte[] msgBytes = new byte[msgByteLen];
            _envelopStart.CopyTo(msgBytes, 0);
            xmlBytes.CopyTo(msgBytes, _envelopStart.Length);
            _envelopEnd.CopyTo(msgBytes, _envelopStart.Length + xmlBytes.Length);
            return msgBytes;
        }

        private static int ReadTo(INetStream stream, byte[] bufferData, int maxLen, byte[] marker)
        {
            // Reads single bytes, so nothing past the marker is taken from the stream. It returns
            // the marker's start index, 0 when the marker is at the very start of the buffer, and
            // -1 on end of stream or once maxLen bytes are read without a match.
            int bytesRead = 0;
            int MarkerIndex = -1;
            while (MarkerIndex == -1)
            {
                int received = stream.Read(bufferData, bytesRead, 1);
                if (received <= 0)
                {
                    return -1;
                }
                bytesRead += received;
                if (bytesRead >= marker.Length)
                {
                    MarkerIndex = FindMarker(bufferData, bytesRead, marker);
                }
                if (MarkerIndex > 0)
                {
                    return MarkerIndex;
                }
                if (bytesRead == maxLen)
                {
                    return -1;
                }
            }
            return MarkerIndex;
        }



        public static IHL7.IMessage ReadMessage(INetStream stream, ConfigurationHandler config, byte[] envelopStart, byte[] envelopEnd, int MaxMessageLength,
                                          out string SendAppName, out string SendAppFacility, out bool XMLArrived, out string msgStr)
        {
            msgStr = "";
            SendAppName = null;
            SendAppFacility = null;
            XMLArrived = false;

            byte[] buffer = new byte[MaxMessageLength];
            // PrefixIndex counts the stray bytes seen before the start marker, and 0 means the
            // stream began with it; three stray bytes before a one-byte start give 3, which is
            // only logged.
            int PrefixIndex = ReadTo(stream, buffer, MaxMessageLength, envelopStart);
            if (PrefixIndex == -1)
            {
                Logger.Error("Failed to find envelope start when reading from stream. Got this: " + System.BitConverter.ToString(buffer, 0, MaxMessageLength), null, (int)EventIDs.FailedToFindEnvelopeStart);
                return null;
            }
            else if (PrefixIndex > 0)
            {
                Logger.Information("Got this on stream while searching for enevlope start: " + System.BitConverter.ToString(buffer, 0, PrefixIndex), (int)EventIDs.EnvelopStartIsNotZero);
            }

            // The second read starts again at index 0 and overwrites the start envelope, so the
            // body ends up at buffer[0..SuffixIndex), and SuffixIndex 0 means an empty envelope.
            int SuffixIndex = ReadTo(stream, buffer, MaxMessageLength, envelopEnd);
            if (SuffixIndex == -1)
            {
                Logger.Error("Failed to find envelope end when reading from stream. Got this: " + System.BitConverter.ToString(buffer, 0, MaxMessageLength), null, (int)EventIDs.FailedToFindEnvelopeEnd);
                return null;
            }
            else if (SuffixIndex > 0)
            {
                _msgVers = config.MessagesVersion;
                _SegmentSeparator = config.SegmentSeparator;
                msgStr = "";

                IHL7.IMessage msgIn = Wire2Message(buffer, 0, SuffixIndex - 1, out XMLArrived, out msgStr);
                if (msgIn == null)
                {
                    throw new System.ApplicationException("Failed to parse message: " + msgStr);
                }
                // The sender's application and facility are taken from the parsed message text for
                // the caller.
                config.ParseSendingApplicationData(msgIn.ToString(), out SendAppName, out SendAppFacility);
                return msgIn;
            }
            else
            {
                Logger.Error("Empty envelope", null, (int)EventIDs.EmptyEnvelope);
                return null;
            }
        }
    }
}
