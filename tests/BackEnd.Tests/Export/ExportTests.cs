/*
 * Runs the exporter's Run page end to end on a headless UI. Setup fills the static AppHelper with
 * what the wizard's pages would leave, signing in to the local platform server with an
 * authorization code and PKCE. Run starts ProgressView and waits for its Finish callback. Data
 * comes from the SQL Server fixture's NAV and GP databases, and each test reads back the uploaded
 * blobs or S3 objects and the entities, fields and companies registered on the platform. Because
 * AppHelper is shared static state, the tests sit in one collection and each Setup overwrites all
 * of it.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;
using Amazon.S3;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Azure.Storage.Blobs.Models;
using BackEnd.Tests.Programs;
using BackEnd.Tests.SqlServer;
using Sellario.DataLakeExporter;
using Sellario.DataLakeExporter.Connectors;
using Sellario.DataLakeExporter.Helpers;
using Sellario.DataLakeExporter.Views;
using Stubs.Platform;

namespace BackEnd.Tests.Export;

/// <summary>
/// The Run page's export (ProgressView.Run → CopyEntityHelper) from the SQL Server stand-in to Azurite or
/// moto, registering in a platform stand-in of its own, with AppHelper set as the wizard's pages set it.
/// </summary>
[Collection("Program")]
public class ExportTests(SqlServerFixture sql, StorageFixture storage) : IClassFixture<SqlServerFixture>, IClassFixture<StorageFixture>, IDisposable
{
    /// <summary>
    /// Connector ids of the Azure and S3 data lakes; exports register under them and entities are
    /// queried back by them.
    /// </summary>
    static readonly Guid AzureConnector = new("a8bff29d-a367-4165-b0c0-d58c26601858"), S3Connector = new("ea90e30d-8758-40c4-b103-ae9f859219b9");
    /// <summary>
    /// Company names in the NAV database; each list's blob path starts with the company name.
    /// </summary>
    const string Cronus = "CRONUS UK Ltd_", MyCompany = "My Company";
    /// <summary>
    /// Receives the exporter's log; Succeeded appends it to failure messages, and one test checks
    /// it for ERROR.
    /// </summary>
    readonly StringWriter log = new();
    /// <summary>
    /// Each test instance starts its own platform server and disposes it in Dispose.
    /// </summary>
    readonly PlatformStandIn platform = PlatformStandIn.Start();

    public void Dispose() => platform.Dispose();

    // The settings the sign-in leaves: a token from the stand-in's authorize (code + PKCE) and token endpoints.
    async Task<SellarioSettings> SignIn()
    {
        // S256 PKCE: the challenge is the base64url SHA-256 of the verifier with padding stripped,
        // and the token endpoint checks it against code_verifier.
        const string redirect = "http://127.0.0.1/callback", verifier = "a-verifier-of-forty-three-characters-or-more";
        var challenge = Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        // Redirects are off so that the authorize reply's Location header, which carries the code,
        // can be read rather than followed.
        using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new(platform.BaseUrl) };
        var authorized = await http.GetAsync($"/connect/authorize?response_type=code&client_id={SellarioLogin.ClientId}&redirect_uri={redirect}&code_challenge={challenge}&code_challenge_method=S256");
        var token = await http.PostAsync("/connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "authorization_code", ["client_id"] = SellarioLogin.ClientId, ["redirect_uri"] = redirect, ["code_verifier"] = verifier,
            ["code"] = HttpUtility.ParseQueryString(authorized.Headers.Location!.Query)["code"]!,
        }));
        return new() { Api = platform.BaseUrl + "/", Token = (string?)JsonNode.Parse(await token.Content.ReadAsStringAsync())!["access_token"], TokenExpiresAt = DateTime.UtcNow.AddHours(1) };
    }

    /// <summary>
    /// Azure settings with the fixture's account and containers; a different key can be passed to
    /// make uploads fail, and Zip is off so blobs are plain CSV.
    /// </summary>
    DataLakeSettings Lake(string key = StorageFixture.Key) => new()
    {
        ConnectorId = AzureConnector, ConnectorSetupId = new("7e21115b-13a3-4de5-8d13-3084e332f2f2"), Zip = false,
        StorageAccount = StorageFixture.Account, SharedKey = key, ListContainer = "lists", TableContainer = "tables", IsValid = true,
    };

    // As the install, login, data lake and database pages leave it; every list is selected, as the list page starts.
    async Task<IConnector> Setup(InstallType install, string database, DataLakeSettings lake, string[] companies, string[] lists)
    {
        // Set first, because the database settings below take their Type from its Connector.
        AppHelper.InstallDefinition = InstallDefinition.InstallDefinitions[install];
        AppHelper.Settings.Sellario = await SignIn();
        AppHelper.Settings.DataLake = lake;
        AppHelper.Settings.Database = new()
        {
            Type = AppHelper.InstallDefinition.Connector, Server = sql.Server, Port = sql.Port.ToString(), Database = database,
            Username = SqlServerFixture.User, Password = SqlServerFixture.Password, IsValid = true,
        };
        // NAV_Entities gets NavConnector; every other install type here gets GPConnector.
        AppHelper.Connector = install == InstallType.NAV_Entities ? new NavConnector(AppHelper.Settings.Database) : new GPConnector(AppHelper.Settings.Database);
        AppHelper.Logger = log;
        // Companies and entities are read from the database, so the selected names must exist
        // there; entities are sorted by Name.
        AppHelper.Companies = await AppHelper.Connector.GetCompanies(null);
        AppHelper.SelectedCompanies = [.. companies];
        AppHelper.Entities = [.. (await AppHelper.Connector.GetEntities(null)).OrderBy(entity => entity.Name)];
        AppHelper.SelectedEntities = [.. lists];
        // Cleared so that a previous run's tables and views do not carry over in the static
        // AppHelper.
        AppHelper.Tables = AppHelper.SelectedTables = AppHelper.Views = AppHelper.SelectedViews = [];
        return AppHelper.Connector;
    }

    // The Run page as MainWindow starts it; Finish is where MainWindow shows the report.
    static async Task<List<Transaction>> Run(ProgressView progress, Action? start = null)
    {
        // Finish is the only sign that the run ended; the result is AppHelper.Transactions as the
        // run left it.
        var finished = new TaskCompletionSource();
        progress.Finish = finished.SetResult;
        (start ?? (() => progress.Run()))();
        await finished.Task;
        return AppHelper.Transactions!;
    }

    /// <summary>
    /// Downloads a blob's whole content as a string.
    /// </summary>
    async Task<string> Blob(string container, string name) => (await storage.Container(container).GetBlobClient(name).DownloadContentAsync()).Value.Content.ToString();

    /// <summary>
    /// Names of all blobs in a container under a prefix.
    /// </summary>
    async Task<List<string>> Blobs(string container, string prefix) =>
        await storage.Container(container).GetBlobsAsync(BlobTraits.None, BlobStates.None, prefix, default).Select(blob => blob.Name).ToListAsync();

    /// <summary>
    /// Requires exactly count transactions, all succeeded; on failure the message lists each file,
    /// state and error, followed by the log.
    /// </summary>
    void Succeeded(List<Transaction> transactions, int count) => Assert.True(transactions.Count == count && transactions.All(t => t.Status == TransactionStatus.Succeeded),
        string.Join("\n", transactions.Select(t => $"{t.BlobFilename} {t.State} {t.Error}")) + "\n" + log);

    /// <summary>
    /// Data rows are the non-empty lines minus the header, so "h\na\nb\n" gives 2.
    /// </summary>
    static int Rows(string csv) => csv.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length - 1;

    // An entity's fields as the platform stand-in holds them.
    async Task<JsonArray> PlatformFields(Guid entityId)
    {
        using var api = new HttpClient { BaseAddress = new(platform.BaseUrl) };
        api.DefaultRequestHeaders.Authorization = new("Bearer", AppHelper.Settings.Sellario.Token);
        // Fields are read in one page of up to 500 from the reply's Data array.
        return JsonNode.Parse(await api.GetStringAsync($"/api/v3/entity/{entityId}/field?limit=500"))!["Data"]!.AsArray();
    }

    [Fact]
    public Task Azure_run_of_lists_for_two_companies_with_attachments_and_of_a_table_and_view() => HeadlessApp.Run(async () =>
    {
        // Two companies times two lists gives the four transactions checked below.
        await Setup(InstallType.NAV_Entities, "NAVDEMO", Lake(), [Cronus, MyCompany], ["customer", "incoming-document-attachment"]);
        var progress = new ProgressView();
        var transactions = await Run(progress);

        Succeeded(transactions, 4);
        Assert.Equal((3, 2), (Rows(await Blob("lists", $"{Cronus}/customer.csv")), Rows(await Blob("lists", $"{MyCompany}/customer.csv"))));
        // Each company's attachment has its own id and is uploaded under company/Attachments/id
        // with its text content.
        foreach (var (company, id) in new[] { (Cronus, "3F2504E0-4F89-41D3-9A0C-0305E82C3300"), (MyCompany, "3F2504E0-4F89-41D3-9A0C-0305E82C3301") })
        {
            // The list's file link is the attachment's path under its company.
            Assert.Contains("Attachments/" + id, await Blob("lists", $"{company}/incoming-document-attachment.csv"));
            Assert.Equal("Invoice PI-1001 from Fabrikam\n", await Blob("lists", $"{company}/Attachments/{id}"));
        }
        var sellario = new SellarioHelper(AppHelper.Settings.Sellario);
        var entities = await sellario.GetEntities(AzureConnector, log);
        // Entities are registered by file name, and they come back in this order, so entities[0]
        // is customer.
        Assert.Equal(["customer.csv", "incoming-document-attachment.csv"], entities.Select(e => e.ApiName));
        // The customer list's fields as the platform holds them: the type numbers its data lake reads, and
        // as default fields only those the connector marks visible.
        var fields = await PlatformFields(entities[0].EntityId);
        var types = fields.ToDictionary(f => (string)f!["Name"]!, f => (int)f!["FieldType"]!);
        Assert.Equal((18, 2, 3, 3), (types["Customer_number"], types["Last_modified_date"], types["Amount"], types["Balance_LCY"]));
        Assert.Equal(["Customer_number"], fields.Where(f => (bool)f!["DefaultField"]!).Select(f => (string)f!["Name"]!));
        // Both companies are registered under the Azure connector in the order selected.
        Assert.Equal([Cronus, MyCompany], (await sellario.GetCompanies(AzureConnector, log)).Select(c => c.DatabaseName));

        // GP tables and views go to the table container.
        var gp = await Setup(InstallType.GP_TablesAndViews, "DYNAMICS", Lake(), [], []);
        // Tables and views are selected per database, here TWO; with no companies or lists
        // selected, only these two run.
        AppHelper.SelectedTables = [new() { Database = "TWO", Entity = (await gp.GetTables("TWO", null)).Single(e => e.Entity == "table-RM00101") }];
        AppHelper.SelectedViews = [new() { Database = "TWO", Entity = (await gp.GetViews("TWO", null)).Single() }];
        // progress is reused from the first run.
        Succeeded(await Run(progress), 2);
        // Table and view files are named by their entity ids under the database folder.
        Assert.Equal((2, 4), (Rows(await Blob("tables", "TWO/table-RM00101.csv")), Rows(await Blob("tables", "TWO/view-svGLTrx.csv"))));
        // The log now covers both runs.
        Assert.DoesNotContain("ERROR", log.ToString());
    });

    [Fact]
    public Task S3_run_with_zip_uploads_gzip_objects_and_a_missing_bucket_fails_the_run() => HeadlessApp.Run(async () =>
    {
        // Zip on makes the export upload gzip-compressed objects with a .gz suffix.
        var lake = new DataLakeSettings
        {
            ConnectorId = S3Connector, ConnectorSetupId = new("8e6533e4-7bfc-4614-a135-5c3d186e9e07"), Zip = true,
            Region = "us-east-1", Bucket = StorageFixture.Bucket, AccessKey = "access", SecretKey = "secret", IsValid = true,
        };
        await Setup(InstallType.NAV_Entities, "NAVDEMO", lake, [Cronus, MyCompany], ["customer"]);
        var progress = new ProgressView();
        Succeeded(await Run(progress), 2);
        // The client uses the same access and secret keys as the settings.
        using var s3 = new AmazonS3Client(new Amazon.Runtime.BasicAWSCredentials("access", "secret"), Amazon.RegionEndpoint.USEast1);
        foreach (var (company, rows) in new[] { (Cronus, 3), (MyCompany, 2) })
        {
            // Each object is decompressed before its rows are counted.
            using var gzip = new StreamReader(new GZipStream((await s3.GetObjectAsync(StorageFixture.Bucket, $"{company}/customer.csv.gz")).ResponseStream, CompressionMode.Decompress));
            Assert.Equal(rows, Rows(await gzip.ReadToEndAsync()));
        }
        // The registered name keeps the .gz suffix.
        Assert.Equal("customer.csv.gz", Assert.Single(await new SellarioHelper(AppHelper.Settings.Sellario).GetEntities(S3Connector, log)).ApiName);

        // lake is the same object as AppHelper.Settings.DataLake, so the next run targets a bucket
        // that does not exist, and every transaction fails.
        lake.Bucket = "missing";
        Assert.All(await Run(progress), t => Assert.Equal(TransactionStatus.Failed, t.Status));
    });

    [Fact]
    public Task A_failed_upload_then_cancel_leaves_the_rest_cancelled_and_the_failure_is_run_again() => HeadlessApp.Run(async () =>
    {
        // A key other than the fixture's makes each upload of this run fail.
        await Setup(InstallType.NAV_Entities, "NAVDEMO", Lake("d3Jvbmcga2V5"), [Cronus], ["file-attachment", "item", "vendor"]);
        var progress = new ProgressView();
        // The user cancels when the first upload has ended (failed): the next job stops within, the last before it starts.
        void Cancel(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
        {
            // Reacts only to the content of BytesUploaded once its text starts with the check mark
            // that ends an upload.
            if (e.Property != ContentControl.ContentProperty || e.NewValue is not string text || !text.StartsWith('✔')) return;
            // Unsubscribes first, so that the click is raised only once.
            progress.BytesUploaded.PropertyChanged -= Cancel;
            progress.CancelButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        progress.BytesUploaded.PropertyChanged += Cancel;
        var transactions = await Run(progress);

        var report = new ReportView();
        report.Create(transactions);
        // Report rows: the failed list kept its 1 record, and the two others show 0 records as
        // Cancelled.
        Assert.Equal([("File attachments", 1L, "Failed"), ("Items", 0L, "Cancelled"), ("Vendors", 0L, "Cancelled")],
            ((List<TransactionReportRow>)report.EntityGrid.ItemsSource!).Select(row => (row.Name, row.Records, row.Status)));
        // The upload error names the company and the attachment's file.
        Assert.Contains($"UPLOAD ERROR {Cronus} contract.txt", log.ToString());

        // Re-run selected failures, as the report's button does, once the key is right.
        AppHelper.Settings.DataLake.SharedKey = StorageFixture.Key;
        // RunFailures points at progress.Run, so the rerun goes through the same ProgressView and
        // its Finish.
        report.RunFailures = progress.Run;
        // Only the first transaction is marked, so the rerun holds just that one.
        report.ChangeRetry(transactions[0]);
        var rerun = await Run(progress, () => report.ReRunFailuresButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)));
        // The rerun reuses the same Transaction object rather than a new one.
        Assert.Same(transactions[0], Assert.Single(rerun));
        Succeeded(rerun, 1);
        Assert.Equal(1, Rows(await Blob("lists", $"{Cronus}/file-attachment.csv")));
        Assert.Equal("Signed contract C10000\n", await Blob("lists", $"{Cronus}/Attachments/FA0001"));
    });

    [Fact]
    public Task GP_lists_of_two_companies_upload_date_partitions_and_register_their_split() => HeadlessApp.Run(async () =>
    {
        // Two companies times two lists gives four transactions.
        await Setup(InstallType.GP_Entities, "DYNAMICS", Lake(), ["TWO", "THREE"], ["gl-account-transaction", "gl-bank-deposit"]);
        Succeeded(await Run(new ProgressView()), 4);

        // Each row also lands in its year's, month's and day's file.
        const string parts = "TWO/gl-account-transaction/TRXDATE/";
        // Names lose the prefix and ".csv": rows dated 2023-12-29, 2024-03-01 and 2024-04-15 give
        // year, year/month and year/month/day files, with no leading zeros.
        Assert.Equal(["2023", "2023/12", "2023/12/29", "2024", "2024/3", "2024/3/1", "2024/4", "2024/4/15"], (await Blobs("lists", parts)).Select(blob => blob[parts.Length..^4]));
        // The full list has 4 rows; 2024.csv holds the 3 rows from 2024.
        Assert.Equal((4, 3), (Rows(await Blob("lists", "TWO/gl-account-transaction.csv")), Rows(await Blob("lists", parts + "2024.csv"))));
        // THREE's single deposit lands in its day file.
        Assert.Equal(1, Rows(await Blob("lists", "THREE/gl-bank-deposit/DEPDATE/2023/3/15.csv")));

        // The platform shows both lists, each with its date field as the split.
        var entities = await new SellarioHelper(AppHelper.Settings.Sellario).GetEntities(AzureConnector, log);
        Assert.Equal(["gl-account-transaction.csv", "gl-bank-deposit.csv"], entities.Select(e => e.ApiName));
        foreach (var (entity, split) in entities.Zip(["TRXDATE", "DEPDATE"]))
        {
            // Split is read as a nullable bool, so a field without it counts as not split.
            Assert.Equal([split], (await PlatformFields(entity.EntityId)).Where(field => (bool?)field!["Split"] == true).Select(field => (string?)field!["Name"]));
        }
    });

    [Fact]
    public Task Azure_run_after_zip_was_ticked_for_S3_registers_the_plain_csv_it_uploads() => HeadlessApp.Run(async () =>
    {
        // The run starts from S3 settings with Zip ticked.
        var s3 = new DataLakeSettings { ConnectorId = S3Connector, ConnectorSetupId = new("8e6533e4-7bfc-4614-a135-5c3d186e9e07"), Zip = true, Region = "us-east-1", Bucket = StorageFixture.Bucket, IsValid = true };
        await Setup(InstallType.NAV_Entities, "NAVDEMO", s3, [Cronus], ["customer"]);
        // The data lake page, filled from those settings, connects the Azure data lake instead.
        AppHelper.DataLakeConnectors = await new SellarioHelper(AppHelper.Settings.Sellario).GetDataLakeConnectors(log);
        var page = new DataLakeCredentialsView();
        page.AddDataLakes();
        page.Connectors.SelectedIndex = AppHelper.DataLakeConnectors!.FindIndex(connector => connector.ConnectorId == AzureConnector);
        (page.StorageAccount.Text, page.SharedKey.Text, page.ListContainer.Text, page.TableContainer.Text) = (StorageFixture.Account, StorageFixture.Key, "lists", "tables");
        var connected = new TaskCompletionSource();
        // Connected is awaited for at most 30 seconds before the test fails.
        page.Connected = connected.SetResult;
        page.Connect.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await connected.Task.WaitAsync(TimeSpan.FromSeconds(30));

        Succeeded(await Run(new ProgressView()), 1);
        var apiName = Assert.Single(await new SellarioHelper(AppHelper.Settings.Sellario).GetEntities(AzureConnector, log)).ApiName;
        // After connecting, Zip is null, so the plain customer.csv is uploaded and registered.
        Assert.Equal((null, "customer.csv"), (AppHelper.Settings.DataLake.Zip, apiName));
        Assert.Equal(3, Rows(await Blob("lists", $"{Cronus}/{apiName}")));
    });

    [Fact]
    public Task Every_offered_NAV_list_exports_for_both_companies() => HeadlessApp.Run(async () =>
    {
        // No lists are preselected; the count pins how many lists the NAV connector offers.
        await Setup(InstallType.NAV_Entities, "NAVDEMO", Lake(), [Cronus, MyCompany], []);
        Assert.Equal(103, AppHelper.Entities.Count);
        AppHelper.SelectedEntities = [.. AppHelper.Entities.Select(entity => entity.Entity)];
        // 103 lists times 2 companies gives 206 transactions.
        Succeeded(await Run(new ProgressView()), 206);
    });
}
