/*
 * Holds the editable state of one discussion on a call report: the chosen product, product
 * strategy, product tactic and account tactic, plus the choice lists a view binds to. Init is
 * called after the model is assigned. It reads the discussion from Model, resolves the current
 * selections through the repositories and, in edit mode, fills each list with a leading None
 * entry. ProductUpdated and ProductStraUpdated rebuild the lists further down the chain when a
 * selection changes. GetAccountTactics and ResetAccountTactics rebuild the account tactic list
 * from the account plan of this call or its parent call, marking tactics that call objectives use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel.Activation;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using SeltaVo.Model;
using SeltaVo.Metadata;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.UIField;
using Metadata.SeltaVo.Metadata.VaultObject;


namespace SeltaVo.ViewModel.Call
{
    /// <summary>
    /// Works against the owning VMCallReport for edit mode, call details, call objectives and
    /// account data, so CallReport must be set through Init before most members are used.
    /// </summary>
    public class VMCallDiscussion : VMBase
    {
        /// <summary>
        /// The field initializer for _productControlledFields runs before this constructor body, so
        /// the list exists when PopulateProductControlledFields adds to it.
        /// </summary>
        public VMCallDiscussion()
            : base()
        {
            PopulateProductControlledFields();
        }

        /// <summary>
        /// Collects every call2_discussion__v field whose controlling field is product_map__v;
        /// these are the picklists re-filtered when the product changes. Because it is virtual and
        /// called from the constructor, an override runs before the derived class's own constructor
        /// body.
        /// </summary>
        protected virtual void PopulateProductControlledFields()
        {
            var fields = MetadataProvider.GetObjectFields("call2_discussion__v");
            foreach (Field f in fields)
            {
                if (f.ControllingField != null && f.ControllingField.Equals("product_map__v"))
                {
                    _productControlledFields.Add(f);
                }
            }
        }
        
        /// <summary>
        /// Builds a copy for a new discussion record: the model is deep-copied and given a new id,
        /// and the copy is put in Create state. Each picklist collection is rebuilt as a new
        /// ObservableCollection, so adding to or removing from one view model's lists does not
        /// affect the other's. The entries themselves, and the VMField and error values in the
        /// copied dictionaries, are the same instances in both.
        /// </summary>
        public VMCallDiscussion DeepCopy()
        {
            var copy = (VMCallDiscussion)this.MemberwiseClone();
            copy.PickListDictionary = new Dictionary<string, ObservableCollection<TortenexPicklistEntry>>();
            foreach (KeyValuePair<string, ObservableCollection<TortenexPicklistEntry>> entry in PickListDictionary)
            {
                ObservableCollection<TortenexPicklistEntry> list = new ObservableCollection<TortenexPicklistEntry>();
                copy.PickListDictionary.Add(entry.Key, list);
                foreach (TortenexPicklistEntry v in entry.Value)
                {
                    list.Add(v);
                }
            }
            // Discussion.DeepCopy fills newDiscussion by ref, and then SetNewId gives the copy its
            // own identity before the copy is bound to it.
            SObject newDiscussion = new SObject();
            this.Discussion.DeepCopy(ref newDiscussion);
            newDiscussion.SetNewId();
            copy.Model = newDiscussion;
            copy.Discussion = newDiscussion as MCallDiscussion;
            copy.Products = new ObservableCollection<MProduct>(Products);
            copy.ProductStrategies = new ObservableCollection<MProductStrategy>(ProductStrategies);
            copy.ProductTactics = new ObservableCollection<SObject>(ProductTactics);
            copy.AccountTactics = new ObservableCollection<AccountTacticComboBoxItem>(AccountTactics);
            // The combo box belongs to the view showing the source object; the copy gets its own
            // when a view attaches one.
            copy.AccountTacticControl = null;
            MProduct disccallproduct;
            // Product is resolved again from the source discussion's detail group and product, so
            // the Product setter on the copy runs. That setter writes product_map__v on the copy's
            // Discussion, which must already be assigned above.
            disccallproduct = RepoCallReports.GetCallProduct(Discussion.detail_group__v, Discussion.product__v);
            copy.Product = disccallproduct;
            copy.VMState = eObjectState.Create;
            copy.FieldErrors = new Dictionary<String, ObservableCollection<string>>(FieldErrors);
            copy.VMFields = new Dictionary<string, VMField>(VMFields);
            return copy;
        }

        public VMCallReport CallReport { get; set; }
        public MCallDiscussion Discussion { get; set; }
        public ComboBox AccountTacticControl { get; set; }

        protected IList<Field> ProductControlledFields
        {
            get
            {
                return _productControlledFields;
            }
        }

        /// <summary>
        /// Item list bound to the account tactic combo box; index 0 always holds the None item
        /// added by GetAccountTactics.
        /// </summary>
        public ObservableCollection<AccountTacticComboBoxItem> AccountTactics
        {
            get
            {
                return _accountTactics;
            }
            set
            {
                SetProperty(ref _accountTactics, value, "AccountTactics");
            }
        }

        public bool ShowAccountTacticCallObjectiveAlert
        {
            get
            {
                return _showAccountTacticCallObjectiveAlert;
            }
            set
            {
                SetProperty(ref _showAccountTacticCallObjectiveAlert, value, nameof(ShowAccountTacticCallObjectiveAlert));
            }
        }

        /// <summary>
        /// Assigning a new collection raises no change notification, unlike AccountTactics; the
        /// lists are normally changed in place.
        /// </summary>
        public ObservableCollection<MProduct> Products
        {
            get { return _products; }
            set
            {
                _products = value;
            }
        }

        public ObservableCollection<SObject> ProductTactics
        {
            get { return _productTactics; }
            set
            {
                _productTactics = value;
            }
        }

        public ObservableCollection<MProductStrategy> ProductStrategies
        {
            get { return _productStrategies; }
            set
            {
                _productStrategies = value;
            }
        }

        /// <summary>
        /// Setting a different product instance also derives Discussion.product_map__v: it takes
        /// the Value of the product_map__v picklist entry whose Label equals Product.FormattedName.
        /// The field becomes empty if there is no such picklist, the product is null, or no label
        /// matches. Discussion must be non-null before assignment.
        /// </summary>
        public virtual MProduct Product
        {
            get
            {
                return _product;
            }
            set
            {
                if (_product != value)
                {
                    _product = value;
                    if (PickListDictionary.ContainsKey("product_map__v") && Product != null)
                    {
                        // For example, if FormattedName is "X" and an entry has Label "X" with
                        // Value "x_map", product_map__v becomes "x_map". With no matching label it
                        // becomes empty.
                        Discussion.product_map__v = PickListDictionary["product_map__v"].FirstOrDefault(entry => String.Equals(entry.Label, Product.FormattedName))?.Value ?? String.Empty;
                    }
                    else
                    {
                        Discussion.product_map__v = String.Empty;
                    }
                    RaisePropertyChanged("Product");
                }
            }
        }

        /// <summary>
        /// Changing this also notifies EditableProduct, whose value depends on it.
        /// </summary>
        public bool ProductOnlyOneDiscussion
        {
            get
            {
                return _productOnlyOneDiscussion;
            }
            set
            {
                if (_productOnlyOneDiscussion != value)
                {
                    _productOnlyOneDiscussion = value;
                    RaisePropertyChanged("ProductOnlyOneDiscussion");
                    RaisePropertyChanged("EditableProduct");
                }
            }
        }

        /// <summary>
        /// Returns false only when ProductOnlyOneDiscussion is true and the call product's
        /// require_discussion__v is "yes__v". A missing call product or any other
        /// require_discussion__v value leaves the product editable. It queries the repository on
        /// every read.
        /// </summary>
        public bool EditableProduct
        {
            get
            {
                bool product_discussion_required = false;
                var callproduct = RepoCallReports.GetCallProduct(Discussion.detail_group__v, Discussion.product__v);
                if (callproduct != null && callproduct.require_discussion__v == "yes__v")
                {
                    product_discussion_required = true;
                }

                if (!_productOnlyOneDiscussion || !product_discussion_required)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public MProductStrategy ProductStrategy
        {
            get
            {
                return _productStrategy;
            }
            set
            {
                _productStrategy = value;
                RaisePropertyChanged("ProductStrategy");
            }
        }

        public SObject ProductTactic
        {
            get
            {
                return _productTactic;
            }
            set
            {
                _productTactic = value;
            }
        }

        public SObject AccountTactic
        {
            get
            {
                return _accountTactic;
            }
            set
            {
                _accountTactic = value;
            }
        }

        /// <summary>
        /// Adds detail_group__v and the select names of every call2_discussion__v field to the
        /// query, merged with UnionWith.
        /// </summary>
        protected override void InitDataService()
        {
            base.InitDataService();
            DataSvc.SelectFields.Add("detail_group__v");
            var fields = MetadataProvider.GetObjectFields("call2_discussion__v");
            foreach (global::Metadata.SeltaVo.Metadata.VaultObject.Field f in fields)
            {
                DataSvc.SelectFields.UnionWith(ToSelectFieldName(f));
            }
        }
        /// <summary>
        /// Shared sentinel shown as the None choice; it has an empty id and is compared by
        /// reference elsewhere, so the same instance is reused in every list.
        /// </summary>
        internal static MProduct productNone = new MProduct
        {
            id = String.Empty,
            name__v = MessageManager.StringNone
        };

        internal static MProductStrategy psNone = new MProductStrategy
        {
            id = String.Empty,
            name__v = MessageManager.StringNone
        };

        internal static SObject ptNone = new SObject
        {
            id = String.Empty,
            name__v = MessageManager.StringNone
        };

        /// <summary>
        /// Footer row data appended after the account tactics when any tactic is tied to a call
        /// objective; its name carries the alert text from the message catalog.
        /// </summary>
        internal static SObject atFooter = new SObject
        {
            id = String.Empty,
            name__v = MessageManager.getMessageCatalogWithDefault("TACTIC_RELATED_TO_CALL_OBJECTIVE", MessageCatalogConstants.MSG_CAT_CALLREPORT, "Tactic is related to one or more call objectives.")
        };

        /// <summary>
        /// Selects index 0 only if the list holds an item whose Data is the ptNone instance.
        /// GetAccountTactics always puts that item first.
        /// </summary>
        public void ResetAccountTacticFieldToNone()
        {
            if (AccountTacticControl != null)
            {
                if (AccountTactics.FirstOrDefault(x => x.Data == VMCallDiscussion.ptNone) != null)
                {
                    AccountTacticControl.SelectedIndex = 0;
                }
            }
        }
        /// <summary>
        /// Function to initialize a view model
        /// </summary>
        public virtual void Init(VMCallReport callReport)
        {
            // CallReport and Discussion are set first because the Product setter and the lookups
            // below read them.
            CallReport = callReport;
            
            Discussion = this.Model as MCallDiscussion;
            Product = RepoCallReports.GetCallProduct(Discussion.detail_group__v, Discussion.product__v);
            if (Product != null)
            {
                ProductStrategy = RepoProductStrategys.GetProductStrategy(Product.ProductKey, Discussion.product_strategy__v);
                if (ProductStrategy != null)
                {
                    ProductTactic = RepoProductStrategys.GetProductTactic(ProductStrategy.id, Discussion.product_tactic__v);
                }
            }
            // In child call mode the account plan comes from the parent call; otherwise it comes
            // from this call. It stays empty when neither applies, and the account tactic is then
            // left unresolved.
            String accountPlan = String.Empty;
            if (!CallReport.IsChildCallMode)
            {
                accountPlan = callReport.Call.account_plan__v;
                if (!String.IsNullOrEmpty(accountPlan))
                { 
                    AccountTactic = RepoProductStrategys.GetAccountTactic(accountPlan, Discussion.account_tactic__v);
                }
            }
            else if (CallReport.ParentVM != null)
            {
                if (!String.IsNullOrEmpty(CallReport.ParentVM.Call.account_plan__v))
                {
                    accountPlan = CallReport.ParentVM.Call.account_plan__v;
                    AccountTactic = RepoProductStrategys.GetAccountTactic(accountPlan, Discussion.account_tactic__v);
                }
            }
            // In edit mode each choice list starts with its None sentinel, followed by the
            // repository values for the current product and strategy. isNew is true for the
            // initial picklist fill.
            if (CallReport.IsEditMode())
            {
                PopulateProducts();
                GetAccountTactics(accountPlan);
                ProductStrategies.Add(psNone);
                String productKey = Discussion.ProductKey;
                if (!String.IsNullOrEmpty(productKey))
                {
                    foreach (MProductStrategy pp in RepoProductStrategys.GetProductStrategies(productKey))
                    {
                        ProductStrategies.Add(pp);
                    }
                }
                ProductTactics.Add(ptNone);
                if(!String.IsNullOrEmpty(Discussion.product_strategy__v))
                {
                    foreach (SObject tactic in RepoProductStrategys.GetProductTactics(Discussion.product_strategy__v))
                    {
                        ProductTactics.Add(tactic);
                    }
                }
                PopulateProductControlledPicklists(true);
            }
        }

        /// <summary>
        /// Lists None, then the product of each call detail on the report, in call detail order. No
        /// duplicate check is made here, unlike AddProduct.
        /// </summary>
        internal virtual void PopulateProducts()
        {
            Products.Add(productNone);
            foreach (CallDetail cd in CallReport.CallDetails)
            {
                Products.Add(cd.Product);
            }
        }

        /// <summary>
        /// Rebuilds the account tactic list and restores the selection by position rather than by
        /// item. Example: with index 2 selected and a rebuilt list of only two items, index 2 is
        /// out of range and the selection is not restored. It does nothing when no combo box is
        /// attached.
        /// </summary>
        public void ResetAccountTactics()
        {
            if(AccountTacticControl != null)
            {
                // saving current position
                int currentTacticIndex = AccountTacticControl.SelectedIndex < 0 ? 0 : AccountTacticControl.SelectedIndex;
                // Clearing is needed because GetAccountTactics only appends to the list.
                AccountTactics.Clear();
                String accountPlan = String.Empty;
                if (!CallReport.IsChildCallMode)
                {
                    accountPlan = CallReport.Call.account_plan__v;
                    
                }
                else if (CallReport.ParentVM != null && !String.IsNullOrEmpty(CallReport.ParentVM.Call.account_plan__v))
                {
                    accountPlan = CallReport.ParentVM.Call.account_plan__v;
                }
                GetAccountTactics(accountPlan);
                //if collection contain the selected value, this is the best way to make sure the choice isnt' lost
                if (AccountTacticControl != null && AccountTacticControl.Items != null && currentTacticIndex < AccountTacticControl.Items.Count)
                {
                    AccountTacticControl.SelectedItem = AccountTacticControl.Items[currentTacticIndex];
                }
            }
        }

        /// <summary>
        /// Appends the None item and then, when there is an account plan and an account, one item
        /// per repository tactic. The account id filter is passed only in child call mode, and a
        /// status filter is used only if account_tactic__v has a status__v field. Tactics used by a
        /// call objective show the alert, and one footer item is then appended.
        /// </summary>
        public void GetAccountTactics(string accountPlan)
        {
            AccountTacticComboBoxItem none = new AccountTacticComboBoxItem();
            none.Data = ptNone;
            AccountTactics.Add(none);
            if (!String.IsNullOrEmpty(accountPlan) && CallReport.Account != null)
            {
                bool tacticRelatedToCallObjective = false;
                Field accountTacticStatusField = MetadataProvider.GetObjectField("status__v", "account_tactic__v", true);
                bool statusFieldExists = accountTacticStatusField != null;
                var accountTactics = RepoProductStrategys.GetAccountTactics(accountPlan, CallReport.IsChildCallMode ? CallReport.Account.id : null, statusFieldExists);
                foreach (MAccountTactic tactic in accountTactics)
                {
                    AccountTacticComboBoxItem comboItem = new AccountTacticComboBoxItem();
                    comboItem.Data = tactic;
                    if (IsAccountTacticRelatedToCallObjective(tactic))
                    {
                        comboItem.ShowAccountTacticRelatedToCallObjectiveAlert = Microsoft.UI.Xaml.Visibility.Visible;
                        tacticRelatedToCallObjective = true;
                    }
                    AccountTactics.Add(comboItem);
                }
                if (tacticRelatedToCallObjective)
                {
                    AccountTacticComboBoxItem atFooterAlert = new AccountTacticComboBoxItem
                    {
                        IsAccountTacticFooterAlert = true,
                        ShowAccountTacticRelatedToCallObjectiveAlert = Microsoft.UI.Xaml.Visibility.Visible,
                        Data = atFooter
                    };
                    // Inserting at Count puts the footer last, after every tactic.
                    AccountTactics.Insert(AccountTactics.Count, atFooterAlert);
                }

                // if the current item is not in the available list, it is added,
                // so that the control still shows the current value
                var selectedTacticId = Discussion?.account_tactic__v;
                // When the saved account tactic is not among the loaded items, it is fetched by id
                // and inserted before the footer, or at the end if there is no footer. Example:
                // None, T1, T2, footer gives an insert index of 4 - 1 = 3.
                if (!string.IsNullOrEmpty(selectedTacticId) &&
                    AccountTactics.FirstOrDefault(x => x.Data?.id == selectedTacticId) == null)
                {
                    var currentTactic = RepoProductStrategys.GetAccountTacticById(selectedTacticId);
                    if (currentTactic != null)
                    {
                        AccountTactics.Insert(
                            AccountTactics.Count - (tacticRelatedToCallObjective ? 1 : 0),
                            new AccountTacticComboBoxItem { Data = currentTactic });
                    }
                }
            }
        }

        /// <summary>
        /// Scans the report's call objectives and returns true at the first one whose
        /// account_tactic__v equals the tactic id.
        /// </summary>
        private bool IsAccountTacticRelatedToCallObjective(MAccountTactic tactic)
        {
            foreach (VMCallObjectiveInCallReport callObjective in CallReport.CallObjectives)
            {
                if (callObjective.Objective.account_tactic__v == tactic.id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs after the discussion's product changes in edit mode. It reads the new product key,
        /// re-resolves Product (which rewrites product_map__v) and rebuilds the strategy list under
        /// None. It then resets the strategy selection and field to None and empty and re-filters
        /// the product-controlled picklists. The tactic list is not touched here.
        /// </summary>
        public void ProductUpdated()
        {
            if (CallReport.IsEditMode())
            {
                _productStrategies.Clear();
                String productKey = Discussion.ProductKey;
                Product = RepoCallReports.GetCallProduct(Discussion.detail_group__v, Discussion.product__v);
                ProductStrategies.Add(psNone);
                if (!String.IsNullOrEmpty(productKey))
                {
                    foreach (MProductStrategy pp in RepoProductStrategys.GetProductStrategies(productKey))
                    {
                        ProductStrategies.Add(pp);
                    }
                }
                ProductStrategy = psNone;
                Discussion.product_strategy__v = String.Empty;
                PopulateProductControlledPicklists(false);
            }
        }

        public void UpdateCallDiscProdReadOnly()
        {
            CallReport.UpdateCallDiscProdReadOnly();
        }

        /// <summary>
        /// Rebuilds the tactic list for the discussion's current product_strategy__v and clears the
        /// saved tactic; edit mode only.
        /// </summary>
        public void ProductStraUpdated()
        {
            if (CallReport.IsEditMode())
            {
                ProductTactics.Clear();
                ProductTactics.Add(psNone);
                if(!String.IsNullOrEmpty(Discussion.product_strategy__v))
                {
                    foreach (SObject tactic in RepoProductStrategys.GetProductTactics(Discussion.product_strategy__v))
                    {
                        ProductTactics.Add(tactic);
                    }
                }
                Discussion.product_tactic__v = String.Empty;
            }
        }

        /// <summary>
        /// Populate product-controlled fields when initialized or when product is changed
        /// </summary>
        /// <param name="isNew"></param>
        protected void PopulateProductControlledPicklists(bool isNew)
        {
            foreach(Field field in ProductControlledFields)
            {
                ResetPicklistValues(field, isNew);
            }
        }
      

        /// <summary>
        /// Uses the call2_discussion__v object; derived classes can point the lookup at another
        /// object.
        /// </summary>
        protected virtual int getControlValueIndex(object value)
        {
            return this.getControlValueIndex(value, "call2_discussion__v");
        }

        /// <summary>
        /// Returns the position of value among the active picklist values of that object's
        /// product_map__v field, matched against entry Name. It returns -1 when the field does not
        /// exist or no name matches, and 0 when value is null. Example: active names A, B, C and
        /// value "B" give 1.
        /// </summary>
        protected int getControlValueIndex(object value, string SObjName)
        {
            Field controllingField = MetadataProvider.GetObjectField(
                "product_map__v", SObjName, true);

            int idx = 0;
            if (controllingField == null)
            {
                return -1;
            }

            if (value != null)
            {
                bool found = false;
                foreach (PicklistEntry entry in controllingField.ActivePicklistValues)
                {
                    if (value.Equals(entry.Name))
                    {
                        found = true;
                        break;
                    }
                    idx = idx + 1;
               }
                if (!found)
                {
                    idx = -1;
                }
            }

            return idx;
        }

        /// <summary>
        /// Removes, for each key, the first product with that ProductKey; keys with no match are
        /// ignored.
        /// </summary>
        internal void RemoveProduct(ISet<string> keys)
        {
            
            foreach (var key in keys)
            {
                var itm = Products.FirstOrDefault(x => x.ProductKey == key);
                if(itm != null)
                {
                    Products.Remove(itm);
                }
            }
        }

        /// <summary>
        /// Adds the product only if no listed product already has its ProductKey.
        /// </summary>
        internal void AddProduct(MProduct product)
        {
            if (Products.FirstOrDefault(x => x.ProductKey == product.ProductKey) == null)
                Products.Add(product);
        }

        private bool _showAccountTacticCallObjectiveAlert;
        private MProduct _product;
        private bool _productOnlyOneDiscussion;
        private MProductStrategy _productStrategy;
        private SObject _productTactic;
        private SObject _accountTactic;
        private IList<Field> _productControlledFields = new List<Field>();
        private ObservableCollection<AccountTacticComboBoxItem> _accountTactics = new ObservableCollection<AccountTacticComboBoxItem>();

        /// <summary>
        /// This field is public, so callers can change the list without going through the Products
        /// property.
        /// </summary>
        public ObservableCollection<MProduct> _products = new ObservableCollection<MProduct>();
        private ObservableCollection<SObject> _productTactics = new ObservableCollection<SObject>();
        private ObservableCollection<MProductStrategy> _productStrategies = new ObservableCollection<MProductStrategy>();
        /// <summary>
        /// Inits a product with a productKey
        /// </summary>
        /// <param name="productKey">a productKey a detail_group_id:product_id</param>
        public void InitProduct(string productKey)
        {
            if (!String.IsNullOrWhiteSpace(productKey))
            {
                (this.Model as MCallDiscussion).ProductKey = productKey;
                var values = productKey.Split(MProduct.KeySeparator, StringSplitOptions.None);
                if (values.Length == 2)
                {
                    var calldetailproduct = RepoCallReports.GetCallProduct(values[0]);
                    if(this.Model.References.ContainsKey("detail_group__vr"))
                        this.Model.References["detail_group__vr"] = calldetailproduct;
                }
            }
        }
    }

    /// <summary>
    /// Wraps one entry of the account tactic combo box: a tactic, the None sentinel, or the footer
    /// alert row. The alert visibility defaults to Collapsed.
    /// </summary>
    public class AccountTacticComboBoxItem
    {
        public SObject Data { get; set; }
        private bool _IsAccountTacticFooterAlert = false;
        public Microsoft.UI.Xaml.Visibility ShowAccountTacticRelatedToCallObjectiveAlert
        {
            get
            {
                return _ShowAccountTacticRelatedToCallObjectiveAlert;
            }
            set
            {
                _ShowAccountTacticRelatedToCallObjectiveAlert = value;
            }
        }
        public bool IsAccountTacticFooterAlert
        {
            get
            {
                return _IsAccountTacticFooterAlert;
            }
            set
            {
                _IsAccountTacticFooterAlert = value;
            }
        }
        private Microsoft.UI.Xaml.Visibility _ShowAccountTacticRelatedToCallObjectiveAlert = Microsoft.UI.Xaml.Visibility.Collapsed;
    }
}
