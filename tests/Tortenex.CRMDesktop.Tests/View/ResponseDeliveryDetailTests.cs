using SeltaVo.View.Metadata.MedicalInqFFResponse;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.View
{
    /// <summary>
    /// A fulfillment response's synthetic delivery fields name the model field they stand for.
    /// </summary>
    public class ResponseDeliveryDetailTests
    {
        [Fact]
        public void UrgentMailPicklist_MapsToTheAddressField_AsMailDoes()
        {
            Assert.Equal("address__v", DescribeResponseDeliveryDetail.GetModelFieldName("NewPicklist_urgent_mail__v"));
        }
    }
}
