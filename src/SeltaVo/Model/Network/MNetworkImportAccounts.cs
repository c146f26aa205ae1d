/*
 * Keeps three private observable collections, of MNetworkAccount, MNetworkImportAddress and
 * MNetworkImportChildAccount, each created empty when the object is built. Unlike the record
 * models beside it, the class has no base type, no object name and no notifying properties.
 */
using System.Collections.ObjectModel;
using SeltaVo.Settings;
using SeltaVo.Utils;
using Newtonsoft.Json;
using Metadata;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Common;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models;

namespace SeltaVo.Model.Network
{
	public class MNetworkImportAccounts
	{
        #region Private Member Variables
        private ObservableCollection<MNetworkAccount> mNetworkaccounts = new ObservableCollection<MNetworkAccount>();

        private ObservableCollection<MNetworkImportAddress> mNetworkAddresses = new ObservableCollection<MNetworkImportAddress>();

        private ObservableCollection<MNetworkImportChildAccount> mNetworkChildren = new ObservableCollection<MNetworkImportChildAccount>();

        #endregion

    }
}
