/*
 * Empty view model that inherits the ReactiveUI base for the credentials screen.
 */
using Avalonia.Controls;
using Sellario.DataLakeExporter.Helpers;
using ReactiveUI;

namespace Sellario.DataLakeExporter.ViewModels
{
    public class SellarioCredentialsViewModel : ViewModelBase { }
}
