/*
 * Runs the order screen's email receipt option, its assortment list, the grouping of order lines
 * by brand and product group for discount rules, and the copying of addresses onto the order. For
 * a receipt, the user opens a flyout of the account's addresses and picks one, which sets
 * Order.receipt_email__v and RequestReceipt. Closing the flyout with no address turns the request
 * off. The manage popup reloads the account and reopens the flyout at the element stored in
 * _receiptSelection. LoadAssortments queries the assortments that match the order, then
 * CheckActiveAssortments filters them by campaign and chooses SelectedAssortment.
 * AddToBrandAndGroup and RemoveFromBrandAndGroup keep BrandDiscounts and GroupDiscounts in step
 * with OrderLines.
 */
using CommunityToolkit.Mvvm.Input;
using Metadata;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SQLite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Database;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.ViewModel.OrderManagement.Assortment;

namespace SeltaVo.ViewModel.OrderManagement
{
    public partial class VMOrder : VMBase, IEmailReceiptVM
    {
        #region Email Receipt
        /// <summary>
        /// Shows the stored receipt address only when it is non-empty, the request flag is on, and
        /// the account has at least one real address besides the "none" placeholder. A null Emails
        /// list yields a null count, which fails the &gt; 0 test. In every other case the localized
        /// "Request Receipt" label is returned, so the control shows a prompt instead.
        /// </summary>
        public string SelectedRecieptAddress
        {
            get
            {
                if (!String.IsNullOrEmpty(Order.receipt_email__v) && Order.request_receipt__v && AccountEmailInfo != null && AccountEmailInfo.Emails?.Count(x => x.Email != ApprovedEmailUtils.NoneText) > 0)
                {
                    return Order.receipt_email__v;
                }
                else
                {
                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_REQUEST_RECEIPT, MessageCatalogConstants.MSG_CAT_TABLET, "Request Receipt");
                }
            }
        }

        public bool RequestReceipt
        {
            get => Order.request_receipt__v;
            // Acts only on a real change. Turning the request off also clears the stored address
            // and _selectedEmailInfo, so a later save cannot use an old address. The other two
            // properties are raised because both are computed from this flag.
            set
            {
                if (Order.request_receipt__v != value)
                {
                    Order.request_receipt__v = value;
                    if (!Order.request_receipt__v)
                    {
                        Order.receipt_email__v = string.Empty;
                        _selectedEmailInfo = null;
                    }

                    RaisePropertyChanged(nameof(RequestReceipt));
                    RaisePropertyChanged(nameof(SelectedRecieptAddress));
                    RaisePropertyChanged(nameof(IsAdminModeActive));
                }
            }
        }

        /// <summary>
        /// Each command is created on first access through ??= and then reused.
        /// </summary>
        public RelayCommand ShowManageEmailPopupCommand => _showManageEmailPopupCommand ??= new RelayCommand(ShowManageEmailPopup);
        public RelayCommand<EmailInfo> EmailSelectedCommand => _emailSelectedCommand ??= new RelayCommand<EmailInfo>(EmailSelected);
        public RelayCommand<FrameworkElement> ShowMenuFlyoutCommand => _showEmailFlyout ??= new RelayCommand<FrameworkElement>(ShowEmailFlyout);


        /// <summary>
        /// Stores the anchor element before any guard runs, so a later close of the manage popup
        /// can reopen the flyout at the same place. A fresh flyout is built on each call, leaving
        /// out placeholder entries. Each item passes its own EmailInfo to EmailSelectedCommand.
        /// </summary>
        private void ShowEmailFlyout(FrameworkElement elem)
        {
            _receiptSelection = elem;

            if (_receiptSelection == null) return;
            if (!IsEmailReceiptSupported) return;
            if (AccountEmailInfo == null) return;
            // A null list, or a list holding only the "none" placeholder, has nothing to pick.
            if ((AccountEmailInfo.Emails?.Count(x => x.Email != ApprovedEmailUtils.NoneText) ?? 0) == 0) return;

            TortenexMenuFlyout flyout = new TortenexMenuFlyout();
            flyout.Items.Clear();
            foreach (EmailInfo email in AccountEmailInfo.Emails)
            {
                if (email?.Email == ApprovedEmailUtils.NoneText) continue;
                MenuFlyoutItem item = new MenuFlyoutItem()
                {
                    Text = email?.Email,
                    Command = EmailSelectedCommand,
                    CommandParameter = email
                };
                flyout.Items.Add(item);
            }
            flyout.PlacementTarget = elem;
            flyout.Placement = PlacementMode.Top;
            // The handler unsubscribes itself, so throwaway flyouts do not pile up handlers on
            // this view model.
            flyout.Closed += flyout_Closed;
            flyout.IsOpen = true;
        }

