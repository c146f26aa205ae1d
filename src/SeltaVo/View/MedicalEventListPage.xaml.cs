/*
 * Hosts a medical event list page that takes its view model from the navigation parameter, either
 * reusing one stored on a bottom bar item or creating a new one and storing it there. On load it
 * refreshes reused data, gives the two header grids the same height, and sizes the name column and
 * the remaining columns from the grid width. Only after that does it bind the list to
 * EventDisplayData. Header clicks sort and the filter dialog filters through the same view model,
 * the bottom app bar is kept open, and the view model is cleaned up on navigating away.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Windows.System;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.ConnectedMode;
using SeltaVo.View.MedicalEvent;
using SeltaVo.ViewModel.MedicalEvent;
using Binding = Microsoft.UI.Xaml.Data.Binding;
using ColumnDefinition = Microsoft.UI.Xaml.Controls.ColumnDefinition;

namespace SeltaVo.View;

public sealed partial class MedicalEventListPage
{
    public VMMedicalEventList VM { get; set; }
    private VMMedicalEventList _myData;
    private bool _needRefresh;

    public MedicalEventListPage()
    {
        InitializeComponent();
    }

    protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        // Back navigation keeps the view model and DataContext that were set up on the earlier
        // forward visit.
        if(e.NavigationMode == Microsoft.UI.Xaml.Navigation.NavigationMode.Back)
            return;
        if( e.Parameter is VMMedicalEventTortenexSunriseBottomBarItem vmObj )
        {
            if (vmObj.MedEvtListVM is VMMedicalEventList tmp)
            {
                // A reused view model may hold stale rows, so Page_Loaded refreshes it.
                _myData = tmp;
                _needRefresh = true;
            }
            else
            {
                _myData = new VMMedicalEventList();
                // Storing the new view model on the bottom bar item lets the next visit from that
                // item reuse it.
                vmObj.MedEvtListVM = _myData;
            }
        }
        else
        {
            _myData = new VMMedicalEventList();
        }
        VM = _myData;
        DataContext = _myData;
        BottomAppBar.IsOpen = true;
        BottomAppBar.IsSticky = true;
    }


    protected override void OnNavigatedFrom(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);
        VM?.Cleanup();
    }

    private void columnClicked(object sender, RoutedEventArgs e)
    {
        var button = sender as Controls.ColumnHeaderButton.ColumnHeaderButton;
        if (string.IsNullOrEmpty(button?.Tag as string))
        {
            return;
        }

        // The returned direction comes from the button's new toggle state, and the Tag names the
        // field to sort by.
        var sortDir = button.TroggleState();
        _myData.SortList(button.Tag as string, sortDir);
    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {

        if(BottomAppBar!=null)
        {
            BottomAppBar.Closing += BottomAppBar_Closing;
        }
        if (_needRefresh)
        {
            _myData.RefreshData();
        }
        // Both header grids take the taller of their two measured heights so their rows line up.
        var d = TopHeaderGrid.ActualHeight;
        var a = TopLeftHeaderGrid.ActualHeight;
        var height = Math.Max(d, a);
        TopHeaderGrid.Height = height;
        TopLeftHeaderGrid.Height = height;

        SetFirstColumnWidth();
        SetRestColumnWidth();

        var hideProgressRing = new MaskInputProgressRing();
        hideProgressRing.StartProgressRing();
        _myData.UpdateStatusString();
        hideProgressRing.StopProgressRing();

        var data2 = new Binding
        {
            Mode = BindingMode.OneWay,
            Path = new PropertyPath("EventDisplayData")
        };
        // The ItemsSource binding is made only after the column widths and status string have been
        // set.
        MedListViewMain.SetBinding(ItemsControl.ItemsSourceProperty, data2);
    }

    private void Page_Unloaded(object sender, RoutedEventArgs e)
    {
        if(BottomAppBar!=null)
        {
           BottomAppBar.Closing -= BottomAppBar_Closing;
        }
    }


    private void BottomAppBar_Closing(object sender, object e)
    {
        if (BottomAppBar != null)
        {
            // Reopening on every close, together with IsSticky, keeps the bar always shown.
            BottomAppBar.IsOpen = true;
        }
    }

    private async void BtnFilter_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            var vm = new MedicalEventFiltersDialog(_myData.VmMedEventFilters);
            await vm.ShowAsync();

            // Filtering is applied only when the dialog closes through its Apply button.
            if (vm.Result == ViewModel.MySchedule.DialogResult.Yes)
            {
                _myData.VmMedEventFilters.ApplyFiltering();
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private double GetColumnWidth(bool firstField)
    {
        if (firstField)
        {
            return 360;
        }
        return 220;
    }

    private void SetFirstColumnWidth()
    {
        if (VM.OneColumn)
        {
            // In one-column mode a single column fills the grid less a fixed 48 margin.
            VM.FirstColumnWidth = mainMedicalEventGrid.ActualWidth - 48;
        }
        else if (VM.ShowName)
        {
            VM.FirstColumnWidth = GetColumnWidth(true);
        }
        else
        {
            // A width of 0 hides the name column when names are not shown.
            VM.FirstColumnWidth = 0;
        }
    }

    private void SetRestColumnWidth()
    {
        if (VM.OneColumn)
        {
            return;
        }
        // This guard stops a division by zero below.
        if (VM.RestColumnsCount == 0)
        {
            return;
        }

        // Example: a 1400-wide grid with names shown and 3 rest columns gives (1400 - 48 - 360) /
        // 3 ≈ 330.7.
        var width = (mainMedicalEventGrid.ActualWidth - 48 - (VM.ShowName ? GetColumnWidth(true) : 0)) / VM.RestColumnsCount;

        // Widths of 220 or less leave RestColumnWidth unchanged, so a 1000-wide grid giving about
        // 197.3 keeps the earlier value.
        if (width > GetColumnWidth(false))
        {
            VM.RestColumnWidth = width;
        }
    }
}
