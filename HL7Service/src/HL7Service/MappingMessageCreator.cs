/*
 * Builds outbound HL7 messages from database rows and manages the outbound queue table. The
 * constructor reads the configuration, loads the database service, the default rules XML, the
 * default message structure for the configured version and the per-application rules list. Create
 * chooses per-application or default rules and structure, has the rules build message text from
 * the database starting at a key value, and parses that text into a message. The queue methods
 * read rows into QueueRow objects, fan out rows with no target application, and write status
 * updates back. MapAckIfNeed and ProcessAlternativeResponse handle replies.
 */
using System;
using System.Collections.Generic;
using IHL7;
using DAL;
using HL7MSG;
using System.Configuration;
using System.Data;
using HL7MAPPING;
using System.Threading;

namespace HL7Service
{
	public class MappingMessageCreator : IMessageCreator
	{
		protected HL7Rules _DefaultRules;
		protected HL7AdditionalRulesList _AdditionalRules;

		private ConfigurationHandler config;
		private IFlavor _DefaultFlv;
		private string _flavourLocation;
		private bool _DayBeforeMonth;

		string connStr = string.Empty;
		string provName = string.Empty;

		private string _WaitForResponseOfType = "";

		public MappingMessageCreator(Configuration conf, bool LoadTables = true)
		{
			try
			{
				System.Globalization.CultureInfo format = System.Threading.Thread.CurrentThread.CurrentCulture;
				// True when the current culture's short date pattern puts the day first; for
				// example, dd/MM/yyyy upper-cases to DD/MM/YYYY, which contains "D/M", while
				// M/d/yyyy does not.
				_DayBeforeMonth = format.DateTimeFormat.ShortDatePattern.ToUpper().Contains("D/M");

				config = new ConfigurationHandler(conf);

				connStr = config.ConnectionString;
				provName = conf.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ProviderName;

				DBService.LoadCurrentDBService(connStr, provName, LoadTables);

				string errs = "";

                _DefaultRules = new HL7Rules(connStr);
                string pathToRules = HL7AdditionalRulesList.BuildXMLPath(config.MappingXMLName);
                _DefaultRules.ReloadRulesFromXML(pathToRules, ref errs);
                if (errs != "")
                {
                    throw new ApplicationException("ReloadRulesFromXML method failed: " + errs);
                }

				// Flavour files are looked up in the executable's folder, cut from the first
				// command-line argument at its last backslash.
				_flavourLocation = (Environment.GetCommandLineArgs())[0];
				_flavourLocation = _flavourLocation.Remove(_flavourLocation.LastIndexOf("\\") + 1);

				_DefaultFlv = HL7Library.FlavorFactory.CreateFlavor(_flavourLocation, config.MessagesVersion, config.SegmentSeparator);
				_AdditionalRules = new HL7AdditionalRulesList(config, connStr);
			}
			catch (Exception ex)
			{
				// Any error in these steps is rethrown as an ApplicationException carrying only
				// its message.
				throw new ApplicationException("MappingMessageCreator constructor failed: " + ex.Message);
			}
		}

		public string GetFlavourLocation()
		{
			return _flavourLocation;
		}
		public string GetMessageVersion()
		{
			return config.MessagesVersion;
		}

		/// <summary>
		/// Resolves a path the same way as HL7AdditionalRulesList.BuildXMLPath.
		/// </summary>
		private string BuildXMLPath(string XMLPath)
		{
			System.IO.FileInfo fileInfo = new System.IO.FileInfo(XMLPath);
			if (!fileInfo.Exists)
			{
				string currentAppNameWithPath = (Environment.GetCommandLineArgs())[0];
				currentAppNameWithPath = currentAppNameWithPath.Remove(currentAppNameWithPath.LastIndexOf("\\") + 1);
				XMLPath = currentAppNameWithPath + fileInfo.Name;
			}
			else
			{
				XMLPath = fileInfo.FullName;
			}
			return XMLPath;
		}

