/*
 * Starts the configuration tool and decides what it does from its first argument. "Install"
 * relaunches this executable with "-f" and exits, and a copy already running is brought forward
 * instead of opening another. Otherwise the DICOM storage service is restarted on "-f", the
 * license is checked, the Register dialog is offered when needed, and MainForm runs. The static
 * _license is shared state: CheckLicense reads it, and Main replaces it after registration. The
 * service restart happens before the license check, and StopDICOMServer runs only when activation
 * still fails after registration.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.ServiceProcess;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;


namespace HL7ServiceConfiguration
{
	static class Program
	{
        /// <summary>
        /// Returns true after bringing a running copy forward; Main then does nothing more.
        /// </summary>
        private static bool PassIfActive()
        {
            if (AppCatcher.FindApp())
            {
                AppCatcher.BringToFront();
                return true;
            }
            return false;
        }
		/// <remarks>
		/// The main entry point for the application.
		/// </remarks>
		[STAThread]
		static void Main(string[] opt)
		{
            // Process.Start returns without waiting, so the new "-f" process does the service and
            // license work while this one ends.
            if (opt.Length > 0 && opt[0] == "Install")
            {
                System.Diagnostics.Process.Start(Path.Combine(Application.StartupPath, "HL7ServiceConfiguration.exe"), "-f");
                return;
            }
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			
            bool isEval = false;
            if (!PassIfActive())
            {
                // The service is restarted before any license check; a failed activation later
                // stops it again.
                HandleDICOMServer(opt);
                string EvalMessage = "";
                // A failed check still passes when its message says "will expire", since that text
                // counts as a warning and not an error.
                if (!CheckLicense(ref EvalMessage) && !EvalMessage.Contains("will expire"))
                {
                    if (EvalMessage != "")
                    {
                        MessageBox.Show(EvalMessage, "HL7 Service Configuration error"
                            , MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    // After the dialog, a fresh License object replaces the shared one and is
                    // checked again; failure stops the DICOM service and ends the program.
                    Register RegisterRZPro = new Register(_license, EvalMessage);
                    RegisterRZPro.ShowDialog();
                    _license = new SOLVINIX.LicenseLib.License();
                    if (!_license.Check())
                    {
                        MessageBox.Show("Your application hasn't been activated!", "HL7 Service Configuration error"
                            , MessageBoxButtons.OK, MessageBoxIcon.Error);
                        StopDICOMServer();
                        return;
                    }

                    isEval = RegisterRZPro.WasEvaluated;

                    // The return value is ignored; the call only refills EvalMessage for the new
                    // license, so it reaches the warning below and MainForm.
                    HL7MSG.EvaluationFunctions.IsLicenseExpired(_license.ExpirationDate, ref EvalMessage);
                }

                // Messages containing "will expire" are not shown here and go only to MainForm.
                if (EvalMessage != "" && !EvalMessage.Contains("will expire"))
                {
                    MessageBox.Show(EvalMessage, "HL7 Service Configuration",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                // True with "-f"; otherwise it follows whether the Register dialog reported an
                // evaluation, so a valid license with no arguments gives false.
                bool isInstalling = opt.Length > 0 && opt[0] == "-f" ? true : isEval;

                MainForm form = new MainForm(isInstalling, EvalMessage);

                if (opt.Length > 0 && opt[0] == "-m")
                {
                    form.Minim = true;
                }

                Application.Run(form);
            }
		}

        private static void StopDICOMServer()
        {
            ServiceController sc = null;
            
            // Errors while querying or stopping are swallowed, and the controller is closed in
            // every case.
            try
            {
                sc = new ServiceController("Storage DICOM Service");
                ServiceControllerStatus status = sc.Status;
                // Only a running service is stopped, and Stop returns without waiting for it to
                // finish.
                if (status == ServiceControllerStatus.Running)
                    sc.Stop();
            }
            catch (Exception ix)
            {
            }
            finally
            {
                if (sc != null)
                {
                    sc.Close();
                    sc.Dispose();
                }
            }
        }

        /// <summary>
        /// Acts only on "-f". If the request file exists, the service is left as it is. A running
        /// service is waited for, at most 30 s after Stop, until it has stopped before Start. Any
        /// exception in lookup, stop or start runs the install batch, then tries one more Start.
        /// </summary>
        private static void HandleDICOMServer(string[] opt)
        {
            if (opt.Length > 0 && opt[0] == "-f")
            {
                ServiceController sc = null;

                try
                {
                    sc = new ServiceController("Storage DICOM Service");
                    ServiceControllerStatus status = sc.Status;
                    string licenseRequest = Application.StartupPath + "\\dsrsvc_license_request.txt";
                    if (!File.Exists(licenseRequest))
                    {
                        if (status == ServiceControllerStatus.Running)
                        {
                            sc.Stop();
                            // WaitForStatus throws on timeout, which sends control to the catch
                            // and the install batch.
                            sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                        }
                        sc.Start();
                    }
                }
                catch (Exception ix)
                {
                    InstallDICOMServer();
                    try
                    {
                        // The failed controller is released before a new one is made for the
                        // retried Start; the finally then closes whichever controller is current.
                        if (sc != null)
                        {
                            sc.Close();
                            sc.Dispose();
                        }
                        sc = new ServiceController("Storage DICOM Service");
                        sc.Start();
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    if (sc != null)
                    {
                        sc.Close();
                        sc.Dispose();
                    }
                }
            }
        }

        public static void InstallDICOMServer()
        {
            // A missing or unreadable batch file ends in a message box, and nothing is run.
            string bat = Application.StartupPath + "\\installService.bat";
            try
            {
                string text = File.ReadAllText(bat);
                // When the batch text lacks the startup path, each "DicomServer.exe" in it becomes
                // a full path (C:\App gives C:\App\DicomServer.exe); the file is written back
                // either way.
                if (!text.Contains(Application.StartupPath))
                {
                    text = text.Replace("DicomServer.exe", Application.StartupPath + "\\DicomServer.exe");
                }
                File.WriteAllText(bat, text);

                // cmd /k keeps the shell open after the batch ends, so WaitForExit returns only
                // once that window is closed.
                string opt = string.Format("/k \"{0}\"", bat);
                Process batch = System.Diagnostics.Process.Start("cmd", opt);
                batch.WaitForExit();
                batch.Close();
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }
        }

        /// <summary>
        /// Shared license state, read by CheckLicense and replaced in Main after registration.
        /// </summary>
        public static SOLVINIX.LicenseLib.License _license = new SOLVINIX.LicenseLib.License();

        private static bool CheckLicense(ref string EvalMessage)
        {
            // Cleared first, so it stays empty unless IsLicenseExpired writes to it.
            EvalMessage = "";
            if (!_license.Check())
            {
                // Both hashes present but different means the license belongs to other hardware:
                // an error is shown and false is returned.
                if (_license._LicHash != null &&
                    _license._LicHash.Trim() != ""
                    && _license._PCHash != null
                    && _license._PCHash.Trim() != ""
                    && _license._LicHash.Trim() != _license._PCHash.Trim())
                {

                    MessageBox.Show("Your license Hardware Data is not valid for that computer"
                        , "HL7 Service Configuration error"
                        , MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }


                if (_license.LicenseFileExists)
                {
                    // A license file without an activation code falls through to the final false.
                    if (_license.ActivationCode != null)
                    {
                        if (HL7MSG.EvaluationFunctions.IsLicenseExpired(_license.ExpirationDate, ref EvalMessage))
                        {
                            return false;
                        }
                        // Not expired but carrying a message, such as a "will expire" notice,
                        // still returns false; Main lets that case through.
                        return (EvalMessage == "");
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // A license that passes Check is still tested for expiry in the same way.
                if (HL7MSG.EvaluationFunctions.IsLicenseExpired(_license.ExpirationDate, ref EvalMessage))
                {
                    return false;
                }
                else
                {
                    return (EvalMessage == "");
                }
            }
            return false;
        }
    }
}