        private void flyout_Closed(object sender, object e)
        {
            TortenexMenuFlyout flyout = sender as TortenexMenuFlyout;
            if (flyout != null)
            {
                flyout.Closed -= flyout_Closed;
            }

            // If the flyout closes while no address is stored, the request is switched off, so the
            // receipt flag never stays on without an address.
            if (String.IsNullOrEmpty(Order.receipt_email__v))
            {
                RequestReceipt = false;
            }
        }

        /// <summary>
        /// The "manage addresses" entry opens the popup instead of being stored as the receipt
        /// address. Any other entry becomes the selected address and turns the request on.
        /// </summary>
        private void EmailSelected(EmailInfo emailInfo)
        {
            if (emailInfo?.Email == ApprovedEmailUtils.ManageEmailAddressesText)
            {
                ShowManageEmailPopup();
            }
            else
            {
                _selectedEmailInfo = emailInfo;
                Order.receipt_email__v = emailInfo?.Email;
                RequestReceipt = true;
            }

            // These are raised here because the RequestReceipt setter raises nothing when the flag
            // was already true, and the shown address would otherwise go stale.
            RaisePropertyChanged(nameof(SelectedRecieptAddress));
            RaisePropertyChanged(nameof(AdminEmailmessage));
        }

        private void ShowManageEmailPopup()
        {
            // A popup is opened only when the account behind the email info is known.
            if (AccountEmailInfo?.Account == null) return;
            Popup popup = ApprovedEmailUtils.ManageEmailAddressesPopup(AccountEmailInfo.Account, false, null, null, true);
            popup.Closed += ManageEmailPopup_Closed;
            popup.IsOpen = true;
        }

        private void ManageEmailPopup_Closed(object sender, object e)
        {
            // Reloads the account by id, using the old AccountEmailInfo. The rebuilt
            // AccountEmailInfo then reflects addresses added or removed in the popup.
            var account = DataServiceUtils.GetObjectFromId("account__v", this.AccountEmailInfo.Account.id) as MAccount;
            Popup popup = sender as Popup;
            if (popup != null)
            {
                popup.Closed -= ManageEmailPopup_Closed;
            }

            AccountEmailInfo = new AccountEmailInfo(account);

            // Reopens the flyout at its last anchor so the user can pick from the refreshed list.
            // Nothing reopens if the flyout was never shown.
            if (_receiptSelection != null)
            {
                ShowEmailFlyout(_receiptSelection);
            }
        }

        /// <summary>
        /// A receipt can be saved only when the feature is supported, the order is signed, a
        /// receipt is requested with an address, and at least one multichannel route exists for
        /// order__v with this order's type API name.
        /// </summary>
        public bool CanSaveReceiptEmail()
        {
            if (!IsEmailReceiptSupported) return false;
            if (!Order.signature_date__v.HasValue) return false;
            if (!Order.request_receipt__v) return false;
            if (String.IsNullOrEmpty(Order.receipt_email__v)) return false;

            int routes = 0;

            // Counts the routes on a pooled connection while holding its lock. The two ?
            // placeholders are bound in order: object name first, then record type.
            SQLiteConnectionWithLock conn = DbFunc.NewPooledConn;
            using (conn.Lock(false))
            {
                SQLiteCommand cmd = conn.CreateCommand("select Count() FROM multichannel_route__v where object__v  = ? AND record_type_name__v = ?");
                cmd.Bind("order__v");
                cmd.Bind(OrderType.Api_Name__v);
                routes = cmd.ExecuteScalar<int>();
            }

            return routes >= 1;
        }

