using System;
using System.Drawing;
using System.Windows.Forms;
using CommonControls;
using HL7MAPPING;

namespace HL7MappingApplication
{
	/// <summary>
	/// Asks the constant value that an outbound field gets instead of a database column.
	/// </summary>
	public class ConstantForm : Form
	{
		private TextBox txtValue;
		private MsgRule _Rule;
		private MainFrm _ParForm;

		public ConstantForm(MsgRule Rule, MainFrm ParForm)
		{
			_Rule = Rule;
			_ParForm = ParForm;
			Text = "Constant value of " + Rule.Segment + "/" + Rule.MessageField;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			ClientSize = new Size(360, 90);
			Controls.Add(new Label { Text = "Value:", Location = new Point(10, 15), AutoSize = true });
			txtValue = new TextBox { Location = new Point(60, 12), Width = 290 };
			HL7IconButton btnOK = new HL7IconButton { Text = "OK", Location = new Point(190, 55) };
			HL7IconButton btnCancel = new HL7IconButton { Text = "Cancel", Location = new Point(275, 55), DialogResult = DialogResult.Cancel };
			btnOK.Click += btnOK_Click;
			Controls.AddRange(new Control[] { txtValue, btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
		}

		/// <summary>
		/// The constant is a rule whose table is "**CONSTANT**" and whose column holds the value.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
			_ParForm.AddConstantRule(new MsgRule(_Rule.Alias, _Rule.Segment, _Rule.MessageField, _Rule.SequenceNum, _Rule.Component,
				_Rule.Repetition, _Rule.SubComponent, HL7Rules.ConstantName, txtValue.Text, _Rule.EventType, _Rule.Comment));
			DialogResult = DialogResult.OK;
		}
	}
}
