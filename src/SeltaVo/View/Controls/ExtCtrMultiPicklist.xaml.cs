/*
 * Lets the user pick several picklist entries for an ExtField in a list box and pushes the choice
 * back to the field. On load it selects the entries matching the field's current value, copies
 * that selection into the field's DataSetting, switches to the view-all list and reselects from
 * the copy before listening for changes. Each button and selection change first refreshes that
 * saved copy; the view buttons then swap the shown items and reapply it, while Enter and selection
 * changes call SetValue on the field.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Tortenex.CrmDesktop.Common.Models.Visuals;

#nullable disable
namespace SeltaVo.View.Controls;

public sealed partial class ExtCtrMultiPicklist : UserControl
{
    public ExtField ProxyExtField { get; set; }

    public ExtCtrMultiPicklist() => this.InitializeComponent();

    public ExtCtrMultiPicklist(ExtField extControl)
    {
        this.ProxyExtField = extControl;
        this.InitializeComponent();
    }

    private void rootControl_Loaded(object sender, RoutedEventArgs e)
    {
        this.RestoreSelectedItems();
        this.SaveSelectedItemsCopy();
        this.ProxyExtField.DataSetting.SetViewAllMode(true, this.ProxyExtField.MultiPicklistItems);
        this.SetSelectedItems();
        // Subscribing only after the initial selection keeps those programmatic changes from
        // calling SetValue during load; Unloaded removes the handler again.
        this.myListBox.SelectionChanged += new SelectionChangedEventHandler(this.myListBox_SelectionChanged);
    }

    private void rootControl_Unloaded(object sender, RoutedEventArgs e)
    {
        this.myListBox.SelectionChanged -= new SelectionChangedEventHandler(this.myListBox_SelectionChanged);
    }

    private ObservableCollection<TortenexPicklistEntry> GetSelectedItems()
    {
        ObservableCollection<TortenexPicklistEntry> selectedItems = new ObservableCollection<TortenexPicklistEntry>();
        IList<object> selectedItemList = this.myListBox.SelectedItems;
        if (selectedItemList != null && selectedItemList.Count > 0)
        {
            // Walking the master list rather than SelectedItems returns entries in picklist order,
            // not click order; with nothing selected the result is an empty collection.
            foreach (TortenexPicklistEntry multiPicklistItem in this.ProxyExtField.MultiPicklistItems)
            {
                if (selectedItemList.Contains(multiPicklistItem))
                    selectedItems.Add(multiPicklistItem);
            }
        }
        return selectedItems;
    }

    private void SaveSelectedItemsCopy()
    {
        this.ProxyExtField.DataSetting.MultiPicklistSelectedItems = this.GetSelectedItems();
    }

    private void RestoreSelectedItems()
    {
        this.myListBox.SelectedItems.Clear();
        // A missing or empty value or item list leaves the list box with no selection, since it
        // was cleared just above.
        if (!(this.ProxyExtField.SelectedValue is ObservableCollection<TortenexPicklistEntry> selectedValue) || selectedValue.Count <= 0 || this.ProxyExtField.MultiPicklistItems == null || this.ProxyExtField.MultiPicklistItems.Count <= 0)
            return;
        foreach (TortenexPicklistEntry multiPicklistItem in this.ProxyExtField.MultiPicklistItems)
        {
            foreach (TortenexPicklistEntry tortenexPicklistEntry in selectedValue)
            {
                // Entries are matched by Value and the master-list instance is added, so the list
                // box selects its own item; stored values A and C against items A, B, C select A
                // and C. The break adds each master item at most once.
                if (tortenexPicklistEntry.Value.Equals(multiPicklistItem.Value))
                {
                    this.myListBox.SelectedItems.Add(multiPicklistItem);
                    break;
                }
            }
        }
    }

    private void SetSelectedItems()
    {
        this.myListBox.SelectedItems.Clear();
        foreach (TortenexPicklistEntry picklistSelectedItem in this.ProxyExtField.DataSetting.MultiPicklistSelectedItems)
            this.myListBox.SelectedItems.Add(picklistSelectedItem);
    }

    private void btnEnter_Click(object sender, RoutedEventArgs e)
    {
        this.SaveSelectedItemsCopy();
        // Passes true as the first flag where a plain selection change passes false; the remaining
        // arguments match.
        this.ProxyExtField.SetValue(null, true, true, true);
    }

    private void btnViewAll_Click(object sender, RoutedEventArgs e)
    {
        this.SaveSelectedItemsCopy();
        this.ProxyExtField.DataSetting.SetViewAllMode(true, this.ProxyExtField.MultiPicklistItems);
        this.SetSelectedItems();
    }

    private void btnViewSelected_Click(object sender, RoutedEventArgs e)
    {
        this.SaveSelectedItemsCopy();
        // Narrows the list to the entries selected right now, read after the copy is saved.
        this.ProxyExtField.DataSetting.SetViewAllMode(false, this.GetSelectedItems());
        this.SetSelectedItems();
    }

    private void myListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The count and the saved copy are updated before SetValue runs.
        this.ProxyExtField.DataSetting.SelectedCount = this.myListBox.SelectedItems.Count;
        this.SaveSelectedItemsCopy();
        this.ProxyExtField.SetValue(null, false, true, true);
    }
}
