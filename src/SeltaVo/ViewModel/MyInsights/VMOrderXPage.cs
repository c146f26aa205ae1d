/*
 * Connects an order view model to the XPage base page. The order supplies the account and order
 * ids for the URL tokens and serves as the current object. The request processor also reads orders
 * and order lines from the view model's in-memory SQL connection. It registers NOT IN clauses,
 * keyed by object name, built from the ids of this order and its delivery orders.
 */
using System.Collections.Generic;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.Utils.JavaScriptHandler;
using SeltaVo.Utils;
using SeltaVo.Settings;
using SeltaVo.Localization;
using SeltaVo.ViewModel.RecordType;
using SeltaVo.Repository;
using SeltaVo.Service;
using Tortenex.CrmDesktop.Common.Utilities;

namespace SeltaVo.ViewModel.MyInsights
{
    public class VMOrderXPage : VMXPageBasicPage
    {
        private VMOrder _vmOrder;

        public VMOrderXPage(VMOrder vmOrder)
        {
            XPageEntryPoint = EntryPoints.Orders;
            if (vmOrder != null)
            {
                _vmOrder = vmOrder;
                if (vmOrder.SelectedReport != null)
                {
                    Init(vmOrder.SelectedReport);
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

            PageUrlTokenDictionary[AccountIdToken] = _vmOrder?.Order?.account__v ?? string.Empty;
            PageUrlTokenDictionary[OrderIdToken] = _vmOrder?.Order?.id ?? string.Empty;
        }

        protected override SObject GetXPageCurrentObject()
        {
            return _vmOrder?.Order;
        }

        public override RequestProcessor GetRequestProcessor()
        {
            var processor = base.GetRequestProcessor();
            if (_vmOrder.MemoryService != null)
            {
                processor.MemoryConnection = _vmOrder.MemoryService.SQLConnection;
                processor.MemorySObjects.Add("order__v");
                processor.MemorySObjects.Add("order_line__v");

                // destinationOrderIds holds only this order's ids, for the parent_order__v clause;
                // allOrderIds adds every delivery order's ids, for the order line clause. Both
                // server ids and, when set, mobile ids are collected, and the sets drop repeats.
                HashSet<string> destinationOrderIds = new HashSet<string>();
                HashSet<string> allOrderIds = new HashSet<string>();
                allOrderIds.Add(_vmOrder.Order.id);
                destinationOrderIds.Add(_vmOrder.Order.id);
                if(!string.IsNullOrEmpty(_vmOrder.Order.mobile_id__v))
                {
                    allOrderIds.Add(_vmOrder.Order.mobile_id__v);
                    destinationOrderIds.Add(_vmOrder.Order.mobile_id__v);
                }

                foreach(var deliveryOrder in _vmOrder.DeliveryOrders)
                {
                    allOrderIds.Add(deliveryOrder.id);
                    if(!string.IsNullOrEmpty(deliveryOrder.mobile_id__v))
                    {
                        allOrderIds.Add(deliveryOrder.mobile_id__v);
                    }
                }

                // For example, an order with id A, mobile id B and one delivery order C gives
                // parent_order__v NOT IN over A and B, and order__v NOT IN over A, B and C.
                processor.DatabaseExcludeClauses.Add("order__v", $" parent_order__v NOT IN  {StringUtils.ToCommaSeperated(destinationOrderIds)} ");
                processor.DatabaseExcludeClauses.Add("order_line__v", $" order__v NOT IN  {StringUtils.ToCommaSeperated(allOrderIds)} ");
            }

            return processor;
        }
    }
}
