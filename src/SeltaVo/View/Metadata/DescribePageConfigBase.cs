/*
 * Builds the render configuration for a record page from a layout definition. A caller constructs
 * it with an object name, record type, layout and view/edit mode, and must set Layout (and, for
 * the legacy button path, DataContextType) before calling Init. Init fills the control, section
 * and related-list collections, computes whether a photo attachment section is present, builds the
 * action list, and finally links each field to its controlling field. Subclasses change behaviour
 * through the virtual factory methods and flags. Permissions and describe data come from the
 * metadata provider resolved through the service locator.
 */
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Metadata;
using SeltaVo.Metadata.VaultObject;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Metadata.Attachment;
using SeltaVo.View.Metadata.InventoryMonitor;
using SeltaVo.View.Metadata.NoteAndAttachment;
using SeltaVo.ViewModel;
namespace SeltaVo.View.Metadata;

/**
 * Base class that holds the data used to render (from model definition) the page
 */
public class DescribePageConfigBase
{
    public string ObjectName { get; set; }
    public string ObjectType { get; set; }
    public DescribeLayout Layout { get; set; }
    /// <summary>
    /// Read on each access straight from Layout, so it throws if Layout is still null.
    /// </summary>
    public virtual DescribeLayoutRule[] LayoutRules => this.Layout.Rules;
    public System.Type DataContextType { get; set; }

    /// <summary>
    /// Filled by Init from Layout.DetailSections, in layout order; field lookup and
    /// controlling-field linking read it.
    /// </summary>
    public IList<DescribeSectionConfig> VSections { get; } = new List<DescribeSectionConfig>();
    /// <summary>
    /// Holds related lists from related-object sections, mapped control sections, and at most one
    /// attachment list.
    /// </summary>
    internal IList<DescribeRelatedListConfig> VRelatedLists { get; } = new List<DescribeRelatedListConfig>();
    internal List<DescribeControlConfig> VControls { get; } = new List<DescribeControlConfig>();
    /// <summary>
    /// Custom property names handed to the view model by InitViewModel.
    /// </summary>
    internal HashSet<string> BoundCustomProperties = new();
    /// <summary>
    /// Any entry makes HasConfigurationError return true.
    /// </summary>
    internal List<string> ConfigurationErrors = new();
    internal List<DescribeLayoutAction> DescribeLayoutActions { get; } = new();
    public List<TortenexButton> TortenexButtons { get; } = new();
    public bool ViewMode { get; }
    /// <summary>
    /// Read from the logged-in user when the instance is constructed, not when Init runs.
    /// </summary>
    public string CountryCode { get; set; } = MUser.LoginUser.country_code__v;
    /// <summary>
    /// Chooses which branch of Init builds DescribeLayoutActions; only this class or subclasses can
    /// set it.
    /// </summary>
    public bool UsesLayoutActions { get; protected set; }

    /// <summary>
    /// Set during Init before any action list is built, because both action builders read it.
    /// </summary>
    internal bool IsAttachmentOnLayout;

    /// <summary>
    /// Resolved once per instance when it is constructed.
    /// </summary>
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

    /// <summary>
    /// Object names that are offered an add-attachment action when a photo attachment section is on
    /// the layout.
    /// </summary>
    private readonly string[] PhotoAttachEdit = new string[]{ "inventory_monitoring__v", "contract__v", "contract_partner__v", "medical_inquiry__v", "order__v", "expense_header__v", "call2__v" };

    public DescribePageConfigBase(string objectName, string objectType, DescribeLayout layout, bool viewMode)
    {
        this.ObjectName = objectName;
        this.ObjectType = objectType;
        this.Layout = layout;
        this.ViewMode = viewMode;
    }
    
    /// <summary>
    /// Leaves Layout null, so it must be assigned before Init or LayoutRules is used.
    /// </summary>
    public DescribePageConfigBase()
    {
    }

