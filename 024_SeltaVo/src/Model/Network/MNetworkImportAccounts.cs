using System.Collections.ObjectModel;
using SeltaVo.Common.Serialization;
using SeltaVo.Settings;
using SeltaVo.Settings.Features;
using SeltaVo.Utils;
using Newtonsoft.Json;
using Metadata;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Network;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Common;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models;
using Tortenex.CrmDesktop.Common.Models.NetworkMobile;
using SeltaVo.Utils.Network;
using Tortenex.CrmDesktop.Common.Models.Network;
using Tortenex.CrmDesktop.ValroNor.Network;
using Tortenex.CrmDesktop.Common.Models.JsonResponse;
using SeltaVo.Database.DAO;
using SeltaVo.Network.Api.Network;

namespace SeltaVo.Model.Network
{
	/// <summary>
	/// Holds network accounts, addresses and child accounts for import in observable collections,
	/// so the bound UI sees items as they are added or removed.
	/// </summary>
	public class MNetworkImportAccounts
	{
        #region Private Member Variables
        /// <summary>
        /// Each collection is created up front, so it is never null even before anything is loaded.
        /// </summary>
        private ObservableCollection<MNetworkAccount> mNetworkaccounts = new ObservableCollection<MNetworkAccount>();

        private ObservableCollection<MNetworkImportAddress> mNetworkAddresses = new ObservableCollection<MNetworkImportAddress>();

        private ObservableCollection<MNetworkImportChildAccount> mNetworkChildren = new ObservableCollection<MNetworkImportChildAccount>();

        #endregion

    }
}
