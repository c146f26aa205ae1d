/*
 * Configures the contract, contract line and contract partner pages by overriding the factory
 * hooks of the describe base classes. Each page and section subclass returns its matching contract
 * view type. On a contract page, the contract_line__v related list is routed to a custom config.
 * That config resolves the line record type from the contract's subtype and builds its columns
 * from the child object's own page config. Contract pages add extra action entries that depend on
 * view or edit mode. Verification records a permission error when the describe for contract__v or
 * contract_line__v is unavailable. Partner sections make the signature time read-only and swap
 * start and end dates for dedicated date controls.
 */
using System.Linq;
using Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using static SeltaVo.Settings.MessageCatalogConstants;
using Field = Metadata.SeltaVo.Metadata.VaultObject.Field;

namespace SeltaVo.View.Metadata.Contract
{
    /// <summary>
    /// Describes Contract Page
    /// </summary>
    internal class DescribeContractLinePage : DescribePageConfigBase
    {
        /// <summary>
        /// Changes only the section type that is built. Everything else about the contract line
        /// page comes from the base page config.
        /// </summary>
        public DescribeContractLinePage(string objectName, string objectType, DescribeLayout layout, bool viewMode)
            : base(objectName, objectType, layout, viewMode) { }

        /// <inheritdoc/>
        protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
        {
            return new DescribeContractLineSection(this, section);
        }
    }

    /// <summary>
    /// Describes Contract Line related list
    /// </summary>
    internal class DescribeContractLineRelatedListByChildPage : DescribeRelatedListConfigByChildPage
    {
        /// <summary>
        /// Resolved from the service locator when each instance is created. It is used only to
        /// fetch the related list data for the section being initialized.
        /// </summary>
        private readonly SeltaVo.Service.IRelatedListMetadataProvider _metadataProvider
            = CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.IRelatedListMetadataProvider>();
        
        public DescribeContractLineRelatedListByChildPage(DescribePageConfigBase page, string childRecordType)
            : base(page, childRecordType) { }

        /// <inheritdoc/>
        public override void InitializeRelatedlistFromMetadata(DescribeLayoutRelatedObjectSection relatedObjectSection)
        {
            // The descriptive properties are assigned before the null check, using
            // null-conditional access. A null section therefore leaves them null, and the method
            // then returns without adding any columns.
            DescrSection = relatedObjectSection;
            ObjectName = relatedObjectSection?.RelatedObject;
            Name = relatedObjectSection?.Relationship;
            Title = relatedObjectSection?.Title;

            // When the section is null or names no related object, the method stops here.
            // PageFields and ColumnCount are left as they were.
            if (relatedObjectSection == null || string.IsNullOrEmpty(ObjectName))
                return;

            // Get the related list data from the service
            TortenexRelatedListData relatedListData = _metadataProvider.GetRelatedListData(relatedObjectSection);
            // Without related list data, no child page config is built. No columns are added and
            // no default sort is set.
            if (relatedListData == null)
                return;

            // Build page config for the child object to get its Fields
            DescribePageConfigBase childObjectPageConfig = DescribePageBuilder.CreatePageConfig(ObjectName, ChildRecordType, ParentPage.ViewMode);
            // The child config is built for the related object, using the child record type id
            // given to the constructor and the parent page's view mode. If it cannot be built, the
            // list keeps no columns.
            if (childObjectPageConfig == null)
                return;

            // Populate PageFields
            foreach (DescribeSectionConfig c in childObjectPageConfig.VSections)
            {
                // Whole sections flagged with relationship errors are skipped, so none of their
                // fields become columns.
                if (c.SectionSignals.Contains(SectionSignalType.SIG_LAYOUT_SECTION_WITH_RELATIONSHIP_ERRORS))
                    continue;

                // Only page fields that are DescribeFieldConfig instances are considered. Other
                // entries in the section are passed over.
                foreach (DescribeFieldConfig f in c.PageFields.OfType<DescribeFieldConfig>())
                {
                    // Standard fields are never turned into columns; only custom fields continue
                    // to the later checks.
                    if (!f.DefnField.IsCustom)
                        continue;

                    // A field is skipped when it looks up back to the parent page's object. For
                    // example, a reference to contract__v is skipped on a contract page. The
                    // comparison is ordinal and case-sensitive.
                    if (!string.IsNullOrEmpty(f.DefnField.ReferenceTo) && string.Equals(f.DefnField.ReferenceTo, this.ParentPage.ObjectName))
                        continue;

                    // Any field that ToHide accepts is dropped as well, after the custom and
                    // parent-reference filters.
                    if (ToHide(f))
                        continue;

                    // A new config is built from the child field's definition, with this related
                    // list as its owner and the parent page's view mode. The child page's own
                    // field config object is not reused.
                    PageFields.Add(new DescribeFieldConfig(f.DefnField, this, this.ParentPage.ViewMode));
                }
            }

            // The column count equals the number of fields kept. For example, three custom fields
            // that pass every filter give three columns. It is set only when none of the early
            // returns fired.
            ColumnCount = PageFields.Count;

            // The default sort is applied last, after PageFields is filled, using the same related
            // list data fetched above.
            InitDefaultSortColumn(relatedListData);
            
        }


    }

