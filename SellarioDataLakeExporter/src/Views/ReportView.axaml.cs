/*
 * Builds the report grid shown after a run, with one row per transaction showing its company,
 * entity, record count, formatted size, status text, icon and colour. Each row has a command that
 * toggles its transaction in SelectedTransactions, and the re-run-failures button is enabled only
 * while that list is non-empty. Create must run before ChangeRetry, because Create makes the
 * selection list, and each call to Create clears it. The buttons hand control back to the host
 * through the RunAgain and RunFailures delegates, and ViewLogs opens the log folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using Avalonia.Controls;
using Avalonia.Interactivity;

using ReactiveUI;

using Sellario.DataLakeExporter.Helpers;

using Material.Icons;

namespace Sellario.DataLakeExporter.Views;

public partial class ReportView : UserControl
{
    public List<Transaction> SelectedTransactions { get; set; }
    public Action RunAgain { get; set; }
    public Action<List<Transaction>> RunFailures { get; set; }

    public bool Show { get; set; }

    public ReportView()
    {
        InitializeComponent();
        Tag = "NavReport";
    }

    public void Create(List<Transaction> transactions)
    {
        Show = true;
        // The button is visible only if at least one transaction has the Failed status, and a null
        // list hides it.
        ReRunFailuresButton.IsVisible = transactions != null ? transactions.Where(transaction => transaction.Status == TransactionStatus.Failed).Any() : false;
        // The button starts disabled with an empty selection, so choices from an earlier report
        // don't carry over.
        ReRunFailuresButton.IsEnabled = false;
        SelectedTransactions = new List<Transaction>();
        EntityGrid.ItemsSource = transactions.Select(transaction =>
        {
            string entityName = transaction.EntityMetadata.Name;
            return new TransactionReportRow
            {
                Transaction = transaction,
                Company = transaction.Company?.Name ?? transaction.Database,
                Name = entityName,
                Records = transaction.RowsCopied,
                Bytes = transaction.RowsCopied == 0 ? "0B" : FormatBytes(transaction.BytesUploaded),
                NumBytes = transaction.RowsCopied == 0 ? 0 : transaction.BytesUploaded,
                Status = GetDescription(transaction.Status),
                Icon = GetIcon(transaction.Status),
                IconColor = GetIconColor(transaction.Status),
                Error = transaction.Error,
                CanRetry = transaction.Status != TransactionStatus.Succeeded,
                ChangeRetry = ReactiveCommand.Create<Transaction>(ChangeRetry)
            };
        }).ToList();
    }

    private async void ViewLogs(object sender, RoutedEventArgs args)
    {
        var psi = new ProcessStartInfo
        {
            FileName = Path.GetFullPath(App.LogFolder),
            UseShellExecute = true,
        };
        Process.Start(psi);
    }

    private async void ReRun(object sender, RoutedEventArgs args)
    {
        RunAgain.Invoke();
    }

    public void ChangeRetry(Transaction transaction)
    {
        // Each call flips membership, so picking the same transaction twice leaves it unselected.
        if (SelectedTransactions.Contains(transaction))
        {
            SelectedTransactions.Remove(transaction);
        } else
        {
            SelectedTransactions.Add(transaction);
        }
        ReRunFailuresButton.IsEnabled = SelectedTransactions.Count > 0;
    }

    private async void ReRunFailures(object sender, RoutedEventArgs args)
    {
        // The live selection list is passed on, not a copy.
        RunFailures.Invoke(SelectedTransactions);
    }

    private string GetDescription(TransactionStatus status)
    {
        return status switch
        {
            TransactionStatus.Pending => "Cancelled",
            TransactionStatus.Succeeded => "Success",
            TransactionStatus.NoFields => "Metadata failed",
            TransactionStatus.NoData => "Skipped",
            TransactionStatus.Failed => "Failed",
            _ => status.ToString()
        };
    }

    private string GetIcon(TransactionStatus status)
    {
        return status switch
        {
            TransactionStatus.Pending => nameof(MaterialIconKind.Alert),
            TransactionStatus.Succeeded => nameof(MaterialIconKind.CheckBold),
            TransactionStatus.NoFields => nameof(MaterialIconKind.Alert),
            TransactionStatus.NoData => nameof(MaterialIconKind.Alert),
            TransactionStatus.Failed => nameof(MaterialIconKind.AlertOctagram)
        };
    }

    private string GetIconColor(TransactionStatus status)
    {
        return status switch
        {
            TransactionStatus.Pending => "Orange",
            TransactionStatus.Succeeded => "Green",
            TransactionStatus.NoFields => "Red",
            TransactionStatus.NoData => "Orange",
            TransactionStatus.Failed => "Red"
        };
    }

    private string FormatBytes(long value)
    {
        // Binary units are used, and F gives two decimals: 500 gives "500B", 1536 gives "1.50KB",
        // and 1048576 gives "1.00MB".
        var bytes = (decimal)value;
        if (bytes < 1024)
        {
            return $"{bytes}B";
        }
        else if (bytes >= 1024 && bytes < 1048576)
        {
            return $"{bytes / 1024:F}KB";
        }
        else if (bytes >= 1048576 && bytes < 1073741824)
        {
            return $"{bytes / 1048576:F}MB";
        }
        else
        {
            return $"{bytes / 1073741824:F}GB";
        }
    }
}
