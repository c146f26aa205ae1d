using System;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;
using Windows.System;
using Windows.UI.Core;
using MelneDor.HostApp.Applications.ViewModels;
using MelneDor.HostApp.Applications.ViewModels.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.Views.Features;

namespace MelneDor.HostApp.Presentation.Views
{
   public partial class MediaLibraryTopBar : MediaLibraryTopBarBase
   {
      #region Fields

      bool _hasSearchGridMoved;
      Panel _searchOriginalParent;
      IMediaLibraryRootVM _rootVM;
      bool _IsFirstSearchFocus = true;
      /// <summary>
      /// -1 means the original position has not been captured yet; it is set once, on the first
      /// move to the second line, and then reused for every move back.
      /// </summary>
      int _searchOriginalIndex = -1;

      #endregion

      #region Constructor

      public MediaLibraryTopBar()
      {
         InitializeComponent();

         Loaded += (x, y) =>
         {
            // The cast throws if DataContext is not a MediaLibraryTopBarViewModel.
            ViewModel = (MediaLibraryTopBarViewModel)DataContext;
         };

         this.WhenActivated(disposable =>
         {
            // Observable.Return gives each menu item a fixed parameter, so both items share one
            // command and differ only by mode.
            this.BindCommand(ViewModel, vm => vm.ChangeSearchMode, v => v.StandardSearch, Observable.Return(TextSearchMode.Standard)).DisposeWith(disposable);
            this.BindCommand(ViewModel, vm => vm.ChangeSearchMode, v => v.AdvancedSearch, Observable.Return(TextSearchMode.Advanced)).DisposeWith(disposable);

            this.Bind(ViewModel, vm => vm.SearchText, v => v.SearchText.Text).DisposeWith(disposable);
            this.OneWayBind(ViewModel, vm => vm.MediaLabel, v => v.MediaTextBlock.Text).DisposeWith(disposable);
            this.OneWayBind(ViewModel, vm => vm.SearchWatermark, v => v.SearchText.PlaceholderText).DisposeWith(disposable);
            this.OneWayBind(ViewModel, vm => vm.StandardSearchLabel, v => v.StandardSearch.Text).DisposeWith(disposable);
            this.OneWayBind(ViewModel, vm => vm.AdvancedSearchLabel, v => v.AdvancedSearch.Text).DisposeWith(disposable);

            this.OneWayBind(ViewModel, vm => vm.IsSearchStandard, v => v.SearchStandardIcon.Visibility).DisposeWith(disposable);
            this.OneWayBind(ViewModel, vm => vm.IsSearchAdvanced, v => v.SearchAdvancedIcon.Visibility).DisposeWith(disposable);
            this.OneWayBind(ViewModel, vm => vm.MediaLibraryVM.IsSelectSearchModeEnabled, v => v.OpenSearchModeMenu.Visibility).DisposeWith(disposable);
            // This is the inverse of the binding above: the plain icon shows only when the mode
            // menu is hidden.
            this.OneWayBind(ViewModel, vm => vm.MediaLibraryVM.IsSelectSearchModeEnabled, v => v.OnlySearchIcon.Visibility, x => x ? Visibility.Collapsed : Visibility.Visible).DisposeWith(disposable);

            // On the media agent tab both the search area and the action buttons are collapsed.
            this.OneWayBind(ViewModel, vm => vm.MediaLibraryVM.IsMediaAgentTabSelected, v => v.SearchGrid.Visibility, x => x ? Visibility.Collapsed : Visibility.Visible).DisposeWith(disposable);
            this.OneWayBind(ViewModel, vm => vm.MediaLibraryVM.IsMediaAgentTabSelected, v => v.SearchButtonPanel.Visibility, x => x ? Visibility.Collapsed : Visibility.Visible).DisposeWith(disposable);
            // Searchbox gets focused when requested from view model
            this.ViewModel.WhenAnyValue(vm => vm.RequestSearchTextFocus)
               .Skip(1)
               .ObserveOn(RxApp.MainThreadScheduler)
               .Subscribe(_ => SearchText.Focus(FocusState.Programmatic))
               .DisposeWith(disposable);

            // Move search box between first and second line based upon FindPresentationMode
            _rootVM = ServiceLocator.Current.GetInstance<IMediaLibraryRootVM>();
            // Without a root view model the box simply stays on the first line. WhenAnyValue emits
            // the current values right away, so placement is also correct at activation, not only
            // on later changes.
            if (_rootVM is not null)
               _rootVM.WhenAnyValue(rt => rt.IsFindPresentationMode, rt => rt.IsPresentModeFindPresentationMode)
                       .ObserveOn(RxApp.MainThreadScheduler)
                       .Subscribe(_ => UpdateRelatedUIs())
                       .DisposeWith(disposable);

         });
      }

