/*
 * Describes one object field for display. It picks a control type from the field's type and flags,
 * and it builds a "Dependent on" caption from either a controlling field or a chain of VQL
 * relationship criteria. For checkbox and picklist controls it also collects the object fields
 * that name this field as their controller. Binding paths are set in the related-list constructor,
 * or later by SetDataBinding, which tries a model property, then a view-model property, then the
 * model's custom field dictionary. GetText converts the view model's value for display in the
 * current culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using AutoMapper;
using CommonServiceLocator;
using SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.CLM;
using SeltaVo.Model.Network;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Converter;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.Network;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.Metadata;

internal class DescribeField : IDataControl
{
    /// <summary>
    /// A text field whose MaxLength is above this value becomes a text area. For example, 255 gives
    /// a text area and 128 stays a text box.
    /// </summary>
    private const int MaxTextFieldLength = 128;
    internal string ParentObjectName { get; }
    internal Field DefnField { get; }
    internal string BindProperty { get; set; }
    internal string ItemsSourceBinding { get; set; }
    internal IReadOnlyList<Field> ControlledFields => _controlledFields;

    public string ControllerField { get; }
    public Field CriteriaRelationshipControllingField { get; }

    public string HelpText { get; }
    internal global::Metadata.ControlType CtrlType { get; set; }

    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
    private readonly IViewModelBuilder _viewModelBuider = ServiceLocator.Current.GetInstance<IViewModelBuilder>();
    private readonly List<Field> _controlledFields = new();

    public DescribeField()
    {
    }

    public DescribeField(Field defnField, DescribeSectionConfig sectionCtrl)
    {
        DefnField = defnField;
        // When there is no section or page, an empty string is used, so later lookups by object
        // name still receive a value.
        ParentObjectName = sectionCtrl?.ParentPage?.ObjectName ?? string.Empty;
        HelpText = DefnField.HelpContent;
        // Must come after ParentObjectName is set, because the rich text case checks that name
        // against the Froala exclusion list.
        InitControlType();

        if (DefnField.ControllingField.IsSomething())
        {
            var controllingFieldDefn = _metadataProvider.GetFieldDefn(ParentObjectName, DefnField.ControllingField);
            // The caption uses the controlling field's label, or its API name when no definition
            // is found.
            ControllerField = MessageManager.getMessageCatalogWithDefault("DEPENDENT_INFO",
                "Common", "Dependent on",
                controllingFieldDefn != null ? controllingFieldDefn.Label : DefnField.ControllingField);
        }
        else
        {
            // Only fields without a controlling field try the criteria chain. The first link in
            // the chain becomes CriteriaRelationshipControllingField, and each label in the chain
            // becomes one caption line, joined by newlines.
            var (dynamicControllingField, dynamicLabels) = TryGetVqlDynamicReferenceLink(defnField.Name, ParentObjectName);
            if (dynamicControllingField != null)
            {
                CriteriaRelationshipControllingField = dynamicControllingField;
                var dynamicLabelsMessage = dynamicLabels.Select(fd => MessageManager.getMessageCatalogWithDefault("DEPENDENT_INFO",
                    "Common", "Dependent on", fd));
                ControllerField = string.Join("\n", dynamicLabelsMessage);
            }
        }

        // Only checkbox, boolean picklist and single picklist controls collect dependents. For
        // those, every field of the page object is scanned for a ControllingField equal to this
        // field's name.
        if (CtrlType is global::Metadata.ControlType.CheckBoxControl
            or global::Metadata.ControlType.BooleanPickListControl
            or global::Metadata.ControlType.PickListControl)
        {
            if (sectionCtrl != null)
            {
                foreach (var objField in _metadataProvider.GetObjectFields(sectionCtrl.ParentPage.ObjectName))
                {
                    if (!String.IsNullOrEmpty(objField.ControllingField) &&
                        objField.ControllingField.Equals(DefnField.Name))
                    {
                        _controlledFields.Add(objField);
                    }
                }
            }
        }
    }
    
    private (Field ControllingField, List<string> LabelsTrail)
        TryGetVqlDynamicReferenceLink(string fieldName, string objectName)
    {
        List<string> labels = new List<string>();
        string nextField = fieldName;
        Field firstNonEmptyControllingField = null;

        // Walks from the field to the field its criteria reference, then onward from that one. The
        // walk stops when no reference is found, the referenced field has no definition, or a
        // label repeats. Example: a→b→c→b gives the labels of b and c, with b as the controlling
        // field.
        while (nextField.IsSomething())
        {
            string controllingDynamicFieldName = VqlDynamicReferenceField(nextField, objectName);
            if (!controllingDynamicFieldName.IsSomething()) break;

            var controllingFieldDefn =
                _metadataProvider.GetFieldDefn(objectName, controllingDynamicFieldName);
            if (controllingFieldDefn == null) break;

            // Only the first hop is kept as the controlling field; later hops only add labels.
            firstNonEmptyControllingField ??= controllingFieldDefn;

            var label = controllingFieldDefn.Label.IsSomething()
                ? controllingFieldDefn.Label
                : controllingDynamicFieldName;

            // Repeats are detected by label, so two different fields that share a label also end
            // the walk.
            if (labels.Contains(label))
            {
                // Avoid infinite loops
                nextField = string.Empty; 
                break;
            }

            labels.Add(label);
            nextField = controllingDynamicFieldName;
        }

        return (firstNonEmptyControllingField, labels);
    }

    private String VqlDynamicReferenceField(String fieldName, String objectName)
    {
        // Objects listed in FilterInValidParentObjects never give a criteria link.
        if (SearchLayoutUtils.FilterInValidParentObjects.Contains(objectName))
        {
            return string.Empty;
        }

        string sourceCriteriaVql = _metadataProvider.GetFieldRelationshipCriteria(fieldName, objectName);

        if (sourceCriteriaVql.IsNothing())
        {
            return String.Empty;
        }

        // Captures the first identifier after "{{this." in the criteria. For example,
        // "{{this.account_address__vr}}" captures account_address__vr.
        const string regexPattern = @"\{\{this\.([a-zA-Z0-9_\-]+)";

        Match match = Regex.Match(sourceCriteriaVql, regexPattern);
        // With no match the result is an empty string, and the caller's walk stops.
        string captured = match.Success ? match.Groups[1].Value.Trim() : string.Empty;

        if (captured.EndsWith("__vr") || captured.EndsWith("__cr") || captured.EndsWith("__sysr"))
        {
            // remove 'r' off the end so that the object field is returned instead
            // account_address__vr -> account_address__v
            captured = captured[..^1];
        }

        return captured;
    }


    public DescribeField(Field field, DescribeRelatedListConfig rl, bool viewMode)
    {
        DefnField = field;

        InitControlType();

        // A reference field binds through the References dictionary, keyed by outbound
        // relationship name. The property shown depends on the target: CaseNumber for Case,
        // formatted_name__v for account__v, DisplayName for anything else. Other fields bind to a
        // native model property of the related-list object when one exists, and otherwise to
        // CustomFields.
        if (!String.IsNullOrEmpty(field.ReferenceTo))
        {
            this.BindProperty = field.ReferenceTo switch
            {
                "Case" => $"References[{field.RelationshipOutboundName}].CaseNumber",
                "account__v" =>
                    $"References[{field.RelationshipOutboundName}].formatted_name__v",
                _ => $"References[{field.RelationshipOutboundName}].DisplayName",
            };
        }
        else if (SObjectBuilder.GetModelType(rl.ObjectName).GetRuntimeProperty(this.DefnField.Name) is not null)
            this.BindProperty = this.DefnField.Name;
        else
            this.BindProperty = $"CustomFields[{this.DefnField.Name}]";

        // Outside view mode the path gets the "Model." prefix, so CustomFields[x] becomes
        // Model.CustomFields[x].
        if (!viewMode)
            this.BindProperty = "Model." + this.BindProperty;
    }


    private void InitControlType()
    {
        // Boolean fields split on the CheckBox flag, picklists on Multivalue, and object fields on
        // whether ReferenceTo is empty.
        switch (DefnField.Type)
        {
            case FieldType.Number:
                this.CtrlType = global::Metadata.ControlType.NumberControl;
                break;
            case FieldType.Date:
                this.CtrlType = global::Metadata.ControlType.DateControl;
                break;
            case FieldType.DateTime:
                this.CtrlType = global::Metadata.ControlType.DateTimeControl;
                break;
            case FieldType.Boolean:
                this.CtrlType = DefnField.CheckBox ? global::Metadata.ControlType.CheckBoxControl : global::Metadata.ControlType.BooleanPickListControl;
                break;
            case FieldType.Picklist:
                this.CtrlType = DefnField.Multivalue ? global::Metadata.ControlType.PickListMultiComponent : global::Metadata.ControlType.PickListControl;
                break;
            case FieldType.Object:
                this.CtrlType = String.IsNullOrEmpty(DefnField.ReferenceTo)
                    ? global::Metadata.ControlType.TextControl
                    : global::Metadata.ControlType.ObjectAutoCompleteControl;
                break;
            case FieldType.LongText:
                this.CtrlType = global::Metadata.ControlType.TextAreaControl;
                break;
            case FieldType.RichText:
                var isFroalaRichTextEditorDisabled = ConstantsAPI.ObjectsExcludedFromFroalaRichTextEditor.Contains(ParentObjectName);
                this.CtrlType = isFroalaRichTextEditorDisabled
                    ? global::Metadata.ControlType.TextAreaControl
                    : global::Metadata.ControlType.FroalaTextAreaComponent;
                break;
            default:
                // These checks run in order: URL, email, time-only, then length. A URL field
                // longer than 128 therefore still gets a link control.
                this.CtrlType = DefnField.IsUrl
                    ? global::Metadata.ControlType.LinkControl
                    : DefnField.IsEmail
                        ? global::Metadata.ControlType.MailControl
                        : DefnField.IsTimeOnly
                            ? global::Metadata.ControlType.TimeControl
                            : DefnField.MaxLength > MaxTextFieldLength // to improve the performance, more text fields are created as TextArreaControl
                                ? global::Metadata.ControlType.TextAreaControl
                                : global::Metadata.ControlType.TextControl;
                break;
        }
    }

    public void SetDataBinding(DescribeSectionConfigBase sec)
    {
        // A path that is already set, for example by the related-list constructor or by a caller,
        // is kept as it is.
        if (this.BindProperty == null)
        {
            // The order decides the binding: a native model property wins over a view-model
            // property. Only when neither exists is the custom field dictionary used, and then the
            // name is recorded in both the section's and the page's BoundCustomProperties.
            var sObjectModelType = SObjectBuilder.GetModelType(sec.ParentPage.ObjectName);
            var viewModelType = _viewModelBuider.GetViewModelType(sec.ParentPage.ObjectName);

            // if model class picks up this field as a native property, bind to model property
            // otherwise bind to model type custom field dictionary
            if (sObjectModelType.GetRuntimeProperty(this.DefnField.Name) is not null)
            {
                this.BindProperty = "Model." + this.DefnField.Name;
            }
            else if (viewModelType.GetRuntimeProperty(this.DefnField.Name) is not null)
            {
                this.BindProperty = this.DefnField.Name;
            }
            else
            {
                this.BindProperty = "Model.CustomFields[" + this.DefnField.Name + "]";
                sec.BoundCustomProperties.Add(this.DefnField.Name);
                sec.ParentPage.BoundCustomProperties.Add(this.DefnField.Name);
            }
        }


        // for now, always bind to PickListDictionary
        if (this.DefnField.Type == FieldType.Picklist && this.ItemsSourceBinding == null)
            this.ItemsSourceBinding = "PickListDictionary[" + this.DefnField.Name + "]";
    }

    public string GetText(VMBase vm)
    {
        var valueConverter =
            VMSourceToViewTarget.ConvertForView(vm.GetValue(this.DefnField.Name), this.DefnField,
                LocalizationUtils.Culture, vm, ParentObjectName);

        // Returns null when the converter gives null or a value that is not a string.
        return valueConverter == null ? null : valueConverter as string;
    }
}
