/*
 * Builds account detail sections and swaps the default field for an AccountDetailsCountryPicklist
 * when two things hold: the user may create data change request records for accounts, and network
 * field mappings targeting primary_country__v exist for any country the user works in. Otherwise
 * the base class creates the field.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.Network;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.View.Metadata;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.Common.Features;
using CommonServiceLocator;

namespace SeltaVo.View.AccountDetail
{
    class AccountDetailSection : TortenexSection
    {
        public AccountDetailSection(TortenexPage parentPage, DescribeSectionConfig descr)
            : base(parentPage, descr)
        {
        }

        protected override TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
        {
            if (ServiceLocator.Current.GetInstance<IDataChangeRequestService>().CanCreateDCRRecords(VObjectTypeName.Account))
            {
                var vmAcct = this.ParentPage.DataContext;
                if (vmAcct != null && vmAcct.Model != null)
                {
                    // The candidate countries are the user's valid countries, plus the user's own
                    // country code at the front if it is missing. Example: valid ["US","CA"] and
                    // user country "MX" gives ["MX","US","CA"].
                    List<string> validCountries = MUser.LoginUser.ValidCountries();
                    if (!string.IsNullOrEmpty(MUser.LoginUser.country_code__v))
                    {
                        bool userCountryIsntValid = validCountries.All(x => x != MUser.LoginUser.country_code__v);
                        if (userCountryIsntValid)
                        {
                            validCountries.Insert(0, MUser.LoginUser.country_code__v);
                        }
                    }

                    // A set keeps each mapping id once, even when several countries return the
                    // same mapping.
                    HashSet<string> mappings = new HashSet<string>();
                    foreach (string countryCode in validCountries)
                    {
                        // Each lookup uses the field name, the object name, the person-account
                        // flag and one country. Only mappings whose network field is
                        // primary_country__v contribute their ids.
                        IEnumerable<string> matchingMapings = RepoNetwork.GetCRMFieldMappings(descrField.DefnField.Name, vmAcct.Model.SObjName, vmAcct.IsPerson(), countryCode)
                            .Where(x => x.network_field_api_name__v == "primary_country__v")
                            .Select(x => x.id);

                        mappings.UnionWith(matchingMapings);
                    }

                    // When no mappings are found, control falls through to the default field
                    // creation below.
                    if (mappings.Count > 0)
                    {
                        return new AccountDetailsCountryPicklist(descrField, mappings);
                    }
                }
            }
            return base.CreateTortenexPageField(descrField);
        }
    }
}