    /// <summary>
    /// Describes Contract Line section
    /// </summary>
    internal class DescribeContractLineSection : DescribeSectionConfig
    {
        public DescribeContractLineSection(DescribePageConfigBase parentPage, DescribeLayoutSection section)
            : base(parentPage, section) { }

        /// <inheritdoc/>
        internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
        {
            // Sections on the contract line page render as the contract line section view.
            return new SeltaVo.View.Contract.ContractLineSection(tortenexPage, this);
        }
    }

    /// <summary>
    /// Describes Contract Page
    /// </summary>
    internal class DescribeContractPage : DescribePageConfigBase
    {
        /// <summary>
        /// Set only when the contract_line__v related list is created. It stays null before then,
        /// or when neither lookup below returns a type.
        /// </summary>
        internal SeltaVo.Model.MObjectType ContractLineRecType { get; private set; }
        /// <summary>
        /// Resolved from the service locator per instance. It serves the record-type lookups, the
        /// delete-permission check and the configuration checks below.
        /// </summary>
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider
            = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();

        public DescribeContractPage(string objectName, string objectType, DescribeLayout layout, bool viewMode)
            : base(objectName, objectType, layout, viewMode) { }

        /// <inheritdoc/>
        internal override DescribeRelatedListConfig CreateRelatedListConfig(DescribeLayoutRelatedObjectSection section)
        {
            // Only the related list whose object name is exactly contract_line__v takes the custom
            // path. Every other related list uses the base config.
            if (section.RelatedObject == "contract_line__v")
            {
                
                // Get the sub type for Contract line.
                
                string contractSubtype = _metadataProvider.GetObjectTypeApiNameById(this.ObjectType, "contract__v", ObjectTypeFilter.NonDynamicSubtype);
                // Two steps resolve the line type. The contract's object type id is mapped to its
                // non-dynamic subtype API name on contract__v. The contract_line__v subtype with
                // that API name is then looked up. If none is found, the default contract_line__v
                // object type is used. The explicit cast requires the result to be an MObjectType.
                ContractLineRecType = (SeltaVo.Model.MObjectType)(_metadataProvider.GetObjectTypeByApiName(contractSubtype, "contract_line__v", ObjectTypeFilter.Subtype) 
                                       ?? _metadataProvider.GetDefaultObjectType("contract_line__v", true));
                // When no line type was resolved, an empty string is passed as the child record
                // type.
                var child = new DescribeContractLineRelatedListByChildPage(this, ContractLineRecType?.id ?? string.Empty);
                // The list is initialized here from the layout section, so the caller receives a
                // config whose columns and sort are already filled.
                child.InitializeRelatedlistFromMetadata(section);
                return child;
            }

            return base.CreateRelatedListConfig(section);
        }

        /// <inheritdoc/>
        public override TortenexPage CreateTortenexPage(VMBase vm = null)
        {
            // Always returns the contract view page built from this config.
            return new SeltaVo.View.Contract.VContractPage(this);
        }

        /// <inheritdoc/>
        protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
        {
            return new DescribeContractSection(this, section);
        }

