/*
 * Full-window popup content for a VMLookup. It binds the view model and offers a command and tap
 * handlers that record a chosen row or a clear request on it, then closes its parent Popup so that
 * the opener can read the result.
 */
using System;
using SeltaVo.ViewModel.GenericVM.Lookup;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using CommunityToolkit.Mvvm.Input;

namespace SeltaVo.View.Controls.GenericView.Lookup;
public sealed partial class TortenexLookup : UserControl
{
    private readonly VMLookup _vm;


    public TortenexLookup(VMLookup vm)
    {
        InitializeComponent();
        this.Height = App.Window.Bounds.Height;
        this.Width = App.Window.Bounds.Width;
        DataContext = vm;
        _vm = vm;

        // The lists keep a 48-unit margin and are capped at 1200: a 1000-wide window gives 952,
        // and a 2000-wide one gives 1200.
        double maxWidth = Math.Min(App.Window.Bounds.Width - 48, 1200);
        LinesView.MaxWidth = maxWidth;
        NoResultsGrid.MaxWidth = maxWidth;

        SelectItemCmd = new RelayCommand<VMLookupLineItem>(SelectItem);
    }

    #region Commands

    public RelayCommand<VMLookupLineItem> SelectItemCmd { get; }

    #endregion

    #region Private Methods

    private void SelectItem(VMLookupLineItem item)
    {
        // A null item keeps the previous selection but still closes the popup.
        if (item != null)
        {
            _vm.SelectedItem = item;
        }

        ClosePopup();
    }

    private void Border_Tapped(object sender, TappedRoutedEventArgs e)
    {
        // A tap on the backdrop closes the popup without changing the selection.
        ClosePopup();
    }

    private void Clear_Tapped(object sender, TappedRoutedEventArgs e)
    {
        if (_vm != null)
        {
            _vm.ClearClicked = true;
        }

        ClosePopup();
    }

    private void TortenexListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.AddedItems.Count > 0 && _vm != null)
        {
            _vm.SelectedItem = e.AddedItems[0] as VMLookupLineItem;
        }

        ClosePopup();
    }

    /// <summary>
    ///     Get the Parent control
    ///     and close the popup 
    /// </summary>
    private void ClosePopup()
    {
        // Does nothing if the control is not hosted directly in a Popup.
        if (this.Parent is Popup popUp)
        {
            popUp.IsOpen = false;
        }
    }

    #endregion
}
