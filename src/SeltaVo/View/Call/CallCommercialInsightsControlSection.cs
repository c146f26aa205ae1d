/*
 * Renders the commercial-insight entries of a call report as a multipart section: a header card,
 * one templated wrapper per insight and, in edit mode, a bottom card that may hold an add button.
 * BuildMultiPartElements builds that list and subscribes to the report's CommercialInsights
 * collection. Later Reset, Add and Remove notifications become refresh, insert and remove events,
 * so only the affected wrappers change. Per-insight pages and elements live in static caches
 * shared by all instances; CacheCommercialInsightPage fills them, and they are emptied on rebuild,
 * on removal and in CleanUp.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.View.Call
{
    public class CallCommercialInsightsControlSection : CallControlSection
    {
        /// <summary>
        /// Holds only the item wrappers, not the header or bottom element, so its indexes match the
        /// indexes that collection events report for vm.CommercialInsights.
        /// </summary>
        private readonly List<object> _items = new List<object>();
        private IMetadataProvider _metadataProvider;
        private FrameworkElement _headerElement;
        private Grid _bottomElement;

        private static DataTemplate _editModeCommercialInsightsTemplate;
        private static DataTemplate _viewModeCommercialInsightsTemplate;
        /// <summary>
        /// Static, so entries outlive any one section instance; keys are insight view model
        /// references, and CleanupAllCachedPages empties this and the page dictionary on every
        /// rebuild and cleanup.
        /// </summary>
        internal static readonly Dictionary<VMCommercialInsight, FrameworkElement> CachedCommercialInsightPageElements = new Dictionary<VMCommercialInsight, FrameworkElement>();
        private static readonly Dictionary<VMCommercialInsight, TortenexPage> CachedCommercialInsightPages = new Dictionary<VMCommercialInsight, TortenexPage>();

        public CallCommercialInsightsControlSection(TortenexPage parentPage, DescribeSectionConfig section)
            : base(parentPage, section)
        {
            IsMultipartPartSection = true;
        }

        /// <summary>
        /// The section renders only for a call report whose metadata describes the
        /// commercial_insight__v object; any other data context hides it.
        /// </summary>
        protected override bool HasTortenexControl
        {
            get
            {
                if (!(ParentPage.DataContext is VMCallReport))
                {
                    return false;
                }

                return MetadataProvider.GetDescribeObjectResult("commercial_insight__v") != null;
            }
        }

        /// <summary>
        /// Resolved from the service locator on first use and reused on every later access.
        /// </summary>
        private IMetadataProvider MetadataProvider
        {
            get
            {
                return _metadataProvider ?? (_metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>());
            }
        }

        /// <summary>
        /// Returns the header, then one wrapper per insight in collection order, then the bottom
        /// card in edit mode only; returns null when the page is not a call report. Each rebuild
        /// resets _items and releases every cached insight page first.
        /// </summary>
        public override List<object> BuildMultiPartElements(Thickness margin, VMBase dataContext = null, bool showBorders = true, Tortenex.CrmDesktop.Common.Features.TypographyThemeResourceKey headerTypographyKey = Tortenex.CrmDesktop.Common.Features.TypographyThemeResourceKey.UIBodyItalic)
        {
            var vm = ParentPage.DataContext as VMCallReport;
            if (vm == null)
            {
                return null;
            }

            var result = new List<object>();
            _items.Clear();

            CleanupAllCachedPages();

            // Top corners are rounded and bottom corners square, so the header joins the item rows
            // and, in edit mode, the bottom card into one card shape.
            var headerElement = new Grid
            {
                Padding = new Thickness(16, 7, 16, 7),
                Style = IsEditMode ? Application.Current.Resources["GridCardSurfaceStyle"] as Style : null,
                CornerRadius = new CornerRadius(8, 8, 0, 0),
            };

            var titleElem = new TextBlock
            {
                Text = DescribeSection.Title,
                Style = Tortenex.CrmDesktop.Common.Features.ResourceLookup.GetTypographyStyle(headerTypographyKey)
            };
            headerElement.Children.Add(titleElem);

            _headerElement = headerElement;
            result.Add(headerElement);

            foreach (var x in vm.CommercialInsights)
            {
                var wrapper = new MultipartItemWrapper(x, GetCommercialInsightTemplate(IsEditMode));
                _items.Add(wrapper);
                result.Add(wrapper);
            }

            if (IsEditMode)
            {
                // Side and bottom borders only, with rounded bottom corners, closing the card
                // opened by the header.
                _bottomElement = new Grid
                {
                    Padding = new Thickness(0, 16, 0, 0),
                    Style = Application.Current.Resources["GridCardSurfaceStyle"] as Style,
                    BorderThickness = new Thickness(1, 0, 1, 1),
                    CornerRadius = new CornerRadius(0, 0, 8, 8),
                    Margin = new Thickness(0, 0, 0, 16),
                    MinHeight = 16
                };

                var ciObject = MetadataProvider.GetDescribeObjectResult("commercial_insight__v");
                // The add button appears only when the metadata marks the object creatable;
                // otherwise the bottom card stays empty at its minimum height of 16.
                if (ciObject?.Creatable == true)
                {
                    var btn = new DSButton
                    {
                        Text = CommonMessageManager.FormatAddItemMessage(ciObject.Label),
                        Style = Application.Current.Resources["SectionPaddedAddIconBeforeHyperlinkDSButtonStyle"] as Style,
                        Command = vm.CommandAddCommercialInsight
                    };
                    _bottomElement.Children.Add(btn);
                }

                result.Add(_bottomElement);
            }

            // Removing before adding keeps exactly one subscription when this method runs
            // repeatedly against the same report.
            vm.CommercialInsights.CollectionChanged -= CommercialInsights_CollectionChanged;
            vm.CommercialInsights.CollectionChanged += CommercialInsights_CollectionChanged;

            return result;
        }

        private void CommercialInsights_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var vm = ParentPage.DataContext as VMCallReport;
            if (vm == null)
            {
                return;
            }

            // A reset rebuilds every wrapper from the current collection and passes both the old
            // and new lists to the refresh event, anchored at the header.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                var oldItems = _items.ToList();
                _items.Clear();
                _items.AddRange(vm.CommercialInsights.Select(x => new MultipartItemWrapper(x, GetCommercialInsightTemplate(IsEditMode))));
                RaiseMultipartElementsRefreshed(oldItems, _items, _headerElement);
                return;
            }

            if (e != null && e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                int insertIndex = e.NewStartingIndex;
                var addedItems = e.NewItems.OfType<VMCommercialInsight>().ToList();
                
                if (addedItems.Count > 0)
                {
                    var wrappedItems = addedItems.Select(x => new MultipartItemWrapper(x, GetCommercialInsightTemplate(IsEditMode))).ToList<object>();
                    _items.InsertRange(insertIndex, wrappedItems);
                    
                    // The anchor is the element the new wrappers follow: the header for index 0,
                    // otherwise the wrapper just before them. Example: adding at index 2 anchors
                    // after _items[1].
                    object infoElem = insertIndex == 0 ? _headerElement : _items.ElementAtOrDefault(insertIndex - 1);

                    RaiseMultipartElementAdded(wrappedItems, infoElem);
                }
            }
            else if (e != null && e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
            {
                var removedItems = new List<object>();
                foreach (var item in e.OldItems)
                {
                    // Matches by reference between the wrapper's data and the removed item; an
                    // item with no wrapper is skipped, but its cached page is still released.
                    var wrapper = _items.FirstOrDefault(x => x is MultipartItemWrapper w && w.Data == item);
                    if (wrapper != null)
                    {
                        _items.Remove(wrapper);
                        removedItems.Add(wrapper);
                    }
                    if (item is VMCommercialInsight ci)
                    {
                        CleanupCachedPage(ci);
                    }
                }

                RaiseMultipartElementRemoved(removedItems);
            }
        }

        /// <summary>
        /// Detaches the collection handler so the report no longer calls into this section, then
        /// releases all cached pages.
        /// </summary>
        public override void CleanUp()
        {
            base.CleanUp();
            if (ParentPage.DataContext is VMCallReport vm)
            {
                vm.CommercialInsights.CollectionChanged -= CommercialInsights_CollectionChanged;
            }
            CleanupAllCachedPages();
        }

        /// <summary>
        /// Calls Cleanup on the cached page, if there is one, before dropping both cache entries
        /// for the insight.
        /// </summary>
        private static void CleanupCachedPage(VMCommercialInsight vm)
        {
            if (CachedCommercialInsightPages.Remove(vm, out var page))
            {
                page.Cleanup();
            }

            CachedCommercialInsightPageElements.Remove(vm);
        }

        private static void CleanupAllCachedPages()
        {
            // The keys are copied to a list first because CleanupCachedPage removes entries from
            // the dictionary being enumerated.
            foreach (var kvp in CachedCommercialInsightPages.Keys.ToList())
            {
                CleanupCachedPage(kvp);
            }

            CachedCommercialInsightPageElements.Clear();
            CachedCommercialInsightPages.Clear();
        }

        internal static void CacheCommercialInsightPage(VMCommercialInsight vm, FrameworkElement element, TortenexPage page)
        {
            CachedCommercialInsightPageElements[vm] = element;
            CachedCommercialInsightPages[vm] = page;
        }

        /// <summary>
        /// Each template is looked up in the application resources once and kept in a static field
        /// for all later calls in that mode.
        /// </summary>
        private DataTemplate GetCommercialInsightTemplate(bool isEditMode)
        {
            if (isEditMode)
            {
                return _editModeCommercialInsightsTemplate ?? (_editModeCommercialInsightsTemplate = Application.Current.Resources["EditModeCallCommercialInsightMultipartDataTemplate"] as DataTemplate);
            }

            return _viewModeCommercialInsightsTemplate ?? (_viewModeCommercialInsightsTemplate = Application.Current.Resources["ViewModeCallCommercialInsightMultipartDataTemplate"] as DataTemplate);
        }
    }
}
