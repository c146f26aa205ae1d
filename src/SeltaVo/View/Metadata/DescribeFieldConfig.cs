/*
 * Describes one field as it appears on a layout page or as a related-list column, and builds the
 * control that shows it. The constructors fix the field's read-only, required and label state from
 * the layout item, the field definition and the section's edit mode. They also record whether
 * active layout rules make the field read-only, required or hidden. CreateTortenexPageField then
 * picks a control class from the control type, and for lookups from the referenced object.
 * DescribeField holds the definition, binding path and control type that most members read, so it
 * must be set before those members are used.
 */
using CommonServiceLocator;
using Metadata;
using Metadata.SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.ComponentModel;
using System.Diagnostics;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.ConnectedMode;
using SeltaVo.Metadata;
using SeltaVo.Model;
using static SeltaVo.Model.NameConstants;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Converter;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.GenericView.Lookup;
using SeltaVo.View.Controls.GenericView.Lookup.Account;
using SeltaVo.View.Controls.GenericView.Lookup.CallObjective;
using SeltaVo.View.Controls.GenericView.Lookup.ChildAccount;
using SeltaVo.View.Controls.GenericView.Lookup.ClinicalTrial;
using SeltaVo.View.Controls.GenericView.Lookup.Contract;
using SeltaVo.View.Controls.GenericView.Lookup.EM;
using SeltaVo.View.Controls.GenericView.Lookup.MedicalEvent;
using SeltaVo.View.Controls.GenericView.Lookup.Product;
using SeltaVo.View.Controls.GenericView.Lookup.Publication;
using SeltaVo.View.Controls.GenericView.Lookup.RecordTyoe;
using SeltaVo.View.Controls.GenericView.Lookup.User;
using SeltaVo.View.Controls.GenericView.Lookup.VCountry;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Metadata;


[DebuggerDisplay("DescribeFieldConfig: {Label}")]
public class DescribeFieldConfig : DescribeBaseConfig
{
    public Microsoft.UI.Xaml.Data.Binding EnableBinding { get; set; }
    public bool DisableControllingField { get; set; }
    public DescribeFieldConfig ControllingField { get; set; }
    /// <summary>
    /// True when this field's name is in the fixed list of controlling fields that are kept out of
    /// view; this goes through GetFieldName, so DescribeField must be set.
    /// </summary>
    public bool HideControllingField
        => ConstantsAPI.HiddenControllingFields.Contains(GetFieldName());

    /// <summary>
    /// Set only by the field-based constructors; the parameterless and section-only constructors
    /// leave it null, and DefnField, BindProperty, CtrlType and GetFieldName then fail.
    /// </summary>
    internal DescribeField DescribeField { get; private protected set; }
    internal Field DefnField => DescribeField.DefnField;
    internal string BindProperty => DescribeField.BindProperty;
    internal ControlType CtrlType => DescribeField.CtrlType;

    
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
    /// <summary>
    /// Set only by the related-list constructor that takes a referenced label, and then returned as
    /// the column header instead of Label.
    /// </summary>
    private string ReferencedLabel { get; }
    /// <summary>
    /// Becomes 4 for text areas in the layout constructor and stays 0 otherwise.
    /// </summary>
    internal int DisplayLines { get; }
    /// <summary>
    /// Fields listed here are read-only on every layout, whatever the layout item or field
    /// definition says.
    /// </summary>
    public static readonly IReadOnlyList<string> ReadOnlyFields = new List<string> { "mobile_id__v" };
    public bool IsControlField { get; protected set; }

    /// <summary>
    /// If this field is flagged to add reuired because of layout rules
    /// Layout rules can dynamicly and temporarly add fields as readonly or required
    /// </summary>
    public bool AddRequiredBecauseOfRule { get; }
    /// <summary>
    /// Each of these three flags is computed once in the layout constructor and never changes
    /// afterwards.
    /// </summary>
    public bool AddReadOnlyBecauseOfRule { get; }
    public bool AddHiddenBecauseOfRule { get; }

    public Microsoft.UI.Xaml.DataTemplate CtrlDataTemplate { get; set; }

    public bool AllowNegativeNumber = true;

    #region Constructors
    public DescribeFieldConfig() { }

    public DescribeFieldConfig(DescribeSectionConfig section) : base(section) { }

