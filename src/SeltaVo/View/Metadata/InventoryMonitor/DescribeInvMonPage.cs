/*
 * Configures the inventory monitoring header page. Its DescribeInvMonSection sections report back
 * whether the contract field is on the layout. The line related list is tied to the line record
 * type matching the header's record type. InitLegacyDetailButtons assembles the command set: in
 * edit mode a fixed list of header, line, selection and panel actions plus conditional report,
 * contract and delete actions, and in view mode a clone action when the layout offers copy.
 * VerifyConfiguration flags missing access to the header or line objects, and the page renders as
 * a VInvMonPage.
 */
namespace SeltaVo.View.Metadata.InventoryMonitor
{
    using System.Collections.Generic;
    using System.Linq;
    using global::Metadata.SeltaVo.Metadata.VaultLayout;
    using global::Metadata.SeltaVo.Metadata.VaultObject;
    using Tortenex.CrmDesktop.Common.Interfaces.Core;
    using SeltaVo.Localization;
    using SeltaVo.Model;
    using SeltaVo.Settings;
    using SeltaVo.View.InventoryMonitor;
    using SeltaVo.ViewModel;
    using CommonServiceLocator;
    
    internal class DescribeInvMonPage : DescribePageConfigBase
    {
        
        /// <summary>
        /// Line record type resolved in CreateRelatedListConfig. It is null until a lines related
        /// list is configured, and its id is handed to the child-page related list.
        /// </summary>
        internal MObjectType InvMonLineRecType;
        
        /// <summary>
        /// Set to true by DescribeInvMonSection when a section contains contract__v.
        /// InitLegacyDetailButtons reads it to decide whether to add the contract action.
        /// </summary>
        internal bool IsContractOnLayout = false;
        
        /// <summary>
        /// Resolved from the service locator once per instance, when the object is constructed.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        
        public DescribeInvMonPage(string objectName, string objectType, DescribeLayout layout, bool viewMode) : 
                base(objectName, objectType, layout, viewMode)
        {
        }
        
        internal override DescribeRelatedListConfig CreateRelatedListConfig(DescribeLayoutRelatedObjectSection section)
        {
            // Only the line related list gets special handling; any other related object uses the
            // base configuration.
            if ((section.RelatedObject == "inventory_monitoring_line__v"))
            {
                // Looks up the header's own record type by its id and object name, so its API name
                // can be mapped onto the line object.
                ObjectType describedInvMonRecType = this._metadataProvider.GetObjectTypeById(this.ObjectType, this.ObjectName);
                if ((describedInvMonRecType != null))
                {
                    // Resolves the line record type with the same API name through the provider's
                    // fallback lookup, filtered to main record types.
                    this.InvMonLineRecType = ((MObjectType)(this._metadataProvider.GetObjectTypeByApiWithFallback(describedInvMonRecType.ApiName, "inventory_monitoring_line__v", ObjectTypeFilter.MainRecordType)));
                }
                // When no line record type was resolved, an empty id is passed instead of null.
                DescribeRelatedListConfig listSection = new DescribeRelatedListConfigByChildPage(this, (this.InvMonLineRecType != null) ?this.InvMonLineRecType.id : string.Empty);
                listSection.InitializeRelatedlistFromMetadata(section);
                return listSection;
            }
            return base.CreateRelatedListConfig(section);
        }
        
