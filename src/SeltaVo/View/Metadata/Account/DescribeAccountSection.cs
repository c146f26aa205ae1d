/*
 * Configures one section of an account layout, turning each layout field into a
 * DescribeAccountField and rendering the section as an AccountDetailSection. Formulary layout
 * items are not built as components; they set flags on the parent DescribeAccountPage and hide
 * this section. After the base class builds the section's fields, a synthetic Territory field may
 * be appended at the end. This happens only when the page is in view mode, the territory link
 * setting is on, and the page's HadSetFirstSectionForTerrLink flag is still false.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Settings;
using CommonServiceLocator;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;

namespace SeltaVo.View.Metadata.Account
{
    class DescribeAccountSection : DescribeSectionConfig
    {
        #region Fields
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        #endregion
        #region constructors
        public DescribeAccountSection(DescribePageConfigBase parentPage, DescribeLayoutSection section)
            : base(parentPage, section) { }
        #endregion
        /// <summary>
        /// Every field in this section gets an account-specific config, whatever its type.
        /// </summary>
        internal override DescribeFieldConfig CreateDescribeFieldConfig(Field field,
            DescribeLayoutItem item, DescribeSectionConfig section)
        {
            return new DescribeAccountField(field, item, section);
        }

        /// <summary>
        /// The rendered section is given this config, so it reads its fields and flags from here.
        /// </summary>
        internal override TortenexSection CreateTortenexSection(View.TortenexPage tortenexPage)
        {
            return new SeltaVo.View.AccountDetail.AccountDetailSection(tortenexPage, this);
        }

        bool _isTSFSection = false;
        public bool IsTSFSection
        {
            get
            {
                return _isTSFSection;
            }
        }

        protected override DescribeComponentConfig GetComponentConfig(DescribeLayoutItem item, 
            DescribeSectionConfig section)
        {
            // Only the two formulary item types are intercepted here; every other type is handled
            // by the base class.
            switch (item.Type)
            {
                case LayoutComponentType.FormularyInformation:
                    {
                        // ParentPage must be a DescribeAccountPage here, because the result of the
                        // as-cast is dereferenced whenever the field name matches.
                        var page = ParentPage as DescribeAccountPage;
                        switch (item.Field)
                        {
                            case "Formulary_For_Rep_vod":
                                page.HasFormularyForRep = true;
                                this.ToRender = false;
                                break;
                            case "Formulary_vod":
                                page.HasFormulary = true;
                                this.ToRender = false;
                                break;
                        }
                    }
                    // Null is returned for every formulary item, so no component config is built
                    // for it; a field name that matches neither case also leaves the page flags
                    // and ToRender unchanged.
                    return null;

                // This type uses different field names but sets the same two page flags, so either
                // item type marks the page in the same way.
                case LayoutComponentType.FormularyInformationLGTN:
                    {
                        var page = ParentPage as DescribeAccountPage;
                        switch (item.Field)
                        {
                            case "FormularyForRepLgtnVod":
                                page.HasFormularyForRep = true;
                                this.ToRender = false;
                                break;
                            case "FormularyLgtnVod":
                                page.HasFormulary = true;
                                this.ToRender = false;
                                break;
                        }
                    }
                    return null;
            }
            // Any item type not handled above is passed to the base implementation.
            return base.GetComponentConfig(item, section);
        }

        protected override List<DescribeBaseConfig> BuildPageFields(DescribeLayoutDetailSection detailSection)
        {
            var result = new List<DescribeBaseConfig>();
            // The base result is copied into a new list, so the appended territory field is added
            // to that copy and not to the list the base returned.
            foreach (DescribeBaseConfig config in base.BuildPageFields(detailSection))
            {
                result.Add(config);
            }

            DescribePageConfigBase parentPage = ParentPage;
            DescribeAccountPage accountPage = parentPage as DescribeAccountPage;
            // All four conditions must hold. For example, in edit mode (ViewMode false) no
            // territory field is added, even with the setting on; the same is true when the parent
            // page is not an account page.
            if (accountPage != null                                           &&
                (accountPage.HadSetFirstSectionForTerrLink == false)          &&
                 parentPage.ViewMode                                          &&
                 TortenexSettings.GetBooleanWithDefault("territory_link_on_account__v"))
            {
                // The territory field goes after all the fields that came from the layout.
                result.Add(GetTerritoryLinkField(this));
            }

            return result;
        }

        private DescribeAccountField GetTerritoryLinkField(DescribeSectionConfig section)
        {
            // The field is built in code rather than taken from object metadata, so its name, type
            // and label are set here by hand.
            Field fakeField = new Field();
            fakeField.Name = "TerritoryLink";
            fakeField.Type = FieldType.String;
            // The catalog message is used when present; otherwise the label is "Territory".
            fakeField.Label = MessageManager.getMessageCatalogWithDefault(
                   MessageCatalogConstants.MSG_MYACCOUNTS_TERRITORY, MessageCatalogConstants.MSG_CAT_MYACCOUNTS, "Territory");

            // A null layout item is passed because the field has no place in the layout. The
            // initializer runs after the constructor, so Required false and this Label replace
            // whatever the constructor set.
            return new DescribeAccountField(fakeField, null, section) { Required = false, Label = fakeField.Label };
        }
    }
}
