/*
 * The main window of a mapping editor that links message structure views, a database structure
 * view and a rules list, all driven by shared static state in AppInfo (CurrentRules,
 * CurrentDirection, CurrentEventType, Edited, Saved) and MessageHandling. On Load it reads the
 * configuration, then LoadMainForm initialises the database service and rules, wires the child
 * controls with callbacks into this form, loads a mapping file and picks a direction.
 * _CurrentStructureView points at either messageStructure (DICOM view, used for outbound) or
 * fromMessageStructure (mapping view, used for inbound), chosen by SetStructureViewType. Rule
 * additions and deletions fan out from here to MessageHandling, the rules list, the current view
 * and the DB view. Window and splitter layout is written to a text file in the user's Personal
 * folder on close and read back on load.
 */
using System ;
using System.Drawing ;
using System.Collections.Generic;
using System.ComponentModel ;
using System.Windows.Forms ;
using System.Configuration ;
using System.IO;
using System.Text;

using HL7MappingApplication.Components ;
using HL7MappingApplication.BL;
using HL7MappingApplication.Properties;

using DAL;
using HL7MAPPING;
using SOLVINIX.LicenseLib;
using CommonControls;



namespace HL7MappingApplication
{
	/// <summary>
	/// Summary description for MainForm.
	/// </summary>
	public class MainFrm	: System.Windows.Forms.Form
	{		
		// fields
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Shown only when SetStructureViewType selects StructureViewType.DICOM; it is the current
		/// structure view for outbound mapping and for the DICOM source.
		/// </summary>
		private HL7MappingApplication.Components.MessageStructure messageStructure;
		private CommonControls.HL7MainMenu mnuMain;
		private System.Windows.Forms.ToolStripMenuItem configurationToolStripMenuItem;
		private System.Windows.Forms.SplitContainer spFirstlevel;
		private System.Windows.Forms.SplitContainer spSecondLevel;		
		private System.Windows.Forms.ToolTip ttMain;	
		private HL7MappingApplication.Components.MessageRulesList messageRulesList;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem loadToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
		private System.Windows.Forms.ToolStripMenuItem mappingToolStripMenuItem;		
		private HL7MappingApplication.Components.DBStructure DBStructure;
		private System.Windows.Forms.OpenFileDialog ofd;
		private System.Windows.Forms.ToolStripMenuItem changeDirectionToolStripMenuItem;		
		private System.Windows.Forms.ToolStripMenuItem testToolStripMenuItem;
		private System.Windows.Forms.OpenFileDialog openXMLDialog;
		private System.Windows.Forms.SaveFileDialog saveXMLDialog;	
		private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem createTriggerToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem deleteTriggerToolStripMenuItem;
		private ToolStripMenuItem helpToolStripMenuItem;		
		private ToolStripMenuItem aboutHL7ToolStripMenuItem;
		private ToolStripMenuItem registerToolStripMenuItem;
		private ToolStripMenuItem switchSourceStripMenuItem;
		private ToolStripSeparator toolStripMenuItem1;
		/// <summary>
		/// Shown only for StructureViewType.Mapping; it is the inbound structure view and also
		/// receives opened message files and the per-event-type rules from LoadEventTypeRules.
		/// </summary>
		private MessageView fromMessageStructure;
		private PictureBox pbInbound;		
		private Label lblInbound;		
		private Panel pnlLeft;
		private Panel panel1;
		private Label lblExpirationDays;

		/// <summary>
		/// Mapping file handed to the second constructor; when not empty, LoadMainForm loads it
		/// instead of the last saved path from the configuration.
		/// </summary>
		private string _LoadInitFile;
		/// <summary>
		/// Licence text from the caller: an empty value hides Register, and any value except
		/// "NotRelevant" is also shown in lblExpirationDays.
		/// </summary>
		private string _EvalMessage;
		
		/// <summary>
		/// Either messageStructure or fromMessageStructure; every view-level call (AddRule,
		/// DeleteRule, LoadStructure, LoadFirstRuleFromFile) goes through it, so it must be set by
		/// SetStructureViewType before those calls run.
		/// </summary>
		private IStructureView _CurrentStructureView;

		/// <summary>
		/// These four positions use -1 for "not known yet"; LoadGUI fills them from the layout
		/// file, SetStructureViewType keeps the hidden view's values here, and SaveGUI writes them
		/// back for the view that is not visible.
		/// </summary>
		private int fromMessageStructureSpitterPosition = -1;
		private int fromMessageStructureSecondSpitterPosition = -1;
		private int messageStructureSpitterPosition = -1;
		private int messageStructureSecondSpitterPosition = -1;
		/// <summary>
		/// Set by OpenMessageFile and consumed by BeforeLoadEventType, which records it among the
		/// rules' opened files and then clears it back to "".
		/// </summary>
		private string NewOpenedFile = "";
		
		// constructor
		public MainFrm(string EvalMessage)
		{		

			// Double buffering is turned on before the controls are built to cut flicker while the
			// nested splitters and views repaint.
			SetStyle(ControlStyles.AllPaintingInWmPaint | 
				ControlStyles.OptimizedDoubleBuffer, true); 

			
			InitializeComponent();		

					
			// An empty path makes LoadMainForm fall back to the last saved path in the
			// configuration, and only when UseLastSaved is set.
			_LoadInitFile = "";
			_EvalMessage = EvalMessage;		
			
		}

		/// <summary>
		/// Same setup as the first constructor, plus a mapping file path that LoadMainForm gives
		/// priority over the remembered one.
		/// </summary>
		public MainFrm(string InitMappingPath, string EvalMessage)
		{

			SetStyle(ControlStyles.AllPaintingInWmPaint |
				ControlStyles.OptimizedDoubleBuffer, true);


			InitializeComponent();		

					
			_LoadInitFile = InitMappingPath;
			_EvalMessage = EvalMessage;		
			
		}

