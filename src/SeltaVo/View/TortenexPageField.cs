/*
 * Builds the WinUI control and label for one field of a record page from its DescribeFieldConfig,
 * and keeps them bound to the page's view model. The constructor prepares PageFieldBinding and
 * EnableBinding. CreateControl then picks a concrete control in CreateControlInstance, or in
 * CreateControlInstanceInReadOnlyMode for read-only fields, and wraps it in layers: automation id,
 * required marker, validation errors, controlling-field enablement and rule visibility. Each layer
 * wraps the result of the one before it. InitPageField adjusts ReadOnly, IsRequired, binding mode
 * and DCRFieldTypeDefn on the shared VMField from page state and object permissions, which changes
 * what later control and label creation produce. Cleanup detaches event handlers and starts the
 * rich text editor's asynchronous teardown.
 */
using CommunityToolkit.Mvvm.Input;
using Metadata;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Microsoft.Xaml.Interactivity;
using Newtonsoft.Json.Linq;
using System.Text;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Wrappers;
using SeltaVo.Common;
using SeltaVo.Common.Logging;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.Network;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.Interfaces;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Views.Controls;
using Metadata.SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultObject;
using BooleanToVisibilityConverter = SeltaVo.View.Converter.BooleanToVisibilityConverter;


namespace SeltaVo.View;

/// <summary>
/// One page field backed by a single VMField that is created in the constructor and shared by every
/// method here. The private control references below are kept so their event handlers can be
/// detached in Cleanup.
/// </summary>
[System.Diagnostics.DebuggerDisplay("Label = {VMField?.DescribeControl?.Label}")]
public class TortenexPageField : TortenexBasePageField
{
    /// <summary>
    /// Set by AddControlledFieldElement or AddCriteriaRelationshipControlledFieldElement. Once it
    /// is set, the criteria variant returns early, so those two methods attach at most one
    /// behavior. GetControllingFieldValue reads it and yields null while it is unset.
    /// </summary>
    private ControlledFieldBehavior _controlledFieldBehavior;

    /// <summary>
    /// Kept only so Cleanup can detach Controller_SelectionChanged from the Checkbox control's
    /// Click event.
    /// </summary>
    private CheckBox _ctrlCheckBox;

    /// <summary>
    /// Kept only so Cleanup can detach Controller_SelectionChanged from the Bool control's
    /// SelectionChanged event.
    /// </summary>
    private YesNoCheckBox _yesNoCheckBox;

    /// <summary>
    /// Holds the editor from either the editable or the read-only path. The popup handlers read and
    /// write its HtmlContent, and it is set to null once its asynchronous cleanup reports
    /// completion.
    /// </summary>
    private FroalaRichTextEditor _froalaRichTextEditor;

    public Border Counter { get; set; }

    /// <summary>
    /// Starts true and turns false after the first selection change. Because updateControlledFields
    /// runs before it is cleared, the first change passes true to ResetPicklistValues and every
    /// later change passes false.
    /// </summary>
    public bool IsNew { get; set; }

    /// <summary>
    /// When true, ShouldAddErrorBindings returns false, so neither the invalid-state border nor the
    /// error list is attached.
    /// </summary>
    public bool SkipRequired { get; set; }

    /// <summary>
    /// Value binding built in the constructor only when the config has a BindProperty, so it may be
    /// null. InitPageField may later switch its mode to TwoWay when a field becomes editable.
    /// </summary>
    public Binding PageFieldBinding { get; set; }

    public DataTemplate DataTemplate { get; set; }

    /// <summary>
    /// Comes from the config. If it is still null when an editable control is created and the field
    /// is read-only by rule, CreateControlInstance assigns a binding to the negated
    /// VMFields[name].ReadOnly, and that binding is then kept for later calls.
    /// </summary>
    public Binding EnableBinding { get; set; }

    /// <summary>
    /// Assigned once in the constructor, which replaces the null initializer; it is null only if
    /// construction failed.
    /// </summary>
    public VMField VMField { get; } = null;

    /// <summary>
    /// When true, some control types are first offered to ExtField, read-only text uses the
    /// data-entry TextBox style, and text boxes get no character counter.
    /// </summary>
    internal bool DataEntryField { get; set; }

    /// <summary>
    /// Text area height is DisplayLines * 20 + 11, for example 3 lines gives 71; the read-only text
    /// area in edit mode uses the same formula as its MinHeight.
    /// </summary>
    const double StandardLineHeight = 20;
    const double StandardTextBoxVerticalPadding = 11;
    /// <summary>
    /// Resolved through the service locator when each instance is constructed, so the locator must
    /// be configured before any page field is created.
    /// </summary>
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

    private readonly ILogWrapper _logWrapper = ServiceLocator.Current.GetInstance<ILogWrapper>();

    public TortenexPageField(DescribeFieldConfig describeControl) : base()
    {
        // Every later decision reads the config through VMField.DescribeControl rather than
        // through the describeControl argument.
        VMField = new VMField(describeControl);
        // An editable currency ISO code field is forced to required, whatever the layout says; a
        // read-only one keeps its original IsRequired.
        if (VMField.DescribeControl.DefnField.Name == "CurrencyIsoCode"
            && !VMField.ReadOnly)
        {
            VMField.IsRequired = true;
        }
        if (describeControl.CtrlDataTemplate != null)
        {
            DataTemplate = describeControl.CtrlDataTemplate;
        }
        // The presence test uses describeControl.BindProperty, while the path comes from
        // DescribeField.BindProperty. Read-only fields get OneWay so the control never writes
        // back; the others get TwoWay. The converter comes from the config.
        if (describeControl.BindProperty != null)
        {
            PageFieldBinding = new Binding();
            PageFieldBinding.Path = new PropertyPath(describeControl.DescribeField.BindProperty);
            PageFieldBinding.Mode = VMField.ReadOnly ? BindingMode.OneWay : BindingMode.TwoWay;
            PageFieldBinding.Converter = describeControl.GetBindingConverter();
        }

        // A new Binding is built from the config's path, mode, converter and parameter, so the
        // config's own binding object is never the one attached to a control.
        if (describeControl.EnableBinding != null)
        {
            EnableBinding = new Binding();
            EnableBinding.Path = describeControl.EnableBinding.Path;
            EnableBinding.Mode = describeControl.EnableBinding.Mode;
            EnableBinding.Converter = describeControl.EnableBinding.Converter;
            EnableBinding.ConverterParameter = describeControl.EnableBinding.ConverterParameter;
        }

        // SuggestedPax fields get DisplayNone, which makes CreateControlInstance return null;
        // CreateControl and AddRequiredControlElements then return null as well.
        DisplayNone = describeControl.CtrlType == global::Metadata.ControlType.SuggestedPax;

        IsNew = true;
    }

    // method to call to create the actual control from innter class
    public override FrameworkElement CreateControl()
    {
        // The order of wrapping matters. The automation id and required or error visuals go on the
        // bare control first, and the controlling-field ContentControl encloses that whole stack,
        // so its IsEnabled binding disables the marker and error list together with the input.
        FrameworkElement ctrlReturn = CreateControlInstance();

        // A null here comes from DisplayNone or from an exception inside CreateControlInstance,
        // and the caller gets null with no wrappers.
        if (ctrlReturn == null)
        {
            return null;
        }

        ctrlReturn = AddRequiredControlElements(ctrlReturn);

        ctrlReturn = AddControlledFieldElement(ctrlReturn);

        // This step does nothing if AddControlledFieldElement already created a behavior, which
        // only happens for field names ending in "__c".
        ctrlReturn = AddCriteriaRelationshipControlledFieldElement(ctrlReturn);

        // Visibility is bound on the outermost element so that a field hidden by rule collapses
        // together with its marker and errors. The path indexes VMFields in the element's
        // DataContext by the field's definition name.
        if (VMField.DescribeControl.AddHiddenBecauseOfRule)
        {
            var binding = new Binding()
            {
                Path = new PropertyPath("VMFields[" + VMField.DescribeControl.DefnField.Name + "].IsVisible"),
                Converter = new BooleanToVisibilityConverter(),
                Mode = BindingMode.OneWay,
            };
            ctrlReturn.SetBinding(UIElement.VisibilityProperty, binding);
        }

        return ctrlReturn;
    }

    public virtual FrameworkElement AddRequiredControlElements(FrameworkElement ctrl)
    {
        if (ctrl == null)
        {
            return null;
        }

        // The id is set before CreateRequiredControl wraps the control, so it stays on the input
        // element rather than on the Grid or StackPanel wrapper.
        string automationIndex = GetAutomationId();
        AutomationProperties.SetAutomationId(ctrl, automationIndex);


        ctrl = CreateRequiredControl(ctrl);
        return ctrl;
    }