    public DescribeFieldConfig(Field field, DescribeLayoutItem item, DescribeSectionConfig section) : base(section)
    {
        _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        AllowNegativeNumber = true;
        
        DescribeField = new DescribeField(field, section);
        // Any single condition makes the field read-only. A null section does not count as view
        // mode here, because null == false is false; a field with no section stays editable unless
        // another condition applies.
        ReadOnly = item?.ReadOnly == true || !field.Editable || ReadOnlyFields.Contains(field.Name) || section?.IsEditMode == false || field.AutoNumber;
        // The layout item's Required value wins when there is an item; with no item, the metadata
        // provider decides from the source object, the field name and the page's object type (null
        // when no parent page is reached).
        Required = item?.Required ?? _metadataProvider.GetIsRequired(field.SourceObject, field.Name, Parent?.ParentPage?.ObjectType);
        Label = field.Label;

        if (DescribeField.CtrlType == ControlType.TextArea)
        {
            DisplayLines = 4;
        }

        // Only rules whose status is "active__v" count. A missing section, page or rule list
        // yields false, because a null result compared with true is false.
        AddReadOnlyBecauseOfRule = section?.ParentPage?.LayoutRules?.Any(x => x.Status == "active__v" && x.DisplayedAsReadOnlyFields.Contains(field.Name)) == true;
        AddRequiredBecauseOfRule = section?.ParentPage?.LayoutRules?.Any(x => x.Status == "active__v" && x.DisplayedAsRequiredFields.Contains(field.Name)) == true;
        AddHiddenBecauseOfRule = section?.ParentPage?.LayoutRules?.Any(x => x.Status == "active__v" && x.FieldsToHide.Contains(field.Name)) == true;

    }

    /// <summary>
    /// A field built in code outside any layout section (the order line split fields): no layout
    /// item and no section, so the callers set Parent, ReadOnly and the bind property themselves.
    /// </summary>
    public DescribeFieldConfig(Field field) : this(field, null, null) { }

    /// <summary>
    /// The bind property and the header label are replaced only when both are non-empty. If either
    /// is missing, the binding path from DescribeField is kept and the header falls back to Label.
    /// </summary>
    public DescribeFieldConfig(Field field, DescribeRelatedListConfig rl, bool viewMode, string refLabel, string bindProperty)
        : this(field, rl, viewMode)
    {
        if (!string.IsNullOrEmpty(refLabel) && !string.IsNullOrEmpty(bindProperty))
        {
            DescribeField.BindProperty = bindProperty;
            ReferencedLabel = refLabel;
        }
    }

    /// <summary>
    /// Related-list columns are always read-only, whatever the field definition allows.
    /// </summary>
    public DescribeFieldConfig(Field field, DescribeRelatedListConfig rl, bool viewMode) : base(rl)
    {
        DescribeField = new DescribeField(field, rl, viewMode);
        Label = field.Label;
        ReadOnly = true;
    }
    #endregion


    #region Create Controls
    /// <summary>
    /// Returns null for record type picklists, so callers must handle getting no control; every
    /// control type not named here gets a plain TortenexPageField.
    /// </summary>
    public virtual TortenexPageField CreateTortenexPageField()
    {
        switch (DescribeField.CtrlType)
        {
            case ControlType.Number: return new TortenexNumericField(this);
            case ControlType.LookupField:
                {
                    // When search layouts are off, the condition stops before reading Parent.
                    // Otherwise Parent and its ParentPage must be set, and pages whose object is
                    // in the excluded list get a plain link label.
                    if (!_metadataProvider.SearchLayoutsEnabled() || SearchLayoutUtils.LayoutInValidParentObjects.Contains(Parent.ParentPage.ObjectName))
                    {
                        return new TortenexLinkLabel(this);
                    }


                    string referenceTo = string.Empty;
                    if(!string.IsNullOrEmpty(DefnField.ReferenceTo))
                    {
                        // The referenced object's name comes from its describe result. If
                        // ReferenceTo is empty or the describe lookup gives null, referenceTo is
                        // empty or null and the switch falls to the default search-layout label.
                        referenceTo = _metadataProvider.GetDescribeObjectResult(DefnField.ReferenceTo) ?.Name;
                    }
                    switch (referenceTo)
                    {
                        case nameof(account__v): return new AccountLinkLabelMVVM(this);
                        case nameof(approved_document__v): return new EMLinkLabelSearchLayout(this);
                        case nameof(clm_presentation__v): return new EMLinkLabelSearchLayout(this);
                        case nameof(contract__v): return new ContractLinkLabelMVVM(this);
                        case nameof(clinical_trial__v): return new ClinicalTrialLinkLabelMVVM(this);
                        case nameof(survey__v): return new TortenexLinkLabel(this);
                        case nameof(publication__v): return new PublicationLinkLabelMVVM(this);
                        case nameof(product__v): return new ProductLinkLabelMVVM(this);
                        case nameof(medical_event__v): return new MedicalEventLinkLabelMVVM(this);
                        case nameof(user__sys): return new UserLinkLabelMVVM(this);
                        case nameof(group__sys): return new GroupLinkLabelMVVM(this);
                        // Child-account lookups use their own label only when the event
                        // child-account switch is on; otherwise they use the generic search-layout
                        // label.
                        case nameof(child_account__v):
                            {
                                if (EMSwitches.IsEventChildAccountEnabled())
                                {
                                    return new ChildAccountLinkLabelMVVM(this);
                                }
                                else
                                {
                                    return new EMLinkLabelSearchLayout(this);
                                }
                            }
                        case nameof(em_attendee__v): return new EMAttendeeLinkLabelMVVM(this);
                        case nameof(em_budget__v): return new EMBudgetLinkLabelMVVM(this);
                        case nameof(em_catalog__v): return new EMCatalogLinkLabelMVVM(this);
                        case nameof(em_event_budget__v): return new EMEventBudgetLinkLabelMVVM(this);
                        case nameof(em_event_speaker__v): return new EMEventSpeakerLinkLabelMVVM(this);
                        case nameof(em_event_team_member__v): return new EMEventTeamMemberLinkLabelMVVM(this);
                        case nameof(em_expense_estimate__v): return new EMExpenseEstimateLinkLabelMVVM(this);
                        case nameof(em_speaker__v): return new EMLinkLabelSearchLayout(this);
                        case nameof(em_vendor__v): return new EMVendorLinkLabelMVVM(this);
                        case nameof(em_venue__v): return new EMVenueLinkLabelMVVM(this);
                        case nameof(object_type__v): return new RecordTypeLinkLableMVVM(this);
                        case nameof(call_objective__v): return new CallObjectiveLinkLabelMVVM(this);
                        // These four plan-related targets share one filtered label class, which
                        // receives the resolved object name so it can tell them apart.
                        case nameof(account_tactic__v):
                        case nameof(action_item__v):
                        case nameof(plan_tactic__v):
                        case nameof(account_plan__v): return new TemplateFilteredLinkLabelMVVM(this, referenceTo);
                        case nameof(vcountry__v): return new VCountryLinkLabelMVVM(this);
                        default: return new TortenexLinkLabelSearchLayout(this);
                    }
                }
            case ControlType.Hyperlink: return new TortenexHyperlink(this);
            case ControlType.Picklist: return new TortenexPicklistField(this);
            case ControlType.MultiPicklist:
                {
                    return new TortenexMultiPicklistField(this);
                }
            case ControlType.RecordTypePicklist: return null;
            default: return new TortenexPageField(this);
        }
    }

