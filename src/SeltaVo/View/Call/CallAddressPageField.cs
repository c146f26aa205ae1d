/*
 * Shows a call's parent address as an editable drop down of the addresses in the data context,
 * falling back to the base control when the field is read-only. The selected address id is written
 * to Call.parent_address__v. The enabled state comes from HasSignedAttendee through
 * BooleanToDisableConverter for group unique calls, and from Call.signature__v through
 * EmptyToBoolean otherwise.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;

using SeltaVo.Common;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Call
{
    /// <summary>
    /// This is a subclass of TortenexPageField that wants to be drawn as a drop down.
    /// </summary>
    internal class CallAddressPageField : TortenexPageField
    {
        public CallAddressPageField(DescribeFieldConfig descr) : base(descr)
        {
        }

        /// <summary>
        /// Call report of the parent page, or null when the page's data context is something else.
        /// </summary>
        internal VMCallReport CallData
        {
            get { return this.Parent.ParentPage.DataContext as VMCallReport; }
        }

        internal override FrameworkElement CreateControlInstance()
        {
            // Only used for Call edit detail mode.
            if (this.VMField.ReadOnly) 
                return base.CreateControlInstance();

			// Replaces the field's default binding path so the combo box selection is stored on
			// the call itself.
			this.PageFieldBinding.Path = new PropertyPath("Call.parent_address__v");

            Binding bindAccountAddresses = new Binding();
            bindAccountAddresses.Path = new PropertyPath("Addresses");
            ComboBox ctrl = new ComboBox();
            ctrl.SetBinding(ItemsControl.ItemsSourceProperty, bindAccountAddresses);
            ctrl.SetBinding(Selector.SelectedValueProperty, this.PageFieldBinding);

            // Items are matched and stored by their id member, so the bound value is an address id
            // rather than an address object.
            ctrl.SelectedValuePath = "id";
            ctrl.ItemTemplate = Microsoft.UI.Xaml.Application.Current.Resources["CallAddressDataTemplate"] as DataTemplate;
			ctrl.Style = (Style)Microsoft.UI.Xaml.Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle];
            // A null CallData falls through to the signature based binding.
            if (this.CallData != null && this.CallData.IsGroupUnique)
            {
                ctrl.SetBinding(Control.IsEnabledProperty, new Binding()
                {
                    Path = new PropertyPath("HasSignedAttendee"), 
                    Converter = new BooleanToDisableConverter()
                });
            }
            else
            {
                ctrl.SetBinding(Control.IsEnabledProperty, new Binding()
                {
                    Path = new PropertyPath("Call.signature__v"),
                    Converter = new EmptyToBoolean()
                });
            }
            AutomationProperties.SetAutomationId(ctrl, this.GetAutomationId());

            return ctrl;
        }
    }
}
