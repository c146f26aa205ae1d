/*
 * Turns an SDK result code into a success flag plus readable text. The constructors derive both
 * from the code, while Create(bool, string) sets them directly.
 */
using ZOOM_SDK_WRAP;

namespace MelneDor.Common.Wrappers.ZoomSdk
{
    public class SdkResponse
    {
        /// <summary>
        /// Marks success and leaves Message null.
        /// </summary>
        public SdkResponse()
        {
            this.IsSuccess = true;
        }

        public SdkResponse(SDKError sdkError)
            : this(sdkError, string.Empty) { }

        /// <summary>
        /// IsSuccess is set only for the success code and otherwise stays false by default. Message
        /// is the code name, or "SDKERR_SUCCESS - joined" style when text is given.
        /// </summary>
        public SdkResponse(SDKError sdkError, string message)
        {
            if (sdkError == SDKError.SDKERR_SUCCESS)
            {
                this.IsSuccess = true;
            }

            if (string.IsNullOrEmpty(message))
            {
                this.Message = sdkError.ToString();
            }
            else
            {
                this.Message = $"{sdkError} - {message}";
            }
        }


        public bool IsSuccess { get; set; }
        public string Message { get; set; }

        public static SdkResponse Create(bool isSuccess, string message)
        {
            SdkResponse sdkResponse = new SdkResponse();
            sdkResponse.IsSuccess = isSuccess;
            sdkResponse.Message = message;
            return sdkResponse;
        }

        public static SdkResponse Create(SDKError sdkError)
        {
            return new SdkResponse(sdkError);
        }

        public static SdkResponse Create(SDKError sdkError, string message)
        {
            return new SdkResponse(sdkError, message);
        }
    }
}
