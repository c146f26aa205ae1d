/*
 * Builds the employee comment input from the base control with a minimum height of 150, a fixed
 * name and an automation ID, then passes it through the required-field wrapper.
 */
using Microsoft.UI.Xaml.Automation;
using SeltaVo.Localization;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.Surveys
{
    public class EmployeeCommentPageField : TortenexPageField
    {
        /// <summary>
        /// SurveyTargetACRRepCommentSection finds the comment TextBox by this name, even inside a
        /// wrapper panel.
        /// </summary>
        public const string EmployeeCommentControlName = "EMPLOYEE_COMMENT_CONTROL";
        public EmployeeCommentPageField(DescribeFieldConfig descr) : base(descr)
        {
        }

        public override Microsoft.UI.Xaml.FrameworkElement CreateControl()
        {
            var control = CreateControlInstance();
            if(control == null) return null;
            
            control.MinHeight = 150;
            control.Name = EmployeeCommentControlName;
            var automationId = GetAutomationId();
            AutomationProperties.SetAutomationId(control, automationId);
            control = CreateRequiredControl(control);
            return control;
        }
    }
}
