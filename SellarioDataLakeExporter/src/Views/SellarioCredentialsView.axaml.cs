/*
 * Completes a Sellario login in an Avalonia view and lets the user switch accounts. When the
 * embedded login view reports settings, OnLoggedIn fetches data lake connectors, stores the
 * settings and helper in AppHelper, fills the account picker, raises LoggedIn and saves settings.
 * Picking another account trades the current access token for that account's tokens and runs the
 * same login path. The settingAccounts flag stops code-driven picker changes from starting a
 * switch, and switchCancellation exists only while a switch runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using JetBrains.Annotations;
using Sellario.DataLakeExporter.Helpers;

namespace Sellario.DataLakeExporter.Views;

public partial class SellarioCredentialsView : UserControl
{
    /// <summary>
    /// Account the current tokens belong to. It stays null until LoadAccounts runs, and when it is
    /// null FindIndex returns -1, so nothing is selected.
    /// </summary>
    private Guid? currentAccountId = null;
    /// <summary>
    /// Sorted by name, so item i in the picker is entry i here and SelectedIndex indexes straight
    /// into this list.
    /// </summary>
    private List<SellarioHelper.SellarioAccount> accounts = [];
    private bool settingAccounts = false;
    private CancellationTokenSource? switchCancellation = null;
    
    [CanBeNull]
    public Action LoggedIn { get; set; }

    public SellarioCredentialsView()
    {
        InitializeComponent();
        Tag = "NavSellarioLogin";
        LoginView.LoggedIn = OnLoggedIn;
    }
    
    private async Task OnLoggedIn(SellarioSettings settings)
    {
        var sellario = new SellarioHelper(settings);
        var response = await sellario.GetDataLakeConnectors(AppHelper.Logger);
        
        // Returning here leaves AppHelper untouched, so the previous login stays in effect.
        if (response == null)
        {
            LoginView.ShowError("Error fetching connectors");
            return;
        }

        settings.IsValid = true;
        AppHelper.Settings.Sellario = settings;
        AppHelper.DataLakeConnectors = response;
        AppHelper.Sellario = sellario;

        await LoadAccounts(sellario);
        
        LoggedIn?.Invoke();
        
        FileHelper.SaveSettings(AppHelper.Settings);
    }

    private async Task LoadAccounts(SellarioHelper sellario)
    {
        var loaded = await sellario.GetAccounts(AppHelper.Logger);
        currentAccountId = await sellario.GetCurrentAccountId(AppHelper.Logger);

        // A null account list becomes an empty one, which hides the account panel below.
        accounts =
            loaded?.OrderBy(account => account.Name, StringComparer.CurrentCultureIgnoreCase).ToList() ?? [];

        // Writing ItemsSource and SelectedIndex raises SelectionChanged, and without this flag
        // AccountChanged would treat that as a user-requested switch.
        settingAccounts = true;
        Accounts.ItemsSource = accounts.Select(account => account.Name).ToList();
        Accounts.SelectedIndex = accounts.FindIndex(account => account.AccountId == currentAccountId);
        settingAccounts = false;

        AccountPanel.IsVisible = accounts.Count > 0;
    }

    public async void AccountChanged(object sender, SelectionChangedEventArgs args)
    {
        if (settingAccounts || Accounts.SelectedIndex < 0)
        {
            return;
        }

        var target = accounts[Accounts.SelectedIndex];

        if (target.AccountId == currentAccountId)
        {
            return;
        }

        switchCancellation = new CancellationTokenSource();

        Accounts.IsEnabled = false;
        LoginView.IsEnabled = false;
        SwitchingPanel.IsVisible = true;
        LoginView.HideError();

        try
        {
            var sellario = AppHelper.Sellario;
            // AppHelper.Sellario was set by an earlier OnLoggedIn, because the picker only has
            // entries after one.
            var accessToken = await sellario!.GetAccessToken();
            var tokens = await SellarioLogin.SwitchAccountAsync(accessToken, target.AccountId, switchCancellation.Token);

            // On success LoadAccounts updates currentAccountId to the target, so the finally block
            // keeps the new selection.
            await OnLoggedIn(tokens.ToSettings());
        }
        catch (OperationCanceledException) when (switchCancellation.IsCancellationRequested)
        {
            // user cancelled the switch; the picker resets in the finally block
        }
        catch (Exception e)
        {
            LoginView.ShowError("There was an error switching accounts\n" + e.Message);
        }
        finally
        {
            // After a cancel or an error, currentAccountId still holds the old account, so the
            // picker moves back to it. For example, choosing index 2 while on index 0 resets the
            // picker to 0.
            if (currentAccountId != target.AccountId)
            {
                settingAccounts = true;
                Accounts.SelectedIndex = accounts.FindIndex(account => account.AccountId == currentAccountId);
                settingAccounts = false;
            }

            Accounts.IsEnabled = true;
            LoginView.IsEnabled = true;
            SwitchingPanel.IsVisible = false;
            switchCancellation.Dispose();
            switchCancellation = null;
        }
    }

    public void CancelSwitch(object sender, RoutedEventArgs args)
    {
        // Does nothing when no switch is running, because the source is null then.
        switchCancellation?.Cancel();
    }
}
