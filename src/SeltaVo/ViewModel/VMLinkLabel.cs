/*
 * Builds and filters the option list behind a lookup field. The constructors that take a table
 * store it together with any account id, form view model, field name and flags, and then load
 * data. Init picks a query or fetch for the Table, fills _dataContext with GenericObjectSummary
 * rows and publishes a copy as Results; the account-id constructor sends contract tables to
 * InitContractTemplateSelector instead. Assigning a different ControllingFieldNameValue reruns
 * Init. filter searches and re-sorts the unfiltered _dataContext into Results without querying
 * again, and Cleanup empties both collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using SeltaVo.Database;
using SeltaVo.DataFetcherUtils.Factory;
using SeltaVo.Exceptions;
using SeltaVo.LookupCriteriaFilter;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Metadata;
using SeltaVo.Utils;
using TortenexObjects;
using SeltaVo.Localization;
using SeltaVo.SignOff;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.CoachingReports;
using SeltaVo.ViewModel.Contracts;
using System.Collections.Concurrent;
using SeltaVo.Navigation.Core;
using SeltaVo.ViewModel.BenefitDesigns;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.Coachings;
using SeltaVo.ViewModel.MedicalInsights;
using SeltaVo.ViewModel.Survey__v;
using SeltaVo.ViewModel.SCBehavior__c;
using SeltaVo.ViewModel.Coachings.VIP5;
using SeltaVo.ViewModel.Shell;
using Tortenex.CrmDesktop.Common.Exceptions;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Models;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.VqlAnalyzer.EvaluatedModels;
using Microsoft.Windows.ApplicationModel.Resources;
using CommonServiceLocator;

namespace SeltaVo.ViewModel
{
    public class VMLinkLabel : TortenexObservableObject
    {
        #region Data Model
        /// <summary>
        /// Set only by the account-id constructor. When non-empty it narrows the address, account
        /// plan, benefit design and call2__v queries, the survey lookup and the template partner
        /// query to rows for this account.
        /// </summary>
        private string _accountId;
        /// <summary>
        /// The account's mobile_id__v, fetched once in the constructor. The queries accept
        /// account__v equal to either this value or _accountId, so rows referencing the account
        /// through either column value match.
        /// </summary>
        private string _accountMobileId;
        /// <summary>
        /// The field the lookup is shown for. It is passed to LookupCriteriaFilter and to the
        /// self-reference check. It can be null because several constructors default it.
        /// </summary>
        private string _fldName;
        /// <summary>
        /// Set together with _isBusinessOnly. CreateAccountSummaryFromAccounts tests it first, so
        /// when both flags are true only person accounts are listed.
        /// </summary>
        private bool _isPersonOnly;
        private bool _isBusinessOnly;
        /// <summary>
        /// When true, Init takes the wholesaler branch for account lookups and both person/business
        /// flags are ignored.
        /// </summary>
        private bool _isWholesalerOnly;
        /// <summary>
        /// Checked before the account id in QuerySurveyFieldsToGenericObjectSummaries, so an
        /// anonymous survey lookup never narrows by account.
        /// </summary>
        private bool _anonymousSurvey;
        /// <summary>
        /// referenceTo is compared with each field's ReferenceTo on the lookup table, and value is
        /// the id those fields must equal in the controlling-field predicate.
        /// </summary>
        private (string referenceTo, string value)? _controllingFieldNameValue;

        #region Public Properties
        public (string referenceTo, string value)? ControllingFieldNameValue
        {
            get { return _controllingFieldNameValue; }
            set
            {
                // Nullable tuples compare by value, so assigning an equal pair does not requery. A
                // different pair, including null, reruns Init and not
                // InitContractTemplateSelector.
                if (_controllingFieldNameValue != value)
                {
                    _controllingFieldNameValue = value;
                    Init();
                }
            }
        }
        /// <summary>
        /// Supplies Model to the criteria filter and the self-reference check. Its runtime type
        /// selects the coaching-report and medical-insight branches in Init and filter. When it is
        /// null, no criteria predicate is built.
        /// </summary>
        public VMBase VM { get; set; }
        /// <summary>
        /// Selects the branch in Init, filter and UseResults, and is placed directly after FROM in
        /// the generated queries.
        /// </summary>
        public string Table { get; set; }
        #endregion

        /// <summary>
        /// Full unfiltered row set for the current query. filter always starts from this
        /// collection, so each search runs over every loaded row and not over the previous Results.
        /// Init replaces the instance each time it runs.
        /// </summary>
        protected ObservableCollection<GenericObjectSummary> _dataContext;

        private ObservableCollection<GenericObjectSummary> _results;
        /// <summary>
        /// The setter raises the change notification on every assignment, even when the same
        /// instance is assigned again. Cleanup clears the collection in place instead of replacing
        /// it.
        /// </summary>
        public ObservableCollection<GenericObjectSummary> Results
        {
            get { return _results; }
            set
            {
                _results = value;
                this.RaisePropertyChanged("Results");
            }
        }
        #endregion

        /// <summary>
        /// Resolved in a field initializer, which runs before any constructor body. The service
        /// locator must therefore be configured before an instance is created.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Resolved lazily the first time DoAccountFilter runs, then reused.
        /// </summary>
        private IFullTextSearch _fts;

        /// <summary>
        /// Only stores the field name and runs no query. The other constructors chain here first
        /// and then load data themselves.
        /// </summary>
        public VMLinkLabel(string fieldName)
        {
            this._fldName = fieldName;
        }

        /// <summary>
        /// The account id and mobile id are stored before loading because the account-scoped
        /// queries in Init and the partner query in InitContractTemplateSelector read them. VM is
        /// assigned before loading because both methods read it.
        /// </summary>
        public VMLinkLabel(string table, string accountId, string fieldName = null, VMBase vm = null) : this(fieldName)
        {
            this.Table = table;
            this._accountId = accountId;
            if (!string.IsNullOrEmpty(this._accountId))
            {
                // The as cast yields null for a missing or non-MAccount result, which leaves
                // _accountMobileId null. The queries then match on _accountId alone.
                var account = DataServiceUtils.GetObjectFromId("account__v", _accountId, new List<string> { "mobile_id__v" }) as MAccount;
                this._accountMobileId = account?.mobile_id__v;
            }
            this.VM = vm;

            // Contract lookups created through this constructor list activatable templates with
            // the default All type, instead of the contract rows that Init would return.
            if (table == TortenexObjectName.ContractV)
            {
                InitContractTemplateSelector();
            } 
            else
            {
                Init();
            }
        }

        /// <summary>
        /// Used for account lookups that need person, business or wholesaler narrowing. No account
        /// id is stored here, so the account-scoped branches in Init use the plain table query.
        /// </summary>
        public VMLinkLabel(string table, bool isPersonOnly, bool isBusinessOnly, string fieldName, bool isWholesalerOnly = false, VMBase vm = null) : this(fieldName)
        {
            this._isPersonOnly = isPersonOnly;
            this._isBusinessOnly = isBusinessOnly;
            this._isWholesalerOnly = isWholesalerOnly;
            this.Table = table;
            this.VM = vm;
            Init();
        }

        public VMLinkLabel(string table, VMBase vm, string fieldName = null) : this(fieldName)
        {
            this.Table = table;
            this.VM = vm;
            Init();
        }

        /// <summary>
        /// The anonymous flag is set before Init so that the survey branch picks the anonymous
        /// query.
        /// </summary>
        public VMLinkLabel(string table, bool anonymousSurvey, string fieldName = null) : this(fieldName)
        {
            this.Table = table;
            this._anonymousSurvey = anonymousSurvey;
            Init();
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted literal. For example,
        /// O'Brien becomes O''Brien and is written as 'O''Brien'. A null input returns null, which
        /// string interpolation and concatenation write as an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Builds up to two predicates: criteria from the form, including self-exclusion, and the
        /// controlling field. It then runs the Table-specific query into a fresh _dataContext and
        /// publishes it sorted by Name. The early returns in the coaching-report and
        /// medical-insight branches keep their query order. The contract return without a form
        /// model leaves Results unchanged.
        /// </summary>
        protected virtual void Init()
        {
            string criteriaPredicate = string.Empty;
            // Without a view model there is no record to evaluate lookup criteria against, so
            // criteriaPredicate stays empty.
            if (this.VM != null)
            {
                var criteriaFilter = new LookupCriteriaFilter.LookupCriteriaFilter(this.VM.Model, this._fldName, this.Table);
                criteriaPredicate = criteriaFilter.GetCriteriaPredicate();
                // Appends id != own id when the form's record is of the same table, so a record
                // cannot be picked as its own reference.
                criteriaPredicate = this.AddPreventSelfReferencingPredicateIfNeeded(criteriaPredicate, this.VM.Model, this._fldName, this.Table);
            }

            // A new collection rather than Clear, so a Results copy made earlier is unaffected.
            // Some branches also swap in their own collection.
            _dataContext = new ObservableCollection<GenericObjectSummary>();

            // controlling field
            var controllingFieldPredicate = GetControllingFieldPredicate();

            // Default query reused by the address fallback, the publication and clinical trial
            // non-insight paths and the default case. With Table foo__v and a controlling
            // predicate x = '1' OR y = '1', it becomes Select VAULT_NAME, id from foo__v where x =
            // '1' OR y = '1', using the MUtils.VAULT_NAME column.
            string queryText = string.IsNullOrEmpty(controllingFieldPredicate) ?
                "Select " + MUtils.VAULT_NAME + ", id from " + this.Table :
                $"Select {MUtils.VAULT_NAME}, id from {this.Table} where {controllingFieldPredicate}";

            switch (this.Table)
            {
                // Account rows come from the lookup data fetcher rather than SQL. The
                // controlling-field predicate is not applied here; only criteriaPredicate narrows
                // the list.
                case TortenexObjectName.Account__v:
                    if (this._isWholesalerOnly)
                    {
                        _dataContext = this.CreateAccountSummaryFromAccountsForWholesalers(criteriaPredicate);
                    }
                    else
                    {
                        this._dataContext = CreateAccountSummaryFromAccounts(this._isPersonOnly, this._isBusinessOnly, criteriaPredicate);
                    }
                    break;
                // When an account id is known, the query filters account__v by the id, or by the
                // id and mobile id together when both are set. The controlling-field predicate is
                // used only in the fallback without an account id.
                case TortenexObjectName.Address__v:
                case TortenexObjectName.AccountPlan__v:
                case TortenexObjectName.BenefitDesign__v:
                case "call2__v":
                    string addrquery = string.Empty;
                    if (!string.IsNullOrEmpty(this._accountId) && !string.IsNullOrEmpty(this._accountMobileId))
                    {
                        addrquery = $"Select {MUtils.VAULT_NAME}, id from {this.Table} where account__v='{EscapeSql(this._accountId)}' or account__v='{EscapeSql(this._accountMobileId)}'";
                    }
                    else if (!string.IsNullOrEmpty(this._accountId))
                    {
                        addrquery = "Select " + MUtils.VAULT_NAME + ", id from " + this.Table + " where account__v='" + EscapeSql(this._accountId) + "'";
                    }
                    else
                    {
                        addrquery = queryText;
                    }
                    addrquery = addrquery.CombineWhereQueryWithPredicate(criteriaPredicate);
                    // Plans flagged as templates are removed in addition to the criteria
                    // predicate.
                    if (this.Table == TortenexObjectName.AccountPlan__v)
                    {
                        // For wholesaler, VMAccountPlanSections.PopulateAccountPlanListForWholesaler handles this
                        // so it can show the correct plan types that allow section editing.
                        addrquery = addrquery.CombineWhereQueryWithPredicate(TemplateExclusionQuery.NotTemplatePredicate(TortenexObjectName.AccountPlan__v));
                    }
                    QueryNameIdToAccountSummaries(addrquery, this._dataContext);
                    break;
                // Contract lookups built by the account-id constructor never reach here. This path
                // serves the other constructors and any later ControllingFieldNameValue change.
                case TortenexObjectName.ContractV:
                    string contractQuery = string.Empty;
                    // Both branches below read the form model. Returning here skips the final
                    // Results assignment, so Results keeps its previous value, which is null on a
                    // first run.
                    if (this.VM == null || this.VM.Model == null)
                    {
                        return;
                    }

                    // On forms that are not contract, contract line or contract partner, the
                    // lookup lists contracts with start, end and status columns. Column order must
                    // stay id, name, start, end, status because
                    // QueryContractFieldsToGenericObjectSummaries reads by position.
                    if (this.VM.Model.SObjName != TortenexObjectName.ContractV && this.VM.Model.SObjName != TortenexObjectName.ContractLineV &&
                        this.VM.Model.SObjName != TortenexObjectName.ContractPartnerV)
                    {
                        contractQuery = string.IsNullOrEmpty(controllingFieldPredicate) ?
                                "Select id, name__v, start_date__v, end_date__v, contract_status__v from " + this.Table :
                                "Select id, name__v, start_date__v, end_date__v, contract_status__v from " + this.Table + " where " + controllingFieldPredicate;

                        contractQuery = contractQuery.CombineWhereQueryWithPredicate(criteriaPredicate);
                        this._dataContext = QueryContractFieldsToGenericObjectSummaries(contractQuery);
                    }
                    else
                    {
                        // Without an object_type__v reference on the form record, break leaves
                        // _dataContext empty and Results becomes an empty list.
                        VM.Model.References.TryGetValue("object_type__v", out var objtype);
                        if (objtype == null)
                            break;
                        var rt = this._metadataProvider.GetObjectTypeById(objtype.id, objtype.SObjName);
                        // Exclude templates and agreement from the Child Contract lookup options.
                        var template = _metadataProvider.GetObjectField(TortenexObjectField.TemplateField, TortenexObjectName.ContractV);
                        var agreement = _metadataProvider.GetObjectField(TortenexObjectField.AgreementField, TortenexObjectName.ContractV);
                        // This column fills the fifth position that
                        // QueryContractFieldsToGenericObjectSummaries reads as status, in place of
                        // contract_status__v in the other branch.
                        string associatedNameField = SObject.GetAssociatedStatusName(this.Table);
                        // an inner query on object_type__v adds object type filtering when filtering by record type because
                        // the name could be in use by different record types.
                        contractQuery =
                            $"Select a.id, a.name__v, a.start_date__v, a.end_date__v, a.{associatedNameField}" +
                            $" from {this.Table} a inner join object_type__v b on a.object_type__v=b.id and b.api_name__v='{EscapeSql(rt?.ApiName ?? String.Empty)}'";
                        
                        // Conditions are collected and joined with and, then attached as one where
                        // clause after the join. Template and agreement are excluded only when
                        // those fields exist in the metadata.
                        List<string> whereConditions = new List<string>();
                        if (template != null)
                        {
                            whereConditions.Add($"a.template__v = 'false'");
                        }

                        if (agreement != null)
                        {
                            whereConditions.Add($"a.agreement__v = 'false'");
                        }

                        // if query is constrained to a specific account, constrain the results, but only for
                        // child contracts.
                        if (!string.IsNullOrEmpty(controllingFieldPredicate) && ControllingFieldNameValue is not null)
                        {
                            // Repeats GetControllingFieldPredicate's OR over every contract field
                            // that references the controlling table. The result is wrapped in
                            // parentheses so it joins the other conditions with and. For example,
                            // fields f1 and f2 with value A1 give (f1 = 'A1' OR f2 = 'A1').
                            var referencingField = ControllingFieldNameValue.Value.referenceTo;
                            var referencingFieldValue = ControllingFieldNameValue.Value.value;
                            
                            var contractDescribe = _metadataProvider.GetDescribeObjectResult(this.Table);
                            if (contractDescribe != null)
                            {
                                var sameAccountOr = new List<string>();
                                foreach (var field in contractDescribe.Fields)
                                {
                                    if (field.ReferenceTo == referencingField)
                                    {
                                        sameAccountOr.Add(field.Name + " = " + "'" + EscapeSql(referencingFieldValue) + "'");
                                    }
                                }

                                var sameAccountOrString = String.Join(" OR ", sameAccountOr);
                                whereConditions.Add($"({sameAccountOrString})");
                            }
                        }

                        if (whereConditions.Any())
                        {
                            var joinedConditions = String.Join(" and ", whereConditions);
                            contractQuery += $" where {joinedConditions}";
                        }
                        
                        // Criteria are merged after the where clause is built, so the criteria
                        // predicate is combined with the template, agreement and account
                        // conditions.
                        contractQuery = contractQuery.CombineWhereQueryWithPredicate(criteriaPredicate);
                        _dataContext = QueryContractFieldsToGenericObjectSummaries(contractQuery);
                    }
                    break;
                // Same shape as the default query, but criteria are merged into a query built
                // inline here.
                case "product__v":
                    string productquery = string.IsNullOrEmpty(controllingFieldPredicate) ?
                        "Select " + MUtils.VAULT_NAME + ", id from " + this.Table :
                        "Select " + MUtils.VAULT_NAME + ", id from " + this.Table + " where " + controllingFieldPredicate;
                    productquery = productquery.CombineWhereQueryWithPredicate(criteriaPredicate);
                    QueryNameIdToAccountSummaries(productquery, this._dataContext);
                    break;
                case TortenexObjectName.MedicalEventV:
                    string meventquery = "Select " + MUtils.VAULT_NAME + ", id from " + Table;
                    var activeField = _metadataProvider.GetObjectField("active__v", "medical_event__v", true);
                    // active__v = 'true' is added only when the metadata defines the field, and
                    // the controlling predicate follows it with and.
                    if (activeField != null)
                    {
                        meventquery = string.IsNullOrEmpty(controllingFieldPredicate) ?
                                        $"Select {MUtils.VAULT_NAME}, id from {Table} where active__v = 'true'" :
                                        $"Select {MUtils.VAULT_NAME}, id from {Table} where active__v = 'true' and {controllingFieldPredicate}";
                    }
                    meventquery = meventquery.CombineWhereQueryWithPredicate(criteriaPredicate);
                    QueryNameIdToAccountSummaries(meventquery, this._dataContext);
                    break;
                // Both predicates are merged into one string handed to
                // queryCallObjectiveSummaries, which adds the template exclusion itself.
                case "call_objective__v":
                    var predicate = CombineSqlQueryPredicate.CombinePredicates(new string[]
                    {
                        controllingFieldPredicate,
                        criteriaPredicate
                    });
                    this._dataContext = this.queryCallObjectiveSummaries(predicate);
                    break;
                case TortenexObjectName.Survey__v:
                    var surveyPredicate = CombineSqlQueryPredicate.CombinePredicates(new string[]
                    {
                        controllingFieldPredicate,
                        criteriaPredicate
                    });
                    // The coaching reports page gets only published coaching-report surveys
                    // running today, and Results keeps their start-date ordering instead of the
                    // name sort at the end of Init.
                    if (this.VM != null && this.VM is VMAdvCoachingReportsPage)
                    {
                        this._dataContext = this.queryAdvancedCoachingReportSurveys(surveyPredicate);
                        Results = new ObservableCollection<GenericObjectSummary>(this._dataContext);
                        return;
                    }
                    else
                    {
                        // Other survey lookups go through SurveyUtils, chosen by the anonymous
                        // flag and the account id.
                        this._dataContext = this.QuerySurveyFieldsToGenericObjectSummaries(surveyPredicate);
                    }
                    break;
                case "user__sys":
                    string isActiveFieldName = "isactive__v";
                    string vaultName = MUtils.VAULT_NAME;
                    // Inactive users are excluded only when the isactive__v field exists. The four
                    // branches cover that check with and without a controlling predicate.
                    var stateField = _metadataProvider.GetObjectField(isActiveFieldName, "user__sys");
                    string usequery = stateField != null ?
                            (string.IsNullOrEmpty(controllingFieldPredicate)
                                ? $"Select {vaultName}, id from {Table} where {isActiveFieldName} = 'true'"
                                : $"Select {vaultName}, id from {Table} where {isActiveFieldName} = 'true' and {controllingFieldPredicate}")
                            : (string.IsNullOrEmpty(controllingFieldPredicate) ?
                                 "Select " + vaultName + ", id from " + Table :
                                 $"Select {vaultName}, id from {Table} where {controllingFieldPredicate}");
                    usequery = usequery.CombineWhereQueryWithPredicate(criteriaPredicate);
                    QueryNameIdToAccountSummaries(usequery, this._dataContext);
                    break;
                case "object_type__v":
                    // the Object Type lookup should only appear in the mobile document type and in
                    // only the object type filter properties
                    var acct = this.VM.Model as MAccount;
                    // Rows come from profile metadata, not a query, so neither the criteria nor
                    // the controlling predicate applies. The person-account flag is true only when
                    // the form model is an MAccount with ispersonaccount__v set.
                    foreach (var ot in this._metadataProvider.GetObjectTypesByProfile(this.VM.SObjectName, acct != null && acct.ispersonaccount__v))
                    {
                        this._dataContext.Add(new GenericObjectSummary(
                                                ot.Id,
                                                ot.Label,
                                                default(ColumnData),
                                                default(ColumnData),
                                                default(ColumnData),
                                                default(ColumnData),
                                                default(ColumnData),
                                                default(ColumnData),
                                                default(ColumnData),
                                                default(ColumnData),
                                                default(ColumnData)));
                    }
                    break;
                case TortenexObjectName.PublicationV:
                    // On a medical insight form, publications carry title, account name and date
                    // columns, and Results keeps the query's name-descending order. Other forms
                    // fall through to the plain name and id query.
                    if (this.VM != null && this.VM is VMMedicalInsight)
                    {
                        var mipredicate = CombineSqlQueryPredicate.CombinePredicates(new string[]
                        {
                            controllingFieldPredicate,
                            criteriaPredicate
                        });
                        this._dataContext = this.QueryMedicalInsightPublications(mipredicate);
                        Results = new ObservableCollection<GenericObjectSummary>(this._dataContext);
                        return;
                    }
                    
                    queryText = queryText.CombineWhereQueryWithPredicate(criteriaPredicate);
                    QueryNameIdToAccountSummaries(queryText, this._dataContext);
                    break;
                case TortenexObjectName.ClinicalTrialV:
                    // Mirrors the publication branch, with description, account and phase columns
                    // and name-descending order.
                    if (this.VM != null && this.VM is VMMedicalInsight)
                    {
                        var mipredicate = CombineSqlQueryPredicate.CombinePredicates(new string[]
                        {
                            controllingFieldPredicate,
                            criteriaPredicate
                        });
                        this._dataContext = this.QueryMedicalInsightClinicalTrials(mipredicate);
                        Results = new ObservableCollection<GenericObjectSummary>(this._dataContext);
                        return;
                    }

                    queryText = queryText.CombineWhereQueryWithPredicate(criteriaPredicate);
                    QueryNameIdToAccountSummaries(queryText, this._dataContext);
                    break;
                default:
                    queryText = queryText.CombineWhereQueryWithPredicate(criteriaPredicate);
                    QueryNameIdToAccountSummaries(queryText, this._dataContext);
                    break;
            }

            // OrderBy is stable, so rows with equal names keep their query order.
            Results = new ObservableCollection<GenericObjectSummary>(_dataContext
                                                        .OrderBy(d => d.Name));
        }

        /// <summary>
        /// Returns null when no controlling pair is set or the table has no describe result.
        /// Otherwise it ORs one equality per field whose ReferenceTo matches. For example, with
        /// referenceTo account__v, value A'1 and fields x and y, it returns x = 'A''1' OR y =
        /// 'A''1'. When no field matches, it returns an empty string, which callers treat as absent
        /// through IsNullOrEmpty.
        /// </summary>
        private string GetControllingFieldPredicate()
        {
            if (!ControllingFieldNameValue.HasValue)
            {
                return null;
            }

            string referenceTo = ControllingFieldNameValue.Value.referenceTo;
            string value = ControllingFieldNameValue.Value.value;
            
            var tableDescribe = _metadataProvider.GetDescribeObjectResult(this.Table);
            if (tableDescribe == null)
            {
                return null;
            }

            var controllingFieldOr = new List<string>();
            foreach (var field in tableDescribe.Fields)
            {
                if (field.ReferenceTo == referenceTo)
                {
                    controllingFieldOr.Add(field.Name + " = " + "'" + EscapeSql(value) + "'");
                }
            }

            return String.Join(" OR ", controllingFieldOr);
        }

        /// <summary>
        /// Runs two queries: activated templates of the allowed object types, then partner rows
        /// linking those templates to this account. It keeps templates that have not ended, that
        /// belong to this account when account-specific, and whose type has available contract line
        /// and partner types. Results is replaced only when at least one template survives.
        /// </summary>
        public void InitContractTemplateSelector(ContractTemplateType type = ContractTemplateType.All)
        {
            // VM may be null here, unlike in Init. A null model is passed to the criteria filter
            // and the self-reference check.
            var criteriaFilter = new LookupCriteriaFilter.LookupCriteriaFilter(this.VM?.Model, this._fldName, TortenexObjectName.ContractV);
            var criteriaPredicate = criteriaFilter.GetCriteriaPredicate();
            criteriaPredicate = this.AddPreventSelfReferencingPredicateIfNeeded(criteriaPredicate, this.VM?.Model, this._fldName, Table);
            this._dataContext = new ObservableCollection<GenericObjectSummary>();
            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = TortenexObjectName.ContractV;
            dataService.SelectFields = _metadataProvider.GetQueryFields(TortenexObjectName.ContractV);
            dataService.WhereClause = $"{TortenexObjectField.ContractStatusField} = 'activated__v' and {TortenexObjectField.TemplateField} = 'true'";
            
            // Each non-All type adds one extra flag condition, and All adds none.
            if (type == ContractTemplateType.ProductBound)
            {
                dataService.WhereClause += $" and {TortenexObjectField.ProductBound} = 'true'";
            }

            if (type == ContractTemplateType.AccountSpecificTemplate)
            {
                dataService.WhereClause += $" and {TortenexObjectField.AccountSpecificTemplate} = 'true'";
            }

            // Starts from every contract object type id and removes the one matching
            // EMSpeakerContractrecordType. The remaining ids restrict the where clause.
            var templateRT = _metadataProvider.GetObjectTypes(TortenexObjectName.ContractV).Select(x => x.Id).ToList();
            var emspeakerRT = _metadataProvider.GetObjectTypeByApiName(TortenexObjectField.EMSpeakerContractrecordType, TortenexObjectName.ContractV);

            // exclude em_speaker_contract__v record templates
            if (emspeakerRT != null && templateRT.Contains(emspeakerRT.Id))
            {
                templateRT.Remove(emspeakerRT.Id);
            }

            dataService.WhereClause += " AND object_type__v in " + templateRT.ToCommaSeperated();
            // Criteria from the form are merged after the type restriction, so they further narrow
            // the activated templates.
            dataService.WhereClause = CombineSqlQueryPredicate.CombinePredicates(new string[] { dataService.WhereClause, criteriaPredicate });
            dataService.Execute(true);

            // Ids of every template returned, which limits the partner query to those contracts.
            List<string> contractIds = new List<string>();
            foreach (var contract in dataService.GetSObjects())
            {
                contractIds.Add(contract.id);
            }

            var partnerDataService = DataServiceFactory.GetInstance();
            partnerDataService.ObjectName = TortenexObjectName.ContractPartnerV;
            partnerDataService.SelectFields = _metadataProvider.GetQueryFields(TortenexObjectName.ContractPartnerV);
            // Without a mobile id only _accountId is matched. Otherwise the account field may hold
            // either id, mirroring the account-scoped queries in Init.
            if (String.IsNullOrEmpty(_accountMobileId))
            {
                partnerDataService.WhereClause =
                    $"{ObjectReferenceFields.ContractField} in {contractIds.ToCommaSeperated(false)}" +
                    $" and {ObjectReferenceFields.AccountField} ='" + EscapeSql(_accountId) + "'";
            }
            else
            {
                partnerDataService.WhereClause =
                    $"{ObjectReferenceFields.ContractField} in {contractIds.ToCommaSeperated(false)}" +
                    $" and ({ObjectReferenceFields.AccountField} ='{EscapeSql(_accountId)}' OR {ObjectReferenceFields.AccountField} = '{EscapeSql(_accountMobileId)}')";
            }
            partnerDataService.Execute(true);
            var contractPartners = partnerDataService.GetSObjects();

            // Describe results are fetched once, outside the loop. Their ObjectTypes carry the
            // Available flag checked for each template.
            var cpDescribe = _metadataProvider.GetDescribeObjectResult(TortenexObjectName.ContractPartnerV);
            var clDescribe = _metadataProvider.GetDescribeObjectResult(TortenexObjectName.ContractLineV);

            // The foreach casts each object to MContract. The expiry test reads end_date__v.Value,
            // so each template needs an end date. A template ending today passes because CompareTo
            // returns 0.
            foreach (MContract contract in dataService.GetSObjects())
            {
                // don't bother with contract that expired
                if (contract.end_date__v.Value.CompareTo(DateTime.Now.Date) < 0)
                    continue;

                bool forCorrectAccount = true;
                // Only account-specific templates need a matching partner row among those fetched
                // for this account. When contractPartners is null, every such template passes.
                if (contract.account_specific_template__v)
                {
                    forCorrectAccount = contractPartners == null || contractPartners.FirstOrDefault(x => (x as MContractPartner).contract__v == contract.id) != null;
                }

                // only show account specific templates for the account the lookup is being shown on
                if (forCorrectAccount)
                {
                    // A template whose object type is unknown is skipped. Line and partner object
                    // types are looked up by the contract type's api name, so all three must share
                    // it.
                    var rt = _metadataProvider.GetObjectTypeById(contract.object_type__v, TortenexObjectName.ContractV);
                    if (rt == null)
                        continue;
                    var clRT = _metadataProvider.GetObjectTypeByApiName(rt.ApiName, TortenexObjectName.ContractLineV);
                    var cpRT = _metadataProvider.GetObjectTypeByApiName(rt.ApiName, TortenexObjectName.ContractPartnerV);

                    var foundcl = clRT == null ? null : clDescribe.ObjectTypes.FirstOrDefault(x => x.Id == clRT.Id);
                    var foundcp = cpRT == null ? null : cpDescribe.ObjectTypes.FirstOrDefault(x => x.Id == cpRT.Id);
                    // if the contract, contract line or contract pariter are not available in the system, then the template cannot be used
                    if (foundcl != null && foundcp != null && foundcl.Available && foundcp.Available)
                    {
                        // Columns hold description, type label, product-bound flag text and type
                        // id, and Name holds the template name, which is the final sort key.
                        this._dataContext.Add(new GenericObjectSummary(
                                                    contract.id,
                                                    contract.name__v,
                                                    new ColumnData(contract.description__v, FieldType.String),
                                                    new ColumnData(rt.Label, FieldType.String),
                                                    new ColumnData(contract.product_bound__v.ToString(), FieldType.String),
                                                    new ColumnData(rt.id, FieldType.String),
                                                    default(ColumnData),
                                                    default(ColumnData),
                                                    default(ColumnData),
                                                    default(ColumnData),
                                                    default(ColumnData)));
                    }
                }
            }

            // An empty result leaves Results as it was, which is null when called from the
            // constructor.
            if (this._dataContext.Count > 0)
            {
                Results = new ObservableCollection<GenericObjectSummary>(_dataContext.OrderBy(d => d.Name));
            }
        }

        /// <summary>
        /// Selection order is anonymous surveys first, then all valid surveys when no account is
        /// set, then surveys valid for the account. The predicate is forwarded in every case.
        /// </summary>
        internal virtual ObservableCollection<GenericObjectSummary> QuerySurveyFieldsToGenericObjectSummaries(string predicate)
        {
            ObservableCollection<GenericObjectSummary> summaries = null;

            if (this._anonymousSurvey)
            {
                summaries = SurveyUtils.QueryValidAnonymousSurveys(predicate: predicate);
            }
            else if (string.IsNullOrEmpty(this._accountId))
            {
                summaries = SurveyUtils.QueryValidSurveys(true, predicate);
            }
            else
            {
                summaries = SurveyUtils.QueryValidSurveysForAccount(this._accountId, predicate: predicate);
            }
            return summaries;
        }
                                                                        
        /// <summary>
        /// Leaves the predicate unchanged unless the field name and table are both set and the
        /// parent record's SObjName equals the referencing table. For example, contract C1 looking
        /// up contracts gets id != 'C1' combined with the existing criteria.
        /// </summary>
        protected string AddPreventSelfReferencingPredicateIfNeeded(string predicate, SObject parentObject, string fieldName, string referencingTable)
        {
            if (fieldName.IsSomething() && referencingTable.IsSomething())
            {
                // There is REALLY no way a child object for a different parent can be in scope here, but if that
                // ever changes because, heaven forbid, a UI component is shared, then the check of the type of the
                // rendered form is in order.
                if (parentObject?.SObjName == referencingTable)
                {
                    // Self referencing, let's build the list of ids to exclude from this lookup
                    predicate = CombineSqlQueryPredicate.CombinePredicates(new string[] { predicate, "id != '" + EscapeSql(parentObject.id) + "'" });
                }
            }
            return predicate;
        }

        /// <summary>
        /// Reads columns by position: id, name, start date, end date and status. A query or read
        /// failure is logged and the rows read so far are returned.
        /// </summary>
        private ObservableCollection<GenericObjectSummary> QueryContractFieldsToGenericObjectSummaries(string query)
        {
            var summaries = new ObservableCollection<GenericObjectSummary>();
            var conn = DbFunc.NewPooledConn;
            // The pooled connection's lock is held for the whole command and reader.
            using (conn.Lock())
            {
                var cmd = conn.CreateCommand();
                cmd.CommandText = query;
                try
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string id = reader.VGetString(0);
                            string name = reader.VGetString(1);
                            var startDate = new ColumnData(reader.VGetString(2), FieldType.Date);
                            var endDate = new ColumnData(reader.VGetString(3), FieldType.Date);
                            ColumnData status = new ColumnData(reader.VGetString(4), FieldType.String);
                            // The picklist definition is fetched for every row. A raw status is
                            // replaced by the label of the matching active picklist value; an
                            // inactive or unknown status keeps its raw text.
                            var statuses = _metadataProvider.GetFieldDefn("contract__v", "contract_status__v");
                            if (statuses != null)
                            {
                                foreach (var pl in statuses.ActivePicklistValues)
                                {
                                    if (pl.Name == status.DisplayString)
                                    {
                                        status.DisplayString = pl.Label;
                                        break;
                                    }
                                }
                            }
                            summaries.Add(new GenericObjectSummary(id, name, startDate, endDate, status,
                                                  default(ColumnData),
                                                  default(ColumnData),
                                                  default(ColumnData),
                                                  default(ColumnData),
                                                  default(ColumnData),
                                                  default(ColumnData)));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteException("getContractSummary", ex);
                }
            }
            return summaries;
        }

        /// <summary>
        /// Reads the fetcher directly rather than the virtual GetAccountsSummaries, so overrides do
        /// not change this list. After optional criteria filtering, it keeps valid accounts whose
        /// object type id equals the wholesaler type's id.
        /// </summary>
        private ObservableCollection<GenericObjectSummary> CreateAccountSummaryFromAccountsForWholesalers(string criteriaFilter = null)
        {
            var summaries = new ObservableCollection<GenericObjectSummary>();
            var accountDatas = LookupDataFetcher.DataFetcher.GetAccountsSummaries();
            var wholesalerRt = _metadataProvider.GetObjectTypeByApiName("wholesaler__v", TortenexObjectName.Account__v);

            if (criteriaFilter.IsSomething())
            {
                accountDatas = AdditionCriteriaVqlFiltering(accountDatas, criteriaFilter, TortenexObjectName.Account__v);
            }

            foreach (var accounData in accountDatas)
            {
                if (accounData.IsValid && accounData.MAcct.object_type__v == wholesalerRt.id)
                {
                    // Same column layout as CreateAccountSummaryFromAccounts: location, identifier
                    // (empty when null) and address. DoAccountFilter's search and column remapping
                    // depend on this layout.
                    var gos = new GenericObjectSummary(accounData.MAcct.id,
                            accounData.AcctFormattedName,
                            new ColumnData(accounData.PreferredLocation, FieldType.String),
                            new ColumnData(accounData.MAcct.account_identifier__v ?? string.Empty, FieldType.String),
                            new ColumnData(accounData.PreferredAddress, FieldType.String),
                            null,
                            null,
                            null,
                            null,
                            null,
                            null);
                    gos.Icon = accounData.Icon;
                    gos.IsPerson = accounData.MAcct.ispersonaccount__v;
                    gos.ShowIdentifier = accounData.IsShowIdentifier;
                    summaries.Add(gos);
                }
            }
            return summaries;
        }

        /// <summary>
        /// With forPersonOnly, only person accounts are kept. With forBusinessOnly, only non-person
        /// accounts are kept. With neither flag, every valid account is kept. forPersonOnly wins
        /// when both are true.
        /// </summary>
        protected ObservableCollection<GenericObjectSummary> CreateAccountSummaryFromAccounts(bool forPersonOnly, bool forBusinessOnly,
                                                                                              string criteriaFilter = null)
        {
            var summaries = new ObservableCollection<GenericObjectSummary>();
            var accountDatas = GetAccountsSummaries();
            if (criteriaFilter.IsSomething())
            {
                // AdditionCriteriaVqlFiltering needs a List, so the enumerable from the virtual
                // source is materialised first.
                accountDatas = AdditionCriteriaVqlFiltering(accountDatas.ToList(), criteriaFilter, TortenexObjectName.Account__v);
            }

            foreach (var accounData in accountDatas)
            {
                if (accounData.IsValid)
                {
                    bool addAccount = false;
                    if (forPersonOnly)
                    {
                        if (accounData.MAcct.ispersonaccount__v)
                        {
                            addAccount = true;
                        }
                    }
                    else if (forBusinessOnly)
                    {
                        if (!accounData.MAcct.ispersonaccount__v)
                        {
                            addAccount = true;
                        }
                    }
                    else
                    {
                        addAccount = true;
                    }

                    if (addAccount)
                    {
                        var gos = new GenericObjectSummary(accounData.MAcct.id,
                                                           accounData.AcctFormattedName,
                                                           new ColumnData(accounData.PreferredLocation, FieldType.String),
                                                           new ColumnData(accounData.MAcct.account_identifier__v ?? string.Empty, FieldType.String),
                                                           new ColumnData(accounData.PreferredAddress, FieldType.String),
                                                           null,
                                                           null,
                                                           null,
                                                           null,
                                                           null,
                                                           null);
                        gos.Icon = accounData.Icon;
                        gos.IsPerson = accounData.MAcct.ispersonaccount__v;
                        gos.ShowIdentifier = accounData.IsShowIdentifier;
                        summaries.Add(gos);
                    }
                }
            }
            return summaries;
        }
     
        /// <summary>
        /// Overridable source for the non-wholesaler account list, returning the fetcher's cached
        /// account data.
        /// </summary>
        public virtual IEnumerable<LookupData> GetAccountsSummaries()
        {
            return LookupDataFetcher.DataFetcher.GetAccountsSummaries();
        }

        /// <summary>
        /// Returns input unchanged for an empty expression or empty list. Otherwise it queries the
        /// ids that satisfy the expression and keeps entries whose MAcct.id is among them,
        /// preserving input order.
        /// </summary>
        private List<LookupData> AdditionCriteriaVqlFiltering(List<LookupData> input, string vqlExpression, string tableName)
        {
            if (vqlExpression.IsNothing() || !input.Any())
            {
                return input;
            }

            var filteringObjects = DataServiceUtils.GetObjectsByQuery(tableName, new HashSet<string> { "id" }, vqlExpression);
            var filteredIds = filteringObjects.Select(x => x.id).ToList();
            
            return input.Where(x => filteredIds.Contains(x.MAcct.id)).ToList();
        }

        /// <summary>
        /// Appends to the caller's collection rather than creating one. Column 0 is read as name
        /// and column 1 as id, so every query routed here must select VAULT_NAME before id.
        /// Failures are logged and earlier rows kept.
        /// </summary>
        private void QueryNameIdToAccountSummaries(string cmdText, ObservableCollection<GenericObjectSummary> summaries)
        {
            var conn = DbFunc.NewPooledConn;
            using (conn.Lock())
            {
                var cmd = conn.CreateCommand();
                cmd.CommandText = cmdText;
                try
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string name = reader.VGetString(0);
                            string id = reader.VGetString(1);
                            summaries.Add(new GenericObjectSummary(id, name,
                                                                   default(ColumnData),
                                                                   default(ColumnData),
                                                                   default(ColumnData),
                                                                   default(ColumnData),
                                                                   default(ColumnData),
                                                                   default(ColumnData),
                                                                   default(ColumnData),
                                                                   default(ColumnData),
                                                                   default(ColumnData)));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteException("getAccountSummary", ex);
                }
            }
        }

        /// <summary>
        /// The caller's predicate is combined with a template exclusion for call_objective__v. Each
        /// objective becomes a row with its title in Column2.
        /// </summary>
        public ObservableCollection<GenericObjectSummary> queryCallObjectiveSummaries(string predicate)
        {
            var summaries = new ObservableCollection<GenericObjectSummary>();
            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "call_objective__v";
            dataService.SelectFields = new HashSet<string> { "id", "name__v", "title__v" };
            dataService.WhereClause = CombineSqlQueryPredicate.CombinePredicates(new string[]
                {
                    predicate,
                    TemplateExclusionQuery.NotTemplatePredicate("call_objective__v")
                });

            dataService.Execute(true);
            List<MCallObjective> objectives = dataService.GetSObjects().Cast<MCallObjective>().ToList();
            if (objectives != null && objectives.Count > 0)
            {
                foreach (var item in objectives)
                {
                    summaries.Add(new GenericObjectSummary(
                                                         item.id,
                                                         item.name__v,
                                                           new ColumnData(item.title__v, FieldType.String),
                                                           default(ColumnData),
                                                           default(ColumnData),
                                                           default(ColumnData),
                                                           default(ColumnData),
                                                           default(ColumnData),
                                                           default(ColumnData),
                                                           default(ColumnData),
                                                           default(ColumnData)));
                }
            }
            return summaries;
        }

        /// <summary>
        /// The where clause is set only when the predicate is non-empty. When publication__v has an
        /// account__v field, the account__vr parent join loads the account's formatted name into
        /// References. Rows are ordered by name descending, then date ascending, with title,
        /// account name and a culture-formatted date plus the raw date.
        /// </summary>
        public ObservableCollection<GenericObjectSummary> QueryMedicalInsightPublications(string predicate)
        {
            var summaries = new ObservableCollection<GenericObjectSummary>();
            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "publication__v";
            dataService.SelectFields = new HashSet<string>
            {
                "id",
                "name__v",
                "title__v",
                "account__v",
                "date__v"
            };

            if (!string.IsNullOrEmpty(predicate))
            {
                dataService.WhereClause = predicate;
            }

            dataService.ResultType = SObjectBuilder.GetModelType("publication__v");

            var accountField = _metadataProvider.GetFieldDefn("publication__v", "account__v");
            if (accountField != null)
            {
                // Add join to parent data service to load parent's info as well
                var parentDataService = DataServiceFactory.GetInstance();
                parentDataService.ObjectName = "account__v";
                parentDataService.SelectFields = new HashSet<string>
                {
                    "id",
                    "name__v",
                    "formatted_name__v"
                };
                dataService.AddParent("account__vr", parentDataService);
                parentDataService.ResultType = typeof(MAccount);
            }

            dataService.Execute(true);
            var publications = dataService.GetSObjects();

            if (publications != null && publications.Count > 0)
            {
                var sortedPublications = from p in publications
                                         let t = p as MPublication
                                         orderby t.name__v descending,
                                                 t.date__v
                                         select t;

                foreach (MPublication p in sortedPublications)
                {
                    SObject account = null;
                    string accountName = string.Empty;
                    // Without the parent join, or when the account is missing, the account column
                    // stays an empty string.
                    if (p.References.TryGetValue("account__vr", out account))
                    {
                        var acct = account as MAccount;
                        if (acct != null)
                        {
                            accountName = acct.formatted_name__v;
                        }
                    }
                    summaries.Add(new GenericObjectSummary(
                                                        p.id,
                                                        p.name__v,
                                                        new ColumnData(p.title__v, FieldType.String),
                                                        new ColumnData(accountName, FieldType.String),
                                                        new ColumnData(LocalizationUtils.DateToString(p.date__v, LocalizationUtils.Culture), p.date__v, FieldType.Date),
                                                        default(ColumnData),
                                                        default(ColumnData),
                                                        default(ColumnData),
                                                        default(ColumnData),
                                                        default(ColumnData),
                                                        default(ColumnData)));
                }
            }

            return summaries;
        }

        /// <summary>
        /// Same pattern as QueryMedicalInsightPublications for clinical_trial__v, with description,
        /// account name and phase columns, ordered by name descending, then phase.
        /// </summary>
        public ObservableCollection<GenericObjectSummary> QueryMedicalInsightClinicalTrials(string predicate)
        {
            var summaries = new ObservableCollection<GenericObjectSummary>();
            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "clinical_trial__v";
            dataService.SelectFields = new HashSet<string>
            {
                "id",
                "name__v",
                "description__v",
                "account__v",
                "phase__v"
            };

            if (!string.IsNullOrEmpty(predicate))
            {
                dataService.WhereClause = predicate;
            }

            dataService.ResultType = SObjectBuilder.GetModelType("clinical_trial__v");

            var accountField = _metadataProvider.GetFieldDefn("clinical_trial__v", "account__v");
            if (accountField != null)
            {
                // Add join to parent data service to load parent's info as well
                var parentDataService = DataServiceFactory.GetInstance();
                parentDataService.ObjectName = "account__v";
                parentDataService.SelectFields = new HashSet<string>
                {
                    "id",
                    "name__v",
                    "formatted_name__v"
                };
                dataService.AddParent("account__vr", parentDataService);
                parentDataService.ResultType = typeof(MAccount);
            }

            dataService.Execute(true);
            var clinicalTrials = dataService.GetSObjects();

            if (clinicalTrials != null && clinicalTrials.Count > 0)
            {
                var sortedClinicalTrials = from p in clinicalTrials
                                         let t = p as MClinicalTrial
                                         orderby t.name__v descending,
                                                 t.phase__v
                                         select t;

                foreach (MClinicalTrial p in sortedClinicalTrials)
                {
                    SObject account = null;
                    string accountName = string.Empty;
                    if (p.References.TryGetValue("account__vr", out account))
                    {
                        var acct = account as MAccount;
                        if (acct != null)
                        {
                            accountName = acct.formatted_name__v;
                        }
                    }
                    summaries.Add(new GenericObjectSummary(
                                                        p.id,
                                                        p.name__v,
                                                        new ColumnData(p.description__v, FieldType.String),
                                                        new ColumnData(accountName, FieldType.String),
                                                        new ColumnData(p.phase__v, FieldType.String),
                                                        default(ColumnData),
                                                        default(ColumnData),
                                                        default(ColumnData),
                                                        default(ColumnData),
                                                        default(ColumnData),
                                                        default(ColumnData)));
                }
            }

            return summaries;
        }

        #region AdvancedCoachingReports
        /// <summary>
        /// Returns an empty list when no coaching-report survey type exists. Otherwise it queries
        /// published surveys of that type, adding the predicate with and when one is present. It
        /// keeps those with start &lt;= today &lt;= end by the user's date. For example, a survey
        /// whose start is day 1 and end is day 10 is listed through day 10 and dropped on day 11.
        /// </summary>
        public ObservableCollection<GenericObjectSummary> queryAdvancedCoachingReportSurveys(string predicate)
        {
            var summaries = new ObservableCollection<GenericObjectSummary>();
            var coachingReportRT = _metadataProvider.GetObjectTypeByApiName(ObjectTypeApiNames.CoachingReportV, TortenexObjectName.Survey__v);
            if (coachingReportRT == null)
            {
                return summaries;
            }

            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = TortenexObjectName.Survey__v;
            dataService.SelectFields = new HashSet<string>
            {
                MUtils.ID,
                MUtils.VAULT_NAME,
                TortenexObjectField.StartDateField,
                TortenexObjectField.EndDateField
            };
            dataService.WhereClause = predicate.IsSomething() ? $"{ObjectReferenceFields.TypeField}='{coachingReportRT.Id}' and " +
                $"{TortenexObjectField.SurveyStatusField}='{TortenexObjectField.PublishedPicklistValue}' and {predicate}" : 
                $"{ObjectReferenceFields.TypeField}='{coachingReportRT.Id}' and " +
                $"{TortenexObjectField.SurveyStatusField}='{TortenexObjectField.PublishedPicklistValue}'";
            dataService.Execute(true);
            var surveys = dataService.GetSObjects();
            if (surveys != null && surveys.Count > 0)
            {
                var today = UserDateUtils.UserToday;
                var validSurveys = from s in surveys
                            let t = s as MSurvey
                            orderby t.start_date__v descending,
                                    t.end_date__v
                            select t;

                // Start and end dates are read through Value, so each survey must have both. Rows
                // are added newest start first, with start and end in Column2 and Column3.
                foreach (MSurvey s in validSurveys)
                {
                    if (today.CompareTo(s.start_date__v.Value) >= 0)
                    {
                        if (today.CompareTo(s.end_date__v.Value) <= 0)
                        {
                            summaries.Add(new GenericObjectSummary(s.id, s.name__v,
                                                    new ColumnData(LocalizationUtils.DateToString(s.start_date__v, LocalizationUtils.Culture), s.start_date__v, FieldType.Date),
                                                    new ColumnData(LocalizationUtils.DateToString(s.end_date__v, LocalizationUtils.Culture), s.end_date__v, FieldType.Date),
                                                    default(ColumnData),
                                                    default(ColumnData),
                                                    default(ColumnData), default(ColumnData), default(ColumnData), default(ColumnData),
                                                    default(ColumnData)));
                        }
                    }
                }
            }
            return summaries;
        }

        #endregion

        /// <summary>
        /// Always filters from the full _dataContext, so successive searches are independent.
        /// column is the sort index passed to filterByColumn, where 0 means Name and n means
        /// Column(n+1). useDefaultSort applies only to the coaching-reports survey path.
        /// </summary>
        public void filter(string searchText, bool isAscend, int column = 0, bool useDefaultSort = false)
        {
            var allItems = _dataContext;

            if (this.Table == TortenexObjectName.Survey__v)
            {
                if (this.VM != null && this.VM is VMAdvCoachingReportsPage)
                {
                    // An empty search on the coaching page skips matching entirely and only
                    // re-sorts every row.
                    if (String.IsNullOrEmpty(searchText))
                    {
                        if (useDefaultSort)
                        {
                            // Rows with a start date come first, newest start first, then by
                            // earliest end, which mirrors the order
                            // queryAdvancedCoachingReportSurveys produced.
                            var sortedList = allItems
                                .OrderBy(x => String.IsNullOrEmpty(x.Column2.DisplayString))
                                .ThenByDescending(x => x.Column2.SortValue)
                                .ThenBy(x => x.Column3.SortValue);
                            Results = new ObservableCollection<GenericObjectSummary>(sortedList);
                            return;
                        }

                        var sortedList2 = filterByColumn(column, allItems, isAscend);
                        Results = new ObservableCollection<GenericObjectSummary>(sortedList2);
                        return;
                    }

                    // With the ?. operator, a null DisplayString yields a null int?, and the >= 0
                    // comparison is false, so rows with a blank column simply fail to match on it.
                    var filteredItems = allItems
                        .Where(d => d.Name.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0
                                    || d.Column2.DisplayString?.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0
                                    || d.Column3.DisplayString?.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0);


                    if (useDefaultSort)
                    {
                        var sortedItems = filteredItems
                            .OrderBy(x => String.IsNullOrEmpty(x.Column2.DisplayString))
                            .ThenByDescending(x => x.Column2.SortValue)
                            .ThenBy(x => x.Column3.SortValue);
                        Results = new ObservableCollection<GenericObjectSummary>(sortedItems);
                        return;
                    }

                    var filtered = filterByColumn(column, filteredItems, isAscend);
                    Results = new ObservableCollection<GenericObjectSummary>(filtered);
                    return;

                }
                
                // Non-coaching surveys match name or Columns 2 through 5. There is no empty-search
                // shortcut, but IndexOf of an empty string returns 0, so every row with a non-null
                // name matches.
                var allSurveyFields = allItems
                    .Where(d => d.Name.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0
                                || d.Column2.DisplayString?.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0
                                || d.Column3.DisplayString?.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0
                                || d.Column4.DisplayString?.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0
                                || d.Column5.DisplayString?.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0);
                
                allSurveyFields = filterByColumn(column, allSurveyFields, isAscend);
 
                Results = new ObservableCollection<GenericObjectSummary>(allSurveyFields);
            }
            else if (this.Table == TortenexObjectName.ContractV)
            {
                // Contract rows match on name or Columns 2 through 4: start date, end date and
                // status for contract lists, or description, type label and product-bound text for
                // templates.
                var items = allItems.Where(d =>
                    d.Name.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0
                    || d.Column2.DisplayString.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0
                    || d.Column3.DisplayString.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0
                    || d.Column4.DisplayString.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0
                ); 

                items = filterByColumn(column, items, isAscend);
                Results = new ObservableCollection<GenericObjectSummary>(items);
            }
            else if (this.Table == TortenexObjectName.Account__v)
            {
                IEnumerable<GenericObjectSummary> filteredItems = new List<GenericObjectSummary>();
                // On a medical insight form with an empty search, the default accounts come from
                // the linked interaction if one is set, otherwise from the linked medical event.
                if (this.VM != null && this.VM is VMMedicalInsight && String.IsNullOrEmpty(searchText))
                {
                    VMMedicalInsight medInsight = this.VM as VMMedicalInsight;
                    HashSet<string> defaultAccountIds = new HashSet<string>();

                    if (!String.IsNullOrEmpty(medInsight.MedicalInsight.interaction__v))
                    {
                        defaultAccountIds = this.GeDefaultAccountIdsFromCallForMedInsight(medInsight.MedicalInsight.interaction__v);
                    }
                    else if (!String.IsNullOrEmpty(medInsight.MedicalInsight.medical_event__v))
                    {
                        defaultAccountIds = this.GeDefaultAccountIdsFromMedEventForMedInsight(medInsight.MedicalInsight.medical_event__v);
                    }

                    // When defaults were found, only those accounts are shown, in _dataContext
                    // order and without column sorting. Otherwise the normal account search runs.
                    if (defaultAccountIds.Count > 0)
                    {
                        filteredItems = allItems.Where(d => defaultAccountIds.Contains(d.Id));
                    }
                    else
                    {
                        filteredItems = DoAccountFilter(searchText, isAscend, column, allItems);
                    }
                }
                else
                {
                    filteredItems = DoAccountFilter(searchText, isAscend, column, allItems);
                }

                Results = new ObservableCollection<GenericObjectSummary>(filteredItems);
            }
            else if (this.VM != null && this.VM is VMMedicalInsight 
                                     && (this.Table == TortenexObjectName.PublicationV || this.Table == TortenexObjectName.ClinicalTrialV))
            {
                // Publication and clinical trial rows match on Column2 (title or description) and
                // Column3 (account name), not on Name.
                var filtered = allItems.Where(d => d.Column2.DisplayString.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0
                                                   || d.Column3.DisplayString.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0
                                                   );
                filtered = filterByColumn(column, filtered, isAscend);
                Results = new ObservableCollection<GenericObjectSummary>(filtered);
            }
            else
            {
                // Every other table matches by name only.
                IEnumerable<GenericObjectSummary> filteredItems = allItems
                    .Where(d => d.Name.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0);

                filteredItems = filterByColumn(column, filteredItems, isAscend);
                
                Results = new ObservableCollection<GenericObjectSummary>(filteredItems);
            }
        }

        /// <summary>
        /// Two modes. With advanced search enabled and the index ready, results come from
        /// IFullTextSearch. Otherwise a substring match runs over name, location and address, plus
        /// identifier when account_identifier__v exists.
        /// </summary>
        private IEnumerable<GenericObjectSummary> DoAccountFilter(string searchText, bool isAscend, int column, 
                                                                  ObservableCollection<GenericObjectSummary> filteredItems)
        {
            _fts = _fts ?? CommonServiceLocator.ServiceLocator.Current.GetInstance<IFullTextSearch>();
            if (TortenexSettings.IsAdvancedSearchEnabled && _fts.IsInitializationCompleted)
            {
                // In the event that search text is empty full text search will give no results
                if (String.IsNullOrEmpty(searchText))
                {
                    return filterByColumn(column, filteredItems.ToList(), isAscend);
                }

                // RunSync blocks the calling thread until the async search completes.
                var foundIdPairs = SeltaVo.Utils.AsyncHelpers.RunSync(() => _fts.FindMatchingAccountsAsync(searchText, true));
                var accountsMatched = new List<GenericObjectSummary>();
                // Each match is a pair of ids, and a row matches if its Id equals either one. The
                // Contains check stops one row being added twice when several pairs resolve to it.
                // Rows are collected in search-result order and then sorted.
                foreach (var idPair in foundIdPairs)
                {
                    var item = filteredItems
                        .FirstOrDefault(x => x.Id == idPair.Item1 || x.Id == idPair.Item2);

                    if (item != null && !accountsMatched.Contains(item))
                    {
                        accountsMatched.Add(item);
                    }
                }
                
                return filterByColumn(column, accountsMatched, isAscend);
            }

            var filtered = filteredItems.Where(d => d.Name.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0
                                                    || d.Column2.DisplayString.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0
                                                    || d.Column4.DisplayString.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0
                );

            // Identifier, in Column3, is searched only when the field exists. Column sorting then
            // uses the index unchanged.
            if (_metadataProvider.GetObjectField("account_identifier__v", "account__v") != null)
            {
                filtered = filteredItems.Where(d => d.Name.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0
                                                    || d.Column2.DisplayString.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0
                                                    || d.Column3.DisplayString.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0
                                                    || d.Column4.DisplayString.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0
                );

                filtered = filterByColumn(column, filtered, isAscend);
            }
            else if (column == 2)
            {
                // Without the identifier field, sort index 2 is moved to 3, so it orders by
                // Column4 (address) instead of Column3. Other indexes are not shifted.
                filtered = filterByColumn(column + 1, filtered, isAscend);
            }
            else
            {
                filtered = filterByColumn(column, filtered, isAscend);
            }

            return filtered;
        }

        /// <summary>
        /// Returns an empty set when the call cannot be loaded. Otherwise it builds a VMCallReport
        /// through IViewModelBuilder, and PostInitInstance must run before Call and Attendees are
        /// read. It adds the call's account and, for group calls, each attending attendee's
        /// account. The HashSet removes repeats.
        /// </summary>
        private HashSet<string> GeDefaultAccountIdsFromCallForMedInsight(string callId)
        {
            HashSet<string> defaultAccountIds = new HashSet<string>();

            var callItem = DataServiceUtils.GetObjectFromId("call2__v", callId) as MCall;
            if (callItem != null)
            {
                var callEntity = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(callId, "call2__v", callItem.object_type__v, eObjectState.Existing) as VMCallReport;
                callEntity.PostInitInstance();

                defaultAccountIds.Add(callEntity.Call.account__v);
                if (callEntity.IsGroupCall())
                {

                    foreach (VMCallEntity entity in callEntity.Attendees)
                    {
                        if (entity.Attending == true)
                        {
                            defaultAccountIds.Add(entity.AttendeeCall.Call.account__v);
                        }
                    }
                }
            }
            
            return defaultAccountIds;
        }

        /// <summary>
        /// Adds the event's own account when it is set, plus every attendee whose attendee_type__v
        /// is account__v. Attendees of other types are ignored.
        /// </summary>
        private HashSet<string> GeDefaultAccountIdsFromMedEventForMedInsight(string medicalEventId)
        {
            HashSet<string> defaultAccountIds = new HashSet<string>();
            var medEvent = DataServiceUtils.GetObjectFromId("medical_event__v", medicalEventId) as MMedicalEvent;
            if (!String.IsNullOrEmpty(medEvent.account__v))
            {
                defaultAccountIds.Add(medEvent.account__v);
            }

            var eventAttendees = RepoMedicalEvents.getEventAttendees(medicalEventId);
            foreach (MEventAttendee attendee in eventAttendees)
            {
                if (attendee.attendee_type__v == "account__v")
                {
                    defaultAccountIds.Add(attendee.account__v);
                }
            }

            return defaultAccountIds;
        }

        /// <summary>
        /// Every branch orders non-blank values first, since false sorts before true, then by the
        /// column's SortValue or by Name. Case 0 always sorts by name ascending and ignores asc.
        /// Any other unlisted index, including negatives, sorts by name in the asc direction. For
        /// example, column 3 with asc false gives Column4 values descending, then blanks.
        /// </summary>
        private IEnumerable<GenericObjectSummary> filterByColumn(int column, IEnumerable<GenericObjectSummary> filtered, bool asc)
        {
            // The ordering is deferred LINQ and runs when the caller copies the result into a new
            // Results collection.
            switch (column)
            {
                case 0:
                    filtered = filtered.OrderBy(d => string.IsNullOrEmpty(d.Name)).ThenBy(d => d.Name);
                    break;
                case 1:
                    filtered = asc ? filtered.OrderBy(d =>string.IsNullOrEmpty(d.Column2.DisplayString)).ThenBy(d => d.Column2.SortValue) : 
                                     filtered.OrderBy(d =>string.IsNullOrEmpty(d.Column2.DisplayString)).ThenByDescending(d => d.Column2.SortValue);
                    break;
                case 2:
                    filtered = asc ? filtered.OrderBy(d =>string.IsNullOrEmpty(d.Column3.DisplayString)).ThenBy(d => d.Column3.SortValue) : 
                                     filtered.OrderBy(d =>string.IsNullOrEmpty(d.Column3.DisplayString)).ThenByDescending(d => d.Column3.SortValue);
                    break;
                case 3:
                    filtered = asc ? filtered.OrderBy(d =>string.IsNullOrEmpty(d.Column4.DisplayString)).ThenBy(d => d.Column4.SortValue) : 
                                     filtered.OrderBy(d =>string.IsNullOrEmpty(d.Column4.DisplayString)).ThenByDescending(d => d.Column4.SortValue);
                    break;
                case 4:
                    filtered = asc ? filtered.OrderBy(d =>string.IsNullOrEmpty(d.Column5.DisplayString)).ThenBy(d => d.Column5.SortValue) : 
                                     filtered.OrderBy(d =>string.IsNullOrEmpty(d.Column5.DisplayString)).ThenByDescending(d => d.Column5.SortValue);
                    break;
                case 5:
                    filtered = asc ? filtered.OrderBy(d =>string.IsNullOrEmpty(d.Column6.DisplayString)).ThenBy(d => d.Column6.SortValue) : 
                                     filtered.OrderBy(d =>string.IsNullOrEmpty(d.Column6.DisplayString)).ThenByDescending(d => d.Column6.SortValue);
                    break;
                case 6:
                    filtered = asc ? filtered.OrderBy(d =>string.IsNullOrEmpty(d.Column7.DisplayString)).ThenBy(d => d.Column7.SortValue) : 
                                     filtered.OrderBy(d =>string.IsNullOrEmpty(d.Column7.DisplayString)).ThenByDescending(d => d.Column7.SortValue);
                    break;
                case 7:
                    filtered = asc ? filtered.OrderBy(d =>string.IsNullOrEmpty(d.Column8.DisplayString)).ThenBy(d => d.Column8.SortValue) : 
                                     filtered.OrderBy(d =>string.IsNullOrEmpty(d.Column8.DisplayString)).ThenByDescending(d => d.Column8.SortValue);
                    break;
                case 8:
                    filtered = asc ? filtered.OrderBy(d =>string.IsNullOrEmpty(d.Column9.DisplayString)).ThenBy(d => d.Column9.SortValue) : 
                                     filtered.OrderBy(d =>string.IsNullOrEmpty(d.Column9.DisplayString)).ThenByDescending(d => d.Column9.SortValue);
                    break;
                case 9:
                    filtered = asc ? filtered.OrderBy(d =>string.IsNullOrEmpty(d.Column10.DisplayString)).ThenBy(d => d.Column10.SortValue) : 
                                     filtered.OrderBy(d =>string.IsNullOrEmpty(d.Column10.DisplayString)).ThenByDescending(d => d.Column10.SortValue);
                    break;
                default:
                    filtered = asc ? filtered.OrderBy(d => string.IsNullOrEmpty(d.Name)).ThenBy(d => d.Name) : filtered.OrderBy(d => string.IsNullOrEmpty(d.Name)).ThenByDescending(d => d.Name);
                    break;
            }

            return filtered;
        }
        
        /// <summary>
        /// False for survey and contract tables, whose filter paths depend on extra columns; true
        /// for every other table.
        /// </summary>
        public bool UseResults => Table != TortenexObjectName.Survey__v && Table != TortenexObjectName.ContractV;

        /// <summary>
        /// Clears both collections in place so any bound list empties, then lets the base class
        /// finish its own cleanup.
        /// </summary>
        public override void Cleanup()
        {
            this._dataContext.Clear();
            this._results?.Clear();
            base.Cleanup();
        }
    }
}
