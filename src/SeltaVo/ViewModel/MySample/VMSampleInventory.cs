/*
 * Runs the screen for one sample inventory record and its item lines, held in an observable
 * collection that the grid binds to. After the base setup, the record's state decides the path: in
 * edit the stored lines are loaded, and in new the header gets defaults and one line is built per
 * active sample lot. In view or cloned state only the expected quantities on the model's lines are
 * refreshed. In both edit and new, the expected quantity comes from the matching active lot's
 * CalculatedQuantity, and initColumns reads field metadata to set each column's label, visibility
 * and width. Sort, Validate and DoSave then work on that same collection, and saving sends the
 * header together with its sample_inventory__vr child lines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View;
using DataObject = SeltaVo.Model.SObject;
using NotificationObject = Tortenex.CrmDesktop.Common.NotificationObject;
using SeltaVo.Repository;
using SeltaVo.Sync.AutoSyncMerge;
using System.Collections.ObjectModel;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Metadata;
using SeltaVo.View.Controls;

namespace SeltaVo.ViewModel.MySample
{
    /// <summary>
    /// Each grid column has a group of bindable properties: a label, a GridLength width, a
    /// visibility flag and a pair of sort-arrow flags. initColumns sets the first three and
    /// setSortIndicator sets the sort flags.
    /// </summary>
    public class VMSampleInventory:VMBase
    {
        /// <summary>
        /// The collection behind SampleInvItems. loadLines and initLines fill it through
        /// InsertByOrder, and Sort clears and refills this same instance, so bound views keep
        /// following it.
        /// </summary>
        private ObservableCollection<MSampleInventoryItem> _sampleInveItems = [];
        private RelayCommand _commandsign__v;
        /// <summary>
        /// Uses an as-cast, so it returns null when Model is null or is not an MSampleInventory.
        /// </summary>
        public MSampleInventory SampleInv { get { return this.Model as MSampleInventory; } }
        public ObservableCollection<MSampleInventoryItem> SampleInvItems
        {
            get
            {
                return _sampleInveItems;
            }
        }

        /// <summary>
        /// Created on first read and kept in _commandsign__v, so every binding gets the same
        /// command instance.
        /// </summary>
        public RelayCommand Commandsign__v
        { 
          get 
            {
              if (_commandsign__v == null)
                  _commandsign__v = new RelayCommand(() =>
                  {
                  });
              return _commandsign__v;
            }
        }
        #region Binding properties
        /// <summary>
        /// Starts as an empty string, while the other labels stay null until initColumns finds
        /// their field. SetProperty raises a change notice only when the new value differs from the
        /// old one.
        /// </summary>
        private string _labelName = string.Empty;
        public string LabelName
        {
            get
            {
                return _labelName;
            }
            set
            {
                SetProperty(ref _labelName, value);
            }
        }
        /// <summary>
        /// Set by initColumns to a star width when the sample__v field exists, or to zero pixels
        /// when it does not.
        /// </summary>
        private GridLength _colSampleNameWidth;
        public GridLength ColSampleNameWidth
        {
            get => _colSampleNameWidth;
            set
            {
                SetProperty(ref _colSampleNameWidth, value);
            }
        }
        private bool _showName;
        public bool ShowName
        {
            get
            {
                return _showName;
            }
            set
            {
                SetProperty(ref _showName, value);
            }
        }
        /// <summary>
        /// This flag and IsSortDescendingName are always set as a pair by setSortIndicator, so
        /// after a sort at most one of them is true.
        /// </summary>
        private bool _isSortAscendingName;
        public bool IsSortAscendingName
        {
            get
            {
                return _isSortAscendingName;
            }
            set
            {
                SetProperty(ref _isSortAscendingName, value);
            }
        }
        private bool _isSortDescendingName;
        public bool IsSortDescendingName
        {
            get
            {
                return _isSortDescendingName;
            }
            set
            {
                SetProperty(ref _isSortDescendingName, value);
            }
        }
        /// <summary>
        /// Label, width and flags for the lot__v column; they follow the same rules as the sample
        /// name group above.
        /// </summary>
        private string _labelSampleLot;
        public string LabelSampleLot
        {
            get
            {
                return _labelSampleLot;
            }
            set
            {
                SetProperty(ref _labelSampleLot, value);
            }
        }
        private GridLength _colLotWidth;
        public GridLength ColSampleLotWidth
        {
            get => _colLotWidth;
            set
            {
                SetProperty(ref _colLotWidth, value);
            }
        }
        private bool _showSampleLot;
        public bool ShowSampleLot
        {
            get
            {
                return _showSampleLot;
            }
            set
            {
                SetProperty(ref _showSampleLot, value);
            }
        }
        private bool _isSortAscendingSampleLot;
        public bool IsSortAscendingSampleLot
        {
            get
            {
                return _isSortAscendingSampleLot;
            }
            set
            {
                SetProperty(ref _isSortAscendingSampleLot, value);
            }
        }
        private bool _isSortDescendingSampleLot;
        public bool IsSortDescendingSampleLot
        {
            get
            {
                return _isSortDescendingSampleLot;
            }
            set
            {
                SetProperty(ref _isSortDescendingSampleLot, value);
            }
        }
        /// <summary>
        /// Label, width and flags for the expiration_date__v column.
        /// </summary>
        private string _labelExpDate;
        public string LabelExpDate
        {
            get
            {
                return _labelExpDate;
            }
            set
            {
                SetProperty(ref _labelExpDate, value);
            }
        }
        private GridLength _colExpDateWidth;
        public GridLength ColExpDateWidth
        {
            get => _colExpDateWidth;
            set
            {
                SetProperty(ref _colExpDateWidth, value);
            }
        }
        private bool _showExpDate;
        public bool ShowExpDate
        {
            get
            {
                return _showExpDate;
            }
            set
            {
                SetProperty(ref _showExpDate, value);
            }
        }
        private bool _isSortAscendingExpDate;
        public bool IsSortAscendingExpDate
        {
            get
            {
                return _isSortAscendingExpDate;
            }
            set
            {
                SetProperty(ref _isSortAscendingExpDate, value);
            }
        }
        private bool _isSortDescendingExpDate;
        public bool IsSortDescendingExpDate
        {
            get
            {
                return _isSortDescendingExpDate;
            }
            set
            {
                SetProperty(ref _isSortDescendingExpDate, value);
            }
        }
        /// <summary>
        /// Label, width and flags for the u_m__v column.
        /// </summary>
        private string _labelUM;
        public string LabelUM
        {
            get
            {
                return _labelUM;
            }
            set
            {
                SetProperty(ref _labelUM, value);
            }
        }
        private GridLength _colUMWidth;
        public GridLength ColUMWidth
        {
            get => _colUMWidth;
            set
            {
                SetProperty(ref _colUMWidth, value);
            }
        }
        private bool _showUM;
        public bool ShowUM
        {
            get
            {
                return _showUM;
            }
            set
            {
                SetProperty(ref _showUM, value);
            }
        }
        private bool _isSortAscendingUM;
        public bool IsSortAscendingUM
        {
            get
            {
                return _isSortAscendingUM;
            }
            set
            {
                SetProperty(ref _isSortAscendingUM, value);
            }
        }
        private bool _isSortDescendingUM;
        public bool IsSortDescendingUM
        {
            get
            {
                return _isSortDescendingUM;
            }
            set
            {
                SetProperty(ref _isSortDescendingUM, value);
            }
        }
        /// <summary>
        /// Label, width and flags for the count__v column.
        /// </summary>
        private string _labelCount;
        public string LabelCount
        {
            get
            {
                return _labelCount;
            }
            set
            {
                SetProperty(ref _labelCount, value);
            }
        }
        private GridLength _colCountWidth;
        public GridLength ColCountWidth
        {
            get => _colCountWidth;
            set
            {
                SetProperty(ref _colCountWidth, value);
            }
        }
        private bool _showCount;
        public bool ShowCount
        {
            get
            {
                return _showCount;
            }
            set
            {
                SetProperty(ref _showCount, value);
            }
        }
        private bool _isSortAscendingCount;
        public bool IsSortAscendingCount
        {
            get
            {
                return _isSortAscendingCount;
            }
            set
            {
                SetProperty(ref _isSortAscendingCount, value);
            }
        }
        private bool _isSortDescendingCount;
        public bool IsSortDescendingCount
        {
            get
            {
                return _isSortDescendingCount;
            }
            set
            {
                SetProperty(ref _isSortDescendingCount, value);
            }
        }
        /// <summary>
        /// Label, width and flags for the expected_quantity__v column. Unlike the other columns, it
        /// also needs the field to be on the item view layout before it is shown.
        /// </summary>
        private string _labelExpectedQuantity;
        public string LabelExpectedQuantity
        {
            get
            {
                return _labelExpectedQuantity;
            }
            set
            {
                SetProperty(ref _labelExpectedQuantity, value);
            }
        }
        private GridLength _colExpQuantityWidth;
        public GridLength ColExpQuantityWidth
        {
            get => _colExpQuantityWidth;
            set
            {
                SetProperty(ref _colExpQuantityWidth, value);
            }
        }
        private bool _showExpectedQuantity;
        public bool ShowExpectedQuantity
        {
            get
            {
                return _showExpectedQuantity;
            }
            set
            {
                SetProperty(ref _showExpectedQuantity, value);
            }
        }
        private bool _isSortAscendingExpectedQuantity;
        public bool IsSortAscendingExpectedQuantity
        {
            get
            {
                return _isSortAscendingExpectedQuantity;
            }
            set
            {
                SetProperty(ref _isSortAscendingExpectedQuantity, value);
            }
        }
        private bool _isSortDescendingExpectedQuantity;
        public bool IsSortDescendingExpectedQuantity
        {
            get
            {
                return _isSortDescendingExpectedQuantity;
            }
            set
            {
                SetProperty(ref _isSortDescendingExpectedQuantity, value);
            }
        }
        /// <summary>
        /// Label, width and flags for the difference__v column. It is shown whenever the field
        /// exists, whatever the layout says.
        /// </summary>
        private string _labelDifference;
        public string LabelDifference
        {
            get
            {
                return _labelDifference;
            }
            set
            {
                SetProperty(ref _labelDifference, value);
            }
        }
        private GridLength _colDifferenceWidth;
        public GridLength ColDifferenceWidth
        {
            get => _colDifferenceWidth;
            set
            {
                SetProperty(ref _colDifferenceWidth, value);
            }
        }
        private bool _showDifference;
        public bool ShowDifference
        {
            get
            {
                return _showDifference;
            }
            set
            {
                SetProperty(ref _showDifference, value);
            }
        }
        private bool _isSortAscendingDifference;
        public bool IsSortAscendingDifference
        {
            get
            {
                return _isSortAscendingDifference;
            }
            set
            {
                SetProperty(ref _isSortAscendingDifference, value);
            }
        }
        private bool _isSortDescendingDifference;
        public bool IsSortDescendingDifference
        {
            get
            {
                return _isSortDescendingDifference;
            }
            set
            {
                SetProperty(ref _isSortDescendingDifference, value);
            }
        }
        #endregion

        /// <summary>
        /// A cache of the active sample lots, loaded from RepoSampleLots on first read and then
        /// reused by loadLines, initLines and modifyLines. It is not refreshed for the life of this
        /// view model. If the repository returns null, the getter asks again on the next read.
        /// </summary>
        private IList<MSampleLot> _allActivesSampleLots;
        internal IList<MSampleLot> AllActiveSampleLots
        {
            get
            {
                if (_allActivesSampleLots == null)
                {
                    _allActivesSampleLots = RepoSampleLots.GetSampleLots();
                }
                return _allActivesSampleLots;
            }
        }

        /// <summary>
        /// View and cloned records only get their expected quantities refreshed here, and
        /// SampleInvItems is not filled on this path. Edit and new records are set up later, in
        /// PostInitInstance.
        /// </summary>
        internal override void InitInstance(Dictionary<string, object> initParams)
        {
            base.InitInstance(initParams);

            if ((VMState == SeltaVo.Metadata.eObjectState.eView || VMState == SeltaVo.Metadata.eObjectState.eCloned) )
            {
                modifyLines();
            }
        }

        /// <summary>
        /// In view mode, the record is first re-read by id to check that it can still be edited. If
        /// it is missing or locked, the merge status is restored and a page-refresh message is
        /// shown, and nothing is saved.
        /// </summary>
        protected override void SubmitAction()
        {
            // perform merge check on all submits
            if (IsViewMode())
            {
                // Merge status is turned off before the check. The early-return path sets it back
                // from the current navigation's merge status, while the submit path leaves it off.
                CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
                DataObject obj = DataServiceUtils.GetObjectFromId(SObjectName, Model.id);
                if (obj == null || !obj.IsEditable())
                {
                    CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
                    MessageUtils.DisplayPageRefreshNeeded(SObjectName + " Submission");
                    return;
                }
            }

            // This runs on every path that gets here, so in view mode the merge status is set to
            // false a second time before saving.
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
            // CommandName is set to Submit before Save is called, so Save runs with the submit
            // command in place.
            CommandName = KnownCommand.Submit;
            Save(true, true);
        }

        /// <summary>
        /// Edit loads the stored lines and then builds the columns. New fills the header defaults
        /// and builds one line per active lot. Any other state sets neither lines nor columns here.
        /// </summary>
        internal override void PostInitInstance()
        {
            base.PostInitInstance();
            if (VMState == SeltaVo.Metadata.eObjectState.eEdit) //edit
            {
                IsSaveEnabled = true;
                IsSubmitEnabled = true;

                loadLines();
                initColumns();
            }
            else if (VMState == SeltaVo.Metadata.eObjectState.eNew)//new
            {
                IsSaveEnabled = true;
                IsSubmitEnabled = true;

                InitNewInventory();

                // When the item object is not creatable or has no metadata, no lines are built.
                // Validate then reports missing items unless no_sample_lots__v is set.
                var objDesc = MetadataProvider.GetDescribeObjectResult("sample_inventory_item__v");
                if (objDesc != null && objDesc.Creatable)
                {
                    initLines();
                    // Columns are set up only when at least one line was built. If none were, the
                    // column labels, flags and widths keep their initial values.
                    if (SampleInvItems.Count() > 0)
                    {
                        initColumns();
                    }
                }
            }

        }

        /// <summary>
        /// Sets the header defaults for a new inventory: the status saved__v, the current user's id
        /// (null when there is no user info), and the local current time as the from-date.
        /// </summary>
        private void InitNewInventory()
        {
            SampleInv.sample_inventory_status__v = "saved__v";
            SampleInv.inventory_for__v = MetadataProvider.GetUserInfo()?.userId;
            SampleInv.inventory_from_date__v = DateTime.Now;
            var objDes = MetadataProvider.GetDescribeObjectResult("sample_inventory__v");

            // The previous inventory time is copied only when the header object's metadata has
            // that field; if objDes is null, this whole step is skipped. Example: with two earlier
            // inventories timed t1 < t2, MaxBy picks the one at t2 and copies t2. With no earlier
            // inventories, MaxBy yields null and the field stays unset.
            Field previousInventoryDateField = objDes?.Fields.FirstOrDefault(f => f.Name == "previous_inventory_date_time__v");
            if(previousInventoryDateField != null)
            {
                var retSampleInvs = RepoSampleLots.GetSampleInv();
                var lastSampleInv = retSampleInvs.MaxBy(i => i.inventory_date_time__v);
                if (lastSampleInv != null )
                {
                    SampleInv.previous_inventory_date_time__v = lastSampleInv.inventory_date_time__v;
                }
            }
        }

        /// <summary>
        /// Every shown column gets the same star value, adjWidth, and every hidden column gets zero
        /// pixels and a false Show flag. Its label is left as it was. Because star sizes are
        /// relative, the shown columns end up sharing the width evenly among themselves.
        /// </summary>
        private void initColumns()
        {
            // adjWidth depends only on how many of the two optional columns, expected quantity and
            // difference, are shown.
            double adjWidth = 0;
            var f = MetadataProvider.GetObjectField("expected_quantity__v", "sample_inventory_item__v");
            // Expected quantity needs both the field and its place on the view layout. If either
            // is missing, the column is hidden.
            if (f != null && MetadataProvider.IsFieldOnViewLayout("sample_inventory_item__v", null, "expected_quantity__v"))
            {
                this.LabelExpectedQuantity = f.Label;
                this.ShowExpectedQuantity = true;
            }
            else
            {
                ColExpQuantityWidth = new GridLength(0.0, GridUnitType.Pixel);
                this.ShowExpectedQuantity = false;
            }
            var fDif = MetadataProvider.GetObjectField("difference__v", "sample_inventory_item__v");
            if (fDif != null)
            {
                this.LabelDifference = fDif.Label;
                this.ShowDifference = true;
            }
            else
            {
                ColDifferenceWidth = new GridLength(0.0, GridUnitType.Pixel);
                this.ShowDifference = false;
            }

            // Example: both optional columns shown gives 14 star, neither gives 20 star, and
            // exactly one gives 16 star. So with all seven fields present, each of the seven
            // columns is 14 star.
            if (this.ShowExpectedQuantity && this.ShowDifference)
            {
                adjWidth = 14;
            }
            else if (!this.ShowExpectedQuantity && !this.ShowDifference)
            {
                adjWidth = 20;
            }
            else
            {
                adjWidth = 16;
            }
            // The earlier zero-pixel widths are kept for hidden optional columns; only the shown
            // ones are given adjWidth here.
            if (this.ShowExpectedQuantity)
            {
                ColExpQuantityWidth = new GridLength(adjWidth, GridUnitType.Star);
            }
            if (this.ShowDifference)
            {
                ColDifferenceWidth = new GridLength(adjWidth, GridUnitType.Star);
            }


            // The remaining five columns need only their field to exist. Each one gets adjWidth or
            // zero pixels in the same way.
            var fName = MetadataProvider.GetObjectField("sample__v", "sample_inventory_item__v");
            if (fName == null)
            {
                ColSampleNameWidth = new GridLength(0.0, GridUnitType.Pixel);
                this.ShowName = false;
            }
            else
            {
                ColSampleNameWidth = new GridLength(adjWidth, GridUnitType.Star);
                this.LabelName = fName.Label;
                this.ShowName = true;
            }
            var fLot = MetadataProvider.GetObjectField("lot__v", "sample_inventory_item__v");
            if (fLot == null)
            {
                ColSampleLotWidth = new GridLength(0.0, GridUnitType.Pixel);
                this.ShowSampleLot = false;
            }
            else
            {
                ColSampleLotWidth = new GridLength(adjWidth, GridUnitType.Star);
                this.LabelSampleLot = fLot.Label;
                this.ShowSampleLot = true;
            }

            var fExp = MetadataProvider.GetObjectField("expiration_date__v", "sample_inventory_item__v");
            if (fExp == null)
            {
                ColExpDateWidth = new GridLength(0.0, GridUnitType.Pixel);
                this.ShowExpDate = false;
            }
            else
            {
                ColExpDateWidth = new GridLength(adjWidth, GridUnitType.Star);
                this.LabelExpDate = fExp.Label;
                this.ShowExpDate = true;
            }
            var fUm = MetadataProvider.GetObjectField("u_m__v", "sample_inventory_item__v");
            if (fUm == null)
            {
                ColUMWidth = new GridLength(0.0, GridUnitType.Pixel);
                this.ShowUM = false;
            }
            else
            {
                ColUMWidth = new GridLength(adjWidth, GridUnitType.Star);
                this.LabelUM = fUm.Label;
                this.ShowUM = true;
            }
            var fCount = MetadataProvider.GetObjectField("count__v", "sample_inventory_item__v");
            if (fCount == null)
            {
                ColCountWidth = new GridLength(0.0, GridUnitType.Pixel);
                this.ShowCount = false;
            }
            else
            {
                ColCountWidth = new GridLength(adjWidth, GridUnitType.Star);
                this.LabelCount = fCount.Label;
                this.ShowCount = true;
            }
        }

        /// <summary>
        /// Edit path. Each stored child line is linked back to the header, all products are fetched
        /// in one repository call, and each line is then given its product and expected quantity
        /// before it is added to SampleInvItems.
        /// </summary>
        private void loadLines()
        {
            var lines = Model.GetChild("sample_inventory__vr");
            HashSet<string> sampleIds = new HashSet<string>();
            List<MSampleInventoryItem> samples = new List<MSampleInventoryItem>();
            //Load Sample inventory item
            if (lines != null)
            {
                foreach (var line in lines)
                {
                    var item = line as MSampleInventoryItem;
                    // Each line's sample_inventory__vr reference is pointed at the current header
                    // instance.
                    line.References["sample_inventory__vr"] = SampleInv;
                    samples.Add(item);
                    // The HashSet drops repeated sample names, so each product is asked for only
                    // once however many lots share it.
                    sampleIds.Add(item.sample__v);
                }
                var sampleProducts = RepoSampleLots.getSampleProductsByNames(sampleIds);

                foreach (var item in samples)
                {
                    // A line whose sample has no entry in the product map is still shown; it just
                    // gets no Product.
                    if (sampleProducts.ContainsKey(item.sample__v))
                    {
                        item.Product = sampleProducts[item.sample__v];
                    }
                    // The first active lot with the same sample__v and lot name is used. A line
                    // with no matching lot keeps the expected_quantity__v it was loaded with.
                    var sampleLot = AllActiveSampleLots.FirstOrDefault(x => x.sample__v == item.sample__v && x.name__v == item.lot__v);
                    if (sampleLot != null)
                    {
                        item.expected_quantity__v = sampleLot.CalculatedQuantity;
                    }
                    _sampleInveItems.InsertByOrder(item);
                }
            }
        }

        /// <summary>
        /// New path. One item is built from each active lot, with the products for every lot's
        /// sample fetched in a single call. Kept items go both into the grid collection and into
        /// the model's child list, which DoSave sends.
        /// </summary>
        private void initLines()
        {
            // When the header has no child list here, the built items appear in the grid only and
            // are not added to the model.
            var lines = SampleInv.GetChild("sample_inventory__vr");
            
            var sampleProducts = RepoSampleLots.getSampleProductsByNames(AllActiveSampleLots.Select(x => x.sample__v));

            var virtualLotSampleTypes = TortenexSettings.VirtualLotSampleTypes();
            foreach (var sampleLot in AllActiveSampleLots)
            {
                var sampleInvItem = sampleLot.ToSampleInvItem(SObjectId);
                // Items are filtered only when they have a sample name and a non-null product.
                // Items without either are kept.
                if (!string.IsNullOrEmpty(sampleInvItem.sample__v)
                    && sampleProducts.ContainsKey(sampleInvItem.sample__v)
                    && sampleProducts[sampleInvItem.sample__v] != null)
                {
                    sampleInvItem.Product = sampleProducts[sampleInvItem.sample__v];
                    // Example: a lot named No_Lot_vod whose product type is not in
                    // VirtualLotSampleTypes is skipped, while the same lot is kept if its type is
                    // in that list. Any product whose type is brc__v is skipped, whatever its lot.
                    if (sampleInvItem.Product.product_type__v == "brc__v" || (sampleInvItem.lot__v == "No_Lot_vod" && !virtualLotSampleTypes.Contains(sampleInvItem.Product.product_type__v)))
                    {
                        continue;
                    }
                }
                _sampleInveItems.InsertByOrder(sampleInvItem);
                if (lines != null)
                {
                    lines.Add(sampleInvItem);
                }
            }
        }

        /// <summary>
        /// Sets each model line's expected_quantity__v from its matching active lot, matched the
        /// same way as in loadLines. Lines with no match keep their value, and the grid collection
        /// is not touched.
        /// </summary>
        private void modifyLines()
        {
            var lines = Model.GetChild("sample_inventory__vr");
            if (lines != null)
            {

                foreach (var line in lines)
                {
                    var item = line as MSampleInventoryItem;
                    var sampleLot = AllActiveSampleLots.FirstOrDefault(x => x.sample__v == item.sample__v && x.name__v == item.lot__v);
                    if (sampleLot != null)
                    {
                        item.expected_quantity__v = sampleLot.CalculatedQuantity;
                    }
                }
            }
        }


        /// <summary>
        /// Registers the item data service under the sample_inventory__vr relationship if none
        /// exists yet. It then adds the item's properties to that service's select list, so the
        /// child lines are fetched along with the header.
        /// </summary>
        protected override void InitDataService()
        {
            base.InitDataService();

            if (DataSvc.GetChild(HelperRelationshipName.sample_inventory__vr) == null)
            {
                var inventoryDataService  = DataServiceFactory.GetInstance();
                inventoryDataService.ObjectName = "sample_inventory_item__v";
                inventoryDataService.ResultType = typeof(MSampleInventoryItem);
                DataSvc.AddChild(HelperRelationshipName.sample_inventory__vr, inventoryDataService);
            }
            var inventoryItemDataSvc = DataSvc.GetChild(HelperRelationshipName.sample_inventory__vr);

            // An existing child service is kept as it is, and its select list is only added to.
            // Because the select list is a HashSet, repeated calls add no duplicates.
            if (inventoryItemDataSvc != null)
            {
                if (inventoryItemDataSvc.SelectFields == null)
                {
                    inventoryItemDataSvc.SelectFields = new HashSet<string>();
                }
                // DeclaredProperties covers only properties declared on MSampleInventoryItem
                // itself, including non-public ones, and leaves out inherited ones.
                foreach (var pInfo in typeof(MSampleInventoryItem).GetTypeInfo().DeclaredProperties)
                {
                    inventoryItemDataSvc.SelectFields.Add(pInfo.Name);
                }
            }

        }

        /// <summary>
        /// The sort arrows are updated even when the list is empty. Items are sorted in a copy,
        /// which then replaces the contents of the same collection, so bound views get a reset
        /// followed by one add per item.
        /// </summary>
        internal void Sort(string sortFieldName, bool ascending)
        {
            this.setSortIndicator(sortFieldName, ascending);
            if (this.SampleInvItems.Count != 0)
            {
                var items = SampleInvItems.ToList();
                // The comparer is built from the model type of sample_inventory__v and the given
                // field name. List.Sort is not stable, so items with equal keys may change their
                // relative order.
                items.Sort(new RelatedListComparer(SObjectBuilder.GetModelType("sample_inventory__v"), sortFieldName, ascending, null));
                SampleInvItems.Clear();
                foreach (var item in items)
                {
                    SampleInvItems.Add(item);
                }
            }

        }

        /// <summary>
        /// Clears every flag, then sets the ascending and descending pair for the one sorted
        /// column. Example: ("count__v", false) leaves only IsSortDescendingCount true. An unknown
        /// field name leaves all flags false.
        /// </summary>
        private void setSortIndicator(string sortFieldName, bool ascending)
        {
            ClearIndicator();
            switch (sortFieldName)
            {
                case "lot__v":
                    IsSortAscendingSampleLot = ascending;
                    IsSortDescendingSampleLot = !ascending;
                    break;
                case "expiration_date__v":
                    IsSortAscendingExpDate = ascending;
                    IsSortDescendingExpDate = !ascending;
                    break;
                case "u_m__v":
                    IsSortAscendingUM = ascending;
                    IsSortDescendingUM = !ascending;
                    break;
                case "sample__v":
                    IsSortAscendingName = ascending;
                    IsSortDescendingName = !ascending;
                    break;
                case "count__v":
                    IsSortAscendingCount = ascending;
                    IsSortDescendingCount = !ascending;
                    break;
                case "expected_quantity__v":
                    IsSortAscendingExpectedQuantity = ascending;
                    IsSortDescendingExpectedQuantity = !ascending;
                    break;
                case "difference__v":
                    IsSortAscendingDifference = ascending;
                    IsSortDescendingDifference = !ascending;
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Resets all fourteen sort flags, seven ascending and seven descending, so only the column
        /// set afterwards shows an arrow.
        /// </summary>
        private void ClearIndicator()
        {
            this.IsSortAscendingSampleLot = false;
            this.IsSortAscendingName = false;
            this.IsSortAscendingExpDate = false;
            this.IsSortAscendingUM = false;
            this.IsSortAscendingCount = false;
            this.IsSortAscendingExpectedQuantity = false;
            this.IsSortAscendingDifference = false;

            this.IsSortDescendingSampleLot = false;
            this.IsSortDescendingName = false;
            this.IsSortDescendingExpDate = false;
            this.IsSortDescendingUM = false;
            this.IsSortDescendingCount = false;
            this.IsSortDescendingExpectedQuantity = false;
            this.IsSortDescendingDifference = false;
        }

        /// <summary>
        /// Only the item relationship is saved along with the header; DoSave passes this set to
        /// DataSvc.Save.
        /// </summary>
        protected override ISet<string> RelatedChildrenToSave()
        {
            return new HashSet<string> { HelperRelationshipName.sample_inventory__vr };
        }

        /// <summary>
        /// The result of the base check is not used directly. The return value is true only when
        /// RecordErrors is empty after both the base check and the item check below.
        /// </summary>
        public override bool Validate(bool usePageLayout = false, bool useCloneValidation = true)
        {
            base.Validate(usePageLayout, true);
            // Example: with zero items and no_sample_lots__v false, the error is set on that field
            // and added to RecordErrors. The case-insensitive contains check stops repeated
            // validations from adding it more than once.
            if (SampleInvItems.Count == 0 && !SampleInv.no_sample_lots__v)
            {
                var error = MessageManager.getMessageCatalogWithDefault("ERR_NO_ITEMS", MessageCatalogConstants.MSG_CAT_SAMPLES_MGMT, "Error - No Inventory Items");
                SetFieldError("no_sample_lots__v", error);
                if (!this.RecordErrors.Any(e => e.Contains(error, StringComparison.OrdinalIgnoreCase)))
                {
                    RecordErrors.Add(error);
                }
            }

            return this.RecordErrors.Count == 0; ;
        }

        /// <summary>
        /// The status is reset to saved__v and the header is marked changed when any item changed;
        /// the loop stops at the first changed item found. During clone validation it returns true
        /// without saving. Otherwise it saves the header with its item lines and auto-sends only
        /// when the save succeeded and allowAutoSend is true.
        /// </summary>
        public override bool DoSave(bool allowAutoSend = true)
        {
            SampleInv.sample_inventory_status__v = "saved__v";
            foreach (var item in SampleInvItems)
            {
                if (item.IsChanged_vod)
                {
                    SampleInv.IsChanged_vod = true;
                    break;
                }
            }

            if (this.InCloneValidation) return true;

            var result = DataSvc.Save(SampleInv, RelatedChildrenToSave());
            if (result && allowAutoSend)
            {
                base.AutoSendSave();
            }

            return result;
        }

    }
}
