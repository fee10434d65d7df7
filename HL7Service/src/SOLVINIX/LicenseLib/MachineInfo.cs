/*
 * Returns machine identifiers as strings by querying WMI: a volume serial, the MAC address of the
 * first IP-enabled adapter, and the first processor's id.
 */
using System;
using System.Management;

namespace SOLVINIX.LicenseLib
{
    public class MachineInfo
    {
        /// <summary>
        /// An empty or null letter falls back to "C". Get loads the Win32_LogicalDisk instance for
        /// that drive, and ToString fails if the drive has no volume serial.
        /// </summary>
        public static string GetVolumeSerial(string strDriveLetter)
        {
            if (strDriveLetter == "" || strDriveLetter == null) strDriveLetter = "C";
            ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + strDriveLetter + ":\"");
            disk.Get();

            return disk["VolumeSerialNumber"].ToString();
        }
        /// <summary>
        /// Takes the first adapter whose IPEnabled is true and removes the colons from its address.
        /// Returns an empty string if no adapter qualifies. Every instance is disposed.
        /// </summary>
        public static String GetMACAddress()
        {
            ManagementClass oMClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection colMObj = oMClass.GetInstances();
            string MACAddress = String.Empty;

            foreach (ManagementObject objMO in colMObj)
            {
                if (MACAddress == String.Empty && (bool)objMO["IPEnabled"])
                    MACAddress = objMO["MacAddress"].ToString();
                objMO.Dispose();
            }
            MACAddress = MACAddress.Replace(":", "");
            return MACAddress;
        }
        /// <summary>
        /// Only the first processor's ProcessorId is kept and later processors are skipped. Returns
        /// an empty string if WMI returns no processors.
        /// </summary>
        public static String GetCPUId()
        {
            string cpuInfo = string.Empty;
            string tmp = string.Empty;
            ManagementClass mc = new ManagementClass("Win32_Processor");
            ManagementObjectCollection moc = mc.GetInstances();

            foreach (ManagementObject mo in moc)
            {
                if (cpuInfo == String.Empty)
                {
                    cpuInfo = mo.Properties["ProcessorId"].Value.ToString();
                }
            }
            return cpuInfo;
        }
    }
}