		/// <summary>
		/// Acts only when ruls is an HL7Rules with a non-empty ACK mapping event. The event must
		/// equal the ack's type with its carets removed, or contain XXX, which accepts any type.
		/// The ACK rules are then copied into a fresh HL7Rules, each with its table registered, and
		/// a failed mapping throws with the error text.
		/// </summary>
		public void MapAckIfNeed(object ruls, IMessage ack, string ackMsgText)
		{
			if (ruls is HL7Rules)
			{
				HL7Rules etalonRule = (ruls as HL7Rules);
				if (etalonRule.ACKMappingEvent != "")
				{
					// Carets are removed, so ACK^A01 is compared as ACKA01.
					string verifyAckEventType = ack.GetMessageType().Replace("^", "");
					if (verifyAckEventType == etalonRule.ACKMappingEvent || etalonRule.ACKMappingEvent.Contains("XXX"))
					{
						string ackError = "";
						HL7Rules ackR = new HL7Rules(config.ConnectionString);
						foreach (MsgRule mr in etalonRule.ACKMappingRules)
						{
							ackR.AddTable(mr.TableName);
							ackR.Rules.Add(mr);
						}
						if (!ackR.ProceedMessage(ack.WriteXML(), false, ackMsgText, etalonRule.ACKMappingEvent, config.SegmentSeparator, false, ref ackError))
						{
							throw new ApplicationException(ackError);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the parsed message for EventType and passes the chosen rules out through
		/// messRuls so that MapAckIfNeed can later map the reply; StartValue is the key the rules
		/// build from.
		/// </summary>
		public IMessage Create(string EventType, string StartTable, string StartField, long StartValue, string MessageControlID, string RemoteAppName, string RemoteAppFacility, out object messRuls)
		{
			string errs = "";
			string output = "";
			IMessage resp = null;
			messRuls = null;

			try
			{
				// Each object built by the constructor is checked first, so a half-built creator
				// fails with a clear message.
				if (config == null)
					throw new ApplicationException("Configuration object is null");

				if (_DefaultFlv == null)
					throw new ApplicationException("Default message structure object is null");

				if (_DefaultRules == null)
					throw new ApplicationException("Default rules object is null");

				if (_AdditionalRules == null)
					throw new ApplicationException("Additional rules object is null");

				string typeOfMessage = EventType.Replace("^", "");
				IFlavor flv = _DefaultFlv;
				HL7Rules rul = _DefaultRules;
				string ver = config.MessagesVersion;

				bool useDef = false;
				HL7AdditionalRulesListEntry addRuleEntry = _AdditionalRules.GetRuleForMessageProcessing(RemoteAppName, RemoteAppFacility, RulesDirection.Outbound, typeOfMessage, out useDef);
				// A found entry replaces both the rules and the message structure, which is built
				// from the application's own version; without an entry, the defaults are used only
				// when useDef allows it.
				if (addRuleEntry != null)	//additional rule found
				{
					if (!addRuleEntry.AdditionalRule.Enabled)
						throw new ApplicationException("Additional outbound mapping defined but disabled for message type " + typeOfMessage);

					rul = addRuleEntry.AdditionalRule;
					if (rul == null)
						throw new ApplicationException("Additional rules is defined but null for: " + RemoteAppName + "," + typeOfMessage);

					ver = config.GetFlavourForMessageProcessing(RemoteAppName, RemoteAppFacility);
					try
					{
						flv = HL7Library.FlavorFactory.CreateFlavor(_flavourLocation, ver, config.SegmentSeparator);
					}
					catch (Exception fe)
					{
						throw new ApplicationException("Can not create additional message structure: " + fe.Message);
					}
				}
				else if (!useDef)
				{
					throw new ApplicationException("Outbound message can not be proceeded: " + typeOfMessage);
				}

				// The header values are the standard HL7 encoding characters, the application and
				// facility of this side and of the remote side, the event type, the control ID and
				// the version.
				ExecuteConfiguration ec = new ExecuteConfiguration("^~\\&", config.ApplicationName, config.Facility, 
					RemoteAppName, RemoteAppFacility, config.BasicSecurity.ToString(), EventType, MessageControlID, "", ver, "", "");

				if (flv == null)
					throw new ApplicationException("Message structure can not be created: " + typeOfMessage);

				try
				{
					resp = flv.CreateMessage();
				}
				catch (Exception ce)
				{
					throw new ApplicationException(" Message can not be created: " + typeOfMessage + ", " + ce.Message);
				}

				// messRuls is set before the checks below, so the caller holds the rules object
				// even if one of them throws.
				messRuls = rul;
				rul.ReadRulesFromLoadedXML(RulesDirection.Outbound, typeOfMessage);

				if (rul.Rules == null || rul.Rules.Count == 0 || !rul.Enabled)
					throw new ApplicationException(" Outbound mapping not defined or disabled for ev.type " + typeOfMessage + " in rules file " + rul.PathToXMLs);

				if (rul.StartTable == string.Empty)
					throw new ApplicationException(" Start point is not defined for ev.type " + typeOfMessage + " in rules file " + rul.PathToXMLs);

				string structureXML = "";
				try
				{
					structureXML = resp.WriteMessageStructureToXML(typeOfMessage);
				}
				catch (Exception we)
				{
					throw new ApplicationException(" Can not write message structure to XML for ev.type " + typeOfMessage + ": " + we.Message);
				}

				///< proceed with mapping
				if (!rul.BuildMessage(StartValue, structureXML, config.SegmentSeparator, ref output, ec, ref errs))
					throw new ApplicationException(" Message building from DB failed: " + errs);

				// Kept for WaitForAlternativeResponse; each Create call replaces it.
				_WaitForResponseOfType = rul.Response;

				try
				{
					resp.Read(output);
				}
				catch (Exception re)
				{
					throw new ApplicationException(" Can not read message from DB output: " + re.Message);
				}
			}
			catch (Exception er)
			{
				// Every failure, inner ApplicationExceptions included, is wrapped once more with a
				// common prefix.
				throw new ApplicationException(" Error on creating output message: " + er.Message);
			}
			return resp;
		}

		/// <summary>
		/// Throws when IfQueueTableExists returns null or the table's structure fails validation;
		/// OnStart calls this before any thread starts.
		/// </summary>
		public void CheckQueueTable()
		{
			string tableName = config.QueueTableName;
			DataTable dt = DBService.IfQueueTableExists(connStr, provName, tableName);
			if (dt == null)
			{
				throw new ApplicationException(tableName + " table doesn't exist!");
			}
			if (!DBService.IsQueueTableValid(dt))
			{
				throw new ApplicationException(tableName + " table structure is not valid!");
			}
		}

		public List<QueueRow> GetMessagesQueue()
		{
			List<QueueRow> queue = new List<QueueRow>();
			string tableName = config.QueueTableName;
			DataTable dt = DBService.GetMessagesQueue(tableName, config.MaximumRetries, config.RetryFrequency);

			if (dt != null)
			{
				QueueRow queueRow = null;
				foreach (DataRow dr in dt.Rows)
				{
					queueRow = new QueueRow();
					queueRow.Id = GetLongDataRowValue(dr, "que_id", 0);
					queueRow.Start_value = GetLongDataRowValue(dr, "que_start_value", 0);
					queueRow.Event_type = GetStringDataRowValue(dr, "que_event_type", "");
					queueRow.Start_table = GetStringDataRowValue(dr, "que_start_table", "");
					queueRow.Start_field = GetStringDataRowValue(dr, "que_start_field", "");
					queueRow.Data_type = GetStringDataRowValue(dr, "que_data_type", "");
					queueRow.Last_error_message = GetStringDataRowValue(dr, "que_last_error_message", "");
					// Each column read falls back to its default when the column is missing or
					// cannot be converted, so a row with no readable status counts as DONE and
					// missing dates become the current time.
					queueRow.Status = (MessageStatus)GetIntDataRowValue(dr, "que_status", (int)MessageStatus.DONE);
					queueRow.Last_error_code = GetIntDataRowValue(dr, "que_last_error_code", 0);
					queueRow.Retry_count = GetIntDataRowValue(dr, "que_retry_count", 0);
					queueRow.Creation_date = GetDateTimeDataRowValue(dr, "que_creation_date", DateTime.Now);
					queueRow.Update_date = GetDateTimeDataRowValue(dr, "que_update_date", DateTime.Now);
					queueRow.Application_name = GetStringDataRowValue(dr, "que_app_name", "");
					queueRow.Application_facility = GetStringDataRowValue(dr, "que_app_facility", "");

					queue.Add(queueRow);
				}
			}
			return queue;
		}

		#region GetDataValue methods
		private string GetStringDataRowValue(DataRow dr, string FieldName, string DefaultValue)
		{
			try
			{
				// DBNull.ToString returns an empty string, so a null column gives "" rather than
				// the default.
				return dr[FieldName].ToString().Trim();
			}
			catch (Exception)
			{
				return DefaultValue;
			}
		}

		private long GetLongDataRowValue(DataRow dr, string FieldName, long DefaultValue)
		{
			try
			{
				// Convert throws on DBNull, so null numeric columns return the default.
				return Convert.ToInt64(dr[FieldName]);
			}
			catch (Exception)
			{
				return DefaultValue;
			}
		}

		private int GetIntDataRowValue(DataRow dr, string FieldName, int DefaultValue)
		{
			try
			{
				return Convert.ToInt32(dr[FieldName]);
			}
			catch (Exception)
			{
				return DefaultValue;
			}
		}

		private DateTime GetDateTimeDataRowValue(DataRow dr, string FieldName, DateTime DefaultValue)
		{
			try
			{
				return Convert.ToDateTime(dr[FieldName]);
			}
			catch (Exception)
			{
				return DefaultValue;
			}
		}
		#endregion

        /// <summary>
        /// Feeds a reply to a new inbound processor built from the initial configuration, which
        /// reloads the rules on every call. Returns DONE on success, or logs the failure and
        /// returns ERROR.
        /// </summary>
        public IHL7.MessageStatus ProcessAlternativeResponse(IMessage ack, QueueRow row, string msgStr)
        {
            try
			{
				MappingMessageProcessor mmp = new MappingMessageProcessor(config.InitialConfig, false);
				mmp.Process(ack, row.Application_name, row.Application_facility, msgStr);
			}
			catch (Exception e)
			{
				Logger.Error("", e, (int)EventIDs.AlternativeResponseFailedToProcess);
                return MessageStatus.ERROR;
			}
            return MessageStatus.DONE;
		}

		public void UpdateQueueRow(QueueRow rowToUpdate)
		{
			DBService.UpdateQueueRow(config.QueueTableName, rowToUpdate);
		}

		/// <summary>
		/// For each row lacking an application name or facility, a copy is inserted for every
		/// active remote application marked Send, and the original row id is deleted; a row with
		/// two such applications becomes two rows, one per application. The queue is then read
		/// again and sorted.
		/// </summary>
		public List<QueueRow> MultipleQueueForRemoteApplicationsList(List<QueueRow> queue)
		{
			string tableName = config.QueueTableName;
			foreach (QueueRow qr in queue)
			{
				if (qr.Application_name == "" || qr.Application_facility == "")	///< that queue row is not processed or was expired before
				{
					foreach (RemoteApplicationElement rae in config.Remote_Applications_List)
					{
						if (rae.IsActive && rae.Send)
						{
							//insert row by row
							DBService.InsertQueueRow(tableName, qr, rae.RemoteApplicationName, rae.RemoteApplicationFacility);
							//then delete the original row
							DBService.DeleteQueueRow(tableName, qr.Id);
						}
					}
				}
			}

			//read actual queue
			List<QueueRow> qru = GetMessagesQueue();

			//sort by app-name and creation date
			qru.Sort();

			return qru;
		}

        /// <summary>
        /// The Response type of the rules used by the last Create call, or empty before any call.
        /// </summary>
        public string WaitForAlternativeResponse()
        {
            return _WaitForResponseOfType;
        }
    }
}
