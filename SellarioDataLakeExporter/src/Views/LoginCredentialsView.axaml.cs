/*
 * Runs an interactive login from a user control. Login disables the button, shows progress, awaits
 * SellarioLogin.LoginAsync and passes the resulting settings to the LoggedIn callback. While a
 * login runs, Cancel signals the token source held in loginCancellation, and the finally block
 * then restores the controls and clears that field. ShowError and HideError let callers drive the
 * same error label.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Sellario.DataLakeExporter.Helpers;

namespace Sellario.DataLakeExporter.Views;

public partial class LoginCredentialsView : UserControl
{
    /// <summary>
    /// Set only while Login is running, so Cancel does nothing when no login is in progress.
    /// </summary>
    private CancellationTokenSource? loginCancellation;

    public LoginCredentialsView()
    {
        InitializeComponent();
    }

    public Func<SellarioSettings, Task>? LoggedIn { get; set; }

    public void Cancel(object sender, RoutedEventArgs args)
    {
        loginCancellation?.Cancel();
    }

    public async void Login(object sender, RoutedEventArgs args)
    {
        using var cancel = new CancellationTokenSource();
        loginCancellation = cancel;

        try
        {
            LoginButton.IsEnabled = false;
            CancelButton.IsVisible = true;
            LoggingInLabel.IsVisible = true;
            Error.IsVisible = false;

            // A cancellation counts as a silent user cancel only if this token was signalled; any
            // other OperationCanceledException is shown as an error.
            var tokens = await SellarioLogin.LoginAsync(cancel.Token);

            if (LoggedIn is not null)
            {
                await LoggedIn(tokens.ToSettings());
            }
        }
        catch (OperationCanceledException) when (cancel.IsCancellationRequested)
        {
            // user cancelled - fine
        }
        catch (Exception e)
        {
            Error.Text = "There was an error logging in\n" + e.Message;
            Error.IsVisible = true;
        }
        finally
        {
            LoginButton.IsEnabled = true;
            CancelButton.IsVisible = false;
            LoggingInLabel.IsVisible = false;
            // Cleared so a later Cancel click does not reach this source after the using scope
            // disposes it.
            loginCancellation = null;
        }
    }

    public void ShowError(string message)
    {
        Error.Text = message;
        Error.IsVisible = true;
    }

    public void HideError()
    {
        Error.IsVisible = false;
    }
}
