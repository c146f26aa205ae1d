/*
 * Finds the surveys a user may start and builds or reuses the survey targets used to answer them,
 * all through repository data services. For an account, it loads the account with its tsf children
 * and fetches open surveys on the channel. Each survey must then pass a date, record type,
 * territory and product check, and one-time or recurring rules based on the user's existing
 * targets. Anonymous surveys skip the account-based checks. Either list then goes through an
 * optional product-setup filter before becoming GenericObjectSummary rows. Survey targets are
 * either the newest pending or saved CLM target still in date, or a new target copied from the
 * survey.
 */
using System;
using System.Buffers.Text;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Text;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.ViewModel;

namespace SeltaVo.Utils
{
	class SurveyUtils
	{
		/// <summary>
		/// Identifier passed to the product service factory when open surveys are restricted by the
		/// user's product setup.
		/// </summary>
		const string _productServiceId = "product-survey-validation";

		// Values of the survey target's report_status__v and survey_target_status__v and of the
		// survey's survey_status__v picklists.
		public const string IN_PROGRESS_REPORT_STATUS = "in_progress__v";
		public const string UNDER_EMPLOYEE_REVIEW_STATUS = "under_employee_review__v";
		public const string COMPLETED_REPORT_STATUS = "completed__v";
		public const string RECALLED_REPORT_STATUS = "recalled__v";
		public const string SAVED_SURVEY_TARGET_STATUS = "saved__v";
		public const string PUBLISHED_SURVEY_STATUS = "published__v";

		/// <summary>
		/// Resolved from the ServiceLocator on every read of the property, so nothing is cached
		/// between calls.
		/// </summary>
		private static IMetadataDbService MetadataDbService => ServiceLocator.Current.GetInstance<IMetadataDbService>();

		private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

		/// <summary>
		/// Doubles single quotes so a value can sit inside a quoted literal in the where clauses
		/// built here, e.g. O'Neil becomes O''Neil; null stays null and interpolates as an empty
		/// string.
		/// </summary>
		private static string EscapeSql(string value) => value?.Replace("'", "''");

		//get the valid surveys
		public static ObservableCollection<GenericObjectSummary> QueryValidSurveys(bool forClm = false, string predicate = null)
		{
			// Unlike the account and anonymous queries, this applies no date, territory, record
			// type or product-setup check: every survey on the channel that meets the optional
			// predicate becomes a row.
			ObservableCollection<GenericObjectSummary> queryResults = new ObservableCollection<GenericObjectSummary>();

			// channels__v can list several channels, so the LIKE below matches any survey whose
			// list contains crm__v, or clm__v when forClm is set.
			string channel = "crm__v";
			if (forClm)
			{
				channel = "clm__v";
			}

			//get all VALID SURVEYS
			var surveyDataService = Repository.DataServiceFactory.GetInstance();
			surveyDataService.ObjectName = "survey__v";
			surveyDataService.SelectFields = MetadataProvider.GetQueryFields("survey__v");
			// The caller's predicate is joined with "and" as raw text, so it must be a valid
			// clause over survey__v fields.
			surveyDataService.WhereClause = string.IsNullOrEmpty(predicate)
				? $"channels__v LIKE '%{channel}%'"
				: $"channels__v LIKE '%{channel}%' and {predicate}";
			surveyDataService.Execute(true);

			foreach (MSurvey survey in surveyDataService.GetSObjects())
			{
				var productName = MetadataDbService.GetObjectNameFromId("product__v", survey.product__v);
				string subscription = null;

				// Columns are id, name, start and end dates as culture-formatted text with the raw
				// dates alongside, product name, and a final column built from the null
				// subscription string.
				queryResults.Add(new GenericObjectSummary(survey.id, survey.name__v,
					new ColumnData(LocalizationUtils.DateToString(survey.start_date__v, LocalizationUtils.Culture),
						survey.start_date__v, FieldType.Date), new ColumnData(LocalizationUtils.DateToString(survey.end_date__v, LocalizationUtils.Culture),
					survey.end_date__v, FieldType.Date),
					new ColumnData(productName, FieldType.String), new ColumnData(subscription, FieldType.String)));
			}

			return queryResults;
		}

