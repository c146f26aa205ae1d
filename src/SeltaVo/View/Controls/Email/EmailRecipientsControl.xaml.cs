/*
 * Shows recipient chips in a repeater clipped to a collapsed height and reports how many chips
 * fall below that limit as a "+N" label, with a toggle that removes the limit. The control raises
 * PropertyChanged for its computed properties, which read the shared _isExpanded and _hiddenCount
 * fields. The hidden count is recomputed when the recipient list is replaced, when the repeater
 * resizes while collapsed, and on every toggle. A chip's toggle button forwards its RecipientInfo
 * to the bound command.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.Email;

using System.Runtime.CompilerServices;
namespace SeltaVo.View.Controls.Email
{
    public sealed partial class EmailRecipientsControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The callback runs when a different collection instance is assigned, not when items are
        /// added to or removed from the current one.
        /// </summary>
        public static readonly DependencyProperty EmailRecipientListProperty =
            DependencyProperty.Register(
                nameof(EmailRecipientList),
                typeof(ObservableCollection<RecipientInfo>),
                typeof(EmailRecipientsControl),
                new PropertyMetadata(null, OnRecipientsChanged));

        public static readonly DependencyProperty RecipientActionCommandProperty =
            DependencyProperty.Register(
                nameof(RecipientActionCommand),
                typeof(ICommand),
                typeof(EmailRecipientsControl),
                new PropertyMetadata(null));

        private bool _isExpanded;
        private int _hiddenCount;

        private void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public EmailRecipientsControl()
        {
            this.InitializeComponent();
            // Binding Root rather than the control keeps the control's own DataContext inherited
            // from its parent.
            Root.DataContext = this;
        }

        public ObservableCollection<RecipientInfo> EmailRecipientList
        {
            get => (ObservableCollection<RecipientInfo>)GetValue(EmailRecipientListProperty);
            set => SetValue(EmailRecipientListProperty, value);
        }

        public ICommand RecipientActionCommand
        {
            get => (ICommand)GetValue(RecipientActionCommandProperty);
            set => SetValue(RecipientActionCommandProperty, value);
        }

        /// <summary>
        /// Stays true while expanded, where the count is reset to zero, so the user can still
        /// collapse the list.
        /// </summary>
        public bool IsExpanderVisible => _hiddenCount > 0 || _isExpanded;
        public bool IsExpanded => _isExpanded;

        public string MoreText =>
            _hiddenCount > 0 ? $"+{_hiddenCount}" : string.Empty;

        /// <summary>
        /// Infinity lifts the height limit when expanded, and 70 is the limit the chips are
        /// measured against when collapsed.
        /// </summary>
        public double CollapsedMaxHeight => _isExpanded ? double.PositiveInfinity : 70;

        private void OnToggleExpand(object sender, RoutedEventArgs e)
        {
            _isExpanded = !_isExpanded;

            Notify(nameof(IsExpanded));
            Notify(nameof(CollapsedMaxHeight));

            // Expanding sets the count to zero, and collapsing measures the chips' current
            // positions against the 70 limit.
            RecalculateHiddenItems();
        }

        private void RecipientsRepeater_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // While expanded nothing is hidden, so a resize changes nothing.
            if (!_isExpanded)
                RecalculateHiddenItems();
        }

        private static void OnRecipientsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is EmailRecipientsControl control)
                control.RecalculateHiddenItems();
        }

        private void RecalculateHiddenItems()
        {
            // ItemsSourceView is null when no items source is set, so nothing is counted.
            if (_isExpanded || RecipientsRepeater.ItemsSourceView == null)
            {
                SetHiddenCount(0);
                return;
            }

            var maxHeight = CollapsedMaxHeight;
            int count = 0;

            int itemCount = RecipientsRepeater.ItemsSourceView.Count;
            for (int i = 0; i < itemCount; i++)
            {
                // TryGetElement returns null for items without a realized element, and those are
                // left out of the count.
                var chip = RecipientsRepeater.TryGetElement(i);
                if (chip == null)
                    continue;

                var transform = chip.TransformToVisual(RecipientsRepeater);
                var position = transform.TransformPoint(new Windows.Foundation.Point(0, 0));

                // A chip at Y 60 with height 24 ends at 84, which is past 70, so it counts as
                // hidden even though part of it shows.
                if (position.Y + chip.RenderSize.Height > maxHeight)
                    count++;
            }

            SetHiddenCount(count);
        }

        private void SetHiddenCount(int value)
        {
            // Skips notifications when the count is unchanged.
            if (_hiddenCount == value)
                return;

            _hiddenCount = value;

            Notify(nameof(MoreText));
            Notify(nameof(IsExpanderVisible));
        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // Inside the item template, the clicked element's DataContext is the recipient the
            // chip shows.
            if (sender is FrameworkElement fe &&
                fe.DataContext is RecipientInfo recipient &&
                RecipientActionCommand?.CanExecute(recipient) == true)
            {
                RecipientActionCommand.Execute(recipient);
            }
        }
        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
