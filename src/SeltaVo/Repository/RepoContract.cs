/*
 * Builds contract lists for orders and inventory monitoring records, and looks up single contracts
 * and contract partners, all through chained IDataService queries. The list methods run two
 * passes. First they find activated contract partners for the account on the reference date, each
 * with a parent contract filtered by record type, status and date range. Then they reload the
 * matching contract ids with the full describe fields and their contract lines. The result goes
 * into an OrderContracts tagged with a key taken from the order or inventory record. The timeframe
 * helpers test a contract line against a date only when its record type's layout shows both date
 * fields.
 */
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.ViewModel.InventoryMonitor;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Localization;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Universal;
using System;
using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;

namespace SeltaVo.Repository
{
    internal class RepoContract
    {
        /// <summary>
        /// Resolved from the service locator on every access, not cached.
        /// </summary>
        static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

        #region Order

        /// <summary>
        /// Returns an empty OrderContracts with no key when the order has no account or no order
        /// date, or when the sales__v contract record type is missing. Otherwise the key is set
        /// before any query runs, so a keyed result with an empty list means no contract matched.
        /// </summary>
        internal static OrderContracts GetOrderContracts(VMOrder order)
        {
            OrderContracts orderContracts = new OrderContracts();
            if (order.Account == null || order.Order?.order_date__v == null)
                return orderContracts;

            ObjectType listingRecordType = MetadataProvider.GetObjectTypeByApiName("sales__v", "contract__v");
            if (listingRecordType == null)
                return orderContracts;

            orderContracts.Key = order.GetOrderContractsKey();
            List<MContract> contracts = orderContracts.Contracts;
            // The order date is formatted with the invariant culture so the same string is
            // compared in both where clauses.
            string dateCriteria = LocalizationUtils.DateToString(order.Order.order_date__v.Value, CultureInfo.InvariantCulture);

            //Get all contracts against right now date
            IDataService partnerDS = DataServiceFactory.GetInstance();
            // First pass: partner rows select only their contract reference, and the contract
            // itself is attached below as a filtered parent.
            partnerDS.ObjectName = nameof(MContractPartner.contract_partner__v);
            partnerDS.SelectFields = new HashSet<string>() { nameof(MContractPartner.contract__v) };
            var sb = new StringBuilder(nameof(MContractPartner.contract_partner_status__v) + " = 'activated__v'");
            // When the account also has a mobile id, partner rows that point at either identifier
            // are matched.
            if (String.IsNullOrEmpty(order.Account.Account.mobile_id__v))
                sb.Append($" and {nameof(MContractPartner.account__v)} = " + "'" + order.Account.Account.id + "'");
            else
                sb.Append($" and ({nameof(MContractPartner.account__v)} = " + "'" + order.Account.Account.id + "'" + " or " + nameof(MContractPartner.account__v) + " = " + "'" + order.Account.Account.mobile_id__v + "'" + ")");
            // Both bounds are inclusive, so a partner that starts or ends on the order date still
            // qualifies.
            sb.Append($" and {nameof(MContractPartner.start_date__v)} <= " + "'" + dateCriteria + "'");
            sb.Append($" and {nameof(MContractPartner.end_date__v)} >= " + "'" + dateCriteria + "'");
            partnerDS.WhereClause = sb.ToString();
            IDataService contractDS = DataServiceFactory.GetInstance();
            contractDS.ObjectName = nameof(MContract.contract__v);
            sb = new StringBuilder(nameof(MContract.contract_status__v) + " = 'activated__v'");
            sb.Append($" and {nameof(MContract.object_type__v)} = " + "'" + listingRecordType.id + "'");
            sb.Append($" and {nameof(MContract.start_date__v)} <= " + "'" + dateCriteria + "'");
            sb.Append($" and {nameof(MContract.end_date__v)} >= " + "'" + dateCriteria + "'");
            // The template filter is added only if contract__v defines template__v, so the clause
            // never names a field the metadata lacks.
            if (MetadataProvider.GetFieldDefn(nameof(MContract.contract__v), nameof(MContract.template__v)) != null)
                sb.Append($" and {nameof(MContract.template__v)} = 'false'");
            contractDS.WhereClause = sb.ToString();
            // A partner whose contract fails this parent filter comes back with a null parent and
            // is skipped in the loop below.
            partnerDS.AddParent(nameof(MContractPartner.contract__vr), contractDS);
            partnerDS.Execute(true);
            // A set, so a contract reached through several partner rows is queried only once.
            HashSet<string> contractIds = new HashSet<string>();
            foreach (var partner in partnerDS.GetSObjects())
            {
                var contract = partner.GetParent(nameof(MContractPartner.contract__vr));
                if (contract != null)
                    contractIds.Add(contract.id);
            }

            string contractIdList = StringUtils.ToCommaSeperated(contractIds);
            // This is the only early exit after the first pass. When it fires, the result keeps
            // its key but has no contracts.
            if (contractIdList == null)
                return orderContracts;

            contractDS = DataServiceFactory.GetInstance();
            contractDS.ObjectName = nameof(MContract.contract__v);
            // Second pass: reload the chosen contracts with their dates, product binding and
            // default flag, every describe field of contract__v, and the keys of
            // GetZvodOrderContractFields.
            contractDS.SelectFields = new HashSet<string>() { nameof(MContract.start_date__v), nameof(MContract.end_date__v), nameof(MContract.product_bound__v), nameof(MContract.default__v) };

            DescribeObjectResult objectResult = MetadataProvider.GetDescribeObjectResult(nameof(MContract.contract__v));
            if (objectResult != null)
            {
                foreach (var field in objectResult.Fields)
                    contractDS.SelectFields.Add(field.Name);
            }
            contractDS.SelectFields.UnionWith(MOrder.GetZvodOrderContractFields().Keys);

            // The wholesaler field and its account parent are requested only when contract__v has
            // that field.
            if (MetadataProvider.GetObjectField(nameof(MContract.wholesaler__v), nameof(MContract.contract__v)) != null)
            {
                contractDS.SelectFields.Add(nameof(MContract.wholesaler__v));
                IDataService accountDS = DataServiceFactory.GetInstance();
                accountDS.ObjectName = "account__v";
                contractDS.AddParent("wholesaler__vr", accountDS);
            }

            if (MetadataProvider.GetObjectField(nameof(MContract.mobile_id__v), nameof(MContract.contract__v)) != null)
            {
                // When mobile_id__v exists, ids longer than 20 characters are also matched against
                // it. The full list is still matched against id, and shorter ids are only ever
                // matched against id.
                if (contractIds.Any(x => x?.Length > 20))
                {
                    string mobileIds = StringUtils.ToCommaSeperated(contractIds.Where(x => x?.Length > 20));
                    contractDS.WhereClause = $"(id in {contractIdList} OR {nameof(MContract.mobile_id__v)} in {mobileIds})";
                }
                else              
                    contractDS.WhereClause = "id in " + contractIdList;
            }
            else
                contractDS.WhereClause = "id in " + contractIdList;

             var contractLineDS = DataServiceFactory.GetInstance();
            contractLineDS.ObjectName = nameof(MContractLine.contract_line__v);
            contractLineDS.SelectFields = new HashSet<string>() {
                nameof(MContractLine.start_date__v),
                nameof(MContractLine.end_date__v),
                nameof(MContractLine.product__v),
                nameof(MContractLine.product_identifier__v)
			};
            // Contract lines come back as a child collection under contract_lines__vr, with their
            // dates and product references.
            contractDS.AddChild(nameof(MContract.contract_lines__vr), contractLineDS);
            contractDS.Execute(true);
            foreach (var c in contractDS.GetSObjects())
            {
                var contract = c as MContract;
                // Templates and agreements are dropped here, even when the query returned them.
                if (!contract.template__v && !contract.agreement__v)
                    contracts.Add(contract);
            }

            // Sorted in place by MContract's own ordering, and callers receive this order.
            contracts.Sort();
            return orderContracts;
        }


