/*
 * Event data for a signature capture's outcome: a status and an error reason, both set by the
 * constructor and exposed only through getters.
 */
using System;

namespace SeltaVo.ViewModel.Call
{
    public class SignatureCapturedEventArgs : EventArgs
    {
        public enum SignatureStatus {  None = 0, Success = 1, Fail = 2 };
        /// <summary>
        /// LostInternet and Declined take the next values after None, so they are 1 and 2.
        /// </summary>
        public enum SignatureError { None = 0, LostInternet, Declined };

        SignatureStatus _status;
        SignatureError _error;

        public SignatureStatus Status { get { return _status; } }
        public SignatureError Error { get { return _error; } }

        public SignatureCapturedEventArgs(SignatureStatus status, SignatureError error) 
        {
            _status = status;
            _error = error;
        }
    }
}
