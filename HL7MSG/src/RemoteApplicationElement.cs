using System.Configuration;

namespace HL7MSG
{
    /// <summary>
    /// A remote application that the service receives messages from and sends messages to: one
    /// element of the RemoteApplications section of the service's configuration (attribute =
    /// property name).
    /// </summary>
    public class RemoteApplicationElement : ConfigurationElement
    {
        [ConfigurationProperty("RemoteApplicationName", DefaultValue = "", IsKey = true)]
        public string RemoteApplicationName { get { return (string)this["RemoteApplicationName"]; } set { this["RemoteApplicationName"] = value; } }

        [ConfigurationProperty("RemoteApplicationFacility", DefaultValue = "", IsKey = true)]
        public string RemoteApplicationFacility { get { return (string)this["RemoteApplicationFacility"]; } set { this["RemoteApplicationFacility"] = value; } }

        [ConfigurationProperty("RemoteApplicationHostName", DefaultValue = "")]
        public string RemoteApplicationHostName { get { return (string)this["RemoteApplicationHostName"]; } set { this["RemoteApplicationHostName"] = value; } }

        [ConfigurationProperty("RemoteApplicationPort", DefaultValue = "")]
        public string RemoteApplicationPort { get { return (string)this["RemoteApplicationPort"]; } set { this["RemoteApplicationPort"] = value; } }

        [ConfigurationProperty("IsActive", DefaultValue = false)]
        public bool IsActive { get { return (bool)this["IsActive"]; } set { this["IsActive"] = value; } }

        /// <summary>
        /// Queue rows with no application are sent to each active application that sends.
        /// </summary>
        [ConfigurationProperty("Send", DefaultValue = false)]
        public bool Send { get { return (bool)this["Send"]; } set { this["Send"] = value; } }

        [ConfigurationProperty("Receive", DefaultValue = false)]
        public bool Receive { get { return (bool)this["Receive"]; } set { this["Receive"] = value; } }

        [ConfigurationProperty("SendAcknowledge", DefaultValue = false)]
        public bool SendAcknowledge { get { return (bool)this["SendAcknowledge"]; } set { this["SendAcknowledge"] = value; } }

        [ConfigurationProperty("ReceiveAcknowledge", DefaultValue = false)]
        public bool ReceiveAcknowledge { get { return (bool)this["ReceiveAcknowledge"]; } set { this["ReceiveAcknowledge"] = value; } }

        [ConfigurationProperty("IsXMLV2", DefaultValue = false)]
        public bool IsXMLV2 { get { return (bool)this["IsXMLV2"]; } set { this["IsXMLV2"] = value; } }

        /// <summary>
        /// The outgoing hot folder of this application; "" for the general one.
        /// </summary>
        [ConfigurationProperty("OutputFolder", DefaultValue = "")]
        public string OutputFolder { get { return (string)this["OutputFolder"]; } set { this["OutputFolder"] = value; } }

        /// <summary>
        /// The application's messages are mapped by the rules of AppMappingFile, in its own
        /// MessagesVersion when that is set.
        /// </summary>
        [ConfigurationProperty("UseSpecificXML", DefaultValue = false)]
        public bool UseSpecificXML { get { return (bool)this["UseSpecificXML"]; } set { this["UseSpecificXML"] = value; } }

        [ConfigurationProperty("AppMappingFile", DefaultValue = "")]
        public string AppMappingFile { get { return (string)this["AppMappingFile"]; } set { this["AppMappingFile"] = value; } }

        /// <summary>
        /// An event that AppMappingFile has no rules for is mapped by the general rules.
        /// </summary>
        [ConfigurationProperty("UseDefaultWhenRuleNotFound", DefaultValue = false)]
        public bool UseDefaultWhenRuleNotFound { get { return (bool)this["UseDefaultWhenRuleNotFound"]; } set { this["UseDefaultWhenRuleNotFound"] = value; } }

        [ConfigurationProperty("MessagesVersion", DefaultValue = "")]
        public string MessagesVersion { get { return (string)this["MessagesVersion"]; } set { this["MessagesVersion"] = value; } }
    }

    public class RemoteApplicationCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new RemoteApplicationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            RemoteApplicationElement app = (RemoteApplicationElement)element;
            return app.RemoteApplicationName + "^" + app.RemoteApplicationFacility;
        }

        public void Add(RemoteApplicationElement app)
        {
            BaseAdd(app);
        }

        public void Clear()
        {
            BaseClear();
        }
    }

    /// <summary>
    /// &lt;RemoteApplications&gt; with one &lt;add .../&gt; per application.
    /// </summary>
    public class RemoteApplicationsSection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public RemoteApplicationCollection RemoteApplications { get { return (RemoteApplicationCollection)this[""]; } }
    }
}
