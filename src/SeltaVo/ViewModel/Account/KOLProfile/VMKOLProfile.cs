/*
 * Backs a profile page for one account, built either from an HTML report or natively from the
 * stakeholder layout metadata. Initialize has to run before the native parts are bound. It reloads
 * Account, and on the first call (or after ResetInitFlag), when no HTML report applies, it builds
 * the two-column detail rows, the index chart view models and the ordered section titles. The
 * photo commands share one flow: pick or capture an image, encode it to base64, decode it into
 * AcctPhoto, and save it to account photo__v. Deleting the photo saves null to that field.
 */
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Localization;
using SeltaVo.Database;
using SeltaVo.Model;
using SeltaVo.Navigation;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Account.Overview;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.MyInsights;
using SeltaVo.ViewModel.OrderManagement;
using Windows.Media.Capture;
using Windows.Storage;
using Windows.Storage.Pickers;

namespace SeltaVo.ViewModel.Account.KOLProfile
{
    /// <summary>
    /// Extends the account overview view model. It satisfies INavigationTitle through GetNavTitle,
    /// which takes its title from the chosen HTML report.
    /// </summary>
    public class VMKOLProfile : VMAccountOverview, INavigationTitle
    {
        /// <summary>
        /// Resolved once per instance from the service locator. It answers every layout, field and
        /// object describe check in this class.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private string _KOLProfileDetailsTitle;
        /// <summary>
        /// Index of the detail section being shown. The setter raises a change notification even
        /// when the value is unchanged.
        /// </summary>
        private int _kolProfileDetailSectionIndex = 0;
        /// <summary>
        /// Set during Initialize to Visible only when account photo__v is described and editable,
        /// and to Collapsed otherwise.
        /// </summary>
        private Visibility _cameraBtnVisibility;
        private bool _isKOLSectionDetailsOpen;
        private string _goToListText;
        private ImageSource _acctPhoto;
        /// <summary>
        /// Maps the leading part of a stakeholder layout marker field to the object its value is
        /// pulled from. getStakeHolderLayoutFieldValue takes the first key that the marker starts
        /// with. For example, "zvod_POSITION_title__v" maps to position__v with field "title__v".
        /// </summary>
        private Dictionary<string, string> _stakeholderPullInFldObjPrefixs = new Dictionary<string, string>() {
            { "zvod_ACCT", "account__v" },
            { "zvod_ADDR", "address__v" },
            { "zvod_POSITION", "position__v" },
            { "zvod_PUB", "publication__v" },
            { "zvod_CT", "clinical_trial__v" },
            { "zvod_MEDEVENT", "medical_event__v" },
            { "zvod_EVENTATTENDEE", "event_attendee__v" },
            { "zvod_FOCUS", "focus_area__v" },
            { "zvod_CCLB", "company_collaboration__v" } };

        /// <summary>
        /// Applied after the prefix and its underscore are stripped, so "zvod_ACCT_PersonEmail__c"
        /// reads field "PersonEmail" on account__v. Stripped names that are not in this map are
        /// used unchanged.
        /// </summary>
        private Dictionary<string, string> _stakeholderPullInFldNames = new Dictionary<string, string>() {
            { "Name__c", "Name" },
            { "Phone__c", "Phone" },
            { "PersonEmail__c", "PersonEmail" },
            { "PersonDepartment__c", "PersonDepartment" } };
        /// <summary>
        /// Marker fields whose presence in a layout section calls for index charts. An index object
        /// type is picked when its ApiName occurs inside one of these names.
        /// </summary>
        private List<string> _indexZvodMarkerFields = new List<string> { "zvod_KOL_Scientific_Index_vod__c", "zvod_KOL_Activity_Index_vod__c" };

        public Action OpenKOLSectionDetailsAction { get; set; }
        /// <summary>
        /// Localized from the medical message catalog, with "KOL Profile" as the fallback text.
        /// </summary>
        public string KOLProfileTitle => MessageManager.getMessageCatalogWithDefault("KOL_PROFILE", MessageCatalogConstants.MSG_CAT_MEDICAL, "KOL Profile");

        public string KOLProfileDetailsTitle
        {
            // Nothing is cached, so each read queries the account by AccountId for name__v. It
            // returns an empty string when the record is not found, and null when the value is not
            // a string.
            get
            {
                SObject acct = DataServiceUtils.GetObjectFromId("account__v", AccountId, new List<string> { "name__v" });
                if (acct == null)
                {
                    return string.Empty;
                }
                return acct.GetValue("name__v") as string;
            }
        }

        public int KOLProfileDetailSectionIndex
        {
            get => _kolProfileDetailSectionIndex;
            set
            {
                _kolProfileDetailSectionIndex = value;
                RaisePropertyChanged(nameof(KOLProfileDetailSectionIndex));
            }
        }


        // 7/8 of the window width less margins on the left and right
        public double KOLProfileSectionWidth => App.Window.Bounds.Width * 7 / 8 - 2 * TortenexPage.PageMargin;
        public Visibility CameraBtnVisibility
        {
            get { return _cameraBtnVisibility; }
            set
            {
                _cameraBtnVisibility = value;
                RaisePropertyChanged(nameof(CameraBtnVisibility));
            }
        }
        /// <summary>
        /// Uses SetProperty, so bindings are notified only when the value actually changes, unlike
        /// the plain setters around it.
        /// </summary>
        public bool IsKOLSectionDetailsOpen
        {
            get { return _isKOLSectionDetailsOpen; }
            set { SetProperty(ref _isKOLSectionDetailsOpen, value); }
        }
        public string GoToListText
        {
            get { return _goToListText; }
            set
            {
                _goToListText = value;
                RaisePropertyChanged(nameof(GoToListText));
            }
        }

