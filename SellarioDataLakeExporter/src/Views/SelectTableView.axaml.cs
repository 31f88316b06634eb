/*
 * Lists every entry of AppHelper.Tables in a checkbox grid, all pre-checked and sorted by name,
 * and on save writes the checked entries back to AppHelper.SelectedTables before raising
 * TablesSelected. AddTables must run before the save handler, which reads the rows from the grid's
 * ItemsSource.
 */
using Avalonia.Controls;
using Avalonia.Data;
using System.Collections.ObjectModel;
using System.Linq;
using System;
using Sellario.DataLakeExporter.Helpers;
using Avalonia.Interactivity;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using Material.Icons;
using lanleRa.Microservice.Shared;
using System.Data;

namespace Sellario.DataLakeExporter.Views;

public partial class SelectTableView : UserControl
{
    public ObservableCollection<SelectTableModel> Tables { get; set; }
    public Action TablesSelected { get; set; }

    public SelectTableView()
    {
        Tag = "NavSelectTables";
        InitializeComponent();
        SelectTables.VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Visible;

        SelectTables.Columns.Add(
                new DataGridCheckBoxColumn
                {
                    Header = "",
                    Binding = new Binding("IsSelected"),
                    CanUserSort = true
                });

        SelectTables.Columns.Add(
            new DataGridTextColumn
            {
                Header = "Name",
                Binding = new Binding("Name"),
                IsReadOnly = true,
                CanUserSort = true
            });

        // Without this the grid would also generate a column per SelectTableModel property beside
        // the two defined above.
        SelectTables.AutoGenerateColumns = false;
        SelectTables.SelectionMode = DataGridSelectionMode.Single;
    }

    public void AddTables()
    {
        var listedTables = AppHelper.Tables.Select(entity => new SelectTableModel()
        {
            Name = entity.Entity.Name,
            Entity = entity.Entity.Entity,
            Database = entity.Database,
            IsSelected = true
        }).OrderBy(entity => entity.Name).ToList();

        // A fresh collection on each call discards any earlier checkbox changes.
        SelectTables.ItemsSource = new ObservableCollection<SelectTableModel>(listedTables);
    }

    private async void SaveSelectedTables(object sender, RoutedEventArgs args) 
    {
        // Requires AddTables to have set ItemsSource first; a null source makes Where throw.
        var selectedTables = ((IEnumerable<SelectTableModel>)SelectTables.ItemsSource).Where(entity => entity.IsSelected).ToList();
        
        // Replaced, not cleared, so an empty selection yields an empty list.
        AppHelper.SelectedTables = new List<Table>();
        foreach (var selectedEntity in selectedTables) 
        {
            // Matches on both name and database because one table name can occur in several
            // databases; First throws if AppHelper.Tables no longer holds the entry.
            var  tablePair = AppHelper.Tables.First(e => e.Entity.Name == selectedEntity.Name && e.Database == selectedEntity.Database);
            AppHelper.SelectedTables.Add(tablePair);
        }

        // Raised even when nothing was checked.
        TablesSelected?.Invoke();
    }

    public void SetIsEnabled(bool isEnabled)
    {
    }
}

public class SelectTableModel
{
    public bool IsSelected { get; set; }
    public string Database { get; set; }
    public string Name { get; set; }
    public string Entity { get; set; }

    /// <summary>
    /// Returns only the name, so a row's text form omits the database.
    /// </summary>
    public override string ToString()
    {
       return Name;
    }
}
