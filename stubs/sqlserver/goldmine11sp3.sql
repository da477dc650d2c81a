-- Seed of the SQL Server stand-in (sqlserver.py), after goldmine.sql: the login views of GoldMine 11 SP3 and later.
-- Passwords are stored as MS_Encrypt.Encrypt(password, true) gives them:
-- MASTER / master1 (site admin), JSMITH / js-pass (Map Station permission 1032), BDOE / bd-pass (without it).
CREATE TABLE tblUsers (Login TEXT COLLATE NOCASE, Password TEXT, LoginID INTEGER, IsSysAdmin INTEGER);
INSERT INTO tblUsers VALUES ('MASTER', 'uZsv9zGpWk8=', 1, 1), ('JSMITH', 'u4v+CrbRzE0=', 2, 0), ('BDOE', 'wrL9GX/fDh8=', 3, 0);
CREATE TABLE tblUserPermissions (LoginID INTEGER, PermissionID INTEGER);
INSERT INTO tblUserPermissions VALUES (1, 1032), (2, 1032), (3, 1001);
CREATE VIEW vuLoginInfo AS SELECT Login, Password, LoginID, IsSysAdmin FROM tblUsers;
CREATE VIEW vuLoginPermissionInfo AS
    SELECT u.Login, u.Password, u.LoginID, p.PermissionID FROM tblUsers u JOIN tblUserPermissions p ON p.LoginID = u.LoginID;
