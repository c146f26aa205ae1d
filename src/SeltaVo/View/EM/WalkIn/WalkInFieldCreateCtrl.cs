/*
 * Builds one input control for a WalkInFieldItem, chosen by the field's type. Later it reads the
 * user's input back from that same control, writes the value into the item's SObj and returns it.
 * CreateCtrl must run before GetResultedData, because reading uses the _ui stored at creation and
 * the same type switch picks the matching reader. Date, DateTime, Email and Object fields get no
 * control and yield null. Picklist combo boxes show labels, and reading maps the chosen label back
 * to the internal name.
 */
using System;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.ViewModel.EM.WalkIn;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.EM.WalkIn
{
    public class WalkInFieldCreateCtrl
    {
        protected readonly WalkInFieldItem _item;
        private FrameworkElement _ui;
        
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        
        public WalkInFieldCreateCtrl(WalkInFieldItem item)
        {
            _item = item;
        }

        public FrameworkElement GetCtrl()
        {
            return _ui;
        }

        public WalkInFieldItem GetWalkInFieldItem() => _item;

        public FrameworkElement CreateCtrl()
        {
            // Returns null without touching _ui, so if no earlier call stored a control,
            // GetResultedData also returns null.
            if (_item == null || _item.Fld == null || _item.SObj == null)
                return null;

            switch (_item.Fld.Type)
            {
                // These types get no editor, and GetResultedData returns null for them as well.
                case FieldType.Date:
                case FieldType.DateTime:
                case FieldType.Email:
                case FieldType.Object:
                    _ui = null;
                    break;
                case FieldType.Number:
                    _ui = CreateNumberBox(_item);
                    break;
                case FieldType.Boolean:
                    _ui = CreateComboBoxYesNoEntries(_item);
                    break;
                case FieldType.Picklist:
                    _ui = CreateComboBox(_item);
                    break;
                // String and every type not listed above fall back to a styled TextBox.
                case FieldType.String:
                default:
                    _ui = CreateTextBox(_item);
                    break;
            }

            return _ui;
        }

        /// <summary>
        /// Virtual, so a subclass can supply a different Boolean control; the base class ignores
        /// the item and always creates a YesNoComboBox.
        /// </summary>
        protected virtual FrameworkElement CreateComboBoxYesNoEntries(WalkInFieldItem item) =>
            new YesNoComboBox(false);

        private FrameworkElement CreateTextBox(WalkInFieldItem item)
        {
            return new TextBox()
            {
                Style = Application.Current.Resources["TortenexTextBox"] as Style
            };
        }

        private FrameworkElement CreateComboBox(WalkInFieldItem item)
        {
            var ui = new ComboBox()
            {
                Style = Application.Current.Resources["SunriseStyleComboBox"] as Style
            };

            // Picklist entries can vary by object type, so the object's default type id is used
            // when the record has none set.
            var sobjTypeName = string.IsNullOrEmpty(item.SObj.object_type__v)
                ? _metadataProvider.GetDefaultObjectTypeId(item.SObj.SObjName)
                : item.SObj.object_type__v;

            var pickList = _metadataProvider.GetTortenexPicklistEntries(item.Fld, item.SObj.SObjName, sobjTypeName);
            // A null or empty picklist leaves an enabled, empty combo box with no selection.
            if (pickList != null && pickList.Count > 0)
            {
                int defIdx = -1;
                // An allowed list restricts and orders the items: entries follow
                // AllowedPickListItems order, values missing from the picklist are skipped, the
                // first item is preselected, and DefaultValue flags are ignored.
                if (item.AllowedPickListItems != null && item.AllowedPickListItems.Count > 0)
                {
                    foreach (var allowed in item.AllowedPickListItems)
                    {
                        var pickVal = pickList.FirstOrDefault(x => x.Value == allowed);
                        if (pickVal != null)
                        {
                            // Populate with display labels. Resulted value will be the corresponding name (set in GetResultedDataComboBox).
                            ui.Items.Add(pickVal.Label);
                        }
                    }
                    ui.SelectedIndex = ui.Items.Count > 0 ? 0 : -1;
                }
                else
                {
                    var count = 0;
                    foreach (var picklistEntry in pickList)
                    {
                        // Use display Label as the visible item; Value (Name) is stored on selection
                        ui.Items.Add(picklistEntry.Label);
                        if (picklistEntry.DefaultValue)
                            defIdx = count;
                        count++;
                    }
                    // Required fields start with no selection, so the user must pick one.
                    // Otherwise the last entry flagged DefaultValue is selected, or none if no
                    // entry is flagged. Example: entries A, B (default), C on a field that is not
                    // required gives index 1.
                    ui.SelectedIndex = item.IsReq ? -1 : defIdx;
                }

                // When only one option is left, it is selected and locked.
                if (item.IsReadOnlyForSingleItemInPicklist && ui.Items.Count == 1)
                {
                    ui.SelectedIndex = 0;
                    ui.IsEnabled = false;
                }
            }

            return ui;
        }

        private FrameworkElement CreateNumberBox(WalkInFieldItem item)
        {
            return new TextBox();
        }
        private FrameworkElement CreateCheckBox(WalkInFieldItem item)
        {
            return new CheckBox();
        }

        public object GetResultedData()
        {
            if (_item == null || _item.Fld == null || _ui == null)
                return null;

            switch (_item.Fld.Type)
            {
                case FieldType.Date:
                case FieldType.DateTime:
                case FieldType.Email:
                case FieldType.Object:
                    return null;
                case FieldType.Number:
                    // Field metadata decides between int and double parsing for the same TextBox.
                    if (_item.Fld.IsSystemInt32)
                        return GetResultedDataInt32Box(_ui);
                    
                    return GetResultedDataDoubleBox(_ui);
                case FieldType.Boolean:
                    return GetResultDataComboBoxYesNoEntries(_ui);
                case FieldType.Picklist:
                    return GetResultedDataComboBox(_ui, _item);
                case FieldType.String:
                default:
                    return GetResultedDataTextBox(_ui);
            }
        }

        /// <summary>
        /// Blank or unparseable text returns null and leaves SObj unchanged. Parsing uses the
        /// current culture, and input is trimmed first, so " 3.5 " stores 3.5.
        /// </summary>
        private object GetResultedDataDoubleBox(FrameworkElement ui)
        {
            var strVal = (ui as TextBox).Text ?? string.Empty;
            if (string.IsNullOrWhiteSpace(strVal))
                return null;
            strVal = strVal.Trim();
            if (double.TryParse(strVal, out var doubleVal))
            {
                _item.SObj.SetValue(_item.Fld.Name, doubleVal);
                return doubleVal;
            }
            return null;
        }

        private object GetResultedDataInt32Box(FrameworkElement ui)
        {
            var strVal = (ui as TextBox).Text ?? string.Empty;
            if (string.IsNullOrWhiteSpace(strVal))
                return null;
            strVal = strVal.Trim();
            if (int.TryParse(strVal, out var intVal))
            {
                _item.SObj.SetValue(_item.Fld.Name, intVal);
                return intVal;
            }
            return null;
        }

        private object GetResultedDataCheckBox(FrameworkElement ui)
        {
            var result = (ui as CheckBox).IsChecked;
            _item.SObj.SetValue(_item.Fld.Name, result);
            return result;
        }

        private object GetResultedDataComboBox(FrameworkElement ui, WalkInFieldItem item)
        {
            // No selection returns null and writes nothing to SObj.
            if ((ui as ComboBox).SelectedIndex < 0)
                return null;

            // Current UI stores the visible Label. Map back to the corresponding Name if possible.
            var selectedLabelOrValue = (ui as ComboBox).SelectedItem as string ?? string.Empty;
            var name = selectedLabelOrValue;
            // The label is looked up among the field's active picklist values, not the filtered
            // list shown. If several values share a label, the first match wins. If none matches,
            // the label itself is stored.
            if (!string.IsNullOrEmpty(selectedLabelOrValue) && item.Fld.ActivePicklistValues.Any())
            {
                foreach (var pv in item.Fld.ActivePicklistValues)
                {
                    if (!pv.Active) continue;
                    if (pv.Label == selectedLabelOrValue)
                    {
                        name = pv.Name; // This is the internal value
                        break;
                    }
                }
            }
            _item.SObj.SetValue(_item.Fld.Name, name);
            return name;
        }

        private object GetResultedDataTextBox(FrameworkElement ui)
        {
            // The value stored on SObj is trimmed, but the untrimmed text is returned.
            var result = (ui as TextBox).Text ?? string.Empty;
            _item.SObj.SetValue(_item.Fld.Name, result.Trim());
            return result;
        }
        /// <summary>
        /// With no answer, false is stored on SObj while null is returned, so the record always
        /// holds a bool but the caller can still tell the field was left unanswered. A control that
        /// is not a YesNoComboBox takes the same path.
        /// </summary>
        protected virtual object GetResultDataComboBoxYesNoEntries(FrameworkElement ui)
        {
            var result = (ui as YesNoComboBox)?.GetSelectedYesNoOrNull;
            if (result.HasValue)
            {
                _item.SObj.SetValue(_item.Fld.Name, result.Value);
                return result.Value;
            }
            _item.SObj.SetValue(_item.Fld.Name, false);
            return null;
        }
    }
}
