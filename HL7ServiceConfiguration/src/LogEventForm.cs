/*
 * Shows a read-only text view of event log entries produced by a script kept next to the
 * executable. When the form loads, LoadEvents runs the script through cscript, captures what it
 * prints and places it in the text box. If the script is missing, or any step throws, a message
 * goes into the box instead.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;

using System.IO;
using CommonControls;

namespace HL7ServiceConfiguration
{
    public partial class LogEventForm : Form
    {
        public LogEventForm()
        {
            InitializeComponent();
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void LogEventForm_Load(object sender, EventArgs e)
        {
            this.LoadEvents();
        }

        private void LoadEvents()
        {
            try
            {
                // The script is looked for only in the startup folder; when it is absent, the box
                // names that folder instead.
                if (File.Exists(Application.StartupPath + "\\eventquery.vbs"))
                {
                    Process p = new Process();
                    // Redirect the output stream of the child process.
                    p.StartInfo.CreateNoWindow = true;
                    // UseShellExecute must be false for the standard streams below to be
                    // redirected.
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardError = true;
                    p.StartInfo.RedirectStandardInput = true;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    p.StartInfo.FileName = "cscript.exe";
                    // The script is named without its folder, so it runs in the startup folder,
                    // where it was found.
                    p.StartInfo.WorkingDirectory = Application.StartupPath;

                    p.StartInfo.Arguments = "eventquery.vbs /fo TABLE /r 100 /v /l RZHL7Pro";
                    p.Start();

                    // Standard output is read to its end first, which waits until the script
                    // closes it; standard error is read afterwards.
                    string output = p.StandardOutput.ReadToEnd();
                    string error = p.StandardError.ReadToEnd();
                    p.StandardInput.Close();
                    p.StandardOutput.Close();
                    p.StandardError.Close();
                    p.Close();
                    // Output wins whenever it is not empty; only then is the error text shown, and
                    // that text may itself be empty.
                    if (output != string.Empty)
                        txtLog.Text = output;
                    else
                    {
                        txtLog.Text = error;
                    }
                }
                else
                    txtLog.Text = "File eventquery.vbs doesn't exist in  " + Application.StartupPath ;

                // Leaves the caret at the start with nothing selected.
                txtLog.Select(0, 0);
            }
            catch (Exception x)
            {
                // Any failure, such as cscript not starting, leaves only the exception message in
                // the box.
                txtLog.Text = x.Message;
            }

        }
    }
}
