/*
 * Renders the call followup assigned-to field as a combo box listing attendees, with the chosen
 * user bound two-way. A read-only field falls back to the base control, so none of the combo box
 * setup applies.
 */
using DataModelsShared;
using SeltaVo.Common;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Automation;

namespace SeltaVo.View.Call.CallFollowup
{
    public class CallFollowupAssignedToField : TortenexPageField
    {
        public CallFollowupAssignedToField(DescribeFieldConfig descr) : base(descr) { }
        /// <summary>
        /// The `as` cast yields null when the parent page's data context is not a VMCallReport.
        /// </summary>
        internal VMCallReport CallData => Parent.ParentPage.DataContext as VMCallReport;
        #region Generate Controls
        internal override FrameworkElement CreateControlInstance()
        {
            if (VMField.ReadOnly) return base.CreateControlInstance();

            // ComboBox Binding
            Binding listBinding = new Binding { Mode = BindingMode.OneWay, Path = new PropertyPath("Attendees") };
            Binding selectedItemBinding = new Binding { Path = new PropertyPath("SelectedUser"), Mode = BindingMode.TwoWay };
            var comboBox = new ComboBox();
            comboBox.SetBinding(ItemsControl.ItemsSourceProperty, listBinding);
            comboBox.SetBinding(Selector.SelectedItemProperty, selectedItemBinding);
            // SelectedValue then reads the id under each item's Entity, not the item itself.
            comboBox.SelectedValuePath = "Entity.id";
            // An `as` lookup, so a missing or mistyped template leaves the ItemTemplate null.
            comboBox.ItemTemplate = Application.Current.Resources["CallFollowupTextTemplate"] as DataTemplate;
            // A direct cast, so a resource of a type other than Style throws InvalidCastException.
            comboBox.Style = (Style)Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle];
            // Automation Id
            AutomationProperties.SetAutomationId(comboBox, GetAutomationId());
            return comboBox;
        }
        #endregion
    }
}
