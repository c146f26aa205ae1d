/*
 * Shows a survey target on a page. On forward navigation it takes either a survey target model or
 * its view model, building the view model when it is missing, and loads question data from the
 * question definitions or from the stored responses, chosen by status and update mode.
 * InitSurveyTargetTab builds the rendered detail page, a validation error bar and an account-info
 * dialog from the page's visible sections, and the info button shows that dialog. The title bar is
 * attached on every arrival, including back navigation, and detached on leaving; window resizes
 * keep the dialog's maximum size in step.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using UserControl = Microsoft.UI.Xaml.Controls.UserControl;
using Button = Microsoft.UI.Xaml.Controls.Button;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.SynoTor;
using Windows.Foundation;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.Survey;
using Windows.System;
using Microsoft.UI.Xaml;
using SeltaVo.ViewModel;
namespace SeltaVo.View.Surveys;

[SuppressMessage("Microsoft.Maintainability", "CA1506: Avoid excessive class coupling")]
public sealed partial class SurveyTargetExecutionPage : Page, IModalPage
{
/// <summary>
/// Either passed in as the navigation parameter or built in InitSurveyTargetTab; every later step
/// in OnNavigatedTo reads it.
/// </summary>
private VMSurveyTarget _surveyTargetVM;
/// <summary>
/// Page rendered from the view model's description control; its sections fill the account dialog,
/// and its validation errors popup is cleaned up on leaving.
/// </summary>
private TortenexPage _surveyTargetPage;
/// <summary>
/// Built once; while it is set, InitSurveyTargetTab returns early.
/// </summary>
private ContentDialog _accountInfoContentDialog;
private TortenexTitlebar _titleBar;
private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

/// <summary>Constructor.</summary>
public SurveyTargetExecutionPage()
{
this.InitializeComponent();
}

/// <summary>The page is going to be displayed.</summary>
protected override void OnNavigatedTo(NavigationEventArgs e)

{
// Going back reuses the view model and dialog already built, so only the title bar removed in
// OnNavigatedFrom is restored.
if (e.NavigationMode == NavigationMode.Back) { AddTitlebar(); return; }
MSurveyTarget mSurveyTarget = null;
if (e.Parameter is MSurveyTarget)
mSurveyTarget = e.Parameter as MSurveyTarget;
else if (e.Parameter is VMSurveyTarget)
{
_surveyTargetVM = e.Parameter as VMSurveyTarget;
mSurveyTarget = _surveyTargetVM.Model as MSurveyTarget;
// When a view model is passed, an earlier submitted recurring target for the same account and
// survey switches the model into update mode, pointing at that record's id.
MSurveyTarget existingSurveyTarget = GetExistingSubmittedSurveyTarget(mSurveyTarget);
if (existingSurveyTarget != null)
{
mSurveyTarget.IsUpdateModeActive = true;
mSurveyTarget.UpdateResponseSurveyTargetReference = existingSurveyTarget.id;
}
}

mSurveyTarget.IsUpdateModeActive = mSurveyTarget.IsUpdateModeActive;
mSurveyTarget.UpdateResponseSurveyTargetReference =
mSurveyTarget.UpdateResponseSurveyTargetReference;

InitSurveyTargetTab(mSurveyTarget);
_surveyTargetVM.LoadErrorMessages();
// Questions load once per overlay session: the flag is set after clearing, so a repeat arrival in
// overlay mode keeps the loaded data.
if (!_surveyTargetVM.QuestionsLoadedInOverlayMode)
{
if (_surveyTargetVM.IsInOverlayMode)
{
// clear questions in the view model as it will be populated with new data.
_surveyTargetVM.SurveyQuestions.Clear();
_surveyTargetVM.QuestionsLoadedInOverlayMode = true;
}
// Draft statuses and update mode start from the question definitions; saved and submitted statuses
// replay stored responses; any other status loads nothing here.
if (mSurveyTarget.survey_target_status__v == "development__v"
|| mSurveyTarget.survey_target_status__v == "pending__v"
|| _surveyTargetVM.SurveyTargetModel.IsUpdateModeActive)
{
_surveyTargetVM.IsDataLoadedFromQuestionResponseObject = false;
_surveyTargetVM.InitializeDataFromSurveyQuestionObject();
}
else if (mSurveyTarget.survey_target_status__v == "saved__v"
|| mSurveyTarget.survey_target_status__v == "submitted__v"
|| mSurveyTarget.survey_target_status__v == "late_submission__v")
{
_surveyTargetVM.IsDataLoadedFromQuestionResponseObject = true;
_surveyTargetVM.InitializeDataFromQuestionResponseObject();
}
}
AddTitlebar();

// Example: a 900 high window with a 48 high title bar grid and the 40 high title bar leaves 812
// for the survey grid; inside CLM the 40 is not subtracted.
int titlebarHeight = 40;
if (_surveyTargetVM.CLMOverlay)
titlebarHeight = 0; // It is displayed within CLM, so there is no "titlebar"
SurveyGrid.Height = App.Window.Bounds.Height - TitleBarGrid.Height - titlebarHeight;
}

protected override void OnNavigatedFrom(NavigationEventArgs e)
{
base.OnNavigatedFrom(e);
// Pairs with AddTitlebar in OnNavigatedTo, so the title bar is attached only while the page is
// shown.
RemoveTitlebar();
_surveyTargetPage?.CleanupValidationErrorsPopup();
}

private void AddTitlebar()
{
// Gets the title bar with no cached type, tied to the rendered page, and inserts it at index 0 of
// the title bar grid with the view model as its data.
_titleBar = TitlebarUtils.GetTitlebar(CachedTitlebarType.None, null, _surveyTargetPage);
_titleBar.SetBackground(null);
_titleBar?.AddTitlebar(_surveyTargetVM, TitleBarGrid, 0);
}

private void RemoveTitlebar()
{
_titleBar?.RemoveTitlebar(TitleBarGrid);
_titleBar = null;
}

private MSurveyTarget GetExistingSubmittedSurveyTarget(MSurveyTarget mSurveyTarget)
{
// Only recurring targets are searched for earlier submissions; for any other object type the
// method returns null without querying.
var surveyTargetObjectType = _metadataProvider.GetObjectTypeById(mSurveyTarget.object_type__v, "survey_target__v",
ObjectTypeFilter.Active);
if (surveyTargetObjectType.ApiName == "recurring__v")
{
// Selects targets for the same account and survey, doubling single quotes in both ids inside the
// string literals; the sort keys are appended below after the trailing order by.
var dataService = new DataService
{
ObjectName = "survey_target__v",
SelectFields = new HashSet<string> { "id", "name__v", "survey__v", "survey_target_status__v" },
WhereClause = $"account__v = '{mSurveyTarget.account__v?.Replace("'", "''")}' and survey__v = '{mSurveyTarget.survey__v?.Replace("'", "''")}' order by "
};

// Sorts by newest submission first when the submitted time field exists in metadata, otherwise by
// newest modification, so the first row is the most recent.
if (_metadataProvider.DoesFieldExist("survey_target__v", "submitted_datetime__v"))
{
dataService.SelectFields.Add("submitted_datetime__v");
dataService.WhereClause += "submitted_datetime__v DESC, modified_date__v DESC";
}
else
{
dataService.WhereClause += "modified_date__v DESC";
}

dataService.Execute(true);
var surveyTargets = dataService.GetSObjects();
// If there is a saved survey target that supersedes the others, return null
foreach (MSurveyTarget surveyTarget in surveyTargets)
{
if (surveyTarget.survey_target_status__v == "saved__v")
return null;
}
// Returns only the first row in sort order, or null when the query found none.
foreach (MSurveyTarget result in surveyTargets)
{
return result;
}
}
return null;
}

private void InitSurveyTargetTab(MSurveyTarget mSurveyTarget)
{
// Keeps the page and dialog from being rebuilt once they exist.
if (_accountInfoContentDialog != null)
return;

// Read-only list: selection, tapping, swiping, zoom and scroll chaining are off, so it only shows
// the section toggles.
var accountInfoListView = new ListView()
{
IsSwipeEnabled = false,
ItemContainerStyle = Microsoft.UI.Xaml.Application.Current.Resources
["TortenexListViewItemStyle3"] as Style,
IsDoubleTapEnabled = false,
IsHoldingEnabled = false,
IsRightTapEnabled = false,
IsTapEnabled = false,
SelectionMode = ListViewSelectionMode.None
};
ScrollViewer.SetZoomMode(accountInfoListView, ZoomMode.Disabled);
ScrollViewer.
SetIsVerticalScrollChainingEnabled(accountInfoListView, false);

// Reached when navigation passed a bare model rather than a view model.
if (_surveyTargetVM == null)
{
Dictionary<string, object> parms = new();
// The model goes into the builder parameters under Model only when no stored record with its id is
// found.
if (DataServiceUtils.GetObjectFromId("survey_target__v", mSurveyTarget.id, new List<string>{"id"}, null) == null)
{
parms.Add("Model", mSurveyTarget);
}
_surveyTargetVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(
mSurveyTarget.id, "survey_target__v", mSurveyTarget.object_type__v, SeltaVo.Metadata.eObjectState.eObjStateNone, parms) as VMSurveyTarget;
_surveyTargetVM.PostInitInstance();

// JSON-typed targets hide the account tab; all others show it.
if (_surveyTargetVM.SurveyTargetModel != null && _surveyTargetVM.SurveyTargetModel.SurveyTargetType == SurveyTargetType.Json)
{
_surveyTargetVM.HideAccountTab = true;
}
else
{
_surveyTargetVM.HideAccountTab = false;
}
}

// The rendered page is created from the description control, so PostInitInstance runs again while
// that control is missing.
if (_surveyTargetVM.DescrPageControl == null)
{
_surveyTargetVM.PostInitInstance();
}
_surveyTargetPage = _surveyTargetVM.DescrPageControl.CreateTortenexPage(null);

_surveyTargetPage.SetDataContext(_surveyTargetVM);
_surveyTargetPage.InitControls(true);

// When the page builds an errors bar, it gets an 8 bottom margin and is placed in the error bar
// holder.
SeltaVo.View.Controls.ValidationErrorInfoBar errorInfoBar = _surveyTargetPage.BuildValidationErrorsInfoBar();
if (errorInfoBar != null) {
errorInfoBar.Margin = new Thickness(0, 0, 0, 8);
ErrorBarHolder.Children.Add(errorInfoBar);
}

// Leaves 48 of the window width for padding around the rendered page.
_surveyTargetPage.PageWidth = App.Window.Bounds.Width - 48;

DataContext = _surveyTargetVM;

// Each non-null section that is not collapsed adds a toggle block, with 16 side and 8 vertical
// margins, to the dialog list.
foreach (TortenexSection section in _surveyTargetPage.VSections)
{
if (section == null) continue;
if (section.ToRender() != Visibility.Collapsed)
{
var sectionToggles = section.BuildToggleSection(new Thickness(16, 0, 16, 0), null, true, TypographyThemeResourceKey.book3);
if (sectionToggles != null)
{
sectionToggles.Margin = new Thickness(0, 8, 0, 8);
accountInfoListView.Items.Add(sectionToggles);
}
}
}

// The theme resources cap the dialog at 1000 by 800; UpdateAccountInfoContentDialogMaxSize then
// shrinks it to fit the window.
_accountInfoContentDialog = new ContentDialog
{
XamlRoot = App.XamlRoot,
Content = accountInfoListView,
Title = _surveyTargetVM.TabDisplayName,
CloseButtonText = MessageManager.getMessageCatalogWithDefault(
MessageCatalogConstants.MSG_COMMON_DONE, MessageCatalogConstants.MSG_CAT_COMMON, "Done"),
DataContext = DataContext,
Margin = new Thickness(48),
Resources =
{
["ContentDialogMaxHeight"] = 1000,
["ContentDialogMaxWidth"] = 800
}
};

UpdateAccountInfoContentDialogMaxSize();
}

private void InfoButton_OnClick(object sender, RoutedEventArgs e)
{
// Does nothing until InitSurveyTargetTab has built the dialog.
_accountInfoContentDialog?.ShowAsync();
}

private void RootGrid_SizeChanged(object sender, SizeChangedEventArgs e)
{
UpdateAccountInfoContentDialogMaxSize();
}

private void UpdateAccountInfoContentDialogMaxSize()
{
if (_accountInfoContentDialog == null)
return;

// Runs through ThreadingUtil on the UI thread; example: a 1200 by 900 window gives a maximum of
// 1104 wide and 804 high, matching the dialog's 48 margin on each side.
ThreadingUtil.ForceOnUILow(() =>
{
_accountInfoContentDialog.MaxHeight = App.Window.Bounds.Height - 96;
_accountInfoContentDialog.MaxWidth = App.Window.Bounds.Width - 96;
});
}
}
