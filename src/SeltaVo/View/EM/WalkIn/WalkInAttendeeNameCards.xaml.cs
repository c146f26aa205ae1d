using System;
using SeltaVo.ViewModel.EM.WalkIn;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using SeltaVo.View.EM.General;
using System.Linq;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Controls.Primitives;
using Tortenex.CrmDesktop.Common.Logging;
using System.Threading.Tasks;
using WinRT;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace SeltaVo.View.EM.WalkIn
{
    /// <summary>
    /// Interaction logic for WalkInAttendeeNameCards.xaml
    /// </summary>
    public sealed partial class WalkInAttendeeNameCards : UserControl, IGenericPagePopup
    {
        readonly VMWalkInNameTiles _vm;

        public VMWalkInNameTiles VM => _vm;

        public WalkInAttendeeNameCards(VMWalkInNameTiles vm)
        {
            _vm = vm;

            // The DataContext is set before InitializeComponent so the {Binding} expressions
            // resolve against the view model from the start.
            DataContext = _vm;

            this.InitializeComponent();
        }

        public Popup PopupHandle { get; set; }
        public object EndResult { get; set; }

        private void BackButtonTapped(object sender, TappedRoutedEventArgs e)
        {
            ClosePopup();
        }

        private void ClosePopup()
        {
            // PopupHandle stays null until the host assigns it, so the back button does nothing
            // when this control is not shown in a popup.
            if (PopupHandle != null)
            {
                PopupHandle.IsOpen = false;
            }
        }

        private async void AttendeeNameCardsMainGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Adiust the view width
            AttendeeNameCardsMainGrid.Width = App.Window.Bounds.Width;
            AttendeeNameCardsMainGrid.Height = App.Window.Bounds.Height;

            // The list and index sources are set only after this short delay instead of during the
            // first layout pass. Removing it changes when the cards are first measured.
            await Task.Delay(150);

            // Update the listview source
            WrapPanelListView.ItemsSource = VM.AttdNameCards;
            IndexLetterCtrl.ItemsSource = PrepareIndexLettersGroup();
        }

        /// <summary>
        /// Scroll the listview to corresponding index card item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GroupButton_Tapped(object sender, TappedRoutedEventArgs e)
        {
            if (sender is FrameworkElement element && element.Tag is string indexLetter)
            {
                // Only index cards are jump targets. A letter with no matching index card does
                // nothing, and the first match is used if there are duplicates.
                if (VM?.AttdNameCards?.FirstOrDefault(x => x.IndexLetter == indexLetter && x.IsIndexCard) is TileItem indexCard)
                {
                    WrapPanelListView.ScrollIntoView(indexCard, ScrollIntoViewAlignment.Leading);
                }
            }
        }

        /// <summary>
        /// Create index letters group from atendee name cards
        /// </summary>
        /// <returns></returns>
        private List<string> PrepareIndexLettersGroup()
        {
            // The letter index follows the order of the index cards in the list. An empty card
            // list gives an empty index.
            return VM.AttdNameCards.Where(x => x.IsIndexCard).Select(x => x.IndexLetter).ToList();
        }

        #region Tapped button registration

        private void DontSeeBtn_Tapped(object sender, TappedRoutedEventArgs e)
        {
            //VM popup will be closed at this step
            VM?.LaunchRegisterCtrlFromNameCards(PopupHandle);
        }

        private void IndividualCard_Tapped(object sender, TappedRoutedEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                // Tapping a card with no attendee, such as an index card, does nothing.
                if (element.Tag is TileItem cardTitle && cardTitle.MEventAttendee != null)
                {
                    //VM popup will be closed at this step
                    VM?.LaunchSignatureCtrlFromNameCards(cardTitle, PopupHandle);
                }
            }
        }

        #endregion
    }

    public class AttendeeNameCardWidthConverter : IValueConverter
    {
        public object Convert(object obj, Type targetType, object parameter, string language)
        {
            if (obj is double objDouble)
            {
                var result = 0.0;
                var divisor = 1.0;
                var param = parameter as string ?? string.Empty;

                //Alphabetical Index Card
                if (param.ToLower() == "index")
                {
                    // An index card spans the full row, so it reserves one 32-unit margin and is
                    // not divided.
                    result = objDouble - 32;
                    divisor = 1;
                }
                //Regular Card
                else
                {
                    //Default numbers of cards per row is 2
                    var numberOfCardsPerRow = 2;
                    //Reserve the padding/margin width(left+right = 32)
                    result = objDouble - 32 * numberOfCardsPerRow;
                    divisor = numberOfCardsPerRow;
                }

                // Worked example: an ActualWidth of 800 with two cards per row gives (800 - 64) /
                // 2 = 368. If the subtraction drops to zero or below, the raw width comes back
                // undivided.
                return result > 0 ? result / divisor : objDouble;
            }

            // Non-double input (e.g. an unset binding value) falls back to a third of the window
            // width instead of leaving the card width unset.
            return App.Window.Bounds.Width / 3;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
