/*
 * Builds the multi-line delivery detail text for a medical inquiry, chosen by delivery_method__v.
 * Mail methods use the linked address record when there is one. Otherwise they use the inquiry's
 * own address fields, taken either from the supplied VMField set or from the default
 * DescribeDeliveryDetail.addrFields list. Phone, email and fax return the matching single field.
 * City, state and zip are merged into one line by BuildCSZString, and picklist codes are shown as
 * labels.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CommonServiceLocator;
using SeltaVo.View.Metadata.MedicalInquiry;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using System.Linq;

namespace SeltaVo.Model
{
    public static class MMedicalInquiryExtensions
    {
        public static string GetDeliveryDetail(this MMedicalInquiry medInq, ISet<VMField> addressfields, IEnumerable<TortenexPicklistEntry> countryPicklistEntries)
        {
            string returnStr = null;
            switch (medInq.delivery_method__v)
            {
                case "mail__v":
                case "urgent_mail__v":
                    // A linked address whose name__v equals the localized "none" string is treated
                    // as no address, so the inquiry's own fields are used instead.
                    if (medInq.address__v != null && !string.Equals(medInq.address__v.name__v, SeltaVo.Settings.MessageManager.StringNone))
                    {
                        var sb = new StringBuilder();

                        // A "\n" is added only between non-empty parts, so missing parts leave no
                        // blank lines.
                        if(!string.IsNullOrEmpty(medInq.address__v.name__v))
                            sb.Append(medInq.address__v.name__v); 

                        if (!string.IsNullOrEmpty(medInq.address__v.street_address_2_cda__v))
                        {
                            if(sb.Length > 0)
                                sb.Append("\n");
                            sb.Append(medInq.address__v.street_address_2_cda__v);
                        }
                        var csz = BuildCSZString(medInq.address__v.city_cda__v, medInq.address__v.state_province__v, medInq.address__v.postal_code_cda__v);
                        if (!string.IsNullOrEmpty(csz))
                        {
                            if (sb.Length > 0)
                                sb.Append("\n");
                            sb.Append(csz);
                        }
                        if(!string.IsNullOrEmpty(medInq.address__v.country__v))
                        {
                            if (sb.Length > 0)
                                sb.Append("\n");
                            // The country code is shown as its label from the address__v
                            // country__v picklist.
                            var displayValue = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetPicklistLabel(medInq.address__v.country__v, "address__v", "country__v");
                            sb.Append(displayValue);
                        }
                        returnStr = sb.ToString();
                    }
                    else
                    {
                        // cszAdded makes the first of city__v, state_province__v or zip__v produce
                        // the combined line and the later ones produce nothing. The line therefore
                        // appears once, at the position of whichever of those fields is met first.
                        bool cszAdded = false;
                        if (addressfields != null && addressfields.Count > 0)
                        {
                            var sb = new StringBuilder();
                            foreach (var field in addressfields)
                            {
                                object displayValue = null;
                                var fieldName = field.DescribeControl.DefnField.Name;

                                if (fieldName.Equals("city__v") ||
                                    fieldName.Equals("state_province__v") ||
                                    fieldName.Equals("zip__v"))
                                {
                                    if (!cszAdded)
                                    {
                                        displayValue = BuildCSZString(medInq.city__v, medInq.state_province__v, medInq.zip__v);
                                        cszAdded = true;
                                    }
                                }
                                else
                                {
                                    displayValue = medInq.GetValue(fieldName);
                                }

                                // Only values that the inquiry's HasValue accepts are appended,
                                // each through its string form.
                                if (medInq.HasValue(displayValue))
                                {
                                    if (sb.Length > 0)
                                        sb.Append("\n");
                                    sb.Append(displayValue);
                                }

                            }
                            returnStr = sb.ToString();
                        }
                        else
                        {
                            var sb = new StringBuilder();
                            // Without a field set, the default list is used. Unlike the branch
                            // above, country__v here is mapped to its label through
                            // countryPicklistEntries, falling back to the raw code when no entry
                            // matches.
                            foreach (var fieldName in DescribeDeliveryDetail.addrFields)
                            {
                                object displayValue = null;
                                if (fieldName.Equals("city__v") ||
                                    fieldName.Equals("state_province__v") ||
                                    fieldName.Equals("zip__v"))
                                {
                                    if (!cszAdded)
                                    {
                                        displayValue = BuildCSZString(medInq.city__v, medInq.state_province__v, medInq.zip__v);
                                        cszAdded = true;
                                    }
                                }
                                else if (fieldName == "country__v")
                                {
                                    displayValue = countryPicklistEntries.FirstOrDefault(i=> i.Value == medInq.country__v)?.Label??medInq.country__v;
                                }
                                else
                                {
                                    displayValue = medInq.GetValue(fieldName);
                                }
                                
                                if (medInq.HasValue(displayValue))
                                {
                                    if (sb.Length > 0)
                                        sb.Append("\n");
                                    sb.Append(displayValue);
                                }
                            }
                            returnStr = sb.ToString();
                        }
                    }
                    break;
                case "phone__v":
                    returnStr = medInq.phone_number__v;
                    break;
                case "email__v":
                    returnStr = medInq.email__v;
                    break;
                case "fax__v":
                    returnStr = medInq.fax_number__v;
                    break;
            }
            // Delivery methods not listed above, and a null field value, both give an empty
            // string.
            return returnStr ?? string.Empty;
        }

        /// <summary>
        /// Joins the parts as "City, State Zip" and skips empty parts along with their separators.
        /// For example, city "Boston", an empty state and zip "02108" give "Boston 02108"; a zip
        /// alone gives just the zip.
        /// </summary>
        private static string BuildCSZString(string city, string state, string zip)
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(city))
            {
                sb.Append(city);
            }
            if (!string.IsNullOrEmpty(state))
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                // The state is a picklist code and is always shown through the address__v
                // state_province__v label, even when it comes from the inquiry's own state field.
                var sPickListLabel = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetPicklistLabel(state, "address__v", "state_province__v");
                sb.Append(sPickListLabel);
            }
            if (!string.IsNullOrEmpty(zip))
            {
                if (sb.Length > 0)
                {
                    sb.Append(" ");
                }
                sb.Append(zip);
            }
            return sb.ToString();
        }

    }
}
