/*
 * Builds the editing control for a multi-select picklist field in one of three forms: a read-only
 * text control, an ExtField whose SelectedValue binds to the field when DataEntryField is set, or
 * a MultiSelectComboBox whose SelectedItems binds to the field through a string-to-collection
 * converter. The combo box takes its options from the data context's PickListDictionary under the
 * field name. It reloads them when the data context raises ResetPicklistValuesDone for that field.
 * While the combo box is loaded, each selection change clears the field error, sets an error when
 * the count exceeds the configured maximum, and marks the field changed. Cleanup detaches the
 * handlers this class attached.
 */
using Microsoft.UI.Xaml;
using System;
using System.Collections;
using System.Collections.Generic;
using SeltaVo;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Extensions;
using Tortenex.CrmDesktop.Common.Localization;
using SeltaVo.Settings;
using System.Linq;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using System.Collections.ObjectModel;
using CommunityToolkit.WinUI;
using Tortenex.CrmDesktop.Views.Controls.MultiSelectComboBox;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using Microsoft.UI.Xaml.Controls;


namespace SeltaVo.View.Controls
{
    class TortenexMultiPicklistField : TortenexPageField
    {
        /// <summary>
        /// Set only on the combo box path and null for read-only and data-entry fields, which the
        /// reset handler and Cleanup take into account.
        /// </summary>
        MultiSelectComboBox _multiSelectComboBox;
        ObservableCollection<TortenexPicklistEntry> _initialSelectedItems;
        /// <summary>
        /// Assigned only for editable fields, because read-only fields return before it is set.
        /// </summary>
        SeltaVo.ViewModel.VMBase _baseDataContext; 

        public TortenexMultiPicklistField(DescribeFieldConfig descr)
            : base(descr)
        {
        }

        internal override FrameworkElement CreateControlInstance()
        {
            return CreateControlInstance_New();
        }

        internal FrameworkElement CreateControlInstance_New()
        {
            if (VMField.ReadOnly)
            {
                var readOnlyTextboxControl = GetReadonlyTextControl(PageFieldBinding, null);
                AutomationProperties.SetAutomationId(readOnlyTextboxControl, GetAutomationId());
                return readOnlyTextboxControl;
            }

            _baseDataContext = GetDataContext();
            // Removing the handler before adding it keeps a single subscription when the control
            // is created more than once for the same field.
            _baseDataContext.ResetPicklistValuesDone -= BaseDataContext_ResetPicklistValuesDone;
            _baseDataContext.ResetPicklistValuesDone += BaseDataContext_ResetPicklistValuesDone;

            if (DataEntryField)
            {
                var extField = ExtField.CreateExtField(ExtFieldType.MultiPicklist, this);
                // A configured ItemsSourceBinding path takes precedence over the dictionary
                // lookup; a field name missing from the dictionary gets an empty list.
                if (VMField.DescribeControl.DescribeField.ItemsSourceBinding != null)
                {
                    Binding itemsSourceBinding = new Binding() { Path = new PropertyPath(VMField.DescribeControl.DescribeField.ItemsSourceBinding) };
                    extField.SetBinding(ExtField.ItemsSourceProperty, itemsSourceBinding);
                }
                else
                {
                    ObservableCollection<TortenexPicklistEntry> itemsSource = null;
                    if (_baseDataContext.PickListDictionary.ContainsKey(VMField.DescribeControl.DefnField.Name))
                    {
                        itemsSource = _baseDataContext.PickListDictionary[VMField.DescribeControl.DefnField.Name];
                    }
                    else
                    {
                        itemsSource = new ObservableCollection<TortenexPicklistEntry>();
                    }
                    extField.ItemsSource = itemsSource;
                }
                // Entries are matched to the bound value by their Value and shown by their Label.
                extField.SelectedValuePath = "Value";
                extField.DisplayMemberPath = "Label";
                if (EnableBinding == null)
                {
                    // A default enable binding is made only when none was supplied and the
                    // read-only state can change, for dependent picklists or rule-driven read-only
                    // fields; it negates VMFields[name].ReadOnly.
                    if (VMField.DescribeControl.DefnField.DependentPicklist || VMField.DescribeControl.AddReadOnlyBecauseOfRule)
                    {
                        EnableBinding = new Binding()
                        {
                            Path = new PropertyPath("VMFields[" + VMField.DescribeControl.DefnField.Name + "].ReadOnly"),
                            Converter = new BooleanNegationConverter()
                        };
                    }
                }

                extField.SetBinding(ExtField.SelectedValueProperty, PageFieldBinding);
                if (EnableBinding != null)
                {
                    extField.SetBinding(Control.IsEnabledProperty, EnableBinding);
                }
                return extField;
            }

            _multiSelectComboBox = new MultiSelectComboBox();
            AutomationProperties.SetAutomationId(_multiSelectComboBox, GetAutomationId());
            _multiSelectComboBox.DisplayMemberPath = "Label";

            // Unlike the data-entry path, only the read-only rule creates a default enable binding
            // here.
            if (EnableBinding == null && VMField.DescribeControl.AddReadOnlyBecauseOfRule)
            {
                EnableBinding = new Binding()
                {
                    Path = new PropertyPath("VMFields[" + VMField.DescribeControl.DefnField.Name + "].ReadOnly"),
                    Converter = new BooleanNegationConverter()
                };
            }

            if (EnableBinding != null) _multiSelectComboBox.SetBinding(Control.IsEnabledProperty, EnableBinding);
            // The converter turns the stored multi-value string into entries, with the field
            // definition as its parameter; it is set on the shared PageFieldBinding before that
            // binding is applied.
            PageFieldBinding.Converter = new MultiPicklistStringToCollectionConverter();
            PageFieldBinding.ConverterParameter = VMField.DescribeControl.DefnField;
            _multiSelectComboBox.SetBinding(MultiSelectComboBox.SelectedItemsProperty, PageFieldBinding);

            LoadMultiSelectComBox();

            // The selection handler is attached on Loaded and removed on Unloaded, so selection
            // changes are tracked only while the combo box is in the visual tree.
            _multiSelectComboBox.Loaded += MultiSelectComboBox_Loaded;
            _multiSelectComboBox.Unloaded += MultiSelectComboBox_Unloaded;

            return _multiSelectComboBox;
        }


