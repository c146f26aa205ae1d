/*
 * Provides the date field on the inventory monitoring page. In edit mode it builds a date-only
 * picker, writes each newly picked date into the monitoring record of the page's VMInvMon data
 * context and then calls OnDateTimeChanged. The picker is given confirmChange as its confirmation
 * function. That function returns a warning with OK and Cancel labels when the monitoring already
 * has lines and the selected contract or assortment is not available for the candidate date.
 * Cleanup detaches the date handler that CreateControlInstance attached.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using Tortenex.CrmDesktop.Common.Features;

using SeltaVo.View.Controls;
using SeltaVo.ViewModel.InventoryMonitor;

namespace SeltaVo.View.InventoryMonitor
{
    internal class InvMonDatePageField : TortenexPageField
    {
        private TortenexDateTimePicker _picker;

        public InvMonDatePageField(Metadata.DescribeFieldConfig descr)
            : base(descr) { }

        internal override FrameworkElement CreateControlInstance()
        {
            // Read-only fields get the base read-only control and no picker, so _picker stays null
            // and Cleanup has nothing to detach.
            if (this.VMField.ReadOnly)
            {
                return this.CreateControlInstanceInReadOnlyMode();
            }

            _picker = new TortenexDateTimePicker(Tortenex.CrmDesktop.Views.Controls.DateTimeEntryMode.DateOnly)
            {
                AllowClear = !this.VMField.DescribeControl.Required
            };
            _picker.AllowClear = false;
            if (null != _picker)
            {
                _picker.Date_Changed += new EventHandler(Datetime_Changed);
                // confirmChange receives the candidate date and returns either a warning holder or
                // null when there is nothing to warn about.
                _picker.ConfirmationMessageFunc = confirmChange;
            }
            return _picker;
        }
        void Datetime_Changed(object sender, EventArgs e)
        {
            TortenexDateTimePicker picker = sender as TortenexDateTimePicker;

            VMInvMon invMon = this.Parent.ParentPage.DataContext as VMInvMon;
            // Picking the date that is already stored returns early, so OnDateTimeChanged is not
            // raised without a real change.
            if (picker.Date.Equals(invMon.InvMon.inventory_monitoring_date__v))
                return;

            invMon.InvMon.inventory_monitoring_date__v = picker.Date;
            invMon.OnDateTimeChanged();
        }

        private TortenexWarningContentHolder confirmChange(DateTime range)
        {
            VMInvMon inv = this.Parent.ParentPage.DataContext as VMInvMon;
            string message = string.Empty;

            // With no lines the message stays empty and null is returned, so a date change on an
            // empty monitoring never warns.
            if (inv.InvMonLines.Count > 0)
            {
                // The contract check takes precedence: the assortment check runs only when there
                // are no contracts or the contract is ContractNone, and only when more than one
                // assortment exists.
                if (inv.Contracts.Count > 0 && inv.Contract != Model.MContract.ContractNone)
                {
                    var contracts = Repository.RepoContract.GetInventoryContracts(inv, range);
                    if (!contracts.Contracts.Contains(inv.Contract))
                        message = Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_CONTRACTS_CONTRACT_CHANGE_WARNING, Settings.MessageCatalogConstants.MSG_CAT_CONTRACTS, Settings.MessageCatalogConstants.MSG_DEF_CONTRACT_CHANGE_WARNING);
                }
                else if (inv.Assortments.Count > 1 && inv.SelectedAssortment != IMAssortment.AssortmentNone)
                {
                    // Assortments are looked up by the candidate date formatted with the invariant
                    // culture. A warning follows if the selected assortment's id is not among
                    // them.
                    var assortments = inv.GetAssortmentsForDate(Localization.LocalizationUtils.DateToString(range, System.Globalization.CultureInfo.InvariantCulture));

                    if (!assortments.Any(x => x.id == inv.SelectedAssortment.Assortment.id))
                        message = Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_CONTRACTS_CONTRACT_CHANGE_WARNING, Settings.MessageCatalogConstants.MSG_CAT_CONTRACTS, Settings.MessageCatalogConstants.MSG_DEF_CONTRACT_CHANGE_WARNING);
                    
                }
                
            }
            // A holder is built only when one of the checks above set a message.
            if(message.IsSomething(true))
            {
                return new TortenexWarningContentHolder() { Message = message, PrimaryButtonLabel = Localization.CommonMessageManager.OKMessage, SecondaryButtonLabel = Localization.CommonMessageManager.CancelMessage };
            }

            return null;
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // _picker is null for read-only fields, because no handler was attached then.
            if (null != _picker)
            {
                _picker.Date_Changed -= new EventHandler(Datetime_Changed);
            }
        }
    }
}