      #endregion

      /// <summary>
      /// If the switch Search From FindPresentationMode has been thinked yet, we need to update it related UI
      /// If: Find Presentation Mode -> Search is placed on the second row 
      /// Else: Find Presentation is hidden and Search back to the first row
      /// </summary>
      void UpdateRelatedUIs()
      {
         // A missing root view model is treated as not being in find-presentation mode.
         if (_rootVM is not null && _rootVM.IsFindPresentationMode)
         {
            MoveSearchToSecondLine();
         }
         else
         {
            MoveSearchToFirstLine();
         }
      }

      /// <summary>
      /// Move SearchBorder to the row 2 of the Root Grid
      /// </summary>
      void MoveSearchToSecondLine()
      {
         // Guard
         if (SearchBorder.Parent is not Panel currentParent || currentParent == SecondLineForSearchGrid || currentParent != SearchGrid)
            return;

         // Always save the parent panel
         if (_searchOriginalParent is null)
            _searchOriginalParent = currentParent;

         // Always save the index position of the searchBorder inside the parent
         if (_searchOriginalIndex < 0)
            _searchOriginalIndex = currentParent.Children.IndexOf(SearchBorder);

         // Move SearchBorder to the second row
         currentParent.Children.Remove(SearchBorder);  // Remove it from the actual parent (main compoundBar from UserStoreMedia)
         // SearchBorder still carries Grid attached values meant for its old parent. They are
         // reset here so it lands in the single cell of SecondLineForSearchGrid.
         Grid.SetRow(SearchBorder, 0);                 // Row 0 relative to the Second Grid
         Grid.SetColumn(SearchBorder, 0);              // First Column
         Grid.SetColumnSpan(SearchBorder, 1);          // Stretch should mean full width available
         SearchBorder.HorizontalAlignment = HorizontalAlignment.Stretch;
         // NaN means no fixed width. The XAML sets Width to 255, which would override Stretch and
         // keep the box narrow on the second line.
         SearchBorder.Width = double.NaN;

         // Guard
         if (Root.RowDefinitions.Count > 1)
         {
            // Adjust the seconLineGrid (min Height) so that the searchBorder appears on it
            Root.RowDefinitions[1].Height = GridLength.Auto;
         }

         // Adjust the width of SearchGrid (which won't be used animore) to 0
         SearchGrid.Width = 0;

         // Add the SearchBorder to the SecondLineForSearchGrid
         SecondLineForSearchGrid.Children.Add(SearchBorder);
      }

