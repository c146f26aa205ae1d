/*
 * Creates the campaign control for an order page. In read-only mode it uses the base link label.
 * Otherwise it builds a combo box whose items come from OrderCampaigns and whose selection is
 * bound to UIOrderCampaign.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Common;
using SeltaVo.Model;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.GenericVM.Lookup;
using SeltaVo.ViewModel.OrderManagement;
using FocusManager=Microsoft.UI.Xaml.Input.FocusManager;

namespace SeltaVo.View.OrderManagement
{
  internal class OrderCampaignPageField : TortenexLinkLabel
  {
    //______________________________________________ CONSTRUCTORS _____________________________________________
    public OrderCampaignPageField(DescribeFieldConfig descr)
      : base(descr) { }

    internal override FrameworkElement CreateControlInstance()
    {
      if (this.VMField.ReadOnly)
        return base.CreateControlInstance();

      // The field binding is redirected to the view model's UIOrderCampaign object and its
      // converter is cleared, so the selected item is passed through as is.
      this.PageFieldBinding.Path = new PropertyPath("UIOrderCampaign");
      this.PageFieldBinding.Converter = null;

      // No mode is set, so this binding uses the platform default.
      Binding orderCampaignsBinding = new Binding();      
      orderCampaignsBinding.Path = new PropertyPath("OrderCampaigns");

      ComboBox control = new ComboBox();      
      control.Style = (Style)Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle];
      AutomationProperties.SetAutomationId(control, this.GetAutomationId());
      control.SetBinding(ItemsControl.ItemsSourceProperty, orderCampaignsBinding);      
      // ItemsSource is bound before SelectedItem so the selection has a list to match against.
      control.SetBinding(Selector.SelectedItemProperty, this.PageFieldBinding);

      return control;
    }
  }
}
