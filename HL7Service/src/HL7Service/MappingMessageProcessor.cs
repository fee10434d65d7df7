using System;
using IHL7;
using HL7MAPPING;
using DAL;
using HL7MSG;
using System.Configuration;

namespace HL7Service
{
	/// <summary>
	/// Maps inbound messages into the database, preferring per-application rules and otherwise
	/// using the default rules.
	/// </summary>
	public class MappingMessageProcessor : IMessageProcessor
	{

		private ConfigurationHandler _config;
		protected HL7Rules _DefaultRules;
		protected HL7AdditionalRulesList _AdditionalRules;

		string connStr = string.Empty;
		string provName = string.Empty;

		/// <summary>
		/// Any failure is rethrown as ApplicationException carrying only the message text.
		/// </summary>
		public MappingMessageProcessor(Configuration conf, bool LoadTables = true)
		{
			try
			{
				_config = new ConfigurationHandler(conf);

				connStr = _config.ConnectionString;
				provName = conf.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ProviderName;

				DBService.LoadCurrentDBService(connStr, provName, LoadTables);

				string errs = "";
				_DefaultRules = new HL7Rules(connStr);

				string pathToRules = HL7AdditionalRulesList.BuildXMLPath(_config.MappingXMLName);
				_DefaultRules.ReloadRulesFromXML(pathToRules, ref errs);
				if (errs != "")
				{
					throw new ApplicationException(errs);
				}

				_AdditionalRules = new HL7AdditionalRulesList(_config, connStr);
			}
			catch (Exception ex)
			{
				throw new ApplicationException(ex.Message);
			}
		}
		/// <summary>
		/// This place may be customized to return a message to an outside partner
		/// </summary>
		/// <param name="asXML2">Indicates if user request XML2 MessageStructure</param>
		/// <returns>A message to the remote host</returns>
		public byte[] GetAlternativeResponseMessage(bool asXML2)
		{
			return null;
		}

        public void Process(IMessage inMessage, string RemoteAppName, string RemoteAppFacility, string msgStr)
		{
			string errs = "";
			// Carets are removed to form the rule key, so "ADT^A01" becomes "ADTA01".
			string evType = inMessage.GetMessageType().Replace("^", "");

			bool useDef = false;
			HL7AdditionalRulesListEntry addRuleEntry = _AdditionalRules.GetRuleForMessageProcessing(RemoteAppName, RemoteAppFacility, RulesDirection.Inbound, evType, out useDef);
			if (addRuleEntry != null)	//additional rule found
			{
				// A disabled per-application rule is tolerated when UnmappedMessagesACK is set,
				// and then skipped, as a disabled default mapping is.
				if (!addRuleEntry.AdditionalRule.Enabled && !_config.UnmappedMessagesACK)
				{
					throw new ApplicationException("Mapping defined but disabled for message type " + evType);
				}
				if (addRuleEntry.AdditionalRule.Enabled && !addRuleEntry.AdditionalRule.ProceedMessage(inMessage.WriteXML(), false, msgStr, evType, _config.SegmentSeparator, false, ref errs))
				{
					throw new ApplicationException(errs);
				}
			}
			else if (useDef)	//not found, UseDefaultWhenRuleNotFound is checked in "additional rules setup displayed" form
			{
				_DefaultRules.ReadRulesFromLoadedXML(RulesDirection.Inbound, evType);

				// With UnmappedMessagesACK set, a missing or disabled default mapping returns
				// without mapping, so the message can still be acknowledged.
				bool eval = true;
				if (!_DefaultRules.IsRulesDefined() || !_DefaultRules.Enabled)
				{
					if (!_config.UnmappedMessagesACK)
					{
						throw new ApplicationException("Mapping is not defined or disabled for message type " + evType);
					}
					eval = false;
				}

				if (eval && !_DefaultRules.ProceedMessage(inMessage.WriteXML(), false, msgStr, evType, _config.SegmentSeparator, false, ref errs))
				{
					throw new ApplicationException(errs);
				}
			}
			else if (!_config.UnmappedMessagesACK)
			{
				throw new ApplicationException("Inbound message can not be proceeded: " + evType);
			}

        }
    }
}
