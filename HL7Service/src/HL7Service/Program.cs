/*
 * Runs the service only after a license check: a failed check stops startup unless its message
 * contains "will expire". It then removes a nested event-log registry key if one exists and logs
 * the start. Next it creates the service object, switches StartAsService off when a "-run"
 * argument is given, and runs it. Any exception from the run is logged before the final exit
 * entry.
 */
using System;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using HL7MSG;
using SOLVINIX.LicenseLib;
using HL7Service;

namespace HL7Service
{
    static class Program
    {
        /// <summary>
        /// The License constructor reads the license file beside the executable, so that read
        /// happens when this static field is initialized, before Main calls CheckLicense.
        /// </summary>
        public static License _license = new License();

        static void Main(string[] args)
        {
            #region SIMPLE LICENSE PROCEDURE
            //just simple example: if not, exit
            string EvalMessage = "";
            // A failed check still lets startup continue when its message contains "will expire".
            // Any other failure is logged with event id 1, and Main returns before the service is
            // created.
            if (!CheckLicense(ref EvalMessage))
            {
                if (!EvalMessage.Contains("will expire"))
                {
                    Logger.Error(EvalMessage, null, 1);
                    return;
                }
            }
            #endregion
            // Failures in the registry cleanup or the start log entry are caught and dropped, so
            // they cannot stop the service from being created.
            try
            {
                CheckRegistry();
            Logger.Information(DateTime.Now.ToLongTimeString() + " - Service main method starting...", (int)EventIDs.ServiceStarting);
            }
            catch (Exception e)
            {
                string x = e.Message;
            }
            RZHL7Service rzHL7Service = new RZHL7Service();
            foreach (string arg in args)
            {
                // Only "-run" is recognised and any other argument is ignored here, but the whole
                // args array is still passed to run.
                switch (arg)
                {
                    case "-run":
                        rzHL7Service.StartAsService = false;
                        break;
                }
            }
            try
            {
                rzHL7Service.run(args);
            }
            catch (Exception e)
            {
                Logger.Error("Application ended following this exception: ", e, (int)EventIDs.ServiceNotStarted);
            }
           Logger.Information(DateTime.Now.ToLongTimeString() + " - Service main method exiting...", (int)EventIDs.ServiceStopping);
        }

        /// <summary>
        /// Deletes the whole RZHL7 event-log source key, but only when that key holds a subkey also
        /// named RZHL7. This needs write access to HKLM, and Main drops any exception it throws.
        /// </summary>
        static void CheckRegistry()
        {
           string EventLogRegKey = @"SYSTEM\CurrentControlSet\Services\EventLog\RZHL7";
            RegistryKey rkFind = Registry.LocalMachine.OpenSubKey(EventLogRegKey + @"\RZHL7");
            if (rkFind != null)
            {
                Registry.LocalMachine.DeleteSubKeyTree(EventLogRegKey);
            }
        }
        /// <summary>
        /// When Check passes, the result still depends on IsLicenseExpired leaving the message
        /// empty. Otherwise a message is chosen in a fixed order: hardware mismatch first, then a
        /// missing file or activation code, then expiry. True is returned only when the message
        /// ends up empty.
        /// </summary>
        private static bool CheckLicense(ref string EvalMessage)
        {
            EvalMessage = "";

            if (_license.Check())
            {
                if (EvaluationFunctions.IsLicenseExpired(_license.ExpirationDate, ref EvalMessage))
                {
                    return false;
                }
                return EvalMessage == "";
            }
            else
            {
                // Both hashes are filled only by ValidateHash, which Check runs on the stored
                // activation code. Non-blank hashes that differ mean the stored code was made from
                // other product, user or machine data.
                if (_license._LicHash != null && _license._LicHash.Trim() != "" && _license._PCHash != null && _license._PCHash.Trim() != "" && _license._LicHash.Trim() != _license._PCHash.Trim())
                {
                    EvalMessage = "Your license Hardware Data is not valid for that computer";
                    return false;
                }
                if (!_license.LicenseFileExists || _license.ActivationCode == null)
                {
                    EvalMessage = "License doesn't exists or not valid";
                    return false;
                }
                if (EvaluationFunctions.IsLicenseExpired(_license.ExpirationDate, ref EvalMessage))
                {
                    return false;
                }
                return EvalMessage == "";
            }

        }
    }
}
