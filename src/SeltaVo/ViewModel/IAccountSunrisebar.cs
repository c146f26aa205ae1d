/*
 * Commands an account sunrise bar exposes, named after their actions, plus a settable account id.
 * Three of them take an OrderReport parameter.
 */
using CommunityToolkit.Mvvm.Input;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.ViewModel;

public interface IAccountSunrisebar
{
    RelayCommand Commandview_hierarchy__v { get; }

    RelayCommand<OrderReport> Commandkolprofile__v { get; }

    RelayCommand Commandview_account_detail__v { get; }

    RelayCommand Commandsphereofinfluence__v { get; }

    RelayCommand Commandview_timeline__v { get; }
    
    RelayCommand<OrderReport> Commandcustom_reports__v { get; }

    RelayCommand Commandratings__v { get; }

    RelayCommand Commandmultichannel_calendar__v { get; }

    RelayCommand CommandStakeholderNavigator { get; }

    RelayCommand<OrderReport> Commandviewaccountprofileoverride__v { get; }

    string AccountId { get; set; }
}
