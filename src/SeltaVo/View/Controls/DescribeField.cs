/*
 * Builds the WinUI controls for numeric, picklist and signature page fields, and provides a Pivot
 * that mirrors its selection into its items' view models. Each field type overrides
 * CreateControlInstance. Depending on the field's flags and data context, it returns a read-only
 * text element, an extension control, or a configured input control bound through
 * PageFieldBinding. Picklist and numeric inputs can get an enable binding that negates the field's
 * ReadOnly flag. The numeric field keeps its control so a currency-change message can re-apply the
 * culture later. The signature field decodes a base64 image asynchronously, after its container
 * has already been returned.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using SeltaVo.Model;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.Metadata;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.ViewModels;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Automation;
using SeltaVo.View.Converter;
using SeltaVo.Common;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Utils;
using SeltaVo.Service;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using Microsoft.UI.Xaml;
using PInvoke = Vanara.PInvoke;
using SeltaVo.Extensions;
using Microsoft.UI.Xaml.Media;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;
using CommonServiceLocator;

namespace SeltaVo.View.Controls
{
    //TortenexNumricField.cs
    #region TortenexNumericField
    public class TortenexNumericField : TortenexPageField
    {
        /// <summary>
        /// Assigned only in the editable branch of CreateControlInstance; it stays null for
        /// read-only, extension and parentless fields, so the currency handler's null check skips
        /// those cases.
        /// </summary>
        private NumericControl _numericControl; // non-null for access to visual binding

        public TortenexNumericField(DescribeFieldConfig descr)
            : base(descr)
        {

        }

        /// <summary>
        /// Runs the base setup first, then flags the converter parameter to convert numbers to
        /// decimal; a parameter of any other type, or none, is left unchanged.
        /// </summary>
        public override void SetBindingConverterParamter()
        {
            base.SetBindingConverterParamter();

            // Setup to convert Number to Decimal.
            VMSourceToViewTargetParameter converterParameter =
                    this.PageFieldBinding.ConverterParameter as VMSourceToViewTargetParameter;
            if(converterParameter != null)
            {
                converterParameter.ConvertNumberToDecimal = true;
            }
        }

        /// <summary>
        /// Checks run in order: a hidden field gets no control (null), a field without a parent
        /// gets an empty TextBlock, a data-entry field tries an extension control first, a
        /// read-only field gets text, and anything else gets a NumericControl.
        /// </summary>
        internal override FrameworkElement CreateControlInstance()
        {
            FrameworkElement numericFieldControl = null;
            if (this.DisplayNone)
                return null;
            if (this.Parent != null)
            {
                // Create custom UI control based on name
                if (this.DataEntryField)
                {
                    // A null result falls through to the regular read-only or editable path below.
                    numericFieldControl = ExtField.CreateExtField(this);
                    if (numericFieldControl != null)
                    {
                        AutomationProperties.SetAutomationId(numericFieldControl, this.GetAutomationId());
                        return numericFieldControl;
                    }
                }

                try
                {
                    // Exceptions from here on are logged and replaced by an empty TextBlock, so
                    // the page still lays out.
                    if (this.VMField.ReadOnly)
                    {
                        FrameworkElement textBlock = GetReadonlyTextControl(PageFieldBinding);
                        AutomationProperties.SetAutomationId(textBlock, this.GetAutomationId());
                        return textBlock;
                    }
                    else
                    {
                        Field defnField = this.VMField?.DescribeControl?.DefnField;

                        // A missing scale becomes 0, so no decimals are allowed; for example,
                        // currency with scale 2 gives minimum and maximum 2 places (5 shows as
                        // 5.00), while percent with scale 2 gives 0 to 2 places.
                        var numericScale = defnField?.Scale ?? 0;
                        NumericControlTextFormatting textFormatting = NumericControlTextFormatting.Default;
                        var minimumDecimalPlaces = 0;
                        if (defnField?.IsCurrency == true) {
                            textFormatting = NumericControlTextFormatting.Currency;
                            minimumDecimalPlaces = numericScale;
                        }
                        else if (defnField?.IsPercent == true) {
                            textFormatting = NumericControlTextFormatting.Percent;
                        }

                        // Bounds fall back to the full decimal range when the definition gives
                        // none, and the culture comes from the data context's model, or null when
                        // either is missing.
                        _numericControl = new NumericControl()
                        {
                            NumericControlTextFormatting = textFormatting,
                            MinimumDecimalPlaces = minimumDecimalPlaces,
                            MaximumDecimalPlaces = numericScale,

                            Minimum = defnField?.MinValue ?? decimal.MinValue,
                            Maximum = defnField?.MaxValue ?? decimal.MaxValue,
                            FormattingCulture = GetDataContext()?.Model?.GetCultureInfo(),

                            FieldLabel = defnField?.Label ?? string.Empty
                        };

                        // The value flows through PageFieldBinding, whose converter parameter
                        // SetBindingConverterParamter in this class marks for number-to-decimal
                        // conversion.
                        _numericControl.SetBinding (NumericControl.ValueProperty, this.PageFieldBinding);

                        _numericControl.VerticalAlignment = VerticalAlignment.Top;

                        // Add "Read-Only" binding to page field? 
                        if(this.EnableBinding == null)
                        {
                            // The binding is built only when none was supplied and a rule requires
                            // it, and it is stored on the field so later calls reuse it. For a
                            // field named amount the path is VMFields[amount].ReadOnly, and the
                            // negation turns ReadOnly true into IsEnabled false.
                            if(this.VMField.DescribeControl.AddReadOnlyBecauseOfRule)
                            {
                                this.EnableBinding = new Binding()
                                {
                                    Path = new PropertyPath("VMFields[" + this.VMField.DescribeControl.DefnField.Name + "].ReadOnly"),
                                    Converter = new BooleanNegationConverter()
                                };
                            }
                        }
                        if (this.EnableBinding != null)
                        {
                            _numericControl.SetBinding(NumericControl.IsEnabledProperty, this.EnableBinding);
                        }

                        // Only non-data-entry controls follow currency changes, with this field
                        // registered as the recipient.
                        if (!this.DataEntryField)
                        {
                            AppMessage.ChangeCurrencyMessage.Register(this, this.OnCurrencyChangedMessage);
                        }

                        return _numericControl;
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteException("createControlInstance", ex);
                    return new TextBlock();
                }
            }

            // Reached only when the field has no parent.
            return (new TextBlock());
        }

        /// <summary>
        /// Listens for a CurrencyChangedMessage and updates NumericControl currency format as needed.
        /// </summary>
        /// <param name="info"></param>
        private void OnCurrencyChangedMessage(CurrencyChangedInfo info)
        {
            // The culture is set on the UI thread because the NumericControl is a UI object; any
            // exception raised while it is re-read is discarded.
            ThreadingUtil.RunOnUI(() =>
            {
                try
                {
                    if (_numericControl != null)
                    {
                        _numericControl.FormattingCulture = this.GetDataContext()?.Model?.GetCultureInfo();
                    }
                }
                catch { }
            });
        }
    }
    #endregion

    //TortenexPicklistField.cs
    #region TortenexPicklistField
    public class TortenexPicklistField : TortenexPageField
    {
        /// <summary>
        /// When this is null, CreateControlInstance_New falls back to read-only text.
        /// </summary>
        public Binding ItemsSourceBinding { get; set; }
        private ComboBox _ctrlCombo; // non-null for access to ShowWarningControl
        private ExtField _picklist;  // non-null for access to ShowWarningControl

        public TortenexPicklistField(DescribeFieldConfig descr)
            : base(descr)
        {
            // The path string from the describe field is resolved against the control's data
            // context.
            if (descr.DescribeField.ItemsSourceBinding != null)
            {
                this.ItemsSourceBinding = new Binding()
                {
                    Path = new PropertyPath(descr.DescribeField.ItemsSourceBinding),
                };
            }
        }

        internal override FrameworkElement CreateControlInstance()
        {
            return this.CreateControlInstance_New();
        }

        /// <summary>
        /// Read-only text is returned when there is no items binding, when the data context is a
        /// New object, or when the field is read-only and not a dependent picklist. A read-only
        /// dependent picklist still gets a live control, disabled through the negated ReadOnly
        /// binding.
        /// </summary>
        internal FrameworkElement CreateControlInstance_New()
        {
            var vmDataContext = this.GetDataContext();

            if ((this.ItemsSourceBinding == null) ||
                (
                    (vmDataContext != null) &&
                    (vmDataContext.VMState.Equals(eObjectState.New))
                ) ||
                (this.VMField.ReadOnly && !this.VMField.DescribeControl.DefnField.DependentPicklist)
            )
            {
                // Read-only.
                FrameworkElement textBlock = GetReadonlyTextControl(this.PageFieldBinding);
                AutomationProperties.SetAutomationId(textBlock, this.GetAutomationId());
                return textBlock;
            }

            if (this.DataEntryField)
            {
                // Data-entry fields use the extension picklist, with Value as the selected value
                // and Label as the displayed text.
                this._picklist = ExtField.CreateExtField(ExtFieldType.Picklist, this);
                this._picklist.SelectedValuePath = "Value";
                this._picklist.DisplayMemberPath = "Label";

                if (this.EnableBinding == null)
                {
                    // Dependent picklists always get the ReadOnly-driven enable binding here,
                    // because their editability changes at run time.
                    if(this.VMField.DescribeControl.DefnField.DependentPicklist ||
                       this.VMField.DescribeControl.AddReadOnlyBecauseOfRule)
                    {
                        this.EnableBinding = new Binding()
                        {
                            Path = new PropertyPath("VMFields[" + this.VMField.DescribeControl.DefnField.Name + "].ReadOnly"),
                            Converter = new BooleanNegationConverter()
                        };
                    }
                }

                // The items source is bound before the selected value, so the value can be matched
                // against items already present.
                this._picklist.SetBinding(ExtField.ItemsSourceProperty, this.ItemsSourceBinding);
                this._picklist.SetBinding(ExtField.SelectedValueProperty, this.PageFieldBinding);

                if (this.EnableBinding != null)
                {
                    this._picklist.SetBinding(Control.IsEnabledProperty, this.EnableBinding);
                }

                // This handler is detached again in Cleanup.
                this._picklist.SelectionChanged += this.Controller_SelectionChanged;

                return this._picklist;
            }
            else
            {
                // Non-data-entry fields get a styled ComboBox; unlike the extension path, only
                // SelectedValuePath is set below.
                this._ctrlCombo = new ComboBox();
                this._ctrlCombo.SetBinding(ComboBox.ItemsSourceProperty, this.ItemsSourceBinding);
                this._ctrlCombo.SetBinding(ComboBox.SelectedValueProperty, this.PageFieldBinding);

                if (this.EnableBinding == null)
                {
                    if (this.VMField.DescribeControl.DefnField.DependentPicklist ||
                        this.VMField.DescribeControl.AddReadOnlyBecauseOfRule)
                    {
                        this.EnableBinding = new Binding()
                        {
                            Path = new PropertyPath("VMFields[" + this.VMField.DescribeControl.DefnField.Name + "].ReadOnly"),
                            Converter = new BooleanNegationConverter()
                        };
                    }
                }
                if (this.EnableBinding != null)
                {
                    this._ctrlCombo.SetBinding(ComboBox.IsEnabledProperty, this.EnableBinding);
                }

                this._ctrlCombo.SelectedValuePath = "Value";

                // A stored value with no matching entry is shown as placeholder text in the error
                // brush, so it is not presented as a blank selection.
                string orphanPlaceholder = ResolveOrphanPlaceholder(vmDataContext);
                if (orphanPlaceholder.IsSomething())
                {
                    this._ctrlCombo.PlaceholderText = orphanPlaceholder;
                    this._ctrlCombo.PlaceholderForeground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.PageFieldErrorText);
                    // Removed by ClearOrphanPlaceholder once a real item is chosen.
                    this._ctrlCombo.SelectionChanged += this.ClearOrphanPlaceholder;
                }

                this._ctrlCombo.SelectionChanged += this.Controller_SelectionChanged;

                this._ctrlCombo.Style = (Style)Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle];
                this._ctrlCombo.VerticalAlignment = VerticalAlignment.Top;
                AutomationProperties.SetAutomationId(this._ctrlCombo, this.GetAutomationId());

                return this._ctrlCombo;
            }
        }

        /// <summary>
        /// One-time handler after selectedItem is applied, and will reset the placeholder back to its original
        /// field prompt text. Note that having any string value for placeholder will preserve the order of the
        /// combo box items according to the Tortenex Desktop spec.
        /// </summary>
        private void ClearOrphanPlaceholder(object sender, SelectionChangedEventArgs e)
        {
            // A selection change to null leaves the placeholder in place. ClearValue drops the
            // local value, so the style's placeholder applies again, and the handler then
            // unsubscribes itself.
            if (this._ctrlCombo != null && this._ctrlCombo.SelectedItem != null)
            {
                this._ctrlCombo.ClearValue(ComboBox.PlaceholderTextProperty);
                this._ctrlCombo.SelectionChanged -= this.ClearOrphanPlaceholder;
            }
        }

        /// <summary>
        /// Determines whether a placeholder should be set, derived from the pick list label. If a matching label is
        /// not found, then the placeholder will be set with the TortenexObject field value/API name (e.g. SampleDetail
        /// with value of product_name__v instead of Product).
        /// </summary>
        private string ResolveOrphanPlaceholder(VMBase dataContext)
        {
            // Returns null when there is no data context, no stored value, no pick list for the
            // field, or a pick list entry matching the value. For example, with entries A and B
            // and stored value C, it returns the metadata label for C, or C itself if no label
            // exists.
            if (dataContext == null)
            {
                return null;
            }

            string fieldName = this.VMField.DescribeControl.DefnField.Name;
            // Because of the as-cast, a value that is not a string becomes null and yields no
            // placeholder.
            string storedValue = dataContext.GetValue(fieldName) as string;
            if (storedValue.IsNothing())
            {
                return null;
            }

            ObservableCollection<TortenexPicklistEntry> picklists;
            // A field with no pick list in the dictionary is not treated as orphaned.
            if (!dataContext.PickListDictionary.TryGetValue(fieldName, out picklists) || picklists.Any(e => e.Value == storedValue))
            {
                return null;
            }

            // The metadata provider is resolved from the service locator on each call.
            string label = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetPicklistLabel(
                    storedValue,
                    this.VMField.DescribeControl.DescribeField.ParentObjectName, fieldName);
            return (!label.IsNothing() ? label : storedValue);
        }

        /// <summary>
        /// Detaches the handlers added in CreateControlInstance_New; removing
        /// ClearOrphanPlaceholder has no effect if it was never added or has already removed
        /// itself.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            if (this._ctrlCombo != null)
            {
                this._ctrlCombo.SelectionChanged -= this.Controller_SelectionChanged;
                this._ctrlCombo.SelectionChanged -= this.ClearOrphanPlaceholder;
            }

            if (this._picklist != null)
            {
                this._picklist.SelectionChanged -= this.Controller_SelectionChanged;
            }
        }
    }
    #endregion

    //TortenexPivot.cs
    #region TortenexPivot class 
    public class TortenexPivot : Pivot
    {
        /// <summary>
        /// The as-cast leaves Style null if the resource is missing or is not a Style.
        /// </summary>
        public TortenexPivot()
        {
            this.Style = Application.Current.Resources["TortenexPivotStyle"] as Style;
            // The Loaded and Unloaded handlers pair up so that SelectionChanged is subscribed only
            // while the pivot is in the visual tree.
            this.Loaded += TortenexPivot_Loaded;
            this.Unloaded += this.TortenexPivot_Unloaded;
        }

        void TortenexPivot_Loaded(object sender, RoutedEventArgs e)
        {
            // Detach first, so a pivot that is loaded again does not subscribe to
            // SelectionChanged a second time.
            this.SelectionChanged -= this.TortenexPivot_SelectionChanged;
            this.SelectionChanged += this.TortenexPivot_SelectionChanged;
        }

        void TortenexPivot_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing on unload stops an unloaded pivot from still updating view-model
            // selection.
            this.SelectionChanged -= this.TortenexPivot_SelectionChanged;
        }

        void TortenexPivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added and first removed item are handled; a Pivot selects one item at
            // a time. Items that are not VMTortenexPivotItem are skipped.
            if ((e.AddedItems != null) && (e.AddedItems.Count > 0))
            {
                if (e.AddedItems[0] is SeltaVo.ViewModel.VMTortenexPivotItem)
                {
                    (e.AddedItems[0] as VMTortenexPivotItem).IsSelected = true;
                }
            }

            // Together with the added-item branch, this keeps the IsSelected flag following the
            // pivot's current item.
            if ((e.RemovedItems != null) && (e.RemovedItems.Count > 0))
            {
                if (e.RemovedItems[0] is SeltaVo.ViewModel.VMTortenexPivotItem)
                {
                    (e.RemovedItems[0] as VMTortenexPivotItem).IsSelected = false;
                }
            }
        }
    }
    #endregion


    //TortenexSignaturePageField.cs
    #region TortenexSignaturePageField
    /// <summary>
    /// When field is read-only, shows the signature that was signed and stored as a base64 string in signature__v.
    /// </summary>
    internal class TortenexSignaturePageField : TortenexPageField
    {
        /// <summary>
        /// Created again on each CreateControlInstance call and returned before its image child is
        /// filled in.
        /// </summary>
        private Viewbox _viewBox;
        public TortenexSignaturePageField(DescribeFieldConfig descr) : base(descr) { }
        /// <summary>
        /// Returns no control when the field is editable, when there is no data context, or when
        /// the signature__v value is null or empty; the value is read from that fixed field name,
        /// not from this field's own name.
        /// </summary>
        internal override FrameworkElement CreateControlInstance()
        {
            if (!this.VMField.ReadOnly) return null;
            var obj = this.GetDataContext();
            if (obj == null) return null;
            var value = obj.GetValue("signature__v");
            if (value == null || (string)value == string.Empty) return null;
            // The async void method runs synchronously up to its first await, so _viewBox is
            // already assigned when it is returned; the image is attached later, once decoding
            // finishes.
            getViewBox(value as string);
            return _viewBox;
        }

        private async void getViewBox(string value)
        {
            // Uniform stretch scales the signature to fit the available space while keeping its
            // aspect ratio.
            _viewBox = new Viewbox { Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
            var img = await StringToImage(value);
            _viewBox.Child = img;

        }

        /// <summary>
        /// Decodes the base64 text, copies the bytes into an in-memory stream and loads it as a
        /// bitmap. Any failure, such as invalid base64, is ignored and leaves the Image without a
        /// source.
        /// </summary>
        internal async static System.Threading.Tasks.Task<Image> StringToImage(string value)
        {
            var img = new Image();
            try
            {
                var imageBytes = Convert.FromBase64String(value);
                var bitmapImage = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage();
                using (var stream = new InMemoryRandomAccessStream())
                {
                    await stream.WriteAsync(imageBytes.AsBuffer());
                    await stream.FlushAsync();
                    // Writing leaves the stream position at the end, so rewinding is needed for
                    // SetSource to read the image from its first byte.
                    stream.Seek(0);
                    bitmapImage.SetSource(stream);
                    img.Source = bitmapImage;
                }
            }
            catch { }//ignore
            // Returned even on failure, so the caller always gets an Image, possibly empty.
            return img;
        }
    }
    #endregion
}
