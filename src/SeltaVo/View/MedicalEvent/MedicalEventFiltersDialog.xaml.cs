/*
 * Lets the user choose event filters in a dialog. On load it preselects the names the view model
 * already holds. Apply hands the list's current selection back to the view model and reports Yes,
 * and Cancel reports Cancel without touching the view model.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.MedicalEvent;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.MedicalEvent;

public sealed partial class MedicalEventFiltersDialog : ContentDialog
{
    public DialogResult Result { get; private set; }
    private readonly VMMedicalEventFilters _vm;
    
    public MedicalEventFiltersDialog(VMMedicalEventFilters vm)
    {
        this.InitializeComponent();
        _vm = vm;
        DataContext = vm;
        // Stays Nothing if the dialog closes any way other than through the two buttons.
        Result = DialogResult.Nothing;
        XamlRoot = App.XamlRoot;
    }

    private void CancelBtn_Clicked(object sender, RoutedEventArgs e)
    {
        this.Result = DialogResult.Cancel;
        this.Hide();
    }

    private void ApplyBtn_Clicked(object sender, RoutedEventArgs e)
    {
        _vm.UpdateSelectedItems(CtrlListView?.SelectedItems);
        this.Result = DialogResult.Yes;
        this.Hide();
    }

    private void CtrlListViewLoaded(object sender, RoutedEventArgs e)
    {
        if (this.CtrlListView.ItemsSource != null)
        {
            foreach (var item in _vm.UserSelectedEventNames)
            {
                this.CtrlListView.SelectedItems.Add(item);
            }    
        }        
    }
}
