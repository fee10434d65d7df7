using System;
using System.Collections.Generic;
using System.Configuration;
using HL7Library;
using IHL7;

namespace HL7MSG
{
    /// <summary>
    /// The service's settings, read from the appSettings of its configuration (key = property
    /// name), its connection string HL7ConnectionString and its RemoteApplications section, and
    /// the flavor shared by the hot-folder connections.
    /// </summary>
    public class ConfigurationHandler
    {
        private Configuration _config;

        public ConfigurationHandler(Configuration config)
        {
            _config = config;
            RemoteApplicationsSection section = config.GetSection("RemoteApplications") as RemoteApplicationsSection;
            if (section != null)
            {
                foreach (RemoteApplicationElement app in section.RemoteApplications)
                    _remoteApplications.Add(app);
            }
        }

        /// <summary>
        /// The configuration this handler reads.
        /// </summary>
        public Configuration InitialConfig { get { return _config; } }

        #region Static

        /// <summary>
        /// The definition files are in the executable's folder.
        /// </summary>
        public static string flavourLocation
        {
            get
            {
                string appPath = Environment.GetCommandLineArgs()[0];
                return appPath.Remove(appPath.LastIndexOf("\\") + 1);
            }
        }

        public static string MsgVersion = "";
        public static string StaticSegmentSeparator = "\r";

        private static IFlavor _flv;
        private static string _flvKey;

        /// <summary>
        /// Created again when MsgVersion or StaticSegmentSeparator changed since the last use.
        /// </summary>
        public static IFlavor flv
        {
            get
            {
                string key = flavourLocation + "|" + MsgVersion + "|" + StaticSegmentSeparator;
                if (_flv == null || _flvKey != key)
                {
                    _flv = FlavorFactory.CreateFlavor(flavourLocation, MsgVersion, StaticSegmentSeparator);
                    _flvKey = key;
                }
                return _flv;
            }
        }

        /// <summary>
        /// Steps that bring a configuration file of an older version up to date; true when the
        /// file was changed and saved. No older layout is known, so a file is left as it is.
        /// </summary>
        public static bool UpgradeConfigFileToVersion1_3(ref Configuration config, bool save)
        {
            return false;
        }

        public static bool UpgradeConfigFileToVersion1_4(ref Configuration config, bool save)
        {
            return false;
        }

        public static bool UpgradeConfigFileToVersion2_2(ref Configuration config, bool save)
        {
            return false;
        }

        public static bool UpgradeConfigFileToVersion2_3(ref Configuration config, bool save)
        {
            return false;
        }

        #endregion

        #region Settings

        private string Setting(string key)
        {
            KeyValueConfigurationElement el = _config.AppSettings.Settings[key];
            return el != null ? el.Value : "";
        }

        private int IntSetting(string key)
        {
            int value;
            int.TryParse(Setting(key), out value);
            return value;
        }

        private bool BoolSetting(string key)
        {
            return Setting(key).ToLower() == "true";
        }

        public string ConnectionString { get { return _config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ConnectionString; } }
        /// <summary>
        /// The rules file; a path that doesn't exist is looked up in the executable's folder.
        /// </summary>
        public string MappingXMLName { get { return Setting("MappingXMLName"); } }
        public string QueueTableName { get { return Setting("QueueTableName"); } }
        /// <summary>
        /// A queue row is sent at most this many times, and tried again RetryFrequency seconds
        /// after a failure.
        /// </summary>
        public int MaximumRetries { get { return IntSetting("MaximumRetries"); } }
        public int RetryFrequency { get { return IntSetting("RetryFrequency"); } }
        public bool InboundEnabled { get { return BoolSetting("InboundEnabled"); } }
        public bool OutboundEnabled { get { return BoolSetting("OutboundEnabled"); } }
        public bool RunDICOMMApping { get { return BoolSetting("RunDICOMMApping"); } }
        /// <summary>
        /// A message whose event has no rules is acknowledged (AA) instead of refused (AE).
        /// </summary>
        public bool UnmappedMessagesACK { get { return BoolSetting("UnmappedMessagesACK"); } }
        public string ApplicationName { get { return Setting("ApplicationName"); } }
        public string Facility { get { return Setting("Facility"); } }
        /// <summary>
        /// The extension of the definition files, e.g. ".v25".
        /// </summary>
        public string MessagesVersion { get { return Setting("MessagesVersion"); } }

