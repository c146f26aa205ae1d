/*
 * Hosts a presentation player page together with a media library pane for finding other
 * presentations, in two variants: a docked side pane and a present-mode overlay with its own
 * player frame. The page takes its view model from the navigation parameter, and once the top grid
 * loads it subscribes to four view model properties. Each change is marshalled to the UI thread
 * and resizes grid columns, swaps the library control in or out, or renews a player frame. The two
 * library hosts share a single lazily created MediaLibraryControl. Rx subscriptions are held in a
 * list and disposed when the page unloads.
 */
namespace MelneDor.HostApp.Presentation.Views;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using ReactiveUI;
using Tortenex.CrmDesktop.ValroNor;
using Microsoft.UI.Xaml;
using CommonServiceLocator;
using ClmPlayer.Interfaces;
using MelneDor.HostApp.Applications.ViewModels.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Views.Interfaces;
using Tortenex.CrmDesktop.Views.Windows;

public sealed partial class ClmPlayerContainerPage : Page, IModalPage, IClmPlayerContainerPage
{
    /// <summary>
    /// Width of the find pane's column, saved when the pane hides and restored when it shows again;
    /// null until the first hide.
    /// </summary>
    private double? _findPresentationPaneWidth;
    /// <summary>
    /// Created on first use and dropped in its Unloaded handler, so a fresh control is built the
    /// next time a pane opens.
    /// </summary>
    private MediaLibraryControl? _mediaLibraryControl;
    private WindowBase? _mediaLibraryWindow;
    /// <summary>
    /// Presentation last opened in the present-mode player, used to put focus back on it in the
    /// library once that player closes.
    /// </summary>
    private string? _lastOpenPresentModeFindPresentationId;

    private List<IDisposable> _rxDisposables = [];

    public ClmPlayerContainerPage()
    {
        InitializeComponent();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        // The navigation parameter becomes the DataContext, and ViewModel is read from it, so
        // ViewModel is null when the parameter is not an IClmPlayerContainerPageVM.
        DataContext = e.Parameter;
    }

    protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
    {
        base.OnNavigatingFrom(e);

        // Only a player whose close has not yet been confirmed is handled: its presentation is
        // selected in the media library and the player is then closed.
        if (ViewModel?.ClmPlayerVM is { IsCloseConfirmed: false } clmPlayerVM)
        {
            var currentPresentation = ViewModel.FindPresentationMediaLibraryRootVM!.MediaLibraryViewModel!.Presentations.FirstOrDefault(p => p.PresId == clmPlayerVM.Pres.Id);
            if (currentPresentation != null)
            {
                ViewModel.FindPresentationMediaLibraryRootVM!.MediaLibraryViewModel!.UpdateSelectedPresentations([currentPresentation], currentPresentation);
            }

            clmPlayerVM.CloseClmPlayer(true);
        }
    }

    private IClmPlayerContainerPageVM? ViewModel => DataContext as IClmPlayerContainerPageVM;

    private void TopGrid_Loaded(object sender, RoutedEventArgs e)
    {
        if (ViewModel == null)
            return;

        // WhenAnyValue also emits the current value on subscribe, so each handler also runs once
        // here with the initial state. ObserveOn keeps every UI change on the main thread.
        AddRxDisposable(
            ViewModel.WhenAnyValue(x => x.IsFindPresentationVisible)
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(_ => OnFindPresentationVisibleChanged())
        );
        AddRxDisposable(
            ViewModel.WhenAnyValue(x => x.FindPresentationClmPlayerVM)
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(_ => OnFindPresentationClmPlayerVMChanged())
        );
        AddRxDisposable(
            ViewModel.WhenAnyValue(x => x.IsPresentModeFindPresentationOpen)
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(_ => OnPresentModeFindPresentationOpenChanged())
        );
        AddRxDisposable(
            ViewModel.WhenAnyValue(x => x.PresentModeFindPresentationClmPlayerVM)
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(_ => OnPresentModeFindPresentationClmPlayerVMChanged())
        );
    }

    private void OnFindPresentationVisibleChanged()
    {
        if (ViewModel == null)
            return;

        if (ViewModel.IsFindPresentationVisible)
        {
            // Showing the pane collapses column 1 and restores column 2 to the saved width, or 500
            // the first time; hiding it to 620 and showing it again gives 620.
            TopGrid.ColumnDefinitions[1].Width = new GridLength(0);
            TopGrid.ColumnDefinitions[2].Width = new GridLength(_findPresentationPaneWidth ?? 500);
            TopGrid.UpdateLayout();
            if (ViewModel.FindPresentationMediaLibraryRootVM != null)
            {
                if (_mediaLibraryControl == null)
                {
                    _mediaLibraryControl = new MediaLibraryControl();
                    // This path hooks only Unloaded; the Loaded focus handler is attached only
                    // when the control is first created for present mode.
                    _mediaLibraryControl.Unloaded += FindPresentationMediaLibraryControl_OnUnloaded;
                }
                _mediaLibraryControl.DataContext = ViewModel.FindPresentationMediaLibraryRootVM;
                FindPresentationMediaLibraryContent.Content = _mediaLibraryControl;
            }
        }
        else
        {
            TopGrid.ColumnDefinitions[1].Width = new GridLength(0);
            // The width is read before the column is zeroed, or the saved value would always be 0.
            _findPresentationPaneWidth = TopGrid.ColumnDefinitions[2].Width.Value;
            TopGrid.ColumnDefinitions[2].Width = new GridLength(0);
            TopGrid.UpdateLayout();
            FindPresentationMediaLibraryContent.Content = null;
        }
    }

