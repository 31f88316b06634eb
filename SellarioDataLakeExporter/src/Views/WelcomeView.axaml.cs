/*
 * Welcome screen that lets the user pick an install type and then starts the app. The combo box
 * lists InstallDefinitions names in dictionary order. Continue maps the selected index back
 * through Values in that same order, so the two must stay aligned. The chosen definition is stored
 * in AppHelper and the database settings are reset if the connector changes. Startup is raised
 * afterwards.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Sellario.DataLakeExporter.Helpers;
using System;
using System.Linq;

namespace Sellario.DataLakeExporter.Views
{
    public partial class WelcomeView : UserControl
    {
        /// <summary>
        /// Set by the host to move on after Continue; it may be left null.
        /// </summary>
        public Action Startup;
        public WelcomeView()
        {
            InitializeComponent();
            Tag = "NavWelcome";
            Type.ItemsSource = InstallDefinition.InstallDefinitions.Select(definition =>
            {
                var item = new ComboBoxItem();
                item.Content = definition.Value.Name;
                return item;
            }).ToList();
            Type.SelectedIndex = 0;
        }

        public async void Continue(object sender, RoutedEventArgs args)
        {
            var installDefinition = InstallDefinition.InstallDefinitions.Values.ToList()[Type.SelectedIndex];
            AppHelper.InstallDefinition = installDefinition;

            var database = AppHelper.Settings.Database;
            // If the connector changes, the previous database settings are discarded and only Type
            // is kept; if it matches, the existing settings are reused.
            if (installDefinition.Connector != database.Type)
            {
                database = new DatabaseSettings()
                {
                    Type = installDefinition.Connector
                };
            }
            AppHelper.Settings.Database = database;

            Startup?.Invoke();
        }

        /// <summary>
        /// Lets the host lock both the selection and the button, for example while startup work
        /// runs.
        /// </summary>
        public void SetIsEnabled(bool isEnabled)
        {
            ContinueButton.IsEnabled = isEnabled;
            Type.IsEnabled = isEnabled;
        }
    }
}