    public string GetControllingFieldPredicate(string objectName)
    {
        // Builds a filter that matches every field of objectName referencing the controlling
        // field's target object to the controlling value.
        string controllingFieldValue = GetControllingFieldValue();

        // There is no filter without a controlling value, which requires a controlled-field
        // behavior to exist, or without a reference target or a describe result.
        if (controllingFieldValue.IsNothing())
        {
            return null;
        }

        string controllingObjectName = VMField.DescribeControl.ControllingField?.GetFieldCorrectReferenceTo();
        if (controllingObjectName.IsNothing())
        {
            return null;
        }

        DescribeObjectResult objectDetails = _metadataProvider.GetDescribeObjectResult(objectName);

        if (objectDetails == null)
        {
            return null;
        }

        // Single quotes are doubled before the value is embedded in quotes. For example, with
        // value O'Neil and two matching fields a and b, the result is "a = 'O''Neil' OR b =
        // 'O''Neil'".
        string escapedControllingFieldValue = controllingFieldValue.Replace("'", "''");

        var fieldFilterList = new List<string>();
        foreach (Field field in objectDetails.Fields)
        {
            if (field.ReferenceTo == controllingObjectName)
            {
                fieldFilterList.Add(field.Name + " = '" + escapedControllingFieldValue + "'");
            }
        }

        // If no field references the controlling object, string.Join returns an empty string, not
        // null.
        return string.Join(" OR ", fieldFilterList);
    }

    public override FrameworkElement CreateLabel()
    {
        // A field without a label gets no label element at all.
        if (VMField.DescribeControl.Label == null)
        {
            return null;
        }

        // Create the help text
        String helpText = GetHelpText();

        // Create the dependent text
        String dependentText = GetDependentText();

        // Create the view online warning text
        String viewOnlineWarningText = GetViewOnlineWarning();

        // Create the view yellow warning text
        String viewYellowWarningText = GetViewYellowWarning();

        // Create the DCR Info
        DCRInfo dcrInfo = CreateDCRInfo();

        // The pending-only info is used only when CreateDCRInfo returns null, which can happen
        // because the field is read-only or its type is None while a pending change still exists.
        if (dcrInfo == null)
        {
            dcrInfo = CreatePendingDCRInfo();
        }

        // If no help text or dependent text use a simple TextBlock. Otherwise use the Label Control
        if ((helpText == null) && (dependentText == null) && (viewOnlineWarningText == null) && (viewYellowWarningText == null) && (dcrInfo == null))
        {
            var label = new TextBlock()
            {
                Style = ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey.BodyMediumBold),
                Foreground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.ForegroundBrush),
                Text = VMField.DescribeControl.Label,
                VerticalAlignment = VerticalAlignment.Top
            };

            if (VMField.DescribeControl.AddHiddenBecauseOfRule)
            {
                var binding = new Binding()
                {
                    Path = new PropertyPath("VMFields[" + VMField.DescribeControl.DefnField.Name + "].IsVisible"),
                    Converter = new BooleanToVisibilityConverter(),
                    Mode = BindingMode.OneWay
                };
                label.SetBinding(UIElement.VisibilityProperty, binding);
            }

