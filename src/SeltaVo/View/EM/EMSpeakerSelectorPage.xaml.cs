/*
 * Page that takes its view model from the navigation parameter, lets that view model trigger a
 * filter reset, and turns filter selection events into IsSelected flags, passing each batch of
 * changes to the view model with the active filters read beforehand.
 */
using System;
using Windows.System;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.View.Controls.EM;
using SeltaVo.ViewModel.EM;
using EMMessages = SeltaVo.Localization.EMMessageManager;

namespace SeltaVo.View.EM
{
    public sealed partial class EMSpeakerSelectorPage : Page
    {
        public VMEMSpeakerSelector ViewModel => (VMEMSpeakerSelector)DataContext;

        public EMSpeakerSelectorPage() => InitializeComponent();

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // This must come before the next line, because ViewModel casts DataContext and throws
            // if the parameter is not a VMEMSpeakerSelector.
            DataContext = e.Parameter;
            ViewModel.PerformResetFilters = ResetFilters;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Drops the callback so the view model no longer holds a delegate into this page once
            // it is left.
            ViewModel.PerformResetFilters = null;
            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Both filter sections reset inside one batch, so the view model is notified once rather
        /// than twice.
        /// </summary>
        private void ResetFilters() =>
            NotifySelectionChanges(
                () =>
                {
                    ServiceFilters.Reset();
                    TrainingFilters.Reset();
                }
            );

        private void FilterSection_SelectionChanged(object sender, SelectionChangedEventArgs<IEMRecordFilter> e) =>
            NotifySelectionChanges(
                () =>
                {
                    e.AddedItems.ForEach(i => i.IsSelected = true);
                    e.RemovedItems.ForEach(i => i.IsSelected = false);
                }
            );

        private void NotifySelectionChanges(Action performChanges)
        {
            // Read before performChanges runs, so FilterSelectionChanged receives the value from
            // before the change.
            var oldActiveFilters = ViewModel.ActiveFilters;
            performChanges();
            ViewModel.FilterSelectionChanged(oldActiveFilters);
        }
    }
}
