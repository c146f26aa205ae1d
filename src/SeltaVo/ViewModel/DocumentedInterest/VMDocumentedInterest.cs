/*
 * View model for creating, viewing and editing a documented interest record tied to a call report.
 * Init parameters supply the parent call report, a preselected scientific interest and view-only
 * mode. Post-init then sets defaults for a new record or rebuilds the selection state for an edit.
 * On an existing record, the user picks an expiration option: no change, renew or expire today.
 * The save path stamps dates from that choice and, for a renewal, also saves a cloned record with
 * the new expiration. Child view models handle the scientific interest and interest category
 * pickers and call back into this class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.UI.Xaml.Data;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Localization;
using SeltaVo.Messaging;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.ModelExtensions.Common;
using SeltaVo.ModelExtensions.DataServices;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.ViewModel.CustomWindows;

namespace SeltaVo.ViewModel.DocumentedInterest
{
    public class VMDocumentedInterest : VMBase
    {
        /// <summary>
        /// Copy made on first use and reused across later selections, so every Renew choice updates
        /// the same new record.
        /// </summary>
        private MDocumentedInterest _clonedDocumentedInterest;

        private VMDIScientificInterest _diScientificInterestVM;
        public VMDIScientificInterest DIScientificInterestVM => _diScientificInterestVM;

        private VMDIInterestCategory _diInterestCategoryVM;
        public VMDIInterestCategory DIInterestCategoryVM => _diInterestCategoryVM;

        public ObservableCollection<VMDIExpirationDate> ExpirationDateList { get; private set; }

        /// <summary>
        /// Set only from the "InViewMode" init parameter. It turns off saving and changes the edit
        /// title.
        /// </summary>
        public bool InViewMode = false;

        public VMCallReport CallReport { get; set; }

        /// <summary>
        /// Adds to CloneIgnoreFields, as Type.member strings, the CallReport link and the call
        /// report's product, key message, account, meeting and order members, plus the call
        /// entity's addresses. Some entries name auto-property backing fields.
        /// </summary>
        public VMDocumentedInterest()
        {
            CloneIgnoreFields.Add("VMDocumentedInterest.CallReport");
            CloneIgnoreFields.Add("VMCallReport._mySetupProducts");
            CloneIgnoreFields.Add("VMCallReport.IncludeNonFavoriteDetailProducts");
            CloneIgnoreFields.Add("VMCallReport.IncludeAllDetailProducts");
            CloneIgnoreFields.Add("VMCallReport.<IncludeNonFavoriteDetailProducts>k__BackingField");
            CloneIgnoreFields.Add("VMCallReport.<IncludeAllDetailProducts>k__BackingField");
            CloneIgnoreFields.Add("VMCallReport._detailProducts");
            CloneIgnoreFields.Add("VMCallReport._sampleProducts");
            CloneIgnoreFields.Add("VMCallReport._altSampleProducts");
            CloneIgnoreFields.Add("VMCallReport._BRCProducts");
            CloneIgnoreFields.Add("VMCallReport._hvPromoProducts");
            CloneIgnoreFields.Add("VMCallReport._promoProducts");
            CloneIgnoreFields.Add("VMCallReport._otherProduct");
            CloneIgnoreFields.Add("VMCallReport._keyMessages");
            CloneIgnoreFields.Add("VMCallReport._childAccounts");
            CloneIgnoreFields.Add("VMCallReport._groupedKeyMessages");
            CloneIgnoreFields.Add("VMCallReport._callkeyMessagesGroups");
            CloneIgnoreFields.Add("VMCallEntity._addresses");
            CloneIgnoreFields.Add("VMCallReport._remoteMeeting");
            CloneIgnoreFields.Add("VMCallReport.<RelatedOrders>.k__BackingField");
        }

        /// <summary>
        /// Expiration dates are stamped only on new records. An edited record keeps its dates and
        /// changes them only through the expiration options.
        /// </summary>
        public void ScientificInterestSelectionChanged()
        {
            if(VMState == eObjectState.NEW && DocumentedInterest != null)
            {
                DocumentedInterest.scientific_interest__v = DIScientificInterestVM?.SelectedScientificInterest?.id;
                if(DIScientificInterestVM?.SelectedScientificInterest?.di_expiration_duration__v != null)
                {
                    // AddMonths keeps the day of the month where it can. A duration of 12 sets
                    // both dates to the same day one year from today.
                    DateTime? expDate = DateTime.Today.AddMonths((int)DIScientificInterestVM.SelectedScientificInterest.di_expiration_duration__v);
                    DocumentedInterest.expiration_date__v = expDate;
                    DocumentedInterest.calculated_expiration_date__v = expDate;
                }
                else
                {
                    DateTime? expDate = null;
                    DocumentedInterest.expiration_date__v = expDate;
                    DocumentedInterest.calculated_expiration_date__v = expDate;
                }
                // The label reads expiration_date__v while the state is NEW, so it must refresh
                // after the stamp.
                RaisePropertyChanged("ExpirationDateButtonLabel");
            }
            // Runs in every state. A null selection passes nulls, so the category picklist is
            // rebuilt from no source.
            _diInterestCategoryVM.PopulateInterestCategoryPicklist(DIScientificInterestVM?.SelectedScientificInterest?.interest_category__v,
                DIScientificInterestVM?.SelectedScientificInterest?.object_type__v);
        }

        internal override void InitInstance(Dictionary<string, object> initParams)
        {
            base.InitInstance(initParams);

            // Created before the init parameters are read, because a preselected scientific
            // interest is assigned into this child view model.
            _diScientificInterestVM = new VMDIScientificInterest(this);
            _diInterestCategoryVM = new VMDIInterestCategory(this);

            if (initParams?.TryGetValue("ParentCallReport", out var CR) == true)
                CallReport = CR as VMCallReport;

            if (initParams?.TryGetValue("scientific_interest__v", out var siId) == true)
                DIScientificInterestVM.SelectedScientificInterest = siId as MScientificInterest;

            // Only a boxed true enables view mode; any other value, or a missing key, leaves it
            // false.
            if (initParams?.TryGetValue("InViewMode", out var inViewMode) == true)
                InViewMode = inViewMode is true;

            // Saving is enabled for new or modified records, unless the form is in view mode.
            IsSaveEnabled = VMState is eObjectState.MODIFY or eObjectState.NEW && !InViewMode;
        }

        internal override void PostInitInstance()
        {
            base.PostInitInstance();

            if (VMState is eObjectState.NEW)
                PostInitForNewInstance();

            if (VMState is eObjectState.MODIFY)
                PostInitForEdit();
        }

        private void PostInitForNewInstance()
        {
            // Prefers the parent call report's active interests. Without a call report, the active
            // ones are loaded from the repository.
            var activeSIs = CallReport?.ActiveScientificInterests
                 ?? new(RepoScientificInterests.GetScientificInterests().Where(i => i.active__v));
            _diScientificInterestVM.UpdateScientificInterestsList(activeSIs);

            // With exactly one choice it is selected automatically. That also runs the selection
            // logic that stamps the expiration dates.
            if(activeSIs.Count == 1)
                _diScientificInterestVM.SelectedScientificInterest = activeSIs.First();

            if(CallReport?.Call != null && DocumentedInterest != null)
            {
                DocumentedInterest.interaction_reference_id__v = CallReport.Call.id;
                // The call's account id is written to both the entity reference and the account
                // field.
                DocumentedInterest.entity_reference_id__v = DocumentedInterest.account__v = CallReport.Account.id;
                DocumentedInterest.documented_interest_status__v = "new__v";
            }
        }

        private void PostInitForEdit()
        {
            // Keeps an interest passed in the init parameters. Otherwise it looks up the one the
            // record references.
            _diScientificInterestVM.SelectedScientificInterest ??= RepoScientificInterests.GetScientificInterest(DocumentedInterest.scientific_interest__v);
            _diInterestCategoryVM.SelectedInterestCategories = _diInterestCategoryVM.MultiPicklistStringToCollection(DocumentedInterest?.interest_category__v);
            PopulateExpirationDateList(_diScientificInterestVM?.SelectedScientificInterest);
            // Index 0 is the no-change option, which PopulateExpirationDateList always adds first
            // when a record exists.
            SelectedExpiration = ExpirationDateList[0];
        } 

        public override string GetTitle()
        {
            return VMState switch
            {
                eObjectState.NEW => MessageManager.getMessageCatalogWithDefault("NEW_DOCUMENTED_INTEREST", MessageCatalogConstants.MSG_CAT_MEDICAL, "New Documented Interest"),
                eObjectState.MODIFY => InViewMode ? 
                        MessageManager.getMessageCatalogWithDefault("DOCUMENTED_INTEREST", MessageCatalogConstants.MSG_CAT_MEDICAL, "Documented Interest")
                        : MessageManager.getMessageCatalogWithDefault("MANAGE_DOCUMENTED_INTEREST", MessageCatalogConstants.MSG_CAT_MEDICAL, "Manage Documented Interest"),
                _ => base.GetTitle(),
            };
        }

        /// <summary>
        /// Overlay forms with a close button save here directly. The form then switches to MODIFY,
        /// refreshes the parent call's list and closes.
        /// </summary>
        public override void Save(bool validate = true, bool allowAutoSend = true)
        {
            //Do not save until documented interest is validated
            if (validate)
            {
                if (!Validate(false, false))
                    return;
            }

            //save now if the form is shown as an overlay
            if (IsInOverlayMode && ShowOverlayCloseButton)
            {
                if (DoSave(allowAutoSend))
                {
                    VMState = eObjectState.MODIFY;
                    CallReport?.RefreshDocumentedInterestList();
                    CloseOverlay.Execute(null);
                }
            }
            else
            {
                base.Save(validate, allowAutoSend);
            }
        }
        public override bool DoSave(bool allowAutoSend = true)
        {
            if (DocumentedInterest == null)
                return false;

            // During clone validation it reports success without writing anything.
            if (InCloneValidation)
                return true;

            bool success = false;

            // Every save marks the record submitted. After that, AllowFullEdit is false and only
            // the expiration date stays editable.
            DocumentedInterest.documented_interest_status__v = "submitted__v";

            if (VMState == eObjectState.MODIFY)
            {
                // May move the existing record's expiration date and return a renewed copy that
                // also needs saving.
                MDocumentedInterest modifiedInstance = PreSaveStampForEditInstance();
                // A separate data service with only id and expiration_date__v selected saves the
                // edited record. The renewed copy then goes through DataSvc with the full field
                // set from InitDataService. It is saved only if the first save succeeds.
                IDataService svc = DataServiceFactory.GetInstance();
                svc.ObjectName = "documented_interest__v";
                svc.SelectFields = new HashSet<string> { "id", "expiration_date__v" };
                success = svc.Save(DocumentedInterest, RelatedChildrenToSave());
                if(success && modifiedInstance != null)
                {
                    success = DataSvc.Save(modifiedInstance, RelatedChildrenToSave());
                }
            }
            else
            {
                success = DataSvc.Save(DocumentedInterest, RelatedChildrenToSave());
            }

            // Non-short-circuit AND of two bools: auto-send runs only when the save succeeded and
            // it is allowed.
            if (success & allowAutoSend)
            {
                AutoSendSave();
            }

            return success;
        }

        protected void PopulateExpirationDateList(MScientificInterest scientificInterest)
        {
            // Rebuilt from scratch on each call; with no record the list stays empty.
            ExpirationDateList = [];

            if (DocumentedInterest == null)
                return;

            string currentExpirationDate = DocumentedInterest.expiration_date__v != null ?
                    MessageManager.getMessageCatalogWithDefault("CURRENT_EXPIRATION", MessageCatalogConstants.MSG_CAT_MEDICAL,
                        "Current Expiration at {0}")
                    : MessageManager.getMessageCatalogWithDefault("NO_EXPIRATION", MessageCatalogConstants.MSG_CAT_MEDICAL, "No Expiration");

            // The no-change option shows expiration_date__v only when mobile_id__v equals id and
            // that date is set. In every other case it shows calculated_expiration_date__v.
            ExpirationDateList.Add(new VMDIExpirationDate(ExpirationDateBehavior.NoChange, (DocumentedInterest?.mobile_id__v?.Equals(DocumentedInterest?.id) != true || DocumentedInterest?.expiration_date__v == null) ? DocumentedInterest?.calculated_expiration_date__v
                : DocumentedInterest?.expiration_date__v, currentExpirationDate));

            DateTime userTodayDate = MDateUtils.RoundDateToDay(DateTime.Today);
            // A missing expiration date counts as DateTime.MaxValue, so a record that never
            // expires still gets the renew and expire options.
            var userExpirationDate = MDateUtils.RoundDateToDay(DocumentedInterest?.expiration_date__v ?? DateTime.MaxValue);
            //Logic to have only one "Expire Today" option when both the expiration date and the current date are the same
            if (userExpirationDate >= userTodayDate)
            {
                // Renewal needs an active interest with a duration. The new date is that many
                // months from today.
                if (scientificInterest?.active__v == true && scientificInterest != null && scientificInterest.di_expiration_duration__v != null)
                {
                    ExpirationDateList.Add(new VMDIExpirationDate(ExpirationDateBehavior.Renew, DateTime.Today.AddMonths((int)scientificInterest.di_expiration_duration__v),
                        MessageManager.getMessageCatalogWithDefault("RENEW_TO", MessageCatalogConstants.MSG_CAT_MEDICAL, "Renew to {0}")));
                }

                ExpirationDateList.Add(new VMDIExpirationDate(ExpirationDateBehavior.Expire, DateTime.Today, MessageManager.getMessageCatalogWithDefault("EXPIRE_TODAY", MessageCatalogConstants.MSG_CAT_MEDICAL, "Expire Today")));
            }
        }
        

        private VMDIExpirationDate _selectedExpiration;
        public VMDIExpirationDate SelectedExpiration
        {
            get => _selectedExpiration;
            set
            {
                _selectedExpiration = value;
                RaisePropertyChanged("SelectedExpiration");
                RaisePropertyChanged("ExpirationDateButtonLabel");
                // Choosing Renew creates or refreshes the cloned record with this option's date
                // before any save.
                if (_selectedExpiration?.ExpirationDateBehavior == ExpirationDateBehavior.Renew)
                {
                    CloneDocumentedInterest();
                }
            }
        }
        public string ExpirationDateButtonLabel
        {
            get
            {
                //for a new Documented Interest we want to show the expiration date set on the record
                if (VMState == eObjectState.NEW)
                {
                    if (DocumentedInterest?.expiration_date__v != null)
                    {
                        return ((DateTime)DocumentedInterest.expiration_date__v).ToString(LocalizationUtils.LONGDATEFORMATWITHOUTDAYOFTHEWEEK, LocalizationUtils.Culture);
                    }
                    else
                    {
                        return MessageManager.getMessageCatalogWithDefault("NO_EXPIRATION", MessageCatalogConstants.MSG_CAT_MEDICAL, "No Expiration");
                    }
                }
                //otherwise we want to show the selected expiration option
                else
                {
                    // Expire shows "Today" rather than a date. Other options show their date, or
                    // "No Expiration" when it is null.
                    if(_selectedExpiration?.ExpirationDateBehavior == ExpirationDateBehavior.Expire)
                    {
                        return MessageManager.getMessageCatalogWithDefault("TODAY", MessageCatalogConstants.MSG_CAT_MEDICAL, "Today");
                    }
                    else if(_selectedExpiration?.Time != null)
                    {
                        return _selectedExpiration.Time.Value.ToString(LocalizationUtils.LONGDATEFORMATWITHOUTDAYOFTHEWEEK, LocalizationUtils.Culture);
                    }
                    return MessageManager.getMessageCatalogWithDefault("NO_EXPIRATION", MessageCatalogConstants.MSG_CAT_MEDICAL, "No Expiration");
                }
            }
        }
        /// <summary>
        /// Null when Model is not an MDocumentedInterest; most members here check for that.
        /// </summary>
        public MDocumentedInterest DocumentedInterest => Model as MDocumentedInterest;
        /// <summary>
        /// Renew closes the current record as of yesterday and returns the clone with the new dates
        /// to save. Expire ends it today and returns null. With no change or no selection, the
        /// record is left as is and null is returned.
        /// </summary>
        protected MDocumentedInterest PreSaveStampForEditInstance()
        {
            if(DocumentedInterest == null || _selectedExpiration == null)
            {
                return null;
            }
            else if(_selectedExpiration.ExpirationDateBehavior == ExpirationDateBehavior.Renew)
            {
                DocumentedInterest.expiration_date__v = DateTime.Today.AddDays(-1); //only the date portion matters
                return CloneDocumentedInterest();
            }
            else if(_selectedExpiration.ExpirationDateBehavior == ExpirationDateBehavior.Expire)
            {
                DocumentedInterest.expiration_date__v = DateTime.Today; //only the date portion matters
            }
            return null;
        }

        /// <summary>
        /// Records still in saved__v status allow a full edit. Any other status, including
        /// submitted__v after a save, allows only the expiration date to be edited.
        /// </summary>
        public string EditActionLabel()
        {
            return AllowFullEdit() ? MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_EDIT, MessageCatalogConstants.MSG_CAT_COMMON, "EDIT") : MessageManager.getMessageCatalogWithDefault("EDIT_EXPIRATION_DATE", MessageCatalogConstants.MSG_CAT_MEDICAL, "Edit Expiration Date");
        }
        public bool AllowFullEdit() => DocumentedInterest?.documented_interest_status__v == "saved__v";

        private MDocumentedInterest CloneDocumentedInterest()
        {
            if (_clonedDocumentedInterest is null)
            {
                // The copy is made once and then passed to InitializeClonedObject, before any
                // stamping.
                _clonedDocumentedInterest = DocumentedInterest?.Clone(null) as MDocumentedInterest;
                _clonedDocumentedInterest?.InitializeClonedObject();
            }
            if (_clonedDocumentedInterest is not null)
            {
                // Stamped again on each call, so the copy always follows the latest selected
                // option and the current call. With no call, the interaction reference is null.
                _clonedDocumentedInterest.interaction_reference_id__v = CallReport?.Call?.id;
                _clonedDocumentedInterest.calculated_expiration_date__v = SelectedExpiration.Time;
                _clonedDocumentedInterest.expiration_date__v = SelectedExpiration.Time;
            }
            return _clonedDocumentedInterest;
        }

        protected override void InitDataService()
        {
            base.InitDataService();
            // Adds the select field names produced for every documented_interest__v metadata field
            // to the default data service.
            foreach (Field field in MetadataProvider.GetObjectFields("documented_interest__v"))
                DataSvc.SelectFields.UnionWith(ToSelectFieldName(field));
        }
    }
}
