/*
 * Loads the current user's survey targets for the call's account and shows them as display rows,
 * and offers commands that create or launch a survey from the call. The constructor reads the
 * localized expiry texts and the alert threshold. It then runs InitSurveyTargets, which queries
 * survey_target__v, turns each result into a row through ToCallReportSurveyTarget, and sets Count.
 * Both the lookup selection handler and CmdLaunchSurvey work in the same order: save the call,
 * build a back state for VerticalSectionPage, create a VMSurveyTarget, switch it to Edit, call
 * PostInitInstance and navigate to SurveyTargetExecutionPage.
 */
using CommunityToolkit.Mvvm.Input;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.Controls;
using SeltaVo.View.Surveys;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.Survey;

namespace SeltaVo.ViewModel.Call
{
    /// <summary>
    /// Display row for one survey target in the call report, with every value already formatted as
    /// text.
    /// </summary>
    public class CallReportSurveyTarget
    {
        public string Id { get; set; }
        public string SurveyName { get; set; }
        public string ProductName { get; set; }
        public string RecordTypeName { get; set; }
        public string EndDate { get; set; }
        public string LastCompletedDate { get; set; }
        /// <summary>
        /// Holds an expiry warning (expires today, tomorrow, or within the threshold days) rather
        /// than a failure, and stays null when no warning applies.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Keeps only the parts that pass IsSomething(true), in the fixed order record type, end
        /// date, last completed. For example, with no LastCompletedDate it yields RecordTypeName,
        /// ", ", EndDate.
        /// </summary>
        public string CaptionText => string.Join(", ", new[] { RecordTypeName, EndDate, LastCompletedDate }.Where(x=>x.IsSomething(true)));
    }

    public class VMCallSurveyTargets : TortenexObservableObject
    {
        /// <summary>
        /// Resolved once per instance and used for the create permission, the mobile_id__v field
        /// check, the current user id and the record type lookup.
        /// </summary>
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider
            = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        public ObservableCollection<CallReportSurveyTarget> SurveyTargets { get; } = new ObservableCollection<CallReportSurveyTarget>();
        private string _messageExpires;
        private string _messageExpiresToday;
        private string _messageExpiresTomorrow;
        private int _warningSetting = -1; //default -1, setting can be only be 0 or greater

        public VMCallReport CallReport { get; set; }

        /// <summary>
        /// Set once at the end of InitSurveyTargets to the number of rows loaded. Later changes to
        /// SurveyTargets do not update it.
        /// </summary>
        private int _count;
        public int Count 
        {
            get { return _count; }
            set { SetProperty(ref _count, value); }
        }

        /// <summary>
        /// Leaves CallReport null and loads no targets, so _warningSetting stays -1 and the
        /// messages stay unset.
        /// </summary>
        public VMCallSurveyTargets() { }

