using System;
using System.ServiceProcess;

namespace UninstallActions
{
    class Program
    {
        private static string _CurrentFolder;
        private static string _BackupFolder;

        static void Main(string[] args)
        {
            // BaseDirectory is the folder this exe runs from, so the helper must be placed in the
            // install folder to find the files to back up.
            _CurrentFolder = AppDomain.CurrentDomain.BaseDirectory;

            //Figure where the backupfolder is gound to be (if not already there, create it
            _BackupFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            _BackupFolder = System.IO.Path.Combine(_BackupFolder, "DALVONEX");
            if (!(System.IO.Directory.Exists(_BackupFolder)))
            {
                System.IO.Directory.CreateDirectory(_BackupFolder);
            }
            // Files end up under CommonApplicationData\DALVONEX\HL7Backup. The parent is created
            // first so each level exists before the next is added.
            _BackupFolder = System.IO.Path.Combine(_BackupFolder, "HL7Backup");
            if (!(System.IO.Directory.Exists(_BackupFolder)))
            {
                System.IO.Directory.CreateDirectory(_BackupFolder);
            }


            //Stop the Services
            StopService("HL7Service");
            StopService("Storage DICOM Service");

            //Stop Processes that have not been closed yet by the Wizard
            StopProcesses("HL7ServiceConfiguration");
            StopProcesses("HL7Mapper");
            StopProcesses("HL7Receiver");
            StopProcesses("HL7Sender");
            StopProcesses("WorklistManager");

            //Backup all the Config Files
            if (System.IO.Directory.Exists(_BackupFolder))
            {
                CopyFileToBackup("HL7Mapper.exe.config");
                CopyFileToBackup("HL7Receiver.exe.config");
                CopyFileToBackup("HL7Sender.exe.config");
                CopyFileToBackup("HL7Service.exe.config");
                CopyFileToBackup("WorklistManager.exe.config");
                CopyFileToBackup("DICOMMapper.exe.config");
                CopyFileToBackup("DicomServer.ini");
                CopyFileToBackup("hl7types.xml");
                CopyFileToBackup("ModalityCodes.txt");
                CopyFileToBackup("ProcedureDescription.txt");
                CopyFileToBackup("built_in_mapping.HL7KIT");
                CopyFileToBackup("DicomServer.db");
                CopyFileToBackup("DICOMDefinitions.xml");

                string[] files = System.IO.Directory.GetFiles(_CurrentFolder, "msgRules.*");
                foreach (string file in files)
                {
                    CopyFileToBackup(new System.IO.FileInfo(file).Name);
                }

                files = System.IO.Directory.GetFiles(_CurrentFolder, "segDefs.*");
                foreach (string file in files)
                {
                    CopyFileToBackup(new System.IO.FileInfo(file).Name);
                }

                // From here on _CurrentFolder and _BackupFolder both point at the DICOMTemplates
                // subfolders, so every CopyFileToBackup call after this reads and writes there.
                // Any root-folder file added later must be copied before this line.
                _CurrentFolder = System.IO.Path.Combine(_CurrentFolder, "DICOMTemplates");
                if (System.IO.Directory.Exists(_CurrentFolder))
                {
                    _BackupFolder = System.IO.Path.Combine(_BackupFolder, "DICOMTemplates");
                    if (!(System.IO.Directory.Exists(_BackupFolder)))
                    {
                        System.IO.Directory.CreateDirectory(_BackupFolder);
                    }

                    files = System.IO.Directory.GetFiles(_CurrentFolder, "*.*");
                    foreach (string file in files)
                    {
                        CopyFileToBackup(new System.IO.FileInfo(file).Name);
                    }
                }
            }
        }

        /// <summary>
        /// Copies one file by name from _CurrentFolder into _BackupFolder, overwriting an older
        /// backup. A missing source file is skipped and any copy error is swallowed, so one locked
        /// or unreadable file never stops the rest of the backup.
        /// </summary>
        private static void CopyFileToBackup(string FileName)
        {
            try
            {
                string sourceFile = System.IO.Path.Combine(_CurrentFolder, FileName);
                if (System.IO.File.Exists(sourceFile))
                {
                    System.IO.File.Copy(sourceFile, System.IO.Path.Combine(_BackupFolder, FileName), true);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Asks the service to stop and waits up to 30 seconds for it to reach Stopped, so that the
        /// backup that follows copies files the service no longer holds. A service that is not
        /// installed or cannot be stopped is ignored.
        /// </summary>
        private static void StopService(string ServiceName)
        {
            ServiceController sc = null;
            try
            {
                sc = new ServiceController(ServiceName);
                if (!(sc == null) && (sc.Status != ServiceControllerStatus.Stopped))
                {
                    try
                    {
                        sc.Stop();
                    }
                    catch (Exception)
                    {
                    }
                    // The wait also covers a service that was already stopping, whose Stop throws.
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (sc != null)
                {
                    sc.Close();
                }
            }

        }
        /// <summary>
        /// Kills every running instance with this name (no ".exe" suffix). If nothing matches, the
        /// array is empty and nothing happens. Errors such as access denied are ignored.
        /// </summary>
        private static void StopProcesses(string ProcessName)
        {
            try
            {
                System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(ProcessName);
                if (processes.Length > 0)
                {
                    for (int i = processes.Length - 1; i >= 0; i--)
                    {
                        // An instance that has already ended or can't be killed doesn't keep the
                        // others from being killed.
                        try
                        {
                            processes[i].Kill();
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
        }

    }
}
