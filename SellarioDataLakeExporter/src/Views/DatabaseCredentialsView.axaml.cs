/*
 * Collects database connection details, checks them through a connector chosen by connection type,
 * and on success saves the settings and loads the companies, databases, lists, tables and views
 * that later screens read from AppHelper. The constructor fills the inputs from saved settings,
 * and SetType adjusts the version picker for the current install definition. Connecting runs on a
 * worker task and pushes every status and error update back through the UI dispatcher. Connected
 * is raised only after validation and all loading have finished.
 */
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Sellario.DataLakeExporter.Connectors;
using Sellario.DataLakeExporter.Helpers;

namespace Sellario.DataLakeExporter.Views;

/// <inheritdoc />
public partial class DatabaseCredentialsView : UserControl
{
    /// <summary>
    /// Event called when the database is connected
    /// </summary>
    public System.Action Connected { get; set; }

    /// <inheritdoc />
    public DatabaseCredentialsView()
    {
        this.InitializeComponent();
        this.Tag = "NavDatabase";
        
        var dbSettings = AppHelper.Settings.Database;
        this.Server.Text = dbSettings.Server;
        this.Port.Text = dbSettings.Port;
        this.Database.Text = dbSettings.Database;
        this.Username.Text = dbSettings.Username;
        this.Password.Text = dbSettings.Password;
        // A saved schema of null falls back to "dbo", but an empty string is kept as it is.
        this.Schema.Text = dbSettings.Schema ?? "dbo";
    }

    /// <summary>
    /// Sets the control visiblity and instructio text for the type of Dynamics system
    /// </summary>
    public void SetType()
    {
        this.Instructions.Text = AppHelper.InstallDefinition.DatabaseInstructionText;
        // The picker and its label are shown only when the install definition supplies a versions
        // map.
        this.VersionSelect.IsVisible = AppHelper.InstallDefinition.Versions != null;
        this.VersionSelectLabel.IsVisible = AppHelper.InstallDefinition.Versions != null;

        // The picker lists only the map's keys, and SaveDatabaseCredentials later turns the chosen
        // key back into its value.
        this.VersionSelect.ItemsSource = AppHelper.InstallDefinition.Versions
            ?.Select(version => version.Key);
        // Clearing the selection means no version is chosen until the user picks one, so the saved
        // Version stays null.
        this.VersionSelect.SelectedIndex = -1;
    }

    /// <summary>
    /// Save database credentials
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public async void SaveDatabaseCredentials(object sender, RoutedEventArgs args)
    {
        // The button stays disabled until a path below turns it back on, which blocks a second
        // connect while one is running.
        this.Connect.IsEnabled = false;
        this.Error.Text = null;

        try
        {
            // The connection type comes from the stored settings, not from any input on this view.
            var type = AppHelper.Settings.Database.Type;
            var settings = new DatabaseSettings()
            {
                Type = type,
                Server = this.Server.Text,
                Port = this.Port.Text,
                Database = this.Database.Text,
                Username = this.Username.Text,
                Password = this.Password.Text,
                Schema = this.Schema.Text,
                Version = this.VersionSelect.SelectedIndex == -1 ? null :
                    this.VersionSelect.SelectedItem is string ? 
                        AppHelper.InstallDefinition.Versions[this.VersionSelect.SelectedItem as string] : null
            };
            
            // The work runs off the UI thread, so each control change inside it is sent through
            // Dispatcher.UIThread. An exception thrown here comes back through this await and is
            // handled by the catch below.
            var valid = await Task.Run(async () =>
            {
                await Dispatcher.UIThread.InvokeAsync(() => this.Status.Content = "Connecting...");
                
                IConnector connector;
                if (settings.Type == "Dynamics GP")
                {
                    connector = new GPConnector(settings);
                }
                else if (settings.Type == "Dynamics SL")
                {
                    connector = new SLConnector(settings);
                }
                else if (settings.Type == "Dynamics NAV"|| settings.Type == "Dynamics NAV Tables")
                {
                    // Both NAV type strings lead here, and the install definition's Connector
                    // value, not settings.Type, decides between the two NAV connectors.
                    connector = AppHelper.InstallDefinition.Connector != "Dynamics NAV Tables" ? 
                        new NavConnector(settings) : new NavTablesConnector(settings);
                }
                else if (settings.Type == "SQL Server")
                {
                    connector = new SqlServerConnector(settings);
                }
                else
                {
                    // An unknown type resets the UI and returns false, so Connected is not raised.
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        this.Connect.IsEnabled = true;
                        this.Status.Content = null;
                        this.Error.Text = "Connection type invalid";
                    });

                    return false;
                }

                var (isValid, message) = await connector.Validate();

                // A failed check logs the connector's message, shows it, and returns without
                // saving anything.
                if (!isValid)
                {
                    AppHelper.Logger.WriteLine(message);
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        this.Connect.IsEnabled = true;
                        this.Status.Content = null;
                        this.Error.Text = message;
                    });

                    return false;
                }
                
                await Dispatcher.UIThread.InvokeAsync(() => this.Status.Content = "Loading...");
                // The settings are saved as valid before any lists are loaded. If a load below
                // throws, the saved settings still count as connected.
                AppHelper.Settings.Database = settings;
                AppHelper.Connector = connector;
                AppHelper.Settings.Database.IsValid = true;
                FileHelper.SaveSettings(AppHelper.Settings);
                
