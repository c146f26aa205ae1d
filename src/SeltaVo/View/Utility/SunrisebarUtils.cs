/*
 * Builds the tab strips (sunrisebars) for account, child account, account plan, home page insights
 * and suggestions pages. Each strip is a TortenexSunrisebar whose DataContext is a VMSunrisebar
 * filled with VMSunrisebarItem headers. GetSunrisebar is the entry point: it reports the requested
 * type to the navigation service, hands out an empty bar for None, and builds account-plan bars on
 * every call. All other types are served from a static cache that holds one bar per type and is
 * emptied by Clear. Helpers pick the account profile override (APO) and KOL HTML reports, and
 * decide whether the stakeholder navigator tab shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MyInsights;
using SeltaVo.ViewModel.OrderManagement;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.Utility
{
    /// <summary>
    /// All members are static, so the cache below is shared across every caller in the process
    /// until Clear runs.
    /// </summary>
    public class SunrisebarUtils
    {
        /// <summary>
        /// Resolved through the service locator on every access rather than held, so each use gets
        /// whatever instance the locator returns at that moment.
        /// </summary>
        private static IMetadataProvider MetadataProvider => CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Keyed by type, record type id and the nullable kol flag; Tuple compares its items
        /// structurally, so a freshly built tuple with equal items finds a stored entry, and two
        /// null record type ids match. The object id is not part of the key.
        /// </summary>
        private static Dictionary<Tuple<CachedSunrisebarType, string, bool?>, TortenexSunrisebar> _cachedSunrisebars = new Dictionary<Tuple<CachedSunrisebarType, string, bool?>, TortenexSunrisebar>();

        /// <summary>
        /// Because objId is not in the cache key, a bar built for one record is handed back for
        /// another record with the same type, record type and kol value. An AccountDetail request
        /// with kol null, and any type no branch below handles, is cached and returned with no
        /// DataContext set.
        /// </summary>
        public static TortenexSunrisebar GetSunrisebar(CachedSunrisebarType type, string recordTypeId = null, string objId = null, bool? kol = null)
        {
            // Runs before every return, including the None case, so the navigation service knows
            // the requested type even when no bar is built.
            SeltaVo.Service.NavigationService.SetCurrentSunrisebarType(type);
            if (type == CachedSunrisebarType.None)
            {
                return new TortenexSunrisebar();
            }

            TortenexSunrisebar sunrisebar = new TortenexSunrisebar();
            // Account plan bars skip the cache entirely, so each call builds a new bar from the
            // given recordTypeId and objId.
            if (type == CachedSunrisebarType.AccountPlanDetail)
            {
                BuildAccountPlanMyInsightsSunrisebar(recordTypeId, ref sunrisebar, objId);
                return sunrisebar;
            }
            if (_cachedSunrisebars.ContainsKey(new Tuple<CachedSunrisebarType, string, bool?>(type, recordTypeId, kol)))
            {
                return _cachedSunrisebars[new Tuple<CachedSunrisebarType, string, bool?>(type, recordTypeId, kol)];
            }

            // Evicts the previous bar of the same type so the cache keeps one entry per type.
            // FirstOrDefault on a dictionary yields a default KeyValuePair whose Key is null when
            // nothing matches. Example: with (AccountDetail, "rt1", true) cached, a request for
            // (AccountDetail, "rt2", true) removes it before adding the new key.
            var oldItem = _cachedSunrisebars.FirstOrDefault(x => x.Key.Item1 == type);
            if (oldItem.Key != null)
            {
                _cachedSunrisebars.Remove(oldItem.Key);
            }

            // The bar is stored before it is filled; the Build methods set its DataContext in
            // place on this same object. If a builder throws, the empty bar stays cached under
            // this key.
            _cachedSunrisebars.Add(new Tuple<CachedSunrisebarType, string, bool?>(type, recordTypeId, kol), sunrisebar);

            // AccountDetail needs a kol value; with kol null none of these branches runs.
            if (type == CachedSunrisebarType.AccountDetail && kol != null)
            {
                BuildAccountDetailSunrisebar(recordTypeId, ref sunrisebar, objId, kol.Value);
            }
            else if (type == CachedSunrisebarType.ChildAccountDetail)
            {
                BuildChildAccountDetailSunrisebar(recordTypeId, ref sunrisebar, objId);
            }
            else if (type == CachedSunrisebarType.HomePageMyInsights)
            {
                BuildHomePageMyInsightsSunrisebar(ref sunrisebar);
            }
            else if (type == CachedSunrisebarType.SuggestionsDetail)
            {
                BuildSuggestionsSunrisebar(ref sunrisebar);
            }
            return sunrisebar;
        }

        /// <summary>
        /// Drops every cached bar, so the next GetSunrisebar call for each type rebuilds from
        /// current settings and metadata.
        /// </summary>
        public static void Clear()
        {
            _cachedSunrisebars.Clear();
        }

        /// <summary>
        /// Gives an empty list for a null account, a non-KOL account, or an object type that
        /// CheckKOLHTML rejects, so callers can concatenate or sort the result without null checks.
        /// </summary>
        private static List<MHTMLReport> GetFilteredKOLReports(MAccount acct)
        {
            if (acct == null || !acct.kol_cda__v || !SeltaVo.ViewModel.Account.KOLProfile.VMKOLProfile.CheckKOLHTML(acct.object_type__v))
                return new List<MHTMLReport>();

            var kolReports = Repository.RepoHTMLReports.GetReportsForType(Repository.HTMLReportTypes.kol_profile__v, acct.object_type__v);
            if (kolReports == null || kolReports.Count == 0)
                return new List<MHTMLReport>();

            // Narrows to reports that name any object record type, without comparing it to the
            // account; only if none do are all reports kept. Example: A with record type "x" and B
            // with none gives [A]; if neither has one, [A, B].
            return kolReports.Any(x => !string.IsNullOrEmpty(x.object_recordtype__v)) ? kolReports.Where(x => !string.IsNullOrEmpty(x.object_recordtype__v)).ToList() : kolReports.ToList();
        }
        /// <summary>
        /// Picks the most recently modified of the filtered KOL reports and wraps it; returns null
        /// when the filter leaves nothing.
        /// </summary>
        public static OrderReport GetDefaultKOLProfileReport(MAccount acct)
        {
            var report = GetFilteredKOLReports(acct).OrderByDescending(x => x.modified_date__v)
                                                    .FirstOrDefault();

            return report != null ? new OrderReport(report) : null;
        }

        /// <summary>
        /// Returns null when the html_report__v object has no describe result, before any report
        /// lookup.
        /// </summary>
        public static OrderReport GetDefaultAccountProfileOverrideReport(string recordTypeId)
        {
            if (MetadataProvider.GetDescribeObjectResult("html_report__v") == null)
                return null;

            // Pre-sorting by name with ordinal comparison fixes tie order: the later
            // OrderByDescending calls are stable, so reports with equal keys keep this name order.
            var applicableReports = Repository.RepoHTMLReports.GetReportsForType(Repository.HTMLReportTypes.account_profile_override__v, recordTypeId).OrderBy(x => x.name__v, StringComparer.Ordinal).ToList();
            MHTMLReport defaultReport = null;
            if (applicableReports != null && applicableReports.Count > 0)
            {
                // When field-level access to the record type filter exists and some report names
                // exactly this record type, only those reports compete, highest
                // application_profile__v first, then newest modified date. Otherwise the newest
                // report of all applicable ones wins.
                if (Utils.HTMLReportsUtils.HasFilterByObjectRecordTypeFLS() && !string.IsNullOrEmpty(recordTypeId) && applicableReports.Any(x => !string.IsNullOrEmpty(x.object_recordtype__v) && recordTypeId == x.object_recordtype__v))
                    defaultReport = applicableReports.Where(x => !string.IsNullOrEmpty(x.object_recordtype__v) && recordTypeId == x.object_recordtype__v).OrderByDescending(x => x.application_profile__v).ThenByDescending(x => x.modified_date__v).FirstOrDefault();
                else
                    defaultReport = applicableReports.OrderByDescending(x => x.modified_date__v).FirstOrDefault();
            }

            if (defaultReport != null)
                return new OrderReport(defaultReport);
            else
                return null;
        }

        /// <summary>
        /// Fills the bar only when a describe page exists for account__v with this record type;
        /// otherwise the bar keeps no DataContext. Tab order depends on whether the timeline is the
        /// default page, then the custom report, hierarchy, sphere of influence and stakeholder
        /// navigator tabs follow in that order.
        /// </summary>
        private static void BuildAccountDetailSunrisebar(string recordTypeId, ref TortenexSunrisebar sunrisebar, string objId, bool kol)
        {
            IMetadataProvider metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
            var accountDescribePage = SeltaVo.View.Metadata.DescribePageBuilder.CreatePageConfig("account__v", recordTypeId);
            if (accountDescribePage != null)
            {
                VMSunrisebar sunrisebarVM = new VMSunrisebar();
                sunrisebar.DataContext = sunrisebarVM;
                bool IsRunningRM = LegacySupport.LegacyApplicationType == LegacyApplicationType.RM;

                // acct can be null here if objId does not resolve. The timeline branch below then
                // treats it as a non-KOL account.
                MAccount acct = Repository.DataServiceUtils.GetObjectFromId("account__v", objId) as SeltaVo.Model.MAccount;
                // Read as a bit mask by the timeline check below and as a whole value by
                // GetApoKolSunrisebarItems.
                int account_over_setting = SeltaVo.Settings.TortenexSettings.GetIntegerWithDefault("default_account_profile__v");
                bool accountOverTimelinePref = SeltaVo.Settings.TortenexSettings.GetIntegerWithDefault("default_kol_profile__v") == 1;
                bool hasOverview = metadataProvider.GetDescribeObjectResult("account_overview_layout__v") != null;
                // RM users get the timeline first when bit value 2 is clear; other users when bit
                // value 1 is set; both also need the overview layout object. Example with the
                // layout present: setting 1 gives true for both, 2 false for both, 3 true only for
                // non-RM, 0 true only for RM.
                bool isTimelineDefaultPreference = IsRunningRM ? ((account_over_setting & 2) == 0 & hasOverview): ((account_over_setting & 1) > 0 & hasOverview);

                // A KOL preference of 1 on a KOL account overrides the timeline default and sends
                // control to the report-first order in the else branch.
                if (isTimelineDefaultPreference && (!accountOverTimelinePref || acct == null || !acct.kol_cda__v))
                {
                    sunrisebarVM.SunrisebarHeaders.Add(new VMSunrisebarItem()
                    {
                        Name = "TimelinePage",
                        Header = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ACCOUNT_TIMELINE, MessageCatalogConstants.MSG_CAT_COMMON, "Timeline"),
                        CommandPath = "AccountSunrisebar.Commandview_timeline__v",
                    });
                    sunrisebarVM.SunrisebarHeaders.Add(new VMSunrisebarItem()
                    {
                        Name = "Detail",
                        Header = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_DETAIL_SUNRISE_BAR, MessageCatalogConstants.MSG_CAT_COMMON, "Detail"),
                        CommandPath = "AccountSunrisebar.Commandview_account_detail__v"
                    });
                    // The command path is built from the action name, so it resolves to
                    // AccountSunrisebar.Commandratings__v.
                    TortenexButton ratingsButton = accountDescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "ratings__v");
                    if (ratingsButton != null)
                    {
                        sunrisebarVM.SunrisebarHeaders.Add(new VMSunrisebarItem()
                        {
                            Name = "Ratings_vod",
                            Header = ratingsButton.DescribeLayoutAction.Label,
                            CommandPath = "AccountSunrisebar.Command" + ratingsButton.DescribeLayoutAction.Name
                        });
                    }

                    // isTimelineDefaultPreference is true on this path, so the APO reports are
                    // included whatever the profile setting value is.
                    foreach (var item in GetApoKolSunrisebarItems(recordTypeId, acct, account_over_setting, IsRunningRM, isTimelineDefaultPreference))
                    {
                        sunrisebarVM.SunrisebarHeaders.Add(item);
                    }
                }
                else
                {
                    // Report-first order: APO and KOL tabs, then Detail, then Timeline when the
                    // overview layout exists, then Ratings.
                    foreach (var item in GetApoKolSunrisebarItems(recordTypeId, acct, account_over_setting, IsRunningRM, isTimelineDefaultPreference))
                    {
                        sunrisebarVM.SunrisebarHeaders.Add(item);
                    }
                    sunrisebarVM.SunrisebarHeaders.Add(new VMSunrisebarItem()
                    {
                        Name = "Detail",
                        Header = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_DETAIL_SUNRISE_BAR, MessageCatalogConstants.MSG_CAT_COMMON, "Detail"),
                        CommandPath = "AccountSunrisebar.Commandview_account_detail__v"
                    });

                    if (hasOverview)
                    {
                        sunrisebarVM.SunrisebarHeaders.Add(new VMSunrisebarItem()
                        {
                            Name = "TimelinePage",
                            Header = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ACCOUNT_TIMELINE, MessageCatalogConstants.MSG_CAT_COMMON, "Timeline"),
                            CommandPath = "AccountSunrisebar.Commandview_timeline__v",
                        });
                    }

                    TortenexButton ratingsButton = accountDescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "ratings__v");

                    if (ratingsButton != null)
                    {
                        sunrisebarVM.SunrisebarHeaders.Add(new VMSunrisebarItem()
                        {
                            Name = "Ratings_vod",
                            Header = ratingsButton.DescribeLayoutAction.Label,
                            CommandPath = "AccountSunrisebar.Command" + ratingsButton.DescribeLayoutAction.Name
                        });
                    }
                }
                // Custom reports need both the layout button and a describe result for
                // html_report__v. Every report shares the button's command and is told apart by
                // the OrderReport in CommandParameter; null entries are skipped.
                TortenexButton customReportsButton = accountDescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "custom_reports__v");
                if (customReportsButton != null && metadataProvider.GetDescribeObjectResult("html_report__v") != null)
                {
                    var reports = Repository.RepoHTMLReports.GetReportsForType(Repository.HTMLReportTypes.account_reports__v, recordTypeId);
                    foreach (var report in Utils.HTMLReportsUtils.SortByXPageOrder(reports))
                    {
                        if (report != null)
                        {
                            sunrisebarVM.SunrisebarHeaders.Add(new VMSunrisebarItem()
                            {
                                Name = report.name__v,
                                Header = report.TranslatedTabName,
                                CommandPath = "AccountSunrisebar.Command" + customReportsButton.DescribeLayoutAction.Name,
                                CommandParameter = new OrderReport(report)
                            });
                        }
                    }
                }
                TortenexButton hierarchyButton = accountDescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "view_hierarchy__v");
                if (hierarchyButton != null)
                {
                    sunrisebarVM.SunrisebarHeaders.Add(new VMSunrisebarItem()
                    {
                        Name = "View_Hierarchy_vod",
                        Header = hierarchyButton.DescribeLayoutAction.Label,
                        CommandPath = "AccountSunrisebar.Command" + hierarchyButton.DescribeLayoutAction.Name
                    });
                }
                TortenexButton sphereInfluenceButton = accountDescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "sphereofinfluence__v");
                if (sphereInfluenceButton != null)
                {
                    sunrisebarVM.SunrisebarHeaders.Add(new VMSunrisebarItem()
                    {
                        Name = "SphereOfInfluence_vod",
                        Header = sphereInfluenceButton.DescribeLayoutAction.Label,
                        CommandPath = "AccountSunrisebar.Command" + sphereInfluenceButton.DescribeLayoutAction.Name
                    });
                }

                // acct may be null here; that fails the account type check whenever the configured
                // type list is non-empty.
                if (ShouldShowStakeholderNavigatorForAccount(accountDescribePage, acct))
                {
                    sunrisebarVM.SunrisebarHeaders.Add(new VMSunrisebarItem()
                    {
                        Name = "stakeholder_navigator_vod",
                        Header = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_STAKEHOLDER_NAVIGATOR_PAGE_NAME_SUNRISE_BAR, MessageCatalogConstants.MSG_CAT_STAKEHOLDER_NAVIGATOR, "Stakeholder Navigator"),
                        CommandPath = "AccountSunrisebar.CommandStakeholderNavigator",
                    });
                }
            }
        }

        /// <summary>
        /// Gives an empty list when html_report__v has no describe result or no reports come back.
        /// If the record type filter is allowed and some report names exactly recordTypeId, only
        /// those are kept; otherwise every returned report is kept.
        /// </summary>
        private static List<MHTMLReport> GetFilteredAPOReports(string recordTypeId)
        {
            if (MetadataProvider.GetDescribeObjectResult("html_report__v") == null)
                return new List<MHTMLReport>();

            var catalogReports = Repository.RepoHTMLReports.GetReportsForType(Repository.HTMLReportTypes.account_profile_override__v, recordTypeId);
            if (catalogReports == null || catalogReports.Count == 0)
                return new List<MHTMLReport>();

            if (Utils.HTMLReportsUtils.HasFilterByObjectRecordTypeFLS() && !string.IsNullOrEmpty(recordTypeId) && catalogReports.Any(x => !string.IsNullOrEmpty(x.object_recordtype__v) && recordTypeId == x.object_recordtype__v))
                return catalogReports.Where(x => !string.IsNullOrEmpty(x.object_recordtype__v) && recordTypeId == x.object_recordtype__v).ToList();
            else
                return catalogReports.ToList();
        }

        /// <summary>
        /// Merges the APO and KOL reports into one tab list in XPage order, so the two kinds can
        /// interleave; each tab's command is chosen by which list its report came from.
        /// </summary>
        public static List<VMSunrisebarItem> GetApoKolSunrisebarItems(string recordTypeId, SeltaVo.Model.MAccount acct, int overSetting, bool isMedicalUser, bool isTimelineDefault)
        {
            // Outside the timeline default, the whole setting value decides, not single bits:
            // medical users need 2 or 3, others 0 or 2. Example: a non-medical user with setting 1
            // and no timeline default gets no APO tabs.
            List<MHTMLReport> apoReports = (isTimelineDefault || (
                    isMedicalUser ? overSetting == 2 || overSetting == 3
                : overSetting == 0 || overSetting == 2))
                ? GetFilteredAPOReports(recordTypeId) 
                : new List<MHTMLReport>();
            List<MHTMLReport> kolReports = GetFilteredKOLReports(acct);
            // Reference equality marks the APO reports, so the tag survives the merged sort
            // without relying on how MHTMLReport defines equality.
            HashSet<MHTMLReport> apoReportsHash = new HashSet<MHTMLReport>(apoReports, ReferenceEqualityComparer.Instance);
            List<MHTMLReport> reportsOrdered = Utils.HTMLReportsUtils.SortByXPageOrder(apoReports.Concat(kolReports)).ToList();
            List<VMSunrisebarItem> reportItems = new List<VMSunrisebarItem>();
            foreach (var report in reportsOrdered)
            {
                bool isApo = apoReportsHash.Contains(report);
                reportItems.Add(new VMSunrisebarItem()
                {
                    Name = report.name__v,
                    Header = report.TranslatedTabName,
                    CommandPath = isApo ? "AccountSunrisebar.Commandviewaccountprofileoverride__v" : "AccountSunrisebar.Commandkolprofile__v",
                    CommandParameter = new OrderReport(report)
                });
            }
            return reportItems;
        }

        /// <summary>
        /// describePage is not consulted. The setting must be exactly "&lt;acct types
        /// key&gt;;;&lt;stakeholder category&gt;", which points at a catalog entry holding a
        /// ";"-separated list of account types. A null acct matches no listed account type.
        /// </summary>
        public static bool ShouldShowStakeholderNavigatorForAccount(DescribePageConfigBase describePage, MAccount acct)
        {
            // Checks run from cheapest to the catalog lookup and return false at the first
            // failure; true needs every check to pass.
            IMetadataProvider metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
            // Both account__v and child_account__v must be readable.
            if (!metadataProvider.HasReadPermission("account__v") || !metadataProvider.HasReadPermission("child_account__v"))
            {
                return false;
            }

            string setting = TortenexSettings.GetSetting("sn_acct_types__v");
            if (string.IsNullOrWhiteSpace(setting))
            {
                return false;
            }

            // Empty pieces are dropped, so "A;;;;B" splits the same as "A;;B" into two parts; a
            // value with no ";;" gives one part and fails the length check.
            string[] settingParts = setting.Split(new string[] {";;"}, StringSplitOptions.RemoveEmptyEntries);
            if (settingParts.Length != 2 || settingParts[0] != MessageCatalogConstants.MSG_STAKEHOLDER_NAVIGATOR_ACCT_TYPES || settingParts[1] != MessageCatalogConstants.MSG_CAT_STAKEHOLDER_NAVIGATOR)
            {
                return false;
            }

            // The empty default makes a missing catalog entry hide the tab.
            string acctTypeApiNames = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_STAKEHOLDER_NAVIGATOR_ACCT_TYPES, MessageCatalogConstants.MSG_CAT_STAKEHOLDER_NAVIGATOR, string.Empty);
            if (string.IsNullOrWhiteSpace(acctTypeApiNames))
            {
                return false;
            }

            // A list made only of separators, such as ";", passes the whitespace check but splits
            // into zero parts, so no type filter applies and the method returns true. Contains is
            // case-sensitive.
            string[] acctTypeApiNameParts = acctTypeApiNames.Split(new string[] { ";" }, System.StringSplitOptions.RemoveEmptyEntries);
            if (acctTypeApiNameParts.Length > 0 && !acctTypeApiNameParts.Contains(acct?.AccountType))
            {
                return false;
            }

            return true;
        }

        public static bool ShouldShowStakeholderNavigatorForAccountPlan(DescribePageConfigBase describePage, MAccountPlan acctPlan)
        {
            // Unlike the account check, this one needs a describe page and a
            // stakeholder_navigator__v button on it, and the plan must point at an account.
            if (describePage == null || acctPlan == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(acctPlan.account__v))
            {
                return false;
            }

            if (describePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "stakeholder_navigator__v") == null)
            {
                return false;
            }

            IMetadataProvider metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
            // Only child_account__v read access is required here, not account__v.
            if (!metadataProvider.HasReadPermission("child_account__v"))
            {
                return false;
            }

            string setting = TortenexSettings.GetSetting("sn_acct_plan_types__v");
            if (string.IsNullOrWhiteSpace(setting))
            {
                return false;
            }

            // Same ";;" pointer format as the account setting, with the account plan type catalog
            // key.
            string[] settingParts = setting.Split(new string[] { ";;" }, StringSplitOptions.RemoveEmptyEntries);
            if (settingParts.Length != 2 || settingParts[0] != MessageCatalogConstants.MSG_STAKEHOLDER_NAVIGATOR_ACCT_PLAN_TYPES || settingParts[1] != MessageCatalogConstants.MSG_CAT_STAKEHOLDER_NAVIGATOR)
            {
                return false;
            }

            string acctPlanTypeApiNames = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_STAKEHOLDER_NAVIGATOR_ACCT_PLAN_TYPES, MessageCatalogConstants.MSG_CAT_STAKEHOLDER_NAVIGATOR, string.Empty);
            if (string.IsNullOrWhiteSpace(acctPlanTypeApiNames))
            {
                return false;
            }

            string[] acctTypeApiNameParts = acctPlanTypeApiNames.Split(new string[] { ";" }, System.StringSplitOptions.RemoveEmptyEntries);
            // The plan's object type id is resolved to its API name; an unknown type gives null,
            // which matches no listed name.
            if (acctTypeApiNameParts.Length > 0 && !acctTypeApiNameParts.Contains(metadataProvider.GetObjectTypeById(acctPlan.object_type__v, "account_plan__v")?.ApiName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Child account bar: Detail, then Ratings and Hierarchy when their buttons exist. The
        /// command paths here are fixed strings rather than built from the action name. No
        /// DataContext is set when no describe page exists.
        /// </summary>
        private static void BuildChildAccountDetailSunrisebar(string recordTypeId, ref TortenexSunrisebar sunrisebar, string objId)
        {
            var accountDescribePage = SeltaVo.View.Metadata.DescribePageBuilder.CreatePageConfig("child_account__v", recordTypeId);
            if (accountDescribePage != null)
            {
                VMSunrisebar sunrisebarVM = new VMSunrisebar();
                sunrisebar.DataContext = sunrisebarVM;
                VMSunrisebarItem detailItem = new VMSunrisebarItem()
                {
                    Name = "Detail",
                    Header = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_DETAIL_SUNRISE_BAR, MessageCatalogConstants.MSG_CAT_COMMON, "Detail"),
                    CommandPath = "AccountSunrisebar.Commandview_account_detail__v"
                };
                sunrisebarVM.SunrisebarHeaders.Add(detailItem);

                TortenexButton ratingsButton = accountDescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "ratings__v");
                if (ratingsButton != null)
                {
                    VMSunrisebarItem ratingsSunrisebarItem = new VMSunrisebarItem()
                    {
                        Name = "Ratings_vod",
                        Header = ratingsButton.DescribeLayoutAction.Label,
                        CommandPath = "AccountSunrisebar.Commandratings__v"
                    };
                    sunrisebarVM.SunrisebarHeaders.Add(ratingsSunrisebarItem);
                }

                TortenexButton hierarchyButton = accountDescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "view_hierarchy__v");
                if (hierarchyButton != null)
                {
                    VMSunrisebarItem hierarchySunrisebarItem = new VMSunrisebarItem()
                    {
                        Name = "View_Hierarchy_vod",
                        Header = hierarchyButton.DescribeLayoutAction.Label,
                        CommandPath = "AccountSunrisebar.Commandview_hierarchy__v"
                    };
                    sunrisebarVM.SunrisebarHeaders.Add(hierarchySunrisebarItem);
                }
            }
        }

        /// <summary>
        /// Tab order is the territory default reports, then Overview, then the static reports.
        /// </summary>
        private static void BuildHomePageMyInsightsSunrisebar(ref TortenexSunrisebar sunrisebar)
        {
            VMSunrisebar sunrisebarVM = new VMSunrisebar();
            sunrisebar.DataContext = sunrisebarVM;
            VMTerritoryInsightsXPage insightsVM = new VMTerritoryInsightsXPage();

            var defaultReports = insightsVM.GetTerritoryInsightsDefaultReports();
            foreach (var defaultReport in defaultReports)
            {
                VMSunrisebarItem item = new VMSunrisebarItem()
                {
                    Name = defaultReport.name__v,
                    Header = defaultReport.TranslatedTabName,
                    CommandPath = "HomePageSunrisebar.CommandMyInsightReport",
                    CommandParameter = new OrderReport(defaultReport)
                };

                sunrisebarVM.SunrisebarHeaders.Add(item);
            }

            var overview = new VMSunrisebarItem()
            {
                Name = "Overview",
                Header = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OVERVIEW_SUNRISE_BAR, MessageCatalogConstants.MSG_CAT_COMMON, "Overview"),
                CommandPath = "HomePageSunrisebar.CommandGoHome"
            };

            sunrisebarVM.SunrisebarHeaders.Add(overview);

            // These entries are used as command parameters directly, not wrapped in OrderReport,
            // and their Name is null when HTMLReport is null.
            var reports = VMTerritoryInsightsXPage.StaticReports;
            if (reports != null && reports.Count > 0)
            {
                foreach (var report in reports)
                {
                    VMSunrisebarItem item = new VMSunrisebarItem()
                    {
                        Name = report.HTMLReport?.name__v,
                        Header = report.Title,
                        CommandPath = "HomePageSunrisebar.CommandMyInsightReport",
                        CommandParameter = report
                    };

                    sunrisebarVM.SunrisebarHeaders.Add(item);
                }
            }
        }

        /// <summary>
        /// One tab per suggestions report in XPage order, with no record type filter. Names come
        /// from the report id, so two reports with the same name__v still get distinct tab names.
        /// </summary>
        private static void BuildSuggestionsSunrisebar(ref TortenexSunrisebar sunrisebar)
        {
            VMSunrisebar sunrisebarVM = new VMSunrisebar();
            sunrisebar.DataContext = sunrisebarVM;

            var reports = Repository.RepoHTMLReports.GetReportsForType(Repository.HTMLReportTypes.suggestions__v, null);
            foreach (var report in Utils.HTMLReportsUtils.SortByXPageOrder(reports))
            {
                VMSunrisebarItem item = new VMSunrisebarItem()
                {
                    Name = $"Report_{report.id}",
                    Header = report.TranslatedTabName,
                    CommandPath = "SuggestionsSunrisebar.CommandMyInsightReport",
                    CommandParameter = new OrderReport(report)
                };

                sunrisebarVM.SunrisebarHeaders.Add(item);
            }
        }

        private static void BuildAccountPlanMyInsightsSunrisebar(string recordTypeId, ref TortenexSunrisebar sunrisebar, string objectId)
        {
            // Shared by both account plan report groups so their tabs share naming and command.
            VMSunrisebarItem CreateReportSunrisebarItem(MHTMLReport report)
            {
                return new VMSunrisebarItem()
                {
                    Name = $"Report_{report.id}",
                    Header = report.TranslatedTabName,
                    CommandPath = "AccountPlanSunrisebar.CommandMyInsightReport",
                    CommandParameter = new OrderReport(report)
                };
            }

            VMSunrisebar sunrisebarVM = new VMSunrisebar();
            sunrisebar.DataContext = sunrisebarVM;

            List<MHTMLReport> accountPlanDefaultReports, accountPlanReports;
            // When account plan reports are not configured, both lists stay empty and only the
            // stakeholder navigator can add tabs.
            if (Repository.RepoHTMLReports.IsAccountPlanReportConfigured)
            {
                accountPlanDefaultReports = Repository.RepoHTMLReports.GetReportsForType(Repository.HTMLReportTypes.account_plan_default__v, recordTypeId);
                accountPlanReports = Repository.RepoHTMLReports.GetReportsForType(Repository.HTMLReportTypes.account_plan__v, recordTypeId);
            }
            else
            {
                accountPlanDefaultReports = new List<MHTMLReport>();
                accountPlanReports = new List<MHTMLReport>();
            }

            foreach (var report in Utils.HTMLReportsUtils.SortByXPageOrder(accountPlanDefaultReports))
            {
                sunrisebarVM.SunrisebarHeaders.Add(CreateReportSunrisebarItem(report));
            }

            DescribePageConfigBase accountPlanDescribePage = SeltaVo.View.Metadata.DescribePageBuilder.CreatePageConfig("account_plan__v", recordTypeId);
            MAccountPlan acctPlan = Repository.DataServiceUtils.GetObjectFromId("account_plan__v", objectId) as MAccountPlan;

            bool hasStakeholderNavigator = ShouldShowStakeholderNavigatorForAccountPlan(accountPlanDescribePage, acctPlan);
            
            // Detail appears only when some other tab exists, so a plan with no reports and no
            // navigator gets an empty bar. The order is default reports, Detail, plan reports,
            // navigator.
            if ((accountPlanDefaultReports.Any() || accountPlanReports.Any()) || hasStakeholderNavigator)
            {
                sunrisebarVM.SunrisebarHeaders.Add(new VMSunrisebarItem()
                {
                    Name = "Detail",
                    Header = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_DETAIL_SUNRISE_BAR, MessageCatalogConstants.MSG_CAT_COMMON, "Detail"),
                    CommandPath = "AccountPlanSunrisebar.CommandGoDetail"
                });
            }

            foreach (var report in Utils.HTMLReportsUtils.SortByXPageOrder(accountPlanReports))
            {
                sunrisebarVM.SunrisebarHeaders.Add(CreateReportSunrisebarItem(report));
            }

            if (hasStakeholderNavigator)
            {
                sunrisebarVM.SunrisebarHeaders.Add(new VMSunrisebarItem()
                {
                    Name = "stakeholder_navigator_vod",
                    Header = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_STAKEHOLDER_NAVIGATOR_PAGE_NAME_SUNRISE_BAR, MessageCatalogConstants.MSG_CAT_STAKEHOLDER_NAVIGATOR, "Stakeholder Navigator"),
                    CommandPath = "AccountPlanSunrisebar.CommandStakeholderNavigator",
                });
            }
        }
    }
}
