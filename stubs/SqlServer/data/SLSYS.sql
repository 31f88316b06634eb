-- Demo Dynamics SL system database for the SQL Server stand-in (testing only): two companies, each in its own application database.
CREATE TABLE [Company]([CpnyID] char(10) NOT NULL PRIMARY KEY, [CpnyName] char(30) NOT NULL, [DatabaseName] char(30) NOT NULL);
INSERT INTO [Company] VALUES
('0010', 'Demo Company East', 'SLAPP'),
('0020', 'Demo Company West', 'SLWEST');
