/*
 * Shows an event's related records in a list of fixed size: after sorting, at most 11 rows appear,
 * or the first 10 plus one extra string row that says how many more records exist. That string row
 * is told apart from the records only by its type, so three nested selectors choose its
 * left-column template, its item template and its container style. A rebind runs through
 * BindItemsSource: sort, cut the collection, add the count row, rebuild the templates for the
 * current row count, then assign ItemsSource. Row selections and the overflow button first rewrite
 * the top navigation-history entry so that a return goes to the parent event view model, and then
 * notify the page's related-sections behavior. The list's own ScrollViewer has vertical scrolling
 * turned off, and its mouse-wheel events are passed on to its ancestors.
 */
#pragma warning disable 1591
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Linq;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using CommunityToolkit.WinUI.UI.Controls;
using CommunityToolkit.WinUI.UI.Controls.Primitives;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Markup;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository.EM;
using SeltaVo.Service;
using SeltaVo.Service.EM;
using SeltaVo.Settings;
using SeltaVo.View;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.View.EM;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.EM;
using Tortenex.CrmDesktop.Views.Features;

namespace SeltaVo.View.EM
{
    class EMEventRelatedList : TortenexRelatedList, IEMDeferredSectionContent
    {
        /// <summary>
        /// Row limit for the list. With 11 rows or fewer, every row is shown. With 12 or more, only
        /// 10 records are shown and an eleventh row holds the "more records" message, so the list
        /// never exceeds 11 rows.
        /// </summary>
        private const int MAX_DISPLAYED_ROWS = 11; 
        /// <summary>
        /// Height in pixels of the border that buildNoRecordsText returns in place of the list.
        /// </summary>
        private const int NO_RECORDS_CONTROL_HEIGHT = 68;
        /// <summary>
        /// Pixel width of the first column. It is used by SetColumnsInitialWidth and by both
        /// GetColumnWidth overloads.
        /// </summary>
        private const int FIRST_COLUMN_WIDTH = 265;

        /// <summary>
        /// Attached flag stored on each inner ScrollViewer, false by default. The wheel patch in
        /// OnListViewLoaded sets it once, so a later Loaded event does not add the handlers again.
        /// </summary>
        private static readonly DependencyProperty IsWheelPatchAppliedProperty =
                DependencyProperty.RegisterAttached(
                    "IsWheelPatchApplied",
                    typeof(bool),
                    typeof(EMEventRelatedList),
                    new PropertyMetadata(false));

        /// <summary>
        /// Turns off sorting by column header for users. BindItemsSource still applies
        /// CurrentSortColumn before it cuts the list.
        /// </summary>
        protected override bool ColumnSortEnabled => false;

        /// <summary>
        /// Resolved once when the instance is constructed. BindItemsSource uses it to look up the
        /// object's singular or plural label.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Falls back to an empty string when there is no DescribeControl or when it has no title.
        /// </summary>
        public string HeaderTitle => DescribeControl?.Title ?? string.Empty;
        public int RowCount => RowsCount;
        /// <summary>
        /// Returns null when the describe section is missing. A missing DescribeControl itself is
        /// not guarded.
        /// </summary>
        public virtual string RelationshipName => DescribeControl.DescrSection?.Relationship;
        /// <summary>
        /// The cast throws if the bound model is not an MEMEvent.
        /// </summary>
        protected MEMEvent EMEvent => (MEMEvent)DataContext.BaseDataContext.Model;
        /// <summary>
        /// Resolved from the service locator each time it is read. It is not cached.
        /// </summary>
        private INavigationService NavigationService => ServiceLocator.Current.GetInstance<INavigationService>();

        /// <summary>
        /// Chooses the left-column template per row. A string item is the appended "N more" row,
        /// and any other item is a record.
        /// </summary>
        private class LeftColumnDataTemplateSelector : DataTemplateSelector
        {
            public DataTemplate _standardRecordTemplate { get; set; }
            public DataTemplate _moreRecordsCountTemplate { get; set; }
            public LeftColumnDataTemplateSelector(DataTemplate standardRecordTemplate, DataTemplate moreRecordsCountTemplate)
            {
                _standardRecordTemplate = standardRecordTemplate;
                _moreRecordsCountTemplate = moreRecordsCountTemplate;
            }

