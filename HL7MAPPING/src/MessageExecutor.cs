/*
 * Maps HL7 messages held as XML to database rows, and builds HL7 text from database rows, both
 * steered by the HL7Rules scheme. Inbound, ProceedMessage walks the message nodes through
 * ExecuteNodeFromMessageXML, which uses the virtual WhatIsNodeName to classify each node.
 * GetValueFromFieldNode then splits the field text by '~', '^' and '&' into ProceedTableRow
 * values, and the rows are inserted in one transaction, parents first, with "*n" placeholders
 * turned into real parent keys. Outbound, BuildMessage reads a start row and its linked rows into
 * the same table list, then prunes and fills a skeleton document. It tags cloned segments and
 * groups with Parent/Child attributes, regroups them in RestructureXML and prints pipe-delimited
 * segments. Both directions share _ProceedTables, whose order LoadTablesToProceed fixes once in
 * the constructor, plus the culture-derived _DayBeforeMonth flag and the segment separator.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Data;
using System.Text;

using DAL;
using System.Threading;
using System.Globalization;

namespace HL7MAPPING
{
    /* Main mapping class of the HL7MAPPING namespace */
    public partial class MessageExecutor
    {
        /* string ConnectionString - represents DB connection string */
        private string _connectionString;
        /* HL7Rules msgRules - represents the rule list which contains all the mapping rule entries */
        protected HL7Rules _msgRules;
        /* List<ProceedTable> ProceedTables - represents the list of tables which should be proceed in the current rules scheme */
        private List<ProceedTable> _ProceedTables;
        //True when the current culture writes the day before the month
        private bool _DayBeforeMonth;

       
        /// <summary>
        /// The constructor always replaces this default with its SegmentSeparator argument;
        /// AddSegmentToMessage appends it after every segment line it writes.
        /// </summary>
        private string _SegmentSeparator = "\r";//Segment separator taken from settings

        /// <summary>
        /// Set by the constructor from LoadTablesToProceed. It is false when the rules, their
        /// UsedTables list or any table entry in it is null, and true once every used table has
        /// been ordered.
        /// </summary>
        public bool IsValid
        {
            get;
            set;
        }

        /* Constructor initializes main attributes */
        public MessageExecutor(string ConnectionString, HL7Rules Rules, bool FromOutbound, string SegmentSeparator)
        {
            // The day/month order is read from the current thread's culture when the executor is
            // built, so a later culture change on the thread does not affect it. Example:
            // "dd.MM.yyyy" puts 'd' at 0 and 'M' at 3, giving true; "M/d/yyyy" puts 'd' at 2 and
            // 'M' at 0, giving false. The flag is passed to every SetFieldValue call that converts
            // text, in both directions.
            CultureInfo ci = Thread.CurrentThread.CurrentCulture;
            _DayBeforeMonth = ci.DateTimeFormat.ShortDatePattern.IndexOf('d') < ci.DateTimeFormat.ShortDatePattern.IndexOf('M');
            
            _connectionString = ConnectionString;
            _msgRules = Rules;
            _SegmentSeparator = SegmentSeparator;
            // The list must exist before LoadTablesToProceed runs, because that method returns
            // false when it finds the list null; it then fills this list in parent-before-child
            // order.
            _ProceedTables = new List<ProceedTable>();
            IsValid = LoadTablesToProceed(FromOutbound);
        }
        
        /* Converts the restricted XML character entities back to plain characters
         */
        public static string ConvertFromXMLFormat(string ToConvert)
        {
            // "&amp;" is replaced after "&lt;" and "&gt;", so "&amp;lt;" becomes "&lt;" and not
            // "<".
            string res = ToConvert.Replace("&lt;", "<");
            res = res.Replace("&gt;", ">");
            res = res.Replace("&amp;", "&");
            // Unlike "&lt;" and "&gt;", these two run after the ampersand step, so "&amp;apos;"
            // ends as a plain apostrophe. LoadEntireFieldToMessageXML stores apostrophes as the
            // text "&apos;", and AddSegmentToMessage calls this method on each field before
            // printing it.
            res = res.Replace("&quot;", "\"");
            res = res.Replace("&apos;", "'");
            return res;
        }

        /* This is virtual method, which should provide the capability to insert additional fields or 
         mapped entities to extend message with some information not provided by the rules generally.
         */
        protected virtual void InsertAdditionalValues(XmlDocument msgXML) { }

        /* This is main method. It 
         * generally loads and checks the message in XML format, the go through the nodes of this document and fills the 
         * values to the DB tables fields acording to the mapping rules defined in the outer rule scheme.
         */
        public bool ProceedMessage(string MsgXMLStr, bool TestMode, string messText, string EvType, ref string ErrMess)
        {
            // The root tag is renamed to the event type, so for EvType "ADT_A01" both "<HL7>" and
            // "</HL7>" become "<ADT_A01>" and "</ADT_A01>"; any other tag ending in "HL7>" is
            // renamed too. That root name is passed on as DocElName, so nodes directly under the
            // root reach WhatIsNodeName with an empty parent name.
            MsgXMLStr = MsgXMLStr.Replace("HL7>", EvType + ">");
            XmlDocument msgXML = null;
            try
            {
                // LoadMsgXML already catches parse errors, appends them to ErrMess and returns
                // null; the catch below only covers anything else thrown while loading.
                msgXML = LoadMsgXML(MsgXMLStr, ref ErrMess);
                if (msgXML == null)
                {
                    return false;
                }
            }
            catch (Exception excMsgXML)
            {
                ErrMess = excMsgXML.Message;
                return false;
            }

            // Fills the rows of _ProceedTables from the message nodes; a false result leaves
            // ErrMess as the node walk set it.
            if (!FillValuesToDBSaving(msgXML, messText, EvType, ref ErrMess))
            {
                return false;
            }
            // Runs after all rule-driven values are in the rows and before any insert, so an
            // override can add or change row values that are then written. The base implementation
            // does nothing.
            InsertAdditionalValues(msgXML);

            // Becomes the return value. It turns false when an override of CheckParentExistence
            // clears it, when commit or rollback fails, or when any step of the insert loop
            // throws.
            bool checkParentResult = true;
            string LastSQLToExecute = "";
            try
            {
                // Every insert below runs inside one transaction opened on the static DBService,
                // which is committed, or rolled back, at the end.
                DBService.StartTransaction();

                ProceedTable parTbl = null;
                string ChildFKValue = "";
                int ParentRowIndex = 0;

                // _ProceedTables is ordered by LoadTablesToProceed so that each parent table comes
                // before the tables that reference it. This order is what lets a child read the
                // parent's newly assigned identity during the key resolution below.
                foreach (ProceedTable tbl in _ProceedTables)
                {
                    // ToProceed is set when a rule wrote a value into the table, or by
                    // AddRowToProceedTableIfNeed on a parent table whose child got a new row;
                    // other tables are skipped entirely.
                    if (tbl.ToProceed)
                    {
                        // A table marked for processing but holding no rows still gets one empty
                        // row, so that a parent record exists; such a table is, for example, a
                        // parent marked only because a child referenced it. Each of its own
                        // foreign keys is pointed at row 0 of its parent with the placeholder
                        // "*0".
                        if (tbl.ToProceed && tbl.ProceededRows.Count == 0)
                        {
                            TableEntry tableEntry = _msgRules.FindTableByName(tbl.TableInfo.TableName);
                            tbl.ProceededRows.Add(new ProceedTableRow(tableEntry.ColumnsList));
                            if (tbl.TableInfo.FKList.Count > 0)
                            {
                                foreach (ForeignKey fk in tbl.TableInfo.FKList)
                                {
                                    (tbl.ProceededRows[tbl.ProceededRows.Count - 1]).SetFieldValue(fk.FK_field, "*0");
                                }
                            }
                        }

                        foreach (ProceedTableRow row in tbl.ProceededRows)
                        {
                            // This flag only decides, further down, whether CheckParentExistence
                            // is consulted; InsertRow runs for every row either way. It starts
                            // true for tables without foreign keys and false otherwise, and any
                            // key that gets a value sets it.
                            bool NeedInsert = tbl.TableInfo.FKList.Count > 0 ? false : true;

                            //fill inloaded FK fields - for the PK - FK relations
                            foreach (ForeignKey fk in tbl.TableInfo.FKList)
                            {
                                parTbl = FindTableInProceedList(fk.ParentTableName);
                                if (parTbl != null)
                                {
                                    // Foreign keys filled from the message carry a placeholder
                                    // "*n" naming a row index in the parent table, so "*2" becomes
                                    // index 2. An empty value makes Convert.ToInt32 throw, and the
                                    // outer catch then rolls back.
                                    string ParentRowIndexText = row.GetFieldValue(fk.FK_field).Replace("*", "");
                                    ParentRowIndex = Convert.ToInt32(ParentRowIndexText);
                                    if (ParentRowIndexText != "" && parTbl.ProceededRows.Count > ParentRowIndex)
                                    {
                                        // The parent has already been inserted in this loop, and
                                        // SetNewIdentity stored its identity in the key field, so
                                        // this copies the real key. Example: child key "*1" and
                                        // parent row 1 given identity 57 make the child's key
                                        // "57".
                                        ChildFKValue = parTbl.ProceededRows[ParentRowIndex].GetFieldValue(fk.PK_field);
                                        row.SetFieldValue(fk.FK_field, ChildFKValue);
                                        NeedInsert = true;
                                    }
                                    else
                                    {
                                        // Clearing the last SQL keeps the error text from showing
                                        // a statement that belongs to an earlier, successful
                                        // insert.
                                        LastSQLToExecute = "";
                                        throw new ApplicationException("Foreign key field '" + fk.FK_field + "' in the table '" + tbl.TableInfo.TableName + "' can not be filled from the message!!!" +
                                            "\r\nNo inserting into parent table " + parTbl.TableInfo.TableName);
                                    }
                                }
                                else
                                {
                                    // When the parent table is not among the processed tables, a
                                    // value taken directly from the message is kept as long as it
                                    // holds no '*' marker. A leftover placeholder is blanked so
                                    // that it is not written as a key.
                                    string ExistingFKvalue = row.GetFieldValue(fk.FK_field);
                                    if (ExistingFKvalue != "" && !ExistingFKvalue.Contains("*"))
                                    {
                                        row.SetFieldValue(fk.FK_field, ExistingFKvalue);
                                        NeedInsert = true;
                                    }
                                    else
                                    {
                                        row.SetFieldValue(fk.FK_field, "");
                                    }
                                }
                            }

                            // Only rows whose foreign keys all stayed empty reach this hook. An
                            // override may report into ErrMess and clear the result flag, but the
                            // row is still inserted next.
                            if (!NeedInsert)
                            {
                                CheckParentExistence(tbl.TableInfo.TableName, ref ErrMess, ref checkParentResult);
                            }

                            // InsertRow reports the SQL it built through LastSQLToExecute, so a
                            // failure here can show that statement in the error text.
                            object InsertResult = row.InsertRow(tbl.TableInfo.TableName, ref LastSQLToExecute);

                            // Storing the new identity in the row is what lets child tables
                            // processed later in the same loop copy it as their key.
                            if (row.HasIdentity)
                            {
                                row.SetNewIdentity(InsertResult.ToString());
                            }
                        }
                    }
                }
                // Test mode runs every insert and then rolls back, so no data is kept. A failing
                // rollback adds only the exception type to ErrMess.
                if (TestMode)
                {
                    try
                    {
                        DBService.RollbackTransaction();
                    }
                    catch (Exception rollbkExc)
                    {
                        ErrMess += Environment.NewLine + rollbkExc.GetType();
                        checkParentResult = false;
                    }
                }
                else
                {
                    try
                    {
                        // A failed commit is reported and makes the method return false; no
                        // rollback is attempted in that case.
                        DBService.CommitTransaction();
                    }
                    catch (Exception commitExc)
                    {
                        ErrMess = ErrMess + Environment.NewLine + commitExc.Message;
                        checkParentResult = false;
                    }
                }
            }
            catch (Exception excDBProceed)
            {
                // Any exception from the insert loop lands here, including the ones thrown for
                // foreign keys that cannot be resolved. The SQL of the last insert is appended
                // when one was built.
                ErrMess = ErrMess + Environment.NewLine + excDBProceed.Message;
                if (LastSQLToExecute != "")
                {
                    ErrMess += Environment.NewLine + Environment.NewLine + "SQL:" + Environment.NewLine + LastSQLToExecute;
                }
                checkParentResult = false;

                try
                {
                    // A rollback failure is reported by exception type only; the result is already
                    // false from above.
                    DBService.RollbackTransaction();
                }
                catch (Exception rollbkExc)
                {
                    ErrMess += Environment.NewLine + rollbkExc.GetType();
                }

            }

            return checkParentResult;
        }
        /* This is virtual method - checks the parent existence for rows without filled foreign keys
         */
        protected virtual void CheckParentExistence(string TableName, ref string ErrMess, ref bool result) { }

        /* This method copies all segment nodes found below the alias nodes to the root
         */
        private void RemoveAliases(XmlNode nod, XmlElement root, List<string> segNames)
        {
            // Appends a copy of every segment found under group nodes to root, recursing through
            // group nodes only; a segment node is never descended into. Children are visited from
            // last to first, so sibling segments at one level are appended in reverse order: group
            // children A then B come out as B, A.
            if (segNames.Contains(nod.Name))
            {
                return;
            }
            for (int i = nod.ChildNodes.Count - 1; i >= 0; i--)
            {
                XmlNode child = nod.ChildNodes[i];
                if (segNames.Contains(child.Name))
                {
                    root.AppendChild(child.Clone());
                    continue;
                }
                RemoveAliases(child, root, segNames);
            }
        }

        private void RemoveAliases(XmlDocument doc)
        {
            XmlReader reader = XmlReader.Create(new StringReader(doc.InnerXml));
            
            while (reader.Read())
            {
                switch (reader.NodeType)
                {                    
                }
            }                       
        }

        /* This is main method. It 
         * generally loads and checks the source message and the message skeleton in XML format, the go through the nodes of 
         * these documents and creates the HL7 message with filled values from DB according to the rule scheme.
         */
        public bool BuildMessage(string StartTable, string StartField, long StartPointValue, string MsgStructXMLStr,
            ref string ResultText, ExecuteConfiguration conf, ref string ErrMess)
        {
            // This list holds segment names: MSH plus each distinct segment named by a rule. It is
            // passed as segNames to the helpers below, which treat a listed name as a segment and
            // any other element as a group node.
            List<string> segmentAliases = new List<string>();
            segmentAliases.Add("MSH");
            foreach (MsgRule msgEntry in _msgRules.Rules)
            {
                if (!segmentAliases.Contains(msgEntry.Segment))
                {
                    segmentAliases.Add(msgEntry.Segment);
                }
            }
            XmlDocument msgXML = null;

            try
            {
                // The skeleton string is parsed here and again in RestructureXML, which uses it
                // only for the order of its nodes.
                msgXML = LoadMsgXML(MsgStructXMLStr, ref ErrMess);
                if (msgXML == null)
                {
                    return false;
                }
            }
            catch (Exception excMsgXML)
            {
                ErrMess = " LoadMsgXML method failed: " + excMsgXML.Message;
                return false;
            }

            try
            {
                // Fills _ProceedTables from the database before any XML work: first the row where
                // StartField equals StartPointValue, then its parents and all rows linked to them.
                if (!FillValuesFromDB(StartTable, StartField, StartPointValue, ref ErrMess))
                {
                    return false;
                }
            }
            catch (Exception excFillValDb)
            {
                ErrMess = " FillValuesFromDB method failed: " + excFillValDb.Message;
                return false;
            }

            try
            {
                // Pruning runs before values are loaded, so only groups and segments that some
                // rule or the MSH header refers to can be filled or cloned.
                DeleteUnusedNodes(msgXML, segmentAliases);
            }
            catch (Exception excDeleteNodes)
            {
                ErrMess = " DeleteUnusedNodes method failed: " + excDeleteNodes.Message;
                return false;
            }

            // MSH filling, FillConstantValues and RestructureXML sit outside any try block. An
            // exception from them, for example from a skeleton MSH with fewer than 13 children,
            // reaches the caller instead of ErrMess.
            FillMSHSegmentFromConfig(msgXML, conf);

            try
            {
                // Writes every column value into its mapped field, cloning segments and groups for
                // additional rows; in the shown code it returns true unless it throws.
                if (!LoadDBValuesToMessageXML(msgXML, segmentAliases, ref ErrMess))
                {
                    return false;
                }
            }
            catch (Exception excLoadMsg)
            {
                ErrMess = " LoadDBValuesToMessageXML method failed: " + excLoadMsg.Message;
                return false;
            }

            // Constants are set after the values are loaded because segment clones have their
            // constant fields cleared. This call writes each constant into every matching node,
            // clones included.
            FillConstantValues(msgXML);

            // Rebuilds the message under a fresh HL7 root in the skeleton's order, regrouping the
            // cloned segments by their Parent/Child attributes.
            msgXML = RestructureXML(MsgStructXMLStr, msgXML, segmentAliases);

            try
            {
                // An empty text counts as failure, even though nothing is added to ErrMess on that
                // path.
                if ((ResultText = BuildTextMessageFromXML(msgXML, segmentAliases, ref ErrMess)) == "")
                {
                    return false;
                }
            }
            catch (Exception excBldMsg)
            {
                ErrMess = " BuildTextMessageFromXML method failed: " + excBldMsg.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the output tree in the order of the skeleton's top-level nodes. Top-level
        /// segments are moved from msgXML as they are, and for each top-level group every group
        /// node of that name is rebuilt by RestructureAlias. Segments are removed from msgXML while
        /// they are copied, so the passed document is changed by this call.
        /// </summary>
        private XmlDocument RestructureXML(string MsgStructXMLStr, XmlDocument msgXML, List<string> segNames)
        {
            XmlDocument doc = new XmlDocument();
            // The result is always rooted at HL7, whatever the root of the skeleton is called.
            doc.LoadXml("<HL7></HL7>");
            XmlNode hl7Node = doc.DocumentElement;

            if (msgXML.DocumentElement != null)
            {
                XmlNode root = msgXML.DocumentElement;

                string ErrMess = "";
                XmlDocument structDoc = null;

                // The skeleton is parsed again only to read its node order; the filled values come
                // from msgXML.
                structDoc = LoadMsgXML(MsgStructXMLStr, ref ErrMess);


                foreach (XmlNode nd in structDoc.DocumentElement.ChildNodes)
                {
                    if (segNames.Contains(nd.Name))
                    {
                        // Copying the live ChildNodes into a list is needed because
                        // LoadNodesFromSource removes each moved segment from root. That removal
                        // would shift a live collection while it is being walked.
                        List<XmlNode> nds = new List<XmlNode>();
                        for (int j = 0; j < root.ChildNodes.Count; j++)
                        {
                            nds.Add(root.ChildNodes[j]);
                        }
                        LoadNodesFromSource(hl7Node, nds, doc, nd, false, "", root, segNames);
                    }
                    else
                    {
                        // SelectNodes with a bare name finds every direct child of root that has
                        // the group's name, one per repeated group instance.
                        XmlNodeList aliasNodes = root.SelectNodes(nd.Name);

                        List<XmlNode> nds = new List<XmlNode>();
                        for (int j = 0; j < aliasNodes.Count; j++)
                        {
                            nds.Add(aliasNodes[j]);
                        }
                        LoadNodesFromSource(hl7Node, nds, doc, nd, true, "", root, segNames);
                    }
                }
            }
            return doc;
        }

        private void LoadNodesFromSource(XmlNode toAdd, List<XmlNode> nds, XmlDocument res,
            XmlNode structNode, bool IsAlias, string ParentAlias, XmlNode sourceRoot, List<string> segNames)
        {
            // Only source nodes named like the skeleton node are taken, and they are appended to
            // toAdd in source order.
            for (int j = 0; j < nds.Count; j++)
            {
                XmlNode nd = nds[j];
                if (nd.Name == structNode.Name)
                {
                    XmlNode imp;
                    if (IsAlias)
                    {
                        // The path grows by one level per group: "" and "ORDER" give "ORDER", and
                        // the next level gives "ORDER/OBS". A group that RestructureAlias returns
                        // as null, because it has no children, is left out of the output.
                        imp = RestructureAlias(res, nds[j], ParentAlias + (ParentAlias != "" ? "/" : "") + nds[j].Name,
                            sourceRoot, segNames, structNode);
                        if (imp == null) { continue; }
                    }
                    else
                    {
                        // Segments are imported with all their fields and then removed from the
                        // source, so a later path search from sourceRoot cannot find and copy the
                        // same segment again.
                        imp = res.ImportNode(nd, true);
                        nd.ParentNode.RemoveChild(nd);
                    }
                    toAdd.AppendChild(imp);

                }
            }
        }

        /// <summary>
        /// Returns the value of the first attribute, in attribute order, whose name contains
        /// "Parent", or "" when there is none. This matches the plain "Parent" link attribute as
        /// well as any "Parent_&lt;table&gt;_&lt;field&gt;" key attribute.
        /// </summary>
        private string FindParentAttribute(XmlNode nd)
        {
            foreach (XmlAttribute attr in nd.Attributes)
            {
                if (attr.Name.Contains("Parent"))
                {
                    return attr.Value;
                }
            }
            return "";
        }

        /// <summary>
        /// Decides whether nd belongs to the group whose attributes produced parentNames and
        /// parentValues; those names have "Parent_" stripped, and the plain "Parent" is kept as is.
        /// The first pass matches key attributes: "Child_X" on nd is compared as "Parent_X" against
        /// each entry, values included. The second pass matches the plain "Child" attribute against
        /// the plain "Parent" entry, which holds the GUID that LoadEntireFieldToMessageXML gave the
        /// group. One match in either pass is enough.
        /// </summary>
        private bool IsChild(XmlNode nd, bool IsSegment, List<string> parentNames, List<string> parentValues)
        {
            foreach (XmlAttribute attr in nd.Attributes)
            {
                for (int j = 0; j < parentNames.Count; j++)
                {
                    if (attr.Name.Replace("Child", "Parent") == "Parent_" + parentNames[j]
                        && attr.Value == parentValues[j])
                    {
                        return true;
                    }
                }
            }

            foreach (XmlAttribute attr in nd.Attributes)
            {
                if (attr.Name == "Child")
                {
                    for (int j = 0; j < parentNames.Count; j++)
                    {
                        if (parentNames[j] == "Parent" && attr.Value == parentValues[j])
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Rebuilds one group node in the output document as an attribute-only copy of the group.
        /// The copy is filled, in skeleton order, with the segments and nested groups that belong
        /// to it. Returns null for a group with no children, which the callers skip.
        /// </summary>
        private XmlNode RestructureAlias(XmlDocument res, XmlNode AliasNode, string ParentAlias,
            XmlNode sourceRoot, List<string> segNames, XmlNode structNode)
        {
            if (AliasNode.ChildNodes.Count == 0)
            {
                return null;
            }
            // Importing without depth copies the element and its attributes but no children, so
            // the Parent attributes are kept for the IsChild checks of the next level.
            XmlNode ClonedAlias = res.ImportNode(AliasNode, false);

            List<string> parNames = new List<string>();
            List<string> parVals = new List<string>();
            foreach (XmlAttribute attr in AliasNode.Attributes)
            {
                // Example: "Parent_ORDERS_ID" is stored as "ORDERS_ID", and the plain "Parent"
                // stays "Parent", matching the two passes of IsChild.
                if (attr.Name.Contains("Parent"))
                {
                    parNames.Add(attr.Name.Replace("Parent_", ""));
                    parVals.Add(attr.Value);
                }
            }

            foreach (XmlNode nd in structNode.ChildNodes)
            {
                // The path search runs from the root over every group instance at this path, not
                // only this one, so the IsChild filter below is what keeps out nodes of sibling
                // instances. When the group has no Parent attribute, all matches are taken.
                XmlNodeList xmlNl = sourceRoot.SelectNodes(ParentAlias + "/" + nd.Name);
                List<XmlNode> lstNd = new List<XmlNode>();
                for (int i = 0; i < xmlNl.Count; i++)
                {
                    if (parNames.Count > 0)
                    {
                        if (IsChild(xmlNl[i], segNames.Contains(xmlNl[i].Name), parNames, parVals))
                        {
                            lstNd.Add(xmlNl[i]);
                        }
                    }
                    else
                    {
                        lstNd.Add(xmlNl[i]);
                    }
                }

                // Segments are moved into the copy. Nested groups recurse with the path extended
                // by one level, and their empty results are dropped.
                if (segNames.Contains(nd.Name))
                {
                    LoadNodesFromSource(ClonedAlias, lstNd, res, nd, false,
                        ParentAlias + (ParentAlias != "" ? "/" : "") + nd.Name, sourceRoot, segNames);

                }
                else
                {
                    foreach (XmlNode nod in lstNd)
                    {
                        XmlNode node = RestructureAlias(res, nod, ParentAlias + (ParentAlias != "" ? "/" : "") + nod.Name,
                            sourceRoot, segNames, nd);
                        if (node != null)
                        {
                            ClonedAlias.AppendChild(node);
                        }
                    }
                }
            }

            return ClonedAlias;
        }

        /* This method is called from the constructor of the MessageExecutor class. It 
         * defines the sequence of the tables to insert value to, and initializes the ProceedTables class atributes
         */
        private bool LoadTablesToProceed(bool FromOutbound)
        {
            // Orders the used tables so that every parent comes before its children. The outer
            // loop rescans UsedTables until all are listed. A table is added once every
            // foreign-key parent that is itself a used table is already listed; parents outside
            // the rules are ignored. Example: with UsedTables C(→B), B(→A), A, the first pass adds
            // A, the second B and the third C. The key relations must form no cycle, and table
            // names must be distinct, for the count to be reached.
            if (_ProceedTables == null || _msgRules == null || _msgRules.UsedTables == null)
            {
                return false;
            }

            ProceedTable prTbl = null;
            bool ReadyToProceed = false;
            while (_ProceedTables.Count != _msgRules.UsedTables.Count)
            {
                foreach (TableEntry tblEntry in _msgRules.UsedTables)
                {
                    if (tblEntry == null)
                    {
                        // A null entry stops the ordering and makes the constructor report IsValid
                        // as false; the tables already listed are kept.
                        return false;
                    }

                    ReadyToProceed = true;
                    if (tblEntry.FKList.Count > 0)
                    {
                        foreach (ForeignKey fkEntry in tblEntry.FKList)
                        {
                            if (_msgRules.FindTableByName(fkEntry.ParentTableName) != null)
                            {
                                if (FindTableInProceedList(fkEntry.ParentTableName) == null)
                                {
                                    ReadyToProceed = false;
                                }
                            }
                        }
                    }

                    if (ReadyToProceed && FindTableInProceedList(tblEntry.TableName) == null)
                    {
                        prTbl = new ProceedTable(tblEntry, FromOutbound);
                        _ProceedTables.Add(prTbl);
                        // The break leaves the inner scan as soon as the last table is listed, and
                        // the while condition then ends the loop.
                        if (_ProceedTables.Count == _msgRules.UsedTables.Count)
                        {
                            break;
                        }
                    }
                }
            }
            return true;
        }


        /* This method finds the proceeded table by its name (case insensitive)
         */
        protected ProceedTable FindTableInProceedList(string TblName)
        {
            // The name match ignores case by upper-casing both sides; the first table with that
            // name is returned, or null.
            if (_ProceedTables != null)
            {
                foreach (ProceedTable tbl in _ProceedTables)
                {
                    if (tbl.TableInfo.TableName.ToUpper() == TblName.ToUpper())
                    {
                        return tbl;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Writes one message field into table rows for every rule that maps this field, meaning
        /// the same alias, segment and sequence number. The field text is split into repetitions by
        /// '~', each repetition into components by '^', and each component into subcomponents by
        /// '&amp;'; rule positions are 1-based. Example: for "A^B&amp;C~D", repetition 2 without a
        /// component gives "D", and repetition 1, component 2, subcomponent 2 gives "C". Positions
        /// beyond what the text holds are skipped silently.
        /// </summary>
        private void GetValueFromFieldNode(XmlNode nod, ProceedTable prTbl, MsgRule rulEntry, string messText, string EvType)
        {
            List<MsgRule> rules = _msgRules.FindAllRulesByMessageInfo(rulEntry.Alias, rulEntry.Segment, rulEntry.SequenceNum);

            // InnerXml returns an '&' in text as "&amp;"; undoing that lets the subcomponent split
            // find the separator. Other escaped characters, such as "&lt;", stay escaped.
            string FieldContent = nod.InnerXml.Replace("&amp;", "&");
            string[] Repetitions = FieldContent.Split('~'), Components, SubComponents;
            ProceedTable tbl = prTbl;
            foreach (MsgRule rul in rules)
            {
                // Each rule names its own table, so the passed prTbl is replaced at once. A rule
                // whose table is not processed ends the method, and the rules after it for this
                // field are not applied.
                tbl = FindTableInProceedList(rul.TableName);
                if (tbl == null)
                {
                    return;
                }

                // Called before writing, so that a column already filled, for example by an
                // earlier repeat of the same segment, makes this value start a new row.
                AddRowToProceedTableIfNeed(tbl, rul);

                if (rul.Component < 1 && rul.Repetition < 1 && rul.SubComponent < 1)
                {
                    // A rule for the entire message stores messText instead of the field; the
                    // extra false argument is passed only on this path.
                    if (rul.IsEntireMessageRule())
                    {
                        tbl.ProceededRows[tbl.ProceededRows.Count - 1].SetFieldValue(rul.TableField, messText, RulesDirection.Inbound, _DayBeforeMonth, false);
                    }
                    else
                    {
                        tbl.ProceededRows[tbl.ProceededRows.Count - 1].SetFieldValue(rul.TableField, FieldContent, RulesDirection.Inbound, _DayBeforeMonth);
                    }

                }
                else
                {
                    if (rul.Repetition >= 1)//Field with repetition
                    {
                        if (rul.Component < 1)//No components only repetition
                        {
                            if (Repetitions.Length >= rul.Repetition) //Repetition count valid
                            {
                                tbl.ProceededRows[tbl.ProceededRows.Count - 1].SetFieldValue(rul.TableField, Repetitions[rul.Repetition - 1], RulesDirection.Inbound, _DayBeforeMonth);
                            }
                        }
                        else //Field with repetition and components
                        {
                            if (Repetitions.Length >= rul.Repetition)
                            {
                                Components = Repetitions[rul.Repetition - 1].Split('^');

                                if (Components.Length >= rul.Component)
                                {
                                    if (rul.SubComponent < 1) //Only one repetition and one component
                                    {
                                        tbl.ProceededRows[tbl.ProceededRows.Count - 1].SetFieldValue(rul.TableField, Components[rul.Component - 1], RulesDirection.Inbound, _DayBeforeMonth);
                                    }
                                    else //Repetition,component and subcomponent
                                    {
                                        SubComponents = Components[rul.Component - 1].Split('&');
                                        if (SubComponents.Length >= rul.SubComponent)
                                        {
                                            tbl.ProceededRows[tbl.ProceededRows.Count - 1].SetFieldValue(rul.TableField, SubComponents[rul.SubComponent - 1], RulesDirection.Inbound, _DayBeforeMonth);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (rul.Component >= 1)
                    {
                        // Split always returns at least one element, so this check always holds.
                        if (Repetitions.Length >= 1) //If repetition count is valid
                        {

                            // Without a repetition index, the components come from the first
                            // repetition. Example: "A^B~C^D" gives components "A" and "B".
                            Components = Repetitions[0].Split('^');

                            if (Components.Length >= rul.Component) //If component count is valid
                            {
                                if (rul.SubComponent < 1) //Only component
                                {
                                    tbl.ProceededRows[tbl.ProceededRows.Count - 1].SetFieldValue(rul.TableField, Components[rul.Component - 1], RulesDirection.Inbound, _DayBeforeMonth);
                                }
                                else //Component and subcomponent
                                {
                                    SubComponents = Components[rul.Component - 1].Split('&');
                                    if (SubComponents.Length >= rul.SubComponent)
                                    {
                                        tbl.ProceededRows[tbl.ProceededRows.Count - 1].SetFieldValue(rul.TableField, SubComponents[rul.SubComponent - 1], RulesDirection.Inbound, _DayBeforeMonth);
                                    }

                                }
                            }
                        }
                    }
                }
                // The table is marked even when the position was out of range and nothing was
                // written, so ProceedMessage still inserts a row for it.
                tbl.ToProceed = true;
            }
        }

        /// <summary>
        /// Starts a new row in prTbl when the rule's column in the last row already holds a value,
        /// so repeated segments map to separate rows; "" and "''" count as empty. The "new" default
        /// forces a first row into a table that has none.
        /// </summary>
        private void AddRowToProceedTableIfNeed(ProceedTable prTbl, MsgRule rulEntry)
        {
            string ExistingValue = "new";

            if (prTbl.ProceededRows.Count > 0)
            {
                ExistingValue = (prTbl.ProceededRows[prTbl.ProceededRows.Count - 1]).GetFieldValue(rulEntry.TableField);
            }

            if (ExistingValue != "" && ExistingValue != "''") //Existing field is not empty?
            {
                // The new row's columns come from the rules' table entry, not from the
                // ProceedTable itself.
                TableEntry tableEntry = _msgRules.FindTableByName(rulEntry.TableName);

                prTbl.ProceededRows.Add(new ProceedTableRow(tableEntry.ColumnsList));

                if (prTbl.TableInfo.FKList.Count > 0)
                {
                    ProceedTable fkPrTbl = null;
                    int fkIdx = 0;
                    // Each foreign key of the new row points at the parent's current last row
                    // through the placeholder "*" plus its index. Example: a parent with three
                    // rows gives "*2", and one with none gives "*0". The parent is marked
                    // ToProceed, so ProceedMessage inserts it even if no rule wrote to it, and
                    // resolves the placeholder after that insert.
                    foreach (ForeignKey fk in prTbl.TableInfo.FKList)
                    {
                        fkPrTbl = FindTableInProceedList(fk.ParentTableName);
                        if (fkPrTbl != null)
                        {
                            fkPrTbl.ToProceed = true;
                            if (fkPrTbl.ProceededRows.Count > 0)
                            {
                                fkIdx = fkPrTbl.ProceededRows.Count - 1;
                            }
                            else
                            {
                                fkIdx = 0;
                            }

                            (prTbl.ProceededRows[prTbl.ProceededRows.Count - 1]).SetFieldValue(fk.FK_field, "*" + fkIdx);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Processes each child of a group node with no current table and with the group path in
        /// XPath. Any exception is added to ErrMess and returned as a false result.
        /// </summary>
        private bool FillNestedValues(string DocElName, string XPath, XmlNode nod, string messText, string EvType, ref string ErrMess)
        {
            try
            {
                foreach (XmlNode subnod in nod.ChildNodes)
                {
                    if (!ExecuteNodeFromMessageXML(DocElName, XPath, subnod, null, messText, EvType, ref ErrMess))
                    {
                        return false;
                    }
                }
            }
            catch (Exception exc_dbExec)
            {
                ErrMess += Environment.NewLine + exc_dbExec.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the 1-based position of nod among all its parent's child nodes, counting
        /// non-element nodes such as text or comments too; returns -1 if it is not found.
        /// </summary>
        private int CalculateNodeIndex(XmlNode nod)
        {
            for (int i = 0; i < nod.ParentNode.ChildNodes.Count; i++)
            {
                if (nod.ParentNode.ChildNodes[i] == nod)
                {
                    return i + 1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Dispatches one node by the NodeType that WhatIsNodeName returns. A field is written to
        /// rows, a segment has its children handled with its table, a group extends the alias path
        /// and recurses, and any other type is skipped with success. The segment and field cases
        /// depend on WhatIsNodeName setting rulEntry.
        /// </summary>
        private bool ExecuteNodeFromMessageXML(string DocElName, string XPath, XmlNode nod, ProceedTable prTbl,
            string messText, string EvType, ref string ErrMess)
        {
            MsgRule rulEntry = null;
            string ParName = "";
            int FldIdx = 0;

            // The parent name is left empty for nodes right under the root, and the position is
            // only computed when a parent element exists; the root itself gets "" and 0.
            if (nod.ParentNode != null && !(nod.ParentNode is XmlDocument))
            {
                ParName = nod.ParentNode.Name != DocElName ? nod.ParentNode.Name : "";
                FldIdx = CalculateNodeIndex(nod);

            }

            // In this class WhatIsNodeName always returns None, so without an override no node is
            // mapped and the walk writes nothing.
            NodeType ntToCheck = WhatIsNodeName(XPath, ParName, nod.Name, FldIdx, ref rulEntry);

            if (ntToCheck == NodeType.Field)
            {
                GetValueFromFieldNode(nod, prTbl, rulEntry, messText, EvType);
            }
            else
            {
                // The root element is not descended into here; FillValuesToDBSaving walks its
                // children itself.
                if (nod.ParentNode is XmlDocument)
                {
                    return true;
                }

                if (ntToCheck == NodeType.Segment)
                {
                    // The segment's children are visited with the rule's table, and XPath is not
                    // extended, so fields see the path of their group.
                    ProceedTable tbl = FindTableInProceedList(rulEntry.TableName);
                    foreach (XmlNode subnod in nod.ChildNodes)
                    {
                        if (!ExecuteNodeFromMessageXML(DocElName, XPath, subnod, tbl, messText, EvType, ref ErrMess))
                        {
                            return false;
                        }
                    }
                }
                else if (ntToCheck == NodeType.Alias)
                {
                    XPath = XPath + (XPath != "" ? "/" : "") + nod.Name;
                    if (!FillNestedValues(DocElName, XPath, nod, messText, EvType, ref ErrMess))
                    {
                        return false;
                    }
                }

            }


            return true;
        }

        /// <summary>
        /// Base classification used by ExecuteNodeFromMessageXML, which never matches. The
        /// arguments are the group path, the segment name, the field name and the field's 1-based
        /// position.
        /// </summary>
        protected virtual NodeType WhatIsNodeName(string AliasToCheck, string SegmentToCheck, string FieldToCheck, int FldIdx, ref MsgRule rulEntry)
        {
            return NodeType.None;
        }

        /// <summary>
        /// Starts the inbound walk. The root is offered first, which only does work if the
        /// classifier calls it a field, and its result is ignored. Then each top-level child is
        /// walked, and the first failure stops the walk. An exception replaces ErrMess with its
        /// message.
        /// </summary>
        private bool FillValuesToDBSaving(XmlDocument msgXML, string messText, string EvType, ref string ErrMess)
        {

            XmlNodeList nd_lst = null;
            try
            {
                ExecuteNodeFromMessageXML(msgXML.DocumentElement.Name, "", msgXML.DocumentElement, null, messText, EvType, ref ErrMess);

                nd_lst = msgXML.DocumentElement.ChildNodes;

                foreach (XmlNode subnod in nd_lst)
                {
                    if (!ExecuteNodeFromMessageXML(msgXML.DocumentElement.Name, "", subnod, null, messText, EvType, ref ErrMess))
                    {
                        return false;
                    }
                }
            }
            catch (Exception exc_dbExec)
            {
                ErrMess = exc_dbExec.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the outbound data: first the start row, then, for each foreign key of the start
        /// table, the parent row it points to and every table linked below that parent. Finally it
        /// loads every table linked below the start table. Each step stops the whole load on its
        /// first failure.
        /// </summary>
        private bool FillValuesFromDB(string StartTable, string StartField, long StartPointValue, ref string ErrMess)
        {
            ProceedTable tbl = FindTableInProceedList(StartTable);
            if (tbl == null)
            {
                return false;
            }

            // The start row is copied into the last existing row of the table, so the table must
            // already hold a row at this point.
            if (!FillProceedTableValuesFromDataRow(tbl, StartTable, StartField, StartPointValue.ToString(), ref ErrMess))
            {
                return false;
            }

            ProceedTable prevTbl = null;
            foreach (ForeignKey fk in tbl.TableInfo.FKList)
            {
                prevTbl = FindTableInProceedList(fk.ParentTableName);
                if (prevTbl != null)
                {
                    // The parent row is found by its key column, using the key value just read
                    // into the start row.
                    if (!FillProceedTableValuesFromDataRow(prevTbl, fk.ParentTableName, fk.PK_field,
                        tbl.ProceededRows[(tbl.ProceededRows.Count - 1)].GetFieldValue(fk.FK_field), ref ErrMess))
                    {
                        return false;
                    }

                    if (!FillAllLinkedTables(prevTbl, StartTable, ref ErrMess))
                    {
                        return false;
                    }
                }
            }

            if (!FillAllLinkedTables(tbl, StartTable, ref ErrMess))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Walks down the foreign keys from parTe. For every other table whose key points to it,
        /// all rows matching each of parTe's rows are loaded, then that table's own children in
        /// turn. The start table is excluded so it is not loaded again as another table's child. A
        /// table reachable by several paths is loaded on each path;
        /// FillProceedTableValuesFromDataRowsSet reuses rows whose identity is already present,
        /// when the table has an identity column.
        /// </summary>
        private bool FillAllLinkedTables(ProceedTable parTe, string StartTable, ref string ErrMess)
        {

            foreach (ProceedTable tb in _ProceedTables)
            {
                if (tb.TableInfo.TableName.ToUpper() != StartTable.ToUpper())
                {
                    foreach (ForeignKey fk in tb.TableInfo.FKList)
                    {
                        if (fk.ParentTableName.ToUpper() == parTe.TableInfo.TableName.ToUpper())
                        {
                            foreach (ProceedTableRow row in parTe.ProceededRows)
                            {
                                if (!FillProceedTableValuesFromDataRowsSet(tb, tb.TableInfo.TableName, fk.FK_field, row.GetFieldValue(fk.PK_field), ref ErrMess))
                                {
                                    return false;
                                }
                            }

                            if (!FillAllLinkedTables(tb, StartTable, ref ErrMess))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        private bool FillProceedTableValuesFromDataRow(ProceedTable te, string TblName, string WhereField, string WhereValue, ref string ErrMess)
        {
            // Expects a single row; a missing row fails with the table and condition added to
            // ErrMess.
            DataRow dr = DBService.GetOneDataRow(TblName, WhereField, WhereValue);
            if (dr == null)
            {
                ErrMess += " Output data was not found in DB:" + Environment.NewLine +
                    " From " + TblName + " where " + WhereField + "=" + WhereValue;
                return false;

            }
            else
            {
                ProceedTableRow r = te.ProceededRows[te.ProceededRows.Count - 1];

                foreach (ProceedTableColumn c in r.ProceededColumns)
                {
                    // Columns whose type name contains "binary" are stored as byte arrays.
                    // Everything else, including a null binary value, goes in as trimmed text
                    // converted for the outbound direction.
                    if (c.ColumnInfo.ColumnType.Contains("binary") && !dr.IsNull(c.ColumnInfo.ColumnName))
                    {
                        r.SetFieldValue(c.ColumnInfo.ColumnName, (byte[])(dr[c.ColumnInfo.ColumnName]));
                    }
                    else
                    {
                        r.SetFieldValue(c.ColumnInfo.ColumnName, dr[c.ColumnInfo.ColumnName].ToString().Trim(), RulesDirection.Outbound, _DayBeforeMonth);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Loads every database row matching the condition into te, one ProceedTableRow per data
        /// row, merging by identity value when the table has an identity column. A null row set
        /// fails and adds the condition to whatever DBService wrote into ErrMess.
        /// </summary>
        private bool FillProceedTableValuesFromDataRowsSet(ProceedTable te, string TblName, string WhereField, string WhereValue, ref string ErrMess)
        {
            System.Data.DataRowCollection drs = DBService.GetDataRowsSet(TblName, WhereField, WhereValue, ref ErrMess);
            if (drs == null)
            {
                ErrMess += " From " + TblName + " where " + WhereField + "=" + WhereValue;
                return false;
            }
            else
            {
                ProceedTableRow r = null;
                string tmp;
                foreach (System.Data.DataRow dr in drs)
                {
                    // Each data row starts by writing into the current last row; the check below
                    // moves it to another row as soon as a column of the last row is already in
                    // use.
                    r = te.ProceededRows[te.ProceededRows.Count - 1];

                    foreach (ProceedTableColumn c in r.ProceededColumns)
                    {
                        tmp = (te.ProceededRows[te.ProceededRows.Count - 1]).GetFieldValue(c.ColumnInfo.ColumnName);
                        // A filled column that is not a "*n" placeholder means the last row
                        // belongs to an earlier data row. Example: after child ID 10 was stored,
                        // the next data row with ID 11 finds the ID column set, finds no row with
                        // ID 11 and appends a new row. A repeated ID 10 is instead written over
                        // its existing row.
                        if (tmp != "" && tmp != "''" && !tmp.Contains("*"))
                        {
                            string idfVal = "";
                            int idfIdx = -1;
                            // The identity column's position in the row is also used as its
                            // position in the data row, so the query must return columns in the
                            // same order as the table definition.
                            for (int i = 0; i < r.ProceededColumns.Count; i++)
                            {
                                if (r.ProceededColumns[i].ColumnInfo.IsIdentity)
                                {
                                    idfIdx = i;
                                    break;
                                }
                            }
                            bool IsFound = false;
                            if (idfIdx != -1)
                            {
                                idfVal = dr[idfIdx].ToString();
                                foreach (ProceedTableRow rGlb in te.ProceededRows)
                                {
                                    if (rGlb.ProceededColumns[idfIdx].ColumnValue == idfVal)
                                    {
                                        IsFound = true;
                                        r = rGlb;
                                        break;
                                    }
                                }
                            }

                            if (!IsFound)
                            {
                                // New rows take their columns from the table definition of te,
                                // unlike AddRowToProceedTableIfNeed, which uses the rules' table
                                // entry.
                                te.ProceededRows.Add(new ProceedTableRow(te.TableInfo.ColumnsList));
                                r = te.ProceededRows[te.ProceededRows.Count - 1];
                            }
                        }
                        tmp = dr[c.ColumnInfo.ColumnName].ToString().Trim();
                        // A null binary value stays the empty text.
                        if (c.ColumnInfo.ColumnType.Contains("binary") && !dr.IsNull(c.ColumnInfo.ColumnName))
                        {
                            try
                            {
                                // Binary data is carried as Base64 text in the message.
                                tmp = Convert.ToBase64String(dr[c.ColumnInfo.ColumnName] as byte[]);
                            }
                            catch (Exception)
                            {

                                tmp = System.Text.Encoding.Default.GetString(dr[c.ColumnInfo.ColumnName] as byte[]);
                            }
                        }
                        r.SetFieldValue(c.ColumnInfo.ColumnName, tmp, RulesDirection.Outbound, _DayBeforeMonth);
                    }
                }
            }
            return true;
        }

        private void DeleteUnusedNodes(XmlDocument msgXML, List<string> segNames)
        {
            // Marks with a "used" attribute the first MSH and every segment that a rule reaches by
            // its absolute path /root/Alias/Segment, together with all their ancestors. It then
            // deletes every unmarked node below the root. Alias may hold several levels, such as
            // "ORDER/OBS".
            XmlElement root = msgXML.DocumentElement;

            if (msgXML.DocumentElement == null)
            {
                return;
            }

            XmlNodeList xmlNL = null;
            xmlNL = root.SelectNodes("MSH");
            if (xmlNL != null && xmlNL.Count > 0)
            {
                AddAttribute(msgXML, "used", "true", xmlNL[0]);
            }

            foreach (MsgRule rul in _msgRules.Rules)
            {
                xmlNL = root.SelectNodes("/" + root.Name + "/" + rul.Alias + "/" + rul.Segment);
                if (xmlNL != null && xmlNL.Count > 0)
                {
                    foreach (XmlNode nd in xmlNL)
                    {
                        if (nd.Attributes["used"] == null)
                        {
                            AddAttribute(msgXML, "used", "true", nd);
                            SetUsedAttributeToParentChain(msgXML, nd);
                        }
                    }
                }
            }

            RemoveUnusedChildren(root, segNames);
        }

        /// <summary>
        /// Climbing stops at the document node or at an ancestor already marked. An ancestor is
        /// only marked by an earlier climb that went on to the root, so everything above it is
        /// already marked.
        /// </summary>
        private void SetUsedAttributeToParentChain(XmlDocument msgXML, XmlNode node)
        {
            for (XmlNode n = node.ParentNode; n != null; n = n.ParentNode)
            {
                if (n.NodeType != XmlNodeType.Element || n.Attributes["used"] != null)
                    break;

                AddAttribute(msgXML, "used", "true", n);
            }
        }

        private void RemoveUnusedChildren(XmlNode ParNode, List<string> segNames)
        {
            // Children are walked from last to first because removing one shifts the indexes of
            // those after it. Marked segments are kept whole, and only marked group nodes are
            // searched further; field nodes never get the attribute and would otherwise be
            // deleted.
            for (int i = ParNode.ChildNodes.Count - 1; i >= 0; i--)
            {
                if (ParNode.ChildNodes[i].Attributes["used"] == null)
                {
                    ParNode.RemoveChild(ParNode.ChildNodes[i]);
                }
                else if (!segNames.Contains(ParNode.ChildNodes[i].Name))
                {
                    RemoveUnusedChildren(ParNode.ChildNodes[i], segNames);
                }
            }
        }

        /// <summary>
        /// SetNamedItem replaces an attribute of the same name, so calling this again on a node
        /// updates the value instead of adding a duplicate.
        /// </summary>
        private void AddAttribute(XmlDocument msgXML, string AttrName, string AttrValue, XmlNode parNode)
        {
            XmlNode attr = msgXML.CreateNode(XmlNodeType.Attribute, AttrName, "");
            attr.Value = AttrValue;
            parNode.Attributes.SetNamedItem(attr);
        }

        /// <summary>
        /// Overwrites children 0 to 12 of the first MSH segment from the configuration, so the
        /// segment must have at least 13 child nodes. The printer writes "MSH|" before child 0, so
        /// child 0 lands in the position of MSH-2, the encoding characters.
        /// </summary>
        private void FillMSHSegmentFromConfig(XmlDocument msgXML, ExecuteConfiguration config)
        {
            XmlNodeList xmlNL = msgXML.DocumentElement.SelectNodes("MSH");
            if (xmlNL != null && xmlNL.Count > 0)
            {
                xmlNL[0].ChildNodes[0].InnerText = config.EncodingCharacters;
                xmlNL[0].ChildNodes[1].InnerText = config.SendingApplication;
                xmlNL[0].ChildNodes[2].InnerText = config.SendingFacility;
                xmlNL[0].ChildNodes[3].InnerText = config.ReceivingApplication;
                xmlNL[0].ChildNodes[4].InnerText = config.ReceivingFacility;
                // The timestamp is the local time, formatted as yyyyMMddHHmmss.fff.
                xmlNL[0].ChildNodes[5].InnerText = DateTime.Now.ToString("yyyyMMddHHmmss.fff");
                xmlNL[0].ChildNodes[6].InnerText = config.Security;
                // An event type given without '^' is split after its third character, so "ADTA01"
                // becomes "ADT^A01"; it therefore needs at least three characters.
                if (!config.EventType.Contains("^"))
                {
                    xmlNL[0].ChildNodes[7].InnerText = (config.EventType.Substring(0, 3) + "^" + config.EventType.Substring(3));
                }
                else
                {
                    xmlNL[0].ChildNodes[7].InnerText = config.EventType;
                }
                xmlNL[0].ChildNodes[8].InnerText = config.MessageControlID;
                xmlNL[0].ChildNodes[9].InnerText = config.ProcessingID;
                // Every dot is removed from the version text before it is written.
                xmlNL[0].ChildNodes[10].InnerText = config.VersionID.Replace(".", "");
                xmlNL[0].ChildNodes[11].InnerText = config.SequenceNumber;
                xmlNL[0].ChildNodes[12].InnerText = config.ContinuationPointer;
            }
        }

        /// <summary>
        /// Constant rules keep their literal value in TableField. The value is written into every
        /// node at /root/Alias/Segment/MessageField, including segments cloned for extra rows.
        /// </summary>
        private void FillConstantValues(XmlDocument msgXML)
        {
            XmlElement root = msgXML.DocumentElement;

            if (msgXML.DocumentElement == null)
            {
                return;
            }

            foreach (MsgRule rul in _msgRules.Rules)
            {
                if (rul.TableName == HL7Rules.ConstantName)
                {
                    XmlNodeList xmlNL = root.SelectNodes("/" + root.Name + "/" + rul.Alias + "/" + rul.Segment + "/" + rul.MessageField);
                    if (xmlNL != null)
                    {
                        foreach (XmlNode nd in xmlNL)
                        {
                            nd.InnerText = rul.TableField;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each table, collects the keys by which other tables refer to it, then writes every
        /// unhandled column of every row through the rules that map it. A field mapped by one rule
        /// receives the column text whole; a field built from several rules is assembled by
        /// LoadComposedFieldToMessageXML. Handled flags keep a column from being written twice,
        /// since a composed field marks all its columns at once. The method returns true on every
        /// path that does not throw.
        /// </summary>
        private bool LoadDBValuesToMessageXML(XmlDocument msgXML, List<string> segNames, ref string ErrMess)
        {
            List<MsgRule> columnRules = null;
            List<MsgRule> fieldRules = null;
            XmlElement root = msgXML.DocumentElement;
            List<ForeignKey> ParentKeys = new List<ForeignKey>();

            foreach (ProceedTable tbl in _ProceedTables)
            {
                // ParentKeys is rebuilt for each table: every foreign key, in any table, whose
                // parent is this table, matched case-insensitively. These keys yield the "Parent_"
                // attributes, while the table's own FKList yields the "Child_" ones.
                ParentKeys.Clear();
                foreach (ProceedTable childTbl in _ProceedTables)
                {
                    foreach (ForeignKey childKey in childTbl.TableInfo.FKList)
                    {
                        if (childKey.ParentTableName.ToUpper() == tbl.TableInfo.TableName.ToUpper())
                        {
                            ParentKeys.Add(childKey);
                        }
                    }
                }

                foreach (ProceedTableRow pRow in tbl.ProceededRows)
                {
                    foreach (ProceedTableColumn pCol in pRow.ProceededColumns)
                    {
                        if (!pCol.Handled)
                        {
                            columnRules = _msgRules.FindAllRulesByTableField(tbl.TableInfo.TableName, pCol.ColumnInfo.ColumnName);
                            if (columnRules != null && columnRules.Count > 0)
                            {
                                foreach (MsgRule rul in columnRules)
                                {
                                    fieldRules = _msgRules.FindAllRulesByMessageInfo(rul.Alias, rul.Segment, rul.SequenceNum);
                                    if (fieldRules.Count == 1)
                                    {
                                        LoadEntireFieldToMessageXML(root, fieldRules[0], pCol.ColumnValue, tbl.TableInfo.TableName, ParentKeys, tbl.TableInfo.FKList, pRow, segNames);
                                        pCol.Handled = true;
                                    }
                                    else
                                    {
                                        LoadComposedFieldToMessageXML(root, fieldRules, pRow, tbl.TableInfo.TableName, ParentKeys, tbl.TableInfo.FKList, segNames);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Assembles one field text from several rules that share alias, segment and sequence
        /// number. FieldValues[0] holds the components without a repetition, and FieldValues[r]
        /// holds the components of repetition r. Consecutive rules with the same repetition and
        /// component join their subcomponents into componentValue; a change of either starts a new
        /// component.
        /// </summary>
        private void LoadComposedFieldToMessageXML(XmlElement root, List<MsgRule> rules, ProceedTableRow tr, string ProceededTableName,
            List<ForeignKey> ParentKeys, List<ForeignKey> FKKeys, List<string> segNames)
        {
            List<List<string>> FieldValues = new List<List<string>>();
            FieldValues.Add(new List<string>()); //Used to store non repeated fields
            ProceedTableColumn ProceedCol = null;
            string componentValue = "";
            int nonFillCount;
            int lastRepetition = -1;
            int lastComponent = -1;
            foreach (MsgRule rule in rules)
            {
                if (lastRepetition != rule.Repetition)
                {
                    lastRepetition = rule.Repetition;
                    lastComponent = rule.Component;
                    componentValue = "";
                }
                if (lastComponent != rule.Component)
                {
                    lastComponent = rule.Component;
                    componentValue = "";
                }

                // A column the row lacks resets the component to empty. Columns that are found are
                // marked Handled, so LoadDBValuesToMessageXML does not write them on their own.
                ProceedCol = tr.FindColumnByName(rule.TableField);
                if (ProceedCol != null)
                {
                    ProceedCol.Handled = true;
                    if (componentValue == "")
                    {
                        // Leading '&' separators keep the subcomponent in its place. Example:
                        // SubComponent 3 with an empty start gives "&amp;&amp;value". The escaped
                        // form is used because the text goes into XML, and it is decoded back in
                        // ConvertFromXMLFormat.
                        if (rule.SubComponent > 1)
                        {
                            for (int f = 1; f < rule.SubComponent; f++)
                            {
                                componentValue += "&amp;";
                            }
                        }
                        componentValue += ProceedCol.ColumnValue;
                    }
                    else
                    {
                        // Later subcomponents are joined with the escaped separator, without
                        // padding for skipped positions: "X" then "Y" give "X&amp;Y".
                        componentValue = componentValue + "&amp;" + ProceedCol.ColumnValue;
                    }
                }
                else
                {
                    componentValue = "";
                }

                if (rule.Repetition > 0)
                {
                    // The list is grown so that index rule.Repetition exists. Example: with only
                    // slot 0 present and Repetition 2, nonFillCount is 1 and the loop adds two
                    // lists, making indexes 0 to 2 valid.
                    if (FieldValues.Count - 1 < rule.Repetition)
                    {
                        nonFillCount = FieldValues.Count;
                        for (int j = 1; j <= rule.Repetition - nonFillCount + 1; j++)
                        {
                            FieldValues.Add(new List<string>());
                        }
                    }
                    FieldValues[rule.Repetition].Add("");
                    if (rule.Component > 0)
                    {
                        if (FieldValues[rule.Repetition].Count < rule.Component)
                        {
                            nonFillCount = FieldValues[rule.Repetition].Count;
                            for (int j = 1; j <= rule.Component - nonFillCount; j++)
                            {
                                FieldValues[rule.Repetition].Add("");
                            }
                        }
                        FieldValues[rule.Repetition][rule.Component - 1] = componentValue;
                    }
                    else
                    {
                        FieldValues[rule.Repetition][0] = componentValue;
                    }
                }
                else
                {
                    // Components without a repetition are padded with empty entries up to the
                    // rule's 1-based Component, then set.
                    if (FieldValues[0].Count < rule.Component)
                    {
                        nonFillCount = FieldValues[0].Count;
                        for (int j = 1; j <= rule.Component - nonFillCount; j++)
                        {
                            FieldValues[0].Add("");
                        }
                    }
                    FieldValues[0][rule.Component - 1] = componentValue;
                }
            }

            string NewFieldValue = "";
            // When any component without a repetition was set, only those components are printed,
            // joined by '^', and the repetition values are left out. Otherwise repetitions from 1
            // upward are joined by '~', and their components by '^'. Example: repetition 1
            // ["A","B"] and repetition 2 ["C"] give "A^B~C".
            if (FieldValues[0].Count > 0)
            {
                for (int i = 0; i < FieldValues[0].Count; i++)
                {
                    if (i > 0)
                    {
                        NewFieldValue += "^";
                    }
                    NewFieldValue += FieldValues[0][i];



                }
            }
            else
            {
                for (int j = 1; j < FieldValues.Count; j++)
                {

                    if (j > 1)
                    {
                        NewFieldValue += "~";
                    }
                    for (int i = 0; i < FieldValues[j].Count; i++)
                    {
                        if (i > 0)
                        {
                            NewFieldValue += "^";

                        }
                        NewFieldValue += FieldValues[j][i];

                    }
                }
            }
            // All the rules point to the same field, so the first one gives the target position
            // for the whole composed text.
            LoadEntireFieldToMessageXML(root, rules[0], NewFieldValue, ProceededTableName, ParentKeys, FKKeys, tr, segNames);
        }

        /// <summary>
        /// Tells whether parNode carries the key attributes this row would give it. For each key in
        /// which this table is the parent, that is "Parent_&lt;table&gt;_&lt;PK&gt;" with the row's
        /// key value; for each of the table's own foreign keys, "Child_&lt;table&gt;_&lt;FK&gt;"
        /// with the row's key value. Empty column values are not required. Every required attribute
        /// must be present with an equal value, extra attributes are ignored, and with nothing
        /// required the answer is true.
        /// </summary>
        private bool IsFKTheSame(XmlNode parNode, List<ForeignKey> ParentKeys, List<ForeignKey> FKKeys, ProceedTableRow tr = null)
        {
            List<string> FKNames = new List<string>();
            List<string> FKValues = new List<string>();
            foreach (ForeignKey pKey in ParentKeys)
            {
                foreach (ProceedTableColumn clmn in tr.ProceededColumns)
                {
                    if (clmn.ColumnInfo.ColumnName == pKey.PK_field)
                    {
                        if (clmn.ColumnValue != "")
                        {
                            FKNames.Add("Parent_" + pKey.FK_TableName + "_" + pKey.PK_field);
                            FKValues.Add(clmn.ColumnValue);
                        }
                        break;
                    }
                }
            }

            foreach (ForeignKey key in FKKeys)
            {
                foreach (ProceedTableColumn clmn in tr.ProceededColumns)
                {
                    if (clmn.ColumnInfo.ColumnName == key.FK_field)
                    {
                        if (clmn.ColumnValue != "")
                        {
                            FKNames.Add("Child_" + key.FK_TableName + "_" + key.FK_field);
                            FKValues.Add(clmn.ColumnValue);
                        }
                        break;
                    }
                }
            }

            for (int i = 0; i < FKNames.Count; i++)
            {
                bool FKFound = false;
                foreach (XmlAttribute attr in parNode.Attributes)
                {
                    if (attr.Name == FKNames[i])
                    {
                        FKFound = true;
                        if (attr.Value != FKValues[i])
                        {
                            return false;
                        }
                        break;
                    }
                }
                if (!FKFound)
                {
                    return false;
                }
            }
            return true;

        }

        /// <summary>
        /// Writes TextToLoad into the rule's field of the last segment found at
        /// /root/Alias/Segment. If that field already holds text, except in MSH, the value belongs
        /// to another row. A copy of the segment is then made and placed in a group whose key
        /// attributes match the row, or in a new group. The copy is tagged with Parent/Child GUIDs
        /// and key attributes, which RestructureXML later uses to regroup. Nothing is written when
        /// no segment exists or the segment has fewer children than SequenceNum.
        /// </summary>
        private void LoadEntireFieldToMessageXML(XmlElement root, MsgRule rule, string TextToLoad, string ProceededTableName,
            List<ForeignKey> ParentKeys = null, List<ForeignKey> FKKeys = null, ProceedTableRow tr = null, List<string> segNames = null)
        {
                XmlElement nodeToInsert = root;
                XmlNodeList xmlNL = nodeToInsert.SelectNodes("/" + root.Name + "/" + rule.Alias + "/" + rule.Segment);
                if (xmlNL != null && xmlNL.Count > 0 && xmlNL[xmlNL.Count - 1].ChildNodes.Count >= rule.SequenceNum)
                {
                    // The first matching segment keeps the skeleton's field content and serves as
                    // the fallback when the value is empty.
                    XmlNode node = xmlNL[0];
                    XmlNode fieldToInsert = xmlNL[xmlNL.Count - 1].ChildNodes[rule.SequenceNum - 1];
                    bool IsNewSegment = true;

                    // MSH is always written in place, so a second value for an MSH field replaces
                    // the first.
                    if (fieldToInsert.InnerText != "" && rule.Segment != "MSH")
                    {
                        XmlNode segToInsert = xmlNL[xmlNL.Count - 1].ParentNode;

                            // A segment directly under the root has no group to match, so the
                            // group search is skipped and the copy is appended to the root itself.
                            if ( xmlNL[xmlNL.Count - 1].ParentNode.Name != "HL7")
                            {
                                // The current group is reused when its key attributes fit this
                                // row; otherwise the first group instance at the alias path that
                                // fits is taken.
                                IsNewSegment = !IsFKTheSame(segToInsert, ParentKeys, FKKeys, tr);
                                if (IsNewSegment)
                                {
                                    XmlNodeList xmlNLByFK = root.SelectNodes("/" + root.Name + "/" + rule.Alias);
                                    foreach (XmlNode segNodByFK in xmlNLByFK)
                                    {
                                        if (IsFKTheSame(segNodByFK, ParentKeys, FKKeys, tr))
                                        {
                                            segToInsert = segNodByFK;
                                            IsNewSegment = false;
                                            break;
                                        }
                                    }
                                }
                                if (IsNewSegment)
                                {
                                    // When no group fits, a bare element with the group's name is
                                    // made, since RemoveAll on the clone drops both its children
                                    // and its attributes.
                                    segToInsert = xmlNL[xmlNL.Count - 1].ParentNode.Clone();
                                    segToInsert.RemoveAll();

                                    if (rule.Alias.Contains("/"))
                                    {
                                        if (IsFKTheSame(xmlNL[xmlNL.Count - 1].ParentNode.ParentNode, ParentKeys, FKKeys, tr))
                                        {
                                            AddAttribute(root.OwnerDocument, "Child", xmlNL[xmlNL.Count - 1].ParentNode.ParentNode.Attributes["Parent"].Value, segToInsert);
                                        }
                                        else
                                        {
                                            XmlNodeList xmlNLCh = root.SelectNodes("/" + root.Name + "/" + rule.Alias.Substring(0, rule.Alias.LastIndexOf("/")));
                                            foreach (XmlNode foundNode in xmlNLCh)
                                            {
                                                if (IsFKTheSame(foundNode, ParentKeys, FKKeys, tr))
                                                {
                                                    AddAttribute(root.OwnerDocument, "Child", foundNode.Attributes["Parent"].Value, segToInsert);
                                                    foundNode.AppendChild(segToInsert);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A top-level group copy is appended to the parent of the
                                        // current group, which is the root.
                                        xmlNL[xmlNL.Count - 1].ParentNode.ParentNode.AppendChild(segToInsert);
                                    }

                                }
                            }
                            // The new segment starts as a full copy of the last one, attributes
                            // and values included.
                            XmlNode newSegment = xmlNL[xmlNL.Count - 1].Clone();

                            // Fields of the copy are cleared unless a non-constant rule of a
                            // different table maps the same segment field; such values, for
                            // example ones from a parent table, stay copied. Constant fields are
                            // cleared here and refilled later by FillConstantValues.
                            foreach (XmlNode structField in newSegment.ChildNodes)
                            {
                                bool IsStructField = true;
                                foreach (MsgRule rul in _msgRules.Rules)
                                {
                                    if (rul.TableName != HL7Rules.ConstantName && newSegment.Name == rul.Segment && structField.Name == rul.MessageField)
                                    {
                                        if (ProceededTableName != rul.TableName)
                                        {
                                            IsStructField = false;
                                        }
                                    }
                                }
                                if (IsStructField)
                                {
                                    structField.InnerText = "";
                                }

                            }

                            segToInsert.AppendChild(newSegment);
                            // The segment is linked to its group by a shared GUID: the group's
                            // existing Parent value is reused, or else a new GUID is set as the
                            // group's Parent and the segment's Child.
                            string par = FindParentAttribute(segToInsert);
                            if (par == "")
                            {
                                string GUIDStr = Guid.NewGuid().ToString();
                                AddAttribute(root.OwnerDocument, "Parent", GUIDStr, segToInsert);
                                AddAttribute(root.OwnerDocument, "Child", GUIDStr, newSegment);
                            }
                            else
                            {
                                AddAttribute(root.OwnerDocument, "Child", par, newSegment);
                            }

                            // Segments get "Parent_" attributes when other tables refer to this
                            // table. A new group also gets the "Child_" form, which falls back to
                            // the primary-key value when the row has no foreign-key value, plus
                            // the "Parent_" form.
                            if (rule.Segment != "MSH" && ParentKeys != null && ParentKeys.Count > 0)
                            {
                                AddFKAttributes(true, ParentKeys, root.OwnerDocument, newSegment, tr);
                                if (IsNewSegment)
                                {
                                    AddFKAttributes(false, ParentKeys, root.OwnerDocument, segToInsert, tr, true);
                                    AddFKAttributes(true, ParentKeys, root.OwnerDocument, segToInsert, tr);

                                }
                            }

                            // The row's own foreign keys become "Child_" attributes on the
                            // segment, and also on a new group unless that group is the root.
                            if (FKKeys != null && FKKeys.Count > 0)
                            {
                                AddFKAttributes(false, FKKeys, root.OwnerDocument, newSegment, tr);
                                if (segToInsert.Name != "HL7")
                                {
                                    if (IsNewSegment)
                                    {
                                        AddFKAttributes(false, FKKeys, root.OwnerDocument, segToInsert, tr);
                                    }
                                }
                            }

                            // The value now goes into the copy instead of into the field that is
                            // already filled.
                            fieldToInsert = newSegment.ChildNodes[rule.SequenceNum - 1];
                        
                    }
                    else
                    {
                        // The field is empty, or the segment is MSH, so the existing segment takes
                        // the value; here only its group links and key attributes are added.
                        if (fieldToInsert.ParentNode.ParentNode.Name != "HL7")
                        {

                            // A group that has no Parent value yet gets a new GUID, and the
                            // segment is tied to it with a matching Child.
                            string par = FindParentAttribute(fieldToInsert.ParentNode.ParentNode);
                            if (par == "")
                            {
                                string GUIDStr = System.Guid.NewGuid().ToString();
                                AddAttribute(root.OwnerDocument, "Parent", GUIDStr, fieldToInsert.ParentNode.ParentNode);
                                AddAttribute(root.OwnerDocument, "Child", GUIDStr, fieldToInsert.ParentNode);
                                if (rule.Alias.Contains("/"))
                                {
                                    // An outer group that holds no segment of its own gets its Parent here.
                                    XmlNode outerGroup = fieldToInsert.ParentNode.ParentNode.ParentNode;
                                    if (outerGroup.Attributes["Parent"] == null)
                                        AddAttribute(root.OwnerDocument, "Parent", System.Guid.NewGuid().ToString(), outerGroup);
                                    AddAttribute(root.OwnerDocument, "Child", outerGroup.Attributes["Parent"].Value,
                                        fieldToInsert.ParentNode.ParentNode);
                                }
                            }
                            else
                            {
                                // The group already has a Parent value, so the segment only gets
                                // the matching Child.
                                AddAttribute(root.OwnerDocument, "Child", par, fieldToInsert.ParentNode);
                            }
                        }

                        // Key attributes are only set while the group lacks the first parent key's
                        // attribute or has it empty, so the first row to fill a group decides its
                        // keys; only ParentKeys[0] is checked.
                        if (rule.Segment != "MSH" && ParentKeys != null && ParentKeys.Count > 0)
                        {
                            if (fieldToInsert.ParentNode.ParentNode.Attributes["Parent_" + ParentKeys[0].FK_TableName + "_" + ParentKeys[0].PK_field] == null
                                || fieldToInsert.ParentNode.ParentNode.Attributes["Parent_" + ParentKeys[0].FK_TableName + "_" + ParentKeys[0].PK_field].Value == "")
                            {
                                AddFKAttributes(false, ParentKeys, root.OwnerDocument, fieldToInsert.ParentNode, tr, true);
                                if (fieldToInsert.ParentNode.ParentNode.Name != "HL7")
                                {
                                    AddFKAttributes(false, ParentKeys, root.OwnerDocument, fieldToInsert.ParentNode.ParentNode, tr, true);
                                    AddFKAttributes(true, ParentKeys, root.OwnerDocument, fieldToInsert.ParentNode.ParentNode, tr);
                                }
                            }

                        }

                        // Likewise, only the first foreign key is checked, so the own-key
                        // attributes are written once per segment.
                        if (FKKeys != null && FKKeys.Count > 0)
                        {
                            if (fieldToInsert.ParentNode.Attributes["Child_" + FKKeys[0].FK_TableName + "_" + FKKeys[0].FK_field] == null
                                || fieldToInsert.ParentNode.Attributes["Child_" + FKKeys[0].FK_TableName + "_" + FKKeys[0].FK_field].Value == "")
                            {
                                AddFKAttributes(false, FKKeys, root.OwnerDocument, fieldToInsert.ParentNode, tr, true);


                                if (fieldToInsert.ParentNode.ParentNode.Name != "HL7")
                                {
                                    AddFKAttributes(false, FKKeys, root.OwnerDocument, fieldToInsert.ParentNode.ParentNode, tr, true);
                                }
                            }
                        }
                    }
                    if (fieldToInsert != null)
                    {
                        // Apostrophes are stored as the text "&apos;" and turned back into "'" by
                        // ConvertFromXMLFormat when the segment is printed.
                        fieldToInsert.InnerText = TextToLoad.Replace("'", "&apos;");
                        // An empty value leaves the field as the first matching segment has it,
                        // which in an unfilled skeleton is its default content.
                        if (fieldToInsert.InnerText == "")
                        {
                            fieldToInsert.InnerText = node.ChildNodes[rule.SequenceNum - 1].InnerText;
                        }
                    }
                }
            }
        

        /// <summary>
        /// Adds one attribute per key to toNode. In parent mode that is
        /// "Parent_&lt;table&gt;_&lt;PK&gt;" with the row's primary-key value; otherwise it is
        /// "Child_&lt;table&gt;_&lt;FK&gt;" with the row's foreign-key value. With
        /// AddParentAsChild, an empty foreign-key value is replaced by the primary-key value. The
        /// attribute is written even when the value is empty.
        /// </summary>
        private void AddFKAttributes(bool IsParent, List<ForeignKey> FKeys, XmlDocument doc, XmlNode toNode, ProceedTableRow tr, bool AddParentAsChild = false)
        {
            // keyValue is not reset between keys, so if a column is not found, the previous key's
            // value is used.
            string keyValue = "";
            foreach (ForeignKey fkey in FKeys)
            {

                foreach (ProceedTableColumn clmn in tr.ProceededColumns)
                {
                    if ((IsParent && clmn.ColumnInfo.ColumnName == fkey.PK_field)
                        || (!IsParent && clmn.ColumnInfo.ColumnName == fkey.FK_field))
                    {
                        keyValue = clmn.ColumnValue;
                        break;
                    }
                }

                if (keyValue == "" && !IsParent)
                {
                    if (AddParentAsChild)
                    {
                        foreach (ProceedTableColumn clmn in tr.ProceededColumns)
                        {
                            if (clmn.ColumnInfo.ColumnName == fkey.PK_field)
                            {
                                keyValue = clmn.ColumnValue;
                                break;
                            }
                        }
                    }
                }
                AddAttribute(doc, IsParent ? ("Parent_" + fkey.FK_TableName + "_" + fkey.PK_field) :
                    ("Child_" + fkey.FK_TableName + "_" + fkey.FK_field), keyValue, toNode);
            }
        }

        /// <summary>
        /// Prints each child of the root in document order. An empty string comes back when the
        /// tree holds no segment, which BuildMessage treats as failure.
        /// </summary>
        private string BuildTextMessageFromXML(XmlDocument msgXML, List<string> segNames, ref string ErrMess)
        {
            StringBuilder builder = new StringBuilder();

            if (msgXML.DocumentElement != null && msgXML.DocumentElement.ChildNodes != null)
            {
                foreach (XmlNode nd in msgXML.DocumentElement.ChildNodes)
                {
                    AddSegmentToMessage(nd, segNames, builder);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Writes a segment as its name followed by each field and a '|', ending with the segment
        /// separator. Group nodes are flattened by visiting their children depth-first, in order.
        /// Example: PID with fields "1", "" and "X" becomes "PID|1||X|" plus the separator.
        /// </summary>
        private void AddSegmentToMessage(XmlNode node, List<string> segNames, StringBuilder build)
        {
            if (segNames.Contains(node.Name))
            {
                build.Append(node.Name + "|");
                foreach (XmlNode subNode in node.ChildNodes)
                {

                    // InnerText returns the escaped text written earlier, such as "&amp;" between
                    // subcomponents, and that text is decoded here.
                    build.Append(ConvertFromXMLFormat(subNode.InnerText) + "|");
                }
                build.Append(_SegmentSeparator);
            }
            else
            {
                foreach (XmlNode subNode in node.ChildNodes)
                {
                    AddSegmentToMessage(subNode, segNames, build);
                }
            }
        }

        /// <summary>
        /// Parses the text as an XML document. On any exception it appends the error to ErrMess and
        /// returns null, so callers check for null instead of catching.
        /// </summary>
        private XmlDocument LoadMsgXML(string MsgXML, ref string ErrMess)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(MsgXML);
                return doc;
            }
            catch (Exception exc)
            {
                ErrMess += Environment.NewLine + "Message XML is not valid: " + exc.Message;
                return null;
            }
        }
    }
}
