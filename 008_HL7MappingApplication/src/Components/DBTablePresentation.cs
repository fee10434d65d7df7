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
        public const int CaptionHeight = 22;
        public const int RowHeight = 18;

        private TableEntry _Table;
        private DBStructure _Owner;
        private Label lblCaption;
        private List<Label> _Rows = new List<Label>();
        private Dictionary<string, List<string>> _RuleLines = new Dictionary<string, List<string>>();
        private Dictionary<string, string> _Values = new Dictionary<string, string>();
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
            _Table = Table;
            _Owner = Owner;
            BorderStyle = BorderStyle.FixedSingle;
            BackColor = Color.White;
            lblCaption = new Label { Text = Table.TableName, Dock = DockStyle.Top, Height = CaptionHeight, BackColor = HL7UIDefinitions.CaptionBackground,
                ForeColor = Color.White, Font = new Font("Arial", 9F, FontStyle.Bold), TextAlign = ContentAlignment.MiddleLeft, Cursor = Cursors.SizeAll };
            Button btnRemove = new Button { Text = "x", Dock = DockStyle.Right, Width = 20, FlatStyle = FlatStyle.Flat, ForeColor = Color.White };
            btnRemove.FlatAppearance.BorderSize = 0;
            btnRemove.Click += delegate { _Owner.RemoveTable(this); };
            lblCaption.Controls.Add(btnRemove);
            lblCaption.MouseDown += delegate(object sender, MouseEventArgs e) { _DragStart = e.Location; };
            lblCaption.MouseMove += lblCaption_MouseMove;
            for (int i = 0; i < Table.ColumnsList.Count; i++)
            {
                Label row = new Label { Name = Table.ColumnsList[i].ColumnName, Location = new Point(0, CaptionHeight + i * RowHeight),
                    Height = RowHeight, AllowDrop = true, TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true };
                row.MouseDown += delegate(object sender, MouseEventArgs e) { _DragStart = e.Location; };
                row.MouseMove += row_MouseMove;
                row.MouseUp += delegate(object sender, MouseEventArgs e) { _Owner.ColumnClicked(this, ((Label)sender).Name); };
                row.DragEnter += delegate(object sender, DragEventArgs e) { e.Effect = e.Data.GetDataPresent(typeof(TreeNode)) ? DragDropEffects.Move : DragDropEffects.None; };
                row.DragDrop += delegate(object sender, DragEventArgs e) { _Owner.ColumnDrop(this, ((Label)sender).Name, e); };
                _Rows.Add(row);
                Controls.Add(row);
            }
            Controls.Add(lblCaption);
            Height = CaptionHeight + _Rows.Count * RowHeight + 2;
            ShowValues(false);
        }

        private void lblCaption_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            Location = new Point(Math.Max(0, Left + e.X - _DragStart.X), Math.Max(0, Top + e.Y - _DragStart.Y));
            _Owner.TableMoved(this);
        }

        /// <summary>
        /// A column dragged onto an outbound field or the start point carries its table and column
        /// as the rule of a MessageNodeInfo.
        /// </summary>
        private void row_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || Math.Abs(e.X - _DragStart.X) + Math.Abs(e.Y - _DragStart.Y) < 5)
                return;
            DoDragDrop(new MessageNodeInfo(0, 0, 0, "", "", "", "", "", TableName, ((Label)sender).Name, "", 0, -1, -1, -1, "", ""),
                DragDropEffects.Move);
        }

        public bool HasColumn(string ColumnName)
        {
            return _Table.FindColumnByName(ColumnName) != null;
        }

        public IEnumerable<string> ColumnsWithRules
        {
            get { return new List<string>(_RuleLines.Keys); }
        }

        public void AddRuleLine(string ColumnName, string Line)
        {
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
                if (row.Name == ColumnName)
                    row.ForeColor = Color.Blue;
            }
        }

        public void ShowValues(bool Show)
        {
            _ShowValues = Show;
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
                row.Text = " " + row.Name + (_ShowValues && _Values.TryGetValue(row.Name, out value) ? " = " + value : "");
                List<string> lines;
                bool inUse = _RuleLines.TryGetValue(row.Name, out lines);
                row.BackColor = inUse ? HL7UIDefinitions.InUseColor : Color.White;
                row.Font = new Font("Arial", 8.25F, inUse ? FontStyle.Bold : FontStyle.Regular);
                _Owner.SetToolTip(row, inUse ? string.Join("\r\n", lines.ToArray()) : "");
            }
        }
    }
}
