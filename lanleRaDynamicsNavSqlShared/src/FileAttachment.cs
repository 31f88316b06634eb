/*
 * Exposes file attachment records from one company table under the alias FA, with a fixed field
 * list and one computed field. GetEntityMetadata queries the database for an attachment table
 * before the entity is offered, while GetTables and GetFields do no database work. The existence
 * check matches such a table for any company prefix, whereas GetTables names only the one for the
 * requested company.
 */
using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// GetEntityMetadata hides the entity entirely when no attachment table exists.
    /// </summary>
    [EntityAttribute("file-attachment")]
    public class FileAttachment : BaseEntity
    {
        /// <summary>
        /// Opens a connection, runs a single existence query, and returns the metadata or null
        /// depending on the result.
        /// </summary>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            // The using declaration disposes the connection when the method returns, after the
            // query has run.
            using var dbConnection = DatabaseHelper.GetDbConnection(request.Service, request.Credentials);

            // Looks in sysobjects for user tables (xtype 'U') whose name ends with "$File
            // Attachment". The leading % lets any company prefix match, and TOP 1 stops after the
            // first hit, so one company having the table is enough.
            var tableExists = DatabaseHelper.RecordExists(dbConnection,
                "SELECT TOP 1 name FROM sysobjects WHERE xtype = 'U' AND name LIKE '%$File Attachment'");

            // The task completes with null when no table matched; otherwise it carries the fixed
            // id and display name.
            return Task.FromResult(tableExists ?
                new EntityMetadata("file-attachment", "File attachments") :
                null);
        }

        /// <summary>
        /// Ignores all three parameters and returns one table with no joins; the {Company}
        /// placeholder is the only company-specific part.
        /// </summary>
        public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
        {
            return new List<TableMetadata>
            {
                new TableMetadata("{Company}$File Attachment")
                {
                    // Every field except the computed File ID uses this alias, and the computed
                    // script refers to it by name as [FA].
                    Alias = "FA"
                }
            };
        }

        /// <summary>
        /// The field list is the same for every database, with no column or version checks.
        /// </summary>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            // Thirteen plain column fields, five of them flagged as key fields, plus one computed
            // field. File ID has an empty alias and takes its value from the SQL script
            // RTRIM([FA].[No_]), which strips trailing spaces, so a No_ of "A1   " yields "A1".
            return Task.FromResult(new List<FieldMetadata>
            {
                new FieldMetadata(
                    alias: "FA",
                    field: "Table ID",
                    caption: "Table ID",
                    fieldType: FieldType.Number,
                    isKeyField: true)
                {
                    // Sets SummaryMethod to the name string of SummaryMethod.None; this is the
                    // only field in the list given a summary method.
                    SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
                },

                new FieldMetadata(
                    alias: "FA",
                    field: "Primary Key Value 1",
                    caption: "Primary key value 1",
                    fieldType: FieldType.Text,
                    isKeyField: true
                    ),

                new FieldMetadata(
                    alias: "FA",
                    field: "Primary Key Value 2",
                    caption: "Primary key value 2",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "FA",
                    field: "Primary Key Value 3",
                    caption: "Primary key value 3",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "FA",
                    field: "No_",
                    caption: "Number",
                    fieldType: FieldType.Text,
                    isKeyField: true
                    ),

                new FieldMetadata(
                    alias: "FA",
                    field: "Description",
                    caption: "Description",
                    fieldType: FieldType.Text,
                    isKeyField: true
                    ),

                new FieldMetadata(
                    alias: "FA",
                    field: "FileName",
                    caption: "File name",
                    fieldType: FieldType.Text,
                    isKeyField: true
                    ),

                new FieldMetadata(
                    alias: "FA",
                    field: "No_ Series",
                    caption: "Number series",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "FA",
                    field: "Created By",
                    caption: "Created by",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "FA",
                    field: "Date Created",
                    caption: "Date created",
                    fieldType: FieldType.Date
                    ),

                new FieldMetadata(
                    alias: "FA",
                    field: "Last Modified",
                    caption: "Last modified",
                    fieldType: FieldType.Date
                    ),

                new FieldMetadata(
                    alias: "FA",
                    field: "Last Modified By",
                    caption: "Last modified by",
                    fieldType: FieldType.Text
                    ),

                new FieldMetadata(
                    alias: "FA",
                    field: "Transferred to Dest_",
                    caption: "Transferred to destination",
                    fieldType: FieldType.Boolean
                    ),

                new FieldMetadata(
                    alias: "",
                    field: "File ID",
                    caption: "File ID",
                    fieldType: FieldType.Computed)
                {
                    Script = "RTRIM([FA].[No_])",
                    ScriptLanguage = Enum.GetName(typeof(ScriptLanguage), ScriptLanguage.Sql)
                }
            });
        }
    }
}