            return label;
        }
        else
        {
            var label = new TortenexLabel()
            {
                LabelText = VMField.DescribeControl.Label,
                HelpText = helpText,
                DependentText = dependentText,
                ViewOnlineWarningText = viewOnlineWarningText,
                ViewYellowWarningText = viewYellowWarningText,
                DCRInfo = dcrInfo
            };

            if (VMField.DescribeControl.AddHiddenBecauseOfRule)
            {
                var binding = new Binding()
                {
                    Path = new PropertyPath("VMFields[" + VMField.DescribeControl.DefnField.Name + "].IsVisible"),
                    Converter = new BooleanToVisibilityConverter(),
                    Mode = BindingMode.OneWay
                };
                label.SetBinding(UIElement.VisibilityProperty, binding);
            }
            return label;
        }
    }

    /// <summary>
    /// Returns null here, so the label shows no online warning unless a derived class overrides
    /// this.
    /// </summary>
    protected virtual string GetViewOnlineWarning()
    {
        return null;
    }

    /// <summary>
    /// Returns null here, so the label shows no yellow warning unless a derived class overrides
    /// this.
    /// </summary>
    protected virtual string GetViewYellowWarning()
    {
        return null;
    }

    internal override string GetDependentText()
    {
        // If no controller field then return null
        if (VMField.DescribeControl.DescribeField.ControllerField == null)
        {
            return null;
        }

        // If read only and not readonly through the layout and not a dependent picklist then return null
        if ((VMField.ReadOnly) && ((VMField.DescribeControl.ReadOnly) || (!VMField.DescribeControl.DefnField.DependentPicklist)))
        {
            return null;
        }

        // The text returned is the controller field value taken straight from the describe field.
        return VMField.DescribeControl.DescribeField.ControllerField;
    }

    internal override string GetHelpText()
    {
        // Whitespace-only help is treated as absent, so it cannot force the richer label on its
        // own.
        if (string.IsNullOrWhiteSpace(VMField.DescribeControl.DescribeField.HelpText))
        {
            return null;
        }

        return VMField.DescribeControl.DescribeField.HelpText;
    }

    public string GetAutomationId()
    {
        // The prefix is the page's automation index for the current data context. When a
        // definition exists, "_object_field" is appended; for example, index 3 on object
        // account__v with field name__v gives "3_account__v_name__v". Parent must be set before
        // this is called.
        var objNaming = new StringBuilder(Parent.ParentPage.GetAutomationIndex(this.GetDataContext()));

        if (VMField.DescribeControl.DescribeField.DefnField != null)
        {
            objNaming.Append("_").Append(VMField.DescribeControl.Parent.ParentPage.ObjectName).Append("_").Append(VMField.DescribeControl.DescribeField.DefnField.Name);
        }

        return objNaming.ToString();
    }

    internal virtual bool HasHelpText()
    {
        // Uses the same whitespace test as GetHelpText, so the two always agree.
        return !string.IsNullOrWhiteSpace(VMField.DescribeControl.DescribeField.HelpText);
    }

    internal virtual FrameworkElement CreateControlInstance()
    {
        // A hidden field gets no control at all.
        if (DisplayNone)
        {
            return null;
        }

        FrameworkElement ctrlReturn = null;
        try
        {
            // For data-entry fields these types are first offered to ExtField, before the
            // read-only check, so ExtField also handles read-only data-entry fields. If it returns
            // null, creation falls through to the normal path.
            if (DataEntryField)
            {
                switch (VMField.DescribeControl.DescribeField.CtrlType)
                {
                    case global::Metadata.ControlType.Bool:
                    case global::Metadata.ControlType.Checkbox:
                    case global::Metadata.ControlType.DiagnosticText:
                    case global::Metadata.ControlType.Picklist:
                    case global::Metadata.ControlType.TextArea:
                    case global::Metadata.ControlType.DatePicker:
                    case global::Metadata.ControlType.DateTime:
                    case global::Metadata.ControlType.ExternalLink:
                        {
                            ctrlReturn = ExtField.CreateExtField(this);
                        }
                        break;
                }
            }

            if (ctrlReturn == null)
            {
                // Read-only fields return here, so none of the enable, max-length or style
                // post-processing below applies to them.
                if (VMField.ReadOnly)
                {
                    return CreateControlInstanceInReadOnlyMode();
                }

                switch (VMField.DescribeControl.DescribeField.CtrlType)
                {
                    // The YesNoCheckBox reference is kept so Cleanup can detach the handler. Each
                    // selection change resets the picklists of the controlled fields.
                    case global::Metadata.ControlType.Bool:
                    {
                        _yesNoCheckBox = new YesNoCheckBox();
                        ctrlReturn = _yesNoCheckBox;
                        _yesNoCheckBox.SetBinding(YesNoCheckBox.IsCheckedProperty, PageFieldBinding);
                        _yesNoCheckBox.SelectionChanged += Controller_SelectionChanged;

                        break;
                    }
                    // Click, rather than a checked-state change, triggers the controlled-field
                    // reset. The reference is kept for Cleanup.
                    case global::Metadata.ControlType.Checkbox:
                    {
                        _ctrlCheckBox = new CheckBox();

                        ctrlReturn = _ctrlCheckBox;

                        _ctrlCheckBox.SetBinding(ToggleButton.IsCheckedProperty, PageFieldBinding);

                        _ctrlCheckBox.Click += Controller_SelectionChanged;

                        break;
                    }
                    case global::Metadata.ControlType.DiagnosticText:
                    {
                        ctrlReturn = new TortenexTextBox();
                        ctrlReturn.SetBinding(TextBox.TextProperty, PageFieldBinding);

                        break;
                    }
                    // A text box with spell check turned off; only the read-only path turns
                    // ExternalLink fields into email links.
                    case global::Metadata.ControlType.ExternalLink:
                    {
                        ctrlReturn = new TortenexTextBox();

                        ctrlReturn.SetBinding(TextBox.TextProperty, PageFieldBinding);

                        ((TortenexTextBox)ctrlReturn).IsSpellCheckEnabled = false;

                        break;
                    }

                    case global::Metadata.ControlType.TextArea:
                    {
                        // Height and MaxHeight are equal, so the box stays a fixed size; 4 display
                        // lines give 4 * 20 + 11 = 91.
                        double height = VMField.DescribeControl.DisplayLines * StandardLineHeight + StandardTextBoxVerticalPadding;
                        ctrlReturn = new TortenexTextBox
                        {
                            IsLongText = true,
                            Height = height,
                            MaxHeight = height
                        };
                        ctrlReturn.SetBinding(TextBox.TextProperty, PageFieldBinding);

                        break;
                    }
                    // Clearing the date is allowed only when the layout does not mark the field as
                    // required; the date-time and time-only cases below follow the same rule.
                    case global::Metadata.ControlType.DatePicker:
                    {
                        ctrlReturn = new TortenexDateTimePicker(DateTimeEntryMode.DateOnly);

                        ((TortenexDateTimePicker)(ctrlReturn)).AllowClear = !VMField.DescribeControl.Required;

                        ctrlReturn.SetBinding(TortenexDateTimePicker.DateProperty, PageFieldBinding);

                        break;
                    }
                    case global::Metadata.ControlType.DateTime:
                    {
                        ctrlReturn = new TortenexDateTimePicker(DateTimeEntryMode.DateTime);

                        ((TortenexDateTimePicker)(ctrlReturn)).AllowClear = !VMField.DescribeControl.Required;

                        ctrlReturn.SetBinding(TortenexDateTimePicker.DateProperty, PageFieldBinding);

                        break;
                    }
                    case global::Metadata.ControlType.TimeOnly:
                    {
                        ctrlReturn = new TortenexDateTimePicker(DateTimeEntryMode.TimeOnly);

                        ((TortenexDateTimePicker)(ctrlReturn)).AllowClear = !VMField.DescribeControl.Required;

                        ctrlReturn.SetBinding(TortenexDateTimePicker.DateProperty, PageFieldBinding);

                        break;
                    }
                    case global::Metadata.ControlType.RichText:
                    {
                        // The editor has a fixed 197 height, and its visible character limit is
                        // taken from the field definition's MaxLength.
                        _froalaRichTextEditor = new FroalaRichTextEditor
                        {
                            AssetsFolder = "FroalaRichTextEditor",
                            Mode = EditorMode.EditWrite,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = 197,
                            MaxHeight = 197,
                            MaxVisibleCharacters = VMField.DescribeControl.DefnField.MaxLength
                        };

                        ctrlReturn = _froalaRichTextEditor;

                        // The too-many-characters message reads MaxVisibleCharacters, which the
                        // initializer above has already set. The capacity message reads
                        // DatabaseFieldCapacity from the editor itself.
                        _froalaRichTextEditor.LabelOverrides = new FroalaRichTextEditorLabels
                        {
                            CharacterCountLabel = VaultCrmCommonMessageManager.FormatCharacterCountMessage("${num_chars}"),
                            HyperlinkMenuEditLinkLabel = VaultCrmCommonMessageManager.EditLinkMessage,
                            HyperlinkMenuRemoveLinkLabel = VaultCrmCommonMessageManager.RemoveLinkMessage,
                            HyperlinkMenuOpenInBrowserLabel = VaultCrmCommonMessageManager.OpenInBrowserMessage,
                            HyperlinkPopupDisplayTextLabel = VaultCrmCommonMessageManager.DisplayTextMessage,
                            HyperlinkPopupUrlLabel = VaultCrmCommonMessageManager.UrlMessage,
                            HyperlinkPopupApplyLabel = CommonMessageManager.ApplyMessage,
                            BoldTooltipLabel = SeltaVo.Localization.VaultCrmCommonMessageManager.BoldMessage,
                            ItalicTooltipLabel = SeltaVo.Localization.VaultCrmCommonMessageManager.ItalicMessage,
                            UnderlineTooltipLabel = SeltaVo.Localization.VaultCrmCommonMessageManager.UnderlineMessage,
                            UnorderedListTooltipLabel = SeltaVo.Localization.VaultCrmCommonMessageManager.BulletedListMessage,
                            OrderedListTooltipLabel = SeltaVo.Localization.VaultCrmCommonMessageManager.NumberedListMessage,
                            IndentTooltipLabel = SeltaVo.Localization.VaultCrmCommonMessageManager.IndentMessage,
                            OutdentTooltipLabel = SeltaVo.Localization.VaultCrmCommonMessageManager.OutdentMessage,
                            HyperlinkTooltipLabel = SeltaVo.Localization.VaultCrmCommonMessageManager.InsertLinkMessage,
                            ExpandedViewTooltipLabel = SeltaVo.Localization.VaultCrmCommonMessageManager.ExpandedViewMessage,
                            TooManyCharactersErrorMessage = CommonMessageManager.FormatTooManyCharactersMessage(_froalaRichTextEditor.MaxVisibleCharacters.ToString()),
                            FieldCapacityExceededErrorMessage = VaultCrmCommonMessageManager.FormatMaxCharReachedMessage(
                                                                    VMField.DescribeControl.DefnField.Label,
                                                                    _froalaRichTextEditor.DatabaseFieldCapacity.ToString())
                        };

                        ctrlReturn.SetBinding(FroalaRichTextEditor.HtmlContentProperty, PageFieldBinding);

                        // Both handlers stay attached until FroalaRichTextEditor_CleanupCompleted
                        // removes them.
                        _froalaRichTextEditor.TelemetryReceived += FroalaRichTextEditor_TelemetryReceived;

                        _froalaRichTextEditor.ExpandRequested += FroalaRichTextEditor_ExpandRequested;

                        _logWrapper.Info($"Mapped field {VMField.DescribeControl.DefnField.Name} " +
                            $"(capacity: {VMField.DescribeControl.DefnField.MaxLength}) from " +
                            $"table {VMField.DescribeControl.ObjectName} of with ControlType.RichText to a " +
                            $"{ctrlReturn}");
                        break;
                    }

                    // These types have no dedicated control here and share the default plain text
                    // box.
                    case global::Metadata.ControlType.Picklist:
                    case global::Metadata.ControlType.MultiSelect:
                    case global::Metadata.ControlType.Dependent:
                    case global::Metadata.ControlType.Percent:
                    case global::Metadata.ControlType.MultiSelectPicklistQualifier:

                    default:
                    {
                        ctrlReturn = new TortenexTextBox();
                        ctrlReturn.SetBinding(TextBox.TextProperty, PageFieldBinding);

                        break;
                    }
                }
            }

            // Post-processing for every editable control, including those returned by ExtField.
            ctrlReturn.VerticalAlignment = VerticalAlignment.Top;
            // A rule-driven read-only state is bound only when the config supplied no enable
            // binding. IsEnabled then follows the negation of VMFields[name].ReadOnly.
            if (EnableBinding == null && VMField.DescribeControl.AddReadOnlyBecauseOfRule)
            {
                EnableBinding = new Binding()
                {

                    Path = new PropertyPath("VMFields[" + VMField.DescribeControl.DefnField.Name + "].ReadOnly"),
                    Converter = new BooleanNegationConverter()
                };
            }
            // Only Control subclasses expose IsEnabled, so other elements are left without the
            // enable binding.
            if (EnableBinding != null && ctrlReturn is Control)
            {
                ctrlReturn.SetBinding(Control.IsEnabledProperty, EnableBinding);
            }
            if (ctrlReturn is TortenexTextBox)
            {
                var tortenexCtrl = (TortenexTextBox)ctrlReturn;

                // A MaxLength of zero or less means no limit is applied and no counter is shown;
                // data-entry fields get the limit but never the counter.
                if (VMField.DescribeControl.DescribeField.DefnField.MaxLength > 0)
                {
                    tortenexCtrl.MaxLength = VMField.DescribeControl.DescribeField.DefnField.MaxLength;

                    if (!DataEntryField)
                    {
                        tortenexCtrl.IsCounterEnabled = true;
                    }
                }
            }
            else if (ctrlReturn is ListBox)
            {
                // The switch above creates no ListBox, ComboBox or RadioButton, so these branches
                // apply only to controls returned by ExtField; their styles are looked up in the
                // application resources by key.
                var tortenexCtrl = (ListBox)ctrlReturn;
                tortenexCtrl.ItemContainerStyle = (Style)Application.Current.Resources[StaticConstants.TortenexListBoxItemStyle];
                tortenexCtrl.Style = (Style)Application.Current.Resources[StaticConstants.TortenexListBox];
            }
            else if (ctrlReturn is ComboBox)
            {
                var tortenexCtrl = (ComboBox)ctrlReturn;
                tortenexCtrl.Style = (Style)Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle];
            }
            else if (ctrlReturn is CheckBox)
            {
                var tortenexCtrl = (CheckBox)ctrlReturn;
                tortenexCtrl.Style = (Style)Application.Current.Resources[StaticConstants.TortenexCheckBox];
            }
            else if (ctrlReturn is RadioButton)
            {
                var tortenexCtrl = (RadioButton)ctrlReturn;
                tortenexCtrl.Style = (Style)Application.Current.Resources[StaticConstants.TortenexRadioButton];
            }
            return ctrlReturn;
        }
        catch (Exception e)
        {
            // Any failure during creation is logged and turns into a null control, which
            // CreateControl passes on without wrapping.
            Logger.WriteException("createControlInstance", e);
            return null;
        }
    }

    private void FroalaRichTextEditor_ExpandRequested(object sender, EventArgs e)
    {
        // The popup needs the app's XamlRoot to be shown in a WinUI 3 window.
        var popup = new Popup
        {
            XamlRoot = App.XamlRoot,
        };

        // The expanded editor starts from the inline editor's mode, limit, labels and current
        // HTML. Its edits are copied back through ContentChanged, and its handlers are removed
        // when it reports cleanup.
        var container = new FroalaRichTextEditorContainer(popup)
        {
            Mode = _froalaRichTextEditor.Mode,
            MaxVisibleCharacters = _froalaRichTextEditor.MaxVisibleCharacters,
            LabelOverrides = _froalaRichTextEditor.LabelOverrides,
            HtmlContent = _froalaRichTextEditor.HtmlContent
        };

        container.ContentChanged += PopupContainer_ContentChanged;
        container.TelemetryReceived += PopupContainer_TelemetryReceived;
        container.CleanupCompleted += PopupContainer_CleanupCompleted;

        popup.Child = container;
        popup.IsOpen = true;
    }

    private void PopupContainer_ContentChanged(object sender, string newHtml)
    {
        // Each change in the popup overwrites the inline editor's HtmlContent, so the inline
        // editor mirrors the popup.
        _froalaRichTextEditor.HtmlContent = newHtml;
    }

    private void PopupContainer_CleanupCompleted(object sender, EventArgs e)
    {
        // The container detaches all three handlers from itself once its cleanup completes, so
        // this field no longer receives its events.
        var container = sender as FroalaRichTextEditorContainer;
        if (container is not null)
        {
            container.ContentChanged -= PopupContainer_ContentChanged;
            container.TelemetryReceived -= PopupContainer_TelemetryReceived;
            container.CleanupCompleted -= PopupContainer_CleanupCompleted;
        }
    }

    private void PopupContainer_TelemetryReceived(
        object sender, FroalaTelemetryEventArgs e)
    {
        // Popup telemetry goes to the same logger mapping as the inline editor's telemetry.
        FroalaRichTextEditor_TelemetryReceived(sender, e);
    }

    private void FroalaRichTextEditor_TelemetryReceived(
        object sender, FroalaTelemetryEventArgs e)
    {
        // Info, Warning and Error map to the matching log calls; any other level is ignored.
        switch (e.Level)
        {
            case FroalaTelemetryLogLevel.Info:
                _logWrapper.Info(e.Message);
                break;
            case FroalaTelemetryLogLevel.Warning:
                _logWrapper.Warn(e.Message);
                break;
            case FroalaTelemetryLogLevel.Error:
                _logWrapper.Error(e.Message);
                break;
        }
    }

    internal override FrameworkElement GetReadonlyTextControl(Binding textBinding = null, string text = null)
    {
        // Data-entry fields get a TextBox with the data-entry read-only style. A binding takes
        // precedence over literal text, and with neither the box stays empty.
        if (DataEntryField)
        {
            var readOnlyCtrl = new TextBox
            {
                Style = Application.Current.Resources["TortenexReadonlyTextBoxDataEntryStyle"] as Style
            };

            if (textBinding != null)
            {
                readOnlyCtrl.SetBinding(TextBox.TextProperty, textBinding);
            }
            else if (text != null)
            {
                readOnlyCtrl.Text = text;
            }

            return readOnlyCtrl;
        }
        else
        {
            FrameworkElement readOnlyCtrl = base.GetReadonlyTextControl(textBinding, text);
            // In edit mode a read-only text area gets the same minimum height as the editable one,
            // so switching states keeps the layout height.
            if (Parent.ParentPage.IsEditMode && VMField.DescribeControl.DescribeField.CtrlType == global::Metadata.ControlType.TextArea)
            {
                readOnlyCtrl.MinHeight = VMField.DescribeControl.DisplayLines * StandardLineHeight + StandardTextBoxVerticalPadding;
            }
            return readOnlyCtrl;
        }
    }

    public FrameworkElement CreateControlInstanceInReadOnlyMode()
    {
        // Create a new binding internally to avoid serializing the actual binding into dump file and
        // later failed to recover due to binding object isn't serializable.
        var internalBinding = new Binding();
        // Without a page binding the internal binding keeps no path. When one exists, only its
        // path, converter and parameter are copied, and the mode is always OneWay.
        if (PageFieldBinding != null)
        {
            internalBinding.Mode = BindingMode.OneWay;
            internalBinding.Path = PageFieldBinding.Path;
            internalBinding.Converter = PageFieldBinding.Converter;
            internalBinding.ConverterParameter = PageFieldBinding.ConverterParameter;
        }

        //handle checkbox in page
        if (VMField.DescribeControl.DescribeField.CtrlType == global::Metadata.ControlType.Checkbox)
        {
            // The checkbox is disabled and held in a left-aligned Border with the standard 20 line
            // height.
            var result = new CheckBox { Style = Application.Current.Resources["TortenexCheckBox"] as Style, IsEnabled = false, Padding = new Thickness(0), Margin = new Thickness(0) };
            result.SetBinding(ToggleButton.IsCheckedProperty, internalBinding);

            return new Border
            {
                Child = result,
                Height = StandardLineHeight,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left
            };
        }
        //handle yesno checkbox in page
        else if (VMField.DescribeControl.DescribeField.CtrlType == global::Metadata.ControlType.Bool)
        {
            // Same layout as the read-only checkbox, using the disabled YesNoCheckBox.
            var result = new YesNoCheckBox { IsEnabled = false, Padding = new Thickness(0), Margin = new Thickness(0) };
            result.SetBinding(YesNoCheckBox.IsCheckedProperty, internalBinding);

            return new Border
            {
                Child = result,
                Height = StandardLineHeight,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
            };
        }
        else if (VMField.DescribeControl.DescribeField.CtrlType == global::Metadata.ControlType.RichText)
        {
            _froalaRichTextEditor = new FroalaRichTextEditor
            {
                AssetsFolder = "FroalaRichTextEditor"
            };

            // On an edit page the editor uses EditRead with a fixed 197 height; elsewhere it uses
            // ViewOnly and has no fixed height.
            _froalaRichTextEditor.Mode = Parent.ParentPage.IsEditMode
                                            ? EditorMode.EditRead
                                            : EditorMode.ViewOnly;

            _froalaRichTextEditor.HorizontalAlignment = HorizontalAlignment.Stretch;
            _froalaRichTextEditor.VerticalAlignment = VerticalAlignment.Stretch;

            _froalaRichTextEditor.LabelOverrides = new FroalaRichTextEditorLabels
            {
                ExpandedViewTooltipLabel = VaultCrmCommonMessageManager.ExpandedViewMessage
            };

            if (_froalaRichTextEditor.Mode == EditorMode.EditRead)
            {
                _froalaRichTextEditor.Height = 197;
                _froalaRichTextEditor.MaxHeight = 197;
            }

            _froalaRichTextEditor.SetBinding(FroalaRichTextEditor.HtmlContentProperty, internalBinding);

            // These handlers are removed in FroalaRichTextEditor_CleanupCompleted, the same as for
            // the editable editor.
            _froalaRichTextEditor.TelemetryReceived += FroalaRichTextEditor_TelemetryReceived;

            _froalaRichTextEditor.ExpandRequested += FroalaRichTextEditor_ExpandRequested;

            _logWrapper.Info($"Mapped field {VMField.DescribeControl.DefnField.Name} " +
                $"(capacity: {VMField.DescribeControl.DefnField.MaxLength}) from " +
                $"table {VMField.DescribeControl.ObjectName} of with ControlType.RichText to a " +
                $"{_froalaRichTextEditor}");

            return _froalaRichTextEditor;
        }

        // The remaining types become an email link, a hyperlink from a formula value, or plain
        // read-only text, in that order of preference.
        DescribeField dField = VMField.DescribeControl.DescribeField;
        var vm = GetDataContext();

        const string accountObjectName = "account__v";
        const string addressObjectName = "address__v";
        const string eventAttendeeObjectName = "event_attendee__v";

        // An email link needs an ExternalLink field and permission to send email. The entry point
        // must be allowed for account detail, or the record must be an event attendee with the
        // medical event entry point allowed.
        if (VMField.DescribeControl.DescribeField.CtrlType == global::Metadata.ControlType.ExternalLink
            && ApprovedEmailUtils.IsAbleToSendEmail())
        {
            var entryPointAllowedToMail =
                ApprovedEmailUtils.IsEntryPointAllowed(ApprovedEmailEntryPoint.AccountDetail)
                || (vm?.Model?.SObjName == eventAttendeeObjectName && ApprovedEmailUtils.IsEntryPointAllowed(ApprovedEmailEntryPoint.MedicalEvent));
            if (entryPointAllowedToMail)
            {
                // A link is built only in view mode, with links enabled and a field definition
                // present; otherwise the field falls back to text.
                if (vm != null && vm.Model != null && vm.IsViewMode() && !vm.DisableLink && dField.DefnField != null)
                {
                    var accountId = string.Empty;

                    // An account record uses its own id. An event attendee uses its account__v
                    // value and also supplies its own id as the attendee id.
                    if (vm.Model.SObjName == accountObjectName)
                    {
                        accountId = vm.Model.id;
                    }

                    string eventAttendeeId = null;

                    if (vm.Model.SObjName == eventAttendeeObjectName)
                    {
                        eventAttendeeId = vm.Model.id;
                        accountId = ((MEventAttendee)vm.Model).account__v;
                    }

                    SObject sObject = null;

                    // if the account Id is empty, try to find the account through the parent object, e.g. fetch account id from address
                    if (string.IsNullOrEmpty(accountId))
                    {
                        // The ??= means the record is loaded at most once across the two fallback
                        // lookups. The direct fallback reads a field named account__v when the
                        // record's object defines one.
                        sObject ??= DataServiceUtils.GetObjectFromId(vm.Model.SObjName, vm.Model.id);

                        if (sObject != null && _metadataProvider.GetFieldDefn(sObject.SObjName, accountObjectName) != null)
                        {
                            accountId = sObject.GetValue(accountObjectName) as string;
                        }
                    }

                    // if the account Id is empty, try to find the account through the grandparent object, e.g. fetch the account id from address location
                    if (string.IsNullOrEmpty(accountId))
                    {
                        // The second fallback looks at the object's reference fields for parents
                        // that point to an account or that themselves define an account__v field.
                        sObject ??= DataServiceUtils.GetObjectFromId(vm.Model.SObjName, vm.Model.id);

                        if (sObject != null)
                        {
                            var parentObjectAndIdList = new List<Tuple<string, string>>();
                            DescribeObjectResult describeObjectResult = _metadataProvider.GetDescribeObjectResult(sObject.SObjName);

                            if (describeObjectResult != null)
                            {
                                foreach (Field field in describeObjectResult.Fields)
                                {
                                    // Only object-type fields with a reference target can lead to
                                    // a parent record.
                                    if (field.Type != global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Object ||
                                        string.IsNullOrEmpty(field.ReferenceTo))
                                    {
                                        continue;
                                    }

                                    // A reference straight to account is recorded with its value
                                    // as a ready account id.
                                    if (field.ReferenceTo == accountObjectName)
                                    {
                                        // if the parent object is account we can directly use it
                                        var value = sObject.GetValue(field.Name) as string;
                                        if (!string.IsNullOrEmpty(value))
                                        {
                                            parentObjectAndIdList.Add(new Tuple<string, string>(accountObjectName, value));
                                        }

                                        continue;
                                    }

                                    // for location, the size of the list will always be 0
                                    // because the address is the only parent of location and it doesn't have account field
                                    if (_metadataProvider.GetFieldDefn(field.ReferenceTo, accountObjectName) != null)
                                    {
                                        // if the parent object it not account but has account field like address
                                        // we need to load and cache the account(parent) id for navigation
                                        var value = sObject.GetValue(field.Name) as string;
                                        if (!string.IsNullOrEmpty(value))
                                        {
                                            parentObjectAndIdList.Add(new Tuple<string, string>(field.ReferenceTo, value));
                                        }
                                    }
                                }

                                // if only 1 potential grandparent-account is found we can cache it
                                // if multiple account list are found, we should let the user choose
                                // if none of the mentioned account list are found, we stop caching
                                if (parentObjectAndIdList.Count == 1)
                                {
                                    // For example, a single entry ("account__v", id) gives that id
                                    // directly. A single entry ("address__v", id) loads that
                                    // address with only its account__v field and uses that value.
                                    var parentObjectAndId = parentObjectAndIdList[0];
                                    if (parentObjectAndId.Item1 == accountObjectName)
                                    {
                                        accountId = parentObjectAndId.Item2;
                                    }
                                    else
                                    {
                                        SObject objectFromId = DataServiceUtils.GetObjectFromId(parentObjectAndId.Item1,
                                            parentObjectAndId.Item2,
                                            new List<string> { accountObjectName });
                                        // get account and cache
                                        if (objectFromId != null)
                                        {
                                            accountId = objectFromId.GetValue(accountObjectName) as string;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Without an account id no link is built, and the field continues to the
                    // formula and plain text fallbacks.
                    if (!string.IsNullOrEmpty(accountId))
                    {
                        // The tuple carries the account id, the field's current email value, and
                        // the attendee id, which is null for records other than event attendees.
                        string email = vm.GetValue(dField.DefnField.Name) as string;
                        var emailNavigationTuple = new Tuple<string, string, string>(accountId, email, eventAttendeeId);
                        var linkButton = new HyperlinkButton();
                        // Clicking the link runs NavigateToSendEmail with the tuple.
                        linkButton.Command = new RelayCommand<Tuple<string, string, string>>(NavigateToSendEmail);
                        linkButton.CommandParameter = emailNavigationTuple;
                        // same link style as email data contact info field
                        linkButton.Style = Application.Current.Resources["HyperlinkButtonStyle3"] as Style;
                        linkButton.SetBinding(ContentControl.ContentProperty, internalBinding);

                        // The link gets the same automation id as the editable control would.
                        AutomationProperties.SetAutomationId(linkButton, GetAutomationId());

                        return linkButton;
                    }
                }
            }
        }

        // A formula field whose value converts to a hyperlink is shown as a link; otherwise, or
        // when conversion fails, the plain read-only text is used.
        if (vm != null && dField.DefnField != null && dField.DefnField.FormulaField)
        {
            string value = vm.GetValue(dField.DefnField.Name) as string;
            FrameworkElement element = TryConvertToHyperlinkCtrl(value);
            if (element != null)
            {
                return element;
            }
        }

        return GetReadonlyTextControl(internalBinding);
    }

    /// <summary>
    /// Convert the hyperlink data to hyperlink control if it is an encoded link
    /// </summary>
    /// <param name="hyperlinkData"></param>
    /// <returns></returns>
    private FrameworkElement TryConvertToHyperlinkCtrl(string hyperlinkData)
    {
        try
        {
            // The themed Border is passed to the converter and becomes the wrapper around whatever
            // element it returns.
            var border = new Border();
            border.Background = Application.Current.Resources["ColorC"] as SolidColorBrush;
            border.Padding = (Thickness)Application.Current.Resources["TextControlThemePadding"];
            FrameworkElement element = ConvertToHyperlinkCtrl.Convert(hyperlinkData, border);
            if (element != null)
            {
                AutomationProperties.SetAutomationId(element, GetAutomationId());
                border.Child = element;
                return border;
            }

            // A null result from the converter or any exception, such as a missing resource on the
            // cast, yields null so the caller falls back to text.
            return null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    public FrameworkElement CreateRequiredControl(FrameworkElement ctrl)
    {
        if (ctrl == null)
        {
            return ctrl;
        }

        // Read-only Dependent fields get neither error bindings nor a required marker.
        if (VMField.DescribeControl.DescribeField.CtrlType == global::Metadata.ControlType.Dependent && VMField.ReadOnly)
        {
            return ctrl;
        }

        // Decided once and used twice: the invalid-state border goes on the bare control, and the
        // error list is added after any required wrapper so it sits below the whole field.
        bool addValidationBinding = ShouldAddErrorBindings();

        if (addValidationBinding)
        {
            AddErrorBorderBindings(ctrl);
        }

        // && binds tighter than ||, so there are three cases: editable and required; a dependent
        // picklist that the layout marks required and not read-only; or required by rule.
        if (!VMField.ReadOnly && VMField.IsRequired
            || VMField.DescribeControl.DefnField.DependentPicklist && VMField.DescribeControl.Required && !VMField.DescribeControl.ReadOnly
            || VMField.DescribeControl.AddRequiredBecauseOfRule)
        {
            // Create a control wrapper with the control and a required visualization
            var containerCtrl = new Grid();

            var requiredLine = new Microsoft.UI.Xaml.Shapes.Line()
            {
                Style = Application.Current.Resources["RequiredLine"] as Style
            };

            // Bind required line to IsRequired on the VMField
            var isRequiredBinding = new Binding
            {
                Path = new PropertyPath("VMFields[" + VMField.DescribeControl.DefnField.Name + "].IsRequired"),
                Converter = new BooleanToVisibilityConverter()
            };

            // The marker's visibility follows VMFields[name].IsRequired live, so it can hide while
            // the Grid wrapper stays in place.
            requiredLine.SetBinding(UIElement.VisibilityProperty, isRequiredBinding);
            containerCtrl.Children.Add(ctrl);
            containerCtrl.Children.Add(requiredLine);

            // A CKEditor control gets a fixed margin on its required line; other controls keep the
            // style's placement unless they are Bool or Checkbox.
            if (ctrl is TortenexCKEditorControl)
            {
                requiredLine.Margin = new Thickness(2, 55, 0, 15);
            }
            else
            {
                switch (VMField.DescribeControl.DescribeField.CtrlType)
                {
                    // For boolean controls the line moves outside the control into its own
                    // auto-width column on the left, and the control fills the star column.
                    case global::Metadata.ControlType.Bool:
                    case global::Metadata.ControlType.Checkbox:
                        requiredLine.Style = Application.Current.Resources["OutsideControlRequiredLine"] as Style;

                        containerCtrl.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                        containerCtrl.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                        Grid.SetColumn(requiredLine, 0);
                        Grid.SetColumn(ctrl, 1);

                        break;
                }
            }

            ctrl = containerCtrl;
        }

        if (addValidationBinding)
        {
            ctrl = AddErrorTextBlocks(ctrl);
        }

        return ctrl;
    }

    public virtual bool ShouldAddErrorBindings()
    {
        // Editable fields always get error bindings. Read-only fields get them only when at least
        // one validation rule exists for this object and field. SkipRequired suppresses both
        // cases.
        return !SkipRequired && (!VMField.ReadOnly || SeltaVo.Repository.RepoValidationRules.GetValidationRules(
            VMField.DescribeControl.Parent.ParentPage.ObjectName,
            VMField.DescribeControl.DefnField.Name).Count > 0);
    }

    public virtual void AddErrorBorderBindings(FrameworkElement ctrl)
    {
        var inputControl = ctrl;

        // For date pickers the invalid state goes on the inner DateTimeButton rather than on the
        // picker.
        if (ctrl is TortenexDateTimePicker dateTimePickerControl)
        {
            inputControl = dateTimePickerControl.DateTimeButton;
        }

        string fieldErrorPath = $"FieldErrors[{VMField.DescribeControl.DefnField.Name}].Count";
        var fieldErrorBinding = new PropertyPath(fieldErrorPath);

        // IsInvalid follows the count of this field's entries in FieldErrors, converted by the
        // ZeroCountToBoolean application resource.
        inputControl.SetBinding(
            ValidationStateManager.IsInvalidProperty,
            new Binding
            {
                Path = fieldErrorBinding,
                Mode = BindingMode.OneWay,
                Converter = Application.Current.Resources["ZeroCountToBoolean"] as ZeroCountToBoolean
            });
    }

    public FrameworkElement AddErrorTextBlocks(FrameworkElement ctrl)
    {
        var stackPanel = new StackPanel()
        {
            Children = { ctrl }
        };

        // The error list is stacked under the control and shows each entry of FieldErrors[name]
        // with the shared item template.
        var errorListView = new ItemsRepeater
        {
            Margin = new Thickness(0, 4, 0, 0),
            ItemTemplate = (DataTemplate)Application.Current.Resources["FieldErrorItemDataTemplate"]
        };

        string fieldErrorPath = $"FieldErrors[{VMField.DescribeControl.DefnField.Name}]";
        var fieldErrorBinding = new PropertyPath(fieldErrorPath);

        errorListView.SetBinding(
            ItemsRepeater.ItemsSourceProperty,
            new Binding { Path = fieldErrorBinding, Mode = BindingMode.OneWay });

        var fieldErrorVisibilityPath = $"{fieldErrorPath}.Count";
        var countBinding = new PropertyPath(fieldErrorVisibilityPath);
        // The list's visibility follows the same error count through the CountToVisibility
        // resource.
        errorListView.SetBinding(UIElement.VisibilityProperty, new Binding
        {
            Path = countBinding,
            Converter = Application.Current.Resources["CountToVisibility"] as CountToVisibility,
            Mode = BindingMode.OneWay
        });

        stackPanel.Children.Add(errorListView);

        return stackPanel;
    }

    protected virtual void Controller_SelectionChanged(object sender, RoutedEventArgs e)
    {
        // The reset runs before IsNew is cleared, so the first change is passed as new.
        updateControlledFields();
        IsNew = false;
    }

    protected void updateControlledFields()
    {
        VMBase vmBase = this.GetDataContext();

        if (vmBase != null)
        {
            // Each controlled field has its picklist values reset on the view model; without a
            // data context nothing happens.
            foreach (Field field in VMField.DescribeControl.DescribeField.ControlledFields)
            {
                vmBase.ResetPicklistValues(field, this.IsNew);
            }
        }
    }

    public override void Cleanup()
    {
        if (VMField != null)
        {
            VMField.Cleanup();
        }

        if (_ctrlCheckBox != null)
        {
            _ctrlCheckBox.Click -= Controller_SelectionChanged;
        }

        if (_yesNoCheckBox != null)
        {
            _yesNoCheckBox.SelectionChanged -= Controller_SelectionChanged;
        }

        // Editor cleanup is started without waiting. Its handlers are removed and the reference
        // cleared only when CleanupCompleted fires.
        if (_froalaRichTextEditor is not null)
        {
            _froalaRichTextEditor.CleanupCompleted += FroalaRichTextEditor_CleanupCompleted;
            _ = _froalaRichTextEditor.CleanupAsync();
        }
    }

    private void FroalaRichTextEditor_CleanupCompleted(object sender, EventArgs e)
    {
        // The handler detaches itself first, along with the telemetry and expand handlers, before
        // dropping the editor reference.
        _froalaRichTextEditor.CleanupCompleted -= FroalaRichTextEditor_CleanupCompleted;
        _froalaRichTextEditor.TelemetryReceived -= FroalaRichTextEditor_TelemetryReceived;
        _froalaRichTextEditor.ExpandRequested -= FroalaRichTextEditor_ExpandRequested;

        _froalaRichTextEditor = null;
    }

    internal override VMField GetVMField()
    {
        return VMField;
    }

    internal override List<VMField> GetVMFields()
    {
        // The list holds the single VMField, or is empty when it is null.
        if (VMField != null)
        {
            return new List<VMField> { VMField };
        }
        else
        {
            return new List<VMField>();
        }
    }

    internal override DescribeBaseConfig GetDescribe()
    {
        return VMField.DescribeControl;
    }

    public virtual void SetBindingConverterParamter()
    {
        // Only a VMSourceToViewTarget converter gets a parameter. It carries this VMField and the
        // data context as it is at the time of the call.
        if (PageFieldBinding != null && PageFieldBinding.Converter != null && PageFieldBinding.Converter is VMSourceToViewTarget)
        {
            PageFieldBinding.ConverterParameter = new VMSourceToViewTargetParameter
            {
                VMField = VMField,
                VMObject = GetDataContext()
            };
        }
    }

    internal override void InitPageField(TortenexSection section)
    {
        // The base initialization runs first; nothing more is done without a VMField or a section.
        base.InitPageField(section);

        if ((this.VMField == null) || (section == null))
        {
            return;
        }

        VMBase vm = this.GetDataContext();

        string objectName = section.DescribeSection.ParentPage.ObjectName;

        // Adjustment happens only for fields with a DCR definition, or for fields on the account,
        // address or child account objects.
        if ((this.VMField.DCRFieldTypeDefn != null) || (objectName == "account__v" || objectName == "address__v" || objectName == "child_account__v"))
        {
            if (section.ParentPage.VMState == SeltaVo.Metadata.eObjectState.Edit)
            {
                // On account and address, CanUpdatePublic mode drops the DCR definition, so the
                // field follows the normal permission rules below.
                if (objectName == "account__v" || objectName == "address__v")
                {
                    // Disable DCR fields
                    if (vm.RecordTypeManageMode == RTManageMode.CanUpdatePublic)
                    {
                        VMField.DCRFieldTypeDefn = null;
                    }
                }

                // On child accounts, the child_account__v field itself loses DCR and becomes
                // read-only. parent_account__v loses DCR when the provider reports a master-detail
                // parent.
                if (objectName == "child_account__v" && this.VMField.DCRFieldTypeDefn != null)
                {
                    if (VMField.DescribeControl.DefnField.Name == "child_account__v")
                    {
                        VMField.DCRFieldTypeDefn = null;
                        VMField.InitReadOnly = VMField.ReadOnly = true;
                    }
                    else if (VMField.DescribeControl.DefnField.Name == "parent_account__v"
                                        && _metadataProvider.IsParentFieldMasterDetail)
                    {
                        VMField.DCRFieldTypeDefn = null;
                    }
                }

                // Without update permission: no DCR makes the field read-only, except dynamic
                // attribute fields; Plan makes it editable; NewPlanCreatedByCurrentUser makes it
                // editable and required but leaves InitReadOnly alone; any other DCR type makes it
                // read-only.
                if (!_metadataProvider.CanUpdate(objectName))
                {
                    if (this.VMField.DCRFieldTypeDefn == null)    // If there is no DCR info - object is read only - set to read only
                    {
                        if (VMField.DescribeControl == null || !(VMField.DescribeControl is Metadata.Account.DescribeDynamicAttributeField))
                        {
                            VMField.InitReadOnly = VMField.ReadOnly = true;
                        }
                    }
                    else if (VMField.DCRFieldTypeDefn.DCRFieldType == DCRFieldType.Plan)  // Not Editable but can be changed through DCR
                    {
                        VMField.InitReadOnly = VMField.ReadOnly = false;
                        if (PageFieldBinding != null)
                        {
                            // A field made editable must also write back, so the binding mode is
                            // switched to TwoWay here and in the branches below.
                            PageFieldBinding.Mode = BindingMode.TwoWay;
                        }
                    }
                    else if (VMField.DCRFieldTypeDefn.DCRFieldType == DCRFieldType.NewPlanCreatedByCurrentUser)
                    {
                        VMField.ReadOnly = false;
                        if (PageFieldBinding != null)
                        {
                            PageFieldBinding.Mode = BindingMode.TwoWay;
                        }
                        // Should be required so DCR is created.
                        VMField.IsRequired = true;
                    }
                    else // Read Only can't change through DCR
                    {
                        VMField.InitReadOnly = VMField.ReadOnly = true;
                    }
                }
                else
                {
                    if (this.VMField.DCRFieldTypeDefn != null)
                    {
                        // With update permission, a read-only field of type ReadOnlyOrCal or
                        // Address becomes editable only if its definition is Editable; otherwise
                        // its DCR definition is dropped and it stays read-only.
                        if (VMField.ReadOnly && (VMField.DCRFieldTypeDefn.DCRFieldType == DCRFieldType.ReadOnlyOrCal
                            || VMField.DCRFieldTypeDefn.DCRFieldType == DCRFieldType.Address))
                        {
                            // Ensure this field is Editable
                            if (VMField.DescribeControl != null &&
                                VMField.DescribeControl.DefnField != null &&
                                VMField.DescribeControl.DefnField.Editable)
                            {
                                if (PageFieldBinding != null)
                                {
                                    PageFieldBinding.Mode = BindingMode.TwoWay;
                                }
                                // This field can be changed through DCR
                                VMField.ReadOnly = false;

                                // If this is an address, it should be required so DCR is created.
                                if (VMField.DCRFieldTypeDefn.DCRFieldType == DCRFieldType.Address)
                                {
                                    VMField.IsRequired = true;
                                }
                            }
                            else
                            {
                                // Not Editable, can't change through DCR
                                VMField.DCRFieldTypeDefn = null;
                            }
                        }
                        else
                        {
                            // Any other DCR field becomes editable; Address and
                            // NewPlanCreatedByCurrentUser types are also made required.
                            VMField.InitReadOnly = VMField.ReadOnly = false;
                            if (PageFieldBinding != null)
                            {
                                PageFieldBinding.Mode = BindingMode.TwoWay;
                            }

                            // If read only or only can be created through DCR, this field should be required so DCR is created 
                            if (VMField.DCRFieldTypeDefn.DCRFieldType == DCRFieldType.Address || VMField.DCRFieldTypeDefn.DCRFieldType == DCRFieldType.NewPlanCreatedByCurrentUser)
                            {
                                VMField.IsRequired = true;
                            }
                        }
                    }
                }
            }
            else if (section.ParentPage.VMState == SeltaVo.Metadata.eObjectState.New)
            {
                // Record type mode counts as create mode only with a view model in CanUpdatePublic
                // or CanCreate mode.
                var isCreateRecordTypeMode = vm != null
                    && (vm.RecordTypeManageMode == RTManageMode.CanUpdatePublic
                    || vm.RecordTypeManageMode == RTManageMode.CanCreate);

                // If the object can be created directly in that mode, DCR is dropped and the field
                // keeps its normal state.
                if (_metadataProvider.CanCreate(objectName) && isCreateRecordTypeMode)
                {
                    VMField.DCRFieldTypeDefn = null;
                }
                else if (this.VMField.DCRFieldTypeDefn != null)
                {
                    //If we can create and DCR info - allow editing of fields
                    bool enableObjectTypePicklist = objectName == "account__v"
                        && VMField.DescribeControl?.DescribeField?.DefnField?.Name == "object_type__v";

                    // Otherwise DCR fields become editable, except that account's object_type__v
                    // keeps its current ReadOnly while InitReadOnly is still cleared.
                    VMField.InitReadOnly = false;
                    if (!enableObjectTypePicklist)
                    {
                        VMField.ReadOnly = false;
                    }

                    if (PageFieldBinding != null)
                    {
                        PageFieldBinding.Mode = BindingMode.TwoWay;
                    }

                    if (VMField.DCRFieldTypeDefn.DCRFieldType == DCRFieldType.Address || VMField.DCRFieldTypeDefn.DCRFieldType == DCRFieldType.NewPlanCreatedByCurrentUser)
                    {
                        VMField.IsRequired = true;
                    }
                }
            }
        }

        if (this.VMField.DCRFieldTypeDefn != null && this.VMField.DescribeControl.DefnField.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Object && vm != null)
        {
            // Object-type DCR fields look up network mappings by field, object, person flag and
            // the login user's country. Only a single match is attached; zero or several leave the
            // mapping unchanged.
            List<MNetworkFieldMapping> networkFieldMappings = RepoNetwork.GetCRMFieldMappings(VMField.DescribeControl.DefnField.Name, vm.SObjectName, vm.IsPerson(), MUser.LoginUser.country_code__v);
            if (networkFieldMappings.Count == 1)
            {
                this.VMField.DCRFieldTypeDefn.NetworkFieldMapping = networkFieldMappings[0];
            }
        }
    }

    internal override DCRInfo CreateDCRInfo()
    {
        if (VMField == null)
        {
            return null;
        }

        // When the controlling field is in VMFields, only its read-only state is checked and the
        // field's own ReadOnly is ignored. When it is not, or there is none, the field's own
        // ReadOnly decides.
        if (!string.IsNullOrEmpty(VMField.DescribeControl.DefnField.ControllingField))
        {
            if (GetDataContext().VMFields.ContainsKey(VMField.DescribeControl.DefnField.ControllingField))
            {
                if (GetDataContext().VMFields[VMField.DescribeControl.DefnField.ControllingField].ReadOnly)
                {
                    return null;
                }
            }
            else if (VMField.ReadOnly)
            {
                return null;
            }
        }
        else if (VMField.ReadOnly)
        {
            return null;
        }

        string fieldName = VMField.DescribeControl.GetFieldName();
        DCRFieldType dcrType = VMField.GetDCRFieldType();
        // A field whose DCR type is None gets no info.
        if (dcrType == DCRFieldType.None)
        {
            return null;
        }

        VMBase vmBase = GetDataContext();

        // The data context must implement IVMBaseDCR and have a model.
        if ((vmBase == null) || (vmBase.Model == null) || !(vmBase is IVMBaseDCR))
        {
            return null;
        }

        IVMBaseDCR vmBaseDCR = (IVMBaseDCR)vmBase;

        // The model's current value is stored as BeforeChangeValue each time this info is built,
        // which happens whenever CreateLabel runs.
        VMField.BeforeChangeValue = vmBase.Model.GetValue(fieldName);

        // The pending flag comes from the view model; the last argument is false, which
        // distinguishes this from the pending-only info.
        return new DCRInfo(vmBaseDCR.HasPendingDRC(fieldName), dcrType, false);
    }

    internal override DCRInfo CreatePendingDCRInfo()
    {
        if (VMField == null)
        {
            return null;
        }

        string fieldName = VMField.DescribeControl.GetFieldName();
        VMBase vmBase = GetDataContext();
        // Unlike CreateDCRInfo, this checks neither ReadOnly nor a None type; it returns info only
        // when a change is pending.
        DCRFieldType dcrType = VMField.GetDCRFieldType();

        if (vmBase is IVMBaseDCR vmBaseDCR)
        {
            if (vmBaseDCR.HasPendingDRC(fieldName))
            {
                return new DCRInfo(true, dcrType, true);
            }
        }

        return null;
    }

    private void NavigateToSendEmail(Tuple<string, string, string> parameters)
    {
        // Item1 is the account id, Item2 the email and Item3 the attendee id; nothing happens
        // without an account id or when the account cannot be loaded.
        if (parameters == null || string.IsNullOrEmpty(parameters.Item1))
        {
            return;
        }

        var account = DataServiceUtils.GetObjectFromId(
            "account__v",
            parameters.Item1) as MAccount;
        if (account == null)
        {
            return;
        }

        // if there is no related attendee from there is no info about attendee. defaulting to the existing flow.
        if (string.IsNullOrEmpty(parameters.Item3))
        {
            var emailInfo = new AccountEmailInfo(account, true);
            // The email is matched by exact string; with no match the info keeps its own default
            // selection.
            var selectedEmail = emailInfo?.Emails?.FirstOrDefault(x => x.Email == parameters.Item2);

            if (selectedEmail != null)
            {
                emailInfo.SelectedEmail = selectedEmail;
            }
            ApprovedEmailUtils.ToApprovedEmailPage(
                new List<AccountEmailInfo> { emailInfo },
                new ApprovedEmailEntryModule(entryPoint: ApprovedEmailEntryPoint.AccountDetail),
                createMailForSharing: true);
        }
        else
        {
            // With an attendee id, sending goes through the event attendee flow for that attendee
            // and account.
            var eventAttedeeSendEmail = new EventAttedeneeSendEmail(parameters.Item3, account);
            eventAttedeeSendEmail.ToApprovedEmailPage();
        }
    }

    public string GetControllingFieldValue()
    {
        // This is null until one of the controlled-field methods has created a behavior.
        return _controlledFieldBehavior?.ControllingFieldValue;
    }

    private FrameworkElement AddControlledFieldElement(FrameworkElement ctrl)
    {
        DescribeFieldConfig controllingFieldConfig = VMField.DescribeControl.ControllingField;

        // Without a controlling field that has a bind property, the control is returned unwrapped.
        if (controllingFieldConfig?.BindProperty == null)
        {
            return ctrl;
        }

        // Create control wrapper control
        var contentCtrl = new ContentControl()
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Content = ctrl
        };

        // We need the enable/disable on control wrapper in order to avoid UWP bug where
        // the control can be given keyboard focus even when disabled if it is a child control
        if (VMField.DescribeControl.GetFieldName().EndsWith("__c"))
        {
            // IsEnabled follows the controlling field's value through StringToBoolean.
            contentCtrl.SetBinding(Control.IsEnabledProperty, new Binding
            {
                Path = new PropertyPath(controllingFieldConfig.BindProperty),
                Mode = BindingMode.OneWay,
                Converter = new StringToBoolean()
            });

            // Add a controller control behavior GetBindingConverter
            _controlledFieldBehavior = new ControlledFieldBehavior();

            // The behavior receives the controlling value one way and the controlled value two
            // way. Both paths resolve against the wrapper's DataContext once the behavior is
            // attached.
            BindingOperations.SetBinding(
                _controlledFieldBehavior,
                ControlledFieldBehavior.ControllingFieldValueProperty,
                new Binding
                {
                    Path = new PropertyPath(controllingFieldConfig.BindProperty),
                    Mode = BindingMode.OneWay
                });

            BindingOperations.SetBinding(
                _controlledFieldBehavior,
                ControlledFieldBehavior.ControlledFieldValueProperty,
                new Binding
                {
                    Path = new PropertyPath(VMField.DescribeControl.BindProperty),
                    Mode = BindingMode.TwoWay
                });

            Interaction.GetBehaviors(contentCtrl).Add(_controlledFieldBehavior);
        }

        return contentCtrl;
    }

    private FrameworkElement AddCriteriaRelationshipControlledFieldElement(FrameworkElement ctrl)
    {
        // Applies only when the describe field names a criteria relationship controlling field and
        // no behavior exists yet.
        string controllingFieldName = VMField.DescribeControl.DescribeField.CriteriaRelationshipControllingField?.Name;

        if (controllingFieldName.IsNothing() || _controlledFieldBehavior != null)
        {
            return ctrl;
        }

        //Find describe field config by controlling field name
        DescribeFieldConfig controllingFieldConfig = VMField.DescribeControl.Parent.ParentPage
            .VSections
            .SelectMany(f => f.PageFields)
            .FirstOrDefault(t => t.GetFieldName() == controllingFieldName && t is DescribeFieldConfig) as DescribeFieldConfig;

        // A missing config or an empty bind property leaves the control unwrapped.
        if (controllingFieldConfig == null || controllingFieldConfig.BindProperty.IsNothing())
        {
            return ctrl;
        }

        // Create control wrapper control
        var contentCtrl = new ContentControl()
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Content = ctrl
        };

        // We need the enable/disable on control wrapper in order to avoid UWP bug where
        // the control can be given keyboard focus even when disabled if it is a child control
        contentCtrl.SetBinding(Control.IsEnabledProperty, new Binding
        {
            Path = new PropertyPath(controllingFieldConfig.BindProperty),
            Mode = BindingMode.OneWay,
            Converter = new StringToBoolean()
        });

        // Add a controller control behavior GetBindingConverter
        _controlledFieldBehavior = new ControlledFieldBehavior();

        // Unlike AddControlledFieldElement, the behavior here is attached regardless of the field
        // name's suffix.
        BindingOperations.SetBinding(
            _controlledFieldBehavior,
            ControlledFieldBehavior.ControllingFieldValueProperty,
            new Binding
            {
                Path = new PropertyPath(controllingFieldConfig.BindProperty),
                Mode = BindingMode.OneWay
            });

        BindingOperations.SetBinding(
            _controlledFieldBehavior,
            ControlledFieldBehavior.ControlledFieldValueProperty,
            new Binding
            {
                Path = new PropertyPath(VMField.DescribeControl.BindProperty),
                Mode = BindingMode.TwoWay
            });

        Interaction.GetBehaviors(contentCtrl).Add(_controlledFieldBehavior);
        return contentCtrl;
    }

    /// <summary>
    /// Thickness is a value type, so each use gets a copy of these shared values.
    /// </summary>
    internal static readonly Thickness Thickness0 = new Thickness(0);
    internal static readonly Thickness Thickness0_0_1_1 = new Thickness(0, 0, 1, 1);
    internal static readonly Thickness Thickness0_0_0_1 = new Thickness(0, 0, 0, 1);
    internal static readonly Thickness Thickness5_0 = new Thickness(5, 0, 5, 0);
    internal static readonly Thickness Thickness2_0_0_0 = new Thickness(2, 0, 0, 0);
    internal static readonly Thickness Thickness2_0_2_0 = new Thickness(2, 0, 2, 0);
    internal static readonly Thickness Thickness10_0_0_0 = new Thickness(10, 0, 0, 0);
    internal static readonly Thickness Thickness0_10_0_0 = new Thickness(0, 10, 0, 0);
    internal static readonly Thickness Thickness0_5_0_0 = new Thickness(0, 5, 0, 0);
    internal static readonly Thickness Thickness15 = new Thickness(15);

    internal static readonly FontFamily FontSegoeUI = new FontFamily("Segoe UI Symbol");
    internal static readonly FontFamily FontCalibri = new FontFamily("Calibri");

    /// <summary>
    /// These brushes and the font families above are single instances shared by every page field.
    /// </summary>
    internal static readonly Brush BrushRed = new SolidColorBrush(Colors.Red);
    internal static readonly Brush BrushGreen = new SolidColorBrush(Colors.Green);
    internal static readonly Brush BrushYellow = new SolidColorBrush(Colors.Yellow);

    /// <summary>
    /// Read from the application resources when the type's static fields initialize, so an
    /// "ElevenPT" resource holding a double must already be loaded or the type fails to initialize.
    /// </summary>
    internal static readonly double FontSizeElevenPT = (double)Application.Current.Resources["ElevenPT"];
}