        /// <summary>
        /// Loaded lazily and cached in _acctPhoto. Assigning null clears the cache, so the next
        /// read queries the record again and falls back to the bundled icon if photo__v is now
        /// empty.
        /// </summary>
        public ImageSource AcctPhoto
        {
            get
            {
                if (_acctPhoto == null)
                {
                    // The record is not queried at all when photo__v is not described for
                    // account__v, so the default icon is used.
                    if (_metadataProvider.DoesFieldExist("account__v", "photo__v"))
                    {
                        // If the returned object is not an MAccount, the cast gives null and the
                        // read falls through to the default icon.
                        MAccount acct = DataServiceUtils.GetObjectFromId("account__v", AccountId, new List<string> { "photo__v" }) as MAccount;
                        string encPhoto = null;
                        if (acct != null)
                        {
                            encPhoto = acct.GetValue("photo__v") as string;
                        }
                        if (!string.IsNullOrEmpty(encPhoto))
                        {
                            BitmapImage bi = new BitmapImage();
                            // Decoding at 140 pixels high keeps only a small bitmap in memory,
                            // whatever the size of the stored image.
                            bi.DecodePixelHeight = 140;
                            // The decode is started but not awaited; the bitmap is handed back
                            // at once and fills in when the decode ends, so the stream is left
                            // open for it.
                            var memStream = new System.IO.MemoryStream(Convert.FromBase64String(encPhoto));
                            bi.SetSourceAsync(memStream.AsRandomAccessStream());
                            _acctPhoto = bi;
                        }
                    }
                    // One fallback covers every miss: no photo field, no account record, or an
                    // empty encoded value.
                    if (_acctPhoto == null)
                    {
                        _acctPhoto = new BitmapImage(new Uri("ms-appx:///CRMDesktopResources/Assets/SVG_Account_KOL.svg"));
                    }
                }
                return _acctPhoto;
            }
            set
            {
                _acctPhoto = value;
                RaisePropertyChanged(nameof(AcctPhoto));
            }

        }
        /// <summary>
        /// True only when the publication chart marker is on the stakeholder layout for _RecID and
        /// publication__v is both described and queryable. The five checks below use the same test
        /// with their own marker and object.
        /// </summary>
        public bool IsPublicationSectionDefined
        {
            get
            {
                bool isDefined = false;
                // Stakeholder layout contains Publication Chart
                if (_metadataProvider.IsFieldOnViewLayout("stakeholder_layout__v", _RecID, "zvod_PUB_Chart_vod__c"))
                {
                    DescribeObjectResult dsObjectResult = _metadataProvider.GetDescribeObjectResult("publication__v");
                    if (dsObjectResult != null && dsObjectResult.Queryable)
                    {
                        isDefined = true;
                    }
                }
                return isDefined;
            }
        }
        /// <summary>
        /// Pairs the medical event chart marker with event_attendee__v, not with medical_event__v.
        /// </summary>
        public bool IsEventAttendeeSectionDefined
        {
            get
            {
                bool isDefined = false;
                // Stakeholder layout contains Medical Event Chart
                if (_metadataProvider.IsFieldOnViewLayout("stakeholder_layout__v", _RecID, "zvod_MEDEVENT_Chart_vod__c"))
                {
                    DescribeObjectResult dsObjectResult = _metadataProvider.GetDescribeObjectResult("event_attendee__v");
                    if (dsObjectResult != null && dsObjectResult.Queryable)
                    {
                        isDefined = true;
                    }
                }
                return isDefined;
            }
        }
        /// <summary>
        /// Pairs the clinical trial chart marker with clinical_trial__v.
        /// </summary>
        public bool IsStakeholderClinicalTrialSectionDefined
        {
            get
            {
                bool isDefined = false;
                // Stakeholder layout contains Clinical Trials Chart
                if (_metadataProvider.IsFieldOnViewLayout("stakeholder_layout__v", _RecID, "zvod_CT_Chart_vod__c"))
                {
                    DescribeObjectResult dsObjectResult = _metadataProvider.GetDescribeObjectResult("clinical_trial__v");
                    if (dsObjectResult != null && dsObjectResult.Queryable)
                    {
                        isDefined = true;
                    }
                }
                return isDefined;
            }
        }
        /// <summary>
        /// The marker here is zvod_FOCUSAREA_Chart_vod__c, while detail field markers for this
        /// object use the shorter zvod_FOCUS prefix.
        /// </summary>
        public bool IsFocusAreaSectionDefined
        {
            get
            {
                bool isDefined = false;
                // Stakeholder layout contains Focus Area Chart
                if (_metadataProvider.IsFieldOnViewLayout("stakeholder_layout__v", _RecID, "zvod_FOCUSAREA_Chart_vod__c"))
                {
                    DescribeObjectResult dsObjectResult = _metadataProvider.GetDescribeObjectResult("focus_area__v");
                    if (dsObjectResult != null && dsObjectResult.Queryable)
                    {
                        isDefined = true;
                    }
                }
                return isDefined;
            }
        }
        /// <summary>
        /// Pairs the position chart marker with position__v.
        /// </summary>
        public bool IsPositionSectionDefined
        {
            get
            {
                bool isDefined = false;
                // Stakeholder layout contains Position Chart
                if (_metadataProvider.IsFieldOnViewLayout("stakeholder_layout__v", _RecID, "zvod_POSITION_Chart_vod__c"))
                {
                    DescribeObjectResult dsObjectResult = _metadataProvider.GetDescribeObjectResult("position__v");
                    if (dsObjectResult != null && dsObjectResult.Queryable)
                    {
                        isDefined = true;
                    }
                }
                return isDefined;
            }
        }
        /// <summary>
        /// Pairs the company collaboration chart marker with company_collaboration__v.
        /// </summary>
        public bool IsCompanyCollaborationSectionDefined
        {
            get
            {
                bool isDefined = false;
                // Stakeholder layout contains Company Collaboration Chart
                if (_metadataProvider.IsFieldOnViewLayout("stakeholder_layout__v", _RecID, "zvod_CCLB_Chart_vod__c"))
                {
                    DescribeObjectResult dsObjectResult = _metadataProvider.GetDescribeObjectResult("company_collaboration__v");
                    if (dsObjectResult != null && dsObjectResult.Queryable)
                    {
                        isDefined = true;
                    }
                }
                return isDefined;
            }
        }


        private ObservableCollection<VMKOLProfileSection> _KOLSections = new ObservableCollection<VMKOLProfileSection>();

        /// <summary>
        /// Exposes a single collection instance, so bindings follow in-place changes to it.
        /// </summary>
        public ObservableCollection<VMKOLProfileSection> KOLSections => _KOLSections;
        private VMKOLProfileSection _selectedKOLSection;

