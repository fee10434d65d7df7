using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Xml;
using DAL;
using HL7MAPPING;
using HL7MappingApplication.BL;
using CommonControls;
using System.Drawing;

namespace HL7MappingApplication.Components
{
    /// <summary>
    /// Its behaviour depends on whether MessageStructureInit received a parent form and whether it
    /// was called with IsACK; most parent callbacks are skipped when there is no parent form.
    /// </summary>
    public class MessageStructure : UserControl, IStructureView
    {
        #region Controls

        /// <summary>
        /// Owns the tooltip and the timer, and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Panel pnlCaption;
        private Label lblCurrentType;
        private Label lblMsgStruct;
        private Label lblDescription;
        private HL7IconButton btnViewMsgStruct;
        private HL7ComboBox cbMsgList;
        private TreeView tvStruct;
        private PictureBox pbInbound;
        private Label lblInbound;
        private ToolTip toolTip1;
        private Panel pnlResp;
        private Button btnGoto;
        private Label lblResp;
        private HL7ComboBox cmbDICOMDefinitions;
        private Panel pnlInteractivePreview;
        private MaskedTextBox txtxStartPoint;
        private CheckBox chbIsInteractive;
        private Label lblStartValue;
        private SplitContainer spMain;
        private MessageTextView messageTextView;
        private SplitContainer spMessage;
        private System.Windows.Forms.Timer tmrMain;
        private MessageStructureView messageStructureView;
        private Panel pnlBottomLine;
        private Panel pnlLeft;
        private Label lblMessageStructure;
        private Label lblEventStructrure;

        #endregion

        #region Fields

        /// <summary>
        /// Null when initialised without a parent form; this turns off drag and drop, constant
        /// editing, rule-list syncing and saving on type change, and selects the ACK event list.
        /// </summary>
        MainFrm _parForm;
        /// <summary>
        /// Per-segment field counter used while building the tree: reset to 1 at each non-field
        /// node, so fields are numbered from 1 within each segment.
        /// </summary>
        private int _CurFldNum;
        /// <summary>
        /// Running field counter across the whole structure, never reset during one load; stored as
        /// the total index in each field node's info.
        /// </summary>
        private int _TotalFldNum;
        /// <summary>
        /// Field tree nodes (those built from elements with a type attribute) collected during
        /// loading; FindFieldNodeByAliasSegmentField searches only this list, so the root and the
        /// Field Separator node are not in it.
        /// </summary>
        private List<TreeNode> _fieldNodes;
        /// <summary>
        /// When empty, AddRule and DeleteRule build an arrow marker from the current direction
        /// instead; whether it is empty is also passed to BuildToolTipText as a flag.
        /// </summary>
        private string _DirectionText = "";
        /// <summary>
        /// Set by a single click on a tagged node and checked by the double-click handler, which
        /// WinForms raises after the click.
        /// </summary>
        private bool _DoubleClicked; 
        private LoadRulesForEventTypeHandler _LoadRulesForEventTypeHandler;
        private ClearRulesHandler _ClearRulesHandler;
        /// <summary>
        /// Event entries used only for drawing combo box items; must be set through
        /// UpdateEventTypesList before the list is drawn.
        /// </summary>
        List<EventEntry> _events;
        /// <summary>
        /// Created only outside ACK mode; routes a built preview message to the text and structure
        /// views.
        /// </summary>
        vmMediator _mediator;
        /// <summary>
        /// Event-type view over tvStruct, created only outside ACK mode; the null checks on it keep
        /// ACK mode away from the preview.
        /// </summary>
        vmEventTypeStructure _EvTypeView;

        #endregion

        #region Properties

        /// <summary>
        /// Throws NullReferenceException when the combo box has no selection.
        /// </summary>
        public string SelectedEventType
        {
            get { return cbMsgList.SelectedValue.ToString(); }
        }
        public string DirectionText
        {
            get { return _DirectionText; }
            set { _DirectionText = value; }
        }
        /// <summary>
        /// Called after a tree loads successfully, with the rules to show, which are null when
        /// loading from a selection change.
        /// </summary>
        public LoadRulesForEventTypeHandler LoadRulesForEventTypeParent
        {
            get { return _LoadRulesForEventTypeHandler; }
            set { _LoadRulesForEventTypeHandler = value; }
        }
        /// <summary>
        /// Called before each tree load and when the selection is cleared, so the parent drops the
        /// rules of the previous type.
        /// </summary>
        public ClearRulesHandler ClearRulesParent
        {
            get { return _ClearRulesHandler; }
            set { _ClearRulesHandler = value; }
        }

        #endregion
        
        #region Constructors

        /// <summary>
        /// _DoubleClicked starts false, so a double click before any single click does nothing.
        /// </summary>
        public MessageStructure()
        {
            InitializeComponent();

            _DoubleClicked = false;
        }

        #endregion