                if (AppHelper.InstallDefinition.CompanyType == CompanyType.Company)
                {
                    var companies = await connector.GetCompanies(AppHelper.Bugsnag);
                    AppHelper.Companies = companies;
                    // Every loaded company starts out selected.
                    AppHelper.SelectedCompanies = companies.Select(company => company.Database).ToList();
                }

                if (AppHelper.InstallDefinition.CompanyType == CompanyType.Database)
                {
                    var companies = await connector.GetCompanies(AppHelper.Bugsnag);
                    var databaseNames = companies.Select(company =>
                        {
                            string database = company.Database;
                            
                            // A name with a colon keeps only the part before the first colon, so
                            // "DB1:North" and "DB1:South" both become "DB1".
                            database = database.Contains(":") ? database.Split(":")[0] : database;

                            return database;
                        })
                        .ToList();
                    databaseNames.Add(connector.SystemDatabase);
                    // The system database is added, then Distinct drops repeats, so each database
                    // appears once and all of them start out selected.
                    var databases = databaseNames.Distinct().ToList();
                    
                    AppHelper.Databases = databases;
                    AppHelper.SelectedDatabases = databases.Select(t => t).ToList();
                }

                if (AppHelper.InstallDefinition.EntityType.HasFlag(EntityType.Entity))
                {
                    await Dispatcher.UIThread.InvokeAsync(() => this.Status.Content = "Loading lists...");
                    // Entities are sorted by Name, and all of them start out selected.
                    var entities = (await connector.GetEntities(AppHelper.Bugsnag))
                        .OrderBy(entity => entity.Name).ToList();
                    
                    AppHelper.Entities = entities;
                    AppHelper.SelectedEntities = entities.Select(entity => entity.Entity).ToList();
                }
                
                if(AppHelper.InstallDefinition.EntityType.HasFlag(EntityType.Table))
                {
                    AppHelper.Tables = new();
                    await Dispatcher.UIThread.InvokeAsync(() => this.Status.Content = "Loading tables...");

                    // Tables are read from AppHelper.Databases, which the Database company branch
                    // above fills, and the loop covers every database, not only the selected ones.
                    foreach (var database in AppHelper.Databases)
                    {
                        var tables = (await connector.GetTables(database, AppHelper.Bugsnag))
                            .OrderBy(entity => entity.Name).ToList();

                        foreach (var entity in tables)
                        {
                            AppHelper.Tables.Add(new()
                            {
                                Database = database,
                                Entity = entity
                            });
                        }
                    }

                    // Only tables whose database is currently selected start out selected.
                    AppHelper.SelectedTables = AppHelper.Tables
                        .Where(table => AppHelper.SelectedDatabases.Contains(table.Database)).ToList();
                }
                
                if(AppHelper.InstallDefinition.EntityType.HasFlag(EntityType.View))
                {
                    AppHelper.Views = new();
                    await Dispatcher.UIThread.InvokeAsync(() => this.Status.Content = "Loading views...");

                    // With this connector, views are fetched in one call with an empty database
                    // name, and each view is grouped under its own Company.
                    if (AppHelper.InstallDefinition.Connector == "Dynamics NAV")
                    {
                        var views = (await connector.GetViews("", AppHelper.Bugsnag))
                            .OrderBy(entity => entity.Name).ToList();

                        foreach (var entity in views)
                        {
                            AppHelper.Views.Add(new()
                            {
                                Database = entity.Company,
                                Entity = entity
                            });
                        }
                    }
                    else
                    {
                        // Other connectors fetch views once for each selected database.
                        foreach (var database in AppHelper.SelectedDatabases)
                        {
                            var views = (await connector.GetViews(database, AppHelper.Bugsnag))
                                .OrderBy(entity => entity.Name).ToList();

                            foreach (var entity in views)
                            {
                                AppHelper.Views.Add(new()
                                {
                                    Database = database,
                                    Entity = entity
                                });
                                
                            }
                        }
                    }
                    
                    // No views start out selected, unlike entities and tables.
                    AppHelper.SelectedViews = new();
                }
                
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    this.Connect.IsEnabled = true;
                    this.Status.Content = null;
                });

                return true;
            });
            
            // After the await, execution is back on the calling UI context, so handlers of
            // Connected can touch controls.
            if (valid) Connected?.Invoke();
        }
        catch (System.Exception e)
        {
            // This runs on the UI thread after the await, so controls are set directly here. The
            // full stack trace goes only to the log.
            this.Status.Content = "";
            this.Error.Text = e.Message;
            AppHelper.Logger.WriteLine(e.Message + "\n" + e.StackTrace);
            this.Connect.IsEnabled = true;
        }
    }

    /// <summary>
    /// Turns the server, port, database, user name and password inputs and the Connect button on or
    /// off together. The schema and version controls keep their current state.
    /// </summary>
    public void SetIsEnabled(bool isEnabled)
    {
        this.Server.IsEnabled = isEnabled;
        this.Port.IsEnabled = isEnabled;
        this.Database.IsEnabled = isEnabled;
        this.Username.IsEnabled = isEnabled;
        this.Password.IsEnabled = isEnabled;
        this.Connect.IsEnabled = isEnabled;
    }
}
