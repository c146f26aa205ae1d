/*
 * Holds one consent_header__v record for data binding. Most setters raise a change notification
 * only when the new value differs, so bound views update only on real changes. String fields start
 * as empty rather than null, and signature_required_on_opt_out__v starts as true. LanguageLabel
 * builds a display string once, from the language code and, for consent admins, the record name,
 * and then reuses it. Cloning leaves out the header status.
 */
namespace SeltaVo.Model;

public class MConsentHeader : SObject
{
    /// <summary>
    /// Setting SObjName here ties every instance to the consent_header__v object, which the
    /// metadata and query code key on.
    /// </summary>
    public MConsentHeader()
    {
        SObjName = "consent_header__v";
    }
    public string approved_email_consent_level__v
    {
        get { return _approved_email_consent_level__v; }
        set
        {
            if (_approved_email_consent_level__v != value)
            {
                _approved_email_consent_level__v = value;
                RaisePropertyChanged("approved_email_consent_level__v");
            }
        }
    }

    public string consent_header_help_text__v
    {
        get { return _consent_header_help_text__v; }
        set
        {
            if (_consent_header_help_text__v != value)
            {
                _consent_header_help_text__v = value;
                RaisePropertyChanged("Consent_Header_Help_Te");
            }
        }
    }

    public string country__v
    {
        get { return _country__v; }
        set
        {
            if (_country__v != value)
            {
                _country__v = value;
                RaisePropertyChanged("country__v");
            }
        }
    }

    public DateTime? inactive_datetime__v
    {
        get { return _inactive_datetime__v; }
        set
        {
            if (_inactive_datetime__v != value)
            {
                _inactive_datetime__v = value;
                RaisePropertyChanged("inactive_datetime__v");
            }
        }
    }

    public string language__v
    {
        get { return _language__v; }
        set
        {
            if (_language__v != value)
            {
                _language__v = value;
                RaisePropertyChanged("language__v");
            }
        }
    }

    public bool signature_required_on_opt_out__v
    {
        get { return _signature_required_on_opt_out__v; }
        set
        {
            if (_signature_required_on_opt_out__v != value)
            {
                _signature_required_on_opt_out__v = value;
                RaisePropertyChanged("signature_required_on_opt_out__v");
            }
        }
    }

    public string consent_header_status__v
    {
        get { return _consent_header_status__v; }
        set
        {
            if (_consent_header_status__v != value)
            {
                _consent_header_status__v = value;
                RaisePropertyChanged("consent_header_status__v");
            }
        }
    }

    /// <summary>
    /// Works the same way as the other setters: the guard clause returns early, so an unchanged
    /// value raises nothing.
    /// </summary>
    public bool request_receipt__v
    {
        get { return _request_receipt__v; }
        set
        {
            if (_request_receipt__v == value)
                return;

            _request_receipt__v = value;
            RaisePropertyChanged("request_receipt__v");
        }
    }

    private DateTime? _inactive_datetime__v;
    private bool _request_receipt__v;
    /// <summary>
    /// A null value means the label has not been built yet, and it is filled on the first read of
    /// LanguageLabel.
    /// </summary>
    private string _languageLabel = null;
    /// <summary>
    /// Built once and then cached, so later changes to language__v, object_type__v, name__v or the
    /// user's admin flag do not change it and raise no notification for it. For example, language
    /// "en" and name "Header A" give the converted language name, and for a consent admin the
    /// suffix " - Header A " is added, with spaces on both sides. An empty language gives an empty
    /// label, or only the suffix for an admin.
    /// </summary>
    public string LanguageLabel
    {
        get
        {
            if (_languageLabel == null)
            {
                _languageLabel = string.IsNullOrEmpty(language__v) ? string.Empty :
                    Utils.LanguageCodeHelpers.CodeNameToLanguage("consent_header__v", object_type__v, language__v, false);
                if (MUser.LoginUser.consent_admin__v)
                {
                    _languageLabel += string.Format(" - {0} ", name__v);
                }
            }

            return _languageLabel;
        }
    }

    public int? subscription_option__v
    {
        get { return _subscription_option__v; }
        set
        {
            if (_subscription_option__v != value)
            {
                _subscription_option__v = value;
                RaisePropertyChanged("subscription_option__v");
            }
        }
    }

    public bool reject_channel_source_edit_on_cancel__v
    {
        get { return _reject_channel_source_edit_on_cancel__v; }
        set
        {
            if (_reject_channel_source_edit_on_cancel__v != value)
            {
                _reject_channel_source_edit_on_cancel__v = value;
                RaisePropertyChanged("reject_channel_source_edit_on_cancel__v");
            }
        }
    }
    private int? _subscription_option__v;
    private bool _reject_channel_source_edit_on_cancel__v;
    private bool _isSelected;

    public bool IsSelected
    {
        get { return _isSelected; }
        set
        {
            if (_isSelected != value)
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }
    }

    public string custom_list_unsubscribe_header__v
    {
        get => _custom_list_unsubscribe_header__v;
        set => SetProperty(ref _custom_list_unsubscribe_header__v, value);
    }
    private string _custom_list_unsubscribe_header__v;
    private bool _allow_confirmation_by_email__v;
    /// <summary>
    /// Starting the strings as empty means a fresh header reads as "" rather than null before it is
    /// loaded.
    /// </summary>
    private string _approved_email_consent_level__v = string.Empty;
    private string _consent_header_help_text__v = string.Empty;
    private string _country__v = string.Empty;
    private string _language__v = string.Empty;
    /// <summary>
    /// A new header requires a signature on opt-out until it is set otherwise.
    /// </summary>
    private bool _signature_required_on_opt_out__v = true;
    private string _consent_header_status__v = string.Empty;

    /// <summary>
    /// Extends the base exclusion set with consent_header_status__v, so a cloned header does not
    /// carry over the source header's status.
    /// </summary>
    public override HashSet<string> FieldsToNotClone
    {
        get
        {
            var fieldsToNotClone = base.FieldsToNotClone;
            fieldsToNotClone.Add("consent_header_status__v");
            return fieldsToNotClone;
        }
    }

    /// <summary>
    /// There is no equality check, so the notification is raised on every assignment, even when the
    /// value does not change.
    /// </summary>
    public bool allow_confirmation_by_email__v
    {
        get => _allow_confirmation_by_email__v;
        set
        {
            _allow_confirmation_by_email__v = value;
            RaisePropertyChanged("allow_confirmation_by_email__v");
        }
    }
}
