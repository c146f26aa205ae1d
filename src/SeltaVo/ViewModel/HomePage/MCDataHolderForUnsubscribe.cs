/*
 * Builds the home-page multichannel entry for an email unsubscribe event from a sent email and its
 * activity record. The constructor resolves the account first and then composes the notification
 * title once. The title uses either the all-emails or the per-product message and is split into
 * three stored parts. The sent-date label and the template name are recomputed on every read and
 * query data each time. Priority and color are fixed at urgent, and the comparison time comes from
 * the activity's timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.View;
using SeltaVo.ViewModel.CLM;

namespace SeltaVo.ViewModel.HomePage
{
    public class MCDataHolderForUnsubscribe : IHPMultiChannel
    {
        private MSentEmail _sentEmail = null;
        private MAccount _acct = null;
        private MEmailActivity _activity = null;

        /// <summary>
        /// Both arguments are dereferenced during construction, so a null sentEmail or activity
        /// throws here, even though ComparedDateTime guards against a null activity.
        /// </summary>
        public MCDataHolderForUnsubscribe(MSentEmail sentEmail, MEmailActivity activity)
        {
            _sentEmail = sentEmail;
            _activity = activity;
            // The account has to be resolved before PrepareUnsubscribeEmailTitle runs, because the
            // display name used in the title comes from it.
            _acct = LookupDataFetcher.DataFetcher.GetMAccount(_sentEmail.account__v);
            PrepareUnsubscribeEmailTitle();
        }

        private void PrepareUnsubscribeEmailTitle()
        {
            string message = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVED_EMAIL_UNSUBSCRIBED_NOTIFICATION_TITLE, MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "{0} unsubscribed from {1} emails.");
            string message2 = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVED_EMAIL_UNSUBSCRIBED_ALL_NOTIFICATION_TITLE, MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "{0} unsubscribed from all emails.");
            string prodStr = GetProductName(_sentEmail.product__v);
            string nameContent = HomePageUtils.AccountUserNameDisplay(_acct);

            // Only the exact event type "Unsubscribed_All_vod" picks the all-emails message, which
            // takes just the name. Any other type fills {1} with the product string, which is
            // empty when the email has no product.
            if (_activity.event_type__v == "Unsubscribed_All_vod")
            {
                message = string.Format(message2, nameContent);
            }
            else
            {
                message = string.Format(message, nameContent, prodStr);
            }

            string part1;
            string part2;
            string part3;
            // The whole message and the display name go to SeperateThreeParts, and its three
            // outputs become the title parts that are exposed below.
            HomePageUtils.SeperateThreeParts(message, nameContent, out part1, out part2, out part3);

            this.UnsubscribeEmailTitlePart1 = part1;
            this.UnsubscribeEmailTitlePart2 = part2;
            this.UnsubscribeEmailTitlePart3 = part3;
        }

        public string UnsubscribeEmailTitlePart1 { get; private set; }
        public string UnsubscribeEmailTitlePart2 { get; private set; }
        public string UnsubscribeEmailTitlePart3 { get; private set; }

        public string UnsubscribeDateTimeWithSentLabel
        {
            get
            {
                // This is rebuilt on each read, for example "Sent" followed by a space and the
                // locally formatted send date.
                var value = HomePageUtils.DisplayDateTimeInLocalFormat(_sentEmail.email_sent_date__v);
                var msg_sent = MessageManager.getMessageCatalogWithDefault("APPROVED_EMAIL_SENT", MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Sent");
                return string.Format("{0} {1}", msg_sent, value);
            }
        }
        public string UnsubscribeTemplateName
        {
            get
            {
                // Each read runs a lookup by id. It yields an empty string when nothing is found
                // or the result is not an MApprovedDocument.
                var template = DataServiceUtils.GetObjectFromId("approved_document__v", _sentEmail.approved_email_template__v, new HashSet<string>() { "id", "name__v" }) as MApprovedDocument;
                if (template != null)
                {
                    return template.name__v;
                }
                return string.Empty;
            }
        }
        public MSentEmail GetSentEmailObj()
        {
            return _sentEmail;
        }
        public MEmailActivity GetEmailActivityObj()
        {
            return _activity;
        }
        public MAccount GetAccount()
        {
            return _acct;
        }

        /// <summary>
        /// Returns the product name, or "Name | Catalog" when a product group links the product to
        /// a named catalog. It returns an empty string for an empty id or an unknown product.
        /// </summary>
        private string GetProductName(string prodId)
        {
            if (string.IsNullOrEmpty(prodId))
            {
                return string.Empty;
            }
            var prod = DataServiceUtils.GetObjectFromId("product__v", prodId, new HashSet<string>() { "id", "name__v" }) as MProduct;
            if (prod == null)
            {
                return string.Empty;
            }
            string prodName = prod.name__v ?? string.Empty;

            // Single quotes in the id are doubled so the quoted literal in the condition stays
            // intact. The condition also drops groups whose catalog is empty.
            string selectionCondition = string.Format("{0} = '{1}' and product_catalog__v != ''", "product__v", (prod.id ?? string.Empty).Replace("'", "''"));
            var pgList = DataServiceUtils.GetObjectsByQuery("product_group__v", new HashSet<string>() { "id", "name__v", "product__v", "product_catalog__v" }, selectionCondition).Cast<MProductGroup>().ToList();
            // product_group:product_catalog = many to one
            if (pgList.Count == 0 || string.IsNullOrEmpty(pgList[0].product_catalog__v))
            {
                return prodName;
            }

            // Only the first matching group is consulted, so any later groups with other catalogs
            // are ignored.
            var prodCatalog = DataServiceUtils.GetObjectFromId("product__v", pgList[0].product_catalog__v, new HashSet<string>() { "id", "name__v" }) as MProduct;
            if (prodCatalog != null && !string.IsNullOrEmpty(prodCatalog.name__v))
            {
                return string.Format("{0} | {1}", prodName, prodCatalog.name__v);
            }

            return prodName;
        }

        public string AlertPriority { get { return "urgent__v"; } }
        public Brush AlertColor { get { return AlertColors.colorUrgent; } }

        public DateTime ComparedDateTime
        {
            get 
            {
                // A missing activity or timestamp yields DateTime.MinValue, the earliest possible
                // time, instead of throwing.
                if (_activity == null || !_activity.activity_datetime__v.HasValue)
                {
                    return DateTime.MinValue;
                }
                return _activity.activity_datetime__v.Value;
            }
        }
    }
}
