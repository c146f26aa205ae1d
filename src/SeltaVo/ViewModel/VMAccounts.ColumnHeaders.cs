/*
 * Builds the column headers for the accounts grid, picks its default sort column, resizes its
 * columns and loads the rows that fill it. The rows come from one of two paths, chosen by
 * `_viewDefn.IsChildAccountView`: a plain account view or a parent/child account view.
 * `InitAccountData` is the entry point. It rebuilds the headers through `InitHeaderData` when
 * asked, and only then loads rows, because child-account sorting reads
 * `_childAccountDefaultSortCol` and the first data column that the header build leaves behind.
 * Both header builders write the shared `_headerData`/`HeaderData` and the static
 * `HeaderColumn.UseAlternateNameSort`. `GetColumnKey` maps child-account field paths to data keys,
 * and the `SObject` helpers find records by id.
 */
using Tortenex.CrmDesktop.ViewModels;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.Views;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.SynoTor;
using HtmlAgilityPack;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Windows.Input;
using SeltaVo.Controller;
using SeltaVo.Extension;
using SeltaVo.Helper;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.Json.Interactions;
using SeltaVo.Presenter.Reports;
using SeltaVo.Repository;
using SeltaVo.Utility;
using SeltaVo.View;
using SeltaVo.ViewModel.Admin;
using SeltaVo.ViewModel.MyAccounts;
using SeltaVo.ViewModel.ScreenLock;
using SeltaVo.Views;
using SeltaVo.Views.XMLMessaging;
using SeltaVo.XMLMessaging;
using SeltaVo.XMLMessaging.Interfaces;
using SeltaVo.XMLMessaging.XMLObject;
using SeltaVo.XMLMessaging.XMLObject.Interactions;
using Windows.Foundation;
using Windows.Foundation.Collections;
using System.Data;
using Windows.ApplicationModel.DataTransfer;

