/*
 * Makes the first address line read-only when the bound address model is locked. AddressData reads
 * the address view model from the parent's data context, or from the parent page's when that is
 * null. CreateControlInstance checks that view model before handing control creation to the base
 * class.
 */
using SeltaVo.ViewModel;
namespace SeltaVo.View.Address
{
    using Microsoft.UI.Xaml;
    using SeltaVo.Model;
    using SeltaVo.View.Metadata;
    using SeltaVo.ViewModel;
    internal class AddressLine1PageField : TortenexPageField
    {
        public AddressLine1PageField(DescribeFieldConfig descr) : base(descr)
        {
        }

        /// <summary>
        /// Gets the addressdata
        /// </summary>
        internal VMAddress AddressData
        {
            get
            {
                if (this.Parent.DataContext != null)
                {
                    return this.Parent.DataContext as VMAddress;
                }

                return this.Parent.ParentPage.DataContext as VMAddress;
            }
        }

        internal override FrameworkElement CreateControlInstance()
        {
            if (this.AddressData.VMState == SeltaVo.Metadata.eObjectState.View || this.VMField.ReadOnly || !(this.AddressData.Model is MAddress))
            {
                return base.CreateControlInstance();
            }

            // ReadOnly is set before the base call so the base control is created read-only.
            // Nothing here clears the flag afterwards. View state, an already read-only field, or
            // a model that is not an MAddress skip this step.
            if ((this.AddressData.Model as MAddress).lock__v)
            {
                this.VMField.ReadOnly = true;
            }

            return base.CreateControlInstance();
        }
    }
}
