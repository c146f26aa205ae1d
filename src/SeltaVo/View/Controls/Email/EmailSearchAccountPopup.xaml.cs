/*
 * Full-window popup for choosing accounts from a search, with VMAccountSearch as its data context.
 * Checking, unchecking or clicking an item changes selection and asks the view model to recount
 * the selected items. Cancel clears the selection through the view model before raising
 * SearchCompleted, while AddSelected raises it directly. Ctrl+A is detected by tracking the
 * Control key across KeyDown and KeyUp. The owner calls CleanUp to detach the collection handler
 * and clean up the view model.
 */
using System;
using System.Collections.Specialized;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using SeltaVo.Navigation;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Email;
using Windows.UI.Core;

namespace SeltaVo.View.Controls.Email;

public sealed partial class EmailSearchAccountPopup
{
    private readonly VMAccountSearch _vm;
    private ScrollIndicators _scrollIndicators;
    /// <summary>
    /// Set on Control KeyDown and cleared on Control KeyUp.
    /// </summary>
    private bool _isCtrlDown = false;

    public EmailSearchAccountPopup(VMAccountSearch vm)
    {
        this.InitializeComponent();
        // Sized to the window once, at construction.
        Width = SeltaVo.App.Window.Bounds.Width;
        Height = SeltaVo.App.Window.Bounds.Height;
        _vm = vm;
        // This subscription stays attached until CleanUp removes it.
        _vm.FilteredItems.CollectionChanged += FilteredItems_CollectionChanged;
        this.DataContext = _vm;
    }
    public void CleanUp()
    {
        _vm.FilteredItems.CollectionChanged -= FilteredItems_CollectionChanged;
        _vm.Cleanup();
    }
    private void FilteredItems_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs? e)
    {
        _scrollIndicators?.UpdateScrollIndicators();
    }
    
    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        // Cancel clears the selection first, so listeners of SearchCompleted see the cancelled
        // state.
        _vm.CancelSelection();
        OnSearchCompleted();
    }

    private void AddSelected_Click(object sender, RoutedEventArgs e)
    {
        OnSearchCompleted();
    }

    public event EventHandler<EventArgs> SearchCompleted;
    private void OnSearchCompleted()
    {
        SearchCompleted?.Invoke(this, EventArgs.Empty);
    }

    private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
    {
        _vm.UpdateSelectedCount();
    }

    private void ToggleButton_OnUnchecked(object sender, RoutedEventArgs e)
    {
        _vm.UpdateSelectedCount();
    }

    private void itemListView_ItemClick(object sender, ItemClickEventArgs e)
    {
        VMAccountSearchItem? item = e.ClickedItem as VMAccountSearchItem;
        if (item != null)
        {
            // Clicking an item flips its selection, then the count is refreshed.
            item.Selected = !item.Selected;
            _vm.UpdateSelectedCount();
        }
    }

    private void AcctSearchResult_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == Windows.System.VirtualKey.Control)
        {
            _isCtrlDown = true;
        }
        if (e.Key == Windows.System.VirtualKey.A && _isCtrlDown)
        {
            // Marking the key handled stops it from routing further once the view model takes over
            // Ctrl+A.
            e.Handled = true; 
            _vm.HandleCtrlAForListView();
        }
    }
    private void AcctSearchResult_KeyUp(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == Windows.System.VirtualKey.Control)
        {
            _isCtrlDown = false;
        }
    }
}
