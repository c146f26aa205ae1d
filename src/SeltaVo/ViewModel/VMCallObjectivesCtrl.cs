/*
 * Chooses which call objectives a report view lists, and lets the user switch between a short list
 * and the full set. The constructor stores the full sequence and calls SetCallObjectivesToShow.
 * That method fills the bound ObservableCollection with every urgent or overdue objective, tops it
 * up from the rest and takes a snapshot of the short list. The show-more and show-less commands
 * refill that same collection instance, from the full sequence or from the snapshot, so bindings
 * to CallObjectivesToShow stay attached. They then raise change notifications for the count texts
 * derived from it.
 */
using CommunityToolkit.Mvvm.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SeltaVo.Settings;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.ViewModel
{
    class VMCallObjectivesCtrl : TortenexObservableObject
    {
        private RelayCommand _commandShowMore;
        private RelayCommand _commandShowLess;
        
        /// <summary>
        /// This is the single collection instance the view binds to, so every method clears and
        /// refills it rather than replacing it.
        /// </summary>
        private ObservableCollection<VMCallObjectiveInCallReport> _CallObjectivesToShow = new ObservableCollection<VMCallObjectiveInCallReport>();
        /// <summary>
        /// Holds a copy of the short list built by SetCallObjectivesToShow, which CommandShowLess
        /// puts back.
        /// </summary>
        private List<VMCallObjectiveInCallReport> _orignalShownCallObjectives = new List<VMCallObjectiveInCallReport>();

        /// <summary>
        /// Holds the full sequence, which the count properties and CommandShowMore read; only the
        /// constructor that takes an argument sets it.
        /// </summary>
        private IEnumerable<VMCallObjectiveInCallReport> _orignalCallObjectives;

        public VMCallObjectivesCtrl() { }
        public VMCallObjectivesCtrl(IEnumerable<VMCallObjectiveInCallReport> callObjectives)
        {
            _orignalCallObjectives = callObjectives;
            SetCallObjectivesToShow(callObjectives);
        }

        internal void SetCallObjectivesToShow(IEnumerable<VMCallObjectiveInCallReport> callObjectives)
        {
            _CallObjectivesToShow.Clear();
            _orignalShownCallObjectives.Clear();
            // An objective counts as urgent if it is flagged or has any overdue text; the query is
            // lazy, so the Count call below evaluates it again.
            var urgents = callObjectives.Where(x => x.IsUrgent || string.IsNullOrEmpty(x.DaysOverdueTxt) == false);
            foreach (VMCallObjectiveInCallReport vmco in urgents)
            {
                _CallObjectivesToShow.Add(vmco);
            }
            // With five or more urgents, all of them are shown and nothing is added. Otherwise the
            // rest are appended in input order. The size check runs before each add, so 2 urgents
            // among 10 objectives get additions at sizes 2 to 5 and end at 6 items.
            if (urgents.Count() < 5)
            {
                foreach (VMCallObjectiveInCallReport vmco in callObjectives)
                {
                    // The Contains check skips objectives already added as urgent.
                    if (_CallObjectivesToShow.Contains(vmco) == false && _CallObjectivesToShow.Count <= 5)
                    {
                        _CallObjectivesToShow.Add(vmco);
                    }
                }
            }
            _orignalShownCallObjectives.AddRange(_CallObjectivesToShow);
        }

        public ObservableCollection<VMCallObjectiveInCallReport> CallObjectivesToShow
        {
            get
            {
                return _CallObjectivesToShow;
            }
        }

        public string CODisplayedCountTxt
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SHOWING_X_OF_Y, MessageCatalogConstants.MSG_CAT_COMMON, "Show {0} of {1}",
                    CallObjectivesToShow.Count.ToString(), _orignalCallObjectives.Count().ToString());
            }
        }

        public string MoreCountText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SHOW_N_MORE, MessageCatalogConstants.MSG_CAT_COMMON, "Show {0} more",
                    MoreCount.ToString());
            }
        }

        public int MoreCount
        {
            get
            {
                // Counts the hidden items: 10 in total with 6 shown gives 4, and after
                // CommandShowMore it gives 0.
                return _orignalCallObjectives.Count() - CallObjectivesToShow.Count;
            }
        }

        public string ShowLessText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SHOW_LESS, MessageCatalogConstants.MSG_CAT_COMMON, "Show less");
            }
        }

        public RelayCommand CommandShowMore
        {
            get
            {
                if (_commandShowMore == null)
                {
                    // The command is built once on first read and cached, so the binding always
                    // gets the same instance.
                    _commandShowMore = new RelayCommand(() =>
                    {
                        CallObjectivesToShow.Clear();
                        foreach (VMCallObjectiveInCallReport vmco in _orignalCallObjectives)
                        {
                            CallObjectivesToShow.Add(vmco);
                        }
                        // The collection raises its own change events, but these derived
                        // properties don't, so they are raised here.
                        RaisePropertyChanged(nameof(MoreCount));
                        RaisePropertyChanged(nameof(MoreCountText));
                        RaisePropertyChanged(nameof(CODisplayedCountTxt));
                    });
                }
                return _commandShowMore;
            }
        }

        public RelayCommand CommandShowLess
        {
            get
            {
                if (_commandShowLess == null)
                {
                    _commandShowLess = new RelayCommand(() =>
                    {
                        // Restores the snapshot taken in SetCallObjectivesToShow rather than
                        // recomputing urgency.
                        CallObjectivesToShow.Clear();
                        foreach (VMCallObjectiveInCallReport vmco in _orignalShownCallObjectives)
                        {
                            CallObjectivesToShow.Add(vmco);
                        }
                        RaisePropertyChanged(nameof(MoreCount));
                        RaisePropertyChanged(nameof(MoreCountText));
                        RaisePropertyChanged(nameof(CODisplayedCountTxt));
                    });
                }
                return _commandShowLess;
            }
        }
    }
}
