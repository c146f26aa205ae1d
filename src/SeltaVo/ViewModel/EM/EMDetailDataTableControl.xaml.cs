/*
 * Defines bindable labeled counts: a group record enumerates straight over its items array, and
 * each item has a fixed label, a count that raises change notifications and an action for
 * selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Model.EM;

namespace SeltaVo.ViewModel.EM
{
    public record EMLabeledCountGroup(string Label, EMLabeledCount[] Items) : IEnumerable
    {
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public partial class EMLabeledCount : ObservableObject
    {
        public EMLabeledCount(string label, int count, Action onSelect)
        {
            Label = label;
            OnSelect = onSelect;
            // Sets the backing field directly, so construction raises no change notification.
            _count = count;
        }

        public string Label { get; }
        internal Action OnSelect { get; }
        [ObservableProperty]
        private int _count;
    }
}
