/*
 * Copies a set of configuration and definition files from the folder named by the first
 * command-line argument into a "CleanDefinitions" subfolder inside it. Main sets two static folder
 * paths first, and CopyFileToCleanDefinitions and UpdateViews read those paths, so both depend on
 * Main having set them. Each listed file is copied only if it exists, and any copy error is
 * discarded. UpdateViews opens the SQLite database in the same folder and rebuilds the worklist
 * and C-MOVE query views.
 */
using System;
using System.IO;
using DAL;

namespace CopyFromBackup
{
    class Program
    {
        /// <summary>
        /// Destination folder, built as the source folder plus "CleanDefinitions"; it stays null
        /// until Main assigns it.
        /// </summary>
        private static string _CleanCopyFolder;
        /// <summary>
        /// Source folder taken from args[0]; both the copy and the view rebuild resolve file names
        /// against it.
        /// </summary>
        private static string _CurrentFolder;


        /// <summary>
        /// With no arguments, or a path that is not an existing directory, Main returns without
        /// creating or copying anything.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                _CurrentFolder = args[0];
                if (Directory.Exists(_CurrentFolder))
                {
                    // For example, args[0] "C:\App" gives "C:\App\CleanDefinitions".
                    _CleanCopyFolder = Path.Combine(_CurrentFolder, "CleanDefinitions");
                    // The folder is created first so that File.Copy always has an existing target
                    // directory.
                    if (!Directory.Exists(_CleanCopyFolder))
                    {
                        Directory.CreateDirectory(_CleanCopyFolder);
                    }

                    CopyFileToCleanDefinitions("HL7Mapper.exe.config");
                    CopyFileToCleanDefinitions("HL7Receiver.exe.config");
                    CopyFileToCleanDefinitions("HL7Sender.exe.config");
                    CopyFileToCleanDefinitions("HL7Service.exe.config");
                    CopyFileToCleanDefinitions("WorklistManager.exe.config");
                    CopyFileToCleanDefinitions("DICOMMapper.exe.config");

                    CopyFileToCleanDefinitions("DicomServer.ini");
                    CopyFileToCleanDefinitions("hl7types.xml");
                    CopyFileToCleanDefinitions("ModalityCodes.txt");
                    CopyFileToCleanDefinitions("ProcedureDescription.txt");
                    CopyFileToCleanDefinitions("built_in_mapping.HL7KIT");
                    CopyFileToCleanDefinitions("DicomServer.db");
                    CopyFileToCleanDefinitions("DICOMDefinitions.xml");

                    // GetFiles returns full paths and the pattern accepts any extension;
                    // FileInfo.Name reduces "C:\App\msgRules.xml" to "msgRules.xml" because
                    // CopyFileToCleanDefinitions joins the name with _CurrentFolder again.
                    string[] files = Directory.GetFiles(_CurrentFolder, "msgRules.*");
                    foreach (string fName in files)
                    {
                        CopyFileToCleanDefinitions((new FileInfo(fName)).Name);
                    }

                    files = Directory.GetFiles(_CurrentFolder, "segDefs.*");
                    foreach (string fName in files)
                    {
                        CopyFileToCleanDefinitions((new FileInfo(fName)).Name);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing if DicomServer.db is absent. Any failure is swallowed, so a view can be
        /// left dropped but not recreated.
        /// </summary>
        private static void UpdateViews()
        {
            if (File.Exists(Path.Combine(_CurrentFolder, "DicomServer.db")))
            {

                try
                {
                    // For "C:\App" the connection string becomes "Data
                    // Source=C:\App\DicomServer.db; Version=3;".
                    DBService.LoadCurrentDBService("Data Source=" + Path.Combine(_CurrentFolder, "DicomServer.db") + "; Version=3;", "SQLite", false);

                    // Worklist update

                    DBService.ExecuteQuery("DROP View IF EXISTS CFIND_ScheduledProcedureStepSequence_VIEW;", false);
                    // Each view is dropped before it is created because SQLite has no CREATE OR
                    // REPLACE VIEW. strftime('%H%M%S') turns a time of 14:05:09 into 140509.
                    DBService.ExecuteQuery("CREATE VIEW CFIND_ScheduledProcedureStepSequence_VIEW AS SELECT id, modality, scheduled_station_ae_title AS ScheduledStationAETitle, date(start_date_time) AS ScheduledProcedureStepStartDate, perf_phys_name AS ScheduledPerformingPhysicianName, req_proc_id AS ScheduledProcedureStepSequence, strftime('%H%M%S',start_date_time) AS ScheduledProcedureStepStartTime, sched_proc_step_desc AS ScheduledProcedureStepDescription, sched_proc_step_id AS ScheduledProcedureStepID, NULL AS ScheduledPerformingPhysiciansName, NULL AS ScheduledStationName, NULL AS ScheduledProcedureStepLocation, NULL AS PreMedication, id as ScheduledProtocolCodeSequence, start_date_time AS ScheduledProcedureStepStartDateTime, date(end_date_time) AS ScheduledProcedureStepEndDate, strftime('%H%M%S',end_date_time) AS ScheduledProcedureStepEndTime, end_date_time AS DateTime FROM SCHED_PROC_STEP;", false);

                    // CMove update

                    DBService.ExecuteQuery("DROP View IF EXISTS CMOVE_STUDY_VIEW;", false);
                    // The CROSS JOIN, filtered to the 'root_dir' key, pairs every file row with
                    // that setting. The C# "\\" becomes a single backslash in SQL, so root
                    // "D:\Store" and rel_path "p1\a.dcm" give "D:\Store\p1\a.dcm". With no
                    // root_dir row, the view is empty.
                    DBService.ExecuteQuery("CREATE VIEW CMOVE_STUDY_VIEW AS SELECT DISTINCT patient_name AS PatientsName, patient_id AS PatientID, study_id AS StudyID, strftime('%Y%m%d', DICOM_FILES.study_date_time) AS StudyDate, accession_number AS AccessionNumber, study_instance_uid AS StudyInstanceUID, (CONFIGURATION.Value || '\\' || DICOM_FILES.rel_path) AS file_path, sop_class_uid AS SOPClassUID, transfer_syntax_uid AS TransferSyntaxUID, sop_instance_uid AS SOPInstanceUID FROM DICOM_FILES CROSS JOIN CONFIGURATION WHERE (CONFIGURATION.[Key] = 'root_dir');", false);

                    // Builds file_path the same way as the study view and adds the modality and
                    // series columns.
                    DBService.ExecuteQuery("DROP View IF EXISTS CMOVE_SERIES_VIEW;", false);
                    DBService.ExecuteQuery("CREATE VIEW CMOVE_SERIES_VIEW AS SELECT DISTINCT patient_name AS PatientsName, patient_id AS PatientID, study_id AS StudyID, strftime('%Y%m%d', study_date_time) AS StudyDate, accession_number AS AccessionNumber, study_instance_uid AS StudyInstanceUID, modality AS Modality, series_number AS SeriesNumber, series_instance_uid AS SeriesInstanceUID, (CONFIGURATION.Value || '\\' || DICOM_FILES.rel_path) AS file_path, sop_class_uid as SOPClassUID, transfer_syntax_uid as TransferSyntaxUID, sop_instance_uid as SOPInstanceUID FROM DICOM_FILES CROSS JOIN CONFIGURATION WHERE (CONFIGURATION.Key = 'root_dir');", false);

                    // Selects only patient-level identifiers alongside the file and SOP columns.
                    DBService.ExecuteQuery("DROP View IF EXISTS CMOVE_PATIENT_VIEW;", false);
                    DBService.ExecuteQuery("CREATE VIEW CMOVE_PATIENT_VIEW AS SELECT DISTINCT DICOM_FILES.patient_name AS PatientsName, DICOM_FILES.patient_id AS PatientID, (CONFIGURATION.Value || '\\' || DICOM_FILES.rel_path) AS file_path, sop_class_uid as SOPClassUID, transfer_syntax_uid as TransferSyntaxUID, sop_instance_uid as SOPInstanceUID FROM DICOM_FILES CROSS JOIN CONFIGURATION WHERE (CONFIGURATION.Key = 'root_dir');", false);

                    // Adds the instance number, giving the finest level of the four C-MOVE views.
                    DBService.ExecuteQuery("DROP View IF EXISTS CMOVE_IMAGE_VIEW;", false);
                    DBService.ExecuteQuery("CREATE VIEW CMOVE_IMAGE_VIEW AS SELECT DISTINCT patient_name AS PatientsName, patient_id AS PatientID, study_id AS StudyID, strftime('%Y%m%d', study_date_time) AS StudyDate, accession_number AS AccessionNumber, study_instance_uid AS StudyInstanceUID, modality AS Modality, series_number AS SeriesNumber, series_instance_uid AS SeriesInstanceUID, instance_number AS InstanceNumber, sop_class_uid AS SOPClassUID, sop_instance_uid AS SOPInstanceUID, (CONFIGURATION.Value || '\\' || DICOM_FILES.rel_path) AS file_path, transfer_syntax_uid as TransferSyntaxUID FROM DICOM_FILES CROSS JOIN CONFIGURATION WHERE (CONFIGURATION.Key = 'root_dir');", false);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// The overwrite flag replaces any earlier copy. A missing source is skipped, and
        /// exceptions are caught so one failed file does not stop the rest.
        /// </summary>
        private static void CopyFileToCleanDefinitions(string FileName)
        {
            try
            {
                string sourceFile = Path.Combine(_CurrentFolder, FileName);
                if (File.Exists(sourceFile))
                {
                    File.Copy(sourceFile, Path.Combine(_CleanCopyFolder, FileName), true);
                }
            }
            catch
            {

            }
        }

    }
}
