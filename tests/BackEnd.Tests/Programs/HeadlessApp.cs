using Avalonia;
using Avalonia.Headless;
using ReactiveUI.Avalonia;
using Sellario.DataLakeExporter;

namespace BackEnd.Tests.Programs;

/// <summary>
/// The program's App on Avalonia's headless platform, one session for the test run; UI work runs
/// on its dispatcher through <see cref="Run"/>.
/// </summary>
public static class HeadlessApp
{
    private static readonly Lazy<HeadlessUnitTestSession> session = new(() => HeadlessUnitTestSession.StartNew(typeof(HeadlessApp)));

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
        .UseReactiveUI(_ => { })
        .UseHeadless(new AvaloniaHeadlessPlatformOptions());

    public static Task Run(Func<Task> work) => session.Value.Dispatch(async () => { await work(); return true; }, CancellationToken.None);

    public static Task Run(Action work) => session.Value.Dispatch(work, CancellationToken.None);
}
