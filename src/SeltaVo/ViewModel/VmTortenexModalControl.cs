/*
 * Base view model for modal popups. It holds a bindable title, body, button texts, options and an
 * open flag, and its subclasses preset ModalType and those texts in their constructors. Pressing
 * the primary button runs PrimaryAction and then Close; the secondary button only calls Close.
 * Close clears IsOpen and completes a task that WaitForClose returns, so a caller can await the
 * dialog's dismissal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel
{
    /// <summary>
    /// Used to show a modal popup
    /// </summary>
    public class VmTortenexModalControl : TortenexObservableObject
    {
        private TortenexModalControlType _modalType;
        private bool _isOpen;
        private string _title;
        private string _body;
        private string _primaryBtnText;
        private string _secondaryBtnText;
        private ObservableCollection<TortenexModalMultiOptionItem> _options;

        /// <summary>
        /// Action that'll be performed when the Primary button is pressed.
        /// </summary>
        public PrimaryActionDelegate PrimaryAction { get; set; }
        /// <summary>
        /// Each read builds a new command, bound straight to Close or primaryBtnAction, with no
        /// can-execute condition.
        /// </summary>
        public RelayCommand SecondaryBtnCmd { get { return new RelayCommand(Close); } }
        public RelayCommand PrimaryBtnCmd { get { return new RelayCommand(primaryBtnAction); } }

        public TortenexModalControlType ModalType
        {
            get
            {
                return _modalType;
            }
            set
            {
                _modalType = value;
                RaisePropertyChanged("ModalType");
            }
        }

        public bool IsOpen
        {
            get
            {
                return _isOpen;
            }
            set
            {
                SetProperty<bool>(ref _isOpen, value);
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                RaisePropertyChanged("Title");
            }
        }
        public string Body
        {
            get
            {
                return _body;
            }
            set
            {
                _body = value;
                RaisePropertyChanged("Body");
            }
        }

        public string PrimaryBtnText
        {
            get
            {
                return _primaryBtnText;
            }
            set
            {
                _primaryBtnText = value;
                RaisePropertyChanged("PrimaryBtnText");
            }
        }

        public string SecondaryBtnText
        {
            get
            {
                return _secondaryBtnText;
            }
            set
            {
                _secondaryBtnText = value;
                RaisePropertyChanged("SecondaryBtnText");
            }
        }

        // When options are selected
        public MultiOptionSelectedDelegate MultiOptionSelected { get; set; }
        public ObservableCollection<TortenexModalMultiOptionItem> Options
        {
            get
            {
                return _options;
            }
            set
            {
                _options = value;
                RaisePropertyChanged("Options");
            }
        }        
        
        public enum TortenexModalControlType
        {
            SingleBtn,
            TwoBtn,
            MultiOption,
            Progress,
        }

        /// <summary>
        /// Completed by the first Close, so one instance signals closing only once.
        /// </summary>
        private readonly TaskCompletionSource<Boolean> _closed;

        public VmTortenexModalControl()
        {
            
            // The argument is the task's AsyncState object, not a result; the task stays
            // incomplete until Close.
            _closed = new TaskCompletionSource<Boolean>(false);
        }

        public void Close()
        {
            IsOpen = false;
            // TrySetResult does nothing after the first call, so repeated Close calls only reset
            // IsOpen and never throw.
            _closed.TrySetResult(true);
        }

        /// <summary>
        /// Overridable. The action runs before Close, so it sees IsOpen still true and WaitForClose
        /// still pending.
        /// </summary>
        protected virtual void primaryBtnAction()
        {
            PrimaryAction?.Invoke();

            Close();
        }
        /// <summary>
        /// Returns the same task for the object's lifetime, so after the first Close it completes
        /// at once, even if the modal is reopened.
        /// </summary>
        public Task WaitForClose()
        {
            return _closed.Task;
        }

        public delegate void PrimaryActionDelegate();
        public delegate void MultiOptionSelectedDelegate(TortenexModalMultiOptionItem item);

    }

    public class VmTortenexTwoButtonModalControl : VmTortenexModalControl
    {
        /// <summary>
        /// Two-button variant: the primary button runs primaryAction and then closes, while the
        /// secondary button only closes.
        /// </summary>
        public VmTortenexTwoButtonModalControl(string title, string body, string primaryBtnText, string secondaryBtnText, PrimaryActionDelegate primaryAction)
        {
            ModalType = TortenexModalControlType.TwoBtn;
            Title = title;
            Body = body;
            PrimaryBtnText = primaryBtnText;
            SecondaryBtnText = secondaryBtnText;
            PrimaryAction = primaryAction;
        }
    }

    public class VmTortenexSingleButtonModalControl : VmTortenexModalControl
    {
        /// <summary>
        /// With primaryAction left null, the primary button just closes the modal.
        /// </summary>
        public VmTortenexSingleButtonModalControl(string title, string body, string primaryBtnText, PrimaryActionDelegate primaryAction = null)
        {
            ModalType = TortenexModalControlType.SingleBtn;
            Title = title;
            Body = body;
            PrimaryBtnText = primaryBtnText;
            PrimaryAction = primaryAction;
        }
    }
    public class VmTortenexMultiOptionSingleButtonModalControl : VmTortenexModalControl
    {
        public VmTortenexMultiOptionSingleButtonModalControl
            (string title, string body, string primaryBtnText, string secondaryBtnText, IEnumerable<TortenexModalMultiOptionItem> options, PrimaryActionDelegate primaryAction)
        {
            ModalType = TortenexModalControlType.MultiOption;
            Title = title;
            Body = body;
            PrimaryBtnText = primaryBtnText;
            PrimaryAction = primaryAction;
            SecondaryBtnText = secondaryBtnText;

            // Options stays null for a null or empty sequence; for example, an empty list leaves
            // nothing to bind. Count() walks the sequence once before the collection copies it.
            if (options != null && options.Count() > 0)
            {
                Options = new ObservableCollection<TortenexModalMultiOptionItem>(options);
            }
        }
    }
    /// <summary>
    /// Plain option item: its auto-properties raise no change notification, so a UI bound to
    /// IsSelected is not told of changes made in code.
    /// </summary>
    public class TortenexModalMultiOptionItem
    {
        public string Label { get; set; }
        public string Value { get; set; }
        public bool IsSelected { get; set; }

        public TortenexModalMultiOptionItem(string label, string value)
        {
            Label = label;
            Value = value;
        }
    }
}
