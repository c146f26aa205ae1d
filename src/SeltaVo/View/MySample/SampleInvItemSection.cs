/*
 * Builds the collapsible section that lists sample inventory line items on a page whose data
 * context is a VMSampleInventory. The constructor captures that view model and, when the page
 * layout has at least one detail section, wraps the first one as the section's describe config.
 * ToRender decides visibility from the page state and the view model's item collection.
 * BuildToggleSection fills the section panel with a line-edit control bound to the same view model
 * and wraps it in an Expander titled with the object's plural label.
 */
using Microsoft.UI.Xaml;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.MySample;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.MySample;
using SeltaVo.ViewModel.MySample;
using SeltaVo.ViewModel;
using Metadata.SeltaVo.Metadata.VaultObject;
using SQLite;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Expander = SeltaVo.View.Controls.Expander;

namespace SeltaVo.View.MySample
{
    class SampleInvItemSection : TortenexSection
    {
        private VMSampleInventory _vm;

        public SampleInvItemSection(TortenexPage parentPage) : base(parentPage, null)
        {
            // Null when the page's data context is not a VMSampleInventory; SampleInvItems then
            // returns null and ToRender collapses the section.
            _vm = this.ParentPage.DataContext as VMSampleInventory;

            var firstDetailSection = parentPage.DescribePage.Layout.DetailSections.FirstOrDefault();
            if (firstDetailSection != null)
                DescribeSection = new DescribeSampleInvSection(parentPage.DescribePage, firstDetailSection);
        }

        private readonly global::Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider
            _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<global::Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();

        /// <summary>
        /// Visible only when the page is editable or read-only and at least one inventory item
        /// exists; a missing page, any other state, or a null or empty item list gives Collapsed.
        /// </summary>
        internal override Visibility ToRender()
        {
            if (this.ParentPage != null)
            {
                if (this.ParentPage.VMState == eObjectState.EDITABLE || this.ParentPage.VMState == eObjectState.READ_ONLY)
                {
                    if (this.SampleInvItems != null && this.SampleInvItems.Count > 0)
                    {
                        return Visibility.Visible;
                    }
                }
            }

            return Visibility.Collapsed;
        }

        internal FrameworkElement Render()
        {
            return new SampleInvLineEditCtrl() { DataContext = _vm };
        }

        public override FrameworkElement BuildToggleSection(Thickness margin, VMBase dataContext = null, bool showBorders = true,TypographyThemeResourceKey headerTypographyKey = TypographyThemeResourceKey.BaseMediumBold)
        {
            this.section.Margin = margin;
            // Clearing first means a repeated build replaces the previous control instead of
            // stacking a second one beside it.
            this.section.Children.Clear();
            this.section.Children.Add(Render());

            // Stays empty when no describe result exists for the object, so the Expander then
            // shows no header text.
            string headerLabel = "";

            DescribeObjectResult descObjResult =
                _metadataProvider.GetDescribeObjectResult("sample_inventory_item__v", null);
            if (descObjResult != null)
                headerLabel = descObjResult.LabelPlural;

            return new Expander(headerLabel, this.section, null, null, showBorders, headerTypographyKey);
        }

        public virtual ObservableCollection<MSampleInventoryItem> SampleInvItems
        {
            get
            {
                if (_vm != null)
                    return _vm.SampleInvItems;

                return null;
            }
        }
    }
}
