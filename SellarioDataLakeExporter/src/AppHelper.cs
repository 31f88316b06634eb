/*
 * Holds the process-wide state of an export as static properties: the Bugsnag client, the debug
 * and view-copy flags, the install definition, the log writer, the settings, and the Sellario
 * helper with its data lake connectors and chosen connector. For companies, databases, entities,
 * tables and views it keeps both a full list and a separate list of selected items. Those lists
 * start empty, while the Sellario helper, connectors, connector and transactions start null.
 */
using Bugsnag;
using Sellario.DataLakeExporter.Connectors;
using Sellario.DataLakeExporter.Helpers;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using lanleRa.Microservice.Shared.Response;
using System.Text.Json;
using System.Web;
using System.IO.Compression;
using lanleRa.Microservice.Shared.Enums;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Specialized;
using Azure.Storage.Blobs.Models;
using Parquet;
using Parquet.Data;
using Parquet.Schema;
using Parquet.Serialization;

namespace Sellario.DataLakeExporter
{
    static class AppHelper
    {
        /// <summary>
        /// The setter is internal, so only code in this assembly can assign the client; it stays
        /// null until then.
        /// </summary>
        public static Bugsnag.Client? Bugsnag { get; internal set; }



        // Values and Objects given by the install

        public static bool Debug { get; set; } = false;

        public static InstallDefinition? InstallDefinition { get; set; }

        public static bool SqlServerCopyViews { get; set; } = false;

        public static TextWriter? Logger { get; set; }

        public static Settings Settings { get; set; } = new();

        // Sellario connector setup
        public static SellarioHelper? Sellario { get; set; } = null;

        public static List<ConnectorResponseModel>? DataLakeConnectors { get; set; } = null;

        public static IConnector? Connector { get; set; } = null;

        // Database connector setup
        public static List<CompanyMetadata> Companies { get; set; } = new List<CompanyMetadata>();

        public static List<string> SelectedCompanies { get; set; } = new List<string>();

        public static List<string> Databases { get; set; } = new List<string>();

        public static List<string> SelectedDatabases { get; set; } = new List<string>();

        public static List<EntityMetadata> Entities { get; set; } = new List<EntityMetadata>();

        public static List<string> SelectedEntities { get; set; } = new List<string>();

        public static List<Table> Tables { get; set; } = new List<Table>();

        public static List<Table> SelectedTables { get; set; } = new List<Table>();

        public static List<Table> Views { get; set; } = new List<Table>();

        public static List<Table> SelectedViews { get; set; } = new List<Table>();

        /// <summary>
        /// Starts null rather than empty, unlike the other lists, so readers must check it before
        /// use.
        /// </summary>
        public static List<Transaction>? Transactions { get; set; } = null;
    }
}
