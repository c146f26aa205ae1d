/*
 * Captures an event attendee's signature on the walk-in sign-in screen and writes it onto the
 * attendee record. The constructor notes whether the attendee is new, then loads the default
 * address and license, the signee, the meal opt-in state and the specialty from repositories and
 * metadata. Display properties build the name and address either from the new attendee's own
 * fields or from the account's default address. SaveSignatureData stamps the signature, signee,
 * meal choice, time, event link and status onto the model, saves it through the attendee view
 * model and logs the action. EnableSaveSignatureAction holds back saving until a shown meal opt-in
 * has been answered, and the setters it depends on raise its change notice.
 */
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using Metadata.SeltaVo.Metadata.VaultObject;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Auth;
using SeltaVo.ConnectedMode;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utility;
using SeltaVo.View;
using SeltaVo.View.EM.WalkIn;
using SeltaVo.ViewModel.EM.Event;
using SeltaVo.ViewModel.MedicalEvent;

namespace SeltaVo.ViewModel.EM.WalkIn
{
	public class VMWalkInSignature : INotifyPropertyChanged
	{
		private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
		private WalkInDataBatch _dataBatch;
		private bool _isNewAttendee;
		private bool _walkInEntry;
		private MAddress _attendeeAddress;
		private bool? _mealOptInData;
		private bool _showMealOptIn;

		public event PropertyChangedEventHandler PropertyChanged;

		public VMWalkInSignature(VMEventAttendee vmEventAttendee, WalkInDataBatch dataBatch, bool walkInEntry, bool showThankyouPopup = true)
        {
			_walkInEntry = walkInEntry;
			_dataBatch = dataBatch;
			VMEventAttendee = vmEventAttendee;
            ShowThankyouNotice = showThankyouPopup;

            // Fixed once at construction, so the name and address getters keep using the same
            // source even if the attendee's state changes after saving.
            _isNewAttendee = vmEventAttendee.VMState == eObjectState.New;
            // The init calls run before any handler can subscribe, so the change notices raised by
            // InitMealOptIn's setters reach nobody; bindings read the final values.
            InitAddress();
            InitSignee();
            InitMealOptIn();
            InitSpecialty();
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        #region Related to Signature Control
        public bool ShowThankyouNotice { get; private set; }
        public string AttendeeAddress
        {
            get
            {
                // New attendees have no account address yet, so the text is built from the address
                // fields typed on the record; existing ones use the default address loaded by
                // InitAddress, or an empty string when none was found.
                if (_isNewAttendee)
                {
                    return GetNewAttendeeAddress(VMEventAttendee.Model as MEventAttendee);
                }
                else
                {
                    return _attendeeAddress?.ToString() ?? string.Empty;
                }
            }
        }
        public string DisplayAttendeeName
        {
            get
            {
                if (_isNewAttendee)
                {
                    return GetNewAttendeeName(VMEventAttendee.Model as MEventAttendee);
                }
                else
                {
                    // Existing attendees show the attendee__v value of the record rather than a
                    // name composed from first and last name.
                    return VMEventAttendee.EventAttendee.attendee__v;
                }
            }
        }

        public string YesLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_YES, MessageCatalogConstants.MSG_CAT_COMMON, "Yes");
        public string NoLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO, MessageCatalogConstants.MSG_CAT_COMMON, "No");

		public string SignLabel => MessageManager.getMessageCatalogWithDefault("SIGN", MessageCatalogConstants.MSG_CAT_TABLET, "Sign");

