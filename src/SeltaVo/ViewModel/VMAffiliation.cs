/*
 * Affiliations are kept as pairs: a main record and a mirror whose from and to ends are swapped.
 * Saving first runs PrepareDoSave. It sets _mainVM to this view model, or to a clone holding a
 * fresh record when the stored ends changed. It sets _mirrorVM to the record linked through
 * child_affiliation__v, or to one that AffiliationPairInfo builds. UpdateBothSidesOfAffiliation
 * then copies the shared fields across, and both records are saved. Validation checks that each
 * side names one account or one person, that the ends differ, and that no matching affiliation
 * already exists. Deleting removes a record together with its pair.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.SphereOfInfluence;
using SeltaVoCommonData;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Vql.Common.PrimitiveTypes;
using Vql.ValueAnalyzers;
using CommonServiceLocator;
using SeltaVo.Sync;
using SeltaVo.Sync.AutoSyncMerge;
using SQLite;

namespace SeltaVo.ViewModel
{
    public class VMAffiliation : VMBase
    {
        /// <summary>
        /// Columns merged into the data service's select list in InitDataService, so that
        /// validation, pairing and mirroring can read them; the new modifier hides the base class's
        /// set of the same name.
        /// </summary>
        internal new static HashSet<string> _requiredFields = new HashSet<string>()
        {"role__v",                           // aff/SOI roles
            "influence__v",
            "comments__v",
            "from_account__v",                // accounts/contact - to from to
            "to_account__v",
            "from_person__v",
            "to_person__v",
            "parent__v",                      // control disable_trigger__v
            "disable_trigger__v",
            "child_affiliation__v",
            "external_id__v"
       };

        /// <summary>
        /// Localized validation messages, reloaded from the message catalog by GetErrorMessages on
        /// every CustomValidations call.
        /// </summary>
        private string _errOnlyOneFrom;
        private string _errOnlyOneTo;
        private string _errMustHaveFrom;
        private string _errMustHaveTo;
        private string _errDuplicated;
        private string _errToFmSameAccount;
        private string _errToFmSameContact;

        /// <summary>
        /// Set by PrepareDoSave and read by DoSave, so DoSave must follow a successful
        /// PrepareDoSave. _mainVM is either this view model or a shallow clone that holds a
        /// replacement record; _mirrorVM wraps that record's pair.
        /// </summary>
        VMAffiliation _mainVM;
        VMAffiliation _mirrorVM;

        /// <summary>
        /// True when PrepareDoSave replaced the record with a new one. DoSave then deletes the old
        /// pair, and Save trims navigation history.
        /// </summary>
        bool deleteOldAffiliation = false;

        protected override void InitDataService()
        {
            base.InitDataService();
            // Records loaded through DataSvc then carry every column that the pairing and
            // validation code reads.
            DataSvc.SelectFields.UnionWith(_requiredFields);
        }

        /// <summary>
        /// Saves the main record and its mirror. Returns false if preparation fails or if either
        /// save fails; during clone validation it returns true after mirroring, without writing
        /// anything.
        /// </summary>
        public override bool DoSave(bool allowAutoSend = true)
        {
            if (!PrepareDoSave())
            {
                return false;
            }

            var affi = _mainVM.Model as MAffiliation;
            var pairedAffi = _mirrorVM.Model as MAffiliation;

            // A new main record gets disable_trigger__v before mirroring, so
            // UpdateBothSidesOfAffiliation copies the flag to the mirror as well.
            if (affi.IsNew_vod)
            {
                affi.disable_trigger__v = true;
            }

            UpdateBothSidesOfAffiliation(affi, pairedAffi);
            // need to return true to pass the Save operation if in Clone Validation
            if (InCloneValidation)
            {
                return true;
            }

            // Because && short-circuits, the mirror is saved only when the main save succeeds.
            var isSaveSucceed = _mainVM.DataSvc.Save(affi) && _mirrorVM.DataSvc.Save(pairedAffi);

            // Auto-send runs whenever it is allowed, whatever the value of isSaveSucceed.
            if (allowAutoSend)
            {
                AutoSendSave();   
            }

            // Model is still the old record here, because _mainVM is a shallow clone whose Model
            // was replaced. Delete(false) therefore removes the old affiliation and its pair
            // without navigating.
            if (isSaveSucceed && deleteOldAffiliation)
            {
                Delete(false);     // delete old affiliation without going back
            }

            return isSaveSucceed;
        }
        
        /// <summary>
        /// Validates unless told not to, then saves. On success it navigates to the main record's
        /// view when ReturnState is null, and to ReturnState otherwise.
        /// </summary>
        public override void Save(bool validate = true, bool allowAutoSend = true)
        {
            if (!(Model is MAffiliation))
            {
                return;
            }
            if (validate && !Validate())
            {
                return;
            }

            if (DoSave(allowAutoSend))
            {
                if (ReturnState == null)
                {
                    // After a replacement, the two most recent history entries are popped. The
                    // target view is built from _mainVM's id, because this view model still holds
                    // the old record.
                    if (deleteOldAffiliation)
                    {
                        NavigationService?.History.PopRaw();
                        NavigationService?.History.PopRaw();
                    }
                    NavigationService.Navigate(CachedParmString.Affiliation_EaaName, ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(_mainVM.Model.id, CachedParmString.Affiliation_EaaName, _mainVM.Model.object_type__v));
                }
                else
                {
                    NavigationService.NavigateTo(ReturnState);
                }
            }
        }

        /// <summary>
        /// Resets deleteOldAffiliation, then resolves _mainVM and _mirrorVM. Returns false when the
        /// model is not an affiliation, when the replacement cannot be built, or when no mirror is
        /// found or created.
        /// </summary>
        private bool PrepareDoSave()
        {
            deleteOldAffiliation = false;
            MAffiliation affiliation = Model as MAffiliation;

            if (affiliation == null)
            {
                return false;
            }
            _mainVM = this;
            var changePerson = new ChangeAccountPerson(this);
            if (changePerson.HasCriticalChanges())
            {
                // MemberwiseClone copies this view model shallowly. CreateNewVMAffiliation then
                // gives the clone a new record and leaves this.Model as the old one.
                _mainVM = changePerson.CreateNewVMAffiliation(this.MemberwiseClone() as VMAffiliation);
                if (_mainVM == null)
                {
                    return false;
                }
                deleteOldAffiliation = true;
            }

            // Passing true lets FindPairedAffiliation build a new mirror when none is linked; it
            // still returns null when the record lacks a from end or a to end.
            _mirrorVM = new AffiliationPairInfo(_mainVM.Model as MAffiliation).FindPairedAffiliation(true);
            if (_mirrorVM == null)
            {
                return false;
            }

            return true;
        }

        public override bool Validate(bool usePageLayout=false, bool useCloneValidation=true)
        {
            // Non-affiliation models fail before the base validation runs.
            if (!(Model is MAffiliation))
            {
                return false;
            }
            return base.Validate(usePageLayout, useCloneValidation);
        }

        public override void CustomValidations()
        {
            base.CustomValidations();

            var affi = Model as MAffiliation;
            if (affi == null)
            {
                return;
            }
            // The messages are refreshed before the checks below add to RecordErrors.
            GetErrorMessages();
            // Anything already in RecordErrors is discarded here, including whatever
            // base.CustomValidations added.
            RecordErrors.Clear();
            // Each side must name an account or a person, not both. For example, to_account__v
            // 'A1' with to_person__v 'P1' adds the only-one-to message. All five checks run, so
            // several messages can collect at once.
            MustHaveOneButNotBoth(affi.to_account__v, affi.to_person__v, _errMustHaveTo, _errOnlyOneTo, RecordErrors);
            MustHaveOneButNotBoth(affi.from_account__v, affi.from_person__v, _errMustHaveFrom, _errOnlyOneFrom, RecordErrors);
            // Empty on both ends passes. 'A1' against 'A1' fails, while null against 'A1' passes.
            CannotBeTheSame(affi.from_account__v, affi.to_account__v, _errToFmSameAccount, RecordErrors);
            CannotBeTheSame(affi.from_person__v, affi.to_person__v, _errToFmSameContact, RecordErrors);
            CannotBeDuplicated(affi, _errDuplicated, RecordErrors);
        }

        /// <summary>
        /// Deletes this record and then its pair. Failures while deleting the pair are logged, not
        /// thrown. It then triggers auto-send and navigates back only when goBack is true.
        /// </summary>
        public override void Delete(bool goBack)
        {
            MAffiliation affi = Model as MAffiliation;
            if (affi != null)
            {
                // Merge status is turned off for the deletes and restored afterward from the
                // current navigation state.
                ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
                // false means no mirror is created; when there is no pair, only this record is
                // deleted.
                var pairedVMAffi = new AffiliationPairInfo(affi).FindPairedAffiliation(false);

                ToDelete(affi);

                if (pairedVMAffi != null && pairedVMAffi.Model != null)
                {
                    using (var db = DbFunc.NewDbConn)
                    {
                        SQLiteCommand dbCmd = db.CreateCommand();
                        try
                        {
                            dbCmd.Bind("@id", pairedVMAffi.Model.id);
                            // For ids longer than 20 characters, when the mobile id column exists,
                            // rows whose id or mobile id equals the value are both deleted.
                            if (pairedVMAffi.Model.id.Length > 20 && MetadataProvider.DoesFieldExist(CachedParmString.Affiliation_EaaName, SObject.MobileIdField))
                            {
                                dbCmd.CommandText = $"DELETE FROM {CachedParmString.Affiliation_EaaName} WHERE {CachedParmString.id} = @id OR {SObject.MobileIdField} = @id";
                            }
                            else
                            {
                                dbCmd.CommandText = $"DELETE FROM {CachedParmString.Affiliation_EaaName} WHERE {CachedParmString.id} = @id";
                            }

                            dbCmd.ExecuteNonQuery();

                            // Add it into DeleteTracking_vod table
                            // This table may not exist, so check if this table exists at first.
                            if (DatabaseFunc.IsTableExisting(db, "DeleteTracking_vod"))
                            {
                                // Reuses the @id binding from the delete and records the pair's id
                                // with the current date.
                                dbCmd.CommandText = @"INSERT INTO DeleteTracking_vod (id, DeleteDate) VALUES (@id, date('now'))";
                                dbCmd.ExecuteNonQuery();
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Error("VMAffiliation:Delete", e.Message);
                        }
                        finally
                        {
                            dbCmd.Dispose();
                        }
                    }
                }

                RealTimeSyncUtils.TriggerAutoSend();

                ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
            }

            if (goBack)
            {
                NavigationService.GoBack();
            }
        }


        /// <summary>
        /// Each message comes from the catalog by key and category, with the third argument as the
        /// fallback text.
        /// </summary>
        private void GetErrorMessages()
        {
            // set those error MDC
            _errOnlyOneFrom = MessageManager.getMessageCatalogWithDefault("ONLY_ONE_FROM",
                                MessageCatalogConstants.MSG_CAT_TRIGGER_ERROR,
                                "Only one From Account or From Contact is allowed");
            _errOnlyOneTo = MessageManager.getMessageCatalogWithDefault("ONLY_ONE_TO",
                                MessageCatalogConstants.MSG_CAT_TRIGGER_ERROR,
                                "Only one To Account or To Contact is allowed");
            _errMustHaveFrom = MessageManager.getMessageCatalogWithDefault("MUST_HAVE_FROM",
                                MessageCatalogConstants.MSG_CAT_TRIGGER_ERROR,
                                "You must specify a From Account or From Contact");
            _errMustHaveTo = MessageManager.getMessageCatalogWithDefault("MUST_HAVE_TO",
                                MessageCatalogConstants.MSG_CAT_TRIGGER_ERROR,
                                "You must specify a To Account or To Contact");
            _errDuplicated = MessageManager.getMessageCatalogWithDefault("DUPLICATE_AFFILIATION",
                                MessageCatalogConstants.MSG_CAT_SPHEREOFINFLUENCE,
                                "The specific affiliation already exists");
            _errToFmSameAccount = MessageManager.getMessageCatalogWithDefault("SELF_AFFILIATED_ACCOUNT",
                                MessageCatalogConstants.MSG_CAT_TRIGGER_ERROR,
                                "From Account and To Account cannot be the same.");
            _errToFmSameContact = MessageManager.getMessageCatalogWithDefault("SELF_AFFILIATED_CONTACT",
                                MessageCatalogConstants.MSG_CAT_TRIGGER_ERROR,
                                "From Contact and To Contact cannot be the same.");
        }

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal, so O'Neil becomes O''Neil;
        /// null stays null.
        /// </summary>
        internal static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds a filter that matches the same to and from accounts, to and from persons, and
        /// role, then reports a duplicate unless no row matches or the single match is this record.
        /// For example, a to account 'A1' with mobile id 'M1' and no from account gives (to = 'A1'
        /// or to = 'M1') and from = '' and so on, followed by the person and role terms.
        /// </summary>
        private bool CannotBeDuplicated(MAffiliation affiliation, string duplicatedErr, IList<string> errMsg)
        {
            StringBuilder sb = new StringBuilder();

            if (!String.IsNullOrEmpty(affiliation.to_account__v))
            {
                // Loads the account's id and mobile id, so that a stored affiliation referencing
                // either form still matches.
                var acc = DataServiceUtils.GetObjectFromId(CachedParmString.Account_AccountEaa, affiliation.to_account__v, new List<string> { CachedParmString.id, SObject.MobileIdField });
                if (String.IsNullOrEmpty(acc.mobile_id__v))
                {
                    sb.Append($"{CachedParmString.Affiliation_ToAccount} = '{acc.id}' and ");
                }
                else
                {
                    sb.Append($"({CachedParmString.Affiliation_ToAccount} = '{acc.id}' or {CachedParmString.Affiliation_ToAccount} = '{acc.mobile_id__v}') and ");
                }
            }
            else
            {
                // An empty side is matched against '' in the query text.
                sb.Append($"{CachedParmString.Affiliation_ToAccount} = '' and ");
            }

            if (!String.IsNullOrEmpty(affiliation.from_account__v))
            {
                var acc = DataServiceUtils.GetObjectFromId(CachedParmString.Account_AccountEaa, affiliation.from_account__v, new List<string> { CachedParmString.id, SObject.MobileIdField });
                if (String.IsNullOrEmpty(acc.mobile_id__v))
                {
                    sb.Append($"{CachedParmString.Affiliation_FromAccount} = '{acc.id}' and ");
                }
                else
                {
                    sb.Append($"({CachedParmString.Affiliation_FromAccount} = '{acc.id}' or {CachedParmString.Affiliation_FromAccount} = '{acc.mobile_id__v}') and ");
                }
            }
            else
            {
                sb.Append($"{CachedParmString.Affiliation_FromAccount} = '' and ");
            }

            // Nulls become '' so that they compare the same way as the empty account terms above.
            sb.Append($"{CachedParmString.Affiliation_ToPerson} = '{EscapeSqlValue(affiliation.to_person__v ?? string.Empty)}' and {CachedParmString.Affiliation_FromPerson} = '{EscapeSqlValue(affiliation.from_person__v ?? string.Empty)}' and {CachedParmString.Affiliation_RoleField} = '{EscapeSqlValue(affiliation.role__v ?? string.Empty)}'");

            string query = sb.ToString();
            IList<SObject> affis = DataServiceUtils.GetObjectsByQuery(CachedParmString.Affiliation_EaaName, new HashSet<string> { "id", "object_type__v" }, query);

            var count = affis.Count;
            // No matching row means no duplicate.
            if (count == 0)
            {
                return true;
            }
            
            else if (count == 1)
            {
                // A single row that is this very record is its own match, as when an existing
                // affiliation is saved again.
                var tmp = affis[0] as MAffiliation;
                // check if this is the same affiliation being saved
                if (tmp != null && tmp.id == affiliation.id)
                {
                    return true;
                }
            }

            // Two or more rows, or one row that is a different record, count as a duplicate.
            errMsg.Add(duplicatedErr);
            return false;
        }

        private IDataService GetDataSvc()
        {
            return DataSvc;
        }

        /// <summary>
        /// Swaps the has-influence and is-influenced-by keys so the mirror reads from its own side;
        /// any other value, null included, is returned unchanged.
        /// </summary>
        private string OppositeInfluence(string influence)
        {
            if (String.Equals(influence, Strings.AffiliationHasInfluenceFieldKey))
            {
                return Strings.AffiliationIsInfluencedByFieldKey;
            }
            else if (String.Equals(influence, Strings.AffiliationIsInfluencedByFieldKey))
            {
                return Strings.AffiliationHasInfluenceFieldKey;
            }

            return influence;
        }

        /// <summary>
        /// Adds errNone and returns false when both values are null or empty, and adds errBoth when
        /// both are set; exactly one set value passes.
        /// </summary>
        private bool MustHaveOneButNotBoth(string s1, string s2, string errNone, string errBoth, IList<string> errMsg)
        {
            if (String.IsNullOrEmpty(s1) && String.IsNullOrEmpty(s2))
            {
                errMsg.Add(errNone);
                return false;
            }
            else if (!String.IsNullOrEmpty(s1) && !String.IsNullOrEmpty(s2))
            {
                errMsg.Add(errBoth);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Two empty values pass, and equal values otherwise fail. One empty value and one set
        /// value are unequal, so they pass.
        /// </summary>
        private bool CannotBeTheSame(string s1, string s2, string err, IList<string> errMsg)
        {
            if (String.IsNullOrEmpty(s1) && String.IsNullOrEmpty(s2))
            {
                return true;
            }

            if (s1 == s2)
            {
                errMsg.Add(err);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the shared fields to the mirror and reverses the ends, so the mirror's from is
        /// the source's to. It also inverts parent__v and links new records through
        /// child_affiliation__v. For example, a source from A1 to A2 yields a mirror from A2 to A1.
        /// </summary>
        private void UpdateBothSidesOfAffiliation(MAffiliation source, MAffiliation mirror)
        {
            mirror.comments__v = source.comments__v;
            mirror.influence__v = OppositeInfluence(source.influence__v);
            mirror.role__v = source.role__v;
            mirror.relationship_strength__v = source.relationship_strength__v;
            mirror.therapeutic_area__v = source.therapeutic_area__v;
            // A custom attribute is copied only when it is configured, present in both records,
            // different between them, and named with the zvod_ prefix.
            if (SOI_Utils.DataAffiliationCustomAttributes.Count > 0)
            {
                if (source.CustomFields != null && source.CustomFields.Count > 0)
                {
                    if (mirror.CustomFields != null && mirror.CustomFields.Count > 0)
                    {
                        foreach (SOI_Affiliation_CustomAttribute temp in SOI_Utils.DataAffiliationCustomAttributes)
                        {
                            if (mirror.CustomFields.ContainsKey(temp.fieldName) && source.CustomFields.ContainsKey(temp.fieldName))
                            {
                                if (mirror.CustomFields[temp.fieldName] != source.CustomFields[temp.fieldName] && temp.fieldName.StartsWith("zvod_"))
                                {
                                    mirror.CustomFields[temp.fieldName] = source.CustomFields[temp.fieldName];
                                }
                            }
                        }
                    }
                }
            }
            mirror.from_account__v = source.to_account__v;
            mirror.to_account__v = source.from_account__v;
            mirror.from_person__v = source.to_person__v;
            mirror.to_person__v = source.from_person__v;
            // Inverting the flag makes one side of the pair the parent and the other not.
            mirror.parent__v = !source.parent__v;
            mirror.disable_trigger__v = source.disable_trigger__v;
            // A new source's id goes into an empty mirror link, and a new mirror's id into an
            // empty source link, so a brand-new pair points at each other before either save.
            if (String.IsNullOrEmpty(mirror.child_affiliation__v) && source.IsNew_vod)
            {           
                mirror.child_affiliation__v = source.id;
            }
            if (String.IsNullOrEmpty(source.child_affiliation__v) && mirror.IsNew_vod)
            {
                source.child_affiliation__v = mirror.id;
            }
        }

 
        /// <summary>
        /// Deletes through a new data service bound to the affiliation object rather than through
        /// DataSvc; a null record is ignored.
        /// </summary>
        private void ToDelete(MAffiliation affiliation)
        {
            if (affiliation == null)
            {
                return;
            }
            IDataService ds = DataServiceFactory.GetInstance();
            ds.ObjectName = CachedParmString.Affiliation_EaaName;
            ds.Delete(affiliation);
        }
    }

    #region Helper Classes

    /// <summary>
    /// Holds the main affiliation and its from and to values already swapped for the mirror. _valid
    /// gates both FindPairedAffiliation and CreateMirrorAffiliation.
    /// </summary>
    class AffiliationPairInfo
    {
        MAffiliation _mainAffi;
        
        string _fromAcct;
        string _toAcct;
        string _fromPerson;
        string _toPerson;
        string _role;

        bool _valid;
        // There is no need to create a new IMetadataProvider instance here.
        // This is a singleton that is defined on the ServiceLocator anyway (via IoC)
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public AffiliationPairInfo(MAffiliation affiliation)
        {
            // set up the _mainAffi object here so fields can be referenced later
            _mainAffi = affiliation;
            // get record info from _mainAffi
            // apply business rules to get valid swap from/to values
            if (_mainAffi != null)
            {
                // The out arguments are bound in swapped order against ApplyRules's (fromAcc,
                // toAcc, fromPerson, toPerson) signature. As a result, _toAcct receives the main
                // record's from account and _fromAcct its to account. With from 'A1' and to 'A2',
                // the mirror gets from 'A2' and to 'A1'.
                _valid = ApplyRules(out string toAcct, out string fromAcct, out string toPerson, out string fromPerson);
                if (_valid)
                {
                    _toAcct = toAcct;
                    _fromAcct = fromAcct;
                    _toPerson = toPerson;
                    _fromPerson = fromPerson;
                    _role = affiliation.role__v ?? string.Empty;
                }
            }
        }

        /// <summary>
        /// Looks up the mirror through the main record's child_affiliation__v and wraps exactly one
        /// hit in a new view model. Otherwise it builds a mirror when createdIfNotFound is true. A
        /// null main record, an invalid record or any exception yields null.
        /// </summary>
        public VMAffiliation FindPairedAffiliation(bool createdIfNotFound = false)
        {
            if (_mainAffi == null)
            {
                return null;
            }

            // first search for the perfect mirror
            // if we don't find the perfect mirror, create it if the flag is true
            try
            {
                if (_valid)
                {
                    string sql = string.Empty;

                    // Links longer than 20 characters are also matched against the mobile id
                    // column, when that column exists.
                    if (!string.IsNullOrEmpty(_mainAffi.child_affiliation__v) && _mainAffi.child_affiliation__v.Length > 20
                        && _metadataProvider.DoesFieldExist(CachedParmString.Affiliation_EaaName, SObject.MobileIdField))
                    {
                        sql = $"{CachedParmString.id} = '{VMAffiliation.EscapeSqlValue(_mainAffi.child_affiliation__v)}' or {SObject.MobileIdField} = '{VMAffiliation.EscapeSqlValue(_mainAffi.child_affiliation__v)}'";
                    }
                    else
                    {
                        sql = $"{CachedParmString.id} = '{VMAffiliation.EscapeSqlValue(_mainAffi.child_affiliation__v)}'";
                    }

                    var affs = DataServiceUtils.GetObjectsByQuery(CachedParmString.Affiliation_EaaName, new HashSet<string> { "id", "object_type__v" }, sql);
                    // Zero matches and several matches are both treated as not found.
                    if (affs.Count == 1)
                    {
                        // found the mirror, return it
                        var vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(affs[0].id, CachedParmString.Affiliation_EaaName, affs[0].object_type__v);
                        return vm as VMAffiliation;
                    }
                    else
                    {
                        // else create the mirror if flag is true
                        if (createdIfNotFound)
                        {
                            return CreateMirrorAffiliation(_mainAffi.object_type__v);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        // create mirror, fill the info and return it
        public VMAffiliation CreateMirrorAffiliation(string recordType = null)
        {
            // Returns null for an invalid main record; otherwise it creates a new, unsaved
            // affiliation view model. Role, comments and the other shared fields are filled later
            // by UpdateBothSidesOfAffiliation.
            if (!_valid)
            {
                return null;
            }

            // create mirror instance
            var param = new Dictionary<string, Object>
            {
                {"ObjectName", CachedParmString.Affiliation_EaaName }
            };
            var vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, CachedParmString.Affiliation_EaaName, recordType, eObjectState.NEW, param);
            vm.PostInitInstance();
            var mirror = vm.Model as MAffiliation;
            // fill all values of mirror
            mirror.from_account__v = _fromAcct;
            mirror.to_account__v = _toAcct;
            mirror.from_person__v = _fromPerson;
            mirror.to_person__v = _toPerson;
            mirror.parent__v = !_mainAffi.parent__v;
            // The new mirror gets disable_trigger__v and IsNew_vod, and its parent flag is the
            // opposite of the main record's.
            mirror.disable_trigger__v = true;

            mirror.IsNew_vod = true;
            return vm as VMAffiliation;
        }

        // to give validity and simplify the "from" and "to" fields a bit
        private bool ApplyRules(out string fromAcc, out string toAcc, out string fromPerson, out string toPerson)
        {
            // Nulls become '', so the returned values are never null.
            fromAcc = _mainAffi.from_account__v ?? string.Empty;
            toAcc = _mainAffi.to_account__v ?? string.Empty;
            fromPerson = _mainAffi.from_person__v ?? string.Empty;
            toPerson = _mainAffi.to_person__v ?? string.Empty;

            // A record with no from end, or no to end, is invalid, and the pair info then finds
            // and creates nothing.
            if (string.IsNullOrEmpty(fromAcc) && string.IsNullOrEmpty(fromPerson))
            {
                return false;
            }

            if (string.IsNullOrEmpty(toAcc) && string.IsNullOrEmpty(toPerson))
            {
                return false;
            }

            // always prefer account over person
            // if account exists, clear the person
            if (!string.IsNullOrEmpty(fromAcc) && !string.IsNullOrEmpty(fromPerson))
            {
                fromPerson = string.Empty;
            }

            if (!string.IsNullOrEmpty(toAcc) && !string.IsNullOrEmpty(toPerson))
            {
                toPerson = string.Empty;
            }
            return true;
        }
    }

    /// <summary>
    /// Detects whether a saved affiliation's ends differ from the stored copy and, if so, builds a
    /// replacement record.
    /// </summary>
    class ChangeAccountPerson
    {
        MAffiliation _affiliation;

        public ChangeAccountPerson(VMAffiliation vmAffiliation)
        {
            if (vmAffiliation != null && vmAffiliation.Model is MAffiliation)
            {
                _affiliation = vmAffiliation.Model as MAffiliation;
            }
        }

        public bool HasCriticalChanges()
        {
            // A missing affiliation, or a new record without an external id, is never treated as
            // changed.
            if (_affiliation == null || (_affiliation.IsNew_vod && string.IsNullOrEmpty(_affiliation.external_id__v)))
            {
                return false;
            }

            // Reads the stored copy by id; when nothing is found, the method returns false.
            var tmp = DataServiceUtils.GetObjectFromId(CachedParmString.Affiliation_EaaName, _affiliation.id, new List<string> { CachedParmString.Affiliation_FromAccount,
                CachedParmString.Affiliation_ToAccount,
                CachedParmString.Affiliation_FromPerson,
                CachedParmString.Affiliation_ToPerson,
                CachedParmString.id}) as MAffiliation;

            
            if (tmp != null)
            {
                // Any one of the four ends differing is enough. Role and the other fields are not
                // compared.
                if (!SameInfo(tmp.from_account__v, _affiliation.from_account__v))
                {
                    return true;
                }

                if(!SameInfo(tmp.to_account__v,  _affiliation.to_account__v))
                {
                    return true;
                }

                if (!SameInfo(tmp.from_person__v, _affiliation.from_person__v))
                {
                    return true;
                }

                if (!SameInfo(tmp.to_person__v, _affiliation.to_person__v))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Deep-copies the current record under a new id, clears the child link and the external
        /// id, and marks it new, parent and trigger-disabled. Clearing the link means
        /// FindPairedAffiliation cannot reach the old mirror through it.
        /// </summary>
        public VMAffiliation CreateNewVMAffiliation(VMAffiliation cloned)
        {
            if(_affiliation == null || cloned == null)
            {
                return null;
            }

            SObject newOne = new MAffiliation();
            _affiliation.DeepCopy(ref newOne);

            newOne.SetNewId();

            var newMAffi = newOne as MAffiliation;
            newMAffi.child_affiliation__v = string.Empty;
            newMAffi.parent__v = true;
            newMAffi.external_id__v = string.Empty;
            newMAffi.IsNew_vod = true;

            newMAffi.disable_trigger__v = true;

            cloned.Model = newOne;
            return cloned;
        }

        /// <summary>
        /// Null and empty are treated as equal, so a field that changes from null to '' is not a
        /// change.
        /// </summary>
        private bool SameInfo(string a, string b)
        {
            if (String.IsNullOrEmpty(a) && String.IsNullOrEmpty(b))
            {
                return true;
            }

            return a == b;
        }
    }

    #endregion
}
