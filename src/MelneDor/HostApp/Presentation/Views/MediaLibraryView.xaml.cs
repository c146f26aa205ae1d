/*
 * Code-behind for a media library view that shows presentations as a DataGrid list, a tiled
 * ItemsView or a find-results list, and keeps their selection in step with an
 * IMediaLibraryViewModel. On Loaded it captures the view model, binds the grid to
 * FinalPresentations and subscribes to view-model properties, so headers, column visibility, sort
 * arrows, admin-defined columns and selection are pushed into the controls; Unloaded disposes
 * those subscriptions. Selection flows both ways: the controls' SelectionChanged handlers report
 * to OnSelectedPresentationsChanged, while UpdateSelection writes view-model selection back into
 * the controls. The _suppressSelectionChanged flag and the view model's SupressSelectionChanged
 * keep each direction from echoing the other. Admin-defined columns are built at runtime from XAML
 * text, the tile panel pauses vertical scrolling while it is resized, and tiles can be dragged out
 * carrying serialized slide data and a thumbnail preview.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using System.Windows.Input;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services;
using Tortenex.CrmDesktop.Views.Controls.Core;
using Tortenex.CrmDesktop.Views.Features;
using Tortenex.CrmDesktop.Views.Converters;
using Tortenex.CrmDesktop.Views.Windows;
using MelneDor.HostApp.Applications.ViewModels;
using Tortenex.CrmDesktop.ViewModels.Features;
using Prism.Events;
using MelneDor.HostApp.Applications.Models.Events;
using MelneDor.HostApp.Applications.Services;
using MelneDor.HostApp.Applications.Views;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using ReactiveUI;
using Metadata.SeltaVo.Metadata.VaultObject;
using ReactiveUI.WinUI;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.Constants;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics.Imaging;
using ClmPlayer.Interfaces;
using DynamicData;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Controls.Primitives;
using CommunityToolkit.WinUI.UI.Controls;
using Newtonsoft.Json;

namespace MelneDor.HostApp.Presentation.Views;

/// <summary>
/// Interaction logic for MediaLibraryView.xaml
/// </summary>
public partial class MediaLibraryView : IMediaLibraryView
{
    #region members

    /// <summary>
    /// Set only in MediaLibraryView_Loaded, and only when DataContext implements
    /// IMediaLibraryViewModel; until then it is null, and handlers that use it without the
    /// null-conditional operator depend on Loaded having run first.
    /// </summary>
    private IMediaLibraryViewModel                      _DataContext;                          // data context view model
    private IEventAggregator                            _eventAggregator;                      // event aggregator
    /// <summary>
    /// While true, UpdateSelection and the list and tile SelectionChanged handlers return at once,
    /// so selection pushed into a control from the view model is not reported back to it. It is set
    /// inside the two UpdateSelectedPresentation methods and cleared through
    /// MainWindow.ForceOnUILow in their finally blocks.
    /// </summary>
    private bool                                        _suppressSelectionChanged;
    /// <summary>
    /// These two subscriptions are replaced on each DataContext change of the list. They are kept
    /// apart from _rxDisposables, so Unloaded does not dispose them.
    /// </summary>
    private IDisposable                                 _onScrollListToTopToggleDisposable;    // ScrollListToTopToggle observable disposable
    private IDisposable                                 _onSelectedDataViewModeDisposable;     // SelectedDataViewMode observable disposable
        
    /// <summary>
    /// Holds one placeholder presentation view model, built around an empty MCLMPresentation.
    /// UpdateDataGridAdminColumns puts it in as the grid's ItemsSource while it rebuilds columns.
    /// It is compared by reference elsewhere to detect that the grid still shows it rather than the
    /// bound FinalPresentations.
    /// </summary>
    private readonly List<IMediaLibraryClmPresentationViewModel> _dummyList = new() { new MediaLibraryClmPresentationViewModel(new LogicalPresentation(new SeltaVo.Model.MCLMPresentation(), null, null)) };

    // Debounce timer for resizing.  On every SizeChanged it is (re)started a short time
    // into the future; when it fires - i.e. after the user has *stopped* resizing -
    // vertical scrolling is enabled again.
    private DispatcherTimer _resizeTimer;

    // The ScrollView used for virtualization in the PresentationsWrapPanel
    private ScrollView _scrollView;

    #endregion

    #region rx bindings

    /// <summary>
    /// Collects every subscription made in Loaded; CleanupRxDisposables disposes and empties it on
    /// Unloaded, so each Loaded starts from an empty list.
    /// </summary>
    private List<IDisposable> _rxDisposables = [];

    #endregion

    #region construction

    /// <summary>
    /// default constructor
    /// </summary>
    public MediaLibraryView()
    {
        InitializeComponent();

        Loaded   += MediaLibraryView_Loaded;
        Unloaded += MediaLibraryView_Unloaded;
            
        // Resolved once per view instance and used to subscribe to and unsubscribe from
        // ReloadAdminColumnsEvent.
        _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
    }

    /// <summary>
    /// Loaded can fire more than once for the same view; each time it subscribes again, which is
    /// balanced by Unloaded clearing _rxDisposables and by the unsubscribe before the event
    /// subscribe below.
    /// </summary>
    private void MediaLibraryView_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (DataContext is IMediaLibraryViewModel dataContext)
        {
            _DataContext = dataContext;

            // Set DataContext FIRST so _DataContext (MediaLibraryViewModel) is available
            // before BindPresentationsDataGridItemsSource() reads its cast-to-MediaLibraryViewModel property chains.
            BindPresentationsDataGridItemsSource();

            // WhenAnyValue emits the current values on subscription, so this runs once at load
            // when the presentations are already visible. Each later change of visibility or data
            // view mode runs it again, 100 ms after the change, on the UI scheduler; changes while
            // not visible are filtered out.
            AddRxDisposable(
                _DataContext.WhenAnyValue(vm => vm.IsPresentatonsVisible, vm => vm.SelectedDataViewMode)
                            .Where(x => x.Item1)
                            .Delay(TimeSpan.FromMilliseconds(100.0))
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(_ => SetFocusOnListView())
            );

            // Any change to one of the five header label properties rewrites all five grid column
            // headers at once.
            AddRxDisposable(
                _DataContext.WhenAnyValue(vm => vm.MediaNameHeaderLabel,
                                          vm => vm.PresentationProductHeaderLabel,
                                          vm => vm.PresentationDownloadStatusHeaderLabel,
                                          vm => vm.PresentationStatusHeaderLabel,
                                          vm => vm.PresentationLastOpenedHeaderLabel)
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(_ => SetDataGridHeaders()));

            // IsFavoritesEnabled only triggers the refresh; SetDataGridHeadersVisibility reads
            // just the status flag and the navigation mode.
            AddRxDisposable(
                _DataContext.WhenAnyValue(vm => vm.IsStatusColumnEnabled, vm => vm.IsFavoritesEnabled, vm => vm.SelectedNavigationViewMode)
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(_ => SetDataGridHeadersVisibility()));

            // Keeps the sort arrows in the grid headers in step with the view model, including
            // sorts started from the view model rather than by a header click.
            AddRxDisposable(
                _DataContext.WhenAnyValue(vm => vm.SortColumn, vm => vm.IsSortDescending)
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(_ => UpdateDataGridHeadersSorting()));

            // Pushes the view model's current presentation into whichever control matches the data
            // view mode; UpdateSelection does nothing while _suppressSelectionChanged is set.
            AddRxDisposable(
                _DataContext.WhenAnyValue(vm => vm.SelectedPresentation)
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(x => UpdateSelection(x)));

            // Switching navigation mode, for example into Favorites, changes which static column
            // the admin columns follow, so the columns are rebuilt.
            AddRxDisposable(
                _DataContext.WhenAnyValue(vm => vm.SelectedNavigationViewMode)
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(_ => UpdateDataGridAdminColumns()));

            // When find mode ends while the grid still shows the placeholder list, the binding to
            // FinalPresentations is restored here; BindPresentationsDataGridItemsSource itself
            // does nothing while find mode is on.
            AddRxDisposable(
                _DataContext.WhenAnyValue(vm => vm.IsFindPresentationMode)
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Subscribe(_ =>
                            {
                                if (ReferenceEquals(PresentationsListView.ItemsSource, _dummyList) && !_DataContext.IsFindPresentationMode)
                                {
                                    BindPresentationsDataGridItemsSource();
                                }
                            }));

            // DistinctUntilChanged followed by Skip(1) drops the value emitted at subscription,
            // and the Where keeps only false, so selection is restored just when suppression goes
            // from true back to false. No ObserveOn is applied, so the restore runs on whatever
            // thread raises the property change.
            AddRxDisposable(
                _DataContext.WhenAnyValue(vm => vm.SupressSelectionChanged)
                            .DistinctUntilChanged()
                            .Skip(1)
                            .Where(x => !x)
                            .Subscribe(_ => RestoreSelectedItemsAfterTabSelectionChanged()));

            // Unsubscribing first keeps a single registration of the handler when Loaded runs
            // again for the same instance.
            _eventAggregator!.GetEvent<ReloadAdminColumnsEvent>().Unsubscribe(UpdateDataGridAdminColumns);
            _eventAggregator!.GetEvent<ReloadAdminColumnsEvent>().Subscribe(UpdateDataGridAdminColumns);
        }
    }

    /// <summary>
    /// Routes by data view mode; any other mode, or a null _DataContext, leaves both controls
    /// untouched.
    /// </summary>
    void UpdateSelection(IMediaLibraryClmPresentationViewModel selectedPresentation)
    {
        if (_suppressSelectionChanged)
        {
            return;
        }

        if (_DataContext?.SelectedDataViewMode == DataViewMode.TileView)
        {
            UpdateSelectedPresentationInItemsView(selectedPresentation);
        }
        else if (_DataContext?.SelectedDataViewMode == DataViewMode.ListView)
        {
            UpdateSelectedPresentationInListView(selectedPresentation);
        }
    }

    /// <summary>
    /// Mirrors the view model's selection into the tile ItemsView, which is addressed by index
    /// rather than by item. It returns early outside tile mode, for a null presentation, or when
    /// ItemsSource is not an IList of presentation view models.
    /// </summary>
    private void UpdateSelectedPresentationInItemsView(IMediaLibraryClmPresentationViewModel selectedPresentation)
    {
        if (_DataContext?.SelectedDataViewMode != DataViewMode.TileView)
        {
            return;
        }

        if (selectedPresentation == null)
        {
            return;
        }

        if (PresentationsWrapPanel.ItemsSource is not IList<IMediaLibraryClmPresentationViewModel> items)
        {
            return;
        }

        // Skip if nothing actually changes
        var existingSelectedPresentations = _DataContext!.SelectedPresentations?.OfType<IMediaLibraryClmPresentationViewModel>()
                                                                                .ToList() ?? [];
        var newSelectedPresentations = PresentationsWrapPanel.SelectedItems
                                                             .OfType<IMediaLibraryClmPresentationViewModel>()
                                                             .ToList();

        // Nothing is done when the panel's SelectedItem has the same PresId, both selections have
        // the same size, and no PresId in the panel's selection is missing from the view model's.
        // For example, panel {A,B} with A current against view model {A,B} with A returns here;
        // panel {A} against view model {A,B} goes on.
        if (PresentationsWrapPanel.SelectedItem is IMediaLibraryClmPresentationViewModel
                                                    { PresId: var selectedItemPresId } &&
            selectedItemPresId == selectedPresentation.PresId &&
            newSelectedPresentations.Count == existingSelectedPresentations.Count &&
            !newSelectedPresentations.Select(x => x.PresId)
                                     .Except(existingSelectedPresentations.Select(x => x.PresId))
                                     .Any())
        {
            return;
        }

        try
        {
            // Every Select and Deselect below raises the panel's SelectionChanged; the flag makes
            // that handler skip those events.
            _suppressSelectionChanged = true;

            // IndexOf compares by the list's equality, so the exact instance, or an equal one,
            // must be in ItemsSource; -1 selects nothing.
            var selectNewIdx = items.IndexOf(selectedPresentation);

            if (selectNewIdx >= 0)
            {
                PresentationsWrapPanel.Select(selectNewIdx);
            }

            //Multi Select all selected indices
            if (PresentationsWrapPanel.SelectionMode != ItemsViewSelectionMode.Single)
            {
                // Loops over the view model's selection and adds each presentation whose PresId
                // was not in the panel's selection snapshot taken before the first Select; in
                // Single mode this block is skipped, so only selectedPresentation is selected.
                foreach (var newSelectedPresentation in existingSelectedPresentations)
                {
                    if (!newSelectedPresentations.Any(p => p.PresId == newSelectedPresentation.PresId))
                    {
                        selectNewIdx = items.IndexOf(newSelectedPresentation);

                        if (selectNewIdx >= 0)
                        {
                            PresentationsWrapPanel.Select(selectNewIdx);
                        }
                    }
                }

                // Due to the multi select panning when the user opts out of the selection, we need to deselect the unwanted items
                foreach (var existingSelectedPresentation in PresentationsWrapPanel.SelectedItems
                                                                                   .OfType<IMediaLibraryClmPresentationViewModel>()
                                                                                   .ToList())
                {
                    // After the adds, any item still selected in the panel whose own IsSelected
                    // flag is false is deselected by index, so the panel ends up matching the view
                    // models' IsSelected flags.
                    if (!existingSelectedPresentation.IsSelected)
                    {
                        selectNewIdx = items.IndexOf(existingSelectedPresentation);

                        if (selectNewIdx >= 0)
                        {
                            PresentationsWrapPanel.Deselect(selectNewIdx);
                        }
                    }
                }

                // The resulting panel selection is reported back so the view model's list reflects
                // what the panel really holds. The suppression flag is set at this point, so this
                // is the only report for these changes.
                if (PresentationsWrapPanel.SelectedItem is IMediaLibraryClmPresentationViewModel selectedPresentationInItemsWrapPanel)
                {
                    var selectedPresentations = PresentationsWrapPanel.SelectedItems
                                                                      ?.OfType<IMediaLibraryClmPresentationViewModel>()
                                                                      .ToList();

                    _DataContext?.OnSelectedPresentationsChanged(selectedPresentations, selectedPresentationInItemsWrapPanel);
                }
            }
        }
        finally
        {
            // The flag is not cleared inline; the reset is handed to MainWindow.ForceOnUILow, and
            // while it stays set both UpdateSelection and the SelectionChanged handlers return
            // early.
            MainWindow?.ForceOnUILow(() => _suppressSelectionChanged = false);
        }
    }

    /// <summary>
    /// List counterpart of UpdateSelectedPresentationInItemsView; the DataGrid is addressed through
    /// SelectedItem and SelectedItems instead of indexes.
    /// </summary>
    private void UpdateSelectedPresentationInListView(IMediaLibraryClmPresentationViewModel selectedPresentation)
    {
        if (_DataContext?.SelectedDataViewMode != DataViewMode.ListView)
        {
            return;
        }

        if (selectedPresentation == null)
        {
            return;
        }

        if (PresentationsListView.ItemsSource is not IEnumerable<IMediaLibraryClmPresentationViewModel> items)
        {
            return;
        }

        // Skip if nothing actually changes
        var existingSelectedPresentations = _DataContext.SelectedPresentations?.OfType<IMediaLibraryClmPresentationViewModel>()
                                                                                .ToList() ?? [];
        var newSelectedPresentations = PresentationsListView.SelectedItems
                                                            .OfType<IMediaLibraryClmPresentationViewModel>()
                                                            .ToList();

        // Same no-change test as the tile variant: same current PresId, same count and no new
        // PresId, so a selection that already matches is not rebuilt.
        if (PresentationsListView.SelectedItem is IMediaLibraryClmPresentationViewModel { PresId: var selectedItemPresId } &&
            selectedItemPresId == selectedPresentation.PresId &&
            newSelectedPresentations.Count == existingSelectedPresentations.Count &&
            !newSelectedPresentations.Select(x => x.PresId)
                                     .Except(existingSelectedPresentations.Select(x => x.PresId))
                                     .Any())
        {
            return;
        }

        try
        {
            _suppressSelectionChanged = true;

            // Any selection mode other than Single or Extended falls through the switch and only
            // sets and clears the suppression flag.
            switch (PresentationsListView.SelectionMode)
            {
                case DataGridSelectionMode.Single:
                {
                    PresentationsListView.SelectedItem = selectedPresentation;

                    break;
                }

                case DataGridSelectionMode.Extended:
                {
                    // Items are matched by PresId, so the grid receives its own ItemsSource
                    // instances even when the view model holds other objects with the same PresId.
                    // ToDictionary throws ArgumentException if two items share a PresId.
                    var itemsLookup = items.ToDictionary(x => x.PresId, x => x);

                    // Clearing and re-adding replaces the whole grid selection with the view
                    // model's list; presentations no longer in ItemsSource are dropped silently.
                    PresentationsListView.SelectedItems.Clear();

                    foreach (var existingSelectedPresentation in existingSelectedPresentations)
                    {
                        if (itemsLookup.TryGetValue(existingSelectedPresentation.PresId, out var item))
                        {
                            PresentationsListView.SelectedItems.Add(item);
                        }
                    }

                    // Reported only when the rebuilt selection leaves a current item; an empty
                    // result makes no call.
                    if (PresentationsListView.SelectedItem is IMediaLibraryClmPresentationViewModel selectedPresentationInListView)
                    {
                        var selectedPresentations = PresentationsListView.SelectedItems
                                                                         .OfType<IMediaLibraryClmPresentationViewModel>()
                                                                         .ToList();
                        _DataContext.OnSelectedPresentationsChanged(selectedPresentations, selectedPresentationInListView);
                    }

                    break;
                }
            }
        }
        finally
        {
            MainWindow?.ForceOnUILow(() => _suppressSelectionChanged = false);
        }
    }

    /// <summary>
    /// Only the Prism event and the _rxDisposables subscriptions are released here; the
    /// DataContextChanged subscriptions live on in their own fields.
    /// </summary>
    private void MediaLibraryView_Unloaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        _eventAggregator!.GetEvent<ReloadAdminColumnsEvent>().Unsubscribe(UpdateDataGridAdminColumns);

        CleanupRxDisposables();
    }

    /// <summary>
    /// StatusColumn follows IsStatusColumnEnabled directly. DownloadStatusColumn is collapsed only
    /// in Downloads navigation mode and is visible in every other mode, including when
    /// SelectedNavigationViewMode is null.
    /// </summary>
    private void SetDataGridHeadersVisibility()
    {
        if (_DataContext != null)
        {
            StatusColumn.Visibility = _DataContext.IsStatusColumnEnabled ? Visibility.Visible : Visibility.Collapsed;

            bool hasDownloadProperty = _DataContext.SelectedNavigationViewMode?.Mode == Tortenex.CrmDesktop.Common.Features.NavigationPaneViewModes.Downloads;
            DownloadStatusColumn.Visibility = hasDownloadProperty ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    /// <summary>
    /// Column headers are set from code rather than bound, so the label subscription in Loaded must
    /// have run for them to update.
    /// </summary>
    private void SetDataGridHeaders()
    {
        if (_DataContext != null)
        {
            NameColumn.Header           = _DataContext.MediaNameHeaderLabel;
            ProductColumn.Header        = _DataContext.PresentationProductHeaderLabel;
            DownloadStatusColumn.Header = _DataContext.PresentationDownloadStatusHeaderLabel;
            StatusColumn.Header         = _DataContext.PresentationStatusHeaderLabel;
            LastOpenedColumn.Header     = _DataContext.PresentationLastOpenedHeaderLabel;
        }
    }

    private void SetFocusOnListView()
    {
    }

    /// <summary>
    /// Reacts to a DataContext of the concrete MediaLibraryViewModel type only. Each call disposes
    /// the previous two subscriptions before making new ones, so a view model that is swapped
    /// repeatedly keeps just one pair. Any exception while subscribing is swallowed.
    /// </summary>
    private void PresentationListView_DataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
    {
        try
        {
            if (base.DataContext is MediaLibraryViewModel vm)
            {
                _onScrollListToTopToggleDisposable?.Dispose();
                // ScrollListToTopToggle is only watched for changes; every new value, whether true
                // or false, scrolls both controls back to the top.
                _onScrollListToTopToggleDisposable = vm.WhenAnyValue(x => x.ScrollListToTopToggle)
                                                       .ObserveOn(RxApp.MainThreadScheduler)
                                                       .Subscribe(_ => ScrollListviewsToTop());

                // A change of data view mode reselects the view model's presentations in the
                // control being shown, since each control keeps its own selection.
                _onSelectedDataViewModeDisposable?.Dispose();
                _onSelectedDataViewModeDisposable = vm.WhenAnyValue(x => x.SelectedDataViewMode)
                                                      .ObserveOn(RxApp.MainThreadScheduler)
                                                      .Subscribe(_ => RestoreSelectedItems());
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Scrolls both the grid and the tile panel to offset 0 through their first ScrollViewer
    /// descendant; a control without one is skipped, and any exception is swallowed.
    /// </summary>
    private void ScrollListviewsToTop()
    {
        DispatcherHelper.CheckBeginInvokeOnUi(() =>
        {
            try
            {
                // Scroll the data grid if has scroll bar
                var dataGridScrollViewer = PresentationsListView.GetFirstDescendantOfType<ScrollViewer>();

                if (dataGridScrollViewer != null)
                {
                    dataGridScrollViewer.ScrollToVerticalOffset(0);
                }

                // Scroll the items ItemsViewpanel if has scrollbar
                dataGridScrollViewer = PresentationsWrapPanel.GetFirstDescendantOfType<ScrollViewer>();

                if (dataGridScrollViewer != null)
                {
                    dataGridScrollViewer.ScrollToVerticalOffset(0);
                }
            }
            catch (Exception)
            {
            }
        });
    }

    /// <summary>
    /// Reports grid selection to the view model only in list mode and only when neither the view
    /// model nor this view is suppressing selection events.
    /// </summary>
    private void PresentationsListView_SelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
    {
        if (_DataContext?.SelectedDataViewMode != DataViewMode.ListView)
        {
            return;
        }

        // SupressSelectionChanged is the view model's own flag; when it goes back to false, the
        // Loaded subscription restores the selection through
        // RestoreSelectedItemsAfterTabSelectionChanged.
        if (_DataContext.SupressSelectionChanged || _suppressSelectionChanged)
        {
            return;
        }

        var selectedPresentations = PresentationsListView.SelectedItems?.OfType<IMediaLibraryClmPresentationViewModel>()
                                                                       .ToList();
        var selectedPresentation = PresentationsListView.SelectedItem as MediaLibraryClmPresentationViewModel;

        _DataContext?.OnSelectedPresentationsChanged(selectedPresentations, selectedPresentation);
    }

    /// <summary>
    /// Output is 0 whenever the method returns false, so callers must check the result before using
    /// the index.
    /// </summary>
    private bool TryGetSelectedPresentationIndex(out int presentationIndex)
    {
        presentationIndex = 0;

        // Succeeds only when GetPresentationIndexes returns exactly one index for the current
        // presentation; zero matches, or more than one, give false.
        if ((base.DataContext is IMediaLibraryViewModel dataContext) && (dataContext.SelectedPresentation is { } selectedPresentation) &&
            (dataContext.GetPresentationIndexes([selectedPresentation]) is { Count: 1 } presentationIndexes))
        {
            presentationIndex = presentationIndexes.First();

            return true;
        }

        return false;
    }

    /// <summary>
    /// Reapplies the view model's selection to the control for the current data view mode, taking
    /// SelectedPresentations for multi-select and SelectedPresentation for single select.
    /// </summary>
    private void RestoreSelectedItems()
    {
        if (base.DataContext is IMediaLibraryViewModel dataContext)
        {
            var selectedPresentations = dataContext.SelectedPresentations;
            var selectedPresentation  = dataContext.SelectedPresentation;

            switch (dataContext.SelectedDataViewMode)
            {
                case DataViewMode.TileView:
                    switch (PresentationsWrapPanel.SelectionMode)
                    {
                        case ItemsViewSelectionMode.Single:
                            if (TryGetSelectedPresentationIndex(out var presentationIndex))
                            {
                                PresentationsWrapPanel.Select(presentationIndex);
                            }

                            break;

                        case ItemsViewSelectionMode.Extended:
                            if (PresentationsWrapPanel.ItemsSource is IEnumerable<IMediaLibraryClmPresentationViewModel> tileViewItems)
                            {
                                PresentationsWrapPanel.DeselectAll();
                                // RemoveAll is called on the list returned by
                                // SelectedPresentations, dropping entries that are not in the tile
                                // source before their indexes are looked up.
                                selectedPresentations.RemoveAll(x => !tileViewItems.Contains(x));

                                // DeselectAll above makes the result hold only these indexes; each
                                // index from GetPresentationIndexes is passed to Select.
                                dataContext.GetPresentationIndexes(selectedPresentations)
                                           .ForEach(PresentationsWrapPanel.Select);
                            }

                            break;
                    }

                    break;

                case DataViewMode.ListView:
                    // The find-results list is set by single SelectedItem even though it can be
                    // multi-select; only the grid rebuilds a multi-selection.
                    if (dataContext.IsToShowFindPresentationListView)
                    {
                        FindPresListView.SelectedItem = selectedPresentation;
                    }
                    else
                    {
                        switch (PresentationsListView.SelectionMode)
                        {
                            case DataGridSelectionMode.Single:
                                PresentationsListView.SelectedItem = selectedPresentation;

                                break;

                            case DataGridSelectionMode.Extended:
                                if (PresentationsListView.ItemsSource is IEnumerable<IMediaLibraryClmPresentationViewModel> listViewItems)
                                {
                                    // Items are matched with List.Contains, so view-model entries
                                    // that do not compare equal to an ItemsSource item are left
                                    // unselected.
                                    PresentationsListView.SelectedItems.Clear();
                                    var listView = listViewItems.ToList();

                                    selectedPresentations.ForEach(selectedItem =>
                                    {
                                        if (listView.Contains(selectedItem))
                                        {
                                            PresentationsListView.SelectedItems.Add(selectedItem);
                                        }
                                    });
                                }

                                break;
                        }
                    }

                    break;
            }
        }
    }

    // Restore the selected items when switching tabs
    public void RestoreSelectedItemsAfterTabSelectionChanged()
    {
        // Unlike RestoreSelectedItems, this requires the concrete MediaLibraryViewModel, because
        // the selection is taken from FinalPresentations items whose IsSelected flag is true
        // rather than from SelectedPresentations.
        if (base.DataContext is not MediaLibraryViewModel dataContext)
            return;

        // A null FinalPresentations gives an empty list, so in Extended mode every selection is
        // cleared and nothing is added.
        var selectedPresentations = dataContext.FinalPresentations
                                               ?.Where(x => x.IsSelected)
                                               .ToList() ?? [];
        var selectedPresentation = dataContext.SelectedPresentation;

        switch (dataContext.SelectedDataViewMode)
        {
            case DataViewMode.TileView:
                switch (PresentationsWrapPanel.SelectionMode)
                {
                    case ItemsViewSelectionMode.Single:
                        if (TryGetSelectedPresentationIndex(out var presentationIndex))
                        {
                            PresentationsWrapPanel.Select(presentationIndex);
                        }

                        break;

                    case ItemsViewSelectionMode.Extended:
                        if (PresentationsWrapPanel.ItemsSource is IEnumerable<IMediaLibraryClmPresentationViewModel> tileViewItems)
                        {
                            PresentationsWrapPanel.DeselectAll();
                            selectedPresentations.RemoveAll(x => !tileViewItems.Contains(x));

                            dataContext.GetPresentationIndexes(selectedPresentations)
                                       .ForEach(PresentationsWrapPanel.Select);
                        }

                        break;
                }

                break;

            case DataViewMode.ListView:
                if (dataContext.IsToShowFindPresentationListView)
                {
                    FindPresListView.SelectedItem = selectedPresentation;
                }
                else
                {
                    switch (PresentationsListView.SelectionMode)
                    {
                        case DataGridSelectionMode.Single:
                            PresentationsListView.SelectedItem = selectedPresentation;

                            break;

                        case DataGridSelectionMode.Extended:
                            if (PresentationsListView.ItemsSource is IEnumerable<IMediaLibraryClmPresentationViewModel> listViewItems)
                            {
                                PresentationsListView.SelectedItems.Clear();
                                var listView = listViewItems.ToList();

                                selectedPresentations.ForEach(selectedItem =>
                                {
                                    if (listView.Contains(selectedItem))
                                    {
                                        PresentationsListView.SelectedItems.Add(selectedItem);
                                    }
                                });
                            }

                            break;
                    }
                }

                break;
        }
    }

    /// <summary>
    /// Handled keys stop the grid's own handling. Ctrl+A is blocked only with Control alone, while
    /// Shift+Home and Shift+End are blocked whenever Shift is among the modifiers.
    /// </summary>
    private void PresentationsListView_PreviewKeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == Windows.System.VirtualKey.A &&
            Keyboard.Modifiers == ModifierKeys.Control)
        {
            // Do not select all when pressing Ctrl+A
            e.Handled = true;
        }

        if (e.Key == Windows.System.VirtualKey.Home &&
            Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
        {
            // Do not mass selection when pressing Shift+Home
            e.Handled = true;
        }

        if (e.Key == Windows.System.VirtualKey.End &&
            Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
        {
            // Do not mass selection when pressing Shift+End
            e.Handled = true;
        }

        // Only open the presentation when pressing only Enter - no other modifiers
        if (e.Key == Windows.System.VirtualKey.Enter && Keyboard.Modifiers == ModifierKeys.None)
        {
            // Enter with no modifiers is handled here in every case, so the grid never gets it;
            // the presentation is shared only when the command allows it.
            e.Handled = true;

            // Instead of on double click call on presentations share

            if (_DataContext.Share.CanExecute.FirstAsync()
                            .Wait())
            {
                // FirstAsync().Wait() above blocks until the Share command's CanExecute stream
                // produces its first value, and Execute is subscribed only to start it; its result
                // is ignored.
                _DataContext.Share.Execute()
                            .Subscribe();
            }
        }
    }

    /// <summary>
    /// Columns without a Tag cannot be sorted from the header, since the Tag string is the sort key
    /// sent to the view model.
    /// </summary>
    private void PresentationsListView_Sorting(object sender, DataGridColumnEventArgs e)
    {
        if (e.Column.Tag != null)
        {
            // The flag is computed from the direction the column shows before the click: Ascending
            // gives true, while Descending or no direction gives false. The arrows are then
            // redrawn from the view model by UpdateDataGridHeadersSorting.
            _DataContext.Sort.Execute(new SortData(e.Column.Tag.ToString(), e.Column.SortDirection.HasValue && e.Column.SortDirection.GetValueOrDefault() != DataGridSortDirection.Descending));
        }
    }

    /// <summary>
    /// Exactly one column, the one whose Tag matches SortColumn, shows an arrow; every other
    /// column's direction is reset to null.
    /// </summary>
    private void UpdateDataGridHeadersSorting()
    {
        if (_DataContext == null) return;

        foreach (var column in PresentationsListView.Columns)
        {
            if ((column.Tag != null) && (column.Tag.ToString() == _DataContext.SortColumn))
            {
                column.SortDirection = _DataContext.IsSortDescending ? DataGridSortDirection.Descending : DataGridSortDirection.Ascending;
            }
            else
            {
                column.SortDirection = null;
            }
        }
    }

    /// <summary>
    /// The tooltip exists only while the text is cut off; null removes it again when the TextBlock
    /// grows wide enough.
    /// </summary>
    private void TextBlock_IsTextTrimmedChanged(Microsoft.UI.Xaml.Controls.TextBlock sender, Microsoft.UI.Xaml.Controls.IsTextTrimmedChangedEventArgs args)
    {
        ToolTipService.SetToolTip(sender, sender.IsTextTrimmed ? sender.Text : null);
    }

    /// <summary>
    /// Only a mouse press with no modifier keys is considered, so Ctrl or Shift clicks keep the
    /// grid's normal multi-select behaviour.
    /// </summary>
    private void PresentationsListView_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        if (e.Pointer.PointerDeviceType == PointerDeviceType.Mouse && e.KeyModifiers == Windows.System.VirtualKeyModifiers.None)
        {
            var pointerPoint = e.GetCurrentPoint(sender as UIElement);

            // A left press returns here; only a right press goes on to change the selection.
            if (!pointerPoint.Properties.IsRightButtonPressed)
            {
                return;
            }

            // A right-click on an unselected row makes that row the single selection before the
            // context menu opens; a right-click inside an existing selection keeps the whole
            // selection.
            var clickedItem  = TryFindParent<DataGridRow>(e.OriginalSource);

            if (clickedItem != null)
            {
                var presentation = clickedItem.DataContext as MediaLibraryClmPresentationViewModel;
                if (presentation != null && !presentation.IsSelected)
                {
                    PresentationsListView.SelectedItem = presentation;
                }
            }
        }
    }

    /// <summary>
    /// Tile counterpart of the grid pointer handler, with one extra branch for a plain left-click.
    /// </summary>
    private void PresentationsWrapPanel_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        if (e.Pointer.PointerDeviceType == PointerDeviceType.Mouse && e.KeyModifiers == Windows.System.VirtualKeyModifiers.None)
        {
            var pointerPoint = e.GetCurrentPoint(sender as UIElement);

            if (pointerPoint.Properties.IsRightButtonPressed)
            {
                var clickedItem = TryFindParent<ItemContainer>(e.OriginalSource);

                if (clickedItem != null)
                {
                    var presentation = clickedItem.DataContext as MediaLibraryClmPresentationViewModel;

                    if (presentation != null && !presentation.IsSelected)
                    {
                        // The tile panel has no SelectedItem setter here, so the clicked
                        // presentation is mapped to its index; if no index is found, the panel is
                        // left with nothing selected.
                        PresentationsWrapPanel.DeselectAll();
                        var presIndexes = _DataContext.GetPresentationIndexes(new List<IMediaLibraryClmPresentationViewModel>(new[]
                                                                      {
                                                                          presentation
                                                                      }));

                        if (presIndexes.Any())
                        {
                            PresentationsWrapPanel.Select(presIndexes.First());
                        }
                    }
                }
            }
            else if (pointerPoint.Properties.IsLeftButtonPressed)
            {
                var originalSource = e.OriginalSource as FrameworkElement;

                if (originalSource != null)
                {
                    var presentationVm = originalSource.DataContext as IMediaLibraryClmPresentationViewModel;

                    if (presentationVm != null)
                    {
                        var selectedPresentations = PresentationsWrapPanel.SelectedItems?.OfType<IMediaLibraryClmPresentationViewModel>()
                                                                                         .ToList();

                        // A plain left-click on a tile that is part of a multi-selection of two or
                        // more clears the panel and tells the view model that only this
                        // presentation is current, with an empty selection list.
                        if (selectedPresentations is { Count: > 1 } &&
                            selectedPresentations.Contains(presentationVm))
                        {
                            PresentationsWrapPanel.DeselectAll();
                            _DataContext?.OnSelectedPresentationsChanged(new List<IMediaLibraryClmPresentationViewModel> { }, presentationVm);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks up the visual tree starting with the element itself, so a control of type T passed in
    /// is returned directly; null means no ancestor of that type was found.
    /// </summary>
    public static T FindParent<T>(DependencyObject childElement) where T : Microsoft.UI.Xaml.Controls.Control
    {
        DependencyObject parent = childElement;

        while (parent != null)
        {
            if (parent is T currentParent)
            {
                return currentParent;
            }

            parent = VisualTreeHelper.GetParent(parent);
        }

        return null;
    }

    /// <summary>
    /// Opens a presentation only when the double-tapped row is already selected, so a double tap
    /// that lands on an unselected row does nothing.
    /// </summary>
    private void PresentationsListView_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        var clickedItem = TryFindParent<DataGridRow>(e.OriginalSource);

        if (clickedItem != null)
        {
            var presentation = clickedItem.DataContext as MediaLibraryClmPresentationViewModel;
            if (presentation != null && presentation.IsSelected)
            {
                presentation.OnDoubleClickCommand.Execute(null);
            }
        }
    }

    /// <summary>
    /// Runs the row's unload command when the grid unloads a row. The cast throws
    /// InvalidCastException for any other non-null DataContext type; a null DataContext is skipped.
    /// </summary>
    private void PresentationsListView_UnloadingRow(object sender, DataGridRowEventArgs e)
    {
        var presentation = (MediaLibraryClmPresentationViewModel)e.Row.DataContext;
        presentation?.OnUnloadedCommand.Execute(null);
    }

    private void PresentationsListView_ColumnReordered(object sender, DataGridColumnEventArgs e)
    {
        // Keeps the last two columns at the end. With 8 columns, a column dropped at display index
        // 6 or 7 is moved back to index 5; grids with fewer than 3 columns are not changed.
        if (PresentationsListView.Columns.Count >= 3 && e.Column.DisplayIndex >= PresentationsListView.Columns.Count - 2)
        {
            e.Column.DisplayIndex = PresentationsListView.Columns.Count - 3;
        }
    }

    /// <summary>
    /// The view model fills the flyout's items each time it opens, so the menu reflects the
    /// selection at that moment.
    /// </summary>
    private void MenuFlyout_Opening(object sender, object e)
    {
        var flyout = (MenuFlyout)sender;
        if (flyout is { })
        {
            _DataContext.InitContextMenu(flyout);
        }
    }

    /// <summary>
    /// Resolved from the service locator on every access; it is null when the registered window is
    /// not a WindowBase, and callers use ?. so deferred work is then skipped.
    /// </summary>
    private Tortenex.CrmDesktop.Views.Windows.WindowBase MainWindow => ServiceLocator.Current.GetInstance<IMediaLibraryWindow>() as WindowBase;

    /// <summary>
    /// A tile double tap opens the presentation only if it is already selected; the event is marked
    /// handled as soon as the open is scheduled.
    /// </summary>
    private void PresentationsWrapPanel_OnDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        var clickedItem = TryFindParent<ItemContainer>(e.OriginalSource);

        if (clickedItem != null)
        {
            var presentation = clickedItem.DataContext as MediaLibraryClmPresentationViewModel;
            if (presentation != null && presentation.IsSelected)
            {
                MainWindow?.ForceOnUILow(async () =>
                {
                    // Due to the fact that the OnPointerPressed fires at the same time the OnDoubleTapped event, we need to delay the execution, to allow the selecteditems event to be triggered        
                    await Task.Delay(500);
                    presentation.OnDoubleClickCommand.Execute(null);
                });
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// Accepts the untyped OriginalSource of routed events; anything that is not a DependencyObject
    /// gives null instead of throwing.
    /// </summary>
    public static T TryFindParent<T>(object childElement) where T : Microsoft.UI.Xaml.Controls.Control
    {

        if (childElement is not DependencyObject depObj)
            return null;

        return FindParent<T>(depObj);
    }

    /// <summary>
    /// Tile counterpart of PresentationsListView_SelectionChanged; the three checks keep
    /// programmatic selection from being reported back to the view model.
    /// </summary>
    private void PresentationsWrapPanel_SelectionChanged(ItemsView sender, ItemsViewSelectionChangedEventArgs args)
    {
        if (_DataContext?.SelectedDataViewMode != DataViewMode.TileView)
        {
            return;
        }

        if (_suppressSelectionChanged)
        {
            return;
        }

        if (_DataContext.SupressSelectionChanged)
        {
            return;
        }

        // Stays null when the panel has no current item, for example after DeselectAll, and null
        // is then passed on as the current presentation.
        IMediaLibraryClmPresentationViewModel selectedPresentation = null;

        if (sender.SelectedItem is IMediaLibraryClmPresentationViewModel presentation)
        {
            selectedPresentation = presentation;
        }

        var selectedPresentations = PresentationsWrapPanel.SelectedItems?.OfType<IMediaLibraryClmPresentationViewModel>()
                                                                         .ToList();

        _DataContext?.OnSelectedPresentationsChanged(selectedPresentations, selectedPresentation);
    }

    /// <summary>
    /// Two layouts are used. With admin-defined columns every static column sizes to its header
    /// with a fixed minimum; without them the columns share the width by star weights.
    /// </summary>
    private void SetDataGridColumnsWidth()
    {
        var adminDefinedColumns = ServiceLocator.Current.GetInstance<IAdminDefinedColumnsService>();

        if (adminDefinedColumns.AdminDefinedColumns?.Any() == true)
        {
            SetDataGridColumnProperties(NameColumn, new DataGridLength(1, DataGridLengthUnitType.SizeToHeader), 200);
            SetDataGridColumnProperties(ProductColumn, new DataGridLength(1, DataGridLengthUnitType.SizeToHeader), 200);
            SetDataGridColumnProperties(DownloadStatusColumn, new DataGridLength(1, DataGridLengthUnitType.SizeToHeader), 200);
            SetDataGridColumnProperties(StatusColumn, new DataGridLength(1, DataGridLengthUnitType.SizeToHeader), 160);
            SetDataGridColumnProperties(LastOpenedColumn, new DataGridLength(1, DataGridLengthUnitType.SizeToHeader), 160);

            // Only the last column is widened to 300 pixels, and only when it is a template column
            // whose Tag equals an admin-defined column's Name.
            var lastColumn = PresentationsListView.Columns.Last();

            if (lastColumn is DataGridTemplateColumn templateColumn && adminDefinedColumns.AdminDefinedColumns.Any(x => object.Equals(x.Name, templateColumn.Tag)))
            {
                SetDataGridColumnProperties(templateColumn, new DataGridLength(300, DataGridLengthUnitType.Pixel), 200);
            }

            AdjustColumnMaxWidths();
        }
        else
        {
            // Star weights 2.15, 1, 1.15, 1 and 1 add up to 6.3. With 630 pixels left for these
            // columns that is 100 pixels per star: Name 215, DownloadStatus 115, and 100 for each
            // of the other three, but never below the 100-pixel minimum.
            SetDataGridColumnProperties(NameColumn, new DataGridLength(2.15, DataGridLengthUnitType.Star), 100);
            SetDataGridColumnProperties(ProductColumn, new DataGridLength(1, DataGridLengthUnitType.Star), 100);
            SetDataGridColumnProperties(DownloadStatusColumn, new DataGridLength(1.15, DataGridLengthUnitType.Star), 100);
            SetDataGridColumnProperties(StatusColumn, new DataGridLength(1, DataGridLengthUnitType.Star), 100);
            SetDataGridColumnProperties(LastOpenedColumn, new DataGridLength(1, DataGridLengthUnitType.Star), 100);
        }
    }

    private void SetDataGridColumnProperties(DataGridColumn column, DataGridLength width, double minWidth)
    {
        column.Width    = width;
        column.MinWidth = minWidth;
    }

    /// <summary>
    /// Limits how wide the Name column can grow when size-to-header columns are in use. It is
    /// called after the widths are set and again on each grid resize, and any exception is
    /// swallowed.
    /// </summary>
    private void AdjustColumnMaxWidths()
    {
        try
        {
            if (PresentationsListView == null)
                return;

            // ActualWidth is 0 before layout, so nothing is capped until the grid has been
            // measured.
            var listWidth = PresentationsListView.ActualWidth;

            if (listWidth > 0)
            {
                // Cap the Name column relative to the width of the list
                var nameMaxWidth = listWidth - ThumbColumn.ActualWidth - ProductColumn.ActualWidth / 2.0;

                // Example: a 1000-pixel grid with an 80-pixel thumbnail column and a 200-pixel
                // product column caps Name at 1000 − 80 − 100 = 820. A result of 0 or less keeps
                // the existing MaxWidth.
                if (nameMaxWidth > 0)
                {
                    NameColumn.MaxWidth = nameMaxWidth;
                }
            }
        }
        catch
        {
            // ignore
        }
    }

    /// <summary>
    /// Builds the cell template for a URL field at runtime, because the field name is known only
    /// from the admin-defined column list.
    /// </summary>
    private DataTemplate CreateHyperlinkTemplate(string fieldName)
    {
        // In this $$ raw string only doubled braces interpolate, so {{fieldName}} inserts the name
        // and single braces stay XAML markup extensions. With fieldName Region the parameter reads
        // ConverterParameter=Region. The name is inserted bare, so it must parse as a
        // markup-extension parameter.
        return (DataTemplate)XamlReader.Load($$"""
                                                                   <DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
                                                                                                  xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'
                                                                                                  xmlns:local='using:MelneDor.HostApp.Presentation.Views'>
                                                                                       <Grid Style='{StaticResource DataGridTemplateColumnRootGridStyle}'>
                                                                                           <Grid.Resources>
                                                                                               <local:DynamicFieldDataValueConverter x:Key='DynamicFieldDataValueConverter' />
                                                                                               <local:DynamicFieldLinkToNavigateUriConverter x:Key='DynamicFieldLinkToNavigateUriConverter' />
                                                                                           </Grid.Resources>
                                                                                           <HyperlinkButton Content='{Binding DynamicDataCache, Converter={StaticResource DynamicFieldDataValueConverter}, ConverterParameter={{fieldName}}}'
                                                                                                            NavigateUri='{Binding DynamicDataCache, Converter={StaticResource DynamicFieldLinkToNavigateUriConverter}, ConverterParameter={{fieldName}}}'>
                                                                                               <ToolTipService.ToolTip>
                                                                                                   <ToolTip Content='{Binding DynamicDataCache, Converter={StaticResource DynamicFieldDataValueConverter}, ConverterParameter={{fieldName}}}'/>
                                                                                               </ToolTipService.ToolTip>
                                                                                           </HyperlinkButton>
                                                                                       </Grid>
                                                                               </DataTemplate>
                                                           """);
    }

    /// <summary>
    /// Same approach as CreateHyperlinkTemplate for plain text cells, with an optional tooltip that
    /// repeats the value.
    /// </summary>
    private DataTemplate CreateTextTemplate(string fieldName, bool hasToolTip)
    {
        // This piece uses a $@ string, where doubled braces are literal braces and {fieldName}
        // interpolates: the opposite convention to the $$ raw string below. It is then spliced
        // into the TextBlock through {{toolTip}}.
        var toolTip = hasToolTip
            ? $@"<ToolTipService.ToolTip>
                                            <ToolTip Content='{{Binding DynamicDataCache, Converter={{StaticResource DynamicFieldDataValueConverter}}, ConverterParameter={fieldName}}}'/>
                                    </ToolTipService.ToolTip>"
            : string.Empty;

        return (DataTemplate)XamlReader.Load($$"""
                                                                  <DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
                                                                                                 xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'
                                                                                                 xmlns:local='using:MelneDor.HostApp.Presentation.Views'>
                                                                                      <Grid Style='{StaticResource DataGridTemplateColumnRootGridStyle}'>
                                                                                          <Grid.Resources>
                                                                                              <local:DynamicFieldDataValueConverter x:Key='DynamicFieldDataValueConverter' />
                                                                                          </Grid.Resources>
                                                                                          <TextBlock Style='{StaticResource ListItemTextStyle}'
                                                                                                     HorizontalAlignment='Left'
                                                                                                     Text='{Binding DynamicDataCache, Converter={StaticResource DynamicFieldDataValueConverter}, ConverterParameter={{fieldName}}}'>
                                                                                              {{toolTip}}
                                                                                          </TextBlock>
                                                                                      </Grid>
                                                                              </DataTemplate>
                                                          """);
    }

    /// <summary>
    /// Adds one template column per admin-defined field. In Favorites mode they go after
    /// NameColumn, otherwise after LastOpenedColumn; if that column is not in the grid, nothing is
    /// added.
    /// </summary>
    private void LoadAdminColumns()
    {
        var adminDefinedColumns = ServiceLocator.Current.GetInstance<IAdminDefinedColumnsService>();
        var headerStyle         = global::Microsoft.UI.Xaml.Application.Current.Resources["DefaultDataGridHeader"] as Microsoft.UI.Xaml.Style;

        var lastStaticColumn = _DataContext.SelectedNavigationViewMode?.Mode is Tortenex.CrmDesktop.Common.Features.NavigationPaneViewModes.Favorites
                                   ? NameColumn
                                   : LastOpenedColumn;

        if (lastStaticColumn is not null)
        {
            var insertIdx = PresentationsListView.Columns.IndexOf(lastStaticColumn);

            if (insertIdx >= 0)
            {
                // Fields whose Name is already the Tag of a grid column are skipped, so calling
                // this twice without ClearAdminColumns adds no duplicates.
                adminDefinedColumns.AdminDefinedColumns?.ForEach(field =>
                {
                    DataGridTemplateColumn addColumn = null;

                    if (!PresentationsListView.Columns.Any(column => column.Tag == field.Name))
                    {
                        if (field.Field.IsUrl)
                        {
                            var columnTemplate = CreateHyperlinkTemplate(field.Field.Name);

                            addColumn = new DataGridTemplateColumn
                                        {
                                            Header      = field.Field.Label,
                                            Tag         = field.Field.Name,
                                            CanUserReorder = true,
                                            CanUserSort    = true,
                                            CanUserResize  = true,
                                            Width       = new DataGridLength(1, DataGridLengthUnitType.SizeToHeader),
                                            MinWidth    = 200,
                                            CellTemplate = columnTemplate,
                                            HeaderStyle  = headerStyle
                                        };
                        }
                        else
                        {
                            // Number, percent, currency, date, time, object and Int32 fields get
                            // no tooltip; every other field repeats its value in a tooltip.
                            var hasToolTip = !field.Field.IsSystemInt32 &&
                                             !field.Field.IsPercent &&
                                             !field.Field.IsCurrency &&
                                             !field.Field.IsDateRelatedType &&
                                             !field.Field.IsTimeOnly &&
                                             field.Field.Type != FieldType.Number &&
                                             field.Field.Type != FieldType.Object;
                            DataTemplate columnTemplate = CreateTextTemplate(field.Field.Name, hasToolTip);

                            addColumn = new DataGridTemplateColumn
                                        {
                                            Header      = field.Field.Label,
                                            Tag         = field.Field.Name,
                                            CanUserReorder = true,
                                            CanUserSort = true,
                                            CanUserResize = true,
                                            Width = new DataGridLength(1, DataGridLengthUnitType.SizeToHeader),
                                            MinWidth = 200,
                                            CellTemplate = columnTemplate,
                                            HeaderStyle = headerStyle
                                        };
                        }

                        if (addColumn != null)
                        {
                            // The pre-increment inserts each new column right after the previous
                            // one. If LastOpenedColumn is at index 5, the first admin column goes
                            // to 6 and the next to 7, keeping the admin list order.
                            PresentationsListView.Columns.Insert(++insertIdx, addColumn);
                        }
                    }
                });
            }
        }
    }

    /// <summary>
    /// Removes every tagged column whose Tag is not a name of the Columns enum; untagged columns,
    /// and tagged ones matching an enum name, stay.
    /// </summary>
    private void ClearAdminColumns()
    {
        // Enum names are compared with the Tag's string form, so a static column's Tag must spell
        // its Columns member exactly to survive the clear.
        string[] staticColumnNames = Enum.GetNames(typeof(Tortenex.CrmDesktop.ViewModels.Features.Columns));

        PresentationsListView.Columns.RemoveMany(PresentationsListView.Columns
                                                                      .Where(column => column.Tag != null && !staticColumnNames.Contains(column.Tag.ToString()))
                                                                      .ToList());
    }

    /// <summary>
    /// Rebuilds the admin columns. Runs from the navigation-mode subscription and from
    /// ReloadAdminColumnsEvent, and restores the grid binding afterwards when needed.
    /// </summary>
    private void UpdateDataGridAdminColumns()
    {
        var list           = PresentationsListView.ItemsSource as ICollection;
        var restoreDataRow = false;

        try
        {
            // An empty ItemsSource is replaced by the one-item placeholder list while columns are
            // removed, added and sized; a null ItemsSource does not match this pattern and is left
            // as it is.
            if (list is { Count: 0 })
            {
                restoreDataRow = true;
                PresentationsListView.ItemsSource = _dummyList;
            }
            else if (ReferenceEquals(PresentationsListView.ItemsSource, _dummyList))
            {
                restoreDataRow = true;
            }

            // Clear, load, then size: sizing must come last so that the admin columns it checks,
            // including the last column, are already in the grid.
            ClearAdminColumns();
            LoadAdminColumns();
            SetDataGridColumnsWidth();
        }
        finally
        {
            // The finally block restores the FinalPresentations binding even if rebuilding the
            // columns throws, unless find mode is on, in which case the IsFindPresentationMode
            // subscription rebinds later.
            if (restoreDataRow)
            {
                BindPresentationsDataGridItemsSource();
            }
        }
    }

    /// <summary>
    /// In find mode the grid keeps whatever ItemsSource it has; the binding is made again once find
    /// mode ends.
    /// </summary>
    private void BindPresentationsDataGridItemsSource()
    {
        if (_DataContext?.IsFindPresentationMode == true)
        {
            return;
        }

        // Source is set to the DataContext object held at the time of the call, so the binding
        // keeps reading that object's FinalPresentations even if DataContext later changes, until
        // this method is called again.
        PresentationsListView.SetBinding(
            DataGrid.ItemsSourceProperty,
            new Binding
            {
                Mode   = BindingMode.OneWay,
                Source = DataContext,
                Path   = new PropertyPath("FinalPresentations")
            });
    }

    /// <summary>
    /// Leaving the grid clears the hover flag on every item, since no row is under the pointer any
    /// more.
    /// </summary>
    private void PresentationsListView_PointerExited(object sender, PointerRoutedEventArgs e)
    {
        var items = PresentationsListView.ItemsSource as IEnumerable<IMediaLibraryClmPresentationViewModel>;

        if (items != null)
        {
            foreach (var item in items)
            {
                item.IsRowHovered = false;
            }
        }
    }

    /// <summary>
    /// On each move the flag is cleared on every item, then set on the row under the pointer, so at
    /// most one item is marked hovered; the cost grows with the number of items.
    /// </summary>
    private void PresentationsListView_PointerMoved(object sender, PointerRoutedEventArgs e)
    {
        // Clear hover state on all items first
        var items = PresentationsListView.ItemsSource as IEnumerable<IMediaLibraryClmPresentationViewModel>;

        if (items != null)
        {
            foreach (var item in items)
            {
                item.IsRowHovered = false;
            }
        }

        // Set hover on the item under cursor
        var row = TryFindParent<DataGridRow>(e.OriginalSource);

        if (row != null)
        {
            var presentation = row.DataContext as MediaLibraryClmPresentationViewModel;
            if (presentation != null)
            {
                presentation.IsRowHovered = true;
            }
        }
    }

    /// <summary>
    /// Re-caps the Name column only in the admin-columns layout; in the star layout the widths
    /// already follow the grid width.
    /// </summary>
    private void PresentationsListView_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Re-adjust NameColumn width whenever the DataGrid is resized (maximize, restore, etc.)
        var adminDefinedColumns = ServiceLocator.Current.GetInstance<IAdminDefinedColumnsService>();
        if (adminDefinedColumns.AdminDefinedColumns?.Any() == true)
        {
            AdjustColumnMaxWidths();
        }
    }

    /// <summary>
    /// The ScrollView is looked up once and cached; if the visual tree has none yet, nothing is
    /// done on this resize.
    /// </summary>
    private void PresentationsWrapPanel_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Get the ScrollView for virtualization
        if (_scrollView == null)
        {
            // Later resizes reuse this cached ScrollView, so it is not looked up again once found.
            _scrollView = PresentationsWrapPanel.GetVisualChildByType<ScrollView>();
        }
        if (_scrollView == null)
            return;

        // Force viewport refresh immediately during resize
        _scrollView.ScrollTo(0, _scrollView.VerticalOffset, new ScrollingScrollOptions(ScrollingAnimationMode.Disabled, ScrollingSnapPointsMode.Ignore));

        // Disable vertical scrolling during resize to avoid glitches
        _scrollView.VerticalScrollMode          = ScrollingScrollMode.Disabled;
        _scrollView.VerticalScrollBarVisibility = ScrollingScrollBarVisibility.Auto;

        // Lazy-init the debounce timer and (re)start it.  The timer fires once the user
        // has stopped resizing for the configured interval, then scrolling is enabled again.
        if (_resizeTimer == null)
        {
            // Created and wired to ResizeTimer_Tick only once, so repeated resizes never add a
            // second Tick handler.
            _resizeTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
            _resizeTimer.Tick += ResizeTimer_Tick;
        }

        // restart the debounce window
        _resizeTimer.Stop();
        _resizeTimer.Start();
    }

    /// <summary>
    /// Stopping first makes the timer one-shot per burst: resize events at 0, 100 and 200 ms give a
    /// single tick at about 500 ms.
    /// </summary>
    private void ResizeTimer_Tick(object sender, object e)
    {
        _resizeTimer.Stop();

        // Re-enable vertical scrolling once the resize has settled
        if (_scrollView != null)
        {
            _scrollView.VerticalScrollMode          = ScrollingScrollMode.Enabled;
            _scrollView.VerticalScrollBarVisibility = ScrollingScrollBarVisibility.Auto;
        }
    }

    #endregion

    #region rx methods

    /// <summary>
    /// Add a rx binding disposable to the list
    /// </summary>
    /// <param name="disposable"></param>
    protected void AddRxDisposable(IDisposable disposable)
    {
        // Subscriptions added here are disposed together by CleanupRxDisposables on Unloaded.
        _rxDisposables.Add(disposable);
    }

    /// <summary>
    /// Cleanup the rx binding disposables
    /// </summary>
    protected void CleanupRxDisposables()
    {
        // Each subscription is disposed before the list is emptied; assigning null to the lambda
        // parameter changes only that local and not the list.
        _rxDisposables.ForEach(x =>
        {
            x.Dispose();
            x = null;
        });
        _rxDisposables.Clear();
        // The list stays allocated after cleanup, so AddRxDisposable works again, for example
        // after a second Loaded.
    }

    #endregion

    #region DragStarting

    /// <summary>
    /// Starts a tile drag. The payload carries the presentation's slides and id, and a thumbnail
    /// preview is added when one exists. Nothing is placed on the drag data when the player service
    /// resolves to null or the tile's DataContext is not a presentation view model.
    /// </summary>
    private async void Tile_DragStarting(UIElement sender, DragStartingEventArgs e)
    {
        if (ServiceLocator.Current.GetInstance<IClmPlayerService>() == null)
        {
            return;
        }

        if (sender is not FrameworkElement fe ||
            fe.DataContext is not IMediaLibraryClmPresentationViewModel viewModel)
        {
            return;
        }

        var presentation = viewModel.Presentation;

        // SlideData's public fields are serialized by Json.NET under their field names, so a drop
        // target must read _presentationId and _slides.
        var data = new SlideData();

        foreach (var slide in presentation.PresentationSlides)
        {
            data._slides.Add(slide);
        }

        data._presentationId = viewModel.PresId;

        // The serialized slides and the plain presentation id are each stored under their own
        // custom format key; a receiver has to ask for the same keys to get them back.
        e.Data.SetData("AA2282AA-30FF-46B8-83C1-BEB38BBEBA52", JsonConvert.SerializeObject(data));
        e.Data.SetData("CC80A0CB-05BC-4BC5-92E8-CE61CD8D60EE", viewModel.PresId);
        e.AllowedOperations = Windows.ApplicationModel.DataTransfer.DataPackageOperation.Copy | Windows.ApplicationModel.DataTransfer.DataPackageOperation.Move;
        e.Data.RequestedOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation.Copy | Windows.ApplicationModel.DataTransfer.DataPackageOperation.Move;
        // The preview is loaded only when the presentation has a thumbnail and a path is set;
        // otherwise the default drag visual is used.
        if (viewModel.HasThumb && !viewModel.ThumbnailPath.IsNothing(true))
        {
            // The deferral keeps the drag from starting until the awaited bitmap load below
            // finishes, which the async void handler could not otherwise enforce.
            var deferral = e.GetDeferral();

            try
            {
                // The thumbnail is scaled to exactly 200 by 176 pixels, whatever its aspect ratio,
                // and shown with the pointer at point (16, 16) of the image.
                var softwareBitmap = await LoadSoftwareBitmapAsync(viewModel.ThumbnailPath, 200, 176);

                if (softwareBitmap != null)
                {
                    e.DragUI.SetContentFromSoftwareBitmap(softwareBitmap, new Windows.Foundation.Point(16, 16));
                }
            }
            catch (Exception)
            {
                // The drag continues with the default preview.
            }
            finally
            {
                deferral.Complete();
            }
        }
    }

    private void Presentations_DragOver(object sender, DragEventArgs e)
    {
        e.AcceptedOperation = DataPackageOperation.Copy;
        e.DragUIOverride.IsGlyphVisible = false;
        e.DragUIOverride.IsCaptionVisible = false;
    }

    private void Presentations_Drop(object sender, DragEventArgs e)
    {
        e.Handled = true;
    }
    
    /// <summary>
    /// Decodes an image file into a premultiplied Bgra8 SoftwareBitmap of exactly targetWidth by
    /// targetHeight pixels, stretching it if the aspect ratio differs. A missing file or an
    /// undecodable image throws, which the drag handler catches.
    /// </summary>
    public static async Task<SoftwareBitmap> LoadSoftwareBitmapAsync(string imagePath, int targetWidth, int targetHeight)
    {
        // Convert extended path to normal path if needed
        string normalized = imagePath.StartsWith(@"\\?\UNC\")
                                ? @"\\" + imagePath.Substring(8)
                                : imagePath.StartsWith(@"\\?\")
                                ? imagePath.Substring(4)
                                : imagePath;

        // The path was first reduced from its long form: "\\?\C:\img\t.png" loses its first 4
        // characters to give "C:\img\t.png", and "\\?\UNC\srv\pics\t.png" has its first 8
        // characters replaced by "\\" to give "\\srv\pics\t.png".
        using var fileStream = new FileStream(normalized, FileMode.Open, FileAccess.Read);

        var decoder = await BitmapDecoder.CreateAsync(fileStream.AsRandomAccessStream());

        // The decoder does the scaling, so the pixel data returned below already has the target
        // size.
        var transform = new BitmapTransform
                        {
                            ScaledWidth  = (uint)targetWidth,
                            ScaledHeight = (uint)targetHeight
                        };

        var pixelData = await decoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8,
                                                        BitmapAlphaMode.Premultiplied,
                                                        transform,
                                                        ExifOrientationMode.IgnoreExifOrientation,
                                                        ColorManagementMode.DoNotColorManage);

        // The pixel buffer holds 4 bytes per pixel, so the 200 by 176 preview is 140,800 bytes,
        // matching the SoftwareBitmap created next.
        var resizedBytes = pixelData.DetachPixelData();

        // The pixel format, alpha mode and size must match the decoded buffer exactly for
        // CopyFromBuffer to fill the bitmap correctly.
        var softwareBitmap = new SoftwareBitmap(BitmapPixelFormat.Bgra8,
                                                targetWidth,
                                                targetHeight,
                                                BitmapAlphaMode.Premultiplied);

        softwareBitmap.CopyFromBuffer(resizedBytes.AsBuffer());

        return softwareBitmap;
    }

    #endregion

    #region find presentations list view event handlers

    /// <summary>
    /// In the find-results list a double tap both makes the item current in the view model and
    /// opens it, whether or not it was selected before.
    /// </summary>
    private void FindPresListView_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        var item = (e.OriginalSource as FrameworkElement)?.DataContext as MediaLibraryClmPresentationViewModel;
        if (item != null)
        {
            // Select the item
            _DataContext.SelectedPresentation = item;

            // Open the presentation
            item.OnDoubleClickCommand.Execute(null);
            e.Handled = true;
        }
    }

    /// <summary>
    /// A right tap makes the tapped item current, then closes any open copy of the list's context
    /// flyout and shows it again at the pointer. A tap on empty space still shows the menu for the
    /// current selection.
    /// </summary>
    private void FindPresListView_RightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        var item = (e.OriginalSource as FrameworkElement)?.DataContext as MediaLibraryClmPresentationViewModel;
        if (item != null)
        {
            _DataContext.SelectedPresentation = item;
        }

        var flyout = FindPresListView.ContextFlyout;
        if (flyout != null)
        {
            flyout.Hide();
            flyout.ShowAt(FindPresListView,
                          new FlyoutShowOptions { Position = e.GetPosition(FindPresListView) });
        }

        e.Handled = true;
    }

    private void Grid_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        var item = (e.OriginalSource as FrameworkElement)?.DataContext as MediaLibraryClmPresentationViewModel;

        //Due to Find Presentation List View being Multi Select, if the newly selected presentation is not on the multi select group , restore single selection 
        if (item is not null && !item.IsSelected)
        {
            _DataContext.SelectedPresentation = item;
        }
    }

    /// <summary>
    /// Same as FindPresListView_RightTapped for the tile panel: a right tap on a tile makes it
    /// current and shows the panel's context flyout at the pointer.
    /// </summary>
    private void PresentationsWrapPanel_RightTapped(object sender, Microsoft.UI.Xaml.Input.RightTappedRoutedEventArgs e)
    {
        var presentation = (e.OriginalSource as FrameworkElement)?.DataContext as MediaLibraryClmPresentationViewModel;
        if (presentation != null)
        {
            _DataContext.SelectedPresentation = presentation;
        }

        var flyout = PresentationsWrapPanel.ContextFlyout;
        if (flyout != null)
        {
            flyout.Hide();
            flyout.ShowAt(PresentationsWrapPanel,
                          new FlyoutShowOptions { Position = e.GetPosition(PresentationsWrapPanel) });
        }

        e.Handled = true;
    }

    /// <summary>
    /// Reports the find-results selection only in list mode while that list is the one shown, so
    /// changes made to a hidden list are ignored.
    /// </summary>
    private void FindPresListView_SelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
    {
        if (_DataContext is not { SelectedDataViewMode: DataViewMode.ListView })
        {
            return;
        }

        if (!_DataContext.IsToShowFindPresentationListView)
        {
            return;
        }

        var selectedPresentations = FindPresListView.SelectedItems?.OfType<IMediaLibraryClmPresentationViewModel>()
                                                                   .ToList();
        var selectedPresentation = FindPresListView.SelectedItem as MediaLibraryClmPresentationViewModel;

        _DataContext?.OnSelectedPresentationsChanged(selectedPresentations, selectedPresentation);
    }

    #endregion

    #region SetFocus

    /// <summary>
    /// Focuses the grid when it is visible. Otherwise, for a non-empty tile panel, it selects one
    /// tile and brings it into view, then gives keyboard focus to the tile ScrollView.
    /// </summary>
    public void SetFocus(string presId)
    {
        if (PresentationsListView is { Visibility: Visibility.Visible })
        {
            PresentationsListView.Focus(FocusState.Pointer);
        }
        else if (PresentationsWrapPanel is { Visibility: Visibility.Visible })
        {
            if (PresentationsWrapPanel.ItemsSource is IList { Count: > 0 })
            {
                // The index defaults to 0, so a presId that is empty, unknown or not in the list
                // selects the first tile. For example, presId "p7" missing from three tiles
                // selects tile 0.
                int selectPresIdx = 0;

                // If presId is not provided, try to find the selected presentation in the ClmPlayerService
                if (string.IsNullOrWhiteSpace(presId))
                {
                    // With no presId given, the id of the presentation shown in the single player
                    // window, when there is one, is used instead.
                    if (ServiceLocator.Current.GetInstance<IClmPlayerService>()?.SingleWindowCurrentlyOpenClmPlayerInfo is { ClmPlayer: { } selectedClmPlayer })
                    {
                        presId = selectedClmPlayer.Pres.Id;
                    }
                }

                // Try to find the provided presentation ID in the ItemsSource, otherwise select the first item
                if (!string.IsNullOrWhiteSpace(presId) &&
                    PresentationsWrapPanel.ItemsSource is IList<IMediaLibraryClmPresentationViewModel> presList &&
                    presList.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.PresId) && string.Equals(x.PresId, presId)) is { } selectedPres &&
                    presList.IndexOf(selectedPres) is var selectedPresIdx and >= 0)
                {
                    selectPresIdx = selectedPresIdx;
                }

                // Clearing first leaves exactly one selected tile, whatever the panel held before.
                PresentationsWrapPanel.DeselectAll();
                PresentationsWrapPanel.Select(selectPresIdx);
                // Bringing the tile into view is deferred through the window and done without
                // animation.
                MainWindow?.ForceOnUILow(() =>
                {
                    PresentationsWrapPanel.StartBringItemIntoView(selectPresIdx, new() { AnimationDesired = false });
                });
            }

            // Keyboard focus goes to the ScrollView, which is looked up and cached if no resize
            // has cached it yet. This also runs when the tile panel is visible but empty.
            if (_scrollView == null)
            {
                _scrollView = PresentationsWrapPanel.GetVisualChildByType<ScrollView>();
            }
            if (_scrollView != null)
            {
                _scrollView.Focus(FocusState.Keyboard);
            }
        }
    }

    #endregion

    #region SelectAndScrollIntoView

    /// <summary>
    /// Makes selectPres the only flagged and current presentation, then scrolls the visible control
    /// to it. It does nothing when the view model or the presentation is null.
    /// </summary>
    internal void SelectAndScrollIntoView(IMediaLibraryClmPresentationViewModel selectPres)
    {
        if (_DataContext == null || selectPres == null)
        {
            return;
        }

        // The previous current presentation's IsSelected flag is cleared here; other presentations
        // flagged by a multi-selection keep their flag.
        if (_DataContext.SelectedPresentation != null)
        {
            _DataContext.SelectedPresentation.IsSelected = false;
        }

        _DataContext.SelectedPresentation          = selectPres;
        _DataContext.SelectedPresentation.IsSelected = true;

        // The grid scrolls by item, so a presentation not in its ItemsSource is not brought into
        // view.
        if (PresentationsListView is { Visibility: Visibility.Visible })
        {
            PresentationsListView.ScrollIntoView(selectPres, null);
        }
        else if (PresentationsWrapPanel is { Visibility: Visibility.Visible } &&
                 PresentationsWrapPanel.ItemsSource is IList { Count: > 0 } sourceItems)
        {
            // As in SetFocus, a presentation not found in the tile list falls back to index 0, so
            // the first tile is selected and brought into view instead.
            int selectPresIdx = 0;

            if (PresentationsWrapPanel.ItemsSource is IList<IMediaLibraryClmPresentationViewModel> presList &&
                presList.IndexOf(selectPres) is var selectedPresIdx and >= 0)
            {
                selectPresIdx = selectedPresIdx;
            }

            PresentationsWrapPanel.DeselectAll();
            PresentationsWrapPanel.Select(selectPresIdx);
            MainWindow?.ForceOnUILow(() =>
            {
                PresentationsWrapPanel.StartBringItemIntoView(selectPresIdx, new() { AnimationDesired = false });
            });
        }
    }

    #endregion

    #region Thumbnail ToolTip – suppress when another Engage window is focused

    /// <summary>
    /// Closes a thumbnail tooltip that opens while any player is open and the cursor is not over
    /// this window; in every other case the tooltip stays.
    /// </summary>
    private void ThumbnailToolTip_Opened(object sender, RoutedEventArgs e)
    {
        // Suppress the popup when another MelneDor window is focused so it does not
        // linger over unrelated content.
        var anyPlayerOpen = ServiceLocator.Current.GetInstance<IClmPlayerService>()?.HasAnyOpenClmPlayer == true;
        var cursorOverThis = IsCursorOverThisWindow();
        var shouldSuppress = anyPlayerOpen && !cursorOverThis;

        // Anything other than a ToolTip sender is left alone, as is any case where suppression is
        // not needed.
        if (sender is not ToolTip tip || !shouldSuppress)
        {
            return;
        }

        // First, hide the popup device at visual level to avoid any initial
        // front-most flash before we force it closed.
        if (this.XamlRoot != null)
        {
            // The open popup that hosts this tooltip is collapsed before the tooltip is closed, so
            // it does not show for a moment before IsOpen takes effect.
            foreach (var popup in VisualTreeHelper.GetOpenPopupsForXamlRoot(this.XamlRoot))
            {
                if (popup.Child == tip)
                {
                    popup.Visibility = Visibility.Collapsed;

                    break;
                }
            }
        }

        // Closing the tooltip itself ends it even when no host popup was found, for example when
        // XamlRoot is null.
        tip.IsOpen = false;
    }

    /// <summary>
    /// Tells whether the top window under the cursor is this view's window.
    /// </summary>
    private bool IsCursorOverThisWindow()
    {
        var cursorPosition = default(Win32Wrapper.Win32Point);

        // When the cursor position cannot be read, the cursor is treated as over this window, so
        // tooltips are not suppressed.
        if (!Win32Wrapper.GetCursorPos(ref cursorPosition))
        {
            return true;
        }

        // The window under the cursor is mapped to its ancestor window before the compare, so a
        // child window inside this window also counts as this window.
        var hWnd = Win32Wrapper.GetAncestor(Win32Wrapper.WindowFromPoint(cursorPosition), 2u);
        var ourHandle = MainWindow?.WindowHandle ?? nint.Zero;

        // Without a window handle, for example when MainWindow is null, the result is false and
        // tooltips are suppressed whenever a player is open.
        return ourHandle != nint.Zero && hWnd == ourHandle;
    }

    #endregion

    #region data members

    /// <summary>
    /// Drag payload container. Its two public fields are what Json.NET writes, and their names
    /// become the JSON property names that a drop target must read.
    /// </summary>
    private class SlideData
    {
        public string _presentationId;
        public List<LogicalPresentationSlide> _slides = new();
    }

    #endregion
}
