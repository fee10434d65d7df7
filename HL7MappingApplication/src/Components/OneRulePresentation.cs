/*
 * Shows one mapping rule as a row of cells, or the caption row with column titles when it is built
 * without a rule. Build fills _Cells so that each index matches Captions and Widths, with index 0
 * always the check box. The caption row works out the column positions in ResizeComp(int), and
 * each rule row copies them with ResizeComp(Caption, width), so the rows line up under the titles.
 * When a text box loses focus, its edits are written back to the MsgRule. The check box tells the
 * list to mark every row in the caption row, and to update the delete button in a rule row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CommonControls;
using HL7MAPPING;
using HL7MappingApplication.BL;

namespace HL7MappingApplication.Components
{
    /// <summary>
    /// One row of the rules list: a check box to mark it for deletion, the message side (alias,
    /// segment, field, sequence number, editable component, repetition and sub-component), the
    /// table side and an editable comment. Built without a rule it is the caption row.
    /// </summary>
    public class OneRulePresentation : UserControl
    {
        /// <summary>
        /// Eleven columns, with the same indices in Captions, Widths and _Cells; column 0 is the
        /// check box and has no title.
        /// </summary>
        private static readonly string[] Captions = { "", "Alias", "Segment", "Field", "Seq", "Comp", "Rep", "SubComp", "Table", "Column", "Comment" };
        // Fixed widths (positive) and shares of the rest (negative, in percent).
        private static readonly int[] Widths = { 24, -15, -10, -20, 40, 45, 45, 60, -15, -15, -25 };
        // Columns that DICOM rules don't have.
        private static readonly int[] SegmentColumns = { 2, 4, 5, 6, 7 };

        /// <summary>
        /// Null in the caption row; a rule row always has a rule because its constructor puts an
        /// empty one in place of null.
        /// </summary>
        private MsgRule _Rule;
        /// <summary>
        /// Null in the caption row until SetRulesCaptionControl is called, so the handlers check it
        /// before use.
        /// </summary>
        private MessageRulesList _List;
        /// <summary>
        /// Chooses the unselected background, so rows alternate between white and the alternate
        /// colour.
        /// </summary>
        private bool _IsEven;
        private System.Windows.Forms.CheckBox chbSelect;
        /// <summary>
        /// Index 0 is chbSelect and indices 1 to 10 are the cells in caption order;
        /// UpdateRuleFromTextBoxes reads indices 5, 6, 7 and 10 directly.
        /// </summary>
        private List<Control> _Cells = new List<Control>();
        private System.Windows.Forms.Panel pnlBottomLine;
        /// <summary>
        /// Set by RestructureMessageControls or copied from the caption row; IsHidden uses it to
        /// drop the columns listed in SegmentColumns.
        /// </summary>
        private bool _DICOM;

        public bool DBValid { get; set; }
        public bool MsgValid { get; set; }

        public bool Selected
        {
            get { return chbSelect.Checked; }
        }

        public MsgRule Rule
        {
            get { return _Rule; }
        }

        /// <summary>
        /// The caption row: bold white labels on the caption background, starting at index 1 so the
        /// check box keeps its style; its check box marks or clears every row.
        /// </summary>
        public OneRulePresentation()
        {
            InitializeComponent();
            Build(null);
            BackColor = HL7UIDefinitions.CaptionBackground;
            for (int i = 1; i < _Cells.Count; i++)
            {
                _Cells[i].ForeColor = Color.White;
                _Cells[i].Font = new Font("Arial", 8.25F, FontStyle.Bold);
            }
            chbSelect.CheckedChanged += new System.EventHandler(this.chbSelectAll_CheckedChanged);
        }

        public OneRulePresentation(MsgRule rule, MessageRulesList list, bool isEven)
        {
            InitializeComponent();
            // The empty rule uses -1 for component, repetition and sub-component, and CellText
            // shows -1 as an empty box.
            _Rule = rule ?? new MsgRule("", "", "", 0, -1, -1, -1, "", "", AppInfo.CurrentEventType, "");
            _List = list;
            _IsEven = isEven;
            Build(_Rule);
            // Sets the alternating unselected background.
            ToggleSelection(false);
            chbSelect.CheckedChanged += new System.EventHandler(this.chbSelect_CheckedChanged);
            // Two inbound fields written to one column: the row is tinted as a warning.
            if (AppInfo.CurrentDirection == RulesDirection.Inbound && _Rule.TableName != "" && list.CheckTablesInList(this, _Rule) != null)
                SetTextBoxesColor(Color.Khaki);
            // Hides the DICOM-only-absent columns and lays the row out on its own widths; a later
            // ResizeComp(Caption, width) replaces that layout.
            RestructureMessageControls();
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.chbSelect = new System.Windows.Forms.CheckBox();
            this.pnlBottomLine = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // chbSelect
            // 
            this.chbSelect.Location = new System.Drawing.Point(5, 4);
            this.chbSelect.Name = "chbSelect";
            this.chbSelect.Size = new System.Drawing.Size(16, 16);
            // 
            // pnlBottomLine
            // 
            this.pnlBottomLine.BackColor = System.Drawing.Color.Silver;
            this.pnlBottomLine.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottomLine.Height = 1;
            this.pnlBottomLine.Name = "pnlBottomLine";
            this.pnlBottomLine.Visible = false;
            // 
            // OneRulePresentation
            // 
            this.Controls.Add(this.chbSelect);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Does nothing until the caption row has been given the list.
        /// </summary>
        private void chbSelectAll_CheckedChanged(object sender, EventArgs e)
        {
            if (_List != null)
                _List.SwitchAllSelectionForDeletingRules(chbSelect.Checked);
        }

        private void chbSelect_CheckedChanged(object sender, EventArgs e)
        {
            _List.SetDeleteButtonState();
        }

        /// <summary>
        /// The caption row is 30 high and has labels; a rule row is 24 high and has text boxes.
        /// Controls are created in Captions order, so the cell at index i always shows column i.
        /// </summary>
        private void Build(MsgRule rule)
        {
            DBValid = MsgValid = true;
            Height = rule == null ? 30 : 24;
            _Cells.Add(chbSelect);
            for (int i = 1; i < Captions.Length; i++)
            {
                Control cell;
                if (rule == null)
                {
                    Label lbl = new Label();
                    lbl.Text = Captions[i];
                    lbl.TextAlign = ContentAlignment.MiddleLeft;
                    lbl.Height = 30;
                    cell = lbl;
                }
                else
                {
                    TextBox txt = new TextBox();
                    txt.BorderStyle = BorderStyle.FixedSingle;
                    // && binds tighter than ||, so only Comp, Rep, SubComp (columns 5 to 7) and
                    // Comment (column 10) can be edited; Seq (column 4), for example, is
                    // read-only.
                    txt.ReadOnly = !(i >= 5 && i <= 7 || i == 10);
                    txt.Top = 2;
                    txt.Text = CellText(rule, i);
                    txt.Enter += new System.EventHandler(this.txt_Enter);
                    txt.Leave += new System.EventHandler(this.txt_Leave);
                    cell = txt;
                }
                _Cells.Add(cell);
                Controls.Add(cell);
            }
            Controls.Add(pnlBottomLine);
        }

        /// <summary>
        /// Focusing any box of a row reports that row's rule to the list as the selected one.
        /// </summary>
        private void txt_Enter(object sender, EventArgs e)
        {
            if (_List != null)
                _List.RuleSelected(_Rule);
        }

        private void txt_Leave(object sender, EventArgs e)
        {
            UpdateRuleFromTextBoxes();
        }

        /// <summary>
        /// Negative component, repetition or sub-component values mean "none" and are shown as an
        /// empty box; the default case serves column 10, the comment.
        /// </summary>
        private static string CellText(MsgRule rule, int i)
        {
            switch (i)
            {
                case 1: return MessageNodeInfo.GetMessageFieldNameFormatted(rule.Alias);
                case 2: return rule.Segment;
                case 3: return MessageNodeInfo.GetMessageFieldNameFormatted(rule.MessageField);
                case 4: return rule.SequenceNum.ToString();
                case 5: return rule.Component < 0 ? "" : rule.Component.ToString();
                case 6: return rule.Repetition < 0 ? "" : rule.Repetition.ToString();
                case 7: return rule.SubComponent < 0 ? "" : rule.SubComponent.ToString();
                case 8: return rule.TableName;
                case 9: return rule.TableField;
                default: return rule.Comment;
            }
        }

        /// <summary>
        /// Copies the component, repetition, sub-component (empty for none) and comment boxes into
        /// the rule; a change marks the mapping edited.
        /// </summary>
        public void UpdateRuleFromTextBoxes()
        {
            // The caption row has no rule, so nothing is written back from it.
            if (_Rule == null || _List == null)
                return;
            int comp = ToNumber(_Cells[5].Text), rep = ToNumber(_Cells[6].Text), sub = ToNumber(_Cells[7].Text);
            // Nothing changed, for example the boxes read "2", "", "" against stored values 2, -1,
            // -1 with the same comment, so the mapping is not marked edited.
            if (comp == _Rule.Component && rep == _Rule.Repetition && sub == _Rule.SubComponent && _Cells[10].Text == _Rule.Comment)
                return;
            _Rule.SetComponentRepetitionSubComponentInfo(comp, rep, sub);
            _Rule.Comment = _Cells[10].Text;
            // Rewrites the boxes from the rule so they show the stored values, for example " 03 "
            // comes back as "3".
            for (int i = 5; i <= 7; i++)
                _Cells[i].Text = CellText(_Rule, i);
            if (_List.ParForm != null)
                _List.ParForm.SetEditedSavedValues(true);
        }

        /// <summary>
        /// A blank, non-numeric or negative entry gives -1, which means "none": "" and "-2" both
        /// give -1, and " 4 " gives 4.
        /// </summary>
        private static int ToNumber(string Text)
        {
            int n;
            return int.TryParse(Text.Trim(), out n) && n >= 0 ? n : -1;
        }

        public void SetRulesCaptionControl(MessageRulesList list)
        {
            _List = list;
        }

        public void SetTextBoxesColor(Color color)
        {
            // Starts at 1 so the check box keeps its own colour.
            for (int i = 1; i < _Cells.Count; i++)
                _Cells[i].BackColor = color;
        }

        public void ToggleSelection(bool Select)
        {
            BackColor = Select ? HL7UIDefinitions.SelectedColor : _IsEven ? Color.White : HL7UIDefinitions.AltBackground;
        }

        public void SwitchSelectionForDelete(bool Select)
        {
            // Setting Checked raises CheckedChanged, so in a rule row this also updates the delete
            // button state.
            chbSelect.Checked = Select;
        }

        public void HideBottomLine()
        {
            pnlBottomLine.Visible = false;
        }

        public void ShowBottomLine()
        {
            pnlBottomLine.Visible = true;
        }

        /// <summary>
        /// DICOM rules have no segment, sequence number, component, repetition or sub-component.
        /// </summary>
        public void RestructureMessageControls()
        {
            // Columns 2, 4, 5, 6 and 7 are shown only when the current structure source is not
            // DICOM.
            _DICOM = MessageHandling.CurrentSource == StructureSource.DICOM;
            foreach (int i in SegmentColumns)
                _Cells[i].Visible = !_DICOM;
            ResizeComp(Width);
        }

        /// <summary>
        /// Lays the caption's columns out over the width.
        /// </summary>
        public void ResizeComp(int NewWidth)
        {
            Width = NewWidth;
            // Holds back 10 pixels and then subtracts the fixed widths of the visible columns; the
            // percentage columns share what is left. At width 1000 and not DICOM, 990 -
            // (24+40+45+45+60) = 776 remains.
            int rest = NewWidth - 10;
            for (int i = 0; i < _Cells.Count; i++)
            {
                if (!IsHidden(i) && Widths[i] > 0)
                    rest -= Widths[i];
            }
            int left = 0;
            for (int i = 0; i < _Cells.Count; i++)
            {
                if (IsHidden(i))
                    continue;
                // A percentage column gets its share of rest, with a minimum of 30 pixels: Alias
                // gets 776*15/100 = 116 and Comment gets 194.
                int width = Widths[i] > 0 ? Widths[i] : Math.Max(30, rest * -Widths[i] / 100);
                // The check box keeps its designer position, but its 24 pixels still move the next
                // column to the right; width - 2 leaves a 2-pixel gap between cells.
                if (i > 0)
                {
                    _Cells[i].Left = left;
                    _Cells[i].Width = width - 2;
                }
                left += width;
            }
        }

        private bool IsHidden(int Column)
        {
            return _DICOM && Array.IndexOf(SegmentColumns, Column) >= 0;
        }

        /// <summary>
        /// A rule row takes the columns of the caption row.
        /// </summary>
        public void ResizeComp(OneRulePresentation Caption, int NewWidth)
        {
            // Copies the caption row's DICOM flag, visibility and per-column left and width, so
            // the row matches the caption whatever its own widths give; both rows have the same 11
            // cells.
            Width = NewWidth;
            _DICOM = Caption._DICOM;
            for (int i = 1; i < _Cells.Count; i++)
            {
                _Cells[i].Visible = !IsHidden(i);
                _Cells[i].Left = Caption._Cells[i].Left;
                _Cells[i].Width = Caption._Cells[i].Width;
            }
        }
    }
}
