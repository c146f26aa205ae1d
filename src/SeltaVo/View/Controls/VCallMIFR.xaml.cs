/*
 * Shows one medical-inquiry fulfillment response as a card and handles its Create and Delete
 * buttons. The card is rebuilt from scratch when the control loads and whenever ControlUpdated
 * swaps in a new response view model. Each rebuild registers the rendered fields on that view
 * model. Create turns off CreateEnabled on the responses of the call report's other fulfillments,
 * and Delete turns it back on.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.MedicalInqFF;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;

namespace SeltaVo.View.Controls;

public sealed partial class VCallMIFR : UserControl
{

	internal SeltaVo.ViewModel.MedicalInqFF.VMMedicalInqFFResponse ViewModel; 

	internal SeltaVo.ViewModel.MedicalInqFF.VMMedicalInqFF VMFulfillment;
	private SeltaVo.ViewModel.VMCallReport _vmCallReport;
	public VCallMIFR(SeltaVo.ViewModel.MedicalInqFF.VMMedicalInqFFResponse viewModel, SeltaVo.ViewModel.MedicalInqFF.VMMedicalInqFF vmFulfillment)
	{
		this.InitializeComponent();
		DataContext = viewModel;
		ViewModel = viewModel;
		VMFulfillment = vmFulfillment;

		if (vmFulfillment != null)
		{
			// With no fulfillment there is no call report, so Create and Delete skip the
			// cross-fulfillment toggling.
			this._vmCallReport = vmFulfillment.CallReport;
		}
	}


	private void UserControl_Loaded(object sender, RoutedEventArgs e) {
		currentSP.Children.Clear();
		currentSP.Children.Add(buildPage(this.ViewModel));
	}

	/// <summary>
	/// Order matters: the fulfillment receives the new child first, then the data context and
	/// ViewModel switch, and finally the card is rebuilt against the new view model.
	/// </summary>
	internal void ControlUpdated(VMMedicalInqFFResponse newViewModel) {

		VMFulfillment?.UpdateResponseChild(newViewModel);
		this.DataContext = newViewModel;
		ViewModel = newViewModel;
		currentSP.Children.Clear();
		currentSP.Children.Add(buildPage(this.ViewModel));
	}

	// Refreshes page

	private FrameworkElement buildPage(ViewModel.VMBase viewModel) {
		var fieldNames = new Dictionary<string, ViewModel.VMField>();

		TortenexPage vPage = TortenexPageBuilder.CreateTortenexPage(viewModel);
		vPage.PageWidth = Utility.ViewUtils.GetVerticalPageWidth();

		ItemsControl itemsControl = new ItemsControl();
		itemsControl.DataContext = viewModel;

		foreach (TortenexSection vSection in vPage.VSections) {
			if (vSection.ToRender() == Visibility.Visible) {
				UIElement uiElement = vSection.BuildToggleSection(new Thickness(16, 0, 16, 16), viewModel, false, TypographyThemeResourceKey.Headline1);

				if (uiElement != null) {
					var miffresponse = vSection as SeltaVo.View.MedicalInqFF.MIFFResponseSection;
					// Each rendered section is treated as a MIFFResponseSection and given this
					// control as its parent.
					miffresponse.ParentControl = this;

					foreach (ViewModel.VMField vmField in vSection.VMFields) {
						fieldNames[vmField.DescribeControl.DefnField.Name] = vmField;
					}

					foreach (ViewModel.VMField vmField in vSection.AddedVMFields) {
						fieldNames[vmField.DescribeControl.DefnField.Name] = vmField;
					}

					itemsControl.Items.Add(uiElement);
				}
			}
		}

		// Fields from hidden sections, or from sections that build no element, are not registered.
		viewModel.SetVMFields(fieldNames, false);

		Grid ret = new Grid() {
			Style = Application.Current.Resources["GridQuinaryCardSurfaceStyle"] as Style,
			Children = { itemsControl }
		};

		return ret;
	}

	// Create button logic

	private void Create_Click(object sender, RoutedEventArgs e) {
		// The virtual placeholder becomes a real response and shows its delete link.
		ViewModel.VirtualNew = false;
		ViewModel.ShowDeleteLink = true;

		if (this._vmCallReport != null) {
			//Set the other responses' Create Enabled to false
			foreach (SeltaVo.ViewModel.MedicalInqFF.VMMedicalInqFF vmMIFF in this._vmCallReport.VMMIFFs) {
				// Responses under this fulfillment, matched by id, keep their CreateEnabled; only
				// the responses of other fulfillments are disabled.
				if (vmMIFF.MedicalInqFF.id != this.VMFulfillment.MedicalInqFF.id) {
					foreach (SeltaVo.ViewModel.MedicalInqFF.VMMedicalInqFFResponse vmMIFFResponse in vmMIFF.VMMedicalInqFFResponses) {
						if (vmMIFFResponse.CreateEnabled) {
							vmMIFFResponse.CreateEnabled = false;
						}
					}
				}
			}
		}

		// make a new MIFFResponse based off the previous one when someone clicks to create a new one after deleting the virtual one
		if (ViewModel.Model.IsDeleted) {
			VMMedicalInqFFResponse newResponse = ViewModel.InsertToCall();
			newResponse.ShowDeleteLink = true;
			newResponse.VirtualNew = false;

			ControlUpdated(newResponse);
		}

		// The fulfillment is notified after any swap, so it sees the current response.
		VMFulfillment?.ResponseUpdated();
	}

	// Delete button logic

	private void Delete_Click(object sender, RoutedEventArgs e) {

		// Delete does not rebuild the card. It only re-enables CreateEnabled on the other
		// fulfillments' responses, mirroring Create_Click.
		ViewModel.DeleteFromCall();

		if (this._vmCallReport != null) {
			//Set the VMMIFFResponse Create button Enabled to true
			foreach (SeltaVo.ViewModel.MedicalInqFF.VMMedicalInqFF vmMIFF in this._vmCallReport.VMMIFFs) {
				if (vmMIFF.MedicalInqFF.id != this.VMFulfillment.MedicalInqFF.id) {
					foreach (SeltaVo.ViewModel.MedicalInqFF.VMMedicalInqFFResponse vmMIFFResponse in vmMIFF.VMMedicalInqFFResponses) {
						if (!vmMIFFResponse.CreateEnabled) {
							vmMIFFResponse.CreateEnabled = true;
						}
					}
				}
			}
		}
	}
}
