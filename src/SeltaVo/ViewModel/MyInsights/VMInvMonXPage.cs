/*
 * Connects an inventory monitoring view model to the XPage base page. The constructor stores it
 * and starts the base page with its selected report. The token override fills the account and
 * record ids from its InvMon object. The request processor is pointed at the view model's
 * in-memory SQL connection for the monitoring header and line objects. With no view model, the
 * page only carries the misconfigured-page error.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Model;
using SeltaVo.ViewModel.InventoryMonitor;
using SeltaVo.Utils.JavaScriptHandler;
using SeltaVo.Utils;
using SeltaVo.Settings;
using SeltaVo.Localization;
using SeltaVo.ViewModel.RecordType;


namespace SeltaVo.ViewModel.MyInsights
{
    public class VMInvMonXPage : VMXPageBasicPage
    {
        private VMInvMon _vmInvMon;

        public VMInvMonXPage(VMInvMon vmInvMon)
        {
            XPageEntryPoint = EntryPoints.Inventory_Monitoring;
            // Init runs only when a report is selected; without one, the page stays uninitialised
            // but shows no error.
            if (vmInvMon != null)
            {
                _vmInvMon = vmInvMon;
                if (vmInvMon.SelectedReport != null)
                {
                    Init(vmInvMon.SelectedReport);
                }
            }
            else
            {
                ErrorMessage = XPagesMessageManager.PageMisconfiguredMessage;
            }
        }

        protected override void InitPageUrlTokenDictionary()
        {
            base.InitPageUrlTokenDictionary();

            PageUrlTokenDictionary[AccountIdToken] = _vmInvMon?.InvMon?.account__v ?? string.Empty;
            PageUrlTokenDictionary[InventoryMonitoringIdToken] = _vmInvMon?.InvMon?.id ?? string.Empty;
        }

        protected override SObject GetXPageCurrentObject()
        {
            return _vmInvMon?.InvMon;
        }

        public override RequestProcessor GetRequestProcessor()
        {
            var processor = base.GetRequestProcessor();
            if (_vmInvMon.MemoryService != null)
            {
                processor.MemoryConnection = _vmInvMon.MemoryService.SQLConnection;
                processor.MemorySObjects.Add("inventory_monitoring__v");
                processor.MemorySObjects.Add("inventory_monitoring_line__v");
            }
            return processor;
        }
    }
}
