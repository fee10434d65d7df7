/*
 * Tests of the HL7 library against the shipped .v25 definitions in bin/. They parse message text
 * into an IMessage, walk its segments and fields, write its mapping XML and the empty structure of
 * an event, convert to and from XML v2, and build acknowledgements. Parse and Adt serve every test
 * here and the mapping test class below. That class writes a rules file, loads it into the mapping
 * engine and checks the rows written to a SQLite test database; its "DB" collection keeps it from
 * running in parallel with the other database tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using HL7Library;
using HL7MSG;
using IHL7;
using Xunit;

namespace HL7Engine.Tests
{
    /// <summary>The flavor of the shipped .v25 definitions: parsing, XML, ACKs.</summary>
    public class HL7CoreTests
    {
        /// <summary>
        /// Each segment ends with "\r", the separator that Parse hands to the flavor. PID-11 holds
        /// two repetitions joined by "~", and NK1 appears twice, so repeated fields and segments
        /// can be checked.
        /// </summary>
        public const string Adt =
            "MSH|^~\\&|SENDER|SFAC|RECEIVER|RFAC|20240101120000||ADT^A01^ADT_A01|MSG0001|P|2.5\r" +
            "EVN|A01|20240101120000\r" +
            "PID|1||12345^^^HOSP^MR||DOE^JOHN^A||19700101|M|||MAIN ST 1^^TOWN^^1000~PO BOX 2^^TOWN\r" +
            "NK1|1|DOE^JANE|SPO\r" +
            "NK1|2|DOE^JIM|SON\r" +
            "PV1|1|I|WARD^12^1\r" +
            "PR1|1||P1^Appendectomy|\r";

        /// <summary>
        /// Each call builds a new flavor from the definitions in bin/, so no state is shared
        /// between messages. The tests name the flavor both as "v25" and as ".v25".
        /// </summary>
        public static IMessage Parse(string text)
        {
            IMessage msg = FlavorFactory.CreateFlavor(Programs.Bin, "v25", "\r").CreateMessage();
            msg.Read(text);
            return msg;
        }

        /// <summary>
        /// Reading is cursor based: ReadFirstSegm and ReadNextSegment move to a segment and return
        /// its name, and ReadFieldValue(n) reads field n of the current one. For MSH the count
        /// includes the field separator, so "|^~\&amp;|SENDER" puts SENDER at 3. A field past the
        /// end reads as "", and the segment after the last one is "".
        /// </summary>
        [Fact]
        public void ParsesAnAdtA01AndWritesItsMappingXml()
        {
            IMessage msg = Parse(Adt);
            Assert.Equal("ADT^A01", msg.GetMessageType());
            Assert.Equal("MSH", msg.ReadFirstSegm());
            Assert.Equal("SENDER", msg.ReadFieldValue(3));
            Assert.Equal("MSG0001", msg.ReadFieldValue(10));
            Assert.Equal("EVN", msg.ReadNextSegment());
            Assert.Equal("PID", msg.ReadNextSegment());
            Assert.Equal("DOE^JOHN^A", msg.ReadFieldValue(5));
            Assert.Equal("", msg.ReadFieldValue(30));
            Assert.Equal(new[] { "NK1", "NK1", "PV1", "PR1", "" }, Enumerable.Range(0, 5).Select(i => msg.ReadNextSegment()));
            Assert.Equal(Adt, msg.ToString());

            XmlDocument xml = new XmlDocument();
            xml.LoadXml(msg.WriteXML());
            XmlElement root = xml.DocumentElement;
            Assert.Equal("HL7", root.Name);
            // PR1 is written inside a PROCEDURE element, following the event's group structure,
            // while the other segments stay at the top.
            Assert.Equal(new[] { "MSH", "EVN", "PID", "NK1", "NK1", "PV1", "PROCEDURE" }, root.ChildNodes.Cast<XmlNode>().Select(n => n.Name));
            XmlNode mshNode = root.ChildNodes[0];
            // MSH's XML starts with the encoding characters and the field separator gets no
            // element, so ChildNodes[7] is MSH-9; in other segments field n is ChildNodes[n-1].
            Assert.Equal("^~\\&", mshNode.ChildNodes[0].InnerText);
            Assert.Equal("ADT^A01^ADT_A01", mshNode.ChildNodes[7].InnerText);
            Assert.Equal("MSG", mshNode.ChildNodes[7].Attributes["type"].Value);
            XmlNode pid = root.ChildNodes[2];
            // PID gets all 39 fields of its definition, however many fields the text had.
            Assert.Equal(39, pid.ChildNodes.Count);
            XmlNode name = pid.ChildNodes[4];
            Assert.Equal("Patient_Name", name.Name);
            Assert.Equal("XPN", name.Attributes["type"].Value);
            Assert.Equal("DOE^JOHN^A", name.InnerText);
            Assert.Equal("MAIN ST 1^^TOWN^^1000~PO BOX 2^^TOWN", pid.ChildNodes[10].InnerText);
            Assert.Equal("4.5", name.Attributes["IndexPath"].Value);
            // Both NK1 repetitions carry the same IndexPath, so a path names a place in the
            // structure, not one occurrence.
            Assert.Equal(root.ChildNodes[3].Attributes["IndexPath"].Value, root.ChildNodes[4].Attributes["IndexPath"].Value);
            Assert.Equal("PR1", root.ChildNodes[6].FirstChild.Name);
            Assert.Equal("P1^Appendectomy", root.ChildNodes[6].FirstChild.ChildNodes[2].InnerText);
            Assert.All(root.SelectNodes("//*[@type]").Cast<XmlNode>(), n => Assert.NotNull(n.Attributes["IndexPath"]));
        }

        /// <summary>
        /// The event is given without a caret ("ADTA01"), and every typed element comes out empty;
        /// MSH gets 20 children.
        /// </summary>
        [Fact]
        public void WritesTheEmptyStructureOfAnEventForOutboundMapping()
        {
            IMessage msg = FlavorFactory.CreateFlavor(Programs.Bin, ".v25", "\r").CreateMessage();
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(msg.WriteMessageStructureToXML("ADTA01"));
            XmlElement root = xml.DocumentElement;
            Assert.Equal("HL7", root.Name);
            XmlNode msh = root.FirstChild;
            Assert.Equal("MSH", msh.Name);
            Assert.Equal(20, msh.ChildNodes.Count);
            Assert.Equal("Encoding_Characters", msh.FirstChild.Name);
            Assert.Equal(39, root.SelectSingleNode("PID").ChildNodes.Count);
            Assert.True(root.SelectNodes("//*[@type]").Cast<XmlNode>().All(f => f.InnerText == ""));

            // the editor joins segment and field IndexPath of the structure to find a field of a message
            XmlDocument message = new XmlDocument();
            message.LoadXml(Parse(Adt).WriteXML());
            XmlNode pr1 = root.SelectSingleNode("PROCEDURE/PR1");
            // The segment's path and the field's path are joined with no separator between them.
            Assert.Equal(message.SelectSingleNode("/HL7/PROCEDURE/PR1/Procedure_Code").Attributes["IndexPath"].Value,
                pr1.Attributes["IndexPath"].Value + pr1.ChildNodes[2].Attributes["IndexPath"].Value);

            xml.LoadXml(msg.WriteMessageStructureToXML("ORUR01"));
            // OBX-5 keeps its type VARIES in the structure.
            Assert.NotNull(xml.SelectSingleNode("/HL7/PATIENT_RESULT/ORDER_OBSERVATION/OBSERVATION/OBX/Observation_Value[@type='VARIES']"));
            // An event that the definitions lack throws ArgumentException instead of producing an
            // empty document.
            Assert.Throws<ArgumentException>(() => msg.WriteMessageStructureToXML("XYZA01"));
        }

        [Fact]
        public void PlacesRepeatedGroupsAndUnknownSegmentsOfAMessage()
        {
            IMessage oru = Parse(
                "MSH|^~\\&|LAB||||||ORU^R01|7|P|2.5\r" +
                "PID|1||99\rPV1|1|O\r" +
                "OBR|1||A1|GLU\rNTE|1||order note\r" +
                "OBX|1|NM|GLU||5.5|mmol/l\rNTE|1||high\rOBX|2|NM|NA||140\r" +
                "OBR|2||A2|K\rOBX|1|NM|K||4\r" +
                "ZZZ|custom\r");
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(oru.WriteXML());
            // Two OBR segments still give one PATIENT_RESULT; each OBR opens its own
            // ORDER_OBSERVATION.
            Assert.Single(xml.SelectNodes("/HL7/PATIENT_RESULT"));
            Assert.NotNull(xml.SelectSingleNode("/HL7/PATIENT_RESULT/PATIENT/VISIT/PV1"));
            XmlNodeList orders = xml.SelectNodes("/HL7/PATIENT_RESULT/ORDER_OBSERVATION");
            Assert.Equal(2, orders.Count);
            // An NTE right after OBR belongs to the order, while the NTE after an OBX belongs to
            // that OBSERVATION.
            Assert.Equal("order note", orders[0].SelectSingleNode("NTE/Comment").InnerText);
            Assert.Equal(2, orders[0].SelectNodes("OBSERVATION").Count);
            Assert.Equal("high", orders[0].SelectSingleNode("OBSERVATION/NTE/Comment").InnerText);
            // An unknown segment keeps its fields, named by segment and position such as "ZZZ.1".
            Assert.Equal("custom", xml.SelectSingleNode("/HL7/ZZZ/ZZZ.1").InnerText);

            // an event that msgRules doesn't know keeps its segments in order at the top
            xml.LoadXml(Parse("MSH|^~\\&|A||||||ADT^A99|1|P|2.5\rPID|1||5\r").WriteXML());
            Assert.Equal("5", xml.SelectSingleNode("/HL7/PID/Patient_Identifier_List").InnerText);

            // the output of the mapping engine (a separator after every field) is read as well
            xml.LoadXml(Parse("MSH|^~\\&|A|B|C|D|2024||ADT^A01|9|P|25|\rPID|||||DOE|\r").WriteXML());
            Assert.Equal("DOE", xml.SelectSingleNode("/HL7/PID/Patient_Name").InnerText);
            // Here too PID is padded to its 39 defined fields.
            Assert.Equal(39, xml.SelectSingleNode("/HL7/PID").ChildNodes.Count);
        }

        /// <summary>
        /// The XML v2 root is named by MSH-9.3 ("ADT_A01"). Components nest by type (XPN.1/FN.1),
        /// each repetition of PID-11 becomes a sibling element, and a group is named after the
        /// structure, as in ADT_A01.PROCEDURE.
        /// </summary>
        [Fact]
        public void ConvertsBetweenHl7AndXmlV2()
        {
            XMessage xm = new XMessage(Programs.Bin, ".v25", Path.Combine(Programs.Bin, "hl7types.xml"), "\r");
            XmlDocument v2 = xm.HL7XMLV2(Parse(Adt));
            Assert.Equal("ADT_A01", v2.DocumentElement.Name);
            Assert.Equal("DOE", v2.SelectSingleNode("/ADT_A01/PID/PID.5/XPN.1/FN.1").InnerText);
            Assert.Equal("JOHN", v2.SelectSingleNode("/ADT_A01/PID/PID.5/XPN.2").InnerText);
            Assert.Equal(2, v2.SelectNodes("/ADT_A01/PID/PID.11").Count);
            Assert.Equal("P1", v2.SelectSingleNode("/ADT_A01/ADT_A01.PROCEDURE/PR1/PR1.3/CE.1").InnerText);

            // XMLV2HL7 converts the same document back, giving the original texts of PID-3, 5 and
            // 11.
            IMessage back = xm.XMLV2HL7(v2.OuterXml, false);
            Assert.Equal("ADT^A01", back.GetMessageType());
            back.ReadFirstSegm();
            Assert.Equal("SENDER", back.ReadFieldValue(3));
            Assert.Equal("EVN", back.ReadNextSegment());
            Assert.Equal("PID", back.ReadNextSegment());
            Assert.Equal(new[] { "12345^^^HOSP^MR", "DOE^JOHN^A", "MAIN ST 1^^TOWN^^1000~PO BOX 2^^TOWN" }, new[] { 3, 5, 11 }.Select(back.ReadFieldValue));

            // an escape element in the text of a field is its escape sequence
            XmlElement sex = (XmlElement)v2.SelectSingleNode("/ADT_A01/PID/PID.8");
            // PID.8 then holds the text "M", an escape element with V="F", and the text "X", which
            // comes back as "M\F\X".
            sex.AppendChild(v2.CreateElement("escape")).Attributes.Append(v2.CreateAttribute("V")).Value = "F";
            sex.AppendChild(v2.CreateTextNode("X"));
            back = xm.XMLV2HL7(v2.OuterXml, false);
            back.ReadFirstSegm();
            back.ReadNextSegment();
            back.ReadNextSegment();
            Assert.Equal("M\\F\\X", back.ReadFieldValue(8));

            // A root whose message type is unknown is refused with an Exception whose message says
            // "Invalid message type".
            Exception refused = Assert.Throws<Exception>(() => xm.XMLV2HL7("<XYZ_A99><MSH><MSH.1>|</MSH.1></MSH></XYZ_A99>", false));
            Assert.Contains("Invalid message type", refused.Message);
        }

        [Fact]
        public void AChildTypeThatTheTypesFileLacksKeepsTheTypesOfTheLaterComponents()
        {
            // CX's first component names a type that the file does not define
            string types = Path.Combine(Programs.NewFolder("types"), "hl7types.xml");
            // The copy lives in its own folder, so the types file in bin/ is left as it is.
            File.WriteAllText(types, File.ReadAllText(Path.Combine(Programs.Bin, "hl7types.xml")).Replace("<CX><ST/>", "<CX><SNM/>"));
            XmlDocument v2 = new XMessage(Programs.Bin, ".v25", types, "\r").HL7XMLV2(Parse(Adt));
            Assert.Equal("12345", v2.SelectSingleNode("/ADT_A01/PID/PID.3/CX.1").InnerText);
            Assert.Equal("HOSP", v2.SelectSingleNode("/ADT_A01/PID/PID.3/CX.4/HD.1").InnerText);
            Assert.Equal("MR", v2.SelectSingleNode("/ADT_A01/PID/PID.3/CX.5").InnerXml);
        }

        [Fact]
        public void AcknowledgesWithAaAeAndAr()
        {
            IMessage incoming = Parse(Adt);
            AckBuilder builder = new AckBuilder(".v25", "\r") { ApplicationName = "ENGINE", Facility = "HOME" };

            // An AA acknowledgement takes MSH-3/4 from the builder's ApplicationName and Facility,
            // and MSH-5/6 from the sender of the incoming message. It copies the version 2.5 and
            // puts the incoming control id MSG0001 in MSA-2. Nothing follows MSA.
            IMessage aa = builder.BuildAckMessage(incoming);
            Assert.Equal("ACK^A01", aa.GetMessageType());
            Assert.Equal("MSH", aa.ReadFirstSegm());
            Assert.Equal(new[] { "ENGINE", "HOME", "SENDER", "SFAC" }, new[] { 3, 4, 5, 6 }.Select(aa.ReadFieldValue));
            Assert.Equal("2.5", aa.ReadFieldValue(12));
            Assert.Equal("MSA", aa.ReadNextSegment());
            Assert.Equal("AA", aa.ReadFieldValue(1));
            Assert.Equal("MSG0001", aa.ReadFieldValue(2));
            Assert.Equal("", aa.ReadNextSegment());

            // An AE carries the given text in MSA-3 and adds an ERR segment, whose field 3 starts
            // with the error code for MessageTypeNotSupported.
            IMessage ae = builder.BuildErrorMessage(incoming, AckBuilder.ErrorType.MessageTypeNotSupported, "Mapping failed. no rule");
            ae.ReadFirstSegm();
            Assert.Equal("MSA", ae.ReadNextSegment());
            Assert.Equal(new[] { "AE", "MSG0001", "Mapping failed. no rule" }, new[] { 1, 2, 3 }.Select(ae.ReadFieldValue));
            Assert.Equal("ERR", ae.ReadNextSegment());
            Assert.StartsWith("200^", ae.ReadFieldValue(3));

            // With this flag set, the sending application and facility are the incoming message's
            // receiver, RECEIVER and RFAC.
            builder.GetSendingFromIncomingMessage = true;
            IMessage ar = builder.BuildRejectMessage(incoming, AckBuilder.ErrorType.BasicSecurityCheckFailed, "Application Reject|Error");
            Assert.Equal("MSH", ar.ReadFirstSegm());
            Assert.Equal(new[] { "RECEIVER", "RFAC" }, new[] { 3, 4 }.Select(ar.ReadFieldValue));
            ar.ReadNextSegment();
            // The "|" in the text is written as a space, so it cannot split MSA-3.
            Assert.Equal(new[] { "AR", "MSG0001", "Application Reject Error" }, new[] { 1, 2, 3 }.Select(ar.ReadFieldValue));
        }
    }
}

namespace HL7Engine.Tests
{
    /// <summary>The flavor's XML through the mapping engine, as the service joins them.</summary>
    [Collection("DB")]
    public class HL7CoreMappingTests
    {
        /// <summary>
        /// Builds one Rule element; for example PID, 5 gives MsgField "PID.5". The alias names the
        /// group holding the segment: "PROCEDURE" for PR1, "" at the top. Component -1, as used for
        /// PV1-19, maps the whole field.
        /// </summary>
        static string Rule(string alias, string segment, int field, int component, string table, string column)
        {
            return "<Rule MsgAlias=\"" + alias + "\" MsgSegment=\"" + segment + "\" MsgField=\"" + segment + "." + field + "\" SeqNum=\"" + field +
                "\" Component=\"" + component + "\" TblName=\"" + table + "\" TblField=\"" + column + "\" />";
        }

        [Fact]
        public void TheMappingEngineMapsTheGroupsOfTheMessageXml()
        {
            using (var db = new TestDb("SQLite"))
            {
                db.Execute("CREATE TABLE PROCS (id INTEGER PRIMARY KEY AUTOINCREMENT, patient_id int, code varchar(20), FOREIGN KEY (patient_id) REFERENCES PATIENT(id))");
                string rules = Rule("", "PID", 5, 1, "PATIENT", "last_name") + Rule("", "PID", 5, 2, "PATIENT", "first_name") +
                    Rule("", "PV1", 19, -1, "VISIT", "visit_number") + Rule("PROCEDURE", "PR1", 3, 1, "PROCS", "code");
                string path = Path.Combine(Programs.NewFolder("rules"), "rules.xml");
                // The rules file has one enabled ADTA01 event under Inbound and an empty Outbound.
                File.WriteAllText(path, "<RULES><Inbound><ADTA01 Enabled=\"true\">" + rules + "</ADTA01></Inbound><Outbound /></RULES>");
                // The database service is set before the rules engine is built, then the rules are
                // loaded from the file, then one direction and event is selected, and only then is
                // the message processed. err collects the engine's messages and is shown if the
                // call fails.
                DAL.DBService.LoadCurrentDBService(db.ConnectionString, db.Provider);
                var mapping = new HL7MAPPING.HL7Rules(db.ConnectionString);
                string err = "";
                mapping.ReloadRulesFromXML(path, ref err);

                // "PV1|1|I|WARD^12^1" ends at field 3, and each of the 16 added separators opens
                // one more field, so fields 4 to 18 are empty and V42 lands in PV1-19.
                IMessage incoming = HL7CoreTests.Parse(HL7CoreTests.Adt.Replace("PV1|1|I|WARD^12^1", "PV1|1|I|WARD^12^1" + new string('|', 16) + "V42"));
                mapping.ReadRulesFromLoadedXML(HL7MAPPING.RulesDirection.Inbound, "ADTA01");
                // The engine is given both the message's mapping XML and its raw text.
                Assert.True(mapping.ProceedMessage(incoming.WriteXML(), false, incoming.ToString(), "ADTA01", "\r", false, ref err), err);
                // PID-5.1 and 5.2 give DOE and JOHN, PV1-19 gives V42 and PR1-3.1 gives P1. The
                // visit and the procedure are found through patient_id, the id of the one PATIENT
                // row, with SQLite's || joining the names.
                Assert.Equal("DOE JOHN V42 P1", db.Scalar("SELECT last_name || ' ' || first_name FROM PATIENT") + " " +
                    db.Scalar("SELECT visit_number FROM VISIT WHERE patient_id = (SELECT id FROM PATIENT)") + " " +
                    db.Scalar("SELECT code FROM PROCS WHERE patient_id = (SELECT id FROM PATIENT)"));
            }
        }
    }
}