        /// <summary>
        /// Loads one contract by id, with the fields an order needs and its product lines. Returns
        /// the first row found. When nothing matches, it returns a placeholder MContract whose id
        /// and name__v both equal the given id.
        /// </summary>
        internal static MContract GetOrderContract(string id)
        {
            IDataService contractDs = DataServiceFactory.GetInstance();
            contractDs.ObjectName = nameof(MContract.contract__v);
            contractDs.SelectFields = new HashSet<string>() { nameof(MContract.start_date__v), nameof(MContract.end_date__v), nameof(MContract.product_bound__v), nameof(MContract.default__v) };
            contractDs.SelectFields.UnionWith(MOrder.GetZvodOrderContractFields().Keys);

            // An id longer than 20 characters is also tried as mobile_id__v, but only if that
            // field exists.
            if (!String.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist(nameof(MContract.contract__v), nameof(MContract.mobile_id__v)))
                contractDs.WhereClause = $"{nameof(SObject.id)} = '{id}' or {nameof(MContract.mobile_id__v)} = '{id}'";
            else
                contractDs.WhereClause = $"{nameof(SObject.id)} = '" + id + "'";

            var contractLineDS = DataServiceFactory.GetInstance();
            contractLineDS.ObjectName = nameof(MContractLine.contract_line__v);
            contractLineDS.SelectFields = new HashSet<string>() { nameof(MContractLine.product__v), nameof(MContractLine.product_identifier__v) };
            contractDs.AddChild(nameof(MContract.contract_lines__vr), contractLineDS);
            contractDs.Execute(true);
            foreach (var c in contractDs.GetSObjects())
                return c as MContract;

            return new MContract() { id = id, name__v = id };
        }
        #endregion