		/// <summary>
		/// Returns the open surveys the current user can start for the account. The last column
		/// holds the survey target record type's display name, extended with a progress note for
		/// recurring surveys. If no account row is found, the result is empty.
		/// </summary>
		public static ObservableCollection<GenericObjectSummary> QueryValidSurveysForAccount(string accountId, bool forClm = false, string territoryName = null, string predicate = null)
		{
			string channel = "crm__v";
			if (forClm)
			{
				channel = "clm__v";
			}

			// Each entry holds the survey, its product name and the text for the last column, in
			// the shape GetSurveysRestrictedByMySetup expects.
			List<(MSurvey, string, string)> surveyData = new();

			var metadataProvider = MetadataProvider;

			string predAccountwhere = "";
			// Loaded once with child territories and reused in every survey's territory check.
			var userTerritories = RepoTerritory.GetUserTerritories(true);

			//check to see if account id is either vod or crm
			var dataService = Repository.DataServiceFactory.GetInstance();
			dataService.ObjectName = "account__v";
			dataService.SelectFields = new HashSet<string> { "restricted_products__v" };
			bool hasMobileId = metadataProvider.DoesFieldExist("account__v", "mobile_id__v");

			// When mobile_id__v exists, ids longer than 20 characters are matched against either
			// id or mobile_id__v; other values match id only. The parentheses keep the OR from
			// binding with the predicate's AND.
			if (!string.IsNullOrEmpty(accountId) && accountId.Length > 20 && hasMobileId)
			{
				dataService.WhereClause = string.IsNullOrEmpty(predicate) ?
					$" id = '{EscapeSql(accountId)}' or mobile_id__v = '{EscapeSql(accountId)}'"
					: $" (id = '{EscapeSql(accountId)}' or mobile_id__v = '{EscapeSql(accountId)}')" +" and " + predicate;
			}
			else
			{
				dataService.WhereClause = string.IsNullOrEmpty(predicate)
					? $" id = '{EscapeSql(accountId)}'"
					: $" id = '{EscapeSql(accountId)}' and {predicate}";
			}

			var tsfDS = Repository.DataServiceFactory.GetInstance();
			tsfDS.ObjectName = "tsf__v";
			tsfDS.SelectFields = new HashSet<string> { "modified_date__v", "allowed_products__v" };
			// tsf rows come back as children of the account under tsf__vr; their where clause is
			// set below, before Execute runs the combined query.
			dataService.AddChild("tsf__vr", tsfDS);
			// Default account filter for the tsf and survey target queries; it is widened below to
			// match either the account's id or its mobile id.
			predAccountwhere = "account__v = '" + EscapeSql(accountId) + "'";

			if (hasMobileId)
			{
				MAccount dbAccount = DataServiceUtils.GetObjectFromId("account__v", accountId, new List<string>() { "mobile_id__v", "id" }) as MAccount;
				if (dbAccount != null && !string.IsNullOrEmpty(dbAccount.mobile_id__v))
				{
					predAccountwhere = $"(account__v ='{EscapeSql(dbAccount.id)}' OR account__v ='{EscapeSql(dbAccount.mobile_id__v)}')";
				}
			}

			// With no territory given, the tsf filter uses the user's territories on this account:
			// one name uses =, several use IN. With none, the tsf where clause is left unset.
			if (string.IsNullOrEmpty(territoryName))
			{
				HashSet<string> userTerritoriesOnThisAcct = new();
				var accountUserTerritories = RepoTerritory.GetAccountUserTerrs(accountId, false);
				foreach (var territoryObject in accountUserTerritories)
				{
					userTerritoriesOnThisAcct.Add(territoryObject.Name);
				}

				if (userTerritoriesOnThisAcct.Count == 1)
				{
					tsfDS.WhereClause = "territory_name__v = '" + EscapeSql(userTerritoriesOnThisAcct.ElementAt(0)) + "'" +
						" AND " + predAccountwhere;
				}
				else if (userTerritoriesOnThisAcct.Count > 1)
				{
					tsfDS.WhereClause = "territory_name__v in " + userTerritoriesOnThisAcct.ToCommaSeperated()
						+ " AND " + predAccountwhere;
				}
			}
			else
			{
				tsfDS.WhereClause = "territory_name__v = '" + EscapeSql(territoryName) + "'"
					+ " AND " + predAccountwhere;
			}

			dataService.Execute(true);

			MAccount dbAccnt = null;
			// If more than one row comes back, e.g. one by id and one by mobile id, the last one
			// is used.
			foreach (var account in dataService.GetSObjects())
			{
				dbAccnt = (MAccount)account;
			}

			// Passing the still-empty list keeps the return path identical to the normal case.
			if (dbAccnt == null)
			{
				return GetSurveysRestrictedByMySetup(surveyData);
			}

			// at this point we know the not null dataservice contains information about the account
			var tsfs = dbAccnt.GetChild("tsf__vr").OfType<MTSF>().ToList();

			//determine if survey is within range and whether or not user can create survey using
			foreach (MSurvey survey in GetQualifiedSurveys(accountId, channel))
			{
				//if within date range, then get those rt's the user can see

				if (!SurveyIsWithinDateRange(survey))
				{
					continue;
				}

				// Also fails when the survey's record type has no matching survey target type, or
				// when that type is unavailable, user_survey__v or coaching_report__v.
				if (!TryGetPermittedSurveyTargetRecordType(survey, out var surveyRT))
				{
					continue;
				}

				//if it does have a match, then verify that the user has access to survey_target based on record type of survey
				if (!UserHasMatchingTerritory(survey, userTerritories))
				{
					continue;
				}

				//if it gets down to here then the user can create a survey target for the user

				var productName = MetadataDbService.GetObjectNameFromId("product__v", survey.product__v);

				// product-based surveys are not valid if the account is restricted from the product
				if (survey.assignment_type__v == "product__v" && dbAccnt?.IsProductRestrictedForAccount(productName, tsfs) == true)
				{
					continue;
				}

				var surveyTargetDataService = Repository.DataServiceFactory.GetInstance();
				surveyTargetDataService.ObjectName = "survey_target__v";
				surveyTargetDataService.SelectFields = new HashSet<string> { "survey_target_status__v", "modified_date__v" };
				// Lists this user's existing targets for this survey, channel and account, newest
				// first. The ORDER BY text is appended to the where clause below, so it must stay
				// last.
				surveyTargetDataService.WhereClause = $"ownerid__v = '{EscapeSql(MetadataProvider.GetUserInfo()?.userId)}' " +
														 "AND " + $"channels__v LIKE '%{channel}%' " +
														 "AND " + predAccountwhere + " "  +
														 "AND " + $"survey__v = '{EscapeSql(survey.id)}' " +
														  "ORDER BY ";

				// When submitted_datetime__v exists it sorts first and the modified date breaks
				// ties; otherwise only the modified date orders the rows.
				if (MetadataProvider.DoesFieldExist("survey_target__v", "submitted_datetime__v"))
				{
					surveyTargetDataService.SelectFields.Add("submitted_datetime__v");
					surveyTargetDataService.WhereClause += "submitted_datetime__v" + " DESC, " + "modified_date__v" + " DESC";
				}
				else
				{
					surveyTargetDataService.WhereClause += "modified_date__v" + " DESC";
				}

				surveyTargetDataService.Execute(true);

				var surveyTargets = surveyTargetDataService.GetSObjects();
				var validatedSurveyRtName = surveyRT.ApiName;
				var validatedSurveyRtDisplayName = surveyRT.Name;
				//if one_time then as long as there is not a record return it...
				if (validatedSurveyRtName == "one_time__v")
				{
					// A one-time survey with any existing target is hidden in CRM. In CLM it is
					// hidden only if one of those targets is submitted, so an unfinished target
					// can be resumed.
					if (surveyTargets.Count > 0)
					{
						if (!forClm
							|| surveyTargets.FirstOrDefault(x => (x as MSurveyTarget).survey_target_status__v == "submitted__v") != null)
						{
							continue;
						}
					}
				}
				else if (validatedSurveyRtName == "recurring__v")
				{
					// A recurring survey with no targets is shown as not started. Otherwise an
					// open target (development, pending or saved) hides it in CRM, while in CLM
					// the flag is never set and the survey stays listed.
					if (surveyTargets.Count == 0)
					{
						validatedSurveyRtDisplayName += ", " + MessageManager.getMessageCatalogWithDefault("NOT_STARTED", MessageCatalogConstants.MSG_CAT_SURVEYS, "Not Started");
					}
					else if (surveyTargets.Count > 0)
					{
						bool addingDevRecord = false;
						foreach (MSurveyTarget targ in surveyTargets)
						{
							if (targ.survey_target_status__v == "development__v" ||
								targ.survey_target_status__v == "pending__v" ||
								targ.survey_target_status__v == "saved__v")
							{
								if (!forClm)
								{
									addingDevRecord = true;
								}
							}
						}

						if (addingDevRecord)
						{
							continue;
						}
						else
						{
							//add the days since last completed here
							foreach (MSurveyTarget targ in surveyTargets)
							{
								if (targ.survey_target_status__v == "submitted__v")
								{
									int daysSinceLastCompleted = 0;
									//get the days since the last survey was submitted
									if (targ.submitted_datetime__v != null)
									{
										// Whole days since submission, falling back to the
										// modified date. E.g. 3.7 days ago gives 3.
										daysSinceLastCompleted = (int)Math.Floor(DateTime.Now.Subtract((DateTime)targ.submitted_datetime__v).TotalDays);
									}
									else
									{
										daysSinceLastCompleted = (int)Math.Floor(DateTime.Now.Subtract((DateTime)targ.modified_date__v).TotalDays);
									}

									var daysSinceLastCompletedString = "0";
									// Values from 0 to 100 are shown as is; anything else,
									// including a negative count from a future date, shows "100+".
									// E.g. 150 gives "100+".
									if (daysSinceLastCompleted >= 0 && daysSinceLastCompleted <= 100)
									{
										daysSinceLastCompletedString = daysSinceLastCompleted.ToString();
									}
									else
									{
										daysSinceLastCompletedString = "100+";
									}
									// The {0} placeholder in the catalog message is replaced as
									// plain text.
									validatedSurveyRtDisplayName += ", " + MessageManager.getMessageCatalogWithDefault("DAYS_SINCE_COMPLETED", MessageCatalogConstants.MSG_CAT_SURVEYS, "Last completed {0} days ago").Replace("{0}", daysSinceLastCompletedString);
									break;
								}
							}
						}
					}
				}

				//add to the result set: name
				surveyData.Add((survey, productName, validatedSurveyRtDisplayName));
			}

			return GetSurveysRestrictedByMySetup(surveyData);
		}