        /// <summary>
        /// The messages and the threshold must be read before InitSurveyTargets, because
        /// ToCallReportSurveyTarget uses them while it builds each row.
        /// </summary>
        public VMCallSurveyTargets(VMCallReport callReport) : base()
        {
            CallReport = callReport;
            _messageExpires = MessageManager.getMessageCatalogWithDefault("EXPIRES", MessageCatalogConstants.MSG_CAT_SURVEYS, "Expires");
            // A missing setting yields -1, which turns off the day-count warning in
            // ToCallReportSurveyTarget.
            _warningSetting = TortenexSettings.GetIntegerWithDefault("survey_alert_threshold__v", null, null, -1, "tortenex_settings__v");
            _messageExpiresToday = MessageManager.getMessageCatalogWithDefault("EXPIRES_TODAY", MessageCatalogConstants.MSG_CAT_SURVEYS, "Expires Today");
            _messageExpiresTomorrow = MessageManager.getMessageCatalogWithDefault("EXPIRES_TOMORROW", MessageCatalogConstants.MSG_CAT_SURVEYS, "Expires Tomorrow");

            CanCreateSurveyTarget = _metadataProvider.CanCreate("survey_target__v", true);
            
            InitSurveyTargets();
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted literal in a where clause, e.g.
        /// a'b becomes a''b. A null input returns null, which interpolates as empty text.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        private void InitSurveyTargets()
        {
            #region buildup the query

            // Any exception while building or running the query is swallowed. Rows added before
            // the failure stay, and Count still reflects them.
            try
            {
                //Create the service and assign the object to query
                IDataService dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "survey_target__v";

                dataService.SelectFields = new HashSet<String>() { "survey__v", 
						"id", "name__v", "product__v", "api_name__v", 
						"account__v", "survey_target_status__v", "end_date__v",
						"channels__v","ownerid__v","object_type__v"};

                StringBuilder sb = new StringBuilder();
                // If the account object defines mobile_id__v and this account has one, targets
                // stored under either the server id or the mobile id match. Otherwise only the id
                // is matched.
                if (_metadataProvider.GetFieldDefn("account__v", "mobile_id__v", true) != null
                     && !String.IsNullOrEmpty(CallReport.Account.mobile_id__v))
                {
                    sb.Append("account__v IN ")
                      .Append(new List<string>() { CallReport.Account.id, CallReport.Account.mobile_id__v }.ToCommaSeperated());
                }
                else
                {
                    sb.Append($"account__v = '{EscapeSql(CallReport.Account.id)}'");
                }

                #region build current user id
                string userId = _metadataProvider.GetUserInfo().userId;
                #endregion
                // Narrows the results to targets owned by the current user whose channels include
                // crm__v, giving e.g. account__v = 'A1' and ownerid__v = 'U1' and channels__v LIKE
                // '%crm__v%'.
                sb.Append(" and ").Append("ownerid__v = ").Append(String.Format("'{0}'", EscapeSql(userId)))
                  .Append(" and " + "channels__v" + " LIKE " + "'%" + "crm__v" + "%'");

                dataService.WhereClause = sb.ToString();


                // No direction is given, so the usual ascending order applies and the soonest end
                // dates are listed first.
                dataService.OrderByClause = " Order by " + "end_date__v";

                #region add products

                // Joins the product parent through product__vr, so each target's References
                // carries the product name needed for the restriction check.
                IDataService productDataService = DataServiceFactory.GetInstance();
                productDataService.ObjectName = "product__v";

                productDataService.SelectFields = new HashSet<String>() {"id", "name__v"};

                dataService.AddParent("product__vr", productDataService);

                #endregion

                //Execute the query and get the names of our records
                dataService.Execute(true);
                // Rows that fail the status, end-date or product checks come back as null and are
                // skipped.
                foreach (var surveyTarget in dataService.GetSObjects())
                {
                    MSurveyTarget model = surveyTarget as MSurveyTarget;
                    CallReportSurveyTarget callReportSurveyTarget = ToCallReportSurveyTarget(model);
                    if(callReportSurveyTarget != null)
                        SurveyTargets.Add(callReportSurveyTarget);
                }
            }
            catch (Exception)
            {
            }

            #endregion
            Count = SurveyTargets.Count;
        }

        #region properties

        /// <summary>
        /// Title of the survey template lookup opened by SearchSurveyTargetCmd.
        /// </summary>
        public string SurveyLookupTitle
        {
            get { return MessageManager.getMessageCatalogWithDefault("SURVEYS_SELECT_TEMPLATE", MessageCatalogConstants.MSG_CAT_SURVEYS, "Select Template"); }
        }

        public string SearchSurveyTargetButtonLabel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CREATE, MessageCatalogConstants.MSG_CAT_COMMON, "Create"); }
        }

        private bool _canCreateSurveyTarget;
        /// <summary>
        /// Comes from the metadata create permission on survey_target__v and is set only in the
        /// constructor.
        /// </summary>
        public bool CanCreateSurveyTarget
        {
            get { return _canCreateSurveyTarget; }
            set { SetProperty(ref _canCreateSurveyTarget, value); }
        }

        #endregion

        #region commands

        /// <summary>
        /// Each read returns a new command. If the call fails validation, no lookup opens.
        /// Otherwise a survey__v lookup scoped to the account and the call's territory opens, and
        /// surveyLookup_SearchCompleted handles the selection.
        /// </summary>
        public RelayCommand SearchSurveyTargetCmd
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        if (!CallReport.Validate(false, true)) return;
                        Lookup surveyLookup = new Lookup(SurveyLookupTitle, "survey__v", false);
                        surveyLookup.SearchCompleted += surveyLookup_SearchCompleted;
                        surveyLookup.VMLinkLabel = new VMSurveyLinkLabel(CallReport.Account.id, CallReport.Call.territory__v, null);
                        surveyLookup.open();

                    });
            }
        }

        /// <summary>
        /// Opens an existing target row. ImplicitSave must succeed first, and if it fails nothing
        /// is created or navigated.
        /// </summary>
        public RelayCommand<CallReportSurveyTarget> CmdLaunchSurvey
        {
            get
            {
                return new RelayCommand<CallReportSurveyTarget>(
                    selected =>
                    {
                        if (!CallReport.ImplicitSave())
                            return;
                        
                        Dictionary<string, object> parameters = new Dictionary<string, object>();
                        //Setting the back state to this page before doing a survey
                        TortenexNavigationState backState = new TortenexNavigationState(CallReport, typeof(VerticalSectionPage), true);
                        parameters["NavigationState"] = backState;
                        
                        // Built in the Create state, then switched to Edit before
                        // PostInitInstance, so the post-initialisation runs in the Edit state.
                        var surveyTarget = CommonServiceLocator.ServiceLocator.Current
                            .GetInstance<IViewModelBuilder>().CreateInstance(selected.Id,
                                "survey_target__v", null, eObjectState.Create, parameters) as VMSurveyTarget;

                        surveyTarget.VMState = eObjectState.Edit;
                        surveyTarget.PostInitInstance();

                        // Marks the model as a survey-type target, links it to the current call,
                        // and stores the owner's user record as both the modified_by__v and
                        // created_by__v references.
                        MSurveyTarget model = surveyTarget.Model as MSurveyTarget;
                        if (model != null)
                        {
                            model.SurveyTargetType = SurveyTargetType.Survey;
                            model.call2__v = CallReport.Call.id;
                            var user = DataServiceUtils.GetObjectFromId("user__sys", model.ownerid__v, null);
                            model.References["modified_by__v"] = user;
                            model.References["created_by__v"] = user;
                        }

                        CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>().
                                Navigate(typeof(SurveyTargetExecutionPage), surveyTarget);
                    });
            }
        }

        #endregion

        /// <summary>
        /// An empty or missing selection does nothing. Otherwise the call is saved before a target
        /// is built from the chosen survey.
        /// </summary>
        private void surveyLookup_SearchCompleted(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems is { Count: > 0 })
            {
                //save out the call if it is dirty
                if (!CallReport.ImplicitSave())
                    return;

                // Builds a survey target for the selected survey id, passing the account's name
                // and id.
                var surveyTaregt = SurveyUtils.GetSurveyTarget((e.AddedItems[0] as GenericObjectSummary).Id,
                    CallReport.Account.name__v, CallReport.Account.id);

                Dictionary<string, object> parameters = new Dictionary<string, object>();

                /*Bt (27123) Check if the selected lookupvalue
                  which is released from the child account target list has the correct information. 
                  This id which is selected have to be empty in case person launched this dialog from the child account target release. 
                  If person comes from other entry point, the id that already shows in the parameter properly.
                */
                if (DataServiceUtils.GetObjectFromId("survey_target__v", surveyTaregt.id, new List<string>() { "id" }, null) == null)
                {
                    // Only a target with no stored record is passed in as the Model. A stored
                    // target is left for the builder to load by its id.
                    parameters.Add("Model", surveyTaregt);
                }

                // Here the call link is passed as a parameter, while CmdLaunchSurvey sets call2__v
                // on the model directly.
                parameters.Add("call2__v", CallReport.Call.id);
                //Setting the back state to this page before doing a survey
                TortenexNavigationState backState = new TortenexNavigationState(CallReport, typeof(VerticalSectionPage), true);
                parameters["NavigationState"] = backState;

                // Built in the Update state with the target's object type, then set to Edit before
                // PostInitInstance, in the same order as CmdLaunchSurvey.
                var vmSurveyTarget = CommonServiceLocator.ServiceLocator.Current
                            .GetInstance<IViewModelBuilder>().CreateInstance(surveyTaregt.id, "survey_target__v", surveyTaregt.object_type__v, eObjectState.Update, parameters) as VMSurveyTarget;

                vmSurveyTarget.VMState = eObjectState.Edit;
                vmSurveyTarget.PostInitInstance();

                CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>().
                    Navigate(typeof(SurveyTargetExecutionPage), vmSurveyTarget);
            }
        }

        #region convenience methods

        /// <summary>
        /// Returns null when the status is empty or not in MSurvey.ValidStatus, when the end date
        /// is before today, or when the product is restricted for this call. A null end date also
        /// fails, because a lifted comparison with null is false.
        /// </summary>
        internal CallReportSurveyTarget? ToCallReportSurveyTarget(MSurveyTarget surveyTarget )
        {
            var today = UserDateUtils.UserToday;

            if (surveyTarget.survey_target_status__v is { Length: > 0 } status && MSurvey.ValidStatus.Contains(status)
                && surveyTarget.end_date__v >= today)
            {
                CallReportSurveyTarget callReportSurveyTarget = new CallReportSurveyTarget();
                // Any restricted product drops the whole row, while a target without a product
                // name is still kept.
                if (surveyTarget.References.ContainsKey("product__vr"))
                {
                    string productName = surveyTarget.References["product__vr"]?.name__v;
                    if (!string.IsNullOrEmpty(productName))
                    {
                        if (CallReport.IsProductRestricted(productName, true))
                            return null;
                        callReportSurveyTarget.ProductName = productName;
                    }
                }

                callReportSurveyTarget.Id = surveyTarget.id;

                #region End Date

               // Combines the localized Expires text with the end date formatted in the current
               // culture.
               callReportSurveyTarget.EndDate = $"{_messageExpires} "+LocalizationUtils.DateToString(surveyTarget.end_date__v.Value, LocalizationUtils.Culture);

                if (surveyTarget.end_date__v.HasValue)
                {
                    // Worked cases: an end date of today gives 0 days, so the row expires today,
                    // and tomorrow gives 1 day. With a threshold of 7, a target 5 days out gets
                    // the days-till-end message with 5, while one 10 days out gets no message.
                    TimeSpan diffDays = surveyTarget.end_date__v.Value - today;
                    if (diffDays.Days <= 0)
                        callReportSurveyTarget.ErrorMessage = _messageExpiresToday;
                    else if (diffDays.Days == 1)
                        callReportSurveyTarget.ErrorMessage = _messageExpiresTomorrow;
                    else
                    {
                        if (_warningSetting > -1 && (diffDays.Days <= _warningSetting))
                            callReportSurveyTarget.ErrorMessage = MessageManager.getMessageCatalogWithDefault("DAYS_TILL_END_DATE", MessageCatalogConstants.MSG_CAT_SURVEYS,
                                "Expires: {0}", diffDays.Days.ToString());
                    }

                    #endregion
                }

                #region gather data

                callReportSurveyTarget.SurveyName = surveyTarget.name__v;

                // The record type label goes into the caption. Only the recurring__v type also
                // looks up the last completion.
                ObjectType recordType = _metadataProvider.GetObjectTypeById(surveyTarget.object_type__v, "survey_target__v");
                if (recordType != null)
                {
                    callReportSurveyTarget.RecordTypeName = recordType.Label;
                    //check if the survey target is recurring
                    if (recordType.Api_Name__v == "recurring__v")
                    {
                        // A failure here is swallowed, so the row is still returned, just without
                        // a LastCompletedDate.
                        try
                        {

                            IDataService service = DataServiceFactory.GetInstance();

                            service.ObjectName = "survey_target__v";
                            service.SelectFields = new HashSet<string>() { "survey_target_status__v", "modified_date__v" };

                            string accountWhereClause = $"account__v = '{EscapeSql(CallReport.Account.id)}'"; ;
                            if (_metadataProvider.GetFieldDefn("account__v", "mobile_id__v", true) != null
                                && !String.IsNullOrEmpty(CallReport.Account.mobile_id__v))
                            {
                                string accountIds = new List<string>()
                                    { CallReport.Account.id, CallReport.Account.mobile_id__v }.ToCommaSeperated();
                                accountWhereClause = $"account__v IN {accountIds}";
                            }

                            // Uses the same owner, channel and account filters as the main query,
                            // narrowed to submitted targets of the same survey.
                            string query = $"ownerid__v = '{EscapeSql(_metadataProvider.GetUserInfo().userId)}' " +
                                           $"AND channels__v LIKE '%crm__v%' " +
                                           $"AND {accountWhereClause} " +
                                           $"and survey_target_status__v = 'submitted__v' " +
                                           $"and survey__v ='{EscapeSql(surveyTarget.survey__v)}'";


                            service.WhereClause = query;
                            // Newest first, so row zero is the latest submission and its modified
                            // date is shown as the last completed date.
                            service.OrderByClause = "ORDER BY modified_date__v DESC";
                            service.Execute(true);
                            var dataFromDb = service.GetSObjects();
                            if (dataFromDb.Count > 0)
                            {
                                String completedDate = LocalizationUtils.DateToString((dataFromDb[0] as MSurveyTarget).modified_date__v.Value,
                                    LocalizationUtils.Culture);
                                callReportSurveyTarget.LastCompletedDate = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLOBJECTIVE_LAST_COMPLETED,
                                       MessageCatalogConstants.MSG_CAT_CALLOBJECTIVE, "Last Completed: {0}", completedDate);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                #endregion
                // The row is returned with whichever optional parts could be filled.
                return callReportSurveyTarget;
            }

            return null;
        }
        #endregion
    }
}
