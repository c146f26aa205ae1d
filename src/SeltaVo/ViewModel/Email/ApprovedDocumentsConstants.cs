/*
 * Gathers the object, field, object-type and status API names that sent-email and
 * approved-document queries are built from, as string constants, so each name is spelled in one
 * place.
 */
namespace SeltaVo.ViewModel.Email;

/// <summary>
/// Object, field and status API names the email list (VMEmail) queries sent emails and approved
/// documents by.
/// </summary>
public static class ApprovedDocumentsConstants
{
    public const string SENT_EMAIL_API_NAME = "sent_email__v";
    public const string ACCOUNT_API_NAME = "account__v";
    public const string APPROVED_DOCUMENT_API_NAME = "approved_document__v";

    public const string ID_FIELD = "id";
    /// <summary>
    /// Holds the same "id" as ID_FIELD. The account's id is read by the shared id field name, and
    /// the two constants can change apart.
    /// </summary>
    public const string ACCOUNT_ID_FIELD = "id";
    /// <summary>
    /// The account reference field carries the account object's name, so this equals
    /// ACCOUNT_API_NAME.
    /// </summary>
    public const string ACCOUNT_FIELD = "account__v";
    public const string OWNER_ID_FIELD = "ownerid__v";
    public const string OBJECT_TYPE_FIELD = "object_type__v";
    public const string APPROVED_EMAIL_TEMPLATE_FIELD = "approved_email_template__v";
    public const string AI_ENABLED_TEMPLATE_FIELD = "ai_enabled_template__v";
    public const string SENT_EMAIL_STATUS_FIELD = "sent_email_status__v";
    public const string EMAIL_SENT_DATE_FIELD = "email_sent_date__v";
    public const string CAPTURE_DATE_FIELD = "capture_datetime__v";
    public const string SCHEDULED_SEND_DATE_TIME_FIELD = "scheduled_send_datetime__v";

    // Object types of sent_email__v.
    public const string EMAIL_RECEIPT_API_NAME = "email_receipt__v";
    public const string DOUBLE_OPT_IN_API_NAME = "double_opt_in__v";
    public const string CAMPAIGN_OBJECT_TYPE = "campaign__v";

    // Values of sent_email_status__v (MSentEmail.STATUS_*).
    public const string DRAFT_STATUS = "draft__v";
    /// <summary>
    /// Status values are compared as exact strings, so each must keep its __v suffix.
    /// </summary>
    public const string APPROVED_STATUS = "approved__v";
    public const string EMAIL_GROUP_STATUS = "group__v";
    public const string SCHEDULED_STATUS = "scheduled__v";
}
