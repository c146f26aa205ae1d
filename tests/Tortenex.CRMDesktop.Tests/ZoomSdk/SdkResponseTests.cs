/*
 * Checks that SdkResponse.Create marks a response as successful only for SDKERR_SUCCESS, and that
 * Message is either the error name alone or the name, a spaced dash and the given text.
 */
using MelneDor.Common.Wrappers.ZoomSdk;
using ZOOM_SDK_WRAP;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.ZoomSdk
{
    public class SdkResponseTests
    {
        [Fact]
        public void OnlySuccessCountsAsSuccessAndTheMessageNamesTheError()
        {
            // With no text argument, Message is just the error name.
            var ok = SdkResponse.Create(SDKError.SDKERR_SUCCESS);
            Assert.True(ok.IsSuccess);
            Assert.Equal("SDKERR_SUCCESS", ok.Message);

            var failed = SdkResponse.Create(SDKError.SDKERR_UNINITIALIZE, "SDK not initialized");
            Assert.False(failed.IsSuccess);
            Assert.Equal("SDKERR_UNINITIALIZE - SDK not initialized", failed.Message);

            // An empty message leaves just the error name.
            Assert.Equal("SDKERR_WRONG_USAGE", SdkResponse.Create(SDKError.SDKERR_WRONG_USAGE, string.Empty).Message);
        }
    }
}
