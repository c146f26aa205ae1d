/*
 * Wraps one email value taken from a record (account, address or event attendee) so it can be
 * edited and tracked. The constructor keeps the starting text as a snapshot, and
 * IsEmailDataChanged compares the current text against it. The EmailData setter goes through an
 * overridden SetProperty that tells the parent AccountEmailInfo which record and field were edited
 * last. IsUpdateable requires three things: the field is editable, the object can be updated, and
 * the field is on the layout.
 */
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.ViewModel;

namespace SeltaVo.Utils;

public class ManageableEmailSource : TortenexObservableObject
{

    public ManageableEmailSource(SObject sobj, Field field, string emailData, AccountEmailInfo parent)
    {
        SObj = sobj;
        AssociatedField = field;
        // Null input is stored as an empty string, so the snapshot and later comparisons never see
        // null.
        EmailData = emailData ?? string.Empty;
        OriginalEmailData = EmailData;
        Parent = parent;
    }

    public AccountEmailInfo Parent { get; set; }

    public Field AssociatedField { get; private set; }

    private string _emailData;

    public string EmailData
    {
        get
        {
            return _emailData;
        }

        set
        {
            SetProperty(ref _emailData, value);
        }
    }

    public string OriginalEmailData { get; private set; }

    public SObject SObj { get; private set; }

    public bool IsEmailDataChanged
    {
        get
        {
            return EmailData != OriginalEmailData;
        }
    }

    public MAccount? MAcct
    {
        get
        {
            return SObj as MAccount;
        }
    }

    public MAddress? MAddr
    {
        get
        {
            return SObj as MAddress;
        }
    }

    public MEventAttendee? MEventAttendee
    {
        get
        {
            return SObj as MEventAttendee;
        }
    }


    public string SourceTitle
    {
        get
        {
            // Checks run in the order account, address, attendee, and the first type that SObj
            // matches decides the title.
            if (MAcct is not null)
                return MAcct.formatted_name__v ?? string.Empty;

            if (MAddr is not null)
                return MAddr.name__v ?? string.Empty;

            if (MEventAttendee is not null && !string.IsNullOrEmpty(MEventAttendee.medical_event__v))
            {
                // For an attendee, the title is the linked medical event's name, fetched again on
                // every read; a missing event or name gives an empty string.
                return DataServiceUtils.GetObjectFromId("medical_event__v", MEventAttendee.medical_event__v, new List<string>{"name__v"}) is MMedicalEvent mEvent ? mEvent.name__v ?? string.Empty : string.Empty;
            }

            return string.Empty;
        }
    }

    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

    public virtual bool IsUpdateable
    {
        get
        {
            if (AssociatedField.Editable && _metadataProvider.CanUpdate(SObj.SObjName))
            {
                // If the field is not on the layout then it is not editable
                Field? @field = _metadataProvider.GetFieldOnLayout(AssociatedField.Name,
                                                                 SObj.SObjName, SObj.object_type__v);
                // A field absent from the layout for this object type comes back null and so
                // counts as not updateable, even when the field itself is editable.
                if (@field?.Editable ?? false)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Before raising the change notification, this records on the parent both this source and an
    /// "object.field" name as the last edit; an equal value returns false with no side effects.
    /// </summary>
    protected new bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;

        if (null != Parent)
        {
            Parent.LastEditedRecord = this;
            Parent.LastEditedProperty = $"{SObj.SObjName}.{AssociatedField.Name}";
        }

        RaisePropertyChanged(propertyName);

        return true;
    }
}
