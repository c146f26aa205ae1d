/*
 * Builds the configuration for one layout section. For a detail section, the constructor turns
 * each layout item into a field config: a metadata field, a spacer for a hidden field, an admitted
 * app control, or an explicit spacer. It then deduplicates these by label and sets up data binding
 * on each one. Subclasses customise the result through virtual hooks: which app controls are
 * admitted, which field config type is created, and which TortenexSection renders the section.
 * CreateTortenexSectionVMFields renders the section and gathers its view-model fields by name.
 * Section signals are computed lazily from a control section and then cached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Metadata;
using Metadata.SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Utils;
using SeltaVo.View.Metadata.AccountTerritoryInfo;
using SeltaVo.View.Metadata.OverviewAccountDetail;
using SeltaVo.View.Metadata.Surveys;
using SeltaVo.View.Surveys;
using SeltaVo.ViewModel;
using VaultObject = Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.View.Metadata
{
    [DebuggerDisplay("DescribeSectionConfig - {Title} - {DescrSection}")]
    public class DescribeSectionConfig : DescribeSectionConfigBase
    {
        /// <summary>
        /// Null means not yet computed; the SectionSignals getter fills it on first read.
        /// </summary>
        private IReadOnlyList<SectionSignalType> _sectionSignals;
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public List<DescribeBaseConfig> PageFields { get; } = new();
        public bool UseHeading { get; set; } = true;
        public bool ToRender { get; set; } = true;
        /// <summary>
        /// The base set is empty, so no app control item is admitted unless a subclass overrides
        /// this.
        /// </summary>
        internal virtual HashSet<string> ValidAppControlFields { get; } = new();

        /// <summary>
        /// Leaves ParentPage and DescrSection null and PageFields empty.
        /// </summary>
        public DescribeSectionConfig()
        {

        }

        /// <summary>
        /// BuildPageFields runs here and calls virtual members. Any override of them runs before
        /// the subclass constructor body, so it must not depend on state that body sets.
        /// </summary>
        public DescribeSectionConfig(DescribePageConfigBase parentPage, DescribeLayoutSection describeLayoutSection) : base(parentPage)
        {
            DescrSection = describeLayoutSection;
            Title = DescrSection.Title;

            // Sections of any other kind get no page fields.
            if (DescrSection is DescribeLayoutDetailSection detailSection)
            {
                PageFields.AddRange(BuildPageFields(detailSection));
                // Binding starts only after every field is in PageFields.
                PageFields.ForEach((field) => { field.SetDataBinding(); });
            }
        }

        /// <summary>
        /// False both in view mode and when there is no parent page.
        /// </summary>
        public bool IsEditMode => ParentPage?.ViewMode == false;

        public IReadOnlyList<SectionSignalType> SectionSignals
        {
            get
            {
                // Later reads return the cached list, even if DescrSection has changed since.
                if (_sectionSignals != null)
                {
                    return _sectionSignals;
                }

                if (DescrSection is DescribeLayoutControlSection section)
                {
                    // Only signals whose Value is true are kept.
                    _sectionSignals = section.SectionSignals
                        .Where(i => i.Value)
                        .Select(i => i.SectionSignalType)
                        .ToList();
                }
                else
                {
                    // Non-control sections get an empty list rather than null, so callers can
                    // enumerate it without checking.
                    _sectionSignals = Array.Empty<SectionSignalType>();
                }

                return _sectionSignals;
            }
        }
        public string Title { get; set; }
        internal DescribeLayoutSection DescrSection { get; set; }
        public ButtonInfo SectionHeaderButtonInfo { get; set; }

        protected virtual List<DescribeBaseConfig> BuildPageFields(DescribeLayoutDetailSection detailSection)
        {
            // Items that yield no control are dropped first. DistinctByUnless is then keyed on
            // Label, with spacer controls passed as the exempting condition.
            return detailSection.Items
                .Select(CreateDescribeFieldControl)
                .Where(control => control != null)
                .DistinctByUnless(item => item.Label, item => item.GetControlType() == ControlType.Spacer)
                .ToList();
        }

        protected DescribeBaseConfig CreateDescribeFieldControl(DescribeLayoutItem item)
        {
            // A field that is not hidden becomes a field config only if the object's metadata
            // knows it.
            if (item.Type == LayoutComponentType.Field && !ConstantsAPI.HiddenFields.Contains(item.Field))
            {
                // Returns null for a field missing from the parent page object's metadata, so the
                // item is dropped.
                var objField = _metadataProvider.GetObjectField(item.Field, ParentPage.ObjectName);
                if (objField != null)
                {
                    return CreateDescribeFieldConfig(objField, item, this);
                }
            }
            else if(item.Type == LayoutComponentType.Field && ConstantsAPI.HiddenFields.Contains(item.Field))
            {
                // A hidden field keeps its layout position as a spacer, flagged so it can be told
                // apart from a layout spacer.
                return new DescribeSpacerFieldConfig
                {
                    IsFromHiddenField = true
                };
            }
            else if (item.Type == LayoutComponentType.appControl && IsValidFieldAppControl(item.Reference))
            {
                // The metadata control label, defaulting to empty, is passed through
                // GetControlLabel. An empty result falls back to the reference itself. For
                // example, address_cds_status__v takes the label of cds_status__v on address__v.
                var controlLabel = GetControlLabel(item.Reference, _metadataProvider.GetObjectControlLabel(item.Reference, ParentPage.ObjectName, ""));
                var field = new VaultObject.Field
                {
                    Name = item.Reference,
                    Label = string.IsNullOrEmpty(controlLabel) ? item.Reference : controlLabel
                };
                return CreateDescribeFieldConfig(field, item, this);
            }
            else if (item.Type == LayoutComponentType.Spacer)
            {
                return new DescribeSpacerFieldConfig();
            }

            // Reached for app controls that are not admitted and for any other item type; the
            // caller drops the null.
            return null;
        }

        /// <summary>
        /// Hooks that return nothing here; subclasses may supply compound or component configs.
        /// </summary>
        protected virtual DescribeCompoundConfig GetCompoundConfig(DescribeLayoutItem item, DescribeSectionConfig section) => null;
        protected virtual DescribeComponentConfig GetComponentConfig(DescribeLayoutItem item, DescribeSectionConfig section) => null;

        /// <summary>
        /// A null admitted set counts as admitting nothing.
        /// </summary>
        protected bool IsValidFieldAppControl(string controlReference) => ValidAppControlFields?.Contains(controlReference) ?? false;

        /// <summary>
        /// Devolve o <see cref="DescribeFieldConfig"/> correcto de acordo com o objeto
        /// </summary>
        internal virtual DescribeFieldConfig CreateDescribeFieldConfig(VaultObject.Field field, DescribeLayoutItem item, DescribeSectionConfig section)
        {
            return new DescribeFieldConfig(field, item, section);
        }

        internal virtual TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
        {
            return new TortenexSection(tortenexPage, this);
        }

        internal DescribeSectionConfig ShallowCloneWithDescrSection(DescribeLayoutSection descrSection)
        {
            // MemberwiseClone copies every field. The clone therefore shares PageFields,
            // BoundCustomProperties and any cached section signals with this instance, and only
            // DescrSection differs.
            var result = (DescribeSectionConfig)MemberwiseClone();
            result.DescrSection = descrSection;
            return result;
        }

        internal virtual IDictionary<string, VMField> CreateTortenexSectionVMFields(TortenexPage tortenexPage)
        {

            Dictionary<string, VMField> wrapBySectionDictAll = new();

            TortenexSection pageSection = CreateTortenexSection(tortenexPage);
            if (pageSection != null)
            {
                // Controls are initialized before PageFields is read; the loop depends on them.
                pageSection.InitControls();

                foreach (TortenexBasePageField controlChild in pageSection.PageFields)
                {
                    var vmField = controlChild.GetVMField();
                    if (vmField != null)
                    {
                        // Keyed by field name, so a later field with the same name overwrites an
                        // earlier one.
                        wrapBySectionDictAll[vmField.DescribeControl.DefnField.Name] = vmField;
                    }
                }
            }

            return wrapBySectionDictAll;
        }

        internal DescribeFieldConfig GetDescribeFieldConfig(string name)
        {
            // Spacers and other non-field configs are never matched; returns null when no field
            // has this name.
            return PageFields.OfType<DescribeFieldConfig>().FirstOrDefault(f => f.DescribeField.DefnField.Name == name);
        }

        internal bool ContainsFieldConfigs(ISet<string> names)
        {
            return PageFields.OfType<DescribeFieldConfig>().Any(f => names.Contains(f.DescribeField.DefnField.Name));
        }

        internal bool ContainsControlType(string sectionName, ISet<ControlSectionType> controlTypes)
        {
            // A section name not found among the layout's control sections is treated as normal.
            var type = ParentPage.Layout.ControlSections.ToList().FirstOrDefault(x => x.Name == sectionName)?.ControlSectionType ?? ControlSectionType.normal;
            return controlTypes.Contains(type);
        }

        private string GetControlLabel(string controlReference, string labelDefault)
        {
            // Some controls show the label of a related address__v field, and others a localized
            // message. Any reference not listed keeps the label it was given.
            switch (controlReference)
            {
                case "address_cds_status__v":
                    return _metadataProvider.GetObjectFieldLabel("cds_status__v", "address__v", labelDefault);
                case "address_dea_status__v":
                    return _metadataProvider.GetObjectFieldLabel("dea_status__v", "address__v", labelDefault);
                case "account_sample_status__v":
                    return _metadataProvider.GetObjectFieldLabel("sample_status__v", "address__v", labelDefault);
                case "address_state_distr_status__v":
                    return _metadataProvider.GetObjectFieldLabel("state_distributor_status__v", "address__v", labelDefault);
                case "call_conflict_status__v":
                    return Localization.TabletMessageManager.GetDayViewColHeaderConflictStatusMessage();
                case "business_account__v":
                    return Localization.CallReportMessageManager.GetCallLocationMessage();
                default:
                    return labelDefault;
            }
        }
    }
}