		/// <summary>
		/// Returns all valid anonymous surveys available to all users
		/// </summary>
		/// <param name="forClm"></param>
		/// <param name="predicate"></param>
		/// <returns>List of valid anonymous surveys</returns>
		public static ObservableCollection<GenericObjectSummary> QueryValidAnonymousSurveys(bool forClm = false, string predicate = null)
		{
			// Applies the same date, record type and territory checks as the account query, but no
			// tsf, product restriction or existing-target rules. The last column is the record
			// type's name__v rather than its Name.
			List<(MSurvey, string, string)> surveyData = new();
			var metadataProvider = MetadataProvider;

			string channel = "crm__v";
			if (forClm)
			{
				channel = "clm__v";
			}

			var userTerritoriesWithChildren = RepoTerritory.GetUserTerritories(true);

			foreach (MSurvey survey in GetQualifiedAnonymousSurveys(channel, predicate))
			{
				// The conditions short-circuit, so the territory lookup only runs for surveys that
				// pass the date and record type checks.
				if (SurveyIsWithinDateRange(survey) && TryGetPermittedSurveyTargetRecordType(survey, out var surveyRT) && UserHasMatchingTerritory(survey, userTerritoriesWithChildren))
				{
					var productName = MetadataDbService.GetObjectNameFromId("product__v", survey.product__v);
					surveyData.Add((survey, productName, surveyRT.name__v));
				}
			}

			return GetSurveysRestrictedByMySetup(surveyData);
		}

