-- Demo Dynamics GP system database for the SQL Server stand-in (testing only): company list and product versions.
CREATE TABLE [SY01500]([CMPANYID] smallint,[CMPNYNAM] char(65),[INTERID] char(5),[DEX_ROW_ID] integer PRIMARY KEY);
INSERT INTO [SY01500]([CMPANYID],[CMPNYNAM],[INTERID]) VALUES
(1,'Fabrikam, Inc.','TWO  '),
(2,'Contoso Ltd.','THREE');
CREATE TABLE [DU000020]([companyID] smallint,[PRODID] smallint,[versionMajor] int,[versionMinor] int,[versionBuild] int,[DEX_ROW_ID] integer PRIMARY KEY);
INSERT INTO [DU000020]([companyID],[PRODID],[versionMajor],[versionMinor],[versionBuild]) VALUES
(-32767,0,18,7,1782),
(1,0,18,7,1782),
(1,258,18,7,1782),
(2,0,18,5,1556);
