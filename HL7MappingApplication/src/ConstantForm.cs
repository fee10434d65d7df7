/*
 * A dialog that asks for a constant for one message field. On OK it builds a new rule from the
 * given one and passes it to the parent form's AddConstantRule. The new rule keeps the field's
 * position, event type and comment, uses the constant marker as its table and the typed text as
 * its column. Cancel closes the dialog without any call.
 */
using System;
using System.Windows.Forms;
using HL7MAPPING;

namespace HL7MappingApplication
{
	/// <summary>
	/// Asks the constant value that an outbound field gets instead of a database column.
	/// </summary>
	public class ConstantForm : Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtValue;
		private CommonControls.HL7IconButton btnOK;
		private CommonControls.HL7IconButton btnCancel;
		private MsgRule _Rule;
		private MainFrm _ParForm;

		public ConstantForm(MsgRule Rule, MainFrm ParForm)
		{
			InitializeComponent();
			_Rule = Rule;
			_ParForm = ParForm;
			this.Text = "Constant value of " + Rule.Segment + "/" + Rule.MessageField;
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtValue = new System.Windows.Forms.TextBox();
			this.btnOK = new CommonControls.HL7IconButton();
			this.btnCancel = new CommonControls.HL7IconButton();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(10, 15);
			this.label1.Name = "label1";
			this.label1.Text = "Value:";
			// 
			// txtValue
			// 
			this.txtValue.Location = new System.Drawing.Point(60, 12);
			this.txtValue.Name = "txtValue";
			this.txtValue.Size = new System.Drawing.Size(290, 20);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(190, 55);
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(275, 55);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Text = "Cancel";
			// 
			// ConstantForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(360, 90);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtValue);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConstantForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		/// <summary>
		/// The constant is a rule whose table is "**CONSTANT**" and whose column holds the value.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
			// The rule passed in is not changed; an empty box gives an empty constant value.
			_ParForm.AddConstantRule(new MsgRule(_Rule.Alias, _Rule.Segment, _Rule.MessageField, _Rule.SequenceNum, _Rule.Component,
				_Rule.Repetition, _Rule.SubComponent, HL7Rules.ConstantName, txtValue.Text, _Rule.EventType, _Rule.Comment));
			DialogResult = DialogResult.OK;
		}
	}
}
