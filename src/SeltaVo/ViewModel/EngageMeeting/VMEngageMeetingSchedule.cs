/*
 * Answers questions about remote-meeting invitation emails for calls. It checks whether
 * invitations can be sent at all and whether each call, or each attendee of a group call, already
 * has a matching sent email. The helpers find attendee calls either by querying child call2__v
 * records or from a call report's attendees. They then query sent_email__v records linked to those
 * calls by id or mobile id, optionally limited to the listed statuses and to emails captured at or
 * after the meeting's scheduled time. Query failures are logged, and an empty or partial list is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Utils;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Metadata;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.ViewModel.EngageMeeting
{
    public class VMEngageMeetingSchedule
    {
        /// <summary>
        /// Statuses that count as a sent invitation when getRemoteMeetingSentEmailsForCall is
        /// called with onlyValidStatus true, which is its default.
        /// </summary>
        public static List<String> ValidSentEmailStatus = new List<String>
            {
                "saved__v",
                "delivered__v",
                "sent__v",
                "scheduled__v",
                "pending__v",
                "group__v"
            };
        public enum MeetingType
        {
            instant = 1,
            scheduled = 2,
            recurring = 3
        }
        private const string SEND_EMAIL_REMOTE_MEETING_REC_TYPE_NAME = "remote_meeting__v";
        MRemoteMeeting _model;
        GetUserInfoResult _userInfo;
        VMCallReport _callReport;
        private static IMetadataProvider MetadataProvider => CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public VMEngageMeetingSchedule()
        {
        }

        /// <summary>
        /// True only if the entry point is allowed, the user can send email, sent_email__v metadata
        /// exists, the entry point has a send-email record type, and at least one email template
        /// exists for it. If any check fails, the result is false.
        /// </summary>
        public static Boolean IsSendInvitationsEnabled(ApprovedEmailEntryPoint entryPoint)
        {
            if (ApprovedEmailUtils.IsEntryPointAllowed(entryPoint) && ApprovedEmailUtils.IsAbleToSendEmail())
            {
                DescribeObjectResult sentEmailObj = MetadataProvider.GetDescribeObjectResult("sent_email__v");
                String recordType = ApprovedEmailUtils.GetSendEmailRecordType(entryPoint);
                if (sentEmailObj != null && recordType != null)
                {
                    ApprovedEmailEntryModule module = new ApprovedEmailEntryModule(entryPoint);
                    List<View.Controls.Email.EmailTemplateSummary> templates = ApprovedEmailUtils.GetAllEmailTemplates(module);
                    if (templates.Count > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static Boolean IsAllInvitationsSent(MCall call, MRemoteMeeting remoteMeeting, List<MCall> attendeeCalls = null)
        {
            // Group-account calls need an invitation for every attendee call. Attendee calls are
            // loaded from the data store only when the caller did not supply them.
            if(call.attendee_type__v == "group_account__v")
            {
                if(attendeeCalls == null)
                {
                    attendeeCalls = GetAllAttendeeCalls(call);
                }
                List<MSentEmail> sentEmails = getRemoteMeetingSentEmailsForCall(attendeeCalls, remoteMeeting);

                if(sentEmails.Count > 0)
                {
                    foreach(MCall attendCall in attendeeCalls)
                    {
                        // This picks the id that emails are matched on. An id longer than 18
                        // characters is used as is; otherwise mobile_id__v is used if set, else
                        // the id. For example, an 18-character id with mobile id "M1" is matched
                        // on "M1".
                        String callId = (attendCall.id.Length > 18) ? attendCall.id : (!string.IsNullOrEmpty(attendCall.mobile_id__v)) ? attendCall.mobile_id__v : attendCall.id;
                        if(!sentEmails.Select(x => x.related_transaction_id__v).Contains(callId))
                        {
                            // One attendee without a matching email makes the whole result false.
                            return false;
                        }
                    }
                    return true;
                }
                // When no sent emails are found at all, the group call counts as not invited.
                return false;
            }
            else
            {
                // Any other attendee type needs just one matching email for the call itself.
                return getRemoteMeetingSentEmailsForCall(new List<MCall>{call}, remoteMeeting).Count > 0;
            }
        }

        public static List<MCall> GetAttendeeCalls(MCall call, bool accountAttendeesOnly)
        {
            var attendCalls = new List<MCall>();
            try
            {
                var dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "call2__v";
                dataService.SelectFields = new HashSet<string>() { "id" };
                // This selects the child calls of the given call. Quotes in the parent id are
                // doubled for the where clause. With accountAttendeesOnly, attendees with an empty
                // account__v are left out.
                dataService.WhereClause = string.Format("isDeleted = 'false' and parent_call__v = '{0}'{1}", call.id?.Replace("'", "''"),
                                                                                 accountAttendeesOnly ? " and account__v <> ''" : string.Empty);

                dataService.Execute(true);

                attendCalls = dataService.GetSObjects().Cast<MCall>().ToList();
                
            }
            catch(Exception e)
            {
                // If the query fails, the error is logged and an empty list is returned.
                Logger.WriteException("GetAttendeeCalls", e);
            }
            return attendCalls;
        }
        public static List<MCall> GetAccountAttendeeCalls(MCall call)
        {
            return GetAttendeeCalls(call, true);
        }
        public static List<MCall> GetAllAttendeeCalls(MCall call)
        {
            return GetAttendeeCalls(call, false);
        }
        /// <summary>
        /// This overload reads the call report in memory and does not query. It keeps attendees
        /// marked Attending that have an attendee call.
        /// </summary>
        public static List<MCall> GetAllAttendeeCalls(VMCallReport call)
        {
            return call.Attendees.Where(x => x.Attending && x.AttendeeCall != null).Select(x => x.AttendeeCall.Call).ToList();
        }

        internal static List<MSentEmail> getRemoteMeetingSentEmailsForCall(List<MCall> calls, MRemoteMeeting remoteMeeting = null, bool onlyValidStatus = true)
        {
            List<MSentEmail> sentEmails = new List<MSentEmail>();

            try
            {
                DescribeObjectResult sentEmailObj = MetadataProvider.GetDescribeObjectResult("sent_email__v");
                if (sentEmailObj != null)
                {
                    // Without sent_email__v metadata or a remote-meeting record type, no query
                    // runs and the result is an empty list.
                    String recordType = ApprovedEmailUtils.GetSendEmailRecordType(ApprovedEmailEntryPoint.RemoteMeeting);
                    if (!String.IsNullOrEmpty(recordType))
                    {
                        IDataService dataService = DataServiceFactory.GetInstance();
                        dataService.ObjectName = "sent_email__v";
                        dataService.SelectFields = new HashSet<string> { "id", "related_transaction_id__v", "created_date__v", "capture_datetime__v", "sent_email_status__v" };

                        HashSet<string> callIDs = new HashSet<string>();

                        // Each call adds its id and, when present, its mobile id. An email stored
                        // against either form then still matches.
                        foreach (MCall call in calls)
                        {
                            callIDs.Add(call.id);
                            if (call.mobile_id__v.IsSomething())
                            {
                                callIDs.Add(call.mobile_id__v);
                            }
                        }


                        StringBuilder sb = new StringBuilder();
                        // The id set is matched against both related_transaction_id__v and
                        // call2__v. The record type's quotes are doubled.
                        sb.Append(string.Format("object_type__v='{0}' AND (related_transaction_id__v IN {1} OR call2__v IN {1})", 
                                                                                recordType.Replace("'", "''"), callIDs.ToCommaSeperated()));

                        if (onlyValidStatus)
                        {
                            sb.Append(string.Format(" AND sent_email_status__v IN {0}", ValidSentEmailStatus.ToCommaSeperated()));
                        }

                        dataService.WhereClause = sb.ToString();
                        dataService.Execute(true);

                        foreach (SObject model in dataService.GetSObjects())
                        {
                            sentEmails.Add((MSentEmail)model);
                        }
                        // The date filter applies only when a meeting with a scheduled datetime is
                        // given. Otherwise every matching email is kept.
                        if(remoteMeeting != null)
                        {
                            if(remoteMeeting.scheduled_datetime__v != null)
                            {
                                sentEmails = sentEmails.Where(x => IsEmailSentBeforeRemoteMeetingScheduledDate(x, remoteMeeting)).ToList();
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // On failure the error is logged and the emails collected so far are returned.
                Logger.WriteException("getSentEmailsForCall", err);
            }

            return sentEmails;
        }
        public static Boolean IsEmailSentBeforeRemoteMeetingScheduledDate(MSentEmail email, MRemoteMeeting remoteMeeting)
        {
            // True when the email's capture time is at or after the meeting's scheduled time. A
            // missing capture time counts as DateTime.MinValue, so such emails are dropped. The
            // scheduled datetime must be set before calling.
            return DateTime.Compare(email.capture_datetime__v ?? DateTime.MinValue, (DateTime)remoteMeeting.scheduled_datetime__v) >= 0;
        }

        public static List<String> getCallsWithInvite(List<MCall> calls, MRemoteMeeting remoteMeeting)
        {
            List<String> result = new List<string>();

            List<MSentEmail> sentEmails = getRemoteMeetingSentEmailsForCall(calls, remoteMeeting);

            foreach(MCall call in calls)
            {
                // This uses the same id choice as IsAllInvitationsSent, so the ids returned are
                // the ones that were matched, not always the call id.
                String callId = (call.id.Length > 18) ? call.id : (!string.IsNullOrEmpty(call.mobile_id__v)) ? call.mobile_id__v : call.id;
                if(sentEmails.Select(x => x.related_transaction_id__v).Contains(callId))
                {
                    result.Add(callId);
                }
            }

            return result;
        }
    }
}
