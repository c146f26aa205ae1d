/*
 * Loads the order campaigns that apply to one order. It builds a single query on order_campaign__v
 * whose where clause keeps campaigns active on the order date and, for each optional targeting
 * field the metadata defines, those matching the order's record type, account group and account
 * type. Results come back sorted by name, and an order missing its account, order, date or type
 * yields an empty list without querying.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommonServiceLocator;
using System;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Service;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.Repository.OrderManagement
{
    internal class RepoOrderCampaign 
    {
        /// <summary>
        /// Resolved from the service locator on every access, so it uses whichever provider is
        /// registered at call time.
        /// </summary>
        private static IMetadataProvider MetadataProvider
        {
            get => ServiceLocator.Current.GetInstance<IMetadataProvider>();
        }

        /// <summary>
        /// Get a list of valid campaigns based on order date and eligibility
        /// </summary>
        internal static List<MOrderCampaign> GetOrderCampaign(VMOrder order)
        {    
            List<MOrderCampaign> campaigns = new List<MOrderCampaign>();
            // All four values feed the where clause below, so if any is missing no query runs and
            // the empty list is returned.
            if (order.Account == null || order.Order == null || order.Order.order_date__v == null || order.OrderType == null)
            {
                return campaigns;
            }

            IMetadataProvider metadataProv = MetadataProvider;
            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "order_campaign__v";
            // Starts from the fixed campaign field set and then adds every field in the metadata
            // description, so the selection is a union; if the description is null only the fixed
            // fields are selected.
            dataService.SelectFields = new HashSet<string>(MOrder.GetZvodOrderCampaignFields().Keys);

            var description = metadataProv.GetDescribeObjectResult("order_campaign__v");
            if (description != null)
            {
                foreach (Field field in description.Fields)
                {
                    dataService.SelectFields.Add(field.Name);
                }
            }

           
            // A campaign matches when it has a start date on or before the order date and either
            // no end date or one on or after it; for example, a campaign with an empty end_date__v
            // stays valid for every order dated on or after its start.
            var whereCondition = new StringBuilder("start_date__v != '' and start_date__v <= '");
            // Formatted with the invariant culture so the date literal compared in the query does
            // not depend on the user's locale.
            var dateString = LocalizationUtils.DateToString(order.Order.order_date__v.Value, System.Globalization.CultureInfo.InvariantCulture);
            whereCondition.Append(dateString).Append("' and ")
                          .Append("(end_date__v = '' or end_date__v >= '").Append(dateString).Append("')");

            // Each targeting filter is added only when the field exists on order_campaign__v in
            // the metadata, so no clause refers to a field the object lacks.
            if (metadataProv.GetObjectField("order_record_type__v", "order_campaign__v", true) != null)
            {
                // An empty value or 'all__v' matches any record type; otherwise the campaign must
                // name the order type's Api_Name__v, which is escaped before going into the quoted
                // literal.
                whereCondition.Append(" and (order_record_type__v = '' or order_record_type__v = 'all__v' or order_record_type__v = '")
                              .Append(StringUtils.Escape(order.OrderType.Api_Name__v ?? string.Empty)).Append("')");
            }

            if (metadataProv.GetObjectField("account_group__v", "order_campaign__v", true) != null)
            {
                whereCondition.Append(" and (account_group__v = ''");
                // With no account group on the account, only campaigns with an empty
                // account_group__v match, and the appended text is just " and (account_group__v =
                // '')".
                if (!string.IsNullOrEmpty(order.Account.Account.account_group__v))
                {
                    whereCondition.Append(" or account_group__v = '").Append(StringUtils.Escape(order.Account.Account.account_group__v)).Append("'");
                }
                whereCondition.Append(")");
            }

            if (metadataProv.GetObjectField("account_type__v", "order_campaign__v", true) != null)
            {
                whereCondition.Append(" and (account_type__v = ''");
                // Same pattern as the group filter: an empty campaign value matches every account,
                // and a set value must equal the account's type.
                if (!string.IsNullOrEmpty(order.Account.Account.AccountType))
                {
                    whereCondition.Append(" or account_type__v = '").Append(StringUtils.Escape(order.Account.Account.AccountType)).Append("'");
                }
                whereCondition.Append(")");
            }
            

            dataService.WhereClause = whereCondition.ToString();
            dataService.Execute();

            var objs = dataService.GetSObjects();
            foreach (var sObject in objs)
            {
                MOrderCampaign campaign = sObject as MOrderCampaign;
                campaigns.Add(campaign);
            }

            // Sorting by name gives callers the same order however the query returned the rows.
            campaigns.Sort(SObject.CompareByName);
            return campaigns;
        }
    }
}
