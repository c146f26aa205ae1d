/*
 * Shows a numeric count (TotalValue) and, when tapped, opens a reused flyout with a
 * GeneralQuantityControl keypad so the user can edit it. A plain integer keypad is used when
 * BoxesPerCase is zero or less, and a case/box keypad when it is positive. Pressing Done on the
 * keypad writes the keypad's value back into TotalValue and hides the flyout. The pointer handlers
 * and the flyout's Opened/Closed events share _extCtrlNumberFlyoutIsOpen, which keeps the control
 * in its "Active" visual state for as long as the keypad is showing.
 */
using CommonServiceLocator;
using DataModelsShared;
using Metadata.SeltaVo;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using System;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Data;
using SeltaVo.Settings;
using SeltaVo.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MySample;

namespace SeltaVo.View.Controls
{
	public sealed partial class CaseControl:UserControl
	{
		/// <summary>
		/// The default is written as 0L because a dependency property's default must match its
		/// registered type, and a boxed int is not a valid default for a long property.
		/// </summary>
		public static readonly DependencyProperty TotalValuelProperty = DependencyProperty.Register(
			nameof(TotalValue),
			typeof(long),
			typeof(CaseControl),
			new PropertyMetadata(0L));

		public static readonly DependencyProperty BoxesPerCaseProperty = DependencyProperty.Register(
			nameof(BoxesPerCase),
			typeof(int),
			typeof(CaseControl),
			new PropertyMetadata(0));

		public static readonly DependencyProperty UMTextProperty = DependencyProperty.Register(
			nameof(UMText),
			typeof(string),
			typeof(CaseControl),
			new PropertyMetadata(null));

		/// <summary>
		/// Taken from the service locator before InitializeComponent; Control_Tapped reads count__v
		/// field metadata through it.
		/// </summary>
		private readonly IMetadataProvider _metadataProvider;
		/// <summary>
		/// Created once and reused for every tap; each tap replaces its content with a new keypad.
		/// </summary>
		private Flyout _extCtrlNumberFlyout;
		/// <summary>
		/// Set by the flyout's Opened and Closed events, and read by UpdateStates to hold the
		/// "Active" state while the keypad is open.
		/// </summary>
		private bool _extCtrlNumberFlyoutIsOpen = false;

		public CaseControl()
		{
			_metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
			_extCtrlNumberFlyout = new Flyout { AreOpenCloseAnimationsEnabled = false };
			InitializeComponent();
		}

		public long TotalValue
		{
			get
			{
				return (long)GetValue(TotalValuelProperty);
			}
			set
			{
				SetValue(TotalValuelProperty, value);
			}
		}

		public int BoxesPerCase
		{
			get
			{
				return (int)GetValue(BoxesPerCaseProperty);
			}
			set
			{
				SetValue(BoxesPerCaseProperty, value);
			}
		}

		public string UMText
		{
			get
			{
				return (string)GetValue(UMTextProperty);
			}
			set
			{
				SetValue(UMTextProperty, value);
			}
		}

		/// <summary>
		/// TotalValue changes only when the sender is a GeneralQuantityControl whose NumberPad has
		/// a value; otherwise it keeps its old value, and the flyout is hidden in every case.
		/// </summary>
		private void OnDoneClick(object sender, EventArgs e)
		{
			var control = sender as GeneralQuantityControl;
			if (control != null && control.NumberPad != null)
			{
				if (control.NumberPad.ValueNumber.HasValue)
				{
					// The explicit decimal-to-long cast drops any fractional part, so 12.9 becomes
					// 12, and it throws OverflowException outside the long range.
					TotalValue = (long)control.NumberPad.ValueNumber.Value;
				}
			}
			_extCtrlNumberFlyout.Hide();
		}

