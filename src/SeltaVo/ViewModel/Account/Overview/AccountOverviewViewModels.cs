/*
 * Chooses timeline item templates by item type, holds the account data for a ratings section, and
 * defines string constants for sub-activity types. The selector and the metrics class share no
 * state; each is used on its own. The metrics class works out its record type id from the account
 * id when it is constructed.
 */
using System.Reactive.Linq;
using SeltaVo.DataAccess;
using SeltaVo.DataAccess.TortenexFieldData;
using SeltaVo.DataAccess.TortenexQuery;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Engage;
using SeltaVo.ViewModel.Recents;
using SeltaVo.ViewModel.SmartLabels;
using SeltaVo.ViewModel.Search;
using SeltaVo.Model.Als;
using SeltaVo.DataAccess.TortenexField;
using SeltaVo.UI;
using SeltaVo.ViewModel.Menu;
using SeltaVo.ViewModel.SmartLabels.TableGeneration;
using DataModels;
using AutoMapper;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml;
using SeltaVo.Utils.Collections;
using Windows.Foundation;
using Tortenex.CrmDesktop.Common.Natives;
using SeltaVo.DataAccess.Loader;
using Tortenex.CrmDesktop.Universal.Writer;
using SeltaVo.DataAccess.TortenexFieldWriters;
using Tortenex.CrmDesktop.Universal.UI;
using SeltaVo.DataAccess.PicklistUtils;
using MelneDor.Common;

namespace SeltaVo.ViewModel.Account.Overview
{
    /// <summary>
    /// object template selector used when templating our timeline items
    /// </summary>
    public class TimeLineObjectSelector : DataTemplateSelector
    {

        /// <summary>
        /// These four templates are set from outside the class; if one is left unset, the selector
        /// returns null for items of that type.
        /// </summary>
        public DataTemplate MonthExpanderTemplate { get; set; }
        public DataTemplate DayViewTemplate { get; set; }
        public DataTemplate DayItemTemplate { get; set; }
        public DataTemplate LoadDataTemplate { get; set; }

        /// <summary>
        /// Checks the item's runtime type in the order written, so an item that matches more than
        /// one check gets the first template that fits.
        /// </summary>
        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            if (item != null)
            {
                if (item is VMDetailsForMonth)
                {
                    return this.MonthExpanderTemplate;
                }
                if (item is VMOverviewDayDetails)
                {
                    return this.DayViewTemplate;
                }
                if (item is VMActivityDetails)
                {
                    return this.DayItemTemplate;
                }
                if (item is VMTimelineLoadAdditionalDates)
                {
                    return this.LoadDataTemplate;
                }
            }
            // Null items and items of any other type fall back to the day view template.
            return this.DayViewTemplate;
        }
    }

    /// <summary>
    /// Used to populate settings/valure for section - product metrics
    /// </summary>
    public class VMAccountOverviewProductMetrics : TortenexObservableObject
    {
        private string _accountId;
        private string _recordTypeId;
        public string AccountId { get { return _accountId; } set { _accountId = value; } }
        public string RecordTypeId { get { return _recordTypeId; } set { _recordTypeId = value; } }
        /// <summary>
        /// A field initializer runs once per instance, so the title is read from the message
        /// catalog at construction, with "Ratings" passed as the default text.
        /// </summary>
        string _productMetricsTitle = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_RATINGS_RATINGS,
                                                                             MessageCatalogConstants.MSG_CAT_RATINGS,
                                                                             "Ratings");
        public string ProductMetricsTitle { get { return _productMetricsTitle; } }

        /// <summary>
        /// The constructor never sets this, so it stays null until a caller assigns it.
        /// </summary>
        public VMAccountOverview ParentVM { get; set; }
        public VMAccountOverviewProductMetrics(string acctId)
        {
            AccountId = acctId;
            // The record type id is looked up from the account id once, here; changing AccountId
            // later through its setter does not update it.
            RecordTypeId = AccountUtils.getRecordTypeId(acctId);
        }
    }

    /// <summary>
    /// Because these are const, their values are copied into calling code at compile time, so
    /// changing one means rebuilding the code that uses it.
    /// </summary>
    public class SubActivityTypeString
    {
        public const string OPENED = "opened__v";
        public const string DELIVERED = "delivered__v";
        public const string CLICKED = "clicked__v";
        public const string MARKED_SPAM = "marked_spam__v";
        public const string DROPPED = "dropped__v";
        public const string BOUNCED = "bounced__v";
        public const string DOWNLOADED = "downloaded__v";
        public const string UNSUBSCRIBED = "unsubscribed__v";
        public const string UNSUBSCRIBED_ALL = "unsubscribed_all__v";
        public const string VIEWED = "viewed__v";
    }

}
