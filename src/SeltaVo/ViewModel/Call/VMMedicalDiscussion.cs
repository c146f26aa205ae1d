/*
 * View model for a medical_discussion__v record attached to a call report. It extends the shared
 * call-discussion logic: it widens the fields queried, fills the product list from the call's
 * detail products, and links the record to its call on Init. It keeps product_map__v in step with
 * the chosen Product. DeepCopy builds an independent NEW-state clone with a fresh id for adding
 * another discussion.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommonServiceLocator;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using SeltaVo.ViewModel;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.ViewModel.Call
{
    public class VMMedicalDiscussion : VMCallDiscussion
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        protected override void InitDataService()
        {
            base.InitDataService();
            // detail_group__v is queried explicitly, then every metadata field of the object;
            // UnionWith merges each field's names without duplicates.
            DataSvc.SelectFields.Add("detail_group__v");
            foreach (Field field in _metadataProvider.GetObjectFields("medical_discussion__v")) {
                DataSvc.SelectFields.UnionWith(ToSelectFieldName(field));
            }
        }

        public VMMedicalDiscussion DeepCopy()
        {
            // MemberwiseClone is shallow, so the collections and model below are replaced to keep
            // the clone from sharing them with the source.
            VMMedicalDiscussion vm = MemberwiseClone() as VMMedicalDiscussion;

            // New collections are built, but the picklist entry objects are the same instances as
            // in the source.
            vm.PickListDictionary = new Dictionary<String, ObservableCollection<TortenexPicklistEntry>>();
            foreach (KeyValuePair<String, ObservableCollection<TortenexPicklistEntry>> field in PickListDictionary)
            {
                ObservableCollection<TortenexPicklistEntry> subCollection = new ObservableCollection<TortenexPicklistEntry>();
                vm.PickListDictionary.Add(field.Key, subCollection);
                foreach (TortenexPicklistEntry element in field.Value)
                {
                    subCollection.Add(element);
                }
            }

            // The record is copied and given a new id, so the clone is stored as a separate
            // record.
            SObject minstance = new SObject();
            this.Discussion.DeepCopy(ref minstance);
            minstance.SetNewId();

            vm.Model = minstance;
            vm.Discussion = minstance as MMedicalDiscussion;

            // These are new collections holding the same item objects.
            vm.Products = new ObservableCollection<MProduct>(this.Products);
            vm.ProductStrategies = new ObservableCollection<MProductStrategy>(this.ProductStrategies);
            vm.ProductTactics = new ObservableCollection<SObject>(this.ProductTactics);
            vm.AccountTactics = new ObservableCollection<AccountTacticComboBoxItem>(this.AccountTactics);
            vm.AccountTacticControl = null;

            SObject myCallProduct = new SObject();
            myCallProduct = RepoCallReports.GetCallProduct(Discussion.detail_group__v, Discussion.product__v);
            // Discussion is already the copy, so the overridden Product setter updates the copy's
            // ProductKey and product_map__v. A lookup result that is not an MProduct becomes null
            // and clears the product fields.
            vm.Product = myCallProduct as MProduct;

            vm.VMState = Metadata.eObjectState.NEW;

            // New dictionaries, but the error collections and VMField objects are shared with the
            // source.
            vm.FieldErrors = new Dictionary<string, ObservableCollection<string>>(this.FieldErrors);
            vm.VMFields = new Dictionary<string, VMField>(this.VMFields);
            return vm;
        }

        internal override void PopulateProducts()
        {
            // Clearing first lets repeated calls rebuild the list without duplicates.
            Products.Clear();
            var allProducts = CallReport.IncludeAllDetailProducts.Select(x => x.Product).ToList();
            // Sorting relies on MProduct's own default comparison.
            allProducts.Sort();
            foreach (var product in allProducts)
            {
                Products.Add(product);
            }
        }

        protected override void PopulateProductControlledFields()
        {
            foreach (var field in MetadataProvider.GetObjectFields("medical_discussion__v"))
            {
                // Only fields whose controlling field is product_map__v are collected.
                if (field.ControllingField != null && field.ControllingField.Equals("product_map__v"))
                    ProductControlledFields.Add(field);
            }
        }

        protected override int getControlValueIndex(object value)
        {
            return getControlValueIndex(value, "medical_discussion__v");
        }

        public override void Init(VMCallReport callReport)
        {
            // The base Init runs first; afterwards the discussion is tied to the call by both its
            // id and its mobile id.
            base.Init(callReport);
            (Discussion as MMedicalDiscussion).interaction__v = callReport.Call.id;
            (Discussion as MMedicalDiscussion).call2_mobile_id__v = callReport.Call.mobile_id__v;

            // The call object is cached under the interaction__vr relationship key.
            Discussion.References["interaction__vr"] = callReport.Call;


            // An existing medical event is kept; only an empty one inherits the call's.
            if (string.IsNullOrEmpty(Discussion.medical_event__v))
                Discussion.medical_event__v = callReport.Call.medical_event__v;
        }

        public override MProduct Product
        {
            get
            {
                return base.Product;
            }
            set
            {
                // The base setter runs first, so the Product read below returns the newly assigned
                // value.
                base.Product = value;

                if (Product != null)
                {
                    Discussion.ProductKey = Product.ProductKey;
                    if (PickListDictionary.ContainsKey("product_map__v"))
                    {
                        // product_map__v takes the value of the picklist entry whose label equals
                        // the product's formatted name; with no match it becomes empty.
                        Discussion.product_map__v = PickListDictionary["product_map__v"].FirstOrDefault(entry => string.Equals(entry.Label, Product.FormattedName))?.Value ?? string.Empty;
                    }
                    else
                    {
                        Discussion.product_map__v = string.Empty;
                    }
                }

                else
                {
                    // Clearing the product also clears the detail group and product map, so no
                    // stale product link remains.
                    Discussion.product__v = null;
                    Discussion.detail_group__v = null;
                    Discussion.product_map__v = String.Empty;
                }

                RaisePropertyChanged(nameof(Product));
            }
        }
    }
}
