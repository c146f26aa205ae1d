/*
 * Builds and runs one data-entry control for a single metadata-described field of a view model,
 * picking how to present it from the field's metadata type and binding it to the page field's
 * binding path. The static factory maps the metadata type to an ExtFieldType, builds the control,
 * copies label, read-only state and scale, and binds Value and Text (or IsChecked) to the view
 * model, while picklist kinds get their Text binding only when the control loads. SetValue applies
 * a new value: it stores it in Value or SelectedValue, makes the view model raise change
 * notifications and rerun validation, raises ValueChanged or SelectionChanged, and then asks
 * ParentPanel to move focus to the next field. Picklist labels are found by reflecting over
 * ItemsSource with DisplayMemberPath and SelectedValuePath, and static helpers turn the untyped
 * Value into a long, decimal or DateTime.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using Tortenex.CrmDesktop.Views.Controls;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using SeltaVo.ViewModel.InventoryMonitor;
using Newtonsoft.Json.Linq;
using SeltaVo.Model;
using SeltaVo.View.Converter;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Shapes;

namespace SeltaVo.View.Controls;

public sealed partial class ExtField : UserControl, IExtField
{

    /// <summary>
    /// The page field this control was built from, set by the factory; SetValue,
    /// RaiseCustomFieldChanged and ObjToDecimal read its metadata, and the view-model steps in
    /// SetValue and RaiseCustomFieldChanged are skipped while it is null.
    /// </summary>
    public TortenexPageField ProxyTortenexPageField { get; set; }
    private ExtFieldSetting _dataSetting = new ExtFieldSetting();
    
    public ExtFieldSetting DataSetting
    {
        get
        {
            return _dataSetting;
        }
    }

    #region ViewModel factory

    /// <summary>
    /// Maps the field's metadata type to a control kind and returns null for types with no mapping,
    /// so callers must handle a null result. For example, a Number field with IsCurrency false and
    /// IsIntegralType true becomes Integer.
    /// </summary>
    public static ExtField CreateExtField(TortenexPageField pageField)
    {
        ExtField newExtField = null;
        ExtFieldType fieldType = ExtFieldType.None;
        
        switch (pageField.VMField.DescribeControl.DefnField.Type)
        {
            // IsCurrency is checked before IsIntegralType, so a currency field is Currency even
            // when it is also integral.
            case global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Number: // Number or Currency
                if (pageField.VMField.DescribeControl.DefnField.IsCurrency)
                    fieldType = ExtFieldType.Currency;
                else if (pageField.VMField.DescribeControl.DefnField.IsIntegralType)
                    fieldType = ExtFieldType.Integer;
                else
                    fieldType = ExtFieldType.Decimal;
                break;
            case global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Date:
                fieldType = ExtFieldType.Date;
                break;
            case global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.DateTime:
                fieldType = ExtFieldType.DateTime;
                break;
            case global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Picklist:
                fieldType = ExtFieldType.Picklist;
                break;
            case global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Boolean:
                fieldType = ExtFieldType.CheckBox;
                break;
            // String and LongText both map to TextArea.
            case global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.String:
            case global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.LongText:
                fieldType = ExtFieldType.TextArea;
                break;
            default:
                fieldType = ExtFieldType.None;
                break;
        }

        // Only mapped types build a control; None falls through and the method returns null.
        if (fieldType != ExtFieldType.None)
        {
            newExtField = CreateExtField(fieldType, pageField);
            newExtField.Name = "Exf-" + pageField?.VMField?.DescribeControl?.DefnField?.Name;
        }

        return newExtField;
    }

    /// <summary>
    /// Builds a control of the given kind and binds it to pageField. pageField, its VMField,
    /// DescribeControl and DefnField must all be non-null, because only the Name line guards
    /// against null.
    /// </summary>
    public static ExtField CreateExtField(ExtFieldType fieldType, TortenexPageField pageField)
    {
        ExtField newExtField = new ExtField(fieldType);

        newExtField.Name = "Exf-" + pageField?.VMField?.DescribeControl?.DefnField?.Name;

        newExtField.HorizontalAlignment = HorizontalAlignment.Stretch;
        newExtField.ProxyTortenexPageField = pageField;

        // An empty or null metadata label leaves Label at its default empty string.
        if (!string.IsNullOrEmpty(pageField.VMField.DescribeControl.Label))
        {
            newExtField.Label = pageField.VMField.DescribeControl.Label;
        }

        newExtField.IsReadOnly = pageField.VMField.ReadOnly;
        newExtField.Scale = pageField.VMField.DescribeControl.DefnField.Scale;
        
        newExtField.IsCheckBox = (fieldType == ExtFieldType.CheckBox);
        // Without a PageFieldBinding the control gets no bindings here and only shows what
        // SetValue or later code puts into it.
        if (pageField.PageFieldBinding != null)
        {
            if (pageField.EnableBinding != null)
            {
                // IsEnabled follows the page field's own enable binding.
                newExtField.SetBinding(ExtField.IsEnabledProperty, pageField.EnableBinding);
            }

            switch (fieldType)
            {
                // No bindings are set for picklist kinds here; rootPage_Loaded binds Text to
                // SelectedValue through the picklist converter.
                case ExtFieldType.Picklist:
                case ExtFieldType.SplitPickList:
                case ExtFieldType.MultiPicklist:
                    break;

                case ExtFieldType.CheckBox:
                    // A fresh two-way Binding on the same path keeps Value in step with the
                    // view-model property, while IsChecked reuses the page field's own binding
                    // object.
                    Binding newCheckBoxBinding = new Binding();
                    newCheckBoxBinding.Mode = BindingMode.TwoWay;
                    newCheckBoxBinding.Path = pageField.PageFieldBinding.Path;
                    
                    // Setting the bindings with the pageField.FieldBinding.Path value
                    newExtField.SetBinding(ExtField.ValueProperty, newCheckBoxBinding);
                    newExtField.SetBinding(ExtField.IsCheckedProperty, pageField.PageFieldBinding);
                    break;

                // For the other kinds, Value gets a two-way binding to the raw property and Text
                // is fed from the page field's binding, which this branch changes to one-way.
                default:
                    Binding newExtFieldBinding = new Binding();
                    newExtFieldBinding.Mode = BindingMode.TwoWay;
                    newExtFieldBinding.Path = pageField.PageFieldBinding.Path;

                    // Percent fields are displayed through ExtFieldPercentConverter, with two
                    // fewer decimal places than the metadata scale.
                    if (pageField.VMField.DescribeControl.DefnField.IsPercent)
                    {
                        newExtFieldBinding.Converter = new ExtFieldPercentConverter();
                        // For example, scale 4 gives parameter 2, and scale 1 gives max(0, -1) =
                        // 0, so the parameter is never negative.
                        newExtFieldBinding.ConverterParameter = Math.Max(0, pageField.VMField.DescribeControl.DefnField.Scale - 2);
                    }
                    
                    // Setting the bindings with the newExtBinding.FieldBinding.Path value
                    newExtField.SetBinding(ExtField.ValueProperty, newExtFieldBinding);
                    
                    // This changes the page field's own Binding object in place, so any other use
                    // of PageFieldBinding also becomes one-way.
                    if (pageField.PageFieldBinding.Mode != BindingMode.OneWay)
                        pageField.PageFieldBinding.Mode = BindingMode.OneWay;
                    // When the converter parameter is a VMSourceToViewTargetParameter, it is
                    // switched to read-only mode, which again changes the shared object and not a
                    // copy.
                    if ((pageField?.PageFieldBinding?.ConverterParameter as VMSourceToViewTargetParameter) != null)
                        ((VMSourceToViewTargetParameter)pageField.PageFieldBinding.ConverterParameter).ForceReadOnlyMode = true;
                        
                    // Text now shows the formatted value one-way, while edits travel back through
                    // the two-way Value binding above.
                    newExtField.SetBinding(ExtField.TextProperty, pageField.PageFieldBinding);
                    break;
            }
        }

        return newExtField;
    }
    #endregion


    #region Properties
     
    /// <summary>
    /// Shared name string; it matches the cbExtField element used by CbExtField_Tapped.
    /// </summary>
    public static string nameExtFieldCheckBox = "cbExtField";
    public static readonly DependencyProperty LabelProperty = DependencyProperty.Register
    (
        "Label", typeof(string), typeof(ExtField),
        new PropertyMetadata(string.Empty)
    );

    public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }


    public static readonly DependencyProperty SecondaryLabelProperty = DependencyProperty.Register
    (
        "SecondaryLabel", typeof(string), typeof(ExtField), 
        new PropertyMetadata(string.Empty)
    );

    public string SecondaryLabel
    {
        get { return (string)GetValue(SecondaryLabelProperty); }
        set { SetValue(SecondaryLabelProperty, value); }
    }


    /// <summary>
    /// Set by the factory from VMField.ReadOnly; GetFocus refuses focus while it is true.
    /// </summary>
    public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register
    (
        "IsReadOnly", typeof(bool), typeof(ExtField), 
        new PropertyMetadata(false)
    );

    public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            // The call is made through base so that it reaches DependencyObject.SetValue; an
            // unqualified call with a bool second argument would bind to this class's
            // SetValue(object, bool, ...) overload instead.
            set { base.SetValue(IsReadOnlyProperty, value); }
        }


    public static readonly DependencyProperty TextProperty = DependencyProperty.Register
    (
        "Text", typeof(string), typeof(ExtField), 
        new PropertyMetadata("")
    );

    public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

    /// <summary>
    /// Checked state for CheckBox fields, fed by the page field's binding in the factory.
    /// </summary>
    public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(ExtField), new PropertyMetadata(false));
    public bool IsChecked
    {
        get { return (bool)GetValue(IsCheckedProperty); }
        set { SetValue(IsCheckedProperty, value); }
    }

    /// <summary>
    /// True only for the CheckBox kind, as set by the factory.
    /// </summary>
    public static readonly DependencyProperty IsCheckBoxProperty = DependencyProperty.Register("IsCheckBox", typeof(bool), typeof(ExtField), new PropertyMetadata(false));
    public bool IsCheckBox
    {
        get { return (bool)GetValue(IsCheckBoxProperty); }
        set { base.SetValue(IsCheckBoxProperty, value); }
    }

    /// <summary>
    /// Items list for picklists; RefreshListPicklistItems reads it through DisplayMemberPath and
    /// SelectedValuePath.
    /// </summary>
    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register
    (
        "ItemsSource", typeof(object), typeof(ExtField),
        new PropertyMetadata(null)
    );
    
    public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

    public static readonly DependencyProperty MultiPicklistItemsSourceProperty = DependencyProperty.Register
    (
        "MultiPicklistItemsSource", typeof(ObservableCollection<TortenexPicklistEntry>), typeof(ExtField),
        new PropertyMetadata(null)
    );

    public ObservableCollection<TortenexPicklistEntry> MultiPicklistItemsSource
    {
        get { return (ObservableCollection<TortenexPicklistEntry>)GetValue(MultiPicklistItemsSourceProperty); }
        set { SetValue(MultiPicklistItemsSourceProperty, value); }
    }
    
    /// <summary>
    /// ItemsSource cast to the entry collection; it is null when ItemsSource holds any other type.
    /// </summary>
    public ObservableCollection<TortenexPicklistEntry> MultiPicklistItems
    {
        get
        {
            return ItemsSource as ObservableCollection<TortenexPicklistEntry>;
        }
    }

    public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register
    (
        "DisplayMemberPath", typeof(string), typeof(ExtField), 
        new PropertyMetadata(null)
    );
        
        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

    public static readonly DependencyProperty SelectedValuePathProperty = DependencyProperty.Register
    (
        "SelectedValuePath", typeof(string), typeof(ExtField),
        new PropertyMetadata(null)
    );

    public string SelectedValuePath
    {
        get { return (string)GetValue(SelectedValuePathProperty); }
        set { SetValue(SelectedValuePathProperty, value); }
    }

    /// <summary>
    /// Current picklist key; SetValue turns null into an empty string, and for MultiPicklist it
    /// holds DataSetting.MultiPicklistSelectedItems.
    /// </summary>
    public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register
    (
        "SelectedValue", typeof(object), typeof(ExtField),
        new PropertyMetadata(null)
    );

        public object SelectedValue
        {
            get { return GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

    /// <summary>
    /// Raw untyped value; the ValueInteger, ValueDecimal and ValueDateTime getters turn it into
    /// typed values.
    /// </summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register
    (
        "Value", typeof(object), typeof(ExtField),
        new PropertyMetadata(null)
    );

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

    internal bool IsChanged = true;
    internal bool IsValueChanged;
    public static readonly DependencyProperty BoxesEnabledProperty = DependencyProperty.Register
    (
        "BoxesEnabled", typeof(bool), typeof(ExtField), 
        new PropertyMetadata(true)
    );

    public bool BoxesEnabled
        {
            get { return (bool)GetValue(BoxesEnabledProperty); }
            set { base.SetValue(BoxesEnabledProperty, value); }
        }

    public static readonly DependencyProperty AllowValueChangedWithoutChangeProperty = DependencyProperty.Register
    (
        "AllowValueChangedWithoutChange", typeof(bool), typeof(ExtField), 
        new PropertyMetadata(false)
    );

    public bool AllowValueChangedWithoutChange
        {
            get { return (bool)GetValue(AllowValueChangedWithoutChangeProperty); }
            set { base.SetValue(AllowValueChangedWithoutChangeProperty, value); }
        }
        
    /// <summary>
    /// When true, the next SetValue call does not move focus; SetValue clears it at the end, so it
    /// applies to one call only.
    /// </summary>
    public bool SkipNextNavigation {get;set;}

    /// <summary>
    /// Applies a new value in a fixed order: clear order-line errors, store the value, notify the
    /// model, raise the control's event, validate again, then move focus. moveNext false keeps
    /// focus here, updateVal false leaves Value unchanged for non-picklist kinds, and fromEnter is
    /// visible on a VMOrderLine as ChangeFromEnter only while the call runs.
    /// </summary>
    public void SetValue(object val, bool moveNext = true, bool updateVal = true, bool fromEnter = true)
    {
        if (DataContext != null && ProxyTortenexPageField != null)
        {
            // On an order line, ChangeFromEnter is set before validation and reset after it, and
            // old rule errors for this field are cleared before the new value goes in.
            var vmOrderLine = DataContext as VMOrderLine;
            if (vmOrderLine != null)
            {
                vmOrderLine.ChangeFromEnter = fromEnter;
                vmOrderLine.ClearValidationRuleErrors(ProxyTortenexPageField.VMField?.DescribeControl?.DefnField?.Name);
            }
        }
            
        if (FieldType == ExtFieldType.Picklist || FieldType == ExtFieldType.SplitPickList) {
            // A null picklist value becomes an empty string, and that empty string is also what
            // RaiseCustomFieldChanged receives.
            if (val == null) {
                val = "";
            }
            SelectedValue = val;
        }
        else if (FieldType == ExtFieldType.MultiPicklist)
        {
            // Multi-picklists ignore val and take their selection from DataSetting.
            SelectedValue = DataSetting.MultiPicklistSelectedItems;
        }
        else 
        {
            // With updateVal false, Value is left as it is, but the change notifications and
            // events below still fire.
            if (updateVal)
                Value = val;
        }
        
        // Runs after the value is stored, so model listeners see the new value.
        RaiseCustomFieldChanged(val);
        
        // Picklist kinds raise SelectionChanged; every other kind raises ValueChanged.
        if (FieldType == ExtFieldType.Picklist || FieldType == ExtFieldType.SplitPickList)
        {
            RaiseSelectionChangedEvent();
        }
        else if (FieldType == ExtFieldType.MultiPicklist)
        {
            RaiseSelectionChangedEvent();
        }
        else
        {
            RaiseValueChangedEvent();
        }
            
        if ((DataContext) != null && ProxyTortenexPageField != null)
        {
            VMBase vm = DataContext as VMBase;
            if (vm != null)
            {
                // The required-field check runs after the value and events, so it judges the new
                // value.
                vm.CheckRequiredFieldError(ProxyTortenexPageField.VMField);

                var vmOrderLine = vm as VMOrderLine;
                if (vmOrderLine != null)
                {
                    // Order lines validate the whole line again and then clear ChangeFromEnter, so
                    // the flag stays true only during this validation.
                    vmOrderLine.ValidateLineOrderInfo(true);
                    vmOrderLine.ChangeFromEnter = false;
                }
            }
        }

        // Focus moves on only when the control sits in a panel, moveNext is true and no skip was
        // requested.
        if (ParentPanel != null && moveNext && !SkipNextNavigation)
        {
            ParentPanel.NavigateNextFocus(this);
        }

        SkipNextNavigation = false;
    }

    /// <summary>
    /// Makes the view model's Model raise property-changed for this field's metadata name. On an
    /// inventory-monitoring line it also marks the line as user-entered whenever val is non-null.
    /// </summary>
    private void RaiseCustomFieldChanged(Object val)
    {
        if (DataContext != null && ProxyTortenexPageField != null)
        {
            VMBase vm = DataContext as VMBase;
            if (vm != null)
            {
                // Uses the metadata field name, so VMField, DescribeControl and DefnField must be
                // non-null here.
                vm.Model.ForceRaisePropertyChangedForCustomFields(
                    ProxyTortenexPageField.VMField.DescribeControl.DefnField.Name);
            }
                
            var invMonLine = DataContext as VMInvMonLine;
            if (invMonLine != null)
            {
                var monLine = invMonLine.Model as MInventoryMonitoringLine;
                if (monLine != null)
                {
                    // Only a non-null value sets UserDataEntry, and nothing here ever sets it back
                    // to false.
                    if(val != null)
                        monLine.UserDataEntry = true;
                }
            }
        }
    }
    
    #endregion


    #region Methods for Derived Properties
    public long? ValueInteger
        {
            get
            {
                return ObjToInteger(this.Value);
            }
        }

    /// <summary>
    /// Rounded to the metadata scale when Value holds a decimal; see ObjToDecimal.
    /// </summary>
    public decimal? ValueDecimal
        {
            get
            {
                return ObjToDecimal(this.Value, ProxyTortenexPageField);
            }
        }

    /// <summary>
    /// Null when Value is not a DateTime.
    /// </summary>
    public DateTime? ValueDateTime
        {
            get
            {
                return ObjToDateTime(this.Value);
            }
        }

        public string LabelBoxes { get; set; }
        public string LabelCases { get; set; }
        public string LabelCasesPerCase { get; set; }

    public static readonly DependencyProperty BoxPerCaseProperty = DependencyProperty.Register
    (
        "BoxPerCase", typeof(int), typeof(ExtField),
        new PropertyMetadata(0)
    );

    public int BoxPerCase
        {
            get { return (int)GetValue(BoxPerCaseProperty); }
            set { SetValue(BoxPerCaseProperty, value); }
        }

        /// <summary>
        /// Decimal places from metadata, copied by the factory.
        /// </summary>
        public int Scale { get; set; }
        #endregion


        #region Events
        public event EventHandler ValueChanged;

        public void RaiseValueChangedEvent()
        {
            if (this.ValueChanged != null)
            {
                this.ValueChanged(this, new EventArgs());
            }
        }
    #endregion


    #region SelectionChanged
    /// <summary>
    /// Raised by SetValue for the Picklist, SplitPickList and MultiPicklist kinds.
    /// </summary>
    public event EventHandler<RoutedEventArgs> SelectionChanged;

    private void RaiseSelectionChangedEvent()
    {
        if (this.SelectionChanged != null)
        {
            this.SelectionChanged(this, new RoutedEventArgs());
        }
    }
    #endregion
    
    /// <summary>
    /// Value and label pairs taken from ItemsSource; rebuilt on every refresh.
    /// </summary>
    private List<TortenexPicklistEntry> ListPicklistItems = new List<TortenexPicklistEntry>();

    /// <summary>
    /// Fills a throwaway ComboBox so that ItemsSource of any enumerable type can be read through
    /// its Items, then reads each item's SelectedValuePath and DisplayMemberPath properties as
    /// strings. Both paths must name properties on the first item's type, and every item must share
    /// that type and have non-null values at both paths, because each value's ToString is called
    /// directly.
    /// </summary>
    private void RefreshListPicklistItems()
    {
        // The list is cleared first, so an empty or null ItemsSource leaves it empty.
        ListPicklistItems.Clear();

        ComboBox cboPredefinedValue = new ComboBox();;

        // Set the list of items of the combo box.
        cboPredefinedValue.ItemsSource = ItemsSource;
        
        // Set the selected value.
        cboPredefinedValue.SelectedValue = SelectedValue;

        // Get the first item of the list.
        if (cboPredefinedValue.Items != null && cboPredefinedValue.Items.Count > 0)
        {
            // The property lookups use the first item's runtime type and are reused for every
            // item.
            Type itemType = cboPredefinedValue.Items[0].GetType();
            PropertyInfo displayMemberInfo = itemType.GetRuntimeProperty(DisplayMemberPath);
            PropertyInfo selectedValueInfo = itemType.GetRuntimeProperty(SelectedValuePath);
        
            foreach (var item in cboPredefinedValue.Items)
            {
                // For example, an item with value property "A" and label property "Alpha" becomes
                // the entry Value "A", Label "Alpha".
                var sSelectedValue = selectedValueInfo.GetValue(item).ToString();
                var sDisplayMember = displayMemberInfo.GetValue(item).ToString();
            
                ListPicklistItems.Add(new TortenexPicklistEntry { Value = sSelectedValue, Label = sDisplayMember });
            }
        }
    }

    /// <summary>
    /// The parameterless constructor leaves FieldType at its default of Integer.
    /// </summary>
    public ExtField()
    {
        InitializeComponent();
    }
    
    /// <summary>
    /// FieldType is set before InitializeComponent runs.
    /// </summary>
    public ExtField(ExtFieldType fieldType)
    {
        this.FieldType = fieldType;
        this.InitializeComponent();
    }

    /// <summary>
    /// Loaded handler. For picklist kinds it binds Text to this control's own SelectedValue through
    /// ExtFieldPicklistConverter, whose parameter carries this control; single picklists bind
    /// two-way and multi-picklists one-way.
    /// </summary>
    private void rootPage_Loaded(object sender, RoutedEventArgs e)
    {
        if (this.FieldType == ExtFieldType.Picklist || this.FieldType == ExtFieldType.SplitPickList)
        {
            // A null SelectedValue becomes an empty string before the binding is created.
            if (SelectedValue == null)
            {
                SelectedValue = "";
            }

            // The entry list is rebuilt from ItemsSource before Text is bound.
            RefreshListPicklistItems();
                
            Binding binding = new Binding();
            binding.Mode = BindingMode.TwoWay;
            binding.Path = new PropertyPath("SelectedValue");
            binding.Source = this;
            binding.Converter = new ExtFieldPicklistConverter();
            binding.ConverterParameter = new ExtFieldPicklistConverterParam(this);
            this.SetBinding(TextProperty, binding);
        }
        else if (this.FieldType == ExtFieldType.MultiPicklist)
        {
            Binding binding2 = new Binding();
            binding2.Mode = BindingMode.OneWay;
            binding2.Path = new PropertyPath("SelectedValue");
            binding2.Source = this;
            binding2.Converter = new ExtFieldPicklistConverter();
            binding2.ConverterParameter = new ExtFieldPicklistConverterParam(this);
            this.SetBinding(TextProperty, binding2);
        }
    }
        
    /// <summary>
    /// Looks up the label for a picklist key: the list is rebuilt first, then searched in order,
    /// and the first entry whose value equals the key wins. A null key is treated as an empty
    /// string, and no match gives an empty string; for example, with entries ("A","Alpha"), key "A"
    /// gives "Alpha" and key "a" gives "".
    /// </summary>
    public string GetPicklistLabel(string key)
    {
        string sResult = "";

        if (key == null)
        {
            key = "";
        }

        RefreshListPicklistItems();
        
        foreach (TortenexPicklistEntry p in ListPicklistItems)
        {
            if (p.Value.Equals(key))
            {
                sResult = p.Label;
                break;
            }
        }

        return sResult;
    }
        
    
    #region Focus
    /// <summary>
    /// Container that GetFocus and SetValue call to handle focus and move to the next field; both
    /// steps are skipped while it is null.
    /// </summary>
    public ExtPanel ParentPanel { get; set; }
    public object EditParameter { get; set; }
    public Action<object> EditAction { get; set; }
    
    /// <summary>
    /// Integer is the default kind when the parameterless constructor is used.
    /// </summary>
    private ExtFieldType _fieldType = ExtFieldType.Integer;
    public ExtFieldType FieldType
        {
            get {
                return this._fieldType;
            }
            set {
                this._fieldType = value;
            }
        }
        
        public void SetFocus()
        {
            this.GetFocus();
        }

        /// <summary>
        /// Read-only fields ignore focus requests. Otherwise HasFocus is set on DataSetting before
        /// the parent panel is told, so the panel sees the flag already set.
        /// </summary>
        private void GetFocus()
        {
            if (this.IsReadOnly)
            {
                return;
            }

            this.DataSetting.HasFocus = true;
            if (this.ParentPanel != null)
            {
                this.ParentPanel.ProcessExtFieldFocus(this);
            }
        }

        /// <summary>
        /// A tap anywhere on the canvas focuses the field.
        /// </summary>
        private void Canvas_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            this.SetFocus();
        }
        #endregion


        #region Utility Methods
        /// <summary>
        /// Turns a boxed number into a long. Null gives null; int and long are widened; decimal is
        /// truncated toward zero, so 2.9m gives 2 and -2.9m gives -2, and a decimal outside the
        /// long range throws OverflowException. Any other type, a numeric string included, gives 0.
        /// </summary>
        public static long? ObjToInteger(object obj)
        {
            if (obj == null)
            {
                return null;
            }
            
            // If we're populating with Tortenex Query, some Exfields are numbers and some are longs
            if (obj is int)
            {
                return (int)obj;
            }
            if (obj is long)
            {
                return (long)obj;
            }
            if (obj is decimal)
            {
                return (long)(decimal)obj;
            }

            return 0;
        }

        /// <summary>
        /// Turns a boxed number into a decimal. Null gives null, int and long are widened without
        /// rounding, and any other non-decimal type gives 0.
        /// </summary>
        public static decimal? ObjToDecimal(object obj, TortenexPageField pageField)
        {
            if (obj == null)
                return null;
            
            // If we're populating with Tortenex Query, some Exfields are numbers and some are longs
            if (obj is int)
            {
                return (int)obj;
            }
            if (obj is long)
            {
                return (long)obj;
            }
            // Decimals are rounded to the metadata scale, with two fewer places for percent
            // fields. For example, percent with scale 4 rounds 0.12345m to 0.12, and plain scale 2
            // rounds 1.005m to 1.01 because midpoints round away from zero.
            if (obj is decimal)
            {
                decimal? decimalObj = (decimal)obj;

                if(pageField != null && decimalObj != null)
                {
                    // A non-null pageField must have VMField, DescribeControl and DefnField set.
                    int scaleFromMetadata = pageField.VMField.DescribeControl.DefnField.Scale;
                    scaleFromMetadata = pageField.VMField.DescribeControl.DefnField.IsPercent ? Math.Max(0, scaleFromMetadata - 2) : scaleFromMetadata;

                    decimalObj = Math.Round(decimalObj.Value, scaleFromMetadata, MidpointRounding.AwayFromZero);
                }

                return decimalObj;
            }

            return 0;
        }

        /// <summary>
        /// Unboxes to DateTime?. Null or a boxed DateTime pass through; any other type, such as a
        /// string or DateTimeOffset, throws InvalidCastException, which is caught and gives null.
        /// </summary>
        public static DateTime? ObjToDateTime(object obj)
        {
            DateTime? dateTime = null;
            try
            {
                dateTime = (DateTime?)obj;
            }
            catch { }

            return dateTime;
        }
        #endregion

        /// <summary>
        /// Tap handler for the check box; it passes cbExtField.IsChecked, which may be null, so
        /// UserDataEntry is set only when it is non-null.
        /// </summary>
        private void CbExtField_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            RaiseCustomFieldChanged(this.cbExtField.IsChecked);
        }
    }

    /// <summary>
    /// Plain holder for one object and one integer parameter; it does not derive from EventArgs.
    /// </summary>
    public class EventArgsGeneric
    {
        public object param;
        public int paramInt;

        public EventArgsGeneric()
        {
        }
    }