    private void OnFindPresentationClmPlayerVMChanged()
    {
        if (ViewModel == null)
            return;

        // Pops the frame's back stack so every change starts from an empty history rather than
        // stacking player pages.
        while (FindPresentationClmPlayerFrame.CanGoBack)
        {
            FindPresentationClmPlayerFrame.GoBack();
        }

        if (ViewModel.FindPresentationClmPlayerVM != null)
        {
            FindPresentationClmPlayerFrame.Navigate(typeof(ClmPlayer.View.ClmPlayerPage), ViewModel.FindPresentationClmPlayerVM);
        }
        else
        {
            FindPresentationClmPlayerFrame.Content = null;
        }
    }

    private void OnPresentModeFindPresentationOpenChanged()
    {
        if (ViewModel == null)
            return;

        if (ViewModel.IsPresentModeFindPresentationOpen)
        {
            if (ViewModel.FindPresentationMediaLibraryRootVM != null)
            {
                if (_mediaLibraryControl == null)
                {
                    _mediaLibraryControl = new MediaLibraryControl();
                    _mediaLibraryControl.Loaded += FindPresentationMediaLibraryControl_Loaded;
                    _mediaLibraryControl.Unloaded += FindPresentationMediaLibraryControl_OnUnloaded;
                }
                _mediaLibraryControl.DataContext = ViewModel.FindPresentationMediaLibraryRootVM;
                PresentModeFindPresentationMediaLibraryContent.Content = _mediaLibraryControl;
            }
        }
        else
        {
            PresentModeFindPresentationMediaLibraryContent.Content = null;
        }
    }

    private void OnPresentModeFindPresentationClmPlayerVMChanged()
    {
        if (ViewModel == null)
            return;

        while (PresentModeFindPresentationClmPlayerFrame.CanGoBack)
        {
            PresentModeFindPresentationClmPlayerFrame.GoBack();
        }

        if (ViewModel.PresentModeFindPresentationClmPlayerVM != null)
        {
            // Remembered before navigating so that, once this view model becomes null, the else
            // branch can restore library focus to this presentation.
            _lastOpenPresentModeFindPresentationId = ViewModel.PresentModeFindPresentationClmPlayerVM.Pres.Id;
            PresentModeFindPresentationClmPlayerFrame.Navigate(typeof(ClmPlayer.View.ClmPlayerPage), ViewModel.PresentModeFindPresentationClmPlayerVM);
        }
        else
        {
            PresentModeFindPresentationClmPlayerFrame.Content = null;

            FindPresentationMediaLibrarySetFocus();
        }
    }

    private void FindPresentationMediaLibrarySetFocus()
    {
        // Focus is deferred through the media library window's low-priority UI call; if that
        // window cannot be resolved, nothing is focused.
        MediaLibraryWindow?.ForceOnUILow(
            () =>
            {
                IFocusableElement? focusableBase = _mediaLibraryControl;
                focusableBase?.SetFocus(_lastOpenPresentModeFindPresentationId);
            });
    }

    private void FindPresentationMediaLibraryControl_Loaded(object sender, RoutedEventArgs e)
    {
        FindPresentationMediaLibrarySetFocus();
    }

    private void Page_Unloaded(object? sender, RoutedEventArgs args)
    {
        CleanUp();
    }

    private void CleanUp()
    {
        // Disposing the subscriptions stops the property handlers from touching this page after it
        // unloads.
        CleanupRxDisposables();
        CleanUpEvents();
    }

    private void CleanUpEvents()
    {
        Unloaded -= Page_Unloaded;
    }

    private void ClmPlayerPage_Unloaded(object sender, RoutedEventArgs e)
    {
        // Unloading the hosted player page hands player cleanup to the view model.
        ViewModel?.CleanUpClmPlayer();
    }

    private void FindPresentationMediaLibraryControl_OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Detaches both handlers and clears the field, so the shared control is rebuilt and
        // re-bound on the next open.
        if (_mediaLibraryControl != null)
        {
            _mediaLibraryControl.Loaded -= FindPresentationMediaLibraryControl_Loaded;
            _mediaLibraryControl.Unloaded -= FindPresentationMediaLibraryControl_OnUnloaded;
            _mediaLibraryControl = null;
        }
    }

    /// <summary>
    /// Resolved from the service locator on first access and cached; if the instance is not a
    /// WindowBase the field stays null and the lookup repeats on the next access.
    /// </summary>
    private WindowBase? MediaLibraryWindow =>
        _mediaLibraryWindow ??= ServiceLocator.Current.GetInstance<IMediaLibraryWindow>() as WindowBase;

    private void PresentModeFindPresentationClmPlayerFrame_Navigated(object sender, NavigationEventArgs e)
    {
        // Only a fresh navigation that lands on a player page moves focus to its slides, deferred
        // like the library focus.
        if (e is { NavigationMode: NavigationMode.New, Content: ClmPlayer.View.ClmPlayerPage page })
        {
            MediaLibraryWindow?.ForceOnUILow(() => page.FocusSlides());
        }
    }

    /// <summary>
    /// Falls back to "Presentation" when the parameter is not the concrete container view model or
    /// has no player view model.
    /// </summary>
    public string GetTitle(object parameter) =>
        parameter is Applications.ViewModels.ClmPlayerContainerPageVM { ClmPlayerVM: { } clmPlayerVM }
            ? clmPlayerVM.Title
            : "Presentation";

    protected void AddRxDisposable(IDisposable disposable) => _rxDisposables.Add(disposable);

    protected void CleanupRxDisposables()
    {
        // Disposes every subscription in order, then empties the list.
        _rxDisposables.ForEach(x =>
        {
            x.Dispose();
        });
        _rxDisposables.Clear();
        _rxDisposables = null!;
    }

    internal void CleanUpTransparentWindows()
    {
        ClmPlayerPage?.CleanUpTransparentWindows();
    }
}
