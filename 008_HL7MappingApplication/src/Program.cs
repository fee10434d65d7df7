using System;
using System.Windows.Forms;
using SOLVINIX.LicenseLib;

namespace HL7MappingApplication
{
	public static class Program
	{
		public static License _license;

		/// <remarks>
		/// As in the service configuration program: without a valid licence the user registers
		/// first, and the editor opens only with an activated licence. A licence that expires soon
		/// opens it with the warning and the Register menu. The argument is a mapping file to open.
		/// </remarks>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			_license = new License();
			string EvalMessage = "";
			HL7MSG.EvaluationFunctions.IsLicenseExpired(_license.ExpirationDate, ref EvalMessage);
			if (!_license.Check())
			{
				Register reg = new Register(_license, EvalMessage);
				reg.ShowDialog();
				_license = new License();
				if (!_license.Check())
				{
					MessageBox.Show("Your application hasn't been activated!", "HL7 Mapper error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				EvalMessage = "";
				HL7MSG.EvaluationFunctions.IsLicenseExpired(_license.ExpirationDate, ref EvalMessage);
			}
			Application.Run(args.Length > 0 ? new MainFrm(args[0], EvalMessage) : new MainFrm(EvalMessage));
		}
	}
}
