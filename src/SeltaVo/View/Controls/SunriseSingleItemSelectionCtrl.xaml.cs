/*
 * Lists the view model's names for a single choice and restores the last selected index when it
 * loads. A choice is committed either right away when the selection changes or, if
 * ShowPrimaryButton is true, when the primary button is tapped. Committing closes the enclosing
 * flyout or popup and then passes the selected item to the view model.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using System.Collections.Generic;
using System.Linq;

using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls;

public sealed partial class SunriseSingleItemSelectionCtrl : UserControl
{
    public static readonly DependencyProperty ShowPrimaryButtonProperty =
        DependencyProperty.Register("ShowPrimaryButton", typeof(bool), typeof(SunriseSingleItemSelectionCtrl),
            new PropertyMetadata(false));

    /// <summary>
    /// A copy of ViewModel.Names taken on the first load and reused on later loads. It is also the
    /// bound for the selection range checks.
    /// </summary>
    private List<string> _allItems;

    public SunriseSingleItemSelectionCtrl()
    {
        InitializeComponent();
    }

    public VMSunriseSingleItemSelectionCtrl ViewModel => DataContext as VMSunriseSingleItemSelectionCtrl;

    public bool ShowPrimaryButton
    {
        get => (bool) GetValue(ShowPrimaryButtonProperty);
        set => SetValue(ShowPrimaryButtonProperty, value);
    }

    private void CtrlListViewLoaded(object sender, RoutedEventArgs e)
    {
        if (_allItems == null)
        {
            _allItems = this.PrepareItems();
            CtrlListView.ItemsSource = _allItems;
        }
        var lastSelectedIndex = ViewModel.LastSelectedIndex;

        // A negative or too-large index leaves the list without a selection. For example, with 5
        // items an index of 5 is ignored.
        if (lastSelectedIndex >= 0 && lastSelectedIndex < _allItems.Count)
        {
            CtrlListView.SelectedIndex = lastSelectedIndex;
            CtrlListView.ScrollIntoView(CtrlListView.SelectedItem);
        }
    }

    private List<string> PrepareItems()
    {
        return ViewModel.Names.ToList();
    }

    private void SelectedItemAction(object sender, TappedRoutedEventArgs e)
    {
        SelectedItemAndCloseParentContainer();
    }

    private void CancelAction(object sender, TappedRoutedEventArgs e)
    {
        CloseParentContainer();
    }

    private void CloseParentContainer()
    {
        var container = this.FindParentContainer();
        if (container is FlyoutBase flyout)
        {
            flyout.Hide();
        }

        if (container is Popup popup)
        {
            popup.IsOpen = false;
        }
    }

    private object FindParentContainer()
    {
        // Inside a flyout, Parent is a FlyoutPresenter whose own parent is the Popup, and that
        // Popup is returned. Otherwise Parent is returned as it is, and CloseParentContainer
        // closes it if it is a FlyoutBase or a Popup.
        if (Parent is FlyoutPresenter flyoutPresenter)
        {
            if (flyoutPresenter.Parent is Popup popupParent)
            {
                return popupParent;
            }
        }

        return Parent;
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // When a primary button is shown, selecting an item only highlights it, and
        // SelectedItemAction commits it on tap.
        if (ShowPrimaryButton)
        {
            return;
        }

        this.SelectedItemAndCloseParentContainer();
    }

    private void SelectedItemAndCloseParentContainer()
    {
        this.CloseParentContainer();
        // The container closes first, and the item is reported only when a view model exists and
        // the index falls inside _allItems.
        if (ViewModel != null && CtrlListView.SelectedIndex >= 0 && CtrlListView.SelectedIndex < _allItems.Count)
        {
            ViewModel.OnSelectedAction(CtrlListView.SelectedItem);
        }
    }
}
