using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Sellario.DataLakeExporter.Helpers;

namespace Sellario.DataLakeExporter.Views;

public partial class DataLakeCredentialsView : UserControl
{
    /// <summary>
    /// Connectors of this setup store to Azure Blob; every other connector stores to Amazon S3.
    /// </summary>
    private static readonly Guid AzureConnectorSetupId = new("7e21115b-13a3-4de5-8d13-3084e332f2f2");

    public Action Connected { get; set; }

    public DataLakeCredentialsView()
    {
        InitializeComponent();
        Tag = "NavDataLake";
    }

    /// <summary>
    /// Lists the platform's data lake connectors and fills the fields from the saved settings.
    /// </summary>
    public void AddDataLakes()
    {
        var settings = AppHelper.Settings.DataLake;
        var connectors = AppHelper.DataLakeConnectors ?? [];
        Connectors.ItemsSource = connectors.Select(connector => connector.Name).ToList();
        Connectors.SelectedIndex = Math.Max(0, connectors.FindIndex(connector => connector.ConnectorId == settings.ConnectorId));

        StorageAccount.Text = settings.StorageAccount;
        SharedKey.Text = settings.SharedKey;
        ListContainer.Text = settings.ListContainer;
        TableContainer.Text = settings.TableContainer;
        Region.Text = settings.Region;
        Bucket.Text = settings.Bucket;
        AccessKey.Text = settings.AccessKey;
        SecretKey.Text = settings.SecretKey;
        Zip.IsChecked = settings.Zip.GetValueOrDefault();
    }

    private ConnectorResponseModel? SelectedConnector =>
        Connectors.SelectedIndex < 0 ? null : AppHelper.DataLakeConnectors?[Connectors.SelectedIndex];

    public void ConnectorChanged(object sender, SelectionChangedEventArgs args)
    {
        var connector = SelectedConnector;
        AzurePanel.IsVisible = connector?.ConnectorSetupId == AzureConnectorSetupId;
        AmazonPanel.IsVisible = connector != null && !AzurePanel.IsVisible;
    }

    public async void SaveDataLakeCredentials(object sender, RoutedEventArgs args)
    {
        Connect.IsEnabled = false;
        Error.Text = null;
        var connector = SelectedConnector;

        try
        {
            if (connector == null)
            {
                Error.Text = "Select a data lake";
                return;
            }

            var settings = new DataLakeSettings
            {
                ConnectorId = connector.ConnectorId,
                ConnectorSetupId = connector.ConnectorSetupId,
                // Only the S3 upload compresses, so an Azure data lake saves no zip choice.
                Zip = connector.ConnectorSetupId == AzureConnectorSetupId ? null : Zip.IsChecked,
                StorageAccount = StorageAccount.Text,
                SharedKey = SharedKey.Text,
                ListContainer = ListContainer.Text,
                TableContainer = TableContainer.Text,
                Region = Region.Text,
                Bucket = Bucket.Text,
                AccessKey = AccessKey.Text,
                SecretKey = SecretKey.Text,
            };
            IBlobHelper blob = connector.ConnectorSetupId == AzureConnectorSetupId
                ? new AzureBlobHelper(settings)
                : new AmazonBlobHelper(settings);

            Status.Content = "Connecting...";
            var (isValid, message) = await blob.Validate(AppHelper.Logger);
            Status.Content = null;

            if (!isValid)
            {
                Error.Text = message;
                return;
            }

            settings.IsValid = true;
            AppHelper.Settings.DataLake = settings;
            FileHelper.SaveSettings(AppHelper.Settings);
            Connected?.Invoke();
        }
        catch (Exception e)
        {
            Status.Content = null;
            Error.Text = e.Message;
            AppHelper.Logger.WriteLine(e.Message + "\n" + e.StackTrace);
        }
        finally
        {
            Connect.IsEnabled = true;
        }
    }

    public void SetIsEnabled(bool isEnabled)
    {
        Connectors.IsEnabled = isEnabled;
        AzurePanel.IsEnabled = isEnabled;
        AmazonPanel.IsEnabled = isEnabled;
        Zip.IsEnabled = isEnabled;
        Connect.IsEnabled = isEnabled;
    }
}
