using System;
using System.Windows.Forms;
using SOLVINIX.LicenseLib;

namespace HL7MappingApplication
{
	public static class Program
	{
		public static License _license;

		/// <remarks>
		/// As in the service configuration program, the licence gives the evaluation message that
		/// MainFrm shows. The editor's own check is in MainFrm: without a valid licence the
		/// message says so and the Register menu is shown. The argument is a mapping file to open.
		/// </remarks>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			_license = new License();
			string EvalMessage = "";
			HL7MSG.EvaluationFunctions.IsLicenseExpired(_license.ExpirationDate, ref EvalMessage);
			if (!_license.Check() && EvalMessage == "")
			{
				EvalMessage = "License doesn't exists or not valid";
			}
			Application.Run(args.Length > 0 ? new MainFrm(args[0], EvalMessage) : new MainFrm(EvalMessage));
		}
	}
}
