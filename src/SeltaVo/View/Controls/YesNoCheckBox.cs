/*
 * Maps a nullable boolean onto a two-item selection list. Null clears the selection, true selects
 * the first item and false selects the second. Changes flow both ways through the IsChecked
 * dependency property: setting it updates the list through the change callback, and a user
 * selection writes IsChecked back and then raises this control's own SelectionChanged event. The
 * yes and no captions are loaded from the message catalog when the control is constructed, falling
 * back to "Yes" and "No".
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls
{
    /// <summary>
    /// Uses a two-option radio button group to simulate a three state check box with the ability to have a title for yes and no.
    /// </summary>
    public sealed partial class YesNoCheckBox
    {
        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public delegate void SelectionChangedHandler(object sender, SelectionChangedEventArgs e);

        public event SelectionChangedHandler SelectionChanged;

        public YesNoCheckBox()
        {
            InitializeComponent();

            // Each caption goes to both the radio option and its text block, so both show the same
            // catalog string.
            YesOption.Content = YesBlock.Text = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_YES,
                SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Yes");
            NoOption.Content = NoBlock.Text = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_NO,
                SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "No");
        }

        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(object), typeof(YesNoCheckBox),
                new PropertyMetadata(null, OnCheckedChanged));

        /// <summary>
        /// Translates the new value into a selected index. For example, false selects index 1 (No),
        /// and null sets -1, which clears both options.
        /// </summary>
        private static void OnCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is YesNoCheckBox c)
            {
                if (!c.IsChecked.HasValue)
                {
                    c.YesNoOptions.SelectedIndex = -1;
                }
                else if (c.IsChecked.Value)
                {
                    c.YesNoOptions.SelectedIndex = 0;
                }
                else
                {
                    c.YesNoOptions.SelectedIndex = 1;
                }
            }
        }

        /// <summary>
        /// Setting IsChecked here runs OnCheckedChanged, which sets the same index again, so the
        /// selection stays consistent.
        /// </summary>
        private void YesNoOptions_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected item is compared by reference with the first item. Yes gives true, No
            // gives false, and no selection gives null.
            IsChecked = YesNoOptions.SelectedItem == null
                ? null
                : YesNoOptions.SelectedItem == YesNoOptions.Items[0];
            // bubble up the event to any other listeners
            SelectionChanged?.Invoke(this, e);
        }
    }
}
