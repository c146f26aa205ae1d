/*
 * Static helpers for call objective records. They decide whether the home page objectives widget
 * appears and count objectives that are overdue or nearly due. They build query clauses to load a
 * call's objectives by account, date range and screen state, and link or unlink objectives from a
 * call. They also carry the launching objective through navigation and back to the call report,
 * flag account tactic relations on discussion pages, and check record types, contract partner
 * locks and product restrictions. Metadata and services are fetched from the service locator on
 * each use, and the only shared state is the two cached widget strings.
 */
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.Settings;

namespace SeltaVo.Utils
{
    /// <summary>
    /// Every member is static; apart from the cached widget filter and search text, nothing is kept
    /// between calls.
    /// </summary>
    public class CallObjectiveUtils
    {
        /// <summary>
        /// Key under which PrepareNavigationParameters stores the launching objective view model,
        /// read back by the private IsLaunchedByCallObjective overload.
        /// </summary>
        private const String LaunchedByCallObjective = "LaunchedByCallObjective";
        /// <summary>
        /// Marker in a TSF allowed-products list; in IsProductRestricted its presence in a
        /// non-empty list makes any non-empty product count as restricted.
        /// </summary>
        private const String NO_PRODUCTS = "NO PRODUCTS";
        /// <summary>
        /// Marker that tags navigation parameters as coming from the home page widget, passed
        /// either as the string itself or as a dictionary key.
        /// </summary>
        private const String LaunchedByHomePageWidget = "LaunchedByHomePageWidget";
        
        /// <summary>
        /// A new lookup happens on every access, so nothing is held if the registered instance
        /// changes.
        /// </summary>
        static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();
        static IMetadataDbService MetadataDbService => ServiceLocator.Current.GetInstance<IMetadataDbService>();

        #region Call Objectives Home widget

        /// <summary>
        /// True only when the home layout places call_objectives__v and the call_objective__v
        /// object is described and queryable; a missing description gives false.
        /// </summary>
        public static bool HasCallObjectiveHomeWidget()
        {
            bool isAllowed = false;

            if (MetadataProvider.IsFieldOnViewLayout("vmobile_home_page_layout__v", null, "call_objectives__v"))
            {
                global::Metadata.SeltaVo.Metadata.VaultObject.DescribeObjectResult doCOResult = MetadataProvider.GetDescribeObjectResult("call_objective__v");
                if (doCOResult != null)
                {
                    isAllowed = doCOResult.Queryable;
                }
            }
            return isAllowed;
        }

        /// <summary>
        /// Empty string when the object is not described or its plural label is null.
        /// </summary>
        public static String CallObjectiveLabelPlural()
        {
            return MetadataProvider.GetDescribeObjectResult("call_objective__v")?.LabelPlural ?? string.Empty;
        }

        /// <summary>
        /// In the dictionary case only the key's presence counts and its value is ignored; any
        /// other parameter type gives false.
        /// </summary>
        public static bool IsFromHomePageWidget(object param)
        {
            if (param is string sParam && sParam == LaunchedByHomePageWidget)
                return true;
            if (param is Dictionary<string, object> dParam && dParam.Keys.Contains(LaunchedByHomePageWidget))
                return true;
            return false;
        }

        /// <summary>
        /// Returns the marker that IsFromHomePageWidget recognizes when passed as a plain string
        /// parameter.
        /// </summary>
        public static string SetFromHomePageWidgetParameter()
        {
            return LaunchedByHomePageWidget;
        }
        #endregion

        #region Objective Filter for Widget
        /// <summary>
        /// Kept across visits to the objectives page as shared static state until
        /// ClearCallObjectivesPageCache resets it.
        /// </summary>
        public static string CachedCallObjectiveFilter { get; set; } = null;

        public static string CachedSearchText { get; set; } = null;

        public static void ClearCallObjectivesPageCache()
        {
            CachedCallObjectiveFilter = null;
            CachedSearchText = null;
        }
        #endregion

        /// <summary>
        /// Counts open objectives whose to_date__v has passed or falls within the threshold days
        /// from now. The query drops deleted, completed, template and account-less objectives, and
        /// those whose account record no longer exists. Returns 0 when the threshold setting is
        /// unset or negative.
        /// </summary>
        public static int GetCallObjectiveAlertsNumber()
        {
            int alertsNumber = 0;

            string whereClause = "IsDeleted='false' AND completed_flag__v='false' AND account__v IS NOT NULL AND account__v != '' AND Exists (Select 1 from account__v where id = account__v)";
            // The recurring__v and parent_objective__v conditions are added only when those fields
            // exist on the object. The parent condition is checked only inside the recurring
            // branch, so it needs both fields.
            if (AllFields.Contains("recurring__v"))
            {
                whereClause += " AND recurring__v='false'";
                if (AllFields.Contains("parent_objective__v"))
                {
                    whereClause += " AND parent_objective__v = ''";
                }
            }
            whereClause += TemplateExclusionQuery.AndNotTemplateClause("call_objective__v");

            var callObjectives = DataServiceUtils.GetObjectsByQuery("call_objective__v", AllFields, whereClause, null).Cast<MCallObjective>().ToList();
            if (callObjectives != null && callObjectives.Count > 0)
            {
                // A null threshold turns alert counting off, leaving the count at 0.
                var threshold = GetCallObjectiveAlertThreshold();
                if (threshold != null)
                {
                    // DateTime.Now keeps the time of day, so comparisons with to_date__v include
                    // time.
                    var today = DateTime.Now;
                    alertsNumber = callObjectives.Count(x => IsAlert(x, today, threshold.Value));
                }
            }
            return alertsNumber;
        }