        /// <summary>
        /// Picking the same section again does nothing. A new section is flagged IsSelected and
        /// gets a fresh summary chart and related info page built from its ObjName and SObjs. The
        /// previous section's flag is not cleared here, and a null selection keeps the old chart
        /// and page.
        /// </summary>
        public VMKOLProfileSection SelectedKOLSection
        {
            get => _selectedKOLSection;
            set
            {
                if (value != _selectedKOLSection)
                {
                    SetProperty(ref _selectedKOLSection, value);
                    if (_selectedKOLSection != null)
                    {
                        _selectedKOLSection.IsSelected = true;
                        SelectedKOLSummaryChart = new VMKOLProfileRelatedInfoSummaryChart(_selectedKOLSection);
                        SelectedKOLRelatedInfo = new VMKOLProfileRelatedInfoPage(AccountId, _selectedKOLSection.ObjName, _selectedKOLSection.SObjs, this);
                    }
                }
            }
        }

        private VMKOLProfileRelatedInfoSummaryChart _selectedKOLSummaryChart;

        public VMKOLProfileRelatedInfoSummaryChart SelectedKOLSummaryChart
        {
            get => _selectedKOLSummaryChart;
            set
            {
                SetProperty(ref _selectedKOLSummaryChart, value);

            }
        }
        private VMKOLProfileRelatedInfoPage _selectedKOLRelatedInfo;

