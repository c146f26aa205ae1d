/*
 * Holds the data behind home page alert rows. HPMCDataHolder wraps per-kind holders and derives
 * product, detail group, activity name and priority label from whichever one is set. Each of these
 * derived values is recomputed on every get. MCDataHolderForBounce works differently: its
 * constructor looks up the account, formats the bounce title and splits it into three parts. Its
 * sent-date label and template name are recomputed on each get. HPMCDataHolder's own AlertColor,
 * ComparedDateTime and AlertPriority are plain settable values and are not read from the wrapped
 * holders.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Database;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.View;

namespace SeltaVo.ViewModel.HomePage;

/// <summary>
/// A home page alert row. One of the DataFor* holders is set, and ProductId, GroupId and
/// ActivityName read from the first non-null one in the order bounce, custom, engage, opened,
/// unsubscribe.
/// </summary>
public class HPMCDataHolder
{
    /// <summary>
    /// Empty constructor; all state comes through property setters. Because AlertPriority starts as
    /// "normal__v", PriorityLabel returns an empty string until it is changed.
    /// </summary>
    public HPMCDataHolder()
    {
    }

    /// <summary>
    /// This label and the next two are only read through PriorityLabel, which picks one of them by
    /// the AlertPriority value.
    /// </summary>
    public String LabelPriorityNormal
    {
        get { return MessageManager.getMessageCatalogWithDefault("PRIORITY_NORMAL", MessageCatalogConstants.MSG_CAT_COMMON, "Normal"); }
    }

    public String LabelPriorityImportant
    {
        get { return MessageManager.getMessageCatalogWithDefault("PRIORITY_IMPORTANT", MessageCatalogConstants.MSG_CAT_COMMON, "Important"); }
    }

    public String LabelPriorityUrgent
    {
        get { return MessageManager.getMessageCatalogWithDefault("PRIORITY_URGENT", MessageCatalogConstants.MSG_CAT_COMMON, "Urgent"); }
    }

    /// <summary>
    /// Settable and separate from MCDataHolderForBounce.AlertColor; nothing in this class copies
    /// the holder's fixed urgent color into it.
    /// </summary>
    public Brush AlertColor { get; set; }

    /// <summary>
    /// Defaults to DateTime.MinValue when never set, and is not taken from the holder's
    /// ComparedDateTime.
    /// </summary>
    public DateTime ComparedDateTime { get; set; }
    public String LabelViewAccount { get { return MessageManager.getMessageCatalogWithDefault("VIEW_ACCOUNT", MessageCatalogConstants.MSG_CAT_IPAD, "View Account"); } }

    /// <summary>
    /// Normal priority, and any value not listed here, shows no label. A null AlertPriority throws.
    /// </summary>
    public String PriorityLabel
    {
        get
        {
            // string.Equals here is ordinal and case-sensitive, so "Urgent__v" or "urgent__V"
            // falls through to the empty label.
            if (AlertPriority.Equals("important__v"))
                return LabelPriorityImportant;
            else if (AlertPriority.Equals("urgent__v"))
                return LabelPriorityUrgent;
            else
                return string.Empty;
        }
    }

    /// <summary>
    /// Example: with both DataForCustom and DataForEngage set, the result is
    /// DataForCustom.MCA.product__v. A set holder whose sent email or activity object is null
    /// throws here instead of falling through.
    /// </summary>
    public string ProductId
    {
        get
        {
            // Unlike GroupId, these are separate ifs, but the result is the same because each
            // branch returns.
            if (DataForBounce != null)
                return DataForBounce.GetSentEmailObj().product__v;
            if (DataForCustom != null)
                return DataForCustom.MCA.product__v;
            if (DataForEngage != null)
                return DataForEngage.GetMultiChannelActivity().product__v;
            if (DataForOpened != null)
                return DataForOpened.GetSentEmailObj().product__v;
            else if (DataForUnsubscribe != null)
                return DataForUnsubscribe.GetSentEmailObj().product__v;
            else
                return string.Empty;
        }
    }

    /// <summary>
    /// Uses the same holder order as ProductId, so product and group always come from the same
    /// holder.
    /// </summary>
    public string GroupId
    {
        get
        {
            if (DataForBounce != null)
                return DataForBounce.GetSentEmailObj().detail_group__v;
            else if (DataForCustom != null)
                return DataForCustom.MCA.detail_group__v;
            else if (DataForEngage != null)
                return DataForEngage.GetMultiChannelActivity().detail_group__v;
            else if (DataForOpened != null)
                return DataForOpened.GetSentEmailObj().detail_group__v;
            else if (DataForUnsubscribe != null)
                return DataForUnsubscribe.GetSentEmailObj().detail_group__v;
            else
                return string.Empty;
        }
    }

    public string ActivityName
    {
        get
        {
            // Bounce, opened and unsubscribe rows all get the same approved email label; only
            // custom and engage rows resolve a label from the activity's object type.
            if (DataForBounce != null)
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MULTICHANNEL_APPROVED_EMAIL_FILTER_LABEL, MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Approved Email");
            }
            else if (DataForCustom != null)
            {
                // The object type id is resolved against the multichannel_activity__v object with
                // the ActivitiesOnly filter, and the provider is fetched from the service locator
                // on every get.
                var objectTypeId = DataForCustom.MCA.object_type__v;
                var metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
                return metadataProvider.GetObjectTypeLabelById(objectTypeId, "multichannel_activity__v", Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.ActivitiesOnly);
            }
            else if (DataForEngage != null)
            {
                var objectTypeId = DataForEngage.GetMultiChannelActivity().object_type__v;
                var metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
                return metadataProvider.GetObjectTypeLabelById(objectTypeId, "multichannel_activity__v", Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.ActivitiesOnly);
            }
            else if (DataForOpened != null)
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MULTICHANNEL_APPROVED_EMAIL_FILTER_LABEL, MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Approved Email");
            else if (DataForUnsubscribe != null)
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MULTICHANNEL_APPROVED_EMAIL_FILTER_LABEL, MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Approved Email");

            // Also reached when only DataForRejectedEmail is set, since it is not checked here.
            return string.Empty;
        }
    }

    /// <summary>
    /// Stored for callers; no member of this class reads it.
    /// </summary>
    public IHomePageVM HomePageVM { get; set; }

    public MCDataHolderForBounce DataForBounce { get; set; }
    public MCDataHolderForCustom DataForCustom { get; set; }
    public MCDataHolderForEngage DataForEngage { get; set; }
    public MCDataHolderForOpened DataForOpened { get; set; }
    public MCDataHolderForUnsubscribe DataForUnsubscribe { get; set; }
    /// <summary>
    /// Not consulted by ProductId, GroupId or ActivityName, so a row holding only this gives empty
    /// strings for all three.
    /// </summary>
    public MCDataHolderForRejectedEmail DataForRejectedEmail { get; set; }
    public string AlertPriority { get; set; } = "normal__v";
}

/// <summary>
/// Alert data for a bounced email. Its priority is always urgent.
/// </summary>
public class MCDataHolderForBounce : IHPMultiChannel
{
    /// <summary>
    /// activity may be null, since ComparedDateTime checks it; sentEmail is dereferenced
    /// immediately and must not be.
    /// </summary>
    public MCDataHolderForBounce(MSentEmail sentEmail, MEmailActivity activity)
    {
        _activity = activity;
        _sentEmail = sentEmail;
        // The account lookup happens in the constructor, so sentEmail must not be null.
        _acct = LookupDataFetcher.DataFetcher.GetMAccount(_sentEmail.account__v);
        PrepareBouncedEmailTitle();
    }

    private void PrepareBouncedEmailTitle()
    {
        // The format takes two arguments: {0} receives the account or user display name and {1}
        // the email address the message was sent to.
        string emailBouncedTitleFormat = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVED_EMAIL_BOUNCED_NOTIFICATION_TITLE, MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Your email sent to {0} ({1}) bounced.");
        string acctNameUserName = HomePageUtils.AccountUserNameDisplay(_acct);
        string partOne, partTwo, partThree;
        // Splits the title around the account name so the view can style the name part
        // differently.
        HomePageUtils.SeperateThreeParts(string.Format(emailBouncedTitleFormat, acctNameUserName, _sentEmail.account_email__v), acctNameUserName, out partOne, out partTwo, out partThree);
        // The three parts are set once here, so later changes to the sent email or account do not
        // update the title.
        BouncedEmailTitlePart1 = partOne;
        BouncedEmailTitlePart2 = partTwo;
        BouncedEmailTitlePart3 = partThree;
    }

    /// <summary>
    /// Formatted on every get from email_sent_date__v, not from the activity time that
    /// ComparedDateTime uses; the label comes first, then the date.
    /// </summary>
    public String BouncedDateTimeWithSentLabel
    {
        get
        {
            string result = HomePageUtils.DisplayDateTimeInLocalFormat(_sentEmail.email_sent_date__v);
            string sentLabel = MessageManager.getMessageCatalogWithDefault("APPROVED_EMAIL_SENT", MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Sent");
            return string.Format("{0} {1}", sentLabel, result);
        }
    }

    public string BouncedTemplateName
    {
        get
        {
            // Each get runs a database lookup. If the template is not found, the result is an
            // empty string.
            MApprovedDocument doc = DataServiceUtils.GetObjectFromId("approved_document__v", _sentEmail.approved_email_template__v, new HashSet<string> { "id", "name__v" }, null) as MApprovedDocument;
            // The as cast also yields null when the lookup returns some other type, which gives
            // the same empty result.
            if (doc != null)
                return doc.name__v;
            return string.Empty;
        }
    }

    /// <summary>
    /// Starts empty and nothing in this class adds to it; the getter hands out this same list, so
    /// caller changes alter the holder.
    /// </summary>
    List<string> _documentNames = new List<string>();
    public List<string> DocumentNames { get { return _documentNames; } }
    public string BouncedEmailTitlePart1 { get; private set; }
    public string BouncedEmailTitlePart2 { get; private set; }
    public string BouncedEmailTitlePart3 { get; private set; }

    #region IHPMultiChannel members
    MSentEmail _sentEmail;
    /// <summary>
    /// HPMCDataHolder reads product__v and detail_group__v from this object for ProductId and
    /// GroupId.
    /// </summary>
    public MSentEmail GetSentEmailObj()
    {
        return _sentEmail;
    }

    MAccount _acct;
    /// <summary>
    /// Returns the account looked up once in the constructor from account__v; it is not refreshed
    /// afterwards.
    /// </summary>
    public MAccount GetAccount()
    {
        return _acct;
    }

    MEmailActivity _activity;

    /// <summary>
    /// Fixed value, so a bounce is always shown with the urgent label and color.
    /// </summary>
    public string AlertPriority { get { return "urgent__v"; } }
    /// <summary>
    /// Fixed to the urgent color, so it always matches the fixed urgent priority above.
    /// </summary>
    public Brush AlertColor { get { return AlertColors.colorUrgent; } }
    public DateTime ComparedDateTime
    {
        get
        {
            // Without an activity time the value is DateTime.MinValue, which sorts before every
            // real date.
            if (_activity != null && _activity.activity_datetime__v.HasValue)
            {
                // Value is read only after the HasValue check, so a missing time never throws.
                return (_activity.activity_datetime__v.Value);
            }
            else
            {
                return DateTime.MinValue;
            }
        }

    }
    #endregion
}