        /// <summary>
        /// Example with days = 3 and now on day 10 at 09:00: a due date on day 8 is an alert
        /// through the overdue branch. Day 13 at 00:00 is an alert because day 13 at 09:00 is
        /// later. Day 15 is not an alert. A null objective or a null due date gives false.
        /// </summary>
        private static bool IsAlert(MCallObjective mco, DateTime compared, int days)
        {
            if (mco is not { to_date__v: not null })
            {
                return false;
            }
            // Overdue objectives are alerts whatever the threshold.
            if (compared > mco.to_date__v)
            {
                return true;
            }

            return compared.AddDays(days) >= mco.to_date__v;
        }

        /// <summary>
        /// Loads objectives for the call's account, plus callLocationId as a second account when it
        /// is given, filtered by date range and by the state-specific call link rules in
        /// ClauseForQueryObjectives.
        /// </summary>
        public static List<MCallObjective> CallObjectivesWithinDateRange(MCall mcall, DateTime date, eObjectState eState, string callLocationId = "")
        {
            return GetCallObjectives(mcall, date, eState, false, callLocationId);
        }

        /// <summary>
        /// A null date becomes DateTime.MinValue, which is what the date-range clause is then built
        /// from.
        /// </summary>
        public static List<MCallObjective> CallObjectivesWithinDateRange(MCall mcall, DateTime? date, eObjectState eState, string callLocationId)
        {
            DateTime tmpDate = date != null ? date.Value : DateTime.MinValue;

            return CallObjectivesWithinDateRange(mcall, tmpDate, eState, callLocationId);
        }

        /// <summary>
        /// Uses call_date__v first and falls back to call_datetime__v. A null call returns an empty
        /// list without querying.
        /// </summary>
        public static List<MCallObjective> CallObjectivesWithinDateRange(MCall mcall, eObjectState eState, string callLocationId = "")
        {
            if (mcall == null) return new List<MCallObjective>();

            var dateTime = mcall.call_date__v.HasValue
                ? new DateTime?(mcall.call_date__v.Value)
                : (mcall.call_datetime__v.HasValue 
                    ? new DateTime?(mcall.call_datetime__v.Value)
                    : null);
            return CallObjectivesWithinDateRange(mcall, dateTime, eState, callLocationId);
        }

        /// <summary>
        /// Ignores date and state. It returns every non-deleted objective for the account(s) that
        /// is linked to this call, completed or not and whatever its date range.
        /// </summary>
        public static List<MCallObjective> AllAssociatedCallObjective(MCall mcall, String callLocationId)
        {
            return GetCallObjectives(mcall, DateTime.MinValue, eObjectState.Edit, true, callLocationId);
        }

        /// <summary>
        /// Returns listA's objectives whose id is not among listB's ids, keeping listA's order. A
        /// null or empty listA gives a new empty list, and a null or empty listB returns listA
        /// itself rather than a copy. When listB has entries, objectives with empty ids are left
        /// out.
        /// </summary>
        public static List<MCallObjective> CallObjectivesExcept(List<MCallObjective> listA, List<MCallObjective> listB)
        {
            List<MCallObjective> mcoList = new List<MCallObjective>();

            if (listA == null || listA.Count == 0) return mcoList;
            if (listB == null || listB.Count == 0) return listA;

            var l1 = listA.Where(x => !string.IsNullOrEmpty(x.id)).Select(x => x.id).ToList();
            var l2 = listB.Where(x => !string.IsNullOrEmpty(x.id)).Select(x => x.id).ToList();
            // Except also collapses duplicate ids, but the final selection still walks listA.
            var l3 = l1.Except(l2).ToList();

            if (l3.Count > 0)
            {
                string ids = l3.ToCommaSeperated();
                mcoList = listA.Where(x => ids.Contains(x.id)).Select(x => x).ToList();
            }

            return mcoList;
        }

        /// <summary>
        /// Completed objectives are filtered after the difference, so even with an empty listB the
        /// result is a new list rather than listA.
        /// </summary>
        public static List<MCallObjective> CallObjectivesNotCompletedExcept(List<MCallObjective> listA, List<MCallObjective> listB)
        {
            return CallObjectivesExcept(listA, listB).FindAll(x => !x.completed_flag__v);
        }

