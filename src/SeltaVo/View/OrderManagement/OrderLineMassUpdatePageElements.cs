/*
 * Page fields for order-line detail values. Each subclass except list price points the
 * base-created binding at one VMOrderLine property. Net price, group discount, group payment and
 * free goods make the field read-only when the line forbids editing, before calling the base to
 * build the control. Each of these casts the data context to VMOrderLine and reads it. Group
 * payment, when editable, returns a stack holding the base text field and a picklist of the line
 * group's payment options. Both bind to GroupPayment and show or hide by the group's
 * ShowPaymentOptions flag.
 */
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Model;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.OrderLine;


/*
 * Purpose: Implements custom fields for the detail fields (Net Price, List Price, Group Discount, Group Payment, Free Goods).
 */

namespace SeltaVo.View.OrderManagement
{
    internal class OrderLineNetPricePageField : TortenexPageField
    {
        public OrderLineNetPricePageField(DescribeFieldConfig descr) : base(descr)
        {
        }
        #region Rendering
        internal override FrameworkElement CreateControlInstance()
        {
            //The PageFieldBinding is created in the base class and must be initialized.
            PageFieldBinding.Path = new PropertyPath("NetPrice");

            var line = (GetDataContext() as VMOrderLine);
			// Net price follows the line's discount permission.
			if (!line.CanEditDiscount)
			{
				VMField.ReadOnly = true;
			}

			return base.CreateControlInstance();
        }
        #endregion

    }

	internal class OrderLineListPricePageField : TortenexPageField
	{
		public OrderLineListPricePageField(DescribeFieldConfig descr) : base(descr)
		{
		}

		#region Rendering
		internal override FrameworkElement CreateControlInstance()
    	{
    		// List price sets no path or read-only state here and uses the base control unchanged.
    		return base.CreateControlInstance();
    	} 
		#endregion

		#region Events
		private void extField_EventValueChanged(object sender, System.EventArgs e)
		{
		}
		#endregion
	}
	
    internal class OrderLineGroupDiscountPageField : TortenexPageField
    {
        public OrderLineGroupDiscountPageField(DescribeFieldConfig descr) : base(descr)
        {
        }

        #region Rendering
        internal override FrameworkElement CreateControlInstance()
        {
            //The PageFieldBinding is created in the base class and must be initialized.
            PageFieldBinding.Path = new PropertyPath("GroupDiscount");

            var line = (GetDataContext() as VMOrderLine);
            // Only an exactly empty product group makes the field read-only; a null product group
            // leaves it editable.
            if (line.OrderLine.product_group__v == string.Empty)
            {
                VMField.ReadOnly = true;
            }

            return base.CreateControlInstance();
        }
        #endregion
    }

    internal class OrderLineGroupPaymentPageField : TortenexPageField, ISpecialCustomExtControl
    {
		private ExtField _picklist;

        public OrderLineGroupPaymentPageField(DescribeFieldConfig descr) : base(descr)
        {
        }

        #region Rendering
        internal override FrameworkElement CreateControlInstance()
        {
            //The PageFieldBinding is created in the base class and must be initialized.
            PageFieldBinding.Path = new PropertyPath("GroupPayment");

			var line = (GetDataContext() as VMOrderLine);
			if(!line.CanEditGroupPayment)
			{
				VMField.ReadOnly = true;
			}

			var groupPayment = base.CreateControlInstance();
			// A read-only field returns the plain base control, without the picklist or visibility
			// bindings.
			if (VMField.ReadOnly)
			{
				return groupPayment;
			}


			var extField = groupPayment as ExtField;
			AutomationProperties.SetAutomationId(extField, GetAutomationId());

			// Later steps read line.OrdGroup, so a line without a group is first passed to its
			// parent order's AddToBrandAndGroup.
			if (line.OrdGroup == null)
			{
				line.Parent.AddToBrandAndGroup(line);
			}
			// The text field and the picklist bind their visibility to the same ShowPaymentOptions
			// flag, through BooleanToCollapsedConverter and BooleanToVisibilityConverter
			// respectively.
			extField.SetBinding(ExtField.VisibilityProperty, new Binding{Path = new PropertyPath("OrdGroup.ShowPaymentOptions"), Converter = new BooleanToCollapsedConverter()});
			extField.SetBinding(Control.IsEnabledProperty, new Binding { Path =new PropertyPath("AllowPaymentTextEdit")});
            var stackPayment = new StackPanel { Children = { extField } };

			_picklist = ExtField.CreateExtField(ExtFieldType.Picklist, this);

			// The suffix keeps the picklist's name apart from the text field's; an unnamed
			// picklist stays unnamed.
			if (!string.IsNullOrEmpty(_picklist.Name))
			{
				_picklist.Name = _picklist.Name + "-Picklist";
			}

			stackPayment.Children.Add(_picklist);



			// If the current payment is missing from a non-empty option list, it is added with its
			// value as both name and label so the picklist can show it. For example, Payment "X"
			// with options A and B appends ("X", "X"). This changes the group's own list.
			if (!string.IsNullOrEmpty(line.OrdGroup.Payment) && line.OrdGroup.PaymentOptions.Count > 0 && line.OrdGroup.PaymentOptions.FirstOrDefault(x => x.Name == line.OrdGroup.Payment) == null)
			{
				line.OrdGroup.PaymentOptions.Add(new PaymentOption(line.OrdGroup.Payment, line.OrdGroup.Payment));
			}

			_picklist.ItemsSource = line.OrdGroup.PaymentOptions;
			_picklist.DisplayMemberPath = "Label";
			_picklist.SelectedValuePath = "Name";


			// Two-way, so picking an option writes GroupPayment, the property the text field binds
			// to as well.
			_picklist.SetBinding(ExtField.SelectedValueProperty, new Binding {Path = new PropertyPath("GroupPayment"), Mode = BindingMode.TwoWay});

			_picklist.SetBinding(UIElement.VisibilityProperty, new Binding {Path = new PropertyPath("OrdGroup.ShowPaymentOptions"), Converter = new BooleanToVisibilityConverter()});

			// The picklist gets the same automation id as the text field.
			AutomationProperties.SetAutomationId(_picklist, GetAutomationId());

			return stackPayment;
        }
        #endregion
    }

    internal class OrderLineFreeGoodsPageField : TortenexPageField
    {
        public OrderLineFreeGoodsPageField(DescribeFieldConfig descr) : base(descr)
        {
        }
        #region Rendering
        internal override FrameworkElement CreateControlInstance()
        {

            //The PageFieldBinding is created in the base class and must be initialized.
            PageFieldBinding.Path = new PropertyPath("FreeGoods");

            var line = (GetDataContext() as VMOrderLine);
            // Free goods becomes read-only when the line disallows editing them.
            if (!line.CanEditFreeGoods)
            {
                VMField.ReadOnly = true;
            }

            var stackExtField = base.CreateControlInstance();

            return stackExtField;

        }
        #endregion
    }
}