        #region InvMon
        /// <summary>
        /// Follows the same two passes as GetOrderContracts, but for the listing__v record type. An
        /// optional date overrides the monitoring date, and extra filters restrict by currency and
        /// by the record's inventory monitoring type.
        /// </summary>
        internal static OrderContracts GetInventoryContracts(VMInvMon inventory, DateTime? datetime = null)
        {
            OrderContracts orderContracts = new OrderContracts();
            if (inventory.Account == null || inventory.InvMon?.inventory_monitoring_date__v == null)
                return orderContracts;

            ObjectType listingRecordType = MetadataProvider.GetObjectTypeByApiName("listing__v", "contract__v");
            if (listingRecordType == null)
                return orderContracts;

            orderContracts.Key = inventory.GetContractsKey();
            List<MContract> contracts = orderContracts.Contracts;
            // The monitoring date fills in only when the caller passes no date. The time of day is
            // dropped before formatting.
            datetime ??= inventory.InvMon.inventory_monitoring_date__v.Value;
            string dateCriteria = LocalizationUtils.DateToString(datetime.Value.Date, CultureInfo.InvariantCulture);

            //Get all contracts against right now date
            IDataService partnerDS = DataServiceFactory.GetInstance();
            partnerDS.ObjectName = "contract_partner__v";
            partnerDS.SelectFields = new HashSet<string>() { nameof(MContractPartner.contract__v) };
            var sb = new StringBuilder(nameof(MContractPartner.contract_partner_status__v) + " = 'activated__v'");
            // Without a mobile id, the account comes from the monitoring record's account__v. With
            // one, both the account id and its mobile id are matched.
            if (String.IsNullOrEmpty(inventory.Account.Account.mobile_id__v))
                sb.Append($" and {nameof(MContractPartner.account__v)} = " + "'" + inventory.InvMon.account__v + "'");
            else
                sb.Append($" and ({nameof(MContractPartner.account__v)} = " + "'" + inventory.Account.Account.id + "'" + " or " + nameof(MContractPartner.account__v) + " = " + "'" + inventory.Account.Account.mobile_id__v + "'" + ")");
            sb.Append($" and {nameof(MContractPartner.start_date__v)} <= " + "'" + dateCriteria + "'");
            sb.Append($" and {nameof(MContractPartner.end_date__v)} >= " + "'" + dateCriteria + "'");
            // The currency filter is added only if contract_partner__v has local_currency__sys.
            // The same check also gates the currency filter on the contract query below.
            if (MetadataProvider.GetFieldDefn(nameof(MContractPartner.contract_partner__v), nameof(SObject.local_currency__sys)) != null)
                sb.Append($" and {nameof(SObject.local_currency__sys)} = " + "'" + inventory.InvMon.local_currency__sys + "'");
            partnerDS.WhereClause = sb.ToString();
            IDataService contractDS = DataServiceFactory.GetInstance();
            contractDS.ObjectName = nameof(MContract.contract__v);
            // The contract parent carries inventory_monitoring_type__v so the partner loop can
            // filter by type.
            contractDS.SelectFields = new HashSet<string>() { nameof(MContract.inventory_monitoring_type__v) };
            sb = new StringBuilder(nameof(MContract.contract_status__v) + " = 'activated__v'");
            sb.Append($" and {nameof(MContract.object_type__v)} = " + "'" + listingRecordType.id + "'");
            sb.Append($" and {nameof(MContract.start_date__v)} <= " + "'" + dateCriteria + "'");
            sb.Append($" and {nameof(MContract.end_date__v)} >= " + "'" + dateCriteria + "'");
            if (MetadataProvider.GetFieldDefn(nameof(MContractPartner.contract_partner__v), nameof(SObject.local_currency__sys)) != null)
                sb.Append($" and {nameof(SObject.local_currency__sys)} = " + "'" + inventory.InvMon.local_currency__sys + "'");
            contractDS.WhereClause = sb.ToString();
            partnerDS.AddParent(nameof(MContractPartner.contract__vr), contractDS);
            partnerDS.Execute(true);
            // The record's object type drives type matching. If it arrives without an API name, it
            // is reloaded from metadata by its id.
            var objectType = inventory.Model.GetParent(nameof(SObject.object_type__v)) as MObjectType;
            if (objectType != null && objectType.Api_Name__v == null)
                objectType = (MObjectType)MetadataProvider.GetObjectTypeById(objectType.id, nameof(MInventoryMonitoring.inventory_monitoring__v));

            string apiName = objectType != null ? objectType.Api_Name__v : string.Empty;
            HashSet<string> contractIds = new HashSet<string>();
            foreach (var partner in partnerDS.GetSObjects())
            {
                var contract = partner.GetParent(nameof(MContractPartner.contract__vr)) as MContract;
                if (contract != null)
                {
                    // A contract is kept when the record has no object type, when the contract
                    // lists no type, or when its semicolon-separated list contains the record's
                    // API name. For example, a contract with a__v;b__v is kept for a record of
                    // type b__v and dropped for c__v.
                    if (objectType == null || String.IsNullOrEmpty(contract.inventory_monitoring_type__v)
                      || contract.inventory_monitoring_type__v.Split(';').Contains(apiName))
                        contractIds.Add(contract.id);
                }
            }

            string contractIdList = StringUtils.ToCommaSeperated(contractIds);
            if (contractIdList == null)
                return orderContracts;

            contractDS = DataServiceFactory.GetInstance();
            contractDS.ObjectName = nameof(MContract.contract__v);
            // This reload also pulls disclaimer__v and template__v, plus the values, not the keys,
            // of GetZvodContractFields.
            contractDS.SelectFields = new HashSet<string>() { nameof(MContract.start_date__v), nameof(MContract.end_date__v), nameof(MContract.product_bound__v), nameof(MContract.default__v), nameof(MContract.disclaimer__v), nameof(MContract.template__v) };

            DescribeObjectResult objectResult = MetadataProvider.GetDescribeObjectResult(nameof(MContract.contract__v));
            if (objectResult != null)
            {
                foreach (var field in objectResult.Fields)
                    contractDS.SelectFields.Add(field.Name);
            }

            contractDS.SelectFields.UnionWith(MInventoryMonitoring.GetZvodContractFields().Values);

            // Unlike the order path, every branch here also restricts the result to the listing
            // record type.
            if (MetadataProvider.GetObjectField(nameof(MContract.mobile_id__v), nameof(MContract.contract__v)) != null)
            {
                if (contractIds.Any(x => x?.Length > 20))
                {
                    string mobileIds = StringUtils.ToCommaSeperated(contractIds.Where(x => x?.Length > 20));
                    contractDS.WhereClause = $"(id in {contractIdList} OR {nameof(MContract.mobile_id__v)} in {mobileIds}) and {nameof(SObject.object_type__v)} = '{listingRecordType.id}'";
                }
                else                  
                    contractDS.WhereClause = "id in " + contractIdList + " and " + nameof(SObject.object_type__v) + " = '" + listingRecordType.id + "'";
            }
            else
                contractDS.WhereClause = "id in " + contractIdList + " and " + nameof(SObject.object_type__v) + " = '" + listingRecordType.id + "'";

            var contractLineDS = DataServiceFactory.GetInstance();
            contractLineDS.ObjectName = nameof(MContractLine.contract_line__v);
            contractLineDS.SelectFields = new HashSet<string>() { nameof(MContractLine.start_date__v), nameof(MContractLine.end_date__v), nameof(MContractLine.product__v), nameof(MContractLine.product_identifier__v) };
            // Lines also carry the contract-line fields mapped by GetLineToContractLineField.
            contractLineDS.SelectFields.UnionWith(MInventoryMonitoringLine.GetLineToContractLineField().Values);

            contractDS.AddChild(nameof(MContract.contract_lines__vr), contractLineDS);
            contractDS.Execute(true);
            // Applies the same template and agreement exclusion as the order path before sorting.
            foreach (MContract contract in contractDS.GetSObjects())
            {
                if (!contract.template__v && !contract.agreement__v)
                    contracts.Add(contract);
            }

            contracts.Sort();
            return orderContracts;
        }

