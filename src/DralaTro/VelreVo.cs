using System;
using SeltaVo;
using SeltaVo.Model;
using SeltaVo.Sync;
using System.Threading.Tasks;
using SeltaVo.View.Controls;
using SeltaVo.View.Align;
using Windows.ApplicationModel;
using Microsoft.UI.Xaml;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Services.Interfaces;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Services.Core.Settings;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.SettingsPane;
using Windows.Web.Http;
using System.Net.Sockets;

namespace DralaTro
{
    /// <summary>
    /// Test-automation facade over the app's view models. Every property reads the current
    /// view-model value on each access, so results reflect whatever those view models hold at that
    /// moment.
    /// </summary>
    public class VelreVo
    {
        /// <summary>
        /// Set once in the constructor and passed unchanged to every sync this instance starts.
        /// </summary>
        private bool ShowHomePage;
        private VMGeneralPage vmGeneralPage;
        private VMDatabasePage vmDatabasePage;

        #region Constructors
        public VelreVo(bool showHomePage)
        {
            ShowHomePage = showHomePage;
            // Resolved through the service locator, so the locator must be configured before this
            // object is built. The general-page view model may be shared with the rest of the app.
            vmGeneralPage = CommonServiceLocator.ServiceLocator.Current.GetInstance<VMGeneralPage>();
            // A new instance owned by this object, not taken from the locator.
            vmDatabasePage = new VMDatabasePage();
        }

        #endregion

        #region Public Methods
        //Launch the Sync window using the specified sync type (if  ot is NOT manual sync)
        //SyncType is SyncCommand enum (eg: SyncCommand.IncrementalSync,  SyncCommand.SmartSync, etc...)
        public async Task<bool> Sync(SyncCommand SyncType)
        {
            // The third argument is the negation of CommFunc.AppxLaunchedByProtocol and the fourth
            // is always false. The result is whatever InvokeSync reports.
            return (await VMSyncWindow.Instance.InvokeSync(ShowHomePage, SyncType, !CommFunc.AppxLaunchedByProtocol, false));
        }
        
        //Return the org name
        public string Orgname { get {return vmGeneralPage.OrgName; } }
        //Return the username
        public string Username { get { return vmGeneralPage.Username; } }
        //Return the tablet version
        public string Version { get { return AppConst.VERSION_NUMBER; } }
        //Return the tablet version label
        public string VersionLabel { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_VERSION, MessageCatalogConstants.MSG_CAT_TABLET, "Version", new string[] { "" }); } }
        //Return the last sync in time / date form
        public string LastSync { get { return vmDatabasePage.LastSync; } }
        //Returns the DB size in string form
        public string DBSize { get { return vmDatabasePage.DBSize; } }
        //Returns the last DB refresh in date / time form
        public string LastRefresh { get { return vmDatabasePage.LastRefresh; } }
        //Returns the total number of object records
        public int RecordCount { get { return vmDatabasePage.ObjInfo.Count; } }

        #endregion

    }
}