        /// <inheritdoc/>
        protected override void InitLegacyDetailButtons()
        {
            // Base buttons are created first, so a submit__v action from the base can be adjusted
            // below before the contract-specific actions are appended.
            base.InitLegacyDetailButtons();
            // Only the first action named submit__v is adjusted. If there is none, submit is left
            // out entirely.
            var submitDetailActionCtrl = DescribeLayoutActions.FirstOrDefault(x => x.Name == "submit__v");
            if (submitDetailActionCtrl != null)
            {
                // Submit is marked custom in view mode and not custom in edit mode.
                submitDetailActionCtrl.IsCustom = ViewMode;
                submitDetailActionCtrl.Name = "submit__v";
                submitDetailActionCtrl.Label = MessageManager.getMessageCatalogWithDefault(MSG_COMMON_SUBMIT, MSG_CAT_COMMON, "Submit");
            }
            // In edit mode, a fixed sequence of actions is appended in list order: sign, header,
            // partner, lines, more, select all, deselect all, add selected, an optional delete,
            // and close. The method then returns.
            if (!ViewMode)
            {
                DescribeLayoutActions.Add(new DescribeLayoutAction
                {
                    Name = "sign__v",
                    Label = MessageManager.getMessageCatalogWithDefault("sign__v", MSG_CAT_COMMON, "Sign")
                });
                DescribeLayoutActions.Add(new DescribeLayoutAction
                {
                    Name = "header__v",
                    IsCustom = true,
                    Label = MessageManager.getMessageCatalogWithDefault("CONTRACT_HEADER", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CONTRACTS, "Contract Header")
                });
                DescribeLayoutActions.Add(new DescribeLayoutAction
                {
                    Name = "partner__v",
                    IsCustom = true,
                    Label = MessageManager.getMessageCatalogWithDefault("CONTRACT_PARTNER", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CONTRACTS, "Contract Partner")
                });
                // The default label carries a {0} placeholder and is given "0" as an extra
                // argument.
                DescribeLayoutActions.Add(new DescribeLayoutAction
                {
                    Name = "lines__v",
                    IsCustom = true,
                    Label = MessageManager.getMessageCatalogWithDefault("CONTRACT_LINES_WITH_COUNT", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CONTRACTS, "Contract Lines {0}", "0")
                });
                DescribeLayoutActions.Add(new DescribeLayoutAction
                {
                    Name = "moreactions__v",
                    IsCustom = true,
                    Label = MessageManager.getMessageCatalogWithDefault("MORE_COMMANDS", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "More...")
                });
                DescribeLayoutActions.Add(new DescribeLayoutAction
                {
                    Name = "selectall__v",
                    IsCustom = true,
                    Label = MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_TABLET_SELECT_ALL, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_TABLET, "Select All")
                });
                DescribeLayoutActions.Add(new DescribeLayoutAction
                {
                    Name = "deselectall__v",
                    IsCustom = true,
                    Label = MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_DESELECT_ALL, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Deselect All")
                });
                // The Add Selected default label keeps its {0} placeholder, and no extra argument
                // is passed here.
                DescribeLayoutActions.Add(new DescribeLayoutAction
                {
                    Name = "addselected__v",
                    IsCustom = true,
                    Label = MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_MA_ADD_SELECTED, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_IPAD, "Add Selected ({0})")
                });

                // The delete-line action is added only when the provider reports that
                // contract_line__v records can be deleted. Otherwise close directly follows add
                // selected.
                if (_metadataProvider.CanDelete("contract_line__v"))
                {
                    DescribeLayoutActions.Add(new DescribeLayoutAction
                    {
                        Name = "deleteline__v",
                        Label = MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_DELETE, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Delete")
                    });
                }
                DescribeLayoutActions.Add(new DescribeLayoutAction
                {
                    Name = "closelinepanel__v",
                    Label = MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_CLOSE, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Close")
                });
                // This return keeps edit mode from also receiving the view-mode sign action below.
                return;
            }
            // In view mode, the only action added after the base buttons is viewmodesign__v. Its
            // label uses the same sign__v message key as the edit-mode sign action.
            DescribeLayoutActions.Add(new DescribeLayoutAction
            {
                Name = "viewmodesign__v",
                IsCustom = true,
                Label = MessageManager.getMessageCatalogWithDefault("sign__v", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Sign")
            });
        }

