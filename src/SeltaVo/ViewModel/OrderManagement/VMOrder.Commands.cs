/*
 * Handles the order page's commands for signing, submitting, voiding, deleting lines and saving
 * delivery splits, and keeps the displayed line list in step with changes to OrderLines. Signing,
 * submitting and voiding first turn off the auto-sync merge status, then re-read the stored order.
 * When that stored order is missing or locked, they restore the merge status and ask for a page
 * refresh. Database status changes go through raw SQL on a pooled, locked connection.
 * OrderLines_CollectionChanged mirrors added and removed lines into FilteredLines, DisplayLines,
 * the assortment sections and the brand and group lists, placing product lines after any bundle
 * pack lines and their separator.
 */
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Mail;
using System.Text;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Repository;
using SeltaVo.Resources;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.Utils.Kit;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using Tortenex.CrmDesktop.Universal;
using VelreVo;

namespace SeltaVo.ViewModel.OrderManagement;

public partial class VMOrder : VMBase, IEmailReceiptVM
{
    /// <summary>
    /// The command is created on first read and then cached, so every binding gets the same
    /// instance.
    /// </summary>
    public RelayCommand Commandsign__v => _commandSign ??= new RelayCommand(this.GoToSignaturePage);

    /// <summary>
    /// In view mode, a linked inventory monitoring record that is already submitted switches the
    /// page to editing instead of opening the signature page. Only an order that passes
    /// ValidateForSign reaches the signature page.
    /// </summary>
    private void GoToSignaturePage()
    {
        // Tortenex Bug #: 00235344 - AutoSync Merge status should be set to false when trying to edit or sign
        if (IsViewMode())
        {
            // Merge status is switched off before the stored order is re-read, so the record is
            // not merged while it is being checked.
            ServiceLocator.Current.GetInstance<SeltaVo.Sync.AutoSyncMerge.IAutoSyncMergeManager>().SetMergeStatus(false);
            // The stored copy is read rather than the in-memory Order, so a lock or delivery flag
            // set after the page loaded is seen.
            var order = DataServiceUtils.GetObjectFromId("order__v", this.Order.id, null) as MOrder;
            if (order is null || order.IsOrderLocked() || order.delivery_order__v)
            {
                // Before leaving, the merge status is set back to whatever the navigation helper
                // reports for the current page.
                ServiceLocator.Current.GetInstance<SeltaVo.Sync.AutoSyncMerge.IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<SeltaVo.Sync.AutoSyncMerge.IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
                MessageUtils.DisplayPageRefreshNeeded("Order Submission");
                return;
            }

             // Reloads the linked inventory monitoring record into InvMonForPricingRules before
             // its status is checked.
             LoadRulesIM(calledBefore: false);
            if(InvMonForPricingRules != null && InvMonForPricingRules.inventory_monitoring_status__v != "submitted__v")
            {
                Utils.AppMessage.ShowOrderImWarningMessage.Send(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_RELATED_IM_NOT_SUBMITTED_vod, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, 
                String.Format(OM_IM_NEED_SUBMIT_DEFAULT, InvMonForPricingRules.name__v), new string[] { InvMonForPricingRules.name__v }));
                return;
            }
            // Reached only when the linked record is submitted, since an unsubmitted one returned
            // above.
            if(InvMonForPricingRules != null)
            {
                Commandedit__v.Execute(null);
                return;
            }
        }
        else
        {
            // Edit mode skips the re-read and lock check and applies only the inventory monitoring
            // status rule.
            if(InvMonForPricingRules != null && InvMonForPricingRules.inventory_monitoring_status__v != "submitted__v")
            {
                Utils.AppMessage.ShowOrderImWarningMessage.Send(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_RELATED_IM_NOT_SUBMITTED_vod, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, 
                String.Format(OM_IM_NEED_SUBMIT_DEFAULT, InvMonForPricingRules.name__v), new string[] { InvMonForPricingRules.name__v }));
                return;
            }
        }

        if (ValidateForSign())
        {
            // The flag is true only while Navigate runs and is cleared as soon as it returns.
            _goToSignaturePage = true;
            NavigationService.Navigate("OrderSignaturePage", this);
            _goToSignaturePage = false;
        }
    }

    public override bool IsSubmitEnabled
    {
        // Computed on every read, so it follows mode and line changes without a stored value; the
        // setter only forwards to the base.
        get => CanSubmitOrder();
        protected set => base.IsSubmitEnabled = value;
    }

    private bool CanSubmitOrder()
    {
        if (IsEditMode())
        {
            return true;
        }
        else if (OrderLines.Count > 0)
        {
            // Two lines with quantity 0 and free goods 0 give false; one line with free goods 1 is
            // enough to give true.
            return OrderLines.Any(x => x.OrderLine.free_goods__v > 0 || x.OrderLine.LineQuantity > 0);
        }
        return false;
    }

    protected override void SubmitAction()
    {
        SubmitOrder();
    }

    /// <summary>
    /// Runs as async void from SubmitAction, so exceptions after the await are not seen by the
    /// caller. View mode writes the status straight to the database; edit mode hands off to Save.
    /// </summary>
    private async void SubmitOrder()
    {
        // Tortenex Bug #: 00235344 - AutoSync Merge status should be set to false when trying to edit or sign
        if (IsViewMode())
        {
            ServiceLocator.Current.GetInstance<SeltaVo.Sync.AutoSyncMerge.IAutoSyncMergeManager>().SetMergeStatus(false);
            var order = DataServiceUtils.GetObjectFromId("order__v", this.Order.id, null) as MOrder;
            if (order == null || order.IsOrderLocked())
            {
                ServiceLocator.Current.GetInstance<SeltaVo.Sync.AutoSyncMerge.IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<SeltaVo.Sync.AutoSyncMerge.IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
                MessageUtils.DisplayPageRefreshNeeded("Order Submission");
                return;
            }
            LoadRulesIM(calledBefore: false);
            if(InvMonForPricingRules != null && InvMonForPricingRules.inventory_monitoring_status__v != "submitted__v")
            {
                Utils.AppMessage.ShowOrderImWarningMessage.Send(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_RELATED_IM_NOT_SUBMITTED_vod, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, 
                String.Format(OM_IM_NEED_SUBMIT_DEFAULT, InvMonForPricingRules.name__v), new string[] { InvMonForPricingRules.name__v }));
                return;
            }
            if(InvMonForPricingRules != null)
            {
                Commandedit__v.Execute(null);
                return;
            }
        }
        else
        {
            if(InvMonForPricingRules != null && InvMonForPricingRules.inventory_monitoring_status__v != "submitted__v")
            {
                Utils.AppMessage.ShowOrderImWarningMessage.Send(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_RELATED_IM_NOT_SUBMITTED_vod, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, 
                String.Format(OM_IM_NEED_SUBMIT_DEFAULT, InvMonForPricingRules.name__v), new string[] { InvMonForPricingRules.name__v }));
                return;
            }
        }
        
        CommandName = KnownCommand.Submit;

        // Runs in both modes: the order time is the signature date when one exists, otherwise the
        // current time.
        if (Order.signature_date__v is null)
        {
            Order.datetime__v = DateTime.Now;
        }
        else
        {
            Order.datetime__v = Order.signature_date__v;
        }

        if (IsViewMode())
        {
            ServiceLocator.Current.GetInstance<SeltaVo.Sync.AutoSyncMerge.IAutoSyncMergeManager>().SetMergeStatus(false);           
            // On a failed validation nothing is saved, and the else branch restores the merge
            // status.
            if (Validate(false, true))
            {
                // The && short-circuits, so the status is not changed when the signature fields
                // fail to save.
                if (SaveSignatureInformation() && 
                    UpdateOrderStatus())
                {
                    // The auto-send is awaited before any navigation, so the page stays in place
                    // until it finishes.
                    await AutoSendSubmit(true);

                    if (IsInOverlayMode)
                    {
                        NavigationService.GoBack();
                        return;
                    }
                    if (ReturnState != null)
                    {
                        NavigationService.NavigateTo(ReturnState);
                        return;
                    }
                }

                // Reached when saving or the status update failed, or when both succeeded but
                // there is no overlay and no ReturnState; the order is then reopened from a
                // freshly built view model.
                if (IsInOverlayMode)
                {
                    NavigationService.GoBack();
                }
                else
                {
                    NavigationService.Navigate(
                        "order__v",
                        ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                        .CreateInstance(
                        this.Order.id,
                        "order__v",
                        this.Order.object_type__v
                        ));
                }
            }
            else
            {
                // Validation failed, so the merge status turned off above is set back from the
                // navigation helper.
                ServiceLocator.Current.GetInstance<SeltaVo.Sync.AutoSyncMerge.IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<SeltaVo.Sync.AutoSyncMerge.IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
            }
        }
        else
        {
            // The flag is set before Save so that Save's path can tell it came from submit.
            _saveCalledFromSubmit = true;
            Save();
        }
    }

    public RelayCommand Commandvoid__v => _commandVoid ??= new RelayCommand(this.VoidOrder);

    /// <summary>
    /// Voids the order in the database with no validation step, detaches any linked inventory
    /// monitoring record, reopens the order and triggers an auto-send.
    /// </summary>
    private void VoidOrder()
    {
        // Tortenex Bug #: 00235344 - AutoSync Merge status should be set to false when trying to edit or void
        ServiceLocator.Current.GetInstance<SeltaVo.Sync.AutoSyncMerge.IAutoSyncMergeManager>().SetMergeStatus(false);
        
        var order = DataServiceUtils.GetObjectFromId("order__v", this.Order.id, null) as MOrder;
        if (order == null || order.IsOrderLocked())
        {
            ServiceLocator.Current.GetInstance<SeltaVo.Sync.AutoSyncMerge.IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<SeltaVo.Sync.AutoSyncMerge.IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
            MessageUtils.DisplayPageRefreshNeeded("Void Order");
            return;
        }
        // reset it just to be on the safe side
        ServiceLocator.Current.GetInstance<SeltaVo.Sync.AutoSyncMerge.IAutoSyncMergeManager>().SetMergeStatus(false);
        CommandName = KnownCommand.Cancel;
        // With CommandName set to Cancel, this writes voided__v, moves UploadTimeStamp a year
        // ahead and, when an IM is linked, blanks last_inventory_monitoring__v.
        UpdateOrderStatus();
        if(InvMonForPricingRules != null)
        {
            // UpdateOrderStatus changes only the database row, so the in-memory Order still holds
            // the linked id here.
            ClearLinkedIM(Order.last_inventory_monitoring__v);
        }
        NavigationService.Navigate(
            "order__v",
            ServiceLocator.Current.GetInstance<IViewModelBuilder>()
            .CreateInstance(
            this.Order.id,
            "order__v",
            this.Order.object_type__v
            ));
        // The auto-send is triggered only after navigation has been started.
        Sync.RealTimeSyncUtils.TriggerAutoSend();
    }

    /// <summary>
    /// Marks the inventory monitoring record as changed and blanks its related_order__v. Any
    /// exception is logged and swallowed, so the caller always carries on.
    /// </summary>
    private void ClearLinkedIM(string invMonId)
    {
        try
        {
            var conn = DbFunc.NewPooledConn;
            using var l = conn.Lock(true);
            // UploadTimeStamp is set one year after now, matching the value UpdateOrderStatus
            // writes on cancel.
            var query = $@"UPDATE inventory_monitoring__v set IsChanged_vod ='true', {"related_order__v"} = '', UploadTimeStamp = '{Localization.LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now.AddYears(1))}' ";
            object[] args;
            // The mobile_id__v match is added only when metadata defines that field; otherwise the
            // record is matched by id alone.
            if (MetadataProvider.GetFieldDefn("inventory_monitoring__v", "mobile_id__v", true) != null)
            {
                query += " WHERE (id = ? OR mobile_id__v = ?)";
                args = new object[] { invMonId, invMonId };
            }
            else
            {
                query += " WHERE id = ?";
                args = new object[] { invMonId };
            }
            conn.CreateCommand(query, args).ExecuteNonQuery();
        }
        catch (Exception ex)
        {
            Logger.WriteException("Clearing Relateed order fields", ex);
        }

    }

    public RelayCommand CommandMemorySave => _commandMemorySave ??= new RelayCommand(this.MemorySave);

    /// <summary>
    /// Sets order_status__v on the in-memory Order only, with no database write. Sign maps to
    /// submitted__v here, and any other command leaves the status unchanged.
    /// </summary>
    void UpdateMemoryOrderStatus()
    {
        switch (this.CommandName)
        {
            case KnownCommand.Cancel:
                this.Order.order_status__v = "voided__v";
                break;
            case KnownCommand.Save:
                this.Order.order_status__v = "saved__v";
                break;
            case KnownCommand.Submit:
            case KnownCommand.Sign:
                this.Order.order_status__v = "submitted__v";
                break;
        }
    }

    private bool SaveSignatureInformation()
    {
        // Only the five listed fields are written, so other unsaved edits on Order are not saved
        // by this call.
        var dataSvc = new DataService
        {
            ObjectName = "order__v",
            SelectFields = new HashSet<string>
			{
				"signature__v",
				"signature_date__v",
				"disclaimer__v",
				"request_receipt__v",
				"datetime__v"
			}
        };
        return dataSvc.Save([Order]);
    }

    /// <summary>
    /// Returns false without touching the database for any command other than Cancel, Save or
    /// Submit, including Sign. It also returns false when the SQL throws.
    /// </summary>
    private bool UpdateOrderStatus()
    {
        string newStatus = string.Empty;
        switch (this.CommandName)
        {
            case KnownCommand.Cancel:
                newStatus = "voided__v";
                break;
            case KnownCommand.Save:
                newStatus = "saved__v";
                break;
            case KnownCommand.Submit:
                newStatus = "submitted__v";
                break;
            default:
                return false;
        }
        var returnV = true;
        try
        {
            var conn = DbFunc.NewPooledConn;
            using var l = conn.Lock(true);
            var cmd = conn.CreateCommand();
            var query = new StringBuilder("update order__v set IsChanged_vod = 'true',order_status__v = '");
            query.Append(newStatus).Append("'");
            // Only voiding pushes the upload timestamp forward and clears the inventory monitoring
            // link column.
            if (this.CommandName == KnownCommand.Cancel)
            {
                query.Append($", UploadTimeStamp = '{Localization.LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now.AddYears(1))}'");
                if(InvMonForPricingRules != null)
                {
                    query.Append($", last_inventory_monitoring__v = '' ");
                }
            }
            // if the order is mobile order ,in addition to the order itself , we need to update the delivery order as well
            if (String.IsNullOrEmpty(this.Order.mobile_id__v))
            {
                // The parameters are bound in the order of the ? placeholders: the id for the row
                // itself, then the id for child rows.
                query.Append(" where id = ?");
                query.Append(" or (parent_order__v = ?");
                cmd.Bind(this.Order.id);
                cmd.Bind(this.Order.id);
            }
            else
            {
                // A mobile order binds four values in placeholder order: id, mobile id, id, mobile
                // id.
                query.Append(" where (id = ? OR mobile_id__v = ?)");
                query.Append(" or ((parent_order__v = ? OR parent_order__v = ?)");
                cmd.Bind(this.Order.id);
                cmd.Bind(this.Order.mobile_id__v);
                cmd.Bind(this.Order.id);
                cmd.Bind(this.Order.mobile_id__v);
            }
            // Prevent the update action for the action chain coming from the error page
            if (!IsFromErrorPage())
            {
                // These filters sit inside the parenthesis opened with parent_order__v. For a
                // non-mobile Submit the text becomes: where id = ? or (parent_order__v = ? and
                // order_status__v not in (...) and IsDeleted <> 'true' and lock__v != 'true').
                // They therefore restrict only the child rows.
                query.Append($" and order_status__v not in ('voided__v', 'submitted__v') and IsDeleted <> 'true'");

                if (MetadataProvider.GetFieldDefn("order__v", "lock__v", true) != null)
                    query.Append(" and lock__v != 'true'");
            }

            // Closes the group opened in either branch above, whether or not filters were
            // appended.
            query.Append(")");
            cmd.CommandText = query.ToString();
            cmd.ExecuteNonQuery();
        }
        catch (Exception)
        {
            // A failure of any kind becomes false; the exception itself is not logged.
            returnV = false;
        }
        return returnV;
    }

    private bool IsFromErrorPage()
    {
        return this.Order.IsFromUnlockAndEdit;
    }

    public RelayCommand<VMOrderLine> CommandDeleteLine => _commandDeleteLine ??= new RelayCommand<VMOrderLine>(this.DeleteLine);

    /// <summary>
    /// Null input, a line that refuses deletion, or, with enhanced bundle packs, a line that came
    /// from a pack leaves everything unchanged. Pack lines raise the bundle error message instead.
    /// </summary>
    private void DeleteLine(VMOrderLine deleteMe)
    {
        if (deleteMe == null)
        {
            return;
        }

        if (deleteMe.CanDelete() == false)
        {
            return;
        }

        if (EnhancedBundlePacksSupported)
        {
            if (deleteMe.OrderLine.quantity_from_pack__v > 0 || deleteMe.OrderLine.added_from_pack__v)
            {
                this.BundlePackDisplayErrorMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_DELETE_FROM_BUNDLE,
                    MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Product {0} is part of a Bundle Pack and can not be deleted. To delete it, please remove the whole bundle.", 
                    new string[] { deleteMe.Product.Product.name__v });
                this.ShowLowBundlePackErrorMessage = true;
                return;
            }
        }

        //we can reuse the filtered line by closed sections which VMOrder maintains in order to indentify which line needs to be selected after deleting the current line
        //to improve performance and avoid using Where linq in limit clause , use a new list from the order line collection to get the selected product before delete
        VMOrderLine nextLine = null;
        // Only lines whose section is open count as neighbours, so the selection never jumps into
        // a collapsed section.
        var orderLines = DisplayLines.Where(x => x is VMOrderLine { IsSectionOpen: true }).Cast<VMOrderLine>().ToList();
        var currentLine = deleteMe;

        if (currentLine != null)
        {
            // IndexOf gives -1 when the line is not displayed. -1 fails the first test, and with
            // at least one listed line the second picks orderLines[0].
            int currentIndex = orderLines.IndexOf(deleteMe);

            if (currentIndex > 0) // if the current line is not the first line while deleting the 5th of 9 lines, select the previous 4th line
                nextLine = orderLines[currentIndex - 1];
            else if (currentIndex < orderLines.Count - 1) // if user deletes the first line, select the next line
                nextLine = orderLines[currentIndex + 1];
        }

        //delete operation
        deleteMe.CommandDelete.Execute(null);

        //after deleting the selected line, refresh the order line by selecting the next line selected
        if (!OrderLines.Contains(currentLine))
        {
            // Reached only when the delete really removed the line from OrderLines; otherwise the
            // selection is left as it was.
            if (nextLine != null)
            {
                // The neighbour is selected only if it is still displayed after the delete.
                RLSelectedLine = DisplayLines.Contains(nextLine) ? nextLine : null;
            }
            else
            {
                RLSelectedLine = null;
            }
            // Search hits are refreshed so that the removed product's state shows in the search
            // results.
            this.ProductSearch.UpdateHits();
        }
    }

    /// <summary>
    /// When the last bundle pack line goes, both bundle separators are removed as well.
    /// </summary>
    internal void RemoveBundlePackLine(VMBundlePackOrderLine line)
    {
        BundlePackLines.Remove(line);
        DisplayLines.Remove(line);
        if (BundlePackLines.Count == 0)
        {
            if (DisplayLines.Contains(VMBundleSeparator.ProductSeparator))
                DisplayLines.Remove(VMBundleSeparator.ProductSeparator);
            if (DisplayLines.Contains(VMBundleSeparator.BundleSeparator))
                DisplayLines.Remove(VMBundleSeparator.BundleSeparator);
        }
    }

    public RelayCommand CommandSplit => _commandSplit ??= new RelayCommand(this.NavigateToSplitPage);

    private void NavigateToSplitPage()
    {
        // Builds the split page's view model with RecordTypeId, where the submit and void paths
        // use Order.object_type__v.
        NavigationService.Navigate("DeliverySplitPage", 
            ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(
            this._order.id,
            "order__v",
            this.RecordTypeId
            ));
    }

    public RelayCommand CommandSaveDeliveryOrders => _commandSaveDeliveryOrders ??= new RelayCommand(this.SaveDeliveries);

    private void SaveDeliveries()
    {
        // The parent id is read before saving, and the parent order is reopened only when every
        // delivery order saved.
        string parentId = this._order.id;
        if (SaveDeliveryOrders())
        {
            Sync.RealTimeSyncUtils.TriggerAutoSend();
            NavigationService.Navigate(
            "order__v",
            ServiceLocator.Current.GetInstance<IViewModelBuilder>()
            .CreateInstance(
            parentId,
            "order__v",
            this.RecordTypeId
            ));
        }
    }

    /// <summary>
    /// Both separators are dropped whenever no bundle pack lines remain, before added or removed
    /// items are handled.
    /// </summary>
    internal void OrderLines_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (BundlePackLines.Count == 0)
        {
            if (DisplayLines.Contains(VMBundleSeparator.ProductSeparator))
                DisplayLines.Remove(VMBundleSeparator.ProductSeparator);
            if (DisplayLines.Contains(VMBundleSeparator.BundleSeparator))
                DisplayLines.Remove(VMBundleSeparator.BundleSeparator);
        }

        if (e.NewItems != null)
        {
            foreach (var added in e.NewItems)
            {
                if (added is VMOrderLine line && !line.IsBundlePack)
                {
                    // Brand and group lists are updated only outside detail and view states.
                    if (this.VMState is not SeltaVo.Metadata.eObjectState.eDetailView and
                        not SeltaVo.Metadata.eObjectState.eViewMode)
                    {
                        this.AddToBrandAndGroup(line);
                    }

                    if (!line.IsBundlePack)
                    {
                        // A product gets the line when it has no lines yet, or when it is a fixed
                        // kit that does not already hold it; kit items are also added to their
                        // kit.
                        if (line.Product.Lines.Count == 0 || (line.Product.IsKit && line.Product.IsFixedKit() && !line.Product.Lines.Contains(line)))
                        {
                            line.Product.Lines.Add(line);
                        }

                        (line.Product as KitItemOrderProduct)?.Kit.Lines.Add(line);
                    }

                    line.InitContractLine();

                    // The flag is recomputed on every add, so a line with no contract line always
                    // ends up false.
                    if (line.ContractLine != null &&
                            !RepoContract.HasValidContractLineTimeframe(line.ContractLine, this._orderContract, Order.order_date__v))
                    {
                        line.HasInvalidContractTimeframe = true;
                    }
                    else
                    {
                        line.HasInvalidContractTimeframe = false;
                    }

                    // bundleIndex is the first DisplayLines slot available for product lines, and
                    // it stays 0 when there are no bundle packs.
                    int bundleIndex = 0;
                    int bundleCount = 0;
                    for (int i = 0; i < DisplayLines.Count; i++)
                    {
                        if (DisplayLines[i] is VMBundlePackOrderLine)
                        {
                            bundleCount++;
                        }
                    }

                    // With 2 bundle pack lines, bundleIndex is 3. If DisplayLines has more than 3
                    // items, slot 3 must hold a separator (one is inserted if it does not), and
                    // product lines then start at 4.
                    if (bundleCount > 0)
                    {
                        bundleIndex = bundleCount + 1;

                        //Add bundle product separator
                        if (DisplayLines.Count > bundleCount + 1)
                        {
                            if (DisplayLines[bundleCount + 1] is not VMBundleSeparator)
                            {
                                DisplayLines.Insert(bundleCount + 1, VMBundleSeparator.ProductSeparator);
                            }

                            bundleIndex++;
                        }
                    }

                    // InsertByOrder keeps FilteredLines sorted. The line is added there even when
                    // the search filter hides it from the display.
                    FilteredLines.InsertByOrder(line);//add the line to filtered lines

                    if (this.ProductSearch == null || this.ProductSearch.ShouldShowOrderLine(line))
                    {
                        // With an active assortment, the position comes from the line's place in
                        // the assortment section items.
                        if (this.SelectedAssortment is not null && this.SelectedAssortment != OrderAssortment.AssortmentNone)
                        {
                            this.VMAssortment.AddLineToSection(line);

                            var assortmentIndex = this.VMAssortment.Items.IndexOf(line);

                            DisplayLines.Insert(bundleIndex + assortmentIndex, line);
                        }
                        else
                        {
                            // The position is the line's rank among sorted lines already shown:
                            // with FilteredLines A, new, C and only A and C displayed, the index
                            // is 1.
                            var displayLineIndex = FilteredLines.Where(x => DisplayLines.Contains(x) || x == line).ToList().IndexOf(line);
                            DisplayLines.Insert(bundleIndex + displayLineIndex, line);
                        }
                    }
                }
            }
        }

        if (e.OldItems != null)
        {
            foreach (var removed in e.OldItems)
            {
                if (removed is VMOrderLine line && !line.IsBundlePack)
                {
                    //remove the line from brand & group 
                    this.RemoveFromBrandAndGroup(line);

                    // The product is reset, and its kit is reset too unless kit components are
                    // fixed.
                    line.Product.Reset();

                    if (!this.KitComponentsFixed)
                    {
                        (line.Product as KitItemOrderProduct)?.Kit.Reset();
                    }

                    // Lines that are not in FilteredLines are skipped for filtered, assortment and
                    // display removal.
                    if (this.FilteredLines.Contains(line))
                    {
                        //remove the line from filtered lines
                        this.FilteredLines.Remove(line);

                        if (this.SelectedAssortment is not null && this.SelectedAssortment != OrderAssortment.AssortmentNone)
                        {
                            this.VMAssortment.RemoveLineFromSection(line);
                        }

                        if (DisplayLines.Contains(line))
                            DisplayLines.Remove(line);
                    }
                }
            }
        }

        // The label's {0} is replaced with the filtered line count, which includes lines hidden by
        // search.
        this.LinesLabel = _msgLinesLabel.Replace("{0}", FilteredLines.Count.ToString());
    }

}
