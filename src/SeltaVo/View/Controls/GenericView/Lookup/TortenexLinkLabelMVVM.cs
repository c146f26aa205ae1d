/*
 * Link-label lookup control that edits a reference field in two ways: through a full-window popup
 * over a VMLookup, or by matching typed text directly. Tapping or pressing Enter calls OpenPopup,
 * which builds a fresh VMLookup through GetVMLookup and hosts it in a TortenexLookup. When the
 * popup closes, popup_Closed turns the lookup's SelectedItem or ClearClicked flag into a
 * lookup_SearchCompleted call. Typing goes through SearchTextChanged, which resolves the text
 * against the same VMLookup, writes the reference field and records an error for no or many
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.GenericVM.Lookup;
using MessageCatalogConstants = SeltaVo.Settings.MessageCatalogConstants;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.View.Controls.GenericView.Lookup;

/// <summary>
///     Base class for a Lookup field backed by a reference id field.
///     It expects cref="VMField.m_DescribeControl" to be a Reference id (*__c)
///     for the corresponding "name__v" field.
/// </summary>
public class TortenexLinkLabelMVVM : TortenexLinkLabel
{
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
    /// <summary>
    /// Current lookup view model, shared by the popup path and the typing path and replaced by
    /// every GetVMLookup call; subclasses that override GetVMLookup assign it as well.
    /// </summary>
    protected VMLookup _lookupVM;
    private Popup _popup;

    public TortenexLinkLabelMVVM(DescribeFieldConfig descr)
        : base(descr)
    {
    }

    protected override void AfterTapped()
    {
        var initialSearch = _textBx != null ? _textBx.Text : string.Empty;
        OpenPopup(initialSearch);
    }

    protected virtual void popup_Closed(object sender, object e)
    {
        var popUp = sender as Popup;
        if (popUp != null)
        {
            popUp.Closed -= popup_Closed;
        }

        // A chosen row is passed on as the single added item of a selection change. The Clear
        // button instead sends an empty item with blank id and name, which blanks the field, and
        // its flag is reset so a later close does not clear again.
        if (_lookupVM.SelectedItem != null)
        {
            lookup_SearchCompleted(null, new SelectionChangedEventArgs(new List<object>(), new List<object> { _lookupVM.SelectedItem }));
        }
        else if (_lookupVM.ClearClicked)
        {
            _lookupVM.ClearClicked = false;
            var emptyItem = new VMLookupLineItem(string.Empty, string.Empty, null);
            lookup_SearchCompleted(null, new SelectionChangedEventArgs(new List<object>(), new List<object> { emptyItem }));
        }

        _popup = null;
    }

    protected virtual void OpenPopup(string InitialFilter)
    {
        // GetVMLookup runs Cleanup on the previous view model before building the new one.
        var vmLookup = GetVMLookup(_refName, InitialFilter);

        var vmLookupButton = new TortenexLookup(vmLookup);

        //Update CRM Desktop to reset vmLookup.SelectedItem to null when the lookup field becomes blank
        vmLookup.SelectedItem = null;

        // Only one popup is kept, so any earlier one is closed before the field is replaced.
        if (_popup != null)
        {
            _popup.IsOpen = false;
        }

        _popup = new Popup { XamlRoot = App.XamlRoot };

        // With light dismiss off, the popup closes only when TortenexLookup sets IsOpen to false
        // after a row, Clear or backdrop tap.
        _popup.IsLightDismissEnabled = false;

        _popup.Closed += popup_Closed;

        _popup.Child = vmLookupButton;

        _popup.IsOpen = true;
    }

    public override void Cleanup()
    {
        base.Cleanup();

        _lookupVM?.Cleanup();

        if (_popup != null)
        {
            _popup.IsOpen = false;
        }
    }


    protected override void Keypressed(string TextboxText, KeyRoutedEventArgs e)
    {
        if (e.Key == Windows.System.VirtualKey.Enter)
        {
            OpenPopup(TextboxText);
        }
    }

    /// <summary>
    /// Each call replaces _lookupVM. The old one gets Cleanup, and the new one is built for
    /// sobjName against the data context's model, this field's name and the controlling-field
    /// predicate. It is then initialized with the GetLookupItems columns, the WhereClause filter
    /// and the initial text.
    /// </summary>
    protected virtual VMLookup GetVMLookup(string sobjName, List<string> extraFields, string initialFilter = null)
    {
        if (_lookupVM != null)
        {
            _lookupVM.Cleanup();
        }

        var model = GetDataContext();
        _lookupVM = new VMLookup(sobjName, model.Model, VMField.DescribeControl.GetFieldName(), GetControllingFieldPredicate(sobjName));
        if ((extraFields != null) && (extraFields.Count > 0))
        {
            _lookupVM.ExtraFieldNames.AddRange(extraFields);
        }

        _lookupVM.Initialize(GetLookupItems(), WhereClause(), initialFilter);
        return _lookupVM;
    }

    protected virtual VMLookup GetVMLookup(string sobjName, string initialFilter = null)
    {
        return GetVMLookup(sobjName, null, initialFilter);
    }

    protected virtual string WhereClause()
    {
        return string.Empty;
    }

    protected override void SearchTextChanged(string searchText)
    {
        // Blank text clears the selection, the lookup's search text and the stored reference id
        // and name.
        if (string.IsNullOrEmpty(searchText))
        {
            if (_lookupVM == null)
            {
                GetVMLookup(_refName);
            }
            _lookupVM.SelectedItem = null;
            _lookupVM.SearchText = string.Empty;
            UpdateModelReferenceField(string.Empty, string.Empty);
        }
        else
        {
            if (_lookupVM == null)
            {
                GetVMLookup(_refName);
            }
            if (_lookupVM.SelectedItem != null)
            {
                if (_lookupVM.SelectedItem.Name == searchText)
                {
                    // found an exact lookup item match, do nothing
                    return;
                }
            }
            else
            {
                // With no selection, an exact name match among the raw rows wins only if it is
                // unique; two rows with the same name fall through to the filtered search.
                var results = _lookupVM.RawItems.Where(x => x.Name == searchText).ToList();
                if (results.Count == 1)
                {
                    _lookupVM.SelectedItem = results[0];

                    //Since we now have a single lookup hit, we will clear the error.
                    var vm = GetDataContext();
                    if (vm != null)
                    {
                        UpdateModelReferenceField(results[0].Id, results[0].Name);
                        vm.LookUpTextErrors[VMField.DescribeControl.DefnField.Name] = string.Empty;
                        vm.ClearFieldError(VMField.DescribeControl.DefnField.Name);
                    }
                    return;
                }
            }

            // DisplayItems is read after SearchText is set. itemCount stays -1 when exactly one
            // item is shown, meaning the field was written and neither a message nor a selection
            // change follows. Otherwise it holds the count: 0, or more than 1.
            _lookupVM.SearchText = searchText;
            var itemCount = -1;
            if (_lookupVM.DisplayItems.Count == 1)
            {
                UpdateModelReferenceField(_lookupVM.DisplayItems[0].Id, _lookupVM.DisplayItems[0].Name);
            }
            else
            {
                itemCount = _lookupVM.DisplayItems.Count;
            }

            var localizedMsg = string.Empty;
            if (itemCount == 0)
            {
                // For no matches, the catalog message (or its fallback) has its HTML formatting
                // tags removed before it is stored as this field's lookup error.
                localizedMsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_LOOKUPSERVER_NO_MATCHES_FOUND,
                           MessageCatalogConstants.MSG_CAT_LOOKUPSERVER, "<b>Error:</b> No matches found.");
                localizedMsg = StringUtils.RemoveHtmlTextFormattingTags(localizedMsg);

                var vm = GetDataContext();
                if (vm != null)
                {
                    vm.LookUpTextErrors[VMField.DescribeControl.DefnField.Name] = localizedMsg;
                }
            }
            else if (itemCount > 0)
            {
                var localizedMsg_MultipleMatches2 = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_LOOKUPSERVER_MSG_MULTIPLE_FOUND,
                           MessageCatalogConstants.MSG_CAT_LOOKUPSERVER, "Multiple {0} found. Please refine search.");
                // For multiple matches, {0} is filled with the object's plural label, or with its
                // API name when no describe result exists. With the fallback template and a plural
                // label of Accounts, the result is "Multiple Accounts found. Please refine
                // search."
                var objDescr = _metadataProvider.GetDescribeObjectResult(_lookupVM.SObjectName);
                var sObjLabelPlural = _lookupVM.SObjectName;
                if (objDescr != null)
                {
                    sObjLabelPlural = objDescr.LabelPlural;
                }

                localizedMsg = string.Format(localizedMsg_MultipleMatches2, sObjLabelPlural);
                
                var vm = GetDataContext();
                if (vm != null)
                {
                    vm.LookUpTextErrors[VMField.DescribeControl.DefnField.Name] = localizedMsg;
                }
            }

            // Any outcome other than a single hit drops the selection, so an earlier pick is not
            // kept for ambiguous or failed text.
            if (itemCount != -1)
            {
                _lookupVM.SelectedItem = null;
            }
        }
    }

    protected virtual List<LookupItem> GetLookupItems()
    {
        return new List<LookupItem> { new LookupItem { LookupItemType = LookupItemType.HyperLink, FieldName = "name__v" } };
    }

    protected void AddLookupItemsFromFieldNames(IEnumerable<string> fieldNames, List<LookupItem> results)
    {
        results.AddRange(fieldNames.Select(fieldName => new LookupItem { LookupItemType = LookupItemType.Field, FieldName = fieldName }));
    }

    protected virtual void AddSearchLayoutLookupItems(List<LookupItem> results)
    {
        // Adds the referenced object's search-layout fields, in layout order, as 300-wide columns.
        // Fields already in results or without a definition are skipped, and a missing layout
        // leaves results unchanged.
        var objName = _refName;
        var searchLayout = _metadataProvider.GetSearchLayout(objName);
        if (searchLayout != null)
        {
            foreach (var fldName in searchLayout.Fields)
            {
                if (!results.Any(x => x.FieldName == fldName))
                {
                    var fieldDefn = _metadataProvider.GetFieldDefn(objName, fldName, true);
                    if (fieldDefn != null)
                    {
                        // References to country__v show the country's country_name__v through an
                        // id lookup when that field is defined; otherwise the raw field value is
                        // shown.
                        if ((fieldDefn.Type == FieldType.Object) && (fieldDefn.ReferenceTo == "country__v"))
                        {
                            var countryNameFieldDefn = _metadataProvider.GetFieldDefn("country__v", "country_name__v", false);
                            if (countryNameFieldDefn != null)
                            {
                                results.Add(new LookupItem { LookupItemType = LookupItemType.IdRefFieldLookUp, FieldName = fldName, OtherSObjName = "country__v", RefFieldName = "country_name__v", ControlWidth = 300.0 });
                            }
                            else
                            {
                                results.Add(new LookupItem { LookupItemType = LookupItemType.Field, FieldName = fldName, ControlWidth = 300.0 });
                            }
                        }
                        else
                        {
                            results.Add(new LookupItem { LookupItemType = LookupItemType.Field, FieldName = fldName, ControlWidth = 300.0 });
                        }
                    }
                }
            }
        }
    }
}
