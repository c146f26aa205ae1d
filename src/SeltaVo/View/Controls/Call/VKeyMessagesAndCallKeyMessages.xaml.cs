/*
 * Shows a call report's key messages with a "no records" placeholder that is visible only when the
 * report has no call key messages and none of its key message groups is visible. Visibility is
 * computed at construction and recomputed while loaded whenever the message list changes, groups
 * are added or removed, or a group's IsGroupVisible changes. Group PropertyChanged handlers are
 * attached on load for existing groups and as new groups arrive, and detached as groups leave and
 * on unload, so no handler stays attached after the control unloads. A template selector picks a
 * view-mode or edit-mode template for each group from its call report's mode.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Linq;
using System.Collections.Specialized;
using System.ComponentModel;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using SeltaVo.Settings;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VKeyMessagesAndCallKeyMessages : UserControl
    {
        public VKeyMessagesAndCallKeyMessages(VMCallReport callReport)
        {
            this.InitializeComponent();
            this.DataContext = callReport;
            NoRecords.Text = MessageManager.getMessageCatalogWithDefault(
                "NO_RECORDS",
                MessageCatalogConstants.MSG_CAT_COMMON,
                "No records to display");
            // Called here because the collection handlers are only attached in OnLoaded, so this
            // sets the correct initial state before the control is loaded.
            UpdateNoRecordsVisibility();
            
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Read from DataContext on each access; a DataContext of another non-null type makes the
        /// cast throw an InvalidCastException.
        /// </summary>
        private VMCallReport CallReport => (VMCallReport)DataContext;

        /// <summary>
        /// Subscriptions are paired with OnUnloaded, so a control loaded again after an unload
        /// subscribes afresh without doubling handlers.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            CallReport.CallKeyMessages.CollectionChanged += OnCollectionChanged;
            CallReport.CallKeyMessagesGroups.CollectionChanged += OnGroupsCollectionChanged;
            foreach (var group in CallReport.CallKeyMessagesGroups)
            {
                group.PropertyChanged += OnGroupPropertyChanged;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            CallReport.CallKeyMessages.CollectionChanged -= OnCollectionChanged;
            CallReport.CallKeyMessagesGroups.CollectionChanged -= OnGroupsCollectionChanged;
            foreach (var group in CallReport.CallKeyMessagesGroups)
            {
                group.PropertyChanged -= OnGroupPropertyChanged;
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateNoRecordsVisibility();
        }

        /// <summary>
        /// Keeps per-group subscriptions in step with the collection, then recomputes because an
        /// added or removed group may be the only visible one.
        /// </summary>
        private void OnGroupsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (VMGroupedCallKeyMessages group in e.NewItems)
                {
                    group.PropertyChanged += OnGroupPropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (VMGroupedCallKeyMessages group in e.OldItems)
                {
                    group.PropertyChanged -= OnGroupPropertyChanged;
                }
            }
            UpdateNoRecordsVisibility();
        }

        /// <summary>
        /// Only IsGroupVisible affects the placeholder; other group property changes are ignored.
        /// </summary>
        private void OnGroupPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VMGroupedCallKeyMessages.IsGroupVisible))
            {
                UpdateNoRecordsVisibility();
            }
        }

        /// <summary>
        /// With zero call key messages and groups that are all hidden, or no groups at all (Any is
        /// false), the placeholder is Visible; one message or one visible group collapses it.
        /// </summary>
        private void UpdateNoRecordsVisibility()
        {
            bool hasNoCallKeyMessages = CallReport.CallKeyMessages.Count == 0;
            bool noVisibleGroups = !CallReport.CallKeyMessagesGroups.Any(g => g.IsGroupVisible);
            
            NoRecordsBorder.Visibility = hasNoCallKeyMessages && noVisibleGroups ? 
                Microsoft.UI.Xaml.Visibility.Visible : 
                Microsoft.UI.Xaml.Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Both templates are expected to be set on the selector; the choice depends on the group's
    /// call report being in view mode or not.
    /// </summary>
    public class CallKeyMessagesGroupTemplateSelector : Microsoft.UI.Xaml.Controls.DataTemplateSelector
    {
        public DataTemplate CallKeyMessagesGroupViewModeTemplate { get; set; }
        public DataTemplate CallKeyMessagesGroupEditModeTemplate { get; set; }

        protected override DataTemplate SelectTemplateCore(object obj, DependencyObject container)
        {
            if (obj is VMGroupedCallKeyMessages group && group.CallReport != null)
            {
                // Check if call report is in view mode using the helper method
                if (group.CallReport.IsViewMode())
                {
                    return CallKeyMessagesGroupViewModeTemplate;
                }
                else
                {
                    return CallKeyMessagesGroupEditModeTemplate;
                }
            }
            else
            {
                // Items that are not groups, or groups without a call report, get an empty
                // template and so render nothing.
                return new Microsoft.UI.Xaml.DataTemplate();
            }
        }
    }
}