            protected override DataTemplate SelectTemplateCore(object item)
            {
                if (item is string) return _moreRecordsCountTemplate;
                return _standardRecordTemplate;
            }

            /// <summary>
            /// The overload that takes a container ignores the container and applies the same type
            /// test.
            /// </summary>
            protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
            {
                return SelectTemplateCore(item);
            }
        }

        /// <summary>
        /// Chooses the item template per row with the same string test. The count row is given an
        /// empty DataTemplate, so only its left column shows text.
        /// </summary>
        private class ItemDataTemplateSelector : DataTemplateSelector
        {
            public DataTemplate _standardRecordTemplate { get; set; }
            public DataTemplate _moreRecordsCountTemplate { get; set; }
            public ItemDataTemplateSelector(DataTemplate standardRecordTemplate, DataTemplate moreRecordsCountTemplate)
            {
                _standardRecordTemplate = standardRecordTemplate;
                _moreRecordsCountTemplate = moreRecordsCountTemplate;
            }

            protected override DataTemplate SelectTemplateCore(object item)
            {
                if (item is string) return _moreRecordsCountTemplate;
                return _standardRecordTemplate;
            }

            protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
            {
                return SelectTemplateCore(item);
            }
        }

        /// <summary>
        /// Gives the appended string row its own container style from application resources, and
        /// every record the standard related-list style. A missing resource key throws on lookup.
        /// </summary>
        private class ListViewItemStyleSelector : StyleSelector
        {
            protected override Style SelectStyleCore(object item, DependencyObject container)
            {
                if (item is string) return (Style)Application.Current.Resources["EMRelatedListMoreRecordsCountItemStyle"];
                return (Style)Application.Current.Resources["RelatedListListViewItemStyle"];
            }
        }

        /// <summary>
        /// creates the ui control (at this point the ui should have been initialized to render and virtualize the framework)
        /// </summary>
        /// <returns></returns>
        public override FrameworkElement buildRelatedListUI()
        {
            return base.buildRelatedListUI();
        }

        protected override TortenexListView PrepareDataListView()
        {
            TortenexListView lv = base.PrepareDataListView();
            // ItemContainerStyle is cleared because a ListView ignores ItemContainerStyleSelector
            // while ItemContainerStyle is set.
            lv.ItemContainerStyle = null;

            lv.ItemContainerStyleSelector = new ListViewItemStyleSelector();
            DisableWheelHorizontalFallback(lv);
            return lv;
        }

        /// <summary>skip CheckMDRLSize - check deprecated</summary>
        public override void CheckMDRLSize(double? overrideSize = null) {}

        /// <summary>
        /// Called on every BindItemsSource. Whether a single template or a selector is needed
        /// depends on the current RowsCount, so both templates are rebuilt each time.
        /// </summary>
        internal override void buildRelatedListForView()
        {
            RebuildRelatedListLeftColumnDataTemplates();
            RebuildRelatedListItemDataTemplates();
        }

        protected override void RebuildRelatedListLeftColumnDataTemplates()
        {
            if (DataContext == null) return;

            // Above the limit, the single template is set to null before the selector is
            // installed, so a template left from an earlier bind does not remain alongside the
            // selector.
            if (RowsCount > MAX_DISPLAYED_ROWS)
            {
                _rl.LeftColumnTemplate = null;
                LeftColumnDataTemplateSelector dts = new LeftColumnDataTemplateSelector(
                BuildFirstColumnDataTemplate(),
                BuildFinalRowFirstColumnDataTemplate());
                _rl.LeftColumnTemplateSelector = dts;
            }
            else
            {
                 _rl.LeftColumnTemplate = BuildFirstColumnDataTemplate();
            }
        }

        protected override void RebuildRelatedListItemDataTemplates()
        {
            if (DataContext == null) return;

            // Same switch as for the left column. For example, 15 rows installs the selector, and
            // 11 rows sets a plain template.
            if (RowsCount > MAX_DISPLAYED_ROWS)
            {
                _rl.ItemTemplate = null;
                ItemDataTemplateSelector dts = new ItemDataTemplateSelector(
                    BuildDataTemplate(),
                    new DataTemplate());
                _rl.ItemTemplateSelector = dts;
            }
            else
            {
                _rl.ItemTemplate = BuildDataTemplate();
            }
        }

