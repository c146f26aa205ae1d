/*
 * Shows the view model's selected line in an entry pane and lets the user move between lines. The
 * constructor sets DataContext to the selected item, picks whether the product-info button shows,
 * and subscribes to the DataEntryPage's navigation event, which moves the selection up or down.
 * Rendering then rebuilds the pane for the current selection from _dataEntryPage.Render. For order
 * lines it also adds a scrolling list of line information whose item templates
 * LineInfoTemplateSelector chooses by LineInfoType. CleanUp detaches the handler and releases the
 * page and view model, so Rendering and UpdateUpDownButtons need to run before it.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using Windows.Foundation;

namespace SeltaVo.View.OrderManagement
{
    /// <summary>
    ///     Interaction logic for OrderLineEntry.xaml
    /// </summary>
    internal sealed partial class OrderLineEntry : UserControl
    {
        #region Fields

        /// <summary>
        /// Renders the entry fields and raises navigation events; CleanUp unsubscribes from it and
        /// clears it.
        /// </summary>
        private DataEntryPage _dataEntryPage;
        private IMassDataEntry _vm;
        private Action _closeAction;
        #endregion


        #region Ctor, Form Loading
        public OrderLineEntry(DataEntryPage dataEntryPage, IMassDataEntry vm , Action closeAction)
        {
            InitializeComponent();


            // The pane binds to the selected item, not to the view model itself; Rendering reads
            // it again after each move.
            DataContext = vm.GetSelectedItem();


            _vm = vm;

            // Only a ViewOrderLine view model gets the product-info button, and
            // ProductInfo_Clicked casts _vm to that type.
            if (vm is ViewOrderLine)
            {
                ProductInfo.Visibility = Visibility.Visible;
            }
            else
            {
                ProductInfo.Visibility = Visibility.Collapsed;
            }

            _closeAction = closeAction;
            _dataEntryPage = dataEntryPage;
            // The page keeps a reference to this control through this handler until CleanUp
            // removes it.
            _dataEntryPage.EventNavigation += DataEntryPage_EventNavigation;
        }

        private void DataEntryPage_EventNavigation(object sender, EventArgsGeneric e)
        {
            // A paramInt of -1 moves up; any other value, such as 1 or 0, moves down.
            if (e.paramInt == -1)
            {
                _vm.MoveUp();
            }
            else
            {
                _vm.MoveDown();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Unsubscribing first means later navigation events no longer reach this control once _vm
        /// is null.
        /// </summary>
        public void CleanUp()
        {
            if (_dataEntryPage != null)
            {
                _dataEntryPage.EventNavigation -= DataEntryPage_EventNavigation;
                _dataEntryPage.Cleanup();

            }

            _dataEntryPage = null;
            _vm = null;
        }

        /// <summary>
        /// Acts on the ExtPanel put in LineEntry by Rendering; before the first Rendering there is
        /// no child and nothing happens.
        /// </summary>
        public void TriggerLineChangeAccept()
        {

            //This is needed to keep the number field from losing focus when
            //ENTER is pressed.   For some reason, the focus is always lost
            //and this forces the field's value to be accepted.
            if (LineEntry.Child != null)
            {
                (LineEntry.Child as ExtPanel).AcceptNumberValue();
            } 
        }

        /// <summary>
        /// A separator is added only when the panel already has children, so an empty panel stays
        /// empty and a panel with one child gets a border after it.
        /// </summary>
        private static void AddLine(StackPanel stackPanel)
        {
            if (stackPanel.Children.Count > 0)
            {
                stackPanel.Children.Add(new Border()
                {
                    BorderBrush = (Microsoft.UI.Xaml.Application.Current.Resources["ColorD"] as SolidColorBrush),
                    Margin = new Thickness(0, 10, 0, 4),
                    BorderThickness = new Thickness(1),
                });
            }
        }

        private void ProductInfo_Clicked(object sender, RoutedEventArgs routedEventArgs)
        {
            // Returns unless the selected item is an order line that has a product.
            if (DataContext is VMOrderLine == false || (DataContext as VMOrderLine).Product == null)
            {
                return;
            }
            var accountId = TryGetMAccountId();
            var contractID = TryGetMContractId();
            var selectedProduct = (DataContext as VMOrderLine).Product;

            ((ViewOrderLine)_vm).ShowProductInfo(selectedProduct, accountId, contractID);
        }

        /// <summary>
        /// Returns an empty string when the order, its Account or the nested Account is null.
        /// </summary>
        private string TryGetMAccountId()
        {
            var retVal = string.Empty;
            if( DataContext is VMOrderLine)
            {
                var order = (DataContext as VMOrderLine).Parent;
                if( order != null && order.Account != null && order.Account.Account != null )
                {
                    retVal = order.Account.Account.id;
                }
            }

            return retVal;
        }
        /// <summary>
        /// Returns an empty string when the order or its OrderContract is null.
        /// </summary>
        private string TryGetMContractId()
        {
            var retVal = string.Empty;
            if (DataContext is VMOrderLine)
            {
                var order = (DataContext as VMOrderLine).Parent;
                if (order != null && order.OrderContract != null )
                {
                    retVal = order.OrderContract.id;
                }
            }

            return retVal;
        }
        #endregion

        #region Sub-Control Rendering

        /// <summary>
        /// Clearing the child first removes the old panel before Render builds a new one for the
        /// current selection.
        /// </summary>
        internal void Rendering()
        {
            LineEntry.Child = null;

            // Reading the selected item again makes the pane follow the line chosen by MoveUp or
            // MoveDown.
            DataContext = _vm.GetSelectedItem();

            LineEntry.Child = _dataEntryPage.Render(_vm);

            if (LineEntry.Child is ExtPanel && DataContext != null)
			{
				if (DataContext is VMOrderLine)
				{
					var extPanel = LineEntry.Child as ExtPanel;
					// Clearing keeps repeated Rendering calls from stacking extra-info lists in
					// the same panel.
					extPanel.panelExtraInfo.Children.Clear();

					var scrollViewer = new ScrollViewer();
					scrollViewer.VerticalAlignment = VerticalAlignment.Stretch;

					// Only vertical scrolling is enabled.
					scrollViewer.HorizontalScrollMode = ScrollMode.Disabled;
					scrollViewer.VerticalScrollMode = ScrollMode.Auto;
     
					//Add msg area, the selector will determine which template to apply.
					var itemsControl = new ItemsControl();
					var vmOrderLine = (VMOrderLine) DataContext;
					itemsControl.ItemsSource = vmOrderLine.LineInformation;
						
					itemsControl.ItemTemplateSelector = Resources["LineInfoTemplateSelector"] as DataTemplateSelector;
					scrollViewer.Content = itemsControl;
					
					extPanel.panelExtraInfo.Children.Add(scrollViewer);

					// The path resolves against the inherited DataContext, the selected order
					// line, so the extra-info area's visibility follows its LineInformation count
					// through CountToVisibility.
					var binding = new Binding { Path = new PropertyPath("LineInformation.Count"), Converter = new CountToVisibility() };
					extPanel.panelExtraInfo.SetBinding(VisibilityProperty, binding);
					   
				}
			}

		}


        /// <summary>
        /// Copies the view model's move permissions onto the rendered panel's up and down buttons,
        /// so it belongs after each Rendering.
        /// </summary>
        internal void UpdateUpDownButtons()
        {
            if (LineEntry.Child != null)
            {
				(LineEntry.Child as ExtPanel).MoveDown = _vm.CanMoveDown();
				(LineEntry.Child as ExtPanel).MoveUp = _vm.CanMoveUp();

			}
		}

		#endregion


		#region Events

		/// <summary>
		/// The owner supplies the close behaviour; a null action does nothing.
		/// </summary>
		private void ClosePaneButton_OnClick(object sender, RoutedEventArgs e)
		{
			_closeAction?.Invoke();
		}

		#endregion
    }

	/// <summary>
	/// Its template properties are filled where the LineInfoTemplateSelector resource is declared,
	/// which Rendering looks up in this control's resources.
	/// </summary>
	public class LineInfoTemplateSelector : DataTemplateSelector
	{
		public DataTemplate ContractTemplate { get; set; }
		public DataTemplate ErrorTemplate { get; set; }
		public DataTemplate KitItemTemplate { get; set; }
		public DataTemplate UpSellTemplate { get; set; }
		public DataTemplate WarningTemplate { get; set; }

		protected override DataTemplate SelectTemplateCore(object item)
		{
			if(item == null && item is LineInfo == false)
			{
				return null;
			}
			
			// A LineInfoType without a case returns null.
			switch (((LineInfo)item).LineInfoType)
            {
                case LineInfoType.Contract:
                    return ContractTemplate;
                case LineInfoType.Error:
                    return ErrorTemplate;
                case LineInfoType.KitItem:
                    return KitItemTemplate;
                case LineInfoType.UpSell:
                    return UpSellTemplate;
                case LineInfoType.Warning:
                    return WarningTemplate;
                default:
					return null;
            }
		}

		/// <summary>
		/// The container is ignored; the choice depends on the item alone.
		/// </summary>
		protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
		{
			return SelectTemplateCore(item);
		}
	}
}
