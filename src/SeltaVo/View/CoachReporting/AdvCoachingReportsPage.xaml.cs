/*
 * Shows a coaching-reports page whose view model is its data context, with a related-list panel
 * placed into row 1 of MainGrid once the page loads. Changes to the view model's SearchText are
 * passed to that list as a search. The bottom app bar is opened on navigation and reopened
 * whenever it starts closing, so it stays visible. Handlers added in the constructor and on load
 * are removed when the page unloads.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Service;
using SeltaVo.ViewModel.CoachingReports;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel;
using System.ComponentModel;
using Windows.UI;

namespace SeltaVo.View.CoachReporting {
    public sealed partial class AdvCoachingReportsPage : Page {

        public VMAdvCoachingReportsPage VM { get; private set; }
        private INavigationService _navigationService;
        /// <summary>
        /// Set in Page_Loaded; its panel is shown in the grid and it receives search text.
        /// </summary>
        private AdvCoachingReportsRelatedList _relatedList = null;

		public AdvCoachingReportsPage() {
            this.InitializeComponent();
            VM = new VMAdvCoachingReportsPage();
			DataContext = VM;
            VM.PropertyChanged += VM_PropertyChanged;
            _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();

        }

        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Only SearchText changes are forwarded; other view-model properties are ignored here.
            if(e.PropertyName == "SearchText") {
                _relatedList.ExecuteSearch(VM.SearchText);
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e) {
            OpenBottomAppBar();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e) {
            if(BottomAppBar is not null) {
                BottomAppBar.Closing += BottomAppBar_Closing;
            }
            _relatedList = new AdvCoachingReportsRelatedList();
            if(_relatedList.RLPanel is not null) {
                // Puts the panel in the grid's second row, stretched across its width.
                Grid.SetRow(_relatedList.RLPanel, 1);
                _relatedList.RLPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
                MainGrid.Children.Add(_relatedList.RLPanel);
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e) {
            if(BottomAppBar is not null) {
                BottomAppBar.Closing -= BottomAppBar_Closing;
            }
            if(VM is not null) {
                VM.PropertyChanged -= VM_PropertyChanged;
            }
        }

        private void BottomAppBar_Closing(object sender, object e) {
            // Reopening on every close keeps the app bar shown.
            OpenBottomAppBar();
        }

        void OpenBottomAppBar() {
            if(BottomAppBar is not null) {
                BottomAppBar.IsOpen = true;
                // Sticky stops the bar from being dismissed by interaction elsewhere on the page.
                BottomAppBar.IsSticky = true;
            }
        }
    }
}
