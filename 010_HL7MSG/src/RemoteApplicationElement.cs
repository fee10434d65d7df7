namespace HL7MSG
{
    /// <summary>
    /// A remote application that the service receives messages from and sends messages to.
    /// </summary>
    public class RemoteApplicationElement
    {
        public string RemoteApplicationName { get; set; }
        public string RemoteApplicationFacility { get; set; }
        public string RemoteApplicationHostName { get; set; }
        public string RemoteApplicationPort { get; set; }
        public bool IsActive { get; set; }
        public bool Receive { get; set; }
        public bool SendAcknowledge { get; set; }
        public bool ReceiveAcknowledge { get; set; }
        public bool IsXMLV2 { get; set; }
        /// <summary>
        /// The outgoing hot folder of this application; "" for the general one.
        /// </summary>
        public string OutputFolder { get; set; }
    }
}
