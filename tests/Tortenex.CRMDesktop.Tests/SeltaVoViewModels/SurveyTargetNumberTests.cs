/*
 * Tests how VMSurveyTarget reads a number answer that fits the field's bounds but not an int. Each
 * doubled service is registered in a container that is then made the global locator, and
 * GetFieldDefn always returns the 18-digit number field. UpdateQuestionResponsesFromUi copies the
 * answer into the question response, and ValidateNumbers then checks it.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.ViewModel.Survey;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// A survey's number answers as the target's validation reads them (VMSurveyTarget), with the
    /// question response's number field as the metadata describes it.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class SurveyTargetNumberTests
    {
        [Fact]
        public void A_whole_number_beyond_the_int_range_is_reported_out_of_range()
        {
            DispatcherHelper.Initialize(true);
            // An 18-digit number field, as the metadata's precision allows by default.
            var field = new Field { Name = "number__v", Label = "Number", MinValue = -999999999999999999m, MaxValue = 999999999999999999m };
            var builder = new ContainerBuilder();
            builder.RegisterInstance(Fake<IMetadataProvider>.Create(("GetFieldDefn", _ => field)).Service).As<IMetadataProvider>();
            // Doubles for the navigation, auth and metadata-database services, added to the
            // container next to the metadata double.
            builder.RegisterInstance(Fake<INavigationService>.Create().Service).As<INavigationService>();
            builder.RegisterInstance(Fake<IAuthProvider>.Create().Service).As<IAuthProvider>();
            builder.RegisterInstance(Fake<IMetadataDbService>.Create().Service).As<IMetadataDbService>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            var target = new VMSurveyTarget();
            var response = new MQuestionResponse { number__v = 7 };
            // 3,000,000,000 is above int.MaxValue, which is 2,147,483,647.
            var question = new SurveyQuestionItem { QuestionObjectTypeApiName = "number__v", QuestionResponseData = response, NumberValue = 3000000000m };
            target.SurveyQuestions.Add(question);

            target.UpdateQuestionResponsesFromUi();

            // The response keeps its earlier 7, as the value that does not fit an int is not
            // written into it.
            Assert.Equal(7, response.number__v);
            Assert.True(target.ValidateNumbers());
            // The error text must name int.MaxValue formatted with group separators in
            // LocalizationUtils.Culture.
            Assert.Contains(int.MaxValue.ToString("N0", LocalizationUtils.Culture), question.ErrorMessage);
        }
    }
}
