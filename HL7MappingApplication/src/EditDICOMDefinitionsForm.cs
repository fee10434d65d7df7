/*
 * Edits the shared DICOM definitions through one handler. Selecting a definition in the list calls
 * StartEdit, which makes that definition current. Name edits, added fields and removed fields then
 * go to the current definition, and Save writes all definitions to XML before reloading the list.
 * LoadDefinitions rebuilds the list and sets a selection, which raises SelectedIndexChanged and so
 * calls ShowDefinition; ShowDefinition fills the element tree and then the field list.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using CommonControls;
using DICOMHandler;
using HL7MAPPING;
using HL7MappingApplication.BL;

namespace HL7MappingApplication
{
	/// <summary>
	/// Edits the DICOM definitions: each is a copy of a sample DICOM file with a name and the
	/// elements (tag and value) that identify its files. A double click on an element of the file
	/// makes it an identifying field.
	/// </summary>
	public class EditDICOMDefinitionsForm : Form
	{
		/// <summary>
		/// Taken from AppInfo when the form is created; every edit goes through this handler.
		/// </summary>
		private DICOMDefinitionsHandler _Handler = AppInfo.dicomDefinitionsHandler;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListBox lbDefinitions;
		private CommonControls.HL7IconButton btnNew;
		private CommonControls.HL7IconButton btnDelete;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.TreeView tvElements;
		private System.Windows.Forms.ListBox lbFields;
		private CommonControls.HL7IconButton btnDeleteField;
		private CommonControls.HL7IconButton btnSave;
		private CommonControls.HL7IconButton btnClose;
		/// <summary>
		/// Set while ShowDefinition fills txtName, so txtName_TextChanged does not write the name
		/// it has just loaded back as an edit.
		/// </summary>
		private bool _Loading;
		private System.Windows.Forms.OpenFileDialog ofd;

		public EditDICOMDefinitionsForm()
		{
			InitializeComponent();
			LoadDefinitions(null);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.lbDefinitions = new System.Windows.Forms.ListBox();
			this.btnNew = new CommonControls.HL7IconButton();
			this.btnDelete = new CommonControls.HL7IconButton();
			this.txtName = new System.Windows.Forms.TextBox();
			this.tvElements = new System.Windows.Forms.TreeView();
			this.lbFields = new System.Windows.Forms.ListBox();
			this.btnDeleteField = new CommonControls.HL7IconButton();
			this.btnSave = new CommonControls.HL7IconButton();
			this.btnClose = new CommonControls.HL7IconButton();
			this.ofd = new System.Windows.Forms.OpenFileDialog();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(200, 13);
			this.label1.Name = "label1";
			this.label1.Text = "Name:";
			// 
			// lbDefinitions
			// 
			this.lbDefinitions.DisplayMember = "Name";
			this.lbDefinitions.Location = new System.Drawing.Point(10, 10);
			this.lbDefinitions.Name = "lbDefinitions";
			this.lbDefinitions.Size = new System.Drawing.Size(180, 340);
			this.lbDefinitions.SelectedIndexChanged += new System.EventHandler(this.lbDefinitions_SelectedIndexChanged);
			// 
			// btnNew
			// 
			this.btnNew.Location = new System.Drawing.Point(10, 355);
			this.btnNew.Name = "btnNew";
			this.btnNew.Text = "New";
			this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
			// 
			// btnDelete
			// 
			this.btnDelete.Location = new System.Drawing.Point(95, 355);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Text = "Delete";
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(250, 10);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(500, 20);
			this.txtName.TextChanged += new System.EventHandler(this.txtName_TextChanged);
			// 
			// tvElements
			// 
			this.tvElements.Location = new System.Drawing.Point(200, 40);
			this.tvElements.Name = "tvElements";
			this.tvElements.ShowNodeToolTips = true;
			this.tvElements.Size = new System.Drawing.Size(320, 340);
			this.tvElements.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvElements_NodeMouseDoubleClick);
			// 
			// lbFields
			// 
			this.lbFields.Location = new System.Drawing.Point(530, 40);
			this.lbFields.Name = "lbFields";
			this.lbFields.Size = new System.Drawing.Size(220, 310);
			// 
			// btnDeleteField
			// 
			this.btnDeleteField.Location = new System.Drawing.Point(530, 355);
			this.btnDeleteField.Name = "btnDeleteField";
			this.btnDeleteField.Size = new System.Drawing.Size(100, 24);
			this.btnDeleteField.Text = "Remove field";
			this.btnDeleteField.Click += new System.EventHandler(this.btnDeleteField_Click);
			// 
			// btnSave
			// 
			this.btnSave.Location = new System.Drawing.Point(590, 395);
			this.btnSave.Name = "btnSave";
			this.btnSave.Text = "Save";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(675, 395);
			this.btnClose.Name = "btnClose";
			this.btnClose.Text = "Close";
			// 
			// ofd
			// 
			this.ofd.Filter = "DICOM files (*.dcm)|*.dcm|All files (*.*)|*.*";
			this.ofd.Title = "Select a sample DICOM file";
			// 
			// EditDICOMDefinitionsForm
			// 
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(760, 430);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lbDefinitions);
			this.Controls.Add(this.btnNew);
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.txtName);
			this.Controls.Add(this.tvElements);
			this.Controls.Add(this.lbFields);
			this.Controls.Add(this.btnDeleteField);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.btnClose);
			this.Name = "EditDICOMDefinitionsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "DICOM definitions";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private void btnDelete_Click(object sender, EventArgs e)
		{
			DICOMDefinition def = lbDefinitions.SelectedItem as DICOMDefinition;
			// Deletes by ID, then the reload selects the first definition, if there is one.
			if (def != null)
				_Handler.DeleteDefinition(def.ID);
			LoadDefinitions(null);
		}

		private void lbDefinitions_SelectedIndexChanged(object sender, EventArgs e)
		{
			ShowDefinition();
		}

		private void txtName_TextChanged(object sender, EventArgs e)
		{
			if (_Handler.CurrentDICOMDefinition != null && !_Loading)
				_Handler.SetDefinitionName(txtName.Text);
		}

		private void tvElements_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			// Only element nodes have a Name; the error node added in ShowDefinition has none, so
			// a double click on it adds nothing. The tooltip holds the element's value.
			if (e.Node.Name != "")
				_Handler.AddDICOMDefinitionField(e.Node.Name, e.Node.ToolTipText);
			LoadFields();
		}

		private void btnDeleteField_Click(object sender, EventArgs e)
		{
			DICOMDefinitionField field = lbFields.SelectedItem as DICOMDefinitionField;
			if (field != null)
				_Handler.DeleteDICOMDefinitionField(field.Tag);
			LoadFields();
		}

		private void btnSave_Click(object sender, EventArgs e)
		{
			try
			{
				_Handler.SaveToXML();
				LoadDefinitions(_Handler.CurrentDICOMDefinition);
			}
			catch (Exception ex)
			{
				AppInfo.ShowMessageForm(ex.Message, "DICOM definitions", MessageMode.Error, false, false);
			}
		}

		private void LoadDefinitions(DICOMDefinition Selected)
		{
			lbDefinitions.Items.Clear();
			foreach (DICOMDefinition def in _Handler.DICOMDefinitions)
				lbDefinitions.Items.Add(def);
			// The selection is restored only if the same definition is still in the list;
			// otherwise the first is selected. When the list is empty no selection event fires, so
			// ShowDefinition is called directly to clear the panes.
			if (Selected != null && lbDefinitions.Items.Contains(Selected))
				lbDefinitions.SelectedItem = Selected;
			else if (lbDefinitions.Items.Count > 0)
				lbDefinitions.SelectedIndex = 0;
			else
				ShowDefinition();
		}

		private void btnNew_Click(object sender, EventArgs e)
		{
			if (ofd.ShowDialog() != DialogResult.OK)
				return;
			try
			{
				_Handler.NewDefinition(ofd.FileName);
				// The name defaults to the file name without its extension, for example
				// "sample.dcm" gives "sample".
				_Handler.SetDefinitionName(System.IO.Path.GetFileNameWithoutExtension(ofd.FileName));
				LoadDefinitions(_Handler.CurrentDICOMDefinition);
			}
			catch (Exception ex)
			{
				AppInfo.ShowMessageForm(ex.Message, "DICOM definitions", MessageMode.Error, false, false);
			}
		}

		/// <summary>
		/// The elements of the definition's DICOM file, each with its value as tooltip.
		/// </summary>
		private void ShowDefinition()
		{
			DICOMDefinition def = lbDefinitions.SelectedItem as DICOMDefinition;
			tvElements.Nodes.Clear();
			_Loading = true;
			txtName.Text = def != null ? def.Name : "";
			_Loading = false;
			if (def == null)
			{
				// With no current definition, LoadFields leaves the field list empty.
				_Handler.CurrentDICOMDefinition = null;
				LoadFields();
				return;
			}
			// Makes this definition current before its fields are listed and before name or field
			// edits arrive.
			_Handler.StartEdit(def.ID);
			try
			{
				foreach (XmlNode node in DICOMStructure.LoadStructure(def.PathToSource, false, true, "").DocumentElement.ChildNodes)
				{
					// Keeps only child elements that have a type attribute and contain no nested
					// elements; the element's name becomes the node key and serves as the tag.
					if (node.Attributes["type"] != null && !node.InnerXml.Contains("<"))
					{
						TreeNode tn = tvElements.Nodes.Add(node.Name, MessageNodeInfo.GetMessageFieldNameFormatted(node.Name) + " = " + node.InnerText);
						tn.ToolTipText = node.InnerText;
					}
				}
			}
			catch (Exception ex)
			{
				// A file that cannot be loaded shows its error message as a single node in place
				// of the elements.
				tvElements.Nodes.Add(ex.Message);
			}
			LoadFields();
		}

		private void LoadFields()
		{
			lbFields.Items.Clear();
			lbFields.DisplayMember = "Tag";
			if (_Handler.CurrentDICOMDefinition != null)
			{
				foreach (DICOMDefinitionField field in _Handler.CurrentDICOMDefinition.Fields)
					lbFields.Items.Add(field);
			}
		}
	}
}