        /// <summary>
        /// Builds the first-column cell as XAML text and parses it with XamlReader. The cell is one
        /// header-row control, sized by _firstColWidth and DefaultRowHeight, whose content is the
        /// first page field not hidden by ToHide.
        /// </summary>
        protected override DataTemplate BuildFirstColumnDataTemplate()
        {
            XNamespace customCtlNamespace = XNamespace.Get("using:SeltaVo.View.EM");

            XElement result = new XElement(xmlns + "DataTemplate",
            new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
            new XAttribute(XNamespace.Xmlns + "local", local),
            new XAttribute(XNamespace.Xmlns + "vm", vm),
            new XAttribute(XNamespace.Xmlns + "interactivity", interactivity),
            new XAttribute(XNamespace.Xmlns + "core", core),
            new XAttribute(XNamespace.Xmlns + "EM", customCtlNamespace),
                new XElement(xmlns + "Grid",
                       new XElement(xmlns + "Grid.Resources",
               new XElement(local + "VMValueToViewConverter", new XAttribute(x + "Key", "ValueConverter")),
               new XElement(vm + "VMRelatedList", new XAttribute(x + "Key", "linkCommand"))),
                    new XElement(customCtlNamespace + "EMEventRelatedListLeftHeaderRow",
                        new XAttribute("TotalColumnWidth", _firstColWidth),
                        new XAttribute("RowHeight", DefaultRowHeight),
                            new XElement(customCtlNamespace + "EMEventRelatedListLeftHeaderRow.RowContent")

            )));

            // Both lookups find the elements built just above, so First() cannot come up empty
            // here.
            XElement headerRow = result.Descendants(customCtlNamespace + "EMEventRelatedListLeftHeaderRow").First();
            XElement rowContent = result.Descendants(customCtlNamespace + "EMEventRelatedListLeftHeaderRow.RowContent").First();

            // The icon attribute is added only if a subclass override of CreateIconUriAttribute
            // returns one. The base class adds none.
            XAttribute headerIconUri = CreateIconUriAttribute();
            if (headerIconUri != null)
                headerRow.Add(headerIconUri);

            // Only the first visible field is placed in this column. If every field is hidden, or
            // CreateElement returns null, the row is left empty and gets no tooltip.
            DescribeFieldConfig visibleField = DescribeControl.PageFields.FirstOrDefault(field => !ToHide(field));
            if (visibleField != null)
            {
                XElement control = CreateElement(visibleField, 0);
                if (control != null)
                {
                    XAttribute toolTip = CreateElementTooltip(visibleField);
                    if (toolTip != null)
                    {
                        // The tooltip is copied by value onto the header row's TextToolTip
                        // attribute. The attribute produced by CreateElementTooltip is not
                        // attached as it is.
                        XAttribute toolTipAttrib = new XAttribute("TextToolTip", toolTip.Value);
                        headerRow.Add(toolTipAttrib);
                    }
                    rowContent.Add(control);
                }
            }
            return XamlReader.Load(result.ToString()) as DataTemplate;
        }

        /// <summary>
        /// Hook for subclasses that supplies an icon attribute for the header row. Returning null
        /// leaves the row without an icon.
        /// </summary>
        protected virtual XAttribute CreateIconUriAttribute()
        {
            return null;
        }

        protected override void SetColumnsInitialWidth()
        {
            _colWidth = STANDARD_COLUMN_WIDTH;
            _firstColWidth = FIRST_COLUMN_WIDTH;
        }

        protected override int GetColumnWidth(DescribeFieldConfig field, int columnIndex)
        {
            // This index-based overload widens column 0 only in full-list view. Elsewhere every
            // column gets the standard width.
            if (columnIndex == 0 && _isFullListView) return FIRST_COLUMN_WIDTH;
            return STANDARD_COLUMN_WIDTH;
        }

        public bool IsCached { get; set; }

