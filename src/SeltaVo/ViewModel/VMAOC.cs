/*
 * View model for one content acknowledgement record and its item lines. InitDataService describes
 * the query: the record's own properties, its account parent, and its items as MAOCItem with
 * product and account parents. PostInitInstance then takes the account from the loaded reference
 * and wraps each item in a VMAOCItem. Signing opens the signature page. SaveSign and
 * ClearSignature both persist through DoSave, which saves the record with its items and may
 * trigger auto-send.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using SeltaVo.Constants;
using SeltaVo.Localization;
using SeltaVo.Logging;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.AOC;
using SeltaVo.Repository;
using SeltaVo.View.AOC;
using SeltaVo.ViewModel.AOC;
using Windows.UI.Popups;

namespace SeltaVo.ViewModel
{
    public class VMAOC : VMBase
    {
        RelayCommand _commandsign__v;

        public MAccount Account { get; set; }

        public MContentAcknowledgement AOC => Model as MContentAcknowledgement;

        ObservableCollection<VMAOCItem> _AOCItems = new ObservableCollection<VMAOCItem>();
        public ObservableCollection<VMAOCItem> AOCItems { get { return _AOCItems; } }

        /// <summary>
        /// Created on first access and cached. Executing it opens the signature page with a
        /// VMAOCSignature built from a one-item list holding this record. It can execute only while
        /// the status is not completed__v, so a null or empty status allows signing.
        /// </summary>
        public RelayCommand Commandsign__v => _commandsign__v ?? (_commandsign__v = new RelayCommand(
            () =>
            {
                var vmSignature = new VMAOCSignature(new List<VMAOC> { this }, 1);
                vmSignature.SkipNavigationDateCheck = true;
                NavigationService.Navigate(typeof(AOCSignaturePage), vmSignature);
            },
            () =>
            {
                if (!string.IsNullOrEmpty(AOC.content_acknowledgement_status__v) && AOC.content_acknowledgement_status__v.Equals("completed__v"))
                {
                    return false;
                }
                return true;
            }
            )
        );

        public RelatedlistSortCmdParam RelatedlistSortCmdParam { get; set; }

        internal override void PostInitInstance()
        {
            base.PostInitInstance();
            // Pull account from reference if not set.
            if (Account == null && AOC.References.ContainsKey("account__vr"))
            {
                Account = AOC.References["account__vr"] as MAccount;
            }
            // Runs after base.PostInitInstance, since it reads the loaded child items of Model.
            loadlines();
        }

        private void loadlines()
        {
            // Null when no items were loaded, in which case AOCItems stays empty.
            List<SObject> aocItems = this.Model.GetChild("content_acknowledgement_items__vr");
            String manufacturerLabel = MetadataProvider.GetObjectFieldLabel("manufacturer__v", "product__v", "Manufacturer");
            string distributoredBy = TabletMessageManager.GetDistributedByMessage();
            string shipQuantityLabel = MetadataProvider.GetObjectFieldLabel("ship_quantity__v", "content_acknowledgement_item__v", "Ship Quantity");
            string receivedQuantityLabel = MetadataProvider.GetObjectFieldLabel("received_quantity__v", "content_acknowledgement_item__v", "Received Quantity");

            if (aocItems != null)
            {
                foreach (var aocItem in aocItems)
                {
                    MAOCItem item = aocItem as MAOCItem;
                    // Each item gets a reference back to this record before its view model is
                    // built. PostInitInstance is then called on the item view model before
                    // InitSampleInfo.
                    item.References["content_acknowledgement__vr"] = AOC;
                    VMAOCItem vm_aocItem = new VMAOCItem(this, item);
                    vm_aocItem.PostInitInstance();
                    vm_aocItem.InitSampleInfo(manufacturerLabel, distributoredBy, shipQuantityLabel, receivedQuantityLabel);
                    _AOCItems.Add(vm_aocItem);
                }
            }
        }

        protected override void InitDataService()
        {
            base.InitDataService();
            // DeclaredProperties lists only properties declared on MContentAcknowledgement itself,
            // not inherited ones. Each property name is selected as a field.
            var fields = typeof(MContentAcknowledgement).GetTypeInfo().DeclaredProperties;
            foreach (var field in fields)
            {
                DataSvc.SelectFields.Add(field.Name);
            }
            // Reuses an account parent already present if there is one, otherwise adds one. Either
            // way, its fields are replaced with ConstantsAPI.AccountFields.
            var account = DataSvc.GetParent("account__vr");
            if (account == null)
            {
                account = DataServiceFactory.GetInstance();
                account.ObjectName = "account__v";
                DataSvc.AddParent("account__vr", account);
            }
            account.SelectFields = ConstantsAPI.AccountFields;

            var child_items = DataServiceFactory.GetInstance();
            child_items.ObjectName = "content_acknowledgement_item__v";
            child_items.SelectFields = new HashSet<string>();
            fields = typeof(MAOCItem).GetTypeInfo().DeclaredProperties;
            foreach (var field in fields)
            {
                child_items.SelectFields.Add(field.Name);
            }

            // Load items' product parent object
            var product = DataServiceFactory.GetInstance();
            product.ObjectName = "product__v";
            product.SelectFields = RepoContractProducts.QRY_FIELDS_PRODUCT;
            product.ResultType = typeof(MProduct);
            child_items.AddParent("product__vr", product);

            var itemAccount = DataServiceFactory.GetInstance();
            itemAccount.ObjectName = "account__v";
            itemAccount.SelectFields = new HashSet<string> { "id", "name__v" };
            itemAccount.ResultType = typeof(MAccount);
            child_items.AddParent("account__vr", itemAccount);

            // Items are requested as MAOCItem, the type loadlines casts each child to.
            child_items.ResultType = typeof(MAOCItem);
            DataSvc.AddChild("content_acknowledgement_items__vr", child_items);
        }

        /// <summary>
        /// Clears the signature on the record, saves with auto-send allowed and returns to the
        /// previous page.
        /// </summary>
        internal void ClearSignature()
        {
            this.AOC.ClearSignature();
            DoSave(true);
            NavigationService.GoBack();
        }

        public void SaveSign(VMAOCSignature vm)
        {
            // The five header values are captured so a failed save can restore them before the
            // exception is rethrown. Item changes made in the loop below are not restored.
            var previousStatus = this.AOC.content_acknowledgement_status__v;
            var previousSignatureDate = this.AOC.signature_date__v;
            var previousRequestReceipt = this.AOC.request_receipt__v;
            var previousSignatureImage = this.AOC.signature_page_image__v;
            var previousDisclaimer = this.AOC.disclaimer__v;
            try
            {
                this.AOC.signature_date__v = DateTime.Now;
                this.AOC.request_receipt__v = vm.RequestReceipt;
                this.AOC.signature_page_image__v = vm.LogoImage;
                this.AOC.content_acknowledgement_status__v = "completed__v";
                foreach (var item in _AOCItems)
                {
                    var AOCItem = item.AOCItem;
                    // When the record is marked not received, every item's received quantity is
                    // set to zero. Each item also gets its product's name copied in.
                    if (this.AOC.not_received__v)
                    {
                        AOCItem.received_quantity__v = 0;
                    }
                    AOCItem.product_name__v = item.Product.name__v;
                }
                this.AOC.disclaimer__v = vm.Disclaimer;
                DoSave(true);
            }
            catch (Exception)
            {
                this.AOC.content_acknowledgement_status__v = previousStatus;
                this.AOC.signature_date__v = previousSignatureDate;
                this.AOC.request_receipt__v = previousRequestReceipt;
                this.AOC.signature_page_image__v = previousSignatureImage;
                this.AOC.disclaimer__v = previousDisclaimer;
                throw;
            }
        }

        override public bool DoSave(bool allowAutoSend = true)
        {
            List<SObject> saveObjects = new List<SObject>();
            saveObjects.Add(this.AOC);

            // During clone validation nothing is saved and auto-send is skipped, yet true is
            // returned.
            if (InCloneValidation)
            {
                return true;
            }

            // The items relationship named by RelatedChildrenToSave is saved along with the
            // record.
            var success = this.DataSvc.Save(saveObjects, RelatedChildrenToSave());



            // Auto-send runs after the save whether or not it reported success.
            if (allowAutoSend)
                base.AutoSendSave();
            return success;
        }

        protected override ISet<string> RelatedChildrenToSave()
        {
            return new HashSet<string>
            {
                "content_acknowledgement_items__vr"
            };
        }
        /// <summary>
        /// View mode shows the base title; any other mode shows the base subtitle instead.
        /// </summary>
        public override string GetTitle()
        {
            if (IsViewMode()) return base.GetTitle();

            return base.GetSubTitle();
        }
    }
}
