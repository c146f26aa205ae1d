/*
 * Loads the outbound target activities for one account within a date range, in two steps. First it
 * loads the account's outbound targets, then the activities that point at any of their ids. Each
 * step goes through DataServiceUtils.GetObjectsByQuery. An empty list is returned early when a
 * needed field is missing or a step finds nothing.
 */
namespace SeltaVo.Repository;

using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Localization;
using SeltaVo.Model;

internal static class RepoOutboundTargetActivities
{
    /// <summary>
    /// Resolved once, when the class is first initialized, and shared by all calls.
    /// </summary>
    private static readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

    public static List<SObject> GetOutboundTargetActivities(string accountId, DateTime startDate, DateTime endDate)
    {
        // Without these three fields the activity, target and account cannot be linked in a query,
        // so nothing is loaded.
        if(!_metadataProvider.DoesFieldExist("outbound_target_activity__v", "outbound_target__v") ||
           !_metadataProvider.DoesFieldExist("outbound_target_activity__v", "created_date__v") ||
           !_metadataProvider.DoesFieldExist("outbound_target__v", "account__v"))
        {
            return new List<SObject>();
        }

        var otWhereClause = $"account__v = '{accountId}'";

        var selectFields = new List<string> { "id", "mobile_id__v" };

        var outboundTargets = DataServiceUtils
            .GetObjectsByQuery("outbound_target__v", selectFields, otWhereClause)
            .OfType<MOutboundTarget>()
            .ToList();
        
        if(outboundTargets.Count == 0)
        {
            return new List<SObject>();
        }
        
        // Collects both the server id and the mobile id of each target, so an activity pointing at
        // either one is matched, and removes empty values and duplicates. For example, targets (a,
        // m) and (b, empty) give a, m, b.
        var outboundTargetIdCondition = StringUtils.ToCommaSeperated(outboundTargets
          .SelectMany(x => new [] {x.id, x.mobile_id__v})
          .Where(id => !string.IsNullOrEmpty(id))
          .Distinct());

        if (string.IsNullOrEmpty(outboundTargetIdCondition))
        {
            return new List<SObject>();
        }

        var startDateStr = LocalizationUtils.convertDatetimeToDB(startDate.ToString(LocalizationUtils.TODBDATETIMEFORMAT, CultureInfo.InvariantCulture));
        var endDateStr = LocalizationUtils.convertDatetimeToDB(endDate.ToString(LocalizationUtils.TODBDATETIMEFORMAT, CultureInfo.InvariantCulture));

        // The range is half-open: an activity created exactly at startDate is included, and one
        // created exactly at endDate is excluded.
        var baseWhereClause = $"outbound_target__v in {outboundTargetIdCondition} AND (created_date__v >= '{startDateStr}' AND created_date__v < '{endDateStr}')";

        var selectedFields = new HashSet<string> { "created_date__v", "outbound_target__v", "attempt_count__v", "outbound_activity_result__v",
            "number_dialed__v", "talk_time__v", "activity_comment__v", "ownerid__v", "created_by__v", "object_type__v" };
        
        return DataServiceUtils.GetObjectsByQuery("outbound_target_activity__v", selectedFields, baseWhereClause).ToList();
    }
}
