/*
 * Polls a folder for messages. Each WaitForConnection call takes the first matching file in sorted
 * name order, reads its text, deletes it, and wraps it in a FileServerConnection together with an
 * XML v2 parser built from the stored definition settings. No listening setup is needed, so
 * starting and stopping do nothing.
 */
using System;
using System.IO;

namespace HL7MSG
{
    /// <summary>
    /// The incoming hot folder: each file that matches the filter is one connection with one
    /// message. The file is deleted once read.
    /// </summary>
    public class FileServer : IServer
    {
        private string _folder;
        private string _filter;
        private string _flavourLocation;
        private string _msgVersion;
        private string _segmentSeparator;

        public FileServer(string folder, string filter, string flavourLocation, string msgVersion, string segmentSeparator)
        {
            _folder = folder;
            // An empty filter matches every file.
            _filter = filter != "" ? filter : "*.*";
            _flavourLocation = flavourLocation;
            _msgVersion = msgVersion;
            _segmentSeparator = segmentSeparator;
        }

        public void StartListening(int SendTimeout, int ReceiveTimeout)
        {
        }

        public void StopListening()
        {
        }

        /// <summary>
        /// null when the folder holds no matching file.
        /// </summary>
        public IServerConnection WaitForConnection()
        {
            string[] files = Directory.GetFiles(_folder, _filter);
            if (files.Length == 0)
                return null;
            // Sorting hands out one file per call in name order, e.g. a.hl7 before b.hl7.
            Array.Sort(files);
            string text = File.ReadAllText(files[0]);
            try
            {
                // Deleting before returning keeps a file from being read twice; if deleting fails,
                // null is returned and the file stays for the next call.
                File.Delete(files[0]);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to delete " + files[0], ex, (int)EventIDs.FailedToDeleteFile);
                return null;
            }
            XMessage xMess = null;
            try
            {
                xMess = new XMessage(_flavourLocation, _msgVersion, Path.Combine(_flavourLocation, "hl7types.xml"), _segmentSeparator);
            }
            catch (Exception ex)
            {
                // A parser failure is only logged, and the connection gets a null parser.
                Logger.Error("", ex, (int)EventIDs.FailedToCreateXMLV2Parser);
            }
            return new FileServerConnection(files[0], text, xMess);
        }
    }
}
