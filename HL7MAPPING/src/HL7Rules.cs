/*
 * Holds the mapping rules for one event type, kept in a rules XML document whose RULES root has an
 * Inbound and an Outbound section with one element per event type. ReloadRulesFromXML or
 * ResetXMLPath must run first to create that document. ReadRulesFromLoadedXML fills the rule, ACK
 * rule and message file lists, plus the outbound start point, for a single event.
 * SaveRulesToLoadedXML writes them back into the document, and SaveToFile then persists it. Table
 * names used by rules are resolved through DBService. ProceedMessage and BuildMessage hand this
 * object to MessageExecutor workers, which call its lookup methods.
 */
namespace HL7MAPPING
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using DAL;

    public class HL7Rules
    {
        #region -- Public constants --

        /// <summary>
        /// Table name for rules that map a constant rather than a database table; AddTable returns
        /// early for it, so it never enters the used-table lists.
        /// </summary>
        public const string ConstantName = "**CONSTANT**";

        #endregion -- Public constants --


        #region -- Private members --

        private string _connectionString;
        private string _pathToXMLs;
        /// <summary>
        /// ReadRulesFromLoadedXML resets this to true for each event and then overrides it from the
        /// event's Enabled attribute, where any value other than "true" (ignoring case) disables
        /// the event.
        /// </summary>
        private bool _Enabled = true;

        /// <summary>
        /// Listing of every event type under both directions; it is filled from the loaded XML.
        /// </summary>
        private List<EventEntry> _Events = new List<EventEntry>();
        private string _CurrentEventType = "";
        /// <summary>
        /// Null until ReloadRulesFromXML or ResetXMLPath creates it; methods that read it before
        /// then either throw or quietly return.
        /// </summary>
        private XmlDocument _rulesXML;
        /// <summary>
        /// Resolved entries for the names in _UsedTablesNames. AddTable drops a name whose table
        /// cannot be resolved, but RefreshFKInUsedTables keeps such names without an entry.
        /// </summary>
        private List<TableEntry> _UsedTables;
        private List<string> _UsedTablesNames;
        private List<MsgRule> _Rules;
        /// <summary>
        /// Rules read from the child element named by ACKMappingEvent inside an outbound event
        /// element; their tables are not added to the used-table lists.
        /// </summary>
        private List<MsgRule> _ACKMappingRules;
        private List<OpenedMessageFile> _OpenedFiles;
        /// <summary>
        /// Table and field from which outbound messages are built; they are passed to
        /// MessageExecutor.BuildMessage.
        /// </summary>
        private string _StartTable;
        private string _StartField;
        private bool _IsStartPointValid;
        private string _Response;
        private string _ACKMappingEvent;
        /// <summary>
        /// Set on read to whether ACKMappingEvent is non-empty; when false on save, the ACK event
        /// name is cleared before writing.
        /// </summary>
        private bool _MapACK;

        #endregion -- Private members --

        #region -- Public members --
        public bool Enabled
        {
            get { return _Enabled; }
            set { _Enabled = value; }
        }

        public List<EventEntry> Events
        {
            get { return _Events; }
        }
        public List<OpenedMessageFile> OpenedFiles
        {
            get { return _OpenedFiles; }
            set { _OpenedFiles = value; }
        }
        public string CurrentEventType
        {
            get { return _CurrentEventType; }
        }

        public bool IsStartPointValid
        {
            get { return _IsStartPointValid; }
            set { _IsStartPointValid = value; }
        }
        public List<string> UsedTablesNames
        {
            get { return _UsedTablesNames; }
        }
        public List<TableEntry> UsedTables
        {
            get { return _UsedTables; }
        }

        public List<MsgRule> Rules
        {
            get { return _Rules; }
        }
        public string PathToXMLs
        {
            get { return _pathToXMLs; }
        }
        public string StartTable
        {
            get { return _StartTable; }
            set { _StartTable = value; }
        }

        public string StartField
        {
            get { return _StartField; }
            set { _StartField = value; }
        }

        public string Response
        {
            get { return _Response; }
            set { _Response = value; }
        }

        public List<MsgRule> ACKMappingRules
        {
            get { return _ACKMappingRules; }
            set { _ACKMappingRules = value; }
        }
        public string ACKMappingEvent
        {
            get { return this._ACKMappingEvent; }
            set { this._ACKMappingEvent = value; }
        }
        public bool MapACK
        {
            get { return this._MapACK; }
            set { this._MapACK = value; }
        }
        #endregion -- Public members --

        #region -- Constructors --

        /// <summary>
        /// Leaves the rule, table and file lists null; only the Events list is created, so most
        /// methods need the connection-string constructor.
        /// </summary>
        public HL7Rules()
        {
        }

        public HL7Rules(string ConnectionString)
        {
            this._connectionString = ConnectionString;
            this._StartTable = "";
            this._StartField = "";
            // The start point counts as valid until an outbound event with both StartTable and
            // StartField is read.
            this._IsStartPointValid = true;
            this._Response = "";
            this._ACKMappingEvent = "";

            try
            {
                _UsedTables = new List<TableEntry>();
                _UsedTablesNames = new List<string>();
                _Rules = new List<MsgRule>();
                _ACKMappingRules = new List<MsgRule>();
                _OpenedFiles = new List<OpenedMessageFile>();
            }
            catch (Exception ex)
            {
                throw new Exception( ex.Message );
            }
        }


        #endregion -- Constructors --

        public void SaveToFile()
        {
            WriteToFile( _pathToXMLs );
        }
        public void SaveToFile( string PathToSave )
        {
            _pathToXMLs = PathToSave;
            WriteToFile( PathToSave );
        }
        public void RefreshFKInUsedTables(List<string> usedTablesNames)
        {
            // The names given replace the list, and their tables are resolved again.
            _UsedTables.Clear();
            // A copy of the caller's list is taken. Names that DBService cannot find stay in the
            // names list but get no entry in _UsedTables.
            _UsedTablesNames = new List<string>( usedTablesNames );
            TableEntry tab;

            foreach (var tableName in _UsedTablesNames)
            {
                tab = DBService.FindTable(tableName);
                if (tab != null)
                {
                    _UsedTables.Add(tab);
                }            
            }
        }
        /// <summary>
        /// Finds the first element named after the direction under the root and adds one EventEntry
        /// per child element. A missing Enabled attribute counts as enabled. Any error, including a
        /// document that was never created, is swallowed and keeps the events added so far.
        /// </summary>
        private void LoadEventsToInnerList(RulesDirection dir)
        {
            try
            {
                XmlNodeList ndlist = _rulesXML.DocumentElement.SelectNodes(dir.ToString());
                if (ndlist.Count > 0 && ndlist[0].ChildNodes.Count > 0)
                {
                    bool enable = true ;
                    foreach (XmlNode node in ndlist[0].ChildNodes)
                    {
                        enable = node.Attributes[ "Enabled" ] != null ? node.Attributes[ "Enabled" ].Value.ToLower() == "true": true;
                        _Events.Add(new EventEntry(dir, node.Name, enable));
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Reload events from the currently opened file
        /// </summary>
        public void ReloadEvents()
        {
            // Rebuilds the event list from the document already in memory, not from disk, so event
            // elements added since loading are included; the file check only gates the rebuild.
            if (File.Exists(_pathToXMLs))
            {
                _Events.Clear();
                LoadEventsToInnerList(RulesDirection.Inbound);
                LoadEventsToInnerList( RulesDirection.Outbound);
            }        
        }
        public void ReloadRulesFromXML(string PathToXML, ref string ErrMess)
        {
            ErrMess = "";
            // Clear events before reloading new file
            _Events.Clear();
            try
            {
                _rulesXML = new XmlDocument();
                _pathToXMLs = PathToXML;

                if (File.Exists(_pathToXMLs))
                {
                    _rulesXML.Load( _pathToXMLs );

                    // load events in our events list
                    LoadEventsToInnerList(RulesDirection.Inbound);
                    LoadEventsToInnerList(RulesDirection.Outbound);
                }
                else
                {
                    // An empty path is not treated as an error. A skeleton with empty Inbound and
                    // Outbound sections is loaded so that later reads and saves find the structure
                    // they expect.
                    if (_pathToXMLs != "")
                    {
                        ErrMess = "File " + _pathToXMLs + " does not exist!!!";
                    }                    
                    string toLoadXML  = "<RULES><" + RulesDirection.Inbound.ToString() + " /><" + RulesDirection.Outbound.ToString() + " /></RULES>";
                    _rulesXML.LoadXml(toLoadXML);
                }

            }
            catch (Exception ex)
            {
                // Errors are reported through ErrMess rather than thrown; by this point the path
                // field already points at the new file.
                ErrMess = ex.Message;
            }
        }

        /// <summary>
        /// Compares element names without regard to case among the direct children only; the first
        /// match wins, and null means the event has no element yet.
        /// </summary>
        public XmlNode FindEventTypeRules( XmlNode parNode, string EventType)
        {
            foreach (XmlNode eventType in parNode.ChildNodes)
            {
                if (eventType.Name.ToUpper() == EventType.ToUpper())
                {
                    return eventType;
                }
            }
            return null;
        }
        public void ReadRulesFromLoadedXML( RulesDirection direct, string EventType )
        {
            try
            {
                // Per-event lists are cleared here. The used-table lists, StartTable, StartField
                // and Response are not, and the three strings are only overwritten when the
                // matching attribute exists. Without a ResetRules call they can therefore keep
                // values from the previously read event.
                _CurrentEventType = EventType;
                _OpenedFiles.Clear();    
                _Rules.Clear();
                _ACKMappingRules.Clear();
                _ACKMappingEvent = "";

                XmlNodeList ndlist = _rulesXML.DocumentElement.SelectNodes( direct.ToString() );
                if (ndlist == null || ndlist.Count == 0)
                {
                    return;
                }


                XmlNode evType = FindEventTypeRules(ndlist[0], EventType);
                // With no element for the event, all lists stay empty and the event counts as
                // enabled.
                if (evType == null)
                {
                    _Enabled = true;
                    return;
                }

                _Enabled = true;
                if (evType.Attributes[ "Enabled" ] != null)
                {
                    this._Enabled = evType.Attributes[ "Enabled" ].Value.ToLower() == "true";
                }
                if (direct == RulesDirection.Outbound)
                {
                    if (evType.Attributes[ "StartTable" ] != null)
                    {
                        this._StartTable = evType.Attributes[ "StartTable" ].Value;
                    }
                    if (evType.Attributes[ "StartField" ] != null)
                    {
                        this._StartField = evType.Attributes[ "StartField" ].Value;
                    }
                    // Validity is only rechecked when both names are non-empty; otherwise the
                    // previous result stands.
                    if (this._StartField != "" && this._StartTable != "")
                    {
                        _IsStartPointValid = DBService.IsStartPointValid(this._StartTable, this._StartField);

                    }  
                    // ACk Mapping info
                    this._ACKMappingEvent = "";
                    if (evType.Attributes["ACKMappingEvent"] != null)
                    {
                        this._ACKMappingEvent = evType.Attributes["ACKMappingEvent"].Value;
                    }
                    // Inbound events never reach this point, and their ACKMappingEvent stays empty
                    // from the reset above, so ACK rules are read only for outbound events.
                    _MapACK = _ACKMappingEvent != "";
                }

                if (evType.Attributes[ "Response" ] != null)
                {
                    this._Response = evType.Attributes[ "Response" ].Value;
                }

                // Check do we have Ack Event defined
                // this will enable ACK Mapping, that will be mapped by previously created rules (children of ACK event type)
                if (_ACKMappingEvent != "")
                {
                    // The ACK event is a child element of this event element, named by the
                    // attribute. If that child is missing the name is cleared and no ACK rules are
                    // read, but _MapACK keeps its value.
                    XmlNode ackevType = evType.SelectSingleNode(_ACKMappingEvent);
                    if (ackevType == null)
                    {
                        _ACKMappingEvent = "";
                    }
                    else
                    {
                        XmlNodeList lst = ackevType.SelectNodes("Rule");
                        if (lst != null || lst.Count > 0)
                        {
                            ReadRulesFromNodes( lst, _ACKMappingEvent, this._ACKMappingRules, false);
                        }
                    }

                }

                // -- Read All message files 
                ndlist = evType.SelectNodes("MessageFile");
                if (ndlist != null && ndlist.Count > 0)
                {
                    bool foundActive = false;
                    string path = "";
                    OpenedMessageFile mfl;

                    foreach (XmlNode node in ndlist)
                    {
                        if (node.Attributes["path"] != null)
                        {
                            path = node.Attributes["path"].Value;
                            if ( File.Exists(path))
                            {
                                // A MessageFile with an existing path must also carry an active
                                // attribute, otherwise this line throws and the whole read fails
                                // with the wrapped message. Paths that no longer exist on disk are
                                // dropped silently.
                                mfl = new OpenedMessageFile(path, node.Attributes["active"].Value.ToLower() == "true");
                                _OpenedFiles.Add(mfl);
                                if (mfl.IsActive)
                                {
                                    foundActive = true;
                                }
                            }
                        }
                    }
                    // If no kept file is marked active, the first one is activated. Several files
                    // can still be active when the XML marks them so.
                    if (!foundActive && _OpenedFiles.Count > 0)
                    {
                       _OpenedFiles[0].IsActive = true;
                    }
                }
                ndlist = evType.SelectNodes("Rule");
                if (ndlist == null || ndlist.Count == 0)
                {
                    return;
                }

                // Main rules also register their tables. A table unknown to DBService throws from
                // AddTable, which stops reading midway and is rethrown below with a prefix.
                ReadRulesFromNodes(ndlist, EventType, this._Rules, true);
            } 
            catch (Exception ex)
            {
                throw new Exception("Error on reading rules from XML: " + ex.Message);
            }

        } // end ReadRulesFromLoadedXML(...)
        /// <summary>
        /// Component, Repetition and SubComponent are optional and default to -1. TblName,
        /// MsgAlias, MsgSegment, MsgField, SeqNum and TblField are required, and non-numeric
        /// numbers throw. The element text becomes the rule comment. Each rule is added before its
        /// table is registered, so if the table lookup throws, that rule is already in the list.
        /// </summary>
        private void ReadRulesFromNodes( XmlNodeList lst, string EventType, List<MsgRule> listToAdd, bool AddTable  )
        {
            MsgRule newRule = null;

            int iComponent = -1;
            int iRepetition = -1;
            int iSubComponent = -1;
            string TableName = ""; ;

            foreach ( XmlNode node in lst)
            {
                iComponent = -1;
                iRepetition = -1;
                iSubComponent = -1;

                if (node.Attributes[ "Component" ] != null)
                {
                    iComponent = Convert.ToInt32(node.Attributes["Component"].Value);
                }
                if (node.Attributes[ "Repetition" ] != null)
                {
                    iRepetition = Convert.ToInt32(node.Attributes["Repetition"].Value);
                }
                if (node.Attributes[ "SubComponent" ] != null)
                {
                    iSubComponent = Convert.ToInt32(node.Attributes[ "SubComponent" ].Value);
                }
                TableName = node.Attributes["TblName"].Value;
                newRule = new MsgRule(node.Attributes["MsgAlias"].Value, node.Attributes["MsgSegment"].Value,
                        node.Attributes["MsgField"].Value, Convert.ToInt32(node.Attributes["SeqNum"].Value), iComponent, iRepetition, iSubComponent,
                        TableName, node.Attributes["TblField"].Value, EventType, node.InnerText
                        );
                listToAdd.Add(newRule);
                // add table to used tables
                if (AddTable)
                {
                    this.AddTable(TableName); 
                }
            }

        }

        /// <summary>
        /// Returns the first event name in upper case, or an empty string when the section has no
        /// events or the document is missing; FindEventTypeRules ignores case, so the result still
        /// finds the element.
        /// </summary>
        public string FindFirstEventTypeInLoadedXML(RulesDirection direct)
        {
            try
            {
                XmlNodeList ndlist = _rulesXML.DocumentElement.SelectNodes( direct.ToString() );

                if (ndlist.Count > 0 && ndlist[0].ChildNodes.Count > 0)
                {
                    return ndlist[0].ChildNodes[0].Name.ToUpper();
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }
        public void SaveRulesToLoadedXML( RulesDirection direct, string EventType, bool CheckRules = true )
        {
            // Nothing is written when CheckRules is set and there are no rules, when no document
            // exists, or when the event name is empty.
            if ( ( CheckRules && _Rules.Count == 0) || _rulesXML == null || EventType == "")
            {
                return;
            }

            XmlNodeList ndlist = _rulesXML.DocumentElement.SelectNodes( direct.ToString() );

            if (ndlist.Count == 0)
            {
                return; // we could not find the XML structure we're looking for
            }

            XmlNode evType = FindEventTypeRules(ndlist[0], EventType);
            if (evType == null)
            {
                evType = _rulesXML.CreateNode(XmlNodeType.Element, EventType, "");
                ndlist[0].AppendChild(evType);
            }
            else
            {
                // RemoveAll drops both the attributes and the children, so the whole event,
                // including message files and the ACK section, is rebuilt from the in-memory
                // lists; a new event is appended after the existing ones.
                evType.RemoveAll();
            }

            this.AddAttribute("Enabled", this._Enabled ? "true" : "false", evType);
            if (direct == RulesDirection.Outbound)
            {
                this.AddAttribute("StartTable", this._StartTable, evType);
                this.AddAttribute("StartField", this._StartField, evType);

                // Append ACK Event section
                if (!_MapACK)
                {
                    this._ACKMappingEvent = "";
                }
                AddAttribute("ACKMappingEvent", this._ACKMappingEvent, evType);
                if (this._ACKMappingEvent != "")
                {
                    XmlNode ackevType = _rulesXML.CreateNode(XmlNodeType.Element, this._ACKMappingEvent, "");
                    evType.AppendChild(ackevType);
                    BuildRulesNodes(ackevType, this._ACKMappingRules);
                }
            }
            this.AddAttribute("Response", this._Response, evType);

            // Inbound events only get Enabled, Response, rules and message files; start point and
            // ACK data are written for outbound events only.
            BuildRulesNodes(evType, this._Rules);

            // -- Write all Message Files
            if (_OpenedFiles.Count > 0)
            {
                XmlNode node;
                foreach (OpenedMessageFile mfl in _OpenedFiles)
                {
                    node = _rulesXML.CreateNode(XmlNodeType.Element, "MessageFile", "");
                    this.AddAttribute("path", mfl.PathToFile, node);
                    this.AddAttribute("active", mfl.IsActive ? "true" : "false", node);
                    evType.AppendChild(node);
                }
            }
        }

        /// <summary>
        /// All seven numeric and name attributes are always written, so unset indexes are saved as
        /// -1, which ReadRulesFromNodes reads back to the same values. A comment is written as
        /// element text only when non-empty.
        /// </summary>
        private void BuildRulesNodes(XmlNode evTypeNode, List<MsgRule> fromList)
        {
            XmlNode ndRule;

            foreach (MsgRule rl in fromList)
            {
                ndRule = _rulesXML.CreateNode(XmlNodeType.Element, "Rule", "");
                this.AddAttribute("MsgAlias", rl.Alias, ndRule);
                this.AddAttribute("MsgSegment", rl.Segment, ndRule);
                this.AddAttribute("MsgField", rl.MessageField, ndRule);
                this.AddAttribute("SeqNum", rl.SequenceNum.ToString(), ndRule);
                this.AddAttribute("Component", rl.Component.ToString(), ndRule);
                this.AddAttribute("Repetition", rl.Repetition.ToString(), ndRule);
                this.AddAttribute("SubComponent", rl.SubComponent.ToString(), ndRule);

                this.AddAttribute("TblName", rl.TableName, ndRule);
                this.AddAttribute("TblField", rl.TableField, ndRule);

                if (rl.Comment != "")
                {
                    ndRule.InnerText = rl.Comment;
                }

                evTypeNode.AppendChild(ndRule);
            }
        }


        #region -- Public methods --

        /// <summary>
        /// Clears the main rules, the used tables and the start point, but leaves ACK rules,
        /// message files, events, Enabled and the ACK event name unchanged.
        /// </summary>
        public void ResetRules()
        {
            this._UsedTables.Clear();
            this._UsedTablesNames.Clear();
            this._Rules.Clear();
            this._StartTable = "";
            this._StartField = "";
            this._IsStartPointValid = true;
            this._Response = "";
        }
        /// <summary>
        /// After this, SaveToFile without a path writes nothing, because WriteToFile skips an empty
        /// path; the event list is left as it was.
        /// </summary>
        public void ResetXMLPath()
        {
            this._pathToXMLs = "";
            this._rulesXML = new XmlDocument();
            string toLoadXML = "<RULES><" + RulesDirection.Inbound.ToString() + " /><" + RulesDirection.Outbound.ToString() + " /></RULES>";
            this._rulesXML.LoadXml(toLoadXML);
        }
        public bool IsRulesDefined()
        {
            return _Rules.Count > 0;
        }
        /// <summary>
        /// Ignores case but searches only resolved entries, so a name kept without an entry is not
        /// found.
        /// </summary>
        public TableEntry FindTableByName(string TblName)
        {
            foreach (TableEntry tbl in this._UsedTables)
            {
                if (tbl.TableName.ToUpper() == TblName.ToUpper())
                {
                    return tbl;
                }
            }
            return null;
        }
        /// <summary>
        /// Ignores case in both names and searches only the main rules, not the ACK rules.
        /// </summary>
        public List<MsgRule> FindAllRulesByTableField(string TblName, string FldName)
        {
            List<MsgRule> foundList = new List<MsgRule>();
            foreach (MsgRule rule in this._Rules)
            {
                if (rule.TableName.ToUpper() == TblName.ToUpper() && rule.TableField.ToUpper() == FldName.ToUpper())
                {
                    foundList.Add(rule);
                }
            }
            return foundList;
        }
        public MsgRule FindRuleByTableField(string TblName, string FldName)
        {
            foreach (MsgRule rule in this._Rules)
            {
                if (rule.TableName.ToUpper() == TblName.ToUpper() && rule.TableField.ToUpper() == FldName.ToUpper())
                {
                    return rule;
                }
            }
            return null;
        }
        /// <summary>
        /// Matches alias and segment exactly, including case, and sorts the result with
        /// MsgRule.CompareRules.
        /// </summary>
        public List<MsgRule> FindAllRulesByMessageInfo(string Alias, string Segment, int SeqNum)
        {
            List<MsgRule> foundList = new List<MsgRule>();
            foreach (MsgRule rule in this._Rules)
            {
                if (rule.Alias == Alias && rule.Segment == Segment && rule.SequenceNum == SeqNum)
                {
                    foundList.Add(rule);
                }
            }
            foundList.Sort(new Comparison<MsgRule>(MsgRule.CompareRules));
            return foundList;
        }
        /// <summary>
        /// Scans rules in order. A rule applies to the alias when its alias is empty or contains
        /// AliasToCheck. With a segment match, a positive FldIdx must equal SequenceNum, while
        /// FldIdx 0 needs an entire-message rule with MessageField equal to FieldToCheck. For
        /// example, for a rule with alias PID, segment PID and SeqNum 3, the call ("PID", "PID", _,
        /// 3) returns Field, but FldIdx 5 yields None. When nothing is returned early, the result
        /// comes from the last rule whose alias applied: Alias if its segment differed, None if it
        /// matched.
        /// </summary>
        public NodeType WhatIsHL7NodeName(string AliasToCheck, string SegmentToCheck, string FieldToCheck, int FldIdx, ref MsgRule rulEntry)
        {
            NodeType result = NodeType.None;

            foreach (MsgRule rul in this._Rules)
            {
                if (rul.Alias == "" || (AliasToCheck != "" && rul.Alias.IndexOf(AliasToCheck) >= 0))
                {
                    result = NodeType.Alias;
                    if (rul.Segment == SegmentToCheck)
                    {
                        result = NodeType.None;
                        if (FldIdx > 0)
                        {
                            if (rul.SequenceNum == FldIdx)
                            {
                                rulEntry = rul;
                                return NodeType.Field;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else // here we're dealing with the Whole message
                        {
                            if (rul.IsEntireMessageRule() && FieldToCheck == rul.MessageField)
                            {
                                rulEntry = rul;
                                return NodeType.Field;
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                    else if (rul.Segment == FieldToCheck)
                    {
                        rulEntry = rul;
                        return NodeType.Segment;
                    }
                }
                else if (rul.Alias.IndexOf(FieldToCheck) >= 0)
                {
                    rulEntry = rul;
                    return NodeType.Alias;
                }
            }
            return result;
        }
      

        /// <summary>
        /// Ignores segment and field index. An exact alias and field match returns Field at once;
        /// otherwise the result is Alias if any rule's alias contains AliasToCheck, and an empty
        /// AliasToCheck matches every rule this way.
        /// </summary>
        public NodeType WhatIsDICOMNodeName(string AliasToCheck, string FieldToCheck, ref MsgRule rulEntry)
        {
            NodeType result = NodeType.None;

            foreach (MsgRule rul in this._Rules)
            {
                if (rul.Alias == AliasToCheck &&  rul.MessageField == FieldToCheck)
                {
                    rulEntry = rul;
                    return NodeType.Field;
                }
                else if (rul.Alias.IndexOf(AliasToCheck) >= 0)
                {
                    result = NodeType.Alias;
                }
            }

            return result;
        }

        /// <summary>
        /// Registers a table once, compared by exact case-sensitive name, and throws
        /// ApplicationException when DBService does not know it.
        /// </summary>
        public void AddTable(string TblName)
        {
            if (TblName == ConstantName)
            {
                return;
            }
            // The name is recorded before the lookup and taken out again when the table is not
            // found, so a later call looks it up once more.
            if (AddTableToTotalList(TblName)) // add only if it doesn't exist in the list
            {
                TableEntry tbl = DBService.FindTable(TblName);

                if (tbl == null)
                {
                    this._UsedTablesNames.Remove(TblName);
                    throw new ApplicationException(" Table " + TblName + " not found in the list of all DB tables.\r\n\r\n" +
                        "Connection string:  " + this._connectionString + ".\r\n\r\n" +
                        "Rules file: " + this._pathToXMLs + "\r\n\r\n" +
                        "If you are using MSSQL it might mean that your login user does not have DBO rights."
                    );
                }
                this._UsedTables.Add(tbl);
            }
        }


        /// <summary>
        /// Rules that still reference the table are left untouched.
        /// </summary>
        public void DeleteTable(string TblName)
        {
            TableEntry tbl = DBService.FindTable(TblName);
            _UsedTables.Remove(tbl);
            _UsedTablesNames.Remove(TblName);
        }
        
        /// <summary>
        /// Removes only the first equal rule. The break is needed because changing the list inside
        /// the foreach would throw on the next iteration.
        /// </summary>
        public void DeleteRule(MsgRule ruleToDelete)
        {
            foreach (MsgRule rl in _Rules)
            {
                if (MsgRule.IsEqual(rl, ruleToDelete))
                {
                    _Rules.Remove(rl);
                    break;
                }
            }
        }
        public void DeleteACKRule(MsgRule ruleToDelete)
        {
            foreach (MsgRule rl in _ACKMappingRules)
            {
                if (MsgRule.IsEqual(rl, ruleToDelete))
                {
                    _ACKMappingRules.Remove(rl);
                    break;
                }
            }
        }
        public void DeleteAllRulesByTable( MsgRule ruleToDelete )
        {
            // Iterates backwards so that removals do not shift unvisited items. Table name and
            // field are compared with case, unlike FindAllRulesByTableField.
            for (int i = _Rules.Count - 1; i >= 0; i--)
            {
                if (_Rules[i].TableName == ruleToDelete.TableName && _Rules[i].TableField == ruleToDelete.TableField)
                {
                    _Rules.Remove(_Rules[i]);
                }
            }
        }
        public void DeleteAllACKRulesByTable(MsgRule ruleToDelete)
        {
            for (int i = _ACKMappingRules.Count - 1; i >= 0; i--)
            {
                if (_ACKMappingRules[i].TableName == ruleToDelete.TableName && _ACKMappingRules[i].TableField == ruleToDelete.TableField)
                {
                    _ACKMappingRules.Remove(_ACKMappingRules[i]);
                }
            }
        }
        /// <summary>
        /// Inbound processing: the worker gets this rules object with FromOutbound false and uses
        /// its current rules.
        /// </summary>
        public bool ProceedMessage( string MsgXMLStr, bool TestMode, string messText, string EvType, string SegmentSeparator, bool IsDICOM, ref string ErrMess )
        {
            MessageExecutor worker;
            if (IsDICOM)
            {
                worker = new DICOMToDB( this._connectionString, this, false, SegmentSeparator );
            }
            else
            {
                worker = new HL7ToDB( this._connectionString, this, false, SegmentSeparator );
            }

            return worker.ProceedMessage(MsgXMLStr, TestMode, messText, EvType, ref ErrMess);
        }

        /// <summary>
        /// Outbound build starting from StartTable and StartField of the currently read event. Any
        /// failure, including a worker that reports it is not valid, is rethrown with a prefix.
        /// </summary>
        public bool BuildMessage( long StartPointValue, string MsgStructXMLStr, string SegmentSeparator, ref string ResultText, ExecuteConfiguration conf, ref string ErrMess)
        {
            try
            {
                MessageExecutor dbProc = new MessageExecutor(this._connectionString, this, true, SegmentSeparator);

                if (dbProc == null || !dbProc.IsValid)
                {                
                    throw new ApplicationException(" MessageExecutor object failed to load tables ");
                }

                return dbProc.BuildMessage(this.StartTable, this.StartField, StartPointValue, MsgStructXMLStr, ref ResultText, conf, ref ErrMess);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(" BuildMessage method failed " + ex.Message);
            }
        }

        #endregion -- Public methods --

        #region -- Private methods --

        /// <summary>
        /// Compares with case, unlike FindTableByName, so names differing only in case count as
        /// separate tables.
        /// </summary>
        private bool FindTableInUsedList(string TblName)
        {
            foreach (string tblName in _UsedTablesNames)
            {
                if (tblName == TblName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// SetNamedItem replaces an attribute of the same name, so calling this again overwrites
        /// the value.
        /// </summary>
        private void AddAttribute( string AttrName, string AttrValue, XmlNode parNode)
        {
            XmlNode attr = _rulesXML.CreateNode(XmlNodeType.Attribute, AttrName, "");
            attr.Value = AttrValue;
            parNode.Attributes.SetNamedItem(attr);
        }
        private bool AddTableToTotalList(string TblName)
        {
            if (FindTableInUsedList(TblName))
            {
                return false;
            }
            this._UsedTablesNames.Add(TblName);
            return true;
        }
        /// <summary>
        /// An empty path writes nothing and raises no error; save errors are rethrown with the
        /// message only.
        /// </summary>
        private void WriteToFile(string PathToSave)
        {
            try
            {
                if (PathToSave != "")
                {
                    _rulesXML.Save(PathToSave);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }


        #endregion -- Private methods --

        #region -- Diagnostic methods --
        /// <summary>
        /// Each used table appends its own lines to the shared list.
        /// </summary>
        public List<string> SendAllTableEntriesToString()
        {
            List<string> totalStr = new List<string>();
            foreach (TableEntry tbl in this._UsedTables)
            {
                tbl.SendToString( totalStr );
            }

            return totalStr;
        }
        /// <summary>
        /// Only the main rules are listed; ACK rules are not included.
        /// </summary>
        public List<string> SendAllRulesToString()
        {
            List<string> totalStr = new List<string>();
            totalStr.Add( "-----------------------------------------------------------------------------------------");
            totalStr.Add(MsgRule.FitToWidth("Msg Alias", 15) + "|" + MsgRule.FitToWidth("Msg Segment", 15) + "|" + MsgRule.FitToWidth("Msg Field", 22) +
                "|" + MsgRule.FitToWidth("Table name", 15) + "|" + MsgRule.FitToWidth("Table field", 15));
            totalStr.Add( "-----------------------------------------------------------------------------------------");
            totalStr.Add("-----------------------------------------------------------------------------------------");

            foreach (MsgRule rl in this._Rules)
            {
                rl.SendToString(totalStr);
            }

            return totalStr;
        }

        #endregion -- Diagnostic methods --

    }
}
