/*
 * Contract lookup field on account partner records. WhereClause limits the lookup to contracts
 * that are linked to the partner's account through activated contract_partner__v rows. The link
 * and the contract must both be in date range for today. Contracts must also be activated, of the
 * sales__v object type, and not templates when that field exists. This takes two steps: one query
 * collects contract ids from contract_partner__v, then those ids build the contract filter that is
 * returned. GetLookupItems sets the lookup's columns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.View.Controls.GenericView.Lookup;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.GenericVM.Lookup;
using Tortenex.CrmDesktop.Common.Utilities;
using CommonServiceLocator;

namespace SeltaVo.View.AccountPartner
{
    class AccountPartnerContractPageField : TortenexLinkLabelMVVM
    {
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private readonly IMetadataProvider _metadataProvider  = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public AccountPartnerContractPageField(DescribeFieldConfig descr)
            : base(descr)
        {
        }

        protected override string WhereClause()
        {
            VMBase vm = GetDataContext();

            // Without a data context, or when the model is not an MAccountPartner, the inherited
            // clause is used unchanged.
            if (vm == null)
            {
                return base.WhereClause();
            }

            MAccountPartner accountPartner = vm.Model as MAccountPartner;
            if (accountPartner == null)
            {
                return base.WhereClause();
            }

            IMetadataProvider metadataProvider = MetadataProvider;
            global::Metadata.SeltaVo.Metadata.VaultObject.ObjectType objectType = metadataProvider.GetObjectTypeByApiName("sales__v", "contract__v");

            // Today is formatted with the invariant culture, so the date text does not depend on
            // the user's locale. The same string bounds both queries.
            string date = LocalizationUtils.DateToString(DateTime.Now, System.Globalization.CultureInfo.InvariantCulture);

            var cpDataService = DataServiceFactory.GetInstance();
            cpDataService.ObjectName = "contract_partner__v";
            cpDataService.SelectFields = new HashSet<string> { "contract__v" };
            var wc = new StringBuilder("contract_partner_status__v = 'activated__v'");

            // If the account object has mobile_id__v, partners are matched on either the account's
            // id or its mobile id. Example: id 'A1' and mobile id 'M1' gives "(account__v = 'A1'
            // OR account__v = 'M1')". Without a mobile id, only the partner's account__v value is
            // used.
            if (metadataProvider.GetObjectField("mobile_id__v", "account__v", true) is not null)
            {
                MAccount account = DataServiceUtils.GetObjectFromId("account__v", accountPartner.account__v, new List<string>() { "mobile_id__v", "id" }) as MAccount;
                if(account is not null && !String.IsNullOrEmpty(account.mobile_id__v))
                {
                    wc.Append($" and (account__v = '{account.id}' OR account__v = '{account.mobile_id__v}')");
                }
                else
                {
                    wc.Append(" and account__v = '").Append(accountPartner.account__v).Append("'");
                }
            }
            else
            {
                wc.Append(" and account__v = '").Append(accountPartner.account__v).Append("'");
            }

            wc.Append(" and start_date__v <= '").Append(date).Append("'");
            wc.Append(" and end_date__v >= '").Append(date).Append("'");
            cpDataService.WhereClause = wc.ToString();
            cpDataService.Execute(true);
            List<String> contracts = new List<string>();
            // Only MContractPartner results contribute their contract__v to the id list.
            foreach (var item in cpDataService.GetSObjects())
            {
                if (item is MContractPartner contractpartner)
                {
                    contracts.Add(contractpartner.contract__v);
                }
            }

            wc = new StringBuilder("contract_status__v = 'activated__v'");
            string idString = StringUtils.ToCommaSeperated(contracts);
            if(_metadataProvider.GetFieldDefn("contract__v", "mobile_id__v", true) is not null)
            {
                // When contract has a mobile_id__v field, collected values longer than 20
                // characters are also matched against mobile_id__v. Example: ["C1", a 25-character
                // value] matches id against both values and mobile_id__v against the long one.
                if(contracts.Any(x=>x is not null && x.Length > 20))
                {
                    string mobileIdString = StringUtils.ToCommaSeperated(contracts.Where(x => x is not null && x.Length > 20));
                    wc.Append($" and (id in {idString} OR {"mobile_id__v"} in {mobileIdString}) ");
                }
                else
                {
                    wc.Append($" and id in {idString} ");
                } 
            }
            else
            {
                wc.Append($" and id in {idString} ");
            }

            // Restricts results to the object type id resolved for sales__v on contract__v.
            wc.Append(" and object_type__v = '").Append(objectType.id).Append("'");
            wc.Append(" and start_date__v <= '").Append(date).Append("'");
            wc.Append(" and end_date__v >= '").Append(date).Append("'");
            // The template filter is added only when contract__v defines a template__v field.
            if(_metadataProvider.GetFieldDefn("contract__v", "template__v", true) is not null)
            {
                wc.Append(" and template__v = 'false'");
            }

            return wc.ToString();
        }

        protected override List<LookupItem> GetLookupItems()
        {
            // Columns are the name as a hyperlink (250 wide), the start and end dates, and the
            // status field the lookup object reports (210 wide each).
            List<LookupItem> lookupItems = new List<LookupItem>
            {
                new LookupItem { LookupItemType = LookupItemType.HyperLink, FieldName = "name__v", ControlWidth = 250 },
                new LookupItem { LookupItemType = LookupItemType.Field, FieldName = "start_date__v", ControlWidth = 210 },
                new LookupItem { LookupItemType = LookupItemType.Field, FieldName = "end_date__v", ControlWidth = 210 },
                new LookupItem { LookupItemType = LookupItemType.Field,  FieldName = SObject.GetAssociatedStatusName(_lookupVM.SObjectName, true), ControlWidth = 210 },
            };
            return lookupItems;
        }
    }
}
