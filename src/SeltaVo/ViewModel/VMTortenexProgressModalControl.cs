/*
 * Bindable state for a progress popup: title, body, open flag and a modal type that starts as
 * Progress, each setter going through SetProperty.
 */
using System;

namespace SeltaVo.ViewModel {
    /// <summary>
    /// Used to show a modal popup
    /// </summary>
    public class VMTortenexProgressModalControl : TortenexObservableObject {
        private String _title;
        private String _body;

        public VMTortenexProgressModalControl() {

        }

        /// <summary>
        /// Sets title and body through their properties, so change notifications fire during
        /// construction; IsOpen stays false until it is set.
        /// </summary>
        public VMTortenexProgressModalControl(String title, String body) {
            Title = title;
            Body = body;
        }

        public Boolean IsOpen {
            get { return _isOpen; }
            set { SetProperty(ref _isOpen, value); }
        }

        public VmTortenexModalControl.TortenexModalControlType ModalType
        {
            get
            {
                return _modalType;
            }
            set
            {
                SetProperty(ref _modalType, value);
            }
        }

        /// <summary>
        /// Defaults to Progress, so a new instance shows as a progress popup without setting
        /// ModalType.
        /// </summary>
        VmTortenexModalControl.TortenexModalControlType _modalType = VmTortenexModalControl.TortenexModalControlType.Progress;

        private Boolean _isOpen;

        public String Title
        {
            get
            {
                return _title;
            }
            set
            {
                SetProperty(ref _title, value);
            }
        }
        public String Body
        {
            get
            {
                return _body;
            }
            set
            {
                SetProperty(ref _body, value);
            }
        }

    }
}
