/*
 * Loads one remote meeting record by id through a data service query and returns it as
 * MRemoteMeeting. The meeting link field is added to the query only when the field-level check
 * allows it. On no match, a record of another type or any exception, which is logged, the result
 * is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;

namespace SeltaVo.Utils
{
    /// <summary>
    /// Utilities for Tortenex Engage Meetings
    /// </summary>
    public static class EngageMeetingUtils
    {
        /// <summary>
        /// Resolved from the service locator on each access.
        /// </summary>
        private static IMetadataProvider MetadataProvider => CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public static MRemoteMeeting GetRemoteMeeting(string remoteMeetingId)
        {
            MRemoteMeeting result = null;
            try
            {
                IDataService dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "remote_meeting__v";
                dataService.SelectFields = new HashSet<string> { "meeting_id__v", "meeting_name__v", "scheduled__v", "vexternal_id__v", "scheduled_datetime__v", "description__v" };
                
                if (MetadataProvider.CheckFLS("remote_meeting__v", "ms_teams_meeting_link__v", true))
                {
                    dataService.SelectFields.Add("ms_teams_meeting_link__v");
                }

                // Single quotes are doubled so the id can sit inside a quoted literal; a null id
                // stays null.
                string escapedId = remoteMeetingId?.Replace("'", "''");
              
				// Ids longer than 20 characters are matched against both id and mobile_id__v when
				// that field exists; shorter ids match id only.
				if (!string.IsNullOrEmpty(remoteMeetingId) && remoteMeetingId.Length > 20 && MetadataProvider.DoesFieldExist("remote_meeting__v", "mobile_id__v"))
				{
                    // On launch from Perspectives, a localId is being passed in
                    dataService.WhereClause = $"id = '{escapedId}' or mobile_id__v = '{escapedId}'";
                }
				else
				{
                    // remoteMeetingId can be the server id
                    dataService.WhereClause = "id = '" + escapedId + "'";
				}

                dataService.Execute();

                // Only the first returned row is used.
                result = dataService.GetSObjects().FirstOrDefault() as MRemoteMeeting;
            }
            catch (Exception e)
            {
                Logger.WriteException("GetRemoteMeeting", e);
            }

            return result;
        }
    }
}
