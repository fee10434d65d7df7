/*
 * Helpers shared by the test classes: the repository root found by walking up to HL7Engine.sln,
 * its bin folder of built programs, fresh temporary folders, free loopback ports, and running an
 * executable under mono with its output captured.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace HL7Engine.Tests
{
    /// <summary>Runs the built programs of bin/ with mono, as their users do.</summary>
    static class Programs
    {
        public static readonly string Root = FindRoot();
        public static readonly string Bin = Path.Combine(Root, "bin");

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "HL7Engine.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        public static string NewFolder(string name)
        {
            // Eight hex digits of a new GUID make each folder unique under the temp hl7tests
            // directory, so tests never share files.
            string dir = Path.Combine(Path.GetTempPath(), "hl7tests", name + "_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A TCP port of 127.0.0.1 that nothing listens on.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Binding to port 0 makes the system choose a free port, which is read back before the
            // listener releases it.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Starts "mono exe args" in workDir and returns its exit code and output.</summary>
        public static int Run(string exe, string args, string workDir, out string output, int timeoutMs = 60000)
        {
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                WorkingDirectory = workDir, UseShellExecute = false,
                RedirectStandardOutput = true, RedirectStandardError = true
            };
            using (var p = Process.Start(psi))
            {
                // Standard error is drained asynchronously while standard output is read, so a
                // child that fills one pipe cannot block while the other is being read.
                var err = p.StandardError.ReadToEndAsync();
                output = p.StandardOutput.ReadToEnd();
                // On timeout the child is killed and TimeoutException is thrown naming the
                // executable; otherwise stderr is appended after stdout.
                if (!p.WaitForExit(timeoutMs)) { p.Kill(); throw new TimeoutException(exe); }
                output += err.Result;
                return p.ExitCode;
            }
        }
    }
}
