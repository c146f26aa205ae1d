/*
 * Lists account search results so the user can pick call-report attendees, backed by a
 * VMAttendeeSearch read from the DataContext when the root element loads. Selection changes in the
 * result list are copied onto each VMAccountLookup's Selected flag, and then the view model's
 * selected count is refreshed. Tapping an account link checks the account, then marks an existing
 * attendee as attending or loads the account and adds it, and raises AccountSelected. The public
 * methods let a host select, clear, unselect or scroll the list, and they swallow any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using static SeltaVo.ViewModel.CLM.VMCLM;
using SeltaVo.Repository;
using SeltaVo.ViewModel.CLM;
using SeltaVo.ViewModel.Call;
using SeltaVo.Model;
using System.Runtime.CompilerServices;
using SeltaVo.Common;


namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VAccountsLookup : UserControl
    {
        /// <summary>
        /// Assigned only in TopNode_Loaded; the selection and tap handlers dereference it, so they
        /// depend on Loaded having run first.
        /// </summary>
        VMAttendeeSearch vm;
        public event EventHandler<EventArgs> AccountSelected;

        private void OnAccountSelected()
        {
            // The event is raised with null event args, so subscribers should not read e.
            if (this.AccountSelected != null)
                this.AccountSelected(this, null);
        }

        public VAccountsLookup()
        {          
            this.InitializeComponent();
         
           
        }
        
        private void TopNode_Loaded(object sender, RoutedEventArgs e)
        {          
            vm = this.DataContext as VMAttendeeSearch;
            // Without identifiers, the header's fourth column (index 3) is collapsed to zero width
            // and AccountTemplate2 is used. Otherwise AccountTemplate1 is used and the header is
            // left as it is.
            if(!vm.ShowIdentifier)
            {
                HeaderGrid.ColumnDefinitions[3].Width = new GridLength(0);
                AcctSearchResult.ItemTemplate = this.Resources["AccountTemplate2"] as DataTemplate;              
                return;
            }                 
            AcctSearchResult.ItemTemplate = this.Resources["AccountTemplate1"] as DataTemplate;                                        
        }
        private void AcctSearchResult_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selected flags mirror the list's selection so that UpdateSelectedCount can count
            // them.
            foreach (var item in e.AddedItems)
            {
                var acctLookup = item as VMAccountLookup;
                acctLookup.Selected = true;
              
            }

            foreach (var item in e.RemovedItems)
            {
                var acctLookup = item as VMAccountLookup;
                acctLookup.Selected = false;
              
            }
            vm.UpdateSelectedCount();
        }
        private void Account_Tapped(object sender, TappedRoutedEventArgs e)
        {
            VMAccountLookup acctLookup = (sender as HyperlinkButton).DataContext as VMAccountLookup;
            string selected = acctLookup.Account.id;
        
            // Tapping the call report's own entity does nothing.
            if (selected == this.vm.CallReport.Entity.Entity.id)
                return;

            // An account that is already attending is rejected only when child accounts are
            // enabled and the search is not in CLM mode. The message inserts the account's
            // formatted name.
            if (acctLookup.Attending && TortenexSettings.EnableChildAccount && !vm.IsClm)
            {
                VMCLM.ShowErrorMessageDialog(MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_CALLREPORT_DUPLICATE_CHILD_ACCOUNT, "CallReport",
                    "The following accounts have been selected as Attendee. You can only add an Attendee at one location. {0}", new string[] { acctLookup.Account.formatted_name__v }));  
                    return;
            }
            if (acctLookup.Account.DoNotCall())
            {
                VMCLM.ShowErrorMessageDialog(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ACCOUNT_NOT_VALIDATED, MessageCatalogConstants.MSG_CAT_CALLREPORT, MessageCatalogConstants.DEF_MSG_CALLREPORT_ACCOUNT_NOT_VALIDATED));
                return;
            }

            // Attendees are matched by account id. A match becomes attending and takes the
            // lookup's child account only when that child account is non-null, so an existing one
            // is otherwise kept.
            VMCallEntity vmAttendee = this.vm.CallReport.Attendees.FirstOrDefault(x => x.Entity.id == selected);
            if (vmAttendee != null)
            {
                vmAttendee.Attending = true;
                if (acctLookup.ChildAccount != null)
                {
                    vmAttendee.ChildAccount = acctLookup.ChildAccount;
                }
            }
            else
            {
                // With no match, details for the single id are loaded, and each returned account
                // is added as a new attending attendee. If nothing comes back, nothing is added,
                // but the event still fires.
                HashSet<string> ids = new HashSet<string>();
                ids.Add(selected);
                foreach (MAccount acct in RepoCallReports.LoadAccountDetail(ids))
                {
                    this.vm.CallReport.Attendees.Add(new VMCallEntity(this.vm.CallReport, acct,  acctLookup.ChildAccount) { Attending = true });
                }
            }
            // Setting the flag directly leaves the list's selection untouched, so SelectionChanged
            // and UpdateSelectedCount do not run here.
            acctLookup.Selected = true;

            this.OnAccountSelected();
        }

        public void SelectAll()
        {
            try
            {
                // Each Add raises SelectionChanged, which sets the item's flag and updates the
                // count. The Contains check skips items that are already selected.
                foreach (var item in this.AcctSearchResult.Items)
                {
                    if (!this.AcctSearchResult.SelectedItems.Contains(item))
                    {
                        this.AcctSearchResult.SelectedItems.Add(item);  
                    }                    
                }
            }
            catch (Exception e)
            {

            }
        }

        public void RemoveAll()
        {
            try
            {
                var listView = this.AcctSearchResult;
                if (null != listView)
                {
                    // Clearing raises SelectionChanged with the cleared items in RemovedItems,
                    // which resets their flags.
                    listView.SelectedItems.Clear();
                }
            }
            catch (Exception e)
            {
                
            }
        }

        public void SelectItem(object item)
        {
            try
            {
                // Only the first item that Equals the argument is added, and it is the list's own
                // instance that gets added.
                foreach (var listItem in this.AcctSearchResult.Items)
                {
                    if (listItem.Equals(item))
                    {
                        this.AcctSearchResult.SelectedItems.Add(listItem);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                
            }
        }

        public void UnSelectItem(object item)
        {
            try
            {
                if (this.AcctSearchResult.SelectedItems.Contains(item))
                {
                    // The flag is cleared before Remove; Remove then raises SelectionChanged,
                    // which clears it again and updates the count.
                    if (item is VMAccountLookup)
                    {
                        (item as VMAccountLookup).Selected = false;
                    }
                    this.AcctSearchResult.SelectedItems.Remove(item);
                }
            }
            catch (Exception e)
            {
                
            }
        }

        public void ScrollToFirstSearchResult()
        {
            try
            {
                // Scrolls to the first result not yet marked Selected; any exception here is
                // caught and ignored.
                object toScroll = this.AcctSearchResult.Items.Where(x => !(x as VMAccountLookup).Selected).FirstOrDefault();
                this.AcctSearchResult.ScrollIntoView(toScroll);
            }
            catch
            {                
            }
        }
    }
}