        /// <summary>
        /// Returns an empty string when saving is not allowed or no template id is found. Otherwise
        /// it returns the result of VMPreviewEmail.SaveReceiptEmail.
        /// </summary>
        public async Task<string> SaveReceiptEmail()
        {
            if (!CanSaveReceiptEmail()) return string.Empty;

            string templateid;
            // Builds the same object and record type filter as CanSaveReceiptEmail, as a literal
            // string with the record type escaped.
            string filter = string.Format("object__v  = '{0}' AND record_type_name__v = '{1}'", "order__v", StringUtils.Escape(OrderType.Api_Name__v));

            List<MMultiChannelRouting> routes = DataServiceUtils.GetObjectsByQuery("multichannel_route__v", filter, null).Cast<MMultiChannelRouting>().ToList();
            // Chooses the template by falling back in order: a route in the account's language,
            // then one in the app's language, then the default route, then the first route.
            // Example: routes en (default) and fr, account language de, app language fr: the fr
            // route is picked. The last branch dereferences FirstOrDefault, so it relies on this
            // query returning at least one route.
            if (routes.Any(x => x.language__v == AccountEmailInfo.Account.language__v))
            {
                templateid = routes.FirstOrDefault(x => x.language__v == AccountEmailInfo.Account.language__v).approved_document__v;
            }
            else if (routes.Any(x => x.language__v == LocalizationUtils.Language))
            {
                templateid = routes.FirstOrDefault(x => x.language__v == LocalizationUtils.Language).approved_document__v;
            }
            else if (routes.Any(x => x.default__v))
            {
                templateid = routes.FirstOrDefault(x => x.default__v).approved_document__v;
            }
            else
            {
                templateid = routes.FirstOrDefault().approved_document__v;
            }

            if (String.IsNullOrEmpty(templateid)) return string.Empty;

            // The template id is handed to a preview-mode email view model, which performs the
            // save for this order's account, the chosen address and the order id.
            var template = new VMPreviewEmail(null)
            {
                IsPreviewMode = true,
                TemplateId = templateid
            };

            return await template.SaveReceiptEmail(AccountEmailInfo.Account, _selectedEmailInfo, "order__v", this.Order.id);
        }

        public void ClearEmailReceiptInfo()
        {
            // Goes through the setter, so the stored address and selected info are cleared and
            // change notifications are raised.
            RequestReceipt = false;
        }

        /// <summary>
        /// True only while a receipt is requested and either the user is an approved-email admin or
        /// a test address setting is non-empty. Both values are read again on each get.
        /// </summary>
        public bool IsAdminModeActive
        {
            get
            {
                var testEmail = TortenexSettings.GetSetting("approved_email_test_address__v", "approved_email_settings__v");
                bool isAdmin = ApprovedEmailUtils.IsUserApprovedEmailAdmin();

                return RequestReceipt && (isAdmin || !string.IsNullOrEmpty(testEmail));
            }
        }

        /// <summary>
        /// Empty while no receipt address is stored. Otherwise {0} is filled with the test address
        /// if one is set, else with the user's own email if the user is an admin, else with an
        /// empty string. Example: no test address and an admin user gives the alert text with the
        /// user's email.
        /// </summary>
        public string AdminEmailmessage
        {
            get
            {
                var adminTextUnformatted = MessageManager.getMessageCatalogWithDefault(
                                    MessageCatalogConstants.MSG_APPROVEDEMAIL_APPROVED_EMAIL_TEST_MODE_MSG,
                                    MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                                    "ALERT: All outbound emails will be sent to {0}, and will not be sent to the Account email addresses.");

                if (string.IsNullOrEmpty(Order.receipt_email__v))
                {
                    return string.Empty;
                }

                var adminText = string.Empty;

                var testEmail = TortenexSettings.GetSetting("approved_email_test_address__v", "approved_email_settings__v");
                bool isAdmin = ApprovedEmailUtils.IsUserApprovedEmailAdmin();

                if (string.IsNullOrEmpty(testEmail))
                {
                    if (isAdmin)
                    {
                        adminText = MetadataProvider.GetUserInfo().userEmail;
                    }
                }
                else
                {
                    adminText = testEmail;
                }

                // Replace leaves a catalog text without {0} unchanged and does not throw on other
                // braces, as string.Format would.
                return adminTextUnformatted.Replace("{0}", adminText);
            }
        }
        #endregion

