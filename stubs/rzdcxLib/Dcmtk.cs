// Part of the stand-in for the rzdcx DICOM toolkit (a COM library that can't be had here): runs the
// programs of Debian's dcmtk package, which do the DICOM work for DCXOBJClass and DCXREQClass.
using System.Diagnostics;
using System.IO;

namespace rzdcxLib
{
    internal static class Dcmtk
    {
        /// <summary>Runs a dcmtk program and returns its exit code, its output and its messages.</summary>
        public static int Run(string program, string args, out MemoryStream output, out string messages)
        {
            var psi = new ProcessStartInfo(program, args)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            using (Process p = Process.Start(psi))
            {
                var err = p.StandardError.ReadToEndAsync();
                output = new MemoryStream();
                p.StandardOutput.BaseStream.CopyTo(output);
                output.Position = 0;
                p.WaitForExit();
                messages = err.Result;
                return p.ExitCode;
            }
        }
    }
}
