/*
 * Keeps one named group of consent lines in display order and derives visibility and
 * pending-change flags from those lines. AddLine rebuilds the sorted list and then raises
 * notifications for every derived flag. The flags are computed on each read, so callers must
 * invoke RaisePropertyChanges after a line's state changes for bindings to refresh. Cleanup
 * empties the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using SeltaVo.ViewModel;

namespace SeltaVo.ViewModel.ConsentCapture
{
    public class VMConsentGroup : TortenexObservableObject
    {
        private ObservableCollection<VMConsentLine> _lines = 
            new ObservableCollection<VMConsentLine>();

        private string _groupName;
        private bool _hideGroup;

        public string GroupName
        {
            get { return _groupName; }
            set
            {
                if (_groupName != value)
                {
                    _groupName = value;
                    RaisePropertyChanged("GroupName");
                }
            }
        }

        public ObservableCollection<VMConsentLine> Lines
        {
            get { return _lines; }
        }

        /// <summary>
        /// Only the first line is consulted, so an empty group is never visible and HideGroup
        /// overrides whatever the lines report.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                if (_lines.Count == 0)
                    return false;

                if (HideGroup)
                    return false;

                if (_lines[0].IsVisible)
                    return true;

                return false;
            }
        }

        public bool HideGroup
        {
            get { return _hideGroup; }
            set
            {
                if (_hideGroup != value)
                {
                    _hideGroup = value;
                    RaisePropertyChanged("HideGroup");
                    // IsVisible reads HideGroup, so its notification has to be raised alongside.
                    RaisePropertyChanged("IsVisible");
                }
            }
        }

        public bool HasChanges
        {
            get
            {
                return _lines.Any(x => x.HasNewState);
            }
        }

        public bool HasSubscribeChanges
        {
            get
            {
                return _lines.Any(x => x.HasNewSubscribe);
            }
        }

        public bool HasUnsubscribeChanges
        {
            get
            {
                return _lines.Any(x => x.HasNewUnsubscribe);
            }
        }

        /// <summary>
        /// Re-sorts the whole set on each add: lines with a display order come first in ascending
        /// order, lines without one count as Int32.MaxValue and go last, and ties break on Label.
        /// Example: orders 2, none, 1 become 1, 2, none. Reading Label may fetch a name by id the
        /// first time it is read for a line.
        /// </summary>
        public void AddLine(VMConsentLine line)
        {
            var lineList = _lines.ToList();
            lineList.Add(line);

            var sortedList = lineList.OrderBy(x =>
                {
                    if (!x.Line.display_order__v.HasValue)
                        return Int32.MaxValue;

                    return x.Line.display_order__v.Value;
                }).ThenBy(x => x.Label);

            // The sort query is deferred but runs over the separate lineList copy, so emptying
            // _lines before enumerating it loses nothing; the same collection instance is
            // refilled, so anyone holding Lines sees the new order.
            while (_lines.Count > 0)
            {
                _lines.RemoveAt(0);
            }

            foreach (var l in sortedList)
            {
                _lines.Add(l);
            }

            RaisePropertyChanges();
        }

        /// <summary>
        /// Public so callers can refresh the derived flags after a line changes; the getters notify
        /// nothing themselves.
        /// </summary>
        public void RaisePropertyChanges()
        {
            RaisePropertyChanged("IsVisible");
            RaisePropertyChanged("HasChanges");
            RaisePropertyChanged("HasSubscribeChanges");
            RaisePropertyChanged("HasUnsubscribeChanges");
        }

        public override void Cleanup()
        {
            base.Cleanup();
            _lines.Clear();
        }
    }
}