        #region Assortment
        /// <summary>
        /// Rebuilds Assortments and a new VMAssortment. If the assortment object, the assortment
        /// line object or its product field has no metadata, it stops early but still calls
        /// CheckActiveAssortments. That resets ActiveAssortments to the "none" entry alone.
        /// </summary>
        private void LoadAssortments(bool fromInit = false)
        {
            Assortments.Clear();
            VMAssortment = new VMAssortment(this);

            var assortmentDescribeResult = MetadataProvider.GetDescribeObjectResult("assortment__v");

            if (assortmentDescribeResult == null)
            {
                CheckActiveAssortments();
                return;
            }

            var assortmentLineDescribeResult = MetadataProvider.GetDescribeObjectResult("assortment_line__v");
            if (assortmentLineDescribeResult == null)
            {
                CheckActiveAssortments();
                return;
            }

            var productField = MetadataProvider.GetObjectField("product__v", "assortment_line__v");
            if (productField == null)
            {
                CheckActiveAssortments();
                return;
            }

            // Selects every field described on assortment__v.
            HashSet<string> outputFields = new HashSet<string>();

            foreach (var field in assortmentDescribeResult.Fields)
            {
                outputFields.Add(field.Name);
            }

            StringBuilder whereBuilder = new StringBuilder();
            var assObjType = MetadataProvider.GetObjectTypeByApiName("om_assortment__v", "assortment__v");
            // After this object type condition the builder is never empty, so each later Length
            // check always adds " AND ".
            whereBuilder.AppendFormat("object_type__v = '{0}'", assObjType.id);
            if (Order.order_date__v.HasValue)
            {
                // Assortments are served when they are currently in effect (begin date <= current date & end date is empty or is >= current date) 
                string orderDateStr = LocalizationUtils.DateToString(Order.order_date__v.Value, System.Globalization.CultureInfo.InvariantCulture);
                if (whereBuilder.Length > 0) whereBuilder.Append(" AND ");
                // For an order date d, this adds start_date__v <= d and (end_date__v empty or >=
                // d). Without an order date, no date filter is applied.
                whereBuilder.Append("start_date__v <= '").Append(orderDateStr).Append("' and ").Append("(end_date__v = '' or end_date__v >= '").Append(orderDateStr).Append("')");
            }

            // Each optional field (order record type, account record type, account group) filters
            // only if its metadata exists. An empty stored value matches every order, and a
            // missing value on the order side matches only the empty value.
            if (MetadataProvider.GetFieldDefn("assortment__v", "order_record_type__v") != null)
            {
                if (whereBuilder.Length > 0) whereBuilder.Append(" AND ");
                if (OrderType != null)
                {
                    whereBuilder.Append("(order_record_type__v = '' or order_record_type__v = '").Append(StringUtils.Escape(OrderType.Api_Name__v)).Append("')");
                }
                else
                {
                    whereBuilder.Append("order_record_type__v = ''");
                }
            }

            if (MetadataProvider.GetFieldDefn("assortment__v", "account_record_type__v") != null)
            {
                if (whereBuilder.Length > 0) whereBuilder.Append(" AND ");
                if (Account.Account.ObjectType != null)
                {
                    whereBuilder.Append("(account_record_type__v = '' or account_record_type__v = '").Append(StringUtils.Escape(Account.Account.ObjectType.Api_Name__v)).Append("')");
                }
                else
                {
                    whereBuilder.Append("account_record_type__v = ''");
                }
            }

            if (MetadataProvider.GetFieldDefn("assortment__v", "account_group__v") != null)
            {
                if (whereBuilder.Length > 0) whereBuilder.Append(" AND ");

                if (!string.IsNullOrEmpty(Account.Account.account_group__v))
                {
                    whereBuilder.Append("(account_group__v = '' or account_group__v = '").Append(StringUtils.Escape(Account.Account.account_group__v)).Append("')");
                }
                else
                {
                    whereBuilder.Append("account_group__v = ''");
                }
            }

            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "assortment__v";
            dataService.ResultType = typeof(MAssortment);
            dataService.SelectFields = outputFields;
            dataService.WhereClause = whereBuilder.ToString();
            dataService.OrderByClause = "Order by name__v ASC";
            // Results come back sorted by name__v and are wrapped as OrderAssortment entries.
            dataService.Execute(true);

            var sObjects = dataService.GetSObjects();
            foreach (MAssortment item in sObjects)
            {
                OrderAssortment assortment = new OrderAssortment(item);
                Assortments.Add(assortment);
            }

            // A stored assortment is restored only on the initial load of an order not in edit
            // state.
            CheckActiveAssortments((VMState != eObjectState.Edit) && fromInit);
        }

