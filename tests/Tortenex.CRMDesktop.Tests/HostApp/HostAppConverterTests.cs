using MelneDor.HostApp.Presentation.Views;
using Microsoft.UI.Xaml;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.HostApp
{
    /// <summary>
    /// The media library's download button shows only for a true status; an unknown approval status gives no
    /// icon (neither touches the application's resources).
    /// </summary>
    public class HostAppConverterTests
    {
        [Theory]
        [InlineData(true, Visibility.Visible)]
        [InlineData(false, Visibility.Collapsed)]
        [InlineData(null, Visibility.Collapsed)]
        [InlineData("true", Visibility.Collapsed)]
        public void DownloadButton_ShowsOnlyForTrue(object status, Visibility expected)
        {
            var converter = new StatusToDownloadButtonVisibilityConverter();

            Assert.Equal(expected, converter.Convert(status, typeof(Visibility), null, string.Empty));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("Approved__v")]
        [InlineData("draft__v")]
        public void ApprovedStatusIcon_IsNoneForOtherStatuses(string status)
        {
            Assert.Null(new ApprovedStatusToImageConverter().Convert(status, typeof(object), null, string.Empty));
        }
    }
}
