/*
 * A user control that takes profiling picklist entries through a bindable dependency property and
 * clears their checked state on request. The Filter and Clear labels are looked up in the message
 * catalog the first time they are read, with fallback text passed in, and then kept in private
 * fields. Clearing unchecks each checked entry and holds back the change flag on all but the last
 * one.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaVo.ViewModel.AccountProfiling;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Settings;
using SeltaVo.Utils;
using Microsoft.UI.Xaml.Navigation;

namespace SeltaVo.View.AccountProfiling
{
    /// <summary>
    /// Pane to filter profiling entries according to their picklist entries
    /// </summary>
    public sealed partial class ProfilingFilterPane : UserControl
    {
        public static readonly DependencyProperty PicklistEntriesProperty =
            DependencyProperty.Register(
                nameof(PicklistEntries),
                typeof(IEnumerable<VMProfilingPicklistEntry>),
                typeof(ProfilingFilterPane),
                new PropertyMetadata(null));

        public IEnumerable<VMProfilingPicklistEntry> PicklistEntries
        {
            get => (IEnumerable<VMProfilingPicklistEntry>)GetValue(PicklistEntriesProperty);
            set => SetValue(PicklistEntriesProperty, value);
        }

        public string FilterMessage => _filterMessage ??= MessageManager.getMessageCatalogWithDefault(
            MessageCatalogConstants.MSG_CLM_FILTER,
            MessageCatalogConstants.MSG_CAT_CLM,
            "Filter");

        public string ClearMessage => _clearMessage ??= MessageManager.getMessageCatalogWithDefault(
            MessageCatalogConstants.MSG_COMMON_CLEAR,
            MessageCatalogConstants.MSG_CAT_COMMON,
            "Clear");

        private string? _filterMessage;
        private string? _clearMessage;

        public ProfilingFilterPane()
        {
            InitializeComponent();
        }

        private void OnClearClicked(object sender, RoutedEventArgs e)
        {
            // ToList takes a snapshot first, because unchecking entries would change what the lazy
            // Where returns. With nothing checked, both loops do nothing.
            List<VMProfilingPicklistEntry> checkedPicklistEntries = PicklistEntries.Where(entry => entry.IsChecked).ToList();
            for (int i = 0; i < checkedPicklistEntries.Count; i++)
            {
                VMProfilingPicklistEntry entry = checkedPicklistEntries[i];
                // For three checked entries, the first two get SuppressIsCheckedChanged and only
                // the third unchecking runs without it.
                if (i != checkedPicklistEntries.Count - 1)
                {
                    entry.SuppressIsCheckedChanged = true;
                }
                entry.IsChecked = false;
            }
            // This runs after every uncheck is done, so no entry keeps the suppression flag set.
            foreach (VMProfilingPicklistEntry entry in checkedPicklistEntries)
            {
                entry.SuppressIsCheckedChanged = false;
            }
        }
    }
}
