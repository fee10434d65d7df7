/*
 * Receives HL7 messages over a TCP listener or from a hot folder, passes each one to an
 * IMessageProcessor, and answers with an acknowledgement, an error reply or a reject.
 * ServiceWorkerMethod runs on the worker thread that ThreadBase.Start creates. It prepares the
 * storage folders, builds the server and hands each accepted connection to ServiceRequest, which
 * reads messages until the peer disconnects. For each message, the raw text is logged or saved,
 * the sender and receiver names are optionally checked, and the message is processed; errSituation
 * carries the failing stage from the try block to the catch block, where it chooses the reply
 * type. Settings are read through a new ConfigurationHandler built from _config per connection,
 * per log entry and per reply, so a configuration given to ResetConfig reaches those reads the
 * next time they run.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using HL7Library;
using IHL7;
using System.Configuration;
using System.Collections.Generic;

namespace HL7MSG
{
    public class InboundThread : ThreadBase
    {
        #region enu, vars
        /// <summary>
        /// Does the processing of each parsed message and may supply a ready-made byte reply that
        /// takes the place of the built acknowledgement.
        /// </summary>
        private IMessageProcessor _messageProcessor;
        /// <summary>
        /// Set true once the folders are prepared and before the server starts listening; cleared
        /// on the abort and fatal-error paths of the worker loop.
        /// </summary>
        private bool _IsStarted;
        public bool IsStarted
        {
            get { return _IsStarted; }
        }

        /// <summary>
        /// Appended to saved file names so that messages saved within the same second get different
        /// names; reset to zero each time the worker method starts.
        /// </summary>
        private int _ReceivedCounter;

        /// <summary>
        /// The values 0 to 3 match the integer config.BasicSecurity; zero or a negative level skips
        /// the check, and a level above 3 makes ValidateSourceAndTarget return false.
        /// </summary>
        enum BasicSecurityEnum { None, ValidateSending, ValidateRecieving, ValidateBoth }

        #endregion
        #region Constructor and init
        public InboundThread(IMessageProcessor messProcessor, Configuration config)
            : base("Inbound", config)
        {
            _messageProcessor = messProcessor;
            _config = config;
        }

        /// <summary>
        /// Logging and saving are switched on separately; the file is written only if the save
        /// folder exists at that moment, since no folder is created here. Names follow
        /// yyyyMMdd_HHmmss_N.hl7 with N the running counter, so the third saved message gets a name
        /// ending in _3.hl7.
        /// </summary>
        private void LogAndSaveFullMessage(ConfigurationHandler config, IServerConnection connection, string msgStr)
        {
            if (config.LogFullText)
            {
                LogFullText(msgStr, connection);
            }

            if (config.SaveMessages && Directory.Exists(config.PathToSaveFiles))
            {
                _ReceivedCounter++;
                string hl7FileName = DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + _ReceivedCounter.ToString() + ".hl7";
                File.WriteAllText(Path.Combine(config.PathToSaveFiles, hl7FileName), msgStr);
            }
       }

        /// <summary>
        /// Services one connection until IsConnected turns false, handling any number of messages
        /// on it in turn; the accept loop waits here, so only one connection is served at a time.
        /// </summary>
        private void ServiceRequest(IServerConnection connection)
        {
            bool FormattedAck = false;
            ConfigurationHandler config = new ConfigurationHandler(_config);
            byte[] ackPref = null;
            // Envelope prefix and suffix come from hex strings in the configuration; an invalid
            // string throws here, before any read, and the caller's general catch logs it while
            // the using block disposes the connection.
            CheckAndGetPrefixSuffix(ref ackPref, config.MLPEnvelopePrefix);
            byte[] ackSuff = null;
            CheckAndGetPrefixSuffix(ref ackSuff, config.MLPEnvelopeSuffix);
            IMessage inMsg = null;
            IMessage ack = null;
            string remoteAppName = string.Empty;
            string remoteAppFacility = string.Empty;
            string MessageString = "";

            // Only the security and processing steps change this before throwing, so any other
            // exception in the try block, including one raised while sending the acknowledgement,
            // is answered as a parse failure.
            AckBuilder.ErrorType errSituation = AckBuilder.ErrorType.MessageParseFailed;
            while (connection.IsConnected())
            {
                // Polls for data every 200 ms instead of blocking, so the loop notices a closed
                // connection through IsConnected.
                if (connection.Available == 0)
                {
                    System.Threading.Thread.Sleep(200);
                    continue;
                }
                // Each message starts with no acknowledgement, the parse failure as its error kind
                // and its text not yet logged or saved.
                errSituation = AckBuilder.ErrorType.MessageParseFailed;
                ack = null;
                bool messageSaved = false;
                try
                {
                    try
                    {
                        // Besides the parsed message, ReadRequest returns the sender's application
                        // and facility, whether the reply must be formatted, and the raw text that
                        // is used for logging, saving and processing.
                        inMsg = connection.ReadRequest(config, ackPref, ackSuff, out remoteAppName, out remoteAppFacility, out FormattedAck, out MessageString); 
                        LogAndSaveFullMessage(config, connection, MessageString);
                        // Marks the text as handled so the catch block does not log or save it a
                        // second time.
                        messageSaved = true;
                    }
                    catch (ReadMessageException mex)
                    {
                        // The exception carries whatever message object the reader produced, so
                        // the error reply can still be built from it; the rethrow keeps
                        // errSituation as a parse failure and keeps the reader's exception as the
                        // inner exception for the reply text.
                        inMsg = mex.Msg;
                        throw new ApplicationException("Message Parse Failed. In connection.ReadRequest", mex);
                    }

                    // If the reader returns null without throwing, nothing is processed and no
                    // reply is sent.
                    if (inMsg != null)
                    {
                        // Check basic security
                        int basicSecurityLevel = config.BasicSecurity;
                        if (basicSecurityLevel > (int)BasicSecurityEnum.None && !ValidateSourceAndTarget(inMsg, config, basicSecurityLevel))
                        {
                            Logger.Warning("Message failed basic security test. Message text is: " + inMsg, (int)EventIDs.BasicSecurityTestFailed);
                            // Set before throwing so the catch block sends an application reject
                            // instead of an error reply.
                            errSituation = AckBuilder.ErrorType.BasicSecurityCheckFailed;
                            throw new ApplicationException("Message failed basic security test");
                        }

                        try
                        {
                            _messageProcessor.Process(inMsg, remoteAppName, remoteAppFacility, MessageString);
                        }
                        catch (Exception ex)
                        {
                            // Any processor failure is answered as an unsupported message type;
                            // only the message text is kept, so the reply carries no
                            // inner-exception detail.
                            errSituation = AckBuilder.ErrorType.MessageTypeNotSupported;
                            throw new ApplicationException(ex.Message);
                        }
                        // Message processed correctly. Process acknowledgement

                        int i = -1;
                        // A configured remote application that matches the sender's name and
                        // facility overrides the global SendAcknowledge setting; with no match,
                        // the global value applies.
                        RemoteApplicationElement remoteApp = config.FindRemoteApplicationByNameAndFacility(remoteAppName, remoteAppFacility, out i);
                        bool SendAck = config.SendAcknowledge;
                        if (remoteApp != null)
                            SendAck = remoteApp.SendAcknowledge;

                        if (SendAck)
                        {
                            // An alternative reply from the processor is sent unchanged inside the
                            // envelope; ack then stays null, so LogACK writes nothing for it.
                            byte[] altackMessage = _messageProcessor.GetAlternativeResponseMessage(FormattedAck);
                            if (altackMessage != null)
                            {
                                connection.SendResponse(altackMessage, ackPref, ackSuff, config.MaxMessageLength);
                            }
                            else
                            {
                                // With AckCode.AppAck, BuildAcknowledge calls BuildAckMessage,
                                // which receives neither errSituation nor the empty description.
                                ack = BuildAcknowledge(inMsg, errSituation, "", AckBuilder.AckCode.AppAck);
                                connection.SendResponse(ack, ackPref, ackSuff, config.MaxMessageLength, FormattedAck);
                            }

                            if (config.LogFullText)
                            {
                                LogACK(ack, connection);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The reply text joins both messages; a read failure, for example, gives
                    // "Message Parse Failed. In connection.ReadRequest, Inner exception:
                    // <<<...>>>" with the reader's own message inside the brackets.
                    string errDescription = ex.Message;
                    if (ex.InnerException != null)
                        errDescription += ", Inner exception: <<<" + ex.InnerException.Message + ">>>";
                    // Failed messages are still logged and saved, unless that already happened
                    // right after reading.
                    if (!messageSaved)
                    {
                        LogAndSaveFullMessage(config, connection, MessageString);
                    }
                    Logger.Error(_ThreadName + ": ", ex, (int)EventIDs.ServiceRequestError);

                    int i = -1;
                    // The same per-sender override as on the success path decides whether any
                    // error reply is sent.
                    RemoteApplicationElement remoteApp = config.FindRemoteApplicationByNameAndFacility(remoteAppName, remoteAppFacility, out i);
                    bool SendAck = config.SendAcknowledge;
                    if (remoteApp != null)
                        SendAck = remoteApp.SendAcknowledge;

                    if (SendAck)
                    {
                        // Parse and processing failures produce error replies (AppError) with a
                        // prefixed description, while a failed security check produces a reject
                        // (AppReject).
                        switch (errSituation)
                        {
                            case AckBuilder.ErrorType.MessageParseFailed:
                                ack = BuildAcknowledge(inMsg, errSituation, "Failed to parse incoming messsage buffer, " + errDescription, AckBuilder.AckCode.AppError);
                                break;

                            case AckBuilder.ErrorType.MessageTypeNotSupported:
                                ack = BuildAcknowledge(inMsg, errSituation, "Mapping failed. " + errDescription, AckBuilder.AckCode.AppError);
                                break;

                            case AckBuilder.ErrorType.BasicSecurityCheckFailed:
                                ack = BuildAcknowledge(inMsg, errSituation, "Application Reject Error. The message is not supported. " + errDescription, AckBuilder.AckCode.AppReject);
                                break;
                        }
                        // The reply goes out on the same connection and envelope as on the success
                        // path, and the loop then moves on to the next message rather than closing
                        // the connection.
                        if (ack != null && connection != null)
                        {
                            connection.SendResponse(ack, ackPref, ackSuff, config.MaxMessageLength, FormattedAck);
                            if (config.LogFullText)
                            {
                                LogACK(ack, connection);
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// The header names either the hot folder or the socket's remote endpoint, and the body is
        /// cut to its first 4000 characters, so a 10000-character message logs only 4000 of them.
        /// </summary>
        private void LogFullText(string MessText, IServerConnection connection)
        {
            ConfigurationHandler config = new ConfigurationHandler(_config);
            StringBuilder stb = new StringBuilder();
            if (config.IsIncomingHotFolder)
            {
                stb.Append("Message processed in " + config.IncomingHotFolderPath + ":" + Environment.NewLine);
            }
            else
            {
                if (connection != null && connection.SocketInfo != null)
                {
                    stb.Append("Message recieved from " + connection.SocketInfo.RemoteEndPoint.ToString() + Environment.NewLine);
                }
                else
                {
                    stb.Append("Message recieved" + Environment.NewLine);
                }
            }
            string tmp = MessText;
            if (tmp.Length > 4000)
                tmp = tmp.Substring(0, 4000);
            stb.Append(tmp);
            Logger.Information(stb.ToString(), (int)EventIDs.FullLogEntry);
        }

        /// <summary>
        /// Returns without logging for a null acknowledgement, which is the case after an
        /// alternative reply was sent.
        /// </summary>
        private void LogACK(IMessage ack, IServerConnection connection)
        {
            if (ack == null)
                return;
            if (connection != null && connection.SocketInfo != null)
            {
                Logger.Information("Ack sent to " + connection.SocketInfo.RemoteEndPoint.ToString() + Environment.NewLine +
                    ack.ToString(), (int)EventIDs.ACKSent);
            }
            else
            {
                Logger.Information("Ack sent" + Environment.NewLine + ack.ToString(), (int)EventIDs.ACKSent);
            }
        }

        /// <summary>
        /// Removes every occurrence of ex, so ("A|B|C", "|") gives "ABC"; an empty ex makes
        /// string.Replace throw ArgumentException.
        /// </summary>
        public static string ExcludeFromString(string str, string ex)
        {
            return str.Replace(ex, "");
        }

        /// <summary>
        /// Entry point of the worker thread. The inner accept loop ends only when isStopped is set,
        /// which also ends the outer loop, so one server is built per run; an exception from a
        /// single connection is logged and the loop waits for the next one.
        /// </summary>
        protected override void ServiceWorkerMethod()
        {
            // Create folder for incoming messages
            string appPath = Environment.GetCommandLineArgs()[0];
            // Keeps the executable's directory with its trailing backslash, so dir\app.exe becomes
            // dir\ and InvalidInput is created next to the program; if creation fails, the error
            // is logged and startup continues.
            appPath = appPath.Remove(appPath.LastIndexOf("\\") + 1);
            string strPathToInvalid = Path.Combine(appPath, "InvalidInput");
            if (!Directory.Exists(strPathToInvalid))
            {
                try
                {
                    Directory.CreateDirectory(strPathToInvalid);
                }
                catch (Exception ex)
                {
                    Logger.Error("Invalid input storage folder can not be created.", ex, (int)EventIDs.FolderCreationFailed);
                }
            }
            _ReceivedCounter = 0; // reset counter of received messages
            ConfigurationHandler config = new ConfigurationHandler(_config);
            string PathToSaveFiles;
            // The save folder is prepared only when saving is enabled; if creating it fails, the
            // error is logged, and LogAndSaveFullMessage later skips saving because the folder is
            // still missing.
            if (config.SaveMessages)
            {
                PathToSaveFiles = config.PathToSaveFiles;
                if (!Directory.Exists(PathToSaveFiles))
                {
                    try
                    {
                        Directory.CreateDirectory(PathToSaveFiles);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Invalid folder '" + PathToSaveFiles + "' to save incoming messages.", ex, (int)EventIDs.FolderCreationFailed);
                    }
                }
            }
            _IsStarted = true;  // Thread started
            IServer server = null;
            try
            {
                while (!ThreadBase.isStopped)
                {
                    // Configuration is read again before the server is built, so a ResetConfig
                    // call made before this point decides between hot folder and port.
                    config = new ConfigurationHandler(_config);
                    string strPortOrFolder = "Listener port: " + config.ListenerPort.ToString();
                    if (config.IsIncomingHotFolder)
                    {
                        // In hot-folder mode, files that match the filter are read, and the start
                        // entry in the log names the folder instead of the port.
                        server = new FileServer(config.IncomingHotFolderPath, config.IncomingHotFolderFilter, ConfigurationHandler.flavourLocation, config.MessagesVersion, config.SegmentSeparator);
                        strPortOrFolder = "Hot folder: " + config.IncomingHotFolderPath.ToString();
                    }
                    else
                    {
                        server = new NetworkServer("localhost", config.ListenerPort);
                    }
                    server.StartListening(config.SendTimeout, config.ReceiveTimeout);
                    Logger.Information("Inbound thread started. " + strPortOrFolder, (int)EventIDs.ThreadStarted);

                    while (!ThreadBase.isStopped)
                    {
                        try
                        {
                            // A null connection means nothing has arrived yet, so the loop sleeps
                            // 100 ms and asks again; the using block disposes each connection once
                            // ServiceRequest returns or throws.
                            using (IServerConnection connection = server.WaitForConnection())
                            {
                                if (connection == null)
                                {
                                    System.Threading.Thread.Sleep(100);
                                    continue;
                                }
                                ServiceRequest(connection);
                            }
                        }
                        catch (ThreadAbortException ex)
                        {
                            Logger.Information(_ThreadName + ": Aborting. " + ex.Message, (int)EventIDs.ThreadAborting);
                            _IsStarted = false;
                            _WorkerThread.Abort();
                            Stop();
                        }
                        catch (LicenseViolation ex)
                        {
                            // A license violation ends the worker the same way an abort does: the
                            // thread is marked as not started, then aborted and stopped.
                            Logger.Error("", ex, 1);
                            _IsStarted = false;
                            _WorkerThread.Abort();
                            Stop();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(_ThreadName + ": ", ex, (int)EventIDs.ServiceWorkerMethodError);
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // Each exit from the loops through these handlers clears _IsStarted and calls
                // Stop, and the finally block stops the listener whenever it was built.
                _IsStarted = false;
                Stop();
            }
            catch (Exception ex)
            {
                _IsStarted = false;
                Logger.Error("An error occured in InboundThread main loop: ", ex, (int)EventIDs.ThreadAborting);
                Stop();
            }
            finally
            {
                if (server != null)
                {
                    server.StopListening();
                }
            }

        }


        #endregion
        #region message processing

        private AckBuilder GetAckBuilder()
        {
            // Builds a new acknowledgement builder for every reply from the current configuration:
            // message version, segment separator, own application name and facility, and whether
            // the sender fields are taken from the incoming message.
            ConfigurationHandler config = new ConfigurationHandler(_config);
            AckBuilder ackBuilder = new AckBuilder(config.MessagesVersion, config.SegmentSeparator);
            ackBuilder.Facility = config.Facility;
            ackBuilder.ApplicationName = config.ApplicationName;
            ackBuilder.GetSendingFromIncomingMessage = config.GetSendingFromIncomingMessage;
            return ackBuilder;
        }


        /// <summary>
        /// Create Ack.
        /// </summary>
        private IMessage BuildAcknowledge(IMessage msg, AckBuilder.ErrorType errorType, string errDescription, AckBuilder.AckCode ackCode)
        {
            // AppAck builds a plain acknowledgement, AppError builds an error reply with errorType
            // and the text, and any other code builds a reject.
            AckBuilder ackBuilder = GetAckBuilder();
            IMessage ack = null;
            if (ackCode == AckBuilder.AckCode.AppAck)
            {
               ack = ackBuilder.BuildAckMessage(msg);
            }
            else if (ackCode == AckBuilder.AckCode.AppError)
            {
                ack = ackBuilder.BuildErrorMessage(msg, errorType, errDescription);
            }
            else // AckCode.AppReject
            {
                ack = ackBuilder.BuildRejectMessage(msg, errorType, errDescription);
            }
            return ack;
        }

        #endregion

        private bool ValidateSourceAndTarget(IMessage inMsg, ConfigurationHandler config, int basicSecurity)
        {
            // Moves the message to its first segment and reads fields 3 to 6: the sender's
            // application and facility, then the receiving application and facility. Only active
            // remote applications that allow receiving are considered, and the first match ends
            // the loop, so an empty list or one with no eligible entry returns false in every
            // mode.
            inMsg.ReadFirstSegm();  // i.e. MSH
            string remoteApplicationName = inMsg.ReadFieldValue(3);
            string remoteFacility = inMsg.ReadFieldValue(4);

            string appName = inMsg.ReadFieldValue(5);
            string facility = inMsg.ReadFieldValue(6);

            bool appIdAuthentic = false;

            // Check that remote app specified correctly. In case of basicSecurity==0 no validation should be done
            // If remote App did not specified loop through all config.RemoteApplications to find match remoteApp name
            
            foreach (RemoteApplicationElement remote in config.Remote_Applications_List)
            {
                if ((remote.IsActive == false) || (remote.Receive == false)) 
                    continue;

                switch (basicSecurity)
                {
                    // Mode 1 needs one listed remote whose name and facility both equal the sender
                    // fields; the string comparisons are exact and case-sensitive.
                    case (int)BasicSecurityEnum.ValidateSending:
                        {
                            // validate sending
                            if (remote.RemoteApplicationName == remoteApplicationName && 
                                remote.RemoteApplicationFacility == remoteFacility)
                                appIdAuthentic = true;
                        }
                        break;

                    // Mode 2 compares the receiving fields with this application's own name and
                    // facility; the remote entry is not used, yet at least one eligible remote
                    // must exist for the check to run.
                    case (int)BasicSecurityEnum.ValidateRecieving:
                        {
                            // validate recieving
                            if (config.ApplicationName == appName && config.Facility == facility)
                                appIdAuthentic = true;
                        }
                        break;

                    // Mode 3 requires both of the above on the same remote entry, such as remote
                    // A/F sending to this application's configured name and facility.
                    case (int)BasicSecurityEnum.ValidateBoth:
                        {
                            // validate both
                            if (remote.RemoteApplicationName == remoteApplicationName && 
                                remote.RemoteApplicationFacility == remoteFacility &&
                                config.ApplicationName == appName && config.Facility == facility)
                                appIdAuthentic = true;
                        }
                        break;

                    default:
                        // An unknown level rejects the message at the first eligible remote.
                        return false;
                }
                if (appIdAuthentic)
                    break;
            }
            return appIdAuthentic;
        }
    }
}
