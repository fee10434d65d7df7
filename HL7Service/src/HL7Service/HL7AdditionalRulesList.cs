/*
 * Holds per-remote-application mapping rules. At construction, each remote application flagged to
 * use its own XML gets an HL7Rules object loaded from that file and tagged with the application's
 * position in the configuration list. Message creators and processors then call
 * GetRuleForMessageProcessing with the sender's name, facility, direction and event type. It finds
 * the application, selects its rules for that direction and event, and tells the caller through
 * UseDefault whether to fall back on the default rules.
 */
using System;
using System.Collections.Generic;

using HL7MAPPING;
using HL7MSG;
using System.IO;

namespace HL7Service
{
	/// <summary>
	/// Pairs a loaded rules set with the index of its remote application in
	/// Remote_Applications_List, which is the key used to find it again.
	/// </summary>
	public class HL7AdditionalRulesListEntry
	{
		private HL7Rules _AdditionalRule;
		public HL7Rules AdditionalRule
		{
			get
			{
				return _AdditionalRule;
			}
		}

		private int _AdditionalRulesIndexInConfig;
		public int AdditionalRulesIndexInConfig
		{
			get
			{
				return _AdditionalRulesIndexInConfig;
			}
		}

		public HL7AdditionalRulesListEntry(HL7Rules AdditionalRule, int AdditionalRulesIndexInConfig)
		{
			this._AdditionalRule = AdditionalRule;
			this._AdditionalRulesIndexInConfig = AdditionalRulesIndexInConfig;
		}
	}

	public class HL7AdditionalRulesList
	{
		private ConfigurationHandler _config;
		private List<HL7AdditionalRulesListEntry> _AdditionalRules;

		public HL7AdditionalRulesList(ConfigurationHandler config, string connStr)
		{
			_AdditionalRules = new List<HL7AdditionalRulesListEntry>();
			this._config = config;

			HL7Rules rul = null;
			HL7AdditionalRulesListEntry addRul = null;
			string errs = string.Empty;

			// The loop index i is stored rather than a running count, so entries match the index
			// returned by FindRemoteApplicationByNameAndFacility even when some applications are
			// skipped; for example, if only applications 0 and 2 use XML, the entries carry
			// indexes 0 and 2.
			for (int i = 0; i < config.Remote_Applications_List.Count; ++i)
			{
				RemoteApplicationElement rae = config.Remote_Applications_List[i];
				if (rae.UseSpecificXML)
				{
					rul = new HL7Rules(connStr);
					rul.ReloadRulesFromXML(BuildXMLPath(rae.AppMappingFile), ref errs);
					// Any error text reported while loading a file aborts the whole constructor.
					if (errs != string.Empty)
						throw new ApplicationException(errs);

					addRul = new HL7AdditionalRulesListEntry(rul, i);
					
					_AdditionalRules.Add(addRul);
				}
			}
		}

		public HL7AdditionalRulesListEntry GetRuleForMessageProcessing(string AppName, string AppFacility, RulesDirection dir, string EvType, out bool UseDefault)
		{
			try
			{
				UseDefault = false;
				int idx = -1;
				// Names are trimmed before the lookup, so padded values still match.
				RemoteApplicationElement rae = _config.FindRemoteApplicationByNameAndFacility(AppName.Trim(), AppFacility.Trim(), out idx);
				if (rae == null || !rae.UseSpecificXML)
				{
					UseDefault = true;
					return null;
				}

				HL7AdditionalRulesListEntry addR = FindAdditionalRuleByConfigIndex(idx);
				
				// The same entry object is returned on every call, so this selection replaces
				// whatever a previous call selected.
				addR.AdditionalRule.ReadRulesFromLoadedXML(dir, EvType);
				if (!addR.AdditionalRule.IsRulesDefined())
				{
					// With no rule for this event, UseDefault is true only if the application
					// allows falling back; otherwise the null result and false flag mean there is
					// nothing to apply.
					if (rae.UseDefaultWhenRuleNotFound)
					{
						UseDefault = true;
					}
					return null;
				}

				return addR;
			}
			catch (Exception e)
			{
				// Any failure is rethrown as a plain Exception carrying only the original message.
				throw new Exception("Error on getting additional rules object from config: " + e.Message);
			}
		}

		private HL7AdditionalRulesListEntry FindAdditionalRuleByConfigIndex(int IndexInConfig)
		{
			HL7AdditionalRulesListEntry found = null;

			foreach (HL7AdditionalRulesListEntry r in _AdditionalRules)
			{
				if (r.AdditionalRulesIndexInConfig == IndexInConfig)
				{
					found = r;
					break;
				}
			}

			return found;
		}



		/// <summary>
		/// An existing file gives its full path; otherwise only the file name is kept and placed in
		/// the folder of the running executable, taken from the first command-line argument up to
		/// its last backslash. For example, a missing "rules\map.xml" run from "D:\app\svc.exe"
		/// becomes "D:\app\map.xml".
		/// </summary>
		public static string BuildXMLPath(string XMLPath)
		{
			FileInfo fileInfo = new FileInfo(XMLPath);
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
	}
}
