/*
 * Turns each item of a call layout section into a field configuration, or into nothing when the
 * item should not appear. Only detail sections produce fields. Items with a reference become
 * control fields and may set flags on the parent DescribeCallPageConfig. Zvod reference fields
 * resolve to the address or account field they mirror. Ordinary fields get read-only flags,
 * redirected bind paths or enable bindings by API name. The flags, such as ContainsAccountField
 * and the page's Has... flags, are set only as fields are created. CreateTortenexSection then
 * picks a unique or plain call section from the report view model.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.View.Call;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Model;

namespace SeltaVo.View.Metadata.Call
{
    public class DescribeCallSectionConfig : DescribeSectionConfig
    {
        /// <summary>
        /// Resolved from the service locator when the instance is constructed. It is used only to
        /// look up the source definition of zvod reference fields.
        /// </summary>
        readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public DescribeCallSectionConfig()
        {
        }

        public DescribeCallSectionConfig(DescribePageConfigBase parentPage, DescribeLayoutSection describeLayoutSection)
            : base(parentPage, describeLayoutSection)
        {
        }

        internal bool HasZvodSampleSendStatus { get; set; }

        /// <summary>
        /// Becomes true while fields are created, when account__v appears in a detail section. It
        /// is false before that and this class never resets it.
        /// </summary>
        internal bool ContainsAccountField { get; private set; }

        /// <summary>
        /// Builds a new set on every read, listing the layout reference names treated as app
        /// control fields. Changing a returned set does not affect later reads.
        /// </summary>
        internal override HashSet<string> ValidAppControlFields
        { 
            get { return new HashSet<string> { "call_conflict_status__v", "business_account__v", "state_distributor_address__v", "address_state_distr_status__v", "sample_opt_in__v", "address_sample_send_status__v", "account_sample_status__v", "address_dea_status__v", "address_cds_status__v" }; }
        }

        internal override DescribeFieldConfig CreateDescribeFieldConfig(Field field, DescribeLayoutItem item, DescribeSectionConfig section)
        {
            // Stays null for a section that is not a detail section, so such sections produce no
            // fields at all.
            DescribeFieldConfig pageField = null;
            if (DescrSection is DescribeLayoutDetailSection)
            {
                // Reference items, the sample status mirror and total_expense_attendees_count__v
                // use this value without a null check. They therefore require the parent page to
                // be a DescribeCallPageConfig.
                DescribeCallPageConfig ZvodDescrPage = ParentPage as DescribeCallPageConfig;
                if (!String.IsNullOrEmpty(item.Reference))
                {
                    // sample_opt_in__v and address_sample_send_status__v only set page flags and
                    // leave pageField null, so they produce no field. account_sample_status__v,
                    // business_account__v and every other reference become
                    // DescribeCallControlFieldConfig, the first two also setting a page flag.
                    switch (item.Reference)
                    {
                        case "sample_opt_in__v":
                            ZvodDescrPage.HasZvodSampleOptIn = true;
                            break;
                        case "address_sample_send_status__v":
                            ZvodDescrPage.HasZvodSampleSendStatus = true;
                            break;
                        case "account_sample_status__v":
                            ZvodDescrPage.HasZvodAddressSample = true;
                            pageField = new DescribeCallControlFieldConfig(field, item, section);
                            break;
                        case "business_account__v":
                            ZvodDescrPage.HasZvodBusinessAccount = true;
                            pageField = new DescribeCallControlFieldConfig(field, item, section);
                            break;
                        default:
                            pageField = new DescribeCallControlFieldConfig(field, item, section);
                            break;
                    }
                }
                else if (SeltaVo.Model.MCall.IsZvodReferenceField(field))
                {
                    // Zvod reference fields are mirrors of an address or account field; see
                    // getZvodReferencePageField.
                    pageField = getZvodReferencePageField(field, item, section);
                }
                else
                {
                    // Ordinary fields start from the base configuration and are then adjusted by
                    // API name. The result is used after the switch unless a case returns null.
                    var CallField = base.CreateDescribeFieldConfig(field, item, section);
                    switch (field.Name)
                    {
                        // Marks the section as holding the account field; the account on a call
                        // cannot be edited here.
                        case "account__v":
                            ContainsAccountField = true;
                            CallField.ReadOnly = true;
                            break;
                        case "call2_status__v":
                        case "disclaimer__v":
                        case "city__v":
                        case "state_province__v":
                        case "signature_date__v":
                        case "zip__v":
                        case "zip_4__v":
                        case "location_name__v":
                        case "first_submitted_datetime__v":
                        case "call_mark_complete_datetime__v":
                        case "signature__v":
                        case "call_type__v":
                        case "attendees__v":
                        case "last_device__v":
                            CallField.ReadOnly = true;
                            break;
                        // Sample receiver fields bind to the same name on SampleReceiverCall and
                        // cannot be edited. For example, license__v becomes
                        // SampleReceiverCall.license__v.
                        case "dea_zip__v":
                        case "license__v":
                        case "ship_license__v":
                        case "ship_country__v":
                        case "dea_status__v":
                        case "ship_state__v":
                        case "ship_zip_4__v":
                        case "license_status__v":
                        case "dea__v":
                        case "cds__v":
                        case "ship_dea_expiration_date__v":
                        case "ship_cds_expiration_date__v":
                        case "dea_state__v":
                        case "dea_zip_4__v":
                        case "ship_city__v":
                        case "dea_address__v":
                        case "ship_assmca__v":
                        case "dea_expiration_date__v":
                        case "cds_expiration_date__v":
                        case "ship_address_line_1__v":
                        case "ship_address_line_2__v":
                        case "ship_license_status__v":
                        case "dea_address_line_1__v":
                        case "dea_address_line_2__v":
                        case "dea_city__v":
                        case "ship_zip__v":
                        case "ship_dea__v":
                        case "ship_cds__v":
                        case "assmca__v":
                        case "ship_to_address_text__v":
                        case "ship_license_expiration_date__v":
                        case "license_expiration_date__v":
                            CallField.DescribeField.BindProperty = $"SampleReceiverCall.{field.Name}";
                            CallField.ReadOnly = true;
                            break;
                        // Supervising physician fields are redirected the same way but keep their
                        // editable state.
                        case "supervising_physician_name__v":
                        case "supervising_physician_credential__v":
                        case "supervising_physician_license__v":
                            CallField.DescribeField.BindProperty = $"SampleReceiverCall.{field.Name}";
                            break;
                        // Account display fields bind to the call's Account and are read-only. For
                        // example, preferred_name__v becomes Account.preferred_name__v.
                        case "preferred_name__v":
                        case "call_reminder__v":
                        case "account_identifier__v":
                            CallField.DescribeField.BindProperty = $"Account.{field.Name}";
                            CallField.ReadOnly = true;
                            break;
                        case "primary_parent__v":
                            CallField.DescribeField.BindProperty = $"Account.{field.Name}";
                            CallField.ReadOnly = true;
                            break;
                        case "account_credentials__v":
                            // Bound to a label property on the account instead of the raw field
                            // value.
                            CallField.DescribeField.BindProperty = "Account.AccountCredentialsLabel";
                            CallField.ReadOnly = true;
                            break;
                        // These fields are enabled or disabled through the EnableSampleSelect path
                        // of the bound data. Any exception while building the binding is caught,
                        // and the field keeps its default enable state.
                        case "call_date__v":
                        case "sample_card__v":
                        case "sample_card_reason__v":
                        case "sample_send_card__v":
                            try
                            {
                                CallField.EnableBinding =
                                    new Microsoft.UI.Xaml.Data.Binding
                                    {
                                        Path = new Microsoft.UI.Xaml.PropertyPath("EnableSampleSelect")
                                    };
                            }
                            catch { }
                            break;
                        case "call_datetime__v":
                            try
                            {
                                CallField.EnableBinding =
                                    new Microsoft.UI.Xaml.Data.Binding
                                    {
                                        Path = new Microsoft.UI.Xaml.PropertyPath("EnableSampleSelect")
                                    };
                                // call_datetime__v gets the same enable binding and is also made
                                // required. If building the binding throws, Required is never set.
                                CallField.Required = true;
                            }
                            catch { }
                            break;
                        case "total_expense_attendees_count__v":
                            // Records on the page that the attendee count is on the layout; the
                            // field itself is kept unchanged.
                            ZvodDescrPage.TotalExpenseAttendeesCountOnLayout = true;
                            break;
                        case "attendee_list__v":
                            // Lets the attendee list take the full width of the section.
                            CallField.SpanAllColumns = true;
                            break;
                        case "parent_address__v":
                        case "check_in_longitude__v":
                        case "check_in_timestamp__v":
                        case "check_in_latitude__v":
                        case "check_in_location_services_status__v":
                        case "check_in_status__v":
                        case "ship_to_address__v":
                            // Address link, check-in and ship-to address fields are left out of
                            // the section entirely.
                            return null;
                        default:
                            break;
                    }
                    pageField = CallField;
                }
            }
            // Null means the item is not shown. That covers a non-detail section, a flag-only
            // reference, a left-out field, or a zvod reference whose source could not be resolved
            // or whose object is neither address nor account.
            return pageField;
        }

        /// <summary>
        /// Resolves a zvod reference from its label, which must hold an object name and a field
        /// name separated by a dot, after five leading characters. For example, a label of five
        /// characters followed by address__v.city__v gives objectNameKey address__v and
        /// fieldNameKey city__v. A label whose first dot comes before index 5 makes Substring
        /// throw.
        /// </summary>
        private DescribeFieldConfig getZvodReferencePageField(Field field, DescribeLayoutItem item, DescribeSectionConfig section)
        {
            DescribeFieldConfig pageField = null;
            var nameTemp = field.Label;
            var objectNameKey = nameTemp.Substring(5, nameTemp.IndexOf('.') - 5);
            var fieldNameKey = nameTemp.Substring(nameTemp.IndexOf('.') + 1);
            // Looks up the definition of the source field. When none is found, the item is skipped
            // by returning null.
            Field parentField = _metadataProvider.GetFieldDefn(objectNameKey, fieldNameKey, true);
            if (parentField == null)
            {
                return pageField;
            }
            // Generic mirrors are built from a clone with empty picklist dependencies, so they do
            // not carry the source field's dependency rules. The DEA status and sample status
            // cases use the looked-up definition directly.
            Field mirrorField = parentField.Clone();
            mirrorField.PicklistDependencies = new PicklistDependencies();

            switch (objectNameKey)
            {
                case "address__v":
                    switch (fieldNameKey)
                    {
                        case "dea_status__v":
                            pageField = new DescribeCallDEAStatus(parentField, section);
                            break;
                        case "sample_status__v":
                            pageField = new DescribeCallSampleStatus(parentField, section);
                            (ParentPage as DescribeCallPageConfig).HasZvodAddressSample = true;
                            break;
                        default:
                            pageField = new DescribeFieldConfig(mirrorField, null, section);
                            // Fields that exist as properties on MAddress bind directly, as in
                            // CallAddress.city__v. All others bind through the CustomFields
                            // indexer and are recorded in the page's BoundCustomProperties.
                            if (typeof(MAddress).GetRuntimeProperty(fieldNameKey) != null)
                            {
                                pageField.DescribeField.BindProperty = $"CallAddress.{fieldNameKey}";
                            }
                            else
                            {
                                pageField.DescribeField.BindProperty = $"CallAddress.CustomFields[{fieldNameKey}]";
                                section.ParentPage.BoundCustomProperties.Add($"CallAddress.{fieldNameKey}");
                            }
                            break;
                    }
                    break;
                case "account__v":
                    pageField = new DescribeFieldConfig(mirrorField, null, section);
                    // Same rule for account fields, checked against MAccount. For example, a field
                    // with no matching property, say x__c, binds to Account.CustomFields[x__c] and
                    // is recorded as Account.x__c.
                    if (typeof(MAccount).GetRuntimeProperty(fieldNameKey) != null)
                    {
                        pageField.DescribeField.BindProperty = $"Account.{fieldNameKey}";
                    }
                    else 
                    {
                        pageField.DescribeField.BindProperty = $"Account.CustomFields[{fieldNameKey}]";
                        section.ParentPage.BoundCustomProperties.Add($"Account.{fieldNameKey}");
                    }
                    break;
            }
            // Reference fields are always read-only. For an object key other than address__v or
            // account__v, pageField stays null and the item is skipped.
            if (pageField != null)
                pageField.ReadOnly = true;
            return pageField;
        }

        /// <summary>
        /// Uses UniqueCallSection only when the page is a VCallReportPage whose DataContext is a
        /// VMCallReport in group-unique or child-call mode. Any other page type or data context
        /// gets a plain CallSection.
        /// </summary>
        internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
        {
            var callReportPage = tortenexPage as VCallReportPage;
            if (callReportPage != null)
            {
                var tortenexReport = callReportPage.DataContext as ViewModel.VMCallReport;
                if (tortenexReport != null)
                {
                    if (tortenexReport.IsGroupUnique || tortenexReport.IsChildCallMode)
                    {
                        return new UniqueCallSection(tortenexPage, this);
                    }
                }
                return new CallSection(tortenexPage, this);
            }
            return new CallSection(tortenexPage, this);
        }
    }
}
