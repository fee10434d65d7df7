-- The mapping editor's sample database (HL7Mapper.db, made by the build with Debian's sqlite3):
-- a patient table, its visits and the queue table, with one patient and one visit.
CREATE TABLE PATIENTS(id INTEGER PRIMARY KEY AUTOINCREMENT, patient_id varchar(20), last_name varchar(50), first_name varchar(50), birth_date varchar(14), sex varchar(1));
INSERT INTO PATIENTS VALUES(1,'12345','DOE','JOHN','19700101','M');
CREATE TABLE VISITS(id INTEGER PRIMARY KEY AUTOINCREMENT, patient INTEGER REFERENCES PATIENTS(id), visit_number varchar(20), patient_class varchar(1));
INSERT INTO VISITS VALUES(1,1,'V100','I');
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
