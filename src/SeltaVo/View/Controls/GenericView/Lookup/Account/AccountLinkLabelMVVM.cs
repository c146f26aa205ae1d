/*
 * Builds the account lookup behind a link-label field. Each lookup request replaces any previous
 * lookup view model with a new one. The new model is filled with account summaries, narrowed to
 * person or business accounts when the control is restricted that way, and given the grid columns
 * to show. Rows search on the formatted name and carry furigana as an extra field. Row icons come
 * from an id string that joins a key and a boolean flag. Subclasses can reshape the account list
 * through CustomerizeAccountCollection before it reaches the view model.
 */
using System.Collections.Generic;
using System.Linq;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml.Media.Imaging;
using SeltaVo.Model;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.GenericVM.Lookup;
using SeltaVo.View.Metadata;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using SeltaVo.Settings;

namespace SeltaVo.View.Controls.GenericView.Lookup.Account
{
    /// <summary>
    /// This is a lookup control for the Tortenex account object
    /// </summary>
    public class AccountLinkLabelMVVM : TortenexLinkLabelMVVM
    {
        readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public AccountLinkLabelMVVM(DescribeFieldConfig descr) : base(descr)
        {
        }

        protected override VMLookup GetVMLookup(string sobjName, string initialFilter = null)
        {
            // Each call builds a fresh view model into the shared _lookupVM field, so the previous
            // one is cleaned up before it is replaced.
            if (_lookupVM != null)
            {
                _lookupVM.Cleanup();
            }

            var dataContext = GetDataContext();

            // The lookup is tied to the data context's model and this field's name, and is given
            // the controlling-field predicate computed for the object.
            _lookupVM = new VMLookup(sobjName, dataContext.Model, VMField.DescribeControl.GetFieldName(), GetControllingFieldPredicate(sobjName));
            _lookupVM.SearchTextField = "formatted_name__v";
            _lookupVM.ImageLookup = AccountImageLookup;
            _lookupVM.ExtraFieldNames.Add("furigana__v");

            IEnumerable<MAccount> items;
            var accountSummaryList = ViewModel.LookupDataFetcher.DataFetcher.GetAccountsSummaries();
            IEnumerable<MAccount> filteredAccountSummaryList;
            // IsPersonOnly is checked first, so when both flags are set only person accounts are
            // kept; with neither set, every summary's account is used.
            if (this.IsPersonOnly)
            {
                filteredAccountSummaryList = accountSummaryList.Where(x => x.MAcct.ispersonaccount__v).Select(x => x.MAcct);
            }
            else if (this.IsBusinessOnly)
            {
                filteredAccountSummaryList = accountSummaryList.Where(x => !x.MAcct.ispersonaccount__v).Select(x => x.MAcct);
            }
            else
            {
                filteredAccountSummaryList = accountSummaryList.Select(x => x.MAcct);
            }
            // The Where/Select sequence is lazy; it passes through the subclass hook and is then
            // handed to Initialize together with the column definitions.
            items = CustomerizeAccountCollection(filteredAccountSummaryList);
            _lookupVM.Initialize(GetLookupItems(), items, initialFilter);
            return _lookupVM;
        }

        /// <summary>
        /// The default hook returns the accounts unchanged; overrides can filter, reorder or add to
        /// them before the lookup is initialized.
        /// </summary>
        protected virtual IEnumerable<MAccount> CustomerizeAccountCollection(IEnumerable<MAccount> items)
        {
            return items;
        }

        protected BitmapImage AccountImageLookup(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            // The id must have exactly two parts split on '_'. For example, "X_True" gives
            // GetAccountIcon("X", true), while "X_False" or "X_true" gives false because the
            // comparison is case-sensitive. An empty id, or one with no underscore or several,
            // yields no image.
            var pair = id.Split('_');
            if (pair.Length != 2)
                return null;

            return MAccount.GetAccountIcon(pair[0], (pair[1] == "True"));
        }

        /// <summary>
        /// Columns come out in a fixed order: name link, then optional location, optional
        /// identifier, address, and finally the search-layout columns.
        /// </summary>
        protected override List<LookupItem> GetLookupItems()
        {
            // Write custom code to return a list of lookup items (DataGrid columns)
            var lookupItems = new List<LookupItem>();

            // The name field definition is fetched only to reuse its label as the header of the
            // formatted-name column, which sorts through LookupSortName instead of its own value.
            var nameField = this._metadataProvider.GetFieldDefn("account__v", "name__v", true);

            lookupItems.Add(new LookupItem()
            {
                LookupItemType = LookupItemType.HyperLink,
                FieldName = "formatted_name__v",
                ControlWidth = 300,
                FieldLabelOverride = nameField.Label,
                AlternateSortSource = "LookupSortName"
            });

            //only show location if available
            if (TortenexSettings.EnableAccountParentDisplay() || !string.IsNullOrEmpty(this._metadataProvider.GetActiveBusinessProfessionalObjectTypeId()))
            {
                // The location column is added when parent display is enabled in settings or an
                // active business professional object type id is configured.
                lookupItems.Add(new PropertyLookupItem()
                {
                    LookupItemType = LookupItemType.Field,
                    PropertyName = nameof(MAccount.LookupLocation),
                    ControlWidth = 300,
                    FieldLabelOverride = Settings.MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_COMMON_LOCATION, MessageCatalogConstants.MSG_CAT_COMMON)
                });
            }

            // The identifier column is added only when account_identifier__v exists on account__v,
            // and it keeps the field's own label.
            if (_metadataProvider.GetObjectField("account_identifier__v", "account__v", true) != null)
            {
                lookupItems.Add(new LookupItem()
                {
                    LookupItemType = LookupItemType.Field,
                    FieldName = "account_identifier__v",
                    ControlWidth = 300
                });
            }

            lookupItems.Add(new PropertyLookupItem()
            {
                LookupItemType = LookupItemType.Field,
                PropertyName = nameof(MAccount.LookupAddress),
                ControlWidth = 300,
                FieldLabelOverride = Settings.MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_ADDRESS, MessageCatalogConstants.MSG_CAT_TABLET)
            });


            // Search-layout columns are appended after all the fixed ones.
            this.AddSearchLayoutLookupItems(lookupItems);

            return lookupItems;
        }
    }
}
