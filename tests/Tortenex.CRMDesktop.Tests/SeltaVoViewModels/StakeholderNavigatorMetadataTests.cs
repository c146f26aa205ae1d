using SeltaVo.ViewModel.StakeholderNavigator;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// Object metadata for the stakeholder navigator: keys are renamed to the navigator's, and a
    /// list that the metadata holds as a single object is still handed over as a list.
    /// </summary>
    public class StakeholderNavigatorMetadataTests
    {
        [Fact]
        public void A_single_object_type_or_child_relationship_is_wrapped_in_a_list()
        {
            var dict = StakeholderNavigatorUtils.ConvertToSNDict(
                "{\"objectTypes\": {\"name\": \"person__v\"}, \"childRelationships\": {\"childObject\": \"affiliation__v\"}}");

            var objectType = Assert.IsType<Dictionary<string, object>>(Assert.Single(Assert.IsType<List<object>>(dict["object_types"])));
            Assert.Equal("person__v", objectType["label"]);
            var relationship = Assert.IsType<Dictionary<string, object>>(Assert.Single(Assert.IsType<List<object>>(dict["inbound_relationships"])));
            Assert.Equal("affiliation__v", relationship["object_name"]);
        }
    }
}
