/*
 * Forwards each property change of its own scheduler settings object to the scheduler view model
 * held in DataContext. The subscription lasts only from Loaded to Unloaded, so edits made while
 * unloaded are not forwarded.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.ComponentModel;
using SeltaVo.View.MySchedule;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.Scheduler;

public sealed partial class SettingsFlyout : UserControl
{
    public MyScheduleView ParentView { get; set; }
    public VMSchedulerSettings VMSchedulerSettings { get; } = new();

    public SettingsFlyout()
    {
        InitializeComponent();
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        VMSchedulerSettings.PropertyChanged -= VMSchedulerSettings_PropertyChanged;
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        VMSchedulerSettings.PropertyChanged += VMSchedulerSettings_PropertyChanged;
    }

    /// <summary>
    /// Does nothing when DataContext is not a VMScheduler, and passes the whole settings object
    /// rather than the changed property.
    /// </summary>
    private void VMSchedulerSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        (DataContext as VMScheduler)?.OnSettingsChanged(VMSchedulerSettings);
    }
}
