using System;
using System.Drawing;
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
		private DICOMDefinitionsHandler _Handler = AppInfo.dICOMDefinitionsHandler;
		private ListBox lbDefinitions;
		private TextBox txtName;
		private TreeView tvElements;
		private ListBox lbFields;
		private bool _Loading;
		private OpenFileDialog ofd = new OpenFileDialog { Filter = "DICOM files (*.dcm)|*.dcm|All files (*.*)|*.*", Title = "Select a sample DICOM file" };

		public EditDICOMDefinitionsForm()
		{
			Text = "DICOM definitions";
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			ClientSize = new Size(760, 430);
			lbDefinitions = new ListBox { Location = new Point(10, 10), Size = new Size(180, 340), DisplayMember = "Name" };
			HL7IconButton btnNew = new HL7IconButton { Text = "New", Location = new Point(10, 355) };
			HL7IconButton btnDelete = new HL7IconButton { Text = "Delete", Location = new Point(95, 355) };
			Controls.Add(new Label { Text = "Name:", Location = new Point(200, 13), AutoSize = true });
			txtName = new TextBox { Location = new Point(250, 10), Width = 500 };
			tvElements = new TreeView { Location = new Point(200, 40), Size = new Size(320, 340), ShowNodeToolTips = true };
			lbFields = new ListBox { Location = new Point(530, 40), Size = new Size(220, 310) };
			HL7IconButton btnDeleteField = new HL7IconButton { Text = "Remove field", Location = new Point(530, 355), Width = 100 };
			HL7IconButton btnSave = new HL7IconButton { Text = "Save", Location = new Point(590, 395) };
			HL7IconButton btnClose = new HL7IconButton { Text = "Close", Location = new Point(675, 395), DialogResult = DialogResult.Cancel };
			Controls.AddRange(new Control[] { lbDefinitions, btnNew, btnDelete, txtName, tvElements, lbFields, btnDeleteField, btnSave, btnClose });
			CancelButton = btnClose;

			btnNew.Click += btnNew_Click;
			btnDelete.Click += delegate
			{
				DICOMDefinition def = lbDefinitions.SelectedItem as DICOMDefinition;
				if (def != null)
					_Handler.DeleteDefinition(def.ID);
				LoadDefinitions(null);
			};
			lbDefinitions.SelectedIndexChanged += delegate { ShowDefinition(); };
			txtName.TextChanged += delegate
			{
				if (_Handler.CurrentDICOMDefinition != null && !_Loading)
					_Handler.SetDefinitionName(txtName.Text);
			};
			tvElements.NodeMouseDoubleClick += delegate(object sender, TreeNodeMouseClickEventArgs e)
			{
				if (e.Node.Name != "")
					_Handler.AddDICOMDefinitionField(e.Node.Name, e.Node.ToolTipText);
				LoadFields();
			};
			btnDeleteField.Click += delegate
			{
				DICOMDefinitionField field = lbFields.SelectedItem as DICOMDefinitionField;
				if (field != null)
					_Handler.DeleteDICOMDefinitionField(field.Tag);
				LoadFields();
			};
			btnSave.Click += delegate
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
			};
			LoadDefinitions(null);
		}

		private void LoadDefinitions(DICOMDefinition Selected)
		{
			lbDefinitions.Items.Clear();
			foreach (DICOMDefinition def in _Handler.DICOMDefinitions)
				lbDefinitions.Items.Add(def);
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
				_Handler.CurrentDICOMDefinition = null;
				LoadFields();
				return;
			}
			_Handler.StartEdit(def.ID);
			try
			{
				foreach (XmlNode node in DICOMStructure.LoadStructure(def.PathToSource, false, true, "").DocumentElement.ChildNodes)
				{
					if (node.Attributes["type"] != null && !node.InnerXml.Contains("<"))
					{
						TreeNode tn = tvElements.Nodes.Add(node.Name, MessageNodeInfo.GetMessageFieldNameFormatted(node.Name) + " = " + node.InnerText);
						tn.ToolTipText = node.InnerText;
					}
				}
			}
			catch (Exception ex)
			{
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