        private void MultiSelectComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler before adding it keeps one subscription when Loaded fires more
            // than once.
            _multiSelectComboBox.SelectionChangedEvent -= new EventHandler<IList>(MultiSelectComboBox_SelectionChangedEvent);
            _multiSelectComboBox.SelectionChangedEvent += new EventHandler<IList>(MultiSelectComboBox_SelectionChangedEvent);
        }

        private void MultiSelectComboBox_Unloaded(object sender, RoutedEventArgs e)
        {
            _multiSelectComboBox.SelectionChangedEvent -= new EventHandler<IList>(MultiSelectComboBox_SelectionChangedEvent);
        }

        public override void AddErrorBorderBindings(FrameworkElement ctrl)
        {
            // For the combo box, the error border goes on its inner button rather than on the
            // whole control.
            if (ctrl is MultiSelectComboBox multiSelectComboBox)
            {
                base.AddErrorBorderBindings(multiSelectComboBox.MultiSelectDSButton);
            }
            else
            {
                base.AddErrorBorderBindings(ctrl);
            }
        }

        private void MultiSelectComboBox_SelectionChangedEvent(object sender, System.Collections.IList e)
        {
            var selectedList = new ObservableCollection<TortenexPicklistEntry>();
            foreach(var item in e)
            {
                // An item that is not a TortenexPicklistEntry becomes null here but still counts
                // toward the limit.
                selectedList.Add(item as TortenexPicklistEntry);
            }

            // Clearing the error first means that going back within the limit removes an earlier
            // error. Example: with max_field_group_values__v at 3, selecting four entries sets the
            // error, and deselecting one clears it on the next change. A limit of zero or less
            // skips the check.
            _baseDataContext.ClearFieldError(VMField.DescribeControl.DefnField, null);
            // check number of checked items here
            if (VMField.DCRFieldTypeDefn != null && VMField.DCRFieldTypeDefn.NetworkFieldMapping != null
                 && VMField.DCRFieldTypeDefn.NetworkFieldMapping.max_field_group_values__v > 0)
            {
                var errorMsg = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_COMMON_MAXIMUM_SELECTED_ITEMS,
                    MessageCatalogConstants.MSG_CAT_COMMON,
                    MessageCatalogConstants.DEF_COMMON_MAXIMUM_SELECTED_ITEMS, VMField.DCRFieldTypeDefn.NetworkFieldMapping.max_field_group_values__v.ToString());
                if (selectedList.Count > VMField.DCRFieldTypeDefn.NetworkFieldMapping.max_field_group_values__v)
                {
                    _baseDataContext.SetFieldError(VMField.DescribeControl.DefnField, errorMsg);
                }
            }
            // The field is marked changed on every selection change, including one that exceeds
            // the limit.
            VMField.IsChanged = true;
        }

        private void BaseDataContext_ResetPicklistValuesDone(object sender, global::Metadata.SeltaVo.Metadata.VaultObject.Field e)
        {
            // Only the combo box path reacts, since _multiSelectComboBox is null for data-entry
            // fields, and only to a reset for this field's name. The source and selection are
            // cleared before reloading so no stale entries or selected items remain.
            if (!DataEntryField && e.Name == VMField.DescribeControl.DefnField.Name)
            {
                _multiSelectComboBox.MultiSelectComboBoxSource = null;
                _multiSelectComboBox.SelectedItems = new List<object>();
                LoadMultiSelectComBox();
            }
        }

        /// <summary>
        /// Returns the dictionary's own collection rather than a copy, so later edits to it reach
        /// every user of that entry. A missing key or a null data context yields a new empty
        /// collection.
        /// </summary>
        private ObservableCollection<TortenexPicklistEntry> GetItemsSource()
        {
            ObservableCollection<TortenexPicklistEntry> itemsSource = null;
            if (_baseDataContext != null && _baseDataContext.PickListDictionary.ContainsKey(VMField.DescribeControl.DefnField.Name))
            {
                itemsSource = _baseDataContext.PickListDictionary[VMField.DescribeControl.DefnField.Name];
            }
            else
            {
                itemsSource = new ObservableCollection<TortenexPicklistEntry>();
            }

            return itemsSource;
        }

        /// <summary>
        /// Reads the field's current raw value from the data context and converts it to entries
        /// using the field definition.
        /// </summary>
        private ObservableCollection<TortenexPicklistEntry> GetSelectedItems()
        {
            var currentVal = _baseDataContext.GetValue(VMField.DescribeControl.DefnField.Name);
            return ValueFormatter.MultiPicklistSelectedStringToCollection(currentVal, VMField.DescribeControl.DefnField);
        }

        private void LoadMultiSelectComBox()
        {
            ObservableCollection<TortenexPicklistEntry> itemsSource = GetItemsSource();

            // We don't want to include a "None" option in any multipicklists, since those have no empty state and "None" can be read as an actual value. But I'm not positive we haven't got some existing documents which have that value selected, so we'll just remove it from the dropdown if present.
            var noneItem = itemsSource.FirstOrDefault(i => i.Label == MessageManager.StringNone && i.Value == "");
            // Because itemsSource is the dictionary's own collection, this removal also takes the
            // entry out of the shared PickListDictionary list.
            if (noneItem != null)
            {
                itemsSource.Remove(noneItem);
            }

            _multiSelectComboBox.MultiSelectComboBoxSource = itemsSource;

            // An empty list disables the combo box even when an enable binding exists.
            if (itemsSource == null || !itemsSource.Any())
            { 
                _multiSelectComboBox.IsEnabled = false;
                return;
            }
            // When an enable binding exists, IsEnabled is left to that binding, because assigning
            // the property directly would replace it.
            if (EnableBinding ==  null)
                _multiSelectComboBox.IsEnabled = true;
        }

        /// <summary>
        /// Detaching from the data context matters because its event would otherwise keep this
        /// field reachable for as long as the data context lives. The null checks cover read-only
        /// fields, where neither object was set.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            if (_baseDataContext != null)
            {
                _baseDataContext.ResetPicklistValuesDone -= BaseDataContext_ResetPicklistValuesDone;
            }
            if (_multiSelectComboBox != null)
            {
                _multiSelectComboBox.Loaded -= MultiSelectComboBox_Loaded;
                _multiSelectComboBox.Unloaded -= MultiSelectComboBox_Unloaded;
                _multiSelectComboBox.SelectionChangedEvent -= new EventHandler<IList>(MultiSelectComboBox_SelectionChangedEvent);
            }
        }
    }
}