        #region Designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout: the caption panel on top holds both selectors, the edit button, the direction
        /// icon, the response panel and the interactive preview bar; below it spMain splits the
        /// structure area from the text preview, and spMessage stacks the output structure view
        /// above the event tree.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tvStruct = new TreeView();
            this.pnlCaption = new Panel();
            this.pnlBottomLine = new Panel();
            this.cbMsgList = new HL7ComboBox();
            this.cmbDICOMDefinitions = new HL7ComboBox();
            this.btnViewMsgStruct = new HL7IconButton();
            this.pnlInteractivePreview = new Panel();
            this.chbIsInteractive = new CheckBox();
            this.txtxStartPoint = new MaskedTextBox();
            this.lblStartValue = new Label();
            this.pnlResp = new Panel();
            this.btnGoto = new Button();
            this.lblResp = new Label();
            this.pbInbound = new PictureBox();
            this.lblInbound = new Label();
            this.lblDescription = new Label();
            this.lblCurrentType = new Label();
            this.lblMsgStruct = new Label();
            this.toolTip1 = new ToolTip(this.components);
            this.spMain = new SplitContainer();
            this.spMessage = new SplitContainer();
            this.messageStructureView = new MessageStructureView();
            this.lblMessageStructure = new Label();
            this.lblEventStructrure = new Label();
            this.pnlLeft = new Panel();
            this.messageTextView = new MessageTextView();
            this.tmrMain = new System.Windows.Forms.Timer(this.components);
            this.pnlCaption.SuspendLayout();
            this.pnlInteractivePreview.SuspendLayout();
            this.pnlResp.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbInbound)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spMain)).BeginInit();
            this.spMain.Panel1.SuspendLayout();
            this.spMain.Panel2.SuspendLayout();
            this.spMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spMessage)).BeginInit();
            this.spMessage.Panel1.SuspendLayout();
            this.spMessage.Panel2.SuspendLayout();
            this.spMessage.SuspendLayout();
            this.SuspendLayout();
            // 
            // tvStruct
            // 
            this.tvStruct.AllowDrop = true;
            this.tvStruct.BackColor = Color.White;
            this.tvStruct.BorderStyle = BorderStyle.None;
            this.tvStruct.Dock = DockStyle.Fill;
            this.tvStruct.HideSelection = false;
            this.tvStruct.HotTracking = true;
            this.tvStruct.ImeMode = ImeMode.NoControl;
            this.tvStruct.Location = new Point(0, 30);
            this.tvStruct.Name = "tvStruct";
            this.tvStruct.ShowNodeToolTips = true;
            this.tvStruct.Size = new Size(313, 111);
            this.tvStruct.TabIndex = 0;
            this.tvStruct.AfterSelect += new TreeViewEventHandler(this.tvStruct_AfterSelect);
            this.tvStruct.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.tvStruct_NodeMouseClick);
            this.tvStruct.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(this.tvStruct_NodeMouseDoubleClick);
            this.tvStruct.DragDrop += new DragEventHandler(this.tvStruct_DragDrop);
            // 
            // pnlCaption
            // 
            this.pnlCaption.BackColor = Color.White;
            this.pnlCaption.Controls.Add(this.pnlBottomLine);
            this.pnlCaption.Controls.Add(this.cbMsgList);
            this.pnlCaption.Controls.Add(this.cmbDICOMDefinitions);
            this.pnlCaption.Controls.Add(this.btnViewMsgStruct);
            this.pnlCaption.Controls.Add(this.pnlInteractivePreview);
            this.pnlCaption.Controls.Add(this.pnlResp);
            this.pnlCaption.Controls.Add(this.pbInbound);
            this.pnlCaption.Controls.Add(this.lblInbound);
            this.pnlCaption.Controls.Add(this.lblDescription);
            this.pnlCaption.Controls.Add(this.lblCurrentType);
            this.pnlCaption.Controls.Add(this.lblMsgStruct);
            this.pnlCaption.Dock = DockStyle.Top;
            this.pnlCaption.Location = new Point(0, 0);
            this.pnlCaption.Margin = new Padding(0);
            this.pnlCaption.Name = "pnlCaption";
            this.pnlCaption.Size = new Size(564, 82);
            this.pnlCaption.TabIndex = 23;
            // 
            // pnlBottomLine
            // 
            this.pnlBottomLine.BackColor = Color.Black;
            this.pnlBottomLine.Dock = DockStyle.Bottom;
            this.pnlBottomLine.Location = new Point(0, 81);
            this.pnlBottomLine.Name = "pnlBottomLine";
            this.pnlBottomLine.Size = new Size(564, 1);
            this.pnlBottomLine.TabIndex = 31;
            // 
            // cbMsgList
            // 
            this.cbMsgList.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.cbMsgList.DrawMode = DrawMode.OwnerDrawVariable;
            this.cbMsgList.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbMsgList.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 204);
            this.cbMsgList.ForeColor = Color.White;
            this.cbMsgList.FormattingEnabled = true;
            this.cbMsgList.GetItemValuesHandler = null;
            this.cbMsgList.Location = new Point(256, 10);
            this.cbMsgList.Margin = new Padding(0);
            this.cbMsgList.MaxDropDownItems = 25;
            this.cbMsgList.Name = "cbMsgList";
            this.cbMsgList.Size = new Size(100, 22);
            this.cbMsgList.TabIndex = 20;
            this.toolTip1.SetToolTip(this.cbMsgList, "Select the event type to create a mapping rule for");
            // 
            // cmbDICOMDefinitions
            // 
            this.cmbDICOMDefinitions.DrawMode = DrawMode.OwnerDrawVariable;
            this.cmbDICOMDefinitions.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbDICOMDefinitions.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 204);
            this.cmbDICOMDefinitions.ForeColor = Color.White;
            this.cmbDICOMDefinitions.FormattingEnabled = true;
            this.cmbDICOMDefinitions.GetItemValuesHandler = null;
            this.cmbDICOMDefinitions.Location = new Point(254, 10);
            this.cmbDICOMDefinitions.Margin = new Padding(0);
            this.cmbDICOMDefinitions.MaxDropDownItems = 25;
            this.cmbDICOMDefinitions.Name = "cmbDICOMDefinitions";
            this.cmbDICOMDefinitions.Size = new Size(146, 22);
            this.cmbDICOMDefinitions.TabIndex = 29;
            this.toolTip1.SetToolTip(this.cmbDICOMDefinitions, "Select the DICOM definition to create a mapping rule\r\n");
            this.cmbDICOMDefinitions.Visible = false;
            // 
            // btnViewMsgStruct
            // 
            this.btnViewMsgStruct.BackColor = Color.FromArgb(212, 212, 212);
            this.btnViewMsgStruct.Cursor = Cursors.Hand;
            this.btnViewMsgStruct.FlatAppearance.BorderSize = 0;
            this.btnViewMsgStruct.FlatAppearance.MouseDownBackColor = Color.FromArgb(196, 196, 196);
            this.btnViewMsgStruct.FlatAppearance.MouseOverBackColor = Color.FromArgb(204, 204, 204);
            this.btnViewMsgStruct.FlatStyle = FlatStyle.Flat;
            this.btnViewMsgStruct.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 204);
            this.btnViewMsgStruct.ForeColor = Color.FromArgb(51, 51, 51);
            this.btnViewMsgStruct.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnViewMsgStruct.Location = new Point(402, 6);
            this.btnViewMsgStruct.Name = "btnViewMsgStruct";
            this.btnViewMsgStruct.Size = new Size(41, 27);
            this.btnViewMsgStruct.TabIndex = 19;
            this.btnViewMsgStruct.Text = "Edit";
            this.btnViewMsgStruct.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnViewMsgStruct.UseVisualStyleBackColor = false;
            this.btnViewMsgStruct.Visible = false;
            this.btnViewMsgStruct.Click += new EventHandler(this.btnViewMsgStruct_Click);
            // 
            // pnlInteractivePreview
            // 
            this.pnlInteractivePreview.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.pnlInteractivePreview.BackColor = Color.FromArgb(80, 115, 142);
            this.pnlInteractivePreview.Controls.Add(this.chbIsInteractive);
            this.pnlInteractivePreview.Controls.Add(this.txtxStartPoint);
            this.pnlInteractivePreview.Controls.Add(this.lblStartValue);
            this.pnlInteractivePreview.Location = new Point(5, 47);
            this.pnlInteractivePreview.Name = "pnlInteractivePreview";
            this.pnlInteractivePreview.Size = new Size(556, 25);
            this.pnlInteractivePreview.TabIndex = 30;
            // 
            // chbIsInteractive
            // 
            this.chbIsInteractive.Checked = true;
            this.chbIsInteractive.CheckState = CheckState.Checked;
            this.chbIsInteractive.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
            this.chbIsInteractive.ForeColor = Color.White;
            this.chbIsInteractive.Location = new Point(7, 4);
            this.chbIsInteractive.Name = "chbIsInteractive";
            this.chbIsInteractive.Size = new Size(119, 17);
            this.chbIsInteractive.TabIndex = 6;
            this.chbIsInteractive.Text = "Interactive preview";
            this.chbIsInteractive.UseVisualStyleBackColor = true;
            this.chbIsInteractive.CheckedChanged += new EventHandler(this.chbIsInteractive_CheckedChanged);
            // 
            // txtxStartPoint
            // 
            this.txtxStartPoint.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
            this.txtxStartPoint.Location = new Point(320, 3);
            this.txtxStartPoint.Margin = new Padding(0);
            this.txtxStartPoint.Mask = "000000000000";
            this.txtxStartPoint.Name = "txtxStartPoint";
            this.txtxStartPoint.PromptChar = ' ';
            this.txtxStartPoint.Size = new Size(76, 20);
            this.txtxStartPoint.TabIndex = 4;
            this.txtxStartPoint.MouseClick += new MouseEventHandler(this.txtxStartPoint_MouseClick);
            this.txtxStartPoint.TextChanged += new EventHandler(this.txtxStartPoint_TextChanged);
            // 
            // lblStartValue
            // 
            this.lblStartValue.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
            this.lblStartValue.ForeColor = Color.White;
            this.lblStartValue.Location = new Point(135, 0);
            this.lblStartValue.Margin = new Padding(0);
            this.lblStartValue.Name = "lblStartValue";
            this.lblStartValue.Size = new Size(182, 25);
            this.lblStartValue.TabIndex = 5;
            this.lblStartValue.Text = "Value of the start point field:";
            this.lblStartValue.TextAlign = ContentAlignment.MiddleRight;
            // 
            // pnlResp
            // 
            this.pnlResp.Controls.Add(this.btnGoto);
            this.pnlResp.Controls.Add(this.lblResp);
            this.pnlResp.Location = new Point(5, 51);
            this.pnlResp.Name = "pnlResp";
            this.pnlResp.Size = new Size(217, 20);
            this.pnlResp.TabIndex = 28;
            this.pnlResp.Visible = false;
            // 
            // btnGoto
            // 
            this.btnGoto.Location = new Point(121, 0);
            this.btnGoto.Name = "btnGoto";
            this.btnGoto.Size = new Size(76, 20);
            this.btnGoto.TabIndex = 1;
            this.btnGoto.Text = "Go to source";
            this.btnGoto.UseVisualStyleBackColor = true;
            this.btnGoto.Click += new EventHandler(this.btnGoto_Click);
            // 
            // lblResp
            // 
            this.lblResp.AutoSize = true;
            this.lblResp.Location = new Point(4, 4);
            this.lblResp.Name = "lblResp";
            this.lblResp.Size = new Size(115, 13);
            this.lblResp.TabIndex = 0;
            this.lblResp.Text = "Response for QRYA01";
            // 
            // pbInbound
            // 
            this.pbInbound.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.pbInbound.Image = Properties.Resources.arrow_right;
            this.pbInbound.Location = new Point(530, 0);
            this.pbInbound.Margin = new Padding(0);
            this.pbInbound.Name = "pbInbound";
            this.pbInbound.Size = new Size(34, 20);
            this.pbInbound.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pbInbound.TabIndex = 23;
            this.pbInbound.TabStop = false;
            this.toolTip1.SetToolTip(this.pbInbound, "Inbound messages are recieved from network or file system and inserted into the database");
            this.pbInbound.Visible = false;
            // 
            // lblInbound
            // 
            this.lblInbound.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.lblInbound.BackColor = Color.Transparent;
            this.lblInbound.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, 204);
            this.lblInbound.ForeColor = Color.RoyalBlue;
            this.lblInbound.Location = new Point(474, -1);
            this.lblInbound.Margin = new Padding(0);
            this.lblInbound.Name = "lblInbound";
            this.lblInbound.Size = new Size(59, 19);
            this.lblInbound.TabIndex = 27;
            this.lblInbound.Text = "Inbound";
            this.lblInbound.TextAlign = ContentAlignment.MiddleCenter;
            this.lblInbound.Visible = false;
            // 
            // lblDescription
            // 
            this.lblDescription.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.lblDescription.AutoSize = true;
            this.lblDescription.Location = new Point(431, 55);
            this.lblDescription.Margin = new Padding(0);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new Size(58, 13);
            this.lblDescription.TabIndex = 21;
            this.lblDescription.Text = "Event type";
            this.lblDescription.Visible = false;
            // 
            // lblCurrentType
            // 
            this.lblCurrentType.ForeColor = Color.Red;
            this.lblCurrentType.Location = new Point(2, 29);
            this.lblCurrentType.Margin = new Padding(0);
            this.lblCurrentType.Name = "lblCurrentType";
            this.lblCurrentType.Size = new Size(16, 23);
            this.lblCurrentType.TabIndex = 22;
            // 
            // lblMsgStruct
            // 
            this.lblMsgStruct.BackColor = Color.White;
            this.lblMsgStruct.Dock = DockStyle.Top;
            this.lblMsgStruct.Font = new Font("Arial", 11.25F, FontStyle.Bold, GraphicsUnit.Point, 204);
            this.lblMsgStruct.ForeColor = Color.Black;
            this.lblMsgStruct.Location = new Point(0, 0);
            this.lblMsgStruct.Margin = new Padding(0);
            this.lblMsgStruct.Name = "lblMsgStruct";
            this.lblMsgStruct.Size = new Size(564, 42);
            this.lblMsgStruct.TabIndex = 0;
            this.lblMsgStruct.Text = "  Messages structure of event type";
            this.lblMsgStruct.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // spMain
            // 
            this.spMain.BackColor = Color.White;
            this.spMain.Dock = DockStyle.Fill;
            this.spMain.Location = new Point(0, 82);
            this.spMain.Name = "spMain";
            this.spMain.Panel1.Controls.Add(this.spMessage);
            this.spMain.Panel2.BackColor = Color.White;
            this.spMain.Panel2.Controls.Add(this.pnlLeft);
            this.spMain.Panel2.Controls.Add(this.messageTextView);
            this.spMain.Size = new Size(564, 294);
            this.spMain.SplitterDistance = 313;
            this.spMain.SplitterWidth = 3;
            this.spMain.TabIndex = 24;
            // 
            // spMessage
            // 
            this.spMessage.BackColor = Color.White;
            this.spMessage.Dock = DockStyle.Fill;
            this.spMessage.Location = new Point(0, 0);
            this.spMessage.Name = "spMessage";
            this.spMessage.Orientation = Orientation.Horizontal;
            this.spMessage.Panel1.BackColor = Color.White;
            this.spMessage.Panel1.Controls.Add(this.messageStructureView);
            this.spMessage.Panel1.Controls.Add(this.lblMessageStructure);
            this.spMessage.Panel2.BackColor = Color.White;
            this.spMessage.Panel2.Controls.Add(this.tvStruct);
            this.spMessage.Panel2.Controls.Add(this.lblEventStructrure);
            this.spMessage.Panel2.Padding = new Padding(0, 0, 0, 5);
            this.spMessage.Size = new Size(313, 294);
            this.spMessage.SplitterDistance = 145;
            this.spMessage.SplitterWidth = 3;
            this.spMessage.TabIndex = 7;
            // 
            // messageStructureView
            // 
            this.messageStructureView.Dock = DockStyle.Fill;
            this.messageStructureView.Location = new Point(0, 30);
            this.messageStructureView.Name = "messageStructureView";
            this.messageStructureView.Size = new Size(313, 115);
            this.messageStructureView.TabIndex = 4;
            // 
            // lblMessageStructure
            // 
            this.lblMessageStructure.BackColor = Color.FromArgb(80, 115, 142);
            this.lblMessageStructure.Dock = DockStyle.Top;
            this.lblMessageStructure.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, 204);
            this.lblMessageStructure.ForeColor = Color.White;
            this.lblMessageStructure.Location = new Point(0, 0);
            this.lblMessageStructure.Name = "lblMessageStructure";
            this.lblMessageStructure.Padding = new Padding(10, 0, 0, 2);
            this.lblMessageStructure.Size = new Size(313, 30);
            this.lblMessageStructure.TabIndex = 26;
            this.lblMessageStructure.Text = "Output message structure";
            this.lblMessageStructure.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblEventStructrure
            // 
            this.lblEventStructrure.BackColor = Color.FromArgb(80, 115, 142);
            this.lblEventStructrure.Dock = DockStyle.Top;
            this.lblEventStructrure.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, 204);
            this.lblEventStructrure.ForeColor = Color.White;
            this.lblEventStructrure.Location = new Point(0, 0);
            this.lblEventStructrure.Name = "lblEventStructrure";
            this.lblEventStructrure.Padding = new Padding(10, 0, 0, 2);
            this.lblEventStructrure.Size = new Size(313, 30);
            this.lblEventStructrure.TabIndex = 4;
            this.lblEventStructrure.Text = "Event type structure";
            this.lblEventStructrure.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // pnlLeft
            // 
            this.pnlLeft.BackColor = Color.Black;
            this.pnlLeft.Dock = DockStyle.Left;
            this.pnlLeft.Location = new Point(0, 0);
            this.pnlLeft.Name = "pnlLeft";
            this.pnlLeft.Size = new Size(1, 294);
            this.pnlLeft.TabIndex = 7;
            // 
            // messageTextView
            // 
            this.messageTextView.AccessibleDescription = "Outbound";
            this.messageTextView.Dock = DockStyle.Fill;
            this.messageTextView.Location = new Point(0, 0);
            this.messageTextView.Name = "messageTextView";
            this.messageTextView.Size = new Size(248, 294);
            this.messageTextView.TabIndex = 6;
            // 
            // tmrMain
            // 
            this.tmrMain.Tick += new EventHandler(this.tmrMain_Tick);
            // 
            // MessageStructure
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.Controls.Add(this.spMain);
            this.Controls.Add(this.pnlCaption);
            this.DoubleBuffered = true;
            this.Margin = new Padding(0);
            this.Name = "MessageStructure";
            this.Size = new Size(564, 376);
            this.pnlCaption.ResumeLayout(false);
            this.pnlCaption.PerformLayout();
            this.pnlInteractivePreview.ResumeLayout(false);
            this.pnlInteractivePreview.PerformLayout();
            this.pnlResp.ResumeLayout(false);
            this.pnlResp.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbInbound)).EndInit();
            this.spMain.Panel1.ResumeLayout(false);
            this.spMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spMain)).EndInit();
            this.spMain.ResumeLayout(false);
            this.spMessage.Panel1.ResumeLayout(false);
            this.spMessage.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spMessage)).EndInit();
            this.spMessage.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Attaches a rule to its tree node: entire-message rules go to the root, others to the
        /// field node matching alias, segment and sequence number. Returns node info built from the
        /// tree's indexes, type, value and comment plus the rule's mapping columns, or null when no
        /// node matches.
        /// </summary>
        public MessageNodeInfo AddRule(MsgRule rule, bool RebuildOutputMessage = false)
        {
            MessageNodeInfo Result = null;
            TreeNode nodeForRule = null;
            if (rule.IsEntireMessageRule())
            {
                nodeForRule = tvStruct.Nodes[0];
            }
            else
            {
                nodeForRule = FindFieldNodeByAliasSegmentField(rule.Alias, rule.Segment, rule.SequenceNum);
            }
            if (nodeForRule != null)
            {
                int fieldIndex = -1;
                int totalFldIndex = -1;
                string fieldType = "";
                string fieldValue = "";
                string comment = "";
                string IndexPath = "";
                // Only MessageNodeInfo tags reach here, since lookups go to the root or the field
                // list, and the Field Separator node with its string tag is in neither.
                if (nodeForRule.Tag != null)
                {
                    MessageNodeInfo infoFromTree = nodeForRule.Tag as MessageNodeInfo;
                    totalFldIndex = infoFromTree.TotalFielldIndex;
                    fieldIndex = infoFromTree.FielldIndex;
                    fieldType = infoFromTree.FieldType;
                    fieldValue = infoFromTree.FieldValue;
                    comment = infoFromTree.RuleInfo.Comment;
                    IndexPath = infoFromTree.IndexPathInEventStructure;
                }
                Result = new MessageNodeInfo(
                    totalFldIndex, fieldIndex, 0, IndexPath,
                    fieldType, rule.MessageField, rule.Alias, rule.Segment, rule.TableName,
                    rule.TableField, comment, rule.SequenceNum, rule.Component, rule.Repetition, rule.SubComponent, rule.EventType, fieldValue);
                // One tooltip line per rule; the same text is what DeleteRule later searches for
                // and removes.
                string nodeInfo = Result.BuildToolTipText(!DirectionText.Equals(""), AppInfo.CurrentDirection);
                bool needToAddRuleInfo = true;
                // First rule on this node appends the direction marker, e.g. "3. Name (CX)"
                // becomes "3. Name (CX) -> Inbound rule... " when DirectionText is empty and the
                // direction is inbound.
                if (nodeForRule.ToolTipText == "")
                {
                    string directionTextChecked = _DirectionText;
                    if(directionTextChecked == "")
                    {
                        directionTextChecked = (AppInfo.CurrentDirection == RulesDirection.Inbound) ? " -> Inbound" : " <- Outbound";
                    }
                    nodeForRule.Text += directionTextChecked + " rule... ";
                }
                else if (!nodeForRule.ToolTipText.Contains(nodeInfo))
                {
                    // A second, different rule makes the marker plural; a rule whose line is
                    // already in the tooltip leaves text and tooltip unchanged.
                    nodeForRule.Text = nodeForRule.Text.Replace("rule...", "rules...");
                }
                else
                {
                    needToAddRuleInfo = false;
                }
                if (needToAddRuleInfo)
                {
                    // Lines are joined with CRLF; DeleteRule relies on this separator when it
                    // removes a line.
                    nodeForRule.ToolTipText += (nodeForRule.ToolTipText != "" ? "\r\n" : "") + nodeInfo;
                }
                // The tag now holds the latest rule's info, whose alias, segment and sequence
                // number still match later lookups for this node.
                nodeForRule.Tag = Result;
            }

            if (Result != null)
            {
                if (RebuildOutputMessage)
                {
                    // The preview is rebuilt only for event structures and only when a start value
                    // exists and the last build succeeded, which RebuildMessage marks by turning
                    // the label lime.
                    if (MessageHandling.CurrentSource == StructureSource.EventsStructure)
                    {
                        if (txtxStartPoint.Text.Trim() != "" && lblStartValue.ForeColor == Color.Lime)
                        {
                            RebuildMessage();
                            // The timer tick re-selects the current node in the event-type view
                            // after the rebuilt message has been loaded.
                            tmrMain.Start();
                        }
                    }
                }
            }

            return Result;
        }

        /// <summary>
        /// Removes the tree markers of every rule in AllRules mapped to the same table and column
        /// as rule, without rebuilding the preview; AllRules itself is not changed.
        /// </summary>
        public void DeleteAllRulesByTable(MsgRule rule, List<MsgRule> AllRules)
        {
            foreach (MsgRule currRule in AllRules)
            {
                if (rule.TableName == currRule.TableName &&
                        rule.TableField == currRule.TableField)
                {
                    DeleteRule(currRule, false);
                }
            }
        }

        /// <summary>
        /// Reverses AddRule for one rule: the tooltip line is rebuilt from the rule alone and
        /// removed by text replacement, so it disappears only when it equals the line AddRule
        /// added. The node tag is left as it is.
        /// </summary>
        public void DeleteRule(MsgRule rule, bool RebuildOutputMessage = false)
        {
            TreeNode nodeForRule = null;
            if (rule.IsEntireMessageRule())
            {
                nodeForRule = tvStruct.Nodes[0];
            }
            else
            {
                nodeForRule = FindFieldNodeByAliasSegmentField(rule.Alias, rule.Segment, rule.SequenceNum);
            }
            if (nodeForRule != null)
            {
                MessageNodeInfo Result = new MessageNodeInfo(
                    0, 0, 0, "", "", rule.MessageField, rule.Alias, rule.Segment, rule.TableName, rule.TableField,
                    rule.Comment, rule.SequenceNum, rule.Component, rule.Repetition, rule.SubComponent, rule.EventType, "");
                string nodeInfo = Result.BuildToolTipText(!DirectionText.Equals(""), AppInfo.CurrentDirection);
                nodeForRule.ToolTipText = nodeForRule.ToolTipText.Replace(nodeInfo, "");
                // Removing a line leaves a stray CRLF: a leading one when the first line went, a
                // trailing one for the last, a doubled one in the middle. For example A, CRLF, B,
                // CRLF, C without B becomes A, CRLF, CRLF, C and then A, CRLF, C.
                if (nodeForRule.ToolTipText.IndexOf("\r\n") == 0)
                {
                    nodeForRule.ToolTipText = nodeForRule.ToolTipText.Substring(2);
                }
                else if (nodeForRule.ToolTipText.LastIndexOf("\r\n") == nodeForRule.ToolTipText.Length - 2)
                {
                    nodeForRule.ToolTipText = nodeForRule.ToolTipText.Substring(0, nodeForRule.ToolTipText.Length - 2);
                }
                nodeForRule.ToolTipText = nodeForRule.ToolTipText.Replace("\r\n\r\n", "\r\n");
                // No rules left: the direction marker is stripped, and it must be built exactly as
                // in AddRule for the replacement to match.
                if (nodeForRule.ToolTipText.Trim() == "")
                {
                    string directionTextChecked = _DirectionText;
                    if (directionTextChecked == "")
                    {
                        directionTextChecked = (AppInfo.CurrentDirection == RulesDirection.Inbound) ? " -> Inbound" : " <- Outbound";
                    }
                    nodeForRule.Text = nodeForRule.Text.Replace(directionTextChecked + " rule... ", "");
                }
                // With no CRLF left only one rule remains, so the plural marker returns to
                // singular.
                if (nodeForRule.ToolTipText.IndexOf("\r\n") < 0)
                {
                    nodeForRule.Text = nodeForRule.Text.Replace("rules...", "rule...");
                }
            }
            // Unlike AddRule, this rebuild check runs even when no node matched the rule.
            if (RebuildOutputMessage)
            {
                if (MessageHandling.CurrentSource == StructureSource.EventsStructure)
                {
                    if (txtxStartPoint.Text.Trim() != "" && lblStartValue.ForeColor == Color.Lime)
                    {
                        RebuildMessage();
                        tmrMain.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Setting the start text to empty raises TextChanged, which clears both preview views and
        /// has the parent load database values for -1.
        /// </summary>
        public void Reset()
        {
            if (_fieldNodes != null)
            {
                _fieldNodes.Clear();
            }
            else
            {
                _fieldNodes = new List<TreeNode>();
            }
            tvStruct.Nodes.Clear();

            txtxStartPoint.Text = "";
        }

        /// <summary>
        /// Builds the tree for an event type or DICOM definition and returns false on null input or
        /// on a load error, which is shown to the user. The clear-rules callback runs first, even
        /// for null input.
        /// </summary>
        public bool LoadMessageStructureToTreeView(string EventType, bool MainLevelOnly)
        {
            if(_ClearRulesHandler != null)
            {
                _ClearRulesHandler();
            }

            if (EventType == null)
            {
                return false;
            }

            // Drag handlers are detached during the rebuild and reattached only after success;
            // removing before adding keeps repeated loads from subscribing twice.
            tvStruct.ItemDrag -= new ItemDragEventHandler(ItemDrag);
            tvStruct.DragEnter -= new DragEventHandler(ItemDragEnter);

            tvStruct.BeginUpdate();

            // Both counters start at 1 for each load; LoadNodeToTreeView advances them.
            _CurFldNum = 1;
            _TotalFldNum = 1; 
            try
            {
                XmlDocument XMLMessageStructure = MessageHandling.LoadMessageStructure(
                    EventType, MainLevelOnly);
                
                // The root node's text is what LoadSelectedType compares with the selected type to
                // skip reloading it.
                string structName = MessageHandling.CurrentSource == StructureSource.EventsStructure ? 
                                        EventType : "DICOM";
                TreeNode tnMainElement = new TreeNode(structName);
                // Root info has sequence number 0 and component, repetition and subcomponent -1;
                // AddRule and DeleteRule attach entire-message rules here.
                tnMainElement.Tag = new MessageNodeInfo(
                    0, 0, 0, "", "Message", structName, 
                    "", "", "", "", "", 0,
                    -1, -1, -1, EventType, "");
                tvStruct.Nodes.Add(tnMainElement);
                LoadNodeToTreeView(tnMainElement, XMLMessageStructure.DocumentElement,
                    "", EventType); // load nodes to tree
                if (MessageHandling.CurrentSource == StructureSource.EventsStructure)
                {
                    // Only HL7 event structures get the Field Separator node, and the root's first
                    // child is taken as MSH.
                    MSH_Fields_Patch(tnMainElement);
                }
                tvStruct.SelectedNode = tnMainElement;
                tnMainElement.Expand();
                if (_parForm != null)
                {
                    // The global current event type is only updated with a parent form;
                    // LoadSelectedType reads it to decide whether to save the previous type's
                    // rules.
                    AppInfo.CurrentEventType = EventType;
                }
            }
            catch (Exception ex)
            {
                AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error, false, false);
                return false;
            }
            finally
            {
                tvStruct.EndUpdate();
            }
            tvStruct.ItemDrag += new	ItemDragEventHandler(ItemDrag);
            tvStruct.DragEnter += new DragEventHandler(ItemDragEnter);
            return true;
        }

        /// <summary>
        /// Each MSH field's number is replaced by its position plus 2, e.g. "1. Name (ST)" at
        /// position 0 becomes "2. Name (ST)", and a "1. Field Separator" node is inserted first.
        /// Only the text is renumbered; the field infos keep their original indexes.
        /// </summary>
        public void MSH_Fields_Patch(TreeNode parTreeViewNode)
        {
            TreeNode MSH_Node = parTreeViewNode.Nodes[0];
            TreeNode curFieldNode = null;
            string str;
            int dotIndex;
            for (int fldNodeIndx = 0; fldNodeIndx < MSH_Node.Nodes.Count; fldNodeIndx++)
            {
                curFieldNode = MSH_Node.Nodes[fldNodeIndx];
                str = curFieldNode.Text;
                // A node already named Field Separator stops the patch, so nodes from that one on
                // are not renumbered and nothing is inserted; if it is first, the segment is left
                // unchanged.
                if (str.Replace(" ", "").Contains("FieldSeparator"))
                {
                    return;
                }
                dotIndex = str.IndexOf(".");
                str = (fldNodeIndx + 2).ToString() + str.Substring(dotIndex);
                curFieldNode.Text = str;
            }
            MSH_Node.Nodes.Insert(0, "1. Field Separator");
            // The string tag marks this node as not a field: casts to MessageNodeInfo give null,
            // and it is not added to the field list.
            MSH_Node.Nodes[0].Tag = "FieldSeparator";
        }

        #endregion

        #region TreeView handling

        /// <summary>
        /// Accepting the drag as a move lets tvStruct_DragDrop receive the dropped data.
        /// </summary>
        private void ItemDragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Move;
        }

        /// <summary>
        /// Starts a move drag carrying the dragged tree node itself.
        /// </summary>
        private void ItemDrag(object sender, ItemDragEventArgs e)
        {
            DoDragDrop(e.Item, DragDropEffects.Move);
        }

        /// <summary>
        /// Linear search of the field list by the rule identity held in each node's info; returns
        /// the first match or null. Requires the list created by MessageStructureInit or Reset.
        /// </summary>
        private TreeNode FindFieldNodeByAliasSegmentField(string Alias, string Segment, int SeqNum)
        {
            MessageNodeInfo NodeInfo;
            foreach (TreeNode curNode in _fieldNodes)
            {
                if (curNode.Tag != null)
                {
                    NodeInfo = curNode.Tag as MessageNodeInfo;
                    if (NodeInfo.RuleInfo.Alias == Alias && NodeInfo.RuleInfo.Segment == Segment &&
                            NodeInfo.RuleInfo.SequenceNum == SeqNum)
                    {
                        return curNode;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Recursively mirrors the XML: elements with a type attribute become field nodes, all
        /// others become container nodes whose children load beneath them. XPath collects the names
        /// of containers that are not segments, joined with '/', and is stored as each field's
        /// alias.
        /// </summary>
        private void LoadNodeToTreeView(TreeNode parTreeViewNode, XmlNode parXMLNod, string XPath, string EventType)
        {
            TreeNode xmlNodeToAdd = null;
            MessageNodeInfo tnInfo = null;
            string FieldType = "";
            int msgFieldIndex = 0;
            string msgText;
            string segmentName;
            MessageNodeInfo datInfo;
            string newXPath;
            foreach (XmlNode xmlTreeNodeInfo in parXMLNod)
            {
                xmlNodeToAdd = new TreeNode();
                if (xmlTreeNodeInfo.Attributes["type"] != null)
                {
                    FieldType = xmlTreeNodeInfo.Attributes["type"].Value.ToString();
                    // For event structures the field number is the per-segment counter and the
                    // segment is the parent element; for DICOM the index comes from the tag
                    // attribute and the text has no number.
                    if (MessageHandling.CurrentSource == StructureSource.EventsStructure)
                    {
                        msgFieldIndex = _CurFldNum;
                        segmentName = xmlTreeNodeInfo.ParentNode.Name;
                        msgText = _CurFldNum.ToString() + ". ";
                    }
                    else
                    {
                        // A tag value that is not an integer throws FormatException, which reaches
                        // the catch in LoadMessageStructureToTreeView and aborts the load.
                        msgFieldIndex = Convert.ToInt32(xmlTreeNodeInfo.Attributes["tag"].Value);
                        segmentName = "";
                        msgText = "";
                    }
                    // Text example: counter 3 and type CX give "3. " plus the formatted name plus
                    // " (CX)".
                    xmlNodeToAdd.Text = msgText + MessageNodeInfo.GetMessageFieldNameFormatted(xmlTreeNodeInfo.Name) + 
                        " (" + FieldType + ")";
                    // IndexPath joins the parent element's IndexPath with the field's own, so both
                    // attributes must exist for event structures; the element's inner text becomes
                    // the field value.
                    tnInfo = new MessageNodeInfo(
                        _TotalFldNum, msgFieldIndex, 0,
                        MessageHandling.CurrentSource == StructureSource.EventsStructure ? parXMLNod.Attributes["IndexPath"].Value +
                            xmlTreeNodeInfo.Attributes["IndexPath"].Value : "",
                        FieldType, xmlTreeNodeInfo.Name, XPath, segmentName, "", "", "", msgFieldIndex,
                        -1, -1, -1, EventType, xmlTreeNodeInfo.InnerText);
                    xmlNodeToAdd.Tag = tnInfo;
                    _fieldNodes.Add(xmlNodeToAdd);
                    _CurFldNum++;
                    _TotalFldNum++;
                }
                else
                {
                    xmlNodeToAdd.Text = MessageNodeInfo.GetMessageFieldNameFormatted(xmlTreeNodeInfo.Name);
                    if(MessageHandling.CurrentSource == StructureSource.EventsStructure)
                    {
                        datInfo = new MessageNodeInfo();
                        datInfo.IndexPathInEventStructure = xmlTreeNodeInfo.Attributes["IndexPath"].Value;
                        xmlNodeToAdd.Tag = datInfo;
                    }
                    else
                    {
                        xmlNodeToAdd.Tag = null;
                    }
                    // Children of this container restart field numbering at 1 while the total
                    // counter keeps going.
                    _CurFldNum = 1;
                }
                parTreeViewNode.Nodes.Add(xmlNodeToAdd); //add a node to the treeView
                // Only containers recurse; field elements stay leaves in the tree even if they
                // have child XML nodes.
                if (xmlTreeNodeInfo.Attributes["type"] == null)
                {
                    newXPath = XPath;
                    // Segment names are left out of the path, so a field of segment PID inside
                    // group G gets alias "G" and segment "PID", provided PID is in the segment
                    // list.
                    if (!AppInfo.segParser.IsSegmentInList(xmlTreeNodeInfo.Name))
                    {
                        newXPath += (newXPath != "" ? "/" : "") + xmlTreeNodeInfo.Name;
                    }
                    LoadNodeToTreeView(xmlNodeToAdd, xmlTreeNodeInfo, newXPath, EventType);
                }
            } //Recursive with every node in the xml file
        }

        #endregion

        #region EVENT Type and TARGET handling

        /// <summary>
        /// Makes inbound icon visible
        /// </summary>
        public void SetDirectionIcon(bool IsACKMapping)
        {
            // Only shows the icons; a false argument leaves them as they are.
            if (!IsACKMapping)
            {
                return;
            }
            pbInbound.Visible = true;
            lblInbound.Visible = true;
        }

        /// <summary>
        /// Refresh redraws the owner-drawn items so their in-use and enabled state follows the new
        /// list.
        /// </summary>
        public void UpdateEventTypesList(List<EventEntry> events)
        {
            _events = events;
            cbMsgList.Refresh();
        }

        /// <summary>
        /// Must run before any load: it creates the field list and binds both selectors with their
        /// load handler detached during binding, so binding itself does not load a structure. With
        /// IsACK the owner-draw callbacks, mediator and preview panes are not set up.
        /// </summary>
        public void MessageStructureInit(MainFrm parForm,
            LoadRulesForEventTypeHandler pLoadRulesForEventTypeHandler, ClearRulesHandler pClearRulesHandler, bool IsACK)
        {
            if (!IsACK)
            {
                cbMsgList.GetItemValuesHandler = new GetItemValues(cbMsgListGetItemValues);
                cmbDICOMDefinitions.GetItemValuesHandler = new GetItemValues(cmbDICOMDefinitionsGetItemValues);
            }
            Resize += new EventHandler(MessageStructure_Resize);

            _LoadRulesForEventTypeHandler = pLoadRulesForEventTypeHandler;
            _ClearRulesHandler = pClearRulesHandler;
            cbMsgList.SelectedIndexChanged -= new System.EventHandler(this.LoadEventTypeStructure);
            _fieldNodes = new List<TreeNode>();
            // Icons show when there is no parent form; the ACK branch below hides them again.
            SetDirectionIcon(parForm == null);

            _parForm = parForm;
            // Without a parent form the combo lists ACK message names. When parsing fails, the
            // first entry of MsgNames is shown as the error text.
            if (AppInfo.eveTypesParser.ParseMessagesList())
            {
                if (parForm != null)
                {
                    cbMsgList.DataSource = AppInfo.eveTypesParser.MsgNames;
                }
                else
                {
                    cbMsgList.DataSource = AppInfo.eveTypesParser.ACKMsgNames;
                }
            }
            else
            {
                AppInfo.ShowMessageForm(AppInfo.eveTypesParser.MsgNames[0].ToString(), "Error", MessageMode.Error, false, false);
            }
            cbMsgList.SelectedIndexChanged += new EventHandler(LoadEventTypeStructure);

            cmbDICOMDefinitions.SelectedIndexChanged -= new EventHandler(LoadEventTypeStructure);
            cmbDICOMDefinitions.DataSource = AppInfo.dicomDefinitionsHandler.DICOMDefinitions;
            cmbDICOMDefinitions.ValueMember = "ID";
            cmbDICOMDefinitions.DisplayMember = "Name";
            cmbDICOMDefinitions.SelectedIndexChanged += new EventHandler(LoadEventTypeStructure);

            if (!IsACK)
            {
                SetCaptionLayout();
                // The mediator links the text view, the output structure view and the event-type
                // view over tvStruct, so one loaded message reaches all three.
                _mediator = new vmMediator();
                messageTextView.RegisterMe(_mediator, MessageViewType.EventTypeView);
                messageStructureView.RegisterMe(_mediator, MessageViewType.EventTypeView);
                _EvTypeView = new vmEventTypeStructure(_mediator, MessageViewType.EventTypeView, tvStruct);
                _EvTypeView.IsIndependent = true;
                _mediator.EventTypeStructureView = _EvTypeView;
            }
            else
            {
                pnlInteractivePreview.Visible = false;
                lblInbound.Visible = false;
                pbInbound.Visible = false;
                spMain.Panel2Collapsed = true;
                spMessage.Panel1Collapsed = true;
            }
            // Fixed positions for the preview bar; MessageStructure_Resize later moves the label
            // and box to other fixed positions.
            chbIsInteractive.Left = 7;
            chbIsInteractive.Width = 120;
            lblStartValue.Left = 130;
            txtxStartPoint.Left = 340;
            lblStartValue.SendToBack();
        }

        /// <summary>
        /// Splitter accessors for the outer split (structure against text preview) and the inner
        /// split (output structure against event tree).
        /// </summary>
        public int GetSpitterPosition()
        {
            return spMain.SplitterDistance;
        }
        public int GetSecondSpitterPosition()
        {
            return spMessage.SplitterDistance;
        }
        public void SetSpitterPosition(int NewValue)
        {
            spMain.SplitterDistance = NewValue;
        }
        public void SetSecondSpitterPosition(int NewValue)
        {
            spMessage.SplitterDistance = NewValue;
        }

        /// <summary>
        /// Selecting index -1 before the stored ACK event makes the selection change, so
        /// LoadEventTypeStructure runs even if that event was already selected. With no stored
        /// event, the current selection is loaded directly.
        /// </summary>
        public void LoadACKMapping()
        {
            cbMsgList.Left = 270;
            // The drop-down fills the space below the caption only when more than 50 pixels are
            // left.
            if (Height - pnlCaption.Height > 50)
            {
                cbMsgList.DropDownHeight = Height - pnlCaption.Height;
            }
            btnViewMsgStruct.Left = cmbDICOMDefinitions.Left + cmbDICOMDefinitions.Width + 2;
            if (AppInfo.CurrentRules.ACKMappingEvent != "")
            {
                cbMsgList.SelectedIndex = -1;
                cbMsgList.SelectedItem = AppInfo.CurrentRules.ACKMappingEvent;
            }
            else
            {
                LoadEventTypeStructure(null, null);
            }
        }

        /// <summary>
        /// Selects the first event type that has rules for the direction in the loaded file and
        /// returns it, or returns CurrentEventType unchanged. Changing the selection raises the
        /// combo's load handler. For DICOM nothing is searched and RulesFound stays false.
        /// </summary>
        public string LoadFirstRuleFromFile(HL7Rules rules, string CurrentEventType, 
            RulesDirection CurrentDirection, StructureSource CurrentSource, out bool RulesFound)
        {
            string resultingEventType = CurrentEventType;
            RulesFound = false;
            if(CurrentSource == StructureSource.EventsStructure)
            {
                string newEventType = rules.FindFirstEventTypeInLoadedXML(CurrentDirection);
                if (newEventType != string.Empty)
                {
                    resultingEventType = newEventType;
                    cbMsgList.SelectedItem = resultingEventType;
                    if (CurrentDirection == RulesDirection.Inbound)
                    {
                        // Inbound rules carry a response event, which is shown in the response
                        // panel.
                        SetResponseInfo(rules.Response);
                    }
                }
                RulesFound = newEventType != string.Empty;
            }
            return resultingEventType;
        }

        /// <summary>
        /// If the event is already selected, it is loaded with the ACK mapping rules directly;
        /// otherwise the selection change loads it through LoadEventTypeStructure, which passes no
        /// rules.
        /// </summary>
        public void LoadACKMapping(string EventType)
        {
            if (cbMsgList.SelectedValue.ToString() == EventType)
            {
                LoadStructure(EventType, AppInfo.CurrentRules.ACKMappingRules, false, false);
            }
            else
            {
                cbMsgList.SelectedItem = EventType;
            }
        }

        /// <summary>
        /// Loads the type chosen in the selector of the current source. Nothing happens while
        /// hidden, with no selection, or when the root already shows this type.
        /// </summary>
        public void LoadSelectedType(bool FromSourceSwitch, bool ReloadStructure = true, bool FromSelection = false)
        {
            if (!Visible)
            {
                return;
            }
            string EvType = "";
            if (MessageHandling.CurrentSource == StructureSource.EventsStructure)
            {
                if (cbMsgList.SelectedValue == null)
                {
                    return;
                }
                _DoubleClicked = false;
                EvType = cbMsgList.SelectedValue.ToString();
            }
            else
            {
                if (cmbDICOMDefinitions.SelectedValue == null)
                {
                    return;
                }
                _DoubleClicked = false;
                EvType = cmbDICOMDefinitions.SelectedValue.ToString();
            }

            if (tvStruct.Nodes.Count > 0 && tvStruct.Nodes[0].Text == EvType)
            {
                return;
            }

            // Before switching away, the previous type's rules are written into the loaded XML and
            // saved to file; on a save error the user may choose Save As.
            if (_parForm != null && AppInfo.CurrentEventType != "")
            {
                MessageHandling.UpdateEventTypeIfNeed();
                AppInfo.CurrentRules.SaveRulesToLoadedXML(AppInfo.CurrentDirection, AppInfo.CurrentEventType, true);
                try
                {
                    AppInfo.CurrentRules.SaveToFile();
                }
                catch (Exception ex)
                {
                    if (AppInfo.ShowMessageForm(ex.Message + "\r\nDo you want to save mapping as new file?", "Error",
                        MessageMode.Error, true, false) == DialogResult.Yes)
                    {
                        _parForm.SaveAsExecute();
                    }
                }
            }
            // SetToSaved is true here, so the parent's edited state is reset after the load.
            LoadStructure(EvType, null, true, FromSourceSwitch);
        }

        /// <summary>
        /// Shared selection handler of both selectors. After loading, passing "Other type" clears
        /// the start value and, where LoadStartFromDB's conditions hold, refills it from the
        /// database.
        /// </summary>
        private void LoadEventTypeStructure(object sender, System.EventArgs e)
        {
            if (!Visible)
            {
                return;
            }
            LoadSelectedType(false);
            SynchronizeOutputStartData("", "Other type");
        }

        /// <summary>
        /// Fills an empty start value from the start table only for outbound, event-type source and
        /// interactive mode. For the MESSAGES table with a type column, rows are scanned from the
        /// last one back for a message_type equal to the current event type once carets are
        /// removed, e.g. "ADT^A01" matches "ADTA01"; other tables use the last row returned. Any
        /// exception leaves the value empty.
        /// </summary>
        private void LoadStartFromDB()
        {
            if (AppInfo.CurrentDirection == RulesDirection.Outbound && 
                MessageHandling.CurrentSource == StructureSource.EventsStructure &&
                chbIsInteractive.Checked &&
                txtxStartPoint.Text == "" && AppInfo.CurrentRules.StartTable != "")
            {
                try
                {
                    DataTable dtStart = DBService.GetAllDataFromTable(AppInfo.CurrentRules.StartTable);
                    if (dtStart != null && dtStart.Rows.Count > 0)
                    {
                        if (AppInfo.CurrentRules.StartTable == "MESSAGES" && DBService.HasMESSAGES_Type)
                        {
                            string type = "";
                            for (int i = dtStart.Rows.Count - 1; i >= 0; i--)
                            {
                                type = dtStart.Rows[i]["message_type"].ToString().Replace("^", "");
                                if (type == AppInfo.CurrentEventType)
                                {
                                    // Setting the text raises TextChanged, which builds the
                                    // preview.
                                    txtxStartPoint.Text = dtStart.Rows[i][AppInfo.CurrentRules.StartField].ToString();
                                    break;
                                }
                            }
                        }
                        else
                        {
                            txtxStartPoint.Text = dtStart.Rows[dtStart.Rows.Count - 1][AppInfo.CurrentRules.StartField].ToString();
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// With a type and a message version, builds the tree and, on success, hands the rules to
        /// the parent callback. Without them it clears the selector, unbinding it when no version
        /// is set, and clears the parent's rules.
        /// </summary>
        public void LoadStructure(string EvType, List<MsgRule> rules, bool SetToSaved, bool FromSourceSwitch, 
            bool ReloadStructure = true, bool FromSelection = false)
        {
            if (EvType != "" && AppInfo.MsgVersion != "")
            {
                if (LoadMessageStructureToTreeView(EvType, false))
                {
                    if (_LoadRulesForEventTypeHandler != null)
                    {
                        _LoadRulesForEventTypeHandler(rules, FromSourceSwitch, false);
                    }

                }
                // Keeps the combo in step when the type was loaded from elsewhere; this selection
                // change raises the load handler.
                if (cbMsgList.SelectedValue == null || cbMsgList.SelectedValue.ToString() != EvType)
                {
                    cbMsgList.SelectedItem = EvType;
                }
            }
            else
            {
                if (AppInfo.MsgVersion == "")
                {
                    cbMsgList.DataSource = null;
                    cbMsgList.Items.Clear();
                }
                else
                {
                    // The handler is detached so clearing the selection does not trigger a load.
                    cbMsgList.SelectedIndexChanged -= new System.EventHandler(LoadEventTypeStructure);
                    cbMsgList.SelectedItem = "";
                    cbMsgList.SelectedIndexChanged += new System.EventHandler(LoadEventTypeStructure);
                }
                if (_ClearRulesHandler != null)
                {
                    _ClearRulesHandler();
                }
            }
            if (SetToSaved && _parForm != null)
            {
                _parForm.SetEditedSavedValues(false);
            }
        }

        /// <summary>
        /// Creates a rule by dropping a MessageNodeInfo that carries a table and column onto a
        /// field node. It returns for inbound, and for outbound without a parent form.
        /// </summary>
        private void tvStruct_DragDrop(object sender, DragEventArgs e)
        {
            if (AppInfo.CurrentDirection == RulesDirection.Inbound ||
                AppInfo.CurrentDirection == RulesDirection.Outbound && _parForm == null)
            {
                return;
            }
            if (e.Data.GetDataPresent(typeof(MessageNodeInfo)))
            {
                MessageNodeInfo ti = (MessageNodeInfo)e.Data.GetData(typeof(MessageNodeInfo));
                if (ti != null)
                {
                    Point pt = ((TreeView)sender).PointToClient(new Point(e.X, e.Y));
                    TreeNode node = ((TreeView)sender).GetNodeAt(pt);
                    tvStruct.SelectedNode = node;
                    if (node != null && node.Tag != null)
                    {
                        if (node.Tag == null)
                        {
                            return;
                        }
                        MessageNodeInfo nodeInf = node.Tag as MessageNodeInfo;
                        // Entire-message nodes and nodes without rule info cannot take a dropped
                        // column.
                        if (nodeInf == null || nodeInf.RuleInfo == null || nodeInf.RuleInfo.IsEntireMessageRule())
                        {
                            return;
                        }
                        List<MsgRule> existingRules = AppInfo.CurrentRules.FindAllRulesByMessageInfo(nodeInf.RuleInfo.Alias,
                            nodeInf.RuleInfo.Segment, nodeInf.RuleInfo.SequenceNum);
                        if (existingRules.Count > 0)
                        {
                            // Only whole-field rules (component and repetition not above 0) count
                            // as conflicts; the reverse loop keeps RemoveAt from skipping entries.
                            for (int i = existingRules.Count - 1; i >= 0; i--)
                            {
                                if (existingRules[i].Component > 0 || existingRules[i].Repetition > 0)
                                {
                                    existingRules.RemoveAt(i);
                                }
                            }
                            if (existingRules.Count > 0)
                            {
                                // The resource text's '*' is replaced by alias|segment|field; any
                                // answer but Yes cancels the drop.
                                if (AppInfo.ShowMessageForm(Properties.Resources.InboundRuleExistenceWarning.Replace("*",
                                        nodeInf.RuleInfo.Alias + "|" + nodeInf.RuleInfo.Segment + "|" + nodeInf.RuleInfo.MessageField),
                                        "Replace rule", MessageMode.Question, true, false) != DialogResult.Yes)
                                {
                                    return;
                                }
                                if (_parForm != null)
                                {
                                    foreach (MsgRule currRule in existingRules)
                                    {
                                        _parForm.DeleteRule(currRule, true, false);
                                    }
                                }
                            }
                        }
                        // The node's own info is updated with the dropped table and column before
                        // the new rule is built from it.
                        nodeInf.RuleInfo.SetTableInfo(ti.RuleInfo.TableName, ti.RuleInfo.TableField);
                        if (_parForm != null)
                        {
                            _parForm.AddRule(new MsgRule(
                                nodeInf.RuleInfo.Alias, nodeInf.RuleInfo.Segment, nodeInf.RuleInfo.MessageField,
                                nodeInf.RuleInfo.SequenceNum, nodeInf.RuleInfo.Component, nodeInf.RuleInfo.Repetition,
                                nodeInf.RuleInfo.SubComponent, nodeInf.RuleInfo.TableName, nodeInf.RuleInfo.TableField, nodeInf.RuleInfo.EventType,
                                nodeInf.RuleInfo.Comment), true, true, true, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set while selecting a node for an outside request, so AfterSelect does not send the
        /// selection back to the parent; AfterSelect clears it.
        /// </summary>
        private bool FromExternalSelection = false;
        public void SelectRulesInTheList(MsgRule rule)
        {
            FromExternalSelection = true;
            TreeNode nodeForRule = FindFieldNodeByAliasSegmentField(rule.Alias, rule.Segment, rule.SequenceNum);
            if (nodeForRule != null)
            {
                tvStruct.SelectedNode = nodeForRule; 
            }
        }

        /// <summary>
        /// Clears the start value whenever either argument is non-empty, e.g. ("", "Other type") or
        /// ("5", "5"); with both empty it is kept. LoadStartFromDB then refills an empty value.
        /// </summary>
        public void SynchronizeOutputStartData(string OldStart, string NewStart)
        {
            if ((OldStart != "") || (OldStart != "" && NewStart == "" || NewStart == "Other type"))
            {
                txtxStartPoint.Text = "";
            }
            if (NewStart != "" && OldStart != NewStart && NewStart != "Other type")
            {
                txtxStartPoint.Text = "";
            }
            LoadStartFromDB();
        }
        /// <summary>
        /// Setting the text raises TextChanged and rebuilds the preview for this value.
        /// </summary>
        public void LoadData(long StartValue)
        {
            txtxStartPoint.Text = StartValue.ToString();
        }

        /// <summary>
        /// A user selection is forwarded to the parent's rule list; an outside one only starts the
        /// timer to sync the event-type view. Nodes whose tag is not MessageNodeInfo, such as the
        /// Field Separator, are not forwarded.
        /// </summary>
        private void tvStruct_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (tvStruct.SelectedNode.Tag != null)
            {
                if (!FromExternalSelection)
                {
                    MessageNodeInfo ni = tvStruct.SelectedNode.Tag as MessageNodeInfo;
                    if (_parForm != null && ni != null)
                    {
                        _parForm.SelectRulesInTheList(ni.RuleInfo, SelectionSource.Structure);
                    }
                }
                else if (_EvTypeView != null)
                {
                    tmrMain.Start();
                }
            }
            FromExternalSelection = false;
        }

        /// <summary>
        /// Opens the constant editor for a field without rules, under the same direction limits as
        /// drag and drop.
        /// </summary>
        private void tvStruct_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (AppInfo.CurrentDirection == RulesDirection.Inbound ||
                AppInfo.CurrentDirection == RulesDirection.Outbound && _parForm == null)
            {
                return;
            }
            // _DoubleClicked is set by the click on a tagged node and cleared when a type loads. A
            // double click on a node without field info (untagged, or the Field Separator, whose
            // tag is a string), or one made across a reload, does nothing.
            if (!_DoubleClicked || !(e.Node.Tag is MessageNodeInfo))
            {
                return;
            }
            // A tooltip means the field already has rules, so a constant is refused.
            if (e.Node.ToolTipText != "")
            {
                AppInfo.ShowMessageForm(Properties.Resources.FieldInUseError, 
                    "Warning", MessageMode.Warning, false, false);
                return;
            }
            MessageNodeInfo nodeInfo = e.Node.Tag as MessageNodeInfo;
            ConstantForm frm = new ConstantForm(nodeInfo.RuleInfo, _parForm);
            frm.ShowDialog();
            // Cleared so a further double click needs a fresh single click first.
            _DoubleClicked = false;
        }

        /// <summary>
        /// Runs before the double-click handler and arms it for tagged nodes. In event-type mode,
        /// clicking a tagged node selects it and starts the sync timer; clicking an untagged node
        /// clears the event-type view's selection.
        /// </summary>
        private void tvStruct_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            _DoubleClicked = (e.Node.Tag != null);
            if (MessageHandling.CurrentSource == StructureSource.EventsStructure)
            {
                if (e.Node.Tag != null)
                {
                    tvStruct.SelectedNode = e.Node;
                    if (_EvTypeView != null)
                    {
                        tmrMain.Start();
                    }
                }
                else if (_EvTypeView != null)
                {
                    _EvTypeView.ResetSelection();
                }
            }
        }
        /// <summary>
        /// The response event is kept in the label's Tag, which UpdateResponseInfo and
        /// btnGoto_Click read.
        /// </summary>
        public void SetResponseInfo(string RespForEvent)
        {
            if (RespForEvent != "")
            {
                lblResp.Text = "Response for " + RespForEvent;
                lblResp.Tag = RespForEvent;
                pnlResp.Visible = true;
            }
            else
            {
                pnlResp.Visible = false;
            }
        }
        /// <summary>
        /// Returns the stored response while the panel is shown, otherwise CurrResponse unchanged.
        /// </summary>
        public string UpdateResponseInfo(string CurrResponse)
        {
            string Result = CurrResponse;
            if (pnlResp.Visible && lblResp.Tag != null)
            {
                Result = lblResp.Tag.ToString();
            }
            return Result;
        }
        /// <summary>
        /// The button sits in the response panel, which is only visible after SetResponseInfo has
        /// stored a Tag.
        /// </summary>
        private void btnGoto_Click(object sender, EventArgs e)
        {
            if (_parForm != null)
            {
                _parForm.SwitchToOutboundResponse(lblResp.Tag.ToString());
            }
        }

        #endregion 

        #region UI Stuff

        /// <summary>
        /// Sets DICOM Definition view or EventType view
        /// </summary>
        public void SwitchSource()
        {
            // Applies the layout of the other source: with EventsStructure current it shows the
            // DICOM controls, otherwise the event-type ones.
            if (MessageHandling.CurrentSource == StructureSource.EventsStructure)
            {
                lblMsgStruct.Text = "  DICOM Structure of definition";
                lblDescription.Text = "Definition";
                btnViewMsgStruct.Visible = true;
                cbMsgList.Visible = false;
                cmbDICOMDefinitions.Visible = true;
                // Example: caption 564, DICOM combo 146, button 41 and label 58 wide put the label
                // at 564 - 146 - 41 - 58 - 10 = 309.
                lblDescription.Left = pnlCaption.Width - cmbDICOMDefinitions.Width - btnViewMsgStruct.Width - lblDescription.Width - 10;
                pnlInteractivePreview.Visible = false;
            }
            else
            {
                lblMsgStruct.Text = "  Messages structure of event type";
                lblDescription.Text = "Event type";
                btnViewMsgStruct.Visible = false;
                cbMsgList.Visible = true;
                cmbDICOMDefinitions.Visible = false;
                lblDescription.Left = pnlCaption.Width - cbMsgList.Width - lblDescription.Width - 10;
                pnlInteractivePreview.Visible = true;
            }
        }

        /// <summary>
        /// Sets captions view depending on interactive mode
        /// </summary>
        public void SetCaptionLayout()
        {
            // Preview panes are shown only for outbound with the interactive box checked.
            if (AppInfo.CurrentDirection == RulesDirection.Outbound)
            {
                SetInteractiveControls(chbIsInteractive.Checked);
            }
            else
            {
                SetInteractiveControls(false);
            }
        }

        /// <summary>
        /// Hides the whole caption along with the preview panes.
        /// </summary>
        public void SetCaptionsInvisible()
        {
            pnlCaption.Visible = false;
            SetInteractiveControls(false);
        }

        /// <summary>
        /// Builds only the tree for the given path, without handing rules to the parent afterwards.
        /// </summary>
        public void TestDICOM(string path)
        {
            LoadMessageStructureToTreeView(path, false);
        }

        /// <summary>
        /// Unbinds the combo while the definitions editor is open and rebinds it afterwards,
        /// selecting the first definition, which raises the load handler if the index changes; with
        /// no definitions left, the parent's rules are cleared.
        /// </summary>
        private void btnViewMsgStruct_Click(object sender, EventArgs e)
        {
            btnGoto.Focus();
            cmbDICOMDefinitions.DataSource = null;
            EditDICOMDefinitionsForm dicomDefinitionsForm = new EditDICOMDefinitionsForm();
            dicomDefinitionsForm.ShowDialog();
            if (AppInfo.dicomDefinitionsHandler.DICOMDefinitions.Count == 0)
            {
                if (_parForm != null)
                {
                    _parForm.ClearRules();
                }
            }
            else
            {
                cmbDICOMDefinitions.DataSource = AppInfo.dicomDefinitionsHandler.DICOMDefinitions;
                cmbDICOMDefinitions.ValueMember = "ID";
                cmbDICOMDefinitions.DisplayMember = "Name";
                cmbDICOMDefinitions.SelectedIndex = 0;
            }
        }

        public void RedrawEventList()
        {
            cbMsgList.Refresh();
        }

        /// <summary>
        /// Owner-draw callback: an item is in use when an event entry has the same type and the
        /// current direction, and then takes that entry's enabled flag. _events must be set
        /// beforehand.
        /// </summary>
        private string cbMsgListGetItemValues(int Idx, out bool IsInUse, out bool IsEnabled)
        {
            string Result = cbMsgList.Items[Idx].ToString();
            IsInUse = false;
            IsEnabled = true;
            foreach(EventEntry currEvent in _events)
            {
                if (AppInfo.CurrentDirection == currEvent.Direction && Result == currEvent.EventType)
                {
                    IsEnabled = currEvent.Enabled;
                    IsInUse = true;
                    break;
                }
            }
            return Result;
        }
        /// <summary>
        /// DICOM items are never marked in use or disabled.
        /// </summary>
        private string cmbDICOMDefinitionsGetItemValues(int Idx, out bool IsInUse, out bool IsEnabled)
        {
            IsInUse = false;
            IsEnabled = true;
            return (cmbDICOMDefinitions.Items[Idx] as DICOMDefinition).Name;
        }

        /// <summary>
        /// Example: height 376 minus caption 82 gives a drop-down height of 294.
        /// </summary>
        private void MessageStructure_Resize(object sender, EventArgs e)
        {
            cmbDICOMDefinitions.Left = 240;
            cbMsgList.Left = 256;
            if (Height - pnlCaption.Height > 50)
            {
                cbMsgList.DropDownHeight = Height - pnlCaption.Height;
                cmbDICOMDefinitions.DropDownHeight = Height - pnlCaption.Height;
            }
            btnViewMsgStruct.Left = cmbDICOMDefinitions.Left + cmbDICOMDefinitions.Width + 2;
            lblStartValue.Left = 110;
            txtxStartPoint.Left = 320;
        }

        #endregion

        #region Interactive outbound preview

        /// <summary>
        /// Also publishes the mode globally and lets the parent redo its database layout.
        /// </summary>
        private void chbIsInteractive_CheckedChanged(object sender, EventArgs e)
        {
            SetInteractiveControls(chbIsInteractive.Checked);
            AppInfo.InteractiveOutbound = chbIsInteractive.Checked;
            if (_parForm != null)
            {
                _parForm.ResetDBLayout();
            }
        }

        /// <summary>
        /// Collapses or shows the text preview and the output structure pane together; the event
        /// tree caption follows the current source.
        /// </summary>
        private void SetInteractiveControls(bool IsInteractive)
        {
            spMain.Panel2Collapsed = !IsInteractive;
            spMessage.Panel1Collapsed = !IsInteractive;
            lblStartValue.Visible = IsInteractive;
            txtxStartPoint.Visible = IsInteractive;
            lblEventStructrure.Text =
                MessageHandling.CurrentSource == StructureSource.EventsStructure ?
                "Event type structure" : "DICOM structure";
        }

        /// <summary>
        /// The 12-digit mask keeps the text within long range (at most 999,999,999,999). Every
        /// change rebuilds or clears the preview, and a non-empty value requires a selected event
        /// type.
        /// </summary>
        private void txtxStartPoint_TextChanged(object sender, EventArgs e)
        {
            if (txtxStartPoint.Text.Trim() != "")
            {
                AppInfo.CurrentInteractiveStartValue = Convert.ToInt64(txtxStartPoint.Text);
                AppInfo.CurrentInteractiveEvType = cbMsgList.SelectedItem.ToString();
            }
            else
            {
                AppInfo.CurrentInteractiveStartValue = -1;
                AppInfo.CurrentInteractiveEvType = "";
            }
            BuildOutputMessage();
        }

        /// <summary>
        /// Start value is changed, but current text is the same, so we reset it to empty 
        /// and reset back the same value
        /// </summary>
        public void ReloadOutput(bool ResetToEmpty = false)
        {
            // The first assignment clears the preview and the second rebuilds it, forcing a
            // rebuild even though the final text is unchanged.
            if (chbIsInteractive.Checked && txtxStartPoint.Text.Trim() != "")
            {
                string currStartValue = txtxStartPoint.Text.Trim();
                txtxStartPoint.Text = "";
                if (!ResetToEmpty)
                {
                    txtxStartPoint.Text = currStartValue;
                }
            }
        }

        /// <summary>
        /// The parent gets -1 when the value is empty or the build failed, otherwise the parsed
        /// start value.
        /// </summary>
        private void BuildOutputMessage()
        {
            long startPointValue = -1;
            if (txtxStartPoint.Text.Trim() == "")
            {
                messageTextView.Reset();
                messageStructureView.Reset(false);
                lblStartValue.ForeColor = Color.White;
                lblStartValue.Text = "Value of the start point field:";
            }
            else
            {
                if (RebuildMessage())
                {
                    startPointValue = Convert.ToInt64(txtxStartPoint.Text);
                }
            }
            if (_parForm != null)
            {
                _parForm.LoadDBValues(startPointValue);
            }
        }

        /// <summary>
        /// Runs the outbound rules for the start value to produce message text and loads it through
        /// the mediator. The label colour records the result: lime on success, which AddRule and
        /// DeleteRule check before rebuilding, and orange-red with the error text on failure.
        /// </summary>
        private bool RebuildMessage()
        {
            string OutputMsg = "";
            try
            {
                MessageHandling.TestOutboundRules(Convert.ToInt64(txtxStartPoint.Text), ref OutputMsg);
                lblStartValue.ForeColor = Color.Lime;
                lblStartValue.Text = "Value of the start point field:";

                _mediator.LoadMessage(OutputMsg, MessageHandling.PathToFlavor,
                            AppInfo.MsgVersion, MessageHandling.SegmentSeparator,
                            true, false);
                toolTip1.SetToolTip(lblStartValue, "");
            }
            catch (Exception ex)
            {
                lblStartValue.ForeColor = Color.OrangeRed;
                lblStartValue.Text = (ex.Message != "") ? ex.Message : "Start point is not defined";
                toolTip1.SetToolTip(lblStartValue, (ex.Message != "") ? ex.Message : "");
                messageTextView.Reset();
                messageStructureView.Reset(false);
                return false;
            }
            return true;
        }
        #endregion
        #region Interactive outbound preview
        /// <summary>
        /// One-shot: syncs the event-type view's selection on the first tick, after the current
        /// event has finished, and then stops.
        /// </summary>
        private void tmrMain_Tick(object sender, EventArgs e)
        {
            if(_EvTypeView != null)
            {
                _EvTypeView.selectInEventTree();
            }
            tmrMain.Stop();
        }

        /// <summary>
        /// Puts the caret at the start so typed digits fill the mask from its first position.
        /// </summary>
        private void txtxStartPoint_MouseClick(object sender, MouseEventArgs e)
        {
            MaskedTextBox txtTextBox = sender as MaskedTextBox;
            txtTextBox.Select(0, 0);
        }

        #endregion
    }
}
