/*
 * Shows the address grid used during account creation, with help text telling the user to select
 * at least one address. The text comes from the account-soundex message catalog, with the given
 * English sentence as default.
 */
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Tortenex.CrmDesktop.Services.Interfaces;
using SeltaVo.Settings;
using SeltaVo.ViewModel.NAW;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Services;
using Tortenex.CrmDesktop.Common.Interfaces;
namespace SeltaVo.View.Controls.NAW;

public sealed partial class VNAWAddressGrid : UserControl
{
    /// <summary>
    /// Field initializers run before the constructor body, so this is resolved from the service
    /// locator before InitializeComponent.
    /// </summary>
    private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

    public VNAWAddressGrid()
    {
        InitializeComponent();

        HelpText.Text = MessageManager.getMessageCatalogWithDefault("ADDR_LIST_ONE_REQUIRED", MessageCatalogConstants.MSG_CAT_ACCOUNTSOUNDEX,
            "Add an address from the list. At least one address must be selected.");
    }
}
