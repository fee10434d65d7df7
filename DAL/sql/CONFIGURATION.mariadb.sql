CREATE TABLE CONFIGURATION (
  `Key` varchar(100) NOT NULL PRIMARY KEY,
  `Value` varchar(1000) NULL,
  `Description` varchar(1000) NULL
);
