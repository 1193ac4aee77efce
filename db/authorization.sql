-- Schema for smGetAuthorization (001_C MySQLConnector.cs, 003_SmartSMStyle MySQL.cs).
-- Each part connects to its own database and inserts one row into the table named by its
-- third argument; the table is tblAuthorization. Re-running this file keeps existing rows.
CREATE DATABASE IF NOT EXISTS sample_authorization CHARACTER SET utf8mb4;
CREATE DATABASE IF NOT EXISTS jdoe_authorization CHARACTER SET utf8mb4;

CREATE TABLE IF NOT EXISTS sample_authorization.tblAuthorization (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  txtLoginName VARCHAR(255),
  txtWorkstation VARCHAR(255),
  txtCompany VARCHAR(255),
  txtSerialNumber VARCHAR(255),
  txtProduct VARCHAR(255),
  txtCADVersion VARCHAR(255),
  txtCADType VARCHAR(255),
  txtNote1 TEXT,
  txtNote2 TEXT,
  dtEntered DATETIME NOT NULL
);

CREATE TABLE IF NOT EXISTS jdoe_authorization.tblAuthorization
  LIKE sample_authorization.tblAuthorization;
