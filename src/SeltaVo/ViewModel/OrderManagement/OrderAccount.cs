/*
 * Wraps one account for an order screen and lazily fetches the account's related records:
 * addresses, wholesaler accounts reached through affiliations, partner rows of several object
 * types, and contracts. Each list getter calls its loader. The loader queries on first use, and
 * later reads get the cached list. Only contracts are fetched again, when the order's contract key
 * changes. Queries match the account by its id and, when it has one, its mobile id, so records
 * linked through either are found. In edit mode the constructor first reloads the account record
 * and stores it on the order's references.
 */
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Repository;

namespace SeltaVo.ViewModel.OrderManagement
{
    public class OrderAccount
    {
        /// <summary>
        /// Order this account belongs to; it supplies edit mode, the select fields of its
        /// account__vr parent and the contract key.
        /// </summary>
        private readonly VMOrder _order;

        private List<MAddress> _addresses;
        private List<MAccount> _wholeSalers;
        private List<MAccountPartner> _partnerWholeSalers;
        private List<MAccountPartner> _partnerDeliveryLocations;
        private List<MAccountPartner> _partnerPayers;
        private List<MAccountPartner> _priceBookPartners;
        private OrderContracts _contracts;

        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public OrderAccount()
        {
        }

        /// <summary>
        /// In edit mode the passed account is replaced by a fresh copy from the store (see
        /// InitAccount); otherwise it is kept as given.
        /// </summary>
        public OrderAccount(VMOrder order, MAccount account)
        {
            this._order = order;
            Account = account;
            if (_order.IsEditMode())
            {
                InitAccount(account.id);
            }
        }

        public MAccount Account { get; set; }

        /// <summary>
        /// Loaded once on first read; later reads return the same list instance, so changes a
        /// caller makes to it are seen by every other reader.
        /// </summary>
        public List<MAddress> Addresses
        {
            get
            {
                LoadAddresses();
                return _addresses;
            }
        }

        public List<MAccount> WholeSalers
        {
            get
            {
                LoadWholeSalers();
                return _wholeSalers;
            }
        }

        public List<MAccountPartner> PartnerWholeSalers
        {
            get
            {
                LoadPartnerWholeSalers();
                return _partnerWholeSalers;
            }
        }

        public List<MAccountPartner> PartnerDeliveryLocations
        {
            get
            {
                LoadPartnerDeliveryLocations();
                return _partnerDeliveryLocations;
            }
        }

        public List<MAccountPartner> PartnerPayers
        {
            get
            {
                LoadPartnerPayers();
                return _partnerPayers;
            }
        }

        public List<MAccountPartner> PriceBookPartners
        {
            get
            {
                LoadPriceBookPartners();
                return _priceBookPartners;
            }
        }

        /// <summary>
        /// Unlike the other lists, this one is checked against the order's current contract key on
        /// every read, so it can change between reads.
        /// </summary>
        public List<MContract> Contracts
        {
            get
            {
                LoadContracts();
                return _contracts.Contracts;
            }
        }

        /// <summary>
        /// Queries account__v with the same fields the order uses for its account__vr parent. Ids
        /// longer than 20 characters are also matched against mobile_id__v when that field exists.
        /// A null id is bound as an empty string. If rows come back, the last one becomes Account
        /// and the order's account__vr reference; with no rows both stay unchanged.
        /// </summary>
        private void InitAccount(string id)
        {
            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "account__v";
            dataService.SelectFields = _order.DataSvc.GetParent("account__vr").SelectFields;
            var bindVariables = new List<object>();
            if (!string.IsNullOrEmpty(id) && id.Length > 20 && _metadataProvider.DoesFieldExist("account__v", "mobile_id__v"))
            {
                dataService.WhereClause = "id = ? or mobile_id__v = ?";
                bindVariables.Add(id);
                bindVariables.Add(id);
            }
            else
            {
                dataService.WhereClause = "id = ?";
                bindVariables.Add(id ?? string.Empty);
            }

            dataService.SetBindVariables(bindVariables);

            dataService.Execute(true);

            foreach (var sObj in dataService.GetSObjects())
            {
                _order.Order.References["account__vr"] = sObj;
                Account = sObj as MAccount;
            }
        }

