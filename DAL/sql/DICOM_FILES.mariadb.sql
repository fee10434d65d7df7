CREATE TABLE DICOM_FILES (
  file_id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  rel_path varchar(400) NOT NULL,
  state int NOT NULL DEFAULT 0,
  patient_name varchar(64) NULL,
  patient_id varchar(64) NULL,
  study_id varchar(16) NULL,
  study_date_time datetime NULL,
  accession_number varchar(16) NULL,
  study_instance_uid varchar(64) NULL,
  series_instance_uid varchar(64) NULL,
  series_number int NULL,
  instance_number int NULL,
  modality varchar(16) NULL,
  sop_class_uid varchar(64) NULL,
  sop_instance_uid varchar(64) NULL,
  transfer_syntax_uid varchar(64) NULL
);