		/// <summary>
		/// Disposes the designer container (it holds ttMain) before the base form releases its
		/// controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout: spFirstlevel splits the top area from the rules list below, and
		/// spSecondLevel splits the two stacked message views on the left from the DB view on the
		/// right. A 1-pixel black panel under each part draws the divider, and both SplitterMoved
		/// events redraw the DB connection lines.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainFrm));
			this.mnuMain = new CommonControls.HL7MainMenu();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.loadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
			this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.mappingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.changeDirectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.testToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.createTriggerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteTriggerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.switchSourceStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.configurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.aboutHL7ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.registerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ttMain = new System.Windows.Forms.ToolTip(this.components);
			this.ofd = new System.Windows.Forms.OpenFileDialog();
			this.openXMLDialog = new System.Windows.Forms.OpenFileDialog();
			this.saveXMLDialog = new System.Windows.Forms.SaveFileDialog();
			this.pbInbound = new System.Windows.Forms.PictureBox();
			this.lblInbound = new System.Windows.Forms.Label();
			this.spFirstlevel = new System.Windows.Forms.SplitContainer();
			this.panel1 = new System.Windows.Forms.Panel();
			this.spSecondLevel = new System.Windows.Forms.SplitContainer();
			this.fromMessageStructure = new CommonControls.MessageView();
			this.pnlLeft = new System.Windows.Forms.Panel();
			this.lblExpirationDays = new System.Windows.Forms.Label();
			this.messageStructure = new HL7MappingApplication.Components.MessageStructure();
			this.DBStructure = new HL7MappingApplication.Components.DBStructure();
			this.messageRulesList = new HL7MappingApplication.Components.MessageRulesList();
			this.mnuMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbInbound)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.spFirstlevel)).BeginInit();
			this.spFirstlevel.Panel1.SuspendLayout();
			this.spFirstlevel.Panel2.SuspendLayout();
			this.spFirstlevel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.spSecondLevel)).BeginInit();
			this.spSecondLevel.Panel1.SuspendLayout();
			this.spSecondLevel.Panel2.SuspendLayout();
			this.spSecondLevel.SuspendLayout();
			this.SuspendLayout();
			// 
			// mnuMain
			// 
			this.mnuMain.AutoSize = false;
			this.mnuMain.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(9)))), ((int)(((byte)(40)))), ((int)(((byte)(68)))));
			this.mnuMain.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.mnuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.fileToolStripMenuItem,
			this.mappingToolStripMenuItem,
			this.configurationToolStripMenuItem,
			this.helpToolStripMenuItem});
			this.mnuMain.Location = new System.Drawing.Point(0, 0);
			this.mnuMain.Name = "mnuMain";
			this.mnuMain.Padding = new System.Windows.Forms.Padding(6, 6, 0, 6);
			this.mnuMain.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.mnuMain.Size = new System.Drawing.Size(1012, 33);
			this.mnuMain.TabIndex = 23;
			this.mnuMain.Text = "menuStrip1";
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.newToolStripMenuItem,
			this.loadToolStripMenuItem,
			this.saveToolStripMenuItem,
			this.saveAsToolStripMenuItem,
			this.toolStripMenuItem2,
			this.exitToolStripMenuItem});
			this.fileToolStripMenuItem.ForeColor = System.Drawing.Color.White;
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new System.Drawing.Size(43, 21);
			this.fileToolStripMenuItem.Text = "File";
			// 
			// newToolStripMenuItem
			// 
			this.newToolStripMenuItem.AutoSize = false;
			this.newToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.newToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.newToolStripMenuItem.Name = "newToolStripMenuItem";
			this.newToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
			this.newToolStripMenuItem.Size = new System.Drawing.Size(153, 26);
			this.newToolStripMenuItem.Text = "New ";
			this.newToolStripMenuItem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.newToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
			// 
			// loadToolStripMenuItem
			// 
			this.loadToolStripMenuItem.AutoSize = false;
			this.loadToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.loadToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.loadToolStripMenuItem.Name = "loadToolStripMenuItem";
			this.loadToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
			this.loadToolStripMenuItem.Size = new System.Drawing.Size(153, 26);
			this.loadToolStripMenuItem.Text = "Open";
			this.loadToolStripMenuItem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.loadToolStripMenuItem.Click += new System.EventHandler(this.loadToolStripMenuItem_Click);
			// 
			// saveToolStripMenuItem
			// 
			this.saveToolStripMenuItem.AutoSize = false;
			this.saveToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.saveToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
			this.saveToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
			this.saveToolStripMenuItem.Size = new System.Drawing.Size(153, 26);
			this.saveToolStripMenuItem.Text = "Save";
			this.saveToolStripMenuItem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
			// 
			// saveAsToolStripMenuItem
			// 
			this.saveAsToolStripMenuItem.AutoSize = false;
			this.saveAsToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.saveAsToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
			this.saveAsToolStripMenuItem.Size = new System.Drawing.Size(153, 26);
			this.saveAsToolStripMenuItem.Text = "Save As";
			this.saveAsToolStripMenuItem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
			// 
			// toolStripMenuItem2
			// 
			this.toolStripMenuItem2.Name = "toolStripMenuItem2";
			this.toolStripMenuItem2.Size = new System.Drawing.Size(150, 6);
			// 
			// exitToolStripMenuItem
			// 
			this.exitToolStripMenuItem.AutoSize = false;
			this.exitToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.exitToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.Size = new System.Drawing.Size(153, 26);
			this.exitToolStripMenuItem.Text = "Exit";
			this.exitToolStripMenuItem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
			// 
			// mappingToolStripMenuItem
			// 
			this.mappingToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.mappingToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.changeDirectionToolStripMenuItem,
			this.testToolStripMenuItem,
			this.createTriggerToolStripMenuItem,
			this.deleteTriggerToolStripMenuItem,
			this.toolStripMenuItem1,
			this.switchSourceStripMenuItem});
			this.mappingToolStripMenuItem.ForeColor = System.Drawing.Color.White;
			this.mappingToolStripMenuItem.Name = "mappingToolStripMenuItem";
			this.mappingToolStripMenuItem.Size = new System.Drawing.Size(74, 21);
			this.mappingToolStripMenuItem.Text = "Mapping";
			// 
			// changeDirectionToolStripMenuItem
			// 
			this.changeDirectionToolStripMenuItem.AutoSize = false;
			this.changeDirectionToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.changeDirectionToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.changeDirectionToolStripMenuItem.Name = "changeDirectionToolStripMenuItem";
			this.changeDirectionToolStripMenuItem.Size = new System.Drawing.Size(220, 26);
			this.changeDirectionToolStripMenuItem.Text = "Change direction";
			this.changeDirectionToolStripMenuItem.Click += new System.EventHandler(this.changeDirectionToolStripMenuItem_Click);
			// 
			// testToolStripMenuItem
			// 
			this.testToolStripMenuItem.AutoSize = false;
			this.testToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.testToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.testToolStripMenuItem.Name = "testToolStripMenuItem";
			this.testToolStripMenuItem.Size = new System.Drawing.Size(220, 26);
			this.testToolStripMenuItem.Text = "Test";
			this.testToolStripMenuItem.Click += new System.EventHandler(this.testToolStripMenuItem_Click);
			// 
			// createTriggerToolStripMenuItem
			// 
			this.createTriggerToolStripMenuItem.AutoSize = false;
			this.createTriggerToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.createTriggerToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.createTriggerToolStripMenuItem.Name = "createTriggerToolStripMenuItem";
			this.createTriggerToolStripMenuItem.Size = new System.Drawing.Size(220, 26);
			this.createTriggerToolStripMenuItem.Text = "Create Trigger";
			this.createTriggerToolStripMenuItem.ToolTipText = "Clcik to create DB trigger that will add new QUEUE entry after each insert to this table";
			this.createTriggerToolStripMenuItem.Click += new System.EventHandler(this.createTriggerToolStripMenuItem_Click);
			// 
			// deleteTriggerToolStripMenuItem
			// 
			this.deleteTriggerToolStripMenuItem.AutoSize = false;
			this.deleteTriggerToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.deleteTriggerToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.deleteTriggerToolStripMenuItem.Name = "deleteTriggerToolStripMenuItem";
			this.deleteTriggerToolStripMenuItem.Size = new System.Drawing.Size(200, 26);
			this.deleteTriggerToolStripMenuItem.Text = "Delete Trigger";
			this.deleteTriggerToolStripMenuItem.ToolTipText = "Clcik to remove DB trigger that will add new QUEUE entry after each insert to this table (if exists)";
			this.deleteTriggerToolStripMenuItem.Click += new System.EventHandler(this.deleteTriggerToolStripMenuItem_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(170, 6);
			// 
			// switchSourceStripMenuItem
			// 
			this.switchSourceStripMenuItem.AutoSize = false;
			this.switchSourceStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.switchSourceStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.switchSourceStripMenuItem.Name = "switchSourceStripMenuItem";
			this.switchSourceStripMenuItem.Size = new System.Drawing.Size(200, 26);
			this.switchSourceStripMenuItem.Text = "DICOM mapping";
			this.switchSourceStripMenuItem.Click += new System.EventHandler(this.switchSourceStripMenuItem_Click);
			// 
			// configurationToolStripMenuItem
			// 
			this.configurationToolStripMenuItem.ForeColor = System.Drawing.Color.White;
			this.configurationToolStripMenuItem.Name = "configurationToolStripMenuItem";
			this.configurationToolStripMenuItem.Size = new System.Drawing.Size(106, 21);
			this.configurationToolStripMenuItem.Text = "Configuration";
			this.configurationToolStripMenuItem.Click += new System.EventHandler(this.configurationToolStripMenuItem_Click);
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.aboutHL7ToolStripMenuItem,
			this.registerToolStripMenuItem});
			this.helpToolStripMenuItem.ForeColor = System.Drawing.Color.White;
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Size = new System.Drawing.Size(49, 21);
			this.helpToolStripMenuItem.Text = "Help";
			// 
			// aboutHL7ToolStripMenuItem
			// 
			this.aboutHL7ToolStripMenuItem.AutoSize = false;
			this.aboutHL7ToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.aboutHL7ToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.aboutHL7ToolStripMenuItem.Name = "aboutHL7ToolStripMenuItem";
			this.aboutHL7ToolStripMenuItem.Size = new System.Drawing.Size(274, 26);
			this.aboutHL7ToolStripMenuItem.Text = "About HL7 Mapping application";
			this.aboutHL7ToolStripMenuItem.Click += new System.EventHandler(this.aboutHL7ToolStripMenuItem_Click);
			// 
			// registerToolStripMenuItem
			// 
			this.registerToolStripMenuItem.AutoSize = false;
			this.registerToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.registerToolStripMenuItem.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.registerToolStripMenuItem.Name = "registerToolStripMenuItem";
			this.registerToolStripMenuItem.Size = new System.Drawing.Size(274, 26);
			this.registerToolStripMenuItem.Text = "Register";
			this.registerToolStripMenuItem.Click += new System.EventHandler(this.registerToolStripMenuItem_Click);
			// 
			// ttMain
			// 
			this.ttMain.ShowAlways = true;
			// 
			// ofd
			// 
			this.ofd.Filter = "HL7 files (*.hl7)|*.hl7|Text files (*.txt)|*.txt|All files (*.*)|*.*";
			this.ofd.Title = "Select HL7 message file to test";
			// 
			// openXMLDialog
			// 
			this.openXMLDialog.Filter = "HL7Kit2018 mapping files (*.hl7kit)|*.hl7kit";
			this.openXMLDialog.Title = "Select mapping XML file";
			// 
			// saveXMLDialog
			// 
			this.saveXMLDialog.Filter = "HL7Kit2018 mapping files (*.hl7kit)|*.hl7kit";
			this.saveXMLDialog.Title = "Select / create XML file to save mapping";
			// 
			// pbInbound
			// 
			this.pbInbound.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pbInbound.Image = global::HL7MappingApplication.Properties.Resources.InboundArrow;
			this.pbInbound.Location = new System.Drawing.Point(971, 3);
			this.pbInbound.Margin = new System.Windows.Forms.Padding(0);
			this.pbInbound.Name = "pbInbound";
			this.pbInbound.Size = new System.Drawing.Size(24, 24);
			this.pbInbound.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pbInbound.TabIndex = 28;
			this.pbInbound.TabStop = false;
			// 
			// lblInbound
			// 
			this.lblInbound.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblInbound.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(9)))), ((int)(((byte)(40)))), ((int)(((byte)(68)))));
			this.lblInbound.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.lblInbound.ForeColor = System.Drawing.Color.White;
			this.lblInbound.Location = new System.Drawing.Point(912, 5);
			this.lblInbound.Margin = new System.Windows.Forms.Padding(0);
			this.lblInbound.Name = "lblInbound";
			this.lblInbound.Size = new System.Drawing.Size(62, 19);
			this.lblInbound.TabIndex = 29;
			this.lblInbound.Text = "Inbound";
			this.lblInbound.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// spFirstlevel
			// 
			this.spFirstlevel.BackColor = System.Drawing.Color.White;
			this.spFirstlevel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.spFirstlevel.Location = new System.Drawing.Point(0, 33);
			this.spFirstlevel.Margin = new System.Windows.Forms.Padding(0);
			this.spFirstlevel.Name = "spFirstlevel";
			this.spFirstlevel.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// spFirstlevel.Panel1
			// 
			this.spFirstlevel.Panel1.BackColor = System.Drawing.Color.White;
			this.spFirstlevel.Panel1.Controls.Add(this.panel1);
			this.spFirstlevel.Panel1.Controls.Add(this.spSecondLevel);
			// 
			// spFirstlevel.Panel2
			// 
			this.spFirstlevel.Panel2.BackColor = System.Drawing.Color.White;
			this.spFirstlevel.Panel2.Controls.Add(this.messageRulesList);
			this.spFirstlevel.Panel2.Padding = new System.Windows.Forms.Padding(10, 10, 10, 0);
			this.spFirstlevel.Size = new System.Drawing.Size(1012, 685);
			this.spFirstlevel.SplitterDistance = 481;
			this.spFirstlevel.SplitterWidth = 3;
			this.spFirstlevel.TabIndex = 24;
			this.spFirstlevel.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.spFirstlevel_SplitterMoved);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.Black;
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 480);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(1012, 1);
			this.panel1.TabIndex = 24;
			// 
			// spSecondLevel
			// 
			this.spSecondLevel.BackColor = System.Drawing.Color.White;
			this.spSecondLevel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.spSecondLevel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.spSecondLevel.Location = new System.Drawing.Point(0, 0);
			this.spSecondLevel.Margin = new System.Windows.Forms.Padding(0);
			this.spSecondLevel.Name = "spSecondLevel";
			// 
			// spSecondLevel.Panel1
			// 
			this.spSecondLevel.Panel1.BackColor = System.Drawing.Color.White;
			this.spSecondLevel.Panel1.Controls.Add(this.fromMessageStructure);
			this.spSecondLevel.Panel1.Controls.Add(this.messageStructure);
			// 
			// spSecondLevel.Panel2
			// 
			this.spSecondLevel.Panel2.BackColor = System.Drawing.Color.White;
			this.spSecondLevel.Panel2.Controls.Add(this.DBStructure);
			this.spSecondLevel.Panel2.Controls.Add(this.pnlLeft);
			this.spSecondLevel.Size = new System.Drawing.Size(1012, 481);
			this.spSecondLevel.SplitterDistance = 455;
			this.spSecondLevel.SplitterWidth = 3;
			this.spSecondLevel.TabIndex = 0;
			this.spSecondLevel.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.spSecondLevel_SplitterMoved);
			// 
			// fromMessageStructure
			// 
			this.fromMessageStructure.BackColor = System.Drawing.Color.White;
			this.fromMessageStructure.ClearRulesParent = null;
			this.fromMessageStructure.Edited = false;
			this.fromMessageStructure.LoadRulesForEventTypeParent = null;
			this.fromMessageStructure.Location = new System.Drawing.Point(9, 237);
			this.fromMessageStructure.Margin = new System.Windows.Forms.Padding(0);
			this.fromMessageStructure.Name = "fromMessageStructure";
			this.fromMessageStructure.Size = new System.Drawing.Size(443, 219);
			this.fromMessageStructure.TabIndex = 22;
			// 
			// pnlLeft
			// 
			this.pnlLeft.BackColor = System.Drawing.Color.Black;
			this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlLeft.Location = new System.Drawing.Point(0, 0);
			this.pnlLeft.Name = "pnlLeft";
			this.pnlLeft.Size = new System.Drawing.Size(1, 481);
			this.pnlLeft.TabIndex = 24;
			// 
			// lblExpirationDays
			// 
			this.lblExpirationDays.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(9)))), ((int)(((byte)(40)))), ((int)(((byte)(68)))));
			this.lblExpirationDays.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblExpirationDays.ForeColor = System.Drawing.Color.Red;
			this.lblExpirationDays.Location = new System.Drawing.Point(289, 4);
			this.lblExpirationDays.Name = "lblExpirationDays";
			this.lblExpirationDays.Size = new System.Drawing.Size(374, 22);
			this.lblExpirationDays.TabIndex = 47;
			this.lblExpirationDays.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// messageStructure
			// 
			this.messageStructure.BackColor = System.Drawing.Color.White;
			this.messageStructure.ClearRulesParent = null;
			this.messageStructure.DirectionText = "";
			this.messageStructure.LoadRulesForEventTypeParent = null;
			this.messageStructure.Location = new System.Drawing.Point(0, 0);
			this.messageStructure.Margin = new System.Windows.Forms.Padding(0);
			this.messageStructure.Name = "messageStructure";
			this.messageStructure.Size = new System.Drawing.Size(455, 237);
			this.messageStructure.TabIndex = 21;
			// 
			// DBStructure
			// 
			this.DBStructure.AllowDrop = true;
			this.DBStructure.BackColor = System.Drawing.Color.White;
			this.DBStructure.Dock = System.Windows.Forms.DockStyle.Fill;
			this.DBStructure.Location = new System.Drawing.Point(1, 0);
			this.DBStructure.Margin = new System.Windows.Forms.Padding(0);
			this.DBStructure.Name = "DBStructure";
			this.DBStructure.Size = new System.Drawing.Size(553, 481);
			this.DBStructure.TabIndex = 22;
			// 
			// messageRulesList
			// 
			this.messageRulesList.AllowDrop = true;
			this.messageRulesList.AutoScroll = true;
			this.messageRulesList.BackColor = System.Drawing.Color.White;
			this.messageRulesList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.messageRulesList.Location = new System.Drawing.Point(10, 10);
			this.messageRulesList.Margin = new System.Windows.Forms.Padding(0);
			this.messageRulesList.Name = "messageRulesList";
			this.messageRulesList.Size = new System.Drawing.Size(992, 191);
			this.messageRulesList.TabIndex = 0;
			// 
			// MainFrm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.Gainsboro;
			this.ClientSize = new System.Drawing.Size(1012, 718);
			this.Controls.Add(this.lblExpirationDays);
			this.Controls.Add(this.pbInbound);
			this.Controls.Add(this.lblInbound);
			this.Controls.Add(this.spFirstlevel);
			this.Controls.Add(this.mnuMain);
			this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.mnuMain;
			this.MinimumSize = new System.Drawing.Size(970, 580);
			this.Name = "MainFrm";
			this.Text = "HL7 Mapping";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainFrm_FormClosing);
			this.Load += new System.EventHandler(this.MainFrm_Load);
			this.Resize += new System.EventHandler(this.MainFrm_Resize);
			this.mnuMain.ResumeLayout(false);
			this.mnuMain.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbInbound)).EndInit();
			this.spFirstlevel.Panel1.ResumeLayout(false);
			this.spFirstlevel.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.spFirstlevel)).EndInit();
			this.spFirstlevel.ResumeLayout(false);
			this.spSecondLevel.Panel1.ResumeLayout(false);
			this.spSecondLevel.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.spSecondLevel)).EndInit();
			this.spSecondLevel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		
		// main form loading		
		private void MainFrm_Load(object sender, System.EventArgs e)
		{			
			// A configuration or licence failure is only reported here; loading goes on so the
			// rest of the form still comes up.
			try
			{
				// license activation and corresponding mneu visibility
                if (Program._license.Check())
                {
                    registerToolStripMenuItem.Visible = false;
                }

                // With an empty evaluation message Register is hidden; with any other text it is
                // shown.
                if (_EvalMessage == "")
                {
                    registerToolStripMenuItem.Visible = false;
                }
                else
                {
                    registerToolStripMenuItem.Visible = true;
                }


                // "NotRelevant" is the marker for "nothing to show", so the label keeps its empty
                // designer text in that case.
                if (_EvalMessage != "NotRelevant")
                {
                    lblExpirationDays.Text = _EvalMessage;
                }
					
							
				// set values of configuration variables					
				HL7MappingApplication.BL.AppInfo.ConfPath = System.Environment.GetCommandLineArgs()[0];
				// Strips everything after the last backslash of the executable path, e.g.
				// "C:\Tools\Map.exe" becomes "C:\Tools\", so the folder keeps its trailing
				// separator for Path.Combine.
				HL7MappingApplication.BL.AppInfo.ConfPath = HL7MappingApplication.BL.AppInfo.ConfPath.Remove(HL7MappingApplication.BL.AppInfo.ConfPath.LastIndexOf("\\")+1);

				// The configuration read and written later (LastXMLPath, LastDirection,
				// HL7ConnectionString) is the one belonging to HL7Mapper.exe in that folder,
				// whichever executable is running.
				string cDest = Path.Combine(HL7MappingApplication.BL.AppInfo.ConfPath, "HL7Mapper.exe");
				HL7MappingApplication.BL.AppInfo.config = ConfigurationManager.OpenExeConfiguration(cDest);								
			}
			catch (Exception ex)
			{
				// AppInfo.config may stay unset after this error, and the later settings reads in
				// LoadMainForm then fail inside their own try blocks.
				HL7MappingApplication.BL.AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error, false, false);				
			}

			// The mapping view is put into mapping mode before LoadMainForm calls InitForMapping
			// on it.
			fromMessageStructure.SetViewMode(MessageViewType.mapping);

			// CheckConf true means a connection or configuration failure opens the configuration
			// dialog instead of only disabling the controls.
			LoadMainForm(true);
			
			// refresh gui since form preferences have been changed
			messageRulesList.ResizeAll(messageRulesList.Width);

			// Both views are docked to fill the same panel only after loading;
			// SetStructureViewType keeps just one of them visible.
			messageStructure.Dock = DockStyle.Fill;
			fromMessageStructure.Dock = DockStyle.Fill;

			// Runs last so the restored window size and splitter distances are applied after the
			// layout built above, and they override it.
			LoadGUI();
		}

		/// <summary>
		/// Delegates to whichever structure view is current.
		/// </summary>
		public void RedrawEventList()
		{
			this._CurrentStructureView.RedrawEventList();
		}

		/// <summary>
		/// The trigger items, Configuration, Register and source switch are not touched, so
		/// Configuration stays reachable while the editing controls are disabled.
		/// </summary>
		public void SetAllControlsEnabledState(bool Enable)
		{
			testToolStripMenuItem.Enabled = Enable;
			loadToolStripMenuItem.Enabled = Enable;	
			newToolStripMenuItem.Enabled = Enable;
			saveToolStripMenuItem.Enabled = Enable;
			saveAsToolStripMenuItem.Enabled = Enable;
			changeDirectionToolStripMenuItem.Enabled = Enable;
			messageStructure.Enabled = Enable;			
			fromMessageStructure.Enabled = Enable;
			DBStructure.Enabled = Enable;
			messageRulesList.Enabled = Enable;
		}
		
		// main functions
		private string LoadMainForm(bool CheckConf)
		{			
			// Stays empty on first load; on a reload after configuration it keeps the open file's
			// path, because CurrentRules is replaced further down and the path would be lost.
			string tmpPathToLoad = "";
			// Read before the try block, while the old CurrentRules still exists.
			if (!CheckConf)
				tmpPathToLoad = AppInfo.CurrentRules.PathToXMLs;
						
			try
			{		
				// The startup path needs a trailing backslash because InitAppInfo receives a
				// folder prefix.
				AppInfo.InitAppInfo(System.Windows.Forms.Application.StartupPath + "\\");
				
				// The mapping view needs the flavour path, message version and segment separator
				// that InitAppInfo has just loaded.
				fromMessageStructure.MessageViewInit(MessageHandling.PathToFlavor, AppInfo.MsgVersion, MessageHandling.SegmentSeparator);
												
				try
				{
					// A connection that opens but reports no initial catalog is turned into an
					// exception, so both failure kinds go through the same handling.
					DBService.LoadCurrentDBService(AppInfo.connStr, AppInfo.provName,true);

					// A fresh rules container bound to the connection string replaces any earlier
					// one, which drops all rules held in memory.
					AppInfo.CurrentRules = new HL7Rules(AppInfo.connStr);

					string initCatalog = "";
					DBService.CheckConnection(AppInfo.connStr, AppInfo.provName, ref initCatalog);
					
					if (initCatalog == "")
						throw new Exception("Empty initial catalog");
				}
				catch (Exception  e)
				{
					// On startup the failure shows a warning, restores the last direction from the
					// configuration and opens the configuration dialog; on a reload it only shows
					// the error and disables the controls.
					if (CheckConf)
					{
						AppInfo.ShowMessageForm(e.Message + Resources.ConnStringDefineWarning, "Warning", MessageMode.Warning, false, false);
						AppInfo.CurrentDirection = (RulesDirection)Convert.ToInt32(AppInfo.config.AppSettings.Settings["LastDirection"].Value);
						SetCofiguration(true);
					}
					else
					{
						AppInfo.ShowMessageForm(e.Message, "Error", MessageMode.Error, false, false);
						SetAllControlsEnabledState(false);
					}
				}	
			}
			catch (Exception e)
			{

                // Covers failures in InitAppInfo or MessageViewInit, with the same startup and
                // reload split as the inner handler.
                if (CheckConf)
                {
                    AppInfo.ShowMessageForm("Error: " + e.Message + Resources.CheckConfigurationAlert, "Error", MessageMode.Error, false, false);
					SetCofiguration(true);
				}
				else
				{
					AppInfo.ShowMessageForm("Error: " + e.Message , "Error", MessageMode.Error, false, false);
					SetAllControlsEnabledState(false);
				}
			}
			
			// set the current direction
			AppInfo.CurrentDirection = RulesDirection.Inbound;
			// Trigger items only apply to outbound mapping, and DisplayCurrentDirection sets them
			// again once the final direction is known.
			createTriggerToolStripMenuItem.Visible = AppInfo.CurrentDirection == RulesDirection.Outbound;
			deleteTriggerToolStripMenuItem.Visible = createTriggerToolStripMenuItem.Visible;
			
			string tmpLoadInitFile = "";
			// The remembered state is used when UseLastSaved is set or when this is a reload after
			// configuration (CheckConf false).
			if ((AppInfo.UseLastSaved) || (! CheckConf))
			{
				try
				{
					// A missing or non-numeric LastDirection leaves the direction at Inbound.
					AppInfo.CurrentDirection = (RulesDirection)Convert.ToInt32(AppInfo.config.AppSettings.Settings["LastDirection"].Value);
				}
				catch (Exception)
				{}

				// On startup the remembered LastXMLPath is used; on a reload the path captured
				// before CurrentRules was replaced is used instead.
				if (AppInfo.config.AppSettings.Settings["LastXMLPath"].Value != null)
				{
					if(CheckConf)
						tmpLoadInitFile = AppInfo.config.AppSettings.Settings["LastXMLPath"].Value;					
					else
						tmpLoadInitFile = tmpPathToLoad;
				}
			}
			
			// if the form is loading with in the loadfilemode &  the file's choice is used - initfile value is not null

			if (_LoadInitFile != "")
				tmpLoadInitFile = _LoadInitFile;
			// The child controls are wired with callbacks into this form, so their later rule
			// edits and selections all come back through AddRule, DeleteRule, UpdateRule and
			// SelectRulesInTheList.
			try
			{
				// The Test caption follows the direction, e.g. "Inbound test".
				testToolStripMenuItem.Text = AppInfo.CurrentDirection.ToString() + " test";

				messageStructure.MessageStructureInit(this, new CommonControls.LoadRulesForEventTypeHandler(this.LoadRulesForEventType),
							new CommonControls.ClearRulesHandler(this.ClearRules), false);
            
				DBStructure.DBStructureInit(
							this,
							new CommonControls.AddRuleHandler(this.AddRule), 
							new CommonControls.SelectRulesInTheListHandler(this.SelectRulesInTheList),
							new CommonControls.DeleteAllRulesByTableHandler(this.DeleteAllRulesByTable), 
							new CommonControls.DeleteRuleHandler(this.DeleteRule),
							false);

				messageRulesList.Init(
							this,
							CheckConf,
							new CommonControls.SelectRulesInTheListHandler(this.SelectRulesInTheList), 
							new CommonControls.DeleteRuleHandler(this.DeleteRule), 
							new CommonControls.UpdateRuleHandler(this.UpdateRule));

				fromMessageStructure.InitForMapping(new CommonControls.LoadRulesForEventTypeHandler(LoadRulesForEventType), new CommonControls.ClearRulesHandler(ClearRules),
							new CommonControls.SelectRulesInTheListHandler(SelectRulesInTheList), new CommonControls.BeforeSelectEventTypeHandler(BeforeLoadEventType),
							new CommonControls.SetEditedSavedValuesHandler(SetEditedSavedValues), new CommonControls.SwitchToOutboundResponseHandler(SwitchToOutboundResponse),
							new CommonControls.SelectEventTypeHandler(LoadEventTypeRules), new OnOpenMessageFileHandler(OpenMessageFile), new ExecuteInboundTestHandler(ExecuteInboundTestFromOpenedMessage),
							AppInfo.eveTypesParser.MsgNames);
			
				// The view choice has to come before LoadFile, which loads the structure through
				// _CurrentStructureView.
				if (AppInfo.CurrentDirection == RulesDirection.Outbound)
					SetStructureViewType(StructureViewType.DICOM);
				else SetStructureViewType(StructureViewType.Mapping);

				// False means no file dialog; the path chosen above, possibly empty, is loaded
				// directly.
				this.LoadFile(tmpLoadInitFile, false);

                // When a file was named, the direction may change to the one that actually has
                // rules in it, e.g. an outbound-only file switches to Outbound.
                if (tmpLoadInitFile != String.Empty)
                {
                    this.SetCurrentDirectionByRuleExistenceInTheFile();
                }
			
				this.DisplayCurrentDirection();

				// Select and load the very first rule from those which were loaded from the xml file - definition
				bool DataValid = false;
				// The returned first event type becomes the current one; DataValid is not read
				// afterwards.
				AppInfo.CurrentEventType = _CurrentStructureView.LoadFirstRuleFromFile(AppInfo.CurrentRules, AppInfo.CurrentEventType, AppInfo.CurrentDirection, MessageHandling.CurrentSource, out DataValid);

                DBStructure.SetLayout(AppInfo.CurrentDirection == RulesDirection.Outbound && AppInfo.InteractiveOutbound);
			}
			catch (Exception ex)
			{
                // A failure here leaves the views partly initialised, so it is shown and the
                // controls are disabled until a configuration reloads them.
				AppInfo.ShowMessageForm("Error: " + ex.Message, "Error", MessageMode.Error, false, false);
				SetAllControlsEnabledState(false);
			}
			// Empty on startup; on a reload SetCofiguration passes this path to
			// ResetUpperValuesFromTemp.
			return tmpPathToLoad;
		}

		/// <summary>
		/// Callback from the mapping view when an event type is selected: the type is stored first,
		/// then its rules for the current direction are read from the loaded XML and handed to
		/// fromMessageStructure.
		/// </summary>
		private void LoadEventTypeRules(string EvType)
		{
			AppInfo.CurrentEventType = EvType;		
			
			try
			{
			   AppInfo.CurrentRules.ReadRulesFromLoadedXML(AppInfo.CurrentDirection, AppInfo.CurrentEventType);
			}
			catch (Exception ex)
			{
				new MessageForm("Error on reading rules from XML", ex.Message, MessageMode.Error, false, false).ShowDialog();
				// After a read error the new event type stays current, but the view is not given
				// any rules.
				return;

			}

			fromMessageStructure.LoadCurrentRules(AppInfo.CurrentRules);

          
		}


        /// <summary>
        /// When the loaded file has no event type for the current direction but does have one for
        /// the other, the direction flips; when neither has one, it stays as it is.
        /// </summary>
        private void SetCurrentDirectionByRuleExistenceInTheFile()
        {
            string tmpEvType = AppInfo.CurrentRules.FindFirstEventTypeInLoadedXML(AppInfo.CurrentDirection);

            if (tmpEvType == string.Empty)
            {
				RulesDirection newCurrentDirection = (AppInfo.CurrentDirection == RulesDirection.Inbound ? RulesDirection.Outbound : RulesDirection.Inbound);

                tmpEvType = AppInfo.CurrentRules.FindFirstEventTypeInLoadedXML(newCurrentDirection);

                if (tmpEvType != string.Empty )
                {
                    AppInfo.CurrentDirection = newCurrentDirection;
                }
            }
        }

		/// <summary>
		/// Puts the arrow and the label 100 pixels from the menu's right edge. For a width of 1012,
		/// Outbound puts the 24-pixel arrow at 912 and the label at 936; Inbound puts the 62-pixel
		/// label at 912 and the arrow at 974.
		/// </summary>
		private void DisplayCurrentDirection()
		{
			if (AppInfo.CurrentDirection == RulesDirection.Outbound)
			{
				changeDirectionToolStripMenuItem.Text = "Switch to Inbound mapping";

				createTriggerToolStripMenuItem.Visible = true;
				deleteTriggerToolStripMenuItem.Visible = true;

				lblInbound.Text = "Outbound";
				lblInbound.TextAlign = ContentAlignment.MiddleLeft;

				pbInbound.Image = global::HL7MappingApplication.Properties.Resources.OutboundArrow;
				pbInbound.Left = mnuMain.Width - 100;
				lblInbound.Left = pbInbound.Left + pbInbound.Width;
			}
			else
			{
				changeDirectionToolStripMenuItem.Text = "Switch to Outbound mapping";

				createTriggerToolStripMenuItem.Visible = false;
				deleteTriggerToolStripMenuItem.Visible = false;

				lblInbound.Text = "Inbound";

				pbInbound.Image = global::HL7MappingApplication.Properties.Resources.InboundArrow;
				lblInbound.TextAlign = ContentAlignment.MiddleRight;
				lblInbound.Left = mnuMain.Width - 100;
				pbInbound.Left = lblInbound.Left + lblInbound.Width;
			}
			testToolStripMenuItem.Text = AppInfo.CurrentDirection.ToString() + " test";

		}
		
		/// <summary>
		/// AddToList puts the rule into MessageHandling's rule set and ReloadList adds it to the
		/// rules list. It always goes to the current view, and goes to the DB view only when the
		/// view returned a node and the rule is not a constant. Returns true only when both the
		/// view and the DB view accepted it.
		/// </summary>
		public bool AddRule(MsgRule rule, bool ReloadList, bool AddToList, bool SelectAdded, bool RebuildOutputMessage = false)
		{	   
			bool ret = true;
            bool structureRuleAddResult = true;
			// Add the rule to current rules' structure
			OneRulePresentation oneRulePresentation = null;
			
			if (AddToList)
			{
                MessageHandling.AddRule(rule);
			}
            // Add the rule to the middle list in the mapping tab

            if (ReloadList)
            {
               oneRulePresentation = messageRulesList.AddRule(rule, SelectAdded);
            }

            // Add the rule to the message mapping in the top tab

            MessageNodeInfo node = _CurrentStructureView.AddRule(rule, RebuildOutputMessage);
		
			// A null node means the message structure has no place for this rule; the DB view is
			// then skipped.
			if (node == null)
				structureRuleAddResult = false;
			else
			{
				// Add the rule to the DB monitoring in the bottom tab

                if (rule.TableName != HL7Rules.ConstantName)
                {
                    if (!DBStructure.AddRule(node))
                        ret = false;
                }
			}

			// Example: the view accepts the rule but DBStructure.AddRule fails, so ret is false,
			// the rule's boxes turn LightCoral with DBValid false and MsgValid true, and the
			// method returns false.
			if (!structureRuleAddResult || !ret)
			{
				if (oneRulePresentation != null)
				{
					oneRulePresentation.SetTextBoxesColor(System.Drawing.Color.LightCoral);
					oneRulePresentation.DBValid = ret;
					oneRulePresentation.MsgValid = structureRuleAddResult;
				}
			}

			// Only a selected new rule marks the mapping as edited; bulk loading passes false so
			// the title gets no asterisk.
			if (SelectAdded)
				SetEditedSavedValues(true);

            if (structureRuleAddResult)
			    return ret;
            else
                return false;
		}
		
		/// <summary>
		/// Constant rules skip the DB view; they are always selected in the list, make the view
		/// rebuild its output and mark the mapping as edited.
		/// </summary>
		public void AddConstantRule(MsgRule rule)
		{
			MessageHandling.AddRule(rule);
			messageRulesList.AddRule(rule, true);

			_CurrentStructureView.AddRule(rule, true);

			SetEditedSavedValues(true);
		}		
		
		/// <summary>
		/// Edited is reset but Saved is left as it is; callers that need the saved state cleared
		/// call SetEditedSavedValues themselves.
		/// </summary>
		public void ClearRules()
		{			
			AppInfo.CurrentEventType = "";

			if (AppInfo.CurrentRules != null)
			{
				AppInfo.CurrentRules.ResetRules();
			}
			
			AppInfo.Edited = false;

			DBStructure.ResetDbStructure();
			messageRulesList.ClearRules(true);
			messageStructure.Reset();
			fromMessageStructure.Reset();

		}

		/// <summary>
		/// Removal runs from the rule set through the list (when ReloadList is set), the current
		/// view and the DB view, then marks the mapping edited and lets Test come back if the
		/// remaining list is valid.
		/// </summary>
		public void DeleteRule(MsgRule rule, bool ReloadList, bool RebuildOutputMessage = false)
		{		
			MessageHandling.DeleteRule(rule);
			
			if (ReloadList)
				messageRulesList.DeleteRule(rule);
			_CurrentStructureView.DeleteRule(rule, RebuildOutputMessage);

			DBStructure.DeleteRule(rule);	
			
			SetEditedSavedValues(true);
			CheckTestMenu();
		}

		/// <summary>
		/// Removes every rule of the rule's table from the list, view and DB view before
		/// MessageHandling drops them from the rule set.
		/// </summary>
		public void DeleteAllRulesByTable(MsgRule rule)
		{			
			messageRulesList.DeleteAllRulesByTable(rule);
			_CurrentStructureView.DeleteAllRulesByTable(rule, AppInfo.CurrentRules.Rules);
			DBStructure.DeleteRule(rule);

			MessageHandling.DeleteAllRulesByTable(rule);

			SetEditedSavedValues(true);
			CheckTestMenu();
		}

		/// <summary>
		/// Only HL7 outbound output depends on the tables; the argument is true only when the
		/// deleted table is the current start table.
		/// </summary>
		public void UpdateOutputAfterAddDeleteTable(string TableName, bool Deleted)
		{
			if ((MessageHandling.CurrentSource == StructureSource.HL7) && (AppInfo.CurrentDirection == RulesDirection.Outbound))
			{
				messageStructure.ReloadOutput(Deleted && (AppInfo.CurrentRules.StartTable == TableName));
			}
		}

		/// <summary>
		/// An update is a delete followed by an add with AddToList set and output rebuilding on;
		/// the result is AddRule's, so false means the new rule did not fit the structure or the DB
		/// view.
		/// </summary>
		public bool UpdateRule(MsgRule OldRule, MsgRule NewRule, bool ReloadList)
		{			
			DeleteRule(OldRule, ReloadList, false);

			SetEditedSavedValues(true);
			return AddRule(NewRule, ReloadList,true,false, true);
		}

		/// <summary>
		/// Delegates the start table rename to the current view.
		/// </summary>
		public void SynchronizeOutputStartData(String OldStart, string NewStart)
		{
			_CurrentStructureView.SynchronizeOutputStartData(OldStart, NewStart);
		}
		
		/// <summary>
		/// Keeps the title in step with the flags: true appends a single "*" ("HL7 Mapping -
		/// a.hl7kit" becomes "HL7 Mapping - a.hl7kit*"), and false removes every "*" in the title.
		/// </summary>
		public void SetEditedSavedValues(bool AddAsterisk)
		{
			if (AddAsterisk)
			{
				AppInfo.Edited = true;
				AppInfo.Saved = false; 
				// Substring needs a title of at least one character; every title set in this form
				// has text.
				if (this.Text.Substring(this.Text.Length - 1) != "*")
					this.Text = this.Text + "*";
			}
			else
			{
				AppInfo.Edited = false;
				AppInfo.Saved = true;
				this.Text = this.Text.Replace("*", "");
			}
		}
			
		/// <summary>
		/// Routing by source: a combobox selection goes to the list and the DB view; the HL7 tree
		/// goes to the list and, when inbound, to the current view; the DB tree goes to the DB view
		/// and the current view; the start table field goes only to the current view.
		/// </summary>
		public void SelectRulesInTheList(MsgRule rule, SelectionSource ByWhat)
		{
			if (ByWhat == SelectionSource.FromCombobox ||
				ByWhat == SelectionSource.FromHL7TreeView)
				messageRulesList.SelectRulesInTheList(rule, ByWhat);

			if (ByWhat == SelectionSource.FromCombobox ||
				ByWhat == SelectionSource.FromDBTreeView)
				DBStructure.SelectRulesInTheList(rule);

            if (ByWhat == SelectionSource.FromHL7TreeView && AppInfo.CurrentDirection == RulesDirection.Inbound 
				|| ByWhat == SelectionSource.FromDBTreeView || ByWhat == SelectionSource.FromStartTableField)
            {
				_CurrentStructureView.SelectRulesInTheList(rule);
            }
		}

		/// <summary>
		/// Called before the view switches event type. The outgoing type's rules are written into
		/// the loaded XML and, if unsaved, to disk. Then, for a different non-empty new type, its
		/// rules are read, any newly opened message file is recorded, and the XML and file are
		/// written again.
		/// </summary>
		public void BeforeLoadEventType(string NewType)
		{		
			// An empty current type means nothing is loaded yet, so there is nothing to keep.
			if (AppInfo.CurrentEventType != "")
			{
				MessageHandling.UpdateEventTypeIfNeed();
		
				AppInfo.CurrentRules.SaveRulesToLoadedXML(AppInfo.CurrentDirection, AppInfo.CurrentEventType, true);

				if (!AppInfo.Saved)
				{
					// Only a written file clears the edited marks; Save As clears them itself.
					try
					{
						AppInfo.CurrentRules.SaveToFile();
						SetEditedSavedValues(false);
					}
					catch (Exception e)
					{						
						// Yes opens Save As; No leaves the edited marks in place.
						if (AppInfo.ShowMessageForm(e.Message + "\r\nDo you want to save mapping as new file?" , "Error", MessageMode.Error, true, false) == DialogResult.Yes)
						{
							SaveAsExecute();							
						}
					}
				}
			}
			
			// move to another EvType - parameter isn't empty
			if (NewType != "" && (AppInfo.CurrentEventType != NewType) && (AppInfo.CurrentEventType != NewType))
			{
				AppInfo.CurrentEventType = NewType;
				AppInfo.CurrentRules.ReadRulesFromLoadedXML(AppInfo.CurrentDirection, AppInfo.CurrentEventType);

                bool CloseOriginalMessageFile = true;

				// The file from OpenMessageFile becomes the only active entry. When it is not
				// listed yet it is added as active and the original message file is kept open
				// (CloseOriginalMessageFile false).
				if (NewOpenedFile != "")
                {
					bool FileExists = false;
					foreach (OpenedMessageFile omf in AppInfo.CurrentRules.OpenedFiles)
                    {
						if (omf.PathToFile == NewOpenedFile)
                        {
							omf.IsActive = true;
							FileExists = true;
                        }
						else omf.IsActive = false;
                    }
					if (!FileExists)
                    {
						AppInfo.CurrentRules.OpenedFiles.Add(new OpenedMessageFile(NewOpenedFile, true));
						CloseOriginalMessageFile = false;
                    }

			        NewOpenedFile = "";
                }

                AppInfo.CurrentRules.SaveRulesToLoadedXML(AppInfo.CurrentDirection, AppInfo.CurrentEventType, CloseOriginalMessageFile);

				try
				{
					// Writes only when the new type has rules and its name does not contain "ACK";
					// for ACK types only the event flags set in the XML are kept.
					if (AppInfo.CurrentRules.Rules.Count > 0 && (!AppInfo.CurrentEventType.Contains("ACK")))  // for ACK just set flags in the Events
						AppInfo.CurrentRules.SaveToFile();
				}
				catch (Exception e)
				{
					if(AppInfo.ShowMessageForm(e.Message + "\r\nDo you want to save mapping as new file?" , "Error", MessageMode.Error, true, false) == DialogResult.Yes)
					{
						SaveAsExecute();
					}	
				}

			}
		}

		/// <summary>
		/// Delegates to the DB view, which loads the values for this start key.
		/// </summary>
		public void LoadDBValues(long StartValue)
		{			
			DBStructure.LoadValues(StartValue);
		}

		/// <summary>
		/// The interactive-outbound setting alone decides the layout here, without checking the
		/// current direction.
		/// </summary>
		public void ResetDBLayout()
		{
			DBStructure.SetLayout(AppInfo.InteractiveOutbound);
			DBStructure.ResetLeftPositions();
		}

		/// <summary>
		/// The view is reset first, so a failed read leaves it empty. The file is read with the
		/// system default encoding unless a byte order mark says otherwise. NewOpenedFile is set
		/// before parsing, so the path is recorded even when LoadMessage throws.
		/// </summary>
		public void OpenMessageFile(string newPath)
        {
			fromMessageStructure.Reset();
			StreamReader sr = null;
			try
			{
				sr = new System.IO.StreamReader(newPath, Encoding.Default, true);
				NewOpenedFile = newPath;
				fromMessageStructure.LoadMessage(sr.ReadToEnd(), MessageHandling.PathToFlavor, AppInfo.MsgVersion, MessageHandling.SegmentSeparator, true, false);
			}
			catch (Exception e)
			{
				new MessageForm("Open file", e.Message, MessageMode.Error, false, false).ShowDialog();
			}
			finally
			{
				if (sr != null)
					sr.Close();
			}
        }

		private List<OpenedMessageFile> GetOpenedFilesByEventType(string EvType)
        {
			return null;
        }

		/// <summary>
		/// Null rules means read this event type's rules from the loaded XML; a list is appended to
		/// the current rules instead. The rules list is cleared, each non-constant rule's table is
		/// added to the DB view if missing, and each rule goes through AddRule with AddToList false
		/// because it is already in the rule set.
		/// </summary>
		public List<OpenedMessageFile> LoadRulesForEventType(List<MsgRule> rules, bool FromSourceSwitch, bool RebuildOutputMessage = false)
		{ 
			// Load the rules from the file only if no rules were passed as a parameter

            if (rules == null)
            {
				try
				{
					AppInfo.CurrentRules.ReadRulesFromLoadedXML(AppInfo.CurrentDirection, AppInfo.CurrentEventType);
				}
				catch (Exception ex)
				{
					new MessageForm("Selected DB is not compatible with the mapping rules", ex.Message, MessageMode.Error, false, false).ShowDialog();
				}
			}
			else 
			{
				AppInfo.CurrentRules.Rules.AddRange(rules);				
			}

			DBStructure.SetEnabledCheckBox();
			bool DBLoadValid = true;
			bool StructureLoadValid = true;
			// The DB pane is hidden while tables and rules are added and shown again afterwards.
			DBStructure.SetPaneVisibility(false);
			
			string ValidationMessage = "";

			// Clean the list, get rid of old rules

            messageRulesList.ClearRules(false);

            // Response information is kept by the rules list for outbound and by the current view
            // for inbound.
            if (AppInfo.CurrentDirection == RulesDirection.Outbound)
            {
                messageRulesList.SetResponseInfo();
			}
			else
			{
				_CurrentStructureView.SetResponseInfo(AppInfo.CurrentRules.Response);
			}
            // Load all the rules which are already in the system into the structure presentation		

            foreach (MsgRule rule in AppInfo.CurrentRules.Rules)
			{
			    if (rule.TableName != HL7Rules.ConstantName)
                {
                    if (!DBStructure.TableExists(rule.TableName) && !DBStructure.AddTableToContainer(rule.TableName))
                        DBLoadValid = false;
                }

                DBStructure.SetAllForeignKeysColor();

				// RebuildOutputMessage is passed on for every rule, so a true value rebuilds the
				// output once per rule.
				if (!AddRule(rule, true, false, false, RebuildOutputMessage))
                    StructureLoadValid = false;
			}

            DBStructure.SetPaneVisibility(true);
            DBStructure.ScrollToNew();
			DBStructure.SetLayout(AppInfo.CurrentDirection == RulesDirection.Outbound && AppInfo.InteractiveOutbound);

            messageRulesList.LoadStartPoint();

			// Resize controls, check size and show correct controls set (with or without tables i.e. segments controls)
			
			if (FromSourceSwitch)
				messageRulesList.RestructureMessageControls();
			else
				messageRulesList.ResizeAll(messageRulesList.Width);
			
			
			
			// Example: a DB failure plus an inbound structure failure gives DBStructureNotValid,
			// MsgStructureNotValidInbound and RulesNotValid joined by line breaks. When the DB
			// part is valid, the message starts with a line break.
			if ((!DBLoadValid) || (!StructureLoadValid) || (AppInfo.CurrentDirection == RulesDirection.Outbound && !AppInfo.CurrentRules.IsStartPointValid))
			{
				if (!DBLoadValid)
					ValidationMessage = Resources.DBStructureNotValid;
				if (!StructureLoadValid)
				{
					if (AppInfo.CurrentDirection == RulesDirection.Outbound )
						ValidationMessage = ValidationMessage + "\r\n" + Resources.MsgStructureNotValid;
					else
						ValidationMessage = ValidationMessage + "\r\n" + Resources.MsgStructureNotValidInbound;
				}

				if (AppInfo.CurrentDirection == RulesDirection.Outbound && !AppInfo.CurrentRules.IsStartPointValid)
					ValidationMessage = ValidationMessage + "\r\n" + Resources.StartPointNotValid;
						
				ValidationMessage = ValidationMessage + "\r\n" + Resources.RulesNotValid;
				AppInfo.ShowMessageForm(ValidationMessage, "Error", MessageMode.Error, false, false);
				
			}
			// An invalid start point is reported but does not disable Test; only DB and structure
			// failures do.
			testToolStripMenuItem.Enabled = (DBLoadValid && StructureLoadValid);

			return AppInfo.CurrentRules.OpenedFiles;
		}

        /// <summary>
        /// Only re-enables Test, and only once the whole list is valid; it never disables it.
        /// </summary>
        public void CheckTestMenu()
		{
			if (testToolStripMenuItem.Enabled == false) 
			{
				if (messageRulesList.AllIsValid())
					testToolStripMenuItem.Enabled = true;
			}
		}
		
		/// <summary>
		/// LoadFile returns early when the dialog is cancelled, but the direction check and
		/// first-rule load below still run against the rules already in memory.
		/// </summary>
		private void loadToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			this.LoadFile("", true);
			
			this.SetCurrentDirectionByRuleExistenceInTheFile();
			
			this.DisplayCurrentDirection();

			// Select and load the very first rule from those which were loaded from the xml file - definition
			bool DataValid = false;
			// The first event type in the loaded file becomes current, as at startup.
			AppInfo.CurrentEventType = _CurrentStructureView.LoadFirstRuleFromFile(AppInfo.CurrentRules, AppInfo.CurrentEventType, AppInfo.CurrentDirection, MessageHandling.CurrentSource, out DataValid);
		}

		private void saveToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			this.SaveToXML();
		}

        /// <summary>
        /// Applies only to outbound mappings that have rules: the start table must be set and must
        /// have passed validation.
        /// </summary>
        private bool CheckStartPoint()
        {
			if (AppInfo.CurrentDirection == RulesDirection.Outbound && AppInfo.CurrentRules.Rules.Count > 0)
			{
				if (AppInfo.CurrentRules.StartTable == "")
				{
					AppInfo.ShowMessageForm(Resources.StartPointNotDefinedError, "Error", MessageMode.Error, false, false);					
					return false;
				}
				else if (!AppInfo.CurrentRules.IsStartPointValid)
				{
					AppInfo.ShowMessageForm(Resources.StartPointNotValid, "Error", MessageMode.Error, false, false);
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Returns false when the list or the start point is invalid. With no file path yet it
		/// hands over to Save As and returns true whether or not the user completed that dialog, so
		/// callers cannot tell a cancelled Save As.
		/// </summary>
		private bool SaveToXML()
		{
            if (!messageRulesList.AllIsValid())
            {
                AppInfo.ShowMessageForm(Resources.InvalidFileAlert, "Error", MessageMode.Error, false, false);
                return false;
            }

            if (AppInfo.CurrentRules.PathToXMLs == "")
            {
                SaveAsExecute();
            }
            else
            {
				if (!CheckStartPoint())
					return false;
                try
                {
                    // Order matters: typed values go into the rules, then the response and the
                    // in-memory XML are updated, old triggers are removed, and only then is the
                    // file written.
                    messageRulesList.UpdateRulesFromTextBoxes();

					AppInfo.CurrentRules.Response = _CurrentStructureView.UpdateResponseInfo(AppInfo.CurrentRules.Response);

					AppInfo.UpdateCurrentRulesInXML();					
											
                    AppInfo.DeleteOldTriggers();							
                    
					// Only a written file clears the edited marks; Save As clears them itself.
					try
					{
						AppInfo.CurrentRules.SaveToFile();
						SetEditedSavedValues(false);
					}
					catch (Exception e)
					{						
						if (AppInfo.ShowMessageForm(e.Message + "\r\nDo you want to save mapping as new file?" , "Error", MessageMode.Error, true, false) == DialogResult.Yes)
						{
							SaveAsExecute();							
						}
					}

					// Events are reloaded after writing so both views' event type lists show what
					// was just saved.
					AppInfo.CurrentRules.ReloadEvents();
					messageStructure.UpdateEventTypesList(AppInfo.CurrentRules.Events);
					fromMessageStructure.UpdateEventTypesList(AppInfo.CurrentRules.Events);
				}
                catch (Exception e)
                {
                    AppInfo.ShowMessageForm(e.Message, "Error", MessageMode.Error, false, false);
                }
            }
			return true;
		}

		private void exitToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// CheckBeforeTest can veto. Inbound tests a message file picked in ofd; outbound opens its
		/// own test form. Failures from either test are shown, not thrown.
		/// </summary>
		private void testToolStripMenuItem_Click(object sender, System.EventArgs e)
		{			
			if (!MessageHandling.CheckBeforeTest())
				return; 

			try
			{				
				if (AppInfo.CurrentDirection == RulesDirection.Inbound)
				{
					if (ofd.ShowDialog() == DialogResult.OK)
						if (MessageHandling.TestInboundRules(ofd.FileName))
							AppInfo.ShowMessageForm(Resources.TestSuccessAlert, "Inbound test", MessageMode.OK, false, false);
				}
				else
				{
                    OutboundTestForm otf = new OutboundTestForm();	
                    otf.ShowDialog();					
				}
			}
			catch(Exception ex)
			{
				AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error, false, false);
			}			
		}

		/// <summary>
		/// Callback from the mapping view for the message already open in it; same checks and
		/// reporting as the menu test.
		/// </summary>
		private void ExecuteInboundTestFromOpenedMessage(string MessageText)
		{
			if (!MessageHandling.CheckBeforeTest())
				return;

			try
			{

				if (MessageHandling.TestInboundRulesFromMessage(MessageText))
					AppInfo.ShowMessageForm(Resources.TestSuccessAlert, "Inbound test", MessageMode.OK, false, false);
			}			
			catch (Exception ex)
			{
				AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error, false, false);
			}
		}

		private void changeDirectionToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			SwitchDirection();
		}

        /// <summary>
        /// After BeforeDirectionSwitch allows it, the direction and the view swap together
        /// (Outbound with the DICOM view, Inbound with the mapping view), the structure is reloaded
        /// for the current event type, and if no rules are defined the first rule in the file is
        /// loaded.
        /// </summary>
        private void SwitchDirection()
        {
			if (!BeforeDirectionSwitch())
				return;

            if (AppInfo.CurrentDirection == RulesDirection.Inbound)
            {
                AppInfo.CurrentDirection = RulesDirection.Outbound;
                this.messageStructure.SetResponseInfo("");					
                SetStructureViewType(StructureViewType.DICOM);
            }
            else
            {
                AppInfo.CurrentDirection = RulesDirection.Inbound;
                SetStructureViewType(StructureViewType.Mapping);
            }


            DisplayCurrentDirection();

            // reload structure

            long tmpInteractiveStartValue = AppInfo.CurrentInteractiveStartValue;
            string tmpInteractiveEvType = AppInfo.CurrentInteractiveEvType;

			_CurrentStructureView.LoadStructure(AppInfo.CurrentEventType, null, true, false, true, false);

			if (!AppInfo.CurrentRules.IsRulesDefined())
			{
				bool tmpValid = false;
				AppInfo.CurrentEventType = _CurrentStructureView.LoadFirstRuleFromFile(AppInfo.CurrentRules, AppInfo.CurrentEventType, AppInfo.CurrentDirection, MessageHandling.CurrentSource, out tmpValid);
				// When the file yields no valid first rule, the DB view is emptied so it shows no
				// tables from the other direction.
				if (!tmpValid)
					DBStructure.ResetDbStructure();
			}

			if (AppInfo.CurrentDirection == RulesDirection.Outbound)
            {
                if (AppInfo.CurrentEventType == tmpInteractiveEvType)
                    _CurrentStructureView.LoadData(tmpInteractiveStartValue);
            }

			_CurrentStructureView.SetCaptionLayout();			

			DBStructure.SetLayout(AppInfo.CurrentDirection == RulesDirection.Outbound && AppInfo.InteractiveOutbound);
          

        }

        /// <summary>
        /// Returns false only when something is invalid and the user answers Yes to the warning.
        /// When all is valid and unsaved, the mapping is written first; when something is invalid
        /// and the user answers No, the switch goes ahead without saving.
        /// </summary>
        private bool BeforeDirectionSwitch()
		{
			//check validity on all tables
			string ValidationMessage = string.Empty;
			
			if (! messageRulesList.AllIsValid())
			{
				ValidationMessage = Resources.InvalidRules + "\r\n";
			}

			// Start-point checks apply only when leaving an outbound mapping that has rules, as in
			// CheckStartPoint.
			if (AppInfo.CurrentDirection == RulesDirection.Outbound && AppInfo.CurrentRules.Rules.Count > 0 )
			{
				if (AppInfo.CurrentRules.StartTable == "")
				{
					ValidationMessage += Resources.StartPointNotDefinedError;
				}
				else if (!AppInfo.CurrentRules.IsStartPointValid)
				{
					ValidationMessage += Resources.StartPointNotValid;
				}
			}

			if (ValidationMessage != string.Empty )
			{
				// show warning where appropriate
				ValidationMessage = ValidationMessage + "\r\n" + Resources.DirectionChangeWarning;
	
				if (AppInfo.ShowMessageForm(ValidationMessage, "Error", MessageMode.Error, true, false) == DialogResult.Yes)
				{
					return false;
				}
			}

			// else save everything if it wasn't saved
			if (ValidationMessage == string.Empty && !AppInfo.Saved)
			{
				// manage response in each situation;
				messageRulesList.UpdateRulesFromTextBoxes();

				// Same save sequence as SaveToXML, except that the edited marks are not cleared
				// here.
				AppInfo.CurrentRules.Response = _CurrentStructureView.UpdateResponseInfo(AppInfo.CurrentRules.Response);

				AppInfo.UpdateCurrentRulesInXML();
				
				AppInfo.DeleteOldTriggers();
                
				try
				{
					AppInfo.CurrentRules.SaveToFile();
				}
				catch (Exception e)
				{						
					if (AppInfo.ShowMessageForm(e.Message + "\r\nDo you want to save mapping as new file?" , "Error", MessageMode.Error, true, false) == DialogResult.Yes)
					{
						SaveAsExecute();							
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Used when an outbound event leads to an inbound response: the response type becomes
		/// current in the mapping view, and the source type is recorded as its response
		/// information.
		/// </summary>
		public void SwitchToInboundResponse(string ResponseEvType, string SourceEvType)
        {
			if (!BeforeDirectionSwitch())
				return;

			AppInfo.CurrentDirection = RulesDirection.Inbound;			
			DisplayCurrentDirection();		
			
			AppInfo.CurrentEventType = ResponseEvType;
			
			SetStructureViewType(StructureViewType.Mapping);
			
			_CurrentStructureView.LoadStructure(AppInfo.CurrentEventType, null, true, false, true, false);
			
			_CurrentStructureView.SetResponseInfo(SourceEvType);			
		}

		/// <summary>
		/// The inverse of SwitchToInboundResponse: the source event type is loaded in the DICOM
		/// view with an empty response.
		/// </summary>
		public void SwitchToOutboundResponse(string SourceEvType)
        {
			if (!BeforeDirectionSwitch())
				return;

			AppInfo.CurrentDirection = RulesDirection.Outbound;
			DisplayCurrentDirection();

			AppInfo.CurrentEventType = SourceEvType;

			SetStructureViewType(StructureViewType.DICOM);

			messageStructure.LoadStructure(AppInfo.CurrentEventType, null, true, false, true, false);

			messageStructure.SetResponseInfo("");
		}

		/// <summary>
		/// If there are unsaved changes and the user answers Yes, a failed save cancels closing;
		/// any other answer closes without saving. The last path and direction are then stored for
		/// the next start, and errors writing the configuration are ignored.
		/// </summary>
		private void MainFrm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{			
			if (!AppInfo.Saved)
			{
				if (AppInfo.ShowMessageForm(Resources.ClosingWarning, "Application closing", MessageMode.Question, true, false) == DialogResult.Yes )
				{
					if (!SaveToXML())
					{				
						e.Cancel = true;
						return;				
					}
				}
			}
			
			try
			{
				// These two settings are what LoadMainForm reads back as LastXMLPath and
				// LastDirection.
				AppInfo.ResetOneSettingValue("LastXMLPath",AppInfo.CurrentRules.PathToXMLs);
				AppInfo.ResetOneSettingValue("LastDirection",((int)AppInfo.CurrentDirection).ToString());
				// Mono's Save(Modified) drops the connection strings when they were read but not set.
				ConnectionStringSettings conn = AppInfo.config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"];
				conn.ConnectionString = conn.ConnectionString;

				// Modified mode writes only the changed values.
				AppInfo.config.Save(ConfigurationSaveMode.Modified);
			}
			catch (Exception){}

			// The layout is saved even when writing the configuration failed.
			SaveGUI();
			DBStructure.MemoryCleanup();
		}

		private void saveAsToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			this.SaveAsExecute();
		}

		/// <summary>
		/// With SelectFile true the path comes from the open dialog, and cancelling it changes
		/// nothing. The current event type is kept across ClearRules so the same type is shown from
		/// the new file, and the title gets " - ERROR !!!" when loading reported an error.
		/// </summary>
		private void LoadFile(string PathToLoad, bool SelectFile)
		{
			if (SelectFile == true)
			{
				if (openXMLDialog.ShowDialog() == DialogResult.OK)
					PathToLoad = openXMLDialog.FileName;
				else
					return;
			}			
			
			string tmpEvType = AppInfo.CurrentEventType;
			ClearRules();			
			string tmpError = "";
			if (AppInfo.CurrentRules != null)
			{
				AppInfo.CurrentRules.ReloadRulesFromXML(PathToLoad, ref tmpError);
			}
			
			this.Text = "HL7 Mapping " + (PathToLoad == "" ? "" : " - " + PathToLoad);
			if (tmpError != "")
			{
				this.Text = this.Text + " - ERROR !!!";
				AppInfo.ShowMessageForm(tmpError, "Error", MessageMode.Error, false, false);
			}
			
			messageStructure.UpdateEventTypesList(AppInfo.CurrentRules.Events);
			fromMessageStructure.UpdateEventTypesList(AppInfo.CurrentRules.Events);
                		                

			AppInfo.CurrentEventType = tmpEvType;
			_CurrentStructureView.LoadStructure(AppInfo.CurrentEventType, null, true, false, true, false);
		}

		/// <summary>
		/// Keeps the current event type, clears the rules and the file path, then reloads the
		/// structure for that type; the next Save falls through to Save As.
		/// </summary>
		private void NewFile()
		{
			string tmpEvType = AppInfo.CurrentEventType;
			this.Text = "HL7 Mapping";
			ClearRules();
			AppInfo.CurrentRules.ResetXMLPath();

			AppInfo.CurrentEventType = tmpEvType;
			_CurrentStructureView.LoadStructure(AppInfo.CurrentEventType, null, true, false, true, false);
		}

		/// <summary>
		/// Stops on an invalid start point or an invalid list. The in-memory XML is updated before
		/// the dialog opens, so it is updated even when the user cancels; only a written file
		/// clears the marks and puts the new path in the title.
		/// </summary>
		public void SaveAsExecute()
		{
         	if (!CheckStartPoint())
				return;
			if (!messageRulesList.AllIsValid())
			{
				AppInfo.ShowMessageForm(Resources.InvalidFileAlert, "Error", MessageMode.Error, false, false);
				return;
			}			
			messageRulesList.UpdateRulesFromTextBoxes();

		
			AppInfo.CurrentRules.Response = _CurrentStructureView.UpdateResponseInfo(AppInfo.CurrentRules.Response);

			AppInfo.UpdateCurrentRulesInXML();

			
			if(saveXMLDialog.ShowDialog() == DialogResult.OK)
			{				
				try
				{
					AppInfo.DeleteOldTriggers();

					AppInfo.CurrentRules.SaveToFile(saveXMLDialog.FileName);					
					
					SetEditedSavedValues(false);

					this.Text = "HL7 Mapping " + (saveXMLDialog.FileName == "" ? "" : " - " + saveXMLDialog.FileName);

				}
				catch (Exception ex)
				{
					AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error, false, false);
				}
			}

			
		}
		
		private void configurationToolStripMenuItem_Click(object sender, System.EventArgs e)
		{			
			SetCofiguration(false);			
		}

		/// <summary>
		/// The event type, response, start point and path are saved before the dialog opens (rules
		/// and tables too when opened from the menu). On OK from startup the app is initialised
		/// again from scratch. On OK from the menu the mapping is saved, LoadMainForm(false)
		/// reloads, and the saved rules, response, start point and tables are restored. The licence
		/// is checked again after any OK.
		/// </summary>
		private void SetCofiguration(bool FromFormLoad)
		{		
			string EvType = AppInfo.CurrentEventType;
			
			bool tmpEdited = AppInfo.Edited;
			bool tmpSaved = AppInfo.Saved;

			string tmpResponse = "";
			string tmpStartTable = "";
			string tmpStartField = "";
			string tmpPathToXml = "";
			if (AppInfo.CurrentRules != null)
			{
				tmpResponse = AppInfo.CurrentRules.Response;
				tmpStartTable = AppInfo.CurrentRules.StartTable;
				tmpStartField = AppInfo.CurrentRules.StartField;
				tmpPathToXml = AppInfo.CurrentRules.PathToXMLs;
			}

			List<MsgRule> tmpRules = new List<MsgRule>();
			List<string> tmpTablesNames = new List<string>();
			// At startup there are no rules to keep, and the lists stay empty.
			if (!FromFormLoad)
			{
				try
				{
					tmpTablesNames.AddRange(AppInfo.CurrentRules.UsedTablesNames);
					tmpRules.AddRange(AppInfo.CurrentRules.Rules);
				}
				catch	(Exception)
				{}
			}

			ConfigurationForm cf = new ConfigurationForm();
			DialogResult dr = cf.ShowDialog();

			if (dr == DialogResult.OK)
			{
				if (FromFormLoad)
				{

					try
					{
						AppInfo.InitAppInfo(System.Windows.Forms.Application.StartupPath + "\\");

						messageRulesList.Init(this, false, new CommonControls.SelectRulesInTheListHandler(this.SelectRulesInTheList), new CommonControls.DeleteRuleHandler(this.DeleteRule), new CommonControls.UpdateRuleHandler(this.UpdateRule));
						
						try
						{
							DBService.LoadCurrentDBService(AppInfo.connStr, AppInfo.provName, true);
						
							AppInfo.CurrentRules = new HL7Rules(AppInfo.connStr);

							SetAllControlsEnabledState(true);							                            

						}
						catch (Exception ex)
						{
							AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error, false, false);
							SetAllControlsEnabledState(false);
						}
						            
					}
					catch (Exception ex)
					{
						AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error, false, false);
						messageRulesList.Init(this, false, new CommonControls.SelectRulesInTheListHandler(this.SelectRulesInTheList), new CommonControls.DeleteRuleHandler(this.DeleteRule), new CommonControls.UpdateRuleHandler(this.UpdateRule));
						SetAllControlsEnabledState(false);
					}
				}
		                else
				{									
					try
					{
						// Unsaved work is written before the reload; Saved is then set true even
						// if that save did not complete.
						if (!AppInfo.Saved) 
							SaveToXML();
						AppInfo.Saved = true;
						AppInfo.Edited = false;
						
						// Reads the connection string straight from the configuration the dialog
						// has just changed, so the new database is checked before anything
						// reloads.
						if (!DBService.IsInitialCatalogEmpty(AppInfo.config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ConnectionString,
							AppInfo.config.ConnectionStrings.ConnectionStrings["HL7ConnectionString"].ProviderName))
						{
							SetAllControlsEnabledState(true);							                            
							string tmpPathToLoad = LoadMainForm(false);
							
							AppInfo.CurrentEventType = EvType;																					
							
							// False for the fourth argument and the saved rules as the second
							// restore the pre-dialog rules into the view instead of reading them
							// from the file.
							_CurrentStructureView.LoadStructure(AppInfo.CurrentEventType, tmpRules, false, false, true, false);
							
							// reset values which were read from xml but not from appinfo

							ResetUpperValuesFromTemp(tmpResponse, tmpStartTable, tmpStartField, tmpPathToLoad);
														

							// Tables used before the dialog are registered again in the new rules
							// container.
							foreach (string tName in tmpTablesNames)
							{
								AppInfo.CurrentRules.AddTable(tName);
							}
						}						
						else
						{
							AppInfo.ShowMessageForm(Resources.EmptyInitCatalogError, "Error", MessageMode.Error, false, false);
							
							AppInfo.CurrentEventType = "";							
							_CurrentStructureView.LoadStructure("", null, false, false, true, false);
							
							SetAllControlsEnabledState(false);						
						}
					}
					catch (Exception ex)
					{
						AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error, false, false);
					}                    
				}
				
				Program._license = new SOLVINIX.LicenseLib.License();
				if (Program._license.Check())
				{
					registerToolStripMenuItem.Visible = false;
					lblExpirationDays.Text = "";
				}
				else
				{
					registerToolStripMenuItem.Visible = true;
				}				
			}
			else 
			{
				// Cancelling at startup leaves the editor disabled, but message versions and
				// flavours are still loaded so the views can work once configured.
				if (FromFormLoad)
				{
					messageRulesList.Init(this, false, new CommonControls.SelectRulesInTheListHandler(this.SelectRulesInTheList), new CommonControls.DeleteRuleHandler(this.DeleteRule), new CommonControls.UpdateRuleHandler(this.UpdateRule));


					AppInfo.InitMsgVersionAndFlavorDefinitions(System.Windows.Forms.Application.StartupPath + "\\");
					SetAllControlsEnabledState(false);
				}
			}

			// Runs in every case, so the mapping view picks up any version or flavour change from
			// the dialog.
			fromMessageStructure.MessageViewInit(MessageHandling.PathToFlavor, AppInfo.MsgVersion, MessageHandling.SegmentSeparator);
		}

		/// <summary>
		/// The file is reloaded from the given path (the one LoadMainForm returned). For outbound
		/// the start point is restored and revalidated, and a missing table or field counts as
		/// valid; inbound only gets the response information back.
		/// </summary>
		public void ResetUpperValuesFromTemp(string tmpResponse, string tmpStartTable, string tmpStartField, string tmpPathToXml)
        {
			AppInfo.CurrentRules.Response = tmpResponse;

			string tmpError = "";
			AppInfo.CurrentRules.ReloadRulesFromXML(tmpPathToXml, ref tmpError);
		
			if (AppInfo.CurrentDirection == RulesDirection.Outbound)
			{
                AppInfo.CurrentRules.StartTable = tmpStartTable;
                AppInfo.CurrentRules.StartField = tmpStartField;
                if ((tmpStartTable != "") && (tmpStartField != ""))
                    AppInfo.CurrentRules.IsStartPointValid = DBService.IsStartPointValid(tmpStartTable, tmpStartField);
                else AppInfo.CurrentRules.IsStartPointValid = true;

				messageRulesList.SetResponseInfo();
				messageRulesList.LoadStartPoint();
				messageStructure.ReloadOutput(false);
			}
			else
			{			
				fromMessageStructure.SetResponseInfo(AppInfo.CurrentRules.Response);			
			}
		}

		/// <summary>
		/// NewFile runs whatever the answer and whether or not the save succeeded.
		/// </summary>
		private void newToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			if (!AppInfo.Saved)
			{
				if (AppInfo.ShowMessageForm(Resources.ClosingWarning, "New mapping", MessageMode.Question, true, false) == DialogResult.Yes )
				{
					SaveToXML();
				}
			}
			
			this.NewFile();
		}

		/// <summary>
		/// Keeps the rules list's rows matched to its width.
		/// </summary>
		private void MainFrm_Resize(object sender, System.EventArgs e)
		{
			messageRulesList.ResizeAll(messageRulesList.Width);
		}

		/// <summary>
		/// Needs a start point from the rules list that exists in the database. Yes to the
		/// existing-triggers prompt opens the edit form for the table's triggers; No, or no
		/// triggers at all, opens the create form.
		/// </summary>
		private void createTriggerToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			string startTbName = "";
			string startFName = "";
			string messageType = "";

			if (!messageRulesList.GetStartPoint(ref startTbName, ref startFName, ref messageType))
			{
				AppInfo.ShowMessageForm(Resources.StartPointNotDefinedError, "Error", MessageMode.Error, false, false);
				return;
			}

			if (!DBService.IsStartPointValid(startTbName, startFName))
			{
				AppInfo.ShowMessageForm(Resources.StartPointNotValid, "Error", MessageMode.Error, false, false);
				return;
			}

			try
			{
				bool createNew = true;

				List<Trigger> lTr = DBService.FindTriggersByTable(startTbName);
				if (lTr != null && lTr.Count > 0)
				{
					if (AppInfo.ShowMessageForm("One or more triggers are already defined for the table " + startTbName + ".\r\nDo you want to edit existing trigger?" ,
						"Create trigger", MessageMode.Question, true, false) == DialogResult.Yes)
					{
						createNew = false;
					}
				}
				if (createNew)
				{
					CreateTriggerForm ctf = new CreateTriggerForm(startTbName, startFName, messageType);
					ctf.ShowDialog();
				}
				else
				{
					EditTriggerForm etf = new EditTriggerForm(startTbName, lTr, true);
					etf.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error, false, false);
			}


		}

		/// <summary>
		/// Same start-point checks as creating; with no triggers found it only reports that,
		/// otherwise it opens the edit form in delete mode.
		/// </summary>
		private void deleteTriggerToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			string startTbName = "";
			string startFName = "";
			string messageType = "";

			if (!messageRulesList.GetStartPoint(ref startTbName, ref startFName,ref messageType))
			{
				AppInfo.ShowMessageForm(Resources.StartPointNotDefinedError, "Error", MessageMode.Error, false, false);
				return;
			}

			if (!DBService.IsStartPointValid(startTbName, startFName))
			{
				AppInfo.ShowMessageForm(Resources.StartPointNotValid, "Error", MessageMode.Error, false, false);
				return;
			}

			try
			{
				List<Trigger> lTr = DBService.FindTriggersByTable(startTbName);
				if (lTr == null || lTr.Count == 0)
				{
					AppInfo.ShowMessageForm("No trigger was defined for the table " + startTbName,
						"Delete queue trigger", MessageMode.OK, false, false);									
				}
				else
				{
					EditTriggerForm etf = new EditTriggerForm(startTbName, lTr, false);
					etf.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				AppInfo.ShowMessageForm(ex.Message, "Error", MessageMode.Error, false, false);
			}
		}

		/// <summary>
		/// An empty expiration label is passed as "NotRelevant", the same marker MainFrm_Load uses.
		/// After activation a new licence object is checked, and a valid one hides Register and
		/// clears the label.
		/// </summary>
		private void registerToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Register reg = new Register(Program._license,lblExpirationDays.Text != "" ? lblExpirationDays.Text : "NotRelevant");
			reg.ShowDialog();

			if (reg.WasActivated)
			{
				Program._license = new SOLVINIX.LicenseLib.License();
				if (Program._license.Check())
				{
					registerToolStripMenuItem.Visible = false;
					lblExpirationDays.Text = "";
				}
				else
				{
					registerToolStripMenuItem.Visible = true;
				}
			}
		}

		private void aboutHL7ToolStripMenuItem_Click(object sender, EventArgs e)
		{
			About ab = new About();
			ab.ShowDialog();
		}

		/// <summary>
		/// Before hiding a view its splitter positions are stored, but only once a stored value
		/// exists (not -1); the view being shown gets its stored positions back when they are
		/// known. This keeps each view's layout across switches.
		/// </summary>
		private void SetStructureViewType(StructureViewType viewType)
		{
			if (viewType == StructureViewType.DICOM)
			{
				if (fromMessageStructureSpitterPosition != -1)
				{
					fromMessageStructureSpitterPosition = fromMessageStructure.GetSpitterPosition();
					fromMessageStructureSecondSpitterPosition = fromMessageStructure.GetSecondSpitterPosition();
				}
				messageStructure.Visible = true;
				fromMessageStructure.Visible = false;
				_CurrentStructureView = messageStructure;
				if (messageStructureSpitterPosition != -1)
                {
					messageStructure.SetSpitterPosition(messageStructureSpitterPosition);
					messageStructure.SetSecondSpitterPosition(messageStructureSecondSpitterPosition);
				}
			}
			else
			{
				if (messageStructureSpitterPosition != -1)
				{
					messageStructureSpitterPosition = messageStructure.GetSpitterPosition();
					messageStructureSecondSpitterPosition = messageStructure.GetSecondSpitterPosition();
				}
				messageStructure.Visible = false;
				fromMessageStructure.Visible = true;
				_CurrentStructureView = fromMessageStructure;
				if (fromMessageStructureSpitterPosition != -1)
                {
					fromMessageStructure.SetSpitterPosition(fromMessageStructureSpitterPosition);
					fromMessageStructure.SetSecondSpitterPosition(fromMessageStructureSecondSpitterPosition);
				}
			}
		}

		/// <summary>
		/// Validation and saving run as for a direction change, then all rules are cleared and
		/// marked saved. CurrentSource is read before it is changed, so HL7 here means switching to
		/// DICOM. The menu text then names the other source.
		/// </summary>
		private void SwitchMappingSource()
        {
			if (!BeforeDirectionSwitch())
				return;
			ClearRules();
			SetEditedSavedValues(false);
			messageStructure.SwitchSource();
			if (MessageHandling.CurrentSource == StructureSource.HL7)
            {
				switchSourceStripMenuItem.Text = "HL7 Mapping";
				// DICOM mapping runs only on the inbound side of the views, so an outbound HL7
				// mapping is switched to inbound first, and direction changes stay disabled while
				// on DICOM.
				if (AppInfo.CurrentDirection == RulesDirection.Outbound)
				{
					SwitchDirection();
					// The switch loads the first inbound HL7 event's rules, which are not DICOM rules.
					ClearRules();
				}
				changeDirectionToolStripMenuItem.Enabled = false;
                SetStructureViewType(StructureViewType.DICOM);
				// The source is changed after the view so the loads below see the new source.
				MessageHandling.CurrentSource = StructureSource.DICOM;				
			}
			else
			{
				switchSourceStripMenuItem.Text = "DICOM Mapping";
				changeDirectionToolStripMenuItem.Enabled = true;
                SetStructureViewType(StructureViewType.Mapping);
				MessageHandling.CurrentSource = StructureSource.HL7;
			}

			// Reloads the selected type in the new view.
			_CurrentStructureView.LoadSelectedType(true, true, false);


			if (!AppInfo.CurrentRules.IsRulesDefined())
			{
				bool tmpValid = false;
				AppInfo.CurrentEventType = _CurrentStructureView.LoadFirstRuleFromFile(AppInfo.CurrentRules, AppInfo.CurrentEventType, AppInfo.CurrentDirection, MessageHandling.CurrentSource, out tmpValid);
				if (!tmpValid)
					DBStructure.ResetDbStructure();
			}

            // With DICOM and no event type selected, the rules list is rebuilt so that it shows
            // the right set of controls.
            if (MessageHandling.CurrentSource == StructureSource.DICOM && AppInfo.CurrentEventType == "")
            {
                messageRulesList.RestructureMessageControls();
				messageRulesList.ResizeAll(messageRulesList.Width);
			}

			_CurrentStructureView.SetCaptionLayout();
		}

		private void switchSourceStripMenuItem_Click(object sender, EventArgs e)
		{
			SwitchMappingSource();
		}
			

     
		/// <summary>
		/// Writes 11 lines to HL7Mapper.ttd: maximized flag, top, left, width, height (each -1 when
		/// maximized), the two main splitter distances, then two positions for each structure view.
		/// A minimized window writes nothing, and all errors are ignored.
		/// </summary>
		private void SaveGUI()
		{			
			if (this.WindowState != System.Windows.Forms.FormWindowState.Minimized)
			{
				try
				{
					System.IO.StreamWriter writer = System.IO.File.CreateText(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "HL7Mapper.ttd"));
					
					try
					{
					  bool tmpMaximized = (this.WindowState == System.Windows.Forms.FormWindowState.Maximized);

					  writer.WriteLine(tmpMaximized ? "true" : "false");
					  writer.WriteLine(tmpMaximized  ? "-1" : this.Top.ToString());
					  writer.WriteLine(tmpMaximized ? "-1" : this.Left.ToString());
					  writer.WriteLine(tmpMaximized ? "-1" : this.Width.ToString());
					  writer.WriteLine(tmpMaximized ? "-1" : this.Height.ToString());
                      writer.WriteLine(spFirstlevel.SplitterDistance.ToString());
                      writer.WriteLine(spSecondLevel.SplitterDistance.ToString());

					  // A visible view reports its live positions; a hidden one uses the values
					  // stored by SetStructureViewType.
					  if (fromMessageStructure.Visible)
                      {
						  writer.WriteLine(fromMessageStructure.GetSpitterPosition().ToString());
						  writer.WriteLine(fromMessageStructure.GetSecondSpitterPosition().ToString());
                      }
					  else
                      {
						  writer.WriteLine(fromMessageStructureSpitterPosition.ToString());
						  writer.WriteLine(fromMessageStructureSecondSpitterPosition.ToString());
                      }

					  if (messageStructure.Visible)
					  {
						  writer.WriteLine(messageStructure.GetSpitterPosition().ToString());
						  writer.WriteLine(messageStructure.GetSecondSpitterPosition().ToString());
					  }
					  else
					  {
						  writer.WriteLine(messageStructureSpitterPosition.ToString());
						  writer.WriteLine(messageStructureSecondSpitterPosition.ToString());
					  }
					}
					catch (Exception)
					{}
					finally
					{
						writer.Close();
					}
				}
				catch (Exception)
				{}
			}
		}
	
		/// <summary>
		/// Reads the lines SaveGUI wrote, where the line index picks the setting and -1 means keep
		/// the designer value. A value of -32000 for top or left is replaced by 100. A missing file
		/// is ignored, and a bad number ends the reading, leaving the later lines unapplied.
		/// </summary>
		private void LoadGUI()
		{	
			try
			{
				System.IO.StreamReader reader = System.IO.File.OpenText(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "HL7Mapper.ttd"));
				try
				{
					string aLine;
					int i = 0;
					do 
					{
						aLine = reader.ReadLine();
						
						if (aLine != null)
						{							
							switch (i)
							{
								case 0:
									if (aLine == "true")
										this.WindowState = System.Windows.Forms.FormWindowState.Maximized;								
									break;
								case 1 :
									if (aLine != "-1")
									{
										if (aLine == "-32000")
											this.Top = 100;
										else
											this.Top = Convert.ToInt32(aLine);
									}
									break;
								case 2 :
									if (aLine != "-1")
									{
										if (aLine == "-32000")
											this.Left = 100;
										else
											this.Left = Convert.ToInt32(aLine);
									}
									break;
								case 3:
									if (aLine != "-1") this.Width = Convert.ToInt32(aLine);
									break;
								case 4 :
									if (aLine != "-1") this.Height = Convert.ToInt32(aLine);
									break;
								case 5:
									if (aLine != "-1") spFirstlevel.SplitterDistance = Convert.ToInt32(aLine);
									break;
								case 6:
									if (aLine != "-1") spSecondLevel.SplitterDistance = Convert.ToInt32(aLine);
									break;
								case 7:
									if (aLine != "-1")
		                            {
										fromMessageStructureSpitterPosition = Convert.ToInt32(aLine);
										// Hidden views only store the position;
										// SetStructureViewType applies it when the view is shown.
										if (fromMessageStructure.Visible)
											fromMessageStructure.SetSpitterPosition(fromMessageStructureSpitterPosition);
									}
									break;
								case 8:
									if (aLine != "-1")
                                    {
										fromMessageStructureSecondSpitterPosition = Convert.ToInt32(aLine);
										if (fromMessageStructure.Visible)
											fromMessageStructure.SetSecondSpitterPosition(fromMessageStructureSecondSpitterPosition);
									}
									break;
								case 9:
									if (aLine != "-1")
									{
										messageStructureSpitterPosition = Convert.ToInt32(aLine);
										if (messageStructure.Visible)
											messageStructure.SetSpitterPosition(messageStructureSpitterPosition);
									}
									break;
								case 10:
									if (aLine != "-1")
									{
										messageStructureSecondSpitterPosition = Convert.ToInt32(aLine);
										if (messageStructure.Visible)
											messageStructure.SetSecondSpitterPosition(messageStructureSecondSpitterPosition);
									}
									break;
							}	 
							++i;
						}
					}
					while (aLine != null);
				}
				catch (Exception)
				{}
				finally
				{
					reader.Close();
				}
			}
			catch (Exception)
			{}
		}

		/// <summary>
		/// Moving either splitter shifts the DB view's tables, so the connection lines between them
		/// are redrawn.
		/// </summary>
		private void spSecondLevel_SplitterMoved(object sender, SplitterEventArgs e)
		{			
			DBStructure.ResetAllDBConnectionsPositions();
		}

		private void spFirstlevel_SplitterMoved(object sender, SplitterEventArgs e)
		{
			DBStructure.ResetAllDBConnectionsPositions();
		}
	}
}
