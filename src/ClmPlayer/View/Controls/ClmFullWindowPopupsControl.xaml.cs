/*
 * Links an IVMClmPlayer view model to two multi-select combo boxes and a text box. When the view
 * model raises a close request, the matching combo box receives the given selection and then
 * closes its flyout. A left mouse press on the text box runs the view model's add-labels command.
 * Subscriptions are swapped on DataContextChanged, re-made on Loaded and removed on Unloaded.
 */
using ClmPlayer.Interfaces;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using System.Collections;

namespace ClmPlayer.View.Controls;

public sealed partial class ClmFullWindowPopupsControl
{
    /// <summary>
    /// Kept so that RemoveHandler receives the same delegate instance that AddHandler registered.
    /// </summary>
    private PointerEventHandler? _pointerEventHandler;
    /// <summary>
    /// Not cleared on Unloaded, so a later Loaded can subscribe to the same view model again.
    /// </summary>
    private IVMClmPlayer? _viewModel;

    public ClmFullWindowPopupsControl()
    {
        InitializeComponent();
    }
    private void UserControl_DataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
    {
        // Unsubscribes from the previous view model first, so a replaced view model can no longer
        // close these flyouts.
        if (_viewModel != null)
        {
            _viewModel.CloseProductSelectorFlyoutRequested -= ViewModel_CloseProductSelectorFlyoutRequested;
            _viewModel.CloseKeywordSelectorFlyoutRequested -= ViewModel_CloseKeywordSelectorFlyoutRequested;
        }

        _viewModel = args.NewValue as IVMClmPlayer;

        if (_viewModel != null)
        {
            _viewModel.CloseProductSelectorFlyoutRequested += ViewModel_CloseProductSelectorFlyoutRequested;
            _viewModel.CloseKeywordSelectorFlyoutRequested += ViewModel_CloseKeywordSelectorFlyoutRequested;
        }
    }

    private void ViewModel_CloseProductSelectorFlyoutRequested(object? sender, IList e)
    {
        // The selection is applied before the flyout closes, so it already shows the view model's
        // list when the flyout goes away.
        ProductMultiSelectComboBox.SelectedItems = e;
        ProductMultiSelectComboBox.CloseFlyout();
    }

    private void ViewModel_CloseKeywordSelectorFlyoutRequested(object? sender, IList e)
    {
        KeywordMultiSelectComboBox.SelectedItems = e;
        KeywordMultiSelectComboBox.CloseFlyout();
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        if (_pointerEventHandler != null)
        {
            PropertyTextBox.RemoveHandler(PointerPressedEvent, _pointerEventHandler);
            _pointerEventHandler = null;
        }

        if (_viewModel != null)
        {
            _viewModel.CloseProductSelectorFlyoutRequested -= ViewModel_CloseProductSelectorFlyoutRequested;
            _viewModel.CloseKeywordSelectorFlyoutRequested -= ViewModel_CloseKeywordSelectorFlyoutRequested;
        }
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        _pointerEventHandler = new PointerEventHandler(PropertyTextBox_PointerPressed);
        // Passing true for handledEventsToo lets the handler run even when the text box marks the
        // pointer press as handled.
        PropertyTextBox.AddHandler(PointerPressedEvent, _pointerEventHandler, true);

        if (_viewModel != null)
        {
            // Removing before adding prevents double subscription when Loaded follows a
            // DataContextChanged that already subscribed.
            _viewModel.CloseProductSelectorFlyoutRequested -= ViewModel_CloseProductSelectorFlyoutRequested;
            _viewModel.CloseKeywordSelectorFlyoutRequested -= ViewModel_CloseKeywordSelectorFlyoutRequested;
            _viewModel.CloseProductSelectorFlyoutRequested += ViewModel_CloseProductSelectorFlyoutRequested;
            _viewModel.CloseKeywordSelectorFlyoutRequested += ViewModel_CloseKeywordSelectorFlyoutRequested;
        }
    }
    private void PropertyTextBox_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        // Touch, pen and non-left mouse presses are ignored.
        if (e.Pointer.PointerDeviceType == PointerDeviceType.Mouse && e.GetCurrentPoint(PropertyTextBox).Properties.IsLeftButtonPressed)
        {
            _viewModel?.ShowAddLabelsWindowCommand.Execute(null);
        }
    }
}
