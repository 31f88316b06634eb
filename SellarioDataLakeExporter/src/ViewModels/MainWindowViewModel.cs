/*
 * Holds no state or commands of its own; it only gets ReactiveObject notification through
 * ViewModelBase.
 */
using Avalonia.Metadata;
using Avalonia.Threading;
using Sellario.DataLakeExporter.Helpers;
using Sellario.DataLakeExporter.Views;
using ReactiveUI;
using System.Reactive;

namespace Sellario.DataLakeExporter.ViewModels
{
    public class MainWindowViewModel : ViewModelBase
    {
        public MainWindowViewModel() { }
    }
}
