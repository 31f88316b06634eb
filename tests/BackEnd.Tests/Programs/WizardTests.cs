/*
 * Drives the program's MainWindow, pages and helpers on the headless dispatcher. Every page reads
 * and writes static AppHelper state, which is why the class sits in the "Program" collection and
 * why each window test first replaces AppHelper.Settings. The window tests pick an install type
 * through the welcome page and then set AppHelper's companies, databases, tables or views by hand
 * before calling DatabaseConnected. They then check which pages show or which transactions get
 * built. The other tests round-trip saved settings through FileHelper and copy a NAV entity to CSV
 * and split it by a column.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using BackEnd.Tests.SqlServer;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;
using Newtonsoft.Json;
using Sellario.DataLakeExporter;
using Sellario.DataLakeExporter.Connectors;
using Sellario.DataLakeExporter.Helpers;
using Sellario.DataLakeExporter.Views;
using Sylvan.Data.Csv;

namespace BackEnd.Tests.Programs;

/// <summary>
/// The program's own pages and helpers, on the headless platform; they share the process-wide
/// AppHelper state, so they run one at a time.
/// </summary>
[Collection("Program")]
public class WizardTests(SqlServerFixture sql) : IClassFixture<SqlServerFixture>
{
    /// <summary>
    /// Picks the type by its position among the InstallDefinitions keys and calls the Continue
    /// handler directly with new event args; a type missing from the keys gives index -1.
    /// </summary>
    private static void Choose(MainWindow window, InstallType type)
    {
        window.Welcome.Type.SelectedIndex = InstallDefinition.InstallDefinitions.Keys.ToList().IndexOf(type);
        window.Welcome.Continue(window, new());
    }

    [Fact]
    public Task ChoosingAnInstallSetsTheNextPages() => HeadlessApp.Run(() =>
    {
        // A fresh Settings stops a database type or validity left by an earlier test from steering
        // which pages appear.
        AppHelper.Settings = new Settings();
        var window = new MainWindow();
        window.Show();

        // Choosing the NAV entities install sets the database type, shows the credentials page and
        // tags the Next button with the data lake page.
        Choose(window, InstallType.NAV_Entities);
        Assert.Equal("Dynamics NAV", AppHelper.Settings.Database.Type);
        Assert.True(window.SellarioCredentials.IsVisible);
        Assert.Equal("NavDataLake", window.NextButton.Tag);

        // Two companies and a list: the company page first, then the lists.
        AppHelper.Companies = [new CompanyMetadata { Name = "A", Database = "A" }, new CompanyMetadata { Name = "B", Database = "B" }];
        AppHelper.Entities = [new EntityMetadata("customer", "Customer")];
        AppHelper.SelectedEntities = ["customer"];
        // With two companies loaded, DatabaseConnected shows the company page, selects every
        // company, and makes the list page the next step.
        window.DatabaseConnected();
        Assert.True(window.SelectCompany.IsVisible);
        Assert.Equal(["A", "B"], AppHelper.SelectedCompanies);
        Assert.True(window.NavSelectLists.IsVisible && window.NavProgress.IsVisible);
        Assert.Equal("NavSelectLists", window.NextButton.Tag);
        window.Close();
    });

    [Fact]
    public Task AViewsRunAfterATablesRunExportsOnlyItsView() => HeadlessApp.Run(async () =>
    {
        AppHelper.Settings = new Settings();
        var window = new MainWindow();
        window.Show();

        // The tables a "SQL Server - tables" run loaded, then "Run again" and a views run with its view ticked.
        AppHelper.Tables = [new Table { Database = "SALESDB", Entity = new EntityMetadata("Customers", "Customers") }];
        // ReRun starts a new run while AppHelper.Tables still holds the earlier run's Customers
        // table; the export check below shows that table is not picked up.
        window.ReRun();
        Choose(window, InstallType.SQL_Views);
        AppHelper.Databases = ["SALESDB"];
        AppHelper.SelectedDatabases = ["SALESDB"];
        AppHelper.Views = [new Table { Database = "SALESDB", Entity = new EntityMetadata("CustomerOrders", "CustomerOrders") }];
        window.DatabaseConnected();
        // SelectAll is called like a click handler, with the window as sender, so the loaded view
        // is ticked.
        window.SelectView.SelectAll(window, new());

        // Only the ticked view becomes a transaction, even though Customers is still in
        // AppHelper.Tables.
        Assert.Equal(["CustomerOrders"], (await TransactionHelper.CreateTransactions(".csv", false)).Select(t => t.Entity));

        // Unticking the database rebuilds the view boxes unticked, and its view is no longer exported.
        window.SelectDatabase.SelectDatabases.Children.OfType<CheckBox>().Single().IsChecked = false;
        // After unticking, the page's Checked handler is called by hand for SALESDB.
        window.SelectDatabase.Checked("SALESDB");
        // RunJobs runs the dispatcher work that Checked queued, so the view boxes are rebuilt
        // before transactions are created again.
        Dispatcher.UIThread.RunJobs();
        Assert.Empty(await TransactionHelper.CreateTransactions(".csv", false));
        window.Close();
    });

    [Fact]
    public void SavedSettingsLoadBack()
    {
        var settings = new Settings
        {
            Database = new DatabaseSettings { Type = "Dynamics NAV", Server = "127.0.0.1", Port = "14333", Database = "NAVDEMO", Username = "sa", Password = "p;w", Schema = "dbo", IsValid = true },
            Sellario = new SellarioSettings { Api = "http://127.0.0.1:5080/", Token = "t", RefreshToken = "r", TokenExpiresAt = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc), IsValid = true },
            DataLake = new DataLakeSettings { ConnectorId = Guid.NewGuid(), ConnectorSetupId = Guid.NewGuid(), Zip = true, StorageAccount = "acc", ListContainer = "lists", Bucket = "b", IsValid = true },
        };

        // The settings are compared as JSON text because the loaded object is a different
        // instance; the password with a semicolon and the UTC expiry must come back unchanged.
        FileHelper.SaveSettings(settings);
        Assert.Equal(JsonConvert.SerializeObject(settings), JsonConvert.SerializeObject(FileHelper.LoadSettings()));
        // Removes the settings file so later runs start without saved settings.
        File.Delete(FileHelper.SettingsFilename);
    }

    [Fact]
    public Task CsvCopyWritesANavEntityThatSplitHelperSplits() => HeadlessApp.Run(async () =>
    {
        var connector = new NavConnector(new DatabaseSettings
        {
            Server = sql.Server, Port = sql.Port.ToString(), Database = SqlServerFixture.NavDatabase,
            Username = SqlServerFixture.User, Password = SqlServerFixture.Password,
        });
        var company = (await connector.GetCompanies(null)).Single(c => c.Name == "My Company");
        var fields = await connector.GetFields("customer", company.Database, null);
        // An entity transaction for the chosen company with a ".csv" extension; its Folder must
        // exist before the copy writes LocalFilename.
        var transaction = new Transaction(EntityType.Entity, company, new EntityMetadata("customer", "Customer"), null, ".csv");
        FileHelper.CreateDirectoryIfNotExists(transaction.Folder);
        var progress = new ProgressUI(new ProgressView());

        // CopyData returns null when the copy succeeds; TextWriter.Null discards its log output,
        // and RowsCopied is updated through the progress callback.
        Assert.Null(await new CsvCopyHelper(connector).CopyData(transaction, fields, TextWriter.Null, transaction.CreateRowsCopiedProgress(progress), CancellationToken.None));
        Assert.Equal(2, transaction.RowsCopied);

        var cities = new List<string>();
        await using (var csv = CsvDataReader.Create(transaction.LocalFilename))
        {
            while (await csv.ReadAsync()) cities.Add(csv.GetString(csv.GetOrdinal("City")));
        }
        // Cities are read back in file order, matching the source rows' order.
        Assert.Equal(["London", "Dublin"], cities);

        // Splits on the City string column, writing one file per distinct value named after that
        // value.
        var parts = await SplitHelper.SplitFile(transaction.LocalFilename, transaction.BlobFilename, "City", FieldType.String, new SplitProgress(progress, transaction.RowsCopied));
        Assert.Equal(["London.csv", "Dublin.csv"], parts.Select(part => Path.GetFileName(part.LocalFilename)));
        // Each part's blob path is the original blob name without its four-character ".csv"
        // suffix, followed by "/City/".
        Assert.All(parts, part => Assert.StartsWith(transaction.BlobFilename[..^4] + "/City/", part.BlobFilename));
        // The Dublin part keeps a value containing an apostrophe intact, so the text survives both
        // the CSV write and the split.
        Assert.Contains("O'Brien Supplies", File.ReadAllText(parts[1].LocalFilename));
        // Deletes the transaction's whole folder under DataFolder, including the copied file and
        // the split parts.
        Directory.Delete(Path.Combine(FileHelper.DataFolder, transaction.Folder), true);
    });
}
