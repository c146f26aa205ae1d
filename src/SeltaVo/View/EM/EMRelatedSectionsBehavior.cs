/*
 * Turns a page's related lists into a ListView of deferred section models, moves the host's main
 * content into that list's header, and keeps a navigation grid's selection in step with the scroll
 * position. BuildRelatedSections creates the section models and their UI and fills the zoom-info
 * collection. On later calls it reuses what it cached and sets a cache-hit flag. OnLoaded reads
 * that flag: a fresh build attaches the ScrollViewer and places each section's UI, while a cached
 * build swaps the kept ListView back into the page. Throttled scroll events map the section at the
 * top to a nav index, and nav selections scroll the list back, guarded by a suppression flag.
 * OnNavigatedFrom detaches the list and its handlers so the next OnLoaded can reattach them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Common.Extensions;
using static Tortenex.CrmDesktop.Common.Utilities.DispatcherHelper;
using Tortenex.CrmDesktop.Views.Features;
using SeltaVo.Service;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.EM;
using Windows.Foundation;

namespace SeltaVo.View.EM
{
    public class EMRelatedSectionsBehavior : IRelatedSectionsBehavior
    {
        private IRelatedSectionsHost _host;
        /// <summary>
        /// Set only while UpdateNavGridSelectedIndex changes the grid's selection, so
        /// HandleSelectionChanged does not scroll the list in response.
        /// </summary>
        private bool _suppressSelectionCallback;
        /// <summary>
        /// Height of the main content that sits as the list header; GetEMNavIndex reads it instead
        /// of measuring the header on every scroll.
        /// </summary>
        private double _headerHeight;
        private ScrollViewer _scrollViewer;
        /// <summary>
        /// The minimum gap is one twelfth of a second in Stopwatch ticks; with a frequency of
        /// 10,000,000 that is 833,333 ticks.
        /// </summary>
        private static readonly long MinTicks = Stopwatch.Frequency / 12; // ~12 per second cap for intermediate ViewChanged updates
        private readonly IActivityLogWrapper activityLog;

        private ListView _list;
        /// <summary>
        /// These cached fields outlive a navigation, so returning to the page reuses the same
        /// sections instead of rebuilding them.
        /// </summary>
        private List<ZoomInfo> _cachedZoomInfos;
        private List<EMEventRelatedList> _cachedRelatedLists;
        private bool _hasCache;
        /// <summary>
        /// _hasCache stays true after the first build, while _cacheHit records whether the latest
        /// build reused the cache; OnLoaded branches on the latter.
        /// </summary>
        private bool _cacheHit;
        /// <summary>
        /// Set by NotifyRowTapped and consumed by the next cached build, which refreshes that
        /// list's rows.
        /// </summary>
        private EMEventRelatedList _lastTappedRl;
        private long _lastUpdateTicks;

        public bool HasCache => _hasCache;

        public IReadOnlyList<TortenexRelatedList> CachedRelatedLists => _cachedRelatedLists;

        internal void NotifyRowTapped(EMEventRelatedList rl) => _lastTappedRl = rl;

        /// <summary>
        /// -1 means no index has been pushed yet; an index equal to the last one is not applied
        /// again.
        /// </summary>
        private int _lastNavIndex = -1;
        /// <summary>
        /// Keyed by each model's content container and cleared on every fresh build.
        /// </summary>
        private Dictionary<IEMDeferredSectionContent, FrameworkElement> _sectionUICache = new();

        public EMRelatedSectionsBehavior()
        {
            activityLog = CommonServiceLocator.ServiceLocator.Current.GetInstance<IActivityLogWrapper>();
        }

        /// <summary>
        /// Returns the UI stored for the model's container, or creates and stores it; a stored null
        /// entry is created again.
        /// </summary>
        private FrameworkElement GetOrCreateEMSectionUI(EMDeferredSectionModel model)
        {
            var container = model.ContentContainer;
            if (_sectionUICache.TryGetValue(container, out var ui) && ui != null)
                return ui;
            ui = container.CreateUI();
            _sectionUICache[container] = ui;
            return ui;
        }

        public void OnLoaded(IRelatedSectionsHost host)
        {
            _host = host;
            // Only the first call takes the host's list; later calls keep the list built earlier,
            // which may differ from the host's new one.
            if (_list == null) _list = host.RelatedSectionsList;

            if (_cacheHit)
            {
                // Re-attach cached ListView if not already in the panel
                if (host.RelatedSectionsList != _list)
                {
                    // The kept list takes the exact child slot of the host's new list in the same
                    // panel.
                    var parent = host.RelatedSectionsList.Parent as Panel;
                    if (parent != null)
                        SwapInChild(parent, host.RelatedSectionsList, _list);
                }
            }

            // Cache header height now — MainContentContainer is in the live visual tree
            CacheHeaderHeight(_host.MainContentContainer, null);
            // Unsubscribing first keeps repeated OnLoaded calls from stacking SizeChanged
            // handlers.
            host.MainContentContainer.SizeChanged -= CacheHeaderHeight;
            host.MainContentContainer.SizeChanged += CacheHeaderHeight;

            // The main content must leave its Grid before it can become the list's header, because
            // an element can have only one parent; as header it scrolls with the sections.
            DetachMainBorder(host);
            _list.Header = host.MainContentContainer;
            _list.Visibility = Microsoft.UI.Xaml.Visibility.Visible;

            if (_cacheHit)
            {
                // Cached path: defer ScrollViewer attach to break stale event subscriptions
                _list.DispatcherQueue.TryEnqueue(
                    Microsoft.UI.Dispatching.DispatcherQueuePriority.Low,
                    () => DispatcherUtils.TryAction(AttachScrollViewer));
            }
            else
            {
                // Fresh path: attach ScrollViewer and populate immediately
                _list.Loaded -= RelatedSectionsList_Loaded;
                // Both the Loaded event and the queued call run InitialLoad, so it can run twice;
                // the unsubscribe-first in AttachScrollViewer and the UI cache make the second run
                // reuse what the first set up.
                _list.Loaded += RelatedSectionsList_Loaded;
                _list.DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low,
                    () => DispatcherUtils.TryAction(InitialLoad));
            }
        }

        private void RelatedSectionsList_Loaded(object sender, RoutedEventArgs e)
        {
            // Fresh path first-load: ListView just finished initial layout.
            // Attach ScrollViewer handlers and populate deferred sections now.
            InitialLoad();
        }

        private void InitialLoad()
        {
            AttachScrollViewer();
            PopulateAllSections();
        }

        /// <summary>
        /// Only items whose containers are realized get their UI; items without a container are
        /// skipped.
        /// </summary>
        private void PopulateAllSections()
        {
            var items = _list;
            for (int i = 0; i < items.Items.Count; i++)
            {
                if (items.Items[i] is not EMDeferredSectionModel model) continue;

                if (items.ContainerFromIndex(i) is ListViewItem container &&
                    container.ContentTemplateRoot is FrameworkElement templateRoot &&
                    templateRoot.FindName("DeferredContentHost") is ContentControl contentHost)
                {
                    var sectionUI = GetOrCreateEMSectionUI(model);
                    if (sectionUI == null)
                        continue;

                    // The same UI may still sit in a previous host, so it is removed there first
                    // and that host's model reference is cleared.
                    if (sectionUI.Parent is ContentControl oldHost && oldHost != contentHost)
                    {
                        oldHost.Content = null;
                        oldHost.ClearValue(EMSectionContext.SectionModelProperty);
                    }

                    contentHost.Content = sectionUI;
                    // The attached property ties the host to its model, readable through
                    // EMSectionContext.GetEMSectionModel.
                    contentHost.SetValue(EMSectionContext.SectionModelProperty, model);
                    model.SetLoadedVisualState();
                }
            }
        }

        private void AttachScrollViewer()
        {
            // When the template has not produced a ScrollViewer yet this returns without tracking
            // scrolling.
            var sv = _list.GetFirstDescendantOfType<ScrollViewer>();
            if (sv == null) return;

            _scrollViewer = sv;
            sv.ViewChanged -= EmScrollViewer_ViewChanged;
            sv.ViewChanged += EmScrollViewer_ViewChanged;

            // Counteract the right padding by:
            // - keeping the scrollbar near the right edge
            // - keeping content centered by adding regular padding back
            const int trimPx = 16;
            sv.Margin = new Thickness(0, 0, -trimPx, 0);
            sv.Padding = new Thickness(0, 0, trimPx, 0);
        }

        /// <summary>
        /// Ignores its arguments, so OnLoaded can call it directly with nulls.
        /// </summary>
        private void CacheHeaderHeight(object sender, SizeChangedEventArgs e)
        {
            _headerHeight = _host.MainContentContainer.ActualHeight;
        }

        /// <summary>
        /// Nav index 0 is the main content and index i+1 is list item i, matching the ZoomInfo
        /// indices set in BuildRelatedSections.
        /// </summary>
        private int GetEMNavIndex()
        {
            var sv = _scrollViewer;
            if (sv == null) return 0;

            const double mainSidebarTop = 50;
            var items = _list;

            // Use cached _headerHeight instead of calling TransformToVisual on the header
            if (_headerHeight - sv.VerticalOffset > mainSidebarTop)
                return 0;

            int headingOffsetIndex = -1;
            // Finds the first realized item whose bottom lies below the 50 px line; if item 2
            // spans 10 to 200, headingOffsetIndex is 2 and nav index 3 results.
            for (var i = 0; i < items.Items.Count; i++)
            {
                if (items.ContainerFromIndex(i) is not FrameworkElement item) continue;
                if (item.ActualHeight <= 0) continue;
                var itemPosition = item.TransformToVisual(sv).TransformPoint(new Point(0, 0));
                if (itemPosition.Y + item.ActualHeight > mainSidebarTop)
                {
                    headingOffsetIndex = i;
                    break;
                }
            }

            // No realized item crosses the line, so the item count is returned;
            // UpdateNavGridSelectedIndex drops it when it exceeds the grid's range.
            if (headingOffsetIndex < 0)
                return items.Items.Count;

            int firstBelowIndex = headingOffsetIndex + 1;
            // If the next item's top is already at or above the line, that next section is chosen
            // instead.
            if (firstBelowIndex < items.Items.Count && items.ContainerFromIndex(firstBelowIndex) is FrameworkElement belowItem)
            {
                var belowPos = belowItem.TransformToVisual(sv).TransformPoint(new Point(0, 0));
                if (belowPos.Y <= mainSidebarTop)
                    firstBelowIndex++;
            }

            return Math.Min(firstBelowIndex, items.Items.Count);
        }

        private void EmScrollViewer_ViewChanged(object sender, ScrollViewerViewChangedEventArgs e)
        {
            long now = Stopwatch.GetTimestamp();
            // Throttle intermediate (inertia/drag) updates to ~12 per second; always run on final update
            if (e.IsIntermediate && now - _lastUpdateTicks < MinTicks)
                return;
            _lastUpdateTicks = now;
            UpdateNavGridSelectedIndex();
        }

        /// <summary>
        /// Pushes the scroll-derived index into the group grid and scrolls the grid to show it.
        /// </summary>
        private void UpdateNavGridSelectedIndex()
        {
            var groupGridView = _host.GroupGridView;
            int scrollIndex = GetEMNavIndex();

            // At the bottom the last sections can never reach the top line, so a later selection
            // the user made is kept rather than pulled back.
            if (IsScrollBottomed() && scrollIndex < groupGridView.SelectedIndex)
                return;

            if (scrollIndex < 0 || scrollIndex >= groupGridView.Items.Count || scrollIndex == _lastNavIndex)
                return;

            _lastNavIndex = scrollIndex;
            _suppressSelectionCallback = true;
            groupGridView.SelectedIndex = scrollIndex;
            groupGridView.ScrollIntoView(groupGridView.Items[scrollIndex]);
            _suppressSelectionCallback = false;
        }

        /// <summary>
        /// Does nothing until OnLoaded has set the host.
        /// </summary>
        public void OnMainContentBorderSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_host != null)
                UpdateNavGridSelectedIndex();
        }

        private bool IsScrollBottomed()
        {
            var sv = _scrollViewer;
            if (sv == null) return false;
            // The 1 px tolerance covers fractional offsets: with ScrollableHeight 1000, an offset
            // of 999.4 counts as bottomed.
            return sv.VerticalOffset >= sv.ScrollableHeight - 1;
        }

        private void DetachMainBorder(IRelatedSectionsHost host)
        {
            // Only a Grid parent is handled.
            if (host.MainContentContainer.Parent is Grid parentGrid)
                parentGrid.Children.Remove(host.MainContentContainer);
        }

        private static void SwapInChild(Panel parent, FrameworkElement oldChild, FrameworkElement newChild)
        {
            if (oldChild == newChild) return;
            int index = parent.Children.IndexOf(oldChild);
            parent.Children.RemoveAt(index);
            // The new child leaves its own panel first, since an element can have only one parent.
            if (newChild.Parent is Panel newParent)
                newParent.Children.Remove(newChild);
            parent.Children.Insert(index, newChild);
        }

        public bool BuildRelatedSections(
            IRelatedSectionsHost host,
            IList<TortenexRelatedList> relatedLists,
            VMBase viewModel,
            ObservableCollection<ZoomInfo> zoomInfoCollection)
        {
            // Index is position plus one because nav index 0 is the main content: the third list
            // gets index 3.
            static ZoomInfo relatedListToZoomInfo(EMEventRelatedList rl, int index)
            {
                return new ZoomInfo(rl.DescribeControl.Title, false, index + 1, 0, rl.DescribeControl.ObjectName, rl.RowsCount);
            }

            if (_hasCache)
            {
                _cacheHit = true;

                // If the user navigated to a tapped RL, refresh its full rows.
                // The cached items still have their stale top-5 rows.
                if (_lastTappedRl != null)
                {
                    // Don't await — run in background, ListView stays connected.
                    // SeeAllRelatedList handles re-showing when deferred modals appear.
                    var rlName = _lastTappedRl.RelationshipName;
                    if (rlName != null)
                    {
                        // The refresh is not awaited, and the tapped list is cleared only once it
                        // has a relationship name.
                        _lastTappedRl.ParentPage.RefreshRelatedLists(rlName, true);
                        _lastTappedRl = null;
                    }
                }

                foreach (var z in _cachedZoomInfos)
                    zoomInfoCollection.Add(z);
                return true;
            }

            _cacheHit = false;
            // Don't mutate zoomInfoCollection here — the pre-mutation version
            // causes SelectionChanged to set SelectedSectionItem immediately

            var emRelatedLists = relatedLists.Choose(x => x as EMEventRelatedList).ToList();
            _list = host.RelatedSectionsList;
            // Clearing drops UI from an earlier build so it is not reused for new models.
            _sectionUICache.Clear();

            foreach (var rl in emRelatedLists)
            {
                // A failed creation is logged and the list still gets a section model, so
                // PopulateAllSections tries creating its UI again.
                try
                {
                    var sectionModel = new EMDeferredSectionModel(rl);
                    GetOrCreateEMSectionUI(sectionModel);
                }
                catch (Exception ex)
                {
                    activityLog.WriteToActivityLog(nameof(EMRelatedSectionsBehavior), "Could not create EM Related Section UI", ex.ToString(), string.Empty);
                }
            }

            _list.ItemsSource = emRelatedLists
                .Select(x => new EMDeferredSectionModel(x))
                .ToList();

            var cachedInfos = emRelatedLists.Select(relatedListToZoomInfo).ToList();
            for (int i = 0; i < cachedInfos.Count; i++)
            {
                // Links each list's row-count updates to its own nav entry.
                emRelatedLists[i].UpdateLeftPanelRowCount = cachedInfos[i].UpdateRowCount;
                zoomInfoCollection.Add(cachedInfos[i]);
            }

            foreach (var rl in emRelatedLists)
                rl.IsCached = true;

            _cachedZoomInfos = cachedInfos;
            _cachedRelatedLists = emRelatedLists;
            _hasCache = true;
            return true;
        }

        /// <summary>
        /// Removing the list from its panel lets the next OnLoaded place it again; the cached data
        /// is kept.
        /// </summary>
        public void OnNavigatedFrom(Microsoft.UI.Xaml.Navigation.NavigationMode mode)
        {
            if (_list?.Parent is Panel parent)
                parent.Children.Remove(_list);
            if (_list != null)
                _list.Loaded -= RelatedSectionsList_Loaded;
            if (_scrollViewer != null)
                _scrollViewer.ViewChanged -= EmScrollViewer_ViewChanged;
            if (_host?.MainContentContainer != null)
                _host.MainContentContainer.SizeChanged -= CacheHeaderHeight;
        }

        /// <summary>
        /// Always returns true; a nav index k scrolls to list item k-1, so index 3 brings Items[2]
        /// to the top.
        /// </summary>
        public bool HandleSelectionChanged(IRelatedSectionsHost host, ZoomInfo zoomInfo)
        {
            if (_suppressSelectionCallback)
                return true;

            int index = zoomInfo.Index;
            // Index 0 or less means the main content, so the view jumps to the top without
            // animation.
            if (index <= 0)
            {
                _scrollViewer?.ChangeView(null, 0, null, disableAnimation: true);
                return true;
            }

            var listView = _list;
            if (listView.Items.Count <= index - 1)
                return true;

            var target = listView.Items[index - 1];
            // The scroll is queued on the dispatcher instead of running inside the selection
            // change.
            listView.DispatcherQueue.TryEnqueue(() =>
                DispatcherUtils.TryAction(() => listView.ScrollIntoView(target, ScrollIntoViewAlignment.Leading)));
            return true;
        }
    }
}
