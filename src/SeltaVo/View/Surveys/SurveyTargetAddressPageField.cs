/*
 * Builds a read-only text box showing an address for the account behind the survey target bound to
 * the parent page. It loads the account's addresses through RepoAddress and shows the first one
 * flagged primary_cda__v.
 */
using System.Linq;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Survey;

namespace SeltaVo.View.Surveys
{
    /// <summary>
    /// Read-only text showing the survey target account's primary address, or blank when there is
    /// none.
    /// </summary>
    public class SurveyTargetAddressPageField : TortenexPageField
    {
        public SurveyTargetAddressPageField(DescribeFieldConfig descr) : base(descr)
        {
        }

        public override Microsoft.UI.Xaml.FrameworkElement CreateControl()
        {
            var vmSurveyTarget = Parent.ParentPage.DataContext as VMSurveyTarget;
            var modelSurveyTarget =  vmSurveyTarget.Model as MSurveyTarget;

            var textControl = new TextBox();
            // Style and width come from the base page field, so this box matches the other
            // read-only fields.
            textControl.Style = GetReadonlyTextBoxStyle();
            textControl.Width = ControlWidth;
            // Display the account's primary address
            MAddress address = RepoAddress.GetAccountAddresses(modelSurveyTarget.account__v, RepoAddress.GetAddressFields(), true).FirstOrDefault(x => x.primary_cda__v);
            // FirstOrDefault gives null when no address has the primary flag, so the box stays
            // empty.
            if (address != null)
            {
                // The shown text is whatever MAddress's ToString produces.
                textControl.Text = address.ToString();
            }
            return textControl;
        }
    }
}
