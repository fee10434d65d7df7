-- The built-in SQLite database (bin/DicomServer.db, made by the build from this file and
-- CONFIGURATION.sqlite.sql): the tables of built_in_mapping.HL7KIT, the queue, and the trigger
-- that queues an ORU^R01 for each new RESULT row.
CREATE TABLE PATIENT (
  id INTEGER PRIMARY KEY AUTOINCREMENT,
  patient_id varchar(20) NULL,
  last_name varchar(50) NULL,
  first_name varchar(50) NULL,
  birth_date datetime NULL
);

CREATE TABLE RESULT (
  id INTEGER PRIMARY KEY AUTOINCREMENT,
  patient_id varchar(20) NULL,
  test_code varchar(20) NULL,
  value varchar(50) NULL,
  units varchar(20) NULL
);

CREATE TABLE ACK_LOG (
  id INTEGER PRIMARY KEY AUTOINCREMENT,
  ack_code varchar(2) NULL,
  message_control_id varchar(20) NULL
);

CREATE TABLE HL7_QUEUE(
que_id INTEGER PRIMARY KEY AUTOINCREMENT,
que_status INTEGER NOT NULL,
que_creation_date datetime  NULL  default (datetime('now','localtime')),
que_event_type char(10) NULL,
que_start_table varchar(100) NULL,
que_start_field varchar(100) NULL,
que_start_value int(11) NULL,
que_update_date datetime NULL,
que_data_type char(10) NULL,
que_retry_count INTEGER DEFAULT  0,
que_last_error_code  int DEFAULT NULL,
que_last_error_message varchar(400) DEFAULT NULL,
que_app_name varchar(100) DEFAULT NULL,
que_app_facility varchar(100) DEFAULT NULL);

CREATE TRIGGER RESULT_ORUR01
AFTER INSERT
ON RESULT
BEGIN
INSERT INTO HL7_QUEUE
(que_status
,que_creation_date
,que_event_type
,que_start_table
,que_start_field
,que_start_value
,que_update_date
,que_data_type
,que_retry_count
,que_last_error_code
,que_last_error_message
,que_app_name
,que_app_facility)
VALUES
(2
,datetime('now','localtime')
,'ORUR01'
,'RESULT'
,'id'
,NEW.id
,datetime('now','localtime')
,'0'
,0
,0
,''
,''
,'');
END;