		/// <summary>
		/// When restrict_open_surveys_by_product__v is off (default false), every entry becomes a
		/// row in input order. Otherwise the product service returns the permitted survey ids and
		/// only those entries are kept, still in input order.
		/// </summary>
		private static ObservableCollection<GenericObjectSummary> GetSurveysRestrictedByMySetup(IReadOnlyList<(MSurvey, string, string)> surveyDataList)
		{
			ObservableCollection<GenericObjectSummary> queryResults = new();
			if (!TortenexSettings.GetBooleanWithDefault("restrict_open_surveys_by_product__v", false))
			{
				foreach (var data in surveyDataList)
				{
					var survey = data.Item1;
					queryResults.Add(new GenericObjectSummary(survey.id, survey.name__v,
						new ColumnData(LocalizationUtils.DateToString(survey.start_date__v, LocalizationUtils.Culture),
							survey.start_date__v, FieldType.Date), new ColumnData(LocalizationUtils.DateToString(survey.end_date__v, LocalizationUtils.Culture),
						survey.end_date__v, FieldType.Date),
						new ColumnData(data.Item2, FieldType.String), new ColumnData(data.Item3, FieldType.String)));
				}
				return queryResults;
			}


			// The product service is built on the main database connection, keyed by
			// _productServiceId.
			var productService = MelneDor.Common.Applications.Services.ProductServiceFactory.GetProductService(ServiceLocator.Current.GetInstance<MelneDor.Common.Applications.Services.IDataBaseService>().MainDbConn, _productServiceId, true);
			var filteredSurveyIds = productService.GetSurveysRestrictedByMySetups(surveyDataList.Select(i => i.Item1).ToList());

			foreach (var data in surveyDataList)
			{
				var survey = data.Item1;
				if (filteredSurveyIds.Contains(survey.id))
				{
					queryResults.Add(new GenericObjectSummary(survey.id, survey.name__v,
						new ColumnData(LocalizationUtils.DateToString(survey.start_date__v, LocalizationUtils.Culture),
							survey.start_date__v, FieldType.Date), new ColumnData(LocalizationUtils.DateToString(survey.end_date__v, LocalizationUtils.Culture),
						survey.end_date__v, FieldType.Date),
						new ColumnData(data.Item2, FieldType.String), new ColumnData(data.Item3, FieldType.String)));
				}
			}

			return queryResults;
		}

