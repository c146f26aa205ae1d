/*
 * A bottom navigation bar whose view model is read from DataContext when the control loads; it
 * keeps a Normal / Slide Sorter selector in step with the view model in both directions. Loaded
 * attaches handlers and a ReactiveUI subscription, and Unloaded detaches them, so the two must
 * stay paired. It also repaints the three split buttons when they become enabled or disabled. It
 * widens the zoom slider when the slide position text no longer fits.
 */
using ClmPlayer.ViewModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Tortenex.CrmDesktop.Views.Controls;



namespace ClmPlayer.View.Controls;

public partial class BottomNavBar
{
    /// <summary>
    /// Subscriptions created on Loaded; they are disposed and dropped together on Unloaded.
    /// </summary>
    private readonly List<IDisposable> _rxDisposables = new();
    /// <summary>
    /// Captured on each load; it stays null when DataContext is not a VMBottomNavBar, which turns
    /// the command and refresh handlers into no-ops.
    /// </summary>
    private VMBottomNavBar? _dataContext;

    ///////////////////////////////////////////////////////////////////////////////////
    // constructor
    //
    //
    //
    ///////////////////////////////////////////////////////////////////////////////////
    public BottomNavBar()
    {
        InitializeComponent();
        Loaded += BottomNavBar_Loaded;
    }

