/*
 * Builds a new-account wizard page from describe metadata. GetNAWDetailPage creates the describe
 * config and a page whose DataContext is a VMNAWDetail, then calls Init. Init turns each describe
 * section into a TortenexSection through BuildNAWTortenexSection, which binds the section to the
 * sub-view-model matching its object name and registers its fields. The address area is a Grid
 * rebuilt by RenderAddressParentSection, showing either a primary-parent lookup plus address grid
 * or a plain address layout, depending on IsParentWizardEnabled. A two-way bound checkbox and
 * parent selection changes re-render it, refresh territory and child-account sections, and notify
 * the parent control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Metadata;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.NAW;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.NAW;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.NAW;
using SeltaVo.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;

namespace SeltaVo.View {
class NAWDetailPage : TortenexPage {
    /// <summary>
    /// Resolved from the service locator when the page is constructed; used to check whether
    /// addresses may be created.
    /// </summary>
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
    //--------------------------
    // Properties
    //--------------------------


    // keep a reference to the control that is the parent to the NAWDetailPage
    private NAWDetailControl _parentCtrl;
    /// <summary>
    /// Assigned only by the object initializer in GetNAWDetailPage.
    /// </summary>
    public NAWDetailControl ParentCtrl { get { return _parentCtrl; } }
    /// <summary>
    /// Set by BuildNAWTortenexSection for a section named "NAW_Territory_vod"; when no such section
    /// exists it stays null and RefreshTerritorySection does nothing.
    /// </summary>
    internal TortenexSection TerritorySection { get; set; }
    private readonly Thickness NAW_SECTION_MARGIN = new Thickness(16, 0, 16, 0);
    /// <summary>
    /// Created empty in Init; its rows and children are filled by RenderAddressParentSection, so
    /// Init must run first.
    /// </summary>
    internal Grid addrSection;

    //--------------------------
    // Methods
    //--------------------------
    public VMNAWDetail NAWPageDataContext {
      // Returns null when DataContext is not a VMNAWDetail, for example after Cleanup. Most
      // methods below use it without a null check, so they expect the DataContext set by
      // GetNAWDetailPage.
      get {
        return DataContext is VMNAWDetail ? (VMNAWDetail)DataContext : null;
      }
    }

    public String Country { get; set; }

    internal static NAWDetailPage GetNAWDetailPage(string recordTypeId, NAWDetailControl parent, String country, Dictionary<string, object> parameters) {
      var describePageControl = DescribeNAWDetailPage.CreatePageControl(recordTypeId, parent.bEntryPointAccountDetail, country);

      // The object initializer assigns DataContext before Init runs, which Init needs because it
      // writes flags onto NAWPageDataContext.
      NAWDetailPage page = new NAWDetailPage(describePageControl) {
        DataContext = new VMNAWDetail(describePageControl.AccountRecordTypeId, parent.ParentAccountId, country, parameters),
        _parentCtrl = parent,
        Country = country
      };
      page.Init();
      return page;
    }
    //--------------------------
    // Constructor
    //--------------------------
    public NAWDetailPage(DescribeNAWDetailPage describePage)
      : base(describePage) {
    }

    //--------------------------
    // Init
    //--------------------------
    internal void Init() {
      // The state is marked loaded before the sections are built.
      VMState = eObjectState.Loaded;
      DescribeNAWDetailPage describePage = DescribePage as DescribeNAWDetailPage;
      // Copies the describe flags to the view model; IsParentWizardEnabled also sets the
      // checkbox's initial state through its binding.
      NAWPageDataContext.IsParentWizardEnabled = describePage.IsParentAccountWizardEnabled;
      NAWPageDataContext.HasLicenseFieldOnNAW = describePage.HasLicenseField;
      // Each describe section becomes a TortenexSection whose fields are added to its view model.
      foreach (DescribeSectionConfig describeSection in describePage.DescribeSectionControls) {
        TortenexSection page = BuildNAWTortenexSection(describeSection, true);
        VSections.Add(page);
      }
      addrSection = new Grid();

    }

    public void Cleanup() {
      // Each page field is cleaned up before the list is emptied. Afterwards NAWPageDataContext
      // returns null, so the build methods can no longer be used.
      foreach (var sec in VSections) {
        foreach (var pageField in sec.PageFields) {
          pageField.Cleanup();
        }
        sec.PageFields.Clear();
      }
      this.DataContext = null;
    }

    internal FrameworkElement BuildAddressParentSection() {
      // The grid is rebuilt first and then wrapped in an expander with a header chosen by the
      // wizard state at this moment.
      RenderAddressParentSection();
      string headerText;
      if (NAWPageDataContext.IsParentWizardEnabled) {
        headerText = MessageManager.getMessageCatalogWithDefault("PARENT_ACCT_ADDR_INFO", MessageCatalogConstants.MSG_CAT_ACCOUNTSOUNDEX, "Parent Account and Address Information");
      } else {
        headerText = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_ADDRESS_REQUIRED_INFO, MessageCatalogConstants.MSG_CAT_TABLET);
      }

      // RenderAddressParentSection resets the margin to (16,0,16,0); only the top is then raised,
      // giving (16,16,16,0).
      addrSection.Margin = new Thickness(addrSection.Margin.Left, 16, addrSection.Margin.Right, addrSection.Margin.Bottom);
      return new Controls.Expander(headerText, addrSection, null, null, true, TypographyThemeResourceKey.ListHeader_Regular, true);
    }
    internal void RenderAddressParentSection() {
      addrSection.Margin = NAW_SECTION_MARGIN;
      // Children are cleared so a re-render after a checkbox click replaces the previous content.
      addrSection.Children.Clear();
      // Gives the checkbox binding below the VMNAWDetail to resolve "IsParentWizardEnabled"
      // against.
      addrSection.DataContext = NAWPageDataContext;
      DescribeNAWDetailPage descNawDetailPage = DescribePage as DescribeNAWDetailPage;

      addrSection.RowDefinitions.Add(new RowDefinition());
      // Checkbox section
      Border checkboxSection = new Border {
        Background = Application.Current.Resources["ColorC"] as SolidColorBrush
      };
      CheckBox cb = new CheckBox {
        Content = MessageManager.getMessageCatalogWithDefault("CREATE_FROM_EXISTING_PARENT", MessageCatalogConstants.MSG_CAT_ACCOUNT, "Create from existing parent account?")
      };

      // The click handler reads IsParentWizardEnabled from the view model, so it relies on this
      // two-way binding for the new checked state.
      cb.SetBinding(ToggleButton.IsCheckedProperty, new Binding { Path = new PropertyPath("IsParentWizardEnabled"), Mode = BindingMode.TwoWay });
      cb.Style = (Style)Application.Current.Resources[StaticConstants.TortenexCheckBox];
      // When the option is off the checkbox is collapsed, but row 0 is still added.
      cb.Visibility = descNawDetailPage.IsPAWOptionEnabled ? Visibility.Visible : Visibility.Collapsed;
      cb.Margin = new Thickness(0, 5, 0, 5);
      cb.HorizontalContentAlignment = HorizontalAlignment.Left;
      cb.Click += checkEnablePrimaryParent_Changed;
      checkboxSection.Child = cb;
      Grid.SetColumn(checkboxSection, 0);
      Grid.SetRow(checkboxSection, 0);
      addrSection.Children.Add(checkboxSection);

      addrSection.RowDefinitions.Add(new RowDefinition());
      // The primary parent lookup field is required only while the wizard is on.
      var primaryParentLookupVMField = NAWPageDataContext.VMAcctDetail.GetVMField("primary_parent__v");
      if (primaryParentLookupVMField != null) {
        primaryParentLookupVMField.IsRequired = NAWPageDataContext.IsParentWizardEnabled;
      }

      // Layout: row 0 holds the checkbox; row 1 holds the primary parent section (wizard on) or
      // the address layout (wizard off); row 2 holds the address grid, only with the wizard on and
      // address creation allowed.
      if (NAWPageDataContext.IsParentWizardEnabled) {
        var primaryParentSection = BuildPrimaryParentSection();
        if (primaryParentSection != null) {
          Grid.SetColumn(primaryParentSection, 0);
          Grid.SetRow(primaryParentSection, 1);
          addrSection.Children.Add(primaryParentSection);
        }

        if (_metadataProvider.CanCreate("address__v", true)) {
          // for multi-colum address
          addrSection.RowDefinitions.Add(new RowDefinition());
          VNAWAddressGrid addressGrid = new VNAWAddressGrid();
          addressGrid.DataContext = NAWPageDataContext;
          Grid.SetColumn(addressGrid, 0);
          Grid.SetRow(addressGrid, 2);
          addrSection.Children.Add(addressGrid);
        }
      } else {
        var layoutSection = BuildAddressLayoutSection();
        if (layoutSection != null) {
          Grid.SetColumn(layoutSection, 0);
          Grid.SetRow(layoutSection, 1);
          addrSection.Children.Add(layoutSection);
        }
      }
    }

    // Refresh the territory section when the Primary Parent Wizard checkbox is clicked
    private void RefreshTerritorySection() {
      if (TerritorySection != null) {
        // Re-renders with the current page width and the section's existing DataContext.
        TerritorySection.RenderSection(PageWidth, TerritorySection.DataContext);
      }
    }
    //--------------------------
    // Build the section that is used to display the address information
    //--------------------------
    internal FrameworkElement BuildAddressLayoutSection() {
      DescribeNAWDetailPage describePage = DescribePage as DescribeNAWDetailPage;

      // Returns null when the describe page has no address section or no section could be created;
      // the three builders below follow the same pattern.
      if (describePage.DescAddressSection != null) {
        TortenexSection sec = BuildNAWTortenexSection(describePage.DescAddressSection, true);
        if (sec != null) {
          return sec.BuildToggleSection(new Thickness(0, 0, 0, 0), null, true, TypographyThemeResourceKey.ListHeader_Regular);
        } else {
          return null;
        }
      }
      return null;
    }

    internal FrameworkElement BuildChildAccountSection() {
      DescribeNAWDetailPage describePage = DescribePage as DescribeNAWDetailPage;

      if (describePage.DescChildAccountSection != null) {
        // Unlike the others, the child account section passes false, so its fields go through
        // SetVMFields instead of being added. It also gets 16 px side margins.
        TortenexSection sec = BuildNAWTortenexSection(describePage.DescChildAccountSection, false);
        if (sec != null) {
          return sec.BuildToggleSection(new Thickness(16, 0, 16, 0), null, true, TypographyThemeResourceKey.ListHeader_Regular);
        } else {
          return null;
        }
      }
      return null;
    }

    internal void RemoveChildAccountSection() {
      DescribeNAWDetailPage describePage = DescribePage as DescribeNAWDetailPage;

      if (describePage.DescChildAccountSection != null) {
        // Each child account field value is blanked before the describe section is removed, so
        // earlier input does not stay in the view model.
        foreach (var field in describePage.DescChildAccountSection.PageFields.OfType<DescribeFieldConfig>()) {
          NAWPageDataContext.ChildAccountSectionVM.SetValue(field.DefnField.Name, "");
        }
        describePage.RemoveChildAccountSection();
      }
    }
    internal FrameworkElement BuildPrimaryParentSection() {
      DescribeNAWDetailPage describePage = DescribePage as DescribeNAWDetailPage;

      if (describePage.DescPrimaryAccountSection != null) {
        TortenexSection sec = BuildNAWTortenexSection(describePage.DescPrimaryAccountSection, true);
        if (sec != null) {
          return sec.BuildToggleSection(new Thickness(0, 0, 0, 0), null, true, TypographyThemeResourceKey.ListHeader_Regular);
        } else {
          return null;
        }
      }
      return null;
    }
    internal FrameworkElement BuildLicenseSection() {
      DescribeNAWDetailPage describePage = DescribePage as DescribeNAWDetailPage;

      if (describePage.DescLicenseSection != null) {
        TortenexSection sec = BuildNAWTortenexSection(describePage.DescLicenseSection, true);
        if (sec != null) {
          // The license section uses the page's standard (16,0,16,0) section margin.
          return sec.BuildToggleSection(NAW_SECTION_MARGIN, null, true, TypographyThemeResourceKey.ListHeader_Regular);
        } else {
          return null;
        }
      }
      return null;
    }


    /// <summary>
    /// Picks the section's DataContext by object name; other names leave the DataContext that
    /// CreateTortenexSection produced. Fields are gathered only after InitControls has created the
    /// page fields, then either added to or set on that DataContext.
    /// </summary>
    internal TortenexSection BuildNAWTortenexSection(DescribeSectionConfig descSection, bool addVMFields) {
      Dictionary<string, VMField> vmFields = new Dictionary<string, VMField>();
      TortenexSection sec = descSection.CreateTortenexSection(this);
      if (sec != null && sec.DescribeSection != null) {
        string sObjectName = (sec.DescribeSection as DescribeNAWSectionControl).SObjectName;
        if (!string.IsNullOrEmpty(sObjectName)) {
          if (sObjectName.Equals("account__v")) {
            sec.DataContext = NAWPageDataContext.GetVMAccountDetail();
          } else if (sObjectName.Equals("child_account__v")) {
            sec.DataContext = NAWPageDataContext.ChildAccountSectionVM;
          } else if (sObjectName.Equals("affiliation__v")) {
            sec.DataContext = NAWPageDataContext.GetVMAffiliation();
          } else if (sObjectName.Equals("tsf__v")) {
            sec.DataContext = NAWPageDataContext.GetVMTSF();
          } else if (sObjectName.Equals("address__v")) {
            sec.DataContext = NAWPageDataContext.GetVMAddress();
          } else if (sObjectName.Equals("NAW_Territory_vod")) {
            sec.DataContext = NAWPageDataContext;
            // Kept so checkbox clicks and parent changes can re-render the territory section.
            TerritorySection = sec;
          }
          sec.InitControls();
          foreach (var pageField in sec.PageFields) {
            var fields = pageField.GetVMFields();
            if (fields != null) {
              foreach (var field in fields) {
                // Keyed by field name, so if two page fields expose the same name the later one
                // wins and one VMField per name is passed on.
                vmFields[field.DescribeControl.DefnField.Name] = field;
              }
            }
          }
          // addVMFields is true for every caller except BuildChildAccountSection.
          if (addVMFields) {
            sec.DataContext.AddVMFields(vmFields.Values.ToList());
          } else {
            sec.DataContext.SetVMFields(vmFields, false);
          }
          if (sec.DescribeSection.ParentPage != null) {
            sec.DataContext.InitBoundCustomProperties(sec.DescribeSection.ParentPage.BoundCustomProperties);
          }
        }
      }
      return sec;
    }

    /// <summary>
    /// On a new primary parent, parent addresses are updated, then territory and, when enabled in
    /// settings, the child account section are refreshed.
    /// </summary>
    internal void PrimaryParentAccountSelectionChanged() {
      if (NAWPageDataContext != null) {
        NAWPageDataContext.updateParentAddresses();
      }
      RefreshTerritorySection();
      if (TortenexSettings.IsChildAccountSectionEnabledInWizards) {
        RefreshChildAccountSection();
      }
    }

    /// <summary>
    /// With isVisible false, the parent ID and record type are still updated, but the describe
    /// section is not reinitialized; the parent control is told to hide it.
    /// </summary>
    private void RefreshChildAccountSection(bool isVisible=true) {
      NAWPageDataContext?.updateChildAccountParentAccountId();
      string parentRecordTypeId = NAWPageDataContext?.GetParentRecordType();
      if (isVisible) {
        (DescribePage as DescribeNAWDetailPage)?.InitChildAccountSection(parentRecordTypeId);
      }
      _parentCtrl?.RefreshChildAccountSection(isVisible);

    }

    //--------------------------
    // Event Handlers
    //--------------------------
    private void checkEnablePrimaryParent_Changed(object sender, RoutedEventArgs e) {
      // Order: refresh territory, rebuild the address grid for the new wizard state, show the
      // child section only while the wizard is on, then notify the parent control.
      RefreshTerritorySection();
      RenderAddressParentSection();
      if (TortenexSettings.IsChildAccountSectionEnabledInWizards) {
        RefreshChildAccountSection(NAWPageDataContext.IsParentWizardEnabled);
      }
      if (_parentCtrl != null && _parentCtrl != default(NAWDetailControl)) {
        _parentCtrl.EnablePrimaryParentchanged(NAWPageDataContext.IsParentWizardEnabled);
      }
    }
  }
}