        /// <summary>
        /// ActiveAssortments always starts with the "none" entry. Without a campaign, only
        /// assortments tied to no campaign are added. With a campaign, assortments listing that
        /// campaign are added and also tracked separately, along with assortments tied to no
        /// campaign.
        /// </summary>
        private void CheckActiveAssortments(bool init = false)
        {
            ActiveAssortments.Clear();
            ActiveAssortments.Add(OrderAssortment.AssortmentNone);
            List<OrderAssortment> campaignAssortment = new List<OrderAssortment>();
            foreach (var assortment in Assortments)
            {
                if (OrderCampaign == null || OrderCampaign == MOrderCampaign.CampaignNone)
                {
                    if (assortment.Campaigns.Count == 0) //Has No Campaigns
                    {
                        ActiveAssortments.Add(assortment);
                    }
                    continue;
                }

                if (assortment.Campaigns.Contains(OrderCampaign.id))
                {
                    ActiveAssortments.Add(assortment);
                    campaignAssortment.Add(assortment);
                    continue;
                }

                if (assortment.Campaigns.Count == 0) //Has No Campaigns
                {
                    ActiveAssortments.Add(assortment);
                    continue;
                }
            }

            // Example: campaign C with assortments A [C], B [] and D [X] gives Active [none, A, B]
            // and one campaign match, so A is selected when not restoring. On init, the order's
            // stored assortment is restored if it is active, else index 0, the "none" entry.
            if (init)
            {
                OrderAssortment selected = ActiveAssortments.FirstOrDefault(x => x.Assortment.id == Order.assortment__v);
                SelectedAssortment = selected ?? ActiveAssortments[0];
            }
            else if (campaignAssortment.Count == 1 && OrderCampaign != null && OrderCampaign != MOrderCampaign.CampaignNone)
            {
                SelectedAssortment = campaignAssortment[0];
            }
            else if (campaignAssortment.Count > 1 && !MetadataProvider.IsFieldOnEditLayout("order__v", RecordTypeId, "assortment__v"))
            {
                SelectedAssortment = OrderAssortment.AssortmentNone;
            }
            else if (!String.IsNullOrEmpty(Order.assortment__v))
            {
                OrderAssortment selected = ActiveAssortments.FirstOrDefault(x => x.Assortment.id == Order.assortment__v);
                SelectedAssortment = selected ?? ActiveAssortments[0];
            }
            else if (SelectedAssortment == OrderAssortment.AssortmentNone)
            {
                if (!string.IsNullOrEmpty(Order.assortment__v) && ActiveAssortments.Any(x => x.Assortment.id == Order.assortment__v))
                {
                    SelectedAssortment = ActiveAssortments.FirstOrDefault(x => x.Assortment.id == Order.assortment__v);
                }
            }
            else if (!ActiveAssortments.Contains(_selectedAssortment)) //Don't Have Active Assortment anymore so change back to default
            {
                SelectedAssortment = OrderAssortment.AssortmentNone;
            }

            // Raised in every case, including when no branch changed the selection.
            RaisePropertyChanged(nameof(SelectedAssortment));
        }
        #endregion

        internal OrderBrand GetBrand(string brandId)
        {
            // A linear search that returns null when no brand entry exists for the id.
            return BrandDiscounts.FirstOrDefault(x => x.Brand.id == brandId);
        }

        internal OrderGroup GetGroup(string id)
        {
            // A dictionary lookup keyed by product group id, returning null when absent.
            OrderGroup group;
            if (GroupDiscounts.TryGetValue(id, out group))
            {
                return group;
            }
            return null;
        }

