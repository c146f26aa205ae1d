/*
 * Describes a "load more" entry in the account timeline: a label, a command that runs the supplied
 * load action, and whether swiping up may trigger it. The command is built on first read, and
 * Cleanup drops both the command and the action so this object no longer holds the caller's
 * delegate.
 */
#nullable disable

using CommunityToolkit.Mvvm.Input;
using System;
using Windows.ApplicationModel;

namespace SeltaVo.ViewModel.Account.Overview
{
    public class VMTimelineLoadAdditionalDates : TortenexObservableObject
    {
        private Action _loadAction = null;
        private string _label = null;
        private RelayCommand _LoadMoreDataCommand;
        private bool _swipeUp;

        public VMTimelineLoadAdditionalDates(string label, Action loadAction, bool SwipeUp)
        {
            Label = label;
            _loadAction = loadAction;
            _swipeUp = SwipeUp;
        }

        public string Label
        {
            get { return _label; }
            set
            {
                if (_label != value)
                {
                    _label = value;

                    RaisePropertyChanged("Label");
                }
            }
        }

        public RelayCommand LoadMoreDataCommand
        {
            get
            {
                // Built on first read from the action stored at that moment; later reads return
                // the same instance until Cleanup clears it.
                if (_LoadMoreDataCommand == null)
                    _LoadMoreDataCommand = new RelayCommand(_loadAction);

                return _LoadMoreDataCommand;
            }
        }

        public bool AllowSwipeUp
        {
            get { return _swipeUp; }
        }

        public override void Cleanup()
        {
            base.Cleanup();
            _LoadMoreDataCommand = null;
            _loadAction = null;
        }

    }
}
