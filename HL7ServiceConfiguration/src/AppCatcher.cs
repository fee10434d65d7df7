using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace HL7ServiceConfiguration
{
    /// <summary>
    /// Finds another running copy of this program and brings its windows forward. Under Mono a
    /// program runs as "mono [options] HL7ServiceConfiguration.exe [arguments]", so a copy is known
    /// by its command line; its windows are the X windows that its connection to the display owns
    /// (X-Resource extension).
    /// </summary>
    static class AppCatcher
    {
        private static int _otherCopy;

        public static bool FindApp()
        {
            string program = Path.GetFileName(Application.ExecutablePath);
            int self = Process.GetCurrentProcess().Id;
            foreach (Process p in Process.GetProcesses())
            {
                if (p.Id != self && RunsProgram(p.Id, program))
                {
                    _otherCopy = p.Id;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps and raises the named top-level windows of the copy FindApp found (a minimized one
        /// is restored); false when it has none on this display.
        /// </summary>
        public static bool BringToFront()
        {
            bool found = false;
            try
            {
                IntPtr display = XOpenDisplay(IntPtr.Zero);
                if (display == IntPtr.Zero)
                    return false;
                // without a window manager the windows are the root's children, with one they are
                // inside its frames
                foreach (IntPtr top in Children(display, XDefaultRootWindow(display)))
                {
                    List<IntPtr> windows = new List<IntPtr>();
                    windows.Add(top);
                    windows.AddRange(Children(display, top));
                    foreach (IntPtr window in windows)
                    {
                        IntPtr name;
                        if (OwnerProcess(display, window) != _otherCopy || XFetchName(display, window, out name) == 0)
                            continue;
                        XFree(name);
                        XMapRaised(display, window);
                        found = true;
                    }
                }
                XCloseDisplay(display);
            }
            catch (DllNotFoundException)
            {
            }
            return found;
        }

        private static bool RunsProgram(int pid, string program)
        {
            try
            {
                string[] args = File.ReadAllText("/proc/" + pid + "/cmdline").Split('\0');
                for (int i = 1; i < args.Length; i++)
                {
                    if (!args[i].StartsWith("-"))
                        return Path.GetFileName(args[0]).StartsWith("mono") && Path.GetFileName(args[i]) == program;
                }
            }
            catch (Exception)
            {
                // the process has ended or is not readable
            }
            return false;
        }

        private static IntPtr[] Children(IntPtr display, IntPtr window)
        {
            IntPtr root, parent, children;
            int count;
            if (XQueryTree(display, window, out root, out parent, out children, out count) == 0 || children == IntPtr.Zero)
                return new IntPtr[0];
            IntPtr[] result = new IntPtr[count];
            Marshal.Copy(children, result, 0, count);
            XFree(children);
            return result;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct ClientIdSpec
        {
            public IntPtr Client;
            public uint Mask;
        }

        private const uint ClientIdPidMask = 2;

        /// <summary>The process id of the client that created the window, or 0.</summary>
        private static int OwnerProcess(IntPtr display, IntPtr window)
        {
            ClientIdSpec spec = new ClientIdSpec();
            spec.Client = window;
            spec.Mask = ClientIdPidMask;
            long count;
            IntPtr ids;
            if (XResQueryClientIds(display, 1, ref spec, out count, out ids) != 0 || count == 0)
                return 0;
            int pid = XResGetClientPid(ids);
            XResClientIdsDestroy(count, ids);
            return pid;
        }

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display);
        [DllImport("libX11.so.6")]
        private static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")]
        private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
        [DllImport("libX11.so.6")]
        private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
        [DllImport("libX11.so.6")]
        private static extern int XMapRaised(IntPtr display, IntPtr window);
        [DllImport("libX11.so.6")]
        private static extern int XFree(IntPtr data);
        [DllImport("libXRes.so.1")]
        private static extern int XResQueryClientIds(IntPtr display, long specCount, ref ClientIdSpec specs, out long count, out IntPtr ids);
        [DllImport("libXRes.so.1")]
        private static extern int XResGetClientPid(IntPtr id);
        [DllImport("libXRes.so.1")]
        private static extern void XResClientIdsDestroy(long count, IntPtr ids);
    }
}