        internal void AddToBrandAndGroup(VMOrderLine line)
        {
            // The discount rules are initialised first, so the Has*Rules flags below are computed
            // from loaded rules.
            Rules.InitDiscountRules();

            // A line counts as added only if it is already in OrderLines. Brand and group entries
            // are still created for other lines, but only added lines join their Lines lists.
            line.AddedToOrder = OrderLines.Contains(line);

            //determine brand
            OrderBrand brand = BrandDiscounts.FirstOrDefault(x => x.Brand.id == line.Product.Brand.id);
            if (brand == null)
            {
                // A new brand entry caches whether any quantity, list amount or net amount rule
                // targets the brand.
                brand = new OrderBrand(this) { Brand = line.Product.Brand };
                brand.HasAnyQtyRules = Rules.HasQtyRuleOnBrand(brand.Brand.id);
                brand.HasAnyListAmtRules = Rules.HasListAmtRuleOnBrand(brand.Brand.id);
                brand.HasAnyNetAmtRules = Rules.HasNetAmtRuleOnBrand(brand.Brand.id);
                BrandDiscounts.Add(brand);
            }
            line.OrdBrand = brand;
            if (line.AddedToOrder)
            {
                brand.Lines.Add(line);
            }

            //determine groups
            foreach (var id in line.Product.GroupIds)
            {
                OrderGroup group;
                if (!GroupDiscounts.TryGetValue(id, out group) || group == null)
                {
                    group = new OrderGroup(this);
                    // First throws if GroupProducts has no product with this group id.
                    group.Group = GroupProducts.First(x => x.Product.id == id).Product;
                    group.HasAnyQtyRules = Rules.HasQtyRuleOnGroup(id);
                    group.HasAnyListAmtRules = Rules.HasListAmtRuleOnGroup(id);
                    group.HasAnyNetAmtRules = Rules.HasNetAmtRuleOnGroup(id);
                    GroupDiscounts.Add(group.Group.id, group);
                }

                if (line.AddedToOrder)
                {
                    group.Lines.Add(line);
                }

                // Of the product's groups, only the one matching the line's stored
                // product_group__v becomes the line's OrdGroup.
                if (line.OrderLine.product_group__v != String.Empty)
                {
                    if (line.OrderLine.product_group__v == id)
                    {
                        line.OrdGroup = group;
                    }
                }
            }
        }

        internal void RemoveFromBrandAndGroup(VMOrderLine line)
        {
            // The line leaves its brand, and a brand left with no lines is dropped.
            OrderBrand brand = BrandDiscounts.FirstOrDefault(x => x.Brand.id == line.Product.Brand.id);
            if (brand != null)
            {
                brand.Lines.Remove(line);
                if (brand.Lines.Count == 0)
                {
                    BrandDiscounts.Remove(brand);
                }
            }
            // The line leaves every group it belongs to, and its OrdGroup is cleared.
            foreach (string id in line.Product.GroupIds)
            {
                OrderGroup group;
                if (GroupDiscounts.TryGetValue(id, out group))
                {
                    group.Lines.Remove(line);
                    line.OrdGroup = null;
                }
            }
            // Sweeps all groups, not just this line's, dropping any with no lines. Iterating a
            // ToList copy avoids changing the dictionary while enumerating it.
            foreach (OrderGroup group in GroupDiscounts.Values.ToList())
            {
                if (group.Lines.Count == 0) GroupDiscounts.Remove(group.Group.id);
            }

            line.AddedToOrder = false;
        }

        /// <summary>
        /// Returns the first index whose product sorts after the given one, so equal products go
        /// after the existing ones. Example: with products [A, C], B gets 1, C gets 2, and an empty
        /// list gives 0. This relies on OrderLines already being in CompareTo order.
        /// </summary>
        internal int GetIndexForInsert(OrderProduct product)
        {
            int i = 0;

            while (i < OrderLines.Count)
            {
                if (product.CompareTo(OrderLines[i].Product) < 0) break;
                ++i;
            }
            return i;
        }

        internal void CopyShipAddressFields()
        {
            if (ShipAddress == null) return;
            Order.References["ship_to_address__vr"] = this.ShipAddress;
            Order.ship_to_address__v = this.ShipAddress.id;
            Order.ship_address_line_1__v = this.ShipAddress == MAddress.AddressNone ? string.Empty : this.ShipAddress.name__v;
            Order.ship_address_line_2__v = this.ShipAddress.street_address_2_cda__v;
            Order.ship_city__v = this.ShipAddress.city_cda__v;
            Order.ship_state__v = this.ShipAddress.state_province__v;
            Order.ship_postal_code__v = this.ShipAddress.postal_code_cda__v;
            Order.ship_postal_code_4__v = this.ShipAddress.zip_4__v;
            Order.ship_country__v = ValueFormatter.ValueToPicklistLabel(this.ShipAddress.country__v, MetadataProvider.GetFieldDefn("address__v", "country__v"));

            Order.ship_to_address_text__v = this.ShipAddress.getFullAddressWithCountry();

            // Copies the extra mapped fields, with each key naming the order field and each value
            // naming the address field to read.
            foreach (var fieldMapping in MOrder.GetZvodOrderShipAddressFields())
            {
                Order.SetValueForPullInField(fieldMapping.Key, ShipAddress.GetValue(fieldMapping.Value));
            }
        }

