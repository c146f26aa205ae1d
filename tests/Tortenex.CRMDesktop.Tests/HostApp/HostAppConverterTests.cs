using MelneDor.HostApp.Applications.Models;
using MelneDor.HostApp.Presentation.Views;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.HostApp
{
    /// <summary>
    /// The media library's download button shows only for a true status; an unknown approval status gives no
    /// icon (neither touches the application's resources); an admin-defined column's cell shows its field's
    /// formatted value from the presentation's cache, and a URL column links to the field's value.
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

        [Fact]
        public void AdminDefinedColumnCell_ShowsItsFieldsFormattedValueAndLink()
        {
            var cache = new Dictionary<string, DynamicFieldData>
            {
                ["site__c"] = new DynamicFieldData(new DynamicField(new Field { Name = "site__c" }, null)) { Value = "https://example.org/a", FormattedValue = "example.org/a" }
            };

            Assert.Equal("example.org/a", new DynamicFieldDataValueConverter().Convert(cache, typeof(object), "site__c", string.Empty));
            Assert.Equal(new Uri("https://example.org/a"), new DynamicFieldLinkToNavigateUriConverter().Convert(cache, typeof(Uri), "site__c", string.Empty));
            Assert.Null(new DynamicFieldDataValueConverter().Convert(cache, typeof(object), "other__c", string.Empty));
        }
    }
}
