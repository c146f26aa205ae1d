/*
 * Keeps keyboard focus on the save-as text box and turns left mouse presses on the labels box into
 * the view model's add-labels command. When the control loads or its DataContext changes, and it
 * is visible, it waits briefly and then selects all text in the save-as box and focuses it. The
 * labels handler is added with AddHandler, so it runs even when the labels box has already handled
 * the press. On unload the control detaches its handlers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using ClmPlayer.ViewModel;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using MelneDor.Common.Wrappers;

namespace ClmPlayer.View.Controls;

public partial class SavePresentationControl : UserControl
{
    public SavePresentationControl()
    {
        this.InitializeComponent();
        // Passing true makes the handler receive presses that LabelsBox has already marked
        // handled, which a plain += subscription would not see.
        this.LabelsBox.AddHandler(PointerPressedEvent, new PointerEventHandler(this.LabelsBox_PointerPressed), true);
    }

    private void SavePresentationControl_Loaded(object sender, RoutedEventArgs routedEventArgs)
    {
        _ = this.DataContext as VMSavePresentationControl;
        this.SetFocusOnSaveAsBox();
    }

    private async void SetFocusOnSaveAsBox()
    {
        if (this.Visibility == Visibility.Visible)
        {
            // The wait is asynchronous, so the Loaded or DataContextChanged handler returns at
            // once and the select-all and focus run on the continuation.
            await Task.Delay(25);
            this.SaveAsBox.SelectAll();
            this.SaveAsBox.Focus(FocusState.Programmatic);
        }
    }

    private void LabelsBox_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        // Touch and pen presses are ignored, and so are right or middle mouse presses.
        if (e.Pointer.PointerDeviceType == PointerDeviceType.Mouse)
        {
            PointerPointProperties properties = e.GetCurrentPoint(this).Properties;
            if (properties.IsLeftButtonPressed)
            {
                var vm = this.DataContext as VMSavePresentationControl;
                // If there is no VMSavePresentationControl, nothing happens.
                vm?.ShowAddLabelsWindowCommand.Execute(null!);
            }
        }
    }

    private void SavePresentationControl_OnDataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
    {
        this.SetFocusOnSaveAsBox();
    }

    private void SavePresentationControl_OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Once this has run, the control no longer reacts to later Loaded or DataContextChanged
        // events.
        this.Unloaded -= SavePresentationControl_OnUnloaded;
        this.Loaded -= SavePresentationControl_Loaded;
        this.DataContextChanged -= SavePresentationControl_OnDataContextChanged;
        this.LabelsBox.PointerPressed -= LabelsBox_PointerPressed;
    }
}
