/*
 * Builds a suggestion tag view model from a model whose object_type__v reference carries an API
 * name, and checks the tag kind derived from it. Product and email fragment object types have
 * kinds of their own; any other name, topic__v here, gives Custom.
 */
using SeltaVo.Model;
using SeltaVo.ViewModel.Suggestions;
using Tortenex.CrmDesktop.Common.Utilities;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// A suggestion tag takes its kind from the object type it references; unknown object types
    /// count as custom.
    /// </summary>
    public class SuggestionTagTests
    {
        /// <summary>
        /// A null API name leaves the reference unset; the theory below always passes a name.
        /// </summary>
        private static VMSuggestionTag Tag(string objectTypeApiName)
        {
            DispatcherHelper.Initialize(true);
            var model = new MSuggestionTag();
            if (objectTypeApiName != null)
            {
                model.References["object_type__v"] = new MObjectType { Api_Name__v = objectTypeApiName };
            }
            return new VMSuggestionTag(model);
        }

        [Theory]
        [InlineData("product__v", SuggestionTagRecordType.Product)]
        [InlineData("email_fragment__v", SuggestionTagRecordType.EmailFragement)]
        [InlineData("topic__v", SuggestionTagRecordType.Custom)]
        public void Tag_kind_follows_the_referenced_object_type(string apiName, SuggestionTagRecordType expected)
        {
            // Each row of the theory pairs one object type name with the kind expected for it.
            Assert.Equal(expected, Tag(apiName).SuggestionTagType);
        }
    }
}
