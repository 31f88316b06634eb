/*
 * Shared base that gives every view model ReactiveObject property change notification.
 */
using Sellario.DataLakeExporter.Helpers;
using ReactiveUI;

namespace Sellario.DataLakeExporter.ViewModels
{
    public class ViewModelBase : ReactiveObject { }
}
