using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using CommonControls;

namespace HL7MappingApplication
{
	/// <summary>
	/// Name and version of the mapping editor.
	/// </summary>
	public class About : Form
	{
		public About()
		{
			Text = "About HL7 Mapping application";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			ClientSize = new Size(360, 130);
			Controls.Add(new Label { Text = "HL7 Mapping application", Location = new Point(15, 15), AutoSize = true, Font = new Font("Arial", 11.25F, FontStyle.Bold) });
			Controls.Add(new Label { Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version +
				"\r\nMaps HL7 v2 and DICOM messages to database tables and back.", Location = new Point(15, 45), Size = new Size(330, 40) });
			HL7IconButton btnOK = new HL7IconButton { Text = "OK", Location = new Point(270, 95), DialogResult = DialogResult.OK };
			Controls.Add(btnOK);
			AcceptButton = CancelButton = btnOK;
		}
	}
}
