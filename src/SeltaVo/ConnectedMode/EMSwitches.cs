/*
 * Provides feature checks for event attendees and helpers for EM events, reading metadata through
 * a provider resolved from the service locator on each access. EMSwitches combines field metadata
 * and settings into on/off answers. EMUtils uses two of those answers to decide how attendee
 * queries are filtered and whether the child-account relationship is fetched. EMUtils also shows
 * localized messages and yes/no dialogs, and queries attendee records. It picks event rules with
 * country overrides through FetchEventConfigurationCountry, resolves country codes, truncates
 * field values and decides whether attachments can change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Models.Database;
using CommonServiceLocator;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Settings;

namespace SeltaVo.ConnectedMode
{
    public class EMSwitches
    {
        /// <summary>
        /// Expression-bodied, so each use asks the service locator again; a provider must be
        /// registered before any check that reads metadata runs.
        /// </summary>
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public static bool IsEventManagementBehavior()
        {
            return false;
        }

        public static bool IsEMAttendeeBehavior()
        {
            return false;
        }

        public static bool DisplayLocalTimeIsEnabled()
        {
            var evaluator = new LocalDateTimeFeatureStateEvaluator();
            return evaluator.FeatureIsEnabled();
        }

        public static bool IsEventChildAccountEnabled()
        {
            if(IsEventManagementBehavior())
            {
                return false;
            }

            var metadata = MetadataProvider;

            // If there is an admin setting then use it first. 
            // Otherwise use system setting for the child account field. If the field is present then the feature is enabled but the admin setting can disable it.
            var childAccountField = metadata.GetObjectField("child_account__v",
                MObjectDefs.event_attendee, true);
            // A missing or read-only child_account__v field on event attendees turns the feature
            // off before any setting is read.
            if (childAccountField == null || !childAccountField.Editable)
            {
                return false;
            }
            
            // source__v must also exist on view__v. The feature is on only when that holds and the
            // EnableChildAccount setting is true, so either one being false gives false.
            var hasSourceFields = metadata.DoesFieldExist<view__v>("source__v");

            return TortenexSettings.EnableChildAccount &&
                   hasSourceFields; // we expect to find this so check it directly

            // NOTE: We will ignore whether the page layout contains the child_account__v field. The attendee will always be able to search for a child. The page layout could contain it later on making it visible.
        }

        public static bool IsAccountParentDisplayEnabled()
        {
            // Reads the flag from the settings object, giving false when it is absent.
            return TortenexSettings.GetBooleanWithDefault("enable_account_parent_display__v", false, MObjectDefs.tortenex_settings);
        }
    }
    
        internal class EMUtils
        {
            private static Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();

            /// <summary>
            /// Each message comes from the common catalog, with the English text used when the
            /// entry is missing.
            /// </summary>
            public static string UnableToLoadPageMsg() => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_UNABLE_TO_LOAD_PAGE, MessageCatalogConstants.MSG_CAT_COMMON, "Unable to load page");
            public static string ReconnectToInternetMessage() => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.RECONNECT, MessageCatalogConstants.MSG_CAT_COMMON, "Please reconnect to the internet");
            public static string InternetConnectionRequiredMsg() => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_EM_CONNECTION_REQUIRED, MessageCatalogConstants.MSG_CAT_COMMON, "This action requires an internet connection");

            public static void ShowFullPageMessage(string message)
            {
                // A null or empty message shows no dialog; otherwise the text appears in a warning
                // dialog with an empty title.
                if (string.IsNullOrEmpty(message))
                    return;

                new ViewModel.ScrollableDialogBox(string.Empty, message).ShowWarning();
            }

            public async static Task<bool> AskForYesNoConfirmationPopup(string message)
            {
                // No message means nothing to confirm, so the call answers yes without showing a
                // dialog; otherwise it awaits the user's choice from the yes/no dialog.
                if (string.IsNullOrEmpty(message))
                    return true;

                var yesTxt = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_YES, MessageCatalogConstants.MSG_CAT_COMMON, "Yes");
                var noTxt = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_COMMON_NO, MessageCatalogConstants.MSG_CAT_COMMON, "No");
                var dialog = new View.Controls.ConnectedMode.AskQuestionReturnAnswer(message, yesTxt, noTxt);
                return await dialog.ShowAndWaitForResponse();
            }

            /// <summary>
            /// Queries the attendees of one medical event whose status is neither signed nor
            /// rejected, checking both spellings of each status, with every attendee field
            /// selected; an empty id gives an empty list without a query.
            /// </summary>
            public static List<MEventAttendee> GetEventAttendeesThatAreNotSigned(string medicalEventId)
            {
                if (string.IsNullOrEmpty(medicalEventId))
                    return new List<MEventAttendee>();

                var factory = Repository.DataServiceFactory.GetInstance();

                factory.ObjectName = MObjectDefs.event_attendee;

                factory.SelectFields = new HashSet<string>(MetadataProvider.GetObjectFields(MObjectDefs.event_attendee).Select(x => x.Name));

                var medicalEventWhere = Utils.RTSQueryHelper.GetWhereClauseForRTSId(medicalEventId,
                    "medical_event__v",
                    "medical_event__v");
                var notSignedWhere = "(status__v != 'Signed_vod' AND status__v != 'Signed_vod__c')";
                var notRejectedWhere = "(status__v != 'Rejected_vod' AND status__v != 'Rejected_vod__c')";
                // The three parts are joined with AND, giving the event clause AND (status__v !=
                // 'Signed_vod' AND status__v != 'Signed_vod__c') AND the matching rejected pair,
                // so an attendee with either signed or either rejected value is left out.
                factory.WhereClause = medicalEventWhere + " AND " + notSignedWhere + " AND " + notRejectedWhere;


                // The object name, fields and where clause must all be set before Execute, and
                // results are read only after it; each row is cast to MEventAttendee.
                factory.Execute();

                return factory.GetSObjects().Cast<MEventAttendee>().ToList();
            }

            /// <summary>
            /// Reads the attendees of a medical event that are not deleted, optionally without the
            /// signature field; it returns an empty list for an empty id or a null query result.
            /// </summary>
            public static List<MEventAttendee> GetEventAttendeesOfMedicalEventFromLocalDB(string medicalEventId, bool excludeSignature = false)
            {
                if(string.IsNullOrEmpty(medicalEventId))
                    return new List<MEventAttendee>();

                var whereWithoutDelete = Utils.RTSQueryHelper.GetWhereClauseForRTSId(medicalEventId,
                    "medical_event__v", "medical_event__v");

                var where = whereWithoutDelete + " AND IsDeleted = 'false'";

                if (EMSwitches.IsEventManagementBehavior())
                {
                    // for w1 ECM, we don't show Speaker
                    where = whereWithoutDelete + " AND IsDeleted = 'false' AND attendee_type__v != 'speaker' AND attendee_type__v != 'Speaker'";
                    // In this branch the filter also drops attendees of speaker type in either
                    // casing and keeps only rows whose EM speaker link is null or empty.
                    var hasEMSpeaker = "(em_event_speaker__v IS NULL OR em_event_speaker__v='')";
                    where = where + " AND " + hasEMSpeaker;
                }

                // The null-conditional calls leave fields null rather than throwing when metadata
                // returns no list.
                List<string> fields = MetadataProvider.GetObjectFields(MObjectDefs.event_attendee)
                    ?.Select(x => x.Name)?.ToList();

                // With excludeSignature set, the signature field is removed from the select list
                // so the query does not read it.
                if(excludeSignature && fields != null && fields.Contains(MFieldDefs.signature))
                {
                    fields.Remove("signature__v");
                }
                // With child accounts on, the query joins each attendee to its child account
                // record through the child_account__vr relationship, pulling a fixed set of parent
                // and child id and name fields. Otherwise a plain query on attendee fields runs.
                if (EMSwitches.IsEventChildAccountEnabled())
                {
                    // fetch TSO child_account__v relationship
                    var dataSvc = Repository.DataServiceFactory.GetInstance();
                    dataSvc.ObjectName = MObjectDefs.event_attendee;
                    dataSvc.SelectFields = new HashSet<string>(fields);
                    dataSvc.WhereClause = where;

                    var parentDataSvc = Repository.DataServiceFactory.GetInstance();
                    parentDataSvc.ObjectName = MObjectDefs.child_account;
                    parentDataSvc.SelectFields = new HashSet<string> { "id", "parent_account__v", "child_account__v", "name__v", "parent_child_name__v", "child_name__v", "parent_name__v" };
                    dataSvc.AddParent("child_account__vr", parentDataSvc);
                    
                    dataSvc.Execute();

                    return dataSvc.GetSObjects()?.Cast<MEventAttendee>().ToList() ?? new List<MEventAttendee>();
                }
                else
                {
                    var objects = Repository.DataServiceUtils.GetObjectsByQuery(MObjectDefs.event_attendee, fields, where);
                    return objects?.Cast<MEventAttendee>().ToList() ?? new List<MEventAttendee>();
                }
            }

            public static string PopuplateStatus()
            {
                // Gives the default value of the event_attendee_status__v picklist on event
                // attendees.
                return MetadataProvider.GetTortenexPicklistDefaultValue("event_attendee_status__v", MObjectDefs.event_attendee);
            }
            
            public static bool IsMedicalEventAnEmEventStub(SeltaVo.Model.MMedicalEvent me)
            {
                return false;
            }
            
            public static bool IsEMTabEnabled()
            {
                var prefProvider = CommonServiceLocator.ServiceLocator.Current
                    .GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Services.IPreferencesProvider>();

                // All three conditions must hold. The && order means the describe and preference
                // lookups run only when the testing flag is on, and the tab is off when
                // em_event__v has no describe result.
                return IsEMTestingFlagEnabled() && MetadataProvider.GetDescribeObjectResult("em_event__v") != null &&
                       prefProvider.IsEventManagementUserEnabled;

            }

            public static bool IsEMTestingFlagEnabled()
            {
                // The flag is stored as catalog text that defaults to no. It is compared in lower
                // case, so Yes or YES turns it on, while any other text or a missing entry leaves
                // it off.
                return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                    SeltaVo.Settings.MessageCatalogConstants.EM_ENABLE_TESTING_WINDOWS,
                       SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_EM, "no").ToLower() == "yes";
            }

            /// <summary>
            /// Returns the rules of one object type for an event, resolved against country
            /// overrides; a database can be passed in, otherwise it comes from the service locator.
            /// </summary>
            public static List<SeltaVo.Model.EM.MEMEventRule> FetchEventRules(SeltaVo.Model.EM.MEMEvent emEvent, SeltaVo.Model.EM.MEMEventRule.ObjectType eventRuleObjType, Repository.EM.IEMDatabaseServiceProviding database = null)
            {
                if (database == null)
                {
                    database = CommonServiceLocator.ServiceLocator.Current.GetInstance<Repository.EM.IEMDatabaseServiceProviding>();
                }

                // The name of the enum member is used as the object type API name.
                String objectType = eventRuleObjType.ToString();

                // An empty list comes back when the user cannot read the event configuration field
                // on rules, the event has no configuration, or the object type name has no id on
                // the rule object.
                if (!MetadataProvider.Verify(FieldPermission.Read,
                        new[] { MFieldDefs.event_configuration }, MObjectDefs.em_event_rule) ||
                    emEvent.event_configuration__v == null ||
                    MetadataProvider.GetObjectTypeIdByApi(objectType, MObjectDefs.em_event_rule) == null)
                {
                    return new List<SeltaVo.Model.EM.MEMEventRule>();
                }

                // A rule must match both the configuration of the event and the object type id.
                var predicate = new Repository.EM.EMCompoundPredicate(Repository.EM.EMCompoundPredicateType.And,
                    new Repository.EM.EMPredicate(MFieldDefs.event_configuration, Repository.EM.PredComp.Equals, emEvent.event_configuration__v),
                    new Repository.EM.EMPredicate(MFieldDefs.object_type, Repository.EM.PredComp.Equals, MetadataProvider.GetObjectTypeIdByApi(objectType, MObjectDefs.em_event_rule)));


                List<MEMEventRule> rules = database.GetObjects<SeltaVo.Model.EM.MEMEventRule>(MObjectDefs.em_event_rule, predicate);
                if (rules.Count == 0)
                {
                    return rules;
                }

                // The country configuration is looked up by the configuration and country of the
                // event; it is null when either is missing or unreadable, or when nothing matches.
                MEMEventConfigurationCountry config = FetchEventConfigurationCountry(emEvent.event_configuration__v, emEvent.country__v, database);
                if (config != null)
                {
                    // Rules without an override are kept in order, rules overriding this country
                    // configuration are put first, and rules overriding another configuration are
                    // dropped. For example, rules A (no override), B (override X) and C (override
                    // Y) with config id X give [B, A]. Two X overrides B1 then B2 give [B2, B1,
                    // A], since each is inserted at index 0.
                    var overriddenGeneralRules = new List<MEMEventRule>();
                    foreach (MEMEventRule rule in rules)
                    {
                        var override_id = rule.country_override__v;
                        if (string.IsNullOrEmpty(override_id))
                        {
                            overriddenGeneralRules.Add(rule);
                        }
                        else if (override_id.Equals(config?.id))
                        {
                            overriddenGeneralRules.Insert(0, rule);
                        }
                    }
                    return overriddenGeneralRules;
                }
                else
                {
                    // Without a country configuration only general rules remain, in their original
                    // order.
                    return rules.Where(r => string.IsNullOrEmpty(r.country_override__v)).ToList();
                }
            }

            /// <summary>
            /// Finds the configuration-country record for a configuration and a country. It returns
            /// null when the user cannot read either field, when either id is empty, or when no
            /// record matches.
            /// </summary>
            public static MEMEventConfigurationCountry FetchEventConfigurationCountry(string eventConfigId, string countryId, Repository.EM.IEMDatabaseServiceProviding database = null)
            {
                if (database == null)
                {
                    database = CommonServiceLocator.ServiceLocator.Current.GetInstance<Repository.EM.IEMDatabaseServiceProviding>();
                }
                if (!MetadataProvider.Verify(FieldPermission.Read,
                        new[] { MFieldDefs.event_configuration, MFieldDefs.country }, MObjectDefs.em_event_configuration_country) ||
                    string.IsNullOrEmpty(eventConfigId) ||
                    string.IsNullOrEmpty(countryId))
                {
                    return null;
                }

                var predicate = new Repository.EM.EMCompoundPredicate(Repository.EM.EMCompoundPredicateType.And,
                    new Repository.EM.EMPredicate(MFieldDefs.event_configuration, Repository.EM.PredComp.Equals, eventConfigId),
                    new Repository.EM.EMPredicate(MFieldDefs.country, Repository.EM.PredComp.Equals, countryId));

                List<SeltaVo.Model.EM.MEMEventConfigurationCountry> configurationsCountries = database.GetObjects<SeltaVo.Model.EM.MEMEventConfigurationCountry>(MObjectDefs.em_event_configuration_country, predicate);
                if (configurationsCountries == null)
                {
                    return null;
                }
                // With several matches the first one returned by the database is used; an empty
                // list gives null.
                return configurationsCountries.FirstOrDefault();
            }

            /// <summary>
            /// Extracts the EM event ID from an EM object. If the object is not an EM
            /// event or does not have a field relationship from event__v or ctrl_event__v
            /// to the event, then <c>null</c> will be returned.
            /// </summary>
            /// <param name="relatedObject">the related object to extract the EM ID from</param>
            /// <returns>the ID of the EM event or <c>null</c></returns>
            public static String GetEmEventId(SeltaVo.Model.EM.MEMObject relatedObject)
            {
                if (relatedObject is SeltaVo.Model.EM.MEMEvent)
                {
                    return ((SeltaVo.Model.EM.MEMEvent)relatedObject).id;
                }

                // event__v is tried first, and ctrl_event__v only when event__v gives null; an
                // empty string from event__v is returned as is.
                var emId = relatedObject.GetValue("event__v")?.ToString();
                emId ??= relatedObject.GetValue("ctrl_event__v")?.ToString();
                return emId;
            }

            /// <summary>
            /// Given a country ID, find and return the associated country code.
            /// @return the standardized country code of the given country ID
            /// </summary>
            /// <param name="countryId">the country to resolve the country code for</param>
            public static String ResolveCountryCode(String countryId)
            {
                // Sidestep the model's policies restricting access to Sys fields
                SeltaVo.Model.SObject country = Repository.DataServiceUtils.GetObjectFromId(
                MObjectDefs.country, countryId);
                // Any lookup result that is not an MCountry, including null, gives an empty string
                // instead of a code.
                if (country is MCountry)
                {
                    return ((MCountry)country).code__sys;
                }
                else
                {
                    return String.Empty;
                }
            }
            
            /// <summary>
            /// Truncates the String values in the given map to that object's field's maximum length
            /// </summary>
            /// <param name="valuesByFieldName">a Dictionary of field names to String values that might need truncation</param>
            /// <param name="objectName">the name of the object on which the field is defined</param>
            /// <param name="metadata">the metadata provider to look up object field lengths</param>
            /// <returns>the Dictionary with truncated values</returns>
            public static Dictionary<string, string> TruncateStringValuesToMaxLength(Dictionary<string, string> valuesByFieldName, string objectName, Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider metadata = null)
            {
                metadata ??= MetadataProvider;

                // A new dictionary is built, leaving the input untouched. A value is kept as is
                // when the field is unknown on the object or when truncation returns null.
                return valuesByFieldName.ToDictionary(
                    kvp => kvp.Key,
                    kvp =>
                    {
                        (var key, var value) = kvp;
                        return metadata.GetObjectField(key, objectName, true)?.TruncateToMaxLength(value) ?? value;
                    });
            }
            
            /// <summary>
            /// A new array is built on each access, so changing one returned array does not affect
            /// later callers.
            /// </summary>
            public static string[] TerminatedEventStatuses => new[] { MPicklistDefs.closed, MPicklistDefs.canceled };
        
            public static bool CanModifyAttachmentsForEvent(SeltaVo.Model.EM.MEMEvent emEvent)
            {
                // Attachments can change only while the event is unlocked and its status is
                // neither closed nor canceled; a null status counts as not terminated.
                return !emEvent.lock__v && !TerminatedEventStatuses.Contains(emEvent.em_event_status__v);
            }
        }
}
