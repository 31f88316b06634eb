/*
 * Hosts the progress screen for an export run and also drives the run itself. Run builds the
 * storage and Sellario helpers from AppHelper settings, gets the transaction list, copies
 * attachment files when needed and then copies the entities. It hands a ProgressUI wrapper around
 * this view to the copy helper so progress can reach the labels. A CancellationTokenSource created
 * for each run is shared with CancelAll, which blanks the labels and signals the token. The owner
 * learns that a run ended through the Finish callback and IsRunning.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using lanleRa.Microservice.Shared.Response;
using Material.Icons;
using Sellario.DataLakeExporter.Connectors;
using Sellario.DataLakeExporter.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sellario.DataLakeExporter.Views
{
    public partial class ProgressView : UserControl
    {
        /// <summary>
        /// Replaced on each Run and null until the first run starts, which is why CancelAll cancels
        /// it with a null-conditional call.
        /// </summary>
        public CancellationTokenSource cancelAllTokenSource;
        public bool IsRunning { get; set; }
        public Action Finish { get; set; }
        public ProgressView()
        {
            InitializeComponent();

            this.Tag = "NavProgress";
            this.IsRunning = false;

        }

        /// <summary>
        /// The labels change before the token is signalled, so the screen shows Cancelled at once;
        /// the copy work learns of it only through the token passed to CopyEntities.
        /// </summary>
        private async void CancelAll(object sender, RoutedEventArgs args)
        {
            CancelButton.IsVisible = false;
            TotalTransactions.Content = "Cancelled";
            PendingTransactions.Content = null;
            CompletedTransactions.Content = null;
            FailedTransactions.Content = null;
            SkippedTransactions.Content = null;
            CurrentEntity.Content = null;
            GettingMetadata.Content = null;
            RowsCopied.Content = null;
            BytesUploaded.Content = null;
            FinishingUp.Content = null;

            cancelAllTokenSource?.Cancel();
        }

        public void Reset()
        {
            CancelButton.IsVisible = false;
            TotalTransactions.Content = null;
            PendingTransactions.Content = null;
            CompletedTransactions.Content = null;
            FailedTransactions.Content = null;
            SkippedTransactions.Content = null;
            CurrentEntity.Content = null;
            GettingMetadata.Content = null;
            RowsCopied.Content = null;
            BytesUploaded.Content = null;
            FinishingUp.Content = null;
        }


        /// <summary>
        /// A non-null retryTransactions list is used as it stands instead of building a fresh one,
        /// so a retry processes exactly those transactions.
        /// </summary>
        public async void Run(List<Transaction> retryTransactions = null)
        {
            try
            {
                this.IsRunning = true;
                CancelButton.IsVisible = true;

                this.cancelAllTokenSource = new CancellationTokenSource();
                var cancellationToken = this.cancelAllTokenSource.Token;

                var connector = AppHelper.Connector;
                var logger = AppHelper.Logger;
                IBlobHelper blob;
                // Only this connector setup id selects the Azure blob helper; any other value
                // falls through to the Amazon helper.
                if (AppHelper.Settings.DataLake.ConnectorSetupId == new Guid("7e21115b-13a3-4de5-8d13-3084e332f2f2"))
                    blob = new AzureBlobHelper(AppHelper.Settings.DataLake);
                else
                    blob = new AmazonBlobHelper(AppHelper.Settings.DataLake);

                var sellario = new SellarioHelper(AppHelper.Settings.Sellario);
                // Value throws when ConnectorId is unset, and the outer catch then shows that
                // exception in TotalTransactions.
                var connectorId = AppHelper.Settings.DataLake.ConnectorId.Value;
                var copyEntityProgress = new ProgressUI(this);
                var transactions = new List<Transaction>();

                if(retryTransactions != null)
                {
                    transactions = retryTransactions;
                }
                else
                {
                    transactions = await TransactionHelper.CreateTransactions(".csv", AppHelper.Settings.DataLake.Zip.GetValueOrDefault());
                }

                if (connector is GPConnector gpConn)
                {
                    await gpConn.DumpVersion(logger);
                }

                var copyEntityHelper = new CopyEntityHelper(connector, blob, sellario, copyEntityProgress, logger);
                var selectedCompanies = AppHelper.Companies.Where(company => AppHelper.SelectedCompanies.Contains(company.Database)).ToList();

                try
                {
                    // Files are copied before entities only when some transaction targets one of
                    // these four attachment entities; a failure here is logged with an ATTACHMENTS
                    // prefix and does not stop the entity copy.
                    if (transactions.Any(t => t.Entity == "cmp-attachment" || t.Entity == "entity-Attachment" || t.Entity == "incoming-document-attachment" || t.Entity == "file-attachment"))
                    {
                        // StartNew with a lambda that returns a Task yields Task<Task>, so the
                        // double await waits for the copy itself to finish, not just for it to
                        // start on a long-running thread.
                        await await Task.Factory.StartNew(() => copyEntityHelper.CopyFiles(selectedCompanies, copyEntityProgress), TaskCreationOptions.LongRunning);
                    }
                }
                catch(Exception ex)
                {
                    AppHelper.Logger.WriteLine("ATTACHMENTS: " + ex.Message);
                }

                await await Task.Factory.StartNew(() => copyEntityHelper.CopyEntities(transactions, connectorId, AppHelper.Bugsnag, cancellationToken), TaskCreationOptions.LongRunning);

                // Stored only after the entity copy completes, so other code can reach this run's
                // list.
                AppHelper.Transactions = transactions;

                this.IsRunning = false;
                Finish?.Invoke();

            }
            catch (Exception ex)
            {
                // On any failure the owner is still notified, and the full exception text replaces
                // the total transactions label.
                this.Finish?.Invoke();
                this.TotalTransactions.Content = ex.ToString();
            }
            finally
            {
                // Covers the error path; the success path already cleared the flag before calling
                // Finish.
                this.IsRunning = false;
            }
        }
    }
}
