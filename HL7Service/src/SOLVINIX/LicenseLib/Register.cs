/*
 * Shows the licence's serial number, e-mail address and registration code, and lets the user
 * either activate with a code or go on evaluating. The two flags record which choice closed the
 * dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SOLVINIX.LicenseLib;

/// <summary>
/// The licence registration dialog of every program. The registration code built from the serial
/// number and e-mail address is sent to get an activation code; ACTIVATE checks that code and
/// EVALUATE goes on without activation. evalMessage is shown unless it is "NotRelevant".
/// </summary>
public class Register : Form
{
	private License _license;

	/// <summary>
	/// Both flags stay false when the form is closed in any other way, such as with its title-bar
	/// button.
	/// </summary>
	private bool _wasEvaluated = false;
	private bool _wasActivated = false;

	private Label lblEvalMessage;
	private Label lblSerialNo;
	private TextBox txtSerialNo;
	private Label lblEMail;
	private TextBox txtEMail;
	private Button btnRegistrationCode;
	private TextBox txtRegistrationCode;
	private Label lblActivationCode;
	private TextBox txtActivationCode;
	private Label lblStatus;
	private Button btnActivate;
	private Button btnEvaluate;

	public Register(License lic, string evalMessage)
	{
		InitializeComponent();

		_license = lic;
		lblEvalMessage.Text = evalMessage != "NotRelevant" ? evalMessage : "";
		txtSerialNo.Text = _license.SerialNo;
		txtEMail.Text = _license.EMailAddress;
		txtRegistrationCode.Text = _license.RegistrationCode;
	}

	/// <summary>True when the user chose to evaluate.</summary>
	public bool WasEvaluated
	{
		get { return _wasEvaluated; }
	}

	/// <summary>True after an activation code was accepted and written to the licence file.</summary>
	public bool WasActivated
	{
		get { return _wasActivated; }
	}

	private void InitializeComponent()
	{
		this.lblEvalMessage = new Label();
		this.lblSerialNo = new Label();
		this.txtSerialNo = new TextBox();
		this.lblEMail = new Label();
		this.txtEMail = new TextBox();
		this.btnRegistrationCode = new Button();
		this.txtRegistrationCode = new TextBox();
		this.lblActivationCode = new Label();
		this.txtActivationCode = new TextBox();
		this.lblStatus = new Label();
		this.btnActivate = new Button();
		this.btnEvaluate = new Button();
		this.SuspendLayout();

		this.lblEvalMessage.Name = "lblEvalMessage";
		this.lblEvalMessage.Location = new Point(12, 9);
		this.lblEvalMessage.Size = new Size(460, 36);
		this.lblEvalMessage.ForeColor = Color.DarkRed;

		this.lblSerialNo.Text = "Serial number";
		this.lblSerialNo.Location = new Point(12, 52);
		this.lblSerialNo.Size = new Size(110, 20);
		this.txtSerialNo.Name = "txtSerialNo";
		this.txtSerialNo.Location = new Point(130, 49);
		this.txtSerialNo.Size = new Size(342, 20);

		this.lblEMail.Text = "E-mail address";
		this.lblEMail.Location = new Point(12, 80);
		this.lblEMail.Size = new Size(110, 20);
		this.txtEMail.Name = "txtEMail";
		this.txtEMail.Location = new Point(130, 77);
		this.txtEMail.Size = new Size(342, 20);

		this.btnRegistrationCode.Name = "btnRegistrationCode";
		this.btnRegistrationCode.Text = "Registration code";
		this.btnRegistrationCode.Location = new Point(12, 105);
		this.btnRegistrationCode.Size = new Size(110, 23);
		this.btnRegistrationCode.Click += new EventHandler(this.btnRegistrationCode_Click);
		this.txtRegistrationCode.Name = "txtRegistrationCode";
		this.txtRegistrationCode.ReadOnly = true;
		this.txtRegistrationCode.Multiline = true;
		this.txtRegistrationCode.Location = new Point(130, 105);
		this.txtRegistrationCode.Size = new Size(342, 60);

		this.lblActivationCode.Text = "Activation code";
		this.lblActivationCode.Location = new Point(12, 176);
		this.lblActivationCode.Size = new Size(110, 20);
		this.txtActivationCode.Name = "txtActivationCode";
		this.txtActivationCode.Location = new Point(130, 173);
		this.txtActivationCode.Size = new Size(342, 20);

		this.lblStatus.Name = "lblStatus";
		this.lblStatus.Location = new Point(12, 203);
		this.lblStatus.Size = new Size(460, 20);

		this.btnActivate.Name = "btnActivate";
		this.btnActivate.Text = License.TRIAL_ACTIVATE;
		this.btnActivate.Location = new Point(292, 230);
		this.btnActivate.Size = new Size(85, 25);
		this.btnActivate.Click += new EventHandler(this.btnActivate_Click);

		this.btnEvaluate.Name = "btnEvaluate";
		this.btnEvaluate.Text = License.TRIAL_EVALUATE;
		this.btnEvaluate.Location = new Point(387, 230);
		this.btnEvaluate.Size = new Size(85, 25);
		this.btnEvaluate.Click += new EventHandler(this.btnEvaluate_Click);

		this.ClientSize = new Size(484, 267);
		this.Controls.AddRange(new Control[] { lblEvalMessage, lblSerialNo, txtSerialNo, lblEMail, txtEMail,
			btnRegistrationCode, txtRegistrationCode, lblActivationCode, txtActivationCode, lblStatus, btnActivate, btnEvaluate });
		this.FormBorderStyle = FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.StartPosition = FormStartPosition.CenterScreen;
		this.Name = "Register";
		this.Text = "Register";
		this.ResumeLayout(false);
		this.PerformLayout();
	}

	// Writes the first line of the licence file; the code shown is the one to send.
	private void btnRegistrationCode_Click(object sender, EventArgs e)
	{
		// Surrounding spaces are trimmed from both inputs before encoding, and the result replaces
		// the code that was shown.
		txtRegistrationCode.Text = _license.EncodeCSV(txtSerialNo.Text.Trim(), txtEMail.Text.Trim());
	}

	private void btnActivate_Click(object sender, EventArgs e)
	{
		ACTIVATION_ERROR_CODES result = _license.Activate(txtActivationCode.Text.Trim());
		if (result == ACTIVATION_ERROR_CODES.ACTIVATED)
		{
			_wasActivated = true;
			// Only the ACTIVATED result closes the form; any other code leaves it open with that
			// code's enum name in the status line, so the user can try again.
			Close();
		}
		else
		{
			lblStatus.Text = "Activation failed: " + result.ToString();
		}
	}

	private void btnEvaluate_Click(object sender, EventArgs e)
	{
		_wasEvaluated = true;
		Close();
	}
}