        /// <summary>
        /// When IsCached is set, the built list is kept, so a cached section can be shown again
        /// without being rebuilt.
        /// </summary>
        internal override void Cleanup()
        {
            //only called when section tab may have changed - not when data may have been saved
            if (IsCached)
            {
                return;
            }
            base.Cleanup();
        }

        /// <summary>
        /// Null when the parent page's view model is not a VMEMEventDetail, or when its behavior is
        /// not an EMRelatedSectionsBehavior. The null-conditional call in NotifyTapped then does
        /// nothing.
        /// </summary>
        private EMRelatedSectionsBehavior Behavior
        {
            get
            {
                var vm = ParentPage?.DataContext as VMEMEventDetail;
                if (vm == null) return null;
                return vm.RelatedSectionsBehavior as EMRelatedSectionsBehavior;
            }
        }

        public void NotifyTapped()
        {
            Behavior?.NotifyRowTapped(this);
        }

        public override void RelatedList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only selections that add items fix the navigation state and notify the behavior. A
            // pure deselection goes straight to the base handler.
            if (e.AddedItems.Count > 0)
            {
                var eventVm = ParentPage?.DataContext as VMEMEventDetail;
                if (eventVm != null)
                {
                    EnsureRetToVmOnCurrentNavState(eventVm);
                    NotifyTapped();
                }
            }
            base.RelatedList_SelectionChanged(sender, e);
        }

        /// <summary>
        /// If the top history entry is a MasterDetailSectionPage state whose returnToVM is false,
        /// it is replaced in place. The new state is built from parentVm, the same page type and
        /// true, and every parameter of the old entry is copied onto it.
        /// </summary>
        public static void EnsureRetToVmOnCurrentNavState(VMEMEventDetail parentVm)
        {
            if (parentVm == null) return;
            // The "as" cast yields null when the registered service is not the concrete
            // NavigationService. The method then returns without changes.
            NavigationService navService = ServiceLocator.Current.GetInstance<INavigationService>() as NavigationService;
            NavigationHistory history = navService?.History;
            if (history == null || history.Count == 0) return;

            var top = history.Peek();
            if (top.returnToVM) return;
            if (top.PageType != typeof(MasterDetailSectionPage)) return;

            // PopRaw and PushRaw swap only this one entry. The rest of the history stays in its
            // order.
            history.PopRaw();
            var replacement = new TortenexNavigationState(parentVm, typeof(MasterDetailSectionPage), true);
            foreach (var kvp in top.Parameters)
                replacement.AddParameter(kvp.Key, kvp.Value);
            history.PushRaw(replacement);
        }

        /// <summary>
        /// Position-based overload. The first field always gets the wide column, whatever the view
        /// mode.
        /// </summary>
        protected override int GetColumnWidth(bool firstField)
        {
            if (firstField) return FIRST_COLUMN_WIDTH;//Add icon width
            return STANDARD_COLUMN_WIDTH;
        }

        /// <summary>
        /// Builds the left cell for the count row. Its Border uses the same width and row height as
        /// a record cell so the rows line up. The TextBlock and its tooltip bind to the item
        /// itself, which is the message string.
        /// </summary>
        private DataTemplate BuildFinalRowFirstColumnDataTemplate()
        {
            XElement finalRowTemplate = new XElement(xmlns + "DataTemplate",
                new XAttribute(XNamespace.Xmlns + "x", x),
                new XElement(xmlns + "Border",
                    new XAttribute("Width", _firstColWidth),
                    new XAttribute("Height", DefaultRowHeight),
                    new XElement(xmlns + "Border.Background",
                        new XElement(xmlns + "SolidColorBrush",
                            new XAttribute("Color", "{ThemeResource SystemAltHighColor}"))),
                    new XAttribute("BorderBrush", "{ThemeResource  DividerStrokeColorDefaultBrush}"),
                    new XAttribute("BorderThickness", "0 0 0 1"),
                    new XElement(xmlns + "TextBlock",
                        new XAttribute("Text", "{Binding}"),
                        new XAttribute("Style", "{ThemeResource BodyTextBlockStyle}"),
                        new XAttribute("HorizontalAlignment", "Left"),
                        new XAttribute("VerticalAlignment", "Center"),
                        new XAttribute("Margin", "13 10 13 10"),
                        new XAttribute("ToolTipService.ToolTip", "{Binding}"))));

            return XamlReader.Load(finalRowTemplate.ToString()) as DataTemplate;
        }

