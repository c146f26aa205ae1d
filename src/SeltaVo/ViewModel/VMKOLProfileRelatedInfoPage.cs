/*
 * Builds a sortable grid of an account's related records, such as publications, clinical trials,
 * events, focus areas, positions or collaborations, for a KOL profile page. The constructor stores
 * the account and rows, then init finds the matching section of the stakeholder layout, builds the
 * column headers and field list, and then fills one row of ready-made UI elements per record. Each
 * cell pulls its value either from the row record or from a linked record fetched with a query.
 * The column widths and the row-count text are derived from the built rows. Header taps re-sort
 * the rows and refresh the arrow indicators, and link cells either open a URL or navigate to a
 * record page after closing the parent KOL details.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using Windows.System;
using Windows.UI.ViewManagement;
using CommunityToolkit.Mvvm.Input;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Account.KOLProfile;
using SeltaVo.Localization;
using SeltaVo.Settings;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.ViewModel.Account.Overview;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.Repository;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Metadata;

namespace SeltaVo.ViewModel
{
    /// <summary>
    /// The view model class for VMKOLProfileRelatedInfoPage Page
    /// </summary>
    public class VMKOLProfileRelatedInfoPage : TortenexObservableObject, IAccountBasedVM
    {
        #region Accessor/Mutator

        /// <summary>
        /// View model built for the related object in Create state; it is used only to supply
        /// ModuleName.
        /// </summary>
        private VMBase _vm;

        // parent VM for KOLProfile page to close when the row is selected
        private VMKOLProfile _parentVM;

        /// <summary>
        /// True when the built rows have exactly one column; set by setColWidths.
        /// </summary>
        public bool OneCol { get; set; }

        /// <summary>
        /// Number of columns after the first, so three columns give 2; it stays 0 when there are no
        /// rows.
        /// </summary>
        public int ColsCount { get; set; }

        /// <summary>
        /// Account whose related records are shown; getSobject also uses it to scope stakeholder
        /// lookups.
        /// </summary>
        private String _accountId;
        public String AccountId
        {
            get { return _accountId; }
        }

        /// <summary>
        /// Object name of the rows, such as publication__v; init uses it to choose the layout
        /// section.
        /// </summary>
        private String _sObjectName;

        private ObservableCollection<RelatedInfoColumnData> _data;
        /**
         * this data will be used to bind with the controls in the view
         */
        public ObservableCollection<RelatedInfoColumnData> Data
        {
            get
            {
                // Created on first read without a change notification, so bindings get an empty
                // collection rather than null.
                if (_data == null)
                {
                    _data = new ObservableCollection<RelatedInfoColumnData>();
                }
                return _data;
            }
            set
            {
                // Replacing the whole collection raises the change notification, which is how
                // ColBtnTapped shows a re-sorted grid.
                _data = value;
                RaisePropertyChanged(nameof(Data));
            }
        }

        private List<SeltaVo.Model.SObject> _sobjs;
        /// <summary>
        /// Fixed number of column slots that the view binds to; columns beyond this count get no
        /// width or visibility entry.
        /// </summary>
        private const int MAX_COLS = 10;

        public List<SeltaVo.Model.SObject> SObjs
        {
            get { return _sobjs; }
            set
            {
                _sobjs = value;
                RaisePropertyChanged(nameof(SObjs));
            }
        }


        /// <summary>
        /// Returns the module name of the helper view model, except that Clinical_Trial__c is
        /// mapped to clinical_trial__v, the name the layout lookup expects.
        /// </summary>
        public string ModuleName
        {
            get
            {
                // KOL & HealthCare Profile - Address is Blank
                // use 'clinical_trial__v' instead of clinical_trial__c which is the name of the code needed when looked up from the layouts_Objects__Objects__mobilesdk__SFSchema
                if ("Clinical_Trial__c".Equals(_vm.ModuleName))
                    return "clinical_trial__v";

                return _vm.ModuleName;
            }
        }



        private String _rowCountText;
        /**
         * The text shows in the bottom left corner
         */
        public String RowCountText
        {
            get
            {
                return _rowCountText;
            }
            set
            {
                _rowCountText = value;
                RaisePropertyChanged(nameof(RowCountText));
            }
        }

        private ObservableCollection<String> _colHeaders;
        /**
         * this data will be used to bind with the controls in the view for the column header properties
         */
        public ObservableCollection<String> ColHeaders
        {
            get
            {
                if (_colHeaders == null)
                {
                    _colHeaders = new ObservableCollection<String>();
                }
                return _colHeaders;
            }
            set
            {
                _colHeaders = value;
                RaisePropertyChanged(nameof(ColHeaders));
            }
        }

        /// <summary>
        /// ShowUpIndicators, ShowDownIndicators and SortlIndicators are parallel lists with one
        /// entry per column header; they are cleared and refilled in place, so bindings keep the
        /// same instances.
        /// </summary>
        private readonly ObservableCollection<Boolean> _showUpIndicators = new ObservableCollection<bool>();
        public ObservableCollection<Boolean> ShowUpIndicators
        {
            get { return _showUpIndicators; }
        }

        private readonly ObservableCollection<Boolean> _showDownIndicators = new ObservableCollection<bool>();
        public ObservableCollection<Boolean> ShowDownIndicators
        {
            get { return _showDownIndicators; }
        }

        private readonly ObservableCollection<String> _sortIndicators = new ObservableCollection<string>();
        public ObservableCollection<String> SortlIndicators
        {
            get { return _sortIndicators; }
        }

        /// <summary>
        /// One flag per column slot, filled by setColWidths alongside ColWidths so that index i of
        /// both describes the same column.
        /// </summary>
        private readonly ObservableCollection<Boolean> _colVisibilities = new ObservableCollection<bool>();
        public ObservableCollection<Boolean> ColVisibilities
        {
            get { return _colVisibilities; }
        }

        /// <summary>
        /// Holds MAX_COLS entries after setColWidths; unused slots get zero width so the view's
        /// fixed columns collapse.
        /// </summary>
        private ObservableCollection<GridLength> _colWidths = new ObservableCollection<GridLength>();
        public ObservableCollection<GridLength> ColWidths
        {
            get { return _colWidths; }
            set
            {
                SetProperty(ref _colWidths, value);
            }
        }

        /// <summary>
        /// Layout fields accepted as columns, in header order; initData reads a cell for each
        /// entry, so its order must match ColHeaders.
        /// </summary>
        private readonly List<DescribeFieldConfig> _fields = new List<DescribeFieldConfig>();
        public List<DescribeFieldConfig> Fields
        {
            get { return _fields; }
        }
        #endregion

        /// <summary>
        /// Resolves field definitions, picklist labels and field existence for the pull-through
        /// lookups.
        /// </summary>
        readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        #region PullThroughFields
        /// <summary>
        /// Maps a field-name prefix to the object the value is read from. For example,
        /// zvod_PUB_Title__c starts with zvod_PUB, so its value comes from publication__v.
        /// </summary>
        private Dictionary<String, String> _stakeholderPullInFldObjPrefixs = new Dictionary<String, String>{
        { "zvod_ACCT","account__v" }, { "zvod_ADDR","address__v" },
        { "zvod_POSITION","position__v" }, { "zvod_PUB","publication__v" },
        { "zvod_CT","clinical_trial__v" },{ "zvod_MEDEVENT","medical_event__v" },
        { "zvod_EVENTATTENDEE","event_attendee__v" },{ "zvod_FOCUS","focus_area__v" },
        { "zvod_CCLB","company_collaboration__v" },
        { "zvod_SHPUB","stakeholder_publication__v" },{ "zvod_SHCT","stakeholder_clinical_trial__v" } };

        /// <summary>
        /// Renames some suffixes to the field names on the source object after the prefix is
        /// removed, so zvod_ACCT_Phone__c is read as Phone on account__v.
        /// </summary>
        private Dictionary<String, String> _stakeholderPullInFldNames = new Dictionary<String, String> {
        { "Name__c", "Name"},{"Phone__c", "Phone"},{ "PersonEmail__c", "PersonEmail" },{ "PersonDepartment__c", "PersonDepartment" }};
        #endregion

        #region ColWidths
        /// <summary>
        /// Fields drawn as hyperlink buttons that navigate to the row's record through
        /// HyperLinkBtnCommand.
        /// </summary>
        private List<String> _zvodLinkNames = new List<String> { "zvod_PUB_Title__c", "zvod_CT_Name__c", "zvod_MEDEVENT_Event_Display_Name_vod__c", "zvod_FOCUS_Focus_Name_vod__c", "zvod_POSITION_Position_Type_vod__c", "zvod_CCLB_Company_Name_vod__c" };
        /// <summary>
        /// Fields drawn as hyperlink buttons that open their own text as a URL through
        /// HyperLinkPubMedURLCommand.
        /// </summary>
        private List<String> _publicationLinks = new List<String> { "zvod_PUB_PubMed_URL_vod__c" };
        /// <summary>
        /// These exact strings are stored in SortlIndicators and compared when a header is tapped,
        /// so they also serve as the record of the current sort direction.
        /// </summary>
        private const String ASC_INDICATOR = "▲ ";
        private const String DEC_INDICATOR = "▼ ";
        #endregion

        #region Constructor & Setup Data/Columns
        /// <summary>
        /// For creating detail VM.
        /// </summary>
        public VMKOLProfileRelatedInfoPage(String accountId, String sObjectName, List<SeltaVo.Model.SObject> sobjs, VMKOLProfile parentVM)
        {
            _accountId = accountId;
            _sObjectName = sObjectName;
            _sobjs = sobjs;
            _parentVM = parentVM;
            // The helper view model is created before init runs, because ModuleName depends on it.
            _vm=ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, _sObjectName, null, Metadata.eObjectState.Create, null);
            // Everything is built once in the constructor; later changes to SObjs do not rebuild
            // the rows.
            init();
        }
        // set data and ColWidths
        private void init()
        {
            // All related lists share one stakeholder layout; the loop below picks the section for
            // this object by its title prefix.
            var pageConfig = DescribePageBuilder.CreatePageConfig("stakeholder_layout__v", null, true, "");
            if(pageConfig != null && pageConfig.VSections != null && pageConfig.VSections.Count > 0){
                foreach(var section in pageConfig.VSections)
                {
                    if (section == null) continue;
                    // Only sections whose description is a detail section carry a title to match;
                    // all other sections are skipped.
                    var describeSection = section.DescrSection as global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutDetailSection;
                    if (describeSection != null)
                    {
                        var title = describeSection.Title;
                        // Publications and clinical trials match the sections of their stakeholder
                        // link objects, so those grids show the account-specific link fields. The
                        // other object types match sections named after themselves.
                        if ((_sObjectName.Equals("publication__v") && title.StartsWith("stakeholder_publication__v")) ||
                           (_sObjectName.Equals("clinical_trial__v") && title.StartsWith("stakeholder_clinical_trial__v")) ||
                           (_sObjectName.Equals("event_attendee__v") && title.StartsWith("event_attendee__v")) ||
                           (_sObjectName.Equals("focus_area__v") && title.StartsWith("focus_area__v")) ||
                           (_sObjectName.Equals("position__v") && title.StartsWith("position__v")) ||
                           (_sObjectName.Equals("company_collaboration__v") && title.StartsWith("company_collaboration__v"))){
                          
                            // Headers must come first, because initData reads a cell for each
                            // field that initColumnHeaders collected; after the first match the
                            // loop stops.
                            initColumnHeaders(section);
                            initData(section);
                            break;
                        }
                    }
                }
            }

            // These run even when no section matched, which gives empty headers, no rows and all
            // ten column slots at zero width.
            setColWidths();
            updateRowCount();
        }
        // update row count at the ; bottom left corner
        private void updateRowCount()
        {
            // Exactly one row uses the singular text; any other count, zero included, is put into
            // the plural template, with SObjs.Count filling {0}.
            if (Data.Count == 1)
                RowCountText = MessageManager.getMessageCatalogWithDefault("ONE_ROW", MessageCatalogConstants.MSG_CAT_TABLET, "1 row");
            else
                RowCountText = MessageManager.getMessageCatalogWithDefault("NUMBER_OF_ROWS", MessageCatalogConstants.MSG_CAT_TABLET, "{0} rows", SObjs.Count.ToString());
        }
        // set ColWidths for each column
        private void setColWidths()
        {
            // Both lists are cleared and rebuilt together so that their entries stay aligned slot
            // for slot.
            ColWidths.Clear();
            ColVisibilities.Clear();

            OneCol = false;
            ColsCount = 0;
            //We want this list to be a fixed size and we want the visibility set as size are calculation by the .xaml binder.
            int colCount = Data.Count >= 1 ? Data[0].ColContent.Count : 0;

            // The column count is read from the first row; every row gets one cell per field, so
            // all rows have the same count.
            if (colCount > 0)
            {
                ColsCount = colCount - 1;
                if (colCount == 1)
                    OneCol = true;
            }

            // For example, three columns give widths 360, 220 and 220 that are visible, then seven
            // slots of width 0 that are hidden.
            for (int i = 0; i < MAX_COLS; i++)
            {
                if (i < colCount)
                {
                    if (i == 0)
                        ColWidths.Add(new GridLength(360));
                    else
                        ColWidths.Add(new GridLength(220));
                    ColVisibilities.Add(true);
                }
                else
                {
                    ColWidths.Add(new GridLength(0));
                    ColVisibilities.Add(false);
                }
            }
        }

        private void initData(DescribeSectionConfig section)
        {
            // Each record in SObjs becomes one row, and each collected field becomes one cell in
            // that row, in the order of _fields.
            foreach (var sobj in SObjs)//rows
            {
                RelatedInfoColumnData rowData = new RelatedInfoColumnData();
                for (int i = 0; i < _fields.Count; i++)//column
                {
                    FrameworkElement element = null;
                    object value = null;
                    string strValue = string.Empty;
                    // If anything in this block throws, the catch moves to the next field, but the
                    // finally block still runs first. This means the cell is still added, possibly
                    // with a null element and empty text, so the columns stay aligned.
                    try
                    {
                        //predefined columns
                        if (_zvodLinkNames.Contains(_fields[i].DefnField.Name))//hyperlink buttons
                        {
                            HyperlinkButton hyperlinkBtn = new HyperlinkButton()
                            {
                                Style = Microsoft.UI.Xaml.Application.Current.Resources["HyperlinkButtonStyle2"] as Style
                            };
                            // The whole row record is passed as the parameter, so the command can
                            // resolve which page to open.
                            hyperlinkBtn.Command = HyperLinkBtnCommand;
                            hyperlinkBtn.CommandParameter = sobj;
                            element = hyperlinkBtn;
                        }
                        else if (_publicationLinks.Contains(_fields[i].DefnField.Name))//hyperlink buttons in Publication Page
                        {
                            HyperlinkButton hyperlinkBtn = new HyperlinkButton()
                            {
                                Style = Microsoft.UI.Xaml.Application.Current.Resources["HyperlinkButtonStyle2"] as Style
                            };
                            // No parameter is set yet; it becomes the cell text below, once the
                            // value is known.
                            hyperlinkBtn.Command = HyperLinkPubMedURLCommand;
                            element = hyperlinkBtn;
                        }
                        else//textboxes
                        {
                            // Fields that are neither kind of link are shown as plain text.
                            element = new TextBlock()
                            {
                                Style = Microsoft.UI.Xaml.Application.Current.Resources["TortenexValueTextBlockStyle"] as Style
                            };
                        }

                        //Get fieldvalue
                        Field defField = getPullThroughField(_fields[i].DefnField.Name);
                        // The object named by the field's prefix decides which record holds the
                        // value. getPullThroughField gives the field on that object.
                        string pullThroughObjectName = getPullThroughObjectName(_fields[i].DefnField.Name);
                        VMField localField = new VMField(new DescribeFieldConfig(defField, null, section));
                        SObject pullThroughSObj = null;
                        // Stakeholder link values live on a separate record, which is found by
                        // this account plus the row record's id.
                        if ("stakeholder_publication__v".Equals(pullThroughObjectName) ||
                            "stakeholder_clinical_trial__v".Equals(pullThroughObjectName))
                        {
                            pullThroughSObj = getSobject(pullThroughObjectName, (string)sobj.GetValue("id"));
                        }
                        else if ("medical_event__v".Equals(pullThroughObjectName))
                        {
                            // Medical event values come from the record whose id is stored in the
                            // row's medical_event__v field.
                            pullThroughSObj = getSobject(pullThroughObjectName, (string)sobj.GetValue("medical_event__v"));
                        }
                        else
                        {
                            // All other prefixes read directly from the row record itself.
                            pullThroughSObj = sobj;
                        }

                        // When no linked record is found, or the value is null, the cell keeps its
                        // default empty content.
                        if (pullThroughSObj != null)
                        {
                            // The value is read with the name from the definition on the source
                            // object, such as Name rather than Name__c.
                            value = pullThroughSObj.GetValue(defField.Name);
                            if (value != null)
                            {
                                //work around for 8652231: Address- City picklist doesnt loadall data in KOL page; then original resolution for 8652231: Profile Screen Format in IPad for hcp becomes invalid
                                if (localField.DescribeControl.DescribeField.CtrlType == global::Metadata.ControlType.Picklist)
                                    strValue = _metadataProvider.GetPicklistLabel(value.ToString(), pullThroughObjectName, defField.Name);
                                else
                                    strValue = ValueFormatterAPI.ValueToString(value, defField, CultureInfo.InvariantCulture);


                                //Set value for element
                                if (element is TextBlock)
                                    (element as TextBlock).Text = strValue;
                                else
                                {
                                    (element as HyperlinkButton).Content = new TextBlock()
                                    {
                                        Text = strValue,
                                        TextWrapping = TextWrapping.Wrap,
                                        MaxLines = 2
                                    };
                                    // For URL cells, the displayed text is also the link that
                                    // HyperLinkPubMedURLCommand opens.
                                    if (_publicationLinks.Contains(_fields[i].DefnField.Name))
                                        (element as HyperlinkButton).CommandParameter = strValue;
                                    // Link cells with empty text are hidden rather than drawn as
                                    // empty buttons.
                                    if (string.IsNullOrEmpty(strValue))
                                        element.Visibility = Visibility.Collapsed;
                                }
                            }
                        }
                    }
                    catch (Exception) { continue; }
                    finally
                    {
                        //Set element value to collection
                        string elementValue = string.Empty;
                        // The text shown in the cell is copied into ColValues, which is what the
                        // column sort compares. A button with no content contributes an empty
                        // string.
                        try
                        {
                            if (element is TextBlock)
                                elementValue = (element as TextBlock).Text;
                            else if ((element as HyperlinkButton).Content != null)
                                elementValue = ((element as HyperlinkButton).Content as TextBlock).Text;
                        }
                        catch (Exception ignore) 
                        {
                            Logger.WriteException("initData", ignore);
                        }
                        // ColValues and ColContent are added in the same step so that they stay
                        // index-aligned with each other and with ColHeaders.
                        rowData.ColValues.Add(elementValue);
                        rowData.ColContent.Add(element);
                    }
                }
                // Rows are added in the order of SObjs; any sorting happens later, when a header
                // is tapped.
                Data.Add(rowData);
            }
        }
        #endregion

        #region DataGridSort
        /// <summary>
        /// Rebuilds the three indicator lists with one entry per header; only the entry at colNum
        /// gets the arrow and its show flags, and all the others are empty and false.
        /// </summary>
        public void SetIndicators(int colNum, string value)
        {
            SortlIndicators.Clear();
            ShowUpIndicators.Clear();
            ShowDownIndicators.Clear();

            // The loop goes over ColHeaders rather than the column slots, so the indicator lists
            // match the number of real columns.
            for (int i = 0; i < ColHeaders.Count; i++)
            {
                if (i == colNum)
                {
                    if (ASC_INDICATOR == value)
                    {
                        SortlIndicators.Add(value);
                        ShowUpIndicators.Add(true);
                        ShowDownIndicators.Add(false);
                    }
                    else if (DEC_INDICATOR == value)
                    {
                        SortlIndicators.Add(value);
                        ShowUpIndicators.Add(false);
                        ShowDownIndicators.Add(true);
                    }
                }
                else
                {
                    SortlIndicators.Add(string.Empty);
                    ShowUpIndicators.Add(false);
                    ShowDownIndicators.Add(false);
                }
            }
        }

        public RelayCommand<object> ColBtnTapped
        {
            get
            {
                // A new command object is returned on every read of the property. The tag is the
                // column index as text.
                return new RelayCommand<object>(tag =>
                {
                    try
                    {
                        int colNum = -1;
                        // TryParse leaves colNum at 0 when the tag is not a number, so such a tag
                        // still passes the check below.
                        int.TryParse(tag as string, out colNum);
                        if (colNum >= 0)
                        {
                            // The direction toggles from the stored indicator: if the column is
                            // currently ascending, the sort is descending, and otherwise it is
                            // ascending. Before the first sort the list is empty, the index
                            // throws, and the catch keeps ascending. So taps go ascending,
                            // descending, ascending.
                            bool isAsc = true;
                            try
                            {
                                if (ASC_INDICATOR.Equals(SortlIndicators[colNum]))
                                {
                                    isAsc = false;
                                }
                            }
                            catch { }
                            IEnumerable<RelatedInfoColumnData> sortedData;
                            // Rows are compared by the cell text captured in ColValues, so numbers
                            // and dates are ordered as strings, for example "10" before "9".
                            if (isAsc)
                                sortedData = Data.OrderBy(row => row.ColValues[colNum]);
                            else
                                sortedData = Data.OrderByDescending(row => row.ColValues[colNum]);
                            // The sorted rows are copied into a new collection so that assigning
                            // Data raises the change notification.
                            ObservableCollection<RelatedInfoColumnData> data = new ObservableCollection<RelatedInfoColumnData>(sortedData);
                            SetIndicators(colNum, isAsc ? ASC_INDICATOR : DEC_INDICATOR);

                            // Indicators are set before Data is replaced, so the arrows are
                            // already updated when the grid rebinds.
                            Data = data;
                        }
                    }
                    catch (Exception exc) {
                        Logger.WriteException("ColBtnTapped", exc);
                    }
                });
            }
        }
        #endregion

        #region DataGridHyperLinkBtnCommand
        /// <summary>
        /// Open the given link in the browser
        /// </summary>
        public RelayCommand<String> HyperLinkPubMedURLCommand
        {
            get
            {
                // Null or empty links do nothing. A malformed URL makes the Uri constructor throw,
                // and that exception is swallowed.
                return new RelayCommand<String>((link) =>
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(link))
                        {
                            LauncherOptions launcher = new LauncherOptions();
                            // UseNone asks the launcher to give the whole screen to the opened
                            // browser rather than split it.
                            launcher.DesiredRemainingView = ViewSizePreference.UseNone;
                            Windows.System.Launcher.LaunchUriAsync(new Uri(link), launcher);                          
                        }
                    }
                    catch (Exception) {}
                });
            }
        }
        /// <summary>
        /// Go to the specified sObject page
        /// </summary>
        public RelayCommand<SeltaVo.Model.SObject> HyperLinkBtnCommand
        {
            get
            {
                return new RelayCommand<SeltaVo.Model.SObject>((sobj) =>
                {
                    try
                    {
                        INavigationService navService = ServiceLocator.Current.GetInstance<INavigationService>();
                        // For publications and clinical trials the page opened is the stakeholder
                        // link record, looked up by the row's id. Other objects open their own
                        // record.
                        SObject target = null;

                        //find stakeholder_publication__v or stakeholder_clinical_trial__v
                        if ("publication__v".Equals(sobj.SObjName))
                        {
                            // The id is escaped before it goes into the quoted literal.
                            // FirstOrDefault takes the first match, and if none is found the
                            // target is null.
                            StringBuilder whereClause = new StringBuilder();
                            whereClause.Append("publication_id__v='").Append(escapeSqlValue(sobj.id)).Append("'");
                            target = DataServiceUtils.GetObjectsByQuery("stakeholder_publication__v", whereClause.ToString()).FirstOrDefault();
                        }
                        else if ("clinical_trial__v".Equals(sobj.SObjName))
                        {
                            StringBuilder whereClause = new StringBuilder();
                            whereClause.Append("clinical_trial__v='").Append(escapeSqlValue(sobj.id)).Append("'");
                            target = DataServiceUtils.GetObjectsByQuery("stakeholder_clinical_trial__v", whereClause.ToString()).FirstOrDefault();
                        }
                        else
                        {
                            // For these objects the row record is already the navigation target.
                            target = sobj;
                        }

                        // close KOL Profile if its open to be able to access the doctor profile that is replacing it.
                        if (_parentVM != null)
                        {
                            // The parent's details panel is closed and its init flag reset before
                            // navigating, so the profile being replaced does not stay open.
                            _parentVM.IsKOLSectionDetailsOpen = false;
                            _parentVM.ResetInitFlag();
                        }

                        // If target is null, this line throws, and the catch below swallows it, so
                        // no navigation happens.
                        navService.Navigate(target.SObjName, ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(target.id, target.SObjName, target.object_type__v));
                    }
                    catch (Exception) {}
                });
            }
        }
        #endregion
        #region parseChildRecords
        /// <summary>
        /// Builds a where clause per object and returns the first record found, or null.
        /// Stakeholder link objects are matched by this account and the passed id; any other object
        /// is matched by id.
        /// </summary>
        private SObject getSobject(String objName, String id)
        {
            string safeId = escapeSqlValue(id);
            StringBuilder whereClause = new StringBuilder();
            switch (objName)
            {
                case "stakeholder_publication__v":
                    whereClause.Append("account_id__v='").Append(escapeSqlValue(_accountId)).Append("' AND publication_id__v='").Append(safeId).Append("'");
                    break;
                case "stakeholder_clinical_trial__v":
                    whereClause.Append("account_id__v='").Append(escapeSqlValue(_accountId)).Append("' AND clinical_trial__v='").Append(safeId).Append("'");
                    break;
                default:
                    whereClause.Append("id = '").Append(safeId).Append("'");
                    // Ids longer than 20 characters also match on mobile_id__v, when that field
                    // exists on the object.
                    if (!string.IsNullOrEmpty(id) && id.Length > 20 && _metadataProvider.DoesFieldExist(objName, "mobile_id__v"))
                    {
                        whereClause.Append($" or mobile_id__v = '{safeId}'");
                    }
                    break;
            }
            // Because every value is escaped, a quote inside an id is doubled, for example O'Neil
            // becomes O''Neil, and cannot end the literal. A null id stays null.
            return DataServiceUtils.GetObjectsByQuery(objName, whereClause.ToString()).FirstOrDefault();
        }
        // double single quotes so a value cannot end the quoted literal
        private static string escapeSqlValue(string value)
        {
            return value?.Replace("'", "''");
        }
        /// <summary>
        /// Turns a layout field name into the field definition on its source object by removing the
        /// matching prefix and its underscore. For example, zvod_CT_Name__c becomes Name on
        /// clinical_trial__v. Without a matching prefix it returns null.
        /// </summary>
        private Field getPullThroughField(String zvodFieldName)
        {
            foreach (var kvp in _stakeholderPullInFldObjPrefixs)
            {
                if (zvodFieldName.StartsWith(kvp.Key))
                {
                    string localFieldName = zvodFieldName.Replace(kvp.Key + "_", "");
                    if (_stakeholderPullInFldNames.ContainsKey(localFieldName))
                    {
                        localFieldName = _stakeholderPullInFldNames[localFieldName];
                    }
                    // The matched prefix also gives the object name, so this must agree with
                    // getPullThroughObjectName for the same field.
                    return _metadataProvider.GetFieldDefn(kvp.Value, localFieldName, true);
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the source object for the first prefix the field name starts with, or null when
        /// none matches.
        /// </summary>
        private string getPullThroughObjectName(string zvodField)
        {

            string objName = null;
            foreach (var kvp in _stakeholderPullInFldObjPrefixs)
            {
                if (zvodField.StartsWith(kvp.Key))
                {
                    objName = kvp.Value;
                    break;
                }
            }
            return objName;
        }
        #endregion

        #region parseColumnHeader
        /// <summary>
        /// Rebuilds the headers and _fields together, keeping only the fields that isValidColumn
        /// accepts, so the header at index i always labels field i.
        /// </summary>
        private void initColumnHeaders(DescribeSectionConfig section)
        {
            ColHeaders.Clear();
            _fields.Clear();
            // A section without page fields leaves both lists empty, and initData then adds rows
            // with no cells.
            if (section.PageFields != null && section.PageFields.Count > 0)
            {
                foreach (var pageField in section.PageFields.OfType<DescribeFieldConfig>())
                {
                    if (isValidColumn(pageField.DefnField.Name))
                    {
                        ColHeaders.Add(pageField.Label);
                        _fields.Add(pageField);
                    }
                }
            }
        }

        /// <summary>
        /// A field is a column only if its name starts with a known prefix and its lower-cased name
        /// does not contain _chart_vod. Empty names and names with no known prefix are rejected.
        /// </summary>
        private bool isValidColumn(String fieldName)
        {
            if (!String.IsNullOrEmpty(fieldName))
            {
                foreach (var kvp in _stakeholderPullInFldObjPrefixs)
                {
                    if (fieldName.StartsWith(kvp.Key))
                    {
                        // Chart fields leave the loop instead of returning, so they fall through
                        // to the final false.
                        if (fieldName.ToLower().Contains("_chart_vod"))
                            break;
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion
  
    }
}
