-- Demo plain SQL Server database for the SQL Server stand-in (testing only): two tables and a view.
CREATE TABLE [Customers]([CustomerId] int NOT NULL PRIMARY KEY, [Name] nvarchar(100) NOT NULL, [Email] varchar(100), [Country] nchar(2), [CreatedAt] datetime NOT NULL, [IsActive] bit NOT NULL);
CREATE TABLE [Orders]([OrderId] int NOT NULL PRIMARY KEY, [CustomerId] int NOT NULL, [OrderDate] date NOT NULL, [Total] decimal(18,2) NOT NULL, [Status] nvarchar(20), [Notes] ntext, [RowGuid] uniqueidentifier);
CREATE VIEW [CustomerOrders] AS SELECT c.[Name], o.[OrderId], o.[OrderDate], o.[Total] FROM [Customers] c JOIN [Orders] o ON o.[CustomerId] = c.[CustomerId];
INSERT INTO [Customers] VALUES
(1, 'Contoso Ltd', 'info@contoso.example', 'GB', '2023-05-01 10:00:00.000', 1),
(2, 'Fabrikam Inc', NULL, 'US', '2023-06-12 14:30:00.000', 1),
(3, 'Adventure Works', 'sales@adventure-works.example', 'DE', '2024-01-20 09:15:00.000', 0);
INSERT INTO [Orders] VALUES
(1001, 1, '2024-02-01', 1250.50, 'Shipped', NULL, '6F9619FF-8B86-D011-B42D-00C04FC964FF'),
(1002, 1, '2024-02-15', 99.99, 'Open', 'Call before delivery', NULL),
(1003, 2, '2024-03-03', 4200.00, 'Invoiced', NULL, NULL);
