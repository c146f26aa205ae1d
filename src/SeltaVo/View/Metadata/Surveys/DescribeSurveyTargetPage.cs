/*
 * Configures survey target pages. Sections and control sections get survey-target configurations.
 * After the base init, if the employee comment field is on the layout and both employee comment
 * fields exist on survey_target__v, a one-column employee comment section is inserted just after
 * the questions control section, and later sections are shifted down. The page renders as
 * VCoachReportDetailPage for a coaching report survey view model, and as VSurveyTargetPage for
 * anything else, including null.
 */
using System.Linq;
using Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Metadata;
using SeltaVo.Settings;
using SeltaVo.View.CoachReporting;
using SeltaVo.View.Surveys;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.CoachingReports;

namespace SeltaVo.View.Metadata.Surveys
{
    public class DescribeSurveyTargetPage : DescribePageConfigBase
    {
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public DescribeSurveyTargetPage()
        {

        }

        public DescribeSurveyTargetPage(string objectName, string objectType, DescribeLayout layout, bool viewMode)
            : base(objectName, objectType, layout, viewMode)
        {
        }

        protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
        {
            return new DescribeSurveyTargetSection(this, section);
        }

        protected override DescribeControlConfig CreateControlConfig(DescribeLayoutControlSection section)
        {
            return new Surveys.DescribeSurveyTargetControlConfig(this, section);
        }

        internal override void Init()
        {
            base.Init();
            // Checks that employee_comment__v is on the layout for this page's object type.
            var enableEmployeeCommentIsPresent = _metadataProvider.IsFieldOnLayout("survey_target__v", ObjectType, "employee_comment__v", false);
            var employeeCommentFieldMetadata = _metadataProvider.GetObjectField("employee_comment__v", "survey_target__v");
            var isEmployeeCommentField = _metadataProvider.GetObjectField("enable_employee_comment__v", "survey_target__v");

            // All three conditions must hold; otherwise the page keeps exactly the sections the
            // base produced.
            if (enableEmployeeCommentIsPresent && employeeCommentFieldMetadata != null && isEmployeeCommentField != null)
            {
                var sectionQuestions = VControls.FirstOrDefault((x) => x.DescrSection is DescribeLayoutControlSection { ControlSectionType: ControlSectionType.survey_target_questions_section__v });

                // Without a questions section, the index falls back to the total count of controls
                // and sections. For example, with 2 controls and 3 sections it is 5, and the new
                // section's InitialIndex is 6.
                var indexOfQuestionSection = sectionQuestions?.DescrSection?.SortingIndex ?? VControls.Count + VSections.Count;
                var acrRepCommentSectionObj = new DescribeLayoutDetailSection
                {
                    Title = MessageManager.getMessageCatalogWithDefault("ENHCD_COACHING_COMMENT_SECTION_HEADER", MessageCatalogConstants.MSG_CAT_SURVEYS, "Coaching Report Employee Review"),
                    Name = "employee_comment__v",
                    InitialIndex = indexOfQuestionSection + 1,
                    Columns = 1
                };

                var acrRepCommentSection = new DescribeACRRepCommentSection(this, acrRepCommentSectionObj);

                // Union removes duplicates, so a config listed in both collections is shifted only
                // once. For example, with the questions section at 2, sections at 3 and 4 move to
                // 4 and 5. The shift runs before the new section is added, so the new section is
                // not shifted itself.
                VControls.Union<DescribeSectionConfig>(VSections).Where(x => x.DescrSection.SortingIndex > indexOfQuestionSection)
                    .ForEach(x => x.DescrSection.SortingIndex++);

                VSections.Add(acrRepCommentSection);
            }
        }

        public override TortenexPage CreateTortenexPage(VMBase vm = null)
        {
            // A null view model fails this test and gets the survey target page.
            if (vm is VMAdvCoachingReportSurveyPage)
            {
                return new VCoachReportDetailPage(this);
            }
            else
            {
                return new VSurveyTargetPage(this);
            }
        }
    }
}
