/*
 * Supplies the detail-group field of a medical discussion. Read-only pages fall back to the base
 * control, and edit pages get a combo box that lists DetailGroups and has its selection bound
 * two-way to DetailGroup.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

using Tortenex.CrmDesktop.Common.Features;

using SeltaVo.Common;
using SeltaVo.ViewModel.Call;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.Call.MedicalDiscussion;

public class MedicalDiscussionDetailGroupPageField : TortenexPageField
{
    public MedicalDiscussionDetailGroupPageField(DescribeFieldConfig descr) : base(descr)
    {
    }

    internal override FrameworkElement CreateControlInstance()
    {
        if (VMField.ReadOnly)
        {
            return base.CreateControlInstance();
        }
        
        Binding detailGroupItemsBinding = new Binding
        {
            Path = new PropertyPath("DetailGroups")
        };

        ComboBox DetailGroupComboBox = new ComboBox();
        DetailGroupComboBox.Style = (Style)Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle];
        AutomationProperties.SetAutomationId(DetailGroupComboBox, GetAutomationId());
        DetailGroupComboBox.SetBinding(ItemsControl.ItemsSourceProperty, detailGroupItemsBinding);

        // SelectedItem is bound to the object itself, with no SelectedValuePath, so DetailGroup
        // has to hold an element of DetailGroups for a selection to show in the box.
        Binding selectedBinding = new Binding
        {
            Path = new PropertyPath("DetailGroup"),
            Mode = BindingMode.TwoWay
        };

        DetailGroupComboBox.SetBinding(Selector.SelectedItemProperty, selectedBinding);

        return DetailGroupComboBox;
    }
}
