/*
 * Builds a small sort panel with two radio groups: the field group lists at most two choices, and
 * the direction group lists ascending then descending. The constructor reads the selected
 * bookmark's saved criteria and display field. It fills _fields and the field buttons in the same
 * order, then preselects both groups before it hooks their events. After that, a change in either
 * group calls one handler, which sends the chosen field and direction together to the view model.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Settings;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.ViewModel.MySchedule.SchedulerSidebar;

namespace SeltaVo.View.Controls.Scheduler
{
    /// <summary>
    /// The sidebar's sort popup content: the field the account cards are sorted on (the account name,
    /// or the field the cards display) and the direction. Each choice is applied at once through
    /// VMSchedulerAccountsBase.SortAccountCards, which also stores it; the popup is closed by light dismiss.
    /// </summary>
    public sealed class ScheduleSidebarSortCtrl : UserControl
    {
        /// <summary>
        /// The fallback sort field, always offered first; the display field is compared against
        /// this pair so it is not offered twice.
        /// </summary>
        private const string DefaultSortObject = "account__v";
        private const string DefaultSortField = "formatted_name__v";

        private readonly VMSchedulerAccountsBase _vm;
        private readonly Popup _popupCaller;
        /// <summary>
        /// Index i of this list is the field behind item i of _fieldButtons, which is how the
        /// handler maps a selected index back to a field.
        /// </summary>
        private readonly List<SidebarDisplayConfiguration> _fields = new List<SidebarDisplayConfiguration>();
        private readonly RadioButtons _fieldButtons = new RadioButtons();
        private readonly RadioButtons _directionButtons = new RadioButtons();

        public ScheduleSidebarSortCtrl(VMSchedulerAccountsBase vm, Popup popupCaller)
        {
            _vm = vm;
            _popupCaller = popupCaller;

            var bookmark = vm.DataBookmarks.SelectedBookmark;
            SidebarSortCriteria current = bookmark.SidebarSortCriteria;

            // The sort runs on the account name or on the displayed field (SortAccountCards reads
            // UserSelectedField1 for any other field), so these are the two choices.
            _fields.Add(new SidebarDisplayConfiguration(DefaultSortObject, DefaultSortField));
            SidebarDisplayConfiguration display = bookmark.SidebarDisplayConfiguration;
            // A null display field, or one that is account__v / formatted_name__v, leaves a single
            // choice; otherwise there are two.
            if (display != null && !(display.ObjectApiName == DefaultSortObject && display.FieldApiName == DefaultSortField))
            {
                _fields.Add(display);
            }

            foreach (var field in _fields)
            {
                // Falls back to Label when FormattedName is null or empty.
                _fieldButtons.Items.Add(string.IsNullOrEmpty(field.FormattedName) ? field.Label : field.FormattedName);
            }
            // FindIndex gives -1 when the saved criteria name neither choice, so no field button
            // starts selected.
            _fieldButtons.SelectedIndex = _fields.FindIndex(f => f.ObjectApiName == current.ObjectName && f.FieldApiName == current.FieldName);

            _directionButtons.Items.Add(SidebarSortCriteria.AscendingLabel);
            _directionButtons.Items.Add(SidebarSortCriteria.DescendingLabel);
            // Any saved direction other than DESC starts as ascending, index 0.
            _directionButtons.SelectedIndex = current.SortDirection == SidebarSortOrder.DESC ? 1 : 0;

            // Hooked only after the initial indices are set, so building the panel does not
            // trigger a sort.
            _fieldButtons.SelectionChanged += Choice_SelectionChanged;
            _directionButtons.SelectionChanged += Choice_SelectionChanged;

            var rootGrid = new Grid
            {
                Padding = new Thickness(12),
                MinWidth = 280,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                RowSpacing = 8,
                Background = ThemeBrush("SystemControlBackgroundAltHighBrush"),
                BorderBrush = ThemeBrush("SystemControlForegroundBaseLowBrush")
            };
            // Three rows, one each for the title, the field group and the direction group.
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var title = new TextBlock
            {
                Text = MessageManager.getMessageCatalogWithDefault("SORT_BY", MessageCatalogConstants.MSG_CAT_COMMON, "Sort"),
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold
            };
            rootGrid.Children.Add(title);
            Grid.SetRow(_fieldButtons, 1);
            rootGrid.Children.Add(_fieldButtons);
            Grid.SetRow(_directionButtons, 2);
            rootGrid.Children.Add(_directionButtons);

            Content = rootGrid;
        }

        /// <summary>
        /// Shared by both groups: a change in either one sends the full pair again, e.g. picking
        /// descending re-sends the current field with DESC.
        /// </summary>
        private void Choice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A field the criteria do not name yet (none selected) keeps the current sort field.
            var current = _vm.DataBookmarks.SelectedBookmark.SidebarSortCriteria;
            SidebarDisplayConfiguration field = _fieldButtons.SelectedIndex >= 0
                ? _fields[_fieldButtons.SelectedIndex]
                : new SidebarDisplayConfiguration(current.ObjectName, current.FieldName);
            // Index 1 is descending because of the order the labels were added; any other index,
            // including -1, sorts ascending.
            SidebarSortOrder direction = _directionButtons.SelectedIndex == 1 ? SidebarSortOrder.DESC : SidebarSortOrder.ASC;

            _vm.SortAccountCards(field, direction);
        }

        /// <summary>
        /// Gives null when the key is not in the app resources or is not a Brush, and the grid then
        /// has no brush for that property.
        /// </summary>
        private static Brush ThemeBrush(string key)
            => Application.Current.Resources.TryGetValue(key, out object brush) ? brush as Brush : null;
    }
}
