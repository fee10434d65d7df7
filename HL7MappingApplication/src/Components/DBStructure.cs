/*
 * Keeps a list of table views, one for each table shown, and lays them out left to right in a
 * scrolling panel. Each change of place is passed to a DBConnectionsRenderer, which paints the
 * foreign-key lines on that panel. DBStructureInit has to run first: it stores the main form's
 * callbacks, through which rules are added, selected and removed, and fills the table picker from
 * DBService. Table views call back into this control for clicks, drops, moves and tooltips.
 * AddTableToContainer and RemoveTable also add the table to AppInfo.CurrentRules and drop it from
 * there. LoadValues reads the start row and the rows one foreign key away from it to fill the
 * preview.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using CommonControls;
using DAL;
using HL7MAPPING;
using HL7MappingApplication.BL;

namespace HL7MappingApplication.Components
{
    /// <summary>
    /// Database pane: the tables of the rules side by side with their foreign-key lines. Inbound
    /// fields are dropped on columns to make rules; outbound, columns are dragged onto the message
    /// structure or the start point.
    /// </summary>
    public class DBStructure : UserControl
    {
        private System.Windows.Forms.Panel pnlTop;
        private System.Windows.Forms.CheckBox chbEnabled;
        private System.Windows.Forms.Label lblAddTable;
        private System.Windows.Forms.ComboBox cbTables;
        private System.Windows.Forms.Panel pnlContainer;
        private System.Windows.Forms.ToolTip ttColumns;

        /// <summary>
        /// The main form; it may be null, and every call to it is guarded.
        /// </summary>
        private MainFrm _parForm;
        /// <summary>
        /// The three callbacks are null until DBStructureInit sets them, so RemoveTable,
        /// ColumnClicked and ColumnDrop check them before calling.
        /// </summary>
        private AddRuleHandler _AddRule;
        private SelectRulesInTheListHandler _SelectRules;
        private DeleteAllRulesByTableHandler _DeleteAllRulesByTable;
        /// <summary>
        /// The pane edits the ACK mapping rules instead of the message rules. It then hides the
        /// Enabled box and accepts drops in either direction.
        /// </summary>
        private bool _IsACK;
        /// <summary>
        /// Set while this code changes cbTables or chbEnabled itself, so that their change handlers
        /// do nothing.
        /// </summary>
        private bool _Loading;
        /// <summary>
        /// Kept so that a table added later gets the layout that SetLayout last chose.
        /// </summary>
        private bool _ShowValues;
        /// <summary>
        /// The order of the list is the left-to-right order of placement, and the last item is the
        /// newest table.
        /// </summary>
        private List<DBTablePresentation> _Tables = new List<DBTablePresentation>();
        private DBConnectionsRenderer _Renderer = new DBConnectionsRenderer();

        public DBStructure()
        {
            InitializeComponent();
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.pnlTop = new System.Windows.Forms.Panel();
            this.chbEnabled = new System.Windows.Forms.CheckBox();
            this.lblAddTable = new System.Windows.Forms.Label();
            this.cbTables = new System.Windows.Forms.ComboBox();
            this.pnlContainer = new System.Windows.Forms.Panel();
            this.ttColumns = new System.Windows.Forms.ToolTip();
            this.pnlTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTop
            // 
            this.pnlTop.BackColor = System.Drawing.Color.White;
            this.pnlTop.Controls.Add(this.chbEnabled);
            this.pnlTop.Controls.Add(this.lblAddTable);
            this.pnlTop.Controls.Add(this.cbTables);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop.Height = 30;
            this.pnlTop.Name = "pnlTop";
            // 
            // chbEnabled
            // 
            this.chbEnabled.AutoSize = true;
            this.chbEnabled.Location = new System.Drawing.Point(10, 6);
            this.chbEnabled.Name = "chbEnabled";
            this.chbEnabled.Text = "Enabled";
            this.chbEnabled.CheckedChanged += new System.EventHandler(this.chbEnabled_CheckedChanged);
            // 
            // lblAddTable
            // 
            this.lblAddTable.AutoSize = true;
            this.lblAddTable.Location = new System.Drawing.Point(110, 8);
            this.lblAddTable.Name = "lblAddTable";
            this.lblAddTable.Text = "Add table:";
            // 
            // cbTables
            // 
            this.cbTables.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTables.Location = new System.Drawing.Point(180, 4);
            this.cbTables.Name = "cbTables";
            this.cbTables.Width = 200;
            this.cbTables.SelectedIndexChanged += new System.EventHandler(this.cbTables_SelectedIndexChanged);
            // 
            // pnlContainer
            // 
            this.pnlContainer.AutoScroll = true;
            this.pnlContainer.BackColor = System.Drawing.Color.White;
            this.pnlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlContainer.Name = "pnlContainer";
            this.pnlContainer.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlContainer_Paint);
            this.pnlContainer.Resize += new System.EventHandler(this.pnlContainer_Resize);
            this.pnlContainer.Scroll += new System.Windows.Forms.ScrollEventHandler(this.pnlContainer_Scroll);
            // 
            // DBStructure
            // 
            this.Controls.Add(this.pnlContainer);
            this.Controls.Add(this.pnlTop);
            this.pnlTop.ResumeLayout(false);
            this.pnlTop.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private void pnlContainer_Paint(object sender, PaintEventArgs e)
        {
            _Renderer.Paint(e.Graphics);
        }

        private void pnlContainer_Resize(object sender, EventArgs e)
        {
            // The renderer resizes its drawing surface first, so the line ends worked out next are
            // drawn on a surface of the new size.
            _Renderer.ResetGraphicSize(pnlContainer);
            ResetAllDBConnectionsPositions();
        }

        private void pnlContainer_Scroll(object sender, ScrollEventArgs e)
        {
            // Scrolling moves the table controls, so the ends of the lines have to be worked out
            // again.
            ResetAllDBConnectionsPositions();
        }

        public void DBStructureInit(MainFrm parForm, AddRuleHandler pAddRule, SelectRulesInTheListHandler pSelectRules,
            DeleteAllRulesByTableHandler pDeleteAllRulesByTable, DeleteRuleHandler pDeleteRule, bool IsACK)
        {
            _parForm = parForm;
            _AddRule = pAddRule;
            _SelectRules = pSelectRules;
            _DeleteAllRulesByTable = pDeleteAllRulesByTable;
            _IsACK = IsACK;
            chbEnabled.Visible = !IsACK;
            // Clearing and refilling the items can raise SelectedIndexChanged; the flag stops that
            // handler from adding a table.
            _Loading = true;
            cbTables.Items.Clear();
            if (DBService.AllTablesList != null)
                cbTables.Items.AddRange(DBService.AllTablesList.ToArray());
            _Loading = false;
            // The renderer is set up only once DBService has loaded table definitions.
            if (DBService.Tables != null)
                _Renderer.Init(0, pnlContainer);
        }

        internal void SetToolTip(Control control, string Text)
        {
            // One ToolTip serves the column labels of every table in the pane.
            ttColumns.SetToolTip(control, Text);
        }

        private List<MsgRule> CurrentRulesList
        {
            // Needs AppInfo.CurrentRules to be set; ColumnClicked checks this before reading it.
            get { return _IsACK ? AppInfo.CurrentRules.ACKMappingRules : AppInfo.CurrentRules.Rules; }
        }

        private DBTablePresentation FindTable(string TableName)
        {
            // A linear search for an exact name, returning the first match, or null when the table
            // is not shown.
            foreach (DBTablePresentation tp in _Tables)
            {
                if (tp.TableName == TableName)
                    return tp;
            }
            return null;
        }

        private DBConnectionGraphicData GraphicData(DBTablePresentation tp)
        {
            // A snapshot for the renderer. Left and Top are control positions in the panel, so
            // they change when the panel scrolls.
            DBConnectionGraphicData data = new DBConnectionGraphicData();
            data.TblName = tp.TableName;
            data.Left = tp.Left;
            data.Top = tp.Top;
            data.Width = tp.Width;
            data.VerticalFieldShifts = tp.FieldPositions;
            return data;
        }

        #region Tables

        public bool TableExists(string TableName)
        {
            return FindTable(TableName) != null;
        }

        public bool AddTableToContainer(string TableName)
        {
            // Returns false when DBService does not know the table. The caller checks TableExists
            // first, so a name is not shown twice.
            TableEntry table = DBService.FindTable(TableName);
            if (table == null)
                return false;
            AppInfo.CurrentRules.AddTable(TableName);
            DBTablePresentation tp = new DBTablePresentation(table, this);
            // The new view takes the current layout before placement, so PlaceTables spaces it by
            // its final width.
            tp.ShowValues(_ShowValues);
            _Tables.Add(tp);
            pnlContainer.Controls.Add(tp);
            PlaceTables();
            // Called after PlaceTables, so the renderer gets the table's final position.
            _Renderer.UpdateConnections(GraphicData(tp), ConnectionAction.Add, 0, 0, pnlContainer, _Tables);
            if (_parForm != null)
                _parForm.UpdateOutputAfterAddDeleteTable(TableName, false);
            return true;
        }

        /// <summary>
        /// Removing a table removes the rules of its columns.
        /// </summary>
        public void RemoveTable(DBTablePresentation tp)
        {
            // ColumnsWithRules returns a copy of the keys, so the loop goes on even if the delete
            // callback removes rule lines of this view.
            foreach (string column in tp.ColumnsWithRules)
            {
                if (_DeleteAllRulesByTable != null)
                    _DeleteAllRulesByTable(new MsgRule("", "", "", 0, -1, -1, -1, tp.TableName, column, AppInfo.CurrentEventType, ""));
            }
            // The renderer is told while the view is still in _Tables and still has its position.
            _Renderer.UpdateConnections(GraphicData(tp), ConnectionAction.Delete, 0, 0, pnlContainer, _Tables);
            _Tables.Remove(tp);
            tp.Dispose();
            AppInfo.CurrentRules.DeleteTable(tp.TableName);
            if (_parForm != null)
                _parForm.UpdateOutputAfterAddDeleteTable(tp.TableName, true);
            // The remaining tables move left to close the gap.
            PlaceTables();
        }

        private void cbTables_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_Loading || cbTables.SelectedItem == null)
                return;
            string name = cbTables.SelectedItem.ToString();
            // The picker works as a command. A table already shown is not added again.
            if (!TableExists(name) && AddTableToContainer(name))
            {
                // A new table can complete a foreign key with a table already shown, so the
                // colours are applied again.
                SetAllForeignKeysColor();
                ScrollToNew();
            }
            // The selection is reset so the same table can be picked again, and the flag stops the
            // reset from running this handler again.
            _Loading = true;
            cbTables.SelectedIndex = -1;
            _Loading = false;
        }

        public void ResetDbStructure()
        {
            // Only the views are cleared. The tables stay in CurrentRules, and the rule lines go
            // with the disposed views.
            foreach (DBTablePresentation tp in _Tables)
            {
                _Renderer.UpdateConnections(GraphicData(tp), ConnectionAction.Delete, 0, 0, pnlContainer, _Tables);
                tp.Dispose();
            }
            _Tables.Clear();
            pnlContainer.Invalidate();
        }

        /// <summary>
        /// Puts the tables in a row from the left, 40 pixels apart.
        /// </summary>
        private void PlaceTables()
        {
            // AutoScrollPosition is zero or negative once the panel scrolls, so adding it keeps
            // the 10-pixel margin in content coordinates. For example, scrolled 100 to the right,
            // X is -100 and the first table goes to -90.
            int left = 10 + pnlContainer.AutoScrollPosition.X;
            foreach (DBTablePresentation tp in _Tables)
            {
                tp.Location = new Point(left, 10 + pnlContainer.AutoScrollPosition.Y);
                // With two tables 170 pixels wide, their left edges are at 10 and 220.
                left += tp.Width + 40;
            }
            ResetAllDBConnectionsPositions();
        }

        public void ResetLeftPositions()
        {
            PlaceTables();
        }

        internal void TableMoved(DBTablePresentation tp)
        {
            // The scroll values are passed as well, because the table's Left and Top are relative
            // to the visible part of the panel.
            _Renderer.UpdateConnections(GraphicData(tp), ConnectionAction.Move, pnlContainer.VerticalScroll.Value,
                pnlContainer.HorizontalScroll.Value, pnlContainer, _Tables);
        }

        public void ResetAllDBConnectionsPositions()
        {
            _Renderer.ResetAllDBConnectionsPositions(pnlContainer, _Tables);
        }

        /// <summary>
        /// Key columns of foreign keys between tables of the pane are drawn blue.
        /// </summary>
        public void SetAllForeignKeysColor()
        {
            // Each foreign key is taken from the list of the table that holds it. It is coloured
            // only when both its parent table and its child table are in the pane.
            foreach (DBTablePresentation tp in _Tables)
            {
                if (tp.Table.FKList == null)
                    continue;
                foreach (ForeignKey fk in tp.Table.FKList)
                {
                    DBTablePresentation parent = FindTable(fk.ParentTableName);
                    DBTablePresentation child = FindTable(fk.FK_TableName);
                    if (parent != null && child != null)
                    {
                        parent.SetForeignKeyColumn(fk.PK_field);
                        child.SetForeignKeyColumn(fk.FK_field);
                    }
                }
            }
        }

        public void ScrollToNew()
        {
            // AddTableToContainer appends, so the last view in the list is the table added most
            // recently.
            if (_Tables.Count > 0)
                pnlContainer.ScrollControlIntoView(_Tables[_Tables.Count - 1]);
        }

        public void SetPaneVisibility(bool Visible)
        {
            pnlContainer.Visible = Visible;
        }

        /// <summary>
        /// The interactive outbound preview shows the values of the tables.
        /// </summary>
        public void SetLayout(bool Interactive)
        {
            _ShowValues = Interactive;
            // ShowValues changes each table's width, so PlaceTables spaces them again afterwards.
            foreach (DBTablePresentation tp in _Tables)
                tp.ShowValues(Interactive);
            PlaceTables();
        }

        public void MemoryCleanup()
        {
            _Renderer.MemoryCleanup();
        }

        #endregion

        #region Rules

        private string ToolTipLine(MessageNodeInfo node)
        {
            // The same text is built to add a line and to remove it, so removal depends on the two
            // strings being equal.
            return node.BuildToolTipText(_IsACK, AppInfo.CurrentDirection);
        }

        /// <summary>
        /// Marks the rule's column; false when its table or column is not in the pane.
        /// </summary>
        public bool AddRule(MessageNodeInfo node)
        {
            DBTablePresentation tp = FindTable(node.RuleInfo.TableName);
            // The rule is also skipped when the pane shows the table but the table has no column
            // of that name.
            if (tp == null || !tp.HasColumn(node.RuleInfo.TableField))
                return false;
            tp.AddRuleLine(node.RuleInfo.TableField, ToolTipLine(node));
            return true;
        }

        /// <summary>
        /// A rule without message field stands for all the rules of its column.
        /// </summary>
        public void DeleteRule(MsgRule rule)
        {
            DBTablePresentation tp = FindTable(rule.TableName);
            if (tp == null)
                return;
            if (rule.MessageField == "")
                tp.RemoveRuleLine(rule.TableField, null);
            else
                tp.RemoveRuleLine(rule.TableField, ToolTipLine(new MessageNodeInfo(0, 0, 0, "", "", rule.MessageField, rule.Alias, rule.Segment,
                    rule.TableName, rule.TableField, rule.Comment, rule.SequenceNum, rule.Component, rule.Repetition, rule.SubComponent, rule.EventType, "")));
        }

        public void SelectRulesInTheList(MsgRule rule)
        {
            // Passing null to the other tables clears their highlight, because no row is named
            // null.
            foreach (DBTablePresentation tp in _Tables)
                tp.Highlight(tp.TableName == rule.TableName ? rule.TableField : null);
            DBTablePresentation found = FindTable(rule.TableName);
            if (found != null)
                pnlContainer.ScrollControlIntoView(found);
        }

        /// <summary>
        /// A click on a column selects its first rule in the other panes.
        /// </summary>
        internal void ColumnClicked(DBTablePresentation tp, string Column)
        {
            if (_SelectRules == null || AppInfo.CurrentRules == null)
                return;
            // A placeholder with only the table and column set. The other panes still get a
            // selection when the column has no rule.
            MsgRule selected = new MsgRule("", "", "", 0, -1, -1, -1, tp.TableName, Column, AppInfo.CurrentEventType, "");
            foreach (MsgRule rule in CurrentRulesList)
            {
                if (rule.TableName == tp.TableName && rule.TableField == Column)
                {
                    selected = rule;
                    break;
                }
            }
            _SelectRules(selected, SelectionSource.FromDBTreeView);
        }

        /// <summary>
        /// An inbound field (or the whole message) dropped on a column becomes a rule.
        /// </summary>
        internal void ColumnDrop(DBTablePresentation tp, string Column, DragEventArgs e)
        {
            TreeNode node = e.Data.GetData(typeof(TreeNode)) as TreeNode;
            MessageNodeInfo info = node != null ? node.Tag as MessageNodeInfo : null;
            // Only tree nodes whose Tag is a MessageNodeInfo with a FieldType are accepted.
            // Outbound message rules are not made by dropping, so those drops are ignored unless
            // the pane edits ACK rules.
            if (info == null || info.FieldType == null || _AddRule == null || (!_IsACK && AppInfo.CurrentDirection != RulesDirection.Inbound))
                return;
            MsgRule ri = info.RuleInfo;
            // Copies the message side of the dragged rule and replaces its table and column with
            // the column it was dropped on.
            _AddRule(new MsgRule(ri.Alias, ri.Segment, ri.MessageField, ri.SequenceNum, ri.Component, ri.Repetition, ri.SubComponent,
                tp.TableName, Column, ri.EventType, ri.Comment), true, true, true);
        }

        #endregion

        #region Event and preview

        public void SetEnabledCheckBox()
        {
            // The flag stops CheckedChanged from marking the rules as edited when the box only
            // shows the current value.
            _Loading = true;
            chbEnabled.Checked = AppInfo.CurrentRules.Enabled;
            _Loading = false;
        }

        private void chbEnabled_CheckedChanged(object sender, EventArgs e)
        {
            if (_Loading || AppInfo.CurrentRules == null)
                return;
            AppInfo.CurrentRules.Enabled = chbEnabled.Checked;
            // The flag is set on the rules first, so UpdateEventTypeIfNeed copies it to the event
            // list before the form redraws that list.
            MessageHandling.UpdateEventTypeIfNeed();
            if (_parForm != null)
            {
                _parForm.SetEditedSavedValues(true);
                _parForm.RedrawEventList();
            }
        }

        /// <summary>
        /// Shows the row of the start table whose start field holds StartValue, and the rows of
        /// the tables joined to it by a foreign key; -1 clears the values.
        /// </summary>
        public void LoadValues(long StartValue)
        {
            DataRow start = null;
            string startTable = AppInfo.CurrentRules.StartTable;
            if (StartValue != -1 && startTable != "")
            {
                try
                {
                    // If this read fails, start stays null and every table's values are cleared.
                    start = DBService.GetOneDataRow(startTable, AppInfo.CurrentRules.StartField, StartValue.ToString());
                }
                catch (Exception)
                {
                }
            }
            foreach (DBTablePresentation tp in _Tables)
            {
                DataRow row = null;
                if (start != null)
                {
                    try
                    {
                        // A failure for one table clears only that table's values.
                        row = tp.TableName == startTable ? start : JoinedRow(tp.Table, DBService.FindTable(startTable), start);
                    }
                    catch (Exception)
                    {
                    }
                }
                tp.SetValues(row);
            }
        }

        private DataRow JoinedRow(TableEntry table, TableEntry startTable, DataRow start)
        {
            // First case: the table is a child of the start table. Its row is the one whose
            // foreign-key field holds the start row's key value.
            if (table.FKList != null)
            {
                foreach (ForeignKey fk in table.FKList)
                {
                    if (fk.ParentTableName == startTable.TableName && fk.FK_TableName == table.TableName)
                        return DBService.GetOneDataRow(table.TableName, fk.FK_field, start[fk.PK_field].ToString());
                }
            }
            // Second case: the start table refers to this table. For example, with Orders as the
            // start table and a foreign key on Patients.ID, the row comes from Patients where ID
            // equals the start row's foreign-key value. Only direct links count; otherwise the
            // result is null.
            if (startTable.FKList != null)
            {
                foreach (ForeignKey fk in startTable.FKList)
                {
                    if (fk.ParentTableName == table.TableName && fk.FK_TableName == startTable.TableName)
                        return DBService.GetOneDataRow(table.TableName, fk.PK_field, start[fk.FK_field].ToString());
                }
            }
            return null;
        }

        #endregion
    }
}