        // Called after ApplyUserSort to add an extra item to the collection reflecting the number of records
        // hidden behind the "..." row in RL (only the first 10 sorted records are displayed).  That extra item must
        // come after sorting is applied - otherwise it will show up in the wrong order against other list items.
        internal override void BindItemsSource()
        {
            if (DataContext == null) return;

            // Sorting happens here, before the collection is cut, so the 10 or 11 rows kept are
            // the first ones in sort order.
            Sort(CurrentSortColumn);

            // Sets how many records to keep. For example, 15 rows gives a depth of 10, and 9 rows
            // gives a depth of 11, so Take keeps all 9.
            int collectionDepth = RowsCount > MAX_DISPLAYED_ROWS ? 10 : MAX_DISPLAYED_ROWS;

            ObservableCollection<object> oc =
                new ObservableCollection<object>(_sourceColl.Take(collectionDepth).ToList());

            if (RowsCount > MAX_DISPLAYED_ROWS)
            {
                // The hidden count is measured against the 10 records shown. For example, 15 rows
                // leaves 5 in the message.
                int recordsCount = RowsCount - collectionDepth;
                DescribeObjectResult result = _metadataProvider.GetDescribeObjectResult(DescribeControl.ObjectName);
                // Uses the object's singular label for exactly one hidden record and the plural
                // label otherwise. If the describe result is missing, the label is an empty
                // string.
                string recordLabel = recordsCount == 1 ? result?.Label ?? "" : result?.LabelPlural ?? "";
                string moreRecordsMessage =
                    VaultCrmCommonMessageManager.FormatNumberMoreRecordsMessage(recordsCount.ToString(), recordLabel);

                oc.Add(moreRecordsMessage);
            }

            // The templates are rebuilt before ItemsSource is assigned, so the new rows are
            // created with the selector that matches this row count.
            buildRelatedListForView();

            _rl.ItemsSource = oc;

        }

