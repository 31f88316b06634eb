/*
 * Describes a read-only entity made of the general ledger setup table plus eight lookups into the
 * Dimension table. GetEntityMetadata returns fixed metadata, GetTables declares the setup table
 * and eight left-joined Dimension copies, and GetFields selects columns through the aliases
 * GetTables assigns. The two lists are tied only by those alias strings, so renaming an alias in
 * one method means renaming it in the other. No database lookup happens anywhere in the class, so
 * every company and connection gets the same tables and fields.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using lanleRa.ConnectorLib.Routing;
using lanleRa.DynamicsNavSql.Shared.Entities;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    /// <summary>
    /// Entity class for General Ledger Setup.
    /// </summary>
    [Entity("general-ledger-setup")]
    public class GeneralLedgerSetup : BaseEntity
    {
        /// <summary>
        /// Uses predefined metadata.
        /// </summary>
        /// <param name="request">The action's request</param>
        /// <returns>The entity's metadata</returns>
        public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
        {
            // The request is not read and no table check is made, so the same name and display
            // name come back for every connection.
            return Task.FromResult(new EntityMetadata(
                    name: "general-ledger-setup",
                    displayName: "General ledger setup"));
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
            // The company, service and credentials parameters are unused. The base table goes in
            // first, under the alias that every join entry below names as its parent.
            var tables = new List<TableMetadata>();

            // The table name keeps the literal "{Company}$" prefix. "GeneralLedgerSetup" is the
            // alias that the eight joins name as their parent and that GetFields uses for the
            // shortcut code columns.
            tables.Add(new TableMetadata("{Company}$General Ledger Setup") { Alias = "GeneralLedgerSetup" });
            // The same Dimension table is joined eight times, once per shortcut code column, so
            // each copy needs its own alias (Dimension1 to Dimension8) to keep column references
            // unambiguous. A left join keeps the setup row when a shortcut code is blank or
            // matches no Dimension Code, leaving that copy's Name null instead of dropping the
            // row.
            tables.Add(new TableMetadata("{Company}$Dimension", "GeneralLedgerSetup") { Alias = "Dimension1",
                    JoinMethod = JoinMethod.LeftJoin,
                    JoinColumns = ["Code", "Shortcut Dimension 1 Code"]
            });
            tables.Add(new TableMetadata("{Company}$Dimension", "GeneralLedgerSetup") { Alias = "Dimension2",
                    JoinMethod = JoinMethod.LeftJoin,
                    JoinColumns = ["Code", "Shortcut Dimension 2 Code"]
            });
            tables.Add(new TableMetadata("{Company}$Dimension", "GeneralLedgerSetup") { Alias = "Dimension3",
                    JoinMethod = JoinMethod.LeftJoin,
                    JoinColumns = ["Code", "Shortcut Dimension 3 Code"]
            });
            tables.Add(new TableMetadata("{Company}$Dimension", "GeneralLedgerSetup") { Alias = "Dimension4",
                    JoinMethod = JoinMethod.LeftJoin,
                    JoinColumns = ["Code", "Shortcut Dimension 4 Code"]
            });
            tables.Add(new TableMetadata("{Company}$Dimension", "GeneralLedgerSetup") { Alias = "Dimension5",
                    JoinMethod = JoinMethod.LeftJoin,
                    JoinColumns = ["Code", "Shortcut Dimension 5 Code"]
            });
            tables.Add(new TableMetadata("{Company}$Dimension", "GeneralLedgerSetup") { Alias = "Dimension6",
                    JoinMethod = JoinMethod.LeftJoin,
                    JoinColumns = ["Code", "Shortcut Dimension 6 Code"]
            });
            tables.Add(new TableMetadata("{Company}$Dimension", "GeneralLedgerSetup") { Alias = "Dimension7",
                    JoinMethod = JoinMethod.LeftJoin,
                    JoinColumns = ["Code", "Shortcut Dimension 7 Code"]
            });
            // These eight joins pair with the eight Name fields in GetFields. A ninth shortcut
            // would need both a table here and fields there, with the alias spelled the same in
            // both places.
            tables.Add(new TableMetadata("{Company}$Dimension", "GeneralLedgerSetup") { Alias = "Dimension8",
                    JoinMethod = JoinMethod.LeftJoin,
                    JoinColumns = ["Code", "Shortcut Dimension 8 Code"]
            });

            return tables;
        }

        /// <summary>
        /// Gets the required fields.
        /// </summary>
        /// <param name="request">The action's request</param>
        /// <returns>The fields' metadata</returns>
        public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
        {
            // The first block reads the eight code columns from the setup table itself. The second
            // reads Name from each Dimension copy, so code N and name N line up only while alias
            // DimensionN joins on "Shortcut Dimension N Code".
            var fields = new List<FieldMetadata>();

            fields.Add(new FieldMetadata("GeneralLedgerSetup", "Shortcut Dimension 1 Code", "Shortcut dimension 1 code", FieldType.String));
            fields.Add(new FieldMetadata("GeneralLedgerSetup", "Shortcut Dimension 2 Code", "Shortcut dimension 2 code", FieldType.String));
            fields.Add(new FieldMetadata("GeneralLedgerSetup", "Shortcut Dimension 3 Code", "Shortcut dimension 3 code", FieldType.String));
            fields.Add(new FieldMetadata("GeneralLedgerSetup", "Shortcut Dimension 4 Code", "Shortcut dimension 4 code", FieldType.String));
            fields.Add(new FieldMetadata("GeneralLedgerSetup", "Shortcut Dimension 5 Code", "Shortcut dimension 5 code", FieldType.String));
            fields.Add(new FieldMetadata("GeneralLedgerSetup", "Shortcut Dimension 6 Code", "Shortcut dimension 6 code", FieldType.String));
            fields.Add(new FieldMetadata("GeneralLedgerSetup", "Shortcut Dimension 7 Code", "Shortcut dimension 7 code", FieldType.String));
            fields.Add(new FieldMetadata("GeneralLedgerSetup", "Shortcut Dimension 8 Code", "Shortcut dimension 8 code", FieldType.String));

            // Each Name field is tied to its shortcut join only by the alias in its first
            // argument. These fields also pass a fifth argument, true, which the code fields above
            // leave out.
            fields.Add(new FieldMetadata("Dimension1", "Name", "Shortcut dimension 1 name", FieldType.String, true));
            fields.Add(new FieldMetadata("Dimension2", "Name", "Shortcut dimension 2 name", FieldType.String, true));
            fields.Add(new FieldMetadata("Dimension3", "Name", "Shortcut dimension 3 name", FieldType.String, true));
            fields.Add(new FieldMetadata("Dimension4", "Name", "Shortcut dimension 4 name", FieldType.String, true));
            fields.Add(new FieldMetadata("Dimension5", "Name", "Shortcut dimension 5 name", FieldType.String, true));
            fields.Add(new FieldMetadata("Dimension6", "Name", "Shortcut dimension 6 name", FieldType.String, true));
            fields.Add(new FieldMetadata("Dimension7", "Name", "Shortcut dimension 7 name", FieldType.String, true));
            fields.Add(new FieldMetadata("Dimension8", "Name", "Shortcut dimension 8 name", FieldType.String, true));

            return Task.FromResult(fields);
        }
    }
}