		private static IList<SObject> GetQualifiedSurveys(string accountId, string channel)
		{
			var metadataProvider = MetadataProvider;
			var surveyDataService = Repository.DataServiceFactory.GetInstance();
			surveyDataService.ObjectName = "survey__v";
			surveyDataService.SelectFields = metadataProvider.GetQueryFields("survey__v");
			string accountTypesPred = string.Empty;

			// The account-type filter applies only when survey__v has an account_types__v field
			// and the account has an object type; otherwise only the channel and open__v filters
			// are used.
			if (metadataProvider.GetObjectField("account_types__v", "survey__v") != null)
			{
				var acct = DataServiceUtils.GetObjectFromId("account__v", accountId, new HashSet<string>() { "object_type__v" }) as MAccount;
				if (acct != null && !string.IsNullOrEmpty(acct.object_type__v))
				{
					accountTypesPred = BuildAccountTypesWhereClause(acct);
				}
			}

			// accountTypesPred is either empty or ends with " AND ", so it can be prefixed
			// directly.
			surveyDataService.WhereClause = accountTypesPred + $"channels__v LIKE '%{channel}%' AND open__v='true'";
			surveyDataService.Execute(loadDependencies: false);
			return surveyDataService.GetSObjects();
		}

		private static IList<SObject> GetQualifiedAnonymousSurveys(string channel, string predicate)
		{
			var metadataProvider = MetadataProvider;
			var surveyDataService = Repository.DataServiceFactory.GetInstance();
			surveyDataService.ObjectName = "survey__v";
			surveyDataService.SelectFields = metadataProvider.GetQueryFields("survey__v");
			var clause = $"channels__v LIKE '%{channel}%' AND open__v='true' AND allow_anonymous_responses__v='true'";
			surveyDataService.WhereClause = string.IsNullOrEmpty(predicate) ? clause : clause + " AND " + predicate;
			surveyDataService.Execute(loadDependencies: false);
			return surveyDataService.GetSObjects();
		}

		/// <summary>
		/// Compares against the user's today and includes both ends, so a survey that ends today
		/// still qualifies.
		/// </summary>
		private static bool SurveyIsWithinDateRange(MSurvey survey)
		{
			DateTime todaysDate = UserDateUtils.UserToday;
			return todaysDate.CompareTo(survey.start_date__v.Value) >= 0 && todaysDate.CompareTo(survey.end_date__v.Value) <= 0;
		}