        public VMKOLProfileRelatedInfoPage SelectedKOLRelatedInfo
        {
            get => _selectedKOLRelatedInfo;
            set
            {
                SetProperty(ref _selectedKOLRelatedInfo, value);
            }
        }
        /// <summary>
        /// This setter and the five section setters below it notify even when the same instance is
        /// assigned again.
        /// </summary>
        private VMKOLProfileSection _publications;
        public VMKOLProfileSection Publications
        {
            get
            {
                return _publications;
            }
            set
            {
                _publications = value;
                RaisePropertyChanged(nameof(Publications));
            }
        }
        private VMKOLProfileSection _clinicalTrials;
        public VMKOLProfileSection ClinicalTrials
        {
            get
            {
                return _clinicalTrials;
            }
            set
            {
                _clinicalTrials = value;
                RaisePropertyChanged(nameof(ClinicalTrials));
            }
        }
        private VMKOLProfileSection _eventAttendees;
        public VMKOLProfileSection EventAttendees
        {
            get
            {
                return _eventAttendees;
            }
            set
            {
                _eventAttendees = value;
                RaisePropertyChanged(nameof(EventAttendees));
            }
        }
        private VMKOLProfileSection _focusAreas;
        public VMKOLProfileSection FocusAreas
        {
            get
            {
                return _focusAreas;
            }
            set
            {
                _focusAreas = value;
                RaisePropertyChanged(nameof(FocusAreas));
            }
        }
        private VMKOLProfileSection _position;
        public VMKOLProfileSection Position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
                RaisePropertyChanged(nameof(Position));
            }
        }
        private VMKOLProfileSection _companyCollaboration;
        public VMKOLProfileSection CompanyCollaboration
        {
            get
            {
                return _companyCollaboration;
            }
            set
            {
                _companyCollaboration = value;
                RaisePropertyChanged(nameof(CompanyCollaboration));
            }
        }

        private List<string> _kolProfileSectionListInOrder;
        /// <summary>
        /// The Stakeholder Layout Detail Section order to be displayed.
        /// </summary>
        public List<string> KOLProfileSectionListInOrder
        {
            get { return _kolProfileSectionListInOrder; }
            set
            {
                _kolProfileSectionListInOrder = value;
                RaisePropertyChanged(nameof(KOLProfileSectionListInOrder));
            }
        }

        /// <summary>
        /// Each tuple holds the left label, the right label, the left value control and the right
        /// value control of one detail row. The right side is empty or null when a row has one
        /// field. Adding to or clearing the list raises nothing; only assigning a new list does.
        /// </summary>
        private List<Tuple<string, string, FrameworkElement, FrameworkElement>> _KOLProfileRows;
        public List<Tuple<string, string, FrameworkElement, FrameworkElement>> KOLProfileRows
        {
            get
            {
                if (_KOLProfileRows == null)
                {
                    _KOLProfileRows = new List<Tuple<string, string, FrameworkElement, FrameworkElement>>();
                }
                return _KOLProfileRows;
            }
            set
            {
                _KOLProfileRows = value;
                RaisePropertyChanged(nameof(KOLProfileRows));
            }
        }
        /// <summary>
        /// Holds only the index record types whose chart view model reports charts.
        /// initIndexRecordTypeSections clears and refills it.
        /// </summary>
        private List<VMKOLProfileIndexrecordType> _indexRecordTypes;
        public List<VMKOLProfileIndexrecordType> IndexRecordTypes
        {
            get
            {
                if (_indexRecordTypes == null)
                {
                    _indexRecordTypes = new List<VMKOLProfileIndexrecordType>();
                }
                return _indexRecordTypes;
            }
            set
            {
                _indexRecordTypes = value;
                RaisePropertyChanged(nameof(IndexRecordTypes));
            }
        }
        /// <summary>
        /// Holds one visibility slot for each of the two index chart positions. A slot turns
        /// Visible once a chart is added at that position.
        /// </summary>
        private ObservableCollection<Visibility> _indexRecordTypeVisibilities;
        public ObservableCollection<Visibility> IndexRecordTypeVisibilities
        {
            get
            {
                if (_indexRecordTypeVisibilities == null)
                {
                    _indexRecordTypeVisibilities = new ObservableCollection<Visibility>();
                }
                return _indexRecordTypeVisibilities;
            }
            set
            {
                _indexRecordTypeVisibilities = value;
                RaisePropertyChanged(nameof(IndexRecordTypeVisibilities));
            }
        }
        /// <summary>
        /// Set to 2 when exactly one index chart exists, so it spans both columns, and to 1
        /// otherwise.
        /// </summary>
        private int _indexRecordTypeColspan;
        public int IndexRecordTypeColspan
        {
            get
            {
                return _indexRecordTypeColspan;
            }
            set
            {
                _indexRecordTypeColspan = value;
                RaisePropertyChanged(nameof(IndexRecordTypeColspan));
            }
        }
        public string ViewFullProfileText => MessageManager.getMessageCatalogWithDefault("VIEW_FULL_PROFILE", MessageCatalogConstants.MSG_CAT_COMMON, "View Full Profile");
        /// <summary>
        /// Computed again on every read from the loaded account's object_type__v. A null Account
        /// passes a null record type.
        /// </summary>
        public bool IsUsingHTML => CheckKOLHTML(Account?.object_type__v);
        private OrderReport _KolPage = null;
        /// <summary>
        /// Chosen lazily from the kol_profile__v HTML reports for the account's object type. If any
        /// report has a record type set, the most recently modified of those wins. Otherwise the
        /// report with the earliest modified date is taken. Example: report A without a record type
        /// and report B with one gives B. A null result is not cached, so the search runs again on
        /// the next read.
        /// </summary>
        public OrderReport KolPage
        {
            get
            {
                if (_KolPage == null)
                {
                    MHTMLReport html = null;
                    List<MHTMLReport> allHTMLReports = RepoHTMLReports.GetReportsForType(HTMLReportTypes.kol_profile__v, Account?.ObjectType.id);
                    if (allHTMLReports.Any(x => { return !string.IsNullOrEmpty(x.object_recordtype__v); }))
                    {
                        html = allHTMLReports.Where(x => { return !string.IsNullOrEmpty(x.object_recordtype__v); }).
                            OrderByDescending(x => { return x.modified_date__v; }).FirstOrDefault();
                    }
                    else
                    {
                        html = allHTMLReports.OrderBy(x => { return x.modified_date__v; }).FirstOrDefault();
                    }
                    if (html != null)
                    {
                        _KolPage = new OrderReport(html);
                    }
                }
                return _KolPage;
            }
        }

        private VMKOLXPage _vmKOLXPage;
        /// <summary>
        /// Created on first read and then reused. It is wired to the sunrise bar's custom reports
        /// command and to this AccountId.
        /// </summary>
        public VMKOLXPage VMKOLXPage => _vmKOLXPage ?? (_vmKOLXPage = new VMKOLXPage { OpenMyInsightTabCommand = AccountSunrisebar.Commandcustom_reports__v, AccountId = AccountId });


        public VMKOLProfile(string accountID) : base(accountID)
        {
            this.AccountId = accountID;
        }

        /// <summary>
        /// Seeds KolPage with a report, which skips the lookup in the KolPage getter.
        /// </summary>
        public VMKOLProfile(string accountID, OrderReport report) : base(accountID)
        {
            AccountId = accountID;
            _KolPage = report;
        }

        /// <summary>
        /// Declared with new, so a call through a base-typed reference runs the base Initialize
        /// instead. Account is reloaded on every call, while the layout build runs once until
        /// ResetInitFlag is called.
        /// </summary>
        public new void Initialize()
        {
            // Loaded first because IsUsingHTML, checked next, reads the account's record type.
            Account = DataServiceUtils.GetObjectFromId("account__v", AccountId) as MAccount;
            if (!_Initialized)
            {
                if (!IsUsingHTML)
                {
                    GoToListText = MessageManager.getMessageCatalogWithDefault("GO_TO_LIST", MessageCatalogConstants.MSG_CAT_MEDICAL, "Go to List");
                    // The true argument is passed through to the metadata provider, and the result
                    // decides whether the camera button appears.
                    var acctPhotoFldMetadata = _metadataProvider.GetFieldDefn("account__v", "photo__v", true);
                    CameraBtnVisibility = (acctPhotoFldMetadata != null && acctPhotoFldMetadata.Editable) ? Visibility.Visible : Visibility.Collapsed;
                    // The pooled connection is held under its lock only while the formatted name
                    // is built.
                    var dbconn = DbFunc.NewPooledConn;
                    using (dbconn.Lock())
                    {
                        FormattedName = AccountNameHelpers.GetFormattedName(AccountId, dbconn);
                    }
                    // Record type id used by the section-defined checks, the index record type
                    // lookup and the section order. It must be set before the last two calls
                    // below, because both build page config from it.
                    _RecID = "012000000000000AAA";

                    if (_metadataProvider.GetDescribeLayout("stakeholder_layout__v", _RecID) is null)
                    {
                        _RecID = "012000000000000AAA";
                    }
                    // Detail rows take the layout's default object type, not _RecID, while the
                    // next two steps use _RecID.
                    initDetailRows();
                    initIndexRecordTypeSections();
                    GetKolProfileSectionsOrder();
                }
                // Also set on the HTML path, so a later call does not build the native layout
                // either.
                _Initialized = true;
            }
        }

        /// <summary>
        /// Makes the next Initialize rebuild the detail rows, the index charts and the section
        /// order.
        /// </summary>
        public void ResetInitFlag()
        {
            _Initialized = false;
        }

        /// <summary>
        /// Lays out the first detail section's items column by column into two display columns. The
        /// row count is the ceiling of items over Columns, and row i pairs item i with item i plus
        /// that count. Example: 5 items with Columns 2 give 3 rows, (0,3), (1,4) and (2, none).
        /// </summary>
        private void initDetailRows()
        {

            string stakeholderlayoutRecordType = _metadataProvider.GetDefaultObjectTypeId("stakeholder_layout__v", true);
            DescribeLayout kokProfileDescLayout = _metadataProvider.GetDescribeLayout("stakeholder_layout__v", stakeholderlayoutRecordType);
            if (kokProfileDescLayout == null)
            {
                return;
            }
            // Any detail sections after the first one are not used for rows.
            DescribeLayoutDetailSection kolProfileDetailsSection = kokProfileDescLayout.DetailSections?.FirstOrDefault();
            // Cleared only after the layout lookup succeeds, so a missing layout leaves the
            // previous rows in place.
            KOLProfileRows.Clear();
            if (kolProfileDetailsSection == null)
            {
                return;
            }
            var kolFields = kolProfileDetailsSection.Items;
            if (kolFields.Length == 0)
            {
                return;
            }
            var count = (kolFields.Length / kolProfileDetailsSection.Columns) + ((kolFields.Length % kolProfileDetailsSection.Columns) != 0 ? 1 : 0);
            for (int i = 0; i < count; i++)
            {
                var idx1 = i;
                var idx2 = i + count;
                var fld1 = idx1 < kolFields.Length ? kolFields[idx1] : null;
                var fld2 = idx2 < kolFields.Length ? kolFields[idx2] : null;
                // Stops at the first null layout item in the left column.
                if (fld1 == null)
                {
                    break;
                }

                if (fld2 == null)
                {
                    // A lone field gets an empty right label and a null right control.
                    var fldLabel1 = _metadataProvider.GetObjectFieldLabel(fld1.Field, "stakeholder_layout__v", "");
                    KOLProfileRows.Add(new Tuple<string, string, FrameworkElement, FrameworkElement>(fldLabel1, string.Empty, getStakeHolderLayoutFieldValue(fld1.Field), null));
                }
                else
                {
                    var fldLabel1 = _metadataProvider.GetObjectFieldLabel(fld1.Field, "stakeholder_layout__v", "");
                    var fldLabel2 = _metadataProvider.GetObjectFieldLabel(fld2.Field, "stakeholder_layout__v", "");
                    KOLProfileRows.Add(new Tuple<string, string, FrameworkElement, FrameworkElement>(fldLabel1, fldLabel2, getStakeHolderLayoutFieldValue(fld1.Field), getStakeHolderLayoutFieldValue(fld2.Field)));
                }
            }

        }

        /// <summary>
        /// Starts from two Collapsed slots and appends each index record type that has charts,
        /// turning its slot Visible. Example: only the second type has charts, so the slots are
        /// Visible and Collapsed and the colspan becomes 2.
        /// </summary>
        private void initIndexRecordTypeSections()
        {
            IndexRecordTypes.Clear();
            IndexRecordTypeVisibilities.Clear();
            List<ObjectType> indexRecordTypes = getKOLProfileIndexRecordTypes();
            // The slots are added before the loop because the loop assigns by position rather than
            // adding.
            IndexRecordTypeVisibilities.Add(Visibility.Collapsed);
            IndexRecordTypeVisibilities.Add(Visibility.Collapsed);
            foreach (var indexRecType in indexRecordTypes)
            {
                var indexChart = new VMKOLProfileIndexrecordType(indexRecType, AccountId);
                if (indexChart.HasIndexCharts)
                {
                    IndexRecordTypes.Add(indexChart);
                    IndexRecordTypeVisibilities[IndexRecordTypes.Count - 1] = Visibility.Visible;
                }
            }
            if (IndexRecordTypes.Count > 0)
            {
                // Every chart gets the total count as its column count, so two charts share the
                // width evenly.
                foreach (var charttype in IndexRecordTypes)
                {
                    charttype.NumColumns = IndexRecordTypes.Count;
                }
                if (IndexRecordTypes.Count == 1)
                {
                    IndexRecordTypeColspan = 2;
                }
                else
                {
                    IndexRecordTypeColspan = 1;
                }
            }
            // Also announces the collection property itself after the in-place edits above.
            RaisePropertyChanged(nameof(IndexRecordTypeVisibilities));
        }
        /// <summary>
        /// Finds the index__v object types to chart. It walks the stakeholder page sections in
        /// order, and in the first section containing any marker field it takes, for each marker,
        /// the first index type whose ApiName occurs in that marker name. Any failure is logged,
        /// and the types collected so far are returned.
        /// </summary>
        private List<ObjectType> getKOLProfileIndexRecordTypes()
        {
            List<ObjectType> indexRecordTypeList = new List<ObjectType>();
            try
            {

                // All index__v object types with no filter, keyed by Id for the lookups below.
                var indexObjTypes = _metadataProvider.GetObjectTypes("index__v", ObjectTypeFilter.None).ToDictionarySafe(i => i.Id, i => i);

                DescribePageConfigBase kolprofileMetadata = DescribePageBuilder.CreatePageConfig("stakeholder_layout__v", _RecID, true, "");
                if (kolprofileMetadata != null && kolprofileMetadata.VSections != null && kolprofileMetadata.VSections.Count > 0)
                {
                    foreach (DescribeSectionConfig kolsection in kolprofileMetadata.VSections)
                    {
                        if (kolsection != null && kolsection.DescrSection != null)
                        {
                            // Collects the marker fields from this section's page fields in their
                            // page order.
                            IEnumerable<string> zvod_markerfieldinLayout = kolsection.PageFields.Where(x => _indexZvodMarkerFields.Contains(x.GetFieldName())).Select(x => x.GetFieldName());
                            if (zvod_markerfieldinLayout != null && zvod_markerfieldinLayout.Count() > 0)
                            {
                                foreach (string indexMarkerFld in zvod_markerfieldinLayout)
                                {
                                    // Substring match: the marker name must contain the type's
                                    // ApiName, not equal it.
                                    IEnumerable<KeyValuePair<string, ObjectType>> indextypes = indexObjTypes.Where(x => indexMarkerFld.Contains(x.Value.ApiName));
                                    if (indextypes != null && indextypes.Count() > 0)
                                    {
                                        indexRecordTypeList.Add(indextypes.FirstOrDefault().Value);
                                    }

                                }
                                // Later sections are ignored once one section has supplied
                                // markers, even if that section matched no type.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(nameof(getKOLProfileIndexRecordTypes), ex);
            }
            return indexRecordTypeList;
        }

        /// <summary>
        /// Turns a stakeholder layout marker into a display control. The prefix picks the source
        /// object and the rest of the name gives the field. The record is fetched by object type,
        /// and the control is chosen from the value's kind: parent link, URL, formula hyperlink or
        /// plain text. An empty value yields a collapsed TextBlock. Exceptions are logged, and
        /// whatever control was built so far, possibly null, is returned.
        /// </summary>
        private FrameworkElement getStakeHolderLayoutFieldValue(string zvodMarkerField)
        {
            string fieldValue = string.Empty;
            FrameworkElement fieldValueCtrl = null;
            try
            {
                if (!string.IsNullOrEmpty(zvodMarkerField))
                {
                    string pullInObjName = null, fldName = null;
                    foreach (KeyValuePair<string, string> pullinFldPrefix in _stakeholderPullInFldObjPrefixs)
                    {
                        if (zvodMarkerField.StartsWith(pullinFldPrefix.Key))
                        {
                            pullInObjName = pullinFldPrefix.Value;
                            // Removes the prefix together with its trailing underscore, so
                            // "zvod_ADDR_city_cda__v" leaves "city_cda__v".
                            fldName = zvodMarkerField.Replace(pullinFldPrefix.Key + "_", "");
                            if (_stakeholderPullInFldNames.ContainsKey(fldName))
                            {
                                fldName = _stakeholderPullInFldNames[fldName];
                            }
                            break;
                        }
                    }
                    // Both names are set together in the loop, so this holds only when some prefix
                    // matched.
                    if (!string.IsNullOrEmpty(pullInObjName) || !string.IsNullOrEmpty(fldName))
                    {
                        SObject fldSobj = null;
                        switch (pullInObjName)
                        {
                            case "address__v":
                                HashSet<string> selectFlds = null;
                                // The combined primary address needs its parts fetched together so
                                // they can be joined below.
                                if ("primary_cda__v".Equals(fldName))
                                {
                                    selectFlds = new HashSet<string>() { "name__v", "primary_cda__v", "street_address_2_cda__v", "city_cda__v", "state_province__v",
                                "postal_code_cda__v", "country__v" };
                                }
                                else
                                {
                                    selectFlds = new HashSet<string>() { fldName };
                                }
                                // Of the account's addresses, the first one flagged primary_cda__v
                                // is used.
                                fldSobj = RepoAddress.GetAccountAddresses(AccountId, selectFlds, true).Where(x => { return x.primary_cda__v; }).FirstOrDefault();
                                break;
                            case "position__v":
                                StringBuilder posWhereCl = new StringBuilder();
                                // Builds a filter for the account's primary position, doubling
                                // single quotes in the id so it stays one literal (O'B becomes
                                // O''B).
                                posWhereCl.Append("account__v").Append("='").Append(AccountId?.Replace("'", "''")).Append("'")
                                    .Append(" AND ").Append("primary_position__v").Append("='").Append("true").Append("'");
                                fldSobj = DataServiceUtils.GetObjectsByQuery(pullInObjName, posWhereCl.ToString()).ToList().FirstOrDefault();
                                break;
                            default:
                                // Every other mapped object is looked up by a record id equal to
                                // AccountId, fetching only the one field.
                                fldSobj = DataServiceUtils.GetObjectFromId(pullInObjName, AccountId, new List<string> { fldName });
                                break;
                        }
                        if (fldSobj != null)
                        {
                            if ("address__v".Equals(pullInObjName) && "primary_cda__v".Equals(fldName))
                            {
                                // Joins the name and address parts with single spaces. A missing
                                // part adds an empty string, so "Main St", null and "Lyon" give
                                // "Main St  Lyon".
                                StringBuilder primCdaBuilder = new StringBuilder();
                                primCdaBuilder.Append(fldSobj.GetValue("name__v") as string);
                                primCdaBuilder.Append(" ").Append(fldSobj.GetValue("street_address_2_cda__v") as string);
                                primCdaBuilder.Append(" ").Append(fldSobj.GetValue("city_cda__v") as string);
                                primCdaBuilder.Append(" ").Append(fldSobj.GetValue("state_province__v") as string);
                                primCdaBuilder.Append(" ").Append(fldSobj.GetValue("postal_code_cda__v") as string);
                                primCdaBuilder.Append(" ").Append(fldSobj.GetValue("country__v") as string);
                                fieldValue = primCdaBuilder.ToString();
                            }
                            else
                            {
                                fieldValue = fldSobj.GetValue(fldName) as string;
                            }
                            // A null value becomes empty, so the collapse check at the end still
                            // catches it.
                            if (fieldValue == null)
                                fieldValue = String.Empty;
                            // Hyperlink field specific objname and fieldname
                            if ("account__v" == pullInObjName && "primary_parent__v" == fldName)
                            {
                                // The parent field holds an account id. The link shows that
                                // account's name and hands the id to PrimaryParentLinkCommand, and
                                // a missing parent shows an empty name.
                                SObject accSobj = DataServiceUtils.GetObjectFromId("account__v", fieldValue);
                                string parentAccName = accSobj != null ? accSobj.name__v : string.Empty;
                                HyperlinkButton hyperlink = new HyperlinkButton
                                {
                                    Style = Microsoft.UI.Xaml.Application.Current.Resources["HyperlinkButtonStyle3"] as Microsoft.UI.Xaml.Style,
                                    Command = this.PrimaryParentLinkCommand,
                                    CommandParameter = fieldValue
                                };
                                fieldValueCtrl = hyperlink;
                                (fieldValueCtrl as HyperlinkButton).Content = new TextBlock { Text = parentAccName, TextWrapping = TextWrapping.Wrap, MaxLines = 2 };
                            }
                            else
                            {
                                // Specific data-type fields: IsUrl, Phone, Email
                                var fldDefn = _metadataProvider.GetDescribeObjectResult(pullInObjName)?.Fields.Where(x => x.Name.Equals(fldName)).FirstOrDefault();
                                // A link is used when the field is typed as a URL or its value
                                // starts with "http" in any case, but only when the field
                                // definition was found.
                                if (fldDefn != null && (fldDefn.IsUrl || fieldValue?.StartsWith("http", StringComparison.InvariantCultureIgnoreCase) == true))
                                {
                                    fieldValueCtrl = new HyperlinkButton();
                                    fieldValueCtrl.Style = Microsoft.UI.Xaml.Application.Current.Resources["HyperlinkButtonStyle3"] as Microsoft.UI.Xaml.Style;
                                    (fieldValueCtrl as HyperlinkButton).Content = new TextBlock { Text = fieldValue, TextWrapping = TextWrapping.Wrap, MaxLines = 2 };
                                    try
                                    {
                                        (fieldValueCtrl as HyperlinkButton).NavigateUri = ValueFormatter.ValueToURI(fieldValue);
                                    }
                                    catch (Exception)
                                    {
                                        // A value that ValueFormatter cannot turn into a URI is
                                        // shown as plain text instead.
                                        fieldValueCtrl = new TextBlock { Text = fieldValue, Style = Microsoft.UI.Xaml.Application.Current.Resources["FieldValueBlock"] as Microsoft.UI.Xaml.Style };
                                    }
                                }
                                else if (fldDefn != null && fldDefn.FormulaField == true)
                                {
                                    // Formula values may carry hyperlink markup. The helper
                                    // returns null when it produces no link, and that null becomes
                                    // the returned control.
                                    string hyperlinkData = fldSobj.GetValue(fldDefn.Name) as string;
                                    fieldValueCtrl = TryConvertToHyperlinkCtrl(hyperlinkData, fldDefn);
                                }
                                else
                                {
                                    fieldValueCtrl = new TextBlock { Text = fieldValue, Style = Microsoft.UI.Xaml.Application.Current.Resources["FieldValueBlock"] as Microsoft.UI.Xaml.Style };
                                }
                            }
                        }
                    }
                }
                // Overrides any control built above, including a parent link with an empty id, and
                // also covers markers with no matching prefix.
                if (string.IsNullOrEmpty(fieldValue))
                {
                    fieldValueCtrl = new TextBlock { Visibility = Visibility.Collapsed };
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(nameof(getStakeHolderLayoutFieldValue), ex);
            }
            return fieldValueCtrl;
        }

        /// <summary>
        /// Gives the converter a Border to host the hyperlink. On success the link gets the
        /// automation id "KOL_" plus the field name and the Border is returned. A missing link or
        /// any exception returns null.
        /// </summary>
        private FrameworkElement TryConvertToHyperlinkCtrl(string hyperlinkData, Field fld)
        {
            try
            {
                Border borderCtrl = new Border();
                var hyperlink = SeltaVo.Utils.ConvertToHyperlinkCtrl.Convert(hyperlinkData, borderCtrl);
                if (hyperlink != null)
                {
                    AutomationProperties.SetAutomationId(hyperlink, $"KOL_{fld.Name}");
                    borderCtrl.Child = hyperlink;
                    return borderCtrl;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// A new command is built on each read. It opens the given account in view state through
        /// the navigation service and ignores an empty id.
        /// </summary>
        public RelayCommand<string> PrimaryParentLinkCommand => new RelayCommand<string>(acctId =>
        {
            if (!string.IsNullOrEmpty(acctId))
            {
                var vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(acctId, "account__v", null, SeltaVo.Metadata.eObjectState.View);
                ServiceLocator.Current.GetInstance<INavigationService>().Navigate("account__v", vm);
            }
        });

        /// <summary>
        /// Records each page-config section's title in display order. A section whose description
        /// is not a detail section adds an empty string, so positions still line up with the
        /// layout.
        /// </summary>
        internal void GetKolProfileSectionsOrder()
        {
            KOLProfileSectionListInOrder = new List<string>();
            DescribePageConfigBase kolprofileMetadata = DescribePageBuilder.CreatePageConfig("stakeholder_layout__v", _RecID, true, "");
            if (kolprofileMetadata != null && kolprofileMetadata.VSections != null && kolprofileMetadata.VSections.Count > 0)
            {
                foreach (DescribeSectionConfig kolsection in kolprofileMetadata.VSections)
                {
                    if (kolsection != null && kolsection.DescrSection != null)
                    {
                        string dsTitle = (kolsection.DescrSection as DescribeLayoutDetailSection)?.Title ?? string.Empty;
                        KOLProfileSectionListInOrder.Add(dsTitle);
                    }
                }
            }
        }
        /// <summary>
        /// Static check shared by the instance and other callers. It needs html_report__v
        /// described, an active kol_profile__v object type on it, and at least one kol_profile__v
        /// report for the given account record type. Any missing piece returns false.
        /// </summary>
        public static bool CheckKOLHTML(string acctRecType = null)
        {
            IMetadataProvider _TypeMDProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            if (_TypeMDProvider.GetDescribeObjectResult("html_report__v") == null)
            {
                return false;
            }
            if (_TypeMDProvider.GetObjectTypeByApiName("kol_profile__v", "html_report__v", ObjectTypeFilter.ActiveFlag) == null)
            {
                return false;
            }
            int kcount = RepoHTMLReports.GetReportsForType(HTMLReportTypes.kol_profile__v, acctRecType).OrderBy(x => { return x.modified_date__v; }).Count();
            if (kcount == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A new command is built on each read. It shows a delete confirmation anchored to the
        /// pressed button, and only the confirm choice runs afterPhotoDeleteConfirm.
        /// </summary>
        public RelayCommand<Button> DeletePhoto
        {
            get
            {
                return new RelayCommand<Button>(async sender =>
                {
                    await new TortenexWarning(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CONFIRM_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Are you sure?"),
                            MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Delete"),
                            MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"),
                            afterPhotoDeleteConfirm).Show(sender);
                });
            }
        }

        /// <summary>
        /// Saving null clears photo__v. Clearing AcctPhoto then notifies bindings, whose next read
        /// reloads from the record and shows the default icon when the field is empty.
        /// </summary>
        private void afterPhotoDeleteConfirm(object sender, RoutedEventArgs e)
        {
            saveAccountPhoto(null);
            AcctPhoto = null;
        }

        /// <summary>
        /// Opens a flyout above the button listing two localized choices. Camera_SelectionChanged
        /// compares the selected text against the same catalog lookups, so the two places must
        /// build identical strings.
        /// </summary>
        public RelayCommand<Button> CapturePhoto
        {
            get
            {
                return new RelayCommand<Button>(sender =>
                {
                    List<String> menus = new List<String>() { MessageManager.getMessageCatalogWithDefault("CAPTURE_PHOTO", MessageCatalogConstants.MSG_CAT_IPAD, "Capture Photo"),
                                        MessageManager.getMessageCatalogWithDefault("PHOTO_LIBRARY", MessageCatalogConstants.MSG_CAT_IPAD, "Photo Library") };
                    var listBox = new ListBox()
                    {
                        MinWidth = 50,
                        MaxWidth = 250,
                        ItemContainerStyle = Microsoft.UI.Xaml.Application.Current.Resources["TortenexListBoxItemStyle"] as Microsoft.UI.Xaml.Style,
                        SelectionMode = SelectionMode.Single,
                        ItemsSource = menus
                    };
                    // The handler closes over this view model, so the list's choices act on this
                    // account.
                    listBox.SelectionChanged += Camera_SelectionChanged;
                    // Setting IsOpen in the initializer shows the flyout at once, and nothing
                    // keeps a reference to it.
                    var flyout = new TortenexFlyout
                    {
                        PlacementTarget = sender,
                        Placement = Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Top,
                        Content = listBox,
                        IsOpen = true
                    };
                });
            }
        }

        public SeltaVo.Metadata.eObjectState VMState => SeltaVo.Metadata.eObjectState.New;

        /// <summary>
        /// Null when no HTML report was found.
        /// </summary>
        public string GetNavTitle() => this.KolPage?.Title;
        /// <summary>
        /// Declared async void, so every failure, including a bad capture or decode, is caught and
        /// logged here rather than escaping.
        /// </summary>
        private async void Camera_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (MessageManager.getMessageCatalogWithDefault("CAPTURE_PHOTO", MessageCatalogConstants.MSG_CAT_IPAD, "Capture Photo").
                            Equals(e.AddedItems.FirstOrDefault()))
                {
                    string photoatt = await capturePhoto();
                    if (!string.IsNullOrEmpty(photoatt))
                    {
                        BitmapImage bi = new BitmapImage();
                        bi.DecodePixelHeight = 140;
                        // Unlike the AcctPhoto getter, the decode is awaited, so the stream can be
                        // disposed once the bitmap is set.
                        using (var memStream = new System.IO.MemoryStream(Convert.FromBase64String(photoatt)))
                        {
                            await bi.SetSourceAsync(memStream.AsRandomAccessStream());
                            AcctPhoto = bi;
                        }

                        // Saved only after the new image is shown, and only when the capture
                        // produced data.
                        saveAccountPhoto(photoatt);
                    }
                }
                else if (MessageManager.getMessageCatalogWithDefault("PHOTO_LIBRARY", MessageCatalogConstants.MSG_CAT_IPAD, "Photo Library").
                            Equals(e.AddedItems.FirstOrDefault()))
                {
                    // Runs on its own without being awaited; it has its own error logging.
                    getPhotoFromFile();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(nameof(Camera_SelectionChanged), ex);
            }
        }
        //encode image file into base64 text
        private async void getPhotoFromFile()
        {
            try
            {
                // Desktop WinUI pickers need the app window handle before use, hence the wrapper.
                FileOpenPicker fileOpenPicker = InitializeWithWindow(new FileOpenPicker());
                fileOpenPicker.ViewMode = PickerViewMode.Thumbnail;
                fileOpenPicker.SuggestedStartLocation = PickerLocationId.PicturesLibrary;
                fileOpenPicker.FileTypeFilter.Add(".jpg");
                fileOpenPicker.FileTypeFilter.Add(".jpeg");
                fileOpenPicker.FileTypeFilter.Add(".png");
                fileOpenPicker.FileTypeFilter.Add(".bmp");
                fileOpenPicker.FileTypeFilter.Add(".gif");
                fileOpenPicker.FileTypeFilter.Add(".tif");
                fileOpenPicker.FileTypeFilter.Add(".tiff");
                StorageFile sf = await fileOpenPicker.PickSingleFileAsync();
                if (sf != null)
                {
                    var props = await sf.GetBasicPropertiesAsync();
                    // A cancelled pick or an empty file is skipped without saving anything.
                    if ((props != null) && (props.Size > 0))
                    {
                        string photoatt = await this.encodePhoto(sf);
                        if (!string.IsNullOrEmpty(photoatt))
                        {
                            BitmapImage bi = new BitmapImage();
                            bi.DecodePixelHeight = 140;
                            using (var memStream = new System.IO.MemoryStream(Convert.FromBase64String(photoatt)))
                            {
                                await bi.SetSourceAsync(memStream.AsRandomAccessStream());
                                AcctPhoto = bi;
                            }
                            saveAccountPhoto(photoatt);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(nameof(VMKOLProfile) + ":" + nameof(getPhotoFromFile), ex);
            }
        }
        /// <summary>
        /// Returns the same picker after binding it to the main window handle.
        /// </summary>
        private FileOpenPicker InitializeWithWindow(FileOpenPicker obj)
        {
            var initWithWindowObj = obj;
            WinRT.Interop.InitializeWithWindow.Initialize(obj, App.WindowHandle);
            return initWithWindowObj;
        }
        /// <summary>
        /// Captures one photo and returns it base64 encoded, or null on cancel or any error, which
        /// is swallowed. Setting values 1 and 3 cap the resolution at VerySmallQvga and 2 at
        /// SmallVga. The default of -1 or any other value leaves the dialog's own limit.
        /// </summary>
        private async Task<string> capturePhoto()
        {
            string photoFileEnc = null;
            try
            {
                int photoQuality = TortenexSettings.GetIntegerWithDefault("photo_quality__v", null, null, -1);
                CustomCameraCaptureUI dialog = new CustomCameraCaptureUI();
                switch (photoQuality)
                {
                    case 1:
                        dialog.MaxResolution = CameraCaptureUIMaxPhotoResolution.VerySmallQvga;
                        break;
                    case 2:
                        dialog.MaxResolution = CameraCaptureUIMaxPhotoResolution.SmallVga;
                        break;
                    case 3:
                        dialog.MaxResolution = CameraCaptureUIMaxPhotoResolution.VerySmallQvga;
                        break;
                }

                var sf = await dialog.CaptureFileAsync(CameraCaptureUIMode.Photo);

                if (sf != null)
                {
                    photoFileEnc = await this.encodePhoto(sf);
                    // The captured file is deleted once its contents are encoded.
                    await sf.DeleteAsync();
                }
            }
            catch (Exception)
            {
            }
            return photoFileEnc;
        }

        private async Task<string> encodePhoto(StorageFile sf)
        {
            (string encodedData, int fileDataLen) = await MAttachment.RenderFileInBase64String(sf);
            // Returns null when there is no encoded data or the reported length is zero or less,
            // which callers treat as nothing to save.
            return string.IsNullOrEmpty(encodedData) || fileDataLen <= 0 ? null : encodedData;
        }

        /// <summary>
        /// Saves through a fresh account view model in MasterDetail state, with photo__v added to
        /// its select fields so the save includes it. Passing null clears the photo. Errors are
        /// logged and not reported to the caller.
        /// </summary>
        private void saveAccountPhoto(string encodedPhoto)
        {
            try
            {
                VMBase vm_Base = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(AccountId, "account__v", null, SeltaVo.Metadata.eObjectState.MasterDetail);
                vm_Base.SetValue("photo__v", encodedPhoto);
                vm_Base.DataSvc.SelectFields.Add("photo__v");
                vm_Base.DoSave(true);
            }
            catch (Exception ex)
            {
                Logger.WriteException(nameof(saveAccountPhoto), ex);
            }
        }


    }
}
