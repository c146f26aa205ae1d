/*
 * Home and report commands for the My Insights sunrise bar; the report command takes an
 * OrderReport.
 */
using CommunityToolkit.Mvvm.Input;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.ViewModel;

public interface IHomeMyInsightsSunrisebar
{
    RelayCommand CommandGoHome { get; }

    RelayCommand<OrderReport> CommandMyInsightReport { get; }
}
