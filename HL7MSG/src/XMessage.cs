/*
 * Converts HL7 v2 messages between the IMessage form and an XML form whose elements are named by
 * segment and position, such as PID.3 for the third PID field, and renders a message as text. The
 * inbound path, XMLV2HL7, walks the XML, rebuilds separator-delimited segment text through
 * ProcessSegmentNode, ProcessMSH and the field helpers, and reads that text into a new message.
 * The outbound path, HL7XMLV2, starts from the message's own WriteXML output and renames its
 * nodes. The separator fields and MsgType are shared instance state: ProcessMSH sets the
 * separators, each direction sets MsgType, and the outbound helpers read both. Only the second
 * constructor sets up the flavor and parsers that the conversions need; the first serves ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using HL7Library;
using IHL7;

namespace HL7MSG
{
    public class XMessage
    {
        private IFlavor _flavor;
        private MessagesListParser _MessagesListParser;
        private SegmentsListParser _SegmentsListParser;
        private HL7TypesParser _HL7TypesParser;
        private IMessage _msg;
        private int _MaxMessageLength;
        private string MsgType;
        private string Hl7MsgType;
        private string _SegmentSeparator;
        public IFlavor Flavor { get { return _flavor; } }

        /// <summary>
        /// These defaults apply until ProcessMSH reads the separators from an MSH element, and
        /// ProcessMSH restores them before each read.
        /// </summary>
        private string FieldSeparator = "|";
        private string ComponentSeparator = "^";
        private string RepetitionSeparator = "~";
        private string SubComponentSeparator = "&";
        private string EscapeSeparator = @"\";

        public XMessage(IMessage inMsg, int MaxMessageLength, string SegmentSeparator)
        {
            // Wraps an existing message for ToString only; MaxMessageLength sets the size of the
            // text buffer.
            _msg = inMsg;
            _MaxMessageLength = MaxMessageLength;
            _SegmentSeparator = SegmentSeparator;
        }

        public XMessage(string MsgVersionPath, string MsgVersion, string PathToTypesXML, string SegmentSeparator)
        {
            _flavor = FlavorFactory.CreateFlavor(MsgVersionPath, MsgVersion, SegmentSeparator);

            // A leading dot is added unless one is present, so version 2.5 loads msgRules.2.5 and
            // segDefs.2.5 from MsgVersionPath; MsgVersion must not be empty.
            string MsgVersionForMsgRules = MsgVersion;
            if (MsgVersionForMsgRules.Substring(0, 1) != ".")
                MsgVersionForMsgRules = "." + MsgVersionForMsgRules;

            string MessagesListPath = Path.Combine(MsgVersionPath, "msgRules" + MsgVersionForMsgRules);
            _MessagesListParser = new MessagesListParser(MessagesListPath);
            // The message list is parsed here, so a bad rules file fails construction; no parse
            // call is made for the segment list.
            _MessagesListParser.ParseMessagesList();

            string SegmentsListPath = Path.Combine(MsgVersionPath, "segDefs" + MsgVersionForMsgRules);
            _SegmentsListParser = new SegmentsListParser(SegmentsListPath);

            _HL7TypesParser = new HL7TypesParser(PathToTypesXML);
            _SegmentSeparator = SegmentSeparator;
        }

        public override string ToString()
        {
            // The message is written into a buffer of _MaxMessageLength bytes, and the string is
            // made from the bytes written; any exception during writing returns a fixed notice
            // text instead.
            byte[] msgTextBuffer = new byte[_MaxMessageLength];
            string msgText = "";
            unsafe
            {
                try
                {
                    fixed (byte* pbuffer = msgTextBuffer)
                    {
                        int cbWritten = _msg.WriteHL7Message(pbuffer, msgTextBuffer.Length);
                        msgText = new string((sbyte*)pbuffer, 0, cbWritten);
                    }
                }
                catch
                {
                    msgText = "WriteHL7Message failed. MaxMessageLength might be not enough";
                }
            }
            return msgText;
        }
        #region Inbound

        public static string[] FixMessageTextFromGUIOrFile(string MessText, string SegmentSeparator)
        {
            // Normalises pasted or file text and splits it into single messages. A space after MSH
            // is removed, line breaks become carriage returns, runs of them collapse to one, and a
            // final one is ensured; the text is then split on its first four characters, which are
            // put back in front of each piece. So "MSH|a\r\n\r\nPID|b" becomes the single message
            // "MSH|a\rPID|b\r". Empty input returns null.
            string PreparedText = MessText.TrimStart().Replace("MSH ", "MSH").Replace("\r\n", "\r");
            string[] fs = null;
            
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < PreparedText.Length; i++)
            {
                if (PreparedText[i] == '\r')
                {
                    if (i < PreparedText.Length - 1)
                    {
                        if (PreparedText[i + 1] != '\r')
                        {
                            sb.Append("\r");
                        }
                    }
                }
                else
                {
                    sb.Append(PreparedText[i]);
                }
            }
            PreparedText = sb.ToString();
            if ((PreparedText.Length > 0) && PreparedText[PreparedText.Length - 1] != '\r')
                PreparedText += "\r";

            // With a different configured separator, every carriage return is replaced, including
            // the final one.
            if (SegmentSeparator != "\r")
            {
                PreparedText = PreparedText.Replace("\r", SegmentSeparator);
            }

            if (MessText != string.Empty)
            {
                // The header is whatever the first four characters are, normally MSH followed by
                // the field separator.
                string MessHeader = PreparedText.Substring(0, 4);
                fs = PreparedText.Split(new string[] { MessHeader }, 1000, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < fs.Length; i++)
                {
                    fs[i] = MessHeader + fs[i];
                }
            }

            return fs;
        }

        public IMessage XMLV2HL7(string XmlContent, bool IsPath)
        {
            #region LOAD XML

            // Builds a message from XML text or, when IsPath is true, from the file at that path.
            // Text longer than three characters that starts with MSH returns null, and XML that
            // fails to load is rethrown as "Invalid XML: ...".
            XmlDocument XmlMessageDoc = new XmlDocument();
            // Clearing the resolver keeps the document from fetching external resources such as
            // DTDs while it loads.
            XmlMessageDoc.XmlResolver = null;
            if (IsPath)
            {
                string xmlText = File.ReadAllText(XmlContent);
                XmlMessageDoc.LoadXml(xmlText);
            }
            else
            {
                if ((XmlContent.Length > 3) && (XmlContent.Substring(0, 3) == "MSH"))
                    return null;
                try
                {
                    XmlMessageDoc.LoadXml(XmlContent);
                }
                catch (Exception ex)
                {
                    throw new Exception("Invalid XML: " + ex.Message);
                }
            }

            #endregion

            #region CREATE MESSAGE
            IMessage msg = _flavor.CreateMessage();
            XmlElement MessageNode = XmlMessageDoc.DocumentElement;
            // The root name gives the type in two forms: ADT_A01 becomes ADTA01 for the
            // message-list check and ADT^A01 for the text written into MSH.9.
            MsgType = MessageNode.Name.Replace("_", "");
            Hl7MsgType = MessageNode.Name.Replace("_", "^");
            if (!_MessagesListParser.IsMessageInList(MsgType))
                throw new Exception("Invalid message type " + MessageNode.Name);

#region LOAD XML to OpenMAP Message
            try
            {
                StringBuilder msgText = new StringBuilder();
                foreach (XmlNode segNode in MessageNode.ChildNodes)
                {
                    ProcessSegmentNode(segNode, msgText);
                }
                // The built text uses carriage-return segment endings and is read into the
                // flavor's new message; any failure is rethrown as a plain Exception that keeps
                // only the message.
                msg.Read(msgText.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return msg;
            #endregion
            #endregion
        }

        private void ProcessSegmentNode(XmlNode nd, StringBuilder msgText)
        {
            // Names without a dot are segments and must be in the segment list; dotted names are
            // groups whose children are handled recursively, so group nesting leaves no trace in
            // the text. MSH is handled by ProcessMSH.
            string segName = nd.Name; 
            if (segName == "MSH") // Special case
            {
                ProcessMSH(nd, msgText);
                return;
            }

            if (!segName.Contains("."))
            {
                if (!_SegmentsListParser.IsSegmentInList(segName))
                    throw new Exception("Invalid segment " + segName);

                msgText.Append(segName + FieldSeparator);
                // Holds the next field position, starting at 1 right after the segment name and
                // its separator.
                int FieldsCounter = 1;
                string PrevFieldNum = "";
                foreach (XmlNode n in nd.ChildNodes)
                {
                    PrevFieldNum = ProcessFieldNode(n, msgText, PrevFieldNum, ref FieldsCounter);
                }
                msgText.Append("\r");
                return;
            }

            // Recursive processing of segments containing children segments
            foreach (XmlNode n in nd.ChildNodes)
            {
                ProcessSegmentNode(n, msgText);
            }
        }

        private int InsertEmptyEntries(StringBuilder msgText, string FieldIndex, int FieldsCounter, string EntrySeparator)
        {
            // Pads the text so the next entry lands at position FieldIndex: with FieldsCounter 1
            // and index 4, three separators are added, and nothing is added when the index is not
            // ahead of the counter. The index is returned so the caller can set the counter to
            // index + 1.
            int CurrFiledNum = Convert.ToInt32(FieldIndex);
            if (CurrFiledNum > FieldsCounter)
            {
                for (int i = 1; i <= CurrFiledNum - FieldsCounter; i++)
                {
                    msgText.Append(EntrySeparator);
                }
            }
            return CurrFiledNum;
        }

        private string ProcessFieldNode(XmlNode nd, StringBuilder msgText, string PrevFieldNum, ref int FieldsCounter)
        {
            // Element names must have the form SEG.n. An element with the same n as the one before
            // it is a repetition, so the trailing field separator is swapped for the repetition
            // separator; PID|||x| followed by another PID.3 holding y becomes PID|||x~y|.
            string[] FieldNameParts = nd.Name.Split('.');
            if (FieldNameParts[1] == PrevFieldNum)
            {
                msgText.Remove(msgText.Length - 1, 1);
                msgText.Append(RepetitionSeparator);
            }
            else
            {
                FieldsCounter = InsertEmptyEntries(msgText, FieldNameParts[1], FieldsCounter, FieldSeparator) + 1;
            }

            // A single text child is the plain value, text followed by more nodes is read together
            // with escape elements, and anything else, including an element with no children that
            // ends up as an empty field, is treated as components.
            if (nd.ChildNodes.Count == 1 && nd.FirstChild.NodeType == XmlNodeType.Text)
            {
                msgText.Append(ConvertFromXMLFormat(nd.InnerText) + FieldSeparator);
            }
            else if (nd.ChildNodes.Count > 1 && nd.FirstChild.NodeType == XmlNodeType.Text)
            {
                msgText.Append(ConvertFromXMLFormat(GetTextNodeWithEscapes(nd)) + FieldSeparator);
            }
            else
            {
                ProcessCompositeFieldNode(nd, msgText);
            }
            return FieldNameParts[1];
        }

        private string GetTextNodeWithEscapes(XmlNode nd)
        {
            // Joins the text children and the escape elements in order; any other child element is
            // left out.
            string FieldText = "";
            foreach (XmlNode n in nd.ChildNodes)
            {
                if (n.NodeType == XmlNodeType.Text)
                {
                    FieldText += n.InnerText;
                }
                else if (n.Name == "escape")
                {
                    // An escape element stands for the escape sequence named by its V attribute.
                    FieldText += EscapeSeparator + ((XmlElement)n).GetAttribute("V") + EscapeSeparator;
                }
            }
            return FieldText;
        }

        private void ProcessCompositeFieldNode(XmlNode nd, StringBuilder msgText)
        {
            // Each component's number sets its position, and every component after the first gets
            // one more separator in front; after component a the counter is 2, so component .3
            // inserts one ^ and then adds another, giving a^^c. Subcomponents are placed the same
            // way with the subcomponent separator, and the field ends with a single field
            // separator.
            int ComponentsCounter = 1;
            foreach (XmlNode ndc in nd.ChildNodes)
            {
                string[] ComponentNameParts = ndc.Name.Split('.');

                int CurrComponentNum = InsertEmptyEntries(msgText, ComponentNameParts[1], ComponentsCounter, ComponentSeparator);
                if (ComponentsCounter > 1)
                {
                    msgText.Append(ComponentSeparator);
                }

                if (ndc.ChildNodes.Count == 1 && ndc.FirstChild.NodeType == XmlNodeType.Text)
                {
                    msgText.Append(ConvertFromXMLFormat(ndc.InnerText));
                }
                else
                {
                    // Proccessing sub-components. Sub-components in opposite to consecutive repetitions may contain empty elements
                    int SubcomponentCounter = 1;
                    foreach (XmlNode ndsc in ndc.ChildNodes)
                    {
                        string[] SubcomponentNameParts = ndsc.Name.Split('.');
                        int CurrSubcomponentNum = InsertEmptyEntries(msgText, SubcomponentNameParts[1], SubcomponentCounter, SubComponentSeparator);
                        if (SubcomponentCounter > 1)
                        {
                            msgText.Append(SubComponentSeparator);
                        }
                        if (ndsc.ChildNodes.Count == 1 && ndsc.FirstChild.NodeType == XmlNodeType.Text)
                        {
                            msgText.Append(ConvertFromXMLFormat(ndsc.InnerText));
                        }
                        else
                        {
                            // A subcomponent with mixed or several child nodes has their texts
                            // joined with single spaces.
                            string FieldText = "";
                            foreach (XmlNode n in ndsc.ChildNodes)
                            {
                                FieldText += n.InnerText + " ";
                            }
                            msgText.Append(ConvertFromXMLFormat(FieldText.Trim()));
                        }
                        SubcomponentCounter = CurrSubcomponentNum + 1;
                    }
                }
                ComponentsCounter = CurrComponentNum + 1;
            }
            msgText.Append(FieldSeparator);
        }

        private string ConvertFromXMLFormat(string ToConvert)
        {
            // Decodes the five predefined XML entities left in the text and turns line breaks into
            // spaces, because a carriage return would otherwise end the segment early.
            string ret = ToConvert.Replace("&lt;", "<");
            ret = ret.Replace("&gt;", ">");
            ret = ret.Replace("&amp;", "&");
            ret = ret.Replace("&quot;", "\"");
            ret = ret.Replace("&apos;", "'");
            ret = ret.Replace("\n", " ");
            ret = ret.Replace("\r", " ");
            return ret;
        }

        private void ProcessMSH(XmlNode nd, StringBuilder msgText)
        {
            // MSH.1 and MSH.2 hold the separators themselves, so they are read first: the first
            // child's text becomes the field separator, and the second child's characters, in HL7
            // order (component, repetition, escape, subcomponent), replace the defaults. Any
            // missing characters keep the defaults restored here.
            FieldSeparator = "|";
            ComponentSeparator = "^";
            RepetitionSeparator = "~";
            SubComponentSeparator = "&";
            EscapeSeparator = @"\";
            
            if (nd.ChildNodes.Count > 0)
                FieldSeparator = nd.ChildNodes[0].InnerText;

            if (nd.ChildNodes.Count > 1)
            {
                string Encodings = nd.ChildNodes[1].InnerText;
                if (Encodings.Length > 0)
                    ComponentSeparator = Encodings[0].ToString();
                if (Encodings.Length > 1)
                    RepetitionSeparator = Encodings[1].ToString();
                if (Encodings.Length > 2)
                    EscapeSeparator = Encodings[2].ToString();
                if (Encodings.Length > 3)
                    SubComponentSeparator = Encodings[3].ToString();
            }
            msgText.Append("MSH" + FieldSeparator);
            // Counting starts at 2 because the field separator just appended is MSH.1; the MSH.1
            // element itself is skipped.
            int FieldsCounter = 2;
            string PrevFieldNum = "";
            foreach (XmlNode n in nd.ChildNodes)
            {
                string[] FieldNameParts = n.Name.Split('.');
                if (FieldNameParts[1] == "1")
                {
                    continue;
                }
                // MSH.9 is always written from the root element name after padding up to position
                // 9; with the counter at 7, for example, two separators are added before ADT^A01.
                if (FieldNameParts[1] == "9")
                {
                    if (FieldsCounter < 9)
                    {
                        for (int i = 1; i <= 9 - FieldsCounter; i++ )
                        {
                            msgText.Append(FieldSeparator);
                        }
                    }
                    msgText.Append(Hl7MsgType + FieldSeparator);
                    FieldsCounter = 10;
                    continue;
                }
                PrevFieldNum = ProcessFieldNode(n, msgText, PrevFieldNum, ref FieldsCounter);
            }
            msgText.Append("\r");
        }
        #endregion

        #region Outbound

        public byte[] ConvertMessageBufferToXML(byte[] msgBuffer)
        {
            // The bytes are decoded as UTF-8 and normalised, and only the first message is read;
            // any failure, whether in reading or converting, returns the input buffer unchanged.
            try
            {
                IMessage inMsg = _flavor.CreateMessage();
                string FixedMessageCollection = FixMessageTextFromGUIOrFile(new UTF8Encoding().GetString(msgBuffer), _SegmentSeparator)[0];
                inMsg.Read(FixedMessageCollection);
                return Encoding.UTF8.GetBytes(HL7XMLV2(inMsg).OuterXml);
            }
            catch (Exception)
            {
                return msgBuffer;
            }
        }

        public XmlDocument HL7XMLV2(IMessage msg)
        {
            XmlDocument V2XmlDoc = new XmlDocument();
            
            #region BUILD sample v2 xml
            // The root element is named after the message type with ^ replaced by _, such as
            // ADT_A01; this also sets MsgType, which CreateMessageTypeFieldNode later splits for
            // MSH.9.
            MsgType = msg.GetMessageType().Replace("^", "_");
            V2XmlDoc.LoadXml(@"<" + MsgType + "></" + MsgType + ">");
            XmlNode root = V2XmlDoc.DocumentElement;
            #endregion

            #region Parse HL7 message and add respective nodes to xml document

            XmlDocument segHL7Xml = new XmlDocument();
            segHL7Xml.LoadXml(msg.WriteXML());
            XmlNode segHL7Root = segHL7Xml.DocumentElement;
            
            foreach (XmlNode segHL7Node in segHL7Root.ChildNodes)
            {
                InsertSegmentNode(V2XmlDoc, root, segHL7Node);
            }
            #endregion
            return V2XmlDoc;
        }

        private void InsertSegmentNode(XmlDocument V2Xml, XmlNode parentNode, XmlNode segHL7Node)
        {
            XmlNode DescendantNode = null;
            // Names that are not known segments are treated as groups and named MsgType.name, such
            // as ADT_A01.PATIENT, with their children inserted recursively; known segments get
            // field elements, and MSH uses its own routine.
            if (!_SegmentsListParser.IsSegmentInList(segHL7Node.Name))
            {
                DescendantNode = V2Xml.CreateNode(XmlNodeType.Element, MsgType + "." + segHL7Node.Name, null);
                foreach (XmlNode childNode in segHL7Node.ChildNodes)
                {
                    InsertSegmentNode(V2Xml, DescendantNode, childNode);
                }
            }
            else
            {
                DescendantNode = V2Xml.CreateNode(XmlNodeType.Element, segHL7Node.Name, null);
                if (segHL7Node.Name == "MSH")
                {
                    InsertMSHFieldNodes(V2Xml, DescendantNode, segHL7Node);
                }
                else
                {
                    InsertFieldNodes(V2Xml, DescendantNode, segHL7Node);
                }
            }
            parentNode.AppendChild(DescendantNode);
        }

        private void InsertFieldNodes(XmlDocument V2Xml, XmlNode segNode, XmlNode segHL7Node)
        {
            // Field numbers follow position among the source children, empty ones included, so a
            // blank field produces no element but does not shift later numbers. Each repetition
            // split on the repetition separator becomes its own element with the same name, and
            // empty repetitions are dropped; every non-blank source field needs a type attribute.
            int FieldCounter = 1;
            foreach (XmlNode fieldHL7Node in segHL7Node.ChildNodes)
            {
                if (fieldHL7Node.InnerText.Trim() != string.Empty)
                {
                    string[] fields = fieldHL7Node.InnerText.Split(new string[] { RepetitionSeparator }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < fields.Length; i++)
                        segNode.AppendChild(BuildFieldNode(V2Xml, segNode.Name + "." + FieldCounter.ToString(), fields[i], fieldHL7Node.Attributes["type"].Value));
                }
                FieldCounter++;
            }
        }

        private XmlNode BuildFieldNode(XmlDocument V2Xml, string FieldName, string FieldText, string HL7FieldType)
        {
            XmlNode FieldNode = V2Xml.CreateNode(XmlNodeType.Element, FieldName, null);
            // MSH.2 keeps its text unchanged; other fields are expanded by the type named in
            // HL7FieldType, and an unknown type leaves the element empty.
            if (FieldName == "MSH.2")
            {
                FieldNode.InnerText = FieldText;
            }
            else
            {
                HL7Type HL7Type = _HL7TypesParser.FindTypeByName(HL7FieldType);
                if (HL7Type != null)
                {
                    HL7Type.ToXml(V2Xml, FieldNode, FieldText, ComponentSeparator, SubComponentSeparator);
                }
            }
            return FieldNode;
        }

        private void InsertMSHFieldNodes(XmlDocument V2Xml, XmlNode segNode, XmlNode segHL7Node)
        {
            // MSH.1 is written from the current field separator, and source children are numbered
            // from 2; the ninth position is replaced by the type taken from MsgType.
            int FieldCounter = 2;
            segNode.AppendChild(BuildFieldNode(V2Xml, "MSH.1", FieldSeparator, "ST"));
            foreach (XmlNode fieldHL7Node in segHL7Node.ChildNodes)
            {
                if (fieldHL7Node.InnerText.Trim() != string.Empty)
                {
                    if (FieldCounter == 9)
                    {
                        segNode.AppendChild(CreateMessageTypeFieldNode(V2Xml));
                    }
                    else
                    {
                        segNode.AppendChild(BuildFieldNode(V2Xml, segNode.Name + "." + FieldCounter.ToString(), fieldHL7Node.InnerText, fieldHL7Node.Attributes["type"].Value));
                    }
                }
                FieldCounter++;
            }
        }

        private XmlNode CreateMessageTypeFieldNode(XmlDocument V2Xml)
        {
            XmlNode retNode = V2Xml.CreateNode(XmlNodeType.Element, "MSH.9", null);
            // Splits MsgType on underscores, so ADT_A01 yields MSG.1 ADT and MSG.2 A01; a type
            // without an underscore makes the second index throw.
            string[] MessageTypes = MsgType.Split('_');
            XmlNode TmpNode = V2Xml.CreateNode(XmlNodeType.Element, "MSG.1", null);
            TmpNode.InnerText = MessageTypes[0];
            retNode.AppendChild(TmpNode);
            TmpNode = V2Xml.CreateNode(XmlNodeType.Element, "MSG.2", null);
            TmpNode.InnerText = MessageTypes[1];
            retNode.AppendChild(TmpNode);
            return retNode;
        }
        #endregion

    }
}
