/*
 * Exposes incoming document attachments only on databases that have such a table, joining each
 * attachment to its parent incoming document. GetEntityMetadata checks the SQL Server catalog and
 * returns null when no user table name ends in "$Incoming Document Attachment". GetTables makes a
 * separate check for the given company and otherwise returns no tables, and GetFields picks the
 * attachment ID source from the attachment table's columns. The aliases "Attachments" and
 * "IncomingDocuments" set in GetTables are the names GetFields and its SQL script rely on.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.DynamicsNavSql.Shared.Entities;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// Entity class for Incoming Document Attachments.
    /// </summary>
    [Entity("incoming-document-attachment")]
    public class IncomingDocumentAttachment : BaseEntity
    {
        /// <summary>
        /// Uses predefined metadata.
        /// </summary>
        /// <param name="request">The action's request</param>
        /// <returns>The entity's metadata</returns>
        public override Task<EntityMetadata?> GetEntityMetadata(MetadataRequest request)
        {
            // The using block disposes the connection once the existence check is done. The result
            // is wrapped with Task.FromResult, so the work runs synchronously before the task is
            // returned.
            using (DbConnection conn = DatabaseHelper.GetDbConnection(request.Service, request.Credentials))
            {
                // In sysobjects, xtype 'U' limits the match to user tables, and the leading % lets
                // any prefix match. So a single company with the table is enough for the entity to
                // be reported, and TOP 1 keeps the query to one row.
                bool exists = DatabaseHelper.RecordExists(conn,
                        "SELECT TOP 1 name FROM sysobjects WHERE xtype = 'U' AND name LIKE '%$Incoming Document Attachment'"
                );

                // The nullable return type allows null, which is how this entity reports that it
                // is unavailable. When the table exists, the metadata is fixed.
                return Task.FromResult(exists ? new EntityMetadata(
                    name: "incoming-document-attachment",
                    displayName: "Incoming document attachments"
                ) : null);
            }
        }

        /// <summary>
        /// Gets the required tables.
        /// </summary>
        /// <param name="company">The company database name</param>
        /// <param name="service">The service's data</param>
        /// <param name="credentials">The service's credentials</param>
        /// <returns>The tables metadata</returns>
        public override List<TableMetadata> GetTables(string company,
                Dictionary<string, string>? service, Dictionary<string, string>? credentials)
        {
            // This check is per company, unlike the catalog-wide one in GetEntityMetadata. A
            // company lacking the table therefore gets an empty list even though the entity is
            // listed.
            var tables = new List<TableMetadata>();

            if (CompanyTableExists(company, "Incoming Document Attachment", service, credentials))
            {
                tables.Add(new TableMetadata("{Company}$Incoming Document Attachment") { Alias = "Attachments" });
                // The left join on "Entry No_" and "Incoming Document Entry No_" keeps attachments
                // whose parent incoming document row is missing, with the IncomingDocuments
                // columns null.
                tables.Add(new TableMetadata("{Company}$Incoming Document", "Attachments") { Alias = "IncomingDocuments",
                        JoinMethod = JoinMethod.LeftJoin,
                        JoinColumns = ["Entry No_", "Incoming Document Entry No_"]
                });
            }

            return tables;
        }

        /// <summary>
        /// Gets the required fields.
        /// </summary>
        /// <param name="request">The action's request</param>
        /// <returns>The fields' metadata</returns>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            var company = request.Company;
            var service = request.Service;
            var credentials = request.Credentials;

            var fields = new List<FieldMetadata>();

            fields.Add(new FieldMetadata("Attachments", "Incoming Document Entry No_", "Incoming document entry number", FieldType.Int, true));
            fields.Add(new FieldMetadata("Attachments", "Line No_", "Line number", FieldType.Int));
            fields.Add(new FieldMetadata("Attachments", "Created Date-Time", "Attachment created date", FieldType.DateTime, true));
            fields.Add(new FieldMetadata("Attachments", "Created By User Name", "Attachment created by"));
            fields.Add(new FieldMetadata("Attachments", "Name", "Attachment name", FieldType.String, true));

            // Type is offered as a list that maps option values 0 through 7 to labels; for
            // example, a stored 2 shows as "PDF". Convert.ToInt64 makes each key a long, and
            // values outside 0 to 7 have no entry here.
            fields.Add(new FieldMetadata("Attachments", "Type", "Attachment type", FieldType.List) {
                ListItems = new List<FieldListItemMetadata> {
                    new FieldListItemMetadata(Convert.ToInt64(0), "Other"),
                    new FieldListItemMetadata(Convert.ToInt64(1), "Image"),
                    new FieldListItemMetadata(Convert.ToInt64(2), "PDF"),
                    new FieldListItemMetadata(Convert.ToInt64(3), "Word"),
                    new FieldListItemMetadata(Convert.ToInt64(4), "Excel"),
                    new FieldListItemMetadata(Convert.ToInt64(5), "PowerPoint"),
                    new FieldListItemMetadata(Convert.ToInt64(6), "Email"),
                    new FieldListItemMetadata(Convert.ToInt64(7), "XML"),
                }
            });

            fields.Add(new FieldMetadata("Attachments", "File Extension", "File extension"));
            fields.Add(new FieldMetadata("Attachments", "Document No_", "Document number", FieldType.String, true));
            fields.Add(new FieldMetadata("Attachments", "Posting Date", "Posting date", FieldType.DateTime));
            fields.Add(new FieldMetadata("Attachments", "Default", "Default", FieldType.Boolean));
            fields.Add(new FieldMetadata("Attachments", "Main Attachment", "Main attachment", FieldType.Boolean));

            // This field carries a Count summary method, stored as the enum's name string rather
            // than the enum value.
            fields.Add(new FieldMetadata("IncomingDocuments", "Entry No_", "Entry number", FieldType.Int) {
                SummaryMethod = SummaryMethod.Count.ToString()
            });

            fields.Add(new FieldMetadata("IncomingDocuments", "Description", "Description"));
            fields.Add(new FieldMetadata("IncomingDocuments", "Created Date-Time", "Document created date", FieldType.DateTime));
            fields.Add(new FieldMetadata("IncomingDocuments", "Posted", "Posted", FieldType.Boolean));
            fields.Add(new FieldMetadata("IncomingDocuments", "Document No_", "Incoming document number"));

            // Status option values run from 0 to 6; for example, 4 shows as "Created" and 6 as
            // "Pending Approval".
            fields.Add(new FieldMetadata("IncomingDocuments", "Status", "Status", FieldType.List) {
                ListItems = new List<FieldListItemMetadata> {
                    new FieldListItemMetadata(Convert.ToInt64(0), "New"),
                    new FieldListItemMetadata(Convert.ToInt64(1), "Released"),
                    new FieldListItemMetadata(Convert.ToInt64(2), "Rejected"),
                    new FieldListItemMetadata(Convert.ToInt64(3), "Posted"),
                    new FieldListItemMetadata(Convert.ToInt64(4), "Created"),
                    new FieldListItemMetadata(Convert.ToInt64(5), "Failed"),
                    new FieldListItemMetadata(Convert.ToInt64(6), "Pending Approval"),
                }
            });

            // The attachment table's columns decide which ID field is offered, so the same entity
            // yields different fields on different database schemas.
            var incDocAttColumnSet = GetColumnSet(company, "Incoming Document Attachment", service, credentials);

            // When an Id column exists, the attachment's own Id becomes the file-link field, and
            // "Related Record ID" is added from the incoming document alias.
            if (incDocAttColumnSet.Contains("Id"))
            {
                fields.Add(new FieldMetadata("IncomingDocuments", "Related Record ID", "Related Record ID"));
                fields.Add(new FieldMetadata("Attachments", "Id", "Attachment ID", FieldType.FileLink, true));
            }
            else
            {
                fields.Add(new FieldMetadata(string.Empty, "Attachment ID", FieldType.FileLink, true)
                {
                    Script = "CAST([Attachments].[Incoming Document Entry No_] AS VARCHAR(20)) + '_' + CAST([Attachments].[Line No_] AS VARCHAR(20))",
                    ScriptLanguage = ScriptLanguage.SQL.ToString()
                });
            }

            return Task.FromResult(fields);
        }
    }
}
