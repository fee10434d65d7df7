// Stand-in for WMI (System.Management), which Mono does not implement: only the members that
// SOLVINIX.LicenseLib.MachineInfo calls, answered from this machine. Win32_LogicalDisk "C:" is the
// root file system (its statfs id is the volume serial) and Win32_Processor is read from
// /proc/cpuinfo. Other classes are not answered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace System.Management
{
    /// <summary>
    /// Unlike WMI, which fills every property of an object, this stub fills only the
    /// VolumeSerialNumber of drive C: of Win32_LogicalDisk. It throws InvalidOperationException for
    /// every other path.
    /// </summary>
    public class PropertyData
    {
        public object Value { get; internal set; }
    }

    public class PropertyDataCollection
    {
        internal readonly Dictionary<string, PropertyData> Items = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        public PropertyData this[string propertyName]
        {
            get { return Items[propertyName]; }
        }
    }

    public class ManagementObject : IDisposable
    {
        readonly string _path;
        readonly PropertyDataCollection _properties = new PropertyDataCollection();

        internal ManagementObject() { }

        /// <summary>A WMI object path such as win32_logicaldisk.deviceid="C:".</summary>
        public ManagementObject(string path)
        {
            _path = path;
        }

        public PropertyDataCollection Properties
        {
            get { return _properties; }
        }

        public object this[string propertyName]
        {
            get { return _properties[propertyName].Value; }
        }

        public void Get()
        {
            string[] parts = _path.Split(new[] { '.', '=' }, 3);
            if (parts.Length == 3 && parts[0].Equals("win32_logicaldisk", StringComparison.OrdinalIgnoreCase)
                && parts[1].Equals("deviceid", StringComparison.OrdinalIgnoreCase) && parts[2].Trim('"').ToUpper() == "C:")
            {
                Set("VolumeSerialNumber", RootFileSystemId());
                return;
            }
            throw new InvalidOperationException("Not found: " + _path);
        }

        internal void Set(string name, object value)
        {
            _properties.Items[name] = new PropertyData { Value = value };
        }

        public void Dispose() { }

        [DllImport("libc", SetLastError = true)]
        static extern int statfs(string path, byte[] buf);

        // struct statfs on 64-bit Linux: seven 8-byte fields, then f_fsid (two ints).
        static string RootFileSystemId()
        {
            byte[] buf = new byte[256];
            if (statfs("/", buf) != 0)
                throw new IOException("statfs / failed: " + Marshal.GetLastWin32Error());
            return BitConverter.ToUInt32(buf, 56).ToString("X8") + BitConverter.ToUInt32(buf, 60).ToString("X8");
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        internal readonly List<ManagementObject> Items = new List<ManagementObject>();

        public IEnumerator GetEnumerator()
        {
            return Items.GetEnumerator();
        }
    }

    public class ManagementClass
    {
        readonly string _path;

        public ManagementClass(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Only Win32_Processor is answered here, and ProcessorId is the one property set on each
        /// instance. WMI fills every property of each instance.
        /// </summary>
        public ManagementObjectCollection GetInstances()
        {
            if (!_path.Equals("Win32_Processor", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("The WMI stand-in does not answer " + _path);
            var result = new ManagementObjectCollection();
            foreach (string block in File.ReadAllText("/proc/cpuinfo").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var f = new Dictionary<string, string>();
                foreach (string line in block.Split('\n'))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0) f[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
                uint id;
                if (f.ContainsKey("cpu family"))
                {
                    // x86: the CPUID signature (stepping, model, family and their extended parts)
                    uint family = uint.Parse(f["cpu family"]), model = uint.Parse(f["model"]);
                    id = uint.Parse(f["stepping"]) | (model & 0xF) << 4 | Math.Min(family, 15) << 8
                        | (model >> 4) << 16 | (family > 15 ? family - 15 : 0) << 20;
                }
                else if (f.ContainsKey("CPU part"))
                {
                    // ARM: the main ID register (implementer, variant, architecture, part, revision)
                    id = Hex(f["CPU implementer"]) << 24 | Hex(f["CPU variant"]) << 20 | 0xFu << 16
                        | Hex(f["CPU part"]) << 4 | uint.Parse(f["CPU revision"]);
                }
                else continue;
                var mo = new ManagementObject();
                // WMI gives ProcessorId as 16 hex digits: the feature flags, then the signature.
                // This stub gives only the 8 digits of the signature.
                mo.Set("ProcessorId", id.ToString("X8"));
                result.Items.Add(mo);
            }
            return result;
        }

        static uint Hex(string value)
        {
            return Convert.ToUInt32(value, 16);
        }
    }
}
