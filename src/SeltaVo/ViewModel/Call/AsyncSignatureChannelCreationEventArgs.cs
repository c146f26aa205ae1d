/*
 * Event data that pairs an asynchronous signature channel's status with a signature error reason.
 * Both values are set once by the constructor and exposed only through getters. The error type is
 * the enum nested in SignatureCapturedEventArgs, so both event kinds report errors with the same
 * values.
 */
using DataModelsShared.RemoteSignature;
using System;

namespace SeltaVo.ViewModel.Call
{
    public class AsyncSignatureChannelCreationEventArgs : EventArgs
    {
        private CheckAsyncChannelStatusResult.ChannelStatus _status;
        private SignatureCapturedEventArgs.SignatureError _error;
        public CheckAsyncChannelStatusResult.ChannelStatus Status 
        { 
            get { return _status; }
        }
        public SignatureCapturedEventArgs.SignatureError Error 
        { 
            get { return _error; }
        }

        /// <summary>
        /// Neither argument is checked, so any enum value, including None or an undefined number,
        /// is stored as passed.
        /// </summary>
        public AsyncSignatureChannelCreationEventArgs(
            CheckAsyncChannelStatusResult.ChannelStatus channelStatus
            , SignatureCapturedEventArgs.SignatureError error) 
        {
            _status = channelStatus;
            _error = error;
        }
    }
}
