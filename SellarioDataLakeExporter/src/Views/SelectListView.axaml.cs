using Avalonia.Controls;
using Avalonia.Interactivity;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sellario.DataLakeExporter.Views
{
    public partial class SelectListView : UserControl
    {
        private List<CheckBox> checkBoxes;

        public SelectListView()
        {
            InitializeComponent();
            Tag = "NavSelectLists";
        }
        public Action ChangeEntitiesSelected { get; set; }

        /// <summary>
        /// One box per list, ticked where the list is already selected; the key is the entity id.
        /// </summary>
        public void AddEntities()
        {
            checkBoxes = AppHelper.Entities.Select(entity => new CheckBox
            {
                Tag = entity.Entity,
                Content = entity.Name ?? entity.Entity,
                IsChecked = AppHelper.SelectedEntities.Contains(entity.Entity),
                Command = ReactiveCommand.Create<string>(Checked),
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
                CommandParameter = entity.Entity
            }).ToList();

            SelectLists.Children.Clear();
            SelectLists.Children.AddRange(checkBoxes);
            ChangeEntitiesSelected?.Invoke();
        }

        public void SelectNone(object sender, RoutedEventArgs args)
        {
            AppHelper.SelectedEntities = [];
            checkBoxes?.ForEach(checkbox => checkbox.IsChecked = false);
            ChangeEntitiesSelected?.Invoke();
        }

        public void SelectAll(object sender, RoutedEventArgs args)
        {
            AppHelper.SelectedEntities = AppHelper.Entities.Select(entity => entity.Entity).ToList();
            checkBoxes?.ForEach(checkbox => checkbox.IsChecked = true);
            ChangeEntitiesSelected?.Invoke();
        }

        public void Checked(string entity)
        {
            // The click has already toggled the box when the command runs.
            if (checkBoxes.First(b => b.Tag as string == entity).IsChecked.GetValueOrDefault())
            {
                AppHelper.SelectedEntities.Add(entity);
            }
            else
            {
                AppHelper.SelectedEntities.Remove(entity);
            }

            ChangeEntitiesSelected?.Invoke();
        }

        public void SetIsEnabled(bool isEnabled)
        {
            checkBoxes?.ForEach(checkbox => checkbox.IsEnabled = isEnabled);
            SelectAllButton.IsEnabled = isEnabled;
            SelectNoneButton.IsEnabled = isEnabled;
        }
    }
}