    // override to do stronger verification
    internal virtual void VerifyConfiguration()
    {
    }
    
    /// <summary>
    /// Order matters: IsAttachmentOnLayout must be set before the action builders run, and
    /// VSections must be complete before UpdateControllingFields indexes its fields.
    /// </summary>
    internal virtual void Init()
    {
        // Overrides of CreateControlConfig may return null; those entries are dropped.
        VControls.AddRange(Layout.ControlSections.Select(CreateControlConfig).Where(conf => conf is not null));
        
        // Load Sections
        foreach (var section in Layout.DetailSections)
        {
            var sectionConfig = CreateSectionConfig(section);
            if(sectionConfig != null)
                VSections.Add(sectionConfig);
        }

        // Load Related Lists
        bool isAttachmentRelatedList = false;
        // Walks every section, including the control sections already used above, to collect
        // related lists in layout order.
        foreach (var section in Layout.Sections)
        {
            if (section is DescribeLayoutRelatedObjectSection relatedObjectSection) // related object sections are always view mode
            {
                if (string.IsNullOrEmpty(relatedObjectSection.Title))
                    continue; // no title not supported
                DescribeRelatedListConfig relatedSection = CreateRelatedListConfig(relatedObjectSection);
                // A null config makes the lifted comparison false, so both null configs and lists
                // with no columns are skipped.
                if (relatedSection?.ColumnCount > 0)
                    VRelatedLists.Add(relatedSection);
            }
            else if (section is DescribeLayoutControlSection controlSection) // control sections
            {
                switch (controlSection.ControlSectionType)
                {
                    case ControlSectionType.PhotoGrid:
                        // Several PhotoGrid sections still yield a single attachment list; the
                        // base factory is not gated by ViewMode.
                        if (!isAttachmentRelatedList)
                        {
                            VRelatedLists.Add(CreateAttachmentRelatedListConfig());
                            isAttachmentRelatedList = true;
                        }
                        break;
                    default:
                        if (string.IsNullOrEmpty(controlSection.Title))
                            break;
                        // Control types with no mapping return null and add nothing.
                        DescribeLayoutRelatedObjectSection templateSection = GetNewDescribeLayoutRelatedObjectSection(controlSection.ControlSectionType);
                        if (templateSection == null)
                            break;
                        DescribeRelatedListConfig controlConfig = CreateRelatedListConfig(controlSection, templateSection);
                        if (controlConfig?.ColumnCount > 0)
                            VRelatedLists.Add(controlConfig);
                        break;
                } // end switch (section is DescribeLayoutControlSection)
            } // end outer if-else (section is DescribeLayoutSection)
        } // end foreach (section in Layout.Sections)

        IsAttachmentOnLayout = CheckAttachmentSectionOnLayout();
        
        // Layout actions do not create TortenexButtons here; only the legacy path builds them.
        if (this.UsesLayoutActions)
        {
            InitDescribeLayoutActions();
        }
        else
        {
            InitLegacyDetailButtons();
            InitTortenexButtons();
        }

        UpdateControllingFields();
    }

    private DescribeLayoutRelatedObjectSection GetNewDescribeLayoutRelatedObjectSection(ControlSectionType controlSectionType)
    {

        // Each call builds a new instance because the caller fills in its Columns, Title and
        // indexes; a shared instance would carry one section's values into another. Member-of and
        // members both target child_account__v but through different relationships.
        return controlSectionType switch
        {
            ControlSectionType.addresses_section__v => new DescribeLayoutRelatedObjectSection()
            {
                Name = "addresses__c",
                RelatedObject = "address__v",
                Relationship = "address__vr",
                Type = "related_object"
            },
            ControlSectionType.member_of_section__v => new DescribeLayoutRelatedObjectSection()
            {   
                Name = "member_of__c",
                RelatedObject = "child_account__v",
                Relationship = "child_account__vr",
                Type = "related_object"
            },
            ControlSectionType.members_section__v => new DescribeLayoutRelatedObjectSection()
            {
                Name = "members__c",
                RelatedObject = "child_account__v",
                Relationship = "parent_account__vr",
                Type = "related_object"
            },
            ControlSectionType.key_stakeholders_section__v => new DescribeLayoutRelatedObjectSection()
            {
                Name = "key_stakeholder__c",
                RelatedObject = "key_stakeholder__v",
                Relationship = "key_stakeholder__vr",
                Type = "related_object"
            },
            _ => null
        };
    }

