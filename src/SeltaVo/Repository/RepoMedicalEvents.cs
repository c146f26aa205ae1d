/*
 * Reads medical events, their attendees and accounts from the local data service, and creates the
 * signed-in user's own attendee record on an event. Every method builds a fresh query from
 * DataServiceFactory, sets the object name, select fields and a where clause, executes it, and
 * turns the returned SObjects into model types. Metadata and the current user come from
 * IMetadataProvider, which is resolved through the service locator on each access. Ids may be
 * server ids or longer mobile ids, so several lookups also match mobile_id__v, either through
 * RTSQueryHelper or through their own check for ids longer than 20 characters. AddMyAttendance
 * runs validation rules first and, when any fail, shows the messages in a flyout instead of
 * saving.
 */
using System.Collections.ObjectModel;
using AutoMapper.Internal;
using CommonServiceLocator;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Models;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Utils;
using SeltaVo.Validation;
using SeltaVo.View;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.EM.Event;

namespace SeltaVo.Repository;

class RepoMedicalEvents
    {
        /// <summary>
        /// Resolved from the service locator on every read rather than cached, so each use gets
        /// whatever instance the locator currently returns.
        /// </summary>
        private static IMetadataProvider MetadataProvider
        {
            get { return ServiceLocator.Current.GetInstance<IMetadataProvider>(); }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a single-quoted literal in a where
        /// clause, e.g. O'Neil becomes O''Neil. A null input returns null, which string
        /// interpolation then renders as an empty string.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// No where clause is set, so every medical_event__v record the query yields is returned.
        /// </summary>
        public static List<MMedicalEvent> getMedicalEvents()
        {
            var query = DataServiceFactory.GetInstance();
            query.ObjectName = "medical_event__v";
            query.SelectFields = new HashSet<string>
            {
                "id",
                "name__v",
                "description__v",
                "location__v",
                "start_date__v",
                "end_date__v",
                "start_time_local__v",
                "end_time_local__v",
                "account__v",
                "em_event__v",
                "start_time__v",
                "end_time__v",
                "IsLocked",
                "failed_expense__v",
                "ownerid__v",
                "object_type__v",
                "status__v"
            };

            var userInfo = MetadataProvider.GetUserInfo();
            var crmId = userInfo?.userId;

            var resultList = new List<MMedicalEvent>();
            query.Execute(true);
            foreach (SObject tmpSObj in query.GetSObjects())
            {
                // The as-cast gives null for any record that is not an MMedicalEvent, and that
                // null is still added to the list.
                var medicalEvent = tmpSObj as MMedicalEvent;
                resultList.Add(medicalEvent);
            }
            return resultList;
        }

        /// <summary>
        /// Returns true when at least one event_attendee__v row links the current user to the given
        /// event.
        /// </summary>
        internal static bool IsUserAdded(string medicalEventId)
        {
            var query = DataServiceFactory.GetInstance();
            query.ObjectName = "event_attendee__v";
            query.SelectFields = new HashSet<string>()
            {
                "id"
            };
            var crmId = MetadataProvider.GetUserInfo()?.userId;
            // RTSQueryHelper builds the event match from the id and the medical_event__v and
            // mobile_id__v field names, so the same helper serves every attendee lookup here.
            string idQuery = RTSQueryHelper.GetWhereClauseForRTSId(medicalEventId, "medical_event__v", "medical_event__v", "mobile_id__v");

            // If no user info is available, crmId is null and the clause compares user__v with an
            // empty string.
            query.WhereClause = $"user__v = '{EscapeSqlValue(crmId)}' AND {idQuery}";
            query.Execute(true);
            if (query.GetSObjects().Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns an empty list, not null, when the event has no attendees.
        /// </summary>
        internal static List<MEventAttendee> getEventAttendees(string medicalEventId)
        {
            var attendeeList = new List<MEventAttendee>();
            var query = DataServiceFactory.GetInstance();
            query.ObjectName = "event_attendee__v";
            query.SelectFields = new HashSet<string>()
            {
                "id",
                "signature__v",
                "account__v",
                "person__v",
                "user__v",
                "em_attendee__v",
                "signee__v",
                "attendee__v",
                "walk_in_status__v",
                "first_name__v",
                "last_name__v",
                "medical_event__v",
                "attendee_type__v",
                "signature_datetime__v",
                "event_attendee_status__v",
                "attendee_name__v",
                "attendee_type__v",
                "em_event_speaker__v",
                "meal_opt_in__v"
            };
            query.WhereClause = RTSQueryHelper.GetWhereClauseForRTSId(medicalEventId, "medical_event__v", "medical_event__v", "mobile_id__v");
            query.Execute(true);
            if (query.GetSObjects().Count > 0)
            {
                foreach (SObject tmpSObj in query.GetSObjects())
                {
                    MEventAttendee attendee = tmpSObj as MEventAttendee;
                    attendeeList.Add(attendee);
                }
            }
            return attendeeList;
        }

        /// <summary>
        /// Selects the same attendee fields as getEventAttendees, but also joins the attendee's
        /// account and, where enabled, its child account, so call report code can read those parent
        /// records through the relationship names.
        /// </summary>
        internal static List<MEventAttendee> getEventAttendeesForCallReport(string medicalEventId)
        {
            var fieldsMetaReader = MetadataProvider;

            var query = DataServiceFactory.GetInstance();
            query.ObjectName = "event_attendee__v";
            query.SelectFields = new HashSet<string>()
            {
                "id",
                "signature__v",
                "account__v",
                "person__v",
                "user__v",
                "em_attendee__v",
                "signee__v",
                "attendee__v",
                "walk_in_status__v",
                "first_name__v",
                "last_name__v",
                "medical_event__v",
                "attendee_type__v",
                "signature_datetime__v",
                "event_attendee_status__v",
                "attendee_name__v",
                "attendee_type__v",
                "em_event_speaker__v",
                "meal_opt_in__v"
            };
            query.WhereClause = RTSQueryHelper.GetWhereClauseForRTSId(medicalEventId, "medical_event__v", "medical_event__v", "mobile_id__v");
            // The account join is added only when the org's metadata has the account__v field on
            // event_attendee__v, so the query still runs where it does not.
            if (fieldsMetaReader.DoesFieldExist("event_attendee__v", "account__v"))
            {
                var accountParentDataService = DataServiceFactory.GetInstance();
                accountParentDataService.ObjectName = @"account__v";
                accountParentDataService.SelectFields = RepoCallReports.GetAccountFields();
                query.AddParent("account__vr", accountParentDataService);
            }

            // Needs both the field in metadata and the EnableChildAccount setting. The lookup id
            // is added to the selected fields so it comes back together with the joined child
            // account.
            if (fieldsMetaReader.DoesFieldExist("event_attendee__v", "child_account__v") && TortenexSettings.EnableChildAccount)
            {
                query.SelectFields.UnionWith(new HashSet<string>{"child_account__v"});
                var childAccountParentDataService = DataServiceFactory.GetInstance();
                childAccountParentDataService.ObjectName = @"child_account__v";
                childAccountParentDataService.SelectFields = MChildAccount.ChildAccountFields;
                query.AddParent("child_account__vr", childAccountParentDataService);
            }
            query.Execute(true);
            // Cast throws if any returned record is not an MEventAttendee, unlike the as-casts in
            // the other attendee lookups.
            return query.GetSObjects().Cast<MEventAttendee>().ToList();
        }

        /// <summary>
        /// Uses the same event match as getEventAttendees but selects only id, since only the row
        /// count matters.
        /// </summary>
        internal static bool hasAtLeastOneAttendee(string medicalEventId)
        {
            var query = DataServiceFactory.GetInstance();
            query.ObjectName = "event_attendee__v";
            query.SelectFields = new HashSet<string>()
            {
                "id"
            };
            query.WhereClause = RTSQueryHelper.GetWhereClauseForRTSId(medicalEventId, "medical_event__v", "medical_event__v", "mobile_id__v");
            query.Execute(true);
            if (query.GetSObjects().Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        internal static MMedicalEvent getMedicalEvent(string medicalEventId)
        {
            var query = DataServiceFactory.GetInstance();
            query.ObjectName = "medical_event__v";
            query.SelectFields = new HashSet<string>()
            {
                "id",
                "name__v",
                "description__v",
                "start_date__v",
                "end_date__v",
                "start_time__v",
                "end_time__v",
                "object_type__v",
                "account__v",
                "address__v"
            };
            var escapedId = EscapeSqlValue(medicalEventId);
            // An id longer than 20 characters is treated as a possible mobile id when the field
            // exists. For example, a 36-character id matches on either id or mobile_id__v, while
            // an 18-character id matches id only. A null or empty id falls to the else branch and
            // compares id with an empty string.
            if (!string.IsNullOrEmpty(medicalEventId) && medicalEventId.Length > 20 && MetadataProvider.DoesFieldExist("medical_event__v", "mobile_id__v"))
            {
                query.WhereClause = $"id = '{escapedId}' or mobile_id__v = '{escapedId}'";
            }
            else
            {
                query.WhereClause = "id = '" + escapedId + "'";
            }
            query.Execute(true);
            // Only the first matching record is returned; null means no event matched.
            if (query.GetSObjects().Count > 0)
            {
                return query.GetSObjects()[0] as MMedicalEvent;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// //method is used if medical Event Tap/ Acknowledgment are enabled only then
        /// we reflect medical event icon recordType or object type(Event/Medical Inquiry), else
        /// the normal icon we show in case of RTS subscribed call reports
        /// Please use the method accordingly as it requires RTS subscription check before calling it
        /// </summary>
        /// <returns>boolean to check whether object type Medical_Event__v exists</returns>
        public static bool isMedicalEventRecordTypeAvailable()
        {
            string medicalEventRecordType = RepoCallReports.getMedicalEventRecordType();
            // The medical event record type id is looked up on call2__v with the ser filter; any
            // non-null object type counts as available.
            return MetadataProvider.GetObjectTypeById(medicalEventRecordType, "call2__v", Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.ser)!= null;
        }

        /// <summary>
        /// Nothing is saved unless the builder returns an MEventAttendee and every validation rule
        /// passes. uiElement is needed only to anchor the error flyout.
        /// </summary>
        public static void AddMyAttendance(MMedicalEvent medicalEvent, UIElement uiElement = null)
        {
            // The attendee's object type comes from the event's mapping. Without one, an empty
            // string is used for creation and for the picklist lookup.
            var mapObj = EvtAttendeeRecordtypeHelper.ApplyObjectTypeMappingToEventAttendee(medicalEvent);
            string objectTypeValue = mapObj?.id ?? string.Empty;
            var myAttendance = SObjectBuilder.CreateNewInstance("event_attendee__v", objectTypeValue) as MEventAttendee;
            if (myAttendance != null)
            {
                var metadataService = MetadataProvider;
                myAttendance.medical_event__v = medicalEvent.id;
                myAttendance.IsNew_vod = true;
                // The status gets the picklist entry flagged as default for that object type, and
                // is left unset if no entry is flagged.
                var defaultPickListEntry = metadataService.GetPicklistEntries("event_attendee__v", "event_attendee_status__v", objectTypeValue).ToList().FirstOrDefault(x => x.DefaultValue);
                if (defaultPickListEntry != null)
                {
                    myAttendance.event_attendee_status__v = defaultPickListEntry.Name;
                }
                var userInfo = metadataService.GetUserInfo();
                if (userInfo != null)
                {
                    myAttendance.user__v = userInfo.userId;
                    myAttendance.attendee__v = userInfo.userFullName;
                    myAttendance.attendee_name__v = userInfo.userFullName;
                    myAttendance.attendee_type__v = "user__sys";
                }

                // Validation rules can refer to parent fields through these relationship names.
                // The user parent is a stub carrying only the id.
                var parentRecordTypeMap = new Dictionary<string, SObject>();

                parentRecordTypeMap["medical_event__vr"] = medicalEvent;
                var user = new MUser()
                {
                    id = userInfo.userId
                };
                parentRecordTypeMap["user__vr"] = user;
                //run validation before creating my attendance
                List<ValidationRule> recordTypeRules =
                    RepoValidationRules.GetValidationRules(myAttendance.SObjName, "");
                ObservableCollection<string> errorMessages = new ObservableCollection<string>();
                foreach (var validationRule in recordTypeRules)
                {
                    string error = ValidationHelpers.RunValidationRule(validationRule, myAttendance, parentRecordTypeMap);
                    if (!string.IsNullOrWhiteSpace(error))
                    {
                        errorMessages.Add(error);
                    }
                }

                // Any error blocks the save. Without a uiElement the errors are not shown anywhere
                // and the method simply returns.
                if (errorMessages.Count > 0)
                {

                    //validation failed show error message

                    if (uiElement != null)

                    {

                        // Shows each error string using the app's record error item template and
                        // event validation item style.
                        var attendanceErrorListBox = new ListBox()

                        {

                            ItemsSource = errorMessages,

                            ItemTemplate = Application.Current.Resources["RecordErrorTemplate"] as DataTemplate,

                            ItemContainerStyle = Application.Current.Resources["EventValidationListBoxItemStyle"] as Style

                        };

                        // The flyout is built closed, placed above the given element, and opened
                        // only once its content and target are set.
                        var eventFlyout = new TortenexFlyout()

                        {

                            IsOpen = false,

                            Content = attendanceErrorListBox,

                            Placement = Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Top,

                            PlacementTarget = uiElement as FrameworkElement,

                        };

                        eventFlyout.IsOpen = true;

                    }



                }
                else
                {
                    var eventAttendeeDs = DataServiceFactory.GetInstance();
                    eventAttendeeDs.ObjectName = "event_attendee__v";
                    eventAttendeeDs.SelectFields = new HashSet<string>()
                    {
                        "name__v",
                        "medical_event__v",
                        "attendee__v",
                        "attendee_name__v",
                        "attendee_type__v",
                        "user__v",
                        "event_attendee_status__v",
                        "object_type__v",
                    };
                    // The attendee is saved through a new event_attendee__v data service whose
                    // select fields list the values filled in above.
                    eventAttendeeDs.Save(myAttendance);
                    // Requests an automatic send right after the save, so the new attendee is
                    // queued for sync without further user action.
                    RealTimeSyncUtils.TriggerAutoSend();
                }
            }
        }

        /// <summary>
        /// Returns accounts for the given ids with every query field the metadata lists for
        /// account__v.
        /// </summary>
        public static List<MAccount> GetAccounts(HashSet<string> accountIds)
        {
            var query = DataServiceFactory.GetInstance();
            query.ObjectName = "account__v";
            query.SelectFields = MetadataProvider.GetQueryFields("account__v");
            if (MetadataProvider.GetFieldDefn("account__v", "mobile_id__v", true) != null)
            {
                // If any id is longer than 20 characters, the same list is matched against both id
                // and mobile_id__v. For example, a set holding one 18-character id and one
                // 36-character id matches on either column. Otherwise only id is matched.
                if (accountIds.Any(x => x != null && x.Length > 20)) 
                {
                    string ids = accountIds.ToCommaSeperated();
                    query.WhereClause = $"(id in {ids} OR {"mobile_id__v"} in {ids})";
                }
                else
                    query.WhereClause = "id in " + accountIds.ToCommaSeperated();
            }
            else
            { 
                query.WhereClause = "id in " + accountIds.ToCommaSeperated();
            }
            query.Execute(true);
            // Cast throws if any returned record is not an MAccount.
            return query.GetSObjects().Cast<MAccount>().ToList();
        }
    }
