/*
 * Runs the walk-in sign-in flow for one medical event. The event is reloaded through a
 * WalkInDataBatch, and MeetConditionsUI decides whether the flow may start. StartUI opens the
 * setup popup; if setup closes with the continue flag, a full-screen welcome popup opens with the
 * chosen brand image. Auto sync merge is switched off while the welcome popup is open. When the
 * popup closes, merge is restored from the current navigation and, if the welcome screen is ready
 * to exit, the app navigates to the event's page.
 */
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.View.EM.General;
using SeltaVo.ViewModel.EM.WalkIn;
using SeltaVo.Model;
using SeltaVo.Sync.AutoSyncMerge;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using WindowsPopup = Microsoft.UI.Xaml.Controls.Primitives.Popup;
using SeltaVo.ViewModel;

namespace SeltaVo.View.EM.WalkIn
{
	internal class WalkInMainEntry
	{
        private MMedicalEvent _medicalEvent;
		private BitmapImage _selectedBrandImage;
		private WalkInDataBatch _dataBatch;

		public WalkInMainEntry(MMedicalEvent medicalEvent)
		{
			// Only the id of the passed event is used. The event is reloaded, so _medicalEvent can
			// be null when the reload fails, which StartUI and MeetConditionsUI check.
			_dataBatch = new WalkInDataBatch(medicalEvent.id);
			_medicalEvent = _dataBatch.medicalEvent;
		}

		public void StartUI()
		{
			if (_medicalEvent == null)
				return;

			ShowSignInSetup();
		}

		public void ShowErroNoAttendee(FrameworkElement ui)
		{
			if (ui == null)
				return;

			var msgCat = Settings.MessageManager.getMessageCatalogWithDefault(
				"SIGN_ERROR_NO_ATTENDEES", Settings.MessageCatalogConstants.MSG_CAT_EM,
				"Please add attendees before launching the Sign In Sheet");

			var messageAck = new Controls.TortenexMessageOK(msgCat);
			messageAck.Show(ui);
		}

		public bool MeetConditionsUI()
		{
			if (_medicalEvent == null)
				return false;

			// Any attendee stored locally is enough. Without attendees, the walk-in config
			// decides.
			var eventAttendees = ConnectedMode.EMUtils.GetEventAttendeesOfMedicalEventFromLocalDB(_medicalEvent?.id);
			if (eventAttendees.Count > 0)
				return true;

			return _dataBatch.config.IsWalkInAllowed();
		}

		public void ShowSignInSetup()
		{
			var signInSetup = new WalkInSetup(new VMWalkInSetup(_dataBatch));

			var customPopup = new GenericPagePopup(
				signInSetup,
				WalkInSetupPopup_Closed,
				null);
			customPopup.Show();
		}

		
		private void WalkInSetupPopup_Closed(object endResult)
		{
			var walkInSetup = endResult as WalkInSetup;
			// Any other close result, such as a cancel, ends the flow here.
			if (walkInSetup != null && walkInSetup.IsContinueToWelcomeCtrl)
			{
				_selectedBrandImage = walkInSetup.GetBrandImage();

				ShowWalkInWelcome(_selectedBrandImage);
			}
		}
		
		private void ShowWalkInWelcome(BitmapImage brandImage)
		{
			// The popup stretches with zero offsets and has light dismiss disabled, so it closes
			// only through the welcome control, which receives the popup.
			var popup = new Microsoft.UI.Xaml.Controls.Primitives.Popup
			{
				XamlRoot = App.XamlRoot,
				IsLightDismissEnabled = false,
				VerticalAlignment = VerticalAlignment.Stretch,
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalOffset = 0,
				HorizontalOffset = 0
			};
			var walkInWelc = new WalkInWelcome(new VMWalkInWelcome(_dataBatch, brandImage), popup);
			popup.Child = walkInWelc;
			popup.Closed += WalkInWelcomePopup_Closed;
			popup.IsOpen = true;
			CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
		}

		private void WalkInWelcomePopup_Closed(object sender, object e)
		{
			// The merge status is set to whatever the current navigation calls for, not simply
			// back to on.
			CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>()
				.SetMergeStatus(CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>()
					.CheckCurrentNavMergeStatus());
			if (sender is WindowsPopup popup)
			{
				popup.Closed -= WalkInWelcomePopup_Closed;
				if (popup.Child is WalkInWelcome walkInWelc && walkInWelc.IsReadyToExit)
				{
					if (_medicalEvent != null)
					{
                        // Navigation back to the event's page happens only when a view model can
                        // be built for it.
                        var mEventVM = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(_medicalEvent.id, "medical_event__v", _medicalEvent.object_type__v);
                        if (mEventVM != null)
                            CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.INavigationService>().Navigate("medical_event__v", mEventVM);
					}
				}
			}
		}
	}
}
