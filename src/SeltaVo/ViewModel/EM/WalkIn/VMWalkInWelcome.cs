/*
 * Backs the walk-in welcome screen for a medical event: it shows the event name, the brand image
 * and the sign-in or register prompts, and counts the attendees who have not signed yet. The
 * constructor takes the event from the data batch and computes the unsigned count at once;
 * UpdateUnsignedAttendees can be called again to refresh it with a change notice.
 * ToUnlockWelcomePage stores a caller's action and opens a password dialog; its OK command runs
 * UnlockCheck, which invokes the action only when CommandUnlockCheck accepts the typed text.
 */
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using SeltaVo.Auth;
using SeltaVo.ConnectedMode;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Navigation;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utility;
using SeltaVo.View;
using SeltaVo.View.EM.WalkIn;
using CommunityToolkit.Mvvm.Input;

namespace SeltaVo.ViewModel.EM.WalkIn
{
	public class VMWalkInWelcome : TortenexObservableObject
	{
		private MMedicalEvent _medEvent = null;
		private WalkInDataBatch _dataBatch;
        private int _unsignedAttendeeCount = 0;
		private Action _unlockSuccess;

		public VMWalkInWelcome(WalkInDataBatch dataBatch, BitmapImage brandIcon)
		{
			_dataBatch = dataBatch;
			_medEvent = _dataBatch.medicalEvent;

			EventName = _dataBatch.EventDisplayName;			
			BrandPic = brandIcon;
            UpdateUnsignedAttendees();
		}

		public string WelcomeToLabel => MessageManager.getMessageCatalogWithDefault("EVENT_WELCOME", MessageCatalogConstants.MSG_CAT_EM, "Welcome to");

		public string EventName { get;set; }

		public string SignInOrRegisterLabel
        {
			get
            {
				// When walk-ins are allowed, the prompt appears only if the event already has at
				// least one attendee record and is empty otherwise; when they are not allowed, the
				// sign-in prompt is always shown.
				if(_dataBatch.config.IsWalkInAllowed())
				{
					var numOfAttendees = NumOfAttendees(_medEvent);
					var signIn = numOfAttendees > 0 ? MessageManager.getMessageCatalogWithDefault("PLEASE_SIGN_IN_REGISTER", MessageCatalogConstants.MSG_CAT_EM, "Please sign and register"): string.Empty;
					return signIn;
				}
				else
                {
					return MessageManager.getMessageCatalogWithDefault("PLEASE_SIGN_IN", MessageCatalogConstants.MSG_CAT_EM, "Please sign in");
				}
            }
        }

		public string SignInLabel => MessageManager.getMessageCatalogWithDefault("SIGN_IN", MessageCatalogConstants.MSG_CAT_EM, "Sign In");

		public string RegisterLabel => MessageManager.getMessageCatalogWithDefault("REGISTER", MessageCatalogConstants.MSG_CAT_EM, "Register");

		public bool ShowRegisterButton
		{
			get
			{
				// The Register button depends on the event's walk-in field list resolving to at
				// least one known attendee field.
				return _dataBatch.config.IsValidConfig();
			}
		}

		public BitmapImage BrandPic { get; set; }

		public WalkInDataBatch DataBatch
		{
			get
			{
				return _dataBatch;
			}
		}

        public int UnsignedAttendeeCount
        {
            get
            {
                return _unsignedAttendeeCount;
            }
            private set
            {
                _unsignedAttendeeCount = value;
                RaisePropertyChanged("UnsignedAttendeeCount");
            }
        }

        /// <summary>
        /// Compares the dialog text with the current user's password. On a match it closes the
        /// popup and returns true; on a mismatch it shows the error and leaves the popup open. An
        /// argument that is not a VWarning returns false.
        /// </summary>
        public bool CommandUnlockCheck(object arg)
		{
			VWarning warning = arg as VWarning;
			if (warning == null)
			{
				return false;
			}

			if (warning.getTextBoxContents() == AuthenticationManager.Instance.CurrentCredentials.Password?.GetContent())
			{
				warning.VM.IsPopupOpen = false;
				return true;
			}

			warning.VM.ShowErrorMessage = true;
			return false;
		}

		public void CommandUnlockCancel()
		{
		}		

		public int NumOfAttendees(MMedicalEvent medicalEvent)
		{
			if(medicalEvent == null)
            {
				return 0;
            }

			// Single quotes in the id are doubled so the id stays one quoted literal; deleted
			// attendee records are excluded from the count.
			string whereClause = "medical_event__v = '" + medicalEvent.id?.Replace("'", "''") + "' AND IsDeleted = 'false'";
			var results = DataServiceUtils.GetObjectsByQuery("event_attendee__v", new HashSet<string>{ "id" }, whereClause);
			return results.Count;
		}

        public void UpdateUnsignedAttendees()
        {
            var attendees = EMUtils.GetEventAttendeesThatAreNotSigned(this._medEvent?.id);
            // A null result counts as zero, and the setter raises the change notice.
            UnsignedAttendeeCount = attendees?.Count ?? 0;
        }

        public void ToUnlockWelcomePage(Action unlockSuccess)
		{
			// With no action to run, no dialog is shown at all.
			if(unlockSuccess == null)
			{
				return;
			}

			// Kept in a field because the dialog's OK command runs later, through UnlockCheck.
			_unlockSuccess = unlockSuccess;
			string strHeaderInfo = MessageManager.getMessageCatalogWithDefault("APPLICATION_LOCKED", MessageCatalogConstants.MSG_CAT_IPAD, "Application Locked");
			string strMessageToUserInfo = MessageManager.getMessageCatalogWithDefault("ENTER_PASSWORD_TO_CONTINUE", MessageCatalogConstants.MSG_CAT_IPAD, "Enter your password to continue");
			string okLabel = MessageManager.getMessageCatalogWithDefault("UNLOCK", MessageCatalogConstants.MSG_CAT_COMMON, "Unlock");
			string cancelLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
			ScrollableDialogBox unlockDialog = new ScrollableDialogBox(strHeaderInfo, strMessageToUserInfo, new RelayCommand<object>(UnlockCheck), new RelayCommand(CommandUnlockCancel), okLabel, cancelLabel, true);
			unlockDialog.ShowWarning();
		}

		private void UnlockCheck(object arg)
		{
			if (CommandUnlockCheck(arg))
			{
				_unlockSuccess?.Invoke();
			}
		}
	}
}
