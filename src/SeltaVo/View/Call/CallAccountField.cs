/*
 * Builds the yellow warning for a call report's account field, listing the sample and media
 * products that the account's credential may not receive at the call's addresses. The call report
 * is read from the parent page's data context, its sample and media products are reduced to
 * distinct parent-product values, and these go with the addresses and account credentials to
 * RepoSampleCredentialSettings. Each returned address and product pair becomes one catalog message
 * line.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Call
{
    internal class CallAccountField : SeltaVo.View.Controls.GenericView.Lookup.Account.AccountLinkLabelMVVM
    {
        public CallAccountField(DescribeFieldConfig descr) : base(descr)
        {
        }

        protected override string GetViewYellowWarning()
        {
            // Stays empty when there is no call report, no account, or no restriction, so no
            // warning text is produced.
            string strRestrictedSamplesWarning = "";
            // Becomes null when the parent or page is missing or the page's data context is not a
            // VMCallReport.
            SeltaVo.ViewModel.VMCallReport cr = this.Parent?.ParentPage?.DataContext as SeltaVo.ViewModel.VMCallReport;
            if (cr != null && cr.Account != null)
            {
                List<CallProduct> allSamplesAndMedia = new List<CallProduct>();
                // samples
                allSamplesAndMedia.AddRange(cr.SampleProducts);
                // MEDIA
                allSamplesAndMedia.AddRange(cr.BRCProducts);

                List<string> distinctSampleAndMedia = filterSamples(allSamplesAndMedia);
                
                // capture all restrictions as a tuple (item1 = restricted address and item2 = restricted sample/media)
                var restrictions = RepoSampleCredentialSettings.GetInvalidSampleAddressPairs(cr.Addresses.ToList(), distinctSampleAndMedia,cr.Account.credentials__v);
                foreach (var restriction in restrictions)
                {
                    string restrictedAddress = restriction.Item1;
                    string restrictedSample = restriction.Item2;
                    // With the default template, a label "Physician", address "NY" and product "X"
                    // give "Physicians in NY cannot receive X", because the template appends the
                    // "s".
                    string callAccRestrictionsMessage = MessageManager.getMessageCatalogWithDefault("ACCOUNT_SAMPLE_PRODUCT_RESTRICTION", MessageCatalogConstants.MSG_CAT_CALLREPORT, "{0}s in {1} cannot receive {2}", cr.Account.AccountCredentialsLabel, restrictedAddress, restrictedSample);
                    strRestrictedSamplesWarning += callAccRestrictionsMessage + System.Environment.NewLine;

                }
                // Trim removes the newline left after the last message.
                strRestrictedSamplesWarning = strRestrictedSamplesWarning.Trim();
            }

            return strRestrictedSamplesWarning;
        }

        /// <summary>
        /// Take all products (samples, media) and return distinct "product" values for determining limited ship access
        /// </summary>
        private List<string> filterSamples(List<CallProduct> samples)
        {
            // The set drops duplicates, so a parent product found in both samples and media is
            // checked once.
            HashSet<string> uniqueStrings = new HashSet<string>();
            foreach (var sample in samples)
            {
                SObject parentProduct = null;
                // Products without a parent_product__vr reference add nothing and are never
                // checked for restrictions.
                if (sample.Product.References.TryGetValue("parent_product__vr", out parentProduct))
                {
                    uniqueStrings.Add(parentProduct.ToString());
                }
            }
            return uniqueStrings.ToList();
        }
    }
}
