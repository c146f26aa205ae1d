/*
 * Backs a list screen of medical inquiry fulfillment records, with a filter flyout, sortable
 * columns and response actions for the selected record. The constructor wires a filter view model
 * back to this instance, reads the current user id and calls Initialize. Initialize builds the
 * column headers from field metadata, loads every record into _results once, and sets
 * CurrentFilter to the localized "Open" text; that setter rebuilds the bound MedicalInqFFData
 * collection. Selecting a record recomputes the bottom bar and the create/edit response flags, and
 * the commands navigate to the fulfillment, its account or the call2 behind a saved response.
 * Opening the flyout copies CurrentFilter into the filter view model, and OnApply copies the
 * choice back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Universal;
using SeltaVo;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using MelneDor.Common;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.View.Controls;

namespace SeltaVo.ViewModel.MedicalInqFF
{
    /// <summary>
    /// Holds two views of the data: _results, the full list loaded once, and MedicalInqFFData, the
    /// filtered subset the list binds to. Filtering and sorting only ever rewrite the second.
    /// </summary>
    public class VMMedicalInqFFList : TortenexObservableObject
    {
        /// <summary>
        /// Filter view model for the flyout. The CurrentFilter setter and the flyout-open setter
        /// write its SelectedFilter, and OnApply reads it back.
        /// </summary>
        private VMMedicalInqFFFilters _vmMedicalInqFilter;
        public VMMedicalInqFFFilters VMMedicalInqFFFilter
        {
            get { return _vmMedicalInqFilter; }
            set { _vmMedicalInqFilter = value; }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so both services are resolved by the
        /// time the constructor reads the user info.
        /// </summary>
        INavigationService _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();

        IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Id of the signed-in user. It is compared with ownerid__v in the selection rules, the
        /// edit command and the "Open" filter.
        /// </summary>
        private string userId;

        /// <summary>
        /// Order matters here. The filter view model must exist before Initialize, because setting
        /// CurrentFilter writes into it. userId must be set first as well, because the "Open"
        /// filter compares against it.
        /// </summary>
        public VMMedicalInqFFList()
        {
            VMMedicalInqFFFilter = new VMMedicalInqFFFilters();
            VMMedicalInqFFFilter.VmMedicalInqFFList = this;
            userId = _metadataProvider.GetUserInfo().userId;
            Initialize();
        }

        public RelayCommand GoBack { get; set; }

        #region Commands
        RelayCommand _viewMedicalInqFFCommand;
        public RelayCommand ViewMedicalInqFFCommand
        {
            get
            {
                // The command is created on first access and cached in the field.
                return _viewMedicalInqFFCommand ?? (_viewMedicalInqFFCommand = new RelayCommand(() =>
                {

                    if (SelectedItem == null)
                        return;

                    var miff = SelectedItem;

                    // Opens the selected record in Normal state, using a view model built from its
                    // id and object type. OnMIFItemClicked does the same for an item passed in.
                    _navigationService.Navigate("medical_inquiry_fulfillment__v", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(miff.id, "medical_inquiry_fulfillment__v", miff.object_type__v, eObjectState.Normal));
                }));
        }
        }
        MMedicalInquiryFulfillment _selectedItem;
        public MMedicalInquiryFulfillment SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // All work runs only when a different reference is assigned. Reassigning the
                // current item does not recompute the flags.
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    if (_selectedItem != null)
                    {
                        ShowBottomBar = true;
                        // Both response actions are hidden in three cases: the record belongs to
                        // another user, it is completed, or metadata has no call2__v object type
                        // for fulfillments. The bottom bar still shows.
                        if (_selectedItem.ownerid__v != userId || _selectedItem.medical_inquiry_fulfillment_status__v == "completed__v" || _metadataProvider.GetObjectTypeByApiName("medical_inquiry_fulfillment__v", "call2__v") == null)
                        {
                            ShowCreateResponse = false;
                            ShowEditResponse = false;
                            return;
                        }
                        // If there is a response in saved state, then show Edit
                        var miffr = _selectedItem.GetChild("medical_inquiry_fulfillment_response__vr").Cast<MMIFulfillmentResponse>()
                                .Where(x => x.ownerid__v == userId && x.medical_inquiry_fulfillment_respo_status__v == "saved__v" && !string.IsNullOrEmpty(x.interaction__v))
                                .FirstOrDefault();
                        // Even if Response (saved) exists, verify if the User has UPDATE permission
                        if (miffr != null && _metadataProvider.CanUpdate("medical_inquiry_fulfillment_response__v", true))
                        {
                            // Example: the user owns an open record, a saved response with an
                            // interaction exists, update is allowed and the call2 lookup succeeds.
                            // Create is then hidden and Edit shown.
                            ShowCreateResponse = false;
                            // Verify the Attached Call2 exists
                            if (DataServiceUtils.GetObjectFromId("call2__v", miffr.interaction__v) != null)
                            {
                                ShowEditResponse = true;
                            }
                            else
                            {
                                ShowEditResponse = false;
                            }
                        }
                        else
                        {
                            // If no response or the user doesnt have permissions to update MI Fulfillment Response, check for CREATE permissions
                            if (_metadataProvider.CanCreate("medical_inquiry_fulfillment_response__v", true))
                            {
                                ShowCreateResponse = true;
                            }
                            ShowEditResponse = false;
                        }

                    }
                    else
                    {
                        // Clearing the selection hides the bottom bar and both actions.
                        ShowBottomBar = false;
                        ShowCreateResponse = false;
                        ShowEditResponse = false;
                    }
                }
            }
        }


        private bool _showBottomBar;
        public bool ShowBottomBar
        {
            get { return _showBottomBar; }
            set
            {
                if (_showBottomBar != value)
                {
                    _showBottomBar = value;
                    this.RaisePropertyChanged("ShowBottomBar");
                }
            }
        }

        public string FilterLabel
        {
            get { return TabletMessageManager.GetFilterMessage(); }
        }

        public string NewLabel
        {
            get { return CommonMessageManager.GetNewMessage(); }
        }

        /// <summary>
        /// Passes the count of visible items into the tablet message catalog entry, with "{0} rows"
        /// as the fallback text.
        /// </summary>
        public string CountText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(
                    "NUMBER_OF_ROWS",
                    MessageCatalogConstants.MSG_CAT_TABLET,
                    "{0} rows",
                    MedicalInqFFDataCount.ToString());
            }
        }

        /// <summary>
        /// Counts the filtered visible collection, not _results.
        /// </summary>
        public int MedicalInqFFDataCount
        {
            get
            {
                return _medicalInqFFData.Count();
            }
        }

        /// <summary>
        /// The filter value is the localized display text ("Open" or "All"), not a code. Assigning
        /// the current value again does nothing, so it cannot force a refresh.
        /// </summary>
        private string _currentFilter;
        public string CurrentFilter
        {
            get { return _currentFilter; }
            set
            {
                if (_currentFilter != value)
                {
                    _currentFilter = value;
                    // CountText is raised after the rebuild so bindings read the new count. The
                    // filter view model is then kept in step with the applied filter.
                    this.RaisePropertyChanged("CurrentFilter");
                    OnRequestFilterTextChanged(_currentFilter);
                    this.RaisePropertyChanged("CountText");
                    VMMedicalInqFFFilter.SelectedFilter = value;
                }
            }
        }

        private bool _showCreateResponse;
        public bool ShowCreateResponse
        {
            get
            {
                return _showCreateResponse;
            }
            set
            {
                if (_showCreateResponse != value)
                {
                    _showCreateResponse = value;
                    this.RaisePropertyChanged("ShowCreateResponse");
                }
            }
        }

        private bool _showEditResponse;
        public bool ShowEditResponse
        {
            get
            {
                return _showEditResponse;
            }
            set
            {
                if (_showEditResponse != value)
                {
                    _showEditResponse = value;
                    this.RaisePropertyChanged("ShowEditResponse");
                }
            }
        }

        #region Commands
        /// <summary>
        /// The command is created once. It hands the selected fulfillment to
        /// VMMedicalInqFF.CreateNewCall and does nothing when nothing is selected.
        /// </summary>
        RelayCommand _commandCreateResponse;
        public RelayCommand CommandCreateResponse
        {
            get
            {
                return _commandCreateResponse ?? (_commandCreateResponse = new RelayCommand(() =>
                {
                    if (SelectedItem == null)
                        return;

                    VMMedicalInqFF.CreateNewCall(SelectedItem);

                }));
            }
        }

        RelayCommand _commandEditResponse;
        public RelayCommand CommandEditResponse
        {
            get
            {
                if (_commandEditResponse == null)
                {
                    _commandEditResponse = new RelayCommand(() =>
                    {
                        if (SelectedItem == null)
                            return;
                        var item = SelectedItem;
                        var parms = new Dictionary<string, object>();
                        parms.Add("MIFF_MODEL", item);
                        // Looks for the same kind of saved response owned by the user as the
                        // SelectedItem setter does, but here it only requires interaction__v to be
                        // non-null.
                        var miffr = item.GetChild("medical_inquiry_fulfillment_response__vr").Cast<MMIFulfillmentResponse>()
                                .Where(x => x.ownerid__v == userId && x.medical_inquiry_fulfillment_respo_status__v == "saved__v" && x.interaction__v != null)
                                .FirstOrDefault();
                        // Builds the call2 view model for the response's interaction in
                        // LoadedFromDB state. The fulfillment is passed under the "MIFF_MODEL"
                        // key, and PostInitInstance runs before navigation.
                        VMBase vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(miffr.interaction__v, "call2__v", null, eObjectState.LoadedFromDB, parms);
                        vm.PostInitInstance();
                        _navigationService.Navigate("call2__v", vm);
                    });
                }
                return _commandEditResponse;
            }
        }
        #endregion

        #region list item click
        /// <summary>
        /// Row-level command: it takes the clicked object, treats it as a fulfillment and opens its
        /// account__v record in View state.
        /// </summary>
        RelayCommand<SObject> _commandOpenAccount;
        public RelayCommand<SObject> CommandOpenAccount
        {
            get
            {
                if (_commandOpenAccount == null)
                {
                    _commandOpenAccount = new RelayCommand<SObject>((selected) =>
                    {
                        if (null == selected)
                            return;
                        MMedicalInquiryFulfillment mf = selected as MMedicalInquiryFulfillment;

                        VMBase vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(mf.account__v, "account__v", null, eObjectState.View);
                        vm.PostInitInstance();
                        _navigationService.Navigate("account__v", vm);
                    });
                }
                return _commandOpenAccount;
            }
        }

        /// <summary>
        /// Ignores null arguments and clicks on anything that is not a fulfillment. Forwards the
        /// rest to OnMIFItemClicked.
        /// </summary>
        private void MIFItemClicked(ItemClickEventArgs args)
        {
            if (args != null && args.ClickedItem != null && args.ClickedItem is MMedicalInquiryFulfillment)
            {
                var result = args.ClickedItem as MMedicalInquiryFulfillment;
                OnMIFItemClicked(result);
            }
        }

        private RelayCommand<ItemClickEventArgs> _onMIFItemClickedCommand;
        public RelayCommand<ItemClickEventArgs> OnMIFItemClickedCommand
        {
            get
            {
                if (_onMIFItemClickedCommand == null)
                {
                    _onMIFItemClickedCommand = new RelayCommand<ItemClickEventArgs>(MIFItemClicked);
                }
                return _onMIFItemClickedCommand;
            }
        }

        /// <summary>
        /// Navigates the same way as ViewMedicalInqFFCommand, but for the item given. SelectedItem
        /// is left unchanged.
        /// </summary>
        public void OnMIFItemClicked(MMedicalInquiryFulfillment item)
        {
            if (item == null)
                return;

            var miff = item;

            _navigationService.Navigate("medical_inquiry_fulfillment__v", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(miff.id, "medical_inquiry_fulfillment__v", miff.object_type__v, eObjectState.Normal));

        }
        #endregion

        #endregion

        #region Members

        /// <summary>
        /// The bound list. OnRequestFilterTextChanged clears and refills it, and Sort reorders it
        /// in place.
        /// </summary>
        private ObservableCollection<MMedicalInquiryFulfillment> _medicalInqFFData = new ObservableCollection<MMedicalInquiryFulfillment>();

        /// <summary>
        /// The two flyout choices, in order: "Open" first, then "All".
        /// </summary>
        private List<string> _statusList = new List<string>();

        /// <summary>
        /// These localized strings double as the filter keys. OnRequestFilterTextChanged and
        /// OnApply compare the filter text against them, so no separate code travels with the
        /// choice.
        /// </summary>
        String _messageMIFOpen = MessageManager.getMessageCatalogWithDefault(
            "MI_FULFILLMENT_FILTER_OPEN",
            MessageCatalogConstants.MSG_CAT_MEDICALINQUIRY,
            "Open");
        String _messageMIFAll = MessageManager.getMessageCatalogWithDefault(
            "MI_FULFILLMENT_FILTER_ALL",
            MessageCatalogConstants.MSG_CAT_MEDICALINQUIRY,
            "All");
        /// <summary>
        /// Every record from the repository, filled once in Initialize. Filtering always starts
        /// from this list.
        /// </summary>
        IList<MMedicalInquiryFulfillment> _results = new List<MMedicalInquiryFulfillment>();

        #endregion

        // Bind properties to ListView   
        public ObservableCollection<MMedicalInquiryFulfillment> MedicalInqFFData
        {
            get { return _medicalInqFFData; }
        }

        public List<string> StatusList
        {
            get { return _statusList; }
        }

        #region Initialization

        /// <summary>
        /// Runs once, from the constructor. Only _medicalInqFFData is cleared; _statusList and
        /// _results are appended to. Header setup comes first, and setting CurrentFilter last
        /// performs the initial "Open" filtering.
        /// </summary>
        private void Initialize()
        {

            InitializeHeader();
            _medicalInqFFData.Clear();
            _statusList.Add(_messageMIFOpen);
            _statusList.Add(_messageMIFAll);

            var medInqlist = RepoMedicalInqFF.getMedicalInqFFs();
            foreach (var item in medInqlist)
            {
                _results.Add(item);
            }
            CurrentFilter = _messageMIFOpen;
            // IsFilterApplied mirrors whether "Open" is the active filter, matching the rule in
            // OnApply.
            IsFilterApplied = true;
        }

        #endregion

        #region Header

        /// <summary>
        /// The header label and flag setters always raise change notifications, even when the value
        /// is unchanged. InitializeHeader fills the labels and Show flags, and setSortIndicator
        /// drives the sort flags.
        /// </summary>
        private string _labelName;
        public string LabelName
        {
            get { return _labelName; }
            set
            {
                _labelName = value;
                RaisePropertyChanged("LabelName");
            }
        }

        /// <summary>
        /// The name column is tracked by ShowName but is not counted in restColumnsCount and has no
        /// derived width property.
        /// </summary>
        private bool _showName = false;
        public bool ShowName
        {
            get { return _showName; }
            set
            {
                _showName = value;
                RaisePropertyChanged("ShowName");
            }
        }

        private bool _isSortAscendingName = false;
        public bool IsSortAscendingName
        {
            get { return _isSortAscendingName; }
            set
            {
                _isSortAscendingName = value;
                RaisePropertyChanged("IsSortAscendingName");
            }
        }

        private bool _isSortDescendingName = false;
        public bool IsSortDescendingName
        {
            get { return _isSortDescendingName; }
            set
            {
                _isSortDescendingName = value;
                RaisePropertyChanged("IsSortDescendingName");
            }
        }


        private string _labelAccount;
        public string LabelAccount
        {
            get { return _labelAccount; }
            set
            {
                _labelAccount = value;
                RaisePropertyChanged("LabelAccount");
            }
        }

        /// <summary>
        /// The Show setters do not raise the derived width properties. Those only refresh when
        /// RestColumnWidth changes.
        /// </summary>
        private bool _showAccount = false;
        public bool ShowAccount
        {
            get { return _showAccount; }
            set
            {
                _showAccount = value;
                RaisePropertyChanged("ShowAccount");
            }
        }

        private bool _isSortAscendingAccount = false;
        public bool IsSortAscendingAccount
        {
            get { return _isSortAscendingAccount; }
            set
            {
                _isSortAscendingAccount = value;
                RaisePropertyChanged("IsSortAscendingAccount");
            }
        }

        private bool _isSortDescendingAccount = false;
        public bool IsSortDescendingAccount
        {
            get { return _isSortDescendingAccount; }
            set
            {
                _isSortDescendingAccount = value;
                RaisePropertyChanged("IsSortDescendingAccount");
            }
        }

        private string _labelProduct;
        public string LabelProduct
        {
            get { return _labelProduct; }
            set
            {
                _labelProduct = value;
                RaisePropertyChanged("LabelProduct");
            }
        }

        private bool _showProduct = false;
        public bool ShowProduct
        {
            get { return _showProduct; }
            set
            {
                _showProduct = value;
                RaisePropertyChanged("ShowProduct");
            }
        }

        private bool _isSortAscendingProduct = false;
        public bool IsSortAscendingProduct
        {
            get { return _isSortAscendingProduct; }
            set
            {
                _isSortAscendingProduct = value;
                RaisePropertyChanged("IsSortAscendingProduct");
            }
        }

        private bool _isSortDescendingProduct = false;
        public bool IsSortDescendingProduct
        {
            get { return _isSortDescendingProduct; }
            set
            {
                _isSortDescendingProduct = value;
                RaisePropertyChanged("IsSortDescendingProduct");
            }
        }

        private string _labelDeliveryMethod;
        public string LabelDeliveryMethod
        {
            get { return _labelDeliveryMethod; }
            set
            {
                _labelDeliveryMethod = value;
                RaisePropertyChanged("LabelDeliveryMethod");
            }
        }

        private bool _showDeliveryMethod = false;
        public bool ShowDeliveryMethod
        {
            get { return _showDeliveryMethod; }
            set
            {
                _showDeliveryMethod = value;
                RaisePropertyChanged("ShowDeliveryMethod");
            }
        }

        private bool _isSortAscendingDeliveryMethod = false;
        public bool IsSortAscendingDeliveryMethod
        {
            get { return _isSortAscendingDeliveryMethod; }
            set
            {
                _isSortAscendingDeliveryMethod = value;
                RaisePropertyChanged("IsSortAscendingDeliveryMethod");
            }
        }

        private bool _isSortDescendingDeliveryMethod = false;
        public bool IsSortDescendingDeliveryMethod
        {
            get { return _isSortDescendingDeliveryMethod; }
            set
            {
                _isSortDescendingDeliveryMethod = value;
                RaisePropertyChanged("IsSortDescendingDeliveryMethod");
            }
        }

        private string _labelStatus;
        public string LabelStatus
        {
            get { return _labelStatus; }
            set
            {
                _labelStatus = value;
                RaisePropertyChanged("LabelStatus");
            }
        }

        private bool _showStatus = false;
        public bool ShowStatus
        {
            get { return _showStatus; }
            set
            {
                _showStatus = value;
                RaisePropertyChanged("ShowStatus");
            }
        }

        private bool _isSortAscendingStatus = false;
        public bool IsSortAscendingStatus
        {
            get { return _isSortAscendingStatus; }
            set
            {
                _isSortAscendingStatus = value;
                RaisePropertyChanged("IsSortAscendingStatus");
            }
        }

        private bool _isSortDescendingStatus = false;
        public bool IsSortDescendingStatus
        {
            get { return _isSortDescendingStatus; }
            set
            {
                _isSortDescendingStatus = value;
                RaisePropertyChanged("IsSortDescendingStatus");
            }
        }

        private string _labelInitiatedBy;
        public string LabelInitiatedBy
        {
            get { return _labelInitiatedBy; }
            set
            {
                _labelInitiatedBy = value;
                RaisePropertyChanged("LabelInitiatedBy");
            }
        }


        private bool _showInitiatedBy = false;
        public bool ShowInitiatedBy
        {
            get { return _showInitiatedBy; }
            set
            {
                _showInitiatedBy = value;
                RaisePropertyChanged("ShowInitiatedBy");
            }
        }

        private bool _isSortAscendingInitiatedBy = false;
        public bool IsSortAscendingInitiatedBy
        {
            get { return _isSortAscendingInitiatedBy; }
            set
            {
                _isSortAscendingInitiatedBy = value;
                RaisePropertyChanged("IsSortAscendingInitiatedBy");
            }
        }

        private bool _isSortDescendingInitiatedBy = false;
        public bool IsSortDescendingInitiatedBy
        {
            get { return _isSortDescendingInitiatedBy; }
            set
            {
                _isSortDescendingInitiatedBy = value;
                RaisePropertyChanged("IsSortDescendingInitiatedBy");
            }
        }

        private string _labelInitiatedDate;
        public string LabelInitiatedDate
        {
            get { return _labelInitiatedDate; }
            set
            {
                _labelInitiatedDate = value;
                RaisePropertyChanged("LabelInitiatedDate");
            }
        }


        private bool _showInitiatedDate = false;
        public bool ShowInitiatedDate
        {
            get { return _showInitiatedDate; }
            set
            {
                _showInitiatedDate = value;
                RaisePropertyChanged("ShowInitiatedDate");
            }
        }

        private bool _isSortAscendingInitiatedDate = false;
        public bool IsSortAscendingInitiatedDate
        {
            get { return _isSortAscendingInitiatedDate; }
            set
            {
                _isSortAscendingInitiatedDate = value;
                RaisePropertyChanged("IsSortAscendingInitiatedDate");
            }
        }

        private bool _isSortDescendingInitiatedDate = false;
        public bool IsSortDescendingInitiatedDate
        {
            get { return _isSortDescendingInitiatedDate; }
            set
            {
                _isSortDescendingInitiatedDate = value;
                RaisePropertyChanged("IsSortDescendingInitiatedDate");
            }
        }

        /// <summary>
        /// Default pixel widths: 360 for the first column, 220 for each of the other columns.
        /// </summary>
        private double firstColumnWidth = 360;
        public double FirstColumnWidth
        {
            get { return firstColumnWidth; }
            set
            {
                if (firstColumnWidth != value)
                {
                    firstColumnWidth = value;
                    RaisePropertyChanged("FirstColumnWidth");
                }
            }
        }

        /// <summary>
        /// The six width properties derive from this value, so every one of them is raised when it
        /// changes.
        /// </summary>
        private double restColumnWidth = 220;
        public double RestColumnWidth
        {
            get { return restColumnWidth; }
            set
            {
                if (restColumnWidth != value)
                {
                    restColumnWidth = value;

                    RaisePropertyChanged("RestColumnWidth");
                    RaisePropertyChanged("AccountWidth");
                    RaisePropertyChanged("ProductWidth");
                    RaisePropertyChanged("DeliveryMethodWidth");
                    RaisePropertyChanged("StatusWidth");
                    RaisePropertyChanged("InitWidth");
                    RaisePropertyChanged("InitDateWidth");
                }
            }
        }

        /// <summary>
        /// Example: with ShowAccount true and RestColumnWidth 220, this returns 220 pixels. When
        /// hidden it returns 0, which collapses the column.
        /// </summary>
        public GridLength AccountWidth
        {
            get
            {
                return new GridLength(ShowAccount ? RestColumnWidth : 0, GridUnitType.Pixel);
            }
        }

        public GridLength ProductWidth
        {
            get
            {
                return new GridLength(ShowProduct ? RestColumnWidth : 0, GridUnitType.Pixel);
            }
        }

        public GridLength DeliveryMethodWidth
        {
            get
            {
                return new GridLength(ShowDeliveryMethod ? RestColumnWidth : 0, GridUnitType.Pixel);
            }
        }

        public GridLength StatusWidth
        {
            get
            {
                return new GridLength(ShowStatus ? RestColumnWidth : 0, GridUnitType.Pixel);
            }
        }

        public GridLength InitWidth
        {
            get
            {
                return new GridLength(ShowInitiatedBy ? RestColumnWidth : 0, GridUnitType.Pixel);
            }
        }

        public GridLength InitDateWidth
        {
            get
            {
                return new GridLength(ShowInitiatedDate ? RestColumnWidth : 0, GridUnitType.Pixel);
            }
        }

        /// <summary>
        /// True only when the name field is available and none of the other six columns are.
        /// </summary>
        private bool _oneColumn;
        public bool OneColumn
        {
            get { return _oneColumn; }
        }

        /// <summary>
        /// Number of visible non-name columns, from 0 to 6. InitializeHeader increments it and
        /// nothing resets it.
        /// </summary>
        private int restColumnsCount;
        public int RestColumnsCount
        {
            get { return restColumnsCount; }
        }

        /// <summary>
        /// A null field definition from the metadata provider hides that column. Otherwise the
        /// column shows with the metadata label. Example: name, account and status defined gives
        /// restColumnsCount 2 and OneColumn false.
        /// </summary>
        private void InitializeHeader()
        {
            var nameDefn = _metadataProvider.GetFieldDefn("medical_inquiry_fulfillment__v", "name__v", true);
            if (nameDefn == null)
            {
                ShowName = false;
            }
            else
            {
                ShowName = true;
                LabelName = nameDefn.Label;
            }

            var accountDefn = _metadataProvider.GetFieldDefn("medical_inquiry_fulfillment__v", "account__v", true);
            if (accountDefn == null)
            {
                ShowAccount = false;
            }
            else
            {
                ShowAccount = true;
                LabelAccount = accountDefn.Label;
                restColumnsCount++;
            }

            var productDefn = _metadataProvider.GetFieldDefn("medical_inquiry_fulfillment__v", "product__v", true);
            if (productDefn == null)
            {
                ShowProduct = false;
            }
            else
            {
                ShowProduct = true;
                LabelProduct = productDefn.Label;
                restColumnsCount++;
            }

            var dmDefn = _metadataProvider.GetFieldDefn("medical_inquiry_fulfillment__v", "delivery_method__v", true);
            if (dmDefn == null)
            {
                ShowDeliveryMethod = false;
            }
            else
            {
                ShowDeliveryMethod = true;
                LabelDeliveryMethod = dmDefn.Label;
                restColumnsCount++;
            }

            var statusDefn = _metadataProvider.GetFieldDefn("medical_inquiry_fulfillment__v", "medical_inquiry_fulfillment_status__v", true);
            if (statusDefn == null)
            {
                ShowStatus = false;
            }
            else
            {
                ShowStatus = true;
                LabelStatus = statusDefn.Label;
                restColumnsCount++;
            }

            var initDefn = _metadataProvider.GetFieldDefn("medical_inquiry_fulfillment__v", "initiated_by__v", true);
            if (initDefn == null)
            {
                ShowInitiatedBy = false;
            }
            else
            {
                ShowInitiatedBy = true;
                LabelInitiatedBy = initDefn.Label;
                restColumnsCount++;
            }

            var initDateDefn = _metadataProvider.GetFieldDefn("medical_inquiry_fulfillment__v", "initiated_datetime__v", true);
            if (initDateDefn == null)
            {
                ShowInitiatedDate = false;
            }
            else
            {
                ShowInitiatedDate = true;
                LabelInitiatedDate = initDateDefn.Label;
                restColumnsCount++;
            }

            if (ShowName && restColumnsCount == 0)
            {
                _oneColumn = true;
            }
        }

        #endregion

        #region Filter

        /// <summary>
        /// "All" copies every record. Any other text, including "Open", keeps records that are not
        /// completed and are owned by the current user. Example: 5 records, 2 completed and 1
        /// other-owned among the rest gives 2 rows.
        /// </summary>
        private void OnRequestFilterTextChanged(string filterText)
        {
            _medicalInqFFData.Clear();
            if (filterText == _messageMIFAll)
            {
                foreach (var item in _results)
                {
                    MedicalInqFFData.Add(item);
                }
            }
            else
            {
                var filteredResults = _results.Where(x => x.medical_inquiry_fulfillment_status__v != "completed__v" && x.ownerid__v == userId).ToList();
                foreach (var item in filteredResults)
                {
                    MedicalInqFFData.Add(item);
                }

            }

            // Only the count is raised here. CountText is raised by the CurrentFilter setter after
            // this returns.
            this.RaisePropertyChanged("MedicalInqFFDataCount");
        }

        #endregion

        #region Sort

        /// <summary>
        /// The indicators update even when the list is empty. Sorting works on a copy, compared by
        /// the fulfillment model type and field name, and ReplaceForSorting pushes the new order
        /// into the bound collection.
        /// </summary>
        internal void Sort(string sortFieldName, bool ascending)
        {
            setSortIndicator(sortFieldName, ascending);
            if (MedicalInqFFData.Count == 0)
                return;

            var tempList = new List<SeltaVo.Model.MMedicalInquiryFulfillment>();
            foreach (var item in MedicalInqFFData)
            {
                tempList.Add(item);
            }
            tempList.Sort(new RelatedListComparer(SObjectBuilder.GetModelType("medical_inquiry_fulfillment__v"), sortFieldName, ascending, null));
            MedicalInqFFData.ReplaceForSorting(tempList);
        }

        /// <summary>
        /// Field keys mix property names ("Name", "AccountName", "InitiatedByName") with API names.
        /// An unknown key leaves every indicator cleared, because ClearIndicator runs first.
        /// </summary>
        private void setSortIndicator(string sortFieldName, bool ascending)
        {
            ClearIndicator();
            switch (sortFieldName)
            {
                case "Name":
                    IsSortAscendingName = ascending;
                    IsSortDescendingName = !ascending;
                    return;

                case "AccountName":
                    IsSortAscendingAccount = ascending;
                    IsSortDescendingAccount = !ascending;
                    return;

                case "medical_inquiry_fulfillment_status__v":
                    IsSortAscendingStatus = ascending;
                    IsSortDescendingStatus = !ascending;
                    return;

                case "delivery_method__v":
                    IsSortAscendingDeliveryMethod = ascending;
                    IsSortDescendingDeliveryMethod = !ascending;
                    return;

                case "product__v":
                    IsSortAscendingProduct = ascending;
                    IsSortDescendingProduct = !ascending;
                    return;

                case "InitiatedByName":
                    IsSortAscendingInitiatedBy = ascending;
                    IsSortDescendingInitiatedBy = !ascending;
                    return;

                case "initiated_datetime__v":
                    IsSortAscendingInitiatedDate = ascending;
                    IsSortDescendingInitiatedDate = !ascending;
                    return;
            }
        }

        /// <summary>
        /// Resets all fourteen flags so at most one column shows a sort arrow afterwards.
        /// </summary>
        private void ClearIndicator()
        {
            IsSortAscendingAccount = false;
            IsSortAscendingDeliveryMethod = false;
            IsSortAscendingInitiatedBy = false;
            IsSortAscendingInitiatedDate = false;
            IsSortAscendingProduct = false;
            IsSortAscendingStatus = false;
            IsSortAscendingName = false;

            IsSortDescendingAccount = false;
            IsSortDescendingDeliveryMethod = false;
            IsSortDescendingInitiatedBy = false;
            IsSortDescendingInitiatedDate = false;
            IsSortDescendingProduct = false;
            IsSortDescendingStatus = false;
            IsSortDescendingName = false;
        }

        #endregion
        #region filters

        private bool _isFilterApplied = false;
        public bool IsFilterApplied
        {
            get
            {
                return _isFilterApplied;
            }
            set
            {
                _isFilterApplied = value;
                RaisePropertyChanged("IsFilterApplied");
            }
        }

        /// <summary>
        /// Each read returns a new command instance; nothing is cached.
        /// </summary>
        public RelayCommand Commandcancel__v
        {
            get
            {
                return new RelayCommand(OnCancel);
            }
        }

        public RelayCommand CommandApply
        {
            get
            {
                return new RelayCommand(OnApply);
            }
        }


        /// <summary>
        /// Closing without applying leaves CurrentFilter as it was. The flyout's pending choice is
        /// overwritten on the next open.
        /// </summary>
        protected void OnCancel()
        {
            IsMedicalInqFFFlyoutOpen = false;
        }

        /// <summary>
        /// The flyout closes first, then IsFilterApplied is computed from the chosen text. Setting
        /// CurrentFilter last triggers the list rebuild, but only if the choice differs from the
        /// current one.
        /// </summary>
        protected void OnApply()
        {
            IsMedicalInqFFFlyoutOpen = false;
            IsFilterApplied = _vmMedicalInqFilter.SelectedFilter == _messageMIFOpen;
            CurrentFilter = _vmMedicalInqFilter.SelectedFilter;
        }

        #endregion
        #region Flyout
        private bool _isMedicalInqFFFlyoutOpen;

        public bool IsMedicalInqFFFlyoutOpen
        {
            get
            {
                return _isMedicalInqFFFlyoutOpen;
            }

            set
            {
                // Opening seeds the flyout with the filter in effect, so an earlier cancelled
                // choice does not reappear. Closing leaves the filter view model untouched.
                if (value == true)
                {
                    VMMedicalInqFFFilter.SelectedFilter = CurrentFilter;
                }
                _isMedicalInqFFFlyoutOpen = value;
                RaisePropertyChanged("IsMedicalInqFFFlyoutOpen");
            }
        }

        #endregion
        #region Page Title
        public string PageTitle
        {
            get
            {
                // Uses the object's plural label from metadata when a describe result exists.
                // Otherwise it falls back to fixed English text.
                var tableResult = _metadataProvider.GetDescribeObjectResult("medical_inquiry_fulfillment__v");
                if (tableResult != null)
                {
                    return tableResult.LabelPlural;
                }
                else
                {
                    return "Medical Inquiry Fulfillment";
                }
            }
        }
        #endregion

    }
}
