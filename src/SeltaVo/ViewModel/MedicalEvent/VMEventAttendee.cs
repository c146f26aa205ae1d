/*
 * Backs the edit screen for a single event attendee record. InitInstance loads the model and, for
 * new records with long ids, defaults incurred_expense__v to true. InitDataService widens the
 * select field set so saves carry the declared properties of SObject and MEventAttendee. DoSave
 * derives attendee_type__v and the attendee__v display name from whichever of child account, user
 * or account is filled, then saves through DataSvc and can trigger auto-send. SignNow and
 * ClearSignature change the signature on the model, save without auto-send, then reload the
 * current screen when NavigateOnClose is set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MetadataVault = global::Metadata.SeltaVo.Metadata.VaultObject;
using System.Linq;
using SeltaVo.ConnectedMode;
using SeltaVo.Metadata;
using SeltaVo.Metadata.AppObject;
using SeltaVo.Metadata.AppObject.ConnectedMode;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.ViewModel.MedicalEvent
{
    public class VMEventAttendee : VMBase
    {
        /// <summary>
        /// Defaults to true, so signing or clearing reloads the current screen unless a caller
        /// turns it off.
        /// </summary>
        private bool _navigateOnClose = true;

        public VMEventAttendee()
        {
        }

        public string ClearLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_CLEAR, 
                                                                                MessageCatalogConstants.MSG_CAT_TABLET,
                                                                                "Clear");

        public string SignLabel => MessageManager.getMessageCatalogWithDefault("SIGN",
                                                                               MessageCatalogConstants.MSG_CAT_TABLET,
                                                                               "Sign");

        public MEventAttendee EventAttendee => Model as MEventAttendee;

        public bool NavigateOnClose { get => _navigateOnClose; set { _navigateOnClose = value; } }

        internal override void PostInitInstance()
        {
            // Only initialize once:
            if (Initialized)
                return;

            base.PostInitInstance();
        }

        protected override void InitDataService()
        {
            base.InitDataService();
            // SObject's declared properties seed the set only when none exists, so fields chosen
            // earlier are kept. MEventAttendee's own properties are added either way, and the
            // HashSet drops duplicates.
            if (DataSvc.SelectFields == null)
            {
                DataSvc.SelectFields = new HashSet<string>();
                foreach (PropertyInfo propInfo in typeof(SObject).GetTypeInfo().DeclaredProperties)
                    DataSvc.SelectFields.Add(propInfo.Name);
            }
            foreach (PropertyInfo propInfo in typeof(MEventAttendee).GetTypeInfo().DeclaredProperties)
                DataSvc.SelectFields.Add(propInfo.Name);
        }

        public override bool DoSave(bool allowAutoSend = true)
        {
            MEventAttendee ea = Model as MEventAttendee;

            string obj_id = null;
            string nameField = null;
            if (ea != null)
            {
                // Precedence is child account, then user, then account. Only the first filled
                // match sets the type and the lookup target.
                if (EMSwitches.IsEventChildAccountEnabled() && ea.IsChildAccountType && !string.IsNullOrEmpty(ea.child_account__v))
                {
                    ea.UpdateRelatedFieldsWhenValidChildAccount(ea.child_account__v);
                    // An empty id makes the name lookup below skip, because the child account
                    // helper has already updated the related fields.
                    obj_id = String.Empty;
                }
                else if (!string.IsNullOrEmpty(ea.user__v))
                {
                    obj_id = ea.user__v;
                    nameField = "user__sys";
                    ea.attendee_type__v = "user__sys";
                }
                else if (!string.IsNullOrEmpty(ea.account__v))
                {
                    bool isSpeaker = false;
                    obj_id = ea.account__v;
                    nameField = "account__v";
                    ea.attendee_type__v = isSpeaker ? "Speaker" : "account__v";
                }
                if (!string.IsNullOrEmpty(obj_id))
                {
                    // Fetches only id and name__v of the referenced record. If nothing is found,
                    // attendee__v keeps its previous value.
                    var o = DataServiceUtils.GetObjectFromId(nameField, obj_id, new HashSet<string>() { "id", "name__v" }, null);
                    if (o != null)
                        ea.attendee__v = o.name__v;
                }
            }
            // During clone validation the derived fields above are still set, but nothing is
            // saved, no auto-send fires, and true is returned.
            if (InCloneValidation)
                return true;
            bool b = DataSvc.Save(ea);
            // SignNow and ClearSignature pass false here, so their saves never trigger auto-send.
            if (allowAutoSend)
                RealTimeSyncUtils.TriggerAutoSend();
            return b;
        }

        public override void CustomValidations()
        {
            base.CustomValidations();

            MEventAttendee ea = Model as MEventAttendee;
            // Counts the filled references. For example, user and account both set gives 2 and
            // adds the multiple-attendee error; none set gives 0 and adds the selection error.
            // Errors are appended to RecordErrors rather than thrown.
            int selectedAttendees = 0;
            if (!string.IsNullOrEmpty(ea.user__v))
                selectedAttendees++;
            if (!string.IsNullOrEmpty(ea.account__v))
                selectedAttendees++;
            if (!string.IsNullOrEmpty(ea.person__v))
                selectedAttendees++;
            if (selectedAttendees == 0)
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ATTENDEE_SELECTION,
                                                                            MessageCatalogConstants.MSG_CAT_TABLET,
                                                                            MessageCatalogConstants.MSG_DEF_ATTENDEE_SELECTION));
            }
            else if (selectedAttendees > 1)
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MULTIPLE_ATTENDEES,
                                                                            MessageCatalogConstants.MSG_CAT_TABLET,
                                                                            MessageCatalogConstants.MSG_DEF_MULTIPLE_ATTENDEES));
            }
        }

        internal void SignNow(string signValue, string signeeValue)
        {
            this.EventAttendee.SignNow(signValue, signeeValue);
            // Saves straight after the model change, so the signature is stored before any
            // navigation.
            this.DoSave(false);

            if (this.NavigateOnClose)
            {
                NavigationService.NavigateToCurrent();
            }
        }

        internal void ClearSignature()
        {
            this.EventAttendee.ClearSignature();
            this.DoSave(false);

            if (this.NavigateOnClose)
            {
                NavigationService.NavigateToCurrent();
            }
        }

        internal override void InitInstance(Dictionary<string, object> initParams)
        {
            base.InitInstance(initParams);
            // Runs after base initialization, so Model already holds the loaded or new attendee.
            SetTrueValueForIncurredExpenseField(this.Model as MEventAttendee);
        }

        private void SetTrueValueForIncurredExpenseField(MEventAttendee ea)
        {
            // A null model, a null id, or an id of 18 characters or fewer leaves the field
            // untouched. Only longer ids go on to the new-record check.
            if (ea?.id == null || ea.id.Length <= 18)
            {
                return;
            }

            if (ea.IsNew_vod)
            {
                // The value is set only if the object's metadata defines incurred_expense__v as a
                // Boolean field. A missing or differently typed field is left alone.
                MetadataVault.Field incurredExpenseField = MetadataProvider.GetObjectFields(ea.SObjName).FirstOrDefault(
                    x => x.Type == MetadataVault.FieldType.Boolean && x.Name == "incurred_expense__v");

                if (incurredExpenseField != null)
                {
                    ea.SetValue(incurredExpenseField.Name, true);
                }
            }
        }
    }
}
