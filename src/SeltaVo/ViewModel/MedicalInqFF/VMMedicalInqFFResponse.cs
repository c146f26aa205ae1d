/*
 * Backs the editing of one medical inquiry fulfillment response. It loads the response together
 * with its owner and its parent fulfillment, builds the address, email, fax and phone picklists
 * that the user picks a delivery target from, and checks reassignment on validation. A response is
 * either hosted by a VMMedicalInqFF parent passed in through InitInstance, which supplies the
 * fulfillment and is told about adds and deletes, or it stands alone and reads the fulfillment
 * from the model's references. PostInitInstance runs the picklist builders in a fixed order,
 * because InitAddresses produces the _addressIds list that the fax and phone lookups take. Each
 * delivery method has a New_Check flag that switches between choosing a stored value and typing a
 * new one: setting it clears the other side and its field errors, and the builders set it
 * themselves when a saved value is not among the stored choices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Navigation;
using Metadata.SeltaVo.Metadata;
using SeltaVo.Model;
using DataModelsShared;
using SeltaVo.Metadata;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Localization;
using SeltaVo.View.MedicalInquiry;
using static SeltaVo.Repository.DataServiceUtils;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.ViewModel.MedicalInqFF
{
    public class VMMedicalInqFFResponse : VMBase
    {
        /// <summary>
        /// Set only from the "MIFParent" init parameter. While it is null the view model works
        /// standalone: DeleteFromCall and InsertToCall notify nobody, and ParentMIFF falls back to
        /// the model's reference.
        /// </summary>
        internal VMMedicalInqFF Parent;

        private bool _virtualNew = false;

        private bool _showDeleteLink = false;

        /// <summary>
        /// Resolves the fulfillment this response belongs to. It uses the hosting parent's record
        /// first, then the record loaded under the medical_inquiry_fulfillment__vr reference, and
        /// otherwise returns null; in that last case PostInitInstance builds no picklists.
        /// </summary>
        internal SeltaVo.Model.MMedicalInquiryFulfillment ParentMIFF
        {
            get
            {
                if (Parent != null)
                    return Parent.MedicalInqFF;
                else if (Model.References.ContainsKey(MMIFulfillmentResponse.Fields.medical_inquiry_fulfillment__vr))
                {
                    return Model.References[MMIFulfillmentResponse.Fields.medical_inquiry_fulfillment__vr] as MMedicalInquiryFulfillment;
                }

                return null;
            }
        }

        public MMIFulfillmentResponse Response
        {
            get
            {
                return Model as MMIFulfillmentResponse;
            }
        }

        internal bool FromHomePage { get; set; }

        public bool CreateFromSavedResponseRecTypeChange { get; set; }

        /// <summary>
        /// A response marked VirtualNew stays in the collection but is hidden. The setter also
        /// raises Showing because Showing is derived from this flag.
        /// </summary>
        public bool VirtualNew
        {
            get { return _virtualNew; }
            set
            {
                if (_virtualNew != value)
                {
                    _virtualNew = value;
                    RaisePropertyChanged("VirtualNew");
                    RaisePropertyChanged("Showing");
                }
            }
        }

        /// <summary>
        /// True only while the response is neither virtually new nor flagged deleted.
        /// DeleteFromCall makes both conditions false at once.
        /// </summary>
        public bool Showing
        {
            get { return (!VirtualNew && !Model.IsDeleted); }
        }

        public bool ShowDeleteLink
        {
            get { return _showDeleteLink; }
            set
            {
                if (_showDeleteLink != value)
                {
                    _showDeleteLink = value;
                    RaisePropertyChanged("ShowDeleteLink");
                }
            }
        }

        /// <summary>
        /// Backed by _createlinkEnabled, which starts true. Like the other flag setters here, it
        /// raises a notification only when the value actually changes.
        /// </summary>
        public bool CreateEnabled
        {
            get { return _createlinkEnabled; }
            set
            {
                if (_createlinkEnabled != value)
                {
                    _createlinkEnabled = value;
                    RaisePropertyChanged(nameof(CreateEnabled));
                }
            }
        }

        /// <summary>
        /// Builds the owner's name, followed by the completion date in parentheses when one is set,
        /// for example owner name plus " (" plus the formatted date plus ")". When no response or
        /// no loaded owner exists, it falls back to the localized Create Response text.
        /// </summary>
        public string PageHeader
        {
            get
            {
                if (Response != null && Response.GetParent(MMIFulfillmentResponse.Fields.ownerid__vr) is { } owner)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(owner.name__v);
                    if (Response.completed_datetime__v.HasValue)
                    {
                        // The field definition is fetched so ValueToString can format the date
                        // according to that field's metadata and the current culture.
                        global::Metadata.SeltaVo.Metadata.VaultObject.Field @field = MetadataProvider.GetObjectField(MMIFulfillmentResponse.Fields.completed_datetime__v,
                            "medical_inquiry_fulfillment_response__v", true);

                        sb.Append(" (").Append(SeltaVo.Localization.ValueFormatterAPI.ValueToString(Response.completed_datetime__v, @field, LocalizationUtils.Culture)).Append(")");
                    }
                    return sb.ToString();
                }
                else
                {
                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MI_CREATE_RESPONSE,
                        MessageCatalogConstants.MSG_CAT_MEDICALINQUIRY,
                        "Create Response", Array.Empty<string>());
                }
            }
        }

        public string CreateResponseTxt
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MI_CREATE_RESPONSE,
                    MessageCatalogConstants.MSG_CAT_MEDICALINQUIRY, "Create Response", Array.Empty<string>());
            }
        }

        public string DeleteResponseTxt
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MI_DELETE_RESPONSE,
                    MessageCatalogConstants.MSG_CAT_MEDICALINQUIRY, "Delete Response", Array.Empty<string>());
            }
        }

        /// <summary>
        /// Placeholder entry with an empty id and the localized none label. It sits at index 0 of
        /// Addresses, and assigning it to Response.address__v means that no stored address is
        /// selected.
        /// </summary>
        internal SeltaVo.Model.MAddress addressNone = new MAddress
        {
            id = string.Empty,
            name__v = MessageManager.StringNone
        };

        /// <summary>
        /// Copy of the localized none label. InitEmails, InitFax and InitPhone write it into the
        /// response when no value is present.
        /// </summary>
        internal string _noneString = MessageManager.StringNone;

        private bool _createlinkEnabled = true;

        /// <summary>
        /// Picklist sources exposed through Addresses, Emails, Faxes and Phones. Each Init method
        /// puts the none entry at index 0 and, for the matching record type, inserts the
        /// fulfillment's default value at index 1 when that value is missing.
        /// </summary>
        private ObservableCollection<SeltaVo.Model.MAddress> _addresses = new ObservableCollection<SeltaVo.Model.MAddress>();

        private ObservableCollection<string> _emails = new ObservableCollection<string>();

        private ObservableCollection<string> _faxes = new ObservableCollection<string>();

        private ObservableCollection<string> _phones = new ObservableCollection<string>();

        public VMMedicalInqFFResponse()
        {
        }

        /// <summary>
        /// Configures which data is queried with the response. It selects every metadata field of
        /// the response object and registers two parent services: "Owner" for the user's id and
        /// name, and the fulfillment reference with the delivery fields the picklist builders read.
        /// </summary>
        protected override void InitDataService()
        {
            base.InitDataService();

            // An existing field set is extended rather than replaced, so fields added earlier by
            // the base class stay selected.
            if (DataSvc.SelectFields == null)
            {
                DataSvc.SelectFields = new HashSet<string>();
            }

            foreach (global::Metadata.SeltaVo.Metadata.VaultObject.Field field in MetadataProvider.GetObjectFields("medical_inquiry_fulfillment_response__v"))
            {
                DataSvc.SelectFields.Add(field.Name);
            }

            // Parent
            IDataService ownerDataService = DataSvc.GetParent("Owner");
            // An already registered parent service is reused, but its object name and select
            // fields are overwritten on every call.
            if (ownerDataService == null)
            {
                ownerDataService = DataServiceFactory.GetInstance();
                DataSvc.AddParent("Owner", ownerDataService);
            }

            ownerDataService.ObjectName = "user__sys";
            ownerDataService.SelectFields = new HashSet<string>
            {
                MUser.Fields.id,
                MUser.Fields.name__v,
            };

            // reference
            IDataService parentDataService = DataSvc.GetParent(MMIFulfillmentResponse.Fields.medical_inquiry_fulfillment__vr);
            if (parentDataService == null)
            {
                parentDataService = DataServiceFactory.GetInstance();
                DataSvc.AddParent(MMIFulfillmentResponse.Fields.medical_inquiry_fulfillment__vr, parentDataService);
            }

            // The fulfillment's account, record type and address, email, fax and phone fields are
            // fetched because InitAddresses, InitEmails, InitFax and InitPhone read exactly these
            // from ParentMIFF.
            parentDataService.ObjectName = "medical_inquiry_fulfillment__v";
            parentDataService.SelectFields = new HashSet<string>
            {
                MMedicalInquiryFulfillment.Fields.id,
                MMedicalInquiryFulfillment.Fields.name__v,
                MMedicalInquiryFulfillment.Fields.account__v,
                MMedicalInquiryFulfillment.Fields.object_type__v,
                MMedicalInquiryFulfillment.Fields.address_line_1__v,
                MMedicalInquiryFulfillment.Fields.address_line_2__v,
                MMedicalInquiryFulfillment.Fields.city__v,
                MMedicalInquiryFulfillment.Fields.state_province__v,
                MMedicalInquiryFulfillment.Fields.zip__v,
                MMedicalInquiryFulfillment.Fields.country__v,
                MMedicalInquiryFulfillment.Fields.email__v,
                MMedicalInquiryFulfillment.Fields.fax_number__v,
                MMedicalInquiryFulfillment.Fields.phone_number__v
            };
        }

        /// <summary>
        /// Removes the response from view without discarding it. It hides the delete link, hides
        /// the row through VirtualNew, marks the model deleted and lets a hosting parent react
        /// through ResponseUpdated.
        /// </summary>
        internal void DeleteFromCall()
        {
            ShowDeleteLink = false;
            VirtualNew = true;
            Response.IsDeleted = true;
            if (Parent != null)
                Parent.ResponseUpdated();
        }

        /// <summary>
        /// Delegates creation of a sibling response to the hosting parent and returns what
        /// ResponseAdded yields. A standalone response returns null.
        /// </summary>
        internal VMMedicalInqFFResponse InsertToCall()
        {
            if (Parent != null)
                return Parent.ResponseAdded();
            return null;
        }

        /// <summary>
        /// Reads the optional init parameters after the base class has set up the model. A missing
        /// or null dictionary leaves Parent and FromHomePage unchanged.
        /// </summary>
        internal override void InitInstance(Dictionary<string, object> initParams)
        {
            base.InitInstance(initParams);

            if (initParams != null)
            {
                if (initParams.ContainsKey("MIFParent"))
                {
                    Parent = initParams["MIFParent"] as VMMedicalInqFF;
                    // Both the in-memory reference and the foreign key id are set, so ParentMIFF
                    // resolves to the parent's record and the saved response points at it.
                    Model.References[MMIFulfillmentResponse.Fields.medical_inquiry_fulfillment__vr] = Parent.MedicalInqFF;
                    Response.medical_inquiry_fulfillment__v = Parent.MedicalInqFF.id;
                }
                if (initParams.ContainsKey("FromHomePage"))
                {
                    FromHomePage = (bool)initParams["FromHomePage"];
                }
            }
        }

        /// <summary>
        /// Guarded by Initialized, so the body runs only while the instance is not yet marked
        /// initialized; the base post-initialisation runs inside that guard.
        /// </summary>
        internal override void PostInitInstance()
        {
            if (!Initialized)
            {
                base.PostInitInstance();

                // The delete link appears only for an instance that is not in the normal state,
                // whose status is saved__v, that is new or deletable by metadata, and that was not
                // opened from the home page.
                if (VMState != Metadata.eObjectState.ostNormal)
                {
                    if (Response.medical_inquiry_fulfillment_respo_status__v == "saved__v")
                    {
                        if (Response.IsNew_vod ||
                            MetadataProvider.CanDelete("medical_inquiry_fulfillment_response__v")
                           )
                        {
                            if (!FromHomePage)
                            {
                                ShowDeleteLink = true;
                            }
                        }
                    }
                }

                // InitAddresses has to run before InitFax and InitPhone, because it fills
                // _addressIds, which those two pass to the repository.
                if (ParentMIFF != null)
                {
                    InitAddresses();
                    InitEmails();
                    InitFax();
                    InitPhone();
                }
            }
        }

        /// <summary>
        /// Fills Addresses with the none entry, the account's addresses and possibly the
        /// fulfillment's default mail address. It then tries to match the response's stored address
        /// fields against that list to preselect an entry.
        /// </summary>
        private void InitAddresses()
        {
            _addresses.Add(addressNone);

            // Without field-level access to the address fields, the list holds only the none entry
            // and _addressIds stays unassigned, so InitFax and InitPhone then pass null.
            if (!MetadataProvider.HasFieldsFLS("medical_inquiry_fulfillment_response__v", SeltaVo.Metadata.ConstantsAPI.MIFR_ADDRESS_FIELDS))
            {
                return;
            }

            string id = ParentMIFF.account__v;
            int count = 0;
            StringBuilder sb = new StringBuilder();
            List<MAddress> accountAddresses = RepoMedicalInq.GetAddresses(id);
            MAddressComparerByFullStringWithCountry addressComparer = new MAddressComparerByFullStringWithCountry();
            // The addresses are sorted before the ids are collected, so the picklist and
            // _addressIds follow the same order.
            accountAddresses.Sort(addressComparer);
            foreach (var accountAddress in accountAddresses)
            {
                _addresses.Add(accountAddress);
                if (count > 0)
                    sb.Append(",");
                // Builds a quoted, comma-separated id list; for ids a1 and a2 the result is
                // 'a1','a2'.
                sb.Append("'").Append(accountAddress.id).Append("'");
                count++;
            }

            // Check to see if default mail address is already included in the addresses list
            // If not add it
            if (ParentMIFF.RecordTypeDeveloperName == DeliveryMethod.mail__v.ToString() &&
                !string.IsNullOrEmpty(ParentMIFF.address_line_1__v))
            {
                // The default address is assembled from the fulfillment's own address fields so
                // that it can be compared with, and shown beside, the account's stored addresses.
                MAddress defaultMIFAddress = new MAddress();
                defaultMIFAddress.name__v = ParentMIFF.address_line_1__v;
                defaultMIFAddress.street_address_2_cda__v = ParentMIFF.address_line_2__v;
                defaultMIFAddress.city_cda__v = ParentMIFF.city__v;
                defaultMIFAddress.state_province__v = ParentMIFF.state_province__v;
                defaultMIFAddress.postal_code_cda__v = ParentMIFF.zip__v;
                defaultMIFAddress.country__v = ParentMIFF.country__v;

                bool included = MIFAddressIncluded(_addresses, defaultMIFAddress);
                if (!included)
                {
                    // Index 1 places the default directly after the none entry at index 0.
                    _addresses.Insert(1, defaultMIFAddress);
                }

                // The default is copied into the response only for a mail response in the setup
                // state, so an existing response keeps its saved address.
                if (Response.RecordTypeDeveloperName == DeliveryMethod.mail__v.ToString() &&
                    VMState == Metadata.eObjectState.ostSetup)
                {
                    Response.address_line_1__v = defaultMIFAddress.AddrLine;
                    Response.address_line_2__v = defaultMIFAddress.street_address_2_cda__v;
                    Response.city__v = defaultMIFAddress.city_cda__v;
                    Response.state_province__v = defaultMIFAddress.state_province__v;
                    Response.zip__v = defaultMIFAddress.postal_code_cda__v;
                    Response.country__v = defaultMIFAddress.country__v;
                }
            }

            _addressIds = sb.ToString();

            // Starts from no selection; the loop below replaces it only on a match.
            Response.address__v = addressNone;
            bool addressFound = false;
            foreach (MAddress a in _addresses)
            {
                if (Response.address_line_1__v != null && Response.address_line_1__v.Equals(a.AddrLine))
                {
                    if (string.IsNullOrEmpty(Response.address_line_2__v) ||
                        Response.address_line_2__v.Equals(a.street_address_2_cda__v))
                    {
                        if (Response.city__v != null && Response.city__v.Equals(a.city_cda__v))
                        {
                            Response.address__v = a;
                            addressFound = true;
                            break;
                        }
                    }
                }
            }

            // A matched picklist entry carries the address, so the free-text fields are cleared
            // and no longer required.
            if (addressFound)
            {
                ResetAddressFields();
            }
            else if (!Response.IsNew_vod)
            {
                // An unmatched saved mail response switches to new-address mode. The setter keeps
                // the stored free-text fields and only resets the selection to the none entry.
                if (Response.RecordTypeDeveloperName.Equals(DeliveryMethod.mail__v.ToString()))
                {
                    New_Check_mail__v = true;
                }
            }
        }

        private bool MIFAddressIncluded(ObservableCollection<MAddress> addresses, MAddress defaultMIFAddress)
        {
            foreach (MAddress address in addresses)
            {
                if (!string.IsNullOrEmpty(address.name__v) && address.name__v.Equals(defaultMIFAddress.name__v))
                {
                    if ((address.street_address_2_cda__v == null && defaultMIFAddress.street_address_2_cda__v == null) ||
                        (address.street_address_2_cda__v != null && address.street_address_2_cda__v.Equals(defaultMIFAddress.street_address_2_cda__v)))
                    {
                        if (!string.IsNullOrEmpty(address.city_cda__v) && address.city_cda__v.Equals(defaultMIFAddress.city_cda__v))
                        {
                            if ((address.postal_code_cda__v == null && defaultMIFAddress.postal_code_cda__v == null) ||
                                (address.postal_code_cda__v != null && address.postal_code_cda__v.Equals(defaultMIFAddress.postal_code_cda__v)))
                            {
                                if (!string.IsNullOrEmpty(address.state_province__v) && address.state_province__v.Equals(defaultMIFAddress.state_province__v))
                                {
                                    if ((address.country__v == null && defaultMIFAddress.country__v == null) ||
                                        (address.country__v != null && address.country__v.Equals(defaultMIFAddress.country__v)))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Clearing values and resetting required flags always go together here, so a picklist
        /// choice leaves no stale free-text address or pending error behind.
        /// </summary>
        private void ResetAddressFields()
        {
            // Clear the address values
            ClearAddressValues();
            ResetRequiredAddressFields();
        }

        /// <summary>
        /// Set by the view. When it has entries, ClearAddressValues also blanks those fields
        /// through SetValue, and ResetRequiredAddressFields uses them instead of the static address
        /// field list.
        /// </summary>
        public ISet<VMField> AddressSectionFields { set; get; }
        private void ClearAddressValues()
        {
            // The six model address fields are always blanked, even when no section fields are
            // registered.
            Response.address_line_2__v = string.Empty;
            Response.address_line_1__v = string.Empty;
            Response.city__v = string.Empty;
            Response.state_province__v = string.Empty;
            Response.country__v = string.Empty;
            Response.zip__v = string.Empty;

            if (AddressSectionFields is { Count: > 0 })
            {
                foreach (VMField sectionField in AddressSectionFields)
                {
                    SetValue(sectionField.DescribeControl.DefnField.Name, string.Empty);
                }
            }
        }

        /// <summary>
        /// Turns off the required flag and clears any error on each address entry field. A field
        /// without a VMField entry still has its error cleared.
        /// </summary>
        internal void ResetRequiredAddressFields()
        {
            if (AddressSectionFields is { Count: > 0 })
            {
                foreach (VMField sectionField in AddressSectionFields)
                {
                    if (VMFields.ContainsKey(sectionField.DescribeControl.DefnField.Name))
                    {
                        VMFields[sectionField.DescribeControl.DefnField.Name].IsRequired = false;
                    }

                    ClearFieldError(sectionField.DescribeControl.DefnField.Name, null);
                }
            }
            else
            {
                // Without registered section fields, the field names come from the static
                // addrFields list of the delivery detail description.
                foreach (string addrField in SeltaVo.View.Metadata.MedicalInqFFResponse.DescribeResponseDeliveryDetail.addrFields)
                {
                    if (VMFields.ContainsKey(addrField))
                    {
                        VMFields[addrField].IsRequired = false;
                    }

                    ClearFieldError(addrField, null);
                }
            }
        }

        /// <summary>
        /// Fills Emails with the none entry, the account's sorted emails and the fulfillment's
        /// default email, then normalises the response's email.
        /// </summary>
        private void InitEmails()
        {
            _emails.Add(MessageManager.StringNone);

            List<string> reqFields = new List<string>
            {
                MMIFulfillmentResponse.Fields.email__v
            };

            // Without field-level access to the response email field, the method returns early.
            // The list then holds only the none entry and Response.email__v is left untouched.
            if (!MetadataProvider.HasFieldsFLS("medical_inquiry_fulfillment_response__v", reqFields))
            {
                return;
            }

            List<string> accountEmails = RepoMedicalInq.GetEmails(ParentMIFF.account__v);
            // The sort uses the default string comparison, which happens before the default email
            // is inserted at index 1.
            accountEmails.Sort();
            foreach (string accountEmail in accountEmails)
            {
                _emails.Add(accountEmail);
            }

            // Check to see if default email is already included in the Emails list
            // If not add it
            if (ParentMIFF.RecordTypeDeveloperName == DeliveryMethod.email__v.ToString())
            {
                // Contains uses exact string equality, so a default differing only in case is
                // added as a separate entry.
                if (!string.IsNullOrEmpty(ParentMIFF.email__v) && !_emails.Contains(ParentMIFF.email__v))
                {
                    _emails.Insert(1, ParentMIFF.email__v);
                }
                // The default email is copied only for an email response in the setup state.
                if (Response.RecordTypeDeveloperName == DeliveryMethod.email__v.ToString() &&
                    VMState == Metadata.eObjectState.ostSetup &&
                    ParentMIFF.RecordTypeDeveloperName == DeliveryMethod.email__v.ToString())
                {
                    Response.email__v = ParentMIFF.email__v;
                }
            }

            // An empty email is replaced by the none label, which stands for "no selection" in the
            // picklist.
            if (string.IsNullOrEmpty(Response.email__v))
            {
                Response.email__v = _noneString;
            }
            else
            {
                // A saved email missing from the list moves to the new-value box. New_email__v
                // takes the value first, because setting New_Check_email__v to true then resets
                // Response.email__v to the none label.
                if (_emails.FirstOrDefault(x => x.Equals(Response.email__v)) == null)
                {
                    New_email__v = Response.email__v;
                    New_Check_email__v = true;
                }
            }
        }

        /// <summary>
        /// Same flow as InitEmails for fax numbers. The only difference is that the repository
        /// lookup is also given the address id list built by InitAddresses.
        /// </summary>
        private void InitFax()
        {

            _faxes.Add(MessageManager.StringNone);

            List<string> reqFields = new List<string>
            {
                MMIFulfillmentResponse.Fields.fax_number__v
            };

            if (!MetadataProvider.HasFieldsFLS("medical_inquiry_fulfillment_response__v", reqFields))
            {
                return;
            }

            // _addressIds is null here when InitAddresses returned early for missing field-level
            // access.
            List<string> accountFaxes = RepoMedicalInq.GetFaxes(ParentMIFF.account__v, _addressIds);
            accountFaxes.Sort();
            foreach (string accountFax in accountFaxes)
            {
                _faxes.Add(accountFax);
            }

            // Check to see if default fax number is already included in the Faxes list
            // If not add it
            if (ParentMIFF.RecordTypeDeveloperName == DeliveryMethod.fax__v.ToString())
            {
                if (!string.IsNullOrEmpty(ParentMIFF.fax_number__v) && !_faxes.Contains(ParentMIFF.fax_number__v))
                {
                    _faxes.Insert(1, ParentMIFF.fax_number__v);
                }
                if (Response.RecordTypeDeveloperName == DeliveryMethod.fax__v.ToString() &&
                    VMState == Metadata.eObjectState.ostSetup &&
                    ParentMIFF.RecordTypeDeveloperName == DeliveryMethod.fax__v.ToString())
                {
                    Response.fax_number__v = ParentMIFF.fax_number__v;
                }
            }

            if (string.IsNullOrEmpty(Response.fax_number__v))
            {
                Response.fax_number__v = _noneString;
            }
            else
            {
                // As with email, the unmatched saved number is stored in New_fax__v before the
                // check flag resets the picklist value to none.
                if (_faxes.FirstOrDefault(x => x.Equals(Response.fax_number__v)) == null)
                {
                    New_fax__v = Response.fax_number__v;
                    New_Check_fax__v = true;
                }
            }
        }

        /// <summary>
        /// Same flow as InitFax for phone numbers, including the use of _addressIds in the
        /// repository lookup.
        /// </summary>
        private void InitPhone()
        {
            _phones.Add(MessageManager.StringNone);

            List<string> reqFields = new List<string>
            {
                MMIFulfillmentResponse.Fields.phone_number__v
            };

            if (!MetadataProvider.HasFieldsFLS("medical_inquiry_fulfillment_response__v", reqFields))
            {
                return;
            }

            List<string> accountPhones = RepoMedicalInq.GetPhones(ParentMIFF.account__v, _addressIds);
            accountPhones.Sort();
            foreach (string accountPhone in accountPhones)
            {
                _phones.Add(accountPhone);
            }

            // Check to see if default phone number is already included in the Phones list
            // If not add it
            if (ParentMIFF.RecordTypeDeveloperName == DeliveryMethod.phone__v.ToString())
            {
                if (!string.IsNullOrEmpty(ParentMIFF.phone_number__v) && !_phones.Contains(ParentMIFF.phone_number__v))
                {
                    _phones.Insert(1, ParentMIFF.phone_number__v);
                }
                if (Response.RecordTypeDeveloperName == DeliveryMethod.phone__v.ToString() &&
                    VMState == Metadata.eObjectState.ostSetup &&
                    ParentMIFF.RecordTypeDeveloperName == DeliveryMethod.phone__v.ToString())
                {
                    Response.phone_number__v = ParentMIFF.phone_number__v;
                }
            }

            if (string.IsNullOrEmpty(Response.phone_number__v))
            {
                Response.phone_number__v = _noneString;
            }
            else
            {
                // The unmatched saved phone number is kept as the typed value; setting
                // New_Check_phone__v then resets the picklist value to none.
                if (_phones.FirstOrDefault(x => x.Equals(Response.phone_number__v)) == null)
                {
                    New_phone__v = Response.phone_number__v;
                    New_Check_phone__v = true;
                }
            }

        }

        /// <summary>
        /// Adds reassignment checks on top of the base validation; nothing is checked unless
        /// reassign__v is set.
        /// </summary>
        public override void CustomValidations()
        {
            base.CustomValidations();

            if (Response.reassign__v)
            {
                // A missing assignee is an error only when the assign_to_user__v field is defined
                // in metadata for the response object.
                if ((string.IsNullOrEmpty(Response.assign_to_user__v)) &&
                    MetadataProvider.GetFieldDefn("medical_inquiry_fulfillment_response__v",
                    MMIFulfillmentResponse.Fields.assign_to_user__v, true) != null)
                {
                    RecordErrors.Add(SeltaVo.Settings.MessageManager.
                        getMessageCatalog(MessageCatalogConstants.MSG_MI_ASSIGN_TO_ERROR,
                        MessageCatalogConstants.MSG_CAT_MEDICALINQUIRY,
                        LocalizationAPI.loc.YouMustSelectAUserOrQueuetoReassignTheMedicalInquiryFulfillment));
                }

                // The inactive-user check runs only when the assignee field or its dedicated
                // control is on the layout for this record type.
                if (MetadataProvider.IsFieldOnLayout("medical_inquiry_fulfillment_response__v", Model.object_type__v,
                        nameof(MMIFulfillmentResponse.assign_to_user__v), false) ||
                    MetadataProvider.IsControlOnLayout("medical_inquiry_fulfillment_response__v", Model.object_type__v, MMIFulfillmentResponse.Fields.mifr_assign_to_user_field_control__v))
                {
                    if (Response?.assign_to_user__v?.IsSomething() == true)
                    {
                        bool hasUserAssignTo = Model.References.TryGetValue(MMIFulfillmentResponse.Fields.assign_to_user__vr, out SObject userAssignTo);
                        
                        // The cached user reference is trusted only when it exists and carries a
                        // status. Otherwise the user is fetched again by id with just the id and
                        // status fields.
                        if (hasUserAssignTo is false || userAssignTo?.status__v?.IsNothing() == true)
                        {
                            userAssignTo = GetObjectFromId("user__sys", Response.assign_to_user__v, [nameof(MUser.id), nameof(MUser.status__v)]);
                        }

                        // An inactive assignee sets both a field error and a record error with the
                        // same message; any other status, or a failed lookup, passes.
                        if (userAssignTo is MUser { status__v: "inactive__v" })
                        {
                            string inactiveUserMessage = CoreMessageManager.InactiveUserMessage;
                            SetFieldError(nameof(MMIFulfillmentResponse.assign_to_user__v), inactiveUserMessage);
                            AddRecordError(inactiveUserMessage);
                        }
                    }
                }
            }
        }

        #region DELIVERY METHOD

        private bool _new_check_mail__v = false;
        /// <summary>
        /// Switches the mail delivery between choosing a stored address and typing a new one, and
        /// raises Enable_Picklist_mail__v because the picklist is enabled exactly when this flag is
        /// false.
        /// </summary>
        public bool New_Check_mail__v
        {
            get { return _new_check_mail__v; }
            set
            {
                if (_new_check_mail__v != value)
                {
                    _new_check_mail__v = value;

                    // Turning on new-address mode deselects the picklist and clears its error, but
                    // keeps any free-text address already entered.
                    if (_new_check_mail__v)
                    {
                        // Selected a new address.
                        Response.address__v = addressNone;
                        string fieldName = SeltaVo.View.Metadata.MedicalInqFFResponse.DescribeResponseDeliveryDetail.GetPicklistFieldName(DeliveryMethod.mail__v);
                        ClearFieldError(fieldName, null);
                    }
                    else
                    {
                        // Turning the mode off blanks the free-text address fields and drops their
                        // required flags and errors.
                        ResetAddressFields();
                    }

                    RaisePropertyChanged("Enable_Picklist_mail__v");
                    RaisePropertyChanged(nameof(New_Check_mail__v));
                }
            }
        }

        public MAddress New_mail__v { get; set; }

        private bool _new_check_phone__v = false;
        /// <summary>
        /// For phone both branches reset the picklist value to none. Turning the flag on clears the
        /// picklist error, while turning it off also empties the typed number and clears the text
        /// field's error.
        /// </summary>
        public bool New_Check_phone__v
        {
            get { return _new_check_phone__v; }
            set
            {
                if (_new_check_phone__v != value)
                {
                    _new_check_phone__v = value;

                    if (value == true)
                    {
                        // Selected a new phone number
                        Response.phone_number__v = MessageManager.StringNone;

                        string fieldName = SeltaVo.View.Metadata.MedicalInqFFResponse.DescribeResponseDeliveryDetail.GetPicklistFieldName(DeliveryMethod.phone__v);
                        ClearFieldError(fieldName, null);
                    }
                    else
                    {
                        New_phone__v = string.Empty;
                        Response.phone_number__v = MessageManager.StringNone;

                        string fieldName = SeltaVo.View.Metadata.MedicalInqFFResponse.DescribeResponseDeliveryDetail.GetNewTextFieldName(DeliveryMethod.phone__v);
                        ClearFieldError(fieldName, null);
                    }

                    RaisePropertyChanged("Enable_Picklist_phone__v");
                    RaisePropertyChanged(nameof(New_Check_phone__v));
                }
            }
        }

        private bool _new_check_fax__v = false;
        /// <summary>
        /// Same behaviour as New_Check_phone__v, applied to the fax picklist, the typed fax and
        /// their field errors.
        /// </summary>
        public bool New_Check_fax__v
        {
            get { return _new_check_fax__v; }
            set
            {
                if (_new_check_fax__v != value)
                {
                    _new_check_fax__v = value;

                    if (value == true)
                    {
                        // Selected a new fax
                        Response.fax_number__v = MessageManager.StringNone;

                        string fieldName = SeltaVo.View.Metadata.MedicalInqFFResponse.DescribeResponseDeliveryDetail.GetPicklistFieldName(DeliveryMethod.fax__v);
                        ClearFieldError(fieldName, null);
                    }
                    else
                    {
                        New_fax__v = string.Empty;
                        Response.fax_number__v = MessageManager.StringNone;

                        string fieldName = SeltaVo.View.Metadata.MedicalInqFFResponse.DescribeResponseDeliveryDetail.GetNewTextFieldName(DeliveryMethod.fax__v);
                        ClearFieldError(fieldName, null);
                    }

                    RaisePropertyChanged("Enable_Picklist_fax__v");
                    RaisePropertyChanged(nameof(New_Check_fax__v));
                }
            }
        }

        private bool _new_check_email__v = false;
        /// <summary>
        /// Same behaviour as New_Check_phone__v, applied to the email picklist, the typed email and
        /// their field errors.
        /// </summary>
        public bool New_Check_email__v
        {
            get { return _new_check_email__v; }
            set
            {
                if (_new_check_email__v != value)
                {
                    _new_check_email__v = value;

                    if (value == true)
                    {
                        // Selected a new email
                        Response.email__v = MessageManager.StringNone;

                        string fieldName = SeltaVo.View.Metadata.MedicalInqFFResponse.DescribeResponseDeliveryDetail.GetPicklistFieldName(DeliveryMethod.email__v);
                        ClearFieldError(fieldName, null);
                    }
                    else
                    {
                        New_email__v = string.Empty;
                        Response.email__v = MessageManager.StringNone;

                        string fieldName = SeltaVo.View.Metadata.MedicalInqFFResponse.DescribeResponseDeliveryDetail.GetNewTextFieldName(DeliveryMethod.email__v);
                        ClearFieldError(fieldName, null);
                    }

                    RaisePropertyChanged("Enable_Picklist_email__v");
                    RaisePropertyChanged(nameof(New_Check_email__v));
                }
            }
        }

        /// <summary>
        /// The four Enable_Picklist properties have no setters. Their change notifications are
        /// raised by the matching New_Check setters.
        /// </summary>
        public bool Enable_Picklist_mail__v
        {
            get { return !_new_check_mail__v; }
        }

        public bool Enable_Picklist_phone__v
        {
            get { return !_new_check_phone__v; }
        }

        public bool Enable_Picklist_fax__v
        {
            get { return !_new_check_fax__v; }
        }

        public bool Enable_Picklist_email__v
        {
            get { return !_new_check_email__v; }
        }

        private string _new_email__v;
        /// <summary>
        /// The typed-value setters raise a notification on every assignment, even of an equal
        /// value.
        /// </summary>
        public string New_email__v
        {
            get
            {
                return _new_email__v;
            }

            set
            {
                _new_email__v = value;
                RaisePropertyChanged(nameof(New_email__v));
            }
        }

        private string _new_fax__v;
        public string New_fax__v
        {
            get
            {
                return _new_fax__v;
            }

            set
            {
                _new_fax__v = value;
                RaisePropertyChanged(nameof(New_fax__v));
            }
        }

        private string _new_phone__v;
        public string New_phone__v
        {
            get
            {
                return _new_phone__v;
            }

            set
            {
                _new_phone__v = value;
                RaisePropertyChanged(nameof(New_phone__v));
            }
        }
        #endregion

        #region NEW ADDRESS OPTION

        /// <summary>
        /// Reads the check flag by composed name, for example DeliveryMethod.fax__v gives
        /// "New_Check_fax__v". A null or non-bool result yields false.
        /// </summary>
        public bool NewChecked(DeliveryMethod deliveryMethod)
        {
            object ret = this.GetValue("New_Check_" + deliveryMethod.ToString());
            return (ret is bool && (bool)ret) ? true : false;
        }
        #endregion

        #region Picklist Options

        /// <summary>
        /// Each picklist setter swaps the collection reference without raising a property change;
        /// the builders add to the existing instances instead.
        /// </summary>
        public ObservableCollection<SeltaVo.Model.MAddress> Addresses
        {
            get { return _addresses; }
            set
            {
                _addresses = value;
            }
        }

        public ObservableCollection<string> Emails
        {
            get { return _emails; }
            set
            {
                _emails = value;
            }
        }

        public ObservableCollection<string> Faxes
        {
            get { return _faxes; }
            set
            {
                _faxes = value;
            }
        }

        public ObservableCollection<string> Phones
        {
            get { return _phones; }
            set
            {
                _phones = value;
            }
        }

        #endregion

        /// <summary>
        /// Quoted, comma-separated ids of the account addresses, written by InitAddresses and
        /// passed to the fax and phone lookups.
        /// </summary>
        private string _addressIds;

        /// <summary>
        /// Maps a view field to its model field through the delivery detail description, keyed by
        /// the field definition's name.
        /// </summary>
        public override string GetModelFieldName(VMField field)
        {
            return SeltaVo.View.Metadata.MedicalInqFFResponse.DescribeResponseDeliveryDetail.GetModelFieldName(field.DescribeControl.DefnField.Name);
        }
    }
}