		/// <summary>
		/// surveyRT is the survey's own record type and is set even when the method returns false.
		/// Success also needs a survey target record type with the same API name that is available
		/// and is not one of the two excluded types.
		/// </summary>
		private static bool TryGetPermittedSurveyTargetRecordType(MSurvey survey, out ObjectType surveyRT)
		{
			// Get the specific object type of Survey "order", "call_report"
			var metadataProvider = MetadataProvider;
			surveyRT = metadataProvider.GetObjectTypeById(survey.object_type__v, "survey__v");
			if (surveyRT == null)
			{
				return false;
			}

			// Given the RT of the Suvey, get the corresponding RT for SurveyTarget "Order_survey", "survey_call_report__c"
			var validatedRT = metadataProvider.GetObjectTypeByApiName(surveyRT.Api_Name__v, "survey_target__v");
			return
				validatedRT != null && validatedRT.Available
				&& validatedRT.ApiName != "user_survey__v"
				&& validatedRT.ApiName != "coaching_report__v";
		}

		/// <summary>
		/// territories__v is a semicolon-separated list; when it is empty, the single territory__v
		/// is used. Each survey territory is expanded with its children. The result is true on the
		/// first id shared with the user's territories.
		/// </summary>
		private static bool UserHasMatchingTerritory(MSurvey survey, List<ITerritoryObject> userTerritoriesWithChildren)
		{
			HashSet<string> allTerritories = new();
			if (!string.IsNullOrEmpty(survey.territories__v))
				allTerritories.UnionWith(survey.territories__v.Split(';', StringSplitOptions.RemoveEmptyEntries));
			else 
				allTerritories.Add(survey.territory__v);

			foreach(var territoryName in allTerritories)
			{
				var surveyTerritoryWithChildren = RepoTerritory.getRootTerritoryWithChildren(territoryName);
				// A territory name with no matching root yields no rows and is skipped.
				if (surveyTerritoryWithChildren.Count == 0)
				{
					continue;
				}

				foreach (var territory in userTerritoriesWithChildren)
				{
					if (surveyTerritoryWithChildren.FirstOrDefault(x => x.id == territory.id) != null)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Produces "( ... ) AND " matching surveys with no account types, or with the account's
		/// type as the whole list or as its first, middle or last entry. E.g. type hcp__v matches
		/// "hcp__v", "hcp__v;x", "x;hcp__v;y" and "x;hcp__v".
		/// </summary>
		private static string BuildAccountTypesWhereClause(MAccount acct)
		{
			StringBuilder sbWhere = new();

			sbWhere.Append("(account_types__v = '' OR account_types__v IS NULL");
			sbWhere.Append($" OR account_types__v = '{acct.ObjectType.Api_Name__v}'");
			sbWhere.Append($" OR account_types__v LIKE '{acct.ObjectType.Api_Name__v};%' "); // at the beginning
			sbWhere.Append($" OR account_types__v LIKE '%;{acct.ObjectType.Api_Name__v};%' "); //in the middle
			sbWhere.Append($" OR account_types__v LIKE '%;{acct.ObjectType.Api_Name__v}' )");
			sbWhere.Append(" AND ");

			return sbWhere.ToString();
		}

		/// <summary>
		/// Account target: the account name and id are copied onto the new target.
		/// </summary>
		public static MSurveyTarget CreateNewSurveyTarget(string surveyId, string accountName, string accountId, string suggestionId = null)
		{
			return BuildSurveyTarget(surveyId, accountName, accountId, suggestionId, false);
		}

		/// <summary>
		/// Anonymous target: no account fields are set and the target is flagged as an anonymous
		/// response.
		/// </summary>
		public static MSurveyTarget CreateNewAnonymousSurveyTarget(string surveyId)
		{
			return BuildSurveyTarget(surveyId, null, null, null, true);
		}

		/// <summary>
		/// Loads the survey by id, resolves the survey target record type with the same API name as
		/// the survey's own, and creates a new pending target. The survey's dates, territory,
		/// language, channels, product and account types are copied to it, together with its
		/// eligible custom fields.
		/// </summary>
		private static MSurveyTarget BuildSurveyTarget(string surveyId, string accountName, string accountId, string suggestionId, bool anonymous)
		{
			MSurveyTarget surveyTarget;
			var metadataProvider = MetadataProvider;

			// Get a sample survey
			Repository.IDataService surveyDataService = Repository.DataServiceFactory.GetInstance();
			surveyDataService.ObjectName = "survey__v";
			surveyDataService.SelectFields = metadataProvider.GetQueryFields("survey__v");
			surveyDataService.WhereClause = "id = '" + EscapeSql(surveyId) + "'";
			surveyDataService.Execute(true);
			MSurvey survey = surveyDataService.GetSObjects().First() as MSurvey;

			// Get the specific object type of Survey "order", "call_report"
			var surveyEffectiveRT = metadataProvider.GetObjectTypeById(survey.object_type__v, "survey__v")?.ApiName ?? string.Empty;

			// Given the RT of the Suvey, get the corresponding RT for SurveyTarget "Order_survey", "survey_call_report__c"
			string surveyTargetType = metadataProvider.GetObjectTypeByApiName(surveyEffectiveRT, "survey_target__v")?.id;

			// Create a new survey target from the survey using the RT corresponding
			surveyTarget = SObjectBuilder.CreateNewInstance("survey_target__v", surveyTargetType) as MSurveyTarget;
			surveyTarget.territory__v = survey.territory__v;
			surveyTarget.start_date__v = survey.start_date__v;
			surveyTarget.end_date__v = survey.end_date__v;
			surveyTarget.region__v = survey.region__v;
			surveyTarget.language__v = survey.language__v;
			surveyTarget.channels__v = survey.channels__v;
			surveyTarget.name__v = survey.name__v;
			surveyTarget.ownerid__v = MetadataProvider.GetUserInfo()?.userId;
			surveyTarget.no_autoassign__v = true;
			// Pending status is one of the two statuses GetSurveyTarget and GetUserSurveyTarget
			// look for when reusing targets.
			surveyTarget.survey_target_status__v = "pending__v";
			surveyTarget.survey__v = survey.id;
			if (anonymous)
			{
				surveyTarget.anonymous_response__v = true;
			}
			else
			{
				surveyTarget.account_display_name__v = accountName;
				surveyTarget.entity_reference_id__v = accountId;
				surveyTarget.account__v = accountId;
			}
			surveyTarget.account_types__v = survey.account_types__v;
			surveyTarget.territories__v = survey.territories__v;
			surveyTarget.product__v = survey.product__v;
			surveyTarget.detail_group__v = survey.detail_group__v;
			surveyTarget.target_type__v = survey.target_type__v;


			// Creator and modifier are both the owner, and the loaded user record is stored under
			// both references.
			surveyTarget.created_by__v = surveyTarget.ownerid__v;
			surveyTarget.modified_by__v = surveyTarget.ownerid__v;
			var user = DataServiceUtils.GetObjectFromId("user__sys", surveyTarget.ownerid__v);
			surveyTarget.References["modified_by__v"] = user;
			surveyTarget.References["created_by__v"] = user;
			surveyTarget.created_date__v = System.DateTime.Now;
			surveyTarget.modified_date__v = System.DateTime.Now;

			// A suggestion is linked only for suggestion_survey__v surveys when an id is supplied;
			// every other case gives a SIMPLE target.
			if (surveyEffectiveRT == "suggestion_survey__v" && !string.IsNullOrEmpty(suggestionId))
			{
				surveyTarget.suggestion__v = suggestionId;
				surveyTarget.SurveyTargetType = SurveyTargetType.ADHOC_SUGGESTION;
			}
			else
			{
				surveyTarget.SurveyTargetType = SurveyTargetType.SIMPLE;
			}

			// A custom field is copied only if it is defined on survey_target__v, passes
			// CanCopySurveyField, is in the target record type's field list, and appears under the
			// same key in the survey's custom fields.
			var surveyCustomFields = metadataProvider.GetObjectFields("survey_target__v")
																   .Where(CanCopySurveyField)
																   .Select(x => x.Name);

			var surveyTargetCustomFields = metadataProvider.GetObjectTypeFields("survey_target__v", surveyTargetType)
																			.Select(x => x.Name);

			var fieldsToCopy = surveyCustomFields.Intersect(surveyTargetCustomFields).ToHashSet();

			foreach (var f in survey.CustomFields.Keys)
			{
				if (fieldsToCopy.Contains(f))
				{
					surveyTarget.CustomFields[f] = survey.CustomFields[f];
				}
			}

			return surveyTarget;
		}

		/// <summary>
		/// Only custom fields (ending in __c) that are neither unique nor dependent picklists can
		/// be copied.
		/// </summary>
		static bool CanCopySurveyField(Field field) => field is not null
												   && field.Name is not null
												   && !field.Unique
												   && !field.DependentPicklist
												   && field.Name.EndsWith("__c");

		/// <summary>
		/// Reuses the newest pending or saved CLM target for this survey and account whose end date
		/// is today or later. Targets with no end date are passed over. If none qualifies, a new
		/// target is created.
		/// </summary>
		public static MSurveyTarget GetSurveyTarget(string surveyId, string accountName, string accountId)
		{
			List<MSurveyTarget> surveyTargetsWithinDateRange = new List<MSurveyTarget>();
			var metadataProvider = MetadataProvider;
			var today = UserDateUtils.UserToday;
			var predAccountwhere = "account__v = '" + EscapeSql(accountId) + "'";
			// The account filter is widened to the account's id or mobile id, as in
			// QueryValidSurveysForAccount.
			if (metadataProvider.GetFieldDefn("account__v", "mobile_id__v", true) != null)
			{
				MAccount tempAccount = DataServiceUtils.GetObjectFromId("account__v", accountId, new List<string>() { "mobile_id__v", "id" }) as MAccount;
				if (tempAccount != null && !string.IsNullOrEmpty(tempAccount.mobile_id__v))
				{
					predAccountwhere = $"(account__v ='{EscapeSql(tempAccount.id)}' OR account__v ='{EscapeSql(tempAccount.mobile_id__v)}')";
				}
			}

			var surveyTargetDataService = Repository.DataServiceFactory.GetInstance();
			surveyTargetDataService.ObjectName = "survey_target__v";
			surveyTargetDataService.SelectFields = metadataProvider.GetQueryFields("survey_target__v");
			surveyTargetDataService.WhereClause = $"channels__v LIKE '%clm__v%' and " +
								 $"(survey_target_status__v = 'pending__v' or " +
								 $"survey_target_status__v = 'saved__v') and " +
								 $"survey__v = '{EscapeSql(surveyId)}' AND {predAccountwhere}";

			surveyTargetDataService.Execute(loadDependencies: false);

			// Sorted newest first by modified date, so index 0 of the kept list is the most
			// recently modified target in range.
			foreach (MSurveyTarget t in surveyTargetDataService.GetSObjects().OrderByDescending(x => x.modified_date__v))
			{
				if (t.end_date__v != null)
				{
					if (today.CompareTo(t.end_date__v.Value) < 0 || today.CompareTo(t.end_date__v.Value) == 0)
					{
						surveyTargetsWithinDateRange.Add(t);
					}
				}
			}

			if (surveyTargetsWithinDateRange.Count > 0)
			{
				return surveyTargetsWithinDateRange[0];
			}

			return CreateNewSurveyTarget(surveyId, accountName, accountId);
		}

		/// <summary>
		/// Matches by user__v instead of account and applies no date check; it returns the first
		/// pending or saved CLM target in query order, or null when there is none.
		/// </summary>
		public static MSurveyTarget GetUserSurveyTarget(string surveyId, string userId)
		{
			var surveyTargetDataService = Repository.DataServiceFactory.GetInstance();
			surveyTargetDataService.ObjectName = "survey_target__v";
			surveyTargetDataService.SelectFields = MetadataProvider.GetQueryFields("survey_target__v");
			surveyTargetDataService.WhereClause = $"channels__v LIKE '%clm__v%' and " +
												$"(survey_target_status__v = 'pending__v' or " +
												$"survey_target_status__v = 'saved__v') and survey__v = '{EscapeSql(surveyId)}' and " +
												$"user__v = '{EscapeSql(userId)}'";
			surveyTargetDataService.Execute(loadDependencies: false);
			return surveyTargetDataService.GetSObjects().FirstOrDefault() as MSurveyTarget;
		}
	}
}
