/*
 * Loads the current user's CRM-channel survey targets through the data service, each with its
 * account as a parent, and filters them in memory to those the user should see.
 * GetAllAndAlertValidSurveyTargets handles pending and saved targets: it drops coaching reports
 * and targets without an end date or past it, and separately returns the ids close enough to their
 * end date to alert. GetAlertCountAsync counts those ids on a worker thread.
 * GetSubmittedSurveyTargetsForCurrentUser applies the same eligibility rule to submitted and late
 * targets without date checks. EnableUser turns on the user-survey case only when survey_target__v
 * defines the user field.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Constants;
using SeltaVo.Database;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using CommonServiceLocator;

namespace SeltaVo.Repository
{
    public class RepoSurveys
    {
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public static async Task<int> GetAlertCountAsync()
        {
            var alertCount = 0;
            // Runs the synchronous query and filtering on the thread pool and keeps only the alert
            // count.
            await Task.Run(() =>
            {
                var surveys = GetAllAndAlertValidSurveyTargets();
                alertCount = surveys.alertValidSurveyTargetIDs.Count;
            });
            return alertCount;
        }

        public static (List<MSurveyTarget> allValidSurveyTargets, HashSet<string> alertValidSurveyTargetIDs)
            GetAllAndAlertValidSurveyTargets()
        {
            var allValidSurveyTargets = new List<MSurveyTarget>();
            var alertValidSurveyTargetIDs = new HashSet<string>();
            var surveyTargetService = DataServiceFactory.GetInstance();
            surveyTargetService.ObjectName = "survey_target__v";
            surveyTargetService.SelectFields = MetadataProvider.GetQueryFields(SystemObject.SURVEY_TARGET);
            // Selects only pending or saved targets owned by the logged-in user whose channels
            // contain crm__v, matched as a substring by LIKE.
            surveyTargetService.WhereClause = $"{FieldConstants.CHANNELS} LIKE '%crm__v%' " +
                                              $"AND ownerid__v = '{MUser.LoginUser.id}' " +
                                              $"and ({FieldConstants.SURVEY_TARGET_STATUS} = '{SystemConstants.SURVEY_TARGET_STATUS__PENDING}' or {FieldConstants.SURVEY_TARGET_STATUS} = '{SystemConstants.SURVEY_TARGET_STATUS__SAVED}')";
            var accountParent = DataServiceFactory.GetInstance();
            accountParent.ObjectName = SystemObject.ACCOUNT;
            accountParent.SelectFields = new HashSet<string> { ModelConstants.ID, ModelConstants.NAME };
            surveyTargetService.AddParent(FieldConstants.ACCOUNT__V_RELATIONSHIP, accountParent);
            surveyTargetService.Execute();
            // Number of days before the end date at which a target starts to alert.
            var alertThreshold = TortenexSettings.GetIntegerWithDefault("survey_alert_threshold__v");
            // User surveys are matched against this id, while ownership above uses
            // MUser.LoginUser.id.
            var currentUserId = MetadataProvider.GetUserInfo()?.userId;
            var today = UserDateUtils.UserToday;
            foreach (var item in surveyTargetService.GetSObjects().OfType<MSurveyTarget>())
            {
                // A target without an end date is never listed.
                if (!item.end_date__v.HasValue || item.RecordTypeName == SystemConstants.COACHING_REPORT) continue;

                //SF shows surveys only if end date >= current date
                if (today.CompareTo(item.end_date__v.Value) > 0) continue;

                //check user context survey before account, because the account has been overrode to current user when create user survey target. 
                //check account is real account 
                //SF shows surveys only if the survey target has an account that is not one of the special accounts (SAR, General, Anonymous) or is anonymous
                SObject account = null;
                // The account test needs both an account__v value and a joined account parent with
                // an id, so a target whose account row was not joined is dropped unless another
                // test passes.
                if ((EnableUser && item.RecordTypeName == SystemConstants.USER_SURVEY && item.user__v == currentUserId) ||
                    (!String.IsNullOrEmpty(item.account__v) && item.References.TryGetValue(FieldConstants.ACCOUNT__V_RELATIONSHIP, out account) && account.id.IsSomething()) ||
                    item.anonymous_response__v)
                {
                    allValidSurveyTargets.Add(item);

                    //alert-worthy if within X days before end date
                    if (today.CompareTo(item.end_date__v.Value.AddDays(-alertThreshold)) >= 0)
                    {
                        // Example: an end date on the 10th with a threshold of 3 alerts from the
                        // 7th through the 10th; later days were skipped above.
                        alertValidSurveyTargetIDs.Add(item.id);
                    }
                }
            }
            return (allValidSurveyTargets, alertValidSurveyTargetIDs);
        }

        public static List<MSurveyTarget> GetSubmittedSurveyTargetsForCurrentUser()
        {
            // Here the user-survey test compares with the login user id, not with the metadata
            // user info used for pending targets.
            var currentUserId = MUser.LoginUser.id;
            var surveyTargetService = DataServiceFactory.GetInstance();
            surveyTargetService.ObjectName = SystemObject.SURVEY_TARGET;
            surveyTargetService.SelectFields = MetadataProvider.GetQueryFields(SystemObject.SURVEY_TARGET);
            // Selects only submitted or late-submitted targets; no end-date filtering applies to
            // them.
            surveyTargetService.WhereClause = $"{FieldConstants.CHANNELS} LIKE '%crm__v%' " +
                                              $"AND ownerid__v = '{currentUserId}' " +
                                              $"AND ({FieldConstants.SURVEY_TARGET_STATUS} = '{SystemConstants.SURVEY_TARGET_STATUS__SUBMITTED}' or {FieldConstants.SURVEY_TARGET_STATUS} = '{SystemConstants.SURVEY_TARGET_STATUS__LATE_SUBMISSION}')";
            var accountParent = DataServiceFactory.GetInstance();
            accountParent.ObjectName = SystemObject.ACCOUNT;
            accountParent.SelectFields = new HashSet<string> { ModelConstants.ID, ModelConstants.NAME };
            surveyTargetService.AddParent(FieldConstants.ACCOUNT__V_RELATIONSHIP, accountParent);
            surveyTargetService.Execute();
            return surveyTargetService.GetSObjects().OfType<MSurveyTarget>().
                                       Where(surveyTarget => surveyTarget.RecordTypeName != SystemConstants.COACHING_REPORT && 
                                                            //Alert should only be shown if user has an account associated 
                                                            //1. survey target belongs to a user and user is current context user 
                                                            //2. survey target belongs to an account and is not one of the special accounts - General, SRA or Anonymous
                                                            //3. survey target is anonymous - doesn't matter if context user or not
                                                            ((EnableUser && surveyTarget.RecordTypeName == SystemConstants.USER_SURVEY &&
                                                            surveyTarget.user__v == currentUserId) ||
                                                            (!String.IsNullOrEmpty(surveyTarget.account__v) &&
                                                            surveyTarget.References.TryGetValue(FieldConstants.ACCOUNT__V_RELATIONSHIP, out var account)
                                                            && account.id.IsSomething()) ||
                                                            surveyTarget.anonymous_response__v)).
                                       ToList();
        }

        /// <summary>
        /// Re-reads metadata on every access, and the filters above evaluate it once per target.
        /// </summary>
        public static bool EnableUser => MetadataProvider.DoesFieldExist(SystemObject.SURVEY_TARGET, FieldConstants.USER__V);
    }
}