        protected override void InitLegacyDetailButtons()
        {
            // Base actions are built first, because the submit replacement below searches the list
            // they produced.
            base.InitLegacyDetailButtons();
            // 
            // handle submit button
            // 
            DescribeLayoutAction wfButton = this.DescribeLayoutActions.FirstOrDefault(
                (DescribeLayoutAction x) => 
                {
                    return (x.Name == "submit__v");
                });
            if ((wfButton != null))
            {
                // The index is captured before removal so the replacement lands in the same slot;
                // for example, a submit at position 2 is replaced at position 2.
                int myIndex = this.DescribeLayoutActions.IndexOf(wfButton);
                this.DescribeLayoutActions.Remove(wfButton);
                DescribeLayoutAction customAction = new DescribeLayoutAction();
                {
                    // The replacement submit action is marked custom only in view mode.
                    customAction.IsCustom = this.ViewMode;
                    customAction.Name = "submit__v";
                    customAction.Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SUBMIT, MessageCatalogConstants.MSG_CAT_COMMON, "Submit");
                }
                DescribeLayoutActions.Insert(myIndex, customAction);
            }
            // 
            // For non-view layouts
            // 
            if ((this.ViewMode == false))
            {
                // 
                // report header
                // 
                this.DescribeLayoutActions.Add(new DescribeLayoutAction
                {
                    Name = "header__v", 
                    IsCustom = true, 
                    Label = MessageManager.getMessageCatalogWithDefault("INVENTORY_MONITORING_HEADER", "INVENTORY_MANAGEMENT", "Inventory Monitoring Header")
                });
                // The lines label starts with a count of 0. Edit mode appends its actions in this
                // order: header, lines, optional report, optional contract, select all, deselect
                // all, add selected, more, optional delete, close.
                this.DescribeLayoutActions.Add(new DescribeLayoutAction
                {
                    Name = "lines__v", 
                    IsCustom = true, 
                    Label = MessageManager.getMessageCatalogWithDefault("INVENTORY_MONITORING_LINES_WITH_COUNT", "INVENTORY_MANAGEMENT", "Inventory Monitoring Line {0}", new string[] {
                                "0"})
                });
                // 
                // Report Button
                // 
                DescribeObjectResult htmlReport = this._metadataProvider.GetDescribeObjectResult("html_report__v");
                // The report action appears only when html_report__v can be described for this
                // user.
                if ((htmlReport != null))
                {
                    this.DescribeLayoutActions.Add(new DescribeLayoutAction
                    {
                        Name = "invmonreport__v", 
                        IsCustom = true, 
                        Label = MessageManager.getMessageCatalogWithDefault("INVENTORY_MONITORINGS_REPORT", MessageCatalogConstants.MSG_CAT_INVENTORY_MANAGEMENT, "Report")
                    });
                }
                // The flag is set while sections are built, so the contract action appears only if
                // section creation ran before this method.
                if (this.IsContractOnLayout)
                {
                    DescribeObjectResult contractObj = this._metadataProvider.GetDescribeObjectResult("contract__v");
                    // The contract action also needs the contract object to be layoutable. Its
                    // label comes from the object describe rather than the message catalog.
                    if (((contractObj != null) 
                                && contractObj.Layoutable))
                    {
                        this.DescribeLayoutActions.Add(new DescribeLayoutAction
                        {
                            Name = "contract__v", 
                            IsCustom = true, 
                            Label = contractObj.Label
                        });
                    }
                }
                // 
                // Select All button
                // 
                this.DescribeLayoutActions.Add(new DescribeLayoutAction
                {
                    Name = "selectall__v", 
                    IsCustom = true, 
                    Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SELECT_ALL, MessageCatalogConstants.MSG_CAT_TABLET, "Select All")
                });
                // 
                // Deselect All button
                // 
                this.DescribeLayoutActions.Add(new DescribeLayoutAction
                {
                    Name = "deselectall__v", 
                    IsCustom = true, 
                    Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DESELECT_ALL, MessageCatalogConstants.MSG_CAT_COMMON, "Deselect All")
                });
                // 
                // add selected rows button
                // 
                this.DescribeLayoutActions.Add(new DescribeLayoutAction
                {
                    Name = "addselected__v", 
                    IsCustom = true, 
                    Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MA_ADD_SELECTED, MessageCatalogConstants.MSG_CAT_IPAD, "Add Selected ({0})")
                });
                // 
                // more commands
                // 
                this.DescribeLayoutActions.Add(new DescribeLayoutAction
                {
                    Name = "rightpanelmore-_v", 
                    Label = MessageManager.getMessageCatalogWithDefault("MORE_COMMANDS", MessageCatalogConstants.MSG_CAT_COMMON, "More...")
                });
                // 
                // delete line button
                // 
                if (this._metadataProvider.CanDelete("inventory_monitoring_line__v"))
                {
                    // Delete line is offered only when the provider allows deleting inventory
                    // monitoring lines.
                    this.DescribeLayoutActions.Add(new DescribeLayoutAction
                    {
                        Name = "deleteline__v", 
                        Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Delete")
                    });
                }
                // 
                // close detail panel
                // 
                this.DescribeLayoutActions.Add(new DescribeLayoutAction
                {
                    Name = "closelinepanel__v", 
                    Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CLOSE, MessageCatalogConstants.MSG_CAT_COMMON, "Close")
                });
            }
            else if (((this.Layout != null) 
                        && this.Layout.Actions.Any()))
            {
                // In view mode, the layout's own Actions list, not DescribeLayoutActions, is
                // searched for copy__v. A match adds a separate clone__v action.
                DescribeLayoutAction dla = this.Layout.Actions.FirstOrDefault(
                    (DescribeLayoutAction x) => 
                    {
                        return (x.Name == "copy__v");
                    });
                if ((dla != null))
                {
                    this.DescribeLayoutActions.Add(new DescribeLayoutAction
                    {
                        Name = "clone__v", 
                        Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CLONE, MessageCatalogConstants.MSG_CAT_COMMON, "Clone")
                    });
                }
            }
        }
        
        public override TortenexPage CreateTortenexPage(VMBase vm = null)
        {
            // Renders this configuration as a VInvMonPage.
            return new VInvMonPage(this);
        }
        
        protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
        {
            // Each section is a DescribeInvMonSection, which is what sets IsContractOnLayout on
            // this page.
            return new DescribeInvMonSection(this, section);
        }
        
        internal override void VerifyConfiguration()
        {
            // Base checks run first. The checks below add at most one permission message, because
            // a missing header object returns before the line object is checked.
            base.VerifyConfiguration();

            if (this._metadataProvider.GetDescribeObjectResult("inventory_monitoring__v") == null)
            {
                ConfigurationErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO_PERMISSION, MessageCatalogConstants.MSG_CAT_COMMON, "Your account does not have all the required permissions."));
                return;
            }
            if (this._metadataProvider.GetDescribeObjectResult("inventory_monitoring_line__v") == null)
            {
                ConfigurationErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO_PERMISSION, MessageCatalogConstants.MSG_CAT_COMMON, "Your account does not have all the required permissions."));
            }
        }
    }
}
