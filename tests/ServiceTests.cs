/*
 * Tests the HL7 service as a whole. Each Service instance copies the shipped executable,
 * configuration, rules and SQLite database from bin into a folder of its own, adjusts the settings
 * and starts HL7Service through its non-public lifecycle methods. Inbound tests send MLLP-framed
 * ADT messages with Send and read back MSA-1. Outbound tests insert RESULT rows and watch fake
 * Remote applications and the HL7_QUEUE table. Logger's static event collects log text where
 * assertions need it. Because Create changes the process working directory and the database is
 * copied per test, the class runs in the serial "DB" collection, and Dispose stops the threads and
 * restores the directory.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using HL7MSG;
using Xunit;

namespace HL7Engine.Tests
{
    /// <summary>
    /// The service: its start from bin/, which the licence check ends here, and its jobs behind
    /// that check, started as Main starts them (RZHL7Service with StartAsService false → HL7Service)
    /// on a copy of the shipped configuration, rules and database.
    /// </summary>
    [Collection("DB")]
    public class ServiceTests
    {
        /// <summary>
        /// The helper builds an ADT message with sender as MSH-3, control id M1, patient id P1 in
        /// PID-3 and the given name in PID-5, ending each segment with a carriage return.
        /// </summary>
        public static string Adt(string sender, string evType = "ADT^A01", string patient = "DOE^JOHN")
        {
            return "MSH|^~\\&|" + sender + "|HOSPITAL|HL7SERVICE|LOCAL|20240101120000||" + evType + "|M1|P|2.5\r" +
                "EVN|A01|20240101120000\rPID|1||P1||" + patient + "||19700101|M\rPV1|1|I\r";
        }

        /// <summary>Sends the messages one after another on one connection, each in the MLLP envelope, and returns MSA-1 of the answers, joined by commas.</summary>
        static string Send(int port, params string[] messages)
        {
            // The connect is retried because the listener may not be up yet right after the start.
            TcpClient client = null;
            // the inbound thread listens a moment after the start
            WaitFor(() => { try { client = new TcpClient("127.0.0.1", port); return true; } catch (SocketException) { return false; } }, "the listener");
            using (client)
            {
                // A 30-second receive timeout makes a missing answer fail the test instead of
                // hanging it.
                client.ReceiveTimeout = 30000;
                NetworkStream stream = client.GetStream();
                // string.Join pulls from Select in order, so each message is written and its
                // answer read before the next is sent.
                return string.Join(",", messages.Select(message =>
                {
                    byte[] bytes = Encoding.UTF8.GetBytes("\x0B" + message + "\x1C\x0D");
                    stream.Write(bytes, 0, bytes.Length);
                    // The answer's MSA segment is found by prefix. Without one, msa is empty,
                    // field 1 comes back as null, and the joined text has an empty entry.
                    string msa = ReadFrame(stream).Split('\r').FirstOrDefault(s => s.StartsWith("MSA|")) ?? "";
                    return msa.Split('|').ElementAtOrDefault(1);
                }));
            }
        }

        /// <summary>
        /// Bytes are read until the end byte or the end of the stream, with start bytes dropped and
        /// each byte cast straight to char. The byte after the end byte stays unread and is
        /// returned at the head of the next frame read from the same stream.
        /// </summary>
        static string ReadFrame(Stream stream)
        {
            var text = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) != -1 && b != 0x1C)
                if (b != 0x0B)
                    text.Append((char)b);
            return text.ToString();
        }

        internal static void WaitFor(Func<bool> condition, string what)
        {
            // Polls every 200 ms and fails the assertion after 30 seconds.
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < 30, "timed out waiting for " + what);
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// The service in a folder of its own (the working directory, as bin/ is for HL7Service.exe)
        /// holding the shipped files; settings changed through the Configuration, as the configuration
        /// program saves them.
        /// </summary>
        internal sealed class Service : IDisposable
        {
            /// <summary>
            /// The per-test folder becomes the working directory in Create, so the service finds
            /// its configuration, rules and database there.
            /// </summary>
            public readonly string Folder = Programs.NewFolder("service");
            /// <summary>
            /// The listener port comes from FreePort, so tests can run without clashing with any
            /// fixed port.
            /// </summary>
            public readonly int Port = Programs.FreePort();
            public readonly Configuration Config;
            public HL7Service.HL7Service Instance;
            /// <summary>
            /// The directory in effect before Create changes it, restored in Dispose.
            /// </summary>
            readonly string _oldDirectory = Environment.CurrentDirectory;

            public Service(string moreApplications = "")
            {
                // The files copied are the ones the service reads from its working directory: the
                // executable and config, the default mapping, the database and the v2.5 definition
                // files.
                foreach (string file in new[] { "HL7Service.exe", "HL7Service.exe.config", "built_in_mapping.HL7KIT", "DicomServer.db", "msgRules.v25", "segDefs.v25", "hl7types.xml" })
                    File.Copy(Path.Combine(Programs.Bin, file), Path.Combine(Folder, file));
                string configFile = Path.Combine(Folder, "HL7Service.exe.config");
                // Extra remote application <add> elements are spliced in by text, just before the
                // closing RemoteApplications tag, before the configuration is opened.
                File.WriteAllText(configFile, File.ReadAllText(configFile).Replace("</RemoteApplications>", moreApplications + "</RemoteApplications>"));
                Config = ConfigurationManager.OpenExeConfiguration(Path.Combine(Folder, "HL7Service.exe"));
                // One-second polling, no retry delay and two retries keep the outbound tests
                // short.
                Set("ListenerPort", Port).Set("OutPollSeconds", 1).Set("RetryFrequency", 0).Set("MaximumRetries", 2);
            }

            /// <summary>
            /// The key must already exist in the shipped file, because the settings indexer gives
            /// no element to set otherwise. Returning this allows chained calls.
            /// </summary>
            public Service Set(string key, object value)
            {
                Config.AppSettings.Settings[key].Value = value.ToString();
                return this;
            }

            public RemoteApplicationElement Application(int index)
            {
                // The element belongs to Config, so edits made to it before Create are written by
                // Config.Save there.
                return new ConfigurationHandler(Config).Remote_Applications_List[index];
            }

            public HL7Service.HL7Service Create(bool asService = false)
            {
                // Saving first makes the service, which reads the file from its working directory,
                // see every Set and Application change.
                Config.Save();
                Environment.CurrentDirectory = Folder;
                // RZHL7Service is not public, so it is found by name and built with its non-public
                // constructor, as Main builds it.
                Type worker = typeof(HL7Service.HL7Service).Assembly.GetType("HL7Service.RZHL7Service");
                object rz = Activator.CreateInstance(worker, true);
                worker.GetProperty("StartAsService").SetValue(rz, asService);
                // The new service is kept in Instance so that Call, JoinThreads and Dispose act on
                // it.
                return Instance = new HL7Service.HL7Service((IServiceWorker)rz);
            }

            public void Call(string method, params object[] args)
            {
                // The lifecycle methods, such as OnStart and OnStop, are non-public instance
                // methods and are invoked through reflection.
                typeof(HL7Service.HL7Service).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Instance, args);
            }

            public Service Start()
            {
                Create();
                Call("OnStart", new object[] { new string[0] });
                return this;
            }

            SQLiteConnection Open()
            {
                // The 30-second default timeout makes test queries wait for locks held by the
                // service's own connections to the same file.
                var conn = new SQLiteConnection("Data Source=" + Path.Combine(Folder, "DicomServer.db") + "; Version=3; Default Timeout=30;");
                conn.Open();
                return conn;
            }

            public object Scalar(string sql)
            {
                using (SQLiteConnection conn = Open())
                using (var cmd = new SQLiteCommand(sql, conn))
                    return cmd.ExecuteScalar();
            }

            /// <summary>A RESULT row: its trigger queues an ORU^R01 for every sending application.</summary>
            public void InsertResult(string value)
            {
                using (SQLiteConnection conn = Open())
                using (var cmd = new SQLiteCommand("INSERT INTO RESULT (patient_id, test_code, value, units) VALUES ('P1', 'GLU', @value, 'mmol/l')", conn))
                {
                    // The value is passed as a parameter, and the other columns are fixed,
                    // matching the PID and OBX content checked later.
                    cmd.Parameters.AddWithValue("@value", value);
                    cmd.ExecuteNonQuery();
                }
            }

            /// <summary>Waits for the threads that Stop aborted, so that none reaches the next start's database.</summary>
            public void JoinThreads()
            {
                foreach (string name in new[] { "inBoundThread", "outBoundThread" })
                {
                    // The service's private inbound and outbound thread objects are read, and then
                    // the worker thread inside each ThreadBase.
                    object thread = typeof(HL7Service.HL7Service).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Instance);
                    if (thread != null)
                        ((Thread)typeof(ThreadBase).GetField("_WorkerThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(thread)).Join(10000);
                }
            }

            public void Dispose()
            {
                // Only a created service is stopped; a test that never called Create has no
                // threads.
                if (Instance != null)
                {
                    Call("OnStop");
                    JoinThreads();
                }
                Environment.CurrentDirectory = _oldDirectory;
                // Clearing the pools closes pooled SQLite connections that still hold the database
                // file.
                SQLiteConnection.ClearAllPools();
            }
        }

        /// <summary>
        /// A remote application on 127.0.0.1: keeps each message it gets and answers it with an ACK
        /// of the code that AnswerCode gives for it, or closes the connection without an answer when that is null.
        /// </summary>
        sealed class Remote : IDisposable
        {
            /// <summary>
            /// A loopback listener on port 0 gets a free port, which Port reads back for the
            /// configuration.
            /// </summary>
            readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            public readonly List<string> Received = new List<string>();
            /// <summary>
            /// The answer code is chosen per message. The default acknowledges every message with
            /// AA.
            /// </summary>
            public Func<string, string> AnswerCode = message => "AA";
            public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

            public Remote()
            {
                _listener.Start();
                // Each connection carries one message: it is read, recorded and answered, and then
                // the client is disposed.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            using (TcpClient client = _listener.AcceptTcpClient())
                            {
                                NetworkStream stream = client.GetStream();
                                string message = ReadFrame(stream);
                                // Received is locked because tests read it from their own thread.
                                lock (Received)
                                    Received.Add(message);
                                string code = AnswerCode(message);
                                if (code == null)
                                    continue;
                                // After splitting MSH on '|', index 9 is MSH-10, the control id,
                                // because MSH-1 is the separator itself. The ACK echoes it in
                                // MSA-2.
                                string controlId = message.Split('\r')[0].Split('|')[9];
                                byte[] ack = Encoding.UTF8.GetBytes("\x0BMSH|^~\\&|HIS|HOSPITAL|HL7SERVICE|LOCAL|20240101120000||ACK^R01^ACK|A" + controlId +
                                    "|P|2.5\rMSA|" + code + "|" + controlId + "\r\x1C\x0D");
                                stream.Write(ack, 0, ack.Length);
                            }
                        }
                    }
                    catch (Exception) { } // stopped
                }) { IsBackground = true }.Start();
            }

            public int Count { get { lock (Received) return Received.Count; } }

            public void Dispose() { _listener.Stop(); }
        }

        [Fact]
        public void StartedFromBinItRefusesWithoutALicence()
        {
            // MONO_EVENTLOG_TYPE set to local and this folder makes mono write event log entries
            // as files here, one folder per source.
            string log = Programs.NewFolder("eventlog");
            var psi = new ProcessStartInfo("mono", "HL7Service.exe -run")
            {
                WorkingDirectory = Programs.Bin, UseShellExecute = false, RedirectStandardOutput = true
            };
            psi.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + log;
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                // Without a licence the run stops before starting its threads, so the console
                // output never says the service is starting.
                Assert.DoesNotContain("Starting service", output);
            }
            // The entries are read from the RZHL7Pro source folder, where the licence refusal is
            // logged.
            string entries = string.Join("\n", Directory.GetFiles(Path.Combine(log, "RZHL7Pro")).Select(File.ReadAllText));
            Assert.Contains("License doesn't exists or not valid", entries);
        }

        [Fact]
        public void InboundMessagesAreMappedIntoTheDatabaseAndAnswered()
        {
            // With outbound disabled only the inbound listener runs.
            using (var service = new Service().Set("OutboundEnabled", false).Start())
            {
                Assert.Equal("AA", Send(service.Port, Adt("HIS")));
                Assert.Equal("P1|DOE|JOHN", service.Scalar("SELECT patient_id || '|' || last_name || '|' || first_name FROM PATIENT"));
                // Text that is not HL7 still gets an AE answer rather than a dropped connection.
                Assert.Equal("AE", Send(service.Port, "HELLO"));
                // no rules for ADT^A08, and UnmappedMessagesACK is off
                Assert.Equal("AE", Send(service.Port, Adt("HIS", "ADT^A08")));
                // Neither rejected message added a patient; only the first ADT^A01 did.
                Assert.Equal(1L, service.Scalar("SELECT COUNT(*) FROM PATIENT"));
            }
        }

        [Fact]
        public void BasicSecurityRejectsUnknownSendersAndUnmappedEventsAreAcknowledgedWhenConfigured()
        {
            // LAB maps by rules of its own, in which ADT^A01 is disabled
            using (var service = new Service("<add RemoteApplicationName=\"LAB\" RemoteApplicationFacility=\"HOSPITAL\" IsActive=\"true\" Receive=\"true\" SendAcknowledge=\"true\" UseSpecificXML=\"true\" AppMappingFile=\"lab.HL7KIT\" />")
                .Set("OutboundEnabled", false).Set("BasicSecurity", 1).Set("UnmappedMessagesACK", true))
            {
                // The LAB rules are the shipped rules with ADTA01 disabled, written before Start
                // so that the service reads them.
                File.WriteAllText(Path.Combine(service.Folder, "lab.HL7KIT"),
                    File.ReadAllText(Path.Combine(service.Folder, "built_in_mapping.HL7KIT")).Replace("<ADTA01 Enabled=\"true\">", "<ADTA01 Enabled=\"false\">"));
                service.Start();
                // STRANGER is not a configured application, so the message is rejected with AR.
                Assert.Equal("AR", Send(service.Port, Adt("STRANGER")));
                Assert.Equal("AA", Send(service.Port, Adt("HIS", "ADT^A08")));
                // each message on a connection gets the answer of its own error
                Assert.Equal("AR,AE", Send(service.Port, Adt("STRANGER"), "HELLO"));
                // LAB's own rules have ADT^A01 disabled, so the message is acknowledged but
                // nothing is written, and PATIENT stays empty.
                Assert.Equal("AA", Send(service.Port, Adt("LAB")));
                Assert.Equal(0L, service.Scalar("SELECT COUNT(*) FROM PATIENT"));
            }
        }

        [Fact]
        public void QueuedRowsAreBuiltSentAndMarkedByTheAnswer()
        {
            // The Remote answers per message. Inbound is off so that only the outbound thread
            // works.
            using (var remote = new Remote())
            using (var service = new Service().Set("InboundEnabled", false))
            {
                // Application 0 is the shipped sending application, HIS, now pointed at the fake
                // remote.
                service.Application(0).RemoteApplicationPort = remote.Port.ToString();
                // AA: Sent; AE and no answer: SendingFailed, sent again up to MaximumRetries times
                remote.AnswerCode = message => message.Contains("|5.5|") ? "AA" : message.Contains("|6.1|") ? "AE" : null;
                // queued before the start: the service takes each row with its application
                foreach (string value in new[] { "5.5", "6.1", "7.0" })
                    service.InsertResult(value);
                // Five tries: one for 5.5, then two each for 6.1 and 7.0 with MaximumRetries 2.
                service.Start();
                WaitFor(() => remote.Count == 5, "five tries");
                // Waiting past two more polls checks that no sixth try follows.
                Thread.Sleep(2500);
                Assert.Equal(5, remote.Count);
                // In queue order the AA row is 4 with one try, and the other two are 6 with two
                // tries each.
                Assert.Equal("4 1,6 2,6 2", service.Scalar("SELECT group_concat(que_status || ' ' || que_retry_count) FROM (SELECT * FROM HL7_QUEUE ORDER BY que_start_value)"));
                // The last row by start value is the 7.0 result, whose connection closed without
                // an ACK.
                Assert.Contains("No ACK was recieved", (string)service.Scalar("SELECT que_last_error_message FROM HL7_QUEUE ORDER BY que_start_value DESC LIMIT 1"));
                string sent;
                lock (remote.Received)
                    sent = remote.Received.Single(m => m.Contains("|5.5|"));
                Assert.Contains("|ORU^R01|", sent);
                Assert.Contains("\rPID|||P1", sent);
                // The RESULT row becomes OBX with its test code, value and units, and the queued
                // patient id fills PID-3.
                Assert.Contains("\rOBX|||GLU||5.5|mmol/l", sent);
                // the ACK is mapped into ACK_LOG by the ACKXXX rules; MSA-2 is the queue row's id
                Assert.Equal("AA|" + service.Scalar("SELECT que_id FROM HL7_QUEUE WHERE que_status = 4"),
                    service.Scalar("SELECT ack_code || '|' || message_control_id FROM ACK_LOG WHERE ack_code = 'AA'"));
            }
        }

        [Fact]
        public void RowsForAnApplicationThatSendsNoAckAreSentOnce()
        {
            using (var remote = new Remote())
            using (var service = new Service().Set("InboundEnabled", false))
            {
                // the application expects no ACK, while ReceiveAcknowledge of the service is on
                service.Application(0).RemoteApplicationPort = remote.Port.ToString();
                service.Application(0).ReceiveAcknowledge = false;
                remote.AnswerCode = message => null;
                service.InsertResult("5.5");
                service.Start();
                // Status 4 is the status the ACKed row reached in the previous test.
                WaitFor(() => Convert.ToInt64(service.Scalar("SELECT que_status FROM HL7_QUEUE")) == 4, "Sent");
                Thread.Sleep(2500);
                Assert.Equal(1, remote.Count);
                // One try, no retry, even though no ACK ever came.
                Assert.Equal("4 1", service.Scalar("SELECT que_status || ' ' || que_retry_count FROM HL7_QUEUE"));
            }
        }

        [Fact]
        public void AnUnreachableApplicationIsTriedOncePerPoll()
        {
            // Logger.LogEvent is static, so the handler is removed in finally to keep later tests
            // from adding to this list.
            var log = new List<string>();
            Logger.LogEventHandler handler = e => { lock (log) log.Add(e.Message); };
            Logger.LogEvent += handler;
            try
            {
                // LeaveConnectionOpened is on while nothing listens on the application's port.
                using (var service = new Service().Set("InboundEnabled", false).Set("LeaveConnectionOpened", true))
                {
                    service.Application(0).RemoteApplicationPort = Programs.FreePort().ToString();
                    service.InsertResult("5.5");
                    service.Start();
                    // Three seconds span about three one-second polls, and the assertion allows
                    // one to five connect errors, so a failed connect is not retried within a
                    // poll.
                    Thread.Sleep(3000);
                    lock (log)
                        Assert.InRange(log.Count(m => m.Contains("An error occurred while connecting")), 1, 5);
                }
            }
            finally
            {
                Logger.LogEvent -= handler;
            }
        }

        [Fact]
        public void RowsWithoutApplicationGoToEveryActiveSendingApplication()
        {
            using (Remote first = new Remote(), second = new Remote(), inactive = new Remote())
            using (var service = new Service(
                "<add RemoteApplicationName=\"LAB\" RemoteApplicationFacility=\"L1\" RemoteApplicationHostName=\"127.0.0.1\" RemoteApplicationPort=\"" + second.Port + "\" IsActive=\"true\" Send=\"true\" ReceiveAcknowledge=\"true\" />" +
                "<add RemoteApplicationName=\"OLD\" RemoteApplicationFacility=\"O1\" RemoteApplicationHostName=\"127.0.0.1\" RemoteApplicationPort=\"" + inactive.Port + "\" IsActive=\"false\" Send=\"true\" />" +
                "<add RemoteApplicationName=\"IN\" RemoteApplicationFacility=\"I1\" RemoteApplicationHostName=\"127.0.0.1\" RemoteApplicationPort=\"" + inactive.Port + "\" IsActive=\"true\" Send=\"false\" />")
                .Set("InboundEnabled", false))
            {
                service.Application(0).RemoteApplicationPort = first.Port.ToString();
                service.InsertResult("5.5");
                service.Start();
                // Two rows reach status 4: the RESULT row is queued once for HIS and once for LAB.
                WaitFor(() => Convert.ToInt64(service.Scalar("SELECT COUNT(*) FROM HL7_QUEUE WHERE que_status = 4")) == 2, "two rows sent");
                Assert.Equal("HIS,LAB", service.Scalar("SELECT group_concat(que_app_name) FROM (SELECT * FROM HL7_QUEUE ORDER BY que_app_name)"));
                Assert.Equal(new[] { 1, 1, 0 }, new[] { first.Count, second.Count, inactive.Count });
                // The LAB message names the service as sender and LAB and L1 as receiver in MSH-3
                // to MSH-6.
                Assert.Contains("|HL7SERVICE|LOCAL|LAB|L1|", second.Received[0]);
            }
        }

        [Fact]
        public void FilesDroppedInTheIncomingHotFolderAreMappedAndRemoved()
        {
            using (var service = new Service().Set("OutboundEnabled", false))
            {
                string folder = Directory.CreateDirectory(Path.Combine(service.Folder, "in")).FullName;
                service.Set("IsIncomingHotFolder", true).Set("IncomingHotFolderPath", folder).Start();
                // The dropped file uses CRLF between segments and a different patient name, so the
                // mapped row proves it came from this file.
                File.WriteAllText(Path.Combine(folder, "a.hl7"), Adt("HIS", patient: "ROE^ANN").Replace("\r", "\r\n"));
                File.WriteAllText(Path.Combine(folder, "b.txt"), Adt("HIS"));
                // The service removes a file once it has taken it.
                WaitFor(() => !File.Exists(Path.Combine(folder, "a.hl7")), "the file taken");
                WaitFor(() => Convert.ToInt64(service.Scalar("SELECT COUNT(*) FROM PATIENT")) == 1, "the patient");
                Assert.Equal("ROE|ANN", service.Scalar("SELECT last_name || '|' || first_name FROM PATIENT"));
                Assert.True(File.Exists(Path.Combine(folder, "b.txt"))); // not matched by IncomingHotFolderFilter
            }
        }

        [Fact]
        public void ADroppedFileThatIsNotHl7IsNotReadAsAMessage()
        {
            string folder = Programs.NewFolder("in");
            File.WriteAllText(Path.Combine(folder, "a.hl7"), "HELLO\r\n");
            // FileServer is used directly on a folder holding one non-HL7 file with the .hl7
            // filter.
            FileServer server = new FileServer(folder, "*.hl7", ConfigurationHandler.flavourLocation, ".v25", "\r");
            using (IServerConnection connection = server.WaitForConnection())
            {
                string app, facility, text;
                bool xml;
                // Files have no envelope, so prefix and suffix are null. The read returns no
                // message but still gives the raw text.
                Assert.Null(connection.ReadRequest(MllpTests.Config(400), null, null, out app, out facility, out xml, out text));
                Assert.Equal("HELLO\r\n", text);
            }
        }

        [Fact]
        public void BuiltMessagesAreWrittenToTheOutgoingHotFolderAsXml()
        {
            using (var service = new Service().Set("InboundEnabled", false))
            {
                string folder = Directory.CreateDirectory(Path.Combine(service.Folder, "out")).FullName;
                // IsXMLV2 makes the service write built messages to the outgoing folder as XML
                // files, instead of sending them over TCP.
                service.Set("IsOutgoingHotFolder", true).Set("OutgoingHotFolderPath", folder).Set("IsXMLV2", true).Start();
                service.InsertResult("5.5");
                WaitFor(() => Directory.GetFiles(folder).Length == 1, "the file");
                string xml = File.ReadAllText(Directory.GetFiles(folder, "*.xml").Single());
                Assert.StartsWith("<ORU_R01", xml);
                Assert.Contains(">5.5<", xml);
                // Writing the file marks the queue row as sent (4), as an ACKed send does.
                WaitFor(() => Convert.ToInt32(service.Scalar("SELECT que_status FROM HL7_QUEUE")) == 4, "Sent");
            }
        }

        [Fact]
        public void ReceivedMessagesAreSavedAndLoggedInFull()
        {
            var log = new List<string>();
            Logger.LogEventHandler handler = e => { lock (log) log.Add(e.Message); };
            Logger.LogEvent += handler;
            try
            {
                // SaveMessages writes each received message to PathToSaveFiles, and LogFullText
                // adds the full text to the log entry.
                using (var service = new Service().Set("OutboundEnabled", false).Set("SaveMessages", true).Set("LogFullText", true))
                {
                    string saved = Path.Combine(service.Folder, "saved");
                    service.Set("PathToSaveFiles", saved).Start();
                    Assert.Equal("AA", Send(service.Port, Adt("HIS")));
                    // The saved file holds exactly the text received, without the envelope.
                    Assert.Equal(Adt("HIS"), File.ReadAllText(Directory.GetFiles(saved, "*.hl7").Single()));
                    lock (log)
                        Assert.Contains(log, m => m.StartsWith("Message recieved from 127.0.0.1:") && m.EndsWith(Adt("HIS")));
                }
            }
            finally
            {
                Logger.LogEvent -= handler;
            }
        }

        [Fact]
        public void PauseContinueAndStopCommandsReachTheThreads()
        {
            var log = new List<string>();
            Logger.LogEventHandler handler = e => { lock (log) log.Add(e.Message); };
            Logger.LogEvent += handler;
            try
            {
                // Both directions run here, so the pause and resume messages of both threads
                // appear in the log.
                using (var service = new Service().Start())
                {
                    service.Call("OnPause");
                    service.Call("OnContinue");
                    // OnCustomCommand 128 stops the threads and clears the static IsRunning flag.
                    service.Call("OnCustomCommand", 128); // stop
                    Assert.False(HL7Service.HL7Service.IsRunning);
                    service.JoinThreads();
                    // After the threads are joined nothing listens on the port, and the connect
                    // fails.
                    Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", service.Port));
                    // Command 129 starts the threads again in the same process, on the same port.
                    service.Call("OnCustomCommand", 129); // start again
                    Assert.Equal("AA", Send(service.Port, Adt("HIS")));
                    lock (log)
                        foreach (string entry in new[] { "Inbound thread paused.", "Outbound thread paused.", "Inbound thread resumed.", "Outbound thread resumed.", "Inbound thread stopped." })
                            Assert.Contains(entry, log);
                }
            }
            finally
            {
                Logger.LogEvent -= handler;
            }
        }

        [Fact]
        public void InServiceModeOnStopStopsTheThreads()
        {
            using (var service = new Service())
            {
                // true makes the worker start as a service, the path where OnStop must stop the
                // threads itself.
                service.Create(true); // as Main creates it without -run, for mono-service
                service.Call("OnStart", new object[] { new string[0] });
                // One exchange makes sure the inbound thread is running before the stop.
                Send(service.Port, Adt("HIS"));
                service.Call("OnStop");
                Assert.False(HL7Service.HL7Service.IsRunning);
                service.JoinThreads();
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", service.Port));
            }
        }

        [Fact]
        public void AFatalErrorInAThreadStopsTheService()
        {
            using (var service = new Service())
            {
                // Holding the port on every address keeps the service's inbound listener from
                // binding it.
                var taken = new TcpListener(IPAddress.Any, service.Port);
                taken.Start();
                try
                {
                    // StartAsConsole blocks until the service ends, so it runs on its own thread
                    // while the test waits on the join.
                    var console = new Thread(() => service.Create().StartAsConsole(new string[0]));
                    console.Start();
                    // the inbound thread can't listen: it stops all threads, and the console run ends
                    Assert.True(console.Join(30000));
                    // The inbound thread's failure to listen stopped all threads and cleared
                    // IsRunning. Dispose still calls OnStop, because Instance was set by Create.
                    Assert.False(HL7Service.HL7Service.IsRunning);
                }
                finally
                {
                    taken.Stop();
                }
            }
        }
    }
}
