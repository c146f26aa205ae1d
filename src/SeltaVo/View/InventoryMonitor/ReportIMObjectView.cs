/*
 * Report tab for inventory monitoring: a grid with a report combo box in the top row and an
 * XPageHostControl below it. The layout is built lazily by the first call to GetObjectView or the
 * first XPageHost access. Setting VMInvMon updates the DataContext, and it re-initialises the host
 * only if the host already exists. Switching reports logs a summary for the previous report and
 * reloads the host. Cleanup detaches the handler and logs the last report selected.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using SeltaVo.View.Converter;
using SeltaVo.View.MyInsights;
using SeltaVo.ViewModel.InventoryMonitor;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.View.InventoryMonitor;
public class ReportIMObjectView : IObjectView
{
    private Grid _view;
    private TextBlock _reportsErrorBlock;
    private ComboBox _reports;
    private VMInvMon _order;

    public ReportIMObjectView()
    {
        // The grid is created here so the DataContext can be assigned before the layout exists.
        _view = new Grid
        {
            Background = Application.Current.Resources["LayerFillColorDefaultBrushSolid"] as SolidColorBrush,
        };
    }

    public VMInvMon VMInvMon
    {
        get { return _order; }
        set
        {
            // Assigning the same instance does nothing. The check uses the _xPageHost field rather
            // than the property, so setting the view model never builds the layout.
            if (_order != value)
            {
                _order = value;
                _view.DataContext = VMInvMon;

                if (_xPageHost != null)
                {
                    // Init is posted to the UI thread and is not awaited, so the setter returns
                    // before the host has loaded.
                    Tortenex.CrmDesktop.Common.Utilities.DispatcherHelper.CheckBeginInvokeOnUi(async () =>
                    {
                        await XPageHost.Init(VMInvMon.VMInvMonXPage);
                    });
                }
            }
        }
    }

    public void Cleanup()
    {
        if (_reports != null)
            _reports.SelectionChanged -= Reports_SelectionChanged;
        // Report switches log only the report being left, so the report still selected is logged
        // here.
        if (_previousSelectedReport != null)
        {
            SeltaVo.Utils.HTMLReportsUtils.LogMyInsightsReportSummary(_previousSelectedReport.HTMLReport);
        }
    }

    private OrderReport _previousSelectedReport;
    private void Reports_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A null selection is ignored, and _previousSelectedReport keeps its value.
        var currentSelectedItem = (sender as ComboBox).SelectedItem as OrderReport;
        if (currentSelectedItem != null)
        {
            // Uses a reference comparison, so selecting the same report object again logs nothing.
            if (_previousSelectedReport != null && _previousSelectedReport != currentSelectedItem)
            {
                SeltaVo.Utils.HTMLReportsUtils.LogMyInsightsReportSummary(_previousSelectedReport.HTMLReport);
            }
            if (XPageHost != null)
            {
                Tortenex.CrmDesktop.Common.Utilities.DispatcherHelper.CheckBeginInvokeOnUi(async () =>
                {
                    // The host is reloaded from VMInvMon.VMInvMonXPage and not from the selected
                    // item itself.
                    await XPageHost.Init(VMInvMon.VMInvMonXPage);
                });
            }
            _previousSelectedReport = currentSelectedItem;
        }
    }

    XPageHostControl _xPageHost = null;
    /// <summary>
    /// Reading this property builds the whole view if needed, so every caller gets a non-null host.
    /// </summary>
    public XPageHostControl XPageHost
    {
        get
        {
            if (_xPageHost == null)
                GetObjectView();
            return _xPageHost;
        }
    }

    public FrameworkElement GetObjectView()
    {
        // The guard makes sure rows, children and the event handler are added only once.
        if (_xPageHost == null)
        {
            _view.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _view.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            _view.DataContext = VMInvMon;
            _reports = new ComboBox();
            _reports.Style = Application.Current.Resources["TortenexComboBox"] as Style;
            _reports.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Path = new PropertyPath("HtmlReports") });
            _reports.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("HtmlReports.Count"), Mode = BindingMode.OneWay, Converter = new CountGreaterThanOneToVisibility() });
            // A two-way binding keeps the view model's SelectedReport in step with the combo box.
            _reports.SetBinding(Selector.SelectedItemProperty, new Binding { Path = new PropertyPath("SelectedReport"), Mode = BindingMode.TwoWay });
            _reports.HorizontalAlignment = HorizontalAlignment.Center;
            _reports.SelectionChanged += Reports_SelectionChanged;

            Grid.SetRow(_reports, 0);
            _view.Children.Add(_reports);

            _xPageHost = new XPageHostControl() { ShowTitle = false };

            // With no view model yet, loading waits until the VMInvMon setter runs.
            if (VMInvMon != null)
            {
                Tortenex.CrmDesktop.Common.Utilities.DispatcherHelper.CheckBeginInvokeOnUi(async () =>
                {
                    await XPageHost.Init(VMInvMon.VMInvMonXPage);
                });
            }
            Grid.SetRow(_xPageHost, 1);
            _view.Children.Add(_xPageHost);
        }
        return _view;
    }

    public string GetViewName()
    {
        // A fixed name that identifies this view.
        return "InvMonReport";
    }
}
