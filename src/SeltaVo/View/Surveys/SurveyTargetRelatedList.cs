/*
 * Customizes the related list of survey targets. Its New button opens a survey template lookup for
 * the account shown on the parent page instead of creating a record directly, and survey
 * references are shown as plain text bound to the field.
 */
using SeltaVo.Repository;
using Button = Microsoft.UI.Xaml.Controls.Button;
using System.Xml.Linq;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.HomePage;


namespace SeltaVo.View.Surveys;

class SurveyTargetRelatedList : TortenexRelatedList
{
public string SurveyLookupTitle => MessageManager.getMessageCatalogWithDefault(
"SURVEYS_SELECT_TEMPLATE", MessageCatalogConstants.MSG_CAT_SURVEYS, "Select Template");

internal override Button BuildNewButton()
{
var button = new Button();
var newArgs = AddNewArgs();

button.SetValue(ButtonBase.CommandParameterProperty, newArgs);

// Stores the parent account in a static field of HPDataSurveys before opening the lookup, whose
// SearchCompleted goes to the home page survey handler.
button.Click += (s, e) =>
{
VMAccountDetail vmAccountDetail = ParentPage.DataContext as VMAccountDetail;
// Does nothing when the parent page is not showing an account detail.
if (vmAccountDetail == null) return;

MAccount account = vmAccountDetail.Model as MAccount;

// The account is marked as a person and carries only its id and formatted name.
HPDataSurveys.selectedLookupAccount = new GenericObjectSummary(account.id,
account.formatted_name__v, null, null, null, null, null, null, null, null, null)
{
IsPerson = true
};

Controls.Lookup Lookup_ = new SeltaVo.View.Controls.Lookup(SurveyLookupTitle, "survey__v", false);
Lookup_.SearchCompleted +=
SeltaVo.View.HomePage.HPSectionSurveys.surveyLookup_SearchCompleted;
Lookup_.VMLinkLabel = new VMLinkLabel("survey__v", HPDataSurveys.selectedLookupAccount.Id, null, null);
Lookup_.open();
};
AutomationProperties.SetName(button, MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NEW, MessageCatalogConstants.MSG_CAT_COMMON, "New"));
return button;
}

protected override XElement CreateReferenceElement(DescribeFieldConfig field, int gridCount, string cmdParameter)
{
// Survey references become a non-clickable one-way TextBlock; all other fields use the base
// rendering.
if (field.DefnField.Name == "survey__v")
{
// Doubled braces produce literal braces, e.g. {Binding Path=Name,Mode=OneWay} for a bind property
// Name.
string bindValue = $"{{Binding Path={field.BindProperty},Mode=OneWay}}";
return new XElement(xmlns + "TextBlock", new XAttribute("Text", bindValue),
new XAttribute("Grid.Column", gridCount),
new XAttribute("Style", "{StaticResource SunriseRelatedListItemTextStyle}"));
}

return base.CreateReferenceElement(field, gridCount, cmdParameter);
}
}
