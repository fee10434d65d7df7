using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Windows.Forms;

using DAL;
using HL7MAPPING;

namespace HL7MappingApplication.BL
{
	/// <summary>
	/// State of the editor shared by its forms: the settings of HL7Mapper.exe.config, the
	/// definitions of the message version, the rules being edited and their direction.
	/// </summary>
	public static class AppInfo
	{
		public static string ConfPath = "";
		public static Configuration config;

		public static string MsgVersion = "";
		public static string connStr = "";
		public static string provName = "";

		public static string CurrentEventType = "";
		public static string CurrentInteractiveEvType = "";
		public static long CurrentInteractiveStartValue = -1;
		public static HL7Rules CurrentRules;
		public static RulesDirection CurrentDirection = RulesDirection.Inbound;

		public static bool UseLastSaved;
		public static bool InteractiveOutbound = true;
		public static bool Edited;
		public static bool Saved = true;

		public static MessagesListParser eveTypesParser = new MessagesListParser();
		public static SegmentsListParser segParser = new SegmentsListParser();
		public static DICOMDefinitionsHandler dicomDefinitionsHandler = new DICOMDefinitionsHandler();

		/// <summary>
		/// Triggers of start points that were replaced; dropped from the database on the next save.
		/// </summary>
		public static List<string> ListOfTriggersToDelete = new List<string>();

		public static DialogResult ShowMessageForm(string Text, string Caption, MessageMode Mode, bool YesNo, bool Unused)
		{
			MessageForm frm = new MessageForm(Caption, Text, Mode, YesNo, Unused);
			return frm.ShowDialog();
		}

		/// <summary>
		/// Reads the connection and the definitions from the configuration. StartupDir is the
		/// program's folder, used when RulesPath is empty.
		/// </summary>
		public static void InitAppInfo(string StartupDir)
		{
			ConnectionStringSettings conn = config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"];
			connStr = conn.ConnectionString;
			provName = conn.ProviderName;
			UseLastSaved = config.AppSettings.Settings["UseLast"].Value == "true";
			InitMsgVersionAndFlavorDefinitions(StartupDir);
		}

		public static void InitMsgVersionAndFlavorDefinitions(string StartupDir)
		{
			MsgVersion = config.AppSettings.Settings["MsgConfigVersion"].Value;
			string rulesPath = config.AppSettings.Settings["RulesPath"].Value;
			// Folders end with '\' in the settings; Path.Combine adds the separator itself.
			MessageHandling.PathToFlavor = (rulesPath == "" ? StartupDir : rulesPath).TrimEnd('\\');
			KeyValueConfigurationElement separator = config.AppSettings.Settings["SegmentSeparator"];
			// A hex character code, such as 0xD for "\r".
			MessageHandling.SegmentSeparator = ((char)Convert.ToInt32(separator != null ? separator.Value : "0xD", 16)).ToString();

			eveTypesParser = new MessagesListParser(Path.Combine(MessageHandling.PathToFlavor, "msgRules" + MsgVersion));
			eveTypesParser.ParseMessagesList();
			segParser = new SegmentsListParser(Path.Combine(MessageHandling.PathToFlavor, "segDefs" + MsgVersion));
			dicomDefinitionsHandler = new DICOMDefinitionsHandler();
			try
			{
				dicomDefinitionsHandler.LoadData(MessageHandling.PathToFlavor);
			}
			catch (Exception)
			{
				// without DICOMDefinitions.xml there are no DICOM definitions yet
			}
		}

		public static void UpdateCurrentRulesInXML()
		{
			MessageHandling.UpdateEventTypeIfNeed();
			CurrentRules.SaveRulesToLoadedXML(CurrentDirection, CurrentEventType);
		}

		/// <summary>
		/// One trigger a start point: the same table and field give the same name.
		/// </summary>
		public static string BuildTriggerName(string TblName, string FldName)
		{
			return "HL7_TRG_" + TblName + "_" + FldName;
		}

		public static void DeleteOldTriggers()
		{
			foreach (string name in ListOfTriggersToDelete)
			{
				try
				{
					DBService.DropTrigger("", name);
				}
				catch (Exception)
				{
					// a trigger that was never created
				}
			}
			ListOfTriggersToDelete.Clear();
		}

		/// <summary>
		/// Sets or adds an appSettings key; config.Save writes it.
		/// </summary>
		public static void ResetOneSettingValue(string Key, string Value)
		{
			if (config.AppSettings.Settings[Key] == null)
				config.AppSettings.Settings.Add(Key, Value);
			else
				config.AppSettings.Settings[Key].Value = Value;
		}

		/// <summary>
		/// Throws, with the text to show, when the queue table is missing or lacks columns. An
		/// empty ConnectionString checks the configured connection.
		/// </summary>
		public static void CheckQueueTable(string ConnectionString, string ProviderName)
		{
			if (ConnectionString == "")
				ConnectionString = config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ConnectionString;
			string queueTable = config.AppSettings.Settings["QueueTableName"].Value;
			DataTable dt = DBService.IfQueueTableExists(ConnectionString, ProviderName, queueTable);
			if (dt == null)
				throw new Exception("The queue table " + queueTable + " does not exist. Click here to create it.");
			if (!DBService.IsQueueTableValid(dt))
				throw new Exception("The queue table " + queueTable + " is not valid. Click here to repair it.");
		}
	}
}