		public string AcceptLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_ACCEPT, MessageCatalogConstants.MSG_CAT_TABLET, "Accept");

		public string CancelLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");

		public string SigneeLabel => _metadataProvider.GetObjectFieldLabel("signee__v", "event_attendee__v", string.Empty);
        public string SureToClearSignature => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_CLEAR_SIGNATURE, MessageCatalogConstants.MSG_CAT_TABLET, "Are you sure you wish to clear the signature?");

		public string SpecialtyLabel => _metadataProvider.GetObjectField("specialty_1__v", "account__v", true)?.Label ?? string.Empty;

        public bool? MealOptInData
		{
			get
			{
                return _mealOptInData;
            }
            set
            {
				_mealOptInData = value;
				// EnableSaveSignatureAction is derived from this value, so it is announced too;
				// otherwise the Save button would stay disabled after the user answers.
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MealOptInData)));
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnableSaveSignatureAction)));
			}
        }

		/// <summary>
		/// Saving is allowed when the meal question is hidden, or when it is shown and answered
		/// with either Yes or No. Example: ShowMealOption true and MealOptInData null gives false.
		/// </summary>
		public bool EnableSaveSignatureAction
		{
			get
			{
                if (!ShowMealOption) { return true; } 

                if (MealOptInData != null) { return true; }

                return false;

            }
        }

		public string BackLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_BACK, MessageCatalogConstants.MSG_CAT_COMMON, "Back");
        #endregion
        public string License { get; set; }
        public string Specialty { get; set; }
        public string Signee { get; set; }
        public string SignatureDateTimeString
        {
            // Computed on every read, so the displayed time is the moment of binding, not the time
            // stored on save, which UpdateEventAttendeeSignatureInfo takes separately.
            get { return DateTime.Now.ToString("f", LocalizationUtils.Culture); }
        }
        public bool ShowSignee { get; set; }
		public bool ShowMealOption
		{
			get
			{
				return _showMealOptIn;
			}
            set
            {
                // Notifies only on a real change, and also re-announces EnableSaveSignatureAction
                // because that getter reads this flag first.
                if (_showMealOptIn != value)
                {
					_showMealOptIn = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowMealOption)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnableSaveSignatureAction)));
                }
			}
		}
        public string AddressLabel
        {
            get
            {
                var defAddress = _metadataProvider.GetDescribeObjectResult("address__v");
                return defAddress?.Label ?? string.Empty;
            }
        }
        public string LicenseLabel
        {
            get
            {
                var @field = _metadataProvider.GetFieldDefn("address__v", "license__v", true);
                return @field?.Label ?? string.Empty;
            }
        }
        public string MealOptInLabel
		{
            get
            {
                var @field = _metadataProvider.GetFieldDefn("event_attendee__v", "meal_opt_in__v", true);
                return @field?.Label ?? string.Empty;
            }
        }
        public string InvalidDataError { get { return MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_COMMON_ERROR_INVALID, MessageCatalogConstants.MSG_CAT_COMMON, "Error: Invalid data"); } }
        

		public VMEventAttendee VMEventAttendee { get; set; }
        public string Disclaimer
        {
            get { return MessageManager.getMessageCatalog("DISCLAIMER_MEDICAL_EVENT", MessageCatalogConstants.MSG_CAT_TABLET); }
        }

		public string FinishLabel => MessageManager.getMessageCatalogWithDefault("FINISH", MessageCatalogConstants.MSG_CAT_EM, "Finish");

		public string ClearSignatureLabel => MessageManager.getMessageCatalogWithDefault("CLEAR_SIGNATURE_BUTTON", MessageCatalogConstants.MSG_CAT_EM, "Clear Signature");

		/// <summary>
		/// Returns without saving or logging when the model is not an MEventAttendee. The fields
		/// are written before the save so the save persists them, and the log entry uses the
		/// attendee name from the same model.
		/// </summary>
		public async Task SaveSignatureData(string signValue)
        {
            if (VMEventAttendee?.Model is not MEventAttendee eventAttendee)
            {
                return;
            }

			UpdateEventAttendeeSignatureInfo(signValue);
            SaveDataDisconnected();

            ActivityLog.updateActionLog("EM Event(Disconnected)", "em_attendee__v", string.Format("Signature captured for {0}", eventAttendee.attendee_name__v), MobileAPIConstants.NewActivity);
		}
        #region Save Part
        private void SaveDataDisconnected()
        {
            if (VMEventAttendee?.Model is not MEventAttendee eventAttendee)
            {
                return;
            }

            VMEventAttendee.DoSave(true);
		}

		private void UpdateEventAttendeeSignatureInfo(string signatureString)
		{
			MEventAttendee eventAttendee = VMEventAttendee?.Model as MEventAttendee;
			if (eventAttendee == null)
			{
				return;
			}

            // The meal value is written only when the question was shown and answered; otherwise
            // the record keeps whatever meal_opt_in__v it already had.
            if (ShowMealOption && MealOptInData != null)
            {
                eventAttendee.meal_opt_in__v = (bool)MealOptInData;
            }

			//Maintains Signee
			eventAttendee.signee__v = Signee;
            // A null signature is stored as an empty string, which InitMealOptIn later reads as
            // "not yet signed".
            eventAttendee.signature__v = signatureString ?? string.Empty;
            eventAttendee.signature_datetime__v = DateTime.Now;
			// Needs _dataBatch and its medicalEvent to be non-null; either being null throws here,
			// after the earlier fields have already been changed.
			eventAttendee.medical_event__v = _dataBatch.medicalEvent.id;
			eventAttendee.event_attendee_status__v = "Signed_vod";

            // Only walk-in entries get a reconciliation status; attendees who were already
            // registered keep their existing walk_in_status__v.
            if (_walkInEntry)
            {
                eventAttendee.walk_in_status__v = "Needs_Reconciliation_vod";
            }

            // if an event speaker is set and no attendee type is given, set the attendee type to Speaker
            if (!string.IsNullOrEmpty(eventAttendee.em_event_speaker__v) && string.IsNullOrEmpty(eventAttendee.attendee_type__v))
            {
                eventAttendee.attendee_type__v = "Speaker";
            }
        }
        #endregion

        #region Init Sub Part
        private void InitAddress()
		{
			// License is set only when the account has a default address; otherwise it stays null.
			if (VMEventAttendee.EventAttendee.account__v != null)
			{
				_attendeeAddress = RepoAccounts.getDefaultAddress(VMEventAttendee.EventAttendee.account__v);
				if (_attendeeAddress != null)
				{
					License = _attendeeAddress.license__v;
                }
			}
		}

		/// <summary>
		/// The signee entry is shown only for accounts whose ispersonaccount__v is false and only
		/// when the signee__v field is editable. In that case it is prefilled from the record, and
		/// in every other case it is hidden and empty.
		/// </summary>
		internal void InitSignee()
		{
			ShowSignee = false;
            Signee = string.Empty;
			MAccount account = RepoAccounts.GetIsPersonAccount(VMEventAttendee.EventAttendee.account__v);
			if (account != null && account.ispersonaccount__v == false)
			{
				Field field = _metadataProvider.GetObjectField("signee__v", "event_attendee__v", true);
				if (field != null && field.Editable)
				{
					Signee = (VMEventAttendee.Model as MEventAttendee)?.signee__v ?? string.Empty;
					ShowSignee = true;
				}
			}
		}

        private void InitMealOptIn()
        {
            var isMealOption = DetermineMealOptIn();
            // The field is looked up on the model's own object name, while visibility also
            // requires DetermineMealOptIn's edit-layout check; both must hold.
            var field = _metadataProvider.GetObjectField("meal_opt_in__v", VMEventAttendee.Model.SObjName, true);
            ShowMealOption = (field != null && field.Editable) && isMealOption;
            if (!ShowMealOption)
            {
                return;
            }

            var eventAttendee = VMEventAttendee.Model as MEventAttendee;
            // On a record not yet signed, only a stored true is carried over; false or unset
            // becomes null, so the user must choose and Save stays disabled until then. A signed
            // record shows its stored value as it is.
            if (string.IsNullOrEmpty(eventAttendee.signature__v))
            {
                //We don't set default value for the new attendee.
                if (eventAttendee.meal_opt_in__v == true)
                {
                    MealOptInData = true;
                }
                else                {
					MealOptInData = null;
                }
            }
            else
            {
				MealOptInData = eventAttendee.meal_opt_in__v;
            }
        }

		private bool DetermineMealOptIn()
        {
			// Checks the edit layout for the model's object and object type, so the question
			// follows the layout assigned to that attendee type.
			return _metadataProvider.IsFieldOnEditLayout(VMEventAttendee.Model.SObjName, VMEventAttendee.Model.object_type__v, "meal_opt_in__v");
        }

		internal void InitSpecialty()
		{
			Specialty = string.Empty;
			if (VMEventAttendee.EventAttendee.account__v != null)
			{
				// Specialty stays empty when there is no account, no account is returned, or
				// specialty_1__v is null.
				MAccount account = RepoAccounts.GetAccountSpecialty(VMEventAttendee.EventAttendee.account__v);
				if (account != null)
				{
					Specialty = account.specialty_1__v ?? string.Empty;
				}
			}
		}

		/// <summary>
		/// Builds "Last, First" from trimmed parts. Example: last " Lee " and first "Sam" gives
		/// "Lee, Sam, ", which is trimmed to "Lee, Sam"; with only a first name the result is
		/// "Sam".
		/// </summary>
		private string GetNewAttendeeName(MEventAttendee attendee)
		{
			if (attendee == null)
			{
				return string.Empty;
			}

			string name = string.Empty;
			if (!string.IsNullOrWhiteSpace(attendee.last_name__v))
			{
				name = attendee.last_name__v.Trim() + ", ";
			}
			if (!string.IsNullOrWhiteSpace(attendee.first_name__v))
			{
				name = name + attendee.first_name__v.Trim() + ", ";
			}

			// Strips the trailing ", " left by the last appended part; commas or spaces at the
			// very start would be removed as well.
			name = name.Trim(new char[] { ',', ' ' });
			return name;
		}

		private string GetNewAttendeeAddress(MEventAttendee attendee)
		{
			if (attendee == null)
			{
				return string.Empty;
			}

			string address = string.Empty;
			if (!string.IsNullOrWhiteSpace(attendee.address_line_1__v))
			{
				address = attendee.address_line_1__v.Trim() + ", ";
			}
			if (!string.IsNullOrWhiteSpace(attendee.address_line_2__v))
			{
				address = address + attendee.address_line_2__v.Trim() + ", ";
			}
			if (!string.IsNullOrWhiteSpace(attendee.city__v))
			{
				address = address + attendee.city__v.Trim() + ", ";
			}
			if (!string.IsNullOrWhiteSpace(attendee.zip__v))
			{
				address = address + attendee.zip__v.Trim();
			}

			address = address.Trim(new char[] { ',', ' ' });
			return address;
		}
		#endregion
	}
}