        /// <inheritdoc/>
        internal override void VerifyConfiguration()
        {
            // Base checks run first. Errors found here are appended after any that the base
            // recorded.
            base.VerifyConfiguration();
            
            // A null describe result for contract__v counts as missing permission. Returning right
            // away means this method adds at most one permission error.
            if(_metadataProvider.GetDescribeObjectResult("contract__v", null) == null)
            {
                ConfigurationErrors.Add(MessageManager.getMessageCatalogWithDefault(MSG_COMMON_NO_PERMISSION, MSG_CAT_COMMON, "Your account does not have all the required permissions."));
                return;
            }
            // The contract_line__v check runs only when contract__v was found. It adds the same
            // message if this describe is also unavailable.
            if (_metadataProvider.GetDescribeObjectResult("contract_line__v", null) == null)
            {
                ConfigurationErrors.Add(MessageManager.getMessageCatalogWithDefault(MSG_COMMON_NO_PERMISSION, MSG_CAT_COMMON, "Your account does not have all the required permissions."));
                return;
            }
        }
    }

    /// <summary>
    /// Describes Contract Partner Field Control
    /// </summary>
    internal class DescribeContractPartnerFieldControl : DescribeFieldConfig
    {
        /// <summary>
        /// Constructor for LazyLoader
        /// </summary>
        public DescribeContractPartnerFieldControl() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DescribeContractPartnerFieldControl"/> class.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="item">The item.</param>
        /// <param name="section">The section.</param>
        internal DescribeContractPartnerFieldControl(Field field, DescribeLayoutItem item, DescribeSectionConfig section) : base(field, item, section) { }

        /// <summary>
        /// Picks the control from the name of the field definition. Start and end dates get
        /// partner-specific date controls; any other name uses the base control.
        /// </summary>
        public override TortenexPageField CreateTortenexPageField()
        {
            return this.DescribeField.DefnField.Name switch
            {
                "start_date__v" => new SeltaVo.View.Contract.ContractPartnerStartDatePageField(this),
                "end_date__v" => new SeltaVo.View.Contract.ContractPartnerEndDatePageField(this),
                _ => base.CreateTortenexPageField(),
            };
        }

    }


    /// <summary>
    /// Describes Contract Partner Page
    /// </summary>
    internal class DescribeContractPartnerPage : DescribePageConfigBase
    {
        public DescribeContractPartnerPage(string objectName, string objectType, DescribeLayout layout, bool viewMode) : base(objectName, objectType, layout, viewMode) { }

        /// <inheritdoc/>
        protected override void InitLegacyDetailButtons()
        {
            // The sign action is appended after the base buttons in both view and edit mode, with
            // no permission or mode check.
            base.InitLegacyDetailButtons();
            DescribeLayoutActions.Add(new DescribeLayoutAction
            {
                Name = "sign__v",
                Label = MessageManager.getMessageCatalogWithDefault("SIGN", MSG_CAT_TABLET, "Sign"),
                IsCustom = true
            });
        }

        /// <inheritdoc/>
        public override TortenexPage CreateTortenexPage(VMBase vm = null)
        {
            // Partner pages always render as the contract partner view page.
            return new SeltaVo.View.Contract.VContractPartnerPage(this);
        }

        /// <inheritdoc/>
        protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
        {
            return new DescribeContractPartnerSection(this, section);
        }
    }

    /// <summary>
    /// Describes Contract Partner Section
    /// </summary>
    internal class DescribeContractPartnerSection : DescribeSectionConfig
    {
        public DescribeContractPartnerSection(DescribePageConfigBase parentPage, DescribeLayoutSection section) : base(parentPage, section) { }

        /// <inheritdoc/>
        internal override DescribeFieldConfig CreateDescribeFieldConfig(Field field, DescribeLayoutItem item, DescribeSectionConfig section)
        {
            // The base config is built first, so every field not handled below keeps whatever the
            // base decided.
            DescribeFieldConfig describeFieldConfig = base.CreateDescribeFieldConfig(field, item, section);
            // The signature time keeps its base config but is forced read-only. The early return
            // skips the date replacement below.
            if (field.Name == "signature_datetime__v")
            {
                describeFieldConfig.ReadOnly = true;
                return describeFieldConfig;
            }
            switch (field.Name)
            {
                case "start_date__v":
                case "end_date__v":
                    // For start and end dates, the base config is discarded and replaced. The
                    // replacement later creates the partner start-date and end-date page fields.
                    describeFieldConfig = new DescribeContractPartnerFieldControl(field, item, section);
                    break;
            }

            return describeFieldConfig;
        }

        /// <inheritdoc/>
        internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
        {
            // Partner sections render as the contract partner section view.
            return new SeltaVo.View.Contract.ContractPartnerSection(tortenexPage, this);
        }


    }

    /// <summary>
    /// Describes Contract Section
    /// </summary>
    internal class DescribeContractSection : DescribeSectionConfig
    {
        public DescribeContractSection(DescribePageConfigBase pageCtrl, DescribeLayoutSection section) : base(pageCtrl, section) { }

        /// <inheritdoc/>
        internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
        {
            // Contract sections render as the contract section view.
            return new SeltaVo.View.Contract.ContractSection(tortenexPage, this);
        }
    }
}
