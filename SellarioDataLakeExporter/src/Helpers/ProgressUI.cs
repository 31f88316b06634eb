/*
 * Shows export progress on a ProgressView, and every label change goes onto the Avalonia UI thread
 * through Dispatcher.UIThread.InvokeAsync. The methods match the stages of a transaction: a
 * summary and a current-entity line, then Start, Update and Finish calls for metadata, database
 * copy, file split and upload, and a final FinishAll. The three Update methods share one 500 ms
 * Throttle, so a call to any of them holds back the others until the window passes. Values held
 * back are dropped, while the Finish methods skip the throttle and write the final figures.
 * SplitProgress turns row counts into the percentages passed to UpdateSplitPercent.
 */
using Sellario.DataLakeExporter.Views;
using Avalonia.Controls;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Sellario.DataLakeExporter.Helpers
{
    public class ProgressUI
    {
        private ProgressView view;
        private Throttle throttle;

        public ProgressUI(ProgressView progressView)
        {
            this.view = progressView;
            this.throttle = new Throttle(TimeSpan.FromMilliseconds(500));
        }

        /// <summary>
        /// The counts are taken on the calling thread before dispatch, with one pass over the list
        /// per status. Failed and NoFields both count as failed, and NoData is shown as "Zero
        /// rows".
        /// </summary>
        public async Task UpdateSummary(List<Transaction> transactions)
        {
            var totalTransactionCount = transactions.Count;
            var pendingTransactionCount = transactions.Where(transaction => transaction.Status == TransactionStatus.Pending).Count();
            var failedTransactionCount = transactions.Where(transaction => transaction.Status == TransactionStatus.Failed || transaction.Status == TransactionStatus.NoFields).Count();
            var skippedTransactionCount = transactions.Where(transaction => transaction.Status == TransactionStatus.NoData).Count();
            var successfulTransactionCount = transactions.Where(transaction => transaction.Status == TransactionStatus.Succeeded).Count();
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                this.view.TotalTransactions.Content = "Running " + totalTransactionCount + " total transactions";
                this.view.PendingTransactions.Content = "Pending " + pendingTransactionCount;
                this.view.CompletedTransactions.Content = "Completed " + successfulTransactionCount;
                // These two labels are written only when their count is above zero, so a zero
                // count leaves whatever text the label already held.
                if (failedTransactionCount > 0)
                {
                    this.view.FailedTransactions.Content = "Failed " + failedTransactionCount;
                }
                if (skippedTransactionCount > 0)
                {
                    this.view.SkippedTransactions.Content = "Zero rows " + skippedTransactionCount;
                }
            });
        }

        /// <summary>
        /// Clears every per-step label so text from the previous transaction does not stay on
        /// screen. Entity transactions are labelled with the company name and all other types with
        /// the database name.
        /// </summary>
        public async Task StartTransaction(Transaction transaction)
        {
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                this.view.GettingMetadata.Content = null;
                this.view.RowsCopied.Content = null;
                this.view.BytesUploaded.Content = null;
                this.view.FinishingUp.Content = null;
                this.view.SplitPercent.Content = null;



                if (transaction.Type == EntityType.Entity)
                {
                    var entityName = transaction.EntityMetadata.Name;
                    this.view.CurrentEntity.Content = transaction.Company.Name + " - " + entityName;
                }
                else
                {
                    this.view.CurrentEntity.Content = transaction.Database + " - " + transaction.EntityMetadata.Name;
                }
            }
            );
        }

        /// <summary>
        /// Runs UpdateSummary first so the Completed, Failed and Zero rows counts show their final
        /// values. It then replaces the running total, hides the cancel button and blanks the
        /// per-step labels.
        /// </summary>
        public async Task FinishAll(List<Transaction> transactions)
        {
            await UpdateSummary(transactions);
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                this.view.CancelButton.IsVisible = false;
                this.view.TotalTransactions.Content = "All transactions completed!";
                this.view.PendingTransactions.Content = null;
                this.view.GettingMetadata.Content = null;
                this.view.RowsCopied.Content = null;
                this.view.BytesUploaded.Content = null;
                this.view.FinishingUp.Content = null;
                this.view.CurrentEntity.Content = null;
            });
        }

        /// <summary>
        /// Shares the GettingMetadata label, so an attachment message and a metadata message
        /// overwrite each other.
        /// </summary>
        public void CopyAttachment(string filename)
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                this.view.GettingMetadata.Content = "Copying attachment " + filename;
            });
        }

        internal void CompleteTransaction(Transaction transaction)
        {
        }

        /// <summary>
        /// None of the void methods awaits InvokeAsync, so each returns before its label has
        /// changed.
        /// </summary>
        public void StartMetadata()
        {
            Dispatcher.UIThread.InvokeAsync(() => { this.view.GettingMetadata.Content = "Getting metadata..."; });
        }


        public void FinishMetadata()
        {
            Dispatcher.UIThread.InvokeAsync(() => { this.view.GettingMetadata.Content = "✔ Getting metadata"; });
        }

        public void StartCopy()
        {
            Dispatcher.UIThread.InvokeAsync(() => { this.view.RowsCopied.Content = "Copying from database..."; });

        }
        /// <summary>
        /// If the shared throttle drops this call, the count is not shown until a later update gets
        /// through or FinishCopy writes the final figure.
        /// </summary>
        public void UpdateRowsCopied(long value)
        {
            throttle.Run(() =>
            {
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    this.view.RowsCopied.Content = value.ToString() + " rows copied";
                });
            });
        }


        public void StartSplit()
        {
            Dispatcher.UIThread.InvokeAsync(() => { this.view.SplitPercent.Content = "Splitting file..."; });
        }
        public void FinishSplit(int partitions)
        {
            Dispatcher.UIThread.InvokeAsync(() => { this.view.SplitPercent.Content = "✔ " + $"File split into {partitions} partitions"; });
        }
        public void UpdateSplitPercent(long value)
        {
            throttle.Run(() =>
            {
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    this.view.SplitPercent.Content = "Splitting file " + value.ToString() + "%";
                });
            });
        }
        /// <summary>
        /// Not throttled, so the final row count always reaches the label, on success and on
        /// failure.
        /// </summary>
        public void FinishCopy(bool success, long value)
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                if (success)
                {
                    this.view.RowsCopied.Content = "✔ " + value.ToString() + " rows copied from database";
                }
                else
                {
                    this.view.RowsCopied.Content = "❌ " + value.ToString() + " database copy failed ";
                }


            });

        }



        internal void StartUpload()
        {
            Dispatcher.UIThread.InvokeAsync(() => { this.view.BytesUploaded.Content = "Uploading..."; });
        }

        /// <summary>
        /// Uses binary units and decimal division. For example, 500 gives "500B" and 1536 gives
        /// 1536/1024 = 1.5, shown as "1.50KB" with a two-digit culture. The "F" format takes its
        /// decimal places and separator from the current culture.
        /// </summary>
        private string FormatBytes(long value)
        {
            var v = (decimal)value;
            if (v < 1024)
            {
                return v.ToString() + "B";
            }
            else if (v >= 1024 && v < 1024 * 1024) // < 1MB
            {
                return ((v / 1024)).ToString("F") + "KB";
            }
            else if (v >= 1024 * 1024 && v < 1024 * 1024 * 1024) // < 1GB
            {
                return ((v / (1024 * 1024))).ToString("F") + "MB";
            }
            else
            {
                // GB is the largest unit, so 5 TiB is shown as "5120.00GB".
                return ((v / (1024 * 1024 * 1024))).ToString("F") + "GB";
            }
        }

        public void UpdateBytesUploaded(long value)
        {
            throttle.Run(() =>
            {
                Dispatcher.UIThread.InvokeAsync(() =>
                {

                    this.view.BytesUploaded.Content = FormatBytes(value) + " uploaded";
                });
            });

        }
        public void FinishUpload(long value)
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {

                this.view.BytesUploaded.Content = "✔ " + FormatBytes(value) + " bytes uploaded";
            });

        }
    }

    /// <summary>
    /// Adds up the rows written so far and reports them as a percent of the total given to the
    /// constructor. Every AddRows call goes through the shared throttle of the ProgressUI.
    /// </summary>
    internal class SplitProgress
    {
        private long _total;
        private long _current;
        private ProgressUI _view;

        public SplitProgress(ProgressUI view, long total)
        {
            _total = total;
            _current = 0;
            _view = view;
        }
        public void AddRows(int count)
        {
            _current += count;
            // The cast truncates, so 250 of 1000 gives 25 and 999 of 1000 gives 99.9, shown as 99.
            var percent = (long)(((double)_current / (double)_total) * 100);
            _view.UpdateSplitPercent(percent);
        }
    }

}
