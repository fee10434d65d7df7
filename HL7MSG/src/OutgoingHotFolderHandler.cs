using System;
using System.IO;
using IHL7;

namespace HL7MSG
{
    /// <summary>
    /// The outgoing hot folder: each outbound message is written to a file of its own.
    /// </summary>
    public class OutgoingHotFolderHandler
    {
        private ConfigurationHandler _config;
        private int _savedCounter;

        public OutgoingHotFolderHandler(ConfigurationHandler config)
        {
            _config = config;
        }

        /// <summary>
        /// Writes the message as HL7 text, or as XML v2, into outFolder (or the configured
        /// OutgoingHotFolderPath when it is ""). Returns Sent, or SendingFailed when it can't.
        /// </summary>
        public MessageStatus SaveMessage(IMessage msg, bool asXMLV2, string outFolder)
        {
            try
            {
                string folder = outFolder != "" ? outFolder : _config.OutgoingHotFolderPath;
                string text = msg.ToString();
                if (asXMLV2)
                    text = new XMessage(ConfigurationHandler.flavourLocation, _config.MessagesVersion, Path.Combine(ConfigurationHandler.flavourLocation, "hl7types.xml"), _config.SegmentSeparator).HL7XMLV2(msg).OuterXml;
                _savedCounter++;
                string fileName = DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + _savedCounter + (asXMLV2 ? ".xml" : ".hl7");
                File.WriteAllText(Path.Combine(folder, fileName), text);
                return MessageStatus.Sent;
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to save message in the hot-folder", ex, (int)EventIDs.MessageWasNotSaved);
                return MessageStatus.SendingFailed;
            }
        }
    }
}
