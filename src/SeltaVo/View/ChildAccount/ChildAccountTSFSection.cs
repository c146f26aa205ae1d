/*
 * Adapts the generic section and field building for child-account pages. ChildAccountTSFSection
 * hides certain fields when its page is a VChildAccountPage. ChildAccountTSFField works only in
 * read-only states. It takes the territory view model from the page's VMChildAccount, builds a
 * read-only page config for "childaccount_tsf__v", and renders those sections under a header that
 * shows the territory. InitPageField must run before CreateControl, because CreateControl
 * collapses the parent section whenever no view model was captured. ChildAccountBestTimesPageField
 * hands the page's VMChildAccount to an OfficeBestTimes control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SeltaVo.ViewModel;
using SeltaVo.View.Metadata;
using SeltaVo.Metadata;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Model;
using SeltaVo.View.Converter;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using ValroNor;

namespace SeltaVo.View.ChildAccount
{
    internal class ChildAccountTSFSection : TortenexSection
    {
        public ChildAccountTSFSection(TortenexPage parentPage, DescribeSectionConfig descr) : base (parentPage, descr)
        {

        }

        /// <summary>
        /// Returning null means no field is created for that config. The blocked names apply only
        /// on a VChildAccountPage, so other pages still get every field from the base class.
        /// </summary>
        protected override TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
        {
            if (ParentPage is VChildAccountPage && _blockedFields.Contains(descrField.DescribeField.DefnField.Name)) return null;
            return base.CreateTortenexPageField(descrField);
        }

        /// <summary>
        /// Replaces the base initialization so that compound fields can be skipped on child-account
        /// pages. Config entries that yield no page field are ignored.
        /// </summary>
        internal override void InitControls()
        {
            foreach (DescribeBaseConfig descrFieldOrSection in DescribeSection.PageFields)
            {
                // Entries marked ForNewOnly are included only while the page is in the NEW state;
                // all other entries are always considered.
                if (!descrFieldOrSection.ForNewOnly || ParentPage.VMState == eObjectState.eObjectState_NEW)
                {
                    TortenexBasePageField f = GetPageField(descrFieldOrSection);
                    if (f != null)
                    {
                        // Compound fields on a VChildAccountPage are neither initialized nor
                        // added, so they never reach PageFields.
                        if (ParentPage is VChildAccountPage && f as TortenexCompoundPageField != null) continue; //skip account field
                        f.InitPageField(this);
                        PageFields.Add(f);
                    }
                }
            }
        }

        /// <summary>
        /// Matched against DefnField.Name with List.Contains, so a name must match exactly,
        /// including case.
        /// </summary>
        internal static List<string> _blockedFields = new List<string> { "territory__v", "name__v", "child_account__v" };
    }

    internal class ChildAccountTSFField : TortenexPageField
    {
        public ChildAccountTSFField(DescribeFieldConfig ctrl) : base(ctrl) { }

        /// <summary>
        /// Resolved once, when the field is constructed, through the service locator.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Stays null unless InitPageField runs in a read-only state and the page's data context is
        /// a VMChildAccount. A null value makes CreateControl hide the parent section.
        /// </summary>
        private VMBase _vmCATSF;
        /// <summary>
        /// Each InitPageField call appends to this list, so a second call would add the same
        /// sections again.
        /// </summary>
        private List<DescribeSectionConfig> _describeSections = new List<DescribeSectionConfig>();

        internal override void InitPageField(TortenexSection section)
        {
            // Only READONLY and READONLY_MODAL continue past this point. New or edit states leave
            // _vmCATSF null, so the section is collapsed later.
            if (Parent.ParentPage.VMState != eObjectState.eObjectState_READONLY && Parent.ParentPage.VMState != eObjectState.eObjectState_READONLY_MODAL) { return; }

            _vmCATSF = InitVM();
            if (_vmCATSF != null)
            {
                // The config is always built as read-only and uses the territory view model's
                // record type, not the page's own record type.
                DescribePageConfigBase descrPage = DescribePageBuilder.CreatePageConfig("childaccount_tsf__v", _vmCATSF.RecordTypeId, eObjectState.eObjectState_READONLY);
                foreach (DescribeSectionConfig ds in descrPage.VSections)
                {
                    _describeSections.Add(ds);
                }
                _vmCATSF.InitBoundCustomProperties(descrPage.BoundCustomProperties);
            }
        }

        /// <summary>
        /// Null when any link in the chain is missing or when the page's data context is not a
        /// VMCallReport.
        /// </summary>
        private VMCallReport CallData
        {
            get { return Parent != null && Parent.ParentPage != null && Parent.ParentPage.DataContext != null ? Parent.ParentPage.DataContext as VMCallReport : null; }
        }

        /// <summary>
        /// Returns the VMTerrAccountInfo of the page's VMChildAccount, or null when the data
        /// context is missing or has another type.
        /// </summary>
        private VMBase InitVM()
        {
            if (Parent != null && Parent.ParentPage != null && Parent.ParentPage.DataContext != null)
            {
                VMChildAccount vmChildAccount = Parent.ParentPage.DataContext as VMChildAccount;
                return vmChildAccount != null ? vmChildAccount.VMTerrAccountInfo : null;
            }
            return null;
        }

      
      
        private FrameworkElement BuildSectionControls()
        {      

            // Without a view model there is no data to show, so no UI is built.
            if (_vmCATSF == null) { return null; }

            var container = new StackPanel();
            container.Margin = new Thickness(-16, 0, 0, 0);

            Border border;

            // When sections exist, the header becomes a 38-high orange bar with rounded right
            // corners. Otherwise it is a borderless wrapper, so only the territory text shows.
            if (_describeSections.Count > 0)
            {
                border = new Border
                {
                    Background = Application.Current.Resources["SubheaderOrange"] as SolidColorBrush,
                    Margin = new Thickness(0, 8, 0, 16),
                    CornerRadius = new CornerRadius(0, 4, 4, 0),
                    Height = 38
                };
            }
            else
            {
                border = new Border()
                {
                    BorderThickness = new Thickness(0, 0, 0, 0),
                    BorderBrush = Application.Current.Resources["ColorV"] as SolidColorBrush,
                };
            }

            // The header text is the territory__v value of the territory model.
            TextBlock textBlock = new TextBlock
            {
                Text = (_vmCATSF.Model as MChildAccountTSF).territory__v,
                Style = Application.Current.Resources["LayoutSubSection"] as Style,
                Margin = new Thickness(24, 0, 0, 0)
            };
            border.Child = textBlock;

            container.Children.Add(border);

            StackPanel sectionContainer = new StackPanel();
            // A section whose build returns null is left out, so the container holds only the
            // panels that were actually built.
            foreach (DescribeSectionConfig ds in this._describeSections)
            {
                FrameworkElement section = buildSection(ds);
                if (section != null)
                {
                    sectionContainer.Children.Add(section);
                }
            }
            container.Children.Add(sectionContainer);

            return container;
        }

        /// <summary>
        /// Builds one described section bound to the territory view model. It initializes the
        /// section's controls, registers each distinct VMField with the view model, and then wraps
        /// the section in a toggle panel.
        /// </summary>
        private FrameworkElement buildSection(DescribeSectionConfig ds)
        {
            TortenexSection section = ds.CreateTortenexSection(Parent.ParentPage);
            // This runs before the null check below, so a null section from CreateTortenexSection
            // would fail here first.
            section.DataContext = _vmCATSF;
            if (section != null)
            {
                section.InitControls();
            }
            // The HashSet keeps a VMField shared by several page fields from being registered
            // twice.
            ISet<VMField> fields = new HashSet<VMField>();
            foreach (TortenexBasePageField tortenexBasePageField in section.PageFields)
            {
                VMField vmField = tortenexBasePageField.GetVMField();
                if (vmField != null)
                {
                    fields.Add(vmField);
                }
            }
            _vmCATSF.AddVMFields(fields.ToList());
            FrameworkElement sectionPanel = section.BuildToggleSection(new Thickness(16, 0, 16, 10), null, true, TypographyThemeResourceKey.Subtitle);

            if (sectionPanel != null)
            {
                // Makes bindings inside the panel resolve against the territory view model instead
                // of the page's data context.
                sectionPanel.DataContext = _vmCATSF;
            }

            return sectionPanel;
        }

        /// <summary>
        /// No separate label; the control draws its own territory header.
        /// </summary>
        public override FrameworkElement CreateLabel()
        {
            return null;
        }

        public override FrameworkElement CreateControl()
        {
            // Hides the whole parent section when "tsf__v" has no describe result or when
            // InitPageField captured no view model.
            if (_metadataProvider.GetDescribeObjectResult("tsf__v", null) == null || _vmCATSF == null)
            {
                Parent.Visible = Visibility.Collapsed;
                return null;
            }

            return BuildSectionControls();
        }
    }


    internal class ChildAccountBestTimesPageField : TortenexPageField
    {
        public ChildAccountBestTimesPageField(DescribeFieldConfig ctrl) : base (ctrl) { }

        private VMChildAccount ChildAccountData
        {
            get { return Parent != null 
                    && Parent.ParentPage != null 
                    && Parent.ParentPage.DataContext != null 
                        ? Parent.ParentPage.DataContext as VMChildAccount : null; }
        }

        public override FrameworkElement CreateLabel()
        {
            return null;
        }

        public override FrameworkElement CreateControl()
        {
            // ChildAccountData is null when the page's data context is not a VMChildAccount, and
            // that null is passed on as is.
            return new SeltaVo.View.Address.OfficeBestTimes(ChildAccountData);
        }
    }
}