    private void BottomNavBar_Loaded(object sender, RoutedEventArgs e)
    {
        // Each handler is removed before being added, so a control that loads more than once still
        // ends up with exactly one registration per event.
        Unloaded -= BottomNavBar_OnUnloaded;
        Unloaded += BottomNavBar_OnUnloaded;
        StartPresentModeSplitButton.IsEnabledChanged -= AccentedSplitButton_OnIsEnabledChanged;
        StartPresentModeSplitButton.IsEnabledChanged += AccentedSplitButton_OnIsEnabledChanged;
        StartPresentInEngageSplitButton.IsEnabledChanged -= AccentedSplitButton_OnIsEnabledChanged;
        StartPresentInEngageSplitButton.IsEnabledChanged += AccentedSplitButton_OnIsEnabledChanged;
        StartPresentRemotelySplitButton.IsEnabledChanged -= AccentedSplitButton_OnIsEnabledChanged;
        StartPresentRemotelySplitButton.IsEnabledChanged += AccentedSplitButton_OnIsEnabledChanged;

        _dataContext = DataContext as VMBottomNavBar;
        if (_dataContext != null)
        {
            // The change is observed on the main thread scheduler because OnSlideViewModeChanged
            // touches UI elements.
            AddRxDisposable
            (
                _dataContext.WhenAnyValue(x => x.ClmSlideViewMode)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => OnSlideViewModeChanged())
            );
        }
    }


    ///////////////////////////////////////////////////////////////////////////////////
    // BottomNavBar_OnUnloaded
    //
    //
    //
    ///////////////////////////////////////////////////////////////////////////////////
    private void BottomNavBar_OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Detaches every handler this control registered except Loaded, which reattaches them
        // on a later load, so the view model does not keep the control alive.
        Unloaded -= BottomNavBar_OnUnloaded;

        StartPresentModeSplitButton.IsEnabledChanged -= AccentedSplitButton_OnIsEnabledChanged;
        StartPresentInEngageSplitButton.IsEnabledChanged -= AccentedSplitButton_OnIsEnabledChanged;
        StartPresentRemotelySplitButton.IsEnabledChanged -= AccentedSplitButton_OnIsEnabledChanged;

        CleanupRxDisposables();
    }


    ///////////////////////////////////////////////////////////////////////////////////
    // AccentedSplitButton_OnIsEnabledChanged
    //
    // Currently no way to set the "SplitButtonBackgroundDisabled" color, so you can't
    // distinguish whether the button is disabled; you just have to know that it's 
    // disabled because the player is not presentable. To combat this, we're changing
    // the color ourselves.
    ///////////////////////////////////////////////////////////////////////////////////
    private void AccentedSplitButton_OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (sender is SplitButton splitButton)
        {
            ResourceDictionary? resources = splitButton.Resources;
            if (resources != null && resources.ThemeDictionaries.Count > 0)
            {
                // Only the first theme dictionary is read, and the brush is chosen by the button's
                // current IsEnabled value.
                ResourceDictionary? dictionary = resources.ThemeDictionaries.First().Value as ResourceDictionary;
                if (dictionary != null)
                {
                    if (dictionary[splitButton.IsEnabled ? "SplitButtonBackground" : "SplitButtonBackgroundDisabled"] is Microsoft.UI.Xaml.Media.Brush brush)
                    {
                        splitButton.Background = null; // This clearing is the key to forcing an update
                        splitButton.Background = brush;
                    }
                }
            }
        }
    }

    private void ViewSelector_SelectionChanged(SelectorBar sender, SelectorBarSelectionChangedEventArgs args)
    {
        // Any selected item other than NormalView, including none, requests the slide sorter view.
        if (sender.SelectedItem == NormalView)
        {
            _dataContext?.RequestNormalViewCmd.Execute(null);
        }
        else
        {
            _dataContext?.RequestSlideSorterViewCmd.Execute(null);
        }
    }

    private void OnSlideViewModeChanged()
    {
        // Runs only from the subscription made while _dataContext was non-null. Modes other than
        // Normal and SlideSorter leave the selector as it is.
        switch (_dataContext!.ClmSlideViewMode)
        {
            case Tortenex.CrmDesktop.Common.Features.ClmSlideViewMode.Normal:
                NormalView.IsSelected = true;
                break;
            case Tortenex.CrmDesktop.Common.Features.ClmSlideViewMode.SlideSorter:
                SlideSorterView.IsSelected = true;
                break;
        }
    }

    private void SlidePositionText_IsTextTrimmedChanged(TextBlock sender, IsTextTrimmedChangedEventArgs args)
    {
        AdjustZoomSlider();
    }

    private void SlidePositionText_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        AdjustZoomSlider();
    }

    private void ZoomSlider_Loaded(object sender, RoutedEventArgs e)
    {
        AdjustZoomSlider();
    }

    private void AdjustZoomSlider()
    {
        // Truncated text, or text taller than 20 pixels, lets the slider size to the available
        // space. Otherwise it gets a fixed 165-pixel width aligned to the right.
        if (SlidePositionText.IsTextTrimmed || SlidePositionText.ActualHeight > 20)
        {
            // A NaN width means automatic sizing, which the Stretch alignment needs in order to
            // fill the space.
            ZoomSlider.Width = double.NaN;
            ZoomSlider.HorizontalAlignment = HorizontalAlignment.Stretch;
        }
        else
        {
            ZoomSlider.Width = 165;
            ZoomSlider.HorizontalAlignment = HorizontalAlignment.Right;
        }
    }


    /////////////////////////////////////////////////////////////////////////
    // AddRxDisposable
    //
    // 
    //
    /////////////////////////////////////////////////////////////////////////
    public void AddRxDisposable(IDisposable disposable)
    {
        _rxDisposables.Add(disposable);
    }

    /////////////////////////////////////////////////////////////////////////
    // CleanupRxDisposables
    //
    // 
    //
    /////////////////////////////////////////////////////////////////////////
    protected void CleanupRxDisposables()
    {
        // Disposing ends each subscription. Clearing the list keeps a later load from disposing
        // the old entries a second time.
        _rxDisposables.ForEach(x => x.Dispose());
        _rxDisposables.Clear();
    }

    private void StartPresentMenuFlyout_Opening(object sender, object e)
    {
        // Re-evaluates whether the presenter view command can run just before the menu shows, so
        // its item's enabled state matches the current situation.
        _dataContext?.PresenterViewCmd.RaiseCanExecuteChanged();
    }
}
