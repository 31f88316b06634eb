-- Demo Dynamics SL application database for the SQL Server stand-in (testing only): company 0020's customers and AR documents, two quick-query views.
CREATE TABLE [Customer]([CustId] char(15) NOT NULL PRIMARY KEY, [Name] char(60) NOT NULL, [City] char(30), [CrLmt] float NOT NULL, [Crtd_DateTime] smalldatetime NOT NULL);
CREATE TABLE [ARDoc]([CpnyID] char(10) NOT NULL, [CustId] char(15) NOT NULL, [DocType] char(2) NOT NULL, [RefNbr] char(10) NOT NULL, [DocDate] smalldatetime NOT NULL, [OrigDocAmt] float NOT NULL, [DocBal] float NOT NULL);
CREATE VIEW [QQ_customer] AS SELECT [CustId], [Name], [City], [CrLmt] FROM [Customer];
CREATE VIEW [QQ_ardoc] AS SELECT d.[CpnyID], d.[CustId], c.[Name] AS [CustName], d.[DocType], d.[RefNbr], d.[DocDate], d.[OrigDocAmt], d.[DocBal] FROM [ARDoc] d JOIN [Customer] c ON c.[CustId] = d.[CustId];
INSERT INTO [Customer] VALUES
('C200', 'Litware Inc', 'Denver', 12000, '2023-09-18 00:00:00.000'),
('C300', 'Tailspin Toys', NULL, 0, '2024-01-08 00:00:00.000');
INSERT INTO [ARDoc] VALUES
('0020', 'C200', 'IN', '000201', '2024-03-04 00:00:00.000', 4200, 4200),
('0020', 'C300', 'CM', '000202', '2024-03-11 00:00:00.000', 75.25, 75.25);
