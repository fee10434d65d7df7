/*
 * Checks DICOMStructure and Echo against real DICOM data made as the tests run. MakeDicomFile
 * writes the Dump text to a new folder and turns it into a binary file with the dcmtk tool
 * dump2dcm. The LoadStructure tests read that file back as XML under different flags. The echo
 * tests talk to a storescp process started on a free port, or to a port nothing listens on. Start
 * is the one way both tools are launched.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Xml;
using DICOMHandler;
using Xunit;

namespace HL7Engine.Tests
{
    /// <summary>DICOMHandler through the rzdcx stand-in, on files and a peer made with dcmtk.</summary>
    public class DicomTests
    {
        // a sequence of three items (the last two alike) followed by a private and a plain element
        const string Dump = @"(0008,1110) SQ (Sequence with undefined length)
  (fffe,e000) na (Item with undefined length)
    (0008,1150) UI [1.2.3]
    (0008,1155) UI [1.2.3.1]
  (fffe,e00d) na (ItemDelimitationItem)
  (fffe,e000) na (Item with undefined length)
    (0008,1155) UI [1.2.3.2]
  (fffe,e00d) na (ItemDelimitationItem)
  (fffe,e000) na (Item with undefined length)
    (0008,1155) UI [1.2.3.3]
  (fffe,e00d) na (ItemDelimitationItem)
(fffe,e0dd) na (SequenceDelimitationItem)
(0009,0010) LO [ACME]
(0009,1001) LO [x]
(0010,0010) PN [DOE^JOHN]
";

        static Process Start(string program, string args)
        {
            // Redirecting output needs UseShellExecute set to false; with both streams redirected,
            // the tool's messages go to the process object rather than the test console.
            return Process.Start(new ProcessStartInfo(program, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        }

        static string MakeDicomFile()
        {
            string dir = Programs.NewFolder("dicom");
            File.WriteAllText(Path.Combine(dir, "study.dump"), Dump);
            // The Replace turns both bare names into full paths inside the new folder, so the tool
            // reads and writes there whatever the working directory is.
            using (var p = Start("dump2dcm", "study.dump study.dcm".Replace("study", Path.Combine(dir, "study"))))
            {
                p.WaitForExit();
                // A nonzero exit code means dump2dcm rejected the dump, and the test stops here
                // rather than later inside LoadStructure.
                Assert.Equal(0, p.ExitCode);
            }
            return Path.Combine(dir, "study.dcm");
        }

        [Fact]
        public void LoadStructureGivesElementsWithTagAndTypeAndSequenceItems()
        {
            // With both flags false, every element and every sequence item is loaded with its
            // value, and the last argument "7" comes back as the text of file_id.
            XmlDocument doc = DICOMStructure.LoadStructure(MakeDicomFile(), false, false, "7");
            // Each tag attribute is the group and element read as one hexadecimal number:
            // (0009,0010) is 0x00090010 = 589840 and (0010,0010) is 0x00100010 = 1048592. The
            // private element (0009,1001) is named Tag_ plus its number. The sequence items come
            // after the plain elements, each as its own ReferencedStudySequence element, and only
            // the first of these carries the tag.
            Assert.Equal("<DICOM><file_id tag=\"-1001\" type=\"ID\">7</file_id>"
                + "<PrivateCreator tag=\"589840\" type=\"LO\">ACME</PrivateCreator><Tag_593921 tag=\"593921\" type=\"LO\">x</Tag_593921>"
                + "<PatientName tag=\"1048592\" type=\"PN\">DOE^JOHN</PatientName>"
                + "<ReferencedStudySequence tag=\"528656\"><ReferencedSOPClassUID tag=\"528720\" type=\"UI\">1.2.3</ReferencedSOPClassUID>"
                + "<ReferencedSOPInstanceUID tag=\"528725\" type=\"UI\">1.2.3.1</ReferencedSOPInstanceUID></ReferencedStudySequence>"
                + "<ReferencedStudySequence><ReferencedSOPInstanceUID tag=\"528725\" type=\"UI\">1.2.3.2</ReferencedSOPInstanceUID></ReferencedStudySequence>"
                + "<ReferencedStudySequence><ReferencedSOPInstanceUID tag=\"528725\" type=\"UI\">1.2.3.3</ReferencedSOPInstanceUID></ReferencedStudySequence></DICOM>",
                doc.OuterXml);
        }

        [Fact]
        public void StructureOnlyKeepsOneItemOfEachShapeWithoutValuesAndMainLevelOnlyDropsSequences()
        {
            string file = MakeDicomFile();
            XmlDocument structure = DICOMStructure.LoadStructure(file, true, false, "7");
            // The third item has the same children as the second, so two item elements remain: one
            // with both UIDs and one with the instance UID alone.
            Assert.Equal(new[] { "ReferencedSOPClassUID ReferencedSOPInstanceUID", "ReferencedSOPInstanceUID" },
                structure.SelectNodes("/DICOM/ReferencedStudySequence").Cast<XmlNode>().Select(n => string.Join(" ", n.ChildNodes.Cast<XmlNode>().Select(c => c.Name))));
            // Six elements below the root are not of type ID: the private creator, the private
            // element, the patient name and the three UID elements of the two kept items. Every
            // one of them has lost its value.
            Assert.Equal(new[] { "", "", "", "", "", "" }, structure.SelectNodes("/DICOM//*[@type != 'ID']").Cast<XmlNode>().Select(n => n.InnerText));
            // The third argument is now true and the second false, so values are kept but only the
            // top level is read.
            XmlDocument main = DICOMStructure.LoadStructure(file, false, true, "7");
            // Only the three top-level plain elements remain. The sequence is gone, and unlike the
            // full load no file_id element appears either.
            Assert.Equal(new[] { "PrivateCreator", "Tag_593921", "PatientName" },
                main.DocumentElement.ChildNodes.Cast<XmlNode>().Select(n => n.Name));
        }

        [Fact]
        public void LoadStructureRejectsMissingAndNonDicomFiles()
        {
            string dir = Programs.NewFolder("dicom");
            string missing = Path.Combine(dir, "missing.dcm"), text = Path.Combine(dir, "notes.dcm");
            // A missing path and a readable text file each fail with a plain Exception, and the
            // two messages differ.
            Assert.Equal("File '" + missing + "' doesn't exist", Assert.Throws<Exception>(() => DICOMStructure.LoadStructure(missing, false, false, "1")).Message);
            File.WriteAllText(text, "this is not a DICOM file, only some words of text");
            Assert.Equal("Not valid DICOM file", Assert.Throws<Exception>(() => DICOMStructure.LoadStructure(text, false, false, "1")).Message);
        }

        [Fact]
        public void SendEchoToStorescpSucceedsAndLogs()
        {
            int port = Programs.FreePort();
            string log = Path.Combine(Programs.NewFolder("dicom"), "echo.log");
            using (var scp = Start("storescp", port.ToString()))
            {
                try
                {
                    // Polls up to 50 times, 100 ms apart, until storescp accepts a TCP connection.
                    // If it never does, the loop just ends and the echo below fails.
                    for (int i = 0; i < 50; i++)
                    {
                        try { new TcpClient("127.0.0.1", port).Close(); break; }
                        catch (SocketException) { System.Threading.Thread.Sleep(100); }
                    }
                    // An empty string is the success result of SendEcho, and the log file named by
                    // the first argument then records the success response.
                    Assert.Equal("", Echo.SendEcho(log, "HL7ENGINE", "STORESCP", "127.0.0.1", (ushort)port, 5));
                    Assert.Contains("Received Echo Response (Success)", File.ReadAllText(log));
                }
                finally { scp.Kill(); }
            }
        }

        [Fact]
        public void SendEchoToClosedPortFails()
        {
            string log = Path.Combine(Programs.NewFolder("dicom"), "echo.log");
            // Nothing listens on the free port, so the connection is refused. SendEcho reports
            // this in its returned text rather than throwing.
            string result = Echo.SendEcho(log, "HL7ENGINE", "STORESCP", "127.0.0.1", (ushort)Programs.FreePort(), 5);
            Assert.StartsWith("Echo failed: ", result);
            Assert.Contains("Connection refused", result);
        }
    }
}
