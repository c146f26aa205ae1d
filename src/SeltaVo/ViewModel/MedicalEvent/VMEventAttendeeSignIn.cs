/*
 * Data context for the attendee signature popup, filled once from an already initialized
 * VMEventAttendee. The constructor reads from the attendee's account: the default address and
 * license, the first specialty, and, for non-person accounts, the signee. It then builds three
 * meal opt-in choices and decides whether the meal option shows. Of the bindable properties, only
 * ShowMealOption raises PropertyChanged, so changes to the other setters send no notification to
 * bound views.
 */
using CommonServiceLocator;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using MetadataVault = global::Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Metadata.AppObject.ConnectedMode;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel.MedicalEvent
{
    public class VMEventAttendeeSignIn : INotifyPropertyChanged
    {
        /// <summary>
        /// Default address of the attendee's account. It is null when there is no account or no
        /// address was found, and AttendeeAddress then returns an empty string.
        /// </summary>
        private MAddress _attendeeAddress;
        private bool _showMealOptIn;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        public string AttendeeAddress
        {
            get
            {
                return _attendeeAddress != null ? _attendeeAddress.ToString() : string.Empty;
            }
        }

        public string License { get; set; }
        public string Specialty { get; set; }
        public string Signee { get; set; }
        public bool ShowSignee { get; set; }
        public int AddressBoxColumnSpan { get; set; }
        public bool ShowMealOption
        {
            get { return _showMealOptIn; }
            set
            {
                // Returning on an equal value keeps PropertyChanged from firing when nothing
                // changed.
                if (_showMealOptIn == value) return;

                _showMealOptIn = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowMealOption)));
            }
        }

        /// <summary>
        /// Resolved during field initialization, before either constructor body runs, so the Init
        /// methods and the meal check can use it.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public VMEventAttendeeSignIn()
        {
        }

        public VMEventAttendeeSignIn(VMEventAttendee vmEventAttendee)
        {
            this.VMEventAttendee = vmEventAttendee;
            // VMEventAttendee must be assigned first, because every Init method reads its
            // EventAttendee.
            this.InitAddress();
            this.InitSpecialty();
            this.InitSignee();

            DynOptInItems = new List<ExpandoObject>();
            // Each choice carries Info for display and Data for the stored value: null for the
            // prompt, true for opt in and false for opt out.
            dynamic optInDefaultData = new System.Dynamic.ExpandoObject();
            optInDefaultData.Info = MessageManager.getMessageCatalogWithDefault("PLEASE_SELECT_ONE", MessageCatalogConstants.MSG_CAT_EM, "Please Select One");
            optInDefaultData.Data = null;
            DynOptInItems.Add(optInDefaultData);

            dynamic optInYesData = new System.Dynamic.ExpandoObject();
            optInYesData.Info = MessageManager.getMessageCatalogWithDefault("MEAL_OPT_IN", MessageCatalogConstants.MSG_CAT_EM, "Opt In");
            optInYesData.Data = true;
            DynOptInItems.Add(optInYesData);

            dynamic optInNoData = new System.Dynamic.ExpandoObject();
            optInNoData.Info = MessageManager.getMessageCatalogWithDefault("MEAL_OPT_OUT", MessageCatalogConstants.MSG_CAT_EM, "Opt Out");
            optInNoData.Data = false;
            DynOptInItems.Add(optInNoData);

            var EventAttendeeObjectName = vmEventAttendee.Model.SObjName;
            var EventAttendeeRecordType = vmEventAttendee.Model.object_type__v;
            var bShowMealOption = _metadataProvider.IsFieldOnEditLayout(EventAttendeeObjectName, EventAttendeeRecordType, "meal_opt_in__v");
            var mealOptInObjectField = _metadataProvider.GetObjectField("meal_opt_in__v", EventAttendeeObjectName, true);
            // The option shows only when the field is on the edit layout for this object and
            // record type, and its metadata exists and is editable. If any of these fails, it is
            // hidden.
            ShowMealOption = mealOptInObjectField != null && mealOptInObjectField.Editable && bShowMealOption;
        }

        public VMEventAttendee VMEventAttendee { get; set; }

        public string Disclaimer
        {
            get
            {
                return MessageManager.getMessageCatalog("DISCLAIMER_MEDICAL_EVENT",
                                                        MessageCatalogConstants.MSG_CAT_TABLET);
            }
        }

        internal void InitAddress()
        {
            // With no account, both the address and License stay unset.
            if (this.VMEventAttendee.EventAttendee.account__v != null)
            {
                _attendeeAddress = RepoAccounts.getDefaultAddress(this.VMEventAttendee.EventAttendee.account__v);
                if (_attendeeAddress != null)
                {
                    this.License = _attendeeAddress.license__v;
                }
            }
        }

        internal void InitSpecialty()
        {
            // Starts as an empty string, so a missing account or specialty shows nothing instead
            // of null.
            this.Specialty = string.Empty;

            if (this.VMEventAttendee.EventAttendee.account__v != null)
            {
                MAccount ea = RepoAccounts.GetAccountSpecialty(this.VMEventAttendee.EventAttendee.account__v);
                if (ea != null && !string.IsNullOrEmpty(ea.specialty_1__v))
                {
                    this.Specialty = ea.specialty_1__v;
                }
            }
        }
        internal void InitSignee()
        {
            // By default the signee is hidden and the address box spans 3 columns. Showing the
            // signee narrows the box to 1 column.
            this.ShowSignee = false;
            this.AddressBoxColumnSpan = 3;

            // Only a found account whose ispersonaccount__v is false goes on to the signee check.
            MAccount ea = RepoAccounts.GetIsPersonAccount(this.VMEventAttendee.EventAttendee.account__v);
            if (ea != null && !ea.ispersonaccount__v)
            {
                // Signee is copied from the model's signee__v only when that field's metadata
                // exists and is editable.
                MetadataVault.Field signeeObjectField = _metadataProvider.GetObjectField("signee__v", "event_attendee__v", true);

                if (signeeObjectField != null && signeeObjectField.Editable)
                {
                    this.Signee = (this.VMEventAttendee.Model as MEventAttendee).signee__v;
                    this.ShowSignee = true;
                    this.AddressBoxColumnSpan = 1;
                }
            }
        }

        public List<ExpandoObject> DynOptInItems { get; private set; }
    }
}
