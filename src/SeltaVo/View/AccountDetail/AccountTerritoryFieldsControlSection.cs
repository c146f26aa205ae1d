/*
 * Shows an account's territory (tsf__v) fields inside the account detail page. The section exists
 * only when tsf__v metadata is present and the page's VMAccountDetail carries territory info.
 * GetTortenexControl reads that VMTSF and derives view mode. It then loads the tsf__v layout for
 * the record's type, keeps each detail section marked to render and initialises bound custom
 * properties. BuildSectionControls wraps those sections in a titled card. buildSection binds each
 * section to the VMTSF and registers its unique VMFields there.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.ViewModel;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.AccountTerritoryInfo;

using CommonServiceLocator;

namespace SeltaVo.View.AccountDetail
{
    public class AccountTerritoryFieldsControlSection(TortenexPage parentPage, DescribeSectionConfig section) : TortenexControlSection(parentPage, section)
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private bool _viewMode;
        private VMTSF _vmTSF;
        /// <summary>
        /// Filled in GetTortenexControl and read by BuildSectionControls through buildSection.
        /// </summary>
        List<DescribeAcctTerrInfoSection> _describeSections = new();

        protected override bool HasTortenexControl =>
            _metadataProvider.GetDescribeObjectResult("tsf__v") != null
            && (ParentPage.DataContext as VMAccountDetail)?.VMTerrAccountInfo != null;

        protected override FrameworkElement GetTortenexControl()
        {
            _vmTSF = (ParentPage.DataContext as VMAccountDetail)?.VMTerrAccountInfo;
            // Loading is treated like Viewing, so the layout is configured read-only while the
            // record loads.
            _viewMode = ParentPage.VMState == eObjectState.Viewing || ParentPage.VMState == eObjectState.Loading;

            if (_vmTSF != null)
            {
                var tsfLayout = _metadataProvider.GetDescribeLayout("tsf__v", _vmTSF.RecordTypeId);

                if (tsfLayout != null)
                {
                    var describePageConfigBase = new DescribePageConfigBase("tsf__v", _vmTSF.RecordTypeId, tsfLayout, _viewMode);
                    var sections = tsfLayout.DetailSections;

                    if (sections.Any())
                    {
                        foreach (var section in sections)
                        {
                            var accountTerrInfoSection = new DescribeAcctTerrInfoSection(describePageConfigBase, true, section);
                            // Sections whose ToRender is false get no control.
                            if (accountTerrInfoSection.ToRender)
                            {
                                _describeSections.Add(accountTerrInfoSection);
                            }
                        }
                    }

                    // For rendered Layout list of VMFields calculate bound vm custom properties for VMTSF
                    _vmTSF.InitBoundCustomProperties(describePageConfigBase.BoundCustomProperties);
                }
            }

            return BuildSectionControls();
        }

        private FrameworkElement BuildSectionControls()
        {
            // Returns null when the territory view model's model is not an MTSF, even if sections
            // were collected.
            var territory = _vmTSF?.Model as MTSF;
            if (territory == null)
            {
                return null;
            }

            var layout = new StackPanel
            {
                Margin = !_viewMode ? new Thickness(0, 0, 0, 16) : new Thickness()
            };

            var sectionTitle = new TextBlock
            {
                Text = territory.territory_name__v ?? string.Empty,
                Style = ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey.TypographyBodyLarge),
                TextTrimming = TextTrimming.CharacterEllipsis,
                Margin = new Thickness(0, 0, 0, 16),
            };
            layout.Children.Add(sectionTitle);

            var contentLayout = new StackPanel
            {
                Style = Application.Current.Resources["StackPanelQuinaryCardSurfaceStyle"] as Style,
            };
            foreach (var describeSection in _describeSections)
            {
                var section = buildSection(describeSection);
                if (section != null)
                {
                    contentLayout.Children.Add(section);
                }
            }
            layout.Children.Add(contentLayout);

            return layout;
        }

        private FrameworkElement buildSection(DescribeAcctTerrInfoSection ds)
        {
            TortenexSection section = ds.CreateTortenexSection(ParentPage);
            // The section's fields bind against the territory view model, not the account page's
            // DataContext.
            section.DataContext = _vmTSF;
            section?.InitControls();

            // Unique vm fields should be added to VMTSF
            ISet<VMField> uniqueVMFields = new HashSet<VMField>();
            foreach (TortenexBasePageField basePageField in section.PageFields)
            {
                VMField fieldControl = basePageField.GetVMField();
                
                if (fieldControl != null)
                {
                    // to get unique VMFields from the same Territory object, a Set is used.
                    uniqueVMFields.Add(fieldControl);
                }
            }

            // The collected VMFields are handed to VMTSF so the territory view model holds the
            // fields rendered for it.
            _vmTSF.AddVMFields(uniqueVMFields.ToList());
            // Each section becomes a toggle section with 16-pixel side and bottom margins, using
            // the body-large typography for its header.
            return section.BuildToggleSection(new Thickness(16, 0, 16, 16), _vmTSF, false, TypographyThemeResourceKey.TypographyBodyLarge);
        }
    }
}
