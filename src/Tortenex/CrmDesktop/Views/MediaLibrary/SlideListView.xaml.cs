/*
 * Code-behind for a slide list that shows the same slides either as a DataGrid table or as a tile
 * grid, and switches between them through the view model's view-mode flags. On activation it binds
 * visibility, selection and text to a SlideListVM taken from DataContext. Keyboard, tap,
 * double-tap and right-click events are turned into the view model's open and select commands.
 * Sorting handlers call SortSlides and keep a sort arrow on only one column. The handlers use
 * ViewModel without null checks, so they rely on Loaded or activation having already set it.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CommunityToolkit.WinUI.UI.Controls;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using ReactiveUI;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Views.Features;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary;
using MelneDor.Common.Wrappers;

namespace Tortenex.CrmDesktop.Views.MediaLibrary;

public partial class SlideListView : SlideListViewBase
{
    /// <summary>
    /// Resolved from the service locator; in this class it is used only to log exceptions from the
    /// tile-view selection sync.
    /// </summary>
    private ILogWrapper _Logger;

    public SlideListView()
    {
        InitializeComponent();

        // Star widths share the available width in proportion, so the media name column (1.8) gets
        // about 1.57 times the width of the slide name column (1.15); the product column is not
        // sized here.
        this.SlideNameColumn.Width = new DataGridLength(1.15, DataGridLengthUnitType.Star);
        this.MediaNameColumn.Width = new DataGridLength(1.8, DataGridLengthUnitType.Star);
        this.DownloadStatusColumn.Width = new DataGridLength(1.3, DataGridLengthUnitType.Star);
        this.LastOpenedColumn.Width = new DataGridLength(1.1, DataGridLengthUnitType.Star);

        _Logger = ServiceLocator.Current.GetInstance<ILogWrapper>();
        // The cast throws if DataContext is some other type; when DataContext is null, ViewModel
        // stays null and SetDataGridHeaders does nothing.
        Loaded += (_, _) =>
        {
            ViewModel = (SlideListVM)DataContext;
            SetDataGridHeaders();
        };

        // Everything registered with the disposable is torn down when the view deactivates.
        this.WhenActivated(disposable =>
        {
            // Despite its name, busyConverter is the general true-to-Visible converter and is
            // reused for the view-mode and results flags below.
            Func<bool, Visibility> busyConverter = x => x ? Visibility.Visible : Visibility.Collapsed;
            Func<bool, Visibility> noResultsConverter = x => x ? Visibility.Collapsed : Visibility.Visible;

            // ViewModel is read again so the bindings below have a view model whether or not
            // Loaded has fired yet.
            ViewModel = (SlideListVM)DataContext;
            this.OneWayBindDispose(disposable, ViewModel, vm => vm.IsBusy, v => v.BusyGrid.Visibility, busyConverter);
            // This is a two-way binding, so a row picked in the table updates SelectedSlide and a
            // change in the view model selects the row.
            this
                .Bind(ViewModel, vm => vm.SelectedSlide, v => v.SlideList.SelectedItem)
                .DisposeWith(disposable);
            this.OneWayBindDispose(disposable, ViewModel, vm => vm.DataViewModeProvider.IsListViewSelected,
                v => v.ListView.Visibility, busyConverter);
            this.OneWayBindDispose(disposable, ViewModel, vm => vm.DataViewModeProvider.IsTileViewSelected,
                v => v.TileView.Visibility, busyConverter);
            // ResultsGrid and NoResultsGrid use opposite converters on the same flag, so at any
            // moment one is visible and the other collapsed.
            this.OneWayBindDispose(disposable, ViewModel, vm => vm.IsShowingResults,
                v => v.ResultsGrid.Visibility, busyConverter);
            this.OneWayBindDispose(disposable, ViewModel, vm => vm.IsShowingResults,
                v => v.NoResultsGrid.Visibility, noResultsConverter);
            this.OneWayBindDispose(disposable, ViewModel, vm => vm.NoResultsMessage,
                v => v.NoResultsMessage.Text);

            // WhenAnyValue also emits the current value, and the Where filter lets through only
            // true values, so the sync runs when tile view is already active and each time it
            // becomes active. It is marshalled to the UI thread because it changes the GridView
            // selection.
            ViewModel.WhenAnyValue(vm => vm.DataViewModeProvider.IsTileViewSelected)
                .Where(x => x)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => OnTileViewSelected())
                .DisposeWith(disposable);

            // Show correct header texts when user switches language in AppSettings
            ServiceLocator.Current.GetInstance<IMessageService>().WhenAnyValue(x => x.MessageUpdateCount)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => SetDataGridHeaders())
                .DisposeWith(disposable);
        });
    }

    /// <summary>
    /// Called both from Loaded and on every message-service update; the null check covers a Loaded
    /// event that fires while DataContext is still null.
    /// </summary>
    private void SetDataGridHeaders()
    {
        if (ViewModel is not null)
        {
            SlideNameColumn.Header = ViewModel.SlideNameHeaderVM.HeaderText;
            MediaNameColumn.Header = ViewModel.MediaNameHeaderVM.HeaderText;
            ProductColumn.Header = ViewModel.ProductHeaderVM.HeaderText;
            DownloadStatusColumn.Header = ViewModel.DownloadStatusHeaderVM.HeaderText;
            LastOpenedColumn.Header = ViewModel.LastOpenedHeaderVM.HeaderText;
        }
    }

    private void OnTileViewSelected()
    {
        try
        {
            // If tile view was selected, we need to select the row in the GridView that represents the
            // row in the Table view that is currently selected.  This way, selection will be in sync when
            // we toggle back and forth between both display modes.
            if (ViewModel?.FinalSlides is not null && ViewModel.SelectedSlide is not null)
            {
                // If the selected slide is not in FinalSlides, IndexOf returns -1 and the tile
                // view's selection is left unchanged.
                var selectedItemIndex = ViewModel.FinalSlides.IndexOf(ViewModel.SelectedSlide);
                if (selectedItemIndex != -1)
                {
                    SlidesGridView.Select(selectedItemIndex);
                }
            }
        }
        catch (Exception exc)
        {
            // The exception is logged and not rethrown, so a failed sync does not end the
            // subscription through an error.
            _Logger.Error(exc);
        }
    }

    private void SlideList_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Enter key has been pressed, open the selected slide
        if (e.Key == global::Windows.System.VirtualKey.Enter)
        {
            ViewModel.OpenSlideRequested.ExecuteSafe(ViewModel.SelectedSlide);
        }
    }

    private void OpenBoundSlide(object sender, DoubleTappedRoutedEventArgs e)
    {
        // Nothing happens unless the tapped element's DataContext is a PresentationSlide.
        if (sender is FrameworkElement { DataContext: PresentationSlide slide })
        {
            ViewModel.OpenSlideRequested.ExecuteSafe(slide);
        }
    }

    private void SelectBoundSlide(object sender, TappedRoutedEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: PresentationSlide slide })
        {
            ViewModel.SelectSlide.ExecuteSafe(slide);
        }
    }

    private void SlideList_OnDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        // OriginalSource is the innermost element that was hit; walking up to a DataGridRow
        // ignores double-taps that land outside any row, such as on headers.
        var row = TryFindParent<DataGridRow>(e.OriginalSource);

        if (row is null)
        {
            return;
        }

        var slide = row.DataContext as PresentationSlide;

        // The row must already be selected, and the command then receives SelectedSlide rather
        // than the row's own slide.
        if (slide is not null && slide.IsSelected)
        {
            ViewModel.OpenSlideRequested.ExecuteSafe(ViewModel.SelectedSlide);
        }
    }

    /// <summary>
    /// A source that is not a DependencyObject yields null without walking the tree.
    /// </summary>
    public static T TryFindParent<T>(object childElement) where T : Microsoft.UI.Xaml.Controls.Control =>
        childElement is DependencyObject element ? FindParent<T>(element) : default;

    /// <summary>
    /// The walk includes the starting element itself, so a child that is already a T is returned.
    /// It stops at the visual root, where GetParent returns null.
    /// </summary>
    public static T FindParent<T>(DependencyObject childElement) where T : Microsoft.UI.Xaml.Controls.Control
    {
        DependencyObject parentObject = childElement;

        while (parentObject != null)
        {
            // check if the parent matches the type we're looking for
            if (parentObject is T t)
            {
                return t;
            }

            parentObject = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(parentObject);
        }

        return default;
    }

    private void TextBlock_IsTextTrimmedChanged(TextBlock sender, IsTextTrimmedChangedEventArgs args)
    {
        // The tooltip shows the full text only while the text is trimmed; passing null removes it
        // again.
        ToolTipService.SetToolTip(sender, sender.IsTextTrimmed ? sender.Text : null);
    }

    private void SlideList_OnSorting(object sender, DataGridColumnEventArgs e)
    {
        if (e.Column.Tag is null)
        {
            return;
        }

        // Only columns whose Tag parses as a SortParameter name can be sorted; other columns leave
        // the click unhandled.
        if (!Enum.TryParse(e.Column.Tag.ToString(), out SortParameter columnName))
        {
            return;
        }

        // An arrow that is null or Descending becomes Ascending, and Ascending becomes Descending.
        // Both branches pass only the column to SortSlides, not the direction.
        if (e.Column.SortDirection is not null and not DataGridSortDirection.Descending)
        {
            ViewModel.SortSlides(columnName);
            e.Column.SortDirection = DataGridSortDirection.Descending;
        }
        else
        {
            ViewModel.SortSlides(columnName);
            e.Column.SortDirection = DataGridSortDirection.Ascending;
        }

        // Arrows are cleared on the other tagged columns; untagged columns are not touched.
        foreach (DataGridColumn column in SlideList.Columns)
        {
            if (column.Tag is not null && column.Tag.ToString() != e.Column.Tag.ToString())
            {
                column.SortDirection = null;
            }
        }
    }

    private void SlidesGridView_OnPreviewKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Enter key has been pressed, open the selected slide
        if (e.Key == global::Windows.System.VirtualKey.Enter)
        {
            ViewModel.OpenSlideRequested.ExecuteSafe(ViewModel.SelectedSlide);
        }
    }

    private void SlidesGridView_OnPointerPressed(object sender, PointerRoutedEventArgs e)
    {
        // When a user right-clicks on an element in the GridView, we want to select it first,
        // so that we can determine which thumbnail to display in the Details Pane.
        if (e.Pointer.PointerDeviceType == Microsoft.UI.Input.PointerDeviceType.Mouse &&
            e.KeyModifiers == global::Windows.System.VirtualKeyModifiers.None &&
            e.GetCurrentPoint(sender as UIElement).Properties.IsRightButtonPressed)
        {
            // Right button press, check if element they right-clicked on is currently selected
            var element = TryFindParent<ItemContainer>(e.OriginalSource);

            var slide = element?.DataContext as PresentationSlide;

            // A slide that is already selected is not selected again, which avoids raising another
            // selection change.
            if (slide is not null && !slide.IsSelected)
            {
                SlidesGridView.Select(ViewModel.FinalSlides.IndexOf(slide));
            }
        }
    }

    private void SlideListView_OnUnloaded(object sender, RoutedEventArgs e)
    {
        // The handler removes itself first, so this cleanup runs only on the first unload.
        Unloaded -= SlideListView_OnUnloaded;
        SlidesGridView.PointerPressed -= SlidesGridView_OnPointerPressed;
        SlidesGridView.PreviewKeyDown -= SlidesGridView_OnPreviewKeyDown;
        SlideList.Sorting -= SlideList_OnSorting;
        SlideList.DoubleTapped -= SlideList_OnDoubleTapped;
        SlideList.KeyDown -= SlideList_KeyDown;
    }

    private void SlidesGridView_SelectionChanged(ItemsView sender, ItemsViewSelectionChangedEventArgs args)
    {
        // Handler to sync the CollectionView selection to the ViewModel binding
        if (sender.SelectedItem is PresentationSlide slide)
        {
            // Only selections that are a PresentationSlide are pushed to the view model; when the
            // selection is cleared, SelectedSlide keeps its previous value.
            ViewModel.SelectedSlide = slide;
        }
    }
}
