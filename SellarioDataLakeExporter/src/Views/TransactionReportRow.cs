/*
 * Holds the values shown for one transaction in a report as plain settable properties with no
 * logic, plus an optional reactive command that takes a Transaction.
 */
using Sellario.DataLakeExporter.Helpers;
using ReactiveUI;
using System.Reactive;

namespace Sellario.DataLakeExporter.Views;

public class TransactionReportRow
{
    public Transaction? Transaction { get; set; }
    public string? Company { get; set; }
    public string? Name { get; set; }
    public long Records { get; set; }
    /// <summary>
    /// Bytes is text while NumBytes is numeric; nothing here keeps the two consistent.
    /// </summary>
    public string? Bytes { get; set; }
    public long NumBytes { get; set; }
    public string? Status { get; set; }
    public string? Icon { get; set; }
    public string? IconColor { get; set; }
    public string? Error { get; set; }
    public bool CanRetry { get; set; }
    
    /// <summary>
    /// Null until assigned, so callers must check it before executing.
    /// </summary>
    public ReactiveCommand<Transaction, ReactiveUI.Primitives.RxVoid>? ChangeRetry { get; set; }
}
