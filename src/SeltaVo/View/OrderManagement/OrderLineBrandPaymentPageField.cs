/*
 * Creates the brand payment control for an order line. It is forced to read-only when the line
 * disallows brand payment edits. When editable, it wraps the base ExtField and a picklist of the
 * brand's payment options in a StackPanel. The text field collapses and the picklist shows
 * according to OrdBrand.ShowPaymentOptions, and both write BrandPayment.
 */
using System.Linq;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.GenericVM.Lookup;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using Binding=Microsoft.UI.Xaml.Data.Binding;
using BindingMode=Microsoft.UI.Xaml.Data.BindingMode;
using PropertyPath=Microsoft.UI.Xaml.PropertyPath;
using Visibility=Microsoft.UI.Xaml.Visibility;
using AutomationProperties=Microsoft.UI.Xaml.Automation.AutomationProperties;

namespace SeltaVo.View.OrderManagement
{
  internal class OrderLineBrandPaymentPageField : TortenexPageField, ISpecialCustomExtControl
  {
    public OrderLineBrandPaymentPageField(DescribeFieldConfig descr)
      : base(descr)
    { }

    /// <summary>
    /// The picklist is created per control instance and is stored so it lives alongside the text
    /// field.
    /// </summary>
    private ExtField _picklist;

    internal override Microsoft.UI.Xaml.FrameworkElement CreateControlInstance()
    {
      this.PageFieldBinding.Path = new PropertyPath("BrandPayment");

      var vmOrderLine = this.GetDataContext() as VMOrderLine;
      if (!vmOrderLine.CanEditBrandPayment)
      {
        // This must be set before the base call, which reads ReadOnly when building the element.
        this.VMField.ReadOnly = true;
      }

      var element = base.CreateControlInstance();

      if (this.VMField.ReadOnly)
      {
        return element;
      }
      var control = element as ExtField;
      AutomationProperties.SetAutomationId(control, this.GetAutomationId());
      // Ensures the line has a brand before the bindings and options below read OrdBrand.
      if (vmOrderLine.OrdBrand == null)
      {
        vmOrderLine.Parent.AddToBrandAndGroup(vmOrderLine);
      }

      if (control != null)
      {
        // The text field and picklist use opposite converters on the same flag, so only one of
        // them is shown at a time.
        control.SetBinding(Control.VisibilityProperty,
          new Binding
          {
            Path = new PropertyPath("OrdBrand.ShowPaymentOptions"),
            Converter = new BooleanToCollapsedConverter()
          }
          );

      // The text field is enabled only while AllowPaymentTextEdit is true.
      control.SetBinding(Control.IsEnabledProperty, new Binding { Path = new PropertyPath("AllowPaymentTextEdit") });

        var stackPanel = new StackPanel { Children = { control } };
        _picklist = ExtField.CreateExtField(ExtFieldType.Picklist, this);

        // A suffix is added only when the picklist has a name, which keeps its name distinct from
        // the text field's.
        if (!string.IsNullOrEmpty(_picklist.Name))
        {
          _picklist.Name += "-Picklist";
        }
        
        stackPanel.Children.Add(_picklist);

        // Example: if Payment is "X", the options are non-empty, and no option is named "X", then
        // an option with name and label "X" is added so the current value can be selected and
        // displayed.
        if (!string.IsNullOrEmpty(vmOrderLine.OrdBrand.Payment) && vmOrderLine.OrdBrand.PaymentOptions.Count > 0 &&
            vmOrderLine.OrdBrand.PaymentOptions.FirstOrDefault(x => x.Name == vmOrderLine.OrdBrand.Payment) == null)
        {
          vmOrderLine.OrdBrand.PaymentOptions.Add(new PaymentOption(vmOrderLine.OrdBrand.Payment, vmOrderLine.OrdBrand.Payment));
        }

        _picklist.ItemsSource = vmOrderLine.OrdBrand.PaymentOptions;
        _picklist.DisplayMemberPath = "Label";
        // Options display Label and store Name, which is written two-way into BrandPayment.
        _picklist.SelectedValuePath = "Name";

        _picklist.SetBinding(ExtField.SelectedValueProperty, new Binding {Path = new PropertyPath("BrandPayment"), Mode = BindingMode.TwoWay});
        _picklist.SetBinding(Control.VisibilityProperty,
          new Binding
          {
            Path = new PropertyPath("OrdBrand.ShowPaymentOptions"),
            Converter = new BooleanToVisibilityConverter()
          });
        AutomationProperties.SetAutomationId(_picklist, GetAutomationId());
        return stackPanel;
      }
      // Reached when the base element is not an ExtField. In that case no picklist is added.
      return element;
    }
  }
}
