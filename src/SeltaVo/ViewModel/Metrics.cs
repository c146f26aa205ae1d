/*-|                                  PRODUCT METRIC */
namespace SeltaVo.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using CommonServiceLocator;
    using CommunityToolkit.Mvvm.Input;
    using Tortenex.CrmDesktop.Common.Features;
    using Tortenex.CrmDesktop.Common.Interfaces.Core;
    using Tortenex.CrmDesktop.Common.Models.Visuals;
    using SeltaVo.Model;
    using SeltaVo.Repository;
    using SeltaVo.Service;
    using SeltaVo.Settings;
    using SeltaVo.ViewModel.Interfaces;
    using Tortenex.CrmDesktop.Features;
    using BindingMode = Microsoft.UI.Xaml.Data.BindingMode;
    using VaultObjectField = global::Metadata.SeltaVo.Metadata.VaultObject.Field;
    using FieldType = global::Metadata.SeltaVo.Metadata.VaultObject.FieldType;
    using SeltaVo.Utils;
    using SeltaVo.Api;
    using SeltaVo.View.Controls;
    using SeltaVo.Navigation;
    using SeltaVo.Platform;
    using global::Tortenex.CrmDesktop.Universal;
    using SeltaVo.View.Metadata;
    using SeltaVo.Metadata;
    using DynamicData.Binding;
    using SeltaVo.ViewModel.Call;
    using SQLite;
    using Tortenex.CrmDesktop.Platform;
    using SeltaVo.Utils.Table;

    /// <summary>
    /// Summary description for Product Metric
    /// </summary>
    public class Metrics : TortenexObservableObject
    {
        private string          _name;
        private int? _displayOrder;
        private bool _isCompanyProduct;

        /// <summary>
        /// Product metric record that seeds the initial selections; the dependent-picklist handler
        /// also records child changes on it through AddModifiedField.
        /// </summary>
        private MProductMetrics _metric;

        /// <summary>
        /// Field name to field metadata for this metric; ControllingField links a dependent
        /// picklist to its controlling field, and every search for children scans this dictionary.
        /// </summary>
        private Dictionary<string, VaultObjectField> _metricFields;
        /// <summary>
        /// Full value lists as passed in, never filtered here; ResetPicklistValues filters from
        /// these, so values dropped for one controlling value can return for another.
        /// </summary>
        private Dictionary<string, ObservableCollection<string>> _availablePicklistValuesRepository;
        readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Working value lists shown for each field, built as new collections from the repository
        /// so that clearing and refilling them during filtering leaves the repository lists intact.
        /// </summary>
        private Dictionary<string, ObservableCollection<string>> _availablePicklistValues = new Dictionary<string, ObservableCollection<string>>();
        /// <summary>
        /// Set once in the constructor, true for a field with more than 10 values (11 gives true,
        /// 10 gives false); not recomputed when ResetPicklistValues shrinks or grows a list.
        /// </summary>
        private ObservableDictionary<string, bool> _HasMoreThan10BoxPicklistValues = new ObservableDictionary<string, bool>();
        /// <summary>
        /// Editability per picklist field; a change raises PropertyChanged for Enabled once the
        /// handler is attached at the end of the constructor.
        /// </summary>
        private ObservableDictionary<string, bool> _enabled = new ObservableDictionary<string, bool>();
        /// <summary>
        /// Display labels per field; after ResetPicklistValues they are index-aligned with
        /// _availablePicklistValues because both are refilled from the same entry list.
        /// </summary>
        private Dictionary<string, ObservableCollection<string>> _picklistSelectedLabels = new Dictionary<string, ObservableCollection<string>>();
        /// <summary>
        /// Selected position per field in its working value list; -1 means no selection. Writes
        /// after construction run the dependent-picklist handler.
        /// </summary>
        private ObservableDictionary<string, int> _picklistSelectedIndexValues = new ObservableDictionary<string, int>();

        /// <summary>Constructor</summary>
        public Metrics(string                                                       name,
                       MProductMetrics                                              productMetric,
                       Dictionary<string, ObservableCollection<string>>             availablePicklistLabels,
                       Dictionary<string, ObservableCollection<string>>             availablePicklistValues,
            int? displayOrder,
                       bool                    isCompanyProduct,
                       Dictionary<string, VaultObjectField>                         metricFields,
                       Dictionary<string, List<MMetricConfiguration>>               nameToMetricConfigs)
        {
            _name = name;
            _metric = productMetric;
            _availablePicklistValuesRepository = availablePicklistValues;
            _displayOrder = displayOrder;
            _isCompanyProduct = isCompanyProduct;
            _metricFields = metricFields;
            // Label collections are stored as the caller's instances, not copies, so
            // ResetPicklistValues clears and refills the caller's collections in place.
            foreach (var item in availablePicklistLabels)
            {
                _picklistSelectedLabels[item.Key] = item.Value;
            }

            foreach (var item in _availablePicklistValuesRepository)
            {
                _availablePicklistValues[item.Key] = new ObservableCollection<string>(item.Value);
            }

            foreach (KeyValuePair<string, ObservableCollection<string>> gridPicklistModel in _availablePicklistValues)
            {
                if (gridPicklistModel.Value.Count > 10)
                {
                    _HasMoreThan10BoxPicklistValues.Add(gridPicklistModel.Key, true);
                }
                else
                {
                    _HasMoreThan10BoxPicklistValues.Add(gridPicklistModel.Key, false);
                }
            }

            // We need to disable any metrics with dependent picklists if their controlling fields are picklist fields
            // Add any fields that aren't dependent picklists here
            foreach (KeyValuePair<string, VaultObjectField> vField in _metricFields)
            {
                VaultObjectField field = vField.Value;

                // Only picklist fields get an Enabled entry; other field types have no key, which
                // is why ResetPicklistValues checks ContainsKey before writing.
                if (field.Type == FieldType.Picklist)
                {
                    // Lookup the controlling field to determine if we do need to disable it
                    VaultObjectField controllingField = null;
                    if (_metricFields.ContainsKey(vField.Key) && field.ControllingField.IsSomething())
                    {
                        // TryGetValue leaves controllingField null when the controlling field is
                        // not among this metric's fields, which falls through to the
                        // DependentPicklist rule below.
                        _metricFields.TryGetValue(field.ControllingField, out controllingField);
                    }

                    if (controllingField != null)
                    {
                        if (controllingField.Type == FieldType.Boolean || !nameToMetricConfigs.ContainsKey(controllingField.Name))
                        {
                            Enabled.Add(vField.Key, true);
                            // If a controlling field is a checkbox or is missing a default product then we must allow the
                            // dependent picklist to be editable
                            continue;
                        }
                    }

                    // A dependent picklist starts disabled here, for example when its controlling
                    // field is a picklist that has metric configurations; ResetPicklistValues may
                    // enable it later.
                    bool enabled = !field.DependentPicklist;

                    // Handlers are not attached yet, so these additions raise no PropertyChanged.
                    Enabled.Add(vField.Key, enabled);
                }
            }

            // Disable any fields that may not have a default available picklist value or a configuration
            foreach (KeyValuePair<string, VaultObjectField> vField in _metricFields)
            {
                // This second pass runs after every picklist field already has a key in Enabled,
                // so the indexer writes below only override earlier results, and only toward
                // false.
                if (vField.Value.Type == FieldType.Picklist)
                {
                    // A field whose working list is empty is disabled; a field with no list entry
                    // at all keeps its first-pass value.
                    if (_availablePicklistValues.ContainsKey(vField.Key) && _availablePicklistValues[vField.Key].Count == 0)
                    {
                        Enabled[vField.Key] = false;
                    }

                    // disable metric fields that do not have configuration
                    if (nameToMetricConfigs.ContainsKey(vField.Key))
                    {
                        List<MMetricConfiguration> configs = nameToMetricConfigs[vField.Key];
                        // A product-specific configuration needs a non-empty product__v equal to
                        // the metric's products__v; a default configuration has an empty
                        // product__v. The field keeps its state if either one exists.
                        MMetricConfiguration productConfig = configs.FirstOrDefault(x => !string.IsNullOrEmpty(x.product__v) && x.product__v == _metric.products__v);
                        MMetricConfiguration defaultConfig = configs.FirstOrDefault(x => string.IsNullOrEmpty(x.product__v));
                        if (productConfig == null && defaultConfig == null)
                        {
                            Enabled[vField.Key] = false;
                        }
                    }

                }
            }

            // Collects the fields whose current value on the metric is non-empty; only these
            // refresh their dependents below.
            List<string> controlingFields = new List<string>();
            // Set initial selected indices
            if (_metric != null)
            {
                // When _metric is null no indices are added, and the refresh loop below has
                // nothing to iterate.
                foreach (string fieldName in _availablePicklistValues.Keys)
                {
                    object value = _metric.GetValue(fieldName);

                    // Index of the stored value's string form in the working list, or -1 when
                    // absent; for example, value B in ["", A, B] gives 2. Every key of
                    // _availablePicklistValues gets an index here, and ResetPicklistValues relies
                    // on that.
                    _picklistSelectedIndexValues.Add(fieldName, _availablePicklistValues[fieldName].IndexOf(Convert.ToString(value)));

                    if (!string.IsNullOrEmpty(Convert.ToString(value)))
                    {
                        controlingFields.Add(fieldName);
                    }
                }
            }

            // this section is in charge of updating the dependent picklist according to the defaults of its parent
            foreach (string field in controlingFields)
            {
                if (_metricFields.ContainsKey(field))
                {
                    // Refilters the fields this one controls, using its metadata Name, which is
                    // what the children store in ControllingField.
                    UpdateControlledFields(_metricFields[field].Name);
                }
                object value = _metric.GetValue(field);
                // Recomputed because an earlier iteration may already have filtered this field's
                // own list as a dependent, which shifts the position of its value.
                _picklistSelectedIndexValues[field] = _availablePicklistValues[field].IndexOf(Convert.ToString(value)); // note: Initial value of -1 is valid
            }

            // Attached only after all initial state is built, so construction never runs the
            // cascade handler; Cleanup detaches both.
            PicklistSelectedIndexValues.MapChanged += PicklistSelectedIndexValues_MapChanged;
            Enabled.MapChanged += Enabled_MapChanged;
        }

        /// <summary>
        /// Any add, change or removal raises PropertyChanged for the whole Enabled property, so
        /// bindings re-read every entry.
        /// </summary>
        private void Enabled_MapChanged(Windows.Foundation.Collections.IObservableMap<string, bool> sender, Windows.Foundation.Collections.IMapChangedEventArgs<string> @event)
        {
            RaisePropertyChanged(nameof(Enabled));
        }

        /// <summary>
        /// Runs when a selected index changes: refilters every picklist the changed field controls,
        /// records each child's old and new value on the metric, then notifies the label and index
        /// properties.
        /// </summary>
        private void PicklistSelectedIndexValues_MapChanged(Windows.Foundation.Collections.IObservableMap<string, int> sender, Windows.Foundation.Collections.IMapChangedEventArgs<string> @event)
        {
            VaultObjectField field = null;
            if (_metricFields.ContainsKey(@event.Key))
            {
                field = _metricFields[@event.Key];
            }

            // Returns early when the changed field has no labels, before any child is touched.
            if (PicklistSelectedLabels[@event.Key].Count() == 0)
            {
                // Nothing to do.
                return;
            }

            // Controlling field changed, change any dependent picklists.
            if (field != null)
            {
                // Children are the fields whose ControllingField equals the changed field's
                // metadata Name. If writing a child's index inside ResetPicklistValues raises
                // MapChanged, this handler runs again for that child, so the change cascades down
                // the chain.
                foreach (var field_pair in _metricFields.Where(x => x.Value.ControllingField == field.Name))
                {
                    string child_name = field_pair.Key;
                    // Read before the reset, so the recorded old value is the child's value on the
                    // metric before filtering.
                    object oldValue = Metric.GetValue(child_name);
                    ResetPicklistValues(field_pair.Value);

                    // Get the new current value
                    int newIndex = PicklistSelectedIndexValues[child_name];
                    string newValue = string.Empty;
                    // The index is read after the reset; -1 or an out-of-range index records an
                    // empty string as the new value.
                    if (newIndex >= 0 && newIndex < AvailablePicklistValues[child_name].Count)
                    {
                        newValue = AvailablePicklistValues[child_name][newIndex];
                    }
                    Metric.AddModifiedField(field_pair.Key, oldValue, newValue);
                }

                // Exceptions from these notifications are caught and dropped, so the child changes
                // already recorded above are kept.
                try
                {
                    RaisePropertyChanged(nameof(PicklistSelectedLabels));
                    RaisePropertyChanged(nameof(PicklistSelectedIndexValues));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Updates the controlled field when the controlling field is indicated
        /// </summary>
        /// <param name="controllingField"></param>
        public void UpdateControlledFields(string controllingField)
        {
            foreach (KeyValuePair<string, VaultObjectField> field in _metricFields.Where(x => x.Value.ControllingField == controllingField))
            {
                ResetPicklistValues(field.Value);
            }
        }

        /// <summary>
        /// Resets a picklist fields pick list values.  Updated automatically when the associated controlling filed changes.
        /// </summary>
        /// <param name="dependentField"></param>
        private void ResetPicklistValues(VaultObjectField dependentField)
        {
            ObservableCollection<string> picklistEntries = null;
            // Does nothing for a field with no entry in the repository.
            if (_availablePicklistValuesRepository.TryGetValue(dependentField.Name, out picklistEntries))
            {
                List<TortenexPicklistEntry> values = new List<TortenexPicklistEntry>();
                // Stays empty when the field has no controlling field or its value cannot be
                // resolved, and is then passed as-is to the provider.
                string controllingValue = string.Empty;
                // Set the select
                TortenexPicklistEntry select = new TortenexPicklistEntry()
                {
                    Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SELECT, MessageCatalogConstants.MSG_CAT_TABLET, "--select--"),
                    Value = string.Empty,
                    DefaultValue = true
                };
                // The placeholder entry is included only when the field's full list contains the
                // empty value, and always first, ahead of the provider entries.
                if (_availablePicklistValuesRepository[dependentField.Name].Contains(select.Value))
                {
                    values.Add(select);
                }

                if (!string.IsNullOrEmpty(dependentField.ControllingField))
                {
                    // The controlling field's metadata comes from the provider for
                    // product_metrics__v, not from _metricFields.
                    VaultObjectField controllingField = _metadataProvider.GetObjectField(dependentField.ControllingField, "product_metrics__v", true);

                    if (controllingField.Type == FieldType.Boolean)
                    {
                        object controllingValueRaw = Metric.GetValue(dependentField.ControllingField);
                        bool cflagValue = false;
                        // Only a string value is parsed; a non-string or unparseable value leaves
                        // false. The result is always "True" or "False", for example "true" gives
                        // "True".
                        if (controllingValueRaw is string)
                        {
                            bool.TryParse(controllingValueRaw as string, out cflagValue);
                        }
                        controllingValue = ((bool?)cflagValue)?.ToString() ?? string.Empty;
                    }
                    else if (controllingField.Type == FieldType.Picklist)
                    {
                        ObservableCollection<string> collection = _availablePicklistValues[dependentField.ControllingField];
                        // The controlling value is the entry at the controlling field's current
                        // index in its working list; -1 leaves it empty.
                        int index = PicklistSelectedIndexValues[dependentField.ControllingField];
                        // get the item at the specific index
                        if (index >= 0 && index < collection.Count)
                        {
                            controllingValue = collection.ElementAt(index)?.ToString() ?? string.Empty;
                        }
                    }
                }

                // Get the new set of entries that match this controlling object.
                IReadOnlyList<TortenexPicklistEntry> dependentModel = _metadataProvider.GetTortenexPicklistEntries(dependentField, "product_metrics__v", Metric?.object_type__v, controllingValue);
                foreach (TortenexPicklistEntry entry in dependentModel)
                {
                    // only add entries that are available for this field
                    if (_availablePicklistValuesRepository[dependentField.Name].Contains(entry.Value))
                    {
                        values.Add(entry);
                    }
                }

                // Remember the current selection so it can be restored if it is still available.
                int selectedIndex = PicklistSelectedIndexValues[dependentField.Name];
                string selectedLabel = null;
                // An index of -1 or out of range leaves selectedLabel null, which ends in -1
                // below.
                if (selectedIndex >= 0 && selectedIndex < PicklistSelectedLabels[dependentField.Name].Count)
                {
                    selectedLabel = PicklistSelectedLabels[dependentField.Name].ElementAt(selectedIndex);
                }

                // Both lists are cleared and refilled in place, which keeps the collection
                // instances that bindings already hold. They are filled from the same entry list,
                // so position i refers to one entry in both.
                _availablePicklistValues[dependentField.Name].Clear();
                foreach (string value in values.Select(x => x.Value).ToList())
                {
                    _availablePicklistValues[dependentField.Name].Add(value);
                }

                _picklistSelectedLabels[dependentField.Name].Clear();
                foreach (string value in values.Select(x => x.Label).ToList())
                {
                    _picklistSelectedLabels[dependentField.Name].Add(value);
                }

                // When the previous label is gone the selection is cleared to -1.
                if ((!string.IsNullOrEmpty(selectedLabel)) && (_picklistSelectedLabels[dependentField.Name].Contains(selectedLabel)))
                {
                    // The selection is restored by label because positions shift: old labels
                    // [select, A, B] with B at 2 become [select, B], giving 1. If B is gone, the
                    // index becomes -1.
                    int newIndex = _picklistSelectedLabels[dependentField.Name].IndexOf(selectedLabel);

                    _picklistSelectedIndexValues[dependentField.Name] = newIndex;
                }
                else
                {
                    _picklistSelectedIndexValues[dependentField.Name] = -1;
                }

                if (Enabled.ContainsKey(dependentField.Name))
                {
                    // Disable any controllable fields that only have the default select value
                    if (_availablePicklistValues[dependentField.Name].Count == 0)
                    {
                        Enabled[dependentField.Name] = false;
                    }
                    else if (_availablePicklistValues[dependentField.Name].Count == 1 && _availablePicklistValuesRepository[dependentField.Name].Contains(select.Value))
                    {
                        Enabled[dependentField.Name] = false;
                    }
                    else
                    {
                        // Otherwise the field follows metadata Editable, which can enable a field
                        // that the constructor's configuration pass had disabled.
                        Enabled[dependentField.Name] = dependentField.Editable;
                    }
                }

            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public int? DisplayOrder
        {
            get
            {
                return _displayOrder;
            }
        }
        public bool IsCompanyProduct
        {
            get
            {
                return _isCompanyProduct;
            }
        }

        public MProductMetrics Metric
        {
            get
            {
                return _metric;
            }
        }

        public Dictionary<string, ObservableCollection<string>> AvailablePicklistValues
        {
            get { return _availablePicklistValues; }
        }

        public ObservableDictionary<string, bool> HasMoreThan10BoxPicklistValues
        {
            get { return _HasMoreThan10BoxPicklistValues; }
        }

        public ObservableDictionary<string, bool> Enabled
        {
            get
            {
                return _enabled;
            }
        }

        public Dictionary<string, ObservableCollection<string>> PicklistSelectedLabels
        {
            get
            {
                return _picklistSelectedLabels;
            }

        }

        /// <summary>
        /// Writing an entry here after construction runs PicklistSelectedIndexValues_MapChanged.
        /// </summary>
        public ObservableDictionary<string, int> PicklistSelectedIndexValues
        {
            get
            {
                return _picklistSelectedIndexValues;
            }
        }

        /// <summary>
        /// Detaches the two handlers attached at the end of the constructor.
        /// </summary>
        public override void Cleanup()
        {
            PicklistSelectedIndexValues.MapChanged -= PicklistSelectedIndexValues_MapChanged;
            Enabled.MapChanged -= Enabled_MapChanged;
        }

    }
}
