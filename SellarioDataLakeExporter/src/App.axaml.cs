using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Sellario.DataLakeExporter.Views;

namespace Sellario.DataLakeExporter;

public partial class App : Application
{
    public const string LogFolder = "logs";

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        AppHelper.Settings = FileHelper.LoadSettings();
        Directory.CreateDirectory(LogFolder);
        AppHelper.Logger = TextWriter.Synchronized(new StreamWriter(Path.Combine(LogFolder, $"{DateTime.Now:yyyy-MM-dd}.log"), true) { AutoFlush = true });

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new MainWindow();
        }

        base.OnFrameworkInitializationCompleted();
    }
}
