/*
 * Builds the localized error text shown when detailed products still need a discussion record. The
 * product names are joined into a comma-separated list. That list and the plural label read from
 * the "call2_discussion__v" object metadata are placed into a message-catalog entry, which has an
 * English fallback. The metadata provider is resolved through the service locator on each access.
 */
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;

namespace SeltaVo
{
    public static class CallDiscussionUtil
    {
        static IMetadataProvider MetadataProvider => CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Create error message when discussion is required
        /// </summary>
        /// <param name="products"></param>
        /// <returns></returns>
        public static string GetRequireDiscussionErrorMessage(HashSet<string> products)
        {
            // A null or empty set yields an empty string, so callers can treat empty as no error;
            // it also keeps the Substring below from getting a negative length.
            if (products == null || products.Count == 0)
            {
                return string.Empty;
            }

            string strTemp = string.Empty;
            foreach (var product in products) { strTemp = strTemp + product + ", "; }
            // Drops the trailing ", " added after the last name; e.g. {"A", "B"} builds "A, B, "
            // and becomes "A, B". HashSet enumeration order is not defined, so the listed order
            // may vary.
            strTemp = strTemp.Substring(0, strTemp.Length - 2);

            var call2DiscussionDefn = MetadataProvider.GetDescribeObjectResult("call2_discussion__v");
            return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_REQUIRE_DISCUSSIONS,
                                                    MessageCatalogConstants.MSG_CAT_CALLREPORT, 
                                                    "A {0} is required for the following detailed products: {1}",
                                                    new string[] {call2DiscussionDefn.LabelPlural, strTemp});
        }
    }
}
