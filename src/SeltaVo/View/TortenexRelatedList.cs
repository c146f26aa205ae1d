/*
 * Builds one related-list section of a record page: a header of sortable column buttons, a list
 * view whose row templates are generated as XAML text at runtime, a title bar with a row-count
 * badge and optional create button, and an empty-state panel. CreateInstance picks a concrete list
 * class from the object name, the parent object and the view model's edit mode, then sets the
 * describe config, data context and parent page that every build method later reads. Rows flow
 * from the parent model's child list through the cached FilteredSource (filtered by a query on the
 * local database) into Sort, which refills SourceColl, the collection bound as the list's
 * ItemsSource. Column widths are shared between the header grids and the generated templates;
 * size-change handlers recompute them and regenerate the templates so cells stay aligned with
 * headers. Cleanup detaches the handlers and releases the data context.
 */
using AutoMapper;

using CommonServiceLocator;

using Metadata.SeltaVo.Metadata.VaultObject;

using SQLite;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.Views.Features;

using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.Utils;
using SeltaVo.View.Call;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Attachments;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.EM.PLE;

using CommunityToolkit.WinUI.Controls;

using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;

using Microsoft.UI;
namespace SeltaVo.View
{
    /// <summary>
    /// Base related-list view; subclasses override the virtual hooks (templates, header
    /// customization, buttons, permission checks, widths, counts) while this class keeps the shared
    /// build, sort, filter and sizing logic. Instances are meant to come from CreateInstance, so
    /// DescribeControl is already set when any build method runs; most members dereference it
    /// without a null check.
    /// </summary>
    public class TortenexRelatedList
    {
        /// <summary>
        /// Pixel width returned by both GetColumnWidth overloads and used as the starting value of
        /// both width fields; the size-change handlers widen columns beyond it but never narrow
        /// them below it.
        /// </summary>
        protected const int STANDARD_COLUMN_WIDTH = 220;

        /// <summary>
        /// Outer vertical panel returned by the build methods and replaced with a new one on each
        /// build. Its child order matters: AddHorizontalScrollToContent expects the title at index
        /// 0 and the list view at index 1.
        /// </summary>
        protected Panel _rlControl = new StackPanel();
        /// <summary>
        /// The list view showing the rows. It is null until buildRelatedListUI or
        /// buildFullRelatedList assigns it, so SetupHeader and the template builders must run only
        /// after that assignment.
        /// </summary>
        protected TortenexListView _rl;
        /// <summary>
        /// Header controls created by SetupHeader, one per visible column in display order; the
        /// click handler walks them to move the sort arrows, and SetupHeader clears them before
        /// each rebuild.
        /// </summary>
        protected List<TortenexSunriseHeader> _buttons = new List<TortenexSunriseHeader>();

        /// <summary>
        /// Header grid for every visible column after the first; it becomes the list view's
        /// TopContent.
        /// </summary>
        protected Grid _headSection;
        /// <summary>
        /// Header grid holding only the first visible column; it becomes the list view's
        /// TopLeftContent, so that column can stay beside the scrolled columns.
        /// </summary>
        protected Grid _topLeftSection;
        /// <summary>
        /// Empty-state element placed in the outer panel when there are no rows; Sort removes it
        /// once rows exist and RefreshSection adds a new one when rows disappear.
        /// </summary>
        protected FrameworkElement _noRecordsCtrl;

        protected bool _rlLoadedEventHandled;
        protected bool _rlFullLoadedEventHandled;
        protected bool _rlControlLoadedEventHandled;
        /// <summary>
        /// True for the full list view; false limits the header and the row templates to the first
        /// few visible columns. Starts true and is overwritten by buildFullRelatedList.
        /// </summary>
        protected bool _isFullListView = true;
        /// <summary>
        /// Resolved once per instance through the service locator; used for describe results and
        /// for the create, update and delete permission checks.
        /// </summary>
        protected readonly IMetadataProvider metadata = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// One delete button shared by all rows of this list. BuildCommonButtons overwrites its Tag
        /// with the row it is building for, so a click acts on whichever row built buttons last.
        /// </summary>
        private Button _deleteButton;

        /// <summary>
        /// Badge showing the row count; created by BuildTotalRowCountElement, and
        /// UpdateRowCountText does nothing while it is null.
        /// </summary>
        protected InfoBadge _totalCountBadge;
        /// <summary>
        /// Automation name stamped on the horizontal scroll viewer created by
        /// AddHorizontalScrollToContent, so later calls and CheckMDRLSize can recognise that viewer
        /// and the wrapping happens once.
        /// </summary>
        private const string _horizontalScrollViewName = "HorizontalScrollViewName";
        /// <summary>
        /// When true, the header border and the title take their colour from a ModuleName binding
        /// instead of the fixed theme brushes.
        /// </summary>
        private bool _medicalModePlaceHolder;

        /// <summary>
        /// Current width of each column after the first, in pixels; HeadSection_SizeChanged writes
        /// it and BuildDataTemplate reads it, so row cells line up with the header columns.
        /// </summary>
        protected double _colWidth;
        /// <summary>
        /// Current width of the first column; TopLeftSection_SizeChanged writes it and
        /// BuildFirstColumnDataTemplate reads it.
        /// </summary>
        protected double _firstColWidth;
        /// <summary>
        /// True when the describe config has exactly one page field; set in SetupHeader and makes
        /// TopLeftSection_SizeChanged stretch that single column to the list's width.
        /// </summary>
        private bool _oneCol;

        /// <summary>
        /// View model of the list; its BaseDataContext.Model is the parent record whose child rows
        /// are shown, and filtering, sorting and the add-new defaults all read it.
        /// </summary>
        private VMRelatedList _dataContext;
        /// <summary>
        /// Active sort column and direction. SetupHeader seeds it from GetDefaultSortColumn, and
        /// header clicks change it in place rather than replacing it; while it is null, header
        /// clicks do nothing.
        /// </summary>
        internal RelatedlistSortCmdParam CurrentSortColumn;
        protected Action<string> _dynamicRowCountText;
        /// <summary>
        /// Set by the owning page to learn the row count; invoked after collection changes, bulk
        /// sorts, data-context refreshes and section refreshes.
        /// </summary>
        public Action<int> UpdateLeftPanelRowCount;

        #region XML Name Space references
        /// <summary>
        /// XAML namespaces used to build DataTemplates as XElement trees; the prefixes declared on
        /// each template root must match these so XamlReader can resolve the converter, view-model
        /// and helper types named in the generated markup.
        /// </summary>
        protected XNamespace xmlns = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        protected XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
        protected XNamespace local = "using:SeltaVo.View.Converter";
        protected XNamespace vm = "using:SeltaVo.ViewModel";
        protected XNamespace suggestions = "using:SeltaVo.View.Controls.Suggestions";
        protected XNamespace interactivity = "using:Microsoft.Xaml.Interactivity";
        protected XNamespace core = "using:Microsoft.Xaml.Interactions.Core";
        protected XNamespace signature = "using:SeltaVo.View.EM.AttendeeRelatedListSignature";
        #endregion
        /// <summary>
        /// Collection bound as the list's ItemsSource. Sort and SortAndUpdateUpdateLeftPanel
        /// replace its whole contents through ReplaceForSorting instead of editing single items.
        /// </summary>
        protected ObservableCollection<SObject> _sourceColl = new ObservableCollection<SObject>();
        protected bool ToSetHeight = true;

        private static ISet<string> _hybridSObjs = new HashSet<string>()
            {
                "Task"
            };
        /// <summary>
        /// Object names that never get a create button from the list; IsCreateableFromRelatedList
        /// checks this set right after the section-level prevent-create flag.
        /// </summary>
        private static ISet<string> _notCreatable =
            new HashSet<string>()
            { "contract__v","contract_line__v", "call2_key_message__v", "call2_detail__v", "call2_discussion__v",
              "call2_expense__v", "call2_sample__v", "call_clickstream__v", "call2__v", "tsf__v", "Task",
              "account__v", "order_line__v", "inventory_monitoring_line__v", "account__v", "order_campaign__v",
              "cycle_plan__v", "cycle_plan_target__v", "cycle_plan_detail__v", "campaign__v", "campaign_target__v",
              "product_metrics__v", "call2_sample_cancel__v", "data_change_request__v", "data_change_request_line__v",
              "sample_inventory__v", "sample_inventory_item__v", "sent_email__v",
              "attachment__sys","call_objective__v", "medical_inquiry_fulfillment__v", "medical_inquiry_fulfillment_response__v",
              "affiliation__v"};

        // can not have hyperlink button for the object types here
        private static List<string> _sobjWithNoHyperlink = new List<string> { "user__sys", "object_type__v" };

        /// <summary>
        /// Objects whose rows never get an Edit button; IsEditablefromRL checks this set before any
        /// other rule.
        /// </summary>
        private static ISet<string> _notEditable = new HashSet<string>() { "call_clickstream__v","Task"};

        /// <summary>
        /// Setting this does not rebuild any UI; the build methods read the value at the time they
        /// run.
        /// </summary>
        public VMRelatedList DataContext
        {
            get { return _dataContext; }
            set { _dataContext = value; }
        }

        internal TortenexListView View
        {
            get { return _rl; }
        }

        public TortenexPage ParentPage { get; set; }

        public bool IsHiddenByRule { get; set; }

        public ObservableCollection<SObject> SourceColl
        {
            get { return _sourceColl; }
        }

        /// <summary>
        /// Zero when the config has no relationship name or there is no parent model, so the count
        /// can be read before data exists without running the filter. Otherwise it is the size of
        /// FilteredSource, which means the first read may run the filtering query, and later reads
        /// return the cached count until RefreshSection clears the cache.
        /// </summary>
        public virtual int RowsCount
        {
            get
            {
                int count = 0;
                if (DescribeControl != null && !string.IsNullOrEmpty(DescribeControl.Name))
                {
                    if (DataContext?.BaseDataContext?.Model != null && FilteredSource != null)
                    {
                        count = FilteredSource.Count;
                    }
                }
                return count;
            }
        }

        public string RowCountText
        {
            get { return FormatRowCountText(); }
        }

        /// <summary>
        /// Wraps the count in parentheses, for example "(3)" for three rows; subclasses override
        /// this for other formats.
        /// </summary>
        protected virtual string FormatRowCountText()
        {
            return $"({RowsCount})";
        }

