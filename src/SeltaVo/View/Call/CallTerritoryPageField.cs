/*
 * Builds the territory editor for a call report and guards territory changes with a warning. A
 * plain base control is used when the field is locked. Otherwise the user's territories for the
 * call's account, plus the call's own saved territory, fill a combo box bound two-way to
 * territory__v. Every selection change that differs from the remembered name in _callTerritory
 * asks yes or no. Confirming stores the new name and tells the call view model; cancelling writes
 * the remembered name back.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Common;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Call
{
    internal class CallTerritoryPageField : TortenexPageField
    {
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        public CallTerritoryPageField(DescribeFieldConfig descr) : base(descr) { }
        internal VMCallReport CallData => (Parent.ParentPage.DataContext as VMCallReport);

        internal override FrameworkElement CreateControlInstance()
        {
            // A read-only field falls back to the base control unless the call status is
            // "planned__v", so a planned call still gets the combo box.
            if (VMField.ReadOnly && CallData.Call.call2_status__v != "planned__v")
            {
                return base.CreateControlInstance();
            }

            // A master-state call with a non-null, non-planned status is locked when the metadata
            // has the tsf__v field on allowed_products__v; setting ReadOnly before calling the
            // base makes that control read-only.
            if (CallData.VMState == SeltaVo.Metadata.eObjectState.MASTER && CallData.Call.call2_status__v != "planned__v" && CallData.Call.call2_status__v != null
                && _metadataProvider.GetObjectField("allowed_products__v", "tsf__v", true) != null)
            {
                VMField.ReadOnly = true;
                return base.CreateControlInstance();
            }
            // With no account, the list can only receive the call's own territory from the lookup
            // below.
            List<ITerritoryObject> territories = new();
            if (CallData.Account != null)
            {
                // Whether territory__v is on the edit layout for this call's object type is passed
                // to the repository as the flag for including unrestricted territories.
                bool showUnrestrictedTerritories = _metadataProvider.IsFieldOnEditLayout("call2__v", CallData.Call.object_type__v, "territory__v");
                foreach (ITerritoryObject item in Repository.RepoTerritory.GetAccountTerritoriesForUser(CallData.Account.id, showUnrestrictedTerritories))
                    territories.Add(item);
            }
            // The saved territory must be in the list for the two-way binding to select it. A null
            // territory becomes an empty string instead of being looked up.
            if (territories.FirstOrDefault(x => x.Name == CallData.Call.territory__v) == null)
            {
                if (CallData.Call.territory__v == null)
                    CallData.Call.territory__v = string.Empty;
                else
                {
                    IDataService ds = DataServiceFactory.GetInstance();
                    ds.ObjectName = Repository.RepoTerritory.QueryService.GetTerritoryObjectName();
                    ds.SelectFields = new HashSet<string>(new string[] { "id", "name__v" });
                    // Single quotes are doubled, so a name North's yields name__v = 'North''s'.
                    ds.WhereClause = @"name__v = '" + CallData.Call.territory__v.Replace("'", "''") + "'";
                    ds.Execute(true);
                    // Only the first returned record is added because the loop breaks after it;
                    // the list is then re-sorted with the items' default ordering.
                    foreach (SObject o in ds.GetSObjects())
                    {
                        ITerritoryObject x = o as ITerritoryObject;
                        territories.Add(x);
                        territories.Sort();
                        break;
                    }
                }
            }


            ComboBox cb = new ComboBox();
            AutomationProperties.SetAutomationId(cb, GetAutomationId());
            cb.ItemsSource = territories;
            // Items are matched by name__v, the same value territory__v holds.
            cb.SelectedValuePath = "name__v";
            cb.Style = Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle] as Style;

            // With TwoWay binding a pick is written into Call.territory__v before SelectionChanged
            // runs, which is why the handler compares that field against _callTerritory.
            PageFieldBinding.Mode = BindingMode.TwoWay;
            cb.SetBinding(ComboBox.SelectedValueProperty, PageFieldBinding);
            // Remembered when the control is created. The selection handler compares against it,
            // and cancel restores it. It is updated on confirm, so later comparisons are against
            // the confirmed value.
            _callTerritory = CallData.Call.territory__v;

            cb.SelectionChanged += territory_SelectionChanged;
            return cb;
        }

        /// <summary>
        /// Last accepted territory name, shared by the selection, confirm and cancel handlers.
        /// </summary>
        private string _callTerritory = string.Empty;

        private void territory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns when the bound value equals the remembered one, which is the case after
            // cancel restores it, so the restore does not prompt again. It also returns while a
            // signee swap is in progress.
            if ((_callTerritory == CallData.Call.territory__v) || (CallData.InSwapSignee))
                return;

            // The quoted text is the default used when the message catalog has no entry; the two
            // handlers run on yes and no.
            TortenexWarningYesNo vwyn = new TortenexWarningYesNo(MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_CALLREPORT_ALERT_TO_CHANGE_TERR, MessageCatalogConstants.MSG_CAT_CALLREPORT,
                "Modifying the Territory will cause all product related information to be reset and previously stamped related information to be overwritten.  Would you like to continue?"),
                territory_ConfirmChanged, territory_CancelChange);
            vwyn.Show(sender);
        }

        private void territory_ConfirmChanged(object s, RoutedEventArgs e)
        {
            // Storing the new name first makes later events for this same value return early.
            _callTerritory = CallData.Call.territory__v;
            CallData.TerritoryChanged();
        }

        private void territory_CancelChange(object s, RoutedEventArgs e)
        {
            try
            {
                // Writing the remembered name back lets the binding move the selection back; if
                // the assignment throws, the matching item is selected directly instead.
                CallData.Call.territory__v = _callTerritory;
            }
            catch (Exception)
            {
                (s as ComboBox).SelectedItem = (s as ComboBox).Items.FirstOrDefault(x =>
                    (x as ITerritoryObject).Name == _callTerritory);
            }
        }
    }
}