        /// <summary>
        /// Does the same as CopyShipAddressFields, but writes onto the given order instead of this
        /// view model's Order.
        /// </summary>
        internal void CopyShipAddressFromAddress(MOrder deliveryOrder, MAddress address)
        {
            if (address == null) return;
            deliveryOrder.References["ship_to_address__vr"] = address;
            deliveryOrder.ship_to_address__v = address.id;
            deliveryOrder.ship_address_line_1__v = address == MAddress.AddressNone ? string.Empty : address.name__v;
            deliveryOrder.ship_address_line_2__v = address.street_address_2_cda__v;
            deliveryOrder.ship_city__v = address.city_cda__v;
            deliveryOrder.ship_state__v = address.state_province__v;
            deliveryOrder.ship_postal_code__v = address.postal_code_cda__v;
            deliveryOrder.ship_postal_code_4__v = address.zip_4__v;
            deliveryOrder.ship_country__v = ValueFormatter.ValueToPicklistLabel(address.country__v, MetadataProvider.GetFieldDefn("address__v", "country__v"));
            deliveryOrder.ship_to_address_text__v = address.getFullAddressWithCountry();


            foreach (var fieldMapping in MOrder.GetZvodOrderShipAddressFields())
            {
                deliveryOrder.SetValueForPullInField(fieldMapping.Key, address.GetValue(fieldMapping.Value));
            }
        }

        /// <summary>
        /// Works in the reverse direction, from the order's ship fields into CustomShippingAddress.
        /// Its country therefore receives the label stored on the order, and Text is rebuilt from
        /// the copied parts.
        /// </summary>
        internal void PopulateCustomShipAddress()
        {
            CustomShippingAddress.name__v = this.Order.ship_address_line_1__v;
            CustomShippingAddress.street_address_2_cda__v = this.Order.ship_address_line_2__v;
            CustomShippingAddress.city_cda__v = this.Order.ship_city__v;
            CustomShippingAddress.state_province__v = this.Order.ship_state__v;
            CustomShippingAddress.postal_code_cda__v = this.Order.ship_postal_code__v;
            CustomShippingAddress.zip_4__v = this.Order.ship_postal_code_4__v;
            CustomShippingAddress.country__v = this.Order.ship_country__v;
            CustomShippingAddress.Text = CustomShippingAddress.getFullAddressWithCountry();
        }

        /// <summary>
        /// Does the same as the ship copy for the billing address, but sets no full-address text
        /// field and uses the bill field mapping.
        /// </summary>
        internal void CopyBillAddressFields()
        {
            if (BillingAddress == null) return;
            Order.References["billing_address__vr"] = this.BillingAddress;
            Order.billing_address__v = this.BillingAddress.id;
            Order.billing_address_line_1__v = this.BillingAddress == MAddress.AddressNone ? string.Empty : this.BillingAddress.name__v;
            Order.billing_address_line_2__v = this.BillingAddress.street_address_2_cda__v;
            Order.billing_city__v = this.BillingAddress.city_cda__v;
            Order.billing_state__v = this.BillingAddress.state_province__v;
            Order.billing_postal_code__v = this.BillingAddress.postal_code_cda__v;
            Order.billing_postal_code_4__v = this.BillingAddress.zip_4__v;
            Order.billing_country__v = ValueFormatter.ValueToPicklistLabel(this.BillingAddress.country__v, MetadataProvider.GetFieldDefn("address__v", "country__v"));

            foreach (var fieldMapping in MOrder.GetZvodOrderBillAddressFields())
            {
                Order.SetValueForPullInField(fieldMapping.Key, BillingAddress.GetValue(fieldMapping.Value));
            }
        }
    }
}
