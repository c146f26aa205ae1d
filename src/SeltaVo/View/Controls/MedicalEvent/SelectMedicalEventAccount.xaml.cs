/*
 * Flyout content that lists the medical event account, when given, followed by the attendees, and
 * lets the user pick one. A tap closes this flyout and writes the chosen entity's id into the
 * shared parameters dictionary as account__v. When References is present, it also writes the
 * entity there as account__vr. It then places a RecordTypeSelector in a new flyout anchored to the
 * same target and hands it the same dictionary.
 */
using System.Collections.Generic;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.Common;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using SeltaVo.Settings;

namespace SeltaVo.View.Controls.MedicalEvent
{
    public sealed partial class SelectMedicalEventAccount
    {
        /// <summary>
        /// Filled in the constructor and bound through Accounts, since DataContext is this control.
        /// </summary>
        private IList<VMCallEntity> _accounts = new List<VMCallEntity>();

        private TortenexFlyout _flyout;
        private Dictionary<string, object> _parameters;

        public SelectMedicalEventAccount(TortenexFlyout flyout, VMCallEntity medicalEventAccount, List<VMCallEntity> attendees, Dictionary<string, object> parameters)
        {
            InitializeComponent();

            _flyout = flyout;
            _parameters = parameters;

            List<VMCallEntity> entities = new List<VMCallEntity>();
            // A null account is skipped so that only attendees appear; attendees itself must not
            // be null, or AddRange throws.
            if (medicalEventAccount != null)
            {
                entities.Add(medicalEventAccount);
            }
            entities.AddRange(attendees);


            // The flyout passed in is opened before the list is filled and DataContext is set.
            _flyout.IsOpen = true;
            foreach (VMCallEntity entity in entities )
            {
                _accounts.Add(entity);
            }           

            DataContext = this;
        }
        
        internal void Close()
        {
            _flyout.IsOpen = false;
        }

        public string ErrorMessage
        {
            get
            {
                return MessageManager.getMessageCatalog(
                    MessageCatalogConstants.MSG_TABLET_NO_ATTENDEE,
                    MessageCatalogConstants.MSG_CAT_TABLET,
                    new string[] { "At least one attendee must be selected." }
                    );
            }
        }

        public IList<VMCallEntity> Accounts
        {
            get { return _accounts; }
            set { _accounts = value; }
        }

        public bool HasAccounts
        {
            get 
            {
                // True once the constructor has added the account or at least one attendee.
                return _accounts.Count > 0;
            }
        }

        private void Account_Tapped(object sender, TappedRoutedEventArgs e)
        {
            //Go back to record type selection
            VMCallEntity vmEntity = AccountsList.SelectedItem as VMCallEntity;
            if (vmEntity != null)
            {
                Close();

                // Runs before the record type selector is built, so the dictionary it receives
                // already holds the chosen account.
                ReplaceAccountId(vmEntity);

                //Record type chooser
                TortenexFlyout recordTypeFlyout = new TortenexFlyout()
                {
                    IsOpen = false,
                    PlacementTarget = _flyout.PlacementTarget,
                    Placement = Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Top,
                    HorizontalOffset = 10
                };
                RecordTypeSelector recordTypeSelector = new RecordTypeSelector(recordTypeFlyout, _parameters,
                    Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.Attendees);
                // On completion the original flyout is set closed again, although Close above has
                // already closed it.
                recordTypeSelector.Completed += (s, arg) => { 
                    _flyout.IsOpen = false; 
                };

                recordTypeFlyout.Content = recordTypeSelector;
            }
        }

        private void ReplaceAccountId(VMCallEntity vmEntity)
        {
            // Overwrites any existing account__v entry with the chosen entity's id.
            _parameters["account__v"] = vmEntity.Entity.id;
            if (_parameters.ContainsKey("References"))
            {
                // References must hold a Dictionary<string, Model.SObject> whose account__vr entry
                // is then replaced by the chosen entity.
                Dictionary<string, Model.SObject> references = _parameters["References"] as Dictionary<string, Model.SObject>;
                references["account__vr"] = vmEntity.Entity;
            }
        }
    }
}
