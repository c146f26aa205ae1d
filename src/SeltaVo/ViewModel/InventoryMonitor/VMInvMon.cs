/*
 * Backs the entry and view screens for one inventory monitoring record: InvMon holds the record,
 * Account wraps its parent account, and _lines holds one line view model per inventory line.
 * postInitForEdit builds the state in a fixed order: default fields and types, product search,
 * contracts, assortments, the eligible-product dictionary, then existing lines and HTML reports. A
 * change of contract, assortment, date or record type recomputes the eligible products, marks the
 * stored child lines deleted, empties _lines, and lets AutoAddInventoryLines refill it according
 * to the touch entry mode. While InvMonLines_CollectionChanged is attached, it mirrors inserts and
 * removals into DisplayLines, the assortment sections and the line-count label. DoSave rebuilds
 * the child list from the live lines and renumbers ranks before the base save, then clears a
 * linked order's back-reference directly in the local database when a record type change dropped
 * that link.
 */
using AutoMapper;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.WinUI.Collections;
using DynamicData.Kernel;
using HtmlAgilityPack;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using ReactiveUI;
using SQLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.FLS;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Database;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Navigation;
using SeltaVo.Repository;
using SeltaVo.Repository.OrderManagement;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.Sync.OfflineValidation;
using SeltaVo.UIExtensions;
using SeltaVo.Utils;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.InventoryMonitor;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.InventoryMonitor.Assortment;
using SeltaVo.ViewModel.InventoryMonitoring;
using SeltaVo.ViewModel.MyInsights;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.ViewModel.InventoryMonitor
{
    /// <summary>
    /// View model for one inventory monitoring record; Model is expected to be an
    /// MInventoryMonitoring, and most members read it through InvMon once PostInitInstance has set
    /// it.
    /// </summary>
    public class VMInvMon : VMBase
    {
        /// <summary>
        /// True while InvMon_PropertyChanged is subscribed to InvMon.PropertyChanged.
        /// postInitForEdit subscribes only when it is false, and Cleanup unsubscribes only when it
        /// is true, so repeated initialisation does not stack handlers.
        /// </summary>
        private bool _InvMonPropertyEventHandled;

        /// <summary>
        /// Computed for new records in postInitForEdit; while it is true, AutoAddInventoryLines
        /// returns at once, so lines are never added automatically and the user can only remove
        /// them.
        /// </summary>
        internal bool DeleteLinesOnly;

        private RelayCommand _AccountChangedCommand;
        /// <summary>
        /// Backing list for InvMonLines. Every insert and removal raises CollectionChanged, which
        /// InvMonLines_CollectionChanged uses to keep DisplayLines and the assortment sections in
        /// step.
        /// </summary>
        private ObservableCollection<VMInvMonLine> _lines = new ObservableCollection<VMInvMonLine>();

        /// <summary>
        /// Registers type-qualified field names in CloneIgnoreFields; entries for Account and
        /// ProductSearch use the backing-field form of those auto-properties.
        /// </summary>
        public VMInvMon()
        {
            CloneIgnoreFields.Add("VMInvMon._memoryService");
            CloneIgnoreFields.Add("VMInvMon.<Account>k__BackingField");
            CloneIgnoreFields.Add("VMInvMon.<OrderReports>k__BackingField");
            CloneIgnoreFields.Add("VMInvMon._objectTypes");
            CloneIgnoreFields.Add("VMInvMon._contracts");
            CloneIgnoreFields.Add("VMInvMon._imAssortments");
            CloneIgnoreFields.Add("VMInvMon._products");
            CloneIgnoreFields.Add("VMInvMon.<ProductSearch>k__BackingField");
            CloneIgnoreFields.Add("VMInvMon._vmInvMonXPage");
        }

        /// <summary>
        /// Flag set read from settings in postInitForEdit. AutoAddInventoryLines tests its
        /// Restricted and NonRestricted bits to choose how lines are generated.
        /// </summary>
        TouchEntryMode _touchEntryMode;

        private string _linesLabel;
        private string _msgLinesLabel;
        private string _reportLabel;
        internal bool InSearchView = true;

        /// <summary>
        /// Flat list the screen shows. With no assortment it holds the lines; with an assortment it
        /// mirrors VMAssortment.Items, and its element type is the shared base so it can hold
        /// entries other than lines.
        /// </summary>
        public ObservableCollection<TortenexObservableObject> DisplayLines { get; } = [];

        public MInventoryMonitoring InvMon {  get; set; }
        public InventoryAccount Account {  get; set; }
        public ObservableCollection<VMInvMonLine> InvMonLines
        {
            get { return _lines; }
        }

        private ObservableCollection<MObjectType> _objectTypes = [];
        public ObservableCollection<MObjectType> ObjectTypes
        {
            get { return _objectTypes; }
        }

        /// <summary>
        /// Starts as MObjectType.None so Equals in the setter never runs on null.
        /// </summary>
        private MObjectType _invMonType = MObjectType.None;
        public MObjectType InvMonType
        {
            get { return _invMonType; }
            // Null assignments are ignored, so the FirstOrDefault miss in initDefaultFields leaves
            // the previous type in place. A real change writes the id through to InvMon, so InvMon
            // must be set before this setter runs.
            set
            {
                if (value == null) return;
                if (!_invMonType.Equals(value))
                {
                    _invMonType = value;
                    InvMon.object_type__v = _invMonType.id;
                    RaisePropertyChanged("InvMonType");
                }
            }
        }

        public List<MProduct> BrandProducts { get; } = [];

        public RelatedlistSortCmdParam RelatedlistSortCmdParam { get; set; }

        public List<GroupProduct> GroupProducts { get; } = [];

        public RelayCommand AccountChangedCommand
        {
            get
            {
                // Created on first read and reused afterwards.
                return _AccountChangedCommand ??= new RelayCommand(OnAccountChanged);
            }
        }

        private bool _showSelectAll;
        private bool _showDeselect;
        private bool _showAddSelected;
        /// <summary>
        /// Starts as MContract.ContractNone; the public setter rejects null, so code that reads
        /// _contract.id can rely on an object being present.
        /// </summary>
        private MContract _contract = MContract.ContractNone;
        private ObservableCollection<MContract> _contracts = [];
        /// <summary>
        /// Eligible products keyed by product id, rebuilt by InitProducts from the repository list
        /// filtered by contract, contract-line timeframe and assortment.
        /// </summary>
        private Dictionary<string, InvMonProduct> _products = [];

        /// <summary>
        /// Assigning a contract only updates the field and raises the change; callers that want
        /// lines regenerated pair the assignment with OnContractChanged, as VerifyContractInfo and
        /// InitContracts do.
        /// </summary>
        public MContract Contract
        {
            get { return _contract; }
            set
            {
                if (value == null) return;
                _contract = value;
                RaisePropertyChanged("Contract");
            }
        }

        public ObservableCollection<MContract> Contracts
        {
            get { return _contracts; }
        }

        public Dictionary<string, InvMonProduct> Products
        {
            get { return _products; }
        }

        public InvMonProductSearch ProductSearch {  get; set; }


        /// <summary>
        /// Evaluated on each read; InvMonLines_CollectionChanged raises its change after every list
        /// change so the button state follows the count.
        /// </summary>
        public bool DeleteAllLinesEnabled => InvMonLines.Count > 0;

        public string DeleteAllLabel
            => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_IM_DELETE_IM_LINES, MessageCatalogConstants.MSG_CAT_INVENTORY_MANAGEMENT, "Delete All Lines");
        public string LinesLabel
        {
            get { return _linesLabel; }
            set
            {
                if (_linesLabel != value)
                {
                    _linesLabel = value;
                    RaisePropertyChanged("LinesLabel");
                }
            }
        }

        /// <summary>
        /// Returns a copy of the list, so loops over it keep working if a line is added or removed
        /// while they run.
        /// </summary>
        public IEnumerable<VMInvMonLine> SafeInvMonLines
            => InvMonLines.ToList();

        public string ReportLabel
        {
            get 
            {
                // The first read loads the catalog text and assigns it through the setter, so a
                // change notification is raised from inside the getter.
                if(String.IsNullOrEmpty(_reportLabel))
                {
                    ReportLabel = MessageManager.getMessageCatalogWithDefault(
                                "INVENTORY_MONITORINGS_REPORT", MessageCatalogConstants.MSG_CAT_INVENTORY_MANAGEMENT, "Report");
                }
                return _reportLabel; 
            }
            set
            {
                if (_reportLabel != value)
                {
                    _reportLabel = value;
                    RaisePropertyChanged("ReportLabel");
                }
            }
        }

        public ObservableCollection<OrderReport> HtmlReports { get; } = [];

        public bool ShowSelectAll
        {
            get { return _showSelectAll; }
            set
            {
                if (_showSelectAll != value)
                {
                    _showSelectAll = value;
                    RaisePropertyChanged("ShowSelectAll");
                }
            }
        }

        public bool ShowDeselect
        {
            get { return _showDeselect; }
            set
            {
                if (_showDeselect != value)
                {
                    _showDeselect = value;
                    RaisePropertyChanged("ShowDeselect");
                }
            }
        }

        public bool ShowAddSelected
        {
            get { return _showAddSelected; }
            set
            {
                if (_showAddSelected != value)
                {
                    _showAddSelected = value;
                    RaisePropertyChanged("ShowAddSelected");
                }
            }
        }

        private VMInvMonLine _selectedLine;
        public VMInvMonLine SelectedLine
        {
            get { return _selectedLine; }
            set
            {
                if (_selectedLine != value)
                {
                    _selectedLine = value;
                    RaisePropertyChanged("SelectedLine");
                }
            }
        }

        private VMInvMonXPage? _vmInvMonXPage;
        public VMInvMonXPage VMInvMonXPage
        {
            // Created on first use with this view model as its owner; SelectedReport relies on it
            // existing.
            get { return _vmInvMonXPage ??= new VMInvMonXPage(this); }
        }

        internal OrderReport _selectedReport;
        public OrderReport SelectedReport
        {
            get { return _selectedReport; }
            set
            {
                if (_selectedReport != value)
                {
                    _selectedReport = value;
                    // A non-null report initialises the report page, is stored as the record's
                    // html_report__vr reference, and its id is saved as the default option that
                    // InitHTMLReports reads to preselect it next time. Clearing to null only
                    // resets the field.
                    if (value != null)
                    {
                        VMInvMonXPage.Init(value);
                        if (InvMon != null)
                        {
                            InvMon.References["html_report__vr"] = value.HTMLReport;
                        }
                        TortenexOptions.updateVodOption(TortenexOptions.DEFAULTIMHTMLREPORT, value.HTMLReport.id);
                    }
                    RaisePropertyChanged("SelectedReport");
                }
            }
        }

        private VMInvMonLine _RLselectedLine;
        public VMInvMonLine RLSelectedLine
        {
            get { return _RLselectedLine; }
            set
            {
                if (_RLselectedLine != value)
                {
                    // Only clearing the selection restores the old line's opacity and selection
                    // flag; switching straight to another line leaves the old line's flags as they
                    // were.
                    if (_RLselectedLine != null && value == null)
                    {
                        _RLselectedLine.BackGroundOpacity = 1;
                        _RLselectedLine.IsRLSelected = false;
                    }
                    _RLselectedLine = value;
                    RaisePropertyChanged("RLSelectedLine");

                    //Turn off delete button for all related lines
                    foreach (var line in SafeInvMonLines)
                    {
                        // Runs on every real change of the selection, hiding the delete button on
                        // all lines including the newly selected one.
                        line.ShowDelete = false;
                    }
                }
            }
        }

        private bool _ReloadEntryButtons;
        public bool ReloadEntryButtons
        {
            get { return _ReloadEntryButtons; }
            set
            {
                if (_ReloadEntryButtons != value)
                {
                    _ReloadEntryButtons = value;
                    RaisePropertyChanged("ReloadEntryButtons");
                }
            }
        }

        private bool _showReportTab;
        /// <summary>
        /// Static, so every instance shares the loaded reports until InitHTMLReports clears the
        /// cache because the record-type filter applies.
        /// </summary>
        private static readonly List<OrderReport> _staticReports = [];
        public bool ShowReportTab
        {
            get { return _showReportTab; }
            set
            {
                _showReportTab = value;
                RaisePropertyChanged("ShowReportTab");
            }
        }

        private RelayCommand _commandMemorySave;
        public RelayCommand CommandMemorySave
        {
            get
            {
                return _commandMemorySave ??= new RelayCommand(MemorySave);
            }
        }

        /// <summary>
        /// Set by OnDateTimeChanged only while it refreshes contracts and assortments.
        /// </summary>
        internal bool DateChangeInProgress = false;
        internal bool RecordTypeChangeInProgress = false;

        /// <summary>
        /// Handle changing Contract in IM Entry
        /// </summary>
        internal void OnContractChanged()
        {
            // Writes the new contract onto the record, then copies each field pair from
            // GetZvodContractFields, where the key is the record field and the value the contract
            // field. InitProducts must run before AutoAddInventoryLines, because the latter
            // creates one line per entry in Products.
            InvMon.contract__v = Contract.id;
            InvMon.References["contract__vr"] = Contract;
            foreach (var item in MInventoryMonitoring.GetZvodContractFields())
            {
                InvMon.SetValue(item.Key, Contract.GetValue(item.Value));
            }
            InitProducts();
            // Stored lines are flagged deleted rather than removed, because DoSave keeps only
            // deleted children before re-adding the live lines, so these records are then deleted
            // by the save.
            foreach (SObject obj in Model.GetChild("inventory_monitoring_lines__vr"))
            {
                obj.IsDeleted = true;
                obj.Parent_Id = Model.id;
            }
            // Lines are removed one at a time instead of with Clear, because Clear raises a Reset
            // notification with no OldItems, which InvMonLines_CollectionChanged would not mirror
            // into DisplayLines or the assortment sections.
            while (_lines.Count > 0)
                _lines.RemoveAt(0);
            ProductSearch.InitProductSearch();
            AutoAddInventoryLines();
        }

        #region Assortment

        private ObservableCollection<IMAssortment> _imAssortments = [];
        public ObservableCollection<IMAssortment> Assortments
        {
            get { return _imAssortments; }
        }
        private IMAssortment _selectedAssortment = IMAssortment.AssortmentNone;
        /// <summary>
        /// Because writes are ignored, the picker always shows what SelectedAssortment holds;
        /// SelectedAssortment raises this property after each non-null assignment to resync it.
        /// </summary>
        public IMAssortment UISelectedAssortment
        {
            get { return _selectedAssortment; }
            set
            {
                //Intentionally empty, to make the picker UI populate with available options but need to limit the activities to one property
                //Business logic lives in SelectedAssortment (see below) which should have the same value on initial load
            }
        }


        public IMAssortment SelectedAssortment
        {
            get { return _selectedAssortment; }
            set
            {
                // Null is rejected before comparing, so _selectedAssortment is never null once set
                // here.
                if (value == null)
                    return;

                if (_selectedAssortment != value)
                {
                    // Compares assortment ids, not wrapper instances. After a date change rebuilds
                    // the list, a new wrapper for the same assortment updates the record and
                    // display but keeps the existing lines; a different id regenerates them.
                    bool noChange = _selectedAssortment.Assortment.id == value.Assortment.id;
                    _selectedAssortment = value;
                    InvMon.assortment__v = _selectedAssortment.Assortment.id;
                    RaisePropertyChanged("SelectedAssortment");
                    // The display is rebuilt before the lines are regenerated; the regenerated
                    // lines then reach the sections through the collection handler.
                    RebuildDisplayItems();

                    //No need to reinit auto-lines if the user made no selection change
                    if (!noChange)
                    {
                        InitProducts();
                        foreach (SObject obj in Model.GetChild("inventory_monitoring_lines__vr"))
                        {
                            obj.IsDeleted = true;
                            obj.Parent_Id = Model.id;
                        }
                        while (_lines.Count > 0)
                            _lines.RemoveAt(0);
                        ProductSearch.InitProductSearch();
                        AutoAddInventoryLines();
                    }
                }
                // Raised even when the value did not change, so the picker snaps back to the
                // current assortment.
                RaisePropertyChanged("UISelectedAssortment");
            }
        }

        public VMAssortment VMAssortment { get; private set; }

        /// <summary>
        /// Returns ids of inventory_monitoring__v object types named in the setting, or null when
        /// the setting is empty. Names are split on ";;", and names with no matching type are
        /// dropped, so "a;;b" with only "a" known yields a one-item list.
        /// </summary>
        private List<string> getValidIMTypes()
        {
            var tortenexSetting = TortenexSettings.GetSetting("last_inventory_monitoring_type__v");
            if (String.IsNullOrEmpty(tortenexSetting)) return null;

            var splitIMTypes = tortenexSetting.Split(";;");
            List<string> appRec = [];
            foreach (var s in splitIMTypes)
            {
                var appRecId = MetadataProvider.GetObjectTypeIdByApi(s, "inventory_monitoring__v");
                if (!String.IsNullOrEmpty(appRecId)) { appRec.Add(appRecId); }
            }
            return appRec;
        }

        #endregion

        /// <summary>
        /// Handles every change to _lines while attached; postInitForEdit attaches it and
        /// OnRecordTypeChanged detaches it before rebuilding.
        /// </summary>
        private void InvMonLines_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Label is refreshed first so it reflects the count after this change.
            LinesLabel = _msgLinesLabel.Replace("{0}", _lines.Count.ToString());
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    // The cast assumes only VMInvMonLine objects are ever added to _lines.
                    var td = item as VMInvMonLine;
                    // Each added line looks up its contract line again and is flagged when that
                    // contract line is not valid for the current contract and monitoring date.
                    td.InitContractLine();
                    if (td.ContractLine != null)
                        td.HasInvalidContractTimeframe = !RepoContract.HasValidContractLineTimeframe(td.ContractLine, _contract, InvMon.inventory_monitoring_date__v);

                    // With an assortment, the line is placed in its section first and then
                    // inserted into DisplayLines at its index in VMAssortment.Items, so both lists
                    // keep the same order.
                    if (SelectedAssortment != null && SelectedAssortment != IMAssortment.AssortmentNone)
                    {
                        VMAssortment.AddLineToSection(td);
                        int idx = VMAssortment.Items.IndexOf(td);
                        DisplayLines.Insert(idx, td);
                    }
                    else
                    {
                        // Without an assortment, the display index equals the line's index in
                        // InvMonLines; a line inserted at position 2 there goes to position 2
                        // here, which holds while DisplayLines matches InvMonLines.
                        int displayidx = InvMonLines.IndexOf(td);
                        DisplayLines.Insert(displayidx, td);
                    }
                }
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    var td = item as VMInvMonLine;
                    // Only lines still shown are removed, so a line already dropped by a display
                    // rebuild is not removed twice.
                    if (DisplayLines.Contains(td))
                    {
                        if (SelectedAssortment != null && SelectedAssortment != IMAssortment.AssortmentNone)
                        {
                            VMAssortment.RemoveLineFromSection(td);
                        }
                        DisplayLines.Remove(td);
                    }
                }
            }

            // Raised at the end, after all new and old items are processed.
            RaisePropertyChanged("DeleteAllLinesEnabled");
        }


        /// <summary>
        /// Releases the property subscription and the in-memory data service.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            // While a record type change is in progress the subscription and its flag are kept, so
            // the next postInitForEdit on this instance does not subscribe a second time.
            if (_InvMonPropertyEventHandled && !RecordTypeChangeInProgress)
            {
                InvMon.PropertyChanged -= InvMon_PropertyChanged;
                _InvMonPropertyEventHandled = false;
            }
            // The in-memory copy is cleaned up and released; MemorySave does nothing until
            // InitMemoryService creates a new one.
            if (MemoryService != null)
            {
                MemoryService.CleanUp();
                MemoryService = null;
            }
        }

        /// <summary>
        /// In-memory data service cloned from DataSvc; MemorySave swaps it in temporarily so the
        /// record is saved to memory only.
        /// </summary>
        private InMemoryDataService _memoryService;
        public InMemoryDataService MemoryService
        {
            get
            {
                return _memoryService;
            }
            private set
            {
                _memoryService = value;
            }
        }

        /// <summary>
        /// First related order id blanked by OnRecordTypeChanged. Empty means no link to clear;
        /// once set, later type changes do not overwrite it, and DoSave uses it after a successful
        /// save.
        /// </summary>
        private string _originalLinkedOrder = string.Empty;

        /// <summary>
        /// Recomputes eligible products and the product search for the current date, then walks a
        /// copy of the lines because DeleteLine changes _lines during the loop.
        /// </summary>
        private void CheckContractLineDates()
        {
            InitProducts();
            ProductSearch.InitProductSearch();
            //Validate that preexisting product lines are still active and have valid dates to exist in memory
            foreach (VMInvMonLine line in _lines.ToList())
            {
                // A line whose product is no longer eligible is deleted; a surviving line gets the
                // current product object and a fresh timeframe check. AutoAddInventoryLines then
                // fills in eligible products that have no line.
                var existingInvMonProduct = Products.Values.FirstOrDefault(x => x.id == line.Product.id);
                //active lines remain
                if (existingInvMonProduct == null)
                {
                    DeleteLine(line);
                }
                else
                {
                    line.UpdateProduct(existingInvMonProduct);
                    line.InitContractLine();
                    if (line.ContractLine != null)
                        line.HasInvalidContractTimeframe = !RepoContract.HasValidContractLineTimeframe(line.ContractLine, _contract, InvMon.inventory_monitoring_date__v);
                }
            }

            AutoAddInventoryLines();
        }

        /// <summary>
        /// Marks the line's model deleted under this record and removes it from the list; the
        /// collection handler then removes it from the display and sections. If the model is among
        /// the record's children, DoSave keeps it there and the store deletes it.
        /// </summary>
        private void DeleteLine(VMInvMonLine line)
        {
            line.Model.IsDeleted = true;
            line.Model.Parent_Id = Model.id;
            _lines.Remove(line);
        }

        /// <summary>
        /// The flag is raised around the contract and assortment refresh. Passing true makes
        /// assortment changes go through SelectedAssortment, so a changed selection regenerates the
        /// lines.
        /// </summary>
        internal void OnDateTimeChanged()
        {
            DateChangeInProgress = true;
            VerifyContractInfo();
            LoadAssortments(true);
            DateChangeInProgress = false;
        }

        /// <summary>
        /// Remembers the last account type error so ValidateAccountRecordType can take it out of
        /// RecordErrors before checking again.
        /// </summary>
        string _lastAccountErrmsg = string.Empty;

        /// <summary>
        /// Does nothing when _contracts is empty, which is the case when InitContracts found the
        /// contract field off the edit layout.
        /// </summary>
        private void VerifyContractInfo()
        {
            if (_contracts.Count > 0)
            {
                ResetContracts();
                // The selected contract is replaced when the record holds a different id, no id,
                // or an id no longer offered by the account; for example, after a date change
                // drops contract C1 from the account's list, the default is chosen instead.
                if (InvMon.contract__v != _contract.id || InvMon.contract__v == string.Empty || !_contracts.Any(x => x.id == InvMon.contract__v))
                {
                    //Default
                    MContract defaultContract = GetDefaultContract(false);
                    // OnContractChanged only runs when the default differs from the current
                    // contract, so an unchanged contract keeps its lines.
                    if (Contract != defaultContract)
                    {
                        Contract = defaultContract;
                        OnContractChanged();
                    }
                }
                else
                {
                    MObjectType cType = null;
                    if (_contract.id != string.Empty)
                    {
                        // Finds the contract line type that shares the api name of the contract's
                        // own type; its id decides whether contract line dates need rechecking.
                        var contractapiname = MetadataProvider.GetObjectTypeApiNameById(_contract.object_type__v, "contract__v") ?? string.Empty;
                        cType = (MObjectType)MetadataProvider.GetObjectTypeByApiName(contractapiname, "contract_line__v");
                    }

                    if (cType != null && RepoContract.HasContractLineValidityTimeframeActive(cType.id))
                    {
                        //Not default - check user specified products for valid date range
                        CheckContractLineDates();
                    }
                }
                // Raised even when the contract is unchanged, because ResetContracts has replaced
                // the list behind the picker.
                RaisePropertyChanged("Contract");
            }
        }
        
        /// <summary>
        /// Set by OnRecordTypeChanged; while it is true the base initialisation of bound custom
        /// properties is skipped.
        /// </summary>
        internal override bool ToInitBoundCustomProps()
        {
            //Don't want to reinit highlighted / bolded fields on the record type picker
            if(_inRecTypeChange) return true;
            return base.ToInitBoundCustomProps();
        }

        //When changing record type we need to clear all data out and prep for entry
        bool _inRecTypeChange = false;
        /// <summary>
        /// Resets the record for a new record type: it empties the lines, marks stored lines
        /// deleted, may drop the linked order, clears contract and assortment, rebuilds the page
        /// layout and data service, reloads types and picklists, and then reruns postInitForEdit.
        /// </summary>
        internal void OnRecordTypeChanged()
        {
            _inRecTypeChange = true;
            // Lines are removed while the collection handler is still attached, so DisplayLines
            // and the sections are emptied as well.
            while (_lines.Count > 0)
                _lines.RemoveAt(0);
            //Mark the contract lines for deletion
            foreach (SObject obj in Model.GetChild("inventory_monitoring_lines__vr"))
            {
                obj.IsDeleted = true;
                obj.Parent_Id = Model.id;
            }

            // A linked order is kept only when the new type appears in the
            // last_inventory_monitoring_type__v setting. Otherwise it is blanked. The first
            // original id is remembered so DoSave can clear the link on the order side.
            // getValidIMTypes returns null when that setting is empty, which means every type is
            // valid, as on the order side.
            if(!String.IsNullOrEmpty(InvMon.related_order__v) && !(getValidIMTypes()?.Contains(InvMon.object_type__v) ?? true))
            {
                // Kept only on the first blanking, so a second type change does not overwrite the
                // id with an empty value.
                if(String.IsNullOrEmpty(_originalLinkedOrder))
                {
                    _originalLinkedOrder = InvMon.related_order__v;
                }
                InvMon.related_order__v = "";
            }
            // Detached because postInitForEdit attaches it again; leaving it attached would
            // register the handler twice and mirror every change twice.
            InvMonLines.CollectionChanged -= InvMonLines_CollectionChanged;
            InvMon.contract__v = string.Empty;
            InvMon.References["contract__vr"] = null;
            _selectedAssortment = IMAssortment.AssortmentNone;
            InvMon.assortment__v = string.Empty;
            LinesLabel = _msgLinesLabel.Replace("{0}", _lines.Count.ToString());
            RecordErrors.Clear();
            // The page layout is rebuilt for the new type and bound to this view model before the
            // types and picklists are reloaded.
            DescrPageControl = DescribePageBuilder.CreatePageConfig("inventory_monitoring__v", Model.object_type__v, false, "", null);
            DescrPageControl.InitViewModel(this);
            // A cloned record is treated as new from here on, so the rebuilt data service and
            // postInitForEdit follow the new-record path.
            if (VMState == eObjectState.Clone)
            {
                VMState = eObjectState.New;
            }

            // Only the data service of the freshly built view model is used; this instance stays
            // the live one.
            VMBase newvm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "inventory_monitoring__v", Model.object_type__v, VMState);
            DataSvc = newvm.DataSvc;
            // Types are loaded here because initDefaultFields, which postInitForEdit calls,
            // returns before loading them while RecordTypeChangeInProgress is set.
            _objectTypes.Clear();
            // Without the type field on the account object, all inventory monitoring types are
            // offered, sorted by label; otherwise only the account's own types, sorted by name.
            if (MetadataProvider.GetObjectField("inventory_monitoring_type__v", "account__v", true) == null)
            {
                foreach (var imType in MetadataProvider.GetObjectTypes("inventory_monitoring__v").OrderBy(x => x.Label))
                {
                    _objectTypes.Add((MObjectType)imType);
                }
            }
            else
            {
                foreach (var imType in Account.Account.IMTypes.OrderBy(x => x.name__v))
                {
                    _objectTypes.Add(imType);
                }
            }
            // Picklist values are cached per record type, so the cache is emptied before loading
            // values for the new type.
            PickListDictionary.Clear();
            LoadPicklistValues();
            postInitForEdit();

            //Need to make sure restricted field query is still accurate on this newly built view model
            _inRecTypeChange = true;
        }

        /// <summary>
        /// Deletes the record and its local log entry, sends the delete, and optionally navigates
        /// back. Nothing happens when no data service exists.
        /// </summary>
        public override void Delete(bool goBack)
        {
            if (DataSvc == null)
                return;
            // Automatic sync merging is switched off for the delete and set again afterwards from
            // the current navigation state.
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
            var relOrderFld = MetadataProvider.GetFieldDefn("order__v", "last_inventory_monitoring__v");
            var relatedImField = (MetadataProvider.GetFieldDefn("inventory_monitoring__v", "related_order__v"));

            // The related-order guard applies only when both link fields exist in metadata.
            if (relOrderFld != null && relatedImField != null)
            {
                var orderId = InvMon.related_order__v;
                // In view mode, the related order id is read fresh from the store by record id
                // rather than taken from the loaded record.
                if (IsViewMode())
                {
                    var objget = DataServiceUtils.GetObjectFromId("inventory_monitoring__v", InvMon.id, ["related_order__v"]);
                    if (objget is MInventoryMonitoring fullobj)
                    {
                        orderId = fullobj.related_order__v;
                    }

                    // A related order blocks the delete: the warning names the order, and the
                    // method returns before anything is deleted.
                    if (!String.IsNullOrEmpty(orderId))
                    {
                        var fullOrder = DataServiceUtils.GetObjectFromId("order__v", orderId, ["name__v"]);
                        string fullmessage = $"The related Order {fullOrder.name__v} must be voided before this Inventory Monitoring may be deleted";
                        AppMessage.ShowOrderImWarningMessage.Send(MessageManager.getMessageCatalogWithDefault(
                          MessageCatalogConstants.MSG_OM_IM_RELATED_OM_NOT_VOIDED_vod, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, fullmessage, [fullOrder.name__v]));
                        return;
                    }
                }
            }

            // Delete, logging, fetcher notification and automatic send run in this order on the
            // same Model.
            DataSvc.Delete(Model);
            ActivityLog.updateActionLog("Delete", Model.SObjName, "Delete " + Model.SObjName + " with id " + Model.id, (ActivityLog.logid)(-1));
            NotifyDataFetcher(Model);
            AutoSendDelete();
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
            if (goBack)
                NavigationService.GoBack();
        }

        /// <summary>
        /// Loads the account by the id now on the record; stops when the account cannot be found or
        /// the current type is not among ObjectTypes.
        /// </summary>
        private void OnAccountChanged()
        {
            MAccount account = DataServiceUtils.GetObjectFromId("account__v", InvMon.account__v, null) as MAccount;
            if (account == null)
            {
                return;
            }

            // When accounts carry their own inventory monitoring types, the picker list is rebuilt
            // from the new account's types so the current type stays selectable.
            Field imTypeField = MetadataProvider.GetFieldDefn("account__v", "inventory_monitoring_type__v");
            MObjectType invMonType = ObjectTypes.FirstOrDefault(x => x.id == InvMon.object_type__v);
            if (invMonType == null)
                return;
            if (imTypeField != null)
            {
                ValidateAccountRecordType();

                // The entry whose object_type__v matches the current type's id is replaced by the
                // instance held in ObjectTypes; when none matches, that instance is put at the
                // front before sorting.
                var availableImTypes = account.IMTypes.ToList();
                for (var i = 0; i < availableImTypes.Count; i++)
                {
                    if (availableImTypes[i].object_type__v == invMonType.id)
                    {
                        availableImTypes[i] = invMonType;
                        break;
                    }
                }

                if (!availableImTypes.Contains(invMonType))
                {
                    availableImTypes.Insert(0, invMonType);
                }

                // The rebuilt list is sorted by name, so the front insertion is only temporary.
                ObjectTypes.Clear();
                foreach (MObjectType orderType in availableImTypes.OrderBy(x => x.name__v))
                {
                    ObjectTypes.Add(orderType);
                }

                RaisePropertyChanged("InvMonType");
            }

            // The reference and Account wrapper are replaced before VerifyContractInfo, which
            // reads the new account's contracts.
            InvMon.References["account__vr"] = account;
            Account = new InventoryAccount(this, account);
            VerifyContractInfo();
        }

        /// <summary>
        /// Lets callers refresh both assortment bindings without changing the value.
        /// </summary>
        public void UpdateAssortmentStatus()
        {
            RaisePropertyChanged("SelectedAssortment");
            RaisePropertyChanged("UISelectedAssortment");
        }

        internal override void PostInitInstance()
        {
            // Runs only once per instance.
            if (Initialized)
                return;

            base.PostInitInstance();

            // Stops when the model is not an inventory monitoring, or when it has no account
            // parent, leaving postInitForEdit unrun; the later steps read Account.
            InvMon = Model as MInventoryMonitoring;
            if (InvMon == null)
                return;

            SObject account = InvMon.GetParent("account__vr");
            if (account == null)
            {
                return;
            }
            
            Account = new InventoryAccount(this, account as MAccount);
            postInitForEdit();
        }

        /// <summary>
        /// Cleans up any earlier copy before cloning DataSvc, so only one in-memory service is held
        /// at a time.
        /// </summary>
        public void InitMemoryService()
        {
            if (MemoryService != null)
                MemoryService.CleanUp();
            MemoryService = InMemoryDataService.CloneDataServce(DataSvc);
        }
        
        /// <summary>
        /// Gives the account name, a hyphen and the monitoring date in the app's culture when all
        /// three are available; otherwise falls back to the base title.
        /// </summary>
        public override string GetTitle()
        {
            if (Account != null && InvMon != null && InvMon.inventory_monitoring_date__v != null)
            {
                return Account.Account.name__v + " - " +
                           LocalizationUtils.DateToString(InvMon.inventory_monitoring_date__v.Value, LocalizationUtils.Culture);
            }
            else
            {
                return base.GetTitle();
            }
        }
        
        public override bool DoSave(bool allowAutoSend = true)
        {
            string origstatus = string.Empty;
            // Submitting sets the status and a timestamp before saving; the old status is kept so
            // a failed save can restore it.
            if (CommandName == KnownCommand.Submit)
            {
                origstatus = InvMon.inventory_monitoring_status__v;
                InvMon.inventory_monitoring_status__v = "submitted__v";
                InvMon.datetime__v = DateTime.Now;
            }
            else if (String.IsNullOrEmpty(InvMon.inventory_monitoring_status__v))
            {
                // For other saves, only an empty status is defaulted; an existing status is left
                // unchanged.
                InvMon.inventory_monitoring_status__v = "saved__v";
            }
            
            // The entity reference always mirrors the account id at save time.
            InvMon.entity_reference_id__v = InvMon.account__v;

            // After the flush, only deleted children remain, so the live lines added next are the
            // only non-deleted children. For example, children {A, B deleted} with lines {A, C}
            // become {B, A, C}.
            var children = InvMon.GetChild("inventory_monitoring_lines__vr");
            //Flush Delete Properties on Save
            children.RemoveAll(x => !x.IsDeleted);
            // Ranks are renumbered once per distinct product, counting only lines that will be
            // saved, so ranks 1, 3, 4 become 1, 2, 3.
            foreach (string productid in new HashSet<string>(_lines.Select(x => x.Product.id)))
            {
                RebuildLineRank(productid, false);
            }
            // Lines whose model reports DiscardBeforeSave are left out of the children and are not
            // saved.
            foreach (VMInvMonLine item in _lines)
            {
                if (!item.Model.DiscardBeforeSave())
                {
                    children.Add(item.InvMonLine);
                }
            }
            //Need to have the EDL consult if lines were changed to mark the actual parent IM as changed
            //InvMon_PropertyChanged is disabled because that's going to be spammed in the edit operations i.e. save button active
            //Therefore I can't hook it because I need to capture dirty from validations - only done at save time
            if (!InvMon.IsChanged_vod)
            {
                // Marks the record changed when any child is changed, so edits to lines alone
                // still count as a change to the record.
                if (children.FirstOrDefault(x => x.IsChanged_vod) != null)
                {
                    InvMon.IsChanged_vod = true;
                }
            }
                

            // The success flag drives both the order link cleanup and the rollback of a failed
            // submit.
            bool b = base.DoSave(allowAutoSend);

            if (InCloneValidation)
            {
                //We don't care about MMN because we aren't saving
                return true;
            }
            //We need to clear the related Linked Order if it was injected as the Linked Order record type
            //isn't a valid record type for an Inventory Monitoring
            //I considered excluding it at the SOQL Outbound filter stage,
            //but a user could then save a record, assign it to a record type, and then it not be sent
            //Cloud Object Util needs to break the relationship on the Order object if the Order isn't null but the ClientID is.
            if (b && 
                !String.IsNullOrEmpty(_originalLinkedOrder))
            {
                // Runs only after a successful save that follows a type change which dropped the
                // order link.
                ClearLinkedOM(_originalLinkedOrder);
            }

            // A failed submit restores the previous status and clears the submit timestamp.
            if (InvMon.inventory_monitoring_status__v == "submitted__v" && b == false)
            {
                InvMon.inventory_monitoring_status__v = origstatus;
                InvMon.datetime__v = null;
            }

            return b;
        }

        /// <summary>
        /// Updates the local order row directly: it marks it changed, blanks its
        /// last_inventory_monitoring__v, and sets UploadTimeStamp to one year after now.
        /// </summary>
        private void ClearLinkedOM(string orderId)
        {
            try
            {
                // A pooled connection is locked for the whole update and released by the using
                // declaration.
                SQLiteConnectionWithLock db = DbFunc.NewPooledConn;
                using IDisposable dblock = db.Lock(true);

                // The order id is bound through ? parameters; only the timestamp is built into the
                // text.
                var sToExecute = "UPDATE order__v " +
                    "set IsChanged_vod = 'true', last_inventory_monitoring__v = '', " +
                       $"UploadTimeStamp = '{LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now.AddYears(1))}' ";

                object[] args;
                // When orders have mobile_id__v, the same id is matched against both columns, so
                // either kind of id finds the row.
                if (MetadataProvider.GetFieldDefn("order__v", "mobile_id__v") != null)
                {
                    sToExecute += " WHERE (id = ? OR mobile_id__v = ?)";
                    args = [orderId, orderId];
                }
                else
                {
                    sToExecute += " WHERE id = ?";
                    args = [orderId];
                }
                db.CreateCommand(sToExecute, args).ExecuteNonQuery();
            }
            catch (Exception e2)
            {
                // Any exception is logged and swallowed, so DoSave still returns the base save
                // result.
                Logger.WriteException("Clearing Relateed order fields", e2);
            }
        }

        /// <summary>
        /// Only the line relationship is saved together with the record.
        /// </summary>
        protected override ISet<string> RelatedChildrenToSave()
        {
            return new HashSet<string>() { "inventory_monitoring_lines__vr" };
        }

        /// <summary>
        /// Builds all editing state; the call order matters because later steps read what earlier
        /// ones set.
        /// </summary>
        private void postInitForEdit()
        {
            // Only computed for new records; in other states the field keeps its value, false by
            // default.
            if (VMState == eObjectState.New)
            {
                DeleteLinesOnly = InvMon.EditWithoutRecordTypeAccess() || !MetadataProvider.CanCreate("inventory_monitoring_line__v", true);
            }

            _touchEntryMode = TortenexSettings.GetIMTouchEntryMode();

            _msgLinesLabel = MessageManager.getMessageCatalogWithDefault(
                "INVENTORY_MONITORING_LINES_WITH_COUNT", "INVENTORY_MANAGEMENT", "Inventory Monitoring Line {0}");

            // Subscribes once; the flag prevents a second subscription when this runs again after
            // a type change.
            if (!_InvMonPropertyEventHandled)
            {
                InvMon.PropertyChanged += InvMon_PropertyChanged;
                _InvMonPropertyEventHandled = true;
            }
            // Needs Account already set, because the type list may come from the account.
            initDefaultFields();
            // Created before InitContracts, because that path can call OnContractChanged, which
            // refreshes ProductSearch.
            ProductSearch = new InvMonProductSearch(this);
            InitContracts();
            // Assortments load before InitProducts, because GetRestrictedProducts reads
            // SelectedAssortment set by CheckActiveAssortments.
            LoadAssortments();
            InitProducts();
            // Attached before existing lines load, so each loaded line is added to DisplayLines
            // and its section.
            InvMonLines.CollectionChanged += InvMonLines_CollectionChanged;
            InitInventoryLines();
            InitHTMLReports();
            // View mode stops here, with no memory service and no automatically added lines.
            if (!IsEditMode())
                return;

            InitMemoryService();

            if (VMState != eObjectState.Edit)
            {
                foreach (var il in _lines)
                {   //default lines added is not user data entry and will cause trouble. Also clear for clone scenario.
                    il.InvMonLine.UserDataEntry = true;
                }
            }

           
            ProductSearch.InitProductSearch();
            // New records and type changes get automatic lines; for a clone, skipTouchMode is true
            // and nothing is added, so the cloned lines stand alone.
            if ((InvMon.IsNew_vod || RecordTypeChangeInProgress))
            {   //For validation or new IM, need to add lines... check touch entry mode for lines which may need to be disabled.
                AutoAddInventoryLines((VMState == eObjectState.Clone));   
            }

            // Label refreshed after all additions, since lines may have been added while it was
            // empty.
            LinesLabel = _msgLinesLabel.Replace("{0}", _lines.Count.ToString());
        }
        private void InvMon_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Account changes are acted on only after initialisation, so values set while loading
            // do not trigger a rebuild.
            if (e.PropertyName == "account__v" && Initialized)
            {
                OnAccountChanged();
            }
        }

        /// <summary>
        /// Rebuilds the eligible products from the repository list, filtered by the restricted set
        /// and, for product-bound contracts, by contract line dates.
        /// </summary>
        private void InitProducts()
        {
            _products.Clear();
            // Assortment sections are reset before the products behind them change.
            if (SelectedAssortment != null && SelectedAssortment != IMAssortment.AssortmentNone)
            {
                VMAssortment.ResetSectionsToDefault();
            }
            ISet<string> productIds = GetRestrictedProducts();
            // conLines is null when no contract is chosen, which skips the date check entirely.
            var conLines = (_contract == MContract.ContractNone) ? null : _contract.GetChild("contract_lines__vr");
            foreach (var item in RepoInvMonProducts.GetInvMonProducts())
            {   //You maybe asking why filter the products X1n Contracts/Assort ..?
                //You can auto-inject it when you have no selections for those.
                bool defaulttest = true;

                //Default Check if we run validity timeframes on the contract line
                if (conLines != null && _contract.product_bound__v)
                {
                    // A product passes when any of its contract lines either has no validity
                    // timeframe or is valid for the monitoring date. If line one is out of date
                    // and line two has no timeframe, line two makes it pass; a product with no
                    // contract line fails.
                    bool inlineset = false;
                    foreach (MContractLine cline in conLines.Where(x => ((MContractLine)x).product__v == item.Key).ToList().Cast<MContractLine>())
                    {
                        if (cline != null)
                        {
                            if (RepoContract.HasContractLineValidityTimeframeActive(cline.object_type__v))
                            {
                                //We found an active validity timeframe so need to check the dates - if we don't match immediately (inlineset = false) on this line,
                                //continue checking additional lines for a product timeframe i.e. Scotch 1-4 and Scotch 5-8
                                if (RepoContract.HasValidContractLineTimeframe(cline, _contract, InvMon.inventory_monitoring_date__v))
                                {
                                    inlineset = true;
                                    break;
                                }
                            }
                            else //Contract line doesn't use any validity timeframe, therefore do not need to validate.
                            {
                                inlineset = true;
                                break;
                            }
                        }
                    }

                    defaulttest = inlineset;
                }

                // && binds before ||, so a null set admits the product outright; the set is only
                // null when the contract is not product-bound, and then defaulttest is always true
                // anyway.
                if (productIds == null || productIds.Contains(item.Key) && defaulttest == true)
                {
                    _products[item.Key] = item.Value;
                }
            }

            // Groups and brands are recomputed from the new product set.
            InitProductGroups();
        }

        private void InitProductGroups()
        {
            // Does nothing when there are no products or the screen is not in edit mode.
            if (Products.Count == 0)
                return;

            if (!IsEditMode())
                return;

            // Each brand is listed once, then sorted by name.
            BrandProducts.Clear();
            foreach (var product in Products)
            {
                if (product.Value.Brand != null && !BrandProducts.Contains(product.Value.Brand))
                    BrandProducts.Add(product.Value.Brand);
            }
            //Product group not involved in IM, but we need a list of IM products
            GroupProducts.Clear();
            // Groups are fetched only for products flagged for inventory monitoring, then sorted.
            foreach (var gp in RepoOrderProducts.GetProductGroups(Products.Values.Where(x => x.inventory_monitoring__v).Select(x => x.id)))
            {
                GroupProducts.Add(gp);
            }
            BrandProducts.Sort(MProduct.compareByName);
            GroupProducts.Sort(GroupProduct.Compare);
            foreach (var item in Products)
            {
                var product = item.Value;
                // Each product's group ids are rebuilt from the groups that list it as a child,
                // skipping bundle packs; this scans all groups once per product.
                product.GroupIds.Clear();
                foreach (var gp in GroupProducts.Where(x => x.Children.Contains(product.id)))
                {
                    //Ignore bundle packs in IM
                    if (!gp.Product.bundle_pack__v)
                        product.GroupIds.Add(gp.Product.id);
                }
            }
        }

        /// <summary>
        /// Rebuilds the line list from the record's stored children, skipping deleted ones.
        /// </summary>
        private void InitInventoryLines()
        {
            // Removed one by one so the collection handler also clears the display.
            while (_lines.Count > 0)
                _lines.RemoveAt(0);

            var iprods = RepoInvMonProducts.GetInvMonProducts();
            HashSet<string> cloned = [];
            var lines = InvMon.GetChild("inventory_monitoring_lines__vr").Cast<MInventoryMonitoringLine>().ToList();
            // Lines are sorted only when the rank field exists; the sort uses the line type's own
            // ordering.
            var rankfld = MetadataProvider.GetFieldDefn("inventory_monitoring_line__v", "line_rank__v");
            //This validation will work on IG builds
            if (rankfld != null)
            {
                lines.Sort();
            }
            foreach (MInventoryMonitoringLine line in lines)
            {
                if (!line.IsDeleted)
                {
                    MInventoryMonitoringLine iline = line;

                    // A product found in _products also becomes the line's product reference;
                    // otherwise it comes from the repository, and when that finds nothing a
                    // placeholder is built with the product id as both id and name.
                    if (!_products.TryGetValue(iline.product__v, out var prod))
                    {
                        prod = RepoInvMonProducts.GetInvMonProduct(iline.product__v);
                        if (prod == null)
                        {
                            prod = new InvMonProduct
                            {
                                id = iline.product__v,
                                name__v = iline.product__v,
                            };
                            prod.References["parent_product__vr"] = MProduct.ProductEmpty;
                        }
                    }
                    else
                        iline.References["product__vr"] = prod;
                    
                    //Validate this product when changing order record types
                    if (VMState != eObjectState.Clone || 
                         iprods.ContainsKey(prod.id))
                    {
                        // A clone keeps only lines whose product is still an inventory monitoring
                        // product; other states keep every stored line.
                        VMInvMonLine il = new VMInvMonLine(this, iline);
                        il.PostInitInstance();
                        // The second and later lines for the same product are flagged Cloned; with
                        // two lines for product P, only the second gets the flag.
                        if (cloned.Contains(prod.id))
                        {
                            il.Cloned = true;
                        }

                        // Each line goes to its sorted position rather than the end.
                        int idx = GetIndexForInsert(prod);
                        _lines.Insert(idx, il);
                        cloned.Add(prod.id);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces DisplayLines in one pass from the current lines or assortment items.
        /// </summary>
        internal void RebuildDisplayItems()
        {
            List<TortenexObservableObject> relists = [];
            if (SelectedAssortment == null || SelectedAssortment == IMAssortment.AssortmentNone)
            {
                // Without an assortment, lines are copied through InsertByOrder, so the display
                // follows that ordering rather than InvMonLines.
                List<VMInvMonLine> copyitems = [];
                foreach (var item in InvMonLines)
                {
                    copyitems.InsertByOrder(item);
                }

                foreach (var item in copyitems)
                {
                    relists.Add(item);
                }
            }
            else
            {
                // With an assortment, its sections are rebuilt and their items are shown as they
                // are.
                VMAssortment.ReBuildEverything();
                foreach (var item in VMAssortment.Items)
                {
                    relists.Add(item);
                }
            }

            DisplayLines.ReplaceDumblogic(relists);
        }

        public int GetNextLineCounter(string ProductID)
        {
            // Counts every line for the product, including ones that will be discarded; with two
            // lines already present it returns 3.
            return _lines.Count(x => (x.Product.id == ProductID)) + 1;
        }

        public void RebuildLineRank(string ProductID, bool IncludeDiscardLines = true)
        {
            // Orders the product's lines by their current rank and renumbers them from one, so
            // ranks 2, 5, 9 become 1, 2, 3. When IncludeDiscardLines is false, lines to be
            // discarded keep their old rank.
            List<VMInvMonLine> lines = null;
            if (IncludeDiscardLines)
            {
                lines = _lines.Where(x => x.Product.id == ProductID).OrderBy(x => x.InvMonLine.line_rank__v).ToList();
            }
            else
            {
                lines = _lines.Where(x => x.Product.id == ProductID && !x.InvMonLine.DiscardBeforeSave()).OrderBy(x => x.InvMonLine.line_rank__v).ToList();
            }

            for (var i = 0; i < lines.Count; i++)
            {
                lines[i].InvMonLine.line_rank__v = i + 1;
            }
        }

        private void initDefaultFields()
        {
            // Skipped during a type change, where OnRecordTypeChanged has already loaded the
            // types.
            if (RecordTypeChangeInProgress)
                return;
            
            // In edit mode only an empty date is filled in, and the account name is copied onto
            // the record.
            if (VMState == eObjectState.Edit)
            {   //no need to re-init date / account for edit
                if (InvMon.inventory_monitoring_date__v == null)
                    InvMon.inventory_monitoring_date__v = DateTime.Today;
                if (Account != null)
                    InvMon.account_name__v = Account.Account.name__v;
            }
            else if (MetadataProvider.GetObjectField("inventory_monitoring_date__v", "inventory_monitoring__v") == null)
            {
                // In other states the date defaults to today only when GetObjectField returns
                // nothing for the date field.
                InvMon.inventory_monitoring_date__v = DateTime.Today;
            }

            // Types come from all inventory monitoring types when accounts have no type field,
            // otherwise from the account's own types.
            if (MetadataProvider.GetObjectField("inventory_monitoring_type__v", "account__v") == null)
            {
                foreach (var imType in MetadataProvider.GetObjectTypes("inventory_monitoring__v").OrderBy(x => x.Label))
                {
                    _objectTypes.Add((MObjectType)imType);
                }
            }
            else
            {
                foreach (var imType in Account.Account.IMTypes.OrderBy(x => x.name__v))
                {
                    _objectTypes.Add(imType);
                }
            }


            // A new record keeps its own type visible even if it is not in the list.
            if (VMState == eObjectState.New && _objectTypes.Count > 0)
            {
                MObjectType newType = (MObjectType)MetadataProvider.GetObjectTypeById(Model.object_type__v, "inventory_monitoring__v");
                // An unknown type id puts MObjectType.None at the top of the list.
                if (newType == null)
                {
                    newType = MObjectType.None;
                    _objectTypes.Insert(0, newType);
                }
                else if (!_objectTypes.Contains(newType))
                {
                    //Insert Singular Order Type
                    List<MObjectType> typeList = _objectTypes.ToList();

                    // A known type absent from the list is inserted where name order puts it; with
                    // [A, C] and type B, the sorted copy places B at index 1.
                    typeList.Add(newType);
                    typeList.Sort(MObjectType.CompareByName);

                    int idx = typeList.IndexOf(newType);
                    _objectTypes.Insert(idx, newType);
                }
            }
            // A miss returns null, which the InvMonType setter ignores.
            InvMonType = _objectTypes.FirstOrDefault(x => x.id == InvMon?.object_type__v);

        }

        /// <summary>
        /// Fills the report list and chooses the selected report.
        /// </summary>
        public void InitHTMLReports()
        {
            // Without the html_report__v object the report tab is hidden.
            var res = MetadataProvider.GetDescribeObjectResult("html_report__v");
            if (res == null)
            {
                ShowReportTab = false;
                return;
            }
            ShowReportTab = true;
            //cleanup on the IM HTML FLS filter change
            if (Utils.HTMLReportsUtils.HasFilterByObjectRecordTypeFLS())
            {
                // When reports are filtered by record type, both the shared cache and this list
                // are emptied, so reports are reloaded for this record's type.
                _staticReports.Clear();
                HtmlReports.Clear();
            }
            if (HtmlReports.Count == 0)
            {
                if (_staticReports.Count == 0)
                {
                    // Reports for this object type are loaded once into the shared cache, ordered
                    // by name.
                    foreach (var report in RepoHTMLReports.GetReportsForType(HTMLReportTypes.inventory_monitoring__v, Model?.object_type__v).OrderBy(x => x.name__v).ToList())
                    {
                        _staticReports.Add(new OrderReport(report));
                    }
                }
                // With no reports, the tab is hidden and no selection is made.
                if (_staticReports.Count == 0)
                {
                    ShowReportTab = false;
                    return;
                }

                ShowReportTab = true;
                foreach (OrderReport rpt in _staticReports)
                {
                    HtmlReports.Add(rpt);
                }
            }

            // The saved default report is chosen when still listed; otherwise the first report is.
            string reportId = TortenexOptions.getVodOption(TortenexOptions.DEFAULTIMHTMLREPORT);
            if (string.IsNullOrEmpty(reportId))
            {
                if (HtmlReports.Count > 0)
                {
                    SelectedReport = HtmlReports[0];
                }
            }
            else
            {
                OrderReport rpt = HtmlReports.FirstOrDefault(x => x.HTMLReport.id == reportId);
                if (rpt != null)
                {
                    SelectedReport = rpt;
                }
                else if (HtmlReports.Count > 0)
                {
                    SelectedReport = HtmlReports[0];
                }
            }
        }

        /// <summary>
        /// Saves the record to the in-memory service without touching the store.
        /// </summary>
        private void MemorySave()
        {
            if (MemoryService == null)
                return;
            // DataSvc is swapped for the memory service around the save and restored at the end.
            IDataService bkp = DataSvc;
            DataSvc = MemoryService;
            var children = InvMon.GetChild("inventory_monitoring_lines__vr");
            // Same child rebuild as DoSave, but without rank renumbering or the discard filter.
            children.RemoveAll(x => !x.IsDeleted);
            foreach (var line in SafeInvMonLines)
            {
                children.Add(line.InvMonLine);
            }
            DataSvc.Save(Model, RelatedChildrenToSave());
            // Adds the current user reference when it is not already there.
            if (!InvMon.References.ContainsKey("user__vr"))
            {
                string userid = MetadataProvider.GetUserInfo().userId;
                if (!string.IsNullOrEmpty(userid))
                    InvMon.References["user__vr"] = DataServiceUtils.GetObjectFromId("user__sys", userid);
            }
            if (!InvMon.References.ContainsKey("tsf__vr") && Account != null)
            {
                string accountid = Account.Account.id;
                // The first territory the user has for the account decides the TSF row.
                List<ITerritoryObject> terrs = RepoTerritory.GetAccountTerritoriesForUser(accountid, false);
                MTSF tsf = null;
                if (terrs.Count > 0)
                {
                    tsf = RepoTSF.GetTSFRow(terrs[0].Name, accountid);
                }
                // Null is stored when no territory exists, so the key is present and the lookup is
                // not repeated.
                InvMon.References["tsf__vr"] = tsf;
            }
            DataSvc = bkp;
        }

        /// <summary>
        /// Returns the product ids allowed by contract and assortment, or null when nothing
        /// restricts them.
        /// </summary>
        private ISet<string> GetRestrictedProducts()
        {
            HashSet<string> result = null;
            // A product-bound contract limits products to those on its contract lines.
            if (_contract.product_bound__v)
            {
                HashSet<string> lines = [];
                foreach (SObject line in _contract.GetChild("contract_lines__vr"))
                {
                    lines.Add((line as MContractLine).product__v);
                }

                if (result == null)
                    result = new HashSet<string>(lines);
                else
                    result.IntersectWith(lines);
            }

            if (SelectedAssortment != null && SelectedAssortment != IMAssortment.AssortmentNone)
            {
                // An assortment with all_others__v set adds no restriction; otherwise it narrows
                // the set, so contract {P1, P2, P3} and assortment {P2, P4} leave {P2}.
                if (SelectedAssortment.Assortment.all_others__v == false)
                {
                    List<string> lines = (from line in SelectedAssortment.Lines select line.product__v).ToList();
                    if (result == null)
                        result = new HashSet<string>(lines);
                    else
                        result.IntersectWith(lines);
                }
            }
            return result;
        }

        #region Contracts
        internal void InitContracts()
        {
            // With the contract field off the edit layout, the contract is forced to none and
            // _contracts stays empty, which turns VerifyContractInfo and ResetContracts into
            // no-ops.
            if (!MetadataProvider.IsFieldOnEditLayout("inventory_monitoring__v", RecordTypeId, "contract__v"))
            {   //It remains a valid scenario for us to allow the server app to send us the contract object type and fields necessary
                //To populate this picklist as well as retain the contract id on the order record, we just don't allow user to edit / change
                if (Contract != MContract.ContractNone)
                {
                    Contract = MContract.ContractNone;
                    OnContractChanged();
                }
                return;
            }
            
            // ContractNone always sits at index 0; ResetContracts needs the list non-empty and
            // writes from index 1.
            _contracts.Add(MContract.ContractNone);
            ResetContracts();

            _contract = InvMon.GetParent("contract__vr") as MContract;
            if (_contract == null)
            {
                // A record with no contract gets the account default when new or changing type; a
                // clone skips the default check and gets none.
                if (InvMon.IsNew_vod || RecordTypeChangeInProgress)
                {
                    _contract = GetDefaultContract(VMState == eObjectState.Clone);  //If we're cloning, we don't want to double-inject inventory lines or change the record
                }
                else
                {
                    _contract = MContract.ContractNone;
                }
            }
            else
            {
                // A saved contract the account no longer offers is loaded from the repository and
                // inserted in order, so the picker can still show it.
                if (_contracts.FirstOrDefault(x => x.id == _contract.id) == null)
                {   //We can do a simple insert if this isn't a default contract
                    _contract = RepoContract.GetInventoryContract(_contract.id);
                    _contracts.InsertByOrder(_contract);
                }
                else
                {
                    // Otherwise the instance from the list is used, so the picker finds it by
                    // reference.
                    _contract = _contracts.FirstOrDefault(x => x.id == _contract.id);
                }
            }
            InvMon.References["contract__vr"] = _contract;

            // Only new records and type changes copy the contract id and mapped fields onto the
            // record.
            if (InvMon.IsNew_vod || RecordTypeChangeInProgress)
            {
                InvMon.contract__v = _contract.id;
                foreach (var item in MInventoryMonitoring.GetZvodContractFields())
                {
                    InvMon.SetValue(item.Key, _contract.GetValue(item.Value));
                }
            }
        }

        internal void ResetContracts()
        {
            if (_contracts.Count == 0)
                return;
            // Passes the account's contracts to Replace with a start index of 1, leaving
            // ContractNone at index 0.
            IEnumerable<MContract> res = Account.Contracts;
            _contracts.Replace(res, 1);
        }

        internal MContract GetDefaultContract(bool SkipDefaultCheck = false)
        {
            if (!SkipDefaultCheck)
            {
                // Returns a contract only when exactly one is marked default; zero or several
                // defaults give ContractNone.
                var defcontracts = Account.Contracts.Where(x => x.default__v);
                if (defcontracts.Count() == 1)
                {
                    return defcontracts.ElementAt(0);
                }
            }

            return MContract.ContractNone;
        }
        #endregion

        /// <summary>
        /// Adds lines for eligible products according to the touch entry mode.
        /// </summary>
        private void AutoAddInventoryLines(bool skipTouchMode = false)
        {
            if (DeleteLinesOnly)
            {   //validate edit without access to RT flow
                return;
            }
            if(skipTouchMode) { return;}

            // Restricted mode keeps only products with a contract line: existing lines without one
            // are deleted, and new lines are added only when their contract line is valid for the
            // date.
            if ((_touchEntryMode & TouchEntryMode.Restricted) > 0)
            {
                foreach (InvMonProduct item in Products.Values)
                {
                    VMInvMonLine product = _lines.FirstOrDefault(x => x.Product.id == item.id);
                    if (product != null)
                    {
                        product.InitContractLine();
                        if (product.ContractLine != null)
                            product.HasInvalidContractTimeframe = !RepoContract.HasValidContractLineTimeframe(product.ContractLine, _contract, InvMon.inventory_monitoring_date__v);
                        else
                            DeleteLine(product);
                    }
                    else
                    {
                        // A new line without a contract line, or with an out-of-date one, is
                        // dropped and never added to _lines.
                        product = CreateInventoryLine(item);
                        product.InitContractLine();                        
                        if (product.ContractLine != null)
                        {
                            if (!RepoContract.HasValidContractLineTimeframe(product.ContractLine, _contract, InvMon.inventory_monitoring_date__v))
                            {
                                product.HasInvalidContractTimeframe = true;
                            }
                            else
                            {
                                product.HasInvalidContractTimeframe = false;
                                _lines.Add(product);
                            }
                        }
                    }
                }
            }
            else
            {
                // Non-restricted mode does nothing unless its bit is set or the contract is
                // product-bound; a product-bound contract alone still adds lines for its products.
                if (((_touchEntryMode & TouchEntryMode.NonRestricted) == 0) && !_contract.product_bound__v)
                {
                    return;
                }

                foreach (InvMonProduct item in Products.Values)
                {
                    if (!_lines.Any(x => x.Product.id == item.id))
                    {
                        VMInvMonLine product = CreateInventoryLine(item);
                        product.InitContractLine();
                        // Products lacking a line get one unless their contract line is out of
                        // date; products with no contract line are added.
                        if (product.ContractLine != null && !RepoContract.HasValidContractLineTimeframe(product.ContractLine, _contract, InvMon.inventory_monitoring_date__v))
                            product.HasInvalidContractTimeframe = true;
                        else
                        {
                            product.HasInvalidContractTimeframe = false;
                            _lines.Add(product);
                        }
                            
                    }
                        
                }
            }
            // Product search is refreshed only when lines exist.
            if (_lines.Count > 0)
                ProductSearch.InitProductSearch();

        }

        private void LoadAssortments(bool TriggerChange = false)
        {
            // The option list and VMAssortment are rebuilt on every call.
            _imAssortments.Clear();
            // Each of the three metadata checks below ends with no assortment options when its
            // object or field is absent.
            VMAssortment = new VMAssortment(this);
            //It's valid for us to not sync down assortments, so we need to short circuit this logic when it isn't present
            if (MetadataProvider.GetDescribeObjectResult("assortment__v") == null)
            {
                CheckActiveAssortments(false);
                return;
            }
            if (MetadataProvider.GetDescribeObjectResult("assortment_line__v") == null)
            {
                CheckActiveAssortments(false);
                return;
            }
            if (MetadataProvider.GetObjectField("product__v", "assortment_line__v") == null)
            {
                CheckActiveAssortments(false);
                return;
            }

            // The monitoring date, or now when unset, is formatted in the invariant culture for
            // the query.
            string orderDate = LocalizationUtils.DateToString(InvMon.inventory_monitoring_date__v.HasValue ? InvMon.inventory_monitoring_date__v.Value : DateTime.Now, CultureInfo.InvariantCulture);
            List<MAssortment> assortments = GetAssortmentsForDate(orderDate);
            // AssortmentNone is always the first option.
            _imAssortments.Add(IMAssortment.AssortmentNone);

            foreach (var item in assortments)
            {
                _imAssortments.Add(new IMAssortment(item));
            }

            CheckActiveAssortments(TriggerChange);
        }

        private void CheckActiveAssortments(bool TriggerChange)
        {
            // Only a record that holds an assortment id changes the selection.
            if (!String.IsNullOrEmpty(InvMon.assortment__v))
            {
                var activeAssortment = Assortments.FirstOrDefault(x => x.Assortment.id == InvMon.assortment__v);
                // With TriggerChange, the setter runs, so a different assortment id regenerates
                // lines. If a date change makes the stored assortment unavailable, FirstOrDefault
                // picks the leading AssortmentNone instead.
                if (TriggerChange)
                {
                    if (activeAssortment != null)
                        SelectedAssortment = activeAssortment;
                    else
                        SelectedAssortment = Assortments.FirstOrDefault() ?? IMAssortment.AssortmentNone;
                }
                else
                {
                    //Backing swap without any action for builder interactions
                    if (activeAssortment != null)
                        _selectedAssortment = activeAssortment;
                    else
                        _selectedAssortment = Assortments.FirstOrDefault() ?? IMAssortment.AssortmentNone;
                    RebuildDisplayItems();
                }
            }
            // Both bindings are refreshed whether or not the selection changed.
            RaisePropertyChanged("SelectedAssortment");
            RaisePropertyChanged("UISelectedAssortment");
        }

        /// <summary>
        /// Queries the assortments active on the given date that match this record and account.
        /// </summary>
        public List<MAssortment> GetAssortmentsForDate(string orderDate)
        {
            HashSet<string> fields = new HashSet<string>();
            foreach (Field fi in MetadataProvider.GetDescribeObjectResult("assortment__v").Fields)
            {
                fields.Add(fi.Name);
            }

            StringBuilder q = new StringBuilder();
            // Limits results to the im_assortment__v type, starting on or before the date and with
            // no end or ending on or after it; dates are compared as strings.
            ObjectType type = MetadataProvider.GetObjectTypeByApiName("im_assortment__v", "assortment__v");
            q.AppendFormat("{0} = '{1}'", "object_type__v", type.Id);
            if (q.Length > 0) { q.Append(" AND "); }
            q.Append("start_date__v" + " <= '" + StringUtils.Escape(orderDate) + "' and " +
                   "(" + "end_date__v" + " = '' or " + "end_date__v" + " >= '" + StringUtils.Escape(orderDate) + "')");
            // Each optional field below, when present in metadata, matches either blank, meaning
            // any, or this record's or account's value.
            ObjectType recType = MetadataProvider.GetObjectTypeById(RecordTypeId, "inventory_monitoring__v");

            if (MetadataProvider.GetObjectField("inventory_monitoring_record_type__v", "assortment__v") != null)
            {
                if (q.Length > 0) { q.Append(" AND "); }
                if (recType != null)
                    q.AppendFormat("({0} = '' or {0} = '{1}')", "inventory_monitoring_record_type__v", StringUtils.Escape(recType.ApiName));
                else
                    q.AppendFormat("{0} = ''", "inventory_monitoring_record_type__v");
            }
            if (MetadataProvider.GetObjectField("account_record_type__v", "assortment__v") != null)
            {
                if (q.Length > 0) { q.Append(" AND "); }
                if (Account.Account.ObjectType != null)
                    q.AppendFormat("({0} = '' or {0} = '{1}')", "account_record_type__v", StringUtils.Escape(Account.Account.ObjectType.Api_Name__v));
                else
                    q.AppendFormat("{0} = ''", "account_record_type__v");
            }
            if (MetadataProvider.GetObjectField("account_group__v", "assortment__v") != null)
            {
                if (q.Length > 0) { q.Append(" AND "); }
                if (!string.IsNullOrEmpty(Account.Account.account_group__v))
                    q.AppendFormat(@"({0} = '' or {0} = '{1}')", "account_group__v", StringUtils.Escape(Account.Account.account_group__v));
                else
                    q.AppendFormat(@"{0} = ''", "account_group__v");
            }

            // A separate data service is used, selecting every described assortment field and
            // ordering by name.
            IDataService assortmentSvc = DataServiceFactory.GetInstance();
            assortmentSvc.ObjectName = "assortment__v";
            assortmentSvc.ResultType = typeof(MAssortment);
            assortmentSvc.SelectFields = fields;
            assortmentSvc.WhereClause = q.ToString();
            assortmentSvc.OrderByClause = "Order by " + "name__v" + " ASC";
            assortmentSvc.Execute(true);
            return assortmentSvc.GetSObjects().Cast<MAssortment>().ToList();
        }

        /// <summary>
        /// Deletes a copy of the lines one by one, so each removal reaches the display, then
        /// refreshes search hits.
        /// </summary>
        public void DeleteAllLines(object sender, object Args)
        {
            foreach (var item in InvMonLines.ToList())
            {
                DeleteLine(item);
            }
            ProductSearch.UpdateHits();
        }

        /// <summary>
        /// Builds a new set on each call, holding only the line relationship.
        /// </summary>
        public override HashSet<string> ChildrenToExclude()
        {
            var exc = new HashSet<string>()
            {
                "inventory_monitoring_lines__vr"
            };
            return exc;
        }

        public override bool RunOfflineValidationRules(bool usePageLayout = false)
        {
            // Base rules run first; each saved line's errors are then appended to this record's
            // errors.
            base.RunOfflineValidationRules(usePageLayout);

            foreach (VMInvMonLine item in InvMonLines)
            {
                if (!item.Model.DiscardBeforeSave())
                {
                    // Lines are validated as user entry and then restored to their own flag.
                    bool original = item.InvMonLine.UserDataEntry;
                    item.InvMonLine.UserDataEntry = true;
                    item.RunOfflineValidationRules(true);
                    item.InvMonLine.UserDataEntry = original;
                    foreach (string errmsg in item.RecordErrors)
                    {
                        RecordErrors.Add(errmsg);
                    }
                }
            }
            // Valid only when neither the record nor any line reported errors.
            return RecordErrors.Count == 0;
        }

        public override void CustomValidations()
        {
            base.CustomValidations();
            // The account type check runs before line checks; line errors are added once each.
            ValidateAccountRecordType();

            foreach (VMInvMonLine item in InvMonLines)
            {
                //Flush Delete on save is what causes us to filter this
                if (!item.Model.DiscardBeforeSave())
                {
                    bool original = item.InvMonLine.UserDataEntry;
                    item.InvMonLine.UserDataEntry = true;
                    item.CustomValidations();
                    item.InvMonLine.UserDataEntry = original;
                    foreach (string errmsg in item.RecordErrors)
                    {
                        if (!RecordErrors.Contains(errmsg))
                        {
                            RecordErrors.Add(errmsg);
                        }
                    }
                }
            }
        }

        private bool ValidateAccountRecordType()
        {
            // Counts as valid when the account, the account type field, or the current type cannot
            // be found.
            MAccount accountObj = DataServiceUtils.GetObjectFromId("account__v", InvMon.account__v, null) as MAccount;
            if (accountObj == null)
            {
                return true;
            }

            if (MetadataProvider.GetFieldDefn("account__v", "inventory_monitoring_type__v") == null)
            {
                return true;
            }

            MObjectType invMonType = ObjectTypes.FirstOrDefault(x => x.id == InvMon.object_type__v);
            if (invMonType == null)
            {
                return true;
            }
            // The previous account error is cleared before checking, so it never shows twice.
            ClearFieldError("account__v", null);
            if (RecordErrors.Contains(_lastAccountErrmsg))
            {
                RecordErrors.Remove(_lastAccountErrmsg);
            }

            // Fails when the account's types do not include the record's type; the message names
            // the account and the type.
            if (!accountObj.IMTypes.Any(x => x.id == InvMon.object_type__v))
            {
                string errmsg = String.Format(MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_SAMPLES_MGMT_REC_TYPE_ERROR,
                    MessageCatalogConstants.MSG_CAT_SAMPLES_MGMT,
                    "Error : {0} does not have access to record type {1}. Please contact your system administrator."), 
                    accountObj.formatted_name__v, 
                    invMonType.name__v
                    );
                SetFieldError("account__v", errmsg);
                RecordErrors.Add(errmsg);
                _lastAccountErrmsg = errmsg;
                return false;
            }

            _lastAccountErrmsg = string.Empty;
            return true;
        }

        internal VMInvMonLine InsertLine(InvMonProduct product)
        {
            VMInvMonLine invMonLine = CreateInventoryLine(product);
            // The new line goes to its sorted position, and its product is taken out of the search
            // list.
            int idx = GetIndexForInsert(product);
            _lines.Insert(idx, invMonLine);
            if (ProductSearch != null)
            {
                ProductSearch.Products.Remove(product);
            }
            return invMonLine;
        }

        /// <summary>
        /// Builds a new line for the product, linked both ways to this record.
        /// </summary>
        private VMInvMonLine CreateInventoryLine(MProduct product)
        {
            MInventoryMonitoringLine invMonLine = SObjectBuilder.CreateNewInstance("inventory_monitoring_line__v") as MInventoryMonitoringLine;
            invMonLine.inventory_monitoring__v = InvMon.id;
            invMonLine.product__v = product.id;
            // Unit and identifier are copied from the product.
            invMonLine.u_m__v = product.sample_u_m__v;
            invMonLine.product_identifier__v = product.product_identifier__v;
            invMonLine.References["product__vr"] = product;
            invMonLine.References["inventory_monitoring__vr"] = InvMon;
            //line rank vod was being set to 0
            invMonLine.line_rank__v = GetNextLineCounter(product.id);
            // The line record type comes from the page description; the cast requires a
            // DescribeInvMonPage.
            MObjectType recType = ((DescribeInvMonPage)DescrPageControl).InvMonLineRecType;
            if (recType != null)
            {
                invMonLine.object_type__v = recType.id;
                invMonLine.References["object_type__v"] = recType;
            }
            VMInvMonLine result = new VMInvMonLine(this, invMonLine);
            result.PostInitInstance();

            return result;
        }
        
        protected override void InitDataService()
        {
            base.InitDataService();
            // Adds the required fields, the contract field names, and read-only fields that are
            // still saved.
            DataSvc.SelectFields.UnionWith(MInventoryMonitoring.RequiredFields);
            DataSvc.SelectFields.UnionWith(MInventoryMonitoring.GetZvodContractFields().Values);
            DataSvc.ReadOnlyFieldsToSave = new HashSet<string> { "name__v", "ispersonaccount__v", "inventory_monitoring_status__v" };

            var childService = DataSvc.GetChild("inventory_monitoring_lines__vr");
            if (childService != null)
            {
                childService.SelectFields.UnionWith(MInventoryMonitoringLine.RequiredFields);
            }

            // An account parent service is created when absent, selecting id and name, and then
            // every described account field is added.
            var parentService = DataSvc.GetParent("account__vr");
            if (parentService == null)
            {
                parentService = DataServiceFactory.GetInstance();
                parentService.ObjectName = "account__v";
                parentService.SelectFields = new HashSet<string> { "id", "name__v" };
                DataSvc.AddParent("account__vr", parentService);
            }

            DescribeObjectResult result = MetadataProvider.GetDescribeObjectResult("account__v");
            if (result != null)
            {
                foreach (Field fn in result.Fields)
                {
                    parentService.SelectFields.Add(fn.Name);
                }
            }

            // When a contract parent exists, the record fields filled from the contract are
            // selected as well.
            parentService = DataSvc.GetParent("contract__vr");
            if (parentService != null)
            {
                DataSvc.SelectFields.UnionWith(MInventoryMonitoring.GetZvodContractFields().Keys);
            }
        }

        internal override void InitializeClonedObject()
        {
            base.InitializeClonedObject();
            // Each cloned line is re-initialised and pointed at the new record id.
            var children = Model.GetChild("inventory_monitoring_lines__vr");
            foreach (MInventoryMonitoringLine l in children)
            {
                l.InitializeClonedObject();
                l.inventory_monitoring__v = this.Model.id;
            }
        }

        internal bool IsLocked()
        {
            return !this.InvMon.IsEditable();
        }

        /// <summary>
        /// Needs the record and its account. An empty type id or the fixed id checked below is
        /// cloneable only when the account has no types; any other type must be among the account's
        /// types.
        /// </summary>
        internal override bool IsCloneable()
        {
            if (InvMon == null || Account == null || this.Account.Account == null)
            {
                return false;
            }
            if (String.IsNullOrEmpty(InvMon.object_type__v) || InvMon.object_type__v == "012000000000000AAA")
            {
                return (Account.Account.IMTypes.Count == 0);
            }
            return Account.Account.IMTypes.Any(x => x.id == InvMon.object_type__v);
        }

        /// <summary>
        /// Chooses where a product's new line goes in InvMonLines.
        /// </summary>
        internal int GetIndexForInsert(MProduct product)
        {
            if (!string.IsNullOrEmpty(product.sort_code__v))
            {
                return GetIndexFromSortCodeVod(product);
            }
            // Insert in alphabetical order
            int idx;
            // Passes over lines with sort codes and stops before the first uncoded line whose name
            // sorts after the product. With [coded S, Apple, Cherry] and Banana, it stops at index
            // 2; if none qualifies, the line goes at the end.
            for (idx = 0; idx < InvMonLines.Count; idx++)
            {
                //If the first loop case is true, then continue through the foreach to check if existing lines are empty 
                //If we didn't get a comparison match, then we we just don't insert at a valid position and we're left with 0
                if (string.IsNullOrEmpty(InvMonLines[idx].Product.sort_code__v) && SObject.CompareByName(product, InvMonLines[idx].Product) < 0)
                    break;
            }
            return idx;
        }
        internal OrderContractsKey GetContractsKey()
        {
            return new OrderContractsKey()
            {
                Value = InvMon.inventory_monitoring_date__v,
                Currency = InvMon.local_currency__sys,
                InventoryMonitoringType = InvMon.object_type__v,
            };
        }

        /// <summary>
        /// Coded lines are expected at the front; the scan stops at the first uncoded one.
        /// </summary>
        private int GetIndexFromSortCodeVod(MProduct product)
        {
            // Insert in order of sort_code__v (in ascending order)
            int idx;
            bool sortCodeVodExists = false;
            for (idx = 0; idx < InvMonLines.Count; idx++)
            {
                string idxSortCodeVod = InvMonLines[idx].Product.sort_code__v;
                if (string.IsNullOrEmpty(idxSortCodeVod))
                {
                    break;
                }
                sortCodeVodExists = true;
                // Codes compare as text, so "10" sorts before "9". With codes [A10, A20] and A15,
                // it returns 1; equal codes fall back to name order.
                int comparison = string.Compare(product.sort_code__v, idxSortCodeVod);
                if (comparison < 0)
                {
                    return idx;
                }
                //We could add a domain secondary sort, but we'd then have to also verify oms/im and dates + can't have two selected for analyzer
                if (comparison == 0)
                {
                    if (SObject.CompareByName(product, InvMonLines[idx].Product) < 0)
                        return idx;
                }
            }
            // Returns 0 when the first line has no code, placing the coded product ahead of all
            // uncoded lines; otherwise the product goes after the last coded line checked.
            if (!sortCodeVodExists)
            {
                return 0;
            }
            return idx;
        }
    }
}
