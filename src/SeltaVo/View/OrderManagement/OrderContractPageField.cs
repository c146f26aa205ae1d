/*
 * Shows the order's contract field. Read-only fields keep the inherited link-label display.
 * Editable fields get a styled combo box that lists OrderContracts, with its selection bound
 * two-way to UIOrderContract. Both bindings are new and have no Source, so they resolve against
 * the inherited data context rather than the base PageFieldBinding.
 */
using Windows.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Common;
using SeltaVo.Model;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.GenericVM.Lookup;
using SeltaVo.ViewModel.OrderManagement;
using FocusManager=Microsoft.UI.Xaml.Input.FocusManager;

namespace SeltaVo.View.OrderManagement
{
  internal class OrderContractPageField : TortenexLinkLabel
  {
    public OrderContractPageField(DescribeFieldConfig descr)
      : base(descr)
    {
    }

    internal override FrameworkElement CreateControlInstance()
    {
      // Read-only fields keep the base link-label display; only editable fields get a combo box.
      if (this.VMField.ReadOnly)
        return base.CreateControlInstance();
      ComboBox control = new ComboBox();

      // This binding has no Mode, so it takes the framework default and only reads the contract
      // list.
      Binding contstsBinding = new Binding { Path = new PropertyPath("OrderContracts") };

      // Two-way binding, so picking a contract writes UIOrderContract back.
      Binding controlBinding = new Binding { Path = new PropertyPath("UIOrderContract"), Mode = BindingMode.TwoWay };

      control.Style = (Style)Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle];

      // The automation id comes from the field itself, so UI automation can find this combo.
      AutomationProperties.SetAutomationId(control, this.GetAutomationId());
      control.SetBinding(ComboBox.ItemsSourceProperty, contstsBinding);
      control.SetBinding(Selector.SelectedItemProperty, controlBinding);

      return control;
    }
  }
}
