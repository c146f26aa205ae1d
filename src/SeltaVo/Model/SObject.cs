/*
 * A base record model for synced objects. It holds system columns as typed properties, keeps every
 * other column in the observable CustomFields dictionary, and links related records through
 * References (keyed by relationship name) and Children (lists keyed by child name). SetValue and
 * GetValue route a field name through reflection to a public property and otherwise to
 * CustomFields, and most members build on that pair. Metadata comes from an IMetadataProvider
 * resolved through the service locator, so the locator and SObjName must be set before defaults,
 * formulas, picklist mapping or new ids are used. Every property change raised through
 * OnPropertyChanged marks IsChanged_vod, unless a subclass filters the name in
 * UserChangedProperty. Clone copies the graph of references and children, and it breaks cycles by
 * matching object name and id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using CommunityToolkit.Mvvm.Input;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Newtonsoft.Json;
using SQLite;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.Database;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.Validation;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.Model
{
    /// <summary>
    /// The class is marked for DataContract serialization, which uses only the DataMember members,
    /// and for Json.NET with opt-out member serialization.
    /// </summary>
    [DataContract]
    [JsonObject(MemberSerialization.OptOut)]
    public class SObject : TortenexObservableObject, IRelatedListSelectable
    {
        public SObject() : base() { }

        // Column names every synced table carries, and the object names the sync writers use.
        public const string FIELD_ID = "id";
        public const string FIELD_MOBILE_ID = "mobile_id__v";
        public const string FIELD_IS_NEW = "IsNew_vod";
        public const string FIELD_IS_CHANGED = "IsChanged_vod";
        public const string FIELD_UPLOAD_TIME_STAMP = "UploadTimeStamp";
        // Names some callers read for the same columns.
        public const string ID = "id";
        /// <summary>
        /// Same column as FIELD_MOBILE_ID under other names; all three constants must hold the same
        /// string, or callers that use different names will address different columns.
        /// </summary>
        public const string MobileIdField = "mobile_id__v";
        public const string kMobileId = "mobile_id__v";
        public const string MODIFIED_DATE_FLD = "modified_date__v";
        /// <summary>
        /// Attachment records key on this column instead of id; GetSafeIdName returns it for the
        /// attachment object name.
        /// </summary>
        public const string FIELD_ATTACHMENT_ID = "attachment_id__sys";
        public const string OBJECT_NAME_ATTACHMENT = "attachment__sys";
        public const string OBJECT_CALL2 = "call2__v";
        public const string OBJECT_CALLSAMPLE = "call2_sample__v";
        public const string OBJECT_CALLEXPENSE = "call2_expense__v";
        public const string OBJECT_EXPENSE = "expense__v";
        public const string OBJECT_CALLDISCUSSION = "call2_discussion__v";
        public const string OBJECT_CALLFOLLOWUPTASK = "call_followup_task__v";
        public const string OBJECT_CALL_CLICKSTREAM = "call_clickstream__v";
        public const string OBJECT_CALLKEYMESSAGE = "call2_key_message__v";
        public const string OBJECT_MEDICAL_DISCUSSION = "medical_discussion__v";
        public const string OBJECT_TASK = "Task";

        /// <summary>
        /// Overwrites the caller's variable with a fresh Clone of this object; the object the
        /// variable held before is not copied into or changed.
        /// </summary>
        public virtual void DeepCopy(ref SObject clone)
        {
            clone = Clone();
        }

        public bool GetCalculatedEditable()
        {
            return true;
        }

        /// <summary>
        /// Resolved from the service locator on every access rather than cached, so each
        /// metadata-backed call looks the provider up again.
        /// </summary>
        protected IMetadataProvider MetadataProvider => GetMetadataProvider();
        protected static IMetadataProvider GetMetadataProvider()
        {
            return ServiceLocator.Current.GetInstance<IMetadataProvider>();
        }

        /// <summary>
        /// Starts empty, and the setter turns null into empty, so reads through id do not return
        /// null.
        /// </summary>
        private string _id = String.Empty;
        [DataMember]
        public string id
        {
            get
            {
                return _id;
            }
            set
            {
                //Can't allow ids to be null
                if (value == null)
                    value = String.Empty;

                // Only a real change raises a notification, and that notification also sets
                // IsChanged_vod through OnPropertyChanged.
                if (_id != value)
                {
                    _id = value;
                    RaisePropertyChanged(nameof(id));
                }
            }
        }

        /// <summary>
        /// True when id has the 36-character, '#'-separated shape that GetNewMobileID produces.
        /// </summary>
        public bool IsIdMobile
        {
            get
            {
                return SObject.IsMobileID(this.id);
            }
        }

        private string _name__v = String.Empty;
        /// <summary>
        /// Alias for name__v; its setter goes through name__v, which raises notifications for both
        /// names.
        /// </summary>
        public string Name
        {
            get => name__v;
            set => name__v = value;
        }

        [DataMember]
        [JsonProperty]
        public virtual string name__v
        {
            get
            {
                return _name__v;
            }
            set
            {
                //Can't allow names to be null
                if (value == null)
                    value = String.Empty;

                // Both names are raised so that bindings on either refresh, and each raise passes
                // through OnPropertyChanged, which sets IsChanged_vod.
                if (_name__v != value)
                {
                    _name__v = value;
                    RaisePropertyChanged(nameof(name__v));
                    RaisePropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// Holds every field that has no matching public property; SetValue, GetValue and
        /// SetValueForPullInField read and write it by field name. Writes to entries do not pass
        /// through this setter, which is why ForceRaisePropertyChangedForCustomFields exists to
        /// raise CustomFields afterwards.
        /// </summary>
        private ObservableDictionary<string, Object> _customFields = new ObservableDictionary<string, Object>();
        public ObservableDictionary<string, Object> CustomFields
        {
            get
            {
                return _customFields;
            }
            set
            {
                _customFields = value;
                RaisePropertyChanged(nameof(CustomFields));
            }
        }

        private string _object_type__v = String.Empty;
        [DataMember]
        public string object_type__v
        {
            get
            {
                return _object_type__v;
            }
            set
            {
                // Null and one specific value, which the code flags as the default, are both
                // stored as empty, so an empty object_type__v means no specific object type;
                // EditWithoutRecordTypeAccess branches on that empty value.
                var isDefault = value == "012000000000000AAA";
                if (isDefault || value == null)
                    value = string.Empty;

                if (_object_type__v != value)
                {
                    _object_type__v = value;
                    RaisePropertyChanged(nameof(object_type__v));
                }
            }
        }

        /// <summary>
        /// new DateTime() is DateTime.MinValue, so a record that was never stamped reports that
        /// date rather than null.
        /// </summary>
        private DateTime _created_date__v = new DateTime();
        public DateTime created_date__v
        {
            get
            {
                return _created_date__v;
            }
            set
            {
                if (_created_date__v != value)
                {
                    _created_date__v = value;
                    RaisePropertyChanged(nameof(created_date__v));
                }
            }
        }

        /// <summary>
        /// Unlike id, this value may be null and starts as null; SetNewId and
        /// InitializeClonedObject assign it together with id.
        /// </summary>
        private string _mobile_id__v;
        public string mobile_id__v
        {
            get
            {
                return _mobile_id__v;
            }
            set
            {
                if (_mobile_id__v != value)
                {
                    _mobile_id__v = value;
                    RaisePropertyChanged(nameof(mobile_id__v));
                }
            }
        }

        public DateTime? mobile_created_datetime__v { get; set; }

        public DateTime? mobile_last_modified_datetime__v { get; set; }

        /// <summary>
        /// These slots raise no change notification, so setting them neither refreshes bindings nor
        /// marks the record as changed.
        /// </summary>
        private bool _display = false;
        public bool _Display { get { return _display; } set { _display = value; } }
        private string _cargo1 = null; 
        public string _Cargo1 { get { return _cargo1; } set { _cargo1 = value; } }
        private string _cargo2 = null;
        public string _Cargo2 { get { return _cargo2; } set { _cargo2 = value; } }
        private string _cargo3 = null;
        public string _Cargo3 { get { return _cargo3; } set { _cargo3 = value; } }
        private string _cargo4 = null; 
        public string _Cargo4 { get { return _cargo4; } set { _cargo4 = value; } }
        private string _cargo5 = null;
        public string _Cargo5 { get { return _cargo5; } set { _cargo5 = value; } }

        /// <summary>
        /// CaseNumber raises no notification either, so changing it leaves IsChanged_vod as it is.
        /// </summary>
        private string _caseNumber;
        public string CaseNumber 
        {
            get { return _caseNumber; }
            set
            {
                _caseNumber = value;
            }
        }
        /// <summary>
        /// Keyed by relationship name. Values may be null, because
        /// ForceRaisePropertyChangedForReferences adds null placeholders, so readers must check for
        /// null the way GetParent does. Replacing the dictionary raises no notification.
        /// </summary>
        private IDictionary<String, SObject> _references = new Dictionary<String, SObject>();
        public IDictionary<String, SObject> References
        {
            get => _references;
            set
            {
                this._references = value;
            }
        }

        private IDictionary<String, List<SObject>> _children = new Dictionary<String, List<SObject>>();

        /// <summary>
        /// Apart from id, name__v and object_type__v, Children is the only member marked
        /// DataMember; References has no DataMember.
        /// </summary>
        [DataMember]
        public IDictionary<String, List<SObject>> Children
        {
            get => _children;
            set
            {
                _children = value;
            }
        }
        /// <summary>
        /// Returns the referenced record only when the key exists, the value is non-null and its id
        /// is non-blank; a null placeholder or a reference with an empty id gives null.
        /// </summary>
        public SObject GetParent(string parent)
        {
            if (_references.TryGetValue(parent, out SObject parentObject) && parentObject != null && !string.IsNullOrWhiteSpace(parentObject.id))
                return parentObject;

            return null;
        }

        /// <summary>
        /// An unknown name registers a new empty list, so the returned list is live: adding to it
        /// changes this record, and even a read adds the key.
        /// </summary>
        public List<SObject> GetChild(string child)
        {
            List<SObject> objList;
            if (!_children.TryGetValue(child, out objList))
            {
                objList = new List<SObject>();
                _children.Add(child, objList);
            }
            return objList;
        }

        /// <summary>
        /// Unlike GetChild, this never adds a key; a registered but empty list counts as having no
        /// child.
        /// </summary>
        public bool HasChild(string child)
        {
            bool obj = false;
            List<SObject> objList;
            if (_children.TryGetValue(child, out objList))
            {
                obj = objList.Count > 0;
            }
            return obj;
        }

        /// <summary>
        /// With checkForDuplicates, a child whose id matches an existing entry through IsSameAs is
        /// skipped; without the flag it is appended anyway. Example: the list holds id 'a'; adding
        /// another 'a' with the flag leaves one entry, and without it leaves two.
        /// </summary>
        public void AddChild(string childName, SObject child, bool checkForDuplicates = false)
        {
            var childObjects = GetChild(childName);
            if (!checkForDuplicates || childObjects.All(x => !x.id.IsSameAs(child.id)))
            {
                childObjects.Add(child);
            }
        }
        public string created_by__v { get; set; }
        /// <summary>
        /// Set by OnPropertyChanged on every raised change that UserChangedProperty accepts;
        /// SmartEdit saves and restores it around default recalculation.
        /// </summary>
        public virtual bool IsChanged_vod { get; set; } = false;
        /// <summary>
        /// Set by SetNewId and InitializeClonedObject; initDefaultValues and InitSystemFields act
        /// only while it is true.
        /// </summary>
        public bool IsNew_vod { get; set; } = false;
        public bool IsLocked { get; set; } = false;
        public bool MayEdit { get; set; } = false;
        public bool IsShadowNew_vod { get; set; } = false;
        public bool SkipAddLog { get; set; } = false;
        public bool IsDeleted { get; set; } = false;

        /// <summary>
        /// Has no change notification; the date comparers below and InitSystemFields use it.
        /// </summary>
        private DateTime? _modified_date__v;
        public DateTime? modified_date__v
        {
            get { return this._modified_date__v; }
            set { this._modified_date__v = value; }
        }
        /// <summary>
        /// Sorts newest first and puts undated records after dated ones. Example: when x is later
        /// than y, x.CompareTo(y) is 1, negated to -1, so x comes first.
        /// </summary>
        public static int CompareBySystemModstampDesc(SObject x, SObject y)
        {
            if (!x.modified_date__v.HasValue)
                return 1;
            if (!y.modified_date__v.HasValue)
                return -1;
            DateTime xDate = x.modified_date__v.Value;
            return xDate.CompareTo(y.modified_date__v.Value) * -1;
        }

        public string modified_by__v { get; set; }

        /// <summary>
        /// Gives the format id(name), for example 'abc(Visit 1)'.
        /// </summary>
        public override string ToString()
        {
            return id + "(" + name__v + ")";
        }
        /// <summary>
        /// InitSystemFields fills the owner only when it is blank, so a preset owner survives
        /// record creation.
        /// </summary>
        private string _ownerid__v;
        public string ownerid__v
        {
            get
            {
                return _ownerid__v;
            }
            set
            {
                if (_ownerid__v != value)
                {
                    _ownerid__v = value;
                    RaisePropertyChanged(nameof(ownerid__v));
                }
            }
        }

        /// <summary>
        /// Schema name of the object. Every metadata lookup here uses it, so it must be set before
        /// defaults, formulas, picklist mapping, SetNewId or navigation.
        /// </summary>
        public string SObjName { get; set; }
        public string Parent_Id { get;  set; }
        private bool _disabled = false;
        public bool Disabled
        {
            get
            {
                return _disabled;
            }
            set
            {
                if (_disabled != value)
                {
                    _disabled = value;
                    RaisePropertyChanged(nameof(Disabled));
                }
            }
        }
        private string _currencyIsoCode;
        public string CurrencyIsoCode
        {
            get
            {
                return _currencyIsoCode;
            }
            set
            {
                // A currency message goes out only when a previous code existed and
                // PopulateCurrencyChange is true, so the first assignment never broadcasts.
                // Example: changing '' to 'EUR' sends nothing; changing 'EUR' to 'USD' sends
                // PreCurrencySymbol 'EUR' and CurrencySymbol 'USD'.
                if (_currencyIsoCode != value)
                {
                    var cci = new CurrencyChangedInfo();
                    cci.CurrencySymbol = value;
                    cci.PreCurrencySymbol = _currencyIsoCode;
                    _currencyIsoCode = value;
                    RaisePropertyChanged(nameof(CurrencyIsoCode));
                    if (!String.IsNullOrEmpty(cci.PreCurrencySymbol) && this.PopulateCurrencyChange)
                        AppMessage.ChangeCurrencyMessage.Send(cci);
                }
            }
        }

        private string _localCurrencySys;
        public string local_currency__sys
        {
            get
            {
                return _localCurrencySys;
            }
            set
            {
                // Null and unchanged values are ignored, so this setter can't clear the field.
                if (value == null || value == _localCurrencySys)
                    return;

                _localCurrencySys = value;
                var metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
                // The new value is mapped to an ISO code and written to CurrencyIsoCode, which may
                // broadcast the currency message; a null provider or a null mapping gives an empty
                // code.
                CurrencyIsoCode = metadataProvider?.GetCurrencyIsoCode(_localCurrencySys, null) ?? String.Empty;
                RaisePropertyChanged(nameof(local_currency__sys));
            }
        }

        /// <summary>
        /// Set this to false to change CurrencyIsoCode without broadcasting the currency message.
        /// </summary>
        public bool _populateCurrencyChange = true;
        public bool PopulateCurrencyChange
        {
            get
            {
                return _populateCurrencyChange;
            }
            set
            {
                _populateCurrencyChange = value;
            }
        }

        /// <summary>
        /// The getter hands out the live set rather than a copy, so additions made by callers
        /// persist on this record.
        /// </summary>
        private HashSet<string> _requiredReferenceFields = new HashSet<string>();
        public virtual HashSet<string> RequiredReferenceFields
        {
            get => this._requiredReferenceFields;
        }

        private bool _isOnLayout;
        public virtual bool IsOnLayout
        {
            get => this._isOnLayout;
            set
            {
                if (this._isOnLayout != value)
                {
                    this._isOnLayout = value;
                    RaisePropertyChanged(nameof(IsOnLayout));
                }
            }
        }

        private bool _isRLSelected;
        public bool IsRLSelected
        {
            get => this._isRLSelected;
            set
            {
                if (this._isRLSelected != value)
                {
                    this._isRLSelected = value;
                    RaisePropertyChanged(nameof(IsRLSelected));
                }
            }
        }

        private RelayCommand _viewCommand;
        /// <summary>
        /// Created once on first read and then reused, so bindings always see the same command
        /// instance.
        /// </summary>
        public virtual RelayCommand RLItemSelectedCommand
        {
            get
            {
                if (_viewCommand == null)
                {
                    _viewCommand = new RelayCommand(ViewRLItem);
                }
                return _viewCommand;
            }
        }
        public bool IsFromErrorEdit { get; set; } = false;
        public bool IsFromUnlockAndEdit { get; set; } = false;

        /// <summary>
        /// Builds a view-state model for this record from its id, SObjName and object_type__v, then
        /// navigates to the page registered under SObjName.
        /// </summary>
        protected virtual void ViewRLItem()
        {
            var navService = CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationServiceBase>();
            var vmBuilder = ServiceLocator.Current.GetInstance<IViewModelBuilderBase>();
            var detailScObject = vmBuilder.CreateInstanceObject(id, SObjName, object_type__v, eObjectState.VIEW, null);
            navService.Navigate(SObjName, detailScObject);
        }

        public virtual bool IsSObjectChanged()
        {
            return this.IsChanged_vod;
        }

        public string status__v { get; set; }

        protected virtual string PreferredDisplayName => null;

        /// <summary>
        /// Subclasses override PreferredDisplayName; a null or whitespace preference falls back to
        /// name__v. No notification is raised for DisplayName here.
        /// </summary>
        public string DisplayName => string.IsNullOrWhiteSpace(this.PreferredDisplayName) ? this.name__v : this.PreferredDisplayName;

        /// <summary>
        /// Applies each entry through SetValue in dictionary order, so unknown keys land in
        /// CustomFields and mark the record changed. Null args does nothing.
        /// </summary>
        public virtual void InitInstance(Dictionary<string, Object> args)
        {
            if (args == null)
                return;

            foreach (KeyValuePair<string, object> item in args)
            {
                SetValue(item.Key, item.Value);
            }
        }

        /// <summary>
        /// Dispatches by name. A public property, found by case-sensitive reflection, is set
        /// through ConvertHelper. References and Children are merged entry by entry into the
        /// existing dictionaries rather than replaced. A name with no property goes to
        /// CustomFields, except NavigationState, which is dropped.
        /// </summary>
        public void SetValue(string name, object value)
        {
            var propInfo = this.GetType().GetProperty(name);
            bool isPropertyKnown = propInfo != null;
            if (isPropertyKnown)
            {
                if (name == "References")
                {
                    // The value must be exactly a Dictionary<string, SObject>, and any other type
                    // is ignored. Existing keys missing from the input stay, while incoming keys
                    // overwrite, even with null.
                    var refs = value as Dictionary<string, SObject>;
                    if (refs != null)
                    {
                        foreach (var refEntry in refs)
                            this._references[refEntry.Key] = refEntry.Value;
                    }
                }
                else if (name == "Children")
                {
                    var childs = value as Dictionary<string, List<SObject>>;
                    if (childs != null)
                    {
                        foreach (var childEntry in childs)
                            this._children[childEntry.Key] = childEntry.Value;
                    }
                }
                else
                {
                    // Any exception from conversion leaves the property as it was, and the caller
                    // gets no signal that the value was not applied.
                    try
                    {
                        ConvertHelper.SetPropertyValue(this, propInfo, value);
                    }
                    catch (Exception)
                    {
                        //Field is a reference, do not set value
                    }
                }
            }
            else
            {
                if (name != "NavigationState")
                {
                    // IsChanged_vod is set here directly because writing a dictionary entry does
                    // not pass through this object's OnPropertyChanged.
                    this.CustomFields[name] = value;
                    this.IsChanged_vod = true;
                }
            }
        }
        /// <summary>
        /// Copies a value from another object's field into CustomFields and maps picklist values
        /// onto this object's picklist for its object type. Unknown fields, non-picklist fields and
        /// null or empty picklist strings are stored as given. The write goes straight to
        /// CustomFields, so a typed property with the same name is not updated and IsChanged_vod is
        /// not set.
        /// </summary>
        public void SetValueForPullInField(string fieldName, object newValue)
        {
            var fieldDefinition = this.MetadataProvider.GetFieldDefn(this.SObjName, fieldName);
            if (fieldDefinition != null)
            {
                bool isPicklist = fieldDefinition.Type == FieldType.Picklist;
                if (isPicklist)
                {
                    if (newValue is string sourcePicklistValue && !String.IsNullOrEmpty(sourcePicklistValue))
                    {
                        var targetPicklistValues = this.MetadataProvider.GetPicklistEntries(this.SObjName, fieldName, this.object_type__v).Select(i => i.Name).ToHashSet();
                        if (fieldDefinition.Multivalue)
                        {
                            // Multi-value strings are split on ';', each part is mapped, empty
                            // results are dropped and duplicates collapse in the HashSet before
                            // the parts are joined again. Example: 'a;b;a' where only 'a' maps
                            // gives 'a'.
                            var sourcePicklistValues = sourcePicklistValue.Split(';');
                            var convertedValues = new HashSet<string>();
                            foreach (var sourceValue in sourcePicklistValues)
                            {
                                var convertedTargetValue = this.ConvertSourcePicklistValueToPullInPicklistValue(sourceValue, targetPicklistValues);
                                if (convertedTargetValue.IsSomething(true))
                                    convertedValues.Add(convertedTargetValue);
                            }
                            newValue = string.Join(';', convertedValues);
                        }
                        else
                            newValue = this.ConvertSourcePicklistValueToPullInPicklistValue(sourcePicklistValue, targetPicklistValues);
                    }
                }
            }
            CustomFields[fieldName] = newValue;
        }

        /// <summary>
        /// Raises CustomFields when name is null or an existing key; because the raise passes
        /// through OnPropertyChanged, it also sets IsChanged_vod unless UserChangedProperty filters
        /// it.
        /// </summary>
        public void ForceRaisePropertyChangedForCustomFields(String name)
        {
            if (name == null || this._customFields.ContainsKey(name))
                RaisePropertyChanged(nameof(CustomFields));
        }
        public void ForceRaisePropertyChangedForReferences(String name)
        {
            if (name == null || this._references.ContainsKey(name))
            {
                // Without a describe result for SObjName, nothing is raised.
                var sobjDescribe = this.MetadataProvider.GetDescribeObjectResult(this.SObjName);
                if (sobjDescribe == null)
                    return;

                // Every lookup field with an outbound relationship name gets a null entry if
                // missing, except lookups to person__sys, so that bindings can resolve each
                // relationship key before References is raised.
                foreach (var defineField in sobjDescribe.Fields)
                {
                    var isLookup = !string.IsNullOrEmpty(defineField.ReferenceTo);
                    if (isLookup && !string.Equals(defineField.ReferenceTo, "person__sys")
                            && defineField.RelationshipOutboundName != null)
                    {
                        if (!References.ContainsKey(defineField.RelationshipOutboundName))
                            References[defineField.RelationshipOutboundName] = null;
                    }
                }

                // Any exception thrown during the raise, including one from a handler, is
                // swallowed.
                try
                {
                    //force UI update
                    RaisePropertyChanged(nameof(References));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Looks for a property with the exact public name first and then in CustomFields. A
        /// missing key gives null, and so does a property holding null, so callers can't tell an
        /// absent field from an empty one.
        /// </summary>
        public virtual object GetValue(string fieldName)
        {
            var type = GetType();
            object result = null;
            var propInfo = type.GetProperty(fieldName);
            if (propInfo != null)
                result = propInfo.GetValue(this);
            else
                CustomFields.TryGetValue(fieldName, out result);
            return result;
        }

        /// <summary>
        /// Uses the same lookup as GetValue, but a null DateTime? becomes DateTime.MinValue so that
        /// unset dates compare below every real date; nulls of other types stay null.
        /// </summary>
        public virtual object GetSortableValue(string fieldName)
        {
            var type = GetType();
            object result = null;
            var propInfo = type.GetRuntimeProperty(fieldName);
            if (propInfo != null)
            {
                result = propInfo.GetValue(this);
                if (result == null && propInfo.PropertyType == typeof(DateTime?))
                    result = DateTime.MinValue;
            }
            else
                CustomFields.TryGetValue(fieldName, out result);
            return result;
        }

        /// <summary>
        /// Name for a new auto-numbered record, built by the helper from the argument "new";
        /// subclasses can override it.
        /// </summary>
        public virtual string GetNewName()
        {
            return DatabaseNewNameHelpers.getNewName("new");
        }

        public SObject Clone(SObject InitiatingReference = null)
        {
            // MemberwiseClone copies every field, so anything not rebuilt below is shared with the
            // original, such as the cargo slots, the cached command and the
            // RequiredReferenceFields set.
            var clone = this.MemberwiseClone() as SObject;
            clone.References = new Dictionary<String, SObject>();
            foreach (var refEntry in this._references)
            {
                // Null references are dropped, so placeholder keys present in the original are
                // missing from the clone.
                if (refEntry.Value == null)
                    continue;

                // Nested records are cloned with this clone as initiator. When a nested record
                // matches the initiator by name and id, the initiator is linked in instead of
                // being cloned again, which stops endless recursion on back-pointers. Example:
                // cloning P with child C whose reference points back to P gives C' whose reference
                // is P'.
                if (CheckIfObjIsCloneObj(refEntry.Value, InitiatingReference))
                    clone.References[refEntry.Key] = InitiatingReference;
                else
                    clone.References[refEntry.Key] = refEntry.Value.Clone(clone);
            }

            clone.Children = new Dictionary<String, List<SObject>>();
            foreach (var childEntry in this._children)
            {
                clone.Children[childEntry.Key] = new List<SObject>();
                foreach (var child in childEntry.Value)
                {
                    if (child == null)
                        continue;

                    if (CheckIfObjIsCloneObj(child, InitiatingReference))
                        clone.Children[childEntry.Key].Add(InitiatingReference);
                    else
                        clone.Children[childEntry.Key].Add(child.Clone(clone));
                }
            }

            // Only the dictionary is new; its values are copied by reference.
            clone.CustomFields = new ObservableDictionary<String, Object>();
            foreach (var entry in this._customFields)
                clone.CustomFields[entry.Key] = entry.Value;

            // Cleanup runs on the clone, and through the override below it also runs on every
            // cloned child.
            clone.Cleanup();
            return clone;
        }

        /// <summary>
        /// Matching is by SObjName and id, not by reference, so two separate records with equal
        /// name and id also match. A null on either side never matches.
        /// </summary>
        private bool CheckIfObjIsCloneObj(SObject sobj, SObject clone)
        {
            if (sobj == null || clone == null)
                return false;

            if (sobj.SObjName != clone.SObjName)
                return false;

            if (sobj.id != clone.id)
                return false;

            return true;
        }

        /// <summary>
        /// Runs only when a describe result exists and either the record is new or
        /// onlySetIfFieldValueIsNull is set. In the first case every field gets its default; in the
        /// second case only fields whose GetValue is null get one. call_channel__v on call2__v is
        /// always skipped.
        /// </summary>
        public virtual void initDefaultValues(bool onlySetIfFieldValueIsNull = false)
        {
            var sobjDescribe = this.MetadataProvider.GetDescribeObjectResult(this.SObjName);
            if (sobjDescribe != null && (IsNew_vod || onlySetIfFieldValueIsNull))
            {
                foreach (var defineField in sobjDescribe.Fields)
                {
                    if (defineField.Name == "call_channel__v" && this.SObjName == "call2__v")
                        continue;

                    if (!onlySetIfFieldValueIsNull || this.GetValue(defineField.Name) == null)
                        SetFieldDefaultValue(defineField);
                }
            }
        }

        /// <summary>
        /// Acts only on new records. Creator, modifier and both timestamps share one DateTime.Now
        /// value, so they match, and the owner is set only when blank. With no logged-in user, the
        /// user ids become null.
        /// </summary>
        public virtual void InitSystemFields()
        {
            if (this.IsNew_vod)
            {
                var userId = MUser.LoginUser?.id;
                var dat = DateTime.Now;
                if (this.ownerid__v.IsNothing(true))
                    this.ownerid__v = userId;
                this.created_by__v = userId;
                this.created_date__v = dat;
                this.modified_by__v = userId;
                this.modified_date__v = dat;
            }
        }

        /// <summary>
        /// Gives id and mobile_id__v the same fresh mobile id. name__v gets an auto-number name
        /// when metadata marks it AutoNumber and is emptied otherwise, and the record is then
        /// flagged as new. SObjName must already be set for the lookup.
        /// </summary>
        public void SetNewId()
        {
            this.id = mobile_id__v = GetNewMobileID();
            var fieldDefinition = this.MetadataProvider.GetObjectField("name__v", SObjName, true);
            if (fieldDefinition != null && fieldDefinition.AutoNumber)
            {
                this.name__v = GetNewName();
            }
            else
            {
                this.name__v = String.Empty;
            }
            this.IsNew_vod = true;
        }

        /// <summary>
        /// Same steps as SetNewId, but the name is built on the given SQLite connection, so a
        /// subclass override of GetNewName is not used here.
        /// </summary>
        public void SetNewId(SQLiteConnection conn)
        {
            this.id = mobile_id__v = GetNewMobileID();
            var fieldDefinition = this.MetadataProvider.GetObjectField("name__v", SObjName, true);
            if (fieldDefinition != null && fieldDefinition.AutoNumber)
            {
                this.name__v = DatabaseNewNameHelpers.getNewName("new", conn);
            }
            else
            {
                this.name__v = String.Empty;
            }
            this.IsNew_vod = true;
        }

        /// <summary>
        /// Filter used by OnPropertyChanged; subclasses return false for property names that should
        /// not mark the record as changed.
        /// </summary>
        protected virtual bool UserChangedProperty(string name)
        {
            return true;
        }
        /// <summary>
        /// Runs for every raised change, including the forced raises, and sets IsChanged_vod before
        /// the base handling runs.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e) 
        {
            if (UserChangedProperty(e.PropertyName))
            {
                this.IsChanged_vod = true;
            }
            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Recurses into every child list; referenced records are not cleaned up.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            foreach (var entry in _children)
            {
                foreach (var obj in entry.Value)
                {
                    obj.Cleanup();
                }
            }
        }

        /// <summary>
        /// Default deletion check for all models
        /// </summary>
        public virtual bool IsDeleteable()
        {
            // A record counts as deletable when its id is empty or longer than 18 characters. A
            // 36-character mobile id qualifies; an id of 18 characters or fewer does not.
            if (string.IsNullOrEmpty(this.id) || this.id.Length > 18)
                return true;
            else
                return false;
        }

        public virtual bool IsEditable()
        {
            return true;
        }

        /// <summary>
        /// Null, empty and whitespace-only strings count as no value; any other object counts as a
        /// value, including 0 and false.
        /// </summary>
        public virtual Boolean HasValue(Object val)
        {
            if (val == null)
                return false;

            if (val is string && string.IsNullOrWhiteSpace((string)val))
                return false;

            return true;
        }

        /// <summary>
        /// Returns the shared culture when there is no currency code, when the code already equals
        /// that culture's currency symbol, or when the organization is not multi-currency.
        /// Otherwise it returns a clone with the currency symbol set to the code, so the shared
        /// culture is never altered. Example: a culture symbol '€' with code 'USD' gives a clone
        /// that formats amounts with 'USD'.
        /// </summary>
        public System.Globalization.CultureInfo GetCultureInfo()
        {
            var metadataResult = this.MetadataProvider.GetUserInfo();
            if (string.IsNullOrEmpty(this.CurrencyIsoCode)
                || LocalizationUtils.Culture.NumberFormat.CurrencySymbol == this.CurrencyIsoCode
                || !metadataResult.organizationMultiCurrency)
            {
                return LocalizationUtils.Culture;
            }

            var result = LocalizationUtils.Culture.Clone() as System.Globalization.CultureInfo;
            result.NumberFormat.CurrencySymbol = this.CurrencyIsoCode;
            return result;
        }

        /// <summary>
        /// Raises the named property when the type has it and raises CustomFields otherwise,
        /// because custom fields are bound through the dictionary.
        /// </summary>
        public void SObjectRaisePropertyChanged(string name)
        {
            if (this.GetType().GetProperty(name) != null)
                RaisePropertyChanged(name);
            else
                RaisePropertyChanged(nameof(CustomFields));
        }

        /// <summary>
        /// Two records are equal when both ids are non-empty and match with a case-sensitive
        /// comparison; otherwise the comparison falls back to base.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            SObject so = obj as SObject;
            if (so != null && !string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(so.id))
            {
                return id.Equals(so.id);
            }
            else
            {
                return base.Equals(obj);
            }
        }

        /// <summary>
        /// The hash follows the id, so changing id after the record is stored in a hash set or used
        /// as a dictionary key leaves it in the wrong bucket.
        /// </summary>
        public override int GetHashCode()
        {
            if (!string.IsNullOrEmpty(id))
                return id.GetHashCode();
            else
                return base.GetHashCode();
        }

        public virtual bool DiscardBeforeSave()
        {
            return false;
        }

        /// <summary>
        /// Reapplies default formulas to every custom field that has a definition and then restores
        /// IsChanged_vod, so recalculation alone does not mark the record changed. Deleted records
        /// are left untouched.
        /// </summary>
        public virtual void SmartEdit()
        {
            if (IsDeleted)
                return;

            var isChangedOld = this.IsChanged_vod;
            // The loop iterates over a copy of the keys because SetValue can write into the
            // dictionary while it runs.
            foreach (var fieldName in new List<string>(this._customFields.Keys))
            {
                var fieldDefinition = this.MetadataProvider.GetFieldDefn(SObjName, fieldName, true);
                if (fieldDefinition != null)
                    SetFieldDefaultValue(fieldDefinition);
            }
            this.IsChanged_vod = isChangedOld;
        }
        /// <summary>
        /// Evaluates the field's default formula for this object type and writes the result through
        /// SetValue. An unparsable formula, or one that can't yield a default, writes the implicit
        /// default. With no formula, clone mode writes the implicit default and normal mode changes
        /// nothing. Any exception leaves the field as it was.
        /// </summary>
        public virtual void SetFieldDefaultValue(Field field, bool clone = false)
        {
            if (field != null)
            {
                var formulaContent = this.MetadataProvider.GetDefaultValueFormula(SObjName, field.Name, object_type__v);
                if (!string.IsNullOrEmpty(formulaContent))
                {
                    try
                    {
                        FunctionBase resultFunction = null;
                        resultFunction = ParsingEngine.ParseValidationString(formulaContent);
                        //Uncalculable default value should be set to the implicit default value of the field.
                        if (resultFunction == null || !resultFunction.CanCalculateDefaultValue)
                        {
                            SetValue(field.Name, field.GetImplicitDefaultValue());
                            return;
                        }
                        var result = resultFunction.Result(this, field.BlankAsBlank);
                        // A plain string is not an IEnumerable<string>, so single values go to the
                        // else branch. A picklist list result is joined with ';' only when every
                        // entry is valid; otherwise the field is left unchanged.
                        if (result is IEnumerable<string> multivaluePicklist && field.Type == FieldType.Picklist)
                        {
                            if (multivaluePicklist.All(resultEntry => IsValidPickListValue(field, resultEntry)))
                                SetValue(field.Name, string.Join(';', multivaluePicklist));
                        }
                        else
                        {
                            //We can't parse the "INF" & "NaN" value
                            if (result is double)
                            {
                                // Infinity and NaN fall back to the implicit default; any other
                                // double is stored as a decimal, so 2.5 becomes 2.5m.
                                if (double.IsInfinity((double)result) || double.IsNaN((double)result))
                                {
                                    SetValue(field.Name, field.GetImplicitDefaultValue());
                                    return;
                                }
                                else
                                    result = (Decimal)(double)result;
                            }

                            // A time-only result is stored as today's date at that time; for
                            // example, 09:30 becomes today at 09:30.
                            if (field.IsTimeOnly && result is TimeOnly time)
                            {
                                result = DateTime.Today.Add(time.ToTimeSpan());
                            }

                            // A null result leaves the field alone, except in clone mode, where
                            // the field is reset to its implicit default.
                            if (result != null)
                            {
                                SetValue(field.Name, result);
                            }
                            else if (clone)
                            {
                                SetValue(field.Name, field.GetImplicitDefaultValue());
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                else if (clone)
                {
                    SetValue(field.Name, field.GetImplicitDefaultValue());
                }
            }
        }
        /// <summary>
        /// Computes a default like SetFieldDefaultValue but returns it instead of writing it. An
        /// invalid picklist list is returned as the list itself, the TimeOnly conversion is tried
        /// only for non-double results, and after an exception the method returns whatever result
        /// already held.
        /// </summary>
        public virtual object GetFieldDefaultValue(Field field, bool clone = false)
        {
            object result = null;

            if (field == null)
                return result;

            string formulaContent = this.MetadataProvider.GetDefaultValueFormula(this.SObjName, field.Name, object_type__v);
            if (!string.IsNullOrEmpty(formulaContent))
            {
                try
                {
                    FunctionBase resultFunction = null;
                    resultFunction = ParsingEngine.ParseValidationString(formulaContent);
                    if (resultFunction == null || !resultFunction.CanCalculateDefaultValue)
                    {
                        return field.GetImplicitDefaultValue();
                    }
                    result = resultFunction.Result(this, field.BlankAsBlank);
                    if (result is IEnumerable<string> multivaluePicklist && field.Type == FieldType.Picklist)
                    {
                        if (multivaluePicklist.All(resultEntry => IsValidPickListValue(field, resultEntry)))
                            result = string.Join(';', multivaluePicklist);
                    }
                    else
                    {
                        //We can't parse the "INF" & "NaN" value
                        if (result is double)
                        {
                            if (double.IsInfinity((double)result) || double.IsNaN((double)result))
                            {
                                return field.GetImplicitDefaultValue();
                            }
                            else
                                result = (Decimal)(double)result;
                        }
                        else if (field.IsTimeOnly && result is TimeOnly time)
                        {
                            result = DateTime.Today.Add(time.ToTimeSpan());
                        }
                    }
                    if (result == null & clone)
                        result = field.GetImplicitDefaultValue();
                }
                catch
                {
                }
            }
            else if (clone)
            {
                result = field.GetImplicitDefaultValue();
            }

            return result;
        }

        /// <summary>
        /// Verify the picklist result is a correct one that is defined in the VaultObject's Metadata
        /// </summary>
        private bool IsValidPickListValue(Field field, string value)
        {
            // Each entry may itself hold ';'-separated parts, and every part must be a picklist
            // name for this object type. An empty string splits into no parts and therefore
            // passes.
            var picklistValues = this.MetadataProvider.GetPicklistEntries(this.SObjName, field.Name, object_type__v).Select(i => i.Name).ToHashSet();
            return value.Split(';', StringSplitOptions.RemoveEmptyEntries).All(valueItem => picklistValues.Contains(valueItem));
        }

        /// <summary>
        /// This method is used to convert a picklist value of the source object to a value for the target object.
        /// The picklist values of the source and target object ar usually not the same (different custom prefix).
        /// For OOTB values the standard value should meet.
        /// For custom values we remove the source custom prefix and add the target custom prefix
        /// If a record type is used in order to specify the picklist, we don't want to overwrite this setting.
        /// By that we explicitly keep this picklist value empty.
        /// If the conversion fails and no value present fail back to the source.
        /// If the field is missing we will return null (The eMailType field on local notifications may often fall into this case since it will never be mapped)
        /// </summary>
        private string ConvertSourcePicklistValueToPullInPicklistValue(string sourcePicklistValue, HashSet<string> targetPicklistValues)
        {
            // A null target set yields an empty value.
            if (targetPicklistValues == null)
            {
                sourcePicklistValue = String.Empty;
            }
            else if (!targetPicklistValues.Contains(sourcePicklistValue))
            {
                var renamedValue = ApiNameSuffixHelper.ConvertToCustomVaultSuffix(sourcePicklistValue);
                if (targetPicklistValues.Contains(sourcePicklistValue))
                {
                    sourcePicklistValue = renamedValue;
                }
                else
                {
                    // Fallback: strips the suffix from the source and from each target value and
                    // takes the first target whose stripped form matches. With several matches,
                    // HashSet enumeration order decides which one wins; with no match, the result
                    // is empty.
                    var noSuffixValue = ApiNameSuffixHelper.RemoveFieldSuffix(sourcePicklistValue);
                    // NOTE: pick resulting noSuffixValue from our picklist that matches to noSuffixValue
                    sourcePicklistValue = targetPicklistValues.FirstOrDefault(picklistValue =>
                        ApiNameSuffixHelper.RemoveFieldSuffix(picklistValue) == noSuffixValue);

                    // NOTE: return default String.Empty if null from previous call
                    sourcePicklistValue ??= String.Empty;
                }
            }
            return sourcePicklistValue;
        }

        /// <summary>
        /// With no object type set, returns true when the user has any available object type; with
        /// one set, returns true when it is not among the available types.
        /// </summary>
        public bool EditWithoutRecordTypeAccess()
        {
            var visibleRecordTypeForUser = this.MetadataProvider.GetObjectTypes(this.SObjName, ObjectTypeFilter.Available);

            if (this.object_type__v == String.Empty)
            {
                return visibleRecordTypeForUser.Any();
            }
            else
            {
                return visibleRecordTypeForUser.FirstOrDefault(x => x.Id == this.object_type__v) == null;
            }
        }

        /// <summary>
        /// Evaluates formula fields in metadata order and writes each result through SetValue, so a
        /// later formula reads an earlier one's fresh value. A failed check, a null result or an
        /// exception clears the field to null and leaves an activity-log entry.
        /// </summary>
        public void CalculateFormulaFields(bool callReportVM = false)
        {
            var sobjDescribe = this.MetadataProvider.GetDescribeObjectResult(SObjName);
            if (sobjDescribe != null)
            {
                foreach (Field defineField in sobjDescribe.Fields)
                {
                    string fldName = defineField.Name;

                    if (string.IsNullOrEmpty(fldName))
                        continue;

                    //Calculation of call_channel__v is taken care of by ReportVM before we save
                    if (callReportVM && fldName.Equals("call_channel__v"))
                        continue;

                    if (defineField.FormulaField && !string.IsNullOrWhiteSpace(defineField.Formula))
                    {
                        GetValue(fldName);
                        string log = SObjName + "." + fldName + " could not be calculated in the app ";

                        try
                        {
                            var function = ParsingEngine.ParseValidationString(defineField.Formula);
                            var result = function.Result(this, defineField.BlankAsBlank);

                            if (result != null)
                            {
                                if (defineField.Type == FieldType.Number)
                                {
                                    //rounding the values same as in veevaorcl, log error if out of bounding
                                    var scale = defineField?.Scale ?? 0;
                                    // Rounds midpoints away from zero; for example, decimal 2.345
                                    // with scale 2 becomes 2.35, and a null Scale means 0 places.
                                    result = RoundNumberToNDecimalPlaces(result, scale);
                                }
                                // Values that fail the range or length check are cleared, not
                                // clamped or truncated.
                                if (IsValidResult("Formula Field Calculation", this, defineField, result))
                                {
                                    SetValue(fldName, result);    
                                }
                                else
                                {
                                    SetValue(fldName, null);
                                }
                            }
                            else
                            {
                                // A null result is logged together with the fields the user lacks
                                // read access to, when there are any.
                                if (function.MissingFLS.Count > 0)
                                {
                                    log += " due to the user missing FLS Read to the following field(s): ";
                                    foreach (var item in function.MissingFLS)
                                    {
                                        log += "'" + item + "' ";
                                    }
                                }
                                ActivityLog.updateActionLog("Formula Field Calculation", SObjName, log, ActivityLog.logid.noId);
                                SetValue(fldName, null);
                            }
                        }
                        catch (Exception ex)
                        {
                            log += "due to: " + ex.GetAllMessages("; ");
                            ActivityLog.updateActionLog("Formula Field Calculation", SObjName, log, ActivityLog.logid.noId);
                            SetValue(fldName, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks if value is within field limit constraints
        /// 
        /// Makes sure the field is not being truncated due to local 
        /// strings being longer then database string length constraints
        /// and vice-versa.
        /// 
        /// It also checks if the numbers fit within the min and max value
        /// of the field defintion that was setted in the schema
        /// </summary>
        private bool IsValidResult(string process, SObject model, Field field, object result)
        {
            // A null field or result is invalid. Numbers are checked with IsBetween against
            // MinValue and MaxValue, strings by their ToString length against MaxLength, and every
            // other type passes. Example: 'abcdef' with MaxLength 5 fails and logs 'Text Length: 6
            // MaxLength: 5'.
            if (field is null || result is null)
            {
                return false;
            }

            var log = model.SObjName + "." + field.Name +
                " was not populated because the calculated value for the field exceeded the limits set for the field in the field's configuration.";
            switch (field.Type)
            {
                case FieldType.Number:
                    if (!IsBetween(result, field.MinValue, field.MaxValue))
                    {
                        log += $" - Value: {result} Min: {field.MinValue} Max: {field.MaxValue}";
                        break;
                    }
                    return true;

                case FieldType.String:
                    if (result.ToString().Length <= field.MaxLength)
                    {
                        return true;
                    }
                    log += $" - Text Length: {result.ToString().Length} MaxLength: {field.MaxLength}";
                    break;

                default:
                    return true;
            }

            ActivityLog.updateActionLog(process, model.SObjName, log,
                ActivityLog.logid.noId);
            return false;
        }

        public static Boolean IsBetween(object num, object min, object max)
        {
            // The check is inclusive after all three values are converted to decimal. A value that
            // cannot convert, such as a non-numeric string, gives false. A null min or max
            // converts to 0, so 5 against null and 10 is true.
            try
            {
                decimal minVal = Convert.ToDecimal(min);
                decimal maxVal = Convert.ToDecimal(max);
                decimal numVal = Convert.ToDecimal(num);
                return numVal >= minVal && numVal <= maxVal;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Rounds the number to n decimal places
        /// Based on VaultORCL's rounding behavior.
        /// 
        /// Only handles floats, doubles, decimals, 32-bit ints, and 64-bit ints
        /// </summary>
        public object RoundNumberToNDecimalPlaces(object x, int nDecimalPlaces)
        {
            // Integers and all other types come back unchanged, and a float is rounded through the
            // double overload and cast back. Math.Round throws for a negative place count or one
            // above 15 for double and 28 for decimal, and CalculateFormulaFields turns that
            // exception into a null field.
            if (x is double)
            {
                double d = (double)x;
                return Math.Round(d, nDecimalPlaces, MidpointRounding.AwayFromZero);
            }
            else if (x is decimal)
            {
                decimal dec = (decimal)x;
                return Math.Round(dec, nDecimalPlaces, MidpointRounding.AwayFromZero);
            }
            else if (x is float)
            {
                float f = (float)x;
                return (float)Math.Round(f, nDecimalPlaces, MidpointRounding.AwayFromZero);
            }
            return x;
        }

        /// <summary>
        /// Turns a cloned record into a new one: flags it as new, gives it a fresh mobile id, and
        /// resets each FieldsToNotClone field found in the describe result through clone-mode
        /// defaults. Afterwards, name__v is always replaced by GetNewName. A describe result for
        /// SObjName must exist.
        /// </summary>
        public virtual void InitializeClonedObject()
        {
            this.IsNew_vod = true;
            this.id = mobile_id__v = GetNewMobileID();
            var sobjDescribe = this.MetadataProvider.GetDescribeObjectResult(this.SObjName);
            foreach (var defineField in sobjDescribe.Fields)
            {
                if (FieldsToNotClone.Contains(defineField.Name))
                {
                    SetFieldDefaultValue(defineField, true);
                }
            }
            this.name__v = this.GetNewName();
        }

        /// <summary>
        /// Builds a new set on every read, so callers may modify the result; subclasses override it
        /// to add their own fields.
        /// </summary>
        public virtual HashSet<string> FieldsToNotClone
        {
            get
            {
                return new HashSet<string>()
                {
                    "lock__v", "signature__v", "signature_date__v", "modified_by__v",
                    "modified_date__v", "SystemModstamp", "last_device__v",
                    "mobile_last_modified_datetime__v", "created_by__v", "created_date__v",
                    "mobile_created_datetime__v", "ownerid__v", "master_order__v", "request_receipt__v", "disclaimer__v",
                    "name__v"
                };
            }
        }

        /// <summary>
        /// Ascending, case-insensitive ordinal comparison; null ids sort last.
        /// </summary>
        public static int CompareById(SObject x, SObject y)
        {
            if (x.id == null)
                return 1;
            if (y.id == null)
                return -1;
            return string.Compare(x.id, y.id, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Descending order, and null ids still sort last because the null checks come before the
        /// negation.
        /// </summary>
        public static int CompareByIdDesc(SObject x, SObject y)
        {
            if (x.id == null)
                return 1;
            if (y.id == null)
                return -1;
            return string.Compare(x.id, y.id, StringComparison.OrdinalIgnoreCase) * -1;
        }

        /// <summary>
        /// Oldest first, with undated records after dated ones.
        /// </summary>
        public static int CompareByLastModifiedDate(SObject x, SObject y)
        {
            if (!x.modified_date__v.HasValue)
                return 1;
            if (!y.modified_date__v.HasValue)
                return -1;
            DateTime dt = x.modified_date__v.Value;
            return dt.CompareTo(y.modified_date__v.Value);
        }

        public static int CompareByName(SObject x, SObject y)
        {
            // A null name or one equal to MessageManager.StringNone on x sorts x first, and so
            // does a null y. The same names on y then sort y first, and otherwise the names are
            // compared case-insensitively.
            if (x.name__v == MessageManager.StringNone || x.name__v == null || y == null)
                return -1;

            if (y.name__v == MessageManager.StringNone || y.name__v == null)
                return 1;

            return string.Compare(x.name__v, y.name__v, StringComparison.OrdinalIgnoreCase);
        }

        // MOBILE ID's
        private static string MOBILE_ID_DELIM = "#";

        public static string GetNewMobileID()
        {
            // The default GUID string is 36 characters with four hyphens, and each hyphen becomes
            // '#', giving 'xxxxxxxx#xxxx#xxxx#xxxx#xxxxxxxxxxxx'.
            return Guid.NewGuid().ToString().Replace("-", MOBILE_ID_DELIM);
        }
        public static bool IsMobileID(string id)
        {
            // Checks only for length 36 and the presence of '#', so any 36-character string
            // containing '#' passes; null gives false.
            return id?.Length == 36 && (id?.Contains(MOBILE_ID_DELIM) ?? false);
        }
        public static string GetSafeIdName(string objectName)
        {
            return objectName == "attachment__sys" ? "attachment_id__sys" : "id";
        }
        /// <summary>
        /// Resolution order: an empty name gives empty; four fixed names give status__v; a name
        /// ending in __v tries '&lt;stem&gt;_status__v'; then status__v if it exists; otherwise the
        /// flag chooses between status__v and empty. Example: order__v with an order_status__v
        /// field returns 'order_status__v'.
        /// </summary>
        public static string GetAssociatedStatusName(string objectName, bool useNoPrefixStatusName = true)
        {
            if (String.IsNullOrEmpty(objectName))
            {
                return string.Empty;
            }

            if (objectName == "medical_event__v" ||
                objectName == "object_type__v" ||
                objectName == "user__sys" ||
                objectName == "language__sys")
            {
                return "status__v";
            }

            IMetadataProvider metadataProvider = SObject.GetMetadataProvider();

            var messageNameSuffix = "__v";
            if (objectName.EndsWith(messageNameSuffix))
            {
                var potencialMessageName = objectName.Substring(0, objectName.Length - messageNameSuffix.Length) + "_status__v";
                if (metadataProvider.DoesFieldExist(objectName, potencialMessageName))
                {
                    return potencialMessageName;
                }
            }

            if (metadataProvider.DoesFieldExist(objectName, "status__v"))
            {
                return "status__v";
            }

            if (!useNoPrefixStatusName)
            {
                // don't return the status field name, status field does not exist
                return string.Empty;
            }

            return "status__v";
        }
    }
}
