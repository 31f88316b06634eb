/*
 * Builds one checkbox for each view whose database is in AppHelper.SelectedDatabases, and keeps
 * AppHelper.SelectedViews in step with which boxes are ticked. AddViews must run first, because
 * SelectNone, SelectAll and Checked all walk the checkBoxes list it creates. Each box carries a
 * "database::::entity" key as both its Tag and its command parameter, and that key is split to
 * find the matching table. Every rebuild or selection change ends by invoking ChangeViewsSelected
 * so the owner can react.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Sellario.DataLakeExporter.Helpers;
using ReactiveUI;

namespace Sellario.DataLakeExporter.Views;

public partial class SelectViewView : UserControl
{
  /// <summary>
  /// Invoked after every rebuild or selection change; it may be left null.
  /// </summary>
  public Action ChangeViewsSelected { get; set; }

  /// <summary>
  /// Null until AddViews runs, which is why SetIsEnabled checks it first.
  /// </summary>
  private List<CheckBox> checkBoxes;

  public SelectViewView()
  {
    Tag = "NavSelectViews";
    InitializeComponent();
  }

  /// <summary>
  /// Create the check boxes of all tables (views) of the selected databases
  /// </summary>
  public void AddViews()
  {
    checkBoxes = new List<CheckBox>();

    // Rebuilding clears the selection, matching the new boxes, which all start unchecked.
    AppHelper.SelectedViews = new List<Table>();

    SelectViews.Children.Clear();

    AppHelper.Views.Where(view => AppHelper.SelectedDatabases.Contains(view.Database)).ToList().ForEach(entity => {
      // The key joins database and entity, so database "Sales" with entity "orders" gives
      // "Sales::::orders".
      checkBoxes.Add(new CheckBox()
      {
        Tag = $"{entity.Database}::::{entity.Entity.Entity}",
        Content=$"{entity.Database} {entity.Entity.Name}",
        IsChecked = false,
        Command = ReactiveCommand.Create<string>(Checked),
        HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
        CommandParameter = $"{entity.Database}::::{entity.Entity.Entity}"
      });
    });

    SelectViews.Children.AddRange(checkBoxes);

    ChangeViewsSelected?.Invoke();
  }

  /// <summary>
  /// Select none of the check boxes
  /// </summary>
  public void SelectNone(object sender, RoutedEventArgs args)
  {
    AppHelper.SelectedViews = new List<Table>();

    foreach(var check in checkBoxes)
    {
      check.IsChecked = false;
    }

    ChangeViewsSelected?.Invoke();
  }

  /// <summary>
  /// Select all of the checkboxes
  /// </summary>
  public void SelectAll(object sender, RoutedEventArgs args)
  {
    AppHelper.SelectedViews = new List<Table>();

    foreach(var check in checkBoxes)
    {
      // Here ids[0] is the database and ids[1] is the entity.
      var ids = (check.Tag as string).Split("::::");

      var database = ids[0];

      var entity = ids[1];

      // The selection is rebuilt from the boxes' keys, so it lists the tables for all shown views.
      var table = AppHelper.Views.FirstOrDefault( table => table.Database == database && table.Entity.Entity == entity);

      AppHelper.SelectedViews.Add(table);
    }

    foreach(var check in checkBoxes)
    {
      check.IsChecked = true;
    }

    ChangeViewsSelected?.Invoke();
  }

  /// <summary>
  /// A CheckBox was checked or unchecked
  /// </summary>
  public void Checked(string tag)
  {
    // The box's current IsChecked decides whether the table is added or removed.
    var check = checkBoxes.FirstOrDefault( b => (b.Tag as string) == tag);

    var ids = tag.Split("::::");

    var database = ids[0];

    var entity = ids[1];

    if(check.IsChecked.GetValueOrDefault())
    {
      var table = AppHelper.Views.FirstOrDefault( table => table.Database == database && table.Entity.Entity == entity);

      if(table != null)
      {
        AppHelper.SelectedViews.Add(table);
      }
    }

    else {
      // Removal searches SelectedViews rather than Views, so an unchecked box whose table isn't
      // selected changes nothing.
      var table = AppHelper.SelectedViews.FirstOrDefault( table => table.Database == database && table.Entity.Entity == entity);

      if(table != null)
      {
        AppHelper.SelectedViews.Remove(table);
      }
    }

    ChangeViewsSelected?.Invoke();
  }

  /// <summary>
  /// Disable all the elements in the form when the extraction is taking place
  /// </summary>
  /// <param name="isEnabled">Whether the elements are enabled</param>
  public void SetIsEnabled(bool isEnabled)
  {
    if(checkBoxes != null)
    {
      foreach(var b in checkBoxes)
      {
        b.IsEnabled = isEnabled;
      }
    }

    // The two buttons are switched even when no boxes exist yet.
    SelectAllButton.IsEnabled = isEnabled;

    SelectNoneButton.IsEnabled = isEnabled;
  }
}
