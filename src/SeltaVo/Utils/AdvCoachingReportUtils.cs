using System;
using SeltaVo.Repository;
using System.Collections.Generic;
using SeltaVo.Model;
using SeltaVo.Navigation;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;

namespace SeltaVo.Utils
{
    /// <summary>
    /// Util for Coaching Report
    /// </summary>
    class AdvCoachingReportUtils
    {
        // The action name of the coaching report's Copy button on the layout.
        public const string COPY_BUTTONFIELD = "copy__v";

        /// <summary>
        /// Resolved from the service locator on every access, so each use gets whatever instance is
        /// currently registered.
        /// </summary>
        private static IMetadataProvider MetadataProvider {
            get { return ServiceLocator.Current.GetInstance<IMetadataProvider>(); }
        }
        /// <summary>
        /// Gets the Coaching Report that need user to review count on home page
        /// </summary>
        /// <returns>number of the unreviewed Coaching Report</returns>
        public static int GetAdvCoachingReportAlertCount()
        {
            // Returns zero without any query when coaching is disabled or its fields are not set
            // up.
            if (!HasAccessRight)
            {
                return 0;
            }

            // A null id means the coaching_report__v record type does not exist for
            // survey_target__v, so there is nothing to count.
            string objectId = MetadataProvider.GetObjectTypeIdByApi("coaching_report__v", "survey_target__v");

            if (objectId == null)
                return 0;

            IDataService ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "survey_target__v";
            ds.SelectFields = new HashSet<string>() { "id" };
                
            string userId = MetadataProvider.GetUserInfo()?.userId;
            // Single quotes are doubled because the ids are spliced into a quoted where clause; an
            // id like a'b becomes a''b.
            string safeObjectId = objectId.Replace("'", "''");
            // With no user info this stays null and the clause compares against an empty quoted
            // value.
            string safeUserId = userId?.Replace("'", "''");
            // Counts only targets where the current user is both the employee and the owner and
            // the report is waiting for employee review.
            ds.WhereClause =
                "object_type__v" + "='" + safeObjectId + "' and " +
                "employee__v" + "='" + safeUserId + "' and " +
                "ownerid__v" + "='" + safeUserId + "' and " +
                "report_status__v" + " = '" + "under_employee_review__v" + "'";
            ds.Execute(true);
            var report = ds.GetSObjects();
            // A null result from the query counts as zero.
            return report?.Count ?? 0;
        }

        /// <summary>
        /// Gets the flag of coaching report access right
        /// </summary>
        /// <returns>true if has access right, false if not.</returns>
        public static bool HasAccessRight
        {
            get
            {
                // Coaching counts as enabled only when the setting is exactly 1; the default 0 or
                // any other value disables it.
                int vsVal = TortenexSettings.GetIntegerWithDefault("enhanced_coaching_mode__v", null, null, 0, "tortenex_settings__v");
                if (vsVal != 1)
                    return false;
                IMetadataProvider mdd = MetadataProvider;
                // Every required field on survey__v and survey_target__v must be visible, and the
                // first missing one returns false.
                if (mdd.GetObjectField("start_date__v", "survey__v", true) == null) return false;
                if (mdd.GetObjectField("end_date__v", "survey__v", true) == null) return false;
                if (mdd.GetObjectField("employee__v", "survey_target__v", true) == null) return false;
                if (mdd.GetObjectField("coach__v", "survey_target__v", true) == null) return false;
                if (mdd.GetObjectField("report_status__v", "survey_target__v", true) == null) return false;
                return true;
            }
        }
        
        /// <summary>
        /// Check whether the button has been added on the layout
        /// </summary>
        public static bool HasButtonOnLayout(string sobjectName, string actionType, string recordTypeId)
        {
            // The button counts as present when the layout describes an action of that type for
            // the object and record type.
            var action = MetadataProvider.GetDescribeLayoutAction(sobjectName, recordTypeId, actionType);
            return (action != null);
		}
    }
}