        private void LoadWholeSalers()
        {
            if (_wholeSalers != null)
            {
                return;
            }

            _wholeSalers = new List<MAccount>();

            // With no available wholesaler object type the list stays empty and, being non-null,
            // is never queried again.
            var objectTypeAccount = _metadataProvider.GetObjectTypeByApiName("wholesaler__v", "account__v", ObjectTypeFilter.AvailableOnly);
            if (objectTypeAccount == null)
            {
                return;
            }

            var affiliationService = DataServiceFactory.GetInstance();

            affiliationService.ObjectName = "affiliation__v";
            affiliationService.SelectFields = new HashSet<string>
            {
                "id",
                "to_account__v"
            };

            // Affiliations may point from either the server id or the mobile id of this account.
            if (string.IsNullOrEmpty(Account.mobile_id__v))
            {
                affiliationService.WhereClause = "from_account__v = '" + Account.id + "'";
            }
            else
            {
                affiliationService.WhereClause = $"from_account__v = '{Account.id}' OR from_account__v = '{Account.mobile_id__v}'";
            }

            var accountService = DataServiceFactory.GetInstance();
            accountService.ObjectName = "account__v";
            accountService.SelectFields = new HashSet<string>
            {
                "id",
                "name__v"
            };
            accountService.WhereClause = $"object_type__v = '{objectTypeAccount.Id}'";

            // The parent query limits to_account__vr to accounts of the wholesaler object type;
            // affiliations whose target is not such an account get no parent and are skipped
            // below.
            affiliationService.AddParent("to_account__vr", accountService);

            affiliationService.Execute(true);

            foreach (var sObj in affiliationService.GetSObjects())
            {
                var wholeSallerAccount = sObj.GetParent("to_account__vr");
                if (wholeSallerAccount != null)
                {
                    _wholeSalers.Add(wholeSallerAccount as MAccount);
                }
            }

            _wholeSalers.Sort(MAccount.CompareByName);
        }

        private void LoadPartnerWholeSalers()
        {
            if (_partnerWholeSalers != null)
            {
                return;
            }

            // Created before the type lookup, so a missing object type still leaves a cached empty
            // list that is not retried.
            _partnerWholeSalers = new List<MAccountPartner>();

            var objectType = _metadataProvider.GetObjectTypeByApiName("wholesaler__v", "account_partner__v", ObjectTypeFilter.AvailableOnly);

            LoadAccountPartnerRecords(objectType, _partnerWholeSalers, MOrder.GetZvodOrderPartnerWholesalerFields());
        }

        private void LoadPartnerPayers()
        {
            if (_partnerPayers != null)
            {
                return;
            }

            _partnerPayers = new List<MAccountPartner>();

            var objectType = _metadataProvider.GetObjectTypeByApiName("payer__v", "account_partner__v", ObjectTypeFilter.AvailableOnly);

            LoadAccountPartnerRecords(objectType, _partnerPayers, MOrder.GetZvodOrderPayerFields());
        }

        private void LoadPriceBookPartners()
        {
            if (_priceBookPartners != null)
            {
                return;
            }

            _priceBookPartners = new List<MAccountPartner>();

            var objectType = _metadataProvider.GetObjectTypeByApiName("price_book__v", "account_partner__v", ObjectTypeFilter.AvailableOnly);
            // When account_partner__v has a wholesaler__v field, only price book rows with that
            // field blank or null are kept; without the field every price book row for the account
            // is loaded.
            if (_metadataProvider.GetObjectField("wholesaler__v", "account_partner__v", true) != null)
            {
                LoadAccountPartnerRecords(objectType, _priceBookPartners, null, "(wholesaler__v = '' OR wholesaler__v is null)");
            }
            else
            {
                LoadAccountPartnerRecords(objectType, _priceBookPartners, null);
            }
        }