		private void Control_Tapped(object sender, TappedRoutedEventArgs e)
		{
			VMGeneralQuantityControl vmGeneralQuantityControl = new VMGeneralQuantityControl();

			// The digit limit comes from the precision of count__v on sample_inventory_item__v,
			// with 18 as the fallback when that field metadata is not found.
			var countField = _metadataProvider.GetObjectField("count__v", "sample_inventory_item__v", true);
			if (countField == null)
			{
				vmGeneralQuantityControl.MaxDigits = 18;
			}
			else
			{
				vmGeneralQuantityControl.MaxDigits = countField.Precision;
			}

			// With a positive case size the keypad works in cases and boxes; for example,
			// BoxesPerCase = 12 gives the secondary label "(12 per case)" when the default format
			// is used.
			if (BoxesPerCase > 0)
			{
				vmGeneralQuantityControl.CaseCalculatorText = MessageManager.getMessageCatalogWithDefault("CASE_CALCULATOR", "SAMPLES_MGMT", "Case Calculator");
				vmGeneralQuantityControl.KeypadType = ExtCtrNumber.ExtCtrNumberType.CaseBox;
				vmGeneralQuantityControl.AllowNegativeNumber = false;
				vmGeneralQuantityControl.ValueNumber = Convert.ToDecimal(TotalValue);
				vmGeneralQuantityControl.LabelCase = MessageManager.getMessageCatalogWithDefault("CASE", "SAMPLES_MGMT", "Case");
				vmGeneralQuantityControl.LabelBox = UMText;
				vmGeneralQuantityControl.LabelCaseSecondary = String.Format(MessageManager.getMessageCatalogWithDefault("QUANTITY_PER_CASE", "SAMPLES_MGMT", "({0} per case)"), BoxesPerCase);
				vmGeneralQuantityControl.ValueBoxPerCase = BoxesPerCase;
			}
			else
			{
				vmGeneralQuantityControl.CaseCalculatorText = MessageManager.getMessageCatalogWithDefault("ENTER_COUNT", "SAMPLES_MGMT", "Enter Count");
				vmGeneralQuantityControl.KeypadType = ExtCtrNumber.ExtCtrNumberType.Integer;
				vmGeneralQuantityControl.AllowNegativeNumber = false;
				vmGeneralQuantityControl.ValueNumber = Convert.ToDecimal(TotalValue);
				vmGeneralQuantityControl.LabelBox = UMText;
			}

			GeneralQuantityControl gqControl = new GeneralQuantityControl(vmGeneralQuantityControl, null);
			gqControl.OnDoneClicked += OnDoneClick;

			_extCtrlNumberFlyout.Opened += ExtCtrlNumberFlyout_Opened;
			_extCtrlNumberFlyout.Closed += ExtCtrlNumberFlyout_Closed;
			_extCtrlNumberFlyout.Content = gqControl;
			_extCtrlNumberFlyout.FlyoutPresenterStyle = (Style)Microsoft.UI.Xaml.Application.Current.Resources["SunriseFlyoutStyle"];
			_extCtrlNumberFlyout.Placement = FlyoutPlacementMode.Right;
			// The flyout is anchored to the element that raised the tap, so the keypad opens to
			// the right of that element.
			_extCtrlNumberFlyout.ShowAt(sender as FrameworkElement);
		}
		private void ExtCtrlNumberFlyout_Opened(object sender, object e)
		{
			_extCtrlNumberFlyoutIsOpen = true;
			UpdateStates(true);
		}

		private void ExtCtrlNumberFlyout_Closed(object sender, object e)
		{
			_extCtrlNumberFlyoutIsOpen = false;
			UpdateStates();
		}

		private void MainGrid_PointerEntered(object sender, PointerRoutedEventArgs e)
		{
			UpdateStates(true);
		}

		private void Grid_PointerPressed(object sender, PointerRoutedEventArgs e)
		{
			UpdateStates(true);
		}

		private void Grid_PointerReleased(object sender, PointerRoutedEventArgs e)
		{
			UpdateStates();
		}

		private void Grid_PointerExited(object sender, PointerRoutedEventArgs e)
		{
			UpdateStates();
		}

		/// <summary>
		/// Entering the "Active" state happens at once, but leaving it is suppressed while the
		/// keypad flyout is open. This stops a pointer exit or release during editing from dropping
		/// the highlight; the Closed handler restores "Normal" afterwards.
		/// </summary>
		private void UpdateStates(bool isActive = false)
		{
            if (isActive)
            {
                VisualStateManager.GoToState(this, "Active", false);
            }
            else
            {
                if (_extCtrlNumberFlyoutIsOpen)
                {
                    return;
                }

                VisualStateManager.GoToState(this, "Normal", false);
            }
        }
	}
}
