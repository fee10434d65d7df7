using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Threading;
using System.Xml;

using DAL;
using DICOMHandler;
using HL7MAPPING;
using HL7MSG;

namespace DICOMMapperLib
{
	/// <summary>
	/// Maps the DICOM files that the files table lists as new into the database. Each file's
	/// structure is matched to a definition of DICOMDefinitions.xml, and the inbound rules stored
	/// under that definition's ID write it to the tables. The row is then marked mapped or failed,
	/// and its id is kept in CONFIGURATION as the last one taken.
	/// </summary>
	public class DICOMMapping
	{
		Configuration _config;
		HL7Rules _Rules;
		DICOMDefinitionsHandler _Definitions = new DICOMDefinitionsHandler();
		object _Connection = null;

		string _FilesRoot, _TableName, _IdField, _StateField, _RelPathField, _LastIDKey;
		int _NewState, _MappedState, _FailedState, _PacketSize;

		/// <summary>
		/// The rules file and the definitions folder are found from exeLocation. A missing setting
		/// or file throws, so the mapper does not start.
		/// </summary>
		public DICOMMapping(Configuration config, string exeLocation)
		{
			_config = config;
			_FilesRoot = Setting("DICOMFilesRoot");
			_TableName = Setting("DICOMFilesTable");
			_IdField = Setting("IdField");
			_StateField = Setting("StateField");
			_RelPathField = Setting("RelPathField");
			_LastIDKey = Setting("LastIDKey");
			_NewState = Convert.ToInt32(Setting("NewState"));
			_MappedState = Convert.ToInt32(Setting("MappedState"));
			_FailedState = Convert.ToInt32(Setting("FailedState"));
			_PacketSize = Convert.ToInt32(Setting("PacketSize"));

			ConnectionStringSettings cs = config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"];
			DBService.LoadCurrentDBService(cs.ConnectionString, cs.ProviderName, true);

			string errs = "";
			_Rules = new HL7Rules(cs.ConnectionString);
			_Rules.ReloadRulesFromXML(Path.Combine(exeLocation, Setting("MappingXMLName")), ref errs);
			if (errs != "")
				throw new ApplicationException(errs);

			_Definitions.LoadData(Path.Combine(exeLocation, Setting("DICOMDefinitionsFolder")));
			Logger.Information("DICOM mapper started.", (int)EventIDs.DICOMMapperStarted);
		}

		string Setting(string key)
		{
			KeyValueConfigurationElement el = _config.AppSettings.Settings[key];
			if (el == null)
				throw new ApplicationException("DICOM mapper setting " + key + " is missing");
			return el.Value;
		}

		/// <summary>
		/// Maps the next PacketSize new files after the last id taken. Returns true when there were
		/// any. A database error is logged and returns false, so the thread waits before the next
		/// pass.
		/// </summary>
		public bool ProccessPortions()
		{
			try
			{
				_Connection = DBService.CreateGenericConnection();
				int lastID = DBService.GetLastProccessedByMapperID(_LastIDKey);
				DataTable files = DBService.GetDICOMFilesForMapping(_Connection, _TableName, _IdField, _StateField,
					_RelPathField, lastID, _NewState, _PacketSize);

				foreach (DataRow row in files.Rows)
				{
					int fileID = Convert.ToInt32(row[_IdField]);
					bool mapped = MapFile(fileID, row[_RelPathField].ToString());
					DBService.UpdateDICOMFileAfterMapping(_Connection, _TableName, _IdField, _StateField, fileID,
						mapped ? _MappedState : _FailedState);
					DBService.UpdateCONFIGURATIONValue(_Connection, _LastIDKey, fileID.ToString());
				}
				return files.Rows.Count > 0;
			}
			catch (ThreadAbortException)
			{
				throw;
			}
			catch (Exception ex)
			{
				Logger.Error("DICOM mapper: ", ex, (int)EventIDs.DICOMMapperError);
				return false;
			}
			finally
			{
				CloseConnection();
			}
		}

		/// <summary>
		/// A file that has no definition, no enabled rules, can't be read or fails to map is logged
		/// and gives false.
		/// </summary>
		bool MapFile(int fileID, string relPath)
		{
			string errs = "";
			try
			{
				XmlDocument fileXML = DICOMStructure.LoadStructure(Path.Combine(_FilesRoot, relPath), false, false, fileID.ToString());

				DICOMDefinition def = _Definitions.FindDefinitionByIdentifyingFields(fileXML);
				if (def == null)
				{
					Logger.Warning("No DICOM definition fits the file " + relPath, (int)EventIDs.DICOMMappingNotExists);
					return false;
				}

				_Rules.ReadRulesFromLoadedXML(RulesDirection.Inbound, def.ID);
				if (!_Rules.IsRulesDefined() || !_Rules.Enabled)
				{
					Logger.Warning("Mapping is not defined or disabled for the DICOM definition " + def.Name + " (" + def.ID
						+ "), file " + relPath, (int)EventIDs.DICOMMappingNotExists);
					return false;
				}

				if (_Rules.ProceedMessage(fileXML.OuterXml, false, fileXML.OuterXml, def.ID, "\r", true, ref errs))
					return true;
			}
			catch (Exception ex)
			{
				errs = ex.Message;
			}
			Logger.Error("The DICOM file " + relPath + " was not mapped: " + errs, null, (int)EventIDs.DICOMMappingFailed);
			return false;
		}

		void CloseConnection()
		{
			if (_Connection != null)
				DBService.CloseGenericConnection(_Connection);
			_Connection = null;
		}

		/// <summary>
		/// Called by the thread when it is aborted or fails: closes a pass's connection left open.
		/// </summary>
		public void OnMapperStop()
		{
			CloseConnection();
			Logger.Information("DICOM mapper stopped.", (int)EventIDs.DICOMMapperFinished);
		}
	}
}
