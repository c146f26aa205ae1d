/*
 * XAML value converters for home-page alert cards, each turning one field of a bound alert or data
 * holder into an icon control, a DataTemplate, a visibility, a margin or localized text. Most of
 * them test the input with an `as` cast. When the cast fails or no case matches, they fall back to
 * an empty string, an empty TextBlock, Collapsed or null, so an unexpected bound object shows
 * nothing. Localized text comes from MessageManager with an English default. The email message and
 * product-name converters also call the metadata provider and the data service each time they
 * convert. Every ConvertBack hands the value back unchanged, so none of these supports a real
 * reverse conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using DynamicData;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Repositories;
using Tortenex.CrmDesktop.Services;
using Tortenex.CrmDesktop.ViewModels.Helpers.Core;
using Tortenex.CrmDesktop.ViewModels.ViewModels;
using Tortenex.CrmDesktop.Views.Controls;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.Network;
using SeltaVo.Repository;
using SeltaVo.Servicers;
using SeltaVo.Settings;
using SeltaVo.ViewModel.Navigation;
using SeltaVo.View.HomePage;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Wrappers;
using MelneDor.Common.Platform.Wrappers;

namespace SeltaVo.ViewModel.HomePage
{
    /// <summary>
    /// Maps an alert's priority__v to a new alert icon control, recognizing "important__v",
    /// "urgent__v" and "normal__v". Any other value, or a bound object that is not an
    /// HPDataAlertItem, yields an empty TextBlock so the content slot still holds an element. A new
    /// control is built on each call because a XAML element can have only one parent, so one
    /// instance cannot be shared by several alert rows.
    /// </summary>
    public class AlertIconConverter : IValueConverter
    {
        public object Convert(object obj, System.Type targetType, object parameter, string language)
        {
            var tag = obj as HPDataAlertItem;
            if (tag != null)
            {
                if (tag.priority__v.Equals("important__v"))
                {
                    return new IconAlertImportant();
                }
                if (tag.priority__v.Equals("urgent__v"))
                {
                    return new IconAlertUrgent();
                }
                if (tag.priority__v.Equals("normal__v"))
                {
                    return new IconAlertNormal();
                }
            }
            return new Microsoft.UI.Xaml.Controls.TextBlock();
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return value;
        }
    }

    /// <summary>
    /// Converts a text value to a hyperlink string by appending a delimiter.
    /// </summary>
    public class HyperlinkStringAppendConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value to a hyperlink string by appending a delimiter.
        /// </summary>
        /// <param name="obj">The object to convert. Expected to be a string type.</param>
        /// <param name="targetType">The target type of the conversion.</param>
        /// <param name="parameter">An optional delimiter parameter, appended after two spaces.</param>
        /// <param name="language">The language culture for the conversion.</param>
        /// <returns>The hyperlink string with the delimiter appended, or empty string if obj is not a string.</returns>
        public object Convert(object obj, System.Type targetType, object parameter, string language)
        {
            var text = obj as string;
            if (text != null)
            {
                // The delimiter is passed as a parameter, allowing for customization without modifying the converter code.
                return text + "  " + (parameter?.ToString() ?? string.Empty);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the value unchanged.
        /// </summary>
        /// <param name="value">The hyperlink string to convert back.</param>
        /// <param name="targetType">The target type of the conversion.</param>
        /// <param name="parameter">The conversion parameter.</param>
        /// <param name="language">The language culture for the conversion.</param>
        /// <returns>The value as passed in.</returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return value;
        }

    }

    /// <summary>
    /// Picks one of four DataTemplates, assigned in XAML, from a change-request line's result__v.
    /// Both the accepted result and the already-applied result show AcceptedIcon, while modified
    /// and rejected have their own icons. Any other result, or an input that is not a line, falls
    /// back to DotIcon. A template left unassigned comes back as null.
    /// </summary>
    public class DCRLineStatusToSvgImageSourceConverter : IValueConverter
    {
        public DataTemplate AcceptedIcon { get; set; }
        public DataTemplate ModifiedIcon { get; set; }
        public DataTemplate RejectedIcon { get; set; }
        public DataTemplate DotIcon { get; set; }

        public object Convert(object obj, System.Type targetType, object parameter, string language)
        {
            var line = obj as MDataChangeRequestLine;
            if (line != null)
            {
                if (line.result__v.Equals(MDataChangeRequestLine.changeAccepted))
                {
                    return AcceptedIcon;
                }
                if (line.result__v.Equals(MDataChangeRequestLine.changeAlreadyApplied))
                {
                    return AcceptedIcon;
                }
                if (line.result__v.Equals(MDataChangeRequestLine.changeModified))
                {
                    return ModifiedIcon;
                }
                if (line.result__v.Equals(MDataChangeRequestLine.changeRejected))
                {
                    return RejectedIcon;
                }
            }
            return DotIcon;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return value;
        }
    }

    /// <summary>
    /// Chooses the title of a CLM content alert: "Updated Media Content" when
    /// IsNewPresentationContent is false, otherwise "New Media Content", each looked up in the CLM
    /// catalog with that English default. Alerts without PresentationContent get an empty title, so
    /// alerts of other kinds show none.
    /// </summary>
    public class IsNewContentTitleConverter : IValueConverter
    {
        public object Convert(object obj, System.Type targetType, object parameter, string language)
        {
            var alertItem = obj as HPDataAlertItem;
            if (alertItem is not null && alertItem.PresentationContent is not null)
            {
                if (!alertItem.IsNewPresentationContent)
                {
                    return MessageManager.getMessageCatalogWithDefault("CLM_UPDATED_CONTENT_TITLE", MessageCatalogConstants.MSG_CAT_CLM, "Updated Media Content");
                }
                return MessageManager.getMessageCatalogWithDefault("CLM_NEW_CONTENT_TITLE", MessageCatalogConstants.MSG_CAT_CLM, "New Media Content");
            }
            return string.Empty;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return value;
        }
    }

    public class IsNewContentMessageConverter : IValueConverter
    {
        public object Convert(object obj, System.Type targetType, object parameter, string language)
        {
            var alertItem = obj as HPDataAlertItem;
            if (alertItem is not null && alertItem.PresentationContent is not null)
            {
                // GetMsg supplies a format string with a {0} slot, and the presentation name fills
                // it, with an empty name used when Name is null. Example with the default texts: a
                // hidden, non-training, new presentation named "Intro" selects "New presentation
                // {0} available (Hidden)." and displays "New presentation Intro available
                // (Hidden)."
                return string.Format(this.GetMsg(alertItem.PresentationContent, alertItem.IsNewPresentationContent), alertItem.PresentationContent.Name ?? string.Empty);
            }
            return string.Empty;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return value;
        }

        /// <summary>
        /// Gets the appropriate message based on presentation content properties and whether it's new or updated.
        /// </summary>
        /// <param name="presentationContent">The presentation content to check for flags.</param>
        /// <param name="isNew">Whether this is a new presentation (true) or an update (false).</param>
        /// <returns>The formatted message string with placeholder for presentation name.</returns>
        private string GetMsg(LogicalPresentation presentationContent, bool isNew)
        {
            string msgKey = string.Empty;
            string defaultMsg = string.Empty;

            // The combined hidden-and-training test has to come first: checking IsHidden or
            // IsTraining on its own first would catch that content and drop one of the two tags.
            // Every branch pairs a catalog key with an English default that keeps the {0}
            // placeholder the caller fills.
            if (presentationContent.IsHidden && presentationContent.IsTraining)
            {
                if (isNew)
                {
                    msgKey = "CLM_NEW_CONTENT_MESSAGE_TRAINING_HIDDEN";
                    defaultMsg = "New presentation {0} available (Training) (Hidden).";
                }
                else
                {
                    msgKey = "CLM_UPDATED_CONTENT_MESSAGE_TRAINING_HIDDEN";
                    defaultMsg = "Updated presentation {0} available (Training) (Hidden).";
                }
            }
            else if (presentationContent.IsHidden)
            {
                if (isNew)
                {
                    msgKey = "CLM_NEW_CONTENT_MESSAGE_HIDDEN";
                    defaultMsg = "New presentation {0} available (Hidden).";
                }
                else
                {
                    msgKey = "CLM_UPDATED_CONTENT_MESSAGE_HIDDEN";
                    defaultMsg = "Updated presentation {0} available (Hidden).";
                }
            }
            else if (presentationContent.IsTraining)
            {
                if (isNew)
                {
                    msgKey = "CLM_NEW_CONTENT_MESSAGE_TRAINING";
                    defaultMsg = "New presentation {0} available (Training).";
                }
                else
                {
                    msgKey = "CLM_UPDATED_CONTENT_MESSAGE_TRAINING";
                    defaultMsg = "Updated presentation {0} available (Training).";
                }
            }
            else
            {
                if (isNew)
                {
                    msgKey = "CLM_NEW_CONTENT_MESSAGE";
                    defaultMsg = "New presentation {0} available.";
                }
                else
                {
                    msgKey = "CLM_UPDATED_CONTENT_MESSAGE";
                    defaultMsg = "Updated presentation {0} available.";
                }
            }

            // A catalog entry replaces the default when one exists. A translated entry therefore
            // needs its own {0}, otherwise string.Format leaves the presentation name out.
            return MessageManager.getMessageCatalogWithDefault(msgKey, MessageCatalogConstants.MSG_CAT_CLM, defaultMsg);
        }
    }

    /// <summary>
    /// Builds the date line of a CLM content alert. New content uses the presentation record's
    /// created_date__v with the "Created" label from the CLM catalog. Updated content uses
    /// ContentDownloadedDateTime with the "Downloaded" label from the tablet catalog. A missing
    /// date gives an empty string rather than a label with no date.
    /// </summary>
    public class ContentAlertCLMDateConverter : IValueConverter
    {
        public object Convert(object obj, System.Type targetType, object parameter, string language)
        {
            var alertItem = obj as HPDataAlertItem;
            if (alertItem is not null && alertItem.PresentationContent is not null)
            {
                DateTime? created_date__v = null;

                created_date__v = alertItem.IsNewPresentationContent ? alertItem.PresentationContent.BackingObject.created_date__v : alertItem.ContentDownloadedDateTime;
                if(created_date__v is not null)
                {
                    // The date is formatted with the app's localization culture, and the label
                    // goes before it, giving text such as "Created " followed by the formatted
                    // date.
                    string dateString = LocalizationUtils.DatetimeToString((DateTime)created_date__v, LocalizationUtils.Culture, false);
                    string messageConstants = alertItem.IsNewPresentationContent  ? MessageManager.getMessageCatalogWithDefault("CREATED", MessageCatalogConstants.MSG_CAT_CLM, "Created") : MessageManager.getMessageCatalogWithDefault("DOWNLOADED", MessageCatalogConstants.MSG_CAT_TABLET, "Downloaded");

                    return $"{messageConstants} {dateString}";
                }
            }
            return string.Empty;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return value;
        }
    }

    /// <summary>
    /// Returns the presentation's ProductName as it is. When that name is empty, the bottle-icon
    /// converter below collapses the icon, so the icon appears only next to a product name.
    /// </summary>
    public class ContentAlertProductNameConverter : IValueConverter
    {
        public object Convert(object obj, System.Type targetType, object parameter, string language)
        {
            var alertItem = obj as HPDataAlertItem;
            if (alertItem is not null && alertItem.PresentationContent is not null)
            {
                return alertItem.PresentationContent.ProductName;
            }
            return string.Empty;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return value;
        }
    }

    public class ContentAlertProductNameBottleIconConverter : IValueConverter
    {
        public object Convert(object obj, System.Type targetType, object parameter, string language)
        {
            var alertItem = obj as HPDataAlertItem;
            if (alertItem is not null && alertItem.PresentationContent is not null)
            {
                // Visible only when the alert has PresentationContent with a non-empty
                // ProductName; every other input collapses the icon.
                return string.IsNullOrEmpty(alertItem.PresentationContent.ProductName) ?  Visibility.Collapsed: Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return value;
        }
    }

    #region Multi-Channel Deployment Alert Converters

    /// <summary>
    /// Converts MC content alert priority to an icon control (same pattern as CLM AlertIconConverter).
    /// </summary>
    public class MultiChannelAlertIconConverter : IValueConverter
    {
        /// <summary>
        /// Same priority mapping as AlertIconConverter, but reading AlertPriority from a
        /// multi-channel holder. It compares with ==, so a null priority falls through to the empty
        /// TextBlock.
        /// </summary>
        public object Convert(object obj, System.Type targetType, object parameter, string language)
        {
            var tag = obj as HPMCDataHolder;
            if (tag != null)
            {
                if (tag.AlertPriority == "important__v")
                    return new IconAlertImportant();
                if (tag.AlertPriority == "urgent__v")
                    return new IconAlertUrgent();
                if (tag.AlertPriority == "normal__v")
                    return new IconAlertNormal();
            }
            return new Microsoft.UI.Xaml.Controls.TextBlock();
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return value;
        }
    }

    /// <summary>
    /// Converts a sub-activity's type to an icon template (for multi-channel deployment)
    /// </summary>
    public class MCOpenedSubActivityToIconConverter : IValueConverter
    {
        public DataTemplate EmailOpenIcon { get; set; }
        public DataTemplate ClickIcon { get; set; }
        public DataTemplate DownloadIcon { get; set; }
        public DataTemplate ViewIcon { get; set; }

        /// <summary>
        /// Compares the holder's ActivityType with four SubActivityType values and returns the
        /// template for email open, click, download or view. Any other type or input returns null,
        /// which leaves no icon.
        /// </summary>
        public object Convert(object obj, System.Type targetType, object parameter, string language)
        {
            var subActivity = obj as MCDataHolderForSubActivities;
            if (subActivity != null)
            {
                if (subActivity.ActivityType == SeltaVo.ViewModel.Account.Overview.SubActivityType.EmailOpen)
                {
                    return EmailOpenIcon;
                }
                if (subActivity.ActivityType == SeltaVo.ViewModel.Account.Overview.SubActivityType.Click)
                {
                    return ClickIcon;
                }
                if (subActivity.ActivityType == SeltaVo.ViewModel.Account.Overview.SubActivityType.Download)
                {
                    return DownloadIcon;
                }
                if (subActivity.ActivityType == SeltaVo.ViewModel.Account.Overview.SubActivityType.View)
                {
                    return ViewIcon;
                }
            }
            return null;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return value;
        }
    }

    /// <summary>
    /// Converts an Engaged Line to an svg icon (for multi-channel deployment)
    /// </summary>
    public class MCEngagedLineToIconConverter : IValueConverter
    {
        public DataTemplate ViewIcon { get; set; }

        /// <summary>
        /// Only a non-empty string other than the literal "..." gets ViewIcon. Null, empty,
        /// non-string input and "..." all return null, so no icon is shown.
        /// </summary>
        public object Convert(object obj, System.Type targetType, object parameter, string language)
        {
            var engLine = obj as string;
            if (!string.IsNullOrEmpty(engLine) && engLine != "...")
            {
                return ViewIcon;
            }
            return null;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return value;
        }
    }

    public class MCEngagedLineToMarginConverter : IValueConverter
    {
        /// <summary>
        /// Uses the same test as the icon converter above so that icon and spacing agree. A line
        /// with text gets 4 px of left margin; an empty line or "..." gets 20 px left and -8 px
        /// top, which pulls the element upward.
        /// </summary>
        public object Convert(object obj, System.Type targetType, object parameter, string language)
        {
            var engLine = obj as string;
            if (!string.IsNullOrEmpty(engLine) && engLine != "...")
            {
                return new Thickness(4, 0, 0, 0);
            }
            return new Thickness(20, -8, 0, 0);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return value;
        }
    }

    #endregion Multi-Channel Deployment Alert Converters

    public class HPEmailContentAlertTitleConverter : IValueConverter
    {
        /// <summary>
        /// The bound value is ignored: every alert gets the same catalog title from the
        /// approved-email catalog.
        /// </summary>
        public object Convert(object obj, System.Type targetType, object parameter, string language)
        {
            return MessageManager.getMessageCatalogWithDefault("APPROVED_EMAIL_NEW_CONTENT_TITLE", MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "New Media content Available.");
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return value;
        }
    }

    public class HPEmailContentAlertMessageConverter : IValueConverter
    {
        public object Convert(object obj, System.Type targetType, object parameter, string language)
        {
            var alertItem = obj as HPDataAlertItem;
            var approveDocContent = alertItem?.ApprovedDocContent;

            if (approveDocContent is null || string.IsNullOrEmpty(approveDocContent.object_type__v))
            {
                return string.Empty;
            }

            // The metadata provider is resolved from the service locator on every conversion, so
            // the locator must be configured before these alerts are rendered.
            var _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

            // object_type__v holds an id; it is turned into the type's API name within
            // approved_document__v so it can be compared with the two names below. Fragments and
            // templates get different messages, and any other type gives an empty string.
            var objecttype__v = _metadataProvider.GetObjectTypeApiNameById(approveDocContent.object_type__v, "approved_document__v");

            if (objecttype__v == "email_fragment__v")
            {
                return string.Format(MessageManager.getMessageCatalogWithDefault("APPROVED_EMAIL_NEW_FRAGMENT_MESSAGE", MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "New Document {0} available."), approveDocContent.name__v ?? string.Empty);
            }
            if (objecttype__v == "email_template__v")
            {
                return string.Format(MessageManager.getMessageCatalogWithDefault("APPROVED_EMAIL_NEW_TEMPLATE_MESSAGE", MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "New Email Template {0} available."), approveDocContent.name__v ?? string.Empty);
            }

            return string.Empty;

        }

        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return value;
        }
    }

    public class HPEmailContentAlertCreatedDateConverter : IValueConverter
    {
        public object Convert(object obj, System.Type targetType, object parameter, string language)
        {
            var alertItem = obj as HPDataAlertItem;

            if (alertItem?.ApprovedDocContent is not null)
            {
                // The date shown is ContentDownloadedDateTime, paired with the CLM catalog's
                // "Created" label; a null date gives an empty string.
                DateTime? created_date__v = alertItem.ContentDownloadedDateTime;

                if (created_date__v is not null)
                {
                    string dateString = LocalizationUtils.DatetimeToString((DateTime)created_date__v, LocalizationUtils.Culture, false);
                    string messageConstants = MessageManager.getMessageCatalogWithDefault("CREATED", MessageCatalogConstants.MSG_CAT_CLM, "Created");

                    return $"{messageConstants} {dateString}";
                }
            }
            return string.Empty;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return value;
        }
    }

    public class HPEmailContentAlertProductNameConverter : IValueConverter
    {
        public object Convert(object obj, System.Type targetType, object parameter, string language)
        {
            var alertItem = obj as HPDataAlertItem;
            MApprovedDocument doc = alertItem?.ApprovedDocContent;
            if (doc is not null && !string.IsNullOrEmpty(doc.product__v))
            {
                var idString = string.Empty;
                var detailIdString = string.Empty;

                // Single quotes are doubled so that a quote inside an id stays within the quoted
                // literal of the filter; for example, O'X becomes O''X.
                idString = $"id = '{doc.product__v.Replace("'", "''")}'";

                if (!string.IsNullOrEmpty(doc.detail_group__v))
                {
                    detailIdString = $"OR id = '{doc.detail_group__v.Replace("'", "''")}'";
                }

                // Deleted product records are excluded. When a detail group is set, the filter
                // matches either id; otherwise it matches only the product id. Only the Name field
                // is requested.
                var queryFilter = $"IsDeleted = 'false' AND ({idString}{detailIdString})";
                var x = DataServiceUtils.GetObjectsByQuery("product__v", new HashSet<string>() { "Name" }, queryFilter).Cast<MProduct>().ToList();

                // An empty result gives an empty string. Otherwise the product and the detail
                // group are found by id among the results, and their names are joined with " | ",
                // for example "Alpha | Beta". If only the detail-group record is found, the text
                // starts with " | ".
                if (x.Count >= 1)
                {
                    string productName = string.Empty;
                    var productDoc = x.FirstOrDefault(x => x.id == doc.product__v);
                    if (productDoc is not null)
                    {
                        productName = productDoc.name__v;
                    }

                    var detailDoc = x.FirstOrDefault(x => x.id == doc.detail_group__v);
                    if (detailDoc is not null && !string.IsNullOrEmpty(detailDoc.name__v))
                    {
                        productName = $"{productName} | {detailDoc.name__v}";
                    }

                    return productName;
                }

            }
            return string.Empty;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
