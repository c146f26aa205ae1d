/*
 * Lookup link label for child-account references, whose visible text is the combined parent-child
 * name. Typed text is first checked for an exact name match among the loaded rows. If none decides
 * it, the text becomes the search filter: one remaining row is written to the model, while none or
 * several set an error message on the field. Queries request extra parent and child fields and
 * extend the where clause with a filter predicate for the owning object and field. Read-only mode
 * shows the stored record's parent-child name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml.Data;
using CommonServiceLocator;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.GenericVM.Lookup;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Settings;

namespace SeltaVo.View.Controls.GenericView.Lookup.ChildAccount
{
    public class ChildAccountLinkLabelMVVM : TortenexLinkLabelSearchLayout
    {
        readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Cached on the first read of TextBinding and reused afterwards.
        /// </summary>
        Binding _textBinding;
        /// <summary>
        /// These fields are requested for every lookup and every single-record fetch, so returned
        /// child-account rows carry parent and child names and identifiers.
        /// </summary>
        List<string> _extraFields = new List<string>();

        public ChildAccountLinkLabelMVVM(DescribeFieldConfig descr) : base(descr) 
        {
            _extraFields.Add("parent_child_name__v");
            _extraFields.Add("parent_name__v");
            _extraFields.Add("parent_account__v");
            _extraFields.Add("parent_account_identifier__v");
            _extraFields.Add("child_name__v");
            _extraFields.Add("child_account__v");
            _extraFields.Add("child_account_identifier__v");
            _extraFields.Add("id");
            _extraFields.Add("Name");
        }
        protected override void SearchTextChanged(string searchText)
        {
            // Empty text clears the selection, the search text and the model reference. In both
            // branches GetVMLookup runs first when _lookupVM is null, so it is populated before
            // use.
            if (string.IsNullOrEmpty(searchText))
            {
                if (_lookupVM == null)
                    GetVMLookup(_refName);

                _lookupVM.SelectedItem = null;
                _lookupVM.SearchText = string.Empty;
                UpdateModelReferenceField(string.Empty, string.Empty);
            }
            else
            {
                if (_lookupVM == null)
                    GetVMLookup(_refName);

                // Returns early when the selected row already has exactly this parent-child name,
                // so re-entering the same text leaves the model untouched.
                if (_lookupVM.SelectedItem != null && (_lookupVM.SelectedItem.Sobj as MChildAccount)?.parent_child_name__v == searchText)
                {
                    // The item is selected already, nothing to change
                    return;
                }

                if (_lookupVM.SelectedItem == null)
                {
                    // With nothing selected, rows are matched exactly and case-sensitively on
                    // parent-child name. A null name counts as empty, so it never matches the
                    // non-empty text here.
                    var matchingItems = _lookupVM.RawItems.Where(x => this.MatchParentChildName(x, searchText)).ToList();

                    // Exactly one match is selected, written to the model, and clears this field's
                    // lookup errors. Zero or several matches fall through to the filtered search.
                    if (matchingItems.Count == 1)
                    {
                        _lookupVM.SelectedItem = matchingItems[0];
                        var dataContext = GetDataContext();

                        if (dataContext != null)
                        {
                            this.UpdateModelReferenceField(matchingItems[0].Id, matchingItems[0].Name);
                            dataContext.LookUpTextErrors[VMField.DescribeControl.DefnField.Name] = string.Empty;
                            dataContext.ClearFieldError(VMField.DescribeControl.DefnField.Name, null);
                        }

                        return;
                    }
                }

                _lookupVM.SearchText = searchText;

                // count stays -1 only when exactly one row is displayed; that row is written to
                // the model. Otherwise count holds the row count: for example, 0 gives the
                // no-matches message and 3 gives the multiple-found message.
                int count = -1;
                if (_lookupVM.DisplayItems.Count == 1)
                {
                    this.UpdateModelReferenceField(_lookupVM.DisplayItems[0].Id, _lookupVM.DisplayItems[0].Name);
                }
                else
                    count = _lookupVM.DisplayItems.Count;

                if (count == 0)
                {
                    var errorMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_LOOKUPSERVER_NO_MATCHES_FOUND, MessageCatalogConstants.MSG_CAT_LOOKUPSERVER, "<b>Error:</b> No matches found.");
                    // The catalog message can contain HTML formatting, like the bold prefix in the
                    // default, which is stripped before it is shown.
                    errorMessage = StringUtils.RemoveHtmlTextFormattingTags(errorMessage);

                    var dataContext = GetDataContext();
                    if (dataContext != null)
                        dataContext.LookUpTextErrors[VMField.DescribeControl.DefnField.Name] = errorMessage;
                }
                else if (count > 0)
                {
                    var strTemplate = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_LOOKUPSERVER_MSG_MULTIPLE_FOUND, MessageCatalogConstants.MSG_CAT_LOOKUPSERVER, "Multiple {0} found. Please refine search.");
                    // The message uses the object's plural label when a describe result exists and
                    // the raw object name otherwise.
                    var objDescr = _metadataProvider.GetDescribeObjectResult(_lookupVM.SObjectName);
                    var nameToDisplay = _lookupVM.SObjectName;
                    if (objDescr != null)
                        nameToDisplay = objDescr.LabelPlural;
                    var strMessage = string.Format(strTemplate, nameToDisplay);
               
                    var vmBase1 = GetDataContext();
                    if (vmBase1 != null)
                        vmBase1.LookUpTextErrors[VMField.DescribeControl.DefnField.Name] = strMessage;
                }

                // After an error (0 rows, or 2 or more) the selection is cleared; in the
                // single-row case it is kept.
                if (count != -1)
                    _lookupVM.SelectedItem = null;
            }
        }

        private bool MatchParentChildName(VMLookupLineItem vmLookupLineItem, string searchText)
        {
            // A null row, or one that is not an MChildAccount, maps to an empty name.
            var childAccount = vmLookupLineItem?.Sobj as MChildAccount;
            var parentChildName = GetCorrectName(childAccount);
            return parentChildName == searchText;
        }

        protected override Binding TextBinding
        {
            get
            {
                // Built once, so the converter parameter keeps the model that the data context
                // held on first access.
                if (_textBinding == null)
                {
                    var vmBase = GetDataContext();

                    _textBinding = new Binding()
                    {
                        Path = new Microsoft.UI.Xaml.PropertyPath(VMField.DescribeControl.BindProperty),
                        Converter = new EventChildAccountLinkLabelConverter(),

                        ConverterParameter = new TortenexLinkLabelConverterParameter()
                        {
                            Model = vmBase.Model,
                            Field = VMField.DescribeControl.DefnField,
                        },
                        Mode = BindingMode.OneWay
                    };
                }
                return _textBinding;
            }
        }

        protected override List<LookupItem> GetLookupItems()
        {
            var field_name = "parent_child_name__v";

            // A single wide column of the parent-child name, followed by any search-layout
            // columns.
            var lookupItems = new List<LookupItem>
            {
                new LookupItem()
                {
                    LookupItemType = LookupItemType.Field,
                    FieldName = field_name,
                    ControlWidth = 700
                }
            };

            this.AddSearchLayoutLookupItems(lookupItems);
            return lookupItems;
        }
        protected override bool OverrideDisplayContentInReadOnlyMode(SObject sobj, out string displayContent)
        {
            displayContent = string.Empty;
            // Only MChildAccount records are overridden. The record is refetched by id with the
            // extra fields so its parent-child name is present. Other types, or a failed fetch,
            // return false with empty text.
            if (sobj is MChildAccount)
            {
                var childAccount = GetChildAccount(sobj.id);
                if (childAccount != null)
                {
                    displayContent = GetCorrectName(childAccount);
                    return true;
                }
            }
            return false;
        }

        protected override string WhereClause()
        {
            var vmBase = GetDataContext();
            if (vmBase != null)
            {
                // The filter predicate for the owning object and field is derived from the current
                // model and merged with the base where clause.
                var predicate = SeltaVo.View.Controls.GenericView.Lookup.EM.EMLookupFilterHelper.GetPredicate(vmBase.SObjectName, VMField.DescribeControl.DefnField.Name, vmBase.Model);
                return CombineSqlQueryPredicate.CombinePredicates(base.WhereClause(), predicate);
            }
            // Without a data context, only the base clause applies.
            return base.WhereClause();
        }

        protected override VMLookup GetVMLookup(string sobjName, string initialFilter = null)
        {
            // Every lookup creation goes through the base overload that takes the extra field
            // list.
            return base.GetVMLookup(sobjName, _extraFields, initialFilter);
        }

        private MChildAccount GetChildAccount(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            // Null is returned when the id is empty or the fetched object is not an MChildAccount.
            var foundSobject = DataServiceUtils.GetObjectFromId("child_account__v", id, _extraFields);
            return foundSobject as MChildAccount;
        }

        private string GetCorrectName(MChildAccount ca)
        {
            if (ca == null) return string.Empty;
            // A null parent-child name becomes empty, so callers can compare and display it
            // without null checks.
            var correctName = ca.parent_child_name__v;
            return correctName ?? string.Empty;
        }
    }
}
