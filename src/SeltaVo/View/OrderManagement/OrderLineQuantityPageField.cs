/*
 * Gives the order line's Quantity a numeric page field, made read-only when the line cannot be
 * edited. It is also read-only for kit item lines when settings fix kit components. An editable
 * field is switched to case/box entry using the product's quantity per case, and gets localized
 * labels when that quantity is positive. Edits that the control reports are forwarded to the
 * line's OnQuantityChanged.
 */
using CommunityToolkit.WinUI;
using CommunityToolkit.WinUI.Helpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Localization;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.OrderManagement {
    internal class OrderLineQuantityPageField : TortenexNumericField {
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public OrderLineQuantityPageField(DescribeFieldConfig descr) : base(descr) {
        }

        internal override FrameworkElement CreateControlInstance() {
            // follow pagefield order convention to have a page field to actually be editable.
            PageFieldBinding.Path = new PropertyPath("Quantity");
            
            // The cast is not null-checked, so a VMOrderLine data context is a precondition.
            VMOrderLine line = GetDataContext() as VMOrderLine;
            if (!line.CanEdit) {
                VMField.ReadOnly = true;
            }
            // The kit rule is checked only after CanEdit, and only while the field is still
            // editable.
            if (!VMField.ReadOnly && TortenexSettings.KitComponentsFixed) {
                if (line is VMKitItemOrderLine) {
                    VMField.ReadOnly = true;
                }
            }

            FrameworkElement frameworkControl = base.CreateControlInstance();
            if (!VMField.ReadOnly) {
                ExtField extControl = frameworkControl as ExtField;
                if (extControl != null) {
                    extControl.AllowValueChangedWithoutChange = true;
                    // OneTime reads the quantity per case once, when the control is created.
                    extControl.SetBinding(ExtField.BoxPerCaseProperty, new Binding { Path = new PropertyPath("Product.Product.quantity_per_case__v"), Mode = BindingMode.OneTime });
                    extControl.FieldType = ExtFieldType.CaseBox;
                    // Labels are set only for a quantity per case with a value above zero; null or
                    // zero leaves the control's default labels.
                    if (line.Product.Product.quantity_per_case__v.HasValue) {
                        if (line.Product.Product.quantity_per_case__v.Value > 0) {
                            // The boxes label is the picklist label of the product's sample unit
                            // of measure.
                            extControl.LabelBoxes = ValueFormatter.ValueToPicklistLabel(line.Product.Product.sample_u_m__v, _metadataProvider.GetFieldDefn("product__v", "sample_u_m__v", true));
                            extControl.LabelCases = MessageManager.getMessageCatalogWithDefault("CASE", "SAMPLES_MGMT", "Case", new string[0]);
                            extControl.LabelCasesPerCase = MessageManager.getMessageCatalogWithDefault("QUANTITY_PER_CASE", "SAMPLES_MGMT", "({0} per case)", new string[0]);
                            // Fixed unit-of-measure products disable box entry, leaving only cases
                            // editable.
                            if (line.Product.Product.fixed_um__v) {
                                extControl.BoxesEnabled = false;
                            }
                        }
                    }
                    // Only editable ExtField controls get the handler, so read-only quantities
                    // never call OnQuantityChanged.
                    extControl.ValueChanged += extCtrl_EventValueChanged;
                }
            }
            return frameworkControl;
        }
        /// <summary>
        /// Calls OnQuantityChanged only when IsChanged is true and IsValueChanged is false, passing
        /// that IsChanged value and true.
        /// </summary>
        private void extCtrl_EventValueChanged(object sender, System.EventArgs e) {
            ExtField extControl = sender as ExtField;
            VMOrderLine line = GetDataContext() as VMOrderLine;
            if (extControl.IsChanged && !extControl.IsValueChanged) {
                line.OnQuantityChanged(extControl.IsChanged, true);
            }
        }
    }
}
