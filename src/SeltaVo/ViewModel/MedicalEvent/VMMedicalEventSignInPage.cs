/*
 * Backs a page that lists a medical event's attendees with their signatures and lets an unsigned
 * attendee sign. The constructor loads the event's attendee records and groups them by whichever
 * account, user or person reference each carries. It then fetches those records in bulk and builds
 * one MedEvtSignInItem per attendee, sorted by name. Stored signatures are decoded into a Viewbox
 * without being awaited, so an item's image can arrive after the list is shown; the item's change
 * notifications update the page. After the signing popup closes, the attendee record is reloaded
 * to refresh that one item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Runtime.InteropServices.WindowsRuntime;

using CommonServiceLocator;

using Tortenex.CrmDesktop.Common.Utilities;

using Microsoft.UI;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;

using Windows.UI.Input.Inking;
using Windows.Foundation;
using Windows.Storage.Streams;

using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.Service;
using SeltaVo.Auth;
using SeltaVo.Localization;
using SeltaVo.View.EM.WalkIn;
using SeltaVo.View.EM.General;
using SeltaVo.View;
using SeltaVo.Metadata;
using SeltaVo.ViewModel.EM.WalkIn;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.ViewModel.MedicalEvent
{
    public class VMMedicalEventSignInPage : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Properties ==============================================================
        /// <summary>
        /// The event whose attendees are listed. Only the parameterized constructor sets it, and
        /// init reads it without a null check, so init needs it set first. AddSignatureAction
        /// returns early when it or its id is missing.
        /// </summary>
        public MMedicalEvent _mME { get; set; }
        /// <summary>
        /// Name and Location__c are copied in init only when the event's values are not null. They
        /// raise no PropertyChanged, so a later change isn't pushed to bindings.
        /// </summary>
        public string Name { get; set; }
        public string Location__c { get; set; }

        public string SignLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("SIGN", MessageCatalogConstants.MSG_CAT_TABLET, "Sign");
            }
        }

        /// <summary>
        /// Assigned once by the constructor. Signing later updates the existing items in place
        /// rather than replacing the collection.
        /// </summary>
        public ObservableCollection<MedEvtSignInItem> AttendeeCollection { get; private set; }

        #endregion Properties ===========================================================

        /// <summary>
        /// Leaves _mME and AttendeeCollection null; no attendee loading happens.
        /// </summary>
        public VMMedicalEventSignInPage() { }

        public VMMedicalEventSignInPage (MMedicalEvent MMedicalEvent)
        {
            _mME = MMedicalEvent;
            List<MedEvtSignInItem> list = init();

            // OrderBy on strings uses the default culture-sensitive comparer. AttendeeName never
            // returns null, so items with no name read as empty and sort first.
            AttendeeCollection = new ObservableCollection<MedEvtSignInItem>(
                list.OrderBy(x => x.AttendeeName));
        }
        /// <summary>
        /// Builds items in four groups: accounts, then persons, then users, then attendees whose
        /// referenced record was not returned by the lookups. The constructor re-sorts them
        /// afterwards. Each attendee record kept in the maps yields exactly one item.
        /// </summary>
        public List<MedEvtSignInItem> init()
        {
            List<MedEvtSignInItem> res = new List<MedEvtSignInItem>();

            Dictionary<string, MAccount> eventAccounts = new Dictionary<string, MAccount>();
            Dictionary<string, MUser> eventUsers = new Dictionary<string, MUser>();
            Dictionary<string, MPerson> eventPersons = new Dictionary<string, MPerson>();
            // Each map is keyed by the referenced record id. Those keys later join the fetched
            // records back to their attendee record.
            Dictionary<string, MEventAttendee> eventAccountAttendees = new Dictionary<string, MEventAttendee>();
            Dictionary<string, MEventAttendee> eventUserAttendees = new Dictionary<string, MEventAttendee>();
            Dictionary<string, MEventAttendee> eventPersonAttendees = new Dictionary<string, MEventAttendee>();

            if (_mME.name__v != null)
            {
                this.Name = _mME.name__v;
            }

            if (_mME.location__v != null)
            {
                this.Location__c = _mME.location__v;
            }

            // An event with no attendees leaves all maps empty, so init returns an empty list.
            List<MEventAttendee> eventAttendees = RepoMedicalEvents.getEventAttendees(_mME.id);

            foreach (MEventAttendee eventAttendee in eventAttendees)
            {
                // A null or empty reference counts as unset, so the record moves on to the next
                // branch. If two attendee records share the same reference, only the first one is
                // kept.
                if (!string.IsNullOrEmpty(eventAttendee.account__v))
                {
                    if (!eventAccountAttendees.ContainsKey(eventAttendee.account__v)) { eventAccountAttendees.Add(eventAttendee.account__v, eventAttendee); }
					
                }
                else if (!string.IsNullOrEmpty(eventAttendee.user__v))
                {
                    if (!eventUserAttendees.ContainsKey(eventAttendee.user__v)) { eventUserAttendees.Add(eventAttendee.user__v, eventAttendee); }
                }
                else if (!string.IsNullOrEmpty(eventAttendee.person__v))
                {
                    if (!eventPersonAttendees.ContainsKey(eventAttendee.person__v)) { eventPersonAttendees.Add(eventAttendee.person__v, eventAttendee); }
                }
            }

			// Only the name and specialty fields are requested. The loop below indexes
			// eventAccountAttendees by account.id, so each returned account's id must be one of
			// the requested keys.
			eventAccounts = AccountNameHelpers.GetAccountList(eventAccountAttendees.Keys.ToList(), true,
				new HashSet<string>
				{
					"formatted_name__v",
					"specialty_1__v"
				});
			 

            eventUsers = getUsers(eventUserAttendees.Keys.ToList());
            eventPersons = GetPersons(eventPersonAttendees.Keys.ToList());

            // Read once per init. When true, each account item also gets a Location taken from a
            // related account's name.
            bool showParent = TortenexSettings.GetBooleanWithDefault("enable_account_parent_display__v", false);

            foreach (MAccount account in eventAccounts.Values)
            {
                MedEvtSignInItem item = new MedEvtSignInItem();

                item.AttendeeName = account.formatted_name__v;
                item.Specialty = account.specialty_1__v;
                item.MEventAttendee = eventAccountAttendees[account.id];

                String signature = eventAccountAttendees[account.id].signature__v;
                DateTime? signatureDT = eventAccountAttendees[account.id].signature_datetime__v;

                getSignatureImageItem(item, signature, signatureDT);

                if (showParent)
                {
                    // Territory records are ordered by territory name, and the first one's
                    // preferred account supplies the location. For example, territories named B
                    // and A give the A record. With no territory, or with no preferred account
                    // name, the primary parent's formatted name is used instead.
                    IOrderedEnumerable<SObject> orderedTsf = account.GetChild(SObjectType.tsf__vr).OrderBy(x => (x as MTSF).territory_name__v);
                    account.GetChild(SObjectType.address__vr).Sort(SObject.CompareByIdDesc);

                    MTSF tsf = null;
                    if (orderedTsf.Count() > 0)
                    {
                        tsf = orderedTsf.ElementAt(0) as MTSF;
                        SObject preferredAccount = DataServiceUtils.GetObjectFromId(SObjectType.account__v, tsf.preferred_account__v, new HashSet<string> { "formatted_name__v" });
                        if (preferredAccount != null) item.Location = (preferredAccount as MAccount).formatted_name__v;
                    }

                    // Also reached when a preferred account was found but its formatted name is
                    // empty.
                    if (string.IsNullOrEmpty(item.Location))
                    {
                        SObject primaryParent = DataServiceUtils.GetObjectFromId(SObjectType.account__v, account.primary_parent__v, new HashSet<string> { "formatted_name__v" });
                        if (primaryParent != null) item.Location = (primaryParent as MAccount).formatted_name__v;
                    }
                }


                res.Add(item);
            }

            foreach (MPerson person in eventPersons.Values)
            {
                MedEvtSignInItem item = new MedEvtSignInItem();
                // Formats the name as last name, comma, first name. A null part concatenates as
                // empty, so last name Doe with a null first name gives "Doe, ".
                item.AttendeeName = person.last_name__sys + ", " + person.first_name__sys;
                item.MEventAttendee = eventPersonAttendees[person.id];

                String signature = eventPersonAttendees[person.id].signature__v;
                DateTime? signatureDT = eventPersonAttendees[person.id].signature_datetime__v;

                getSignatureImageItem(item, signature, signatureDT);


                res.Add(item);
            }

            foreach (MUser user in eventUsers.Values)
            {
                MedEvtSignInItem item = new MedEvtSignInItem();
                item.AttendeeName = user.last_name__sys + ", " + user.first_name__sys;
                // Only user attendees carry a company name; account and person items leave it
                // null.
                item.CompanyName = user.company__sys;
                item.MEventAttendee = eventUserAttendees[user.id];

                String signature = eventUserAttendees[user.id].signature__v;
                DateTime? signatureDT = eventUserAttendees[user.id].signature_datetime__v;

                getSignatureImageItem(item, signature, signatureDT);

                res.Add(item);
            }

            // If there are any attendee records that don't line up with account or user or person records, finish rendering the list of records
            if (eventAccounts.Count != eventAccountAttendees.Count)
            {
                // Each attendee key with no fetched record becomes an item built from the attendee
                // record alone. The count comparison just skips the scan when the sizes already
                // match.
                foreach (String key in eventAccountAttendees.Keys)
                {
                    if (!eventAccounts.ContainsKey(key))
                    {
                        MEventAttendee att;
                        eventAccountAttendees.TryGetValue(key, out att);
                        if (att != null)
                            buildMisalignedItemFromEventAttendeeRecord(att, res);
                    }
                }
            };

            if (eventUsers.Count != eventUserAttendees.Count)
            {
                foreach (String key in eventUserAttendees.Keys)
                {
                    if (!eventUsers.ContainsKey(key))
                    {
                        MEventAttendee att;
                        eventUserAttendees.TryGetValue(key, out att);
                        if (att != null)
                            buildMisalignedItemFromEventAttendeeRecord(att, res);
                    }
                }
            }

            if (eventPersons.Count != eventPersonAttendees.Count)
            {
                foreach (String key in eventPersonAttendees.Keys)
                {
                    if (!eventPersons.ContainsKey(key))
                    {
                        MEventAttendee att;
                        eventPersonAttendees.TryGetValue(key, out att);
                        if (att != null)
                            buildMisalignedItemFromEventAttendeeRecord(att, res);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Fallback item whose name comes from the attendee record's stored attendee_name__v. It
        /// has no specialty, location or company.
        /// </summary>
        private void buildMisalignedItemFromEventAttendeeRecord(MEventAttendee attendee, List<MedEvtSignInItem> collection) {
            MedEvtSignInItem item = new MedEvtSignInItem();
            item.AttendeeName = attendee.attendee_name__v;
            item.MEventAttendee = attendee;
            String signature = attendee.signature__v;
            DateTime? signatureDT = attendee.signature_datetime__v;

            getSignatureImageItem(item, signature, signatureDT);

            collection.Add(item);
        }

        /// <summary>
        /// Starts the image load without awaiting it. The time text is set only when there is no
        /// signature text but there is a sign time: the localized "Signed" plus the time in the
        /// short date and time ("g") format of LocalizationUtils.Culture. When signature text
        /// exists, SignatureDateTime is left as it was.
        /// </summary>
        private void getSignatureImageItem(MedEvtSignInItem item, String signature, DateTime? signatureDT){
            getCanvasWithSignature(signature, item);

            if (string.IsNullOrEmpty(signature) && signatureDT != null){
                item.SignatureDateTime = MessageManager.getMessageCatalogWithDefault("SIGNED", MessageCatalogConstants.MSG_CAT_TABLET, "Signed") + " " + signatureDT.Value.ToString("g", LocalizationUtils.Culture);
            }
        }

        /// <summary>
        /// Asynchronous method, called from init, will not return any values. Instead, it will display a sub viewbox and image icon on the template without requiring the entire template to await the request.
        /// </summary>
        /// <param name="signature"></param>
        public async void getCanvasWithSignature(String signature, MedEvtSignInItem item)
        {
            var inkManager = new InkManager();
            try
            {
                if (!String.IsNullOrEmpty(signature))
                {
                    // Text that is not valid base64 throws here and is swallowed by the outer
                    // catch, so the item simply gets no canvas.
                    var contents = System.Convert.FromBase64String(signature);

                    using (InMemoryRandomAccessStream stream = new InMemoryRandomAccessStream())
                    {
                        await stream.WriteAsync(contents.AsBuffer());
                        await stream.FlushAsync();
                        // Writing leaves the stream position at the end, so the position is reset
                        // before any reader starts.
                        stream.Seek(0);
                        try
                        {
                            await inkManager.LoadAsync(stream);
                        }
                        catch { }

                        Viewbox canvas = new Viewbox();
                        canvas.Stretch = Stretch.Uniform;

                        BitmapImage bitmap = new BitmapImage();
                        Image image = new Image();

                        // Rewinds again because the ink load may have advanced the stream. The
                        // same bytes are then decoded as a bitmap.
                        stream.Seek(0);
                        await bitmap.SetSourceAsync(stream);
                        image.Source = bitmap;
                        canvas.Child = image;
                        // Setting the canvas raises both SignatureCanvas and ShowSignatureButton,
                        // which hides this item's sign button. Any decoding failure before this
                        // line leaves the button visible.
                        item.SignatureCanvas = canvas;
                    }
                }
            }

            catch { }
        }

        /// <summary>
        /// Fetches all person records in one query with an id IN clause. A null or empty id list
        /// returns an empty map without querying. If the result repeats an id, the first record
        /// wins.
        /// </summary>
        private Dictionary<string, MPerson> GetPersons(List<string> ids)
        {
            Dictionary<string, MPerson> accounts = new Dictionary<string, MPerson>();

            if (ids == null || ids.Count() <= 0)
            {
                return accounts;
            }

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = SObjectType.person__sys;
            dataService.SelectFields = new HashSet<string>()
            {
                "last_name__sys",
                "first_name__sys"
            };
            dataService.WhereClause = " id IN " + StringUtils.ToCommaSeperated(ids);
            dataService.Execute(true);

            var persons = dataService.GetSObjects();
            // The foreach casts each returned object to MPerson.
            foreach (MPerson person in persons)
            {
                if (!accounts.ContainsKey(person.id))
                {
                    accounts.Add(person.id, person);
                }
            }

            return accounts;
        }

        /// <summary>
        /// Same pattern as GetPersons for user records. It also requests the company field, which
        /// feeds CompanyName.
        /// </summary>
        private Dictionary<string, MUser> getUsers(List<string> ids)
        {
            Dictionary<string, MUser> users = new Dictionary<string, MUser>();

            if (ids == null || ids.Count() <= 0) {
                return users;
            }

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = SObjectType.user__sys;
            dataService.SelectFields = new HashSet<string>()
            {
                "last_name__sys",
                "first_name__sys",
                "company__sys"
            };
            dataService.WhereClause = " id IN " + StringUtils.ToCommaSeperated(ids);
            dataService.Execute(true);

            var userss = dataService.GetSObjects();
            foreach (MUser user in userss)
            {
                if (!users.ContainsKey(user.id)) {
                    users.Add(user.id, user);
                }
            }

            return users;
        }

        /// <summary>
        /// Shows a password dialog. Unlock passes the dialog's argument to UnlockCheck, and Cancel
        /// runs CommandUnlockCancel, which does nothing.
        /// </summary>
        public void UnlockAction()
        {
            ScrollableDialogBox tempBox = new ScrollableDialogBox(
                MessageManager.getMessageCatalogWithDefault("APPLICATION_LOCKED", MessageCatalogConstants.MSG_CAT_IPAD, "Application Locked"),
                MessageManager.getMessageCatalogWithDefault("ENTER_PASSWORD_TO_CONTINUE", MessageCatalogConstants.MSG_CAT_IPAD, "Enter your password to continue"),
                new CommunityToolkit.Mvvm.Input.RelayCommand<object>(UnlockCheck),
                new CommunityToolkit.Mvvm.Input.RelayCommand(CommandUnlockCancel),
                MessageManager.getMessageCatalogWithDefault("UNLOCK", MessageCatalogConstants.MSG_CAT_COMMON, "Unlock"),
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"),
                true);

            tempBox.ShowWarning();
        }

        private void CommandUnlockCancel()
        {
            
        }

        /// <summary>
        /// Acts only when the argument is a VWarning. The entered text is compared with the current
        /// credentials' password by exact, case-sensitive string equality. A match closes the popup
        /// and navigates back. A mismatch only turns on the error message and leaves the popup
        /// open.
        /// </summary>
        private void UnlockCheck(object arg)
        {
            VWarning view = arg as VWarning;
            if (view == null)
            {
                return;
            }

            if (view.getTextBoxContents() == AuthenticationManager.Instance.CurrentCredentials.Password?.GetContent())
            {
                view.VM.IsPopupOpen = false;
                var navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
                navigationService.GoBack();
                return;
            }

            view.VM.ShowErrorMessage = true;
        }

        /// <summary>
        /// Builds an edit-mode view model for the item's attendee record and returns quietly if
        /// that fails. Otherwise it opens a signature popup over a temporary walk-in batch for this
        /// event. The item goes into the popup's Tag so SignaturePopup_Closed can find the row to
        /// refresh.
        /// </summary>
        public void AddSignatureAction(MedEvtSignInItem item)
        {
            if (item == null || string.IsNullOrEmpty(_mME?.id))
            {
                return;
            }

            var attendeeRecord = item.MEventAttendee;
            var viewModelBuilder = ServiceLocator.Current.GetInstance<IViewModelBuilder>();
            var newAttendeeViewModel = viewModelBuilder.CreateInstance(attendeeRecord.id, attendeeRecord.SObjName, attendeeRecord.object_type__v, eObjectState.Edit) as VMEventAttendee;

            MEventAttendee newAttendeeRecord = newAttendeeViewModel?.Model as MEventAttendee;
            if (newAttendeeRecord == null)
            {
                return;
            }
            newAttendeeViewModel.PostInitInstance();
            newAttendeeViewModel.NavigateOnClose = false;

            // The sign time is checked on the freshly built record, not on item.MEventAttendee. A
            // signature saved since the list was built therefore stops a second popup.
            if (newAttendeeRecord.signature_datetime__v != null)
            {
                return;
            }
            
            WalkInDataBatch tempBatchForPopups = new WalkInDataBatch(_mME.id, false);
            VMWalkInSignature vmWalkInSign = new VMWalkInSignature(newAttendeeViewModel, tempBatchForPopups, false, false);
            WalkInSignature walkInSignaturePopup = new WalkInSignature(vmWalkInSign);

            walkInSignaturePopup.Tag = item;
            GenericPagePopup popup = new GenericPagePopup(walkInSignaturePopup, SignaturePopup_Closed);

            popup.Show();
        }

        /// <summary>
        /// Refreshes a row only when the closed object is a WalkInSignature that has a signature
        /// and carries an item in its Tag. The attendee is rebuilt in view mode to read the saved
        /// signature and time, and getSignatureImageItem redraws the item. item.MEventAttendee
        /// itself is not replaced.
        /// </summary>
        private void SignaturePopup_Closed(object returnedObj)
        {
            WalkInSignature popup = returnedObj as WalkInSignature;
            if (popup != null)
            {
                MedEvtSignInItem item = popup.Tag as MedEvtSignInItem;

                if (item != null && popup.HasSignature)
                {
                    //we want to pull the latest record
                    var attendeeRecord = item.MEventAttendee;
                    var viewModelBuilder = ServiceLocator.Current.GetInstance<IViewModelBuilder>();
                    var newAttendeeViewModel = viewModelBuilder.CreateInstance(attendeeRecord.id, attendeeRecord.SObjName, attendeeRecord.object_type__v, eObjectState.View) as VMEventAttendee;

                    MEventAttendee newAttendeeRecord = newAttendeeViewModel?.Model as MEventAttendee;
                    if (newAttendeeRecord == null)
                    {
                        return;
                    }
                    newAttendeeViewModel.PostInitInstance();
                    newAttendeeViewModel.NavigateOnClose = false;

                    getSignatureImageItem(item, newAttendeeRecord.signature__v, newAttendeeRecord.signature_datetime__v);
                }
            }
        }

        /// <summary>
        /// Row model bound by the page. Each setter raises PropertyChanged only when the new value
        /// differs from the old one.
        /// </summary>
        public class MedEvtSignInItem : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            protected virtual void OnPropertyChanged(string propertyName)
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            #region Properties ==============================================================

            private string _attendeeName;
            private string _specialty;
            private string _location;
            private string _parentAccountName;
            private string _companyName;
            private Viewbox _signatureCanvas;
            private string _signatureDateTime;


            public MEventAttendee MEventAttendee { get; set; }

            public string AttendeeName
            {
                // Null reads as empty, so sorting and display never see a null name.
                get => _attendeeName ?? string.Empty;
                set
                {
                    if (_attendeeName != value)
                    {
                        _attendeeName = value;
                        this.OnPropertyChanged(nameof(AttendeeName));
                    }
                }
            }
            public string Specialty
            {
                get => _specialty;
                set
                {
                    if (_specialty != value)
                    {
                        _specialty = value;
                        this.OnPropertyChanged(nameof(Specialty));
                    }
                }
            }
            /// <summary>
            /// Set only for account attendees, and only when parent display is enabled.
            /// </summary>
            public string Location
            {
                get => _location;
                set
                {
                    if (_location != value)
                    {
                        _location = value;
                        this.OnPropertyChanged(nameof(Location));
                    }
                }
            }
            public string ParentAccountName
            {
                get => _parentAccountName;
                set
                {
                    if (_parentAccountName != value)
                    {
                        _parentAccountName = value;
                        this.OnPropertyChanged(nameof(ParentAccountName));
                    }
                }
            }
            public string CompanyName
            {
                get => _companyName;
                set
                {
                    if (_companyName != value)
                    {
                        _companyName = value;
                        this.OnPropertyChanged("company__sys");
                    }
                }
            }
            public Viewbox SignatureCanvas
            {
                get => _signatureCanvas;
                set
                {
                    if (_signatureCanvas != value)
                    {
                        _signatureCanvas = value;
                        this.OnPropertyChanged(nameof(SignatureCanvas));
                        // ShowSignatureButton is derived from this property and SignatureDateTime,
                        // so both setters also announce its change.
                        this.OnPropertyChanged(nameof(ShowSignatureButton));
                    }
                }
            }
            public string SignatureDateTime
            {
                get => _signatureDateTime;
                set
                {
                    if (_signatureDateTime != value)
                    {
                        _signatureDateTime = value;
                        this.OnPropertyChanged(nameof(SignatureDateTime));
                        this.OnPropertyChanged(nameof(ShowSignatureButton));
                    }
                }
            }
            /// <summary>
            /// True only while the item has neither time text nor a signature image. A record with
            /// signature text but no time shows the button until the image loads, and keeps showing
            /// it if decoding fails.
            /// </summary>
            public bool ShowSignatureButton
            {
                get
                {
                    if (SignatureDateTime != null || SignatureCanvas != null)
                    {
                        return false;
                    }
                        
                    return true;
                }
            }

            #endregion Properties ===========================================================
        }

    }
}
