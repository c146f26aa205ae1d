/*
 * Builds the page fields of an address section, making a fixed set of DEA and address fields
 * read-only while an address flagged dea_address__v is in edit mode. Any other field, and any page
 * whose data context is not a VMAddress, gets the base class's field unchanged.
 */
#nullable disable
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.Web.WebView2.Core;
using System.Web;
using System.Windows;
using MelneDor.Common;
using MelneDor.Common.Logging;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common;
using SeltaVo.Settings;
using VQLAnalyzer;
using SeltaVo.ViewModel.HomePage;
using MelneDor.Common.Wrappers;
using SeltaVo.View.Converter;
using Microsoft.UI.Dispatching;
using Windows.System;

namespace SeltaVo.View.Address
{
    class AddressSection : TortenexSection
    {
        public AddressSection(TortenexPage parentPage, DescribeSectionConfig descr) : base(parentPage, descr)
        {
        }

        protected override TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
        {
            VMAddress vmAddress = this.ParentPage.DataContext as VMAddress;

            if (vmAddress == null)
            {
                return base.CreateTortenexPageField(descrField);
            }

            // All listed field names share one check; when it passes, the base field is created
            // and its view-model field is then marked ReadOnly.
            switch(descrField.DescribeField.DefnField.Name)
            {
                case "cds__v":
                case "dea__v":
                case "cds_expiration_date__v":
                case "dea_expiration_date__v":
                case "dea_schedule__v":
                case "street_address_2_cda__v":
                case "city_cda__v":
                case "state_province__v":
                case "postal_code_cda__v":
                case "dea_status__v":
                case "assmca__v":
                case "name__v":
                    if (vmAddress.IsEditMode() && vmAddress.Model != null && (vmAddress.Model as MAddress).dea_address__v)
                    {
                        TortenexPageField readonlyPageField = base.CreateTortenexPageField(descrField);
                        readonlyPageField.VMField.ReadOnly = true;
                        return readonlyPageField;
                    }
                    // Outside edit mode, with no model, or when the address is not a DEA address,
                    // the break leads to the normal base creation below.
                    break;
            }     

            return base.CreateTortenexPageField(descrField);
        }
    }
}
