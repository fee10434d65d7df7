/*
 * Builds one Label for each column of its TableEntry, stacked under a caption docked at the top.
 * It keeps the rule tooltip lines of each column and the values of the preview row, and
 * RefreshRows redraws every label from that state after each change. Mouse and drag events of the
 * caption and the rows go to the owning DBStructure, which turns them into moves, selections, rule
 * drops and removal. Row positions come from CaptionHeight and RowHeight, and FieldPositions uses
 * the same formula so the foreign-key lines meet the rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using CommonControls;
using DAL;

namespace HL7MappingApplication.Components
{
    /// <summary>
    /// One table of the database pane: a caption (dragged to move the table, with a button to
    /// remove it) and a row a column. Columns with rules are shaded and list them in the tooltip;
    /// the interactive preview shows the values of its row.
    /// </summary>
    public class DBTablePresentation : Panel
    {
        /// <summary>
        /// Row i starts at 22 + 18 × i. For i = 2 that is 58, and its middle, used by
        /// FieldPositions, is 67.
        /// </summary>
        public const int CaptionHeight = 22;
        public const int RowHeight = 18;

        private TableEntry _Table;
        private DBStructure _Owner;
        private System.Windows.Forms.Label lblCaption;
        private System.Windows.Forms.Button btnRemove;
        private List<Label> _Rows = new List<Label>();
        /// <summary>
        /// Maps a column name to its tooltip lines, one for each rule. A key that is present means
        /// the column is shaded.
        /// </summary>
        private Dictionary<string, List<string>> _RuleLines = new Dictionary<string, List<string>>();
        /// <summary>
        /// Maps a column name to the text of that column in the preview row.
        /// </summary>
        private Dictionary<string, string> _Values = new Dictionary<string, string>();
        /// <summary>
        /// The point where the mouse went down, in the coordinates of the pressed control. Moving
        /// the caption and dragging a row both use it.
        /// </summary>
        private Point _DragStart;
        private bool _ShowValues;

        public string TableName
        {
            get { return _Table.TableName; }
        }

        public TableEntry Table
        {
            get { return _Table; }
        }

        /// <summary>
        /// Middle of each column's row, from the top of the table, where its foreign-key lines end.
        /// </summary>
        public List<FieldPosition> FieldPositions
        {
            get
            {
                List<FieldPosition> positions = new List<FieldPosition>();
                for (int i = 0; i < _Rows.Count; i++)
                    positions.Add(new FieldPosition(_Rows[i].Name, CaptionHeight + i * RowHeight + RowHeight / 2));
                return positions;
            }
        }

        public DBTablePresentation(TableEntry Table, DBStructure Owner)
        {
            InitializeComponent();
            _Table = Table;
            _Owner = Owner;
            lblCaption.Text = Table.TableName;
            for (int i = 0; i < Table.ColumnsList.Count; i++)
            {
                Label row = new Label();
                row.Name = Table.ColumnsList[i].ColumnName;
                // The rows are placed by hand under the space that the docked caption takes up.
                row.Location = new Point(0, CaptionHeight + i * RowHeight);
                row.Height = RowHeight;
                row.AllowDrop = true;
                row.TextAlign = ContentAlignment.MiddleLeft;
                row.AutoEllipsis = true;
                row.MouseDown += new System.Windows.Forms.MouseEventHandler(this.row_MouseDown);
                row.MouseMove += new System.Windows.Forms.MouseEventHandler(this.row_MouseMove);
                row.MouseUp += new System.Windows.Forms.MouseEventHandler(this.row_MouseUp);
                row.DragEnter += new System.Windows.Forms.DragEventHandler(this.row_DragEnter);
                row.DragDrop += new System.Windows.Forms.DragEventHandler(this.row_DragDrop);
                _Rows.Add(row);
                Controls.Add(row);
            }
            Controls.Add(lblCaption);
            // The height fits the caption and every row, plus two pixels.
            Height = CaptionHeight + _Rows.Count * RowHeight + 2;
            // Sets the starting width of 170 and fills the texts; DBStructure then applies its own
            // setting.
            ShowValues(false);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.lblCaption = new System.Windows.Forms.Label();
            this.btnRemove = new System.Windows.Forms.Button();
            this.lblCaption.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblCaption
            // 
            this.lblCaption.BackColor = HL7UIDefinitions.CaptionBackground;
            this.lblCaption.Controls.Add(this.btnRemove);
            this.lblCaption.Cursor = System.Windows.Forms.Cursors.SizeAll;
            this.lblCaption.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblCaption.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            this.lblCaption.ForeColor = System.Drawing.Color.White;
            this.lblCaption.Height = CaptionHeight;
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblCaption.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lblCaption_MouseDown);
            this.lblCaption.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lblCaption_MouseMove);
            // 
            // btnRemove
            // 
            this.btnRemove.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnRemove.FlatAppearance.BorderSize = 0;
            this.btnRemove.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRemove.ForeColor = System.Drawing.Color.White;
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Text = "x";
            this.btnRemove.Width = 20;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // DBTablePresentation
            // 
            this.BackColor = System.Drawing.Color.White;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblCaption.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private void btnRemove_Click(object sender, EventArgs e)
        {
            _Owner.RemoveTable(this);
        }

        private void lblCaption_MouseDown(object sender, MouseEventArgs e)
        {
            _DragStart = e.Location;
        }

        private void lblCaption_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            // The caption does not move inside the panel, so the mouse offset from the press point
            // is the table's move. It is clamped at 0 so the table stays right of and below the
            // panel's origin.
            Location = new Point(Math.Max(0, Left + e.X - _DragStart.X), Math.Max(0, Top + e.Y - _DragStart.Y));
            // The lines are updated on every mouse move while dragging.
            _Owner.TableMoved(this);
        }

        private void row_MouseDown(object sender, MouseEventArgs e)
        {
            _DragStart = e.Location;
        }

        /// <summary>
        /// A column dragged onto an outbound field or the start point carries its table and column
        /// as the rule of a MessageNodeInfo.
        /// </summary>
        private void row_MouseMove(object sender, MouseEventArgs e)
        {
            // A 5-pixel threshold, measured as horizontal plus vertical distance, keeps a click
            // from starting a drag. For example, 3 right and 1 down adds up to 4, so no drag
            // starts.
            if (e.Button != MouseButtons.Left || Math.Abs(e.X - _DragStart.X) + Math.Abs(e.Y - _DragStart.Y) < 5)
                return;
            // Only the table and column are set. The data is not a TreeNode, so the rows of this
            // pane refuse it in row_DragEnter.
            DoDragDrop(new MessageNodeInfo(0, 0, 0, "", "", "", "", "", TableName, ((Label)sender).Name, "", 0, -1, -1, -1, "", ""),
                DragDropEffects.Move);
        }

        private void row_MouseUp(object sender, MouseEventArgs e)
        {
            // The mouse button is released without a drag, so this counts as a click on the
            // column.
            _Owner.ColumnClicked(this, ((Label)sender).Name);
        }

        private void row_DragEnter(object sender, DragEventArgs e)
        {
            // Only tree-view nodes can be dropped here; ColumnDrop checks their contents.
            e.Effect = e.Data.GetDataPresent(typeof(TreeNode)) ? DragDropEffects.Move : DragDropEffects.None;
        }

        private void row_DragDrop(object sender, DragEventArgs e)
        {
            _Owner.ColumnDrop(this, ((Label)sender).Name, e);
        }

        public bool HasColumn(string ColumnName)
        {
            return _Table.FindColumnByName(ColumnName) != null;
        }

        public IEnumerable<string> ColumnsWithRules
        {
            // Returns a copy, so callers can remove rule lines while they loop over it.
            get { return new List<string>(_RuleLines.Keys); }
        }

        public void AddRuleLine(string ColumnName, string Line)
        {
            // Duplicate lines are kept separately, one for each rule.
            if (!_RuleLines.ContainsKey(ColumnName))
                _RuleLines[ColumnName] = new List<string>();
            _RuleLines[ColumnName].Add(Line);
            RefreshRows();
        }

        /// <summary>
        /// Removes one line of the column; a null line removes them all.
        /// </summary>
        public void RemoveRuleLine(string ColumnName, string Line)
        {
            if (!_RuleLines.ContainsKey(ColumnName))
                return;
            if (Line != null)
                _RuleLines[ColumnName].Remove(Line);
            // An empty list is dropped, so the column is no longer shaded or listed in
            // ColumnsWithRules.
            if (Line == null || _RuleLines[ColumnName].Count == 0)
                _RuleLines.Remove(ColumnName);
            RefreshRows();
        }

        public void Highlight(string ColumnName)
        {
            foreach (Label row in _Rows)
                row.BorderStyle = row.Name == ColumnName ? BorderStyle.FixedSingle : BorderStyle.None;
        }

        public void SetForeignKeyColumn(string ColumnName)
        {
            foreach (Label row in _Rows)
            {
                // Only sets blue; nothing here turns a row back to its plain colour.
                if (row.Name == ColumnName)
                    row.ForeColor = Color.Blue;
            }
        }

        public void ShowValues(bool Show)
        {
            _ShowValues = Show;
            // RefreshRows then sizes each label to the new width minus 2.
            Width = Show ? 240 : 170;
            RefreshRows();
        }

        /// <summary>
        /// The values of the row shown in the preview; null clears them.
        /// </summary>
        public void SetValues(DataRow Row)
        {
            _Values.Clear();
            if (Row != null)
            {
                // Values are stored by the row's column names. Labels with no matching value show
                // only the column name.
                foreach (DataColumn col in Row.Table.Columns)
                    _Values[col.ColumnName] = Row[col].ToString();
            }
            RefreshRows();
        }

        private void RefreshRows()
        {
            foreach (Label row in _Rows)
            {
                string value;
                row.Width = Width - 2;
                // With the preview on, a row reads for example " PatientID = 42".
                row.Text = " " + row.Name + (_ShowValues && _Values.TryGetValue(row.Name, out value) ? " = " + value : "");
                List<string> lines;
                bool inUse = _RuleLines.TryGetValue(row.Name, out lines);
                row.BackColor = inUse ? HL7UIDefinitions.InUseColor : Color.White;
                row.Font = new Font("Arial", 8.25F, inUse ? FontStyle.Bold : FontStyle.Regular);
                // The rule lines of a column are joined one per line. A column without rules gets
                // an empty tooltip.
                _Owner.SetToolTip(row, inUse ? string.Join("\r\n", lines.ToArray()) : "");
            }
        }
    }
}