        internal override List<Button> GetCustomSectionButtons()
        {
            // Overflow button with the "more" glyph, shown in the section header.
            var menuButton = new Button
            {
                Content = new FontIcon
                {
                    FontFamily = new FontFamily("Segoe Fluent Icons"),
                    FontSize = 18,
                    Glyph = FontIconGlyphLookup.LookupGlyph(FontIconType.MoreOverflow),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                },
                Style = (Style)Application.Current.Resources["BorderlessButtonStyle"],
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0)
            };
            // Visibility is bound to the Count of the full source collection through
            // CountToVisibility, so the button follows the number of records, not the number of
            // displayed rows.
            menuButton.SetBinding(UIElement.VisibilityProperty, new Binding
            {
                Source = SourceColl,
                Path = new PropertyPath("Count"),
                Converter = new CountToVisibility()
            });
            menuButton.Click += OnManageClicked;
            return [menuButton];
        }

        private void OnManageClicked(object sender, RoutedEventArgs e)
        {
            // Uses the same navigation fix and tap notification as a row selection, before it
            // leaves the page.
            var parentVm = ParentPage?.DataContext as VMEMEventDetail;
            if (parentVm != null)
            {
                EnsureRetToVmOnCurrentNavState(parentVm);
                NotifyTapped();
            }
            var dbProvider = ServiceLocator.Current.GetInstance<IEMDatabaseServiceProviding>();
            // Reloads the event by id from the local store, and uses the in-memory model if the
            // lookup returns null.
            MEMEvent eventModel = dbProvider.GetObject<MEMEvent>("em_event__v", EMEvent.id) ?? EMEvent;
            NavigationService.Navigate(
                VMEMManageSheet.PageType,
                new VMEMManageSheet(eventModel, DescribeControl));
        }

        internal override Dictionary<string, object> AddNewArgs()
        {
            Dictionary<string, object> addNewArgs = base.AddNewArgs();
            INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            // Passes the current top navigation state to the add-new flow. Dictionary.Add throws
            // if the base arguments already contain this key.
            addNewArgs.Add("NavigationState", navigationService.Peek());
            return addNewArgs;
        }

        internal override FrameworkElement buildNoRecordsText()
        {
            // The list is collapsed so that only the returned placeholder occupies the section.
            _rl.Visibility = Visibility.Collapsed;
            Border border = new Border
            {
                Height = NO_RECORDS_CONTROL_HEIGHT,
                BorderThickness = new Thickness(0, 1, 0, 0),
                BorderBrush = (Application.Current.Resources["AppBarBackgroundThemeBrush"] as SolidColorBrush),
                Background = new SolidColorBrush(Colors.White)
            };
            // Reads the localized message and falls back to the English default text when the
            // catalog has no entry.
            string noRecordsText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NO_RECORDS,
            MessageCatalogConstants.MSG_CAT_TABLET, "No records to display");
            TextBlock textBlock = new TextBlock
            {
                Text = noRecordsText,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Style = Application.Current.Resources["SecondaryFillBodyTextBlockStyle"] as Style
            };
            border.Child = textBlock;

            return border;
        }

        /// <summary>
        /// Satisfies IEMDeferredSectionContent by building the UI directly.
        /// </summary>
        public FrameworkElement CreateUI() => buildRelatedListUI();
        /// <summary>
        /// Nothing is loaded asynchronously here. The returned task completes at once.
        /// </summary>
        public async Task LoadAsync() { }

        // Disables vertical scrolling of the list's inner ScrollViewer and keeps its
        // children from handling mouse-wheel input while scrolling is disabled.
        private static void DisableWheelHorizontalFallback(ListView listView)
        {
            // Idempotent: tear down any prior subscription in case the same
            // ListView instance gets re-installed (e.g. after a template rebuild).
            listView.Loaded -= OnListViewLoaded;
            // Handlers are attached when the list loads, because the inner ScrollViewer exists
            // only once the template has been applied.
            listView.Loaded += OnListViewLoaded;
        }

        private static void OnListViewLoaded(object sender, RoutedEventArgs args)
        {
            ListView listView = (ListView)sender;

            // Returns quietly when no ScrollViewer is found, for example if the template has not
            // been applied yet.
            ScrollViewer scrollViewer = listView.GetFirstDescendantOfType<ScrollViewer>();
            if (scrollViewer == null) return;

            // These settings are applied again on every Loaded event. Only the wheel handlers
            // below are guarded by the attached flag.
            scrollViewer.VerticalScrollMode = ScrollMode.Disabled;
            scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

            // Deferred to a later dispatcher pass at low priority, so that the ScrollViewer's
            // visual children can be found when the handlers are attached.
            listView.DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low,
                () =>
                {
                    // The attached flag avoids stacking duplicate handlers.
                    if ((bool)scrollViewer.GetValue(IsWheelPatchAppliedProperty)) return;

                    // Registered with handledEventsToo, so it runs even after a child has marked
                    // the event handled, and it clears the flag so the event keeps bubbling to the
                    // list's ancestors.
                    scrollViewer.AddHandler(
                        UIElement.PointerWheelChangedEvent,
                        new PointerEventHandler((s, e) => { e.Handled = false; }),
                        handledEventsToo: true);

                    scrollViewer.SetValue(IsWheelPatchAppliedProperty, true);

                    // Wheel events bubble from a child up to the ScrollViewer, so this handler
                    // runs before the one on the ScrollViewer. It marks the event handled only
                    // while vertical scrolling stays disabled.
                    PointerEventHandler blockHorizontalWheel = (_, e) =>
                    {
                        if (scrollViewer.VerticalScrollMode != ScrollMode.Disabled) return;
                        e.Handled = true;
                    };

                    // GetChildrenCount + GetChild: ScrollViewer is ContentControl-derived, not a Panel.
                    int childCount = VisualTreeHelper.GetChildrenCount(scrollViewer);
                    // Only the ScrollViewer's direct visual children receive the handler. Elements
                    // deeper in the tree are not patched.
                    for (int i = 0; i < childCount; i++)
                    {
                        if (VisualTreeHelper.GetChild(scrollViewer, i) is UIElement child)
                        {
                            child.AddHandler(UIElement.PointerWheelChangedEvent, blockHorizontalWheel, true);
                        }
                    }
                });
        }
    }
}
#pragma warning restore 1591
