-- Demo Dynamics GP company database THREE (Contoso Ltd.) for the SQL Server stand-in (testing only).
CREATE TABLE [RM00101]([CUSTNMBR] char(15),[CUSTNAME] char(65),[CRLMTAMT] numeric(19,5),[INACTIVE] tinyint,[CREATDDT] datetime,[DEX_ROW_ID] integer PRIMARY KEY);
INSERT INTO [RM00101]([CUSTNMBR],[CUSTNAME],[CRLMTAMT],[INACTIVE],[CREATDDT]) VALUES
('CONTOSO0001','Northwind Traders',2500,0,'2020-06-30 00:00:00.000');
CREATE TABLE [PM00200]([VENDORID] char(15),[VENDNAME] char(65),[DEX_ROW_ID] integer PRIMARY KEY);
INSERT INTO [PM00200]([VENDORID],[VENDNAME]) VALUES
('ACETRAVE0001','A Travel Company');
CREATE TABLE [coAttachmentItems]([Attachment_ID] char(37),[BinaryBlob] image,[fileName] char(255),[DEX_ROW_ID] integer PRIMARY KEY);
INSERT INTO [coAttachmentItems]([Attachment_ID],[BinaryBlob],[fileName]) VALUES
('9C3F0E2A-5B4D-4EAF-A07C-2D3E4F506172',NULL,'empty.txt');
CREATE TABLE [CO00105]([Attachment_ID] char(37),[FileType] char(31),[DEX_ROW_ID] integer PRIMARY KEY);
INSERT INTO [CO00105]([Attachment_ID],[FileType]) VALUES
('9C3F0E2A-5B4D-4EAF-A07C-2D3E4F506172','txt');