        private void LoadPartnerDeliveryLocations()
        {
            if (_partnerDeliveryLocations != null)
            {
                return;
            }

            _partnerDeliveryLocations = new List<MAccountPartner>();

            var objectType = _metadataProvider.GetObjectTypeByApiName("delivery_location__v", "account_partner__v", ObjectTypeFilter.AvailableOnly);

            LoadAccountPartnerRecords(objectType, _partnerDeliveryLocations, MOrder.GetZvodOrderDeliveryAddressFields());
        }

        /// <summary>
        /// Shared query for the account's account_partner__v rows of one object type. It selects
        /// every described field plus the extra field values, and the set drops duplicates. The
        /// given list is cleared and refilled, then sorted by name. Nothing happens when the list
        /// or the object type is null.
        /// </summary>
        private void LoadAccountPartnerRecords(ObjectType objectType, List<MAccountPartner> partners, Dictionary<string,string> extrafields, string additionalWhere = null)
        {
            if (partners == null || objectType == null)
            {
                return;
            }

            partners.Clear();

            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "account_partner__v";

            var fields = new HashSet<string>();

            var describe = _metadataProvider.GetDescribeObjectResult("account_partner__v");
            if (describe != null)
            {
                foreach (var field in describe.Fields)
                {
                    fields.Add(field.Name);
                }
            }

            if (extrafields != null)
            {
                fields.UnionWith(extrafields.Values);
            }

            dataService.SelectFields = fields;

            var bindVariables = new List<object>();
            if (string.IsNullOrEmpty(Account.mobile_id__v))
            {
                dataService.WhereClause = "account__v = ? AND object_type__v = ?";
                bindVariables.Add(Account.id);
                bindVariables.Add(objectType.Id);
            }
            else
            {
                // The parentheses keep the OR inside the account match, so the object type filter
                // and any appended AND condition apply to both ids. Bind values are added in the
                // order of the ? placeholders.
                dataService.WhereClause = "(account__v = ? OR account__v = ?) AND object_type__v = ?";
                bindVariables.Add(Account.id);
                bindVariables.Add(Account.mobile_id__v);
                bindVariables.Add(objectType.Id);
            }

            if (!string.IsNullOrEmpty(additionalWhere))
            {
                dataService.WhereClause = dataService.WhereClause + " AND " + additionalWhere;
            }

            dataService.SetBindVariables(bindVariables);

            dataService.Execute(true);
            foreach (var sObj in dataService.GetSObjects())
            {
                partners.Add(sObj as MAccountPartner);
            }

            partners.Sort(MAccountPartner.CompareByName);
        }

        /// <summary>
        /// Selects the order address fields, the bill and ship address field values and all
        /// described address__v fields. Each address gets its display Text set to the full address
        /// with country before it is cached.
        /// </summary>
        private void LoadAddresses()
        {
            if (_addresses == null)
            {
                _addresses = new List<MAddress>();

                var fields = new HashSet<string>(MAddress.OrderAddrFields);

                fields.UnionWith(MOrder.GetZvodOrderBillAddressFields().Values);
                fields.UnionWith(MOrder.GetZvodOrderShipAddressFields().Values);

                var describe = _metadataProvider.GetDescribeObjectResult("address__v");
                if (describe != null)
                {
                    foreach (var field in describe.Fields)
                    {
                        fields.Add(field.Name);
                    }
                }

                foreach (var addr in RepoAddress.GetAccountAddresses(Account.id, fields, true))
                {
                    addr.Text = addr.getFullAddressWithCountry();
                    _addresses.Add(addr);
                }
            }
        }

        /// <summary>
        /// A null cache or a null key forces a fetch. Otherwise a fetch happens only when the
        /// cached key differs from the key the order reports now.
        /// </summary>
        private void LoadContracts()
        {
            if (_contracts == null || _contracts.Key == null)
            {
                _contracts = RepoContract.GetOrderContracts(_order);
                return;
            }

            if (!_contracts.Key.Equals(_order.GetOrderContractsKey()))
            {
                _contracts = RepoContract.GetOrderContracts(_order);
            }
        }
    }
}