    #endregion

    #region Data Binding

    /// <summary>
    /// The binding is set up against Parent, so this must run after the field has been attached to
    /// its section or page.
    /// </summary>
    public override void SetDataBinding()
    {
        DescribeField.SetDataBinding(Parent);
    }

    /// <summary>
    /// Each call returns a new converter; subclasses override this to change how view-model values
    /// are shown.
    /// </summary>
    internal virtual Microsoft.UI.Xaml.Data.IValueConverter GetBindingConverter()
    {
        return new VMSourceToViewTarget();
    }

    #endregion

    #region Helper methods

    public override ControlType GetControlType()
    {
        return DescribeField.CtrlType;
    }

    /// <summary>
    /// Example: a related-list column built with refLabel "Account Name" shows that text, while a
    /// layout field shows its own Label.
    /// </summary>
    public virtual string GetColumnHeaderLabel()
    {
        if (!string.IsNullOrEmpty(ReferencedLabel))
            return ReferencedLabel;

        return Label;
    }

    public override string GetFieldName() => DefnField.Name;

    public string GetFieldCorrectReferenceTo() => DefnField.ReferenceTo;

    private static readonly Dictionary<string, string> _inSpecialHandledList = new()
    {
        { "Owner", nameof(user__sys) }
    };

    private static readonly Dictionary<string, Tuple<string, string>> _relationshipLabel = new()
    {
        { "Owner", new Tuple<string, string>(MessageCatalogConstants.MSG_OWNER, MessageCatalogConstants.MSG_CAT_COMMON) },
        { "CreatedBy", new Tuple<string, string>(MessageCatalogConstants.MSG_CREATEDBY, MessageCatalogConstants.MSG_CAT_SAMPLES_MGMT) }
    };
    private static Dictionary<string, string> _relationshipLabels = new Dictionary<string, string>();

    /// <summary>
    /// "Owner" and "CreatedBy" map to a message key and category, and the relationship name is the
    /// default text when no catalog entry is found. "object_type__v" uses its describe label when
    /// that is non-empty. Any other name returns null.
    /// </summary>
    private string GetRelationshipLabelFromMessageCatalog(string relationshipName)
    {
        if (_relationshipLabel.ContainsKey(relationshipName))
        {
            Tuple<string, string> item = _relationshipLabel[relationshipName];
            return MessageManager.getMessageCatalogWithDefault(item.Item1, item.Item2, relationshipName);
        }
        else
        {
            if (relationshipName == nameof(object_type__v))
            {
                DescribeObjectResult objDoc = _metadataProvider.GetDescribeObjectResult(relationshipName);
                if (objDoc is not null && !string.IsNullOrEmpty(objDoc.Label))
                {
                    return objDoc.Label;
                }
            }
        }

        return null;
    }

    #endregion

}
