/*
 * Tests MLPParser's MLLP framing end to end over a real loopback TCP pair. The client side is
 * MLPClientConnecion and the server side is MLPServerConnection on the accepted socket. One
 * connection carries a request and its ACK, a message split over several writes after stray bytes,
 * non-HL7 text, an oversized message, and a send that would exceed the length limit. Config builds
 * the ConfigurationHandler that both sides read, and ServiceTests reuses it.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using HL7Library;
using HL7MSG;
using IHL7;
using Xunit;

namespace HL7Engine.Tests
{
    /// <summary>MLLP framing of MLPParser, through the server and client connections of the service.</summary>
    public class MllpTests
    {
        /// <summary>
        /// The one-byte start and two-byte end of the envelope, passed to every send and read call.
        /// </summary>
        static readonly byte[] Prefix = { 0x0B }, Suffix = { 0x1C, 0x0D };

        /// <summary>
        /// The helper writes a minimal exe config holding the message version, the segment
        /// separator and MaxMessageLength, and opens it as a mapped exe configuration, so the
        /// handler reads these settings without the service's own config file.
        /// </summary>
        public static ConfigurationHandler Config(int maxMessageLength)
        {
            string file = Path.Combine(Programs.NewFolder("config"), "HL7Service.exe.config");
            File.WriteAllText(file, "<configuration><appSettings>" +
                "<add key=\"MessagesVersion\" value=\".v25\"/><add key=\"SegmentSeparator\" value=\"0xD\"/>" +
                "<add key=\"MaxMessageLength\" value=\"" + maxMessageLength + "\"/></appSettings></configuration>");
            return new ConfigurationHandler(ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = file }, ConfigurationUserLevel.None));
        }

        [Fact]
        public void SendsAndReadsMessagesInTheConfiguredEnvelope()
        {
            // With a limit of 400 characters the sample ADT fits, and the same message with 400
            // extra characters does not.
            ConfigurationHandler config = Config(400);
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            TcpClient client = new TcpClient();
            // Port 0 lets the listener pick a free port, which the client then connects to.
            client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            MLPClientConnecion connection = new MLPClientConnecion(client);
            using (IServerConnection server = new MLPServerConnection(listener.AcceptSocket()))
            using (connection)
            {
                IClientConnection sender = connection;
                string app, facility, text;
                bool xml;

                // a message out of the client, in one envelope, read by the server
                sender.SendRequest(HL7CoreTests.Parse(HL7CoreTests.Adt), Prefix, Suffix, config.MaxMessageLength);
                // The server returns the parsed message plus the raw text and the sending
                // application and facility taken from its MSH. xml is false for pipe-delimited
                // text.
                IMessage msg = server.ReadRequest(config, Prefix, Suffix, out app, out facility, out xml, out text);
                Assert.Equal(HL7CoreTests.Adt, text);
                Assert.Equal("ADT^A01", msg.GetMessageType());
                Assert.Equal(new[] { "SENDER", "SFAC" }, new[] { app, facility });
                Assert.False(xml);

                // the answer back to the client
                server.SendResponse(new AckBuilder(".v25", "\r").BuildAckMessage(msg), Prefix, Suffix, config.MaxMessageLength, false);
                IMessage ack = sender.ReadResponse(config, Prefix, Suffix, out text);
                // The first call reads MSH and the next moves to MSA, whose field 1 holds the
                // acknowledgement code.
                ack.ReadFirstSegm();
                ack.ReadNextSegment();
                Assert.Equal("AA", ack.ReadFieldValue(1));

                // a message that comes in several reads, after bytes outside any envelope
                NetworkStream stream = client.GetStream();
                // Bytes before the start byte are dropped, and the message is split mid-field over
                // three writes, with sleeps so that each write arrives as its own read.
                foreach (string part in new[] { "noise\x0BMSH|^~\\&|LAB|L1|||20", "24||ORU^R01|5|P|2.5\rPID|1||7", "\r\x1C\x0D" })
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(part);
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                    Thread.Sleep(50);
                }
                msg = server.ReadRequest(config, Prefix, Suffix, out app, out facility, out xml, out text);
                Assert.Equal("ORU^R01", msg.GetMessageType());
                Assert.Equal("LAB", app);

                // text that isn't HL7 gives ReadMessageException, so an error ACK is sent
                byte[] hello = Encoding.UTF8.GetBytes("\x0BHELLO\x1C\x0D");
                stream.Write(hello, 0, hello.Length);
                // The framing is complete but the contents are not HL7, and the parser raises
                // ReadMessageException rather than returning null.
                Assert.Throws<ReadMessageException>(() => server.ReadRequest(config, Prefix, Suffix, out app, out facility, out xml, out text));

                // a message longer than MaxMessageLength is not read
                byte[] tooLong = Encoding.UTF8.GetBytes("\x0B" + HL7CoreTests.Adt + new string('X', 400) + "\x1C\x0D");
                stream.Write(tooLong, 0, tooLong.Length);
                // A message over MaxMessageLength is read off the stream and discarded, and the
                // call returns null instead of a message.
                Assert.Null(server.ReadRequest(config, Prefix, Suffix, out app, out facility, out xml, out text));

                // and one that doesn't fit is not sent: the sender gets the error
                Thread.Sleep(200);
                int waiting = server.Available;
                // The limit of message length plus two is less than the framed size, so the send
                // is refused with an ApplicationException before any byte is written.
                Assert.Throws<ApplicationException>(() => sender.SendRequest(HL7CoreTests.Parse(HL7CoreTests.Adt), Prefix, Suffix, HL7CoreTests.Adt.Length + 2));
                Thread.Sleep(200);
                // The unchanged byte count shows the refused send put nothing on the wire.
                Assert.Equal(waiting, server.Available);
            }
            listener.Stop();
        }
    }
}
