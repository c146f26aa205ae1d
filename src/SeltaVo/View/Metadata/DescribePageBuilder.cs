/*
 * Builds the page configuration for an object and keeps it in a static cache, so later requests
 * for the same page reuse the built object. The overloads reduce an object state and an optional
 * country code to a view-mode flag and a country code. The last overload fills in a missing object
 * type and country, builds a colon-joined cache key, and returns any cached entry before it loads
 * the layout. On a cache miss it chooses a page class by object name, sets its view-model type,
 * runs Init and then VerifyConfiguration, and caches the result unless the object is one that must
 * be rebuilt each time. A missing layout is cached as null too, so the same request keeps
 * returning null until the cache is cleared.
 */
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Metadata;
using SeltaVo.Model;
using static SeltaVo.Model.NameConstants;
using SeltaVo.View.Metadata.AccountPartner;
using SeltaVo.View.Metadata.AOC;
using SeltaVo.View.Metadata.AccountPlan;
using SeltaVo.View.Metadata.Address;
using SeltaVo.View.Metadata.Call.CallFollowup;
using SeltaVo.View.Metadata.Call.MedicalDiscussion;
using SeltaVo.View.Metadata.Call;
using SeltaVo.View.Metadata.CallObjectives;
using SeltaVo.View.Metadata.ChildAccount;
using SeltaVo.View.Metadata.Contract;
using SeltaVo.View.Metadata.DocumentedInterest;
using SeltaVo.View.Metadata.EM;
using SeltaVo.View.Metadata.InventoryMonitor;
using SeltaVo.View.Metadata.MCCP;
using SeltaVo.View.Metadata.MedicalEvent;
using SeltaVo.View.Metadata.MedicalInqFF;
using SeltaVo.View.Metadata.MedicalInquiry;
using SeltaVo.View.Metadata.MedicalInsights;
using SeltaVo.View.Metadata.CommercialInsight;
using SeltaVo.View.Metadata.OrderManagement;
using SeltaVo.View.Metadata.OverviewAccountDetail;
using SeltaVo.View.Metadata.Surveys;
using SeltaVo.View.Metadata.TSF;
using SeltaVo.View.Metadata.UserDetail;
using SeltaVo.View.Metadata.TortenexTask;
using SeltaVo.ViewModel.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Metadata
{
    internal static class DescribePageBuilder
    {
        /// <summary>
        /// Keys have the form objectName:objectType:viewMode:countryCode, plus the layout name when
        /// one was passed. A value can be null to record that no layout exists.
        /// </summary>
        private static readonly Dictionary<string, DescribePageConfigBase> _cache = new();
        internal static void ClearCache() => _cache.Clear();

        /// <summary>
        /// Matching is by substring over the whole key. Clearing "account__v" also removes keys for
        /// "child_account__v" and "account_plan__v", and any key whose type, country or layout name
        /// contains the text.
        /// </summary>
        internal static void ClearCache(string objectName)
        {
            foreach (string item in _cache.Where(x=>x.Key.Contains(objectName)).Select(x=>x.Key))
            {
                _cache.Remove(item);
            }
        }

        /// <summary>
        /// These pages cannot be cached as they will display cached requests from past pages
        /// </summary>
        private static readonly List<string> DoNotCacheObjects =
            new List<string>()
            {
                 nameof(event_attendee__v),
                 nameof(Task)
            };

        /// <summary>
        /// The default VIEW state is neither Detail nor ViewPageCheckOutBeforeEdit, so it produces
        /// an edit-mode page for the login user's country.
        /// </summary>
        internal static DescribePageConfigBase CreatePageConfig(string objectName, string objectType, eObjectState state = eObjectState.VIEW)
        {
            return CreatePageConfig(
                objectName: objectName,
                objectType: objectType,
                state: state,
                countryCode: MUser.LoginUser.country_code__v
             );
        }
        /// <summary>
        /// Only Detail and ViewPageCheckOutBeforeEdit give a view-mode page. A null or empty
        /// country code falls back to the login user's country.
        /// </summary>
        internal static DescribePageConfigBase CreatePageConfig(string objectName, string objectType, eObjectState state, string countryCode)
        {
            return CreatePageConfig(
                objectName: objectName,
                objectType: objectType,
                viewMode: state == eObjectState.Detail || state == eObjectState.ViewPageCheckOutBeforeEdit,
                countryCode: string.IsNullOrEmpty(countryCode) ? MUser.LoginUser.country_code__v : countryCode
            );
        }

        /// <summary>
        /// Returns null at once for an empty object name, without reading or writing the cache.
        /// </summary>
        internal static DescribePageConfigBase CreatePageConfig(string objectName, string objectType, bool viewMode, string countryCode = "", global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayout layout = null)
        {
            if (string.IsNullOrEmpty(objectName))
            {
                return null;
            }

            IMetadataProvider metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            // Only a null type is replaced by the provider's default. An empty string skips that
            // lookup and goes straight to the fixed fallback below, as does an empty default.
            objectType ??= metadataProvider.GetDefaultObjectTypeId(objectName);
            if (string.IsNullOrEmpty(objectType))
            {
                objectType = "012000000000000AAA";
            }

            // The fallback to the login user's country applies only when a user id is present.
            // Otherwise the country stays empty and still takes part in the key.
            if (string.IsNullOrWhiteSpace(countryCode) && !string.IsNullOrEmpty(MUser.LoginUser.id))
            {
                countryCode = MUser.LoginUser.country_code__v;
            }

            string[] p = new string[] { objectName, objectType, viewMode.ToString(), countryCode, layout?.Name };
            // Null parts are dropped, but empty strings are kept. Example: "call2__v", type "T1",
            // viewMode false, country "" and no layout give "call2__v:T1:False:". The same inputs
            // with layout "L" give "call2__v:T1:False::L".
            string cacheKey = string.Join(":", p.Where(p => p is not null));
            // The cache is checked before the layout is loaded, so a layout passed in with the
            // same name as a cached one gets the cached page. A cached null is also returned here.
            if (_cache.TryGetValue(cacheKey, out var value))
            {
                return value;
            }

            layout ??= metadataProvider.GetDescribeLayout(objectName, objectType);
            if (layout == null)
            {
                // Storing null means later identical requests return null at the lookup above
                // without asking the provider again.
                _cache[cacheKey] = null;
                return null;
            }

            // Only the account, address and child-account pages get the resolved country code. Any
            // object not listed gets the base page class.
            DescribePageConfigBase describePageConfig = objectName switch
            {
                "account__v" => new DescribeAccountPage(objectName, objectType, layout, viewMode) { CountryCode = countryCode },
                "account_partner__v" => new DescribeAccountPartnerPage(objectName, objectType, layout, viewMode),
                "call2__v" => new DescribeCallPageConfig(objectName, objectType, layout, viewMode),
                "address__v" => new DescribeAddressPage(objectName, objectType, layout, viewMode) { CountryCode = countryCode },
                "medical_inquiry__v" => new DescribeMedicalInqPage(objectName, objectType, layout, viewMode),
                "order__v" => new DescribeOrderPageConfig(objectName, objectType, layout, viewMode),
                "order_line__v" => new DescribeOrderLinePage(objectName, objectType, layout, viewMode),
                "medical_event__v" => new DescribeMedEventPage(objectName, objectType, layout, viewMode),
                "event_attendee__v" => new DescribeEventAttendeePage(objectName, objectType, layout, viewMode),
                "child_account__v" => new DescribeChildAccountPage(objectName, objectType, layout, viewMode) { CountryCode = countryCode },
                "call_objective__v" => new DescribeCallObjectivePage(objectName, objectType, layout, viewMode),
                "tsf__v" => new DescribeTSFPage(objectName, objectType, layout, viewMode),
                "inventory_monitoring__v" => new DescribeInvMonPage(objectName, objectType, layout, viewMode),
                "inventory_monitoring_line__v" => new DescribeInvMonLinePage(objectName, objectType, layout, viewMode),
                nameof(Task) => new DescribeTaskPage(objectName, objectType, layout, viewMode),
                "contract__v" => new DescribeContractPage(objectName, objectType, layout, viewMode),
                "contract_partner__v" => new DescribeContractPartnerPage(objectName, objectType, layout, viewMode),
                "contract_line__v" => new DescribeContractLinePage(objectName, objectType, layout, viewMode),
                "survey_target__v" => new DescribeSurveyTargetPage(objectName, objectType, layout, viewMode),
                "mc_cycle_plan__v" => new DescribeMCCPPage(objectName, objectType, layout, viewMode),
                "content_acknowledgement__v" => new DescribeAOCPage(objectName, objectType, layout, viewMode),
                "user_detail__v" => new DescribeUserDetailPage(objectName, objectType, layout, viewMode),
                "childaccount_tsf__v" => new DescribeChildAccountTSFPage(objectName, objectType, layout, viewMode),
                "medical_discussion__v" => new DescribeMedicalDiscussionPage(objectName, objectType, layout, viewMode),
                "call_followup_template__v" => new DescribeCallFollowupPage(objectName, objectType, layout, viewMode),
                "medical_inquiry_fulfillment__v" => new DescribeMIFPage(objectName, objectType, layout, viewMode),
                "medical_inquiry_fulfillment_response__v" => new DescribeMIFFResponsePage(objectName, objectType, layout, viewMode),
                "account_overview_layout__v" => new DescribeOverviewAccountDetailPage(objectName, objectType, layout, viewMode),
                "sample_inventory__v" => new DescribeSampleInvPage(objectName, objectType, layout, viewMode),
                "medical_insight__v" => new DescribeMedicalInsightPage(objectName, objectType, layout, viewMode),
                "account_plan__v" => new DescribeAccountPlanPage(objectName, objectType, layout, viewMode),
                "documented_interest__v" => new DescribeDocumentedInterestPage(objectName, objectType, layout, viewMode),
                "em_event__v" => new DescribeEMEventPage(objectName, objectType, layout, viewMode),
                "em_event_team_member__v" => new DescribeEMEventTeamMemberPage(objectName, objectType, layout, viewMode),
                "em_event_material__v" => new DescribeEMEventMaterialPage(objectName, objectType, layout, viewMode),
                "em_event_session__v" => new DescribeEMEventSessionPage(objectName, objectType, layout, viewMode),
                "em_event_session_attendee__v" => new DescribeEMEventSessionAttendeePage(objectName, objectType, layout, viewMode),
                "commercial_insight__v" => new DescribeCommercialInsightPage(objectName, objectType, layout, viewMode),
                _ => new DescribePageConfigBase(objectName, objectType, layout, viewMode),
            };

            // The view-model type is set before Init, and VerifyConfiguration runs after it, so
            // both of them see a fully set-up page.
            describePageConfig.DataContextType = ServiceLocator.Current.GetInstance<IViewModelBuilder>().GetViewModelType(objectName);
            describePageConfig.Init();
            describePageConfig.VerifyConfiguration();

            // Pages for listed objects are built again on every call. A null layout is still
            // cached for them above.
            if (!DoNotCacheObjects.Contains(objectName))
            {
                _cache[cacheKey] = describePageConfig;
            }

            return describePageConfig;
        }
    }
}
