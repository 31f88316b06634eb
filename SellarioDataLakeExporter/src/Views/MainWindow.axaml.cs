/*
 * Runs a step-by-step export wizard by showing one child view at a time beside a column of
 * navigation buttons. Each child view reports back through a callback assigned in the constructor;
 * the callback adds checkmarks, reveals later navigation buttons and may move to the next step.
 * Navigate is the single place that changes the step: it finds the view whose Tag equals a string,
 * bolds the button whose Name equals the same string, and sets the Previous and Next buttons
 * through SetPrevNext. Selections and settings live in AppHelper, which Reset clears before a new
 * pass. Reaching "NavProgress" starts the export, and Finish shows the report.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;
using System.Linq;
using Sellario.DataLakeExporter.Helpers;

namespace Sellario.DataLakeExporter.Views;

public partial class MainWindow : Window
{
	public string? Version { get; set; }
	/// <summary>
	/// Welcome must stay first, because the constructor navigates to Views[0] and hides every view
	/// after it.
	/// </summary>
	public List<UserControl> Views = new List<UserControl>();
	/// <summary>
	/// Buttons are matched by Name, not by position, so this order does not have to follow Views.
	/// </summary>
	public List<Button> Navigation = new List<Button>();

	public MainWindow()
	{
		InitializeComponent();

		VersionLabel.Content = $"Version {AppVersion.Version}";
		// Same colour Navigate gives every button that is not selected.
		NavPanel.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.FromRgb(89, 140, 203));
		Welcome.Startup = Startup;
		SellarioCredentials.LoggedIn = LoggedIn;
		DataLakeCredentials.Connected = DataLakeConnected;
		DatabaseCredentials.Connected = DatabaseConnected;
		SelectCompany.ChangeCompaniesSelected = CompaniesSelected;
        SelectDatabase.ChangeDatabasesSelected = DatabasesSelected;
		SelectList.ChangeEntitiesSelected = EntitiesSelected;
		SelectTable.TablesSelected = TablesSelected;
		SelectView.ChangeViewsSelected = ViewsSelected;
		Progress.Finish = Finish;
		Report.RunAgain = ReRun;
		Report.RunFailures = ReRunFailures;

		Views.Add(Welcome);
		Views.Add(SellarioCredentials);
		Views.Add(DatabaseCredentials);
		Views.Add(DataLakeCredentials);
		Views.Add(SelectCompany);
        Views.Add(SelectDatabase);
		Views.Add(SelectList);
		Views.Add(SelectTable);
		Views.Add(SelectView);
		Views.Add(Progress);
		Views.Add(Report);

		Navigation.Add(NavWelcome);
		Navigation.Add(NavSellarioLogin);
		Navigation.Add(NavDataLake);
		Navigation.Add(NavDatabase);
		Navigation.Add(NavSelectCompany);
        Navigation.Add(NavSelectDatabase);
		Navigation.Add(NavSelectLists);
		Navigation.Add(NavSelectTables);
		Navigation.Add(NavSelectViews);
		Navigation.Add(NavProgress);
		Navigation.Add(NavReport);

		NavWelcome.IsVisible = true;
		NavSellarioLogin.IsVisible = false;
		NavDataLake.IsVisible = false;
		NavDatabase.IsVisible = false;
		NavSelectLists.IsVisible = false;
		NavSelectTables.IsVisible = false;
		NavSelectViews.IsVisible = false;
		NavProgress.IsVisible = false;

		// Shows Welcome and sets the Previous and Next buttons for it.
		Navigate(Views[0].Tag as string);

		// Hides the other views even if Navigate returned early because no Tag matched.
		foreach (UserControl view in Views.Skip(1))
		{
			view.IsVisible = false;
		}
	}

	/// <summary>
	/// Content is read as a string, and the Contains check keeps repeated calls idempotent:
	/// "Database" becomes "Database ✓" once, and a second call changes nothing.
	/// </summary>
	private void AddCheckmark(Button nav)
	{
		if (!(nav.Content as string).Contains(" ✓"))
		{
			nav.Content = nav.Content.ToString().TrimStart() + " ✓";
		}
	}

	/// <summary>
	/// Replace strips every " ✓" in the label, not only a trailing one.
	/// </summary>
	private void RemoveCheckmark(Button nav)
	{
		if ((nav.Content as string).Contains(" ✓"))
		{
			nav.Content = (nav.Content as string).Replace(" ✓", "");
		}
	}

	/// <summary>
	/// Reset runs before moving on, so each start from the welcome step begins with empty
	/// selections. NextButton.Tag was set to "NavSellarioLogin" by SetPrevNext for the welcome
	/// view.
	/// </summary>
	public void Startup()
	{
		AddCheckmark(NavWelcome);
		Reset();
		NavSellarioLogin.IsVisible = true;
		DatabaseCredentials.SetType();
		Navigate(NextButton.Tag as string);
	}

	/// <summary>
	/// Enables Next but stays on the login step. The data lake checkmark is cleared, so that step
	/// shows as unconfirmed until DataLakeConnected marks it again.
	/// </summary>
	public void LoggedIn()
	{
		AddCheckmark(NavSellarioLogin);
		RemoveCheckmark(NavDataLake);
		NextButton.IsEnabled = true;
		NavDataLake.IsVisible = true;
		DataLakeCredentials.AddDataLakes();
	}

	public void DataLakeConnected()
	{
		AddCheckmark(NavDataLake);
		NextButton.IsEnabled = true;
		NavDatabase.IsVisible = true;
		// SetPrevNext gave the data lake view the tag "NavDatabase", so this moves to the database
		// step.
		Navigate(NextButton.Tag as string);
	}

	/// <summary>
	/// Picks the first step that still needs input. Example: company type, three selected
	/// companies, View|Entity flags gives "NavSelectCompany". With one company it gives
	/// "NavSelectViews", since views are checked before lists. If EntityType is exactly Table, that
	/// overrides all of these with "NavProgress", and Navigate then starts the run.
	/// </summary>
	public async void DatabaseConnected()
	{
		AddCheckmark(NavDatabase);
		string? nextPage = null;

		if (AppHelper.InstallDefinition.CompanyType == CompanyType.Company)
		{
			SelectCompany.AddCompanies();

            // The null-conditional makes a null list count as "not more than one", so the company
            // step is hidden.
            if (AppHelper.SelectedCompanies?.Count > 1)
			{
				NavSelectCompany.IsVisible = true;
				AddCheckmark(NavSelectCompany);
                nextPage = "NavSelectCompany";
			}
			else
			{
				NavSelectCompany.IsVisible = false;
			}
		}

        if (AppHelper.InstallDefinition.CompanyType == CompanyType.Database)
        {
            SelectDatabase.AddDatabases();

            if (AppHelper.Databases.Count > 1)
            {
                AddCheckmark(NavSelectDatabase);
                NavSelectDatabase.IsVisible = true;
                nextPage = "NavSelectDatabase";
            }
            else
            {
                NavSelectDatabase.IsVisible = false;
            }
        }

		if (AppHelper.InstallDefinition.EntityType.HasFlag(EntityType.View))
		{
			SelectView.AddViews();
			AddCheckmark(NavSelectViews);
			NavSelectViews.IsVisible = true;

			if (nextPage == null)
			{
				nextPage = "NavSelectViews";
			}
		}

		if (AppHelper.InstallDefinition.EntityType.HasFlag(EntityType.Entity))
		{
			SelectList.AddEntities();
			AddCheckmark(NavSelectLists);
			NavSelectLists.IsVisible = true;

			if (nextPage == null)
			{
				nextPage = "NavSelectLists";
			}

		}

		// Equality, not HasFlag: only a tables-only definition skips the selection steps.
		if (AppHelper.InstallDefinition.EntityType == EntityType.Table)
		{
			nextPage = "NavProgress";
		}

		NavProgress.IsVisible = true;
		Navigate(nextPage);
	}

	/// <summary>
	/// Locks the setup views so selections cannot change while exporting. Passing null starts a
	/// full run, unlike ReRunFailures, which passes a list.
	/// </summary>
	public void Run()
	{
		Welcome.SetIsEnabled(false);
		DataLakeCredentials.SetIsEnabled(false);
		DatabaseCredentials.SetIsEnabled(false);
        SelectCompany.SetIsEnabled(false);
        SelectDatabase.SetIsEnabled(false);
		SelectList.SetIsEnabled(false);
		SelectTable.SetIsEnabled(false);
		SelectView.SetIsEnabled(false);
		NavProgress.IsVisible = true;
		Progress.Run(null);
	}

	public async void CompaniesSelected()
	{
		// The Progress button also needs at least one selected entity; a null entity list counts
		// as none.
		if (AppHelper.SelectedCompanies.Count() > 0)
		{
			AddCheckmark(NavSelectCompany);
			NavProgress.IsVisible = AppHelper.SelectedEntities?.Count() > 0;
		}
		else
		{
			RemoveCheckmark(NavSelectCompany);
			NavProgress.IsVisible = false;
		}

		// AddViews runs through the UI dispatcher after every company change, including when the
		// selection becomes empty.
		await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
		{
			SelectView.AddViews();
		});
	}

    public async void DatabasesSelected()
    {
		//re-sift the tables and views
		AppHelper.SelectedTables = AppHelper.Tables.Where(table => AppHelper.SelectedDatabases.Contains(table.Database)).ToList();

        if (AppHelper.SelectedDatabases.Count() > 0)
        {
            AddCheckmark(NavSelectDatabase);
			NavProgress.IsVisible = true;
			NextButton.IsVisible = true;
			NextButton.IsEnabled = true;
        }
        else
        {
            RemoveCheckmark(NavSelectDatabase);
            NavProgress.IsVisible = false;
            NextButton.IsVisible = true;
            NextButton.IsEnabled = false;
        }

        await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
        {
            SelectView.AddViews();
        });
    }

    public async void EntitiesSelected()
	{
		// Needs a company or database, plus entities unless the definition lacks the Entity flag.
		// Example: one database, no entities, EntityType View passes.
		if ((AppHelper.SelectedCompanies.Count() > 0 || AppHelper.SelectedDatabases.Count() > 0)
			&& (AppHelper.SelectedEntities.Count() > 0 || !AppHelper.InstallDefinition.EntityType.HasFlag(EntityType.Entity)))
		{
			AddCheckmark(NavSelectLists);
			NextButton.IsEnabled = true;
			NavProgress.IsVisible = true;
        }
        else
        {
			RemoveCheckmark(NavSelectLists);
            NextButton.IsEnabled = false;
            NavProgress.IsVisible = false;
        }
	}

	/// <summary>
	/// Unlike the entity check, table and view selections are accepted without looking at what was
	/// chosen.
	/// </summary>
	public async void TablesSelected()
	{
		AddCheckmark(NavSelectTables);
		NextButton.IsEnabled = true;
		NavProgress.IsVisible = true;
	}

	public async void ViewsSelected()
	{
		AddCheckmark(NavSelectViews);
		NextButton.IsEnabled = true;
		NavProgress.IsVisible = true;
	}

	public async void Finish()
	{
		Report.Create(AppHelper.Transactions);
		AddCheckmark(NavProgress);
		Navigate("NavReport");
		// Report becomes visible in the navigation only after Navigate has already shown the
		// report view.
		NavReport.IsVisible = true;
	}

	public async void Reset()
	{
		// Marking the database settings invalid keeps Next disabled on the database step until it
		// reconnects.
		AppHelper.Settings.Database.IsValid = false;

		NavWelcome.IsVisible = true;
		NavSelectCompany.IsVisible = false;
        NavSelectDatabase.IsVisible = false;
		NavSelectLists.IsVisible = false;
		NavSelectViews.IsVisible = false;
		NavProgress.IsVisible = false;
		NavReport.IsVisible = false;

		// New empty lists rather than null, so later Count calls on these selections see zero.
		AppHelper.SelectedCompanies = new List<string>();
		AppHelper.SelectedEntities = new List<string>();
        AppHelper.SelectedDatabases = new List<string>();
        AppHelper.Tables = new List<Table>();
        AppHelper.SelectedTables = new List<Table>();
		AppHelper.SelectedViews = new List<Table>();

		Welcome.SetIsEnabled(true);
		DataLakeCredentials.SetIsEnabled(true);
		DatabaseCredentials.SetIsEnabled(true);
		SelectList.SetIsEnabled(true);
		SelectTable.SetIsEnabled(true);
		SelectView.SetIsEnabled(true);
		SelectCompany.SetIsEnabled(true);
        SelectDatabase.SetIsEnabled(true);
		Report.IsVisible = false;
		// Clearing Show lets a later navigation to "NavProgress" start a run again.
		Report.Show = false;
		Progress.Reset();
	}
	public async void ReRun()
	{
		Reset();
		Navigate("NavWelcome");
	}

	/// <summary>
	/// Replaces the stored transactions with the given ones and re-runs only those. It shows the
	/// progress view directly, without Navigate, so button highlighting is left unchanged.
	/// </summary>
	public async void ReRunFailures(List<Transaction> transactions)
	{
        AppHelper.Transactions = transactions;
		NavReport.IsVisible = false;
		Report.IsVisible = false;
		Progress.IsVisible = true;
		Progress.Run(transactions);
	}

	private void Navigate(string? tag)
	{
		// An unmatched tag returns before anything changes, so the current step stays on screen.
		UserControl? view = Views.FirstOrDefault(view => view.Tag as string == tag);

		if (view == null)
		{
			return;
		}

		SetPrevNext(view);

		foreach (Button nav in Navigation)
		{
			nav.Foreground = Avalonia.Media.Brushes.White;
			// The darker shade marks the button whose Name equals the tag; the rest get the
			// constructor's colour.
			nav.Background = nav.Name == tag ? new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.FromRgb(68, 108, 157)) : new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.FromRgb(89, 140, 203));
			nav.FontWeight = nav.Name == tag ? Avalonia.Media.FontWeight.Bold : Avalonia.Media.FontWeight.Normal;
		}

		foreach (UserControl v in Views)
		{
			v.IsVisible = (v == view);
		}

		// Starts an export only on the first arrival at the progress step. While a run is active,
		// or once a report exists, revisiting the step just shows it.
		if (tag == "NavProgress" && !Progress.IsRunning && !Report.Show)
		{
			Run();
		}
	}

	/// <summary>
	/// Click handler for the navigation buttons, which pass their own Name as the tag.
	/// </summary>
	public async void Navigate(object sender, RoutedEventArgs args)
    {
		Navigate((sender as Button)?.Name);
    }
	
	private void SetPrevNext(UserControl view)
	{
		Settings settings = AppHelper.Settings;

		// Tags written here are the targets OnNext and OnPrev later pass to Navigate.
		if (view is WelcomeView)
		{
			PrevButton.IsVisible = false;
			PrevButton.Tag = null;
			NextButton.IsVisible = true;
			NextButton.IsEnabled = AppHelper.InstallDefinition != null;
			NextButton.Tag = "NavSellarioLogin";
			NextButton.Content = "Next: Log in to Sellario >";
		}
		else if (view is SellarioCredentialsView)
		{
			PrevButton.IsVisible = false;
			PrevButton.Tag = null;
			NextButton.IsVisible = true;
			NextButton.IsEnabled = settings.Sellario.IsValid;
			NextButton.Tag = "NavDataLake";
			NextButton.Content = "Next: Edit data lake settings >";
		}
		else if (view is DataLakeCredentialsView)
        {
            PrevButton.IsVisible = true;
            PrevButton.Tag = "NavSellarioLogin";
            PrevButton.Content = "< Previous: Sellario login";
            NextButton.IsVisible = true;
            NextButton.IsEnabled = settings.DataLake.IsValid;
            NextButton.Tag = "NavDatabase";
            NextButton.Content = "Next: Edit database settings >";
        }
        else if (view is DatabaseCredentialsView)
        {
            PrevButton.IsVisible = true;
            PrevButton.Tag = "NavDataLake";
            PrevButton.Content = "< Previous: Edit data lake settings";
            NextButton.IsVisible = true;
            // With a company type that is neither Company nor Database, Next keeps whatever tag it
            // had before.
            NextButton.IsEnabled = settings.Database.IsValid;
            //next depends on the type
			if (AppHelper.InstallDefinition.CompanyType == CompanyType.Company)
			{
				NextButton.Tag = "NavSelectCompany";
				NextButton.Content = "Next: Select companies >";
			}
			else if (AppHelper.InstallDefinition.CompanyType == CompanyType.Database)
			{
				NextButton.Tag = "NavSelectDatabase";
				NextButton.Content = "Next: Select databases >";
			}
        }
		else if (view is SelectCompanyView || view is SelectDatabaseView)
        {
            PrevButton.IsVisible = true;
            PrevButton.Tag = "NavDatabase";
            PrevButton.Content = "< Previous: Edit database settings";
            NextButton.IsVisible = true;
            NextButton.IsEnabled = true;
            
            // Next goes to lists before views, and straight to the run when neither flag is set.
            if (AppHelper.InstallDefinition.EntityType.HasFlag(EntityType.Entity))
            {
                NextButton.Tag = "NavSelectLists";
                NextButton.Content = "Next: Select lists >";
            }
            else if (AppHelper.InstallDefinition.EntityType.HasFlag(EntityType.View))
            {
                NextButton.Tag = "NavSelectViews";
                NextButton.Content = "Next: Select views >";
            }
            else
            {
                NextButton.Tag = "NavProgress";
                NextButton.Content = "Next: Run >";
            }
        }
		else if (view is SelectListView || view is SelectViewView)
        {
            if (AppHelper.InstallDefinition.CompanyType == CompanyType.Company)
            {
                PrevButton.Tag = "NavSelectCompany";
                PrevButton.Content = "Previous: Select companies >";

            }
            else if (AppHelper.InstallDefinition.CompanyType == CompanyType.Database)
            {
                PrevButton.Tag = "NavSelectDatabase";
                PrevButton.Content = "Previous: Select databases >";
            }

            PrevButton.IsVisible = true;
            NextButton.IsVisible = true;
            // Example: one selected database and the View flag enables Next even with no entities
            // or tables.
            NextButton.IsEnabled = (AppHelper.SelectedDatabases?.Count > 0 || AppHelper.SelectedCompanies?.Count > 0) && (AppHelper.SelectedEntities?.Count > 0 || AppHelper.Tables.Count > 0 || AppHelper.InstallDefinition.EntityType.HasFlag(EntityType.View));
            NextButton.Tag = "NavProgress";
            NextButton.Content = "Next: Run >";
        }
		else if (view is ProgressView)
		{
			// Both buttons are hidden during a run, so leaving the progress step needs the
			// navigation column.
			PrevButton.IsVisible = false;
			PrevButton.Tag = null;
			NextButton.IsVisible = false;
			NextButton.Tag = null;
		}
    }

	/// <summary>
	/// Follows the tag SetPrevNext stored on Next for the current view.
	/// </summary>
	public void OnNext(object? sender, RoutedEventArgs args)
    {
		var button = sender as Button;
		Navigate(button?.Tag as string);
    }
    
	/// <summary>
	/// Follows the Previous tag; on views where SetPrevNext sets it to null, Navigate finds no
	/// matching view unless a view has a null Tag.
	/// </summary>
	public void OnPrev(object? sender, RoutedEventArgs args)
	{
		var button = sender as Button;
		Navigate(button?.Tag as string);
	}
}
