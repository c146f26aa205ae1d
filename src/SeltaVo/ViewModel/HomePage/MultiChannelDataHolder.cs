/*
 * Builds the home-page notification entries for multichannel activity. Four holder classes
 * implement IHPMultiChannel: one for a custom activity, one for an engage website visit, one for a
 * sent email together with its opened, clicked, viewed and downloaded events, and one for a
 * rejected email. Each constructor fetches the related account, then builds a localized title that
 * it splits into three parts around the account display name. AlertPriority, AlertColor and
 * ComparedDateTime give each entry an ordering key. The engage and opened holders also expose a
 * list of detail lines and a ToggleText label that raises a property change.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Localization;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utilities;
using SeltaVo.View;
using SeltaVo.ViewModel.Account.Overview;
#pragma warning disable S2589
#pragma warning disable S2583
#pragma warning disable S2190
#pragma warning disable S1699        

namespace SeltaVo.ViewModel.HomePage
{
    /// <summary>
    /// Wraps one multichannel activity record. The title is built once in the constructor, while
    /// CustomDateTimeString and CustomSite are recomputed on every read, and CustomSite runs a data
    /// lookup each time.
    /// </summary>
    public class MCDataHolderForCustom : IHPMultiChannel
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the provider is ready when
        /// PrepareCustomAlertTitle needs the object type label.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        
        #region Constructor

        /// <summary>
        /// Account looked up once from the activity's account__v and returned unchanged by
        /// GetAccount.
        /// </summary>
        private MAccount _acct;
        public MCDataHolderForCustom(MMultiChannelActivity mca)
        {
            MCA = mca;
            // MCA must be assigned first because this lookup reads its account__v, so a null
            // activity cannot be passed in.
            _acct = LookupDataFetcher.DataFetcher.GetMAccount(MCA.account__v);
            // The account is fetched before this call because the title begins with the account's
            // display name.
            PrepareCustomAlertTitle(_acct);
        }

        #endregion Constructor

        #region Alert Summary Info

        public MMultiChannelActivity MCA { get; set; }

        public string CustomAlertTitlePart1 { get; private set; }
        public string CustomAlertTitlePart2 { get; private set; }
        public string CustomAlertTitlePart3 { get; private set; }

        /// <summary>
        /// Formats the catalog template with the display name and the object type label. With the
        /// default "{0} {1}." a name N and a label L give "N L.".
        /// </summary>
        private void PrepareCustomAlertTitle(MAccount account)
        {
            // Interpolation turns a null display name into an empty string, so the later split
            // always receives a string.
            string acctNameDisplay = $"{HomePageUtils.AccountUserNameDisplay(account)}";

            // A missing label becomes an empty string, so the formatted title then holds only the
            // name and the period.
            string objectType = _metadataProvider.GetObjectTypeLabelById(MCA.object_type__v, "multichannel_activity__v", ObjectTypeFilter.Default) ?? string.Empty;
            string msg = string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CUSTOM_MULTICHANNEL_NOTIFICATION_TITLE,
                                                                                  MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "{0} {1}."),
                                                                                  acctNameDisplay, objectType);

            string part1, part2, part3;
            // Hands the formatted text and the display name to SeperateThreeParts and stores the
            // three pieces it returns as the title properties.
            HomePageUtils.SeperateThreeParts(msg, acctNameDisplay, out part1, out part2, out part3);
            CustomAlertTitlePart1 = part1;
            CustomAlertTitlePart2 = part2;
            CustomAlertTitlePart3 = part3;
        }

        public string CustomDateTimeString 
        {
            get 
            {
                // With no activity or no start time the bound text is empty, rather than showing a
                // label with no date.
                if (null == MCA || !MCA.start_datetime__v.HasValue)
                {
                    return string.Empty;
                }

                // With the default label the result reads "Viewed on " followed by the start time
                // in local format.
                string text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CUSTOM_MULTICHANNEL_ENGAGE_VIEWED_ON,
                                                                          MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Viewed on");
                string dt = HomePageUtils.DisplayDateTimeInLocalFormat(MCA.start_datetime__v);
                return $"{text} {dt}";
            }
        }

        /// <summary>
        /// The URL comes from one of two sources. When the activity has a site__v id, it is read
        /// from that site record's url__v. Otherwise it is read from the activity's own url__v. If
        /// a site id is set but the site record cannot be found, the result is empty and the
        /// activity's url__v is not used.
        /// </summary>
        public string CustomSite
        {
            get
            {
                if(MCA != null && !string.IsNullOrEmpty(MCA.site__v))
                {
                    // The site record is fetched only when metadata describes the site__v object.
                    var @field = _metadataProvider.GetDescribeObjectResult("site__v", null);
                    if (@field != null)
                    {
                        // The pattern match fails on a null result or on a record that is not an
                        // MSite, and both cases fall through to the empty string.
                        if (DataServiceUtils.GetObjectFromId("site__v", MCA.site__v, new List<string> { "url__v" }, null) is MSite site)
                        {
                            return site.url__v ?? string.Empty;
                        }
                    }
                }
                else if (MCA != null)
                {
                    if (!string.IsNullOrEmpty(MCA.url__v))
                    {
                        return MCA.url__v;
                   }
                }

                return string.Empty;
            }
        }
        /// <summary>
        /// Returns the same instance that was passed to the constructor.
        /// </summary>
        public MMultiChannelActivity GetMultiChannelActivity()
        {
            return MCA;
        }

        public MAccount GetAccount()
        {
            return _acct;
        }
        #endregion Alert Summary Info

        #region Notification Ordering Key

        /// <summary>
        /// Custom activities always have normal priority; only the rejected email holder reports
        /// urgent.
        /// </summary>
        public string AlertPriority => "normal__v";

        public Microsoft.UI.Xaml.Media.Brush AlertColor => AlertColors.colorNormal;

        /// <summary>
        /// Ordering key taken from the activity's start time.
        /// </summary>
        public System.DateTime ComparedDateTime
        {
            get
            {
                if(null == MCA || !MCA.start_datetime__v.HasValue)
                {
                    // DateTime.MinValue is the earliest possible value, so an entry with no start
                    // time compares below any entry that has one.
                    return System.DateTime.MinValue;
                }

                return MCA.start_datetime__v.Value; 
            }
        }


        #endregion Notification Ordering Key
    }

    /// <summary>
    /// Holds one engage website visit. The constructor resolves the site and URL, queries the
    /// activity's slide-view lines newest first, keeps the newest line for the date and ordering
    /// key, and turns every line into a "Viewed slide in presentation" string. After that it
    /// fetches the account and builds the title.
    /// </summary>
    public class MCDataHolderForEngage : TortenexObservableObject, IHPMultiChannel
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        #region Constructor

        private MMultiChannelActivity _mca;
        private MAccount _acct;
        private MSite _site;
        private string _url;
        private MMultiChannelActivityLine _latestActivityLine;
        private string _toggleText;

        /// <summary>
        /// Initialized here so PrepareActivityLines can add entries during construction.
        /// </summary>
        private List<string> _engagedActivities = new List<string>();

        public MCDataHolderForEngage(MMultiChannelActivity activity)
        {
            _mca = activity;
            // Runs before PrepareEngagedTitle because the title uses the site name stored in
            // _site.
            GetSite(activity, out _url, out _site);
            // Resolves the engage__v object type of activity lines to its id for the query. If the
            // type is not found, no lines are loaded, so EngagedDateTime is empty,
            // ComparedDateTime is MinValue and EngagedActivities stays empty.
            ObjectType typ = _metadataProvider.GetObjectTypeByApiName("engage__v", "multichannel_activity_line__v", ObjectTypeFilter.Default);
            if (typ != null)
            { 
                // Selects only non-deleted slide_view__v lines of the engage type that belong to
                // this activity.
                string query = $"event_type__v = 'slide_view__v' and multichannel_activity__v = '{_mca.id}' and object_type__v = '{typ.id}' and IsDeleted = 'false'";
                // Results are sorted newest first by LineDateTime. A line without a datetime maps
                // to MinValue and sorts last. The Cast throws if any returned object is not an
                // MMultiChannelActivityLine.
                var lines = DataServiceUtils.GetObjectsByQuery("multichannel_activity_line__v", new HashSet<string>()
                { "name__v", "object_type__v", "multichannel_content_asset__v", "multichannel_content__v", "datetime__v" }, query, null).Cast<MMultiChannelActivityLine>().OrderByDescending(y => LineDateTime(y)).ToList();

                // After the descending sort, index 0 is the newest line. An empty result leaves
                // _latestActivityLine null.
                if (lines.Count > 0) 
                {
                    _latestActivityLine = lines[0];
                }
                // Activity strings are added in the same newest-first order as the lines.
                PrepareActivityLines(lines);
            }
             
            _acct = LookupDataFetcher.DataFetcher.GetMAccount(_mca.account__v);
            PrepareEngagedTitle();
            // Sets the initial label so ToggleText is never null once construction ends.
            DisplayShowDetailMessage();
        }

        /// <summary>
        /// Sort key for the lines. A null line or a missing datetime yields MinValue.
        /// </summary>
        private System.DateTime LineDateTime(MMultiChannelActivityLine line)
        {
            if (null == line || !line.datetime__v.HasValue)
            {
                return System.DateTime.MinValue;
            }

            return line.datetime__v.Value;
        }

        /// <summary>
        /// With the default template "{0} visited {1} website." a name N and a site name S give "N
        /// visited S website.". When no site record was found, S is empty.
        /// </summary>
        private void PrepareEngagedTitle()
        {
            string msg = string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ENGAGE_VISIT_NOTIFICATION_TITLE, MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "{0} visited {1} website."),
                                                                                    HomePageUtils.AccountUserNameDisplay(_acct), (_site != null ? _site.name__v : string.Empty));
            string part1, part2, part3;
            HomePageUtils.SeperateThreeParts(msg, HomePageUtils.AccountUserNameDisplay(_acct), out part1, out part2, out part3);
            EngagedTitlePart1 = part1;
            EngagedTitlePart2 = part2;
            EngagedTitlePart3 = part3;
        }


        #endregion Constructor

        #region Alert Summary Info

        public string EngagedTitlePart1 { get; private set; }
        public string EngagedTitlePart2 { get; private set; }
        public string EngagedTitlePart3 { get; private set; }

        public MMultiChannelActivity GetMultiChannelActivity()
        {
            return _mca;
        }

        public MAccount GetAccount()
        {
            return _acct;
        }
        /// <summary>
        /// Uses the newest slide-view line; with the default label the result reads "Viewed "
        /// followed by that line's local date and time.
        /// </summary>
        public string EngagedDateTime
        {
            get
            {
                if (null == _latestActivityLine || !_latestActivityLine.datetime__v.HasValue)
                {
                    return string.Empty;
                }

                string viewedText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ENGAGE_VIEWED,
                                                                                MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Viewed");
                string dt = HomePageUtils.DisplayDateTimeInLocalFormat(_latestActivityLine.datetime__v);
                return $"{viewedText} {dt}";
            }
        }

        /// <summary>
        /// Value resolved once by GetSite in the constructor; it is an empty string when no URL
        /// source was found.
        /// </summary>
        public string EngagedSite
        {
            get
            {
                return _url;
            }
        }

        /// <summary>
        /// The setter replaces the whole list; PrepareActivityLines adds to whichever list is
        /// current when it runs.
        /// </summary>
        public List<string> EngagedActivities
        {
            get { return _engagedActivities; }
            set { _engagedActivities = value; }
        }

        /// <summary>
        /// DisplayHideDetailMessage and DisplayShowDetailMessage set the same key and default text,
        /// so the label reads the same in both states.
        /// </summary>
        public void DisplayHideDetailMessage()
        {
            ToggleText = MessageManager.getMessageCatalogWithDefault("ACTIVITIES", MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Activities");
        }

        public void DisplayShowDetailMessage()
        {
            ToggleText = MessageManager.getMessageCatalogWithDefault("ACTIVITIES", MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Activities");
        }



        /// <summary>
        /// The setter raises a property change so a bound label refreshes whenever either display
        /// method runs.
        /// </summary>
        public string ToggleText
        {
            get
            {
                return _toggleText;
            }
            set
            {
                _toggleText = value;
                RaisePropertyChanged("ToggleText");
            }
        }
        /// <summary>
        /// Formats one string per line with the template "Viewed {0} in {1} presentation.", where
        /// the slide name goes in {0} and the presentation name in {1}.
        /// </summary>
        private void PrepareActivityLines(List<MMultiChannelActivityLine> lines)
        {
            var msg = MessageManager.getMessageCatalogWithDefault("ENGAGE_SLIDE_PRESENTATION_VIEWED_NOTIFICATION", MessageCatalogConstants.MSG_CAT_MULTICHANNEL,
                                                                      "Viewed {0} in {1} presentation.");
            int count = 0;
            foreach (var line  in lines )
            {
                GetSlideAndPresentation(line, out string slide, out string presentation);
                string act = string.Format(msg, slide, presentation);
                EngagedActivities.Add(act);
                count++;
            }

        }

        /// <summary>
        /// Runs two lookups per line. A record that is not found yields an empty name, so the
        /// formatted text can read "Viewed  in  presentation.".
        /// </summary>
        private void GetSlideAndPresentation(MMultiChannelActivityLine line, out string slide, out string presentation)
        {
            MMultiChannelContent content = DataServiceUtils.GetObjectFromId("multichannel_content__v", line.multichannel_content__v, new HashSet<string>() { "name__v" }, null) as MMultiChannelContent;
            presentation = content == null ? string.Empty : content.name__v;

            MMultiChannelContentAsset asset = DataServiceUtils.GetObjectFromId("multichannel_content_asset__v", line.multichannel_content_asset__v, new HashSet<string>() { "name__v" }, null) as MMultiChannelContentAsset;
            slide = asset == null ? string.Empty : asset.name__v;
        }

        /// <summary>
        /// Checks the site object first. If the site object has a url__v field, the site record
        /// supplies both the URL and the name. Otherwise, if the activity object has url__v, the
        /// activity is fetched again to read its URL, and the site stays null. When neither field
        /// exists, the URL is empty and the site is null.
        /// </summary>
        private void GetSite(MMultiChannelActivity activity, out string url, out MSite site)
        {
            url = string.Empty;
            site = null;
            if(_metadataProvider.GetObjectField("url__v", "site__v", true) != null)
            {
                site = DataServiceUtils.GetObjectFromId("site__v", activity.site__v, new List<string>() { "url__v", "name__v" }, null) as MSite;
                if (site != null)
                {
                    url = site.url__v ?? string.Empty;
                }
            }
            else 
            if (_metadataProvider.GetObjectField("url__v", "multichannel_activity__v", true) != null)
            {
                // In this branch no site record is fetched, so the engaged title gets an empty
                // site name.
                var act = DataServiceUtils.GetObjectFromId("multichannel_activity__v", activity.id, new List<string>() { "url__v", "name__v" }, null) as MMultiChannelActivity;
                if (act != null)
                {
                    url = act.url__v ?? string.Empty;
                }
            }

           
        }
 
        #endregion Alert Summary Info

        #region Notification Ordering Key

        /// <summary>
        /// Engage visits always have normal priority.
        /// </summary>
        public string AlertPriority
        {
            get
            {
                return "normal__v";
            }
        }

        public Microsoft.UI.Xaml.Media.Brush AlertColor => AlertColors.colorNormal;

        /// <summary>
        /// Ordering key taken from the newest slide-view line, or MinValue when there is none or it
        /// has no datetime.
        /// </summary>
        public System.DateTime ComparedDateTime
        {
            get
            {
                if (null == _latestActivityLine || !_latestActivityLine.datetime__v.HasValue)
                {
                    return System.DateTime.MinValue;
                }

                return _latestActivityLine.datetime__v.Value;
            }
        }


        #endregion Notification Ordering Key
    }

    /// <summary>
    /// Groups the events of one sent email. The newest recognized event supplies the title and the
    /// date. Up to five older recognized events become the SubActivities detail rows.
    /// </summary>
    public class MCDataHolderForOpened : TortenexObservableObject, IHPMultiChannel
    {
        #region Constructor

        private MSentEmail _sentEmail;
        private MEmailActivity _latestActivity;
        private List<MCDataHolderForSubActivities> _subActivities = new List<MCDataHolderForSubActivities>();
        private MAccount _acct;
        private string _toggleText;
        /// <summary>
        /// The cap counts the newest event, which is removed afterwards. For example, 8 recognized
        /// events are sorted, cut to 6, and then 5 remain as SubActivities.
        /// </summary>
        private int _maxActivitiesAllowed = 6;

        public MCDataHolderForOpened(MSentEmail sentEmail, List<MEmailActivity> activities)
        {
            _sentEmail = sentEmail;
            // The sent email must be non-null because its account__v is read here.
            _acct = LookupDataFetcher.DataFetcher.GetMAccount(_sentEmail.account__v);
            // Picks the newest event before the title is built, because PrepareOpenedEmailTitle
            // reads _latestActivity.
            PrepareSubActivityDisplayData(activities, out _latestActivity);
            PrepareOpenedEmailTitle(_latestActivity);
            DisplayShowDetailMessage();
        }

        public List<MCDataHolderForSubActivities> SubActivities
        {
            get
            {
                return _subActivities;
            }
            set
            {
                _subActivities = value;
            }
        }

        /// <summary>
        /// Looks up the approved email template on every read. It returns empty when there is no
        /// sent email or the document is not found.
        /// </summary>
        public string OpenedTemplateName
        {
            get
            {
                if (_sentEmail != null)
                {
                    MApprovedDocument doc =
                           DataServiceUtils.GetObjectFromId("approved_document__v", _sentEmail.approved_email_template__v, new HashSet<string>() { "id", "name__v" }, null) as MApprovedDocument;
                    if (doc != null)
                    {
                        return doc.name__v;
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The title text depends on the newest event's type. A null event or an unrecognized type
        /// gives an empty message.
        /// </summary>
        private void PrepareOpenedEmailTitle(MEmailActivity activity)
        {
            string acctName = $"{HomePageUtils.AccountUserNameDisplay(_acct)}";
            string part1, part2, part3;
            HomePageUtils.SeperateThreeParts(PrepareTitleActivityDisplayData(activity, acctName), acctName, out part1, out part2, out part3);
            OpenedEmailTitlePart1 = part1;
            OpenedEmailTitlePart2 = part2;
            OpenedEmailTitlePart3 = part3;
        }

        #endregion Constructor

        #region Alert Summary Info

        public string OpenedEmailTitlePart1 { get; private set; }
        public string OpenedEmailTitlePart2 { get; private set; }
        public string OpenedEmailTitlePart3 { get; private set; }

        public MSentEmail GetSentEmailObj()
        {
            return _sentEmail;
        }

        public MAccount GetAccount()
        {
            return _acct;
        }

        /// <summary>
        /// Unlike the other holders, this returns the local date and time with no leading label.
        /// </summary>
        public string OpenedDateTime
        {
            get
            {
                if (_latestActivity == null)
                {
                    return string.Empty;
                }

                return HomePageUtils.DisplayDateTimeInLocalFormat(_latestActivity.activity_datetime__v);
            }
        }

        public string ToggleText
        {
            get
            {
                return _toggleText;
            }
            set
            {
                _toggleText = value;
                RaisePropertyChanged("ToggleText");
            }
        }
        #endregion Alert Summary Info

        #region Show Hide Detail Message
        /// <summary>
        /// Keeps only the events that PrepareSubActivityDisplayData recognizes, sorts them newest
        /// first, cuts the list to _maxActivitiesAllowed, and moves the first one out as
        /// latestActivity.
        /// </summary>
        private void PrepareSubActivityDisplayData(List<MEmailActivity> activities, out MEmailActivity latestActivity)
        {
            latestActivity = null;

            // A null list leaves latestActivity null and keeps the existing SubActivities list.
            if (activities == null)
            {
                return;
            }

            var tempActivities = new List<MCDataHolderForSubActivities>();
            foreach (var activity in activities)
            {
                if (PrepareSubActivityDisplayData(activity, out SubActivityType type, out string text))
                {
                    tempActivities.Add(new MCDataHolderForSubActivities()
                    {
                        Activity = activity,
                        ActivityType = type,
                        ActivityDesc = text
                    });
                }
            }
            if (tempActivities.Count > 0)
            {
                // The comparer orders by activity_datetime__v ascending, so sorting descending
                // puts the newest event first.
                tempActivities = tempActivities.OrderByDescending(x => x, new MCDataHolderForSubActivitiesComparer()).
                    Take(_maxActivitiesAllowed).ToList();

                // The newest event is removed from the rows so it is not shown both in the title
                // and in the detail list.
                latestActivity = tempActivities[0].Activity;
                tempActivities.RemoveAt(0);
            }

            SubActivities = tempActivities;
        }
        /// <summary>
        /// Builds the title sentence for the newest event. For example, downloaded__v with document
        /// D and name N gives "N downloaded D document.".
        /// </summary>
        private string PrepareTitleActivityDisplayData(MEmailActivity activity, string acctName)
        {
            if (activity == null)
            {
                return string.Empty;
            }

            string text = string.Empty;

            // Only these four event types produce text; any other value returns the empty string.
            switch (activity.event_type__v)
            {
                case "clicked__v":
                    text = string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MULTICHANNEL_APPROVED_EMAIL_CLICKED_NOTIFICATION_TITLE,
                                                                        MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "{0} clicked an email link."),
                                                                        acctName);
                    break;
                case "downloaded__v":
                    text = string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MULTICHANNEL_APPROVED_EMAIL_DOWNLOADED_NOTIFICATION_TITLE,
                                                                        MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "{0} downloaded {1} document."),
                                                                        acctName, activity.vault_doc_name__v);
                    break;
                case "opened__v":
                    text = string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MULTICHANNEL_APPROVED_EMAIL_OPENED_NOTIFICATION_TITLE,
                                                                        MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "{0} opened an email you sent."),
                                                                        acctName);
                    break;
                case "viewed__v":
                    text = string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MULTICHANNEL_APPROVED_EMAIL_VIEWED_NOTIFICATION_TITLE,
                                                                        MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "{0} viewed {1} document."),
                                                                        acctName, activity.vault_doc_name__v);
                    break;
            }
            return text;
        }

        /// <summary>
        /// Returns true only for the four recognized event types, with the description prefixed by
        /// the local event time, as in "&lt;time&gt;: Opened the email.". The prefix is left out
        /// when the formatted time is empty.
        /// </summary>
        private bool PrepareSubActivityDisplayData(MEmailActivity activity, out SubActivityType typ, out string descText)
        {
            descText = string.Empty;
            typ = SubActivityType.Blank;

            if (activity == null)
            {
                return false;
            }

            switch (activity.event_type__v)
            {
                case "clicked__v":
                    typ = SubActivityType.Click;
                    descText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MULTICHANNEL_APPROVED_EMAIL_CLICKED_NOTIFICATION_SUBTITLE,
                                                                        MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Clicked an email link.");
                    break;
                case "downloaded__v":
                    typ = SubActivityType.Download;
                    var msg2 = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MULTICHANNEL_APPROVED_EMAIL_DOWNLOADED_NOTIFICATION_SUBTITLE,
                                                                            MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Downloaded {0} document.");
                    descText = string.Format(msg2, activity.vault_doc_name__v);
                    break;
                case "opened__v":
                    typ = SubActivityType.EmailOpen;
                    descText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MULTICHANNEL_APPROVED_EMAIL_OPENED_NOTIFICATION_SUBTITLE,
                                                                        MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Opened the email.");
                    break;
                case "viewed__v":
                    typ = SubActivityType.View;
                    var msg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MULTICHANNEL_APPROVED_EMAIL_VIEWED_NOTIFICATION_SUBTITLE,
                                                                        MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Viewed {0} document.");
                    descText = string.Format(msg, activity.vault_doc_name__v);
                    break;
            }


            // Filters out unrecognized events, which keep Blank and an empty description, so they
            // never become rows.
            if (!string.IsNullOrEmpty(descText) &&  typ != SubActivityType.Blank)
            {
                var dt = HomePageUtils.DisplayDateTimeInLocalFormat(activity.activity_datetime__v);
                if (!string.IsNullOrEmpty(dt))
                {
                    descText = $"{dt}: {descText}";
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the show-more key and DisplayHideDetailMessage uses the show-less key; both fall
        /// back to "Previous activities".
        /// </summary>
        public void DisplayShowDetailMessage()
        {
            ToggleText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MULTICHANNEL_SHOW_MORE, MessageCatalogConstants.MSG_CAT_MULTICHANNEL,
                                                                     "Previous activities");
        }

        public void DisplayHideDetailMessage()
        {
            ToggleText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MULTICHANNEL_SHOW_LESS, MessageCatalogConstants.MSG_CAT_MULTICHANNEL,
                                                                     "Previous activities");
        }

        #endregion Show Hide Detail Message

        #region Notification Ordering Key

        public string AlertPriority
        {
            get
            {
                return "normal__v";
            }
        }

        public Microsoft.UI.Xaml.Media.Brush AlertColor => AlertColors.colorNormal;

        /// <summary>
        /// Ordering key from the newest recognized event, or MinValue when there is none or it has
        /// no datetime.
        /// </summary>
        public System.DateTime ComparedDateTime
        {
            get
            {
                if (_latestActivity == null || !_latestActivity.activity_datetime__v.HasValue)
                {
                    return System.DateTime.MinValue;
                }

                return _latestActivity.activity_datetime__v.Value;
            }
        }


        #endregion Notification Ordering Key

    }

    /// <summary>
    /// One detail row. The source activity is kept so the comparer can sort rows by its datetime.
    /// </summary>
    public class MCDataHolderForSubActivities
    {
        /// <summary>
        /// Public field rather than property; the comparer reads it directly.
        /// </summary>
        public MEmailActivity Activity;
        public SubActivityType ActivityType { get; set; }
        public string ActivityDesc { get; set; }
    }

    /// <summary>
    /// Compares rows by activity datetime in ascending order. It returns 0 when either row is null
    /// or either datetime is missing.
    /// </summary>
    class MCDataHolderForSubActivitiesComparer : IComparer<MCDataHolderForSubActivities>
    {
        public int Compare(MCDataHolderForSubActivities x, MCDataHolderForSubActivities y)
        {
            if (x == null || y == null)
            {
                return 0;
            }

            if (x.Activity.activity_datetime__v.HasValue == false || y.Activity.activity_datetime__v.HasValue == false)
            {
                return 0;
            }

            return System.DateTime.Compare(x.Activity.activity_datetime__v.Value, y.Activity.activity_datetime__v.Value);
        }
    }

    /// <summary>
    /// Holds one rejected sent email. It is the only holder with urgent priority and colour, and it
    /// orders by the review time.
    /// </summary>
    public class MCDataHolderForRejectedEmail : TortenexObservableObject, IHPMultiChannel
    {

        #region Constructor

        public MCDataHolderForRejectedEmail(MSentEmail sentEmail)
        {
            SentEmail = sentEmail;
            // SentEmail is set first because this lookup and the title both read it, so a null
            // sent email cannot be passed in.
            Account = LookupDataFetcher.DataFetcher.GetMAccount(SentEmail.account__v);
            PrepareRejectedEmailTitle();
        }

        public MSentEmail SentEmail { get; private set; }
        public MAccount Account { get; private set; }

        /// <summary>
        /// Marks rejected emails urgent, while every other holder here reports normal__v.
        /// </summary>
        public string AlertPriority => "urgent__v";

        public Microsoft.UI.Xaml.Media.Brush AlertColor => AlertColors.colorUrgent;

        /// <summary>
        /// Ordering key from the review time, or MinValue when it is missing.
        /// </summary>
        public System.DateTime ComparedDateTime
        {
            get
            {
                if (SentEmail == null || !SentEmail.review_datetime__v.HasValue)
                {
                    return System.DateTime.MinValue;
                }

                return SentEmail.review_datetime__v.Value;
            }
        }

        #endregion Constructor

        #region Alert Summary Info

        public string RejectedEmailTitlePart1 { get; private set; }
        public string RejectedEmailTitlePart2 { get; private set; }
        public string RejectedEmailTitlePart3 { get; private set; }

        /// <summary>
        /// With the default template "Your email to {0} ({1}) was rejected." a name N and address E
        /// give "Your email to N (E) was rejected.". The text is then split around N.
        /// </summary>
        private void PrepareRejectedEmailTitle()
        {
            var msg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVED_EMAIL_REJECTED_NOTIFICATION_TITLE,
                                                                  MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Your email to {0} ({1}) was rejected.");
            string acctName = $"{HomePageUtils.AccountUserNameDisplay(Account)}";
            string fmt = string.Format(msg, acctName, SentEmail.account_email__v);

            string part1, part2, part3;
            HomePageUtils.SeperateThreeParts(fmt, acctName, out part1, out part2, out part3);
            RejectedEmailTitlePart1 = part1;
            RejectedEmailTitlePart2 = part2;
            RejectedEmailTitlePart3 = part3;
        }

        /// <summary>
        /// Recomputed on every read; with the default label it gives "Reviewed " followed by the
        /// review time in local format.
        /// </summary>
        public string ReviewedDateTimeWithLabel
        {
            get
            {
                string dt = HomePageUtils.DisplayDateTimeInLocalFormat(SentEmail.review_datetime__v);
                var text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVED_EMAIL_REVIEWED_NOTIFICATION,
                                                                        MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Reviewed");
                return $"{text} {dt}";
            }
        }

        /// <summary>
        /// Looks up the template document on each read and returns empty when it is not found.
        /// </summary>
        public string EmailTemplate
        {
            get
            {
                MApprovedDocument doc =
                      DataServiceUtils.GetObjectFromId("approved_document__v", SentEmail.approved_email_template__v, new HashSet<string>() { "id", "name__v" }, null) as MApprovedDocument;
                if (doc != null)
                {
                    return doc.name__v;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Passes the record's reject_reason__v through unchanged, so it can be null.
        /// </summary>
        public string Reason
        {
            get
            {
                return SentEmail.reject_reason__v;
            }
        }

        #endregion Alert Summary Info
    }
}
