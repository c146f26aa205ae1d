/*
 * Exposes one field of a `DeliveryDate` to the split-header UI as a bindable view model. Values
 * are read and written through `_dt.GetValue`/`SetValue` under `FieldName`. Changes raised by the
 * `DeliveryDate` refresh `FieldValue`, `FieldText`, the lookup search text and the date or address
 * error text. For lookup fields, typed text is resolved against a cached `VMLookup`, either by
 * exact name or by running its filter. `FieldValue` is set on a single match, and an error message
 * is shown on zero or several matches. `OpenPopup` shows the same lookup in a `Popup`, whose close
 * handler applies the chosen record. `NewSplitFieldTemplateSelector` picks the view template from
 * `SplitFieldType`.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Newtonsoft.Json;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.Controls.GenericView.Lookup;
using SeltaVo.View.Converter;
using SeltaVo.View.OrderManagement;
using SeltaVo.ViewModel.GenericVM.Lookup;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.ViewModel.OrderManagement.NewSplitHeader
{
    /// <summary>
    /// Configuration such as `SplitFieldType`, `FieldName`, `DisplayProperty` and `ItemCollection`
    /// is assigned through setters after construction. The `FieldName` and `SplitFieldType` setters
    /// resync the lookup text each time they change.
    /// </summary>
    public class VMSplitField : TortenexObservableObject
    {
        /// <summary>
        /// Resolved once per instance through the service locator. It is used only to find the
        /// plural object label for the "multiple found" error.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private DeliveryDate _dt;
        private string _label = string.Empty;
        /// <summary>
        /// Created lazily by `GetVMLookup` and reused while its `SObjectName` stays the same, so
        /// typed text and the popup share one selection and filter state.
        /// </summary>
        private VMLookup _lookupVM;
        private VMOrder _order;
        private SplitFieldType _splitType;
        private RelayCommand<string> _textChanged;
        private Field _baseField;
        private string _fieldName;
        private int _index;
        private string _displayProperty;
        private List<SObject> _itemCollection;
        private string _referenceSObjectName;
        private RelayCommand _openPopupCommand;
        /// <summary>
        /// Handed to `VMLookup.Initialize` when a lookup is built. It starts empty and is never
        /// replaced here.
        /// </summary>
        private List<LookupItem> _lookupItems = new List<LookupItem>();
        private RelayCommand? _navigateDeliveryOrder;
        private string _errorText;
        private string _searchText;
        private bool _isReadOnly;
        private bool _isSingleColumn;

        public VMSplitField() { }
        /// <summary>
        /// Only this constructor wires the commands and subscribes to the `DeliveryDate`. The
        /// read-only flag is fixed for the lifetime of the instance.
        /// </summary>
        public VMSplitField(DeliveryDate dt, VMOrder vmorder, bool readOnly)
        {
            _dt = dt;
            _textChanged = new RelayCommand<string>(CheckLookupText);
            _openPopupCommand = new RelayCommand(OpenPopup);
            _navigateDeliveryOrder = new RelayCommand(NavigateToDelivery);
            _dt.PropertyChanged += _dt_PropertyChanged;
            _order = vmorder;
            _isReadOnly = readOnly;
        }
        /// <summary>
        /// Reacts to changes of this field's own property by name. `ErrorDate` is shown only on
        /// date-picker fields, and `ErrorAddress` only on the `Address` or `PartnerAddress` field.
        /// </summary>
        private void _dt_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == _fieldName)
            {
                RaiseFieldPropertyChanges();
                UpdateLookupText();
            }
            if (e.PropertyName == "ErrorDate" && SplitFieldType == SplitFieldType.DatePicker)
            {
                ErrorText = _dt.ErrorDate;
            }
            else if (e.PropertyName == "ErrorAddress")
            {
                if (_fieldName == "Address" || _fieldName == "PartnerAddress")
                {
                    ErrorText = _dt.ErrorAddress;
                }
            }
        }

        /// <summary>
        /// Wraps this instance in a one-element list, so a single field can be bound where a
        /// collection is expected.
        /// </summary>
        public List<VMSplitField> FakeItems => [this];
        /// <summary>
        /// Detaches from the `DeliveryDate` so later changes no longer reach this instance.
        /// `_order` is nulled, so code that reads it, such as navigation or lookup creation, must
        /// not run afterwards.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            _dt.PropertyChanged -= _dt_PropertyChanged;
            _order = null;
        }

        public SplitFieldType SplitFieldType
        {
            get => _splitType; 
            set
            {
                if (_splitType != value)
                {
                    _splitType = value;
                    RaisePropertyChanged(nameof(SplitFieldType));
                    // `UpdateLookupText` acts only for the `Lookup` type, so switching to `Lookup`
                    // copies the current display value into `SearchText`.
                    UpdateLookupText();
                }
            }
        }

        public RelayCommand<string> TextChangedCommand => _textChanged;
        public Field BaseField
        {
            get => _baseField;
            set
            {
                if (_baseField != value)
                {
                    _baseField = value;
                    RaisePropertyChanged(nameof(BaseField));
                }
            }
        }
        public string FieldName { get => _fieldName;
            set
            {
                if (_fieldName != value)
                {
                    _fieldName = value;
                    RaisePropertyChanged(nameof(FieldName));
                    UpdateLookupText();
                }
            }
        }
        public int Index
        {
            get => _index;
            set
            {
                if (_index != value)
                {
                    _index = value;
                    RaisePropertyChanged(nameof(Index));
                    // `LabelText` embeds the index, so it changes together with `Index`.
                    RaisePropertyChanged(nameof(LabelText));
                }
            }
        }
        public string Label
        {
            get => _label;
            set
            {
                if (_label != value)
                {
                    _label = value;
                    RaisePropertyChanged(nameof(Label));
                    RaisePropertyChanged(nameof(LabelText));
                }
            }
        }
        public string DisplayProperty
        {
            get => _displayProperty;
            set
            {
                if (_displayProperty != value)
                {
                    _displayProperty = value;
                    RaisePropertyChanged(nameof(DisplayProperty));
                }
            }
        }
        public List<SObject> ItemCollection
        {
            get => _itemCollection;
            set
            {
                if (_itemCollection != value)
                {
                    _itemCollection = value;
                    RaisePropertyChanged(nameof(ItemCollection));
                }
            }
        }

        public string ReferenceSObjectName
        {
            get => _referenceSObjectName;
            set
            {
                if (_referenceSObjectName != value)
                {
                    _referenceSObjectName = value;
                    RaisePropertyChanged("ReferenceObjectName");
                }
            }
        }

        public RelayCommand OpenPopupCommand => _openPopupCommand;
        public RelayCommand NavigateDeliveryOrder => _navigateDeliveryOrder;

        /// <summary>
        /// Does nothing without a `DeliveryOrderId`. If the order was opened with a
        /// `ParentCallReport` parameter, navigation history is cleared and a navigation state back
        /// to this order's master-detail page is passed along with the call report. Links on the
        /// new view model are then disabled. The target is a persisted `order__v` of the same
        /// object type as the current order.
        /// </summary>
        private void NavigateToDelivery()
        {
            if (string.IsNullOrEmpty(_dt?.DeliveryOrderId)) return; //empty str or null.
            Dictionary<string, object> parameters = [];
            if (_order.Parameters.ContainsKey("ParentCallReport"))
            {
                _order.NavigationService.ClearHistory();
                var navigationState = new TortenexNavigationState(_order, typeof(MasterDetailSectionPage));
                parameters["NavigationState"] = navigationState;
                parameters["ParentCallReport"] = _order.Parameters["ParentCallReport"];
            }
            VMBase viewmodel = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                .CreateInstance(_dt.DeliveryOrderId, "order__v", _order.Order.object_type__v, eObjectState.Persisted, parameters);
            if (_order.Parameters.ContainsKey("ParentCallReport"))
            {
                viewmodel.DisableLink = true;
                
            }
            _order.NavigationService.Navigate("order__v", viewmodel);
        }
        /// <summary>
        /// A null search text, or one equal to the "none" partner name, opens the lookup
        /// unfiltered; any other text becomes the initial filter. `SelectedItem` is cleared before
        /// opening, so `popup_Closed` only sees a choice made in this popup. Light dismiss means a
        /// click outside closes the popup and still runs `popup_Closed`.
        /// </summary>
        internal void OpenPopup()
        {
            string filter = _searchText;
            if (_searchText == MAccountPartner.AccountNone.name__v || _searchText == null)
            {
                filter = string.Empty;
            }
            VMLookup vmLookup = GetVMLookup(_referenceSObjectName, filter);
            TortenexLookup singleFlyOut = new(vmLookup);

            vmLookup.SelectedItem = null;
            Popup popup = new() { XamlRoot = App.XamlRoot, IsLightDismissEnabled = true };
            popup.Closed += popup_Closed;
            popup.Child = singleFlyOut;
            popup.IsOpen = true;
        }
        /// <summary>
        /// With a cached lookup for the same object name, only its search text and title are reset
        /// and it is returned. Otherwise the old one is cleaned up and a new one is built on the
        /// current order and initialised with `LookupItems` and `ItemCollection`. For example,
        /// switching from account to address references discards the account lookup.
        /// </summary>
        protected virtual VMLookup GetVMLookup(string sobjName, string initialFilter = "")
        {
            if (_lookupVM != null)
            {
                if (_lookupVM.SObjectName == sobjName)
                {
                    _lookupVM.SearchText = initialFilter;
                    _lookupVM.Title = _label;
                    return _lookupVM;
                }
                else
                {
                    _lookupVM.Cleanup();
                }
            }
            _lookupVM = new VMLookup(sobjName, _order.Order, null, string.Empty);
            _lookupVM.Initialize(LookupItems, ItemCollection, initialFilter);
            _lookupVM.Title = _label;
            return _lookupVM;
        }
        /// <summary>
        /// Unsubscribes first so a reused popup handler is not attached twice. The selected
        /// `LookupItem` is mapped back to its `SObject` by id in `ItemCollection`, and `FieldValue`
        /// becomes null if no record has that id. Clear resets `SearchText`, which through
        /// `CheckLookupText` also nulls `FieldValue`. The error text is cleared in every case.
        /// </summary>
        private void popup_Closed(object? sender, object? e)
        {
            if (sender is Popup popup)
            {
                popup.Closed -= popup_Closed;
            }
            if (_lookupVM.SelectedItem != null)
            {
                SObject? sObject = ItemCollection.FirstOrDefault(x => x.id == _lookupVM.SelectedItem.Id);
                FieldValue = sObject;
            }
            else if (_lookupVM.ClearClicked)
            {
                SearchText = string.Empty;
            }
            ErrorText = string.Empty;
        }
        /// <summary>
        /// Shows a one-based position, for example label "Delivery" with `Index` 0 gives "Delivery
        /// 1".
        /// </summary>
        public string LabelText => $"{_label} {_index + 1}";
        public object FieldValue
        {
            get
            {
                // With no field name there is nothing to read, so the value is null; the setter
                // likewise ignores writes.
                if (string.IsNullOrEmpty(_fieldName)) return null;

                // For lookups with a display property, the read returns the display value, not the
                // record. UpdateLookupText uses that display value as the search text only after
                // checking DisplayProperty.
                if (_splitType == SplitFieldType.Lookup && !string.IsNullOrEmpty(_displayProperty))
                {
                    if (_dt.GetValue(_fieldName) is SObject sob) return sob.GetValue(_displayProperty);
                }
                return _dt.GetValue(_fieldName);
            }
            set
            {
                if (string.IsNullOrEmpty(_fieldName)) return;
                _dt.SetValue(_fieldName, value);
                // Raised here because a write does not necessarily come back through
                // `_dt_PropertyChanged`.
                RaiseFieldPropertyChanges();
            }
        }
        void RaiseFieldPropertyChanges()
        {
            RaisePropertyChanged(nameof(FieldValue));
            RaisePropertyChanged(nameof(FieldText));
        }
        /// <summary>
        /// Null when `FieldValue` is null. With a non-URL `BaseField`, the value is formatted by
        /// the metadata-aware converter using the model's culture, or `LocalizationUtils.Culture`
        /// when none is available. Without one, a `DateTime` uses the short date pattern "d" and
        /// anything else uses `ToString`.
        /// </summary>
        public string FieldText
        {
            get
            {
                if (FieldValue != null)
                {
                    if (BaseField != null && !BaseField.IsUrl)
                    {
                        return VMSourceToViewTarget.ConvertForView(FieldValue, BaseField, _order.Model?.GetCultureInfo() ?? LocalizationUtils.Culture, _order, "order__v").ToString();
                    }
                    else
                    {
                        return FieldValue switch
                        {
                            DateTime date => date.ToString("d", LocalizationUtils.Culture),
                            _ => FieldValue.ToString(),
                        };
                    }

                }
                return null;
            }
        }
        public string ErrorText
        {
            get => _errorText;
            set
            {
                if (_errorText != value)
                {
                    _errorText = value;
                    RaisePropertyChanged(nameof(ErrorText));
                }
            }
        }
        public List<LookupItem> LookupItems => _lookupItems;
        /// <summary>
        /// The setter runs `CheckLookupText`, so programmatic assignments also re-resolve the
        /// lookup value. This includes the assignments from `UpdateLookupText` and from the popup's
        /// clear action.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                if (_searchText != value)
                {
                    _searchText = value;
                    RaisePropertyChanged(nameof(SearchText));
                    CheckLookupText(_searchText);
                }
            }
        }
        public bool IsReadOnly => _isReadOnly;
        public bool IsSingleColumn => _isSingleColumn;
        /// <summary>
        /// Empty text clears the value and error. If the lookup already has a selection with
        /// exactly this name, that record is reused. If there is no selection, a unique exact name
        /// match in `RawItems` is selected. Otherwise the filter runs; one result sets the value,
        /// zero shows "no matches" and more show "multiple found". A selection whose name differs
        /// from the text falls straight through to filtering.
        /// </summary>
        private void CheckLookupText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                FieldValue = null;
                ErrorText = string.Empty;
                return;
            }
            if (_lookupVM == null)
            {
                GetVMLookup(_referenceSObjectName);
            }
            if (_lookupVM.SelectedItem != null)
            {
                if (_lookupVM.SelectedItem.Name == text)
                {
                    SObject sObject = ItemCollection.FirstOrDefault(x => x.id == _lookupVM.SelectedItem.Id);
                    FieldValue = sObject;
                    ErrorText = string.Empty;
                    return;
                }
            }
            else
            {
                // Only a unique exact match is taken; two records with the same name fall through
                // to filtering.
                var possibleItemMatches = _lookupVM.RawItems.Where(x => x.Name == text).ToList();
                if (possibleItemMatches.Count == 1)
                {
                    _lookupVM.SelectedItem = possibleItemMatches[0];
                    SObject sObject = ItemCollection.FirstOrDefault(x => x.id == _lookupVM.SelectedItem.Id);
                    FieldValue = sObject;
                    ErrorText = string.Empty;
                    return;
                }
            }
            // Blocks until the asynchronous filter finishes, so `DisplayItems` reflects this text
            // when it is read below.
            AsyncHelpers.RunSync(() => _lookupVM.RunFilter(text));
            // Stays -1 when exactly one item matched, so neither error branch runs; otherwise it
            // holds the match count.
            int results = -1;
            if (_lookupVM.DisplayItems.Count == 1)
            {
                var sObject = ItemCollection.FirstOrDefault(x => x.id == _lookupVM.DisplayItems[0].Id);
                FieldValue = sObject;
                ErrorText = string.Empty;
            }
            else
            {
                results = _lookupVM.DisplayItems.Count;
            }
            if (results == 0)
            {
                ErrorText = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_LOOKUPSERVER_NO_MATCHES_FOUND,
                    MessageCatalogConstants.MSG_CAT_LOOKUPSERVER,
                    "<b>Error:</b> No matches found.");
                // The catalog text can carry HTML formatting, as in the default "<b>Error:</b>",
                // which is stripped for plain display.
                ErrorText = StringUtils.RemoveHtmlTextFormattingTags(ErrorText);
            }
            else if (results > 0)
            {
                string msg = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_LOOKUPSERVER_MSG_MULTIPLE_FOUND,
                    MessageCatalogConstants.MSG_CAT_LOOKUPSERVER, "Multiple {0} found. Please refine search.");
                global::Metadata.SeltaVo.Metadata.VaultObject.DescribeObjectResult? result =
                    _metadataProvider.GetDescribeObjectResult(
                        _lookupVM.SObjectName);
                // Falls back to the object's API name when no describe result is available.
                string pluralLabel = _lookupVM.SObjectName;
                if (result != null)
                {
                    pluralLabel = result.LabelPlural;
                }
                ErrorText = string.Format(msg, pluralLabel);
            }
        }
        /// <summary>
        /// Acts only for lookups that have a value and a `DisplayProperty`. Assigning `SearchText`
        /// runs `CheckLookupText` on the display value, which can set `FieldValue` again from the
        /// resolved record.
        /// </summary>
        private void UpdateLookupText()
        {
            if (_splitType == SplitFieldType.Lookup)
            {
                if (FieldValue != null)
                {
                    if (string.IsNullOrEmpty(DisplayProperty)) return;
                    SearchText = $"{FieldValue}";
                }
            }
        }
    }

    /// <summary>
    /// Each non-null item is treated as a `VMSplitField`. `ComboBox`, `Lookup`, `DatePicker` and
    /// `HyperLink` each get their own template, and any other type falls back to
    /// `ReadOnlyTemplate`. A null item gets no template.
    /// </summary>
    public class NewSplitFieldTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ReadOnlyTemplate { get; set; }
        public DataTemplate ComboBoxTemplate { get; set; }
        public DataTemplate LookUpTemplate { get; set; }
        public DataTemplate DatePickerTemplate { get; set; }
        public DataTemplate HyperLinkTemplate { get; set; }
        protected override DataTemplate SelectTemplateCore(object item, Microsoft.UI.Xaml.DependencyObject container)
        {
            if (item == null) return null;
            return ((VMSplitField)item).SplitFieldType switch
            {
                SplitFieldType.ComboBox => ComboBoxTemplate,
                SplitFieldType.Lookup => LookUpTemplate,
                SplitFieldType.DatePicker => DatePickerTemplate,
                SplitFieldType.HyperLink => HyperLinkTemplate,
                _ => ReadOnlyTemplate,
            };
        }
    }
}