        /// <summary>
        /// Unlinks open objectives that are linked or selected but whose from/to range no longer
        /// covers the call date. For example, a range of day 1 to day 10 and a new date of day 12
        /// clears call2__v, marks the objective changed and deselects it. Nothing is saved here. A
        /// null date or collection does nothing.
        /// </summary>
        public static void DisassociateCallObjectives(IEnumerable<VMCallObjectiveInCallReport> vmcos, DateTime? date)
        {
            if (!date.HasValue || vmcos == null)
            {
                return;
            }
            foreach (var vmco in vmcos)
            {
                var mco = vmco.Objective;
                if (mco == null)
                {
                    continue;
                }
                if (!mco.completed_flag__v)
                {
                    if (mco.HasAssociation || vmco.Selected)
                    {
                        // Only date parts are compared, and a missing bound leaves that side of
                        // the range open.
                        if ((mco.from_date__v.HasValue && mco.from_date__v.Value.Date > date.Value.Date)
                            || (mco.to_date__v.HasValue && mco.to_date__v.Value.Date < date.Value.Date))
                        {
                            mco.call2__v = string.Empty;
                            mco.IsChanged_vod = true;
                            vmco.Selected = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each open, linked objective is changed: recurring children are marked deleted, and all
        /// others get call2__v cleared and are marked changed. Each one is saved immediately.
        /// Completed or unlinked objectives are skipped.
        /// </summary>
        public static void DisassociateCallObjectives(IEnumerable<MCallObjective> mcos)
        {
            if (mcos == null)
            {
                return;
            }
            foreach (MCallObjective mco in mcos)
            {
                if (!(!mco.completed_flag__v && mco.HasAssociation))
                {
                    continue;
                }

                if (mco.IsRecurringChild)
                {
                    mco.IsDeleted = true;
                }
                else
                {
                    mco.call2__v = string.Empty;
                    mco.IsChanged_vod = true;
                }
                // A new data service is made per objective, and the save names only call2__v as
                // its field set.
                IDataService dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "call_objective__v";
                dataService.SelectFields = new HashSet<string> { "call2__v" };
                dataService.Save(mco, null);
            }

        }

        /// <summary>
        /// Registers the objective child under call_objectives__vr. If AddChild did not make it
        /// retrievable, it is inserted straight into the children dictionary with ReferenceField
        /// set to call2__v. The result is whether a child is found under the key at the end, and
        /// null arguments give false.
        /// </summary>
        public static bool AddChildToDataService(IDataService dataSvc, IDataService callObjectiveChild)
        {
            if (dataSvc == null || callObjectiveChild == null)
                return false;

            String key = "call_objectives__vr";
            dataSvc.AddChild(key, callObjectiveChild);

            // The fallback path is the only place ReferenceField is set.
            if (dataSvc.GetChild(key) == null)
            {
                var dict = dataSvc.GetChildren();
                if (dict != null && !dict.ContainsKey(key))
                {
                    callObjectiveChild.ReferenceField = "call2__v";
                    dict.Add(key, callObjectiveChild);
                }
            }
            return dataSvc.GetChild(key) != null;
           
        }

        /// <summary>
        /// True whenever the object is described; unlike HasCallObjectiveHomeWidget, queryability
        /// is not checked.
        /// </summary>
        public static bool IsAllowToShowCallObjectives()
        {
            if (MetadataProvider.GetDescribeObjectResult("call_objective__v") == null)
                return false;
            return true;
        }



        /// <summary>
        /// Builds a new set of field names from metadata on every get, so callers that read it
        /// several times repeat the lookup.
        /// </summary>
        public static HashSet<string> AllFields
        {
            get
            {
                var meta = MetadataProvider;
                var fields = meta.GetObjectFields("call_objective__v");
                HashSet<string> fieldNames = new HashSet<string>();
                foreach (global::Metadata.SeltaVo.Metadata.VaultObject.Field @field in fields)
                {
                    fieldNames.Add(@field.Name);
                }
                return fieldNames;
            }
        }

        /// <summary>
        /// A single-entry dictionary holding the launching objective, which the launched page
        /// receives as its Parameters.
        /// </summary>
        public static Dictionary<string, object> PrepareNavigationParameters(VMCallObjectiveInCallReport vmco)
        {
            return new Dictionary<string, object> { { LaunchedByCallObjective, vmco } };
        }

        /// <summary>
        /// True only when Parameters holds the key with a VMCallObjectiveInCallReport value.
        /// </summary>
        public static bool IsLaunchedByCallObjective(VMBase vmbase)
        {
            if (vmbase == null)
                return false;
            VMCallObjectiveInCallReport vmco = null;
            return IsLaunchedByCallObjective(vmbase.Parameters, out vmco);
        }

        public static bool IsLaunchedByCallObjective(VMBase vmbase, out VMCallObjectiveInCallReport vmco)
        {
            vmco = null;

            if (vmbase == null)
                return false;

            return IsLaunchedByCallObjective(vmbase.Parameters, out vmco);
        }

        /// <summary>
        /// False when the page was not launched from an objective, when saving was asked for and
        /// validation fails, or when no target view model can be built.
        /// </summary>
        public static bool NavigateBackToCallReport(VMBase vmbase, bool doSave)
        {
            if (vmbase == null)
                return false;

            VMCallObjectiveInCallReport vmco = null;
            if (!IsLaunchedByCallObjective(vmbase.Parameters, out vmco))
                return false;

            return NavigateBackToCallReport(vmco, doSave);
        }

        /// <summary>
        /// True when any call discussion or medical discussion of the same call report already uses
        /// the tactic id. An empty id, or a vmBase that is not a VMCallDiscussion, gives false.
        /// </summary>
        public static bool HasAccountTacticAlreadySelected(VMBase vmBase, string accountTacticId)
        {
            if (String.IsNullOrEmpty(accountTacticId))
                return false;

            if (!(vmBase is VMCallDiscussion vmCallDiscussion))
                return false;

            return vmCallDiscussion.CallReport.CallDisucssions.Select(x => x.Model).OfType<MCallDiscussion>().Count(x => accountTacticId.Equals(x.account_tactic__v)) +
                   vmCallDiscussion.CallReport.MedicalDiscussions.Select(x => x.Model).OfType<MMedicalDiscussion>().Count(x => accountTacticId.Equals(x.account_tactic__v)) > 0;
        }
        /// <summary>
        /// Collects the tactic items used by the call's discussions, then makes two passes over the
        /// call's objectives. The first pass sets the discussion's alert flag when an objective
        /// points to item, and gathers tactic ids linked either to item or to a used discussion
        /// tactic. The second pass shows the relation for objectives on a gathered id and clears it
        /// on others still showing it. Returns true if any objective was set or cleared.
        /// </summary>
        public static bool ShowCallObjectiveRelationIndicator(VMBase vmBase, AccountTacticComboBoxItem item, VMCallReport vmCall)
        {
            bool result = false;
            if (!(vmBase is VMCallDiscussion vmCallDiscussion))
                return result;

            List<AccountTacticComboBoxItem> atList = new List<AccountTacticComboBoxItem>();
            foreach (var cd in vmCall.CallDisucssions)
            {
                var cdModel = cd.Model as MCallDiscussion;
                if (cdModel != null && !string.IsNullOrEmpty(cdModel.account_tactic__v))
                {
                    // Every discussion's tactic is looked up in the first discussion's
                    // AccountTactics list, and no match yields null.
                    AccountTacticComboBoxItem tmp = vmCall.CallDisucssions[0].AccountTactics.FirstOrDefault(x => x.Data.id == cdModel.account_tactic__v);
                    // Deduplicated by item reference.
                    if(!atList.Contains(tmp))
                        atList.Add(tmp);
                }
            }
            foreach (VMMedicalDiscussion cd in vmCall.MedicalDiscussions)
            {
                var cdModel = cd.Model as MMedicalDiscussion;
                if (cdModel != null && !string.IsNullOrEmpty(cdModel.account_tactic__v))
                {
                    AccountTacticComboBoxItem tmp = vmCall.MedicalDiscussions[0].AccountTactics.FirstOrDefault(x => x.Data.id == cdModel.account_tactic__v);
                    if (!atList.Contains(tmp))
                        atList.Add(tmp);
                }
            }
            List<string> linkedAccountTacticIds = new List<string>();
            bool displayCOAlert = false;
            // Setting the flag of display CO alert to true if any CO is linked to the selected (which calls this method) account tactic
            foreach (VMCallObjectiveInCallReport co in vmCall.CallObjectives)
            {
                string atID = (co.Model as MCallObjective).account_tactic__v;
                if (!String.IsNullOrEmpty(atID))
                {
                    if (atID == item.Data.id)
                    {
                        displayCOAlert = true;
                        if(!linkedAccountTacticIds.Contains(atID))
                            linkedAccountTacticIds.Add(atID);
                    }
                    // An id also counts as linked when any discussion uses it, even if it is not
                    // item's id.
                    if (atList.FirstOrDefault(x => x.Data.id == atID) != null)
                    {
                        if (!linkedAccountTacticIds.Contains(atID))
                            linkedAccountTacticIds.Add(atID);
                    }
                }
            }
            // The alert reflects only the passed-in item, not tactics from other discussions.
            vmCallDiscussion.ShowAccountTacticCallObjectiveAlert = displayCOAlert;
            // displaying the account tactic name and launch button as a part of setting CO on discussion page
            foreach (VMCallObjectiveInCallReport co in vmCall.CallObjectives)
            {
                string atID = (co.Model as MCallObjective).account_tactic__v;
                if (!String.IsNullOrEmpty(atID))
                {
                    if (linkedAccountTacticIds.Contains(atID))
                    {
                        result = true;
                        // Finds no item when the id came only from the passed-in tactic and no
                        // discussion uses it, in which case the passed-in tactic is used.
                        AccountTacticComboBoxItem relatedAccountTactic = atList.FirstOrDefault(x => x.Data.id == atID) ?? item;
                        co.RelatedToAccountTacticText = relatedAccountTactic.Data.name__v;
                        co.ShowAccountTacticRelation = true;
                        co.LaunchAction.SelectionChangedAction(true);
                    }
                    else if(co.ShowAccountTacticRelation)
                    {
                        result = true;
                        co.RelatedToAccountTacticText = string.Empty;
                        co.ShowAccountTacticRelation = false;
                        co.LaunchAction.SelectionChangedAction(false);
                    }
                }
            }

            return result;
        }
        
        /// <summary>
        /// Resolves the objective's object_type__v id to its API name through metadata; a null
        /// objective or empty type gives false.
        /// </summary>
        public static bool IsCallObjectiveRecordTypeCLM(MCallObjective mco)
        {
            if (mco == null || string.IsNullOrEmpty(mco.object_type__v)) return false;

            String apiName = MetadataProvider.GetObjectTypeApiNameById(mco.object_type__v, "call_objective__v");
            return apiName == "clm__v";
        }

        public static bool IsCallObjectiveRecordTypeContractPartner(MCallObjective mco)
        {
            if (mco == null || string.IsNullOrEmpty(mco.object_type__v)) return false;

            String apiName = MetadataProvider.GetObjectTypeApiNameById(mco.object_type__v, "call_objective__v");
            return apiName == "contract_partner__v";
        }

        public static bool IsCallObjectiveRecordTypeContract(MCallObjective mco)
        {
            if (mco == null || string.IsNullOrEmpty(mco.object_type__v)) return false;

            String apiName = MetadataProvider.GetObjectTypeApiNameById(mco.object_type__v, "call_objective__v");
            return apiName == "contract__v";
        }

        /// <summary>
        /// Standard means any resolved type other than contract, contract partner, CLM and
        /// inventory monitoring.
        /// </summary>
        public static bool IsCallObjectiveStandard(MCallObjective mco)
        {
            if (mco == null || string.IsNullOrEmpty(mco.object_type__v)) return false;

            String apiName = MetadataProvider.GetObjectTypeApiNameById(mco.object_type__v, "call_objective__v");
            return apiName != "contract__v" && apiName != "contract_partner__v" && apiName != "clm__v" && apiName != "inventory_monitoring__v";
        }

        /// <summary>
        /// The setting defaults to -1, and any negative value becomes null, which turns alerts off.
        /// With 0, only due dates at or before now count.
        /// </summary>
        public static int? GetCallObjectiveAlertThreshold()
        {
            int alertThreshold = TortenexSettings.GetIntegerWithDefault("call_objectives_alert_threshold_days__v", string.Empty, string.Empty, -1, "tortenex_settings__v");
            return alertThreshold >= 0 ? alertThreshold : default(int?);
        }

        /// <summary>
        /// First tries the objective_call_record_type__v setting, used only if that API name exists
        /// for call2__v and its id resolves under the WithoutSkips filter. Otherwise it loads the
        /// account and, unless it is do-not-call, takes the default call type for the account's
        /// type. An empty acctId gives an empty string, and other misses give null.
        /// </summary>
        public static string GetDefaultCallRecordTypeIdFromAccountId(string acctId)
        {
            if (String.IsNullOrEmpty(acctId))
                return String.Empty;

            String defaultObjCallRTApiName = TortenexSettings.GetSetting("objective_call_record_type__v", "tortenex_settings__v");
            String objCallRTId = null;

            var meta = MetadataProvider;
            if (!String.IsNullOrEmpty(defaultObjCallRTApiName) && meta.GetObjectTypeByApiName(defaultObjCallRTApiName, "call2__v") != null)
            {
                String defaultObjCallRT = meta.GetObjectTypeIdByApi(defaultObjCallRTApiName, "call2__v");
                if (meta.GetObjectTypeById(defaultObjCallRT, "call2__v", ObjectTypeFilter.WithoutSkips) != null) {
                    objCallRTId = defaultObjCallRT;
                }
            }

            if (String.IsNullOrEmpty(objCallRTId))
            {
                // Only the type and do-not-call fields are loaded, which is all this path reads.
                var account = DataServiceUtils.GetObjectFromId("account__v", acctId, new List<string> { "object_type__v", "do_not_call__v" }, null) as MAccount;
                if (account != null && !account.DoNotCall())
                {
                    if (meta == null)
                        meta = ServiceLocator.Current.GetInstance<IMetadataProvider>();

                    // A null account type is passed on as an empty string.
                    objCallRTId = meta.GetDefaultCallObjectTypeId(account.object_type__v ?? string.Empty);
                }
            }

            return objCallRTId;
        }

        /// <summary>
        /// Locked if any one holds: lock flag set, status activated__v, an acceptance id present or
        /// a signature present. A null partner gives false.
        /// </summary>
        public static bool IsContractPartnerLocked(MContractPartner mcp)
        {
            if (mcp == null)
                return false;
            if (mcp.lock__v || mcp.contract_partner_status__v == "activated__v" || !string.IsNullOrEmpty(mcp.acceptance_id__v) || !string.IsNullOrEmpty(mcp.signature__v))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Acts only on an open objective with a call and a partner. Cancel unlinks and deselects
        /// the objective unless the partner is locked. Save links both partner and objective to the
        /// call id when locked, using an empty string if the call has no id, and otherwise unlinks
        /// and deselects.
        /// </summary>
        public static void ContractPartnerSaveCancelOperation(VMCallObjectiveInCallReport vmco, MContractPartner mcp, bool cancelMode)
        {
            if (vmco is not { Objective.completed_flag__v: false } || vmco.CallReport?.Call == null || mcp == null)
            {
                return;
            }
            if (cancelMode)
            {
                if (!IsContractPartnerLocked(mcp))
                {
                    vmco.Objective.call2__v = String.Empty;
                    vmco.Selected = false;
                }
            }
            else
            {
                if (IsContractPartnerLocked(mcp))
                {
                    mcp.call2__v = vmco.CallReport.Call.id ?? String.Empty;
                    vmco.Objective.call2__v = vmco.CallReport.Call.id ?? String.Empty;
                    vmco.Selected = true;
                    // Completion checks signature_datetime__v and the acceptance id, whereas the
                    // lock check looks at signature__v.
                    if (mcp.signature_datetime__v != null || !string.IsNullOrEmpty(mcp.acceptance_id__v))
                    {
                        vmco.Completed = true;
                    }
                }
                else
                {
                    vmco.Objective.call2__v = String.Empty;
                    vmco.Selected = false;
                }
            }
        }

        /// <summary>
        /// A present key with a value of another type also gives false, with vmco left null.
        /// </summary>
        private static bool IsLaunchedByCallObjective(Dictionary<string, object> parameters, out VMCallObjectiveInCallReport vmco)
        {
            vmco = null;
            if (parameters != null && parameters.Keys.Contains(LaunchedByCallObjective))
            {
                vmco = parameters[LaunchedByCallObjective] as VMCallObjectiveInCallReport;
                return vmco != null;
            }
            return false;
        }

        /// <summary>
        /// With saving, it validates, saves and builds a fresh view-mode view model: a child call
        /// through CreateChildCallVMAfterSave, otherwise through the builder from the call's id and
        /// type. Without saving, it reuses the existing call report view model. A null result skips
        /// navigation and returns false.
        /// </summary>
        private static bool NavigateBackToCallReport(VMCallObjectiveInCallReport vmco, bool doSaveCallReport)
        {
            if (vmco == null || vmco.CallReport == null)
                return false;

            VMBase vmb = null;
            if (doSaveCallReport)
            {
                if (!vmco.CallReport.Validate(false, true))
                {
                    return false;
                }
                // DoSave's outcome is not checked; the new view model is built from the call id
                // afterwards.
                vmco.CallReport.DoSave(false);
                if (vmco.CallReport.IsChildCallMode)
                {
                    vmb = vmco.CallReport.CreateChildCallVMAfterSave(eObjectState.View);
                }
                else
                {
                    var svc = ServiceLocator.Current.GetInstance<IViewModelBuilder>();
                    vmb = svc.CreateInstance(vmco.CallReport.Call.id, "call2__v", vmco.CallReport.Call.object_type__v, eObjectState.View, null);
                }
            }
            else
            {
                vmb = vmco.CallReport;
            }

            if (vmb != null)
            {
                // Tells the launch action it has returned before the navigation stack changes.
                vmco.LaunchAction.AfterLaunchAndBackToCallPage(doSaveCallReport, null);

                var navSvc = ServiceLocator.Current.GetInstance<INavigationService>();
                // Pop is called only when there is history, then the call report is navigated to.
                if (navSvc.GetNavigationHistory().Count > 0)
                {
                    navSvc.Pop();
                }
                
                navSvc.Navigate("call2__v", vmb);
            }
            return vmb != null;
        }
        
        /// <summary>
        /// Gives an empty list for a null call or an empty clause, as when the state is
        /// unsupported.
        /// </summary>
        private static List<MCallObjective> GetCallObjectives(MCall mcall, DateTime date, eObjectState eState, bool getAllAssociated, string callLocationId)
        {
            List<MCallObjective> mcoList = new List<MCallObjective>();
            if (mcall != null)
            {
                string querySQL = getAllAssociated
                    ? ClauseForAllAssociated(mcall, callLocationId)
                    : ClauseForQueryObjectives(mcall, date, eState, callLocationId);
                if (!String.IsNullOrEmpty(querySQL))
                {
                    mcoList = DataServiceUtils.GetObjectsByQuery("call_objective__v", AllFields, querySQL, null).Cast<MCallObjective>().ToList();
                }
            }
            return mcoList;
        }

        /// <summary>
        /// Formats the date with DBDATEFORMAT under the invariant culture. It matches ranges that
        /// include the date at both ends, with blank from or to dates treated as open.
        /// </summary>
        private static string dateRangeClause(DateTime? date)
        {
            DateTime currDate = date != null ? date.Value : DateTime.MinValue;
            string currDateStr = currDate.ToString(SeltaVo.Localization.LocalizationUtils.DBDATEFORMAT, System.Globalization.CultureInfo.InvariantCulture);
            string dateRange = string.Format("((from_date__v <= '{0}' OR from_date__v = '' ) AND (to_date__v >= '{0}' OR to_date__v = ''))", currDateStr);
            return dateRange;
        }

        /// <summary>
        /// Non-deleted objectives for the call's account and optional location account, restricted
        /// by the call-id clause from RTSQueryHelper.
        /// </summary>
        private static string ClauseForAllAssociated(MCall mcall, String callLocationId)
        {
            IList<string> accountIds = new List<string>();
            accountIds.Add(mcall.account__v);
            if (!String.IsNullOrEmpty(callLocationId))
            {
                accountIds.Add(callLocationId);
            }
            var accountInClause = string.Format("IsDeleted = 'false' AND account__v in {0}", accountIds.ToCommaSeperated());
            var callIdWhereClause = RTSQueryHelper.GetWhereClauseForRTSId(mcall.id, "call2__v", "call2__v", "mobile_id__v");
            return accountInClause + " AND " + callIdWhereClause;
        }

        /// <summary>
        /// The account and date-range filter is always applied. What else applies depends on the
        /// state, and the template exclusion text is appended as a trailing clause.
        /// </summary>
        private static string ClauseForQueryObjectives(MCall mcall, DateTime? date, eObjectState eState, String callLocationId)
        {
            string dateRange = dateRangeClause(date);
            string callIdNullClause = "(call2__v = '' or call2__v is null)";
            string completeClause = "completed_flag__v = 'false'";
            var callIdWhereClause = RTSQueryHelper.GetWhereClauseForRTSId(mcall.id, "call2__v", "call2__v", "mobile_id__v");
            IList<string> accountIds = new List<string>();
            accountIds.Add(mcall.account__v);
            if (!String.IsNullOrEmpty(callLocationId))
            {
                accountIds.Add(callLocationId);
            }
            var accountInClause = string.Format("IsDeleted = 'false' AND account__v in {0}", accountIds.ToCommaSeperated());
            var addDateRange = string.Format("({0} AND {1})", accountInClause, dateRange);
            var whereClauseTemplateExclusion = TemplateExclusionQuery.AndNotTemplateClause("call_objective__v");
            // New: only open, unlinked, non-template objectives.
            if (eState == eObjectState.New)
            {
                return string.Format("{0} AND {1} AND {2}{3}", addDateRange, callIdNullClause, completeClause, whereClauseTemplateExclusion);
            }
            else if (eState == eObjectState.Edit || eState == eObjectState.Details)
            {
                return string.Format("{0} AND {1}", addDateRange, callIdWhereClause);
            }
            else if (eState == eObjectState.View)
            {
                return string.Format("{0} AND ({1} OR ({2}{3}))", addDateRange, callIdWhereClause, callIdNullClause, whereClauseTemplateExclusion);
            }
            // Other states give an empty clause, which GetCallObjectives treats as no query.
            return string.Empty;

        }

        /// <summary>
        /// Returns a new comparer each call that orders objective view models by NameVod.
        /// </summary>
        public static IComparer<VMCallObjectiveInCallReport> VMCOcompare()
        {
            return new vmcoComparer();
        }

        private class vmcoComparer : IComparer<SeltaVo.ViewModel.Call.VMCallObjectiveInCallReport>
        {
            public int Compare(SeltaVo.ViewModel.Call.VMCallObjectiveInCallReport x, SeltaVo.ViewModel.Call.VMCallObjectiveInCallReport y)
            {
                // A null item compares equal to anything.
                if (x == null || y == null) return 0;

                // string.Compare is culture-sensitive and puts null names first.
                return string.Compare(x.NameVod, y.NameVod);
            }
        }

        /// <summary>
        /// Returns the first contract with agreement__v true whose call_objective__v matches
        /// parentId, loading only contract_status__v. Any exception yields null.
        /// </summary>
        internal static MContract GetExistingAgreement(string parentId)
        {
            MContract agreement = null;
            try
            {
                IDataService ds = DataServiceFactory.GetInstance();
                ds.ObjectName = "contract__v";
                // Single quotes are doubled for the SQL literal; a null parentId formats as an
                // empty string.
                ds.WhereClause = string.Format("call_objective__v = '{0}' and agreement__v = 'true'", parentId?.Replace("'", "''"));
                ds.SelectFields = new HashSet<string>() { "contract_status__v" };
                ds.Execute(true);

                if (ds.GetSObjects().Count >= 1)
                {
                    agreement = ds.GetSObjects()[0] as MContract;
                }

            }
            catch (Exception)
            {
                // Nothing to do. Returns null.
            }

            return agreement;
        }
        
        /// <summary>
        /// True only when a prerequisite is set and the objective is flagged non-executable.
        /// </summary>
        public static bool CallObjectiveHasIncompletePrerequisite(MCallObjective mco)
        {
            return mco != null && !string.IsNullOrEmpty(mco.prerequisite__v) && mco.non_executable__v;
        }

        /// <summary>
        /// Needs both account and product on the objective. When the product name resolves and is
        /// restricted for the account, it shows an OK message naming both and returns true.
        /// Restriction is checked by product name, not id.
        /// </summary>
        public static bool IsCOProductRestricted(MCallObjective mco)
        {
            if (!String.IsNullOrEmpty(mco.account__v) && !String.IsNullOrEmpty(mco.product__v))
            {
                String prod = MetadataDbService.GetObjectNameFromId("product__v", mco.product__v);

                if (!String.IsNullOrEmpty(prod) && IsProductRestricted(prod, mco.account__v))
                {
                    new TortenexMessageOK(CallReportMessageManager.GetRestrictDetailMessage(GetCOAccountName(mco), prod)).Show();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A product is restricted if it is in the account's restricted_products__v list
        /// (";;"-separated) or is excluded by the allowed list on the account's TSF row. The
        /// territory comes from the first ';' entry of territory__v, with its name found among the
        /// user's territories. Without that, the user's first account territory supplies both API
        /// name and name.
        /// </summary>
        static bool IsProductRestricted(string prod, String accountId)
        {
            if (!String.IsNullOrEmpty(accountId))
            {
                ISet<string> fields = new HashSet<string> { "territory__v", "restricted_products__v", "name__v" };
                MAccount account = DataServiceUtils.GetObjectFromId("account__v", accountId, fields, null) as MAccount;

                if (account != null)
                {
                    ISet<string> restrictedProducts = new HashSet<string>();
                    if (!String.IsNullOrWhiteSpace(account.restricted_products__v))
                    {
                        // Restricted entries are trimmed, while the allowed entries below are
                        // added as split.
                        foreach (string p in account.restricted_products__v.Split(new string[] { ";;" }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            restrictedProducts.Add(p.Trim());
                        }
                    }

                    ISet<string> allowedProducts = new HashSet<string>();
                    string territoryApiName = string.Empty;
                    if (!String.IsNullOrEmpty(account.territory__v))
                    {
                        var terrApiNames = account.territory__v.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        territoryApiName = terrApiNames.FirstOrDefault();
                    }

                    string territoryName = string.Empty;
                    if (String.IsNullOrEmpty(territoryApiName))
                    {
                        var acctTerrs = RepoTerritory.GetAccountTerritoriesForUser(account.id, true);
                        if (acctTerrs.Count > 0)
                        {
                            territoryApiName = acctTerrs[0].ApiName;
                            territoryName = acctTerrs[0].Name;
                        }
                    }
                    else
                    {
                        var allTerritories = RepoTerritory.GetUserTerritories(true);
                        var tmpTerritory = allTerritories.FirstOrDefault(x => x.ApiName == territoryApiName);
                        if (tmpTerritory != null)
                        {
                            territoryName = tmpTerritory.Name;
                        }
                    }

                    MTSF tsf = RepoTSF.GetTSFRow(territoryName, account.id);

                    if (tsf != null && !string.IsNullOrEmpty(tsf.allowed_products__v))
                    {
                        foreach (string p in tsf.allowed_products__v.Split(new string[] { ";;" }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            allowedProducts.Add(p);
                        }
                    }
                    // An empty allowed list or product leaves only the restricted list deciding. A
                    // list holding NO PRODUCTS restricts everything, and otherwise an unlisted
                    // product is restricted. Example: allowed {A, B} restricts C but not A, unless
                    // A is in the restricted list.
                    return !(string.IsNullOrEmpty(prod) || allowedProducts.Count == 0 || (!allowedProducts.Contains(NO_PRODUCTS) && allowedProducts.Contains(prod))) || restrictedProducts.Contains(prod);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the parent account's formatted name. When the parent-display setting is on, the
        /// account is a person account and a primary parent name exists, it returns "name @ parent"
        /// instead. Gives an empty string without a model or account.
        /// </summary>
        internal static string GetCOAccountName(MCallObjective model)
        {
            if (model != null)
            {
                var acct = model.GetParent("account__vr") as MAccount;
                if (acct != null)
                {
                    var acctPrimaryParentName = GetCOPrimaryAccountName(model);
                    if (TortenexSettings.GetBooleanWithDefault("enable_account_parent_display__v", false, "tortenex_settings__v", null) &&
                        !string.IsNullOrEmpty(acctPrimaryParentName) &&
                        acct.ispersonaccount__v)
                    {
                        // Also stores the combined text in the account's DisplayName.
                        return acct.DisplayName = $"{acct.formatted_name__v} @ {acctPrimaryParentName}";
                    }
                    return acct.formatted_name__v;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Formatted name of the account's primary parent through primary_parent__vr; empty if the
        /// model, account or parent is missing.
        /// </summary>
        internal static string GetCOPrimaryAccountName(MCallObjective model)

        {
            if (model != null)
            {
                var acct = model.GetParent("account__vr") as MAccount;

                if (acct != null)
                {
                    var primAcct = acct.GetParent("primary_parent__vr") as MAccount;
                    if (primAcct != null)
                    {
                        return primAcct.formatted_name__v;
                    }
                }
            }
            return string.Empty;
        }
    }
}
