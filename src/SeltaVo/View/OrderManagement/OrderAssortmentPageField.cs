/*
 * Shows an order's assortment field. Read-only fields fall back to the inherited link-label
 * display. Editable fields get a styled combo box whose items come from ActiveAssortments and
 * whose selection is bound two-way to SelectedAssortment. Both bindings are built without a
 * Source, so they resolve against whatever data context the combo inherits.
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
  public class OrderAssortmentPageField : TortenexLinkLabel
  {
    //______________________________________________ CONSTRUCTORS _____________________________________________
    public OrderAssortmentPageField(DescribeFieldConfig descr)
      : base(descr) { }
    //_______________________________________ PROTECTED and INTERNAL METHODS __________________________________
    internal override FrameworkElement CreateControlInstance()
    {
      // Read-only fields keep the base link-label display; only editable fields get a combo box.
      if (this.VMField.ReadOnly)
        return base.CreateControlInstance();
    
      // Choices come from the data context's ActiveAssortments.
      Binding assortmentsBinding = new Binding();      
      assortmentsBinding.Path = new PropertyPath("ActiveAssortments");

      ComboBox control = new ComboBox();
      control.Style = (Style)Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle];
      AutomationProperties.SetAutomationId(control, this.GetAutomationId());
      // No Mode is set on the items binding, so it keeps the framework default and only reads the
      // assortment list.
      control.SetBinding(ItemsControl.ItemsSourceProperty, assortmentsBinding);

      // Two-way binding, so picking an item writes SelectedAssortment back.
      Binding pageFieldBinding = new Binding();      
      pageFieldBinding.Path = new PropertyPath("SelectedAssortment");
      pageFieldBinding.Mode = BindingMode.TwoWay;

      // This is a fresh binding, not the inherited PageFieldBinding, so any path or converter the
      // base set there does not reach the combo.
      control.SetBinding(Selector.SelectedItemProperty, pageFieldBinding);
      return control;
    }
  }
}
