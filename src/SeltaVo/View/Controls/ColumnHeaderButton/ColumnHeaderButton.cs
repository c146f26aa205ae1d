/*
 * Shows a sort-direction indicator on a column header button and hides the indicators of its
 * sibling headers. When the button loads, it finds its own ascending and descending indicator
 * images by name, ignoring case. TroggleState reads which direction this button currently shows.
 * It then collapses every indicator image it has gathered under TopLeftColumnButton and
 * ButtonParent, and shows one of its own. The button must have loaded before TroggleState is
 * called, because that method reads the images found on load.
 */
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Views.Features;


namespace SeltaVo.View.Controls.ColumnHeaderButton
{
    public class ColumnHeaderButton : Button
    {
        /// <summary>
        /// Indicator images under this element join the reset list; when the property is null it
        /// adds nothing.
        /// </summary>
        public static readonly DependencyProperty ButtonParentProperty =
            DependencyProperty.Register(
                "ButtonParent",
                typeof(FrameworkElement),
                typeof(ColumnHeaderButton),
                new PropertyMetadata(null)
                );

        /// <summary>
        /// Indicator images under this header button are also gathered for the reset list.
        /// </summary>
        public static readonly DependencyProperty TopLeftColumnButtonProperty =
            DependencyProperty.Register(
                "TopLeftColumnButton",
                typeof(ColumnHeaderButton),
                typeof(ColumnHeaderButton),
                new PropertyMetadata(null)
                );

        private Image _indicatorAscending;
        private Image _indicatorDescending;
        /// <summary>
        /// Built on the first GetIndicatorImages call and never rebuilt, so later changes to
        /// ButtonParent or TopLeftColumnButton are not picked up.
        /// </summary>
        private List<Image> _indicatorImages;

        /// <summary>
        /// Stored in lower case so name matching ignores case.
        /// </summary>
        private readonly string _keyPreFix = "CSortIndicator_".ToLower();
        private readonly string _keyAscend = "CSortIndicator_Ascending".ToLower();
        private readonly string _keyDescend = "CSortIndicator_Descending".ToLower();

        public ColumnHeaderButton()
        {
            Loaded += ColumnHeaderButton_Loaded;
            Unloaded += ColumnHeaderButton_Unloaded;
        }

        /// <summary>
        /// Returns false (descending) only when ascending is currently visible; otherwise it
        /// returns true. For example, the first call on an unsorted column shows ascending, and the
        /// next call shows descending. The state is read before the reset because the reset may
        /// collapse this button's own indicators.
        /// </summary>
        public bool TroggleState()
        {
            bool ascend = true;
            if (_indicatorAscending.Visibility == Visibility.Visible)
            {
                ascend = false;
            }

            ResetAllColumnButtons();

            if (ascend)
                _indicatorAscending.Visibility = Visibility.Visible;
            else
                _indicatorDescending.Visibility = Visibility.Visible;

            return ascend;
        }

        public void ResetAllColumnButtons()
        {
            foreach (var image in GetIndicatorImages())
            {
                image.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// This button's own indicators are collapsed only if they lie under TopLeftColumnButton or
        /// ButtonParent. If both properties are null, the list is empty and the reset does nothing.
        /// </summary>
        private List<Image> GetIndicatorImages()
        {
            if (_indicatorImages == null)
            {
                List<Image> imagesOfCtrl = TopLeftColumnButton?.GetDescendantsOfType<Image>()
                    .Where(x => x.Name.ToLower().StartsWith(_keyPreFix)).ToList()
                    ?? new List<Image>();

                List<Image> imagesOfParent = ButtonParent?.GetDescendantsOfType<Image>()
                    .Where(x => x.Name.ToLower().StartsWith(_keyPreFix)).ToList()
                    ?? new List<Image>();

                _indicatorImages = new List<Image>();
                // An image found under both elements is listed twice and is simply collapsed
                // twice.
                _indicatorImages.AddRange(imagesOfCtrl);
                _indicatorImages.AddRange(imagesOfParent);
            }
            return _indicatorImages;
        }

        /// <summary>
        /// Searches only under this button; if no name matches, the field stays null.
        /// </summary>
        private void ColumnHeaderButton_Loaded(object sender, RoutedEventArgs e)
        {
            var imagesAll = this.GetDescendantsOfType<Image>().Where(x => x.Name.ToLower().StartsWith(_keyPreFix)).ToList();

            _indicatorAscending = imagesAll.FirstOrDefault(x => x.Name.ToLower() == _keyAscend);
            _indicatorDescending = imagesAll.FirstOrDefault(x => x.Name.ToLower() == _keyDescend);
        }

        private void ColumnHeaderButton_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= ColumnHeaderButton_Loaded;
            this.Unloaded -= ColumnHeaderButton_Unloaded;
        }

        public FrameworkElement ButtonParent
        {
            get { return (FrameworkElement)GetValue(ButtonParentProperty); }
            set { SetValue(ButtonParentProperty, value); }
        }

        public ColumnHeaderButton TopLeftColumnButton
        {
            get { return (ColumnHeaderButton)GetValue(TopLeftColumnButtonProperty); }
            set { SetValue(TopLeftColumnButtonProperty, value); }
        }
    }
}
