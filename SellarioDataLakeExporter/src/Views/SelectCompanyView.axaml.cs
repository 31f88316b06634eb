/*
 * Shows one check box per company in AppHelper.Companies and keeps AppHelper.SelectedCompanies in
 * step with them, storing the full Database string of each ticked company. AddCompanies must run
 * first, because it builds the box list that the select-all, select-none and per-box handlers
 * walk. Each selection change ends by invoking ChangeCompaniesSelected.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Sellario.DataLakeExporter.Helpers;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sellario.DataLakeExporter.Views
{
    public partial class SelectCompanyView : UserControl
    {
        /// <summary>
        /// Stays null until AddCompanies runs, which SetIsEnabled checks for.
        /// </summary>
        private List<CheckBox> checkBoxes;

        public SelectCompanyView()
        {
            InitializeComponent();
            Tag = "NavSelectCompany";
        }
        public Action ChangeCompaniesSelected { get; set; }

        public void AddCompanies()
        {
            checkBoxes = new List<CheckBox>();
            SelectCompanies.Children.Clear();

            foreach (var company in AppHelper.Companies)
            {
                var name = company.Database;

                // Without a Name, the label falls back to the segment after the first colon, so
                // "srv:shop" shows as "shop".
                if (name.Contains(":"))
                {
                    name = name.Split(":")[1];
                }

                // Tag and CommandParameter hold the unshortened database string, so Checked can
                // find the box and the selection keeps the full value.
                checkBoxes.Add(new CheckBox
                {
                    Tag = company.Database,
                    Content = company.Name ?? name,
                    IsChecked = true,
                    Command = ReactiveCommand.Create<string>(Checked),
                    HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
                    CommandParameter = company.Database
                });
                
            }

            SelectCompanies.Children.AddRange(checkBoxes);
            // Every box starts ticked, so the selection is reset to all companies.
            AppHelper.SelectedCompanies = checkBoxes.Select(checkbox => checkbox.Tag as string).ToList();
            ChangeCompaniesSelected?.Invoke();
        }

        public void SelectNone(object sender, RoutedEventArgs args)
        {
            AppHelper.SelectedCompanies = [];
            // Setting IsChecked from code does not run a box's command, so the list is set here by
            // hand.
            foreach (var checkbox in checkBoxes)
            {
                checkbox.IsChecked = false;
            }
            ChangeCompaniesSelected?.Invoke();
        }
        public void SelectAll(object sender, RoutedEventArgs args)
        {
            AppHelper.SelectedCompanies = checkBoxes.Select(checkbox => checkbox.Tag as string).ToList();
            foreach (var checkbox in checkBoxes)
            {
                checkbox.IsChecked = true;
            }
            ChangeCompaniesSelected?.Invoke();
        }

        public void Checked(string database)
        {
            // The command runs after the click has toggled the box, so IsChecked already holds the
            // new state.
            if (checkBoxes.FirstOrDefault(b => b.Tag as string == database).IsChecked.GetValueOrDefault())
            {
                AppHelper.SelectedCompanies.Add(database);
            }
            else
            {
                AppHelper.SelectedCompanies.Remove(database);
            }

            ChangeCompaniesSelected?.Invoke();
        }

        public void SetIsEnabled(bool isEnabled)
        {
            if (checkBoxes != null)
            {
                foreach (var checkbox in checkBoxes)
                {
                    checkbox.IsEnabled = isEnabled;
                }
            }
            SelectAllButton.IsEnabled = isEnabled;
            SelectNoneButton.IsEnabled = isEnabled;
        }

    }
}