    /// <summary>
    /// True only when the layout has a PhotoGrid control section and the object is in the allowed
    /// photo-attachment list; a null Layout gives false.
    /// </summary>
    protected virtual bool CheckAttachmentSectionOnLayout()
    {
        if (Layout != null)
        {
            if (Layout.ControlSections.Any(x => x.ControlSectionType == ControlSectionType.PhotoGrid))
                return PhotoAttachmentHelpers.ALLOWED_PHOTO_ATTACHMENT_OBJECTS.Contains(ObjectName);
        }

        return false;
    }
    /**
     * Initialize the describeSectionActions from the metadata layout object.
     */
    protected virtual void InitDescribeLayoutActions()
    {
        // Cleared first so calling this again does not duplicate actions.
        DescribeLayoutActions.Clear();

        if (Layout != null && Layout.Actions.Any())
        {
            DescribeLayoutActions.AddRange(Layout.Actions);
        }

        bool isEdit = IsAttachmentOnLayout && PhotoAttachEdit.Contains(ObjectName);
        if (PhotoAttachmentHelpers.IsPhotoAttachmentEnabled() && isEdit)
        {
            // Inserted at index 0 so add-attachment is the first action.
            DescribeLayoutActions.Insert(0, new DescribeLayoutAction("addattachment__v", AttachmentAndContentDocumentUtil.GetAddAttachmentLabel(), false));
        }
    }
    
    /// <summary>
    /// Runs only on the legacy path, after InitLegacyDetailButtons, turning each remaining action
    /// into a button in the same order.
    /// </summary>
    private void InitTortenexButtons()
    {
        TortenexButtons.Clear();
        foreach (var item in DescribeLayoutActions)
        {
            TortenexButton button = BindRelayCommand(item);
            if (button != null)
                TortenexButtons.Add(button);
        }
    }
    
