/*
 * Background worker that drains the outbound message queue. Each pass asks the message creator for
 * queued rows and lets it regroup them per remote application. For every row it marks the row
 * Processing and builds the HL7 message, then either saves it to a hot folder or sends it with MLP
 * framing over TCP and reads the acknowledgment. The response is mapped to a queue status and
 * written back to the row. A TCP connection is opened per message, or kept open across consecutive
 * rows for the same application when LeaveConnectionOpened is set; a failing row ends the pass,
 * and the loop waits before polling again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Configuration;
using IHL7;

namespace HL7MSG
{
    public class OutboundThread : ThreadBase
    {
        /// <summary>
        /// The creator supplies the queue, builds each message and saves row updates, so every
        /// status change here goes through it.
        /// </summary>
        private IMessageCreator _messageCreator = null;
        /// <summary>
        /// Created by ServiceWorkerMethod only when the configuration selects the outgoing hot
        /// folder; otherwise it stays null and is not used.
        /// </summary>
        private OutgoingHotFolderHandler outHotFolder = null;
        private XMessage _XMessage;

        public OutboundThread(IMessageCreator messCreator, Configuration config)
            : base("Outbound", config)
        {
            _messageCreator = messCreator;
            _config = config;
            // _XMessage renders messages as XML text for remote applications set to XML; its types
            // file is read from the creator's flavour folder and its separator from the
            // configuration.
            _XMessage = new XMessage(ConfigurationHandler.flavourLocation, _messageCreator.GetMessageVersion(), System.IO.Path.Combine(_messageCreator.GetFlavourLocation(), "hl7types.xml"), new ConfigurationHandler(config).SegmentSeparator);
        }

        ///<summary>
        /// This method send an XHL message and returns the acknowledge message as a recieved as
        /// a response. Returns null if no acknowledge is recieved.
        ///</summary>
        private IHL7.IMessage SendMessage(IHL7.IMessage msg, ConfigurationHandler config, DAL.QueueRow row, IClientConnection conn, out string msgAckStr)
        {
            // The ACK text is cleared first, so it is empty whenever no response is read.
            msgAckStr = "";

            byte[] _envelopStart = null;
            // The envelope arrays are passed by reference so CheckAndGetPrefixSuffix can fill them
            // from the configured prefix and suffix; the same pair frames both the request and the
            // response.
            CheckAndGetPrefixSuffix(ref _envelopStart, config.MLPEnvelopePrefix);
            byte[] _envelopEnd = null;
            CheckAndGetPrefixSuffix(ref _envelopEnd, config.MLPEnvelopeSuffix);

            int remAppIndex = -1;
            string queueInfoStr;

            // The remote application is found by the row's name and facility; one missing from the
            // configuration fails the row before any connection is made, with the queue id in the
            // text.
            RemoteApplicationElement remEl = config.FindRemoteApplicationByNameAndFacility(row.Application_name, row.Application_facility, out remAppIndex);
            queueInfoStr =  "; Queue id = " + row.Id.ToString();
            if (remEl == null)
            {
                throw new System.Exception("Remote application not found in config: " + row.Application_name + queueInfoStr);
            }

            System.Net.Sockets.TcpClient client = null;
            // With no connection passed in, a client is opened for this message alone and closed
            // before returning; a passed connection belongs to ProcessQueue and is left open here.
            if (conn == null)
            {
                client = new System.Net.Sockets.TcpClient();

                // A client whose connect fails is closed in each catch before the error is thrown.
                try
                {
                    client.Connect(remEl.RemoteApplicationHostName, System.Convert.ToInt32(remEl.RemoteApplicationPort));
                }
                catch (ArgumentNullException ex)
                {
                    client.Close();
                    throw new ArgumentNullException(ex.ParamName, ex.ParamName + " is not between MinPort and MaxPort.: " + ex.Message.ToString() + queueInfoStr);
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    client.Close();
                    throw new ArgumentOutOfRangeException(ex.ParamName, ex.ParamName + " is out of range: " + ex.Message.ToString() + queueInfoStr);
                }
                catch (ObjectDisposedException ex)
                {
                    client.Close();
                    throw new ObjectDisposedException(ex.ObjectName, ex.ObjectName + "  has been closed: " + ex.Message.ToString() + queueInfoStr);
                }
                catch (System.Exception ex)
                {
                    client.Close();
                    throw new System.Exception("An error occurred while connecting: " + ex.Message.ToString() + queueInfoStr);
                }
            }

            try
            {

                IClientConnection mlpClient = null;
                if (conn == null)
                {
                    mlpClient = new MLPClientConnecion(client);
                    if (mlpClient == null)
                    {
                        throw new Exception("MLPClientConnecion was not created");                      
                    }
                }
                else
                {
                    mlpClient = conn;
                }

                // Remote applications set to XML get the XML form of the message as UTF-8 text;
                // the others get the raw HL7 bytes.
                if (remEl.IsXMLV2)
                {
                    mlpClient.SendRequest(_XMessage.HL7XMLV2(msg).OuterXml, _envelopStart, _envelopEnd, config.MaxMessageLength);
                }
                else
                {
                    mlpClient.SendRequest(msg, _envelopStart, _envelopEnd, config.MaxMessageLength);
                }

                IHL7.IMessage ackMsg = null;
                // A response is read only when this remote application expects an ACK. A missing
                // ACK is then an error, reported with field 10 of the message's first segment so
                // the message can be identified.
                if (remEl.ReceiveAcknowledge)
                {
                    ackMsg = mlpClient.ReadResponse(config, _envelopStart, _envelopEnd, out msgAckStr);
                    if (ackMsg == null)
                    {
                        string str = null;
                        msg.ReadFirstSegm();
                        str = msg.ReadFieldValue(10);
                        throw new System.ApplicationException("No ACK was recieved in response to outbound message: " + str + queueInfoStr);
                    }
                }
                // Null here means no ACK was expected, which Ack2QueueStatus maps to Sent.
                return ackMsg;
            }
            catch (Exception e)
            {
                // On failure the per-message client is torn down here and cleared, so finally does not
                // close it again; InterconnectionPause is still applied twice on this path.
                if (conn == null)
                {
                    if (client != null)
                    {
                        client.Client.Disconnect(false);
                        client.Close();
                        client = null;
                    }
                    if (config.InterconnectionPause > 0)
                    {
                        System.Threading.Thread.Sleep(config.InterconnectionPause);
                    }
                }
                // The rethrown exception keeps only the message text, so the original type and
                // stack trace do not reach the caller.
                throw new Exception("Error on sending message: " + e.Message);
            }
            finally
            {
                // On success the per-message client is disconnected and closed here. The pause
                // below follows every send, also on a kept-open connection, so consecutive
                // messages are spaced apart.
                if (conn == null && client != null)
                {
                    client.Client.Disconnect(false);
                    client.Close();
                }
                if (config.InterconnectionPause > 0)
                {
                    System.Threading.Thread.Sleep(config.InterconnectionPause);
                }
            }

        }
        ///<summary>
        /// This methods calculates the queue status from an ACK message as a response.
        /// Pass null if no acknowledge came as a response.
        ///</summary> 
        private IHL7.MessageStatus Ack2QueueStatus(IHL7.IMessage ack, ConfigurationHandler config, DAL.QueueRow row, string msgStr, RemoteApplicationElement remEl)
        {
            // The remote application's ACK setting overrides the global one when the remote is
            // known.
            bool RecieveAck = config.ReceiveAcknowledge;
            if (remEl != null)
            {
                RecieveAck = remEl.ReceiveAcknowledge;
            }

            // With no ACK, the row is Sent when none was expected and SendingFailed when one was.
            if (ack == null)
            {
                if (RecieveAck)
                {
                    Logger.Warning("No ACK recieved for last outbound message while the configuration is set to recieve ACK; Queue id = " + row.Id.ToString(), (int)EventIDs.ACKNotReceived);
                    return IHL7.MessageStatus.SendingFailed;
                }
                else
                {
                    return IHL7.MessageStatus.Sent;
                }
            }

            string ackMessType = ack.GetMessageType();
            string alternativeResponse = _messageCreator.WaitForAlternativeResponse();
            // A non-empty expected response type replaces the MSA check with the creator's own:
            // the ACK type with carets removed must equal it, so RDE^O11 matches RDEO11, and any
            // other type fails the row.
            if (alternativeResponse != "")
            {
                if (alternativeResponse != ackMessType.Replace("^", "")) //RDE^O11
                {
                    Logger.Error("Invalid response " + ackMessType + " message was received for outbound message " + row.Event_type + "; Queue id = " + row.Id.ToString(), null, (int)EventIDs.InvalidResponseType);
                    return IHL7.MessageStatus.SendingFailed;
                }
            }

            if (alternativeResponse == "")
            {
                string fldVal;
                
                // The first MSA segment decides: field 1 equal to AA, the HL7 application-accept
                // code, gives Sent, and any other code, such as AE or AR, gives SendingFailed.
                // Segments are read until ReadNextSegment returns an empty string.
                for(string segm = ack.ReadFirstSegm(); segm != ""; segm = ack.ReadNextSegment())
                {
                    if (segm == "MSA")
                    {
                        fldVal = ack.ReadFieldValue(1);
                        if (fldVal == "AA") 
                        {
                            return IHL7.MessageStatus.Sent;
                        }
                        else
                        {
                            return IHL7.MessageStatus.SendingFailed;
                        }
                    }
                }
                // An ACK with no MSA segment is logged and falls through to SendingFailed.
                Logger.Error("MSA segment not found in response; Queue id = " + row.Id.ToString(), null, (int)EventIDs.MSASegmentNotFoundInACK); 
            }
            else
            {
                return _messageCreator.ProcessAlternativeResponse(ack, row, msgStr);
            }
            return IHL7.MessageStatus.SendingFailed;
        }

        ///<summary>
        /// This method updates the message queue with message status and other relevant data
        ///</summary> 
        private void UpdateQueue(IHL7.IMessage ack, DAL.QueueRow row, ConfigurationHandler config, string msgStr, RemoteApplicationElement remEl)
        {
            try
            {
                // Ack2QueueStatus runs inside the try, so a failure while judging the ACK is also
                // reported as an update error with the queue id.
                row.Update_date = System.DateTime.Now;
                row.Status = Ack2QueueStatus(ack, config, row, msgStr, remEl);
                row.Last_error_code = 0;
                row.Last_error_message = "TBD";
                // Every processed send counts as one more retry, whether it succeeded or not.
                row.Retry_count = row.Retry_count + 1;
                _messageCreator.UpdateQueueRow(row);
            }
            catch (Exception e)
            {
                throw new Exception("Error updating QueueStatus: " + e.ToString() + "; Queue id = " + row.Id.ToString());
            }
        }

        ///<summary>
        /// This method updates the message queue with message status and other relevant data
        ///</summary> 
        private void UpdateQueue(IHL7.MessageStatus msgStatus, DAL.QueueRow row, ConfigurationHandler config)
        {
            try
            {
                row.Update_date = System.DateTime.Now;
                row.Status = msgStatus;
                row.Last_error_code = 0;
                // Hot-folder results carry an error text only when saving failed; a success clears
                // the previous text.
                row.Last_error_message = (msgStatus == IHL7.MessageStatus.SendingFailed) ? "Failed to save message in the hot-folder" : "";
                row.Retry_count = row.Retry_count + 1;
                _messageCreator.UpdateQueueRow(row);
            }
            catch (Exception e)
            {
                throw new Exception("Error updating QueueStatus: " + e.ToString() + "; Queue id = " + row.Id.ToString());
            }
        }

        /// <summary>
        /// Processing is set on the row before it is saved, so even when the save throws, the row
        /// is Processing in memory and the catch in ProcessQueue marks it SendingFailed.
        /// </summary>
        private void SetProcessingState(DAL.QueueRow row)
        {
            try
            {
                row.Update_date = System.DateTime.Now;
                row.Status = IHL7.MessageStatus.Processing;
                _messageCreator.UpdateQueueRow(row);
            }
            catch (Exception e)
            {
                throw new Exception("Error setting processing state: " + e.ToString() + "; Queue id = " + row.Id.ToString());
            }

        }
        
        ///<summary>
        /// This method processes the outbound message queue
        ///</summary> 
        private void ProcessQueue(System.Collections.Generic.List<DAL.QueueRow> queue, ConfigurationHandler config)
        {
            // lastApplicationName, client and conn persist across rows, so a connection opened for
            // one application serves the following rows of the same name; the facility is not part
            // of the comparison.
            string lastApplicationName = "";
            System.Net.Sockets.TcpClient client= null;
            IClientConnection conn = null;
            foreach (DAL.QueueRow row in queue)
            {                
                RemoteApplicationElement remEl = null;
                if (!config.IsOutgoingHotFolder)
                {
                    // Rows A, A, B open one connection for the first A, reuse it for the second A,
                    // and close it, pause and reconnect for B. Without LeaveConnectionOpened, conn
                    // stays null and SendMessage opens a connection per row.
                    if (config.LeaveConnectionOpened && row.Application_name != lastApplicationName)
                    {
                        if (conn != null)
                        {
                            if (client != null)
                            {
                                client.Client.Disconnect(false);
                                client.Close();
                            }
                            if (config.InterconnectionPause > 0)
                            {
                                System.Threading.Thread.Sleep(config.InterconnectionPause);
                            }
                        }

                        int remAppIndex = -1;
                        remEl = config.FindRemoteApplicationByNameAndFacility(row.Application_name, row.Application_facility, out remAppIndex);

                        string queueInfoStr = "; Queue id = " + row.Id.ToString();
                        if (remEl == null)
                        {
                            throw new System.Exception("Remote application not found in config: " + row.Application_name + queueInfoStr);
                        }

                        // A client whose connect fails is closed in each catch before the error is
                        // thrown.
                        try
                        {
                            client = new System.Net.Sockets.TcpClient();
                            client.Connect(remEl.RemoteApplicationHostName, System.Convert.ToInt32(remEl.RemoteApplicationPort));
                        }
                        catch (ArgumentNullException ex)
                        {
                            client.Close();
                            throw new ArgumentNullException(ex.ParamName, ex.ParamName + " is not between MinPort and MaxPort.: " + ex.Message.ToString() + queueInfoStr);
                        }
                        catch (ArgumentOutOfRangeException ex)
                        {
                            client.Close();
                            throw new ArgumentOutOfRangeException(ex.ParamName, ex.ParamName + " is out of range: " + ex.Message.ToString() + queueInfoStr);
                        }
                        catch (ObjectDisposedException ex)
                        {
                            client.Close();
                            throw new ObjectDisposedException(ex.ObjectName, ex.ObjectName + "  has been closed: " + ex.Message.ToString() + queueInfoStr);
                        }
                        catch (System.Exception ex)
                        {
                            client.Close();
                            throw new System.Exception("An error occurred while connecting: " + ex.Message.ToString() + queueInfoStr);
                        }

                        try
                        {
                            // conn wraps the same client, which ProcessQueue itself closes when
                            // the application changes, on failure and after the last row.
                            conn = new MLPClientConnecion(client);
                        }
                        catch (Exception e)
                        {
                            if (client != null)
                            {
                                client.Client.Disconnect(false);
                                client.Close();
                            }
                            throw new Exception("An error occurred while creating MLPClientConnecion: " + e.Message.ToString());
                        }
                        lastApplicationName = row.Application_name;
                    }
                }
                try
                {
                    // The row is saved as Processing before the message is built; the catch below
                    // uses that status to tell a row that has no final status yet.
                    SetProcessingState(row);
                    object clientData = null;
                    // Create builds the message from the row's start table, field and value, and
                    // returns clientData for MapAckIfNeed.
                    IHL7.IMessage msgIn = _messageCreator.Create(row.Event_type, row.Start_table, row.Start_field, row.Start_value, Convert.ToString(row.Id), row.Application_name, row.Application_facility, out clientData);
                    IHL7.IMessage ack = null;
                    
                    if (config.IsOutgoingHotFolder)
                    {
                        string outFolder = "";
                        int remAppIndex = -1;
                        remEl = config.FindRemoteApplicationByNameAndFacility(row.Application_name, row.Application_facility, out remAppIndex);
                        if (remEl != null)
                        {
                            // A blank or empty configured folder leaves outFolder empty, and the
                            // choice of folder is then left to
                            // OutgoingHotFolderHandler.SaveMessage.
                            if (remEl.OutputFolder.Trim() != "")
                            {
                                outFolder = remEl.OutputFolder.Trim();
                            }
                        }
                         
                        
                        
                        // On this path the XML choice comes from the global configuration, not
                        // from the remote application as on the TCP path.
                        IHL7.MessageStatus status = outHotFolder.SaveMessage(msgIn, config.IsXMLV2, outFolder);
                        UpdateQueue(status, row, config);
                    }
                    else
                    {
                        string msgStr = "";
                        // Each row is recorded and logged with its own remote application, also when
                        // it reuses the open connection of the row before; a row that opened the
                        // connection has found it already.
                        int remAppIndex = -1;
                        if (remEl == null)
                            remEl = config.FindRemoteApplicationByNameAndFacility(row.Application_name, row.Application_facility, out remAppIndex);
                        ack = SendMessage(msgIn, config, row, conn, out msgStr);

                        if (clientData != null && ack != null)
                        {
                            // clientData lets the creator copy ack contents back for message types
                            // that need it; with no ack read there is nothing to copy.
                            _messageCreator.MapAckIfNeed(clientData, ack, msgStr);
                        }

                        UpdateQueue(ack, row, config, msgStr, remEl);

                        if (config.LogFullText)
                        {
                            LogFullText(msgIn, ack, remEl);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Only a row still marked Processing is failed here and the exception
                    // rethrown, which ends the pass and leaves the later rows for the next one. A
                    // row that already has its final status, for instance when only LogFullText
                    // failed, is passed over, and the loop continues.
                    if (row.Status == IHL7.MessageStatus.Processing)
                    {
                        row.Update_date = System.DateTime.Now;
                        row.Status = IHL7.MessageStatus.SendingFailed;
                        row.Retry_count = row.Retry_count + 1;
                        row.Last_error_code = 0;
                        row.Last_error_message = e.Message;
                        _messageCreator.UpdateQueueRow(row);
                        if (!config.IsOutgoingHotFolder)
                        {
                            // The shared connection is closed before rethrowing, because the
                            // exception leaves the method before the cleanup after the loop.
                            if (conn != null && client != null)
                            {
                                client.Client.Disconnect(false);
                                client.Close();
                            }
                        }
                        throw new Exception("Error on creating and sending message: " + e.Message);
                    }
                }
            }
            // After the last row the kept-open connection is closed; per-message connections were
            // already closed by SendMessage.
            if (!config.IsOutgoingHotFolder)
            {
                if (conn != null && client != null)
                {
                    client.Client.Disconnect(false);
                    client.Close();
                }
            }
        }


        ///<summary>
        /// This method creates the full log entry for the sent message and it's acknowledgement
        ///</summary> 
        private void LogFullText(IHL7.IMessage msgIn, IHL7.IMessage ack, RemoteApplicationElement remEl)
        {
            try
            {
                // A fresh ConfigurationHandler is built from the stored configuration on each
                // call, to get the length limit and segment separator for the text form.
                ConfigurationHandler conf = new ConfigurationHandler(_config);
                XMessage xMsg = new XMessage(msgIn, conf.MaxMessageLength, conf.SegmentSeparator);
                System.Text.StringBuilder strB = new StringBuilder();
                if (remEl != null)
                {
                    strB.Append("Message Sent. " + remEl.RemoteApplicationHostName + ":" + remEl.RemoteApplicationPort + " " + msgIn.GetMessageType() + " Message: ");
                }
                else
                {
                    strB.Append("Message Sent. " + msgIn.GetMessageType() + " Message: ");
                }
                strB.Append(xMsg.ToString());
                strB.Append(" Ack: ");
                strB.Append(ack != null ? ack.ToString() : "");
                
                string msgStr = strB.ToString();
                // The entry is cut to 3000 characters, below Logger's own 5000-character cap, so
                // the ACK text may be cut off or missing.
                if (msgStr.Length > 3000)
                {
                    msgStr = msgStr.Substring(0, 3000);
                }
                Logger.Information(msgStr, (int)EventIDs.FullLogEntry);
            }
            catch (System.Exception e)
            {
                throw new System.Exception("Error on trying to write full log: " + e.Message);
            }

        }

        ///<summary>
        /// This is a service method. Calling it on a single runthrough 
        ///</summary> 
        protected override void ServiceWorkerMethod()
        {
            // The configuration is read once per run, so changes made while the loop runs are not
            // seen by it.
            ConfigurationHandler config = new ConfigurationHandler(_config);
            if (config.IsOutgoingHotFolder)
            {
                outHotFolder = new OutgoingHotFolderHandler(config);
            }
            do
            {
                try
                {
                    // MultipleQueueForRemoteApplicationsList replaces the fetched list, and
                    // ProcessQueue handles the rows in the order it returns.
                    System.Collections.Generic.List<DAL.QueueRow> queue = _messageCreator.GetMessagesQueue();
                    queue = _messageCreator.MultipleQueueForRemoteApplicationsList(queue);
                    
                    if (queue.Count > 0)
                    {
                        ProcessQueue(queue, config);
                    }
                    else
                    {
                        // An empty queue waits OutPollSeconds before polling again; 30 gives a
                        // 30000 ms sleep.
                        System.Threading.Thread.Sleep(config.OutPollSeconds * 1000);
                    }
                }
                catch (System.Threading.ThreadAbortException ex)
                {
                    // An abort or a license violation stops the worker instead of waiting for the
                    // next poll.
                    Logger.Information(_ThreadName + ": Aborting. " + ex.Message, (int)EventIDs.ThreadAborting);
                    _WorkerThread.Abort();
                    this.Stop();
                }
                catch (LicenseViolation licViolExc)
                {
                    // License violations are logged with event id 1 and only the exception text,
                    // since the message is empty.
                    Logger.Error("", licViolExc, 1);
                    _WorkerThread.Abort();
                    Stop();
                }
                catch (System.Exception e)
                {
                    Logger.Error(_ThreadName + ": ", e, (int)EventIDs.ServiceWorkerMethodError);
                    // A failed pass waits the poll pause as well, so rows that stay queued are not
                    // taken again at once.
                    System.Threading.Thread.Sleep(config.OutPollSeconds * 1000);
                }

            } while (!isStopped);

        }
        
    }
}
