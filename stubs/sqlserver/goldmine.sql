-- Seed of the SQL Server stand-in (sqlserver.py): a GoldMine database older than 11 SP3, with the one table
-- that MS_Startup reads there, tblSecurityUsers (a column per user name). goldmine11sp3.sql adds the login views.
CREATE TABLE tblSecurityUsers (MASTER TEXT, JSMITH TEXT, BDOE TEXT);
INSERT INTO tblSecurityUsers VALUES ('1', '1', '1');