      /// <summary>
      /// Move SearchBorder back to the row 1 of the Root Grid
      /// </summary>
      void MoveSearchToFirstLine()
      {
         // Nothing to do if the box is already in SearchGrid, or if it was never moved, since then
         // no original parent has been recorded.
         if (SearchBorder.Parent is null ||
             SearchBorder.Parent == SearchGrid ||
             _searchOriginalParent is null)
            return;

         // Get actual parent
         var currentParent = SearchBorder.Parent as Panel;

         // Remove it from the last parent
         if (currentParent != null && currentParent != _searchOriginalParent)
            currentParent.Children.Remove(SearchBorder);

         // Reset those properties affected before
         SearchBorder.HorizontalAlignment = HorizontalAlignment.Left;
         // 255 matches the XAML values for SearchBorder and SearchGrid. Keep these in sync with
         // the markup, or the first-line layout will differ after a round trip.
         SearchBorder.Width = 255;
         SearchGrid.Width = 255;

         // Add the SearchBorder back in the original index (in the parent)
         if (_searchOriginalIndex >= 0 && _searchOriginalIndex <= _searchOriginalParent.Children.Count)
         {
            // An index equal to Count is valid for Insert and appends at the end. Anything outside
            // 0..Count falls back to Add.
            _searchOriginalParent.Children.Insert(_searchOriginalIndex, SearchBorder);
         }
         else
         {
            _searchOriginalParent.Children.Add(SearchBorder);
         }
      }
      void SearchText_KeyDown(object sender, KeyRoutedEventArgs e)
      {
         // Any key typed in the box closes the search history, including keys other than Enter and
         // Escape.
         ViewModel.IsSearchHistoryOpen = false;

         // Escape makes the search box empty
         if (e.Key == VirtualKey.Escape)
         {
            // The two-way binding carries the cleared text into the view model's SearchText.
            SearchText.Text = string.Empty;
         }
         // Enter starts the search
         else if (e.Key == VirtualKey.Enter)
         {
            ViewModel.SearchRequested.ExecuteSafe();
         }
      }

      void SearchText_LostFocus(object sender, RoutedEventArgs e)
      {
         // set the border back to default color when the user clicks off the search text out of the editing area  
         Microsoft.UI.Xaml.Media.Brush brush = Application.Current.Resources["TextControlBorderBrush"] as Microsoft.UI.Xaml.Media.Brush;
         // If the resource is missing, the cast yields null and the border loses its brush.
         SearchBorder.BorderBrush = brush;
         SearchBorder.BorderThickness = new Thickness(1, 1, 1, 1);
      }

      void SearchText_GotFocus(object sender, RoutedEventArgs e)
      {
         if (_IsFirstSearchFocus)
         {
            _IsFirstSearchFocus = false;
         }

         // set the border to focused color when the user clicks inside the search text edit area
         Microsoft.UI.Xaml.Media.Brush brush = Application.Current.Resources["TextControlBorderBrushFocused"] as Microsoft.UI.Xaml.Media.Brush;
         SearchBorder.BorderBrush = brush;
         // A 2 px bottom edge marks focus. LostFocus restores it to a uniform 1 px.
         SearchBorder.BorderThickness = new Thickness(1, 1, 1, 2);
      }

      void AddAccelerator(VirtualKeyModifiers keyModifiers, VirtualKey key, MenuFlyoutItem menuFlyoutItem,string keyboardAcceleratorTextOverride = null)
      {
         KeyboardAccelerator accelerator = new KeyboardAccelerator();
         accelerator.Modifiers = keyModifiers;
         accelerator.Key = key;
         
         // An empty or null override leaves the platform's default accelerator text in place.
         if (! string.IsNullOrEmpty(keyboardAcceleratorTextOverride))
         {
            menuFlyoutItem.KeyboardAcceleratorTextOverride = keyboardAcceleratorTextOverride;
         }

         menuFlyoutItem.KeyboardAccelerators.Add(accelerator);
      }


      void SearchText_Loaded(object sender, RoutedEventArgs e)
      {
         if (sender is TextBox searchTextBox)
         {
            // The placeholder presenter is a template part that exists only once the template is
            // applied, hence the lookup in Loaded. It may be absent with a different template.
            var placeholderPresenter = searchTextBox.FindChildByName("PlaceholderTextContentPresenter");
            if (placeholderPresenter != null)
            {
               placeholderPresenter.Margin = new Thickness(0, 2, 0, 0);
            }
         }
      }
   }
}