namespace SeltaVo.ViewModel
{
    public partial class VMAccounts : ViewModelBase
    {
        /// <summary>
        /// Calls `PrepareView` first, so `_viewDefn` reflects the current view before any column is
        /// built. A null `_viewDefn` or a child-account view goes to
        /// `InitHeaderDataForChildAccount`. Otherwise each dotted query column becomes a
        /// `HeaderColumn` after an 89-pixel icon column at index 0.
        /// </summary>
        private void InitHeaderData()
        {
            // Query columns listed here never get a grid column; only the key matters, and the
            // bool values are never read.
            Dictionary<string, bool> notWantedFields = new Dictionary<string, bool> { { "account__v.spend_status__v", true }, { "account__v.account_hierarchy_link__v", true } };

            // `PrepareView` must run before `_viewDefn` is read below, because the null and
            // child-view test depends on it.
            PrepareView();

            if (_viewDefn != null && !_viewDefn.IsChildAccountView)
            {
                ObservableCollection<HeaderColumn> headerColumns = new ObservableCollection<HeaderColumn>();
                // Index 0 is always this icon column, with no field and no sort key. Every index
                // computed below is therefore offset by one, and the width code skips index 0.
                headerColumns.Add(new HeaderColumn(null, ColumnHeaderType.Icon, null, typeof(AccountDetail), string.Empty, string.Empty, new GridLength(89, GridUnitType.Pixel), false, false));

                // Keeps the view's column order, so grid column order follows
                // `_viewDefn.QueryColumns` minus the excluded fields.
                List<string> viewFields = new List<string>();
                foreach (string queryColumn in _viewDefn.QueryColumns)
                {
                    if (!notWantedFields.ContainsKey(queryColumn))
                    {
                        viewFields.Add(queryColumn);
                    }
                }

                // This is the default behavior.  If we find an account__v.name__v column we'll set it to true later on.  See few lines below.
                HeaderColumn.UseAlternateNameSort = false;

                // `j` counts only the columns actually added. With the icon column ahead of them,
                // the column added at step `j` sits at `headerColumns[j + 1]`.
                int j = 0;
                // `nmInd` and `fnInd` keep -1 when no name or furigana column is added. Later, -1
                // means "not found" when the default sort is chosen.
                int nmInd = -1;
                int fnInd = -1;
                foreach (string withRelationship in viewFields)
                {
                    // A query column is expected as `object.field`, optionally followed by more
                    // parts (used for product metrics). Entries with no dot fail the `Length > 1`
                    // test and are skipped.
                    string[] wrParts = withRelationship.Split('.');
                    bool canAdd = false;
                    bool nameSortByFuriganaOrName = false;

                    if (wrParts.Length > 1)
                    {
                        string objName = wrParts[0];
                        string fieldName = wrParts[1];

                        global::Metadata.SeltaVo.Metadata.VaultObject.Field fieldDefn = null;
                        // Dynamic-attribute columns carry a configuration id in place of a field
                        // name. Their field definition is built from the repository, not read from
                        // object metadata.
                        if ("dynamic_attribute_configuration__v" != objName)
                        {
                            fieldDefn = MetadataProvider.GetFieldDefn(objName, fieldName);
                        }
                        else
                        {
                            // If the configuration id is not found, `fieldDefn` stays null and the
                            // column is dropped silently.
                            var attributeDefn = RepoDynamicAttribute.GetDynamicAttributeConfigurationById(fieldName);
                            if (attributeDefn != null)
                            {
                                fieldDefn = RepoDynamicAttribute.GetFieldByDynamicAttributeConfiguration(attributeDefn);
                            }
                        }

                        // A column whose field has no metadata is skipped, and `j` does not
                        // advance, so the stored indexes stay aligned with `headerColumns`.
                        if (fieldDefn != null)
                        {
                            string columnParentLabel = fieldDefn.Label;
                            var type = ColumnHeaderType.Text;
                            ICommand command = null;

                            // The furigana column is only added, and only becomes a sort
                            // candidate, for Japanese users. For other users this field falls
                            // through to the generic branches below.
                            if (objName == "account__v" && fieldName == "furigana__v" && AccountUtility.IsUserJapanese)
                            {
                                canAdd = true;
                                fnInd = j + 1;   // skipping the first column from count (which is 89 width)
                            }
                            else if (objName == "account__v" && fieldName == "name__v")
                            {
                                // If `formatted_name__v` exists, the name column is bound to it.
                                // The column key then becomes `account__v.formatted_name__v`
                                // rather than `account__v.name__v`.
                                global::Metadata.SeltaVo.Metadata.VaultObject.Field altFieldDefn = MetadataProvider.GetFieldDefn(objName, "formatted_name__v");
                                if (altFieldDefn != null)
                                {
                                    // we overide the behavior here so that we can actually use the furigana+name to sort the second column.
                                    // we then have to pass formatted name in the content to render the hierarchy icon
                                    fieldName = "formatted_name__v";
                                    fieldDefn = altFieldDefn;
                                }
                                // The Name type plus `NameClickedCommand` makes the cell
                                // clickable. The name column is always added, whatever the
                                // language.
                                type = ColumnHeaderType.Name;
                                command = NameClickedCommand;
                                canAdd = true;
                                // Sets both the per-column flag and the static
                                // `HeaderColumn.UseAlternateNameSort`. The static flag is shared
                                // by all header columns and was reset to false just before the
                                // loop.
                                if (AccountUtility.IsUserJapaneseAndDefinedFurigana)
                                {
                                    nameSortByFuriganaOrName = true;
                                    HeaderColumn.UseAlternateNameSort = true;
                                }

                                nmInd = j + 1;   // skipping the first column from count (which is 89 width)
                            }
                            else if (objName == "product_metrics__v" && wrParts.Length > 2)
                            {
                                // The parts after the second one are product identifiers. With no
                                // matching products, `canAdd` stays false and the metric column is
                                // not shown.
                                Dictionary<string, MProduct> products = RepoProducts.GetProducts(wrParts[2..]);
                                if (products != null && products.Count > 0)
                                {
                                    // Prefixes the metric label with the product names. For
                                    // example, products named A and B with the label Decile give
                                    // "A B-Decile".
                                    columnParentLabel = String.Join(" ", products.Select(x => x.Value.name__v)) + "-" + columnParentLabel;

                                    canAdd = true;
                                }
                            }
                            else if (!string.IsNullOrEmpty(fieldDefn.RelationshipOutboundName) && !string.IsNullOrEmpty(fieldDefn.ReferenceTo) && string.Equals(fieldDefn.ReferenceTo, "account__v"))
                            {
                                // A field that references `account__v` through an outbound
                                // relationship becomes a Link column, using the same click command
                                // as the name column.
                                type = ColumnHeaderType.Link;
                                command = NameClickedCommand;
                                canAdd = true;
                            }
                            else if (fieldDefn.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Boolean)
                            {
                                // Boolean fields render as check boxes. Every other field with
                                // metadata falls to the plain Text branch and is added.
                                type = ColumnHeaderType.CheckBox;
                                canAdd = true;
                            }
                            else
                            {
                                canAdd = true;
                            }

                            if (canAdd)
                            {
                                // Builds a key for a product-metric column.
                                // `product_metrics__v.decile__v.X` gives
                                // `product_metrics__v.X.decile__v`, and with a fourth part `Y` it
                                // gives `product_metrics__v.Y-X.decile__v`.
                                if (objName == "product_metrics__v" && wrParts.Length > 2)
                                {
                                    headerColumns.Add(new HeaderColumn(fieldDefn, type, command, typeof(AccountDetail), columnParentLabel, objName + '.' + (wrParts.Length > 3 ? wrParts[3] + '-' + wrParts[2] : wrParts[2]) + '.' + fieldName, new GridLength(280, GridUnitType.Pixel), true, nameSortByFuriganaOrName));
                                }
                                else if (objName == "dynamic_attribute_configuration__v" && wrParts.Length == 2)
                                {
                                    // Looks up the configuration again by the same id, so the key
                                    // uses the attribute name, as in
                                    // `Account.<attribute_name__v>`.
                                    var attributeDefn = RepoDynamicAttribute.GetDynamicAttributeConfigurationById(wrParts[1]);
                                    if (attributeDefn != null)
                                    {
                                        // `TextParentOrChild` takes the section name only when the
                                        // field is a `DynamicAttributeField`; otherwise it is
                                        // null.
                                        headerColumns.Add(new HeaderColumn(fieldDefn, type, command, typeof(AccountDetail), columnParentLabel, "Account." + attributeDefn.attribute_name__v, new GridLength(280, GridUnitType.Pixel), true, nameSortByFuriganaOrName) { TextParentOrChild = (fieldDefn as DynamicAttributeField)?.SectionName });
                                    }
                                }
                                else
                                {
                                    // All other columns use `object.field` as the key, with the
                                    // field name possibly switched to `formatted_name__v` above.
                                    headerColumns.Add(new HeaderColumn(fieldDefn, type, command, typeof(AccountDetail), columnParentLabel, objName + '.' + fieldName, new GridLength(280, GridUnitType.Pixel), true, nameSortByFuriganaOrName));
                                }
                                // Advances only for added columns, which keeps `j + 1` equal to
                                // the next column's index.
                                j++;
                            }
                        }
                    }
                }

                // Replaces the header object rather than editing it, so `HeaderData` consumers
                // receive a new `DataHeader` collection.
                _headerData = new DataListViewHeader();
                _headerData.DataHeader = headerColumns;
                HeaderData = _headerData;
                // This test is always true because of the icon column. The sort choice is:
                // furigana column first, then the name column, then the first data column at index
                // 1. With only the icon column, no default sort is set.
                if (headerColumns.Count > 0)
                {
                    // `fnInd` is only ever set for Japanese users, so for them furigana takes
                    // priority over the name column.
                    if (fnInd >= 0)
                    {
                        HeaderData.SetDefaultSortColumn(headerColumns[fnInd].Field);
                    }
                    else
                    {
                        if (nmInd >= 0)
                        {
                            HeaderData.SetDefaultSortColumn(headerColumns[nmInd].Field);
                        }
                        else
                        {
                            if (headerColumns.Count > 1)
                            {
                                HeaderData.SetDefaultSortColumn(headerColumns[1].Field);
                            }
                        }
                    }

                }

            }
            else
            {
                // A null `_viewDefn` also comes here, and that method handles it by building only
                // the icon column.
                InitHeaderDataForChildAccount();
            }
        }

