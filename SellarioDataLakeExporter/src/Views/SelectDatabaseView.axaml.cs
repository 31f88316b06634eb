using Avalonia.Controls;
using Avalonia.Interactivity;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sellario.DataLakeExporter.Views
{
    public partial class SelectDatabaseView : UserControl
    {
        private List<CheckBox> checkBoxes;

        public SelectDatabaseView()
        {
            InitializeComponent();
            Tag = "NavSelectDatabase";
        }
        public Action ChangeDatabasesSelected { get; set; }

        /// <summary>
        /// One box per database, ticked where the database is already selected.
        /// </summary>
        public void AddDatabases()
        {
            checkBoxes = AppHelper.Databases.Select(database => new CheckBox
            {
                Tag = database,
                Content = database,
                IsChecked = AppHelper.SelectedDatabases.Contains(database),
                Command = ReactiveCommand.Create<string>(Checked),
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
                CommandParameter = database
            }).ToList();

            SelectDatabases.Children.Clear();
            SelectDatabases.Children.AddRange(checkBoxes);
            ChangeDatabasesSelected?.Invoke();
        }

        public void SelectNone(object sender, RoutedEventArgs args)
        {
            AppHelper.SelectedDatabases = [];
            checkBoxes?.ForEach(checkbox => checkbox.IsChecked = false);
            ChangeDatabasesSelected?.Invoke();
        }

        public void SelectAll(object sender, RoutedEventArgs args)
        {
            AppHelper.SelectedDatabases = AppHelper.Databases.ToList();
            checkBoxes?.ForEach(checkbox => checkbox.IsChecked = true);
            ChangeDatabasesSelected?.Invoke();
        }

        public void Checked(string database)
        {
            // The click has already toggled the box when the command runs.
            if (checkBoxes.First(b => b.Tag as string == database).IsChecked.GetValueOrDefault())
            {
                AppHelper.SelectedDatabases.Add(database);
            }
            else
            {
                AppHelper.SelectedDatabases.Remove(database);
            }

            ChangeDatabasesSelected?.Invoke();
        }

        public void SetIsEnabled(bool isEnabled)
        {
            checkBoxes?.ForEach(checkbox => checkbox.IsEnabled = isEnabled);
            SelectAllButton.IsEnabled = isEnabled;
            SelectNoneButton.IsEnabled = isEnabled;
        }
    }
}