        /// <summary>
        /// Written as hex character codes, like the mapper's setting ("0xD", or "0xD 0xA").
        /// </summary>
        public string SegmentSeparator
        {
            get
            {
                string separator = "";
                foreach (string code in Setting("SegmentSeparator").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    separator += (char)Convert.ToInt32(code, 16);
                return separator != "" ? separator : "\r";
            }
        }

        /// <summary>
        /// Hex bytes separated by spaces, e.g. "0B" and "1C 0D".
        /// </summary>
        public string MLPEnvelopePrefix { get { return Setting("MLPEnvelopePrefix"); } }
        public string MLPEnvelopeSuffix { get { return Setting("MLPEnvelopeSuffix"); } }
        /// <summary>
        /// Bytes of a message with its envelope.
        /// </summary>
        public int MaxMessageLength { get { return IntSetting("MaxMessageLength"); } }
        public int ListenerPort { get { return IntSetting("ListenerPort"); } }
        public int SendTimeout { get { return IntSetting("SendTimeout"); } }
        public int ReceiveTimeout { get { return IntSetting("ReceiveTimeout"); } }
        public int InterconnectionPause { get { return IntSetting("InterconnectionPause"); } }
        public int OutPollSeconds { get { return IntSetting("OutPollSeconds"); } }
        /// <summary>
        /// 0 none, 1 sending application, 2 receiving application, 3 both.
        /// </summary>
        public int BasicSecurity { get { return IntSetting("BasicSecurity"); } }
        public bool SendAcknowledge { get { return BoolSetting("SendAcknowledge"); } }
        public bool ReceiveAcknowledge { get { return BoolSetting("ReceiveAcknowledge"); } }
        public bool GetSendingFromIncomingMessage { get { return BoolSetting("GetSendingFromIncomingMessage"); } }
        public bool LeaveConnectionOpened { get { return BoolSetting("LeaveConnectionOpened"); } }
        public bool IsXMLV2 { get { return BoolSetting("IsXMLV2"); } }
        public bool LogFullText { get { return BoolSetting("LogFullText"); } }
        public bool SaveMessages { get { return BoolSetting("SaveMessages"); } }
        public string PathToSaveFiles { get { return Setting("PathToSaveFiles"); } }
        public bool IsIncomingHotFolder { get { return BoolSetting("IsIncomingHotFolder"); } }
        public string IncomingHotFolderPath { get { return Setting("IncomingHotFolderPath"); } }
        public string IncomingHotFolderFilter { get { return Setting("IncomingHotFolderFilter"); } }
        public bool IsOutgoingHotFolder { get { return BoolSetting("IsOutgoingHotFolder"); } }
        public string OutgoingHotFolderPath { get { return Setting("OutgoingHotFolderPath"); } }

        #endregion

        #region Remote applications

        private List<RemoteApplicationElement> _remoteApplications = new List<RemoteApplicationElement>();
        public List<RemoteApplicationElement> Remote_Applications_List { get { return _remoteApplications; } }

        /// <summary>
        /// Writes Remote_Applications_List into the RemoteApplications section and saves the
        /// configuration with its other changes.
        /// </summary>
        public void Save()
        {
            RemoteApplicationsSection section = (RemoteApplicationsSection)_config.GetSection("RemoteApplications");
            section.RemoteApplications.Clear();
            foreach (RemoteApplicationElement app in _remoteApplications)
                section.RemoteApplications.Add(app);
            _config.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>
        /// null and -1 when no application has this name and facility.
        /// </summary>
        public RemoteApplicationElement FindRemoteApplicationByNameAndFacility(string name, string facility, out int index)
        {
            for (index = 0; index < _remoteApplications.Count; index++)
            {
                if (_remoteApplications[index].RemoteApplicationName == name && _remoteApplications[index].RemoteApplicationFacility == facility)
                    return _remoteApplications[index];
            }
            index = -1;
            return null;
        }

        /// <summary>
        /// The definition version to read a message of this application with: its own
        /// MessagesVersion, else the general one.
        /// </summary>
        public string GetFlavourForMessageProcessing(string appName, string facility)
        {
            int index;
            RemoteApplicationElement app = FindRemoteApplicationByNameAndFacility(appName, facility, out index);
            return app != null && app.MessagesVersion != "" ? app.MessagesVersion : MessagesVersion;
        }

        /// <summary>
        /// Sending application (MSH-3) and facility (MSH-4) of an HL7 text; returns the definition
        /// version to read it with.
        /// </summary>
        public string ParseSendingApplicationData(string message, out string appName, out string facility)
        {
            appName = "";
            facility = "";
            int start = message.IndexOf("MSH");
            string msh = start >= 0 ? message.Substring(start).Split(new string[] { "\r", "\n", SegmentSeparator }, StringSplitOptions.None)[0] : "";
            if (msh.Length > 3)
            {
                string[] fields = msh.Split(msh[3]);
                if (fields.Length > 2)
                    appName = fields[2];
                if (fields.Length > 3)
                    facility = fields[3];
            }
            return GetFlavourForMessageProcessing(appName, facility);
        }

        #endregion
    }
}
