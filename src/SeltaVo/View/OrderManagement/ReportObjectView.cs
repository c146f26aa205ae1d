/*
 * Shows an order's reports as a grid with a report picker on top and an XPageHostControl filling
 * the rest, both bound to a VMOrder. GetObjectView builds these parts once, either on its first
 * call or on the first read of XPageHost. The VMOrder setter, the picker's selection handler and
 * the build step each queue XPageHost.Init with VMOrder.VMOrderXPage on the UI dispatcher: the
 * setter and the build step only when a report is selected, and the setter only once the host
 * exists. When the selection moves to a different report, and again at Cleanup, a summary of the
 * previously selected report is logged through HTMLReportsUtils.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Common;
using SeltaVo.Utils;
using SeltaVo.View.Controls.OrderManagement;
using SeltaVo.View.Converter;
using SeltaVo.View.MyInsights;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.View.OrderManagement
{
    internal class ReportObjectView : IObjectView
    {
        private Grid _view;
        private ComboBox _reports;
        private VMOrder _order;
        /// <summary>
        /// Holds the last report the selection handler accepted, so its summary is logged once when
        /// the selection moves to another report or at Cleanup.
        /// </summary>
        private OrderReport _previousSelectedReport;

        private XPageHostControl _xPageHost;

        public ReportObjectView()
        {
            _view = new Grid {Background = Application.Current.Resources["LayerFillColorDefaultBrushSolid"] as SolidColorBrush};
        }

        public VMOrder VMOrder
        {
            get => _order;

            set
            {
                if (_order != value)
                {
                    _order = value;
                    _view.DataContext = VMOrder;
                    // The host is reinitialized only if the view is already built; otherwise
                    // GetObjectView starts the init when it builds the host.
                    if (_xPageHost != null && _order?.SelectedReport != null)
                    {
                        DispatcherHelper.CheckBeginInvokeOnUi(async () =>
                        {
                            await XPageHost.Init(VMOrder.VMOrderXPage);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the selection handler and logs the summary of the report that was selected
        /// last, if there is one.
        /// </summary>
        public void Cleanup()
        {
            if (_reports != null)
                _reports.SelectionChanged -= Reports_SelectionChanged;
            if (_previousSelectedReport != null)
            {
                HTMLReportsUtils.LogMyInsightsReportSummary(_previousSelectedReport.HTMLReport);
            }
        }

        private void Reports_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_reports.SelectedItem is OrderReport selectedItem)
            {
                // Selecting the same report again logs nothing.
                if (_previousSelectedReport != null && _previousSelectedReport != selectedItem)
                {
                    HTMLReportsUtils.LogMyInsightsReportSummary(_previousSelectedReport.HTMLReport);
                }
                // Reading XPageHost builds the view when the host is missing, so this check passes
                // once the getter returns.
                if (XPageHost != null)
                {
                    DispatcherHelper.CheckBeginInvokeOnUi(async () =>
                    {
                        await XPageHost.Init(VMOrder.VMOrderXPage);
                    });
                }
                _previousSelectedReport = selectedItem;
            }
        }

        public XPageHostControl XPageHost
        {
            get
            {
                // GetObjectView assigns the host field when it builds the view.
                if (_xPageHost == null)
                    GetObjectView();
                return _xPageHost;
            }
        }

        /// <summary>
        /// The null check on the host makes construction happen only once; later calls return the
        /// same grid.
        /// </summary>
        public FrameworkElement GetObjectView()
        {
            if (_xPageHost == null)
            {
                _view.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                _view.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                _view.DataContext = VMOrder;

                _reports = new ComboBox
                {
                    Style = Application.Current.Resources[StaticConstants.TortenexComboBox] as Style,
                    MinWidth = 250,
                    Margin = new Thickness(16, 8, 16, 8)
                };
                _reports.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Path = new PropertyPath("OrderReports") });
                // The converter turns the report count into the picker's visibility.
                _reports.SetBinding(ComboBox.VisibilityProperty, new Binding { Path = new PropertyPath("OrderReports.Count"), Mode = BindingMode.OneWay, Converter = new CountGreaterThanOneToVisibility() });
                // The binding is TwoWay, so picking a report writes SelectedReport back to the
                // view model; the SelectionChanged handler then reinitializes the host.
                _reports.SetBinding(Selector.SelectedItemProperty, new Binding { Path = new PropertyPath("SelectedReport"), Mode = BindingMode.TwoWay });
                _reports.HorizontalAlignment = HorizontalAlignment.Left;
                _reports.SelectionChanged += Reports_SelectionChanged;

                Grid.SetRow(_reports, 0);
                _view.Children.Add(_reports);

                _xPageHost = new XPageHostControl {ShowTitle = false};
                // The init is queued, and it reads XPageHost only after the host has been assigned
                // on the line above.
                if (VMOrder?.SelectedReport != null)
                {
                    DispatcherHelper.CheckBeginInvokeOnUi(async () =>
                    {
                        await XPageHost.Init(VMOrder.VMOrderXPage);
                    });
                }

                Grid.SetRow(_xPageHost, 1);
                _view.Children.Add(_xPageHost);
            }

            return _view;
        }

        public string GetViewName() { return "OrderReport"; }
    }
}