    /// <summary>
    /// Filters the layout's actions by mode and permission, then appends mode-specific actions. For
    /// example, in view mode an edit__v action is kept only if CanUpdate(ObjectName, false) is
    /// true, and save__v and cancel__v are always dropped.
    /// </summary>
    protected virtual void InitLegacyDetailButtons()
    {
        DescribeLayoutActions.Clear();
        if (Layout != null && Layout.Actions.Any())
        {
            foreach (DescribeLayoutAction action in Layout.Actions)
            {   
                if (action.Name == "clone__v")          // Do not want the Clone button
                    continue; // Not supported in ML or VA-20
                if(action.Name == "submit__v" && !action.IsCustom)
                    continue; // Submit is not a supported edit button field, but still appears in the layout
                else if (this.ViewMode)
                {
                    if (action.Name == "save__v" || 
                        action.Name == "cancel__v" ||
                        (action.Name == "edit__v" && !_metadataProvider.CanUpdate(ObjectName, false)) ||
                        (action.Name == "delete__v" && !_metadataProvider.CanDelete(ObjectName))) // missing permission, delete button should be disabled
                        continue;

                    // override view actions to be enabled/disabled based non the current record
                    // CFA Edit button will always be handled by the metadata object actions
                    if (ConstantsAPI.DCREditButtonNames.Contains(action.Name)) // overridden edit action for CFA fields
                    {
                        // Only edit__v actions already added earlier in the loop are seen here, so
                        // the outcome depends on layout order.
                        if (DescribeLayoutActions.FirstOrDefault(x => x.Name == "edit__v") != null) // the object has an non-CFA edit action use that instead
                            continue;
                        else if(_metadataProvider.CanUpdate(ObjectName, true))
                            DescribeLayoutActions.Add(new DescribeLayoutAction("edit__v", action.Label, false));
                    }
                    else
                            DescribeLayoutActions.Add(action);
                }
                else if (action.Name != "edit__v" && 
                         !(action.Name == "delete__v" && this.ObjectName != "call2__v") && // Call2 delete button handled by metadata layout, fro backwards comatapibility if the Call2 delete button isn't in the layout its not disabled, does not need to match the metadata object definition
                         !ConstantsAPI.DCREditButtonNames.Contains(action.Name))
                            DescribeLayoutActions.Add(action); // do not include edit actions on edit pages
            }     
        }

        // Edit mode ensures a save action and ends the list with a fresh cancel; view mode appends
        // edit and delete when permitted.
        if (!ViewMode)
        {
            DescribeLayoutAction saveAction = DescribeLayoutActions.FirstOrDefault(x => x.Name == "save__v");
            if (saveAction == null)
            {
                if (ShowSaveButton())
                    DescribeLayoutActions.Add(new DescribeLayoutAction("save__v", MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Save"), false));
            }
            else
            {
                // A save action from the layout is kept in place but forced to non-custom with the
                // catalog label.
                saveAction.Name = "save__v";
                saveAction.IsCustom = false;
                saveAction.Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save");
            }

            DescribeLayoutAction cancelAction =
                DescribeLayoutActions.FirstOrDefault(x => x.Name == "cancel__v" && x.IsCustom == false);
            // Only a non-custom cancel is removed; a custom cancel__v stays, and the new cancel is
            // appended last.
            if (cancelAction != null)
            {
                DescribeLayoutActions.Remove(cancelAction);
            }
            DescribeLayoutActions.Add(new DescribeLayoutAction("cancel__v", MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"), false));

            // Call Report
            bool isPhotoEnabled = IsAttachmentOnLayout && PhotoAttachmentHelpers.IsPhotoAttachmentEnabled();
            bool isEdit = IsAttachmentOnLayout && PhotoAttachEdit.Contains(ObjectName);
            // The call report case does not need IsAttachmentOnLayout, only the attachments__v
            // field on the edit layout and photo attachments enabled.
            bool isCallReport = ObjectName == "call2__v" && _metadataProvider.IsFieldOnEditLayout(ObjectName, ObjectType, "attachments__v") && PhotoAttachmentHelpers.IsPhotoAttachmentEnabled();

            // Either condition inserts add-attachment at the front, ahead of save and cancel.
            if ((isPhotoEnabled && isEdit) || isCallReport)
            {
                DescribeLayoutActions.Insert(0, new DescribeLayoutAction("addattachment__v", AttachmentAndContentDocumentUtil.GetAddAttachmentLabel(), false));
            }
        }
        else
        {
            // CanUpdate is called with true here, unlike the false used to filter layout edit
            // actions above.
            if (_metadataProvider.CanUpdate(ObjectName, true))
            {
                DescribeLayoutActions.Add(new DescribeLayoutAction { Name = "edit__v" , Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_EDIT, MessageCatalogConstants.MSG_CAT_COMMON, "Edit") });
            }
                
            if (_metadataProvider.CanDelete(ObjectName))
            {
                DescribeLayoutActions.Add(new DescribeLayoutAction { Name = "delete__v" , Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Delete") });
            }
        }
    }

    /// <summary>
    /// Builds a related list for a mapped control section from its template; returns null in edit
    /// mode or when the related object cannot be described.
    /// </summary>
    internal virtual DescribeRelatedListConfig CreateRelatedListConfig(DescribeLayoutControlSection section, DescribeLayoutRelatedObjectSection relatedSectionTemplate)
    {
        if (!ViewMode)
            return null; // related lists are view mode only

        DescribeLayoutRelatedObjectSection relatedSection = CreateDefaultRelatedSectionConfigForControlSection(section, relatedSectionTemplate);
        if (string.IsNullOrEmpty(relatedSection?.RelatedObject))
            return null;
        DescribeRelatedListConfig relatedList = new DescribeRelatedListConfig(this);
        relatedList.InitializeRelatedlistFromMetadata(relatedSection);
        return relatedList;
    }

    private DescribeLayoutRelatedObjectSection CreateDefaultRelatedSectionConfigForControlSection(DescribeLayoutControlSection section, DescribeLayoutRelatedObjectSection relatedSection)
    {
        // A missing describe result makes the caller skip the section.
        DescribeObjectResult describeObjectResult = _metadataProvider.GetDescribeObjectResult(relatedSection.RelatedObject, null);
        if (describeObjectResult == null)
            return null;
        // Columns are the related object's list column fields except attachment (binary) ones, ordered by
        // Order, with ties broken by name.
        relatedSection.Columns = describeObjectResult.Fields.Where(x => x.ListColumn && x.Type != FieldType.Attachment).OrderBy(x => x.Order).ThenBy(x => x.Name)
            .Select(x => x.Name).ToArray();
        // Title and the initial and sorting indexes come from the control section; the object and
        // relationship come from the template.
        relatedSection.Title = section.Title;
        relatedSection.InitialIndex = section.InitialIndex;
        relatedSection.SortingIndex = section.SortingIndex;
        return relatedSection;
    }

    /// <summary>
    /// Picks the related-list type from the related object name, so notes-and-attachments and
    /// inventory monitoring get their own subclasses while every other object uses the generic
    /// config.
    /// </summary>
    internal virtual DescribeRelatedListConfig CreateRelatedListConfig(DescribeLayoutRelatedObjectSection section)
    {

        if (!ViewMode)
            return null; // related lists are view mode only
        if (string.IsNullOrEmpty(section.RelatedObject))
            return null;
        DescribeRelatedListConfig relatedlist;
        switch(section.RelatedObject)
        {
            case "NoteAndAttachment":

                relatedlist = new Metadata.NoteAndAttachment.NoteAndAttachmentReplacement(this);
                break;
            case "inventory_monitoring__v":
                relatedlist = new DescribeInvMonRelatedListControl(this);
                break;
            default:
                relatedlist = new DescribeRelatedListConfig(this);
                break;
        }
        relatedlist.InitializeRelatedlistFromMetadata(section);

        return relatedlist;
    }

    /// <summary>
    /// Called at most once per Init, for the first PhotoGrid control section.
    /// </summary>
    protected virtual DescribeRelatedListConfig CreateAttachmentRelatedListConfig()
    {
        return new AttachmentRelatedListConfig(this);
    }

    protected virtual DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
    {
        return new DescribeSectionConfig(this, section);
    }

    protected virtual DescribeControlConfig CreateControlConfig(DescribeLayoutControlSection section)
    {
        return new DescribeControlConfig(this, section);
    }

    /// <summary>
    /// Looks for a property named "Command" plus the action name on DataContextType, so save__v
    /// looks for Commandsave__v. DataContextType must be set, since a null type cannot be searched.
    /// </summary>
    [Obsolete]
    protected virtual TortenexButton BindRelayCommand(DescribeLayoutAction describeLayoutAction)
    {
        TortenexButton tortenexButton = new TortenexButton(describeLayoutAction);
        System.Reflection.PropertyInfo propertyInfo = this.DataContextType.GetRuntimeProperty("Command" + describeLayoutAction.Name);
        // if not found and is a new_OBJECT - bind to a create command
        if (propertyInfo == null)
        {
            // For new_account__v, Substring(4) gives account__v; the button is marked as a create
            // action only if that object can be created.
            if (describeLayoutAction.Name?.StartsWith("new_") == true)
            {
                // find object name
                string objName = describeLayoutAction.Name.Substring(4);
                if (_metadataProvider.CanCreate(objName, true))
                {
                    tortenexButton.CreateNewObject = true;
                    tortenexButton.ObjectName = objName;
                }
            }
            else if (describeLayoutAction.Name?.StartsWith("create_") == true)
            {
                // Same rule for the create_ prefix, with its length as the offset.
                string objName = describeLayoutAction.Name.Substring("create_".Length);
                if (_metadataProvider.CanCreate(objName, true))
                {
                    tortenexButton.CreateNewObject = true;
                    tortenexButton.ObjectName = objName;
                }
            }
        }

        // Any exception while building the binding leaves the button without a command binding
        // instead of failing Init.
        try
        {
            if (propertyInfo != null)
            {
                // OneTime binding: the command is read once from the data context by property
                // name.
                tortenexButton.CommandBinding = new Microsoft.UI.Xaml.Data.Binding { Mode = Microsoft.UI.Xaml.Data.BindingMode.OneTime, Path = new PropertyPath(propertyInfo.Name) };
            }
        }
        catch
        {
            // Fail gracefully - no command binding available
        }

        return tortenexButton;
    }

    /**
     * Use to create appropriate kind of page
     */
    public virtual TortenexPage CreateTortenexPage(SeltaVo.ViewModel.VMBase vm = null)
    {
        return new TortenexPage(this);
    }
    /// <summary>
    /// Must be called with a non-null view model.
    /// </summary>
    public virtual void InitViewModel(SeltaVo.ViewModel.VMBase vm)
    {
        vm.InitBoundCustomProperties(BoundCustomProperties);
    }

    /**
     * Virtual so that some objects can prevent save.  e.g. Interactions once submitted.
     */
    public virtual bool ShowSaveButton()
    {
        return true;
    }

    public bool HasConfigurationError()
    {
        return ConfigurationErrors.Count > 0;
    }

    /// <summary>
    /// Matches on the related list's object name; true if any list matches.
    /// </summary>
    public bool HasRelatedList(string rlObjectName)
    {
        return VRelatedLists.Any(i => i.ObjectName == rlObjectName);
    }

    /// <summary>
    /// Searches sections in order and returns the first field whose definition name equals
    /// fieldName exactly (case-sensitive), or null.
    /// </summary>
    public virtual DescribeFieldConfig GetDescrFieldControl(string fieldName)
    {
        return VSections.SelectMany(section => section.PageFields).OfType<DescribeFieldConfig>().FirstOrDefault(x => x?.DefnField?.Name?.Equals(fieldName) ?? false);
    }

    private void UpdateControllingFields()
    {
        // Indexes non-control fields by definition name; DistinctBy keeps the first occurrence, so
        // a field shown in two sections does not make ToDictionary throw on a duplicate key.
        var allFields = VSections
            .SelectMany(section => section.PageFields.OfType<DescribeFieldConfig>())
            .Where(field => !field.IsControlField)
            .DistinctBy(field => field.DefnField.Name)
            .ToDictionary(field => field.DefnField.Name);

        foreach (var section in VSections)
        {
            foreach (var pageField in section.PageFields)
            {
                // Fields with DisableControllingField set keep whatever ControllingField they
                // already had.
                if (pageField is DescribeFieldConfig field && !field.DisableControllingField)
                {
                    string fieldControllingName = field.DefnField?.ControllingField;
                    // For example, a field whose definition names country__v as controller is
                    // linked to the first non-control country__v field on the page; if that field
                    // is not on the page, nothing is linked.
                    if (!string.IsNullOrEmpty(fieldControllingName) && allFields.TryGetValue(fieldControllingName, out var controllingDescrField))
                    {
                        field.ControllingField = controllingDescrField;
                    }
                }
            }
        }
    }
}