        /// <summary>
        /// Tells whether a contract line applies on a date. If the line's record type layout does
        /// not show both date fields, every line is valid. Otherwise a line with no dates is valid,
        /// a missing bound is taken from the contract, and the date must fall inside the range with
        /// both ends inclusive. For example, a line with only an end date runs from the contract's
        /// start date to that end date.
        /// </summary>
        public static bool HasValidContractLineTimeframe(MContractLine line, MContract contract, DateTime? date)
        {
            if (HasContractLineValidityTimeframeActive(line.object_type__v))
            {
                DateTime? lineStartDate = null;
                DateTime? lineEndDate = null;

                if (line.start_date__v != null)
                    lineStartDate = line.start_date__v.Value;
                if (line.end_date__v != null)
                    lineEndDate = line.end_date__v.Value;

                if (line.start_date__v == null && line.end_date__v == null)
                    return true;

                if (line.start_date__v == null && line.end_date__v != null)
                    lineStartDate = contract.start_date__v.Value;

                if (line.start_date__v != null && line.end_date__v == null)
                    lineEndDate = contract.end_date__v.Value;

                // Comparing the Date parts ignores time of day, so a date on the line's last day
                // still counts.
                if (date.Value.Date.CompareTo(lineStartDate.Value.Date) >= 0
                    && date.Value.Date.CompareTo(lineEndDate.Value.Date) <= 0)
                    return true;
            }
            else
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when contract_line__v defines both start_date__v and end_date__v and both
        /// appear on the layout for the given record type. The metadata is looked up again on every
        /// call.
        /// </summary>
        public static bool HasContractLineValidityTimeframeActive(string recordTypeId)
        {
            IMetadataProvider metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            var startDateField = metadataProvider.GetObjectField("start_date__v", "contract_line__v");
            var endDateField = metadataProvider.GetObjectField("end_date__v", "contract_line__v");
            if (startDateField != null && endDateField != null)
            {
                var lineFields = metadataProvider.GetFieldsOnLayout("contract_line__v", recordTypeId).ToList();

                if (lineFields.Contains(startDateField) && lineFields.Contains(endDateField))
                    return true;
            }
            return false;
        }


        /// <summary>
        /// The inventory version of GetOrderContract. It uses the same id and mobile id lookup and
        /// the same placeholder on no match, but requests the inventory field mappings for the
        /// contract and its lines.
        /// </summary>
        internal static MContract GetInventoryContract(string id)
        {
            IDataService contractDs = DataServiceFactory.GetInstance();
            contractDs.ObjectName = nameof(MContract.contract__v);
            contractDs.SelectFields = new HashSet<string>() { nameof(MContract.start_date__v), nameof(MContract.end_date__v), nameof(MContract.product_bound__v), nameof(MContract.default__v) };
            contractDs.SelectFields.UnionWith(MInventoryMonitoring.GetZvodContractFields().Values);
            if (!String.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist(nameof(MContract.contract__v), nameof(MContract.mobile_id__v)))
                contractDs.WhereClause = $"{nameof(SObject.id)} = '{id}' or {nameof(MContract.mobile_id__v)} = '{id}'";
            else
                contractDs.WhereClause = $"{nameof(SObject.id)} = '" + id + "'";

            var contractLineDS = DataServiceFactory.GetInstance();
            contractLineDS.ObjectName = nameof(MContractLine.contract_line__v);
            contractLineDS.SelectFields = new HashSet<string>() { nameof(MContractLine.product__v), nameof(MContractLine.product_identifier__v) };
            contractLineDS.SelectFields.UnionWith(MInventoryMonitoringLine.GetLineToContractLineField().Values);
            contractDs.AddChild(nameof(MContract.contract_lines__vr), contractLineDS);
            contractDs.Execute(true);
            foreach (var c in contractDs.GetSObjects())
                return c as MContract;

            return new MContract() { id = id, name__v = id };
        }

        #endregion

        
        #region CLM Acceptance

        /// <summary>
        /// Loads a contract for acceptance with every query field that metadata lists for
        /// contracts, contract lines and partners. Both child collections arrive in one execution.
        /// When nothing matches, it returns the same placeholder as the other lookups.
        /// </summary>
        internal static MContract GetContract(string id)
        {
            var metadataProvider = MetadataProvider;
            IDataService contractDs = DataServiceFactory.GetInstance();
            contractDs.ObjectName = nameof(MContract.contract__v);
            contractDs.SelectFields = metadataProvider.GetQueryFields(nameof(MContract.contract__v));

            if (!String.IsNullOrEmpty(id) && id.Length > 20 && metadataProvider.DoesFieldExist(nameof(MContract.contract__v), nameof(MContract.mobile_id__v)))
                contractDs.WhereClause = $"{nameof(SObject.id)} = '{id}' or {nameof(MContract.mobile_id__v)} = '{id}'";
            else
                contractDs.WhereClause = $"{nameof(SObject.id)} = '{id}'";

            var contractLineDS = DataServiceFactory.GetInstance();
            contractLineDS.ObjectName = nameof(MContractLine.contract_line__v);
            contractLineDS.SelectFields = metadataProvider.GetQueryFields(nameof(MContractLine.contract_line__v));
            contractDs.AddChild(nameof(MContract.contract_lines__vr), contractLineDS);

            var partnerDS = DataServiceFactory.GetInstance();
            partnerDS.ObjectName = nameof(MContractPartner.contract_partner__v);
            partnerDS.SelectFields = metadataProvider.GetQueryFields(nameof(MContractPartner.contract_partner__v));
            contractDs.AddChild(nameof(MContract.contract_partners__vr), partnerDS);

            contractDs.Execute(true);
            foreach (var c in contractDs.GetSObjects())
                return c as MContract;

            return new MContract() { id = id, name__v = id };
        }

        /// <summary>
        /// Reads a partner's signature time and acceptance id. Unlike the contract lookups, it adds
        /// the mobile id match whenever the field exists, whatever the id's length.
        /// </summary>
        internal static MContractPartner GetContractPartner(string id)
        {
            IDataService partnerDs = DataServiceFactory.GetInstance();
            partnerDs.ObjectName = nameof(MContractPartner.contract_partner__v);
            partnerDs.SelectFields = new HashSet<string>() { nameof(MContractPartner.signature_datetime__v), nameof(MContractPartner.acceptance_id__v) };

            if (MetadataProvider.DoesFieldExist(nameof(MContractPartner.contract_partner__v), nameof(MContractPartner.mobile_id__v)))
                partnerDs.WhereClause = $"{nameof(SObject.id)} = '{id}' OR {nameof(MContractPartner.mobile_id__v)} = '{id}'";
            else
                partnerDs.WhereClause = $"{nameof(SObject.id)} = '{id}'";              

            partnerDs.Execute(true);

            foreach (var c in partnerDs.GetSObjects())
                return c as MContractPartner;

            // Returns null, not a placeholder, when no partner matches.
            return null;
        }
        #endregion
    }

    /// <summary>
    /// Holds the result of the list methods: the key they were built for and the sorted contracts.
    /// The list starts empty so the builders can add to it directly.
    /// </summary>
    internal class OrderContracts
    {
        internal OrderContractsKey Key;
        internal List<MContract> Contracts = new();
    }

    /// <summary>
    /// Holds the inputs a contract list depends on: a date value, an inventory monitoring type and
    /// a currency.
    /// </summary>
    internal class OrderContractsKey
    {
        internal DateTime? Value;
        internal string InventoryMonitoringType;
        internal string Currency;

        /// <summary>
        /// Two keys are equal when all three fields match, with null matching null. An object of
        /// any other type is never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(obj is OrderContractsKey key)
            {
                if (this.Value == key.Value &&
                    this.Currency == key.Currency &&
                    this.InventoryMonitoringType == key.InventoryMonitoringType)
                    return true;
                else
                    return false;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