        /// <summary>
        /// Calculates the remaining width for each column other than the icon and expands them
        /// 280 pixel is the minimum width
        /// </summary>
        public void CalculateColumnWidthToExpand(double totalAvailableSpace)
        {
            // Requires `HeaderData` to be built already; index 0 is the fixed 89-pixel icon
            // column.
            var headerCols = HeaderData.DataHeader;
            // Shares the space left after the icon among the data columns, with 280 as the
            // minimum. For example, 1489 available with 5 columns gives (1489 − 89) / 4 = 350; 600
            // available gives 280.
            double expandableColumnWidth = Math.Max((totalAvailableSpace - 89) / (headerCols.Count - 1), 280);

            // Starts at 1 so the icon column keeps 89 pixels. With only the icon column, the loop
            // body never runs.
            for (int i = 1; i < headerCols.Count; i++)
            {
                headerCols[i].Width = new GridLength(expandableColumnWidth);
            }
        }

        /// <summary>
        /// Join the view query columns with defaults to find the metadata for the given fields
        /// </summary>
        private void InitHeaderDataForChildAccount()
        {
            // Child views qualify excluded fields with a `parent_account__vr` or
            // `child_account__vr` prefix, so each field is listed once per side.
            Dictionary<string, bool> notWantedFields = new Dictionary<string, bool> { { "parent_account__vr.account__v.spend_status__v", true }, { "parent_account__vr.account__v.account_hierarchy_link__v", true }, { "child_account__vr.account__v.spend_status__v", true }, { "child_account__vr.account__v.account_hierarchy_link__v", true } };
            ObservableCollection<HeaderColumn> headerColumns = new ObservableCollection<HeaderColumn>();
            // Same icon column as the account view, but rows are typed as `ChildAccountDetail`.
            headerColumns.Add(new HeaderColumn(null, ColumnHeaderType.Icon, null, typeof(ChildAccountDetail), string.Empty, string.Empty, new GridLength(89, GridUnitType.Pixel), false, false));
            
            List<string> viewFields = new List<string>();
            // With no view or no query columns, only the icon column is built, and no default sort
            // is set below.
            if (_viewDefn != null && _viewDefn.QueryColumns != null)
            {
                foreach (string queryColumn in _viewDefn.QueryColumns)
                {
                    if (!notWantedFields.ContainsKey(queryColumn))
                    {
                        viewFields.Add(queryColumn);
                    }
                }
            }

            // This is the default behavior.  If we find an child_account__v.parent_child_name__v column we'll set it to true later on in the foreach loop.  See few lines below.
            HeaderColumn.UseAlternateNameSort = false;
            
            int j = 0;
            int nmInd = -1;
            int fnInd = -1;
            foreach (string withRelationship in viewFields)
            {
                string[] wrParts = withRelationship.Split('.');
                bool canAdd = false;
                bool nameSortByFuriganaOrName = false;

                // Field paths are parsed by shape. Two parts give object and field. A longer
                // non-metric path takes its last two parts; for example,
                // `parent_account__vr.account__v.name__v` gives `account__v` / `name__v`. Product
                // metrics take their first two parts.
                if (wrParts.Length > 1)
                {
                    string objName = string.Empty;
                    string fieldName = string.Empty;

                    if (wrParts.Length == 2)
                    {
                        objName = wrParts[0];
                        fieldName = wrParts[1];
                    }
                    else if (wrParts.Length > 2 && wrParts[0] != "product_metrics__v")
                    {
                        // Index-from-end operators pick the final object and field, so any leading
                        // relationship prefixes are dropped here. `wrParts[0]` is reused later for
                        // the key and the parent/child label.
                        objName = wrParts[^2];
                        fieldName = wrParts[^1];
                    }
                    else if (wrParts[0] == "product_metrics__v")
                    {
                        objName = wrParts[0];
                        fieldName = wrParts[1];
                    }

                    // Unlike the account view, there is no dynamic-attribute lookup here. Such
                    // entries only appear if object metadata resolves them.
                    global::Metadata.SeltaVo.Metadata.VaultObject.Field fieldDefn = MetadataProvider.GetFieldDefn(objName, fieldName);

                    if (fieldDefn != null)
                    {
                        string columnParentLabel = fieldDefn.Label;
                        var type = ColumnHeaderType.Text;
                        ICommand command = null;

                        // Same Japanese-only furigana rule as the account view, but against the
                        // child-account furigana field.
                        if (objName == "child_account__v" && fieldName == "parent_child_furigana__v" && AccountUtility.IsUserJapanese)
                        {
                            canAdd = true;
                            fnInd = j + 1; // skipping the first column from count (which is 89 width)
                        }
                        else if (objName == "child_account__v" && fieldName == "parent_child_name__v")
                        {
                            // The parent/child name column is the name-sort candidate in this
                            // view, and it alone sets the alternate name sort.
                            type = ColumnHeaderType.Name;
                            command = NameClickedCommand;
                            canAdd = true;
                            if (AccountUtility.IsUserJapaneseAndDefinedFurigana)
                            {
                                nameSortByFuriganaOrName = true;
                                HeaderColumn.UseAlternateNameSort = true;
                            }
                            nmInd = j + 1;   // skipping the first column from count (which is 89 width)
                        }
                        // Note: Allow account__v fields to be selected from the child view, as long as they are named 'account__v' rather than 'child_account__v' or 'parent_account__vr'
                        else if (objName == "account__v" && fieldName == "name__v")
                        {
                            // `account__v.name__v` gets the formatted-name swap here too. It is
                            // clickable, but it sets neither `nmInd` nor the furigana sort flag,
                            // so it never becomes the default sort by name.
                            global::Metadata.SeltaVo.Metadata.VaultObject.Field altFieldDefn = MetadataProvider.GetFieldDefn(objName, "formatted_name__v");
                            if (altFieldDefn != null)
                            {
                                // we overide the behavior here so that we can actually use the furigana+name to sort the second column.
                                // we then have to pass formatted name in the content to render the hierarchy icon
                                fieldName = "formatted_name__v";
                                fieldDefn = altFieldDefn;
                            }
                            type = ColumnHeaderType.Name;
                            command = NameClickedCommand;
                            canAdd = true;
                        }
                        else if (objName == "product_metrics__v" && wrParts.Length > 2)
                        {
                            // Same product lookup and label prefix as the account view; the metric
                            // column is dropped when no product matches.
                            Dictionary<string, MProduct> products = RepoProducts.GetProducts(wrParts[2..]);
                            if (products != null && products.Count > 0)
                            {
                                columnParentLabel = String.Join(" ", products.Select(x => x.Value.name__v)) + "-" + columnParentLabel;

                                canAdd = true;
                            }
                        }
                        else if (!string.IsNullOrEmpty(fieldDefn.RelationshipOutboundName) && !string.IsNullOrEmpty(fieldDefn.ReferenceTo) && string.Equals(fieldDefn.ReferenceTo, "account__v"))
                        {
                            type = ColumnHeaderType.Link;
                            command = NameClickedCommand;
                            canAdd = true;
                        }
                        else if (fieldDefn.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Boolean)
                        {
                            type = ColumnHeaderType.CheckBox;
                            canAdd = true;
                        }
                        else
                        {
                            canAdd = true;
                        }

                        if (canAdd)
                        {
                            // Two-part keys stay `object.field`. The parent or child label is
                            // attached when the object part is a `parent_account__vr` or
                            // `child_account__vr` relationship.
                            if (wrParts.Length == 2)
                            {
                                HeaderColumn newColumn = new HeaderColumn(fieldDefn, type, command, typeof(ChildAccountDetail), columnParentLabel, objName + '.' + fieldName, new GridLength(280, GridUnitType.Pixel), true, nameSortByFuriganaOrName);
                                if (wrParts[0] == "parent_account__vr")
                                {
                                    newColumn.TextParentOrChild = _parentText;
                                }
                                else if (wrParts[0] == "child_account__vr")
                                {
                                    newColumn.TextParentOrChild = _childText;
                                }
                                headerColumns.Add(newColumn);
                            }
                            else if (wrParts.Length > 2 && wrParts[0] != "product_metrics__v")
                            {
                                // Longer paths keep their first part in the key. For example,
                                // `child_account__vr.x.account__v.name__v` gives the key
                                // `child_account__vr.account__v.name__v`.
                                HeaderColumn newColumn = new HeaderColumn(fieldDefn, type, command, typeof(ChildAccountDetail), columnParentLabel, wrParts[0] + '.' + objName + '.' + fieldName, new GridLength(280, GridUnitType.Pixel), true, nameSortByFuriganaOrName);
                                if (wrParts[0] == "parent_account__vr")
                                {
                                    newColumn.TextParentOrChild = _parentText;
                                }
                                else if (wrParts[0] == "child_account__vr")
                                {
                                    newColumn.TextParentOrChild = _childText;
                                }
                                headerColumns.Add(newColumn);
                            }
                            else if (wrParts[0] == "product_metrics__v")
                            {
                                // Same product-metric key shape as the account view.
                                headerColumns.Add(new HeaderColumn(fieldDefn, type, command, typeof(ChildAccountDetail), columnParentLabel, objName + '.' + (wrParts.Length > 3 ? wrParts[3] + '-' + wrParts[2] : wrParts[2]) + '.' + fieldName, new GridLength(280, GridUnitType.Pixel), true, nameSortByFuriganaOrName));
                            }
                            // As above, this counts only added columns so that `fnInd` and `nmInd`
                            // point at real entries.
                            j++;
                        }
                    }
                }
            }

            _headerData = new DataListViewHeader();
            _headerData.DataHeader = headerColumns;
            HeaderData = _headerData;
            
            // Besides setting the sort on the header, this records which field was chosen in
            // `_childAccountDefaultSortCol`, which `InitAccountData` reads later.
            if (headerColumns.Count > 0)
            {
                if (fnInd >= 0)
                {
                    HeaderData.SetDefaultSortColumn(headerColumns[fnInd].Field);
                    _childAccountDefaultSortCol = "child_account__v.parent_child_furigana__v";
                }
                else
                {
                    if (nmInd >= 0)
                    {
                        HeaderData.SetDefaultSortColumn(headerColumns[nmInd].Field);
                        _childAccountDefaultSortCol = "child_account__v.parent_child_name__v";
                    }
                    else
                    {
                        if (headerColumns.Count > 1)
                        {
                            HeaderData.SetDefaultSortColumn(headerColumns[1].Field);
                            // Empty means the fallback column was used, so `InitAccountData` sorts
                            // by the first data column explicitly.
                            _childAccountDefaultSortCol = string.Empty;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Gets a list of instances of AccountDetail based on the cached SObjects, using properties of the Object that are 
        /// defined by the current list of columns.
        /// </summary>
        private List<AccountDetail> GetAccountsData(bool loadDependencies = true, CancellationToken? cancelToken = null)
        {
            IList<SObject> sobjects = null;

            // `GetAccounts` receives no filter here. `loadDependencies` and the token are passed
            // through unchanged.
            sobjects = GetAccounts(null, loadDependencies, cancelToken);

            // `rebuildView` turns the records into `AccountDetail` rows, and `SortList` applies
            // the default sort before the list is returned.
            List<AccountDetail> data = rebuildView(sobjects, null);

            // Default sort
            return SortList(data);
        }

        /// <summary>
        /// Gets the 'Key' for the DynamicObject based on a field which includes its relationship type.
        /// For example:
        ///     parent_account__v.name__v --> child_account__v.name__v
        ///     child_account__r.parent_account__vr.name__v --> account__v.parent_account__vr.name__v
        /// This is useful when returning data in the results list for use with DynamicObjects.
        /// Thoughts: This is probably not performant.  There are also cases in the child_account implementation where
        /// the reverse is being applied.  This could probably use some iteration.
        /// </summary>
        private string GetColumnKey(string field)
        {
            // Returns an empty string when no metadata branch matches. Callers get no exception
            // for an unknown path.
            string key = string.Empty;

            // Strips a `toLabel(...)` wrapper: "toLabel(a.b)" has 12 characters, and `Substring(8,
            // 3)` gives "a.b". The code assumes a closing parenthesis at the end.
            if (field.StartsWith("toLabel("))
            {
                field = field.Substring(8, field.Length - 9);
            }

            string[] parts = field.Split('.');

            if (parts != null && parts.Length > 1)
            {
                // First part is a relationship name. It is resolved against `child_account__v`
                // fields whose outbound relationship name matches and that reference another
                // object.
                if (ConstantsAPI.EndsWithRelationshipSuffix(parts[0]))
                {
                    var fld = MetadataProvider.GetObjectFields("child_account__v").Where(x => x.RelationshipOutboundName == parts[0] && !string.IsNullOrEmpty(x.ReferenceTo)).FirstOrDefault();
                    if (fld != null)
                    {
                        // A second relationship part (with a field after it) is resolved as a
                        // child relationship of the referenced object. The key becomes
                        // relationship.childObject.field, and any parts after the third are
                        // ignored.
                        if (ConstantsAPI.EndsWithRelationshipSuffix(parts[1]) && parts.Length > 2)
                        {
                            var childRelDataType = MetadataProvider.GetDescribeObjectResult(fld.ReferenceTo).ChildRelationships.Where(x => x.Name == parts[1]).FirstOrDefault();
                            if (childRelDataType != null)
                            {
                                key = parts[0] + "." + childRelDataType.ChildObject + "." + parts[2];
                            }
                        }
                        else if (!string.IsNullOrEmpty(fld.ReferenceTo))
                        {
                            // A single-hop path inserts the referenced object. For example, if
                            // `parent_account__vr` references `account__v`, then
                            // `parent_account__vr.name__v` gives
                            // `parent_account__vr.account__v.name__v`.
                            key = parts[0] + "." + fld.ReferenceTo + "." + parts[1];
                        }
                    }
                }
                else
                {
                    // Otherwise the first part must be an object in `child_account__v`'s child
                    // relationships, or the key stays empty.
                    var fld = MetadataProvider.GetDescribeObjectResult("child_account__v").ChildRelationships.Where(x => x.ChildObject == parts[0]).FirstOrDefault();
                    if (fld != null)
                    {
                        // Ordinary objects keep only their first two parts. Product-metric paths
                        // keep the whole field, product parts included, because those parts
                        // identify the column.
                        if(parts[0] != "product_metrics__v")
                        {
                            key = parts[0] + "." + parts[1];
                        }
                        else
                        {
                            key = field;
                        }
                    }
                }

            }
            else
            {
                // A bare field name is treated as a field of `child_account__v`.
                key = "child_account__v." + parts[0];
            }

            return key;
        }

        /// <summary>
        /// Reload the account data and optionally refresh the headers and terres
        /// </summary>
        private void InitAccountData(bool refreshColumns)
        {
            // Rebuilding headers first also refreshes `_childAccountDefaultSortCol`. Without it,
            // the value from the last header build is used below.
            if (refreshColumns)
            {
                InitHeaderData();
                UpdateAllTerrList();
            }

            // Hierarchy data is loaded before rows are built on either path.
            LoadHierarchyData();

            if (_viewDefn != null && !_viewDefn.IsChildAccountView)
            {
                // Dependencies are loaded only when the view shows address columns or filters on
                // address, TSF or product metrics. Otherwise records load without them.
                DataAccounts = GetAccountsData(_viewDefn.HasColumnAddress || _viewDefn.HasCriteriaAddress || _viewDefn.HasCriteriaTSF || _viewDefn.HasCriteriaProdMetrics);
            }
            else
            {
                // Child rows are loaded without dependencies and then sorted here, unlike account
                // rows, which are sorted inside `GetAccountsData`.
                DataChildAccounts = GetChildAccountsData(false);

                // More than one header means at least one data column exists besides the icon
                // column, so index 1 is valid.
                if(HeaderData != null && HeaderData.DataHeader != null && HeaderData.DataHeader.Count > 1) // because of the command column
                {
                    if (!string.IsNullOrEmpty(_childAccountDefaultSortCol))
                    {
                        // A saved name or furigana sort is only kept if that column is still in
                        // the current headers; otherwise sorting falls back to the first data
                        // column.
                        if (_childAccountDefaultSortCol == "child_account__v.parent_child_name__v" || _childAccountDefaultSortCol == "child_account__v.parent_child_furigana__v")
                        {
                            // Matches on the `Field` key set during the header build, which for
                            // these columns is `child_account__v.` plus the field name.
                            HeaderColumn headerCol = HeaderData.DataHeader.Where(x => x.Field == _childAccountDefaultSortCol).FirstOrDefault();
                            if (headerCol != null)
                            {
                                ResetColumnSortForChildAccount();
                            }
                            else
                            {
                                ProcessSortForChildAccount(HeaderData.DataHeader[1].Field, false);
                            }
                        }
                        else
                        {
                            ProcessSortForChildAccount(HeaderData.DataHeader[1].Field, false);
                        }
                    }
                    else
                    {
                        ProcessSortForChildAccount(HeaderData.DataHeader[1].Field, false);
                    }
                }
            }
        }

        /// <summary>
        /// Scans in list order and returns the first record whose id matches, or null when none
        /// does. An empty list also gives null.
        /// </summary>
        private SObject FindInSObjList(IList<SObject> list, string id)
        {
            SObject rtnItem = null;

            foreach (SObject item in list)
            {
                if (item.id.Equals(id))
                {
                    rtnItem = item;
                    break;
                }
            }

            return rtnItem;
        }

        /// <summary>
        /// True exactly when `FindInSObjList` finds a match, so it has the same linear cost and
        /// first-match rule.
        /// </summary>
        private bool ExistsIdInSObjList(IList<SObject> list, string id)
        {
            return FindInSObjList(list, id) != null;
        }
    }
}