        /// <summary>
        /// Localized text from the message catalog with "Create" as the fallback;
        /// PrepareTitleHeader uses it as the create button's accessible name.
        /// </summary>
        public string CreateLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CREATE,
                    MessageCatalogConstants.MSG_CAT_COMMON, "Create");
            }
        }

        public DescribeRelatedListConfig DescribeControl { get; set; }

        public bool SimpleView { get; set; }

        /// <summary>
        /// Subclasses return false to make the header buttons untappable and to suppress the sort
        /// arrows in SetupHeader.
        /// </summary>
        protected virtual bool ColumnSortEnabled
        {
            get { return true; }
        }

        public void SetDynamicRowCountText(Action<string> action)
        {
            _dynamicRowCountText = action;
        }

        /// <summary>
        /// Subscribes before any data arrives so every change to SourceColl reports the row count.
        /// SetColumnsInitialWidth is virtual and is called here, so an override runs before the
        /// body of any subclass constructor.
        /// </summary>
        public TortenexRelatedList()
        {
            SourceColl.CollectionChanged += SourceColl_CollectionChanged;
            SetColumnsInitialWidth();
        }

        /// <summary>
        /// Factory choosing the concrete list. Order matters: any list under an event parent is
        /// decided first, then object-specific cases, then edit-mode or view-mode cases for VMBase
        /// view models, then the sample list; anything unmatched falls back to this base class.
        /// Returns null when the config has no object name. Example: attachment__sys under a
        /// contract__v parent gives ContractAttachmentRelatedList, while under em_event__v the
        /// first branch wins and gives EMEventAttachmentRelatedList.
        /// </summary>
        internal static TortenexRelatedList CreateInstance(DescribeRelatedListConfig descr,
                               TortenexObservableObject vmbase, TortenexPage parent = null)
        {
            if (string.IsNullOrEmpty(descr.ObjectName))
            {
                return null;
            }

            TortenexRelatedList rl = null;
            // Every object under an event parent gets an event-specific class here; the switch
            // only decides which one, with EMEventRelatedList for objects not listed.
            if (descr.ParentPage?.ObjectName == "em_event__v") // Event Parent
            {
                switch (descr.ObjectName)
                {
                    case "em_attendee__v":
                        rl = new EM.EMAttendeeRelatedList();
                        break;
                    case "em_event_team_member__v":
                        rl = new EM.EMEventTeamMemberRelatedList();
                        break;
                    case "attachment__sys":
                        rl = new EM.EMEventAttachmentRelatedList();
                        break;
                    case "em_event_session__v":
                        rl = new EM.EMEventSessionRelatedList();
                        break;
                    default:
                        rl = new EM.EMEventRelatedList();
                        break;
                }
            }
            else if (descr.ObjectName == "em_event_session_attendee__v")
            {
                rl = new EM.EMEventSessionAttendeeRelatedList();
            }
            else if (descr.ObjectName == "event_attendee__v")
            {
                rl = new ViewModel.MedicalEvent.EventAttendeeRelatedList();
            }
            else if (descr.ObjectName == "child_account__v")
            {
                rl = new AccountDetail.ChildAccountRelatedList();
            }
            else if (descr.ObjectName == "contract_partner__v")
            {
                rl = new Contract.ContractPartnerRelatedList();
            }
            else if (descr.ObjectName == "attachment__sys")
            {
                // The attachment list class depends on the parent object; parents matched by
                // IsPLEObject share one class, and any other parent gets the generic attachment
                // view list.
                if (descr.ParentPage.ObjectName == "contract__v")
                {
                    rl = new Contract.ContractAttachmentRelatedList();
                }
                else if (descr.ParentPage.ObjectName == "contract_partner__v")
                {
                    rl = new Contract.ContractPartnerAttachmentRelatedList();
                }
                else if (descr.ParentPage.ObjectName == "medical_inquiry__v")
                {
                    rl = new MedicalInquiry.MedicalInquiryRelatedList();
                }
                else if (descr.ParentPage.ObjectName.IsPLEObject())
                {
                    rl = new EM.EMAttachmentViewRelatedList();
                }
                else
                {
                    rl = new AttachmentViewRelatedList();
                }
            }
            else if (descr.ObjectName == "survey_target__v")
            {
                rl = new SeltaVo.View.Surveys.SurveyTargetRelatedList();
            }
            else if (descr.ObjectName == "address__v")
            {
                rl = new Address.AddressRelatedList();
            }
            else if (descr.ObjectName == "medical_insight__v" &&
                vmbase is SeltaVo.ViewModel.MedicalInsights.VMMedicalInsightsConfigurableList)
            {
                // Reached only when the view model is the insights list page; otherwise a
                // medical_insight__v list falls through to the later VMBase branches.
                rl = new MedicalInsights.MedicalInsightsRelatedList();
            }
            else if (descr.ObjectName == "commercial_insight__v" &&
                vmbase is SeltaVo.ViewModel.CommercialInsights.VMCommercialInsightListPage)
            {
                rl = new CommercialInsights.CommercialInsightRelatedList();
            }
            else if (vmbase != null && vmbase is VMBase)
            {
                // In edit mode the line objects get editable list classes, and every other object
                // gets the generic editable list.
                if ((vmbase as VMBase).IsEditMode())
                {
                    if (descr.ObjectName == "order_line__v")
                    {
                        rl = new OrderManagement.OrderLineRelatedList();
                    }
                    else if (descr.ObjectName == "inventory_monitoring_line__v")
                    {
                        rl = new InventoryMonitor.InvMonLineRelatedList();
                    }
                    else if (descr.ObjectName == "affiliation__v")
                    {
                        rl = new Affiliation.AffiliationRelatedListEdit();
                    }
                    else if (descr.ObjectName == "contract_line__v")
                    {
                        rl = new Contract.ContractLineRelatedListEdit();
                    }
                    else if (descr.ObjectName == "content_acknowledgement_item__v")
                    {
                        rl = new AOC.AOCItemLine(vmbase as VMAOC);
                    }
                    else
                    {
                        rl = new TortenexRelatedListEdit();
                    }
                }
                else
                {
                    // In view mode only the listed objects get a class; others leave rl null and
                    // receive the base list below. An order_line__v list whose view model is not a
                    // VMOrder also falls back to the base list.
                    if (descr.ObjectName == "order_line__v")
                    {
                        SeltaVo.ViewModel.OrderManagement.VMOrder order = vmbase as SeltaVo.ViewModel.OrderManagement.VMOrder;
                        if (order != null)
                        {
                            rl = new OrderManagement.OrderLineRelatedListView(order);
                            // A signing order shows plain cells: SimpleView makes CreateElement
                            // emit only text or checkbox elements.
                            if (order.ForSign)
                            {
                                rl.SimpleView = true;
                            }
                        }
                    }
                    else if (descr.ObjectName == "inventory_monitoring_line__v")
                    {
                        rl = new InventoryMonitor.InvMonLineRelatedListView();
                    }
                    else if (descr.ObjectName == "contract_line__v")
                    {
                        rl = new SeltaVo.View.Contract.ContractLineRelatedList();
                    }
                    else if (descr.ObjectName == "affiliation__v")
                    {
                        rl = new SeltaVo.View.Affiliation.AffiliationRelatedList();
                    }
                    else if (descr.ObjectName == "call2__v")
                    {
                        rl = new SeltaVo.View.Call.CallRelatedList();
                    }
                    else if (descr.ObjectName == "sample_inventory_item__v")
                    {
                        rl = new MySample.SampleInventoryItemList();
                    }
                    else if (descr.ObjectName == "content_acknowledgement_item__v")
                    {
                        rl = new SeltaVo.View.AOC.AOCItemLineView();
                    }
                }
            }
            else if (vmbase is SeltaVo.ViewModel.MySample.VMMySampleList)
            {
                rl = new MySample.TopLevelPLBasedList("created_date__v", "sample_inventory__v");
            }

            // Fallback for every case above that did not assign a class.
            if (rl == null)
            {
                rl = new TortenexRelatedList();
            }

            // DescribeControl must be set before InitDataContext, which reads its object name; the
            // parent page is set last and may be null.
            rl.DescribeControl = descr;
            rl.InitDataContext(vmbase);
            rl.ParentPage = parent;

            return rl;
        }

        /// <summary>
        /// Only VMBase view models produce a related-list data context; a null or other view model
        /// leaves DataContext as it was. Each successful call creates a new VMRelatedList and
        /// replaces the current one.
        /// </summary>
        internal virtual void InitDataContext(TortenexObservableObject vmbase)
        {
            if (vmbase != null && vmbase is VMBase)
            {
                DataContext = VMRelatedList.CreateInstance(DescribeControl.ObjectName,
                    vmbase as VMBase, new Dictionary<string, object>());
            }
        }

        /// <summary>
        /// Keeps a data context that CreateInstance already made; only when none exists does it
        /// create one from the parent page's own view model and object name.
        /// </summary>
        public virtual void Init(TortenexPage parentPage)
        {
            ParentPage = parentPage;

            if (ParentPage != null && ParentPage.DataContext != null)
            {
                // Skipped when a data context exists, so calling Init after CreateInstance does
                // not replace the list's data context.
                if (_dataContext is null)
                {
                    _dataContext = VMRelatedList.CreateInstance(ParentPage.DataContext.SObjectName,
                        ParentPage.DataContext, new Dictionary<string, object>());
                }
            }
        }

        /// <summary>
        /// Returns a new border on each call so SetupHeader can wrap its two header grids
        /// separately. The default look is the column-header fill with a one-pixel top line.
        /// </summary>
        public virtual Microsoft.UI.Xaml.Controls.Border getHeaderBorder()
        {
            Microsoft.UI.Xaml.Controls.Border theBorder = new Microsoft.UI.Xaml.Controls.Border();

            theBorder.DataContext = DataContext;

            if (_medicalModePlaceHolder)
            {

                theBorder.Style = (Style)Application.Current.Resources["RelatedListTopBorder"];



                Microsoft.UI.Xaml.Data.Binding moduleBinding = new Microsoft.UI.Xaml.Data.Binding();
                moduleBinding.Path = new Microsoft.UI.Xaml.PropertyPath("ModuleName");
                moduleBinding.Mode = Microsoft.UI.Xaml.Data.BindingMode.OneTime;
                moduleBinding.Converter = new SeltaVo.View.Converter.ModuleNameToColor();
                moduleBinding.FallbackValue = Application.Current.Resources["Module_Color_Unknown"] as SolidColorBrush;
                theBorder.SetBinding(Microsoft.UI.Xaml.Controls.Border.BorderBrushProperty, moduleBinding);
            }
            else
            {
                theBorder.Background = Application.Current.Resources["ColumnHeaderFill"] as SolidColorBrush;
                theBorder.BorderThickness = new Thickness(0, 1, 0, 0);
                theBorder.BorderBrush = Application.Current.Resources["AppBarBackgroundThemeBrush"] as SolidColorBrush;
            }

            return theBorder;
        }

        /// <summary>
        /// Builds both header grids from the page fields and attaches them to the list view, so the
        /// list view must exist. The first visible field goes into the top-left grid and the rest
        /// into head-grid columns 0, 1, 2 and so on. Example: fields A (hidden), B, C, D put B
        /// top-left, C at head column 0 and D at head column 1. CurrentSortColumn is reset to the
        /// default, so rebuilding the header drops a sort the user chose.
        /// </summary>
        public virtual void SetupHeader()
        {
            Microsoft.UI.Xaml.Controls.Border theBorder = getHeaderBorder();
            Microsoft.UI.Xaml.Controls.Border theTopLeftBorder = getHeaderBorder();


            _headSection = new Grid();
            _headSection.DataContext = _dataContext;
            _headSection.RowDefinitions.Clear();

            _topLeftSection = new Grid();
            _topLeftSection.DataContext = _dataContext;
            _topLeftSection.RowDefinitions.Clear();

            var rd = new RowDefinition();
            rd.Height = GridLength.Auto;
            _headSection.RowDefinitions.Add(rd);

            _topLeftSection.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Column index inside the head grid; the first visible field leaves it at 0 so the
            // next field starts the head grid at column 0.
            int currentColIndex = 0;

            _buttons.Clear();

            // Read before the loop because the loop uses it to decide which header shows a sort
            // arrow.
            CurrentSortColumn = GetDefaultSortColumn();

            bool _firstCol = true;
            // Counts every page field, hidden ones included, so one visible field among two
            // configured fields does not count as a single-column list.
            _oneCol = DescribeControl.PageFields.Count == 1;

            foreach (DescribeFieldConfig f in DescribeControl.PageFields)
            {
                // Compact view stops once the head grid holds four columns (indexes 0 to 3), so it
                // shows at most five visible columns counting the top-left one; BuildDataTemplate
                // applies the same limit so cells match headers.
                if (currentColIndex > 3 && !_isFullListView)
                {
                    break;
                }

                // Hidden fields get no column, no header and no index, and ToHide is the same test
                // the template builders use, which keeps header and cell columns aligned.
                if (ToHide(f))
                {
                    continue;
                }
                //add column in grid
                ColumnDefinition column = new ColumnDefinition();
                // The test counts all page fields, hidden ones included, so two fields with one
                // hidden still get a fixed pixel width rather than a star width.
                if (DescribeControl.PageFields.Count > 1) //this is to adjust the column is wider when there is only one column in related list.
                {
                    column.Width = new GridLength(GetColumnWidth(_firstCol));
                }
                else
                {
                    column.Width = new GridLength(1.0, GridUnitType.Star);
                }

                // The first visible column's definition goes only into the top-left grid; the head
                // grid's definitions start with the second visible field.
                if (_firstCol)
                {
                    _topLeftSection.ColumnDefinitions.Add(column);
                }
                else
                {
                    _headSection.ColumnDefinitions.Add(column);
                }

                //add header button
                TortenexSunriseHeader columnHeader = new TortenexSunriseHeader();
                columnHeader.Wrap = false;
                columnHeader.Header = f.GetColumnHeaderLabel();
                // With sorting enabled the header reports clicks to columnHeader_Click; otherwise
                // taps are disabled and any arrows already set on earlier headers are cleared.
                if (ColumnSortEnabled)
                {
                    columnHeader.HeaderClick = columnHeader_Click;
                }
                else
                {
                    columnHeader.IsTapEnabled = false;
                    clearSortIndicator();
                }

                //optional customizations - allow subclass to update header button
                columnHeader = CustomizeColumnHeader(columnHeader, f);

                // CustomizeColumnHeader may return a different header instance; the returned one
                // is the one stored and placed in the grid.
                _buttons.Add(columnHeader);

                // indicating sorted column
                if (CurrentSortColumn != null)
                {
                    // sort indicator has been set
                    if (ColumnSortEnabled &&
                        (!string.IsNullOrEmpty(CurrentSortColumn.RefFieldName)
                        && !string.IsNullOrEmpty(f.BindProperty)
                        && CurrentSortColumn.RefFieldName == f.BindProperty ||
                            string.IsNullOrEmpty(CurrentSortColumn.RefFieldName)
                            && (string.IsNullOrEmpty(f.BindProperty) || !f.BindProperty.Contains("."))
                            && CurrentSortColumn.SortFieldName == f.DefnField.Name))
                    {
                        // The arrow shows only when sorting is enabled and either both the sort
                        // and this field name the same reference path, or the sort has no
                        // reference path and this field is a plain binding whose field name equals
                        // the sort field. Example: a sort on name__v with no reference path marks
                        // a name__v column with a plain binding, but not a column bound through a
                        // dotted path.
                        if (CurrentSortColumn.Ascending)
                        {
                            columnHeader.ShowSortUp = true;
                            columnHeader.ShowSortDown = false;
                        }
                        else
                        {
                            columnHeader.ShowSortUp = false;
                            columnHeader.ShowSortDown = true;
                        }
                    }
                }

                // Number fields get right-aligned headers, matching the right-aligned number cells
                // built by the text element builders.
                Field fld = f.DefnField;

                // Do some formatting on the header
                columnHeader.HeaderHorizontalContentAlignment = fld.IsNumberFieldType ? HorizontalAlignment.Right : HorizontalAlignment.Left;

                // HeaderName is the field name that setSortIndicator matches against.
                columnHeader.HeaderName = f.DefnField.Name;
                // A dotted bind property means the column shows a value reached through a
                // reference, so the command parameter carries that path as its reference field;
                // the click handler and Sort then sort on the path instead of the bare field name.
                if (!string.IsNullOrEmpty(f.BindProperty)
                    && f.BindProperty.Contains("."))
                {
                    columnHeader.HeaderCommandParameter = new RelatedlistSortCmdParam(fld.Name,
                            DescribeControl.ObjectName, DescribeControl.Name, f.BindProperty);
                }
                else
                {
                    columnHeader.HeaderCommandParameter = new RelatedlistSortCmdParam(fld.Name,
                            DescribeControl.ObjectName, DescribeControl.Name);
                }

                // The first visible field is placed in the top-left grid and flips the
                // first-column flag; every later field goes into the head grid and advances the
                // index.
                if (_firstCol)
                {
                    _topLeftSection.Children.Add(columnHeader);
                    Grid.SetRow(columnHeader, 0);
                    Grid.SetColumn(columnHeader, currentColIndex);

                    _firstCol = false;
                    currentColIndex = 0;
                }
                else
                {
                    _headSection.Children.Add(columnHeader);
                    Grid.SetRow(columnHeader, 0);
                    Grid.SetColumn(columnHeader, currentColIndex);
                    currentColIndex++;
                }

            }

            // Removing before adding keeps one subscription per handler even when SetupHeader runs
            // several times. Both handlers react to the list view's size, not to the size of the
            // header grids.
            _rl.SizeChanged -= HeadSection_SizeChanged;
            _rl.SizeChanged += HeadSection_SizeChanged;
            _rl.SizeChanged -= TopLeftSection_SizeChanged;
            _rl.SizeChanged += TopLeftSection_SizeChanged;



            // The header grids are shown through the list view's top and top-left content, inside
            // borders from getHeaderBorder.
            theBorder.Child = _headSection;
            theTopLeftBorder.Child = _topLeftSection;
            _rl.TopContent = theBorder;
            _rl.TopLeftContent = theTopLeftBorder;


        }
        /// <summary>
        /// Virtual so subclasses can start with other widths; called from the base constructor.
        /// </summary>
        protected virtual void SetColumnsInitialWidth()
        {
            _colWidth = STANDARD_COLUMN_WIDTH;
            _firstColWidth = STANDARD_COLUMN_WIDTH;
        }



        /// <summary>
        /// Hook for subclasses; the base returns the header unchanged.
        /// </summary>
        protected virtual TortenexSunriseHeader CustomizeColumnHeader(TortenexSunriseHeader columnHeader, DescribeFieldConfig field)
        {
            return columnHeader;
        }

        /// <summary>
        /// Ignores calls before the list has a width. The work is queued on the UI thread and waits
        /// 100 ms so layout settles first. With one column, the width becomes the larger of the
        /// standard width and the list width, applied only when it changes by at least 2 pixels,
        /// and then the left template is regenerated. Example: list width 900 and current width 220
        /// give a new first-column width of 900. With several columns it only resets the width to
        /// the standard value.
        /// </summary>
        protected async void TopLeftSection_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_rl is null || _rl.ActualWidth < 1.0)
            {
                return;
            }
            ThreadingUtil.ForceOnUILow(async () =>
            {
                await Task.Delay(100);
                if (_oneCol)
                {
                    Grid myGrid = _topLeftSection;
                    if (myGrid.ColumnDefinitions != null && myGrid.ColumnDefinitions.Count == 1)
                    {
                        double oldFirstColSize = _firstColWidth; // start at instantiated size (based on metaXML)
                        double newFirstColWidth = Math.Max(GetColumnWidth(true), _rl.ActualWidth);
                        if (Math.Abs(newFirstColWidth - oldFirstColSize) >= 2.0) // need at least a 2 pixed change to resize
                        {
                            _firstColWidth = newFirstColWidth;
                            myGrid.ColumnDefinitions[0].Width = new GridLength(_firstColWidth, GridUnitType.Pixel);

                            // The left-column template bakes the width into its markup, so it has
                            // to be regenerated after the width changes.
                            RebuildRelatedListLeftColumnDataTemplates();
                        }
                    }
                }
                else
                {
                    _firstColWidth = GetColumnWidth(true);
                }
                return;
            });
        }

        /// <summary>
        /// Spreads the list width, minus the first column, evenly over the head-grid columns, but
        /// only when that exceeds the standard width. Example: width 1100 with 4 columns gives
        /// (1100 - 220) / 4 = 220, not more than 220, so the width stays at 220; width 1300 gives
        /// 270, a 50-pixel change, so every column is set to 270 and the row template is
        /// regenerated.
        /// </summary>
        protected async void HeadSection_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_rl is null || _rl.ActualWidth < 1.0)
            {
                return;
            }
            ThreadingUtil.ForceOnUILow(async () =>
            {
                await Task.Delay(100);
                var myGrid = _headSection;
                if (myGrid.ColumnDefinitions != null && myGrid.ColumnDefinitions.Count > 0)
                {
                    int colCount = myGrid.ColumnDefinitions.Count;
                    double newColWidth = ((double)_rl.ActualWidth - GetColumnWidth(true)) / colCount;
                    if (newColWidth > GetColumnWidth(false))
                    {
                        // Changes under 2 pixels are ignored so small layout jitter does not
                        // regenerate the template on every size event.
                        if (Math.Abs(newColWidth - _colWidth) >= 2.0)// need at least a 2 pixed change to resize
                        {
                            GridLength gridColWidth = new GridLength(newColWidth, GridUnitType.Pixel);
                            _colWidth = newColWidth;
                            // if column width is different...redo all column definitions
                            for (int colCounter = 0; colCounter < colCount; colCounter++)
                            {
                                myGrid.ColumnDefinitions[colCounter].Width = gridColWidth;
                            }
                            // The row template bakes _colWidth into its column definitions, so it
                            // is regenerated after the width changes.
                            RebuildRelatedListItemDataTemplates();
                        }
                    }
                    else
                    {
                        // When the even split is no wider than the standard width, the width falls
                        // back to the standard value without touching the grid or the template.
                        _colWidth = GetColumnWidth(false);
                    }
                }
                return;
            });
        }

        /// <summary>
        /// Both rebuild methods read the current width fields, so they must run after those fields
        /// are updated.
        /// </summary>
        protected virtual void RebuildRelatedListLeftColumnDataTemplates()
        {
            _rl.LeftColumnTemplate = BuildFirstColumnDataTemplate();
        }
        protected virtual void RebuildRelatedListItemDataTemplates()
        {
            _rl.ItemTemplate = BuildDataTemplate();

        }

        /// <summary>
        /// Default sort taken from the describe config, which depends on whether this is the full
        /// or the compact view.
        /// </summary>
        protected virtual RelatedlistSortCmdParam GetDefaultSortColumn()
        {
            return DescribeControl.GetSortColumn(_isFullListView);
        }

        #region TortenexRelatedList Sorting

        /// <summary>
        /// The sender is the inner button whose parent is the header control; any other sender is
        /// ignored. Clicking the current sort column flips its direction, and clicking another
        /// column makes it the sort column ascending. Then the arrows are redrawn on every header
        /// and Sort runs. Example: sorted by name ascending, a click on name gives descending and a
        /// click on a date column gives date ascending. While CurrentSortColumn is null the click
        /// does nothing.
        /// </summary>
        protected void columnHeader_Click(object sender, RoutedEventArgs e)
        {
            TortenexSunriseHeader button = ((sender as Button).Parent) as TortenexSunriseHeader;
            if (button is null)
            {
                return;
            }
            RelatedlistSortCmdParam objParam = button.HeaderCommandParameter as RelatedlistSortCmdParam;

            if (CurrentSortColumn != null)
            {
                if (objParam != null)
                {
                    // Same match rule as SetupHeader, but both sides here are sort parameters:
                    // equal reference paths, or no reference path on either side and equal field
                    // names.
                    if ((!string.IsNullOrEmpty(CurrentSortColumn.RefFieldName)
                        && !string.IsNullOrEmpty(objParam.RefFieldName)
                        && CurrentSortColumn.RefFieldName == objParam.RefFieldName)
                        || (string.IsNullOrEmpty(CurrentSortColumn.RefFieldName)
                            && string.IsNullOrEmpty(objParam.RefFieldName)
                            && CurrentSortColumn.SortFieldName == objParam.SortFieldName))
                    {
                        CurrentSortColumn.Ascending = !CurrentSortColumn.Ascending;
                    }
                    else
                    {
                        // The existing sort object is updated in place rather than replaced, so
                        // anything holding CurrentSortColumn sees the new column.
                        CurrentSortColumn.Ascending = true;
                        CurrentSortColumn.RefFieldName = objParam.RefFieldName;
                        CurrentSortColumn.SortFieldName = objParam.SortFieldName;
                        CurrentSortColumn.ColumnHeaderlabel = objParam.ColumnHeaderlabel;
                    }
                }

                // Only the clicked header shows an arrow; every other header has both arrows
                // cleared.
                foreach (var columnHeader in _buttons)
                {
                    if (columnHeader == button)
                    {
                        if (CurrentSortColumn.Ascending)
                        {
                            columnHeader.ShowSortUp = true;
                            columnHeader.ShowSortDown = false;
                        }
                        else
                        {
                            columnHeader.ShowSortUp = false;
                            columnHeader.ShowSortDown = true;
                        }
                    }
                    else
                    {
                        columnHeader.ShowSortUp = false;
                        columnHeader.ShowSortDown = false;
                    }
                }

                Sort(CurrentSortColumn);
            }
        }

        /// <summary>
        /// Cache behind FilteredSource; null means not yet computed, and RefreshSection sets it
        /// back to null to force a new query.
        /// </summary>
        private List<SObject> _filteredSource;

        /// <summary>
        /// Computed on first read and reused afterwards, so rows added to the parent's child list
        /// do not appear until RefreshSection clears the cache. The first read needs DataContext
        /// and its parent model to exist.
        /// </summary>
        public virtual List<SObject> FilteredSource
        {
            get
            {
                if (_filteredSource != null)
                {
                    return _filteredSource;
                }

                _filteredSource = GetFilteredSObjects(DescribeControl.Name,
                    DescribeControl.ObjectName, DataContext.BaseDataContext.Model, DescribeControl?.DescrSection?.CriterialVql);
                return _filteredSource;
            }
        }

        /// <summary>
        /// Starts from the parent model's child list named by the relationship and keeps only rows
        /// whose ids pass a local-database query that combines the template-exclusion predicate
        /// with the optional criteria script, preserving the child list's order. It returns the
        /// child list itself when there is nothing to filter or the list is empty. If the criteria
        /// script cannot be turned into a predicate, the error is logged and only the template
        /// exclusion applies, or no filtering at all when that is empty too.
        /// </summary>
        protected List<SObject> GetFilteredSObjects(string rlName, string objectName, SObject parentSObject, string criteriaVQL)
        {
            List<SObject> ret = new List<SObject>();
            // Rows come from DataContext's model; the parentSObject argument is passed only to the
            // predicate builder.
            List<SObject> source = DataContext.BaseDataContext.Model.GetChild(rlName);

            // Do not show objects from templates - always add exclusion query
            string templateExclusionQuery = TemplateExclusionQuery.NotTemplatePredicate(objectName);
            if (criteriaVQL.IsNothing() && templateExclusionQuery.IsNothing() || source.Count == 0)
            {
                ret = source;
                return ret;
            }

            // Initialize the predicate with the template exclusion
            string sqlPredicate = templateExclusionQuery;

            if (criteriaVQL.IsSomething())
            {
                var vqlResult = ServiceLocator.Current.GetInstance<IVqlQueryBuilder>()
                    .GetRelatedObjectPredicate(parentSObject, objectName, criteriaVQL);
                // Item2 carries the error text from the predicate builder and Item1 the predicate;
                // a non-empty error means Item1 is not used.
                if (!string.IsNullOrEmpty(vqlResult.Item2))
                {
                    ActivityLog.updateActionLog("CriteriaVQL", "RelatedList-" + objectName,
                        "Failed to get predicate from VQL script: " + vqlResult.Item2, "", "", "", "", "", ActivityLog.logid.LOGID_ALREADY_COMMITTED);
                    if (templateExclusionQuery.IsNothing())
                    {
                        ret = source;
                        return ret;
                    }
                }
                else
                {
                    // Combine the VQL predicate with the template exclusion
                    sqlPredicate = CombineSqlQueryPredicate.CombinePredicates(templateExclusionQuery,
                        vqlResult.Item1);
                }
            }
            // Rows with an empty id are left out of the IN list and therefore never pass the
            // filter.
            var ids = source.Select(x => x.id).Where(x => x.IsSomething()).ToList();
            // The query selects only ids; the rows themselves stay the in-memory objects from the
            // child list.
            string sqlString = CombineSqlQueryPredicate.CombineWhereQueryWithPredicate(
               "SELECT id FROM " + objectName + " WHERE id IN " + ids.ToCommaSeperated(), sqlPredicate);

            // Create a HashSet of filtered ids, then build a list in the source order
            SQLiteConnectionWithLock connection = DbFunc.NewPooledConn;
            // Set of ids that passed the query, used to filter the child list in its own order.
            HashSet<string> filteredIds = new HashSet<string>();
            // The pooled connection is locked for the whole query and read, and the lock is
            // released when reading finishes.
            using (connection.Lock())
            using (var reader = connection.CreateCommand(sqlString).ExecuteReader())
            {
                while (reader.Read())
                {
                    string objid = reader.VGetString(0);
                    if (objid.IsSomething())
                    {
                        filteredIds.Add(objid);
                    }
                }
            }

            // Iterating the child list instead of the reader keeps the original row order, and a
            // duplicate row in the child list stays duplicated.
            foreach (var item in source)
            {
                if (filteredIds.Contains(item.id))
                {
                    ret.Add(item);
                }
            }

            return ret;
        }

        /// <summary>
        /// Does nothing until the sort parameter, the data context and the parent model exist. It
        /// sorts a copy of the filtered rows so the FilteredSource cache keeps its order, then
        /// refills the bound collection. Order lines and inventory monitoring lines with no sort
        /// field use their own InsertByOrder ordering; every other case uses RelatedListComparer
        /// with the field name, direction and reference path.
        /// </summary>
        internal virtual void Sort(RelatedlistSortCmdParam param)
        {
            if (param is null || DataContext is null || DataContext.BaseDataContext is null
                || DataContext.BaseDataContext.Model is null)
            {
                return;
            }

            // make a copy of the source
            List<SObject> source = FilteredSource.ToList();

            // An empty sort field on order lines means the lines' own order; every row must be an
            // MOrderLine, since the cast throws otherwise.
            if (param.SObjectName == "order_line__v" && string.IsNullOrEmpty(param.SortFieldName))
            {
                // Sort order lines by order of the order
                List<MOrderLine> orderedLines = new List<MOrderLine>();
                foreach (SObject item in source)
                {
                    orderedLines.InsertByOrder((MOrderLine)item);
                }

                // Replace our main source
                _sourceColl.ReplaceForSorting(orderedLines);
            }
            else if (param.SObjectName == "inventory_monitoring_line__v" && string.IsNullOrEmpty(param.SortFieldName))
            {
                // Sort by object name (product)
                List<MInventoryMonitoringLine> orderedLines = new List<MInventoryMonitoringLine>();
                foreach (SObject item in source)
                {
                    orderedLines.InsertByOrder((MInventoryMonitoringLine)item);
                }
                _sourceColl.ReplaceForSorting(orderedLines);
            }
            else
            {
                // The model type comes from the sort parameter's object name, so the comparer can
                // read the sort field from that type.
                source.Sort(new RelatedListComparer(SObjectBuilder.GetModelType(param.SObjectName),
                    param.SortFieldName, param.Ascending, param.RefFieldName));

                // Replace our main source
                _sourceColl.ReplaceForSorting(source);
            }

            // Remove NoRecordsCtrl
            if (_sourceColl.Count > 0 && _noRecordsCtrl != null)
            {
                // Only the empty-state control is removed here; the list view's own visibility is
                // left as it is.
                _rlControl.Children.Remove(_noRecordsCtrl);
            }
        }

        /// <summary>
        /// Clears both arrows on every header, for example when sorting is disabled.
        /// </summary>
        internal void clearSortIndicator()
        {
            foreach (var b in _buttons)
            {
                b.ShowSortUp = false;
                b.ShowSortDown = false;
            }
        }

        /// <summary>
        /// Sets the arrows on the first header whose HeaderName equals the given field name and
        /// stops there; no other header is cleared.
        /// </summary>
        internal void setSortIndicator(string name, bool isAscend)
        {
            foreach (var b in _buttons)
            {
                if (b.HeaderName.Equals(name))
                {
                    b.ShowSortUp = isAscend;
                    b.ShowSortDown = !isAscend;
                    return;
                }
            }
        }
        #endregion

        private bool IsHybridSObj(string sobjName)
        {
            return false;
        }

        /// <summary>
        /// Compact build. Order matters: the list view must exist before SetupHeader, the title is
        /// added before the list so it sits at index 0, templates are set before binding, and
        /// BindItemsSource sorts the rows before RowsCount decides on the empty state. When the
        /// parent page is not in view mode it returns null, after _rlControl has already been
        /// replaced with an empty panel. ParentPage must be set.
        /// </summary>
        public virtual FrameworkElement buildRelatedListUI()
        {
            _rlControl = new StackPanel();

            if (!ParentPage.ViewMode)
            {
                return null;
            }

            _rlControl.Background = Application.Current.Resources["ColorC"] as SolidColorBrush;

            // Virtual, so subclasses can supply their own list view; the base also hooks Loaded
            // and selection there.
            _rl = PrepareDataListView();

            SetupHeader();

            // Total number
            FrameworkElement title = PrepareTitleHeader();
            _rlControl.Children.Add(title);

            buildRelatedListForView();

            // Binding happens before the list is added so it shows sorted rows from the start.
            BindItemsSource();

            _rlControl.Children.Add(_rl);

            // The empty-state call also collapses the list view.
            if (RowsCount == 0)
            {
                _noRecordsCtrl = buildNoRecordsText();
                _rlControl.Children.Add(_noRecordsCtrl);
            }

            UpdateRowCountText();
            return _rlControl;
        }

        //3 states here:
        //1) First load of the control -> Source coll will be empty and newItems will have everything, so we sort on the main UI then update the left panel
        //2) Column sort on the RL -> We sort and then update the left panel
        //3) Filter with items being added externally -> We sort and then update the left panel
        protected virtual void SortAndUpdateUpdateLeftPanel(IEnumerable<SObject> newItems)
        {
            // Detaching the per-change handler stops the row-count callback from firing for each
            // change made by the bulk replacement; one callback is sent explicitly afterwards.
            SourceColl.CollectionChanged -= SourceColl_CollectionChanged;
            SourceColl.ReplaceForSorting(newItems);
            SourceColl.CollectionChanged += SourceColl_CollectionChanged;

            // Update left panel.  Note that we have not subscribed to the collection changed event while sorting. Need to manually update here.
            UpdateLeftPanelRowCount?.Invoke(RowsCount);
        }
        /// <summary>
        /// Height starts at the window height plus 300 and is tightened later by CheckMDRLSize;
        /// single selection means a tap gives one added item, which RelatedList_SelectionChanged
        /// expects.
        /// </summary>
        protected virtual TortenexListView PrepareDataListView()
        {
            TortenexListView ret = new TortenexListView()
            {
                ItemContainerStyle = Application.Current.Resources["RelatedListListViewItemStyle"] as Style,
                Style = Application.Current.Resources["SunriseRelatedListView"] as Style,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                MaxHeight = (App.Window.Bounds.Height + 300)
            };

            // this is to avoid being too close to the empty space at the bottom of related lists
            ret.Footer = new Grid() { Height = 15 };

            // Loaded is when the inner scroll viewer exists, so scroll setup and horizontal
            // wrapping happen there.
            ret.Loaded += rl_Loaded;
            ret.SelectionMode = ListViewSelectionMode.Single;
            ret.SelectionChanged += RelatedList_SelectionChanged;

            return ret;
        }

        /// <summary>
        /// Builds the title row: title and count badge in an auto-width grid on the left, buttons
        /// in the right column, and a star column between them that pushes the buttons to the right
        /// edge. The button panel stays collapsed unless a create button or at least one custom
        /// button is added.
        /// </summary>
        protected virtual FrameworkElement PrepareTitleHeader()
        {
            Grid titleWithButtons = new Grid();

            titleWithButtons.HorizontalAlignment = HorizontalAlignment.Stretch;
            titleWithButtons.VerticalAlignment = VerticalAlignment.Center;
            titleWithButtons.Name = "gridTitle";
            titleWithButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            titleWithButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // # Records
            Microsoft.UI.Xaml.Controls.TextBlock title = new Microsoft.UI.Xaml.Controls.TextBlock();
            title.DataContext = DataContext;
            title.Style = Application.Current.Resources["RelatedListSectionTitle"] as Style;

            title.VerticalAlignment = VerticalAlignment.Stretch;

            // With the module-colour mode the title colour comes from ModuleName through a
            // converter and no text is set; otherwise the text is the config title.
            if (_medicalModePlaceHolder)
            {
                Microsoft.UI.Xaml.Data.Binding moduleBinding = new Microsoft.UI.Xaml.Data.Binding();
                moduleBinding.Path = new Microsoft.UI.Xaml.PropertyPath("ModuleName");
                moduleBinding.Mode = Microsoft.UI.Xaml.Data.BindingMode.OneTime;
                moduleBinding.Converter = new SeltaVo.View.Converter.ModuleNameToColor();
                moduleBinding.FallbackValue = Application.Current.Resources["Module_Color_Unknown"] as SolidColorBrush;
                title.SetBinding(Microsoft.UI.Xaml.Controls.TextBlock.ForegroundProperty, moduleBinding);
            }
            else
            {
                title.Text = DescribeControl.Title;
            }


            titleWithButtons.Children.Add(title);
            Grid.SetColumn(title, 0);

            // Row Count
            FrameworkElement rowCount = BuildTotalRowCountElement();

            titleWithButtons.Children.Add(rowCount);
            Grid.SetColumn(rowCount, 1);

            // buttons
            StackPanel rightButtons = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Stretch,
                Visibility = Visibility.Collapsed
            };

            // The create button's accessible name is set to CreateLabel here, replacing the name
            // BuildNewButton gave it.
            if (IsCreateableFromRelatedList())
            {
                Button createBtn = BuildNewButton();
                AutomationProperties.SetName(createBtn, CreateLabel);
                AutomationProperties.SetItemType(createBtn, "TortenexTextButton");
                // Styling comes after naming so subclasses can change the look without losing the
                // accessible name.
                CustomizeNewButton(createBtn);
                rightButtons.Children.Add(createBtn);
                rightButtons.Visibility = Visibility.Visible;
            }

            // Create Custom Buttons.
            foreach (Button customBtn in GetCustomSectionButtons())
            {
                rightButtons.Children.Add(customBtn);
                rightButtons.Visibility = Visibility.Visible;
            }

            // Fixed-height row whose height comes from an application resource.
            Grid headerRow = new Grid();
            headerRow.Height = (double)Application.Current.Resources["Sunrise44"];
            // offset
            headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) });
            headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) });

            Grid.SetColumn(titleWithButtons, 0);
            Grid.SetColumn(rightButtons, 2);

            headerRow.Children.Add(titleWithButtons);
            headerRow.Children.Add(rightButtons);

            // The white background panel returned here becomes child 0 of the outer panel in the
            // compact view.
            StackPanel returnPanel = new StackPanel()
            {
                Background = new SolidColorBrush(Colors.White),
                Children = { headerRow }
            };

            return returnPanel;
        }
        /// <summary>
        /// Keeps the badge in a field so UpdateRowCountText can update its value later.
        /// </summary>
        protected virtual FrameworkElement BuildTotalRowCountElement()
        {
            _totalCountBadge = new InfoBadge
            {
                Style = Application.Current.Resources["InformationalValueInfoBadgeStyle"] as Style,
                Margin = new Thickness(8, 0, 0, 0)
            };
            return _totalCountBadge;
        }
        /// <summary>
        /// Icon-only button; its accessible name has already been set by PrepareTitleHeader.
        /// </summary>
        protected virtual void CustomizeNewButton(Button createBtn)
        {
            createBtn.Content = new FontIcon() { Glyph = FontIconGlyphLookup.LookupGlyph(Tortenex.CrmDesktop.Common.Features.FontIconType.New), Height = 16, Width = 16 };
            createBtn.Style = Application.Current.Resources["BorderlessButtonStyle"] as Style;
            createBtn.VerticalAlignment = VerticalAlignment.Center;
            createBtn.Margin = new Thickness(16, 0, 8, 0);
            createBtn.Padding = new Thickness(8);
        }

        /// <summary>
        /// Ordered checks where the first decisive one wins: the section's prevent flag, the
        /// not-creatable set, medical inquiries under an account that is not a person account,
        /// order rules, inventory monitoring rules, the disable-new settings for the parent's
        /// record type, and finally the create permission. Example: order__v under account__v is
        /// creatable only when the relationship uses the account__v field (or is not found) and the
        /// account has a default order type; under any other parent it is not.
        /// </summary>
        public virtual bool IsCreateableFromRelatedList()
        {
            if (DescribeControl?.DescrSection?.IsPreventRecordCreate == true)
            {
                return false;
            }
            if (_notCreatable.Contains(DescribeControl.ObjectName) && !IsHybridSObj(DescribeControl.ObjectName))
            {
                return false;
            }

            // can not create new medical_inquiry__v with
            // person account as parent page
            if (DescribeControl.ObjectName == "medical_inquiry__v"
                && DescribeControl.ParentPage.ObjectName == "account__v"
                && ParentPage.DataContext != null)
            {
                // Blocks creation only when the parent's model is an account that is not a person
                // account; without an account view model this check is passed.
                VMAccountDetail accDetail = ParentPage.DataContext as VMAccountDetail;
                if (accDetail != null && accDetail.Model != null
                    && !(accDetail.Model as MAccount).ispersonaccount__v)
                {
                    return false;
                }
            }

            // Orders and inventory monitoring always return here and never reach the settings or
            // permission checks below.
            if (DescribeControl.ObjectName == "order__v")
            {
                if (DescribeControl.ParentPage.ObjectName == "account__v")
                {
                    metadata.GetDescribeObjectResult(DescribeControl.ObjectName);
                    //determine which field the order object references
                    ChildRelationship childRelationship = (from x in metadata.GetDescribeObjectResult(
                        _dataContext.BaseDataContext.SObjectName).ChildRelationships
                                           where x.Name == DescribeControl.Name
                                           select x).FirstOrDefault();
                    // The relationship is looked up on the parent's describe by the list's
                    // relationship name; a relationship through a field other than account__v
                    // blocks creation, while a missing relationship lets the next check decide.
                    if (childRelationship != null && childRelationship.Field != "account__v")
                    {
                        return false;
                    }
                    VMAccountDetail accDetail = ParentPage.DataContext as VMAccountDetail;
                    if (accDetail != null && accDetail.Model != null
                        && (accDetail.Model as MAccount).DefaultOrderType != null)
                    {
                        return true;
                    }
                }

                return false;
            }
            // Inventory monitoring is creatable only under an account whose model allows a new
            // inventory monitoring record.
            if (DescribeControl.ObjectName == "inventory_monitoring__v")
            {
                if (DescribeControl.ParentPage.ObjectName == "account__v")
                {
                    VMAccountDetail accDetail = ParentPage.DataContext as VMAccountDetail;
                    if (accDetail != null && accDetail.Model != null
                        && (accDetail.Model as MAccount).CanNewInventoryMonitoring())
                    {
                        return true;
                    }
                }
                return false;
            }

            // new button may be disabled by settings for the parent record type
            string rtDevName = null;
            // The parent's record type name; it stays null without a parent data context, and then
            // only entries naming all__v can match below.
            if (ParentPage.DataContext != null)
            {
                var baseDataContext = ParentPage.DataContext;
                rtDevName = metadata.GetObjectTypeApiNameById(baseDataContext.RecordTypeId, baseDataContext.SObjectName);
            }

            // Each setting names a child object, a parent object and the record types for which
            // the new button is disabled.
            foreach (var disableNew in CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.IRelatedListMetadataProvider>().GetNewBtnSettings())
            {
                if (disableNew.SObject.Equals(DescribeControl.ObjectName) &&
                    disableNew.ParentSObject.Equals(DescribeControl.ParentPage.ObjectName))
                {
                    foreach (string rt in disableNew.RecordTypeNames)
                    {
                        // A record type matches either by exact name or by the word all__v in any
                        // letter case, for example "ALL__V".
                        if (!string.IsNullOrEmpty(rt) && (rt.Equals(rtDevName)
                            || "all__v".Equals(rt.ToLower())))
                        {
                            return false;
                        }
                    }
                }
            }

            // Reached only when no rule above decided; the object's create permission gives the
            // result.
            return metadata.CanCreate(DescribeControl.ObjectName, true);
        }

        /// <summary>
        /// Collapses the list view as a side effect, so whoever adds rows later has to show it
        /// again, as RefreshSection does. Returns a 512-pixel white border with a top line holding
        /// the no-result control.
        /// </summary>
        internal virtual FrameworkElement buildNoRecordsText()
        {
            _rl.Visibility = Visibility.Collapsed;

            Microsoft.UI.Xaml.Controls.Border border = new Microsoft.UI.Xaml.Controls.Border()
            {
                BorderThickness = new Thickness(0, 1, 0, 0),
                BorderBrush = Application.Current.Resources["LineGrey"] as SolidColorBrush,
                Height = 512,
                Background = new SolidColorBrush(Colors.White)
            };

            // we reuse the old no record control in Search result control
            // To make it compatible, Margin = 0.5*(Height-NoSearchResultControl.Height)
            NoSearchResultControl ctrl = new NoSearchResultControl();
            ctrl.Margin = new Thickness(0, 171, 0, 0);

            border.Child = ctrl;

            return border;
        }

        internal bool IsFullListView
        {
            get { return _isFullListView; }
        }

        /// <summary>
        /// Full-page build. Unlike the compact build there is no title row and no selection
        /// handler, and the Loaded handler only limits height. The outer panel holds the list view
        /// and possibly the empty state. For a VMTopLevelPLBasedList data context the row count
        /// comes from that view model's own collection instead of RowsCount.
        /// </summary>
        internal virtual FrameworkElement buildFullRelatedList(bool isFullListView = true)
        {
            // Stored before SetupHeader and the template builders, which both read it to decide
            // how many columns to show.
            _isFullListView = isFullListView;

            StackPanel fullPanel = new StackPanel(); ;
            _rlControl = fullPanel;

            // Built inline instead of through PrepareDataListView, so selection and the compact
            // Loaded handler are not attached here.
            _rl = new TortenexListView()
            {
                IsSwipeEnabled = false,
                MaxHeight = (App.Window.Bounds.Height + 300),
                Style = Application.Current.Resources["SunriseRelatedListView"] as Style,
                ItemContainerStyle = Application.Current.Resources["RelatedListListViewItemStyle"] as Style,
                HorizontalContentAlignment = HorizontalAlignment.Stretch
            };

            // this is to avoid being too close to the empty space at the bottom of related lists
            _rl.Footer = new Grid() { Height = 15 };

            _rl.Loaded += rl_fullLoaded;

            SetupHeader();

            _rlControl.Children.Add(_rl);

            buildRelatedListForView();

            BindItemsSource();


            int theCount = 0;
            // This view model keeps its own rows, which RowsCount does not see.
            if (DataContext is VMTopLevelPLBasedList)
            {
                theCount = (DataContext as VMTopLevelPLBasedList).SourceColl.Count;
            }
            else
            {
                theCount = RowsCount;
            }

            if (theCount == 0)
            {
                _noRecordsCtrl = buildNoRecordsText();
                _rlControl.Children.Add(_noRecordsCtrl);
            }
            else
            {

                // Height can only be checked once the panel is in the tree, so it is done on its
                // Loaded event when there are rows to show.
                _rlControl.Loaded += _rlControl_Loaded;
            }

            return _rlControl;
        }

        /// <summary>
        /// Opens the tapped row through the data context's view command when rows are viewable; a
        /// change that adds no item, or more than one, does nothing.
        /// </summary>
        public virtual void RelatedList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsViewableFromRL(null))
            {
                return;
            }

            VMRelatedList vm = DataContext;
            if (vm != null && e.AddedItems.Count == 1)
            {
                SObject sobj = e.AddedItems[0] as SObject;
                if (sobj != null)
                {
                    vm.CommandView.Execute(sobj);
                }
            }
        }

        protected void _rlControl_Loaded(object sender, RoutedEventArgs e)
        {
            CheckRLSize();
        }

        /// <summary>
        /// Extra buttons for the title row; the base adds none.
        /// </summary>
        internal virtual List<Button> GetCustomSectionButtons()
        {
            return new List<Button>();
        }

        internal virtual List<Button> GetTopActionBarButtons()
        {
            return new List<Button>();
        }

        /// <summary>
        /// The accessible name set here is replaced by CreateLabel in PrepareTitleHeader.
        /// </summary>
        internal virtual Button BuildNewButton()
        {
            Button newButton = new Button();
            newButton.Click += this.newButton_Click;

            AutomationProperties.SetName(newButton,
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NEW,
                    MessageCatalogConstants.MSG_CAT_COMMON, "New"));

            return newButton;
        }

        /// <summary>
        /// Collects defaults from AddNewArgs and builds a record-type selector flyout anchored
        /// below the clicked button, passing it the parent view model and the defaults.
        /// </summary>
        protected virtual void newButton_Click(object sender, RoutedEventArgs e)
        {
            Dictionary<string, object> parameters = AddNewArgs();

            TortenexFlyout recordTypeSelector = new TortenexFlyout() { IsOpen = false };
            recordTypeSelector.Placement = Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Bottom;
            recordTypeSelector.PlacementTarget = sender as FrameworkElement;
            recordTypeSelector.Content = new RecordTypeSelector(ParentPage.DataContext, recordTypeSelector, parameters);
        }

        /// <summary>
        /// Subclass buttons come first, then View, Edit and Delete.
        /// </summary>
        internal virtual List<ButtonBase> BuildActionButtons(SObject sobj)
        {
            List<ButtonBase> buttons = new List<ButtonBase>();

            BuildCustomButtons(sobj, buttons);
            BuildCommonButtons(sobj, buttons);

            return buttons;
        }
        internal virtual void BuildCustomButtons(SObject sobj, List<ButtonBase> buttons)
        {
            //to be overridden, to build the buttons in the top RL header when right click a row which is not a current row
        }

        internal virtual List<ButtonBase> BuildCustomLeftPanelButtons(SObject sobj)
        {
            return new List<ButtonBase>();
        }

        /// <summary>
        /// Shows RowsCount in the badge; does nothing when no badge was built.
        /// </summary>
        protected virtual void UpdateRowCountText()
        {
            if (_totalCountBadge != null)
            {
                _totalCountBadge.Value = RowsCount;
            }
        }

        /// <summary>
        /// Fires on every change of the bound collection, which is why bulk replacement in
        /// SortAndUpdateUpdateLeftPanel detaches it first.
        /// </summary>
        protected virtual void SourceColl_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateLeftPanelRowCount?.Invoke(RowsCount);
        }

        /// <summary>
        /// Adds View, Edit and Delete buttons in that order, each only when its check passes. View
        /// and Edit run the data context's commands with the row as parameter, so DataContext must
        /// not be null.
        /// </summary>
        internal virtual void BuildCommonButtons(SObject sobj, List<ButtonBase> buttons)
        {
            if (IsViewableFromRL(sobj))
            {
                Button favViewButton = new Button();
                favViewButton.Style = Application.Current.Resources["ViewTortenexAppBarButtonStyle"] as Style;
                AutomationProperties.SetName(favViewButton, MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_VIEW, MessageCatalogConstants.MSG_CAT_COMMON, "View"));
                favViewButton.Command = DataContext.CommandView;
                favViewButton.CommandParameter = sobj;

                buttons.Add(favViewButton);
            }

            if (IsEditablefromRL(sobj))
            {
                Button favEditButton = new Button();
                favEditButton.Style = Application.Current.Resources["EditTortenexAppBarButtonStyle"] as Style;
                AutomationProperties.SetName(favEditButton, MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_EDIT, MessageCatalogConstants.MSG_CAT_COMMON, "Edit"));
                favEditButton.Command = DataContext.Commandedit__v;
                favEditButton.CommandParameter = sobj;

                buttons.Add(favEditButton);
            }

            if (IsDeleteablefromRL(sobj))
            {
                // The delete button is created and wired once, then reused with a new Tag for each
                // row.
                if (_deleteButton == null)
                {
                    _deleteButton = new Button();
                    _deleteButton.Click += deleteButton_Click;
                    _deleteButton.Style = Application.Current.Resources["DeleteTortenexAppBarButtonStyle"] as Style;
                    AutomationProperties.SetName(_deleteButton, MessageManager.getMessageCatalogWithDefault("DELETE",
                        "Common", "Delete"));
                }
                _deleteButton.Tag = sobj;
                buttons.Add(_deleteButton);
            }
        }

        /// <summary>
        /// Shows a confirmation dialog; Confirm_Delete_Click runs only when the user confirms.
        /// </summary>
        private async void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            await new TortenexWarning(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CONFIRM_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Are you sure?"), MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Delete"), MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"), Confirm_Delete_Click).Show();
        }

        /// <summary>
        /// Deletes the row held in the sender's Tag and navigates back; nothing happens when the
        /// sender is not a button carrying a row.
        /// </summary>
        internal virtual void Confirm_Delete_Click(object sender, RoutedEventArgs e)
        {
            var ms = DataServiceFactory.GetInstance();
            Button delete_button = sender as Button;
            if (delete_button != null && delete_button.Tag != null)
            {
                SObject obj = delete_button.Tag as SObject;
                if (obj != null)
                {
                    Delete(obj);

                    ServiceLocator.Current.GetInstance<INavigationService>().GoBack();
                }
            }
        }

        /// <summary>
        /// Auto-sync merging is switched off around the delete and the send trigger, then set back
        /// to whatever the current navigation requires.
        /// </summary>
        internal virtual void Delete(SObject obj)
        {
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);

            DataServiceFactory.GetInstance().Delete(obj);
            RealTimeSyncUtils.TriggerAutoSend();

            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
        }

        protected virtual bool IsViewableFromRL(SObject sObject = null)
        {
            return true;
        }

        /// <summary>
        /// Rows in the not-editable set are never editable; medical inquiries and calls become
        /// read-only once submitted. Otherwise both the object's update permission and the row's
        /// own editable state must allow it.
        /// </summary>
        protected virtual bool IsEditablefromRL(SObject sObject)
        {
            if (_notEditable.Contains(sObject.SObjName))
            {
                return false;
            }
            if (sObject.SObjName.Equals("medical_inquiry__v"))
            {
                var medicalInq = sObject as MMedicalInquiry;
                if (medicalInq.IsSubmitted())
                {
                    return false;
                }
            }
            else if (sObject.SObjName.Equals("call2__v"))
            {
                var call = sObject as MCall;
                if (call.IsSubmitted())
                {
                    return false;
                }
            }

            return metadata.CanUpdate(sObject.SObjName, true) && sObject.IsEditable();
        }

        /// <summary>
        /// Both the row's own deletable state and the object's delete permission must allow it.
        /// </summary>
        protected virtual bool IsDeleteablefromRL(SObject sObject)
        {
            if (!sObject.IsDeleteable())
            {
                return false;
            }
            return metadata.CanDelete(sObject.SObjName);
        }




        /// <summary>
        /// Call this function AFTER the header section is set up
        /// </summary>
        protected virtual void AddHorizontalScrollToContent()
        {
            // Needs the outer panel to have children and the list view to have items; otherwise
            // nothing is wrapped.
            if (_rlControl == null
                || _rlControl.Children.Count == 0 || _rl?.Items == null)
            {
                return;
            }
            //for related list without fixed column, wrap the items in a horizontal scroll view
            if (!_rl.IsFixedColumnSetup)
            {
                // Once wrapped, the viewer is the outer panel's last child, so finding it there
                // means only the height needs checking.
                UIElement lastItem = _rlControl.Children[_rlControl.Children.Count - 1];
                if (lastItem is ScrollViewer
                    && AutomationProperties.GetName(lastItem) == _horizontalScrollViewName)
                {
                    CheckMDRLSize();
                    return;
                }

                // if it is not a scroll view, it means we need to add it. (add it only once)


                // top and bottom items should be always there
                FrameworkElement topItem = _rlControl.Children[0] as FrameworkElement;
                // Child 1 is taken to be the list view, following the order buildRelatedListUI
                // adds children in.
                FrameworkElement itemsSource = _rlControl.Children[1] as FrameworkElement;
                // An optional third child, such as the empty state, is moved into the viewer
                // together with the list.
                FrameworkElement scrollView = _rlControl.Children.Count > 2 ? _rlControl.Children[2] as FrameworkElement : null;

                // minus out these margin to make sure all elements can fit in one page
                double topHeight = topItem.ActualHeight + topItem.Margin.Top + topItem.Margin.Bottom;
                double itemsHeight = itemsSource.ActualHeight + itemsSource.Margin.Top + itemsSource.Margin.Bottom;
                if (scrollView != null)
                {
                    // The third child gets the height left in the parent after the title and the
                    // list, minus 20 pixels.
                    scrollView.Height = ((_rlControl.Parent as FrameworkElement).ActualHeight - topHeight - itemsHeight - 20);
                }

                // Horizontal scrolling only; vertical scrolling stays with the list view's own
                // viewer, set up in rl_Loaded.
                ScrollViewer sv = new ScrollViewer()
                {
                    ZoomMode = ZoomMode.Disabled,
                    HorizontalScrollMode = ScrollMode.Enabled,
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Visible,
                    VerticalScrollMode = ScrollMode.Disabled,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Disabled
                };
                // The name marks this viewer so the next call finds it and does not wrap twice.
                AutomationProperties.SetName(sv, _horizontalScrollViewName);

                // now re-organize the panel: put items source and scroll view into one stack panel.
                _rlControl.Children.Remove(itemsSource);
                if (scrollView != null)
                {
                    _rlControl.Children.Remove(scrollView);
                }

                var sp = new StackPanel();
                sp.Children.Add(itemsSource);
                if (scrollView != null)
                {
                    sp.Children.Add(scrollView);
                }

                sv.Content = sp;
                _rlControl.Children.Add(sv);
            }

            // Runs on both paths, so the height limit is applied whether or not wrapping happened.
            CheckMDRLSize();
        }


        /// <summary>
        /// Limits the list's height when its panel no longer fits its parent (within 30 pixels).
        /// The limit is the space left after the other children and a 30-pixel margin, rounded down
        /// to a multiple of 51, with 153 as the minimum. Example: panel 1000, parent 800, other
        /// children 100 give (1000 - 200 - 100 - 30) = 670, which rounds down to 663.
        /// </summary>
        public void CheckRLSize()
        {
            TortenexListView rl = _rl;
            if (rl is null)
            {
                return;
            }

            FrameworkElement topSection = rl.Parent as FrameworkElement;
            if (topSection is null)
            {
                return;
            }
            FrameworkElement viewRoot = topSection.Parent as FrameworkElement;
            if (viewRoot is null)
            {
                return;
            }
            //Get the height of the other sections of record
            if (topSection.ActualHeight + 30 > viewRoot.ActualHeight)
            {
                // The amount by which the panel exceeds its parent, subtracted so the result fits
                // inside the parent.
                double topSectionMargin = topSection.ActualHeight - viewRoot.ActualHeight;
                double otherSectionHeights = 0;
                if (!(topSection is Microsoft.UI.Xaml.Controls.Panel topSectionAsPanel)) { return; }
                foreach (var otherSect in topSectionAsPanel.Children)
                {
                    if (otherSect == rl)
                    {
                        continue;
                    }
                    FrameworkElement otherSectionElem = otherSect as FrameworkElement;
                    otherSectionHeights = otherSectionHeights + otherSectionElem.ActualHeight;
                }

                // Rounds down to whole steps of 51 pixels, so the list shows complete steps.
                double rlHeight = Math.Floor((double)(topSection.ActualHeight - topSectionMargin - otherSectionHeights - 30) / 51) * 51;
                if (rlHeight < 3 * 51)
                {
                    rlHeight = 3 * 51;
                }
                rl.MaxHeight = rlHeight;
            }
        }

        /// <summary>
        /// Sets the list's maximum height to the available height (the override, or else the
        /// parent's height) minus the heights of every other child, counting children inside the
        /// horizontal viewer except the list itself. Minimum 153. Example: parent 900 and a
        /// 44-pixel title give 856. Unlike CheckRLSize, there is no rounding.
        /// </summary>
        public virtual void CheckMDRLSize(double? overrideSize = null)
        {
            TortenexListView rl = _rl;
            if (rl is null)
            {
                return;
            }

            Panel rlPanel = _rlControl;
            if (rlPanel is null)
            {
                return;
            }

            FrameworkElement viewRoot = rlPanel.Parent as FrameworkElement;
            if (viewRoot == null)
            {
                return;
            }

            double otherSectionHeights = 0;
            foreach (var otherSect in rlPanel.Children)
            {
                if (otherSect == rl)
                {
                    continue;
                }

                if (otherSect is ScrollViewer
                    && AutomationProperties.GetName(otherSect) == _horizontalScrollViewName)
                {
                    // The list can sit inside the horizontal viewer, so that viewer's other
                    // children are added one by one instead of counting the viewer as a whole.
                    ScrollViewer sv = otherSect as ScrollViewer;
                    if (sv.Content != null && sv.Content is Panel svc)
                    {

                        foreach (var svi in svc.Children)
                        {
                            if (svi == rl)
                            {
                                continue;
                            }
                            FrameworkElement svScrollElem = svi as FrameworkElement;
                            otherSectionHeights += svScrollElem?.ActualHeight ?? 0;
                        }
                    }
                }
                else
                {
                    FrameworkElement otherSectionElem = otherSect as FrameworkElement;
                    otherSectionHeights += otherSectionElem?.ActualHeight ?? 0;
                }
            }
            // The override lets callers size against a height other than the parent's current one.
            double rlHeight = (overrideSize ?? viewRoot.ActualHeight) - otherSectionHeights;

            if (rlHeight < 3 * 51)
            {
                rlHeight = 3 * 51;
            }
            rl.MaxHeight = rlHeight;
        }

        /// <summary>
        /// The full view only limits height on load; it does no scroll or wrapping setup.
        /// </summary>
        protected void rl_fullLoaded(object sender, RoutedEventArgs e)
        {
            CheckRLSize();
        }

        //Don't make this an async void as all the find descendant functions need to run on the UI thread
        protected void rl_Loaded(object sender, RoutedEventArgs e)
        {
            // The inner scroll viewer exists only after the template is applied, which is why this
            // runs on Loaded; without one it returns quietly.
            if (_rl?.GetFirstDescendantOfType<ScrollViewer>() is not ScrollViewer vListSv)
            {
                return;
            }

            vListSv.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            vListSv.VerticalScrollMode = ScrollMode.Enabled;

            // A fixed-column list scrolls horizontally itself; otherwise its horizontal scrolling
            // is turned off because AddHorizontalScrollToContent wraps it in an outer horizontal
            // viewer.
            if (_rl.IsFixedColumnSetup)
            {
                vListSv.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                vListSv.HorizontalScrollMode = ScrollMode.Enabled;
            }
            else
            {
                // now we know that content is ready, make scroll item
                vListSv.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                vListSv.HorizontalScrollMode = ScrollMode.Disabled;
            }

            AddHorizontalScrollToContent();
        }

        /// <summary>
        /// Row templates are cached on the describe config, separately for the compact and full
        /// views, so they are generated once per config and reused by every list sharing it, with
        /// the column width that was current at that time. The left-column template of a
        /// fixed-column list is regenerated on each call.
        /// </summary>
        internal virtual void buildRelatedListForView()
        {
            if ((DescribeControl.DataTemplate == null && !_isFullListView) ||
                (DescribeControl.FullViewDataTemplate == null && _isFullListView))
            {
                if (!_isFullListView)
                {
                    DescribeControl.DataTemplate = BuildDataTemplate();
                }
                else
                {
                    DescribeControl.FullViewDataTemplate = BuildDataTemplate();
                }
            }

            if (_rl.IsFixedColumnSetup)
            {
                _rl.LeftColumnTemplate = BuildFirstColumnDataTemplate();
            }
            // The view flag set by the build method decides which cached template is used.
            _rl.ItemTemplate = _isFullListView ?
                DescribeControl.FullViewDataTemplate : DescribeControl.DataTemplate;

        }

        /// <summary>
        /// Row height inserted as text into the generated markup.
        /// </summary>
        public virtual string DefaultRowHeight
        {
            get { return "40"; }
        }

        /// <summary>
        /// Builds the template for the fixed left column: a bordered cell as wide as
        /// _firstColWidth, with a transparent button bound to RLItemSelectedCommand and the first
        /// visible field's element over it. Widths use the invariant culture so the markup always
        /// has a dot as decimal separator.
        /// </summary>
        protected virtual DataTemplate BuildFirstColumnDataTemplate()
        {
            // Build the visual treatment of one row in the RL
            XElement root = new XElement(xmlns + "DataTemplate",
                            new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                            new XAttribute(XNamespace.Xmlns + "local", local),
                            new XAttribute(XNamespace.Xmlns + "vm", vm),
                            new XAttribute(XNamespace.Xmlns + "interactivity", interactivity),
                            new XAttribute(XNamespace.Xmlns + "core", core),
                            new XElement(xmlns + "Border",
                                new XAttribute("Width", _firstColWidth.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                                new XAttribute("Background", "{ThemeResource SystemControlBackgroundAltHighBrush}"),
                                new XAttribute("BorderBrush", "{ThemeResource  DividerStrokeColorDefaultBrush}"),
                                new XAttribute("BorderThickness", "0 0 1 1")));

            // This Grid hosts the row content inside the Border
            XElement hostPanel = new XElement(xmlns + "Grid", new XAttribute("VerticalAlignment", "Center"),
                    new XElement(xmlns + "Grid.Resources",
                                new XElement(local + "VMValueToViewConverter", new XAttribute(x + "Key", "ValueConverter")),
                                new XElement(vm + "VMRelatedList", new XAttribute(x + "Key", "linkCommand"))),
                    new XElement(xmlns + "Grid.RowDefinitions", new XElement(xmlns + "RowDefinition",
                                                                              new XAttribute("Height", DefaultRowHeight))),

                     // Define the columns
                     new XElement(xmlns + "Grid.ColumnDefinitions"));

            // The content grid goes inside the border, then is looked up again below as the first
            // Grid descendant.
            root.Element(xmlns + "Border").Add(hostPanel);

            // Now lets build the contents of the row
            XElement contentPanel = root.Descendants(xmlns + "Grid").First();

            // The button carries the row tap command and, after the loop, the tooltip and the
            // column span.
            XElement hostButton = new XElement(xmlns + "Button", new XAttribute("Command", "{Binding RLItemSelectedCommand}"),
                                                      new XAttribute("Grid.Column", "0"),
                                                      new XAttribute("Style", "{StaticResource SunriseTransparentButton}"));

            contentPanel.Add(hostButton);

            // Counts the fields tried, one that produced no element included; it becomes the
            // button's column span.
            int colCounter = 0;
            foreach (DescribeFieldConfig f in DescribeControl.PageFields)
            {
                if (colCounter > 3 && !_isFullListView)
                {
                    break;
                }

                if (ToHide(f))
                {
                    continue;
                }

                XElement item = CreateElement(f, colCounter);
                colCounter++;

                if (item != null)
                {
                    XAttribute tooltip = CreateElementTooltip(f);
                    if (tooltip != null)
                    {
                        hostButton.Add(tooltip);
                    }
                    contentPanel.Add(item);
                    // Stops at the first field that yields an element, so the left column shows
                    // exactly one field. Example: first visible field yields an element, so the
                    // counter is 1 and the span is 1.
                    break;
                }
            }

            // Set column span
            if (colCounter > 0)
                hostButton.Add(new XAttribute("Grid.ColumnSpan", colCounter));

            // Invalid generated markup makes XamlReader.Load throw here.
            return XamlReader.Load(root.ToString()) as DataTemplate;
        }


        /// <summary>
        /// Builds the row template with one grid column per visible field. In a fixed-column list
        /// the first visible field is skipped because the left template shows it. Each element sits
        /// in a transparent grid at its column together with its tooltip.
        /// </summary>
        protected virtual DataTemplate BuildDataTemplate()
        {
            // Build the visual treatment of one row in the RL
            XElement root = new XElement(xmlns + "DataTemplate",
                            new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                            new XAttribute(XNamespace.Xmlns + "local", local),
                            new XAttribute(XNamespace.Xmlns + "vm", vm),
                            new XAttribute(XNamespace.Xmlns + "signature", signature),
                            new XElement(xmlns + "Grid", new XAttribute("VerticalAlignment", "Center"),
                                new XElement(xmlns + "Grid.Resources",
                                            new XElement(local + "VMValueToViewConverter", new XAttribute(x + "Key", "ValueConverter")),
                                            new XElement(local + "HtmlStripperConverter", new XAttribute(x + "Key", "HtmlStripper")),
                                            new XElement(vm + "VMRelatedList", new XAttribute(x + "Key", "linkCommand"))),
                                new XElement(xmlns + "Grid.RowDefinitions", new XElement(xmlns + "RowDefinition",
                                                                                          new XAttribute("Height", DefaultRowHeight))),

                                // Define the columns
                                new XElement(xmlns + "Grid.ColumnDefinitions")));

            // Now lets build the contents of the row
            XElement contentPanel = root.Descendants(xmlns + "Grid").First();
            // Column definitions are added into this element as fields are processed, so cells and
            // definitions share the same indexes.
            XElement ColumnDefs = contentPanel.Element(xmlns + "Grid.ColumnDefinitions");

            int colCounter = 0;
            // The first visible field is skipped only for fixed-column lists; otherwise it is
            // column 0 here.
            bool firstCol = _rl.IsFixedColumnSetup;
            foreach (DescribeFieldConfig f in DescribeControl.PageFields)
            {
                if (colCounter > 3 && !_isFullListView)
                {
                    break;
                }

                if (ToHide(f))
                {
                    continue;
                }

                if (firstCol)
                {
                    firstCol = false;
                    continue;
                }

                XElement colDefinition = null;
                // Several page fields get the current pixel width; a single field in the full view
                // takes the remaining space with a minimum of seven eighths of the window width
                // minus two page margins, and in the compact view simply the remaining space.
                if (DescribeControl.PageFields.Count > 1)
                {
                    colDefinition = new XElement(xmlns + "ColumnDefinition", new XAttribute("Width", _colWidth.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                }
                else if (_isFullListView)
                {
                    colDefinition = new XElement(xmlns + "ColumnDefinition", new XAttribute("Width", "*"), new XAttribute("MinWidth", (App.Window.Bounds.Width * 7 / 8 - 2 * TortenexPage.PageMargin).ToString(System.Globalization.CultureInfo.InvariantCulture)));
                }
                else
                {
                    colDefinition = new XElement(xmlns + "ColumnDefinition", new XAttribute("Width", "*"));
                }
                ColumnDefs.Add(colDefinition);

                // The counter moves on even when no element is produced, so later cells stay on
                // the columns defined for them.
                XElement item = CreateElement(f, colCounter);

                if (item != null)
                {
                    XElement hostButton = new XElement(xmlns + "Grid",
                                                   new XAttribute("Grid.Column", colCounter),
                                                   new XAttribute("Background", "Transparent"));

                    hostButton.Add(item);

                    XAttribute tooltip = CreateElementTooltip(f);
                    if (tooltip != null)
                    {
                        hostButton.Add(tooltip);
                    }
                    contentPanel.Add(hostButton);
                }
                colCounter++;
            }

            return XamlReader.Load(root.ToString()) as DataTemplate;
        }

        /// <summary>
        /// Sorting fills the bound collection before it is bound; without a data context nothing is
        /// bound and the list stays empty.
        /// </summary>
        internal virtual void BindItemsSource()
        {
            if (_dataContext != null)
            {
                // Sort does nothing while CurrentSortColumn is null, which leaves the collection
                // unfilled.
                Sort(CurrentSortColumn);

                _rl.ItemsSource = _sourceColl;
            }
        }

        /// <summary>
        /// Hidden on call report pages and in every state other than view; visible on detail pages
        /// in view state.
        /// </summary>
        internal virtual Visibility ToRender()
        {
            if (ParentPage is null || ParentPage is VCallReportPage)
            {
                return Visibility.Collapsed;
            }

            if (ParentPage.VMState == eObjectState.View)
            {
                return Visibility.Visible; // always displayed on detail page
            }
            else
            {
                return Visibility.Collapsed; // need to call Show() to show it
            }
        }

        /// <summary>
        /// Detaches the handlers, empties the bound collection, drops the parent page and cleans up
        /// the data context.
        /// </summary>
        internal virtual void Cleanup()
        {
            SourceColl.CollectionChanged -= SourceColl_CollectionChanged;
            _sourceColl.Clear();
            if (_rl != null)
            {
                _rl.SelectionChanged -= RelatedList_SelectionChanged;
                _rl.ItemsSource = null;
                _rl.Loaded -= rl_fullLoaded;
                _rl.Loaded -= rl_Loaded;
            }
            if (_headSection != null)
            {
                _headSection.SizeChanged -= HeadSection_SizeChanged;
            }
            if (_topLeftSection != null)
            {
                _topLeftSection.SizeChanged -= TopLeftSection_SizeChanged;
            }
            if (_rlControl != null)
            {
                _rlControl.Loaded -= _rlControl_Loaded;
            }
            if (_deleteButton != null)
            {
                _deleteButton.Click -= deleteButton_Click;
                _deleteButton.Tag = null;
            }
            foreach (var item in _buttons)
            {
                item.HeaderClick -= columnHeader_Click;
            }
            ParentPage = null;
            // The data context is cleaned up and then cleared, so later DataContext reads return
            // null.
            if (_dataContext != null)
            {
                _dataContext.Cleanup();
                _dataContext = null;
            }
        }

        /// <summary>
        /// True only for reference fields with an outbound relationship whose target is one of the
        /// objects in the no-hyperlink list.
        /// </summary>
        protected bool NotHyperlinkAble(Field field)
        {
            if (string.IsNullOrEmpty(field.ReferenceTo)
                || string.IsNullOrEmpty(field.RelationshipOutboundName))
            {
                return false;
            }
            return _sobjWithNoHyperlink.Contains(field.ReferenceTo);
        }

        /// <summary>
        /// No tooltip for booleans. Rich text gets the bound value with HTML stripped, reference
        /// fields the bound path, and other fields the same converter output as the cell text,
        /// keyed by object and field name.
        /// </summary>
        protected virtual XAttribute CreateElementTooltip(DescribeFieldConfig field)
        {
            if (field.DefnField.Type == FieldType.Boolean)
            {
                return null;
            }

            Field f = field.DefnField;

            // Same reference test as CreateElement; references to person__v count as plain values.
            bool isReferenceField = !String.IsNullOrEmpty(f.ReferenceTo) && !String.Equals(f.ReferenceTo, "person__v") && f.RelationshipOutboundName != null;
            if (f.Type == FieldType.RichText)
            {
                return new XAttribute("ToolTipService.ToolTip", @"{Binding " + field.BindProperty + ", Mode=OneWay, Converter={StaticResource HtmlStripper}}");
            }
            else if (isReferenceField)
            {
                return new XAttribute("ToolTipService.ToolTip", @"{Binding " + field.BindProperty + ", Mode=OneWay}");
            }
            else
            {
                return new XAttribute("ToolTipService.ToolTip", @"{Binding Mode=OneWay" +
                    ", Converter = {StaticResource ValueConverter}, ConverterParameter =" + DescribeControl.ObjectName + "." + GetTextBindingPropertyName(field) + "}");
            }
        }

        /// <summary>
        /// Builds RL item for single row
        /// </summary>
        /// <param name="field">field config</param>
        /// <param name="count">index of field</param>
        /// <returns>new XML element</returns>
        internal virtual XElement CreateElement(DescribeFieldConfig field, int count)
        {
            // SimpleView bypasses every other rule: booleans become checkboxes and everything else
            // plain text.
            Field f = field.DefnField;
            if (SimpleView)
            {
                if (f.Type == FieldType.Boolean)
                {
                    return CreateCheckboxElement(field, count);
                }
                else
                {
                    return createSimpleElement(field, count);
                }
            }

            XElement element = null;
            // Address map fields are treated as links even when the field is not a URL field.
            bool isUrl = f.IsUrl || (DescribeControl.ObjectName.Equals("address__v") && f.Name.Equals("map__v"));
            bool hasBindProperty = !string.IsNullOrEmpty(field.BindProperty) && field.BindProperty.Contains(".");
            bool isReferenceElement = !String.IsNullOrEmpty(f.ReferenceTo) && !String.Equals(f.ReferenceTo, "person__v") && f.RelationshipOutboundName != null;
            // Only a plainly bound name field counts as a name element; one bound through a dotted
            // path falls to the later branches.
            bool isNameElement = f.Name.Equals("name__v") && !hasBindProperty;
            bool isMedicalInsight = DescribeControl.ObjectName.Equals("medical_insight__v") && f.Name.Equals("description__v");
            bool isFormattedTextField = f.Type == FieldType.RichText;

            // The first matching case wins: reference or name, URL, insight description, boolean,
            // dotted path, rich text, then plain text. Example: a plainly bound name__v becomes a
            // reference element with the whole row as its parameter.
            if (isReferenceElement || isNameElement)
            {
                string commandParameter = "";
                if (isReferenceElement)
                {
                    // Reference elements pass the related record found under the relationship's
                    // outbound name, while name elements pass the row itself.
                    commandParameter = "{Binding Path=References[" + f.RelationshipOutboundName + "]}";
                }
                else
                {
                    commandParameter = "{Binding}";
                }

                element = CreateReferenceElement(field, count, commandParameter);
            }
            else if (isUrl)
            {
                element = CreateHyperlinkElement(field, count);
            }
            else if (isMedicalInsight)
            {
                element = CreateRichTextBlockElement(field, count);
            }
            else if (f.Type == FieldType.Boolean)
            {
                element = CreateCheckboxElement(field, count);
            }
            else if (hasBindProperty)
            {
                element = CreateParentRefElement(field, count);
            }
            else if (isFormattedTextField)
            {
                element = CreateTextElementWithoutHtmlFormatting(field, count);
            }
            else
            {
                element = CreateTextBlockElement(field, count);
            }

            return element;
        }

        /// <summary>
        /// Builds RL item for single row for MedicalInsights RL
        /// </summary>
        /// <param name="field">field config</param>
        /// <param name="gridCount">index of field</param>
        /// <returns>new XML element</returns>
        protected virtual XElement CreateRichTextBlockElement(DescribeFieldConfig field, int gridCount)
        {
            // Rich text goes through the helper's HTML text property using the value converter;
            // hit testing is off so taps reach the row.
            Field f = field.DefnField;
            return new XElement(xmlns + "RichTextBlock",
                                        new XAttribute("HorizontalAlignment", "Left"),
                                        new XAttribute("VerticalAlignment", "Center"),
                                        new XAttribute("Grid.Column", gridCount),
                                        new XAttribute("IsHitTestVisible", false),
                                        new XAttribute("MaxHeight", "50"),
                                        new XAttribute("TextTrimming", "CharacterEllipsis"),
                                        new XAttribute("Margin", "16,0,0,0"),
                                        new XAttribute(suggestions + "RichTextBlockHelper.HtmlText", "{Binding Mode=OneWay " + ",Converter = {StaticResource ValueConverter} " + ",ConverterParameter =" + DescribeControl.ObjectName + "." + f.Name + "}"));
        }

        /// <summary>
        /// The link target comes from the value converter keyed by object and field name. The
        /// address map link gets a fixed localized label with "Map" as fallback; other links show
        /// the bound value.
        /// </summary>
        protected virtual XElement CreateHyperlinkElement(DescribeFieldConfig field, int gridCount)
        {
            Field f = field.DefnField;
            XElement element = new XElement(xmlns + "HyperlinkButton", new XAttribute("Style", "{StaticResource SunriseHyperlinkRLButtonStyle}"),
                            new XAttribute("Grid.Column", gridCount),
                            new XAttribute("Margin", "16,0,0,0"),
                            new XAttribute("MaxHeight", "50"),
                            new XAttribute("NavigateUri", "{Binding Mode=OneWay " + ",Converter = {StaticResource ValueConverter} " + ",ConverterParameter =" + DescribeControl.ObjectName + "." + f.Name + "}"));

            if (DescribeControl.ObjectName.Equals("address__v") && f.Name.Equals("map__v"))
            {
                element.Add(new XAttribute(
                                "Content",
                                TortenexSettings
                                    .GetTextWithDefault(MessageCatalogConstants.DEFAULT_HOME_CALENDAR_MAP_LINK, "Map")));
            }
            else
            {
                element.Add(new XAttribute("Content", "{Binding Path=" + field.BindProperty + " ,Mode=OneWay}"));
            }
            return element;
        }

        /// <summary>
        /// Checkbox for display only: disabled and not hit-testable, so taps go to the row.
        /// </summary>
        protected virtual XElement CreateCheckboxElement(DescribeFieldConfig field, int gridCount)
        {
            Field f = field.DefnField;

            XElement element = new XElement(xmlns + "CheckBox",
                                new XAttribute("HorizontalAlignment", "Left"),
                                new XAttribute("VerticalAlignment", "Center"),
                                new XAttribute("Style", "{StaticResource TortenexCheckBox}"),
                                new XAttribute("MaxHeight", "50"),
                                new XAttribute("Grid.Column", gridCount),
                                new XAttribute("IsHitTestVisible", false),
                                new XAttribute("IsEnabled", false),
                                new XAttribute("Margin", "16,0,0,0"),
                                new XAttribute("IsChecked", "{Binding Path=" + field.BindProperty + " ,Mode=OneWay}"));
            return element;
        }

        /// <summary>
        /// Text with HTML stripped by the HtmlStripper resource, which BuildDataTemplate declares
        /// in its grid resources.
        /// </summary>
        private XElement CreateTextElementWithoutHtmlFormatting(DescribeFieldConfig field, int gridCount)
        {
            return new XElement(xmlns + "TextBlock",
                    new XAttribute("Grid.Column", gridCount),
                    new XAttribute("IsHitTestVisible", false),
                    new XAttribute("Style", "{StaticResource SunriseRelatedListItemTextStyle}"),
                    new XAttribute("HorizontalAlignment", "Left"),
                    new XAttribute("Margin", "16,0,0,0"),
                    new XAttribute("Text", "{Binding " + field.BindProperty + ", Mode=OneWay, Converter={StaticResource HtmlStripper}}")
                    );
        }

        /// <summary>
        /// Virtual so subclasses can point the converter at another property; the base uses the
        /// field name.
        /// </summary>
        protected virtual string GetTextBindingPropertyName(DescribeFieldConfig field)
        {
            return field.DefnField.Name;
        }

        /// <summary>
        /// The converter parameter is the object name, a dot and the property, for example
        /// "call2__v.status__v". Number fields are right-aligned with a 16-pixel right margin.
        /// </summary>
        protected virtual XElement CreateTextBlockElement(DescribeFieldConfig field, int gridCount)
        {
            Field f = field.DefnField;

            XElement element = new XElement(xmlns + "TextBlock", new XAttribute("Text", "{Binding" +
                    " Mode=OneWay " +
                    ",Converter = {StaticResource ValueConverter} " +
                    ",ConverterParameter =" + DescribeControl.ObjectName + "." + GetTextBindingPropertyName(field) + "}"),
                    new XAttribute("Grid.Column", gridCount),
                    new XAttribute("IsHitTestVisible", false),
                    new XAttribute("Style", "{StaticResource SunriseRelatedListItemTextStyle}"),
                    new XAttribute("HorizontalAlignment", @field.DefnField.IsNumberFieldType ? "Right" : "Left"),
                    new XAttribute("Margin", @field.DefnField.IsNumberFieldType ? "16,0,16,0" : "16,0,0,0"));
            return element;
        }

        /// <summary>
        /// Like CreateTextBlockElement, but the converter parameter uses the dotted bind path
        /// instead of the field name.
        /// </summary>
        protected virtual XElement CreateParentRefElement(DescribeFieldConfig field, int gridCount)
        {
            Field f = field.DefnField;

            XElement element = new XElement(xmlns + "TextBlock",
                    new XAttribute("Text", "{Binding Mode=OneWay " +
                        ",Converter = {StaticResource ValueConverter} " + ",ConverterParameter =" + DescribeControl.ObjectName + "." + field.BindProperty + "}"),
                    new XAttribute("Grid.Column", gridCount),
                    new XAttribute("IsHitTestVisible", false),
                    new XAttribute("Style", "{StaticResource SunriseRelatedListItemTextStyle}"),
                    new XAttribute("HorizontalAlignment", @field.DefnField.IsNumberFieldType ? "Right" : "Left"),
                    new XAttribute("Margin", @field.DefnField.IsNumberFieldType ? "16,0,16,0" : "16,0,0,0"));
            return element;
        }

        /// <summary>
        /// Two overlapping text blocks in one grid cell: an italic "Not Available" text whose
        /// visibility a converter decides from "fieldName|relationshipName", and the bound
        /// reference text, hidden when empty.
        /// </summary>
        protected virtual XElement CreateReferenceElement(DescribeFieldConfig field, int gridCount, string cmdParameter)
        {
            XElement mainElement = new XElement(xmlns + "Grid", new XAttribute("Grid.Column", gridCount));
            string notAvailableString = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NOT_AVAILABLE, MessageCatalogConstants.MSG_CAT_TABLET, "Not Available");
            // Both visibility converters are resolved from resources outside the template, since
            // the template does not declare them.
            if (!string.IsNullOrEmpty(field.DefnField.ReferenceTo))
            {
                XElement innerElement = new XElement(xmlns + "TextBlock",
                       new XAttribute("Text", notAvailableString),
                       new XAttribute("Style", "{StaticResource SunriseRelatedListItemTextStyle}"),
                       new XAttribute("IsHitTestVisible", false),
                       new XAttribute("FontStyle", "Italic"),
                       new XAttribute("Visibility", "{Binding Converter={StaticResource NotAvailableStringVisibilityConverter}, ConverterParameter=\"" + field.DefnField.Name + "|" + field.DefnField.RelationshipOutboundName + "\"}"));
                mainElement.Add(innerElement);
            }

            // Doubled braces escape string.Format, giving markup such as "{Binding
            // Path=owner,Mode=OneWay}".
            string text = string.Format("{{Binding Path={0},Mode=OneWay}}", field.BindProperty);

            var element = new XElement(xmlns + "TextBlock", new XAttribute("Text", text),
                    new XAttribute("IsHitTestVisible", false),
                    new XAttribute("Style", "{StaticResource SunriseRelatedListItemTextStyle}"),
                    new XAttribute("Visibility", "{Binding " + field.BindProperty + ", Converter={StaticResource EmptyToVisibilityConverter}}"));

            mainElement.Add(element);

            return mainElement;
        }

        /// <summary>
        /// Plain text for SimpleView: reference fields bind their path directly and all others go
        /// through the value converter; text is trimmed with an ellipsis.
        /// </summary>
        private XElement createSimpleElement(DescribeFieldConfig field, int count)
        {
            StringBuilder sb = new StringBuilder("{Binding ");
            if (!String.IsNullOrEmpty(field.DefnField.ReferenceTo))
            {
                sb.Append("Path=").Append(field.BindProperty);
            }
            else
            {
                sb.Append("Converter = {StaticResource ValueConverter}, ConverterParameter =");
                sb.Append(DescribeControl.ObjectName).Append(".").Append(field.DefnField.Name);
            }
            sb.Append("}");
            // Create main text block
            XElement element = new XElement(xmlns + "TextBlock", new XAttribute("Text", sb.ToString()),
                                                                 new XAttribute("Grid.Column", count),
                                                                 new XAttribute("MaxHeight", "50"),
                                                                 new XAttribute("IsHitTestVisible", false),
                                                                new XAttribute("TextTrimming", "CharacterEllipsis"),
                    new XAttribute("Style", "{StaticResource SunriseRelatedListItemTextStyle}"), new XAttribute("HorizontalAlignment", @field.DefnField.IsNumberFieldType ? "Right" : "Left"),
                    new XAttribute("Margin", @field.DefnField.IsNumberFieldType ? "16,0,16,0" : "16,0,0,0")
                    );
            return element;
        }

        /// <summary>
        /// Builds default values for a new child record: object name, country code for addresses
        /// and child accounts under an account, a date for medical insights, the parent id and a
        /// References map for the relationship field, and a default object type for inventory
        /// monitoring and orders. Example: a relationship whose field is account__v on the child
        /// gives args["account__v"] = parent id.
        /// </summary>
        internal virtual Dictionary<string, object> AddNewArgs()
        {
            DescribeObjectResult relatedListDescrObj = metadata.GetDescribeObjectResult(DescribeControl.ObjectName);
            Dictionary<string, object> args = new Dictionary<string, object>();
            args.Add("SObjName", DescribeControl.ObjectName);
            var parentDescrObj = metadata.GetDescribeObjectResult(_dataContext.BaseDataContext.SObjectName);
            // The country code is added only for address and child account lists under an account
            // parent.
            if (_dataContext.BaseDataContext.SObjectName == "account__v")
            {
                if (DescribeControl.ObjectName == "address__v" || DescribeControl.ObjectName == "child_account__v")
                {
                    args.Add("DCRCountryCode", _dataContext.BaseDataContext.CountryCode);
                }
            }
            // The insight date is today for account and account-plan parents and the event's start
            // date for medical event parents; other parents get no date.
            if (DescribeControl != null && DescribeControl.ObjectName == "medical_insight__v")
            {
                if (_dataContext.BaseDataContext.SObjectName == "account__v")
                {
                    args.Add("date__v", DateTime.Today.Date);
                }
                else if (_dataContext.BaseDataContext.SObjectName == "medical_event__v")
                {
                    VMMedicalEvent vmMedEvent = _dataContext.BaseDataContext as VMMedicalEvent;
                    args.Add("date__v", vmMedEvent.MedicalEvent.start_date__v);
                }
                else if (_dataContext.BaseDataContext.SObjectName == "account_plan__v")
                {
                    args.Add("date__v", DateTime.Today.Date);
                }
            }

            // Stops at the first child relationship named like this list, so only that
            // relationship supplies defaults.
            foreach (var childRel in parentDescrObj.ChildRelationships)
            {
                if (childRel.Name == DescribeControl.Name)
                {
                    // The relationship's field is looked up on the child object's describe; when
                    // it is missing, no parent id or references are added.
                    Field parentField = (from x in relatedListDescrObj.Fields where x.Name == childRel.Field select x).FirstOrDefault();
                    if (parentField != null)
                    {
                        args.Add(parentField.Name, _dataContext.BaseDataContext.Model.id);
                        Dictionary<string, SObject> reference = new Dictionary<string, SObject>();
                        SObject referenceSObject = null;
                        // The parent record is loaded by id so the new record's reference points
                        // at a full object.
                        referenceSObject = DataServiceUtils.GetObjectFromId(_dataContext.BaseDataContext.Model.SObjName, _dataContext.BaseDataContext.Model.id);

                        reference.Add(parentField.RelationshipOutboundName, referenceSObject);
                        args.Add("References", reference);
                    }
                    if (DescribeControl.ObjectName == "inventory_monitoring__v")
                    {
                        VMAccountDetail accDetail = _dataContext.BaseDataContext as VMAccountDetail;
                        if (accDetail != null)
                        {
                            MObjectType defaultIMType = (accDetail.Model as MAccount).DefaultImType;
                            // A default type whose id equals the literal compared here is not
                            // applied; assigning by index replaces any earlier object_type__v
                            // value.
                            if (defaultIMType != null && defaultIMType.id != "012000000000000AAA")
                            {
                                args["object_type__v"] = defaultIMType.id;
                            }
                        }
                    }
                    else if (DescribeControl.ObjectName == "order__v")
                    {
                        VMAccountDetail accDetail = _dataContext.BaseDataContext as VMAccountDetail;
                        if (accDetail != null)
                        {
                            MObjectType defaultOrderType = (accDetail.Model as MAccount).DefaultOrderType;
                            if (defaultOrderType != null && defaultOrderType.id != "012000000000000AAA")
                            {
                                args["object_type__v"] = defaultOrderType.id;
                            }
                        }
                    }

                    break;
                }
            }

            return args;
        }

        /// <summary>
        /// Only in view state: builds a new data context and reports counts. RowsCount reads the
        /// cached FilteredSource, so the numbers reflect the earlier filtering until RefreshSection
        /// clears the cache.
        /// </summary>
        public virtual void RefreshDataContextAndRowCount(VMBase vmbase)
        {
            if (vmbase != null && vmbase.VMState == eObjectState.View)
            {
                InitDataContext(vmbase);
                UpdateRowCountText();
                UpdateLeftPanelRowCount?.Invoke(RowsCount);
            }
        }

        /// <summary>
        /// Attendee controls and fields without a bind property are hidden; the header and both
        /// template builders share this test so columns stay aligned.
        /// </summary>
        protected virtual bool ToHide(DescribeFieldConfig field)
        {
            return (field.CtrlType == global::Metadata.ControlType.Attendee || field.BindProperty == null);
        }

        /// <summary>
        /// Binds visibility to RelatedObjToDisplay through a converter that gets this list's object
        /// name; the caller sets the binding's source.
        /// </summary>
        internal virtual Microsoft.UI.Xaml.Data.Binding GetVisibilityBinding()
        {
            Microsoft.UI.Xaml.Data.Binding visibilityBinding = new Microsoft.UI.Xaml.Data.Binding();

            visibilityBinding.Path = new Microsoft.UI.Xaml.PropertyPath("RelatedObjToDisplay");
            visibilityBinding.Converter = new RelatedListTabVisibility();
            visibilityBinding.ConverterParameter = DescribeControl.ObjectName;
            return visibilityBinding;
        }

        /// <summary>
        /// Both overloads return the standard width whatever their arguments; subclasses override
        /// them for other widths.
        /// </summary>
        protected virtual int GetColumnWidth(DescribeFieldConfig field, int columnIndex)
        {
            if (columnIndex == 0)
            {
                if (!_isFullListView)
                {
                    return STANDARD_COLUMN_WIDTH;
                }
                else
                {
                    return STANDARD_COLUMN_WIDTH;
                }
            }
            return STANDARD_COLUMN_WIDTH;
        }

        // No Column index for first column test
        protected virtual int GetColumnWidth(bool firstField)
        {
            // Used with true for the first column and false for the others by SetupHeader and the
            // size handlers.
            return STANDARD_COLUMN_WIDTH;
        }


        // Refresh the current related list
        internal void RefreshSection()
        {

            // The cache is cleared first, so the sort and the counts below read freshly filtered
            // rows.
            _filteredSource = null;

            BindItemsSource();
            UpdateRowCountText();
            UpdateLeftPanelRowCount?.Invoke(RowsCount);
            // The empty state is added only when there are no rows and the current empty-state
            // control is not already shown.
            var rlControlChildren = _rlControl.Children;
            if (FilteredSource.Count == 0 && !rlControlChildren.Contains(_noRecordsCtrl))
            {
                _noRecordsCtrl = buildNoRecordsText();
                _rlControl.Children.Add(_noRecordsCtrl);
            }
            else if (FilteredSource.Count > 0 && _rl.Visibility == Visibility.Collapsed)
            {
                // Shows the list again after buildNoRecordsText collapsed it, now that rows exist.
                _rl.Visibility = Visibility.Visible;
            }
        }

    }

}
