using System;
using System.IO;
using System.Xml;

using CommonControls;
using DICOMHandler;
using HL7Library;
using HL7MAPPING;
using HL7MSG;
using IHL7;

namespace HL7MappingApplication.BL
{
	/// <summary>
	/// The rules of the current event type and what is done with them: message structures, tests
	/// of inbound messages and of the outbound message build.
	/// </summary>
	public static class MessageHandling
	{
		public static string PathToFlavor = "";
		public static string SegmentSeparator = "\r";
		public static StructureSource CurrentSource = StructureSource.HL7;

		public static void AddRule(MsgRule rule)
		{
			AppInfo.CurrentRules.Rules.Add(rule);
		}

		public static void DeleteRule(MsgRule rule)
		{
			AppInfo.CurrentRules.DeleteRule(rule);
		}

		public static void DeleteAllRulesByTable(MsgRule rule)
		{
			AppInfo.CurrentRules.DeleteAllRulesByTable(rule);
		}

		public static void AddACKRule(MsgRule rule)
		{
			AppInfo.CurrentRules.ACKMappingRules.Add(rule);
		}

		public static void DeleteACKRule(MsgRule rule)
		{
			AppInfo.CurrentRules.DeleteACKRule(rule);
		}

		public static void DeleteAllACKRulesByTable(MsgRule rule)
		{
			AppInfo.CurrentRules.DeleteAllACKRulesByTable(rule);
		}

		/// <summary>
		/// Lists the current event type among the events of the file once it has rules, and keeps
		/// its Enabled flag.
		/// </summary>
		public static void UpdateEventTypeIfNeed()
		{
			if (AppInfo.CurrentRules == null || AppInfo.CurrentEventType == "")
				return;
			foreach (EventEntry entry in AppInfo.CurrentRules.Events)
			{
				if (entry.Direction == AppInfo.CurrentDirection && entry.EventType == AppInfo.CurrentEventType)
				{
					entry.Enabled = AppInfo.CurrentRules.Enabled;
					return;
				}
			}
			if (AppInfo.CurrentRules.Rules.Count > 0)
				AppInfo.CurrentRules.Events.Add(new EventEntry(AppInfo.CurrentDirection, AppInfo.CurrentEventType, AppInfo.CurrentRules.Enabled));
		}

		public static bool CheckBeforeTest()
		{
			if (AppInfo.CurrentRules == null || AppInfo.CurrentRules.Rules.Count == 0)
			{
				AppInfo.ShowMessageForm("There are no rules to test for the event type " + AppInfo.CurrentEventType + ".", "Test",
					MessageMode.Warning, false, false);
				return false;
			}
			return true;
		}

		private static IMessage CreateMessage()
		{
			return FlavorFactory.CreateFlavor(PathToFlavor, AppInfo.MsgVersion, SegmentSeparator).CreateMessage();
		}

		private static bool TestMode
		{
			get { return AppInfo.config.AppSettings.Settings["RollbackInboundTest"].Value == "true"; }
		}

		/// <summary>
		/// Maps the message of the file (a DICOM file in DICOM mode) into the database with the
		/// current rules; in test mode the changes are rolled back.
		/// </summary>
		public static bool TestInboundRules(string PathToFile)
		{
			if (CurrentSource == StructureSource.DICOM)
			{
				string err = "";
				string xml = DICOMStructure.LoadStructure(PathToFile, false, false, "").OuterXml;
				if (!AppInfo.CurrentRules.ProceedMessage(xml, TestMode, "", AppInfo.CurrentEventType, SegmentSeparator, true, ref err))
					throw new Exception(err);
				return true;
			}
			return TestInboundRulesFromMessage(File.ReadAllText(PathToFile));
		}

		public static bool TestInboundRulesFromMessage(string MessageText)
		{
			string text = XMessage.FixMessageTextFromGUIOrFile(MessageText.Replace("\r\n", "\r").Replace("\n", "\r"), SegmentSeparator)[0];
			IMessage msg = CreateMessage();
			msg.Read(text);
			string err = "";
			if (!AppInfo.CurrentRules.ProceedMessage(msg.WriteXML(), TestMode, text, AppInfo.CurrentEventType, SegmentSeparator, false, ref err))
				throw new Exception(err);
			return true;
		}

		/// <summary>
		/// Builds the outbound message of the current event type from the database row whose start
		/// field holds StartValue.
		/// </summary>
		public static void TestOutboundRules(long StartValue, ref string OutputMessage)
		{
			string err = "";
			string structure = CreateMessage().WriteMessageStructureToXML(AppInfo.CurrentEventType);
			ExecuteConfiguration conf = new ExecuteConfiguration("^~\\&", "HL7Mapper", "", "", "", "", AppInfo.CurrentEventType,
				DateTime.Now.ToString("yyyyMMddHHmmss"), "", AppInfo.MsgVersion, "", "");
			if (!AppInfo.CurrentRules.BuildMessage(StartValue, structure, SegmentSeparator, ref OutputMessage, conf, ref err))
				throw new Exception(err);
		}

		/// <summary>
		/// The structure of an event type, or in DICOM mode of the DICOM file of a definition.
		/// </summary>
		public static XmlDocument LoadMessageStructure(string EventType, bool MainLevelOnly)
		{
			if (CurrentSource == StructureSource.DICOM)
			{
				DICOMDefinition def = AppInfo.dicomDefinitionsHandler.FindByID(EventType);
				return DICOMStructure.LoadStructure(def.PathToSource, true, MainLevelOnly, "");
			}
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(CreateMessage().WriteMessageStructureToXML(EventType));
			return doc;
		}
	}
}
