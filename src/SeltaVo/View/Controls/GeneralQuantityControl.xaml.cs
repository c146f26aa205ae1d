/*
 * A number-pad popup control that shows a view model's quantity settings and reports when input
 * finishes. The constructor makes the view model the DataContext and copies its settings onto the
 * inner pad once; later view model changes are not copied again. Each value-changed event from the
 * pad is forwarded as OnDoneClicked, and the Done button drives the pad's own Enter handler.
 */
using System;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls
{
    /// <summary>
    /// Quantity Number Pad popup control. Handles OK.
    /// </summary>
    internal sealed partial class GeneralQuantityControl : UserControl
    {
        private VMGeneralQuantityControl _vm;

        public event EventHandler<EventArgs> OnDoneClicked;

        public VMBase ParentVM { get; set; }

        public ExtCtrNumber NumberPad
        {
            get
            {
                return ctrlNumberPad;
            }
        }

        public GeneralQuantityControl(VMGeneralQuantityControl vm, VMBase parentVM)
        {
            InitializeComponent();

            // The view model must be stored before Init runs, and Init needs ctrlNumberPad, which
            // exists only after InitializeComponent.
            this._vm = vm;
            this.DataContext = this._vm;

            ParentVM = parentVM;
            this.Init();                       

            // This is attached after Init, so the initial value assignments happen before this
            // control listens.
            ctrlNumberPad.EventValueChanged += this.NumberCtrl_EventValueChanged;
        }

        /// <summary>
        /// Generate OnDone event with input number
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NumberCtrl_EventValueChanged(object sender, EventArgsExtField e)
        {
            // Subscribers get EventArgs.Empty, not the number; the value stays readable through
            // NumberPad.
            if (OnDoneClicked != null)
            {
                OnDoneClicked(this, EventArgs.Empty);
            }
        }

        private void Init()
        {
            ctrlNumberPad.MaxDigits = _vm.MaxDigits;

            // Case/box pads get labels and box-per-case values, while other pads get scale
            // settings instead.
            if (_vm.KeypadType == ExtCtrNumber.ExtCtrNumberType.CaseBox)
            {
                ctrlNumberPad.KeypadType = _vm.KeypadType;
                ctrlNumberPad.AllowNegativeNumber = _vm.AllowNegativeNumber;
                ctrlNumberPad.LabelBox = _vm.LabelBox;
                ctrlNumberPad.LabelCase = _vm.LabelCase;
                ctrlNumberPad.ValueNumber = _vm.ValueNumber;
                ctrlNumberPad.LabelCaseSecondary = _vm.LabelCaseSecondary;
                ctrlNumberPad.ValueBoxPerCase = _vm.ValueBoxPerCase;
                numberPadBorder.Height = 494;
            }
            else
            {
                ctrlNumberPad.KeypadType = _vm.KeypadType;
                ctrlNumberPad.AllowNegativeNumber = _vm.AllowNegativeNumber;
                ctrlNumberPad.ValueNumber = _vm.ValueNumber;
                ctrlNumberPad.Scale = _vm.Scale;
                ctrlNumberPad.RespectScaleWhenInput = _vm.RespectScaleWhenInput;
                numberPadBorder.Height = 406;
            }
        }

        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            // Passing null sender and args makes Done use the same path as the pad's Enter key.
            ctrlNumberPad.Button_Enter_Click(null, null);
        }

    }
}
