/*
 * Inbound mapping pane that ties a sample message's text and tree, the event-type structure with
 * its rules, and a caption strip of event types and message files to the main form through handler
 * delegates. SetViewMode must run first: it builds the vmMediator and the views that
 * InitForMapping, LoadStructure and the message methods use without a null check. Choosing an
 * event type runs ChangeEventType, then LoadStructure clears the rules, loads the structure
 * through the mediator and parks any rules in _PendingRules. LoadCurrentRules later hands those
 * rules to the parent and fills the file list. AddRule and DeleteRule mark rules on event-tree
 * nodes through their tooltip and a text suffix.
 */
namespace CommonControls
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Drawing;
  using System.IO;
  using System.Windows.Forms;
  using HL7MAPPING;

  /// <summary>
  /// Inbound mapping pane: a sample message (text and tree), the structure of its event type with
  /// the rules marked on it, the event types and the message files opened for the event.
  /// </summary>
  public class MessageView : UserControl, IStructureView
  {
    #region Controls

    private Panel pnlCaption;
    private Label lblMsgStruct;
    private Label lblDescription;
    private HL7ComboBox cbMsgList;
    private HL7IconButton btnOpen;
    private ComboBox cbFiles;
    private HL7IconButton btnTest;
    private Label lblValidity;
    private Panel pnlResp;
    private Label lblResp;
    private Button btnGoto;
    private SplitContainer spMain;
    private SplitContainer spMessage;
    private MessageStructureView messageStructureView;
    private TreeView tvEvent;
    private MessageTextView messageTextView;
    private Label lblMessageStructure;
    private Label lblEventStructure;
    private Label lblMessageText;
    private OpenFileDialog ofd;

    #endregion

    #region Fields

    private vmMediator _mediator;
    private vmEventTypeStructure _EvTypeView;
    /// <summary>
    /// Kept by MessageViewInit so that LoadCurrentRules and ShowMessageValidity can reload a
    /// message with the same flavor, version and separator.
    /// </summary>
    private string _PathToFlavor = "", _MsgVersion = "", _SegmentSeparator = "\r";
    private List<EventEntry> _events = new List<EventEntry>();
    /// <summary>
    /// True only while code itself changes cbMsgList or cbFiles; their SelectedIndexChanged
    /// handlers then do nothing.
    /// </summary>
    private bool _Loading;
    /// <summary>
    /// Passed from LoadStructure to the next LoadCurrentRules, which reads it and sets it to null,
    /// so handed-in rules are applied once; _PendingSourceSwitch is never reset and keeps its last
    /// value.
    /// </summary>
    private List<MsgRule> _PendingRules;
    private bool _PendingSourceSwitch;

    private SelectRulesInTheListHandler _SelectRulesInTheList;
    private BeforeSelectEventTypeHandler _BeforeSelectEventType;
    private SetEditedSavedValuesHandler _SetEditedSavedValues;
    private SwitchToOutboundResponseHandler _SwitchToOutboundResponse;
    private SelectEventTypeHandler _SelectEventType;
    private OnOpenMessageFileHandler _OnOpenMessageFile;
    private ExecuteInboundTestHandler _ExecuteInboundTest;

    #endregion

    #region Properties

    public bool Edited { get; set; }
    public LoadRulesForEventTypeHandler LoadRulesForEventTypeParent { get; set; }
    public ClearRulesHandler ClearRulesParent { get; set; }

    /// <summary>
    /// Root text of the event tree, or empty when no structure is loaded; it is compared with the
    /// list choice so the type already shown isn't loaded again.
    /// </summary>
    private string ShownEventType
    {
      get { return tvEvent.Nodes.Count > 0 ? tvEvent.Nodes[0].Text : ""; }
    }

    #endregion

    #region Construction

    public MessageView()
    {
      InitializeComponent();
      // The message tree sits inside MessageStructureView, so its drag is hooked here; tvEvent's
      // is hooked in InitializeComponent, and both start the same drag.
      this.messageStructureView.Tree.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.ItemDrag);
      LayoutCaption();
    }

    #region Component Designer generated code

    private void InitializeComponent()
    {
      this.pnlCaption = new System.Windows.Forms.Panel();
      this.lblMsgStruct = new System.Windows.Forms.Label();
      this.lblDescription = new System.Windows.Forms.Label();
      this.cbMsgList = new CommonControls.HL7ComboBox();
      this.btnOpen = new CommonControls.HL7IconButton();
      this.cbFiles = new System.Windows.Forms.ComboBox();
      this.btnTest = new CommonControls.HL7IconButton();
      this.lblValidity = new System.Windows.Forms.Label();
      this.pnlResp = new System.Windows.Forms.Panel();
      this.lblResp = new System.Windows.Forms.Label();
      this.btnGoto = new System.Windows.Forms.Button();
      this.spMain = new System.Windows.Forms.SplitContainer();
      this.spMessage = new System.Windows.Forms.SplitContainer();
      this.messageStructureView = new CommonControls.MessageStructureView();
      this.lblMessageStructure = new System.Windows.Forms.Label();
      this.tvEvent = new System.Windows.Forms.TreeView();
      this.lblEventStructure = new System.Windows.Forms.Label();
      this.messageTextView = new CommonControls.MessageTextView();
      this.lblMessageText = new System.Windows.Forms.Label();
      this.ofd = new System.Windows.Forms.OpenFileDialog();
      this.pnlCaption.SuspendLayout();
      this.pnlResp.SuspendLayout();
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
      // pnlCaption
      // 
      this.pnlCaption.BackColor = System.Drawing.Color.White;
      this.pnlCaption.Controls.Add(this.lblMsgStruct);
      this.pnlCaption.Controls.Add(this.lblDescription);
      this.pnlCaption.Controls.Add(this.cbMsgList);
      this.pnlCaption.Controls.Add(this.btnOpen);
      this.pnlCaption.Controls.Add(this.cbFiles);
      this.pnlCaption.Controls.Add(this.btnTest);
      this.pnlCaption.Controls.Add(this.lblValidity);
      this.pnlCaption.Controls.Add(this.pnlResp);
      this.pnlCaption.Dock = System.Windows.Forms.DockStyle.Top;
      this.pnlCaption.Height = 82;
      this.pnlCaption.Name = "pnlCaption";
      // 
      // lblMsgStruct
      // 
      this.lblMsgStruct.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Bold);
      this.lblMsgStruct.Location = new System.Drawing.Point(0, 0);
      this.lblMsgStruct.Name = "lblMsgStruct";
      this.lblMsgStruct.Size = new System.Drawing.Size(240, 30);
      this.lblMsgStruct.Text = "  Inbound message structure";
      this.lblMsgStruct.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // lblDescription
      // 
      this.lblDescription.Name = "lblDescription";
      this.lblDescription.Size = new System.Drawing.Size(90, 20);
      this.lblDescription.Text = "Event type";
      this.lblDescription.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // cbMsgList
      // 
      this.cbMsgList.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      this.cbMsgList.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
      this.cbMsgList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbMsgList.GetItemValuesHandler = new CommonControls.GetItemValues(this.cbMsgListGetItemValues);
      this.cbMsgList.MaxDropDownItems = 25;
      this.cbMsgList.Name = "cbMsgList";
      this.cbMsgList.Size = new System.Drawing.Size(100, 22);
      this.cbMsgList.SelectedIndexChanged += new System.EventHandler(this.cbMsgList_SelectedIndexChanged);
      // 
      // btnOpen
      // 
      this.btnOpen.Location = new System.Drawing.Point(5, 34);
      this.btnOpen.Name = "btnOpen";
      this.btnOpen.Size = new System.Drawing.Size(100, 24);
      this.btnOpen.Text = "Open message";
      this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
      // 
      // cbFiles
      // 
      this.cbFiles.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.cbFiles.DisplayMember = "PathToFile";
      this.cbFiles.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbFiles.Location = new System.Drawing.Point(110, 35);
      this.cbFiles.Name = "cbFiles";
      this.cbFiles.Size = new System.Drawing.Size(200, 22);
      this.cbFiles.SelectedIndexChanged += new System.EventHandler(this.cbFiles_SelectedIndexChanged);
      // 
      // btnTest
      // 
      this.btnTest.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      this.btnTest.Enabled = false;
      this.btnTest.Name = "btnTest";
      this.btnTest.Size = new System.Drawing.Size(60, 24);
      this.btnTest.Text = "Test";
      this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
      // 
      // lblValidity
      // 
      this.lblValidity.Location = new System.Drawing.Point(5, 60);
      this.lblValidity.Name = "lblValidity";
      this.lblValidity.Size = new System.Drawing.Size(300, 20);
      this.lblValidity.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // pnlResp
      // 
      this.pnlResp.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      this.pnlResp.Controls.Add(this.lblResp);
      this.pnlResp.Controls.Add(this.btnGoto);
      this.pnlResp.Name = "pnlResp";
      this.pnlResp.Size = new System.Drawing.Size(220, 20);
      this.pnlResp.Visible = false;
      // 
      // lblResp
      // 
      this.lblResp.AutoSize = true;
      this.lblResp.Location = new System.Drawing.Point(0, 3);
      this.lblResp.Name = "lblResp";
      // 
      // btnGoto
      // 
      this.btnGoto.Location = new System.Drawing.Point(140, 0);
      this.btnGoto.Name = "btnGoto";
      this.btnGoto.Size = new System.Drawing.Size(80, 20);
      this.btnGoto.Text = "Go to source";
      this.btnGoto.Click += new System.EventHandler(this.btnGoto_Click);
      // 
      // spMain
      // 
      this.spMain.Dock = System.Windows.Forms.DockStyle.Fill;
      this.spMain.Name = "spMain";
      // 
      // spMain.Panel1
      // 
      this.spMain.Panel1.Controls.Add(this.spMessage);
      // 
      // spMain.Panel2
      // 
      this.spMain.Panel2.Controls.Add(this.messageTextView);
      this.spMain.Panel2.Controls.Add(this.lblMessageText);
      this.spMain.Size = new System.Drawing.Size(455, 294);
      this.spMain.SplitterDistance = 260;
      this.spMain.SplitterWidth = 3;
      // 
      // spMessage
      // 
      this.spMessage.Dock = System.Windows.Forms.DockStyle.Fill;
      this.spMessage.Name = "spMessage";
      this.spMessage.Orientation = System.Windows.Forms.Orientation.Horizontal;
      // 
      // spMessage.Panel1
      // 
      this.spMessage.Panel1.Controls.Add(this.messageStructureView);
      this.spMessage.Panel1.Controls.Add(this.lblMessageStructure);
      // 
      // spMessage.Panel2
      // 
      this.spMessage.Panel2.Controls.Add(this.tvEvent);
      this.spMessage.Panel2.Controls.Add(this.lblEventStructure);
      this.spMessage.Size = new System.Drawing.Size(260, 294);
      this.spMessage.SplitterDistance = 140;
      this.spMessage.SplitterWidth = 3;
      // 
      // messageStructureView
      // 
      this.messageStructureView.Dock = System.Windows.Forms.DockStyle.Fill;
      this.messageStructureView.Name = "messageStructureView";
      // 
      // lblMessageStructure
      // 
      this.lblMessageStructure.BackColor = CommonControls.HL7UIDefinitions.CaptionBackground;
      this.lblMessageStructure.Dock = System.Windows.Forms.DockStyle.Top;
      this.lblMessageStructure.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
      this.lblMessageStructure.ForeColor = System.Drawing.Color.White;
      this.lblMessageStructure.Height = 30;
      this.lblMessageStructure.Name = "lblMessageStructure";
      this.lblMessageStructure.Padding = new System.Windows.Forms.Padding(10, 0, 0, 2);
      this.lblMessageStructure.Text = "Message structure";
      this.lblMessageStructure.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // tvEvent
      // 
      this.tvEvent.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.tvEvent.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tvEvent.HideSelection = false;
      this.tvEvent.Name = "tvEvent";
      this.tvEvent.ShowNodeToolTips = true;
      this.tvEvent.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvEvent_AfterSelect);
      this.tvEvent.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.ItemDrag);
      // 
      // lblEventStructure
      // 
      this.lblEventStructure.BackColor = CommonControls.HL7UIDefinitions.CaptionBackground;
      this.lblEventStructure.Dock = System.Windows.Forms.DockStyle.Top;
      this.lblEventStructure.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
      this.lblEventStructure.ForeColor = System.Drawing.Color.White;
      this.lblEventStructure.Height = 30;
      this.lblEventStructure.Name = "lblEventStructure";
      this.lblEventStructure.Padding = new System.Windows.Forms.Padding(10, 0, 0, 2);
      this.lblEventStructure.Text = "Event type structure";
      this.lblEventStructure.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // messageTextView
      // 
      this.messageTextView.Dock = System.Windows.Forms.DockStyle.Fill;
      this.messageTextView.Name = "messageTextView";
      // 
      // lblMessageText
      // 
      this.lblMessageText.BackColor = CommonControls.HL7UIDefinitions.CaptionBackground;
      this.lblMessageText.Dock = System.Windows.Forms.DockStyle.Top;
      this.lblMessageText.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
      this.lblMessageText.ForeColor = System.Drawing.Color.White;
      this.lblMessageText.Height = 30;
      this.lblMessageText.Name = "lblMessageText";
      this.lblMessageText.Padding = new System.Windows.Forms.Padding(10, 0, 0, 2);
      this.lblMessageText.Text = "Message text";
      this.lblMessageText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // ofd
      // 
      this.ofd.Filter = "HL7 files (*.hl7)|*.hl7|Text files (*.txt)|*.txt|All files (*.*)|*.*";
      this.ofd.Title = "Select HL7 message file";
      // 
      // MessageView
      // 
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.spMain);
      this.Controls.Add(this.pnlCaption);
      this.Name = "MessageView";
      this.Size = new System.Drawing.Size(455, 376);
      this.Resize += new System.EventHandler(this.MessageView_Resize);
      this.pnlCaption.ResumeLayout(false);
      this.pnlResp.ResumeLayout(false);
      this.pnlResp.PerformLayout();
      this.spMain.Panel1.ResumeLayout(false);
      this.spMain.Panel1.PerformLayout();
      this.spMain.Panel2.ResumeLayout(false);
      this.spMain.Panel2.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.spMain)).EndInit();
      this.spMain.ResumeLayout(false);
      this.spMain.PerformLayout();
      this.spMessage.Panel1.ResumeLayout(false);
      this.spMessage.Panel1.PerformLayout();
      this.spMessage.Panel2.ResumeLayout(false);
      this.spMessage.Panel2.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.spMessage)).EndInit();
      this.spMessage.ResumeLayout(false);
      this.spMessage.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private void MessageView_Resize(object sender, EventArgs e)
    {
      LayoutCaption();
    }

    /// <summary>
    /// Aligns the caption controls from the panel width: at 455 px, cbMsgList goes to x 350,
    /// lblDescription to 255 and btnTest to 390; cbFiles gets 390-110-5 = 275 px, and pnlResp goes
    /// to 230.
    /// </summary>
    private void LayoutCaption()
    {
      cbMsgList.Location = new Point(pnlCaption.Width - cbMsgList.Width - 5, 5);
      lblDescription.Location = new Point(cbMsgList.Left - lblDescription.Width - 5, 6);
      btnTest.Location = new Point(pnlCaption.Width - btnTest.Width - 5, 34);
      // Clamped to 50 px: a 200 px panel puts btnTest at 135, which gives 20, so 50 is used.
      cbFiles.Width = Math.Max(50, btnTest.Left - cbFiles.Left - 5);
      pnlResp.Location = new Point(pnlCaption.Width - pnlResp.Width - 5, 60);
    }

    #endregion

    #region Initialisation

    /// <summary>
    /// Creates the views of this pane for the given mode, joined by one mediator.
    /// </summary>
    public void SetViewMode(MessageViewType viewType)
    {
      // A new mediator is built on each call, replacing the views of any earlier one; call this
      // before MessageViewInit, which only stores its values while _mediator is null.
      _mediator = new vmMediator(this);
      messageTextView.RegisterMe(_mediator, viewType);
      messageStructureView.RegisterMe(_mediator, viewType);
      _EvTypeView = new vmEventTypeStructure(_mediator, viewType, tvEvent);
      _mediator.EventTypeStructureView = _EvTypeView;
    }

    public void MessageViewInit(string PathToFlavor, string MsgVersion, string SegmentSeparator)
    {
      _PathToFlavor = PathToFlavor;
      _MsgVersion = MsgVersion;
      _SegmentSeparator = SegmentSeparator;
      if (_mediator != null)
        _mediator.InitDefinitions(PathToFlavor, MsgVersion, SegmentSeparator);
    }

    public void InitForMapping(LoadRulesForEventTypeHandler pLoadRules, ClearRulesHandler pClearRules,
      SelectRulesInTheListHandler pSelectRules, BeforeSelectEventTypeHandler pBeforeSelectEventType,
      SetEditedSavedValuesHandler pSetEditedSaved, SwitchToOutboundResponseHandler pSwitchToOutboundResponse,
      SelectEventTypeHandler pSelectEventType, OnOpenMessageFileHandler pOnOpenMessageFile,
      ExecuteInboundTestHandler pExecuteInboundTest, ArrayList msgNames)
    {
      LoadRulesForEventTypeParent = pLoadRules;
      ClearRulesParent = pClearRules;
      _SelectRulesInTheList = pSelectRules;
      _BeforeSelectEventType = pBeforeSelectEventType;
      _SetEditedSavedValues = pSetEditedSaved;
      _SwitchToOutboundResponse = pSwitchToOutboundResponse;
      _SelectEventType = pSelectEventType;
      _OnOpenMessageFile = pOnOpenMessageFile;
      _ExecuteInboundTest = pExecuteInboundTest;

      // Binding a DataSource selects the first item and raises SelectedIndexChanged; with _Loading
      // set, no event type loads, and the next line leaves nothing selected.
      _Loading = true;
      // A copy: the outbound pane binds the same list, and one binding would select in both.
      cbMsgList.DataSource = new ArrayList(msgNames);
      cbMsgList.SelectedIndex = -1;
      _Loading = false;
      // The structure view gets the caller's list itself, not the copy bound above.
      _mediator.MessageStructureView.MsgNames = msgNames;
    }

    #endregion

    #region Event types and rules

    /// <summary>
    /// Kept by reference and read on every owner-draw, so Refresh is enough to repaint the in-use
    /// and enabled marks.
    /// </summary>
    public void UpdateEventTypesList(List<EventEntry> events)
    {
      _events = events;
      cbMsgList.Refresh();
    }

    public void RedrawEventList()
    {
      cbMsgList.Refresh();
    }

    /// <summary>
    /// Feeds HL7ComboBox's drawing: the first inbound entry with the item's event type marks the
    /// item in use and gives its enabled flag; outbound entries are skipped, so an item with only
    /// an outbound entry draws plain.
    /// </summary>
    private string cbMsgListGetItemValues(int Idx, out bool IsInUse, out bool IsEnabled)
    {
      string Result = cbMsgList.Items[Idx].ToString();
      IsInUse = false;
      IsEnabled = true;
      foreach (EventEntry currEvent in _events)
      {
        if (currEvent.Direction == RulesDirection.Inbound && currEvent.EventType == Result)
        {
          IsInUse = true;
          IsEnabled = currEvent.Enabled;
          break;
        }
      }
      return Result;
    }

    private void SelectInList(string EvType)
    {
      _Loading = true;
      if (EvType == "")
        cbMsgList.SelectedIndex = -1;
      else
        cbMsgList.SelectedItem = EvType;
      _Loading = false;
    }

    private void cbMsgList_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Skips changes made by code, a cleared selection, and picking the type already shown in the
      // event tree.
      if (!_Loading && cbMsgList.SelectedItem != null && cbMsgList.SelectedItem.ToString() != ShownEventType)
        ChangeEventType(cbMsgList.SelectedItem.ToString());
    }

    /// <summary>
    /// The main form keeps the rules of the event type shown so far before the new one loads.
    /// </summary>
    private void ChangeEventType(string EvType)
    {
      if (_BeforeSelectEventType != null)
        _BeforeSelectEventType(EvType);
      LoadStructure(EvType, null, false, false);
    }

    public string LoadFirstRuleFromFile(HL7Rules rules, string CurrentEventType, RulesDirection CurrentDirection,
      StructureSource CurrentSource, out bool RulesFound)
    {
      // An empty result means there is no rule for this direction: nothing loads, RulesFound is
      // false and the current type is returned unchanged.
      string newEventType = rules.FindFirstEventTypeInLoadedXML(CurrentDirection);
      RulesFound = newEventType != string.Empty;
      if (!RulesFound)
        return CurrentEventType;
      LoadStructure(newEventType, null, true, false);
      SetResponseInfo(rules.Response);
      return newEventType;
    }

    public void LoadSelectedType(bool FromSourceSwitch, bool ReloadStructure = true, bool FromSelection = false)
    {
      // Does nothing while the pane is hidden or no type is chosen.
      if (Visible && cbMsgList.SelectedItem != null)
        LoadStructure(cbMsgList.SelectedItem.ToString(), null, true, FromSourceSwitch, ReloadStructure, FromSelection);
    }

    /// <summary>
    /// Clears the rules, shows the structure of EvType and has the main form read its rules, which
    /// then come back through LoadCurrentRules.
    /// </summary>
    public void LoadStructure(string EvType, List<MsgRule> rules, bool SetToSaved, bool FromSourceSwitch,
      bool ReloadStructure = true, bool FromSelection = false)
    {
      // Rules are cleared, the list selection is moved silently, and the event tree and file list
      // are emptied; an empty type or no message version stops there, leaving an empty structure.
      if (ClearRulesParent != null)
        ClearRulesParent();
      SelectInList(EvType);
      _EvTypeView.Reset(false);
      _EvTypeView.CurrentEventType = "";
      _Loading = true;
      cbFiles.Items.Clear();
      _Loading = false;
      if (EvType != "" && _MsgVersion != "")
      {
        _mediator.LoadEventType(EvType);
        if (tvEvent.Nodes.Count > 0)
          tvEvent.Nodes[0].Expand();
        // Stored before _SelectEventType is called, so they are in place for LoadCurrentRules
        // however soon it runs.
        _PendingRules = rules;
        _PendingSourceSwitch = FromSourceSwitch;
        if (_SelectEventType != null)
          _SelectEventType(EvType);
      }
      if (SetToSaved && _SetEditedSavedValues != null)
        _SetEditedSavedValues(false);
    }

    /// <summary>
    /// Shows the rules just read for the event type (or those handed to LoadStructure), the
    /// message files opened for it, and the active one's message.
    /// </summary>
    public void LoadCurrentRules(HL7Rules rules)
    {
      // Taken and cleared first, so a later call without a new LoadStructure passes null to the
      // parent; when rules were handed in, rules.Rules is emptied before the parent call.
      List<MsgRule> pending = _PendingRules;
      _PendingRules = null;
      if (pending != null)
        rules.Rules.Clear();
      List<OpenedMessageFile> files = LoadRulesForEventTypeParent != null ? LoadRulesForEventTypeParent(pending, _PendingSourceSwitch) : null;

      _Loading = true;
      cbFiles.Items.Clear();
      OpenedMessageFile active = null;
      if (files != null)
      {
        foreach (OpenedMessageFile file in files)
        {
          cbFiles.Items.Add(file);
          // If several files are active, the last one wins both the selection and the message to
          // load.
          if (file.IsActive)
          {
            active = file;
            cbFiles.SelectedItem = file;
          }
        }
      }
      _Loading = false;
      // The active file's text is loaded only when no message is shown and the file exists, and
      // the structure is not reloaded.
      if (active != null && _mediator.TextView.CurrentText == "" && File.Exists(active.PathToFile))
        LoadMessage(File.ReadAllText(active.PathToFile), _PathToFlavor, _MsgVersion, _SegmentSeparator, false, true);
    }

    private void cbFiles_SelectedIndexChanged(object sender, EventArgs e)
    {
      OpenedMessageFile file = cbFiles.SelectedItem as OpenedMessageFile;
      // A file the user picks goes to the same callback as the Open button, with the file's path.
      if (!_Loading && file != null && _OnOpenMessageFile != null)
        _OnOpenMessageFile(file.PathToFile);
    }

    private void btnOpen_Click(object sender, EventArgs e)
    {
      if (ofd.ShowDialog() == DialogResult.OK && _OnOpenMessageFile != null)
        _OnOpenMessageFile(ofd.FileName);
    }

    private void btnTest_Click(object sender, EventArgs e)
    {
      if (_ExecuteInboundTest != null)
        _ExecuteInboundTest(_mediator.TextView.CurrentText);
    }

    public void ResetRules()
    {
      if (ClearRulesParent != null)
        ClearRulesParent();
    }

    #endregion

    #region Message

    public void LoadMessage(string MessageText, string PathToFlavor, string MsgVersion, string SegmentSeparator,
      bool ReloadStructure = true, bool FromSelection = false)
    {
      // Line endings are normalised to CR: A CRLF B LF C becomes A CR B CR C; CRLF is replaced
      // first, since replacing LF first would leave CR CR.
      _mediator.LoadMessage(MessageText.Replace("\r\n", "\r").Replace("\n", "\r"), PathToFlavor, MsgVersion, SegmentSeparator,
        ReloadStructure, FromSelection);
      // Test is enabled only when the mediator's text view holds text after the load.
      btnTest.Enabled = _mediator.TextView.CurrentText != "";
    }

    /// <summary>
    /// A message of another event type than the one shown switches to that type, keeping the
    /// message on screen.
    /// </summary>
    public void ShowMessageValidity(string MessageValidity, string EventType, bool FromSelection)
    {
      lblValidity.Text = MessageValidity;
      // Only the exact text Message is valid gets the valid colour; any other text, the empty
      // string included, gets the invalid one.
      lblValidity.ForeColor = MessageValidity == "Message is valid" ? HL7UIDefinitions.MessageValid : HL7UIDefinitions.MessageInvalid;
      if (FromSelection || EventType == "" || EventType == ShownEventType)
        return;
      // The shown text is kept because loading another type may change it; it is put back only if
      // it changed, as a selection and without reloading the structure.
      string text = _mediator.TextView.CurrentText;
      ChangeEventType(EventType);
      if (_mediator.TextView.CurrentText != text)
        LoadMessage(text, _PathToFlavor, _MsgVersion, _SegmentSeparator, false, true);
      // Set again, since the type change and reload above can overwrite the label.
      lblValidity.Text = MessageValidity;
      lblValidity.ForeColor = MessageValidity == "Message is valid" ? HL7UIDefinitions.MessageValid : HL7UIDefinitions.MessageInvalid;
    }

    /// <summary>
    /// Clears the message; the event structure with its rules stays until another loads.
    /// </summary>
    public void Reset()
    {
      messageTextView.Reset();
      messageStructureView.Reset(false);
      lblValidity.Text = "";
      btnTest.Enabled = false;
    }

    #endregion

    #region Rules on the event structure

    /// <summary>
    /// Searches depth-first and returns the first match in tree order; root nodes and nodes without
    /// a field type never match. Component, repetition and subcomponent aren't compared, so rules
    /// that differ only there share a node.
    /// </summary>
    private TreeNode FindFieldNode(TreeNodeCollection nodes, MsgRule rule)
    {
      foreach (TreeNode node in nodes)
      {
        MessageNodeInfo info = node.Tag as MessageNodeInfo;
        if (info != null && info.FieldType != null && node.Parent != null && info.RuleInfo.Alias == rule.Alias &&
          info.RuleInfo.Segment == rule.Segment && info.RuleInfo.SequenceNum == rule.SequenceNum)
          return node;
        TreeNode found = FindFieldNode(node.Nodes, rule);
        if (found != null)
          return found;
      }
      return null;
    }

    private TreeNode FindNodeForRule(MsgRule rule)
    {
      // Whole-message rules go on the root node, or nowhere when the tree is empty.
      if (rule.IsEntireMessageRule())
        return tvEvent.Nodes.Count > 0 ? tvEvent.Nodes[0] : null;
      return FindFieldNode(tvEvent.Nodes, rule);
    }

    /// <summary>
    /// Marks the rule on its node of the event structure (text suffix and one tooltip line a
    /// rule) and gives the node's data with the rule; null when no node matches.
    /// </summary>
    public MessageNodeInfo AddRule(MsgRule rule, bool RebuildOutputMessage = false)
    {
      TreeNode node = FindNodeForRule(rule);
      if (node == null)
        return null;
      MessageNodeInfo info = node.Tag as MessageNodeInfo;
      // Position, field type, comment and value come from the node's data, the rest from the rule;
      // as the node's new Tag, this is what later searches for the node compare.
      MessageNodeInfo Result = new MessageNodeInfo(info.TotalFielldIndex, info.FielldIndex, info.SegmentIndex, info.IndexPathInEventStructure,
        info.FieldType, rule.MessageField, rule.Alias, rule.Segment, rule.TableName, rule.TableField, info.RuleInfo.Comment,
        rule.SequenceNum, rule.Component, rule.Repetition, rule.SubComponent, rule.EventType, info.FieldValue);
      string line = Result.BuildToolTipText(false, RulesDirection.Inbound);
      // The first rule adds the Inbound rule... suffix; a second, different line turns it into
      // rules...; a line already in the tooltip changes neither the text nor the tooltip.
      if (node.ToolTipText == "")
        node.Text += " -> Inbound rule... ";
      else if (!node.ToolTipText.Contains(line))
        node.Text = node.Text.Replace("rule...", "rules...");
      if (!node.ToolTipText.Contains(line))
        node.ToolTipText += (node.ToolTipText != "" ? "\r\n" : "") + line;
      node.Tag = Result;
      return Result;
    }

    public void DeleteRule(MsgRule rule, bool RebuildOutputMessage = false)
    {
      TreeNode node = FindNodeForRule(rule);
      if (node == null)
        return;
      // Rebuilds the tooltip line from the rule alone; List.Remove takes out only the first equal
      // line, and nothing if none matches.
      MessageNodeInfo info = new MessageNodeInfo(0, 0, 0, "", "", rule.MessageField, rule.Alias, rule.Segment, rule.TableName,
        rule.TableField, rule.Comment, rule.SequenceNum, rule.Component, rule.Repetition, rule.SubComponent, rule.EventType, "");
      List<string> lines = new List<string>(node.ToolTipText.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
      lines.Remove(info.BuildToolTipText(false, RulesDirection.Inbound));
      node.ToolTipText = string.Join("\r\n", lines.ToArray());
      // With no lines left, either suffix form is dropped; with exactly one left, the text goes
      // back to the singular.
      if (lines.Count == 0)
        node.Text = node.Text.Replace(" -> Inbound rule... ", "").Replace(" -> Inbound rules... ", "");
      else if (lines.Count == 1)
        node.Text = node.Text.Replace("rules...", "rule...");
    }

    public void DeleteAllRulesByTable(MsgRule rule, List<MsgRule> AllRules)
    {
      // Unmarks every rule in AllRules with the same table name and table field, including the
      // given rule if it is listed.
      foreach (MsgRule currRule in AllRules)
      {
        if (rule.TableName == currRule.TableName && rule.TableField == currRule.TableField)
          DeleteRule(currRule);
      }
    }

    public void SelectRulesInTheList(MsgRule rule)
    {
      TreeNode node = FindNodeForRule(rule);
      if (node != null)
      {
        // Setting SelectedNode in code raises AfterSelect with Action Unknown, which
        // tvEvent_AfterSelect ignores, so this doesn't call back into the rule list.
        tvEvent.SelectedNode = node;
        _EvTypeView.selectInEventTree();
      }
    }

    private void tvEvent_AfterSelect(object sender, TreeViewEventArgs e)
    {
      if (e.Action == TreeViewAction.Unknown)
        return;
      _EvTypeView.selectInEventTree();
      MessageNodeInfo info = e.Node.Tag as MessageNodeInfo;
      if (info != null && info.RuleInfo != null && _SelectRulesInTheList != null)
        _SelectRulesInTheList(info.RuleInfo, SelectionSource.FromHL7TreeView);
    }

    /// <summary>
    /// Fields are dragged onto a database column to make a rule.
    /// </summary>
    private void ItemDrag(object sender, ItemDragEventArgs e)
    {
      DoDragDrop(e.Item, DragDropEffects.Move);
    }

    #endregion

    #region Response and layout

    private void btnGoto_Click(object sender, EventArgs e)
    {
      // The Tag holds the bare event name, while the label text carries a prefix.
      if (_SwitchToOutboundResponse != null && lblResp.Tag != null)
        _SwitchToOutboundResponse(lblResp.Tag.ToString());
    }

    public void SetResponseInfo(string RespForEvent)
    {
      // An empty name hides the panel, and the Go to source button with it.
      lblResp.Text = "Response for " + RespForEvent;
      lblResp.Tag = RespForEvent;
      pnlResp.Visible = RespForEvent != "";
    }

    public string UpdateResponseInfo(string CurrResponse)
    {
      // The shown response wins while the panel is visible; otherwise the caller's value comes
      // back.
      return pnlResp.Visible && lblResp.Tag != null ? lblResp.Tag.ToString() : CurrResponse;
    }

    public void SetCaptionLayout()
    {
      LayoutCaption();
    }

    /// <summary>
    /// The start point and its preview belong to outbound mapping.
    /// </summary>
    public void SynchronizeOutputStartData(string OldStart, string NewStart)
    {
    }

    public void LoadData(long StartValue)
    {
    }

    /// <summary>
    /// spMain divides the trees from the message text, and spMessage divides the message tree from
    /// the event tree.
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

    #endregion
  }// class definition...
}// namespace...
