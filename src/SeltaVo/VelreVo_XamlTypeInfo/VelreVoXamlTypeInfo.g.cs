using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Interop;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.UI.Text;

namespace SeltaVo.VelreVo_XamlTypeInfo
{
	internal partial class XamlTypeInfoProvider
	{
		private object get_1267_YesNoCheckBox_IsChecked(object instance)
		{
			return ((global::SeltaVo.View.Controls.YesNoCheckBox)instance).IsChecked;
		}
		private void set_1267_YesNoCheckBox_IsChecked(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.YesNoCheckBox)instance).IsChecked = (global::System.Nullable<global::System.Boolean>)Value;
		}
		private object get_1268_TortenexLookup_SelectItemCmd(object instance)
		{
			return ((global::SeltaVo.View.Controls.GenericView.Lookup.TortenexLookup)instance).SelectItemCmd;
		}
		private object get_1269_GenLvItemConverter_CurrentMainData(object instance)
		{
			return ((global::SeltaVo.View.Controls.GenLvItemConverter)instance).CurrentMainData;
		}
		private void set_1269_GenLvItemConverter_CurrentMainData(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.GenLvItemConverter)instance).CurrentMainData = (global::SeltaVo.View.Controls.GenListView.LvMainData)Value;
		}
		private object get_1270_GenListView_MainData(object instance)
		{
			return ((global::SeltaVo.View.Controls.GenListView)instance).MainData;
		}
		private void set_1270_GenListView_MainData(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.GenListView)instance).MainData = (global::SeltaVo.View.Controls.GenListView.LvMainData)Value;
		}
		private object get_1271_GenListView_VerticalScrollPosition(object instance)
		{
			return ((global::SeltaVo.View.Controls.GenListView)instance).VerticalScrollPosition;
		}
		private void set_1271_GenListView_VerticalScrollPosition(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.GenListView)instance).VerticalScrollPosition = (global::System.Double)Value;
		}
		private object get_1272_GenListView_GetHorizontalScrollPosition(object instance)
		{
			return ((global::SeltaVo.View.Controls.GenListView)instance).GetHorizontalScrollPosition;
		}
		private object get_1273_GenListView_GetScrollViewer(object instance)
		{
			return ((global::SeltaVo.View.Controls.GenListView)instance).GetScrollViewer;
		}
		private object get_1274_IconActionButton_DisabledStateForeground(object instance)
		{
			return ((global::SeltaVo.View.Controls.IconActionButton.IconActionButton)instance).DisabledStateForeground;
		}
		private void set_1274_IconActionButton_DisabledStateForeground(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.IconActionButton.IconActionButton)instance).DisabledStateForeground = (global::Microsoft.UI.Xaml.Media.Brush)Value;
		}
		private object get_1275_IconActionButton_DisabledStateFont(object instance)
		{
			return ((global::SeltaVo.View.Controls.IconActionButton.IconActionButton)instance).DisabledStateFont;
		}
		private void set_1275_IconActionButton_DisabledStateFont(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.IconActionButton.IconActionButton)instance).DisabledStateFont = (global::Microsoft.UI.Xaml.Media.FontFamily)Value;
		}
		private object get_1276_IconActionButton_DisabledStateFontWeight(object instance)
		{
			return ((global::SeltaVo.View.Controls.IconActionButton.IconActionButton)instance).DisabledStateFontWeight;
		}
		private void set_1276_IconActionButton_DisabledStateFontWeight(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.IconActionButton.IconActionButton)instance).DisabledStateFontWeight = (global::Windows.UI.Text.FontWeight)Value;
		}
		private object get_1277_IconActionButton_DisabledStateFontSize(object instance)
		{
			return ((global::SeltaVo.View.Controls.IconActionButton.IconActionButton)instance).DisabledStateFontSize;
		}
		private void set_1277_IconActionButton_DisabledStateFontSize(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.IconActionButton.IconActionButton)instance).DisabledStateFontSize = (global::System.Double)Value;
		}
		private object get_1278_IconActionButton_NormalImage(object instance)
		{
			return ((global::SeltaVo.View.Controls.IconActionButton.IconActionButton)instance).NormalImage;
		}
		private void set_1278_IconActionButton_NormalImage(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.IconActionButton.IconActionButton)instance).NormalImage = (global::System.Uri)Value;
		}
		private object get_1279_IconActionButton_PointerOverImage(object instance)
		{
			return ((global::SeltaVo.View.Controls.IconActionButton.IconActionButton)instance).PointerOverImage;
		}
		private void set_1279_IconActionButton_PointerOverImage(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.IconActionButton.IconActionButton)instance).PointerOverImage = (global::System.Uri)Value;
		}
		private object get_1280_IconActionButton_PressedImage(object instance)
		{
			return ((global::SeltaVo.View.Controls.IconActionButton.IconActionButton)instance).PressedImage;
		}
		private void set_1280_IconActionButton_PressedImage(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.IconActionButton.IconActionButton)instance).PressedImage = (global::System.Uri)Value;
		}
		private object get_1281_IconActionButton_DisabledImage(object instance)
		{
			return ((global::SeltaVo.View.Controls.IconActionButton.IconActionButton)instance).DisabledImage;
		}
		private void set_1281_IconActionButton_DisabledImage(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.IconActionButton.IconActionButton)instance).DisabledImage = (global::System.Uri)Value;
		}
		private object get_1282_IconActionButton_IconWidth(object instance)
		{
			return ((global::SeltaVo.View.Controls.IconActionButton.IconActionButton)instance).IconWidth;
		}
		private void set_1282_IconActionButton_IconWidth(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.IconActionButton.IconActionButton)instance).IconWidth = (global::System.Double)Value;
		}
		private object get_1283_IconActionButton_IconHeight(object instance)
		{
			return ((global::SeltaVo.View.Controls.IconActionButton.IconActionButton)instance).IconHeight;
		}
		private void set_1283_IconActionButton_IconHeight(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.IconActionButton.IconActionButton)instance).IconHeight = (global::System.Double)Value;
		}
		private object get_1284_IconActionButton_PressedStateBackground(object instance)
		{
			return ((global::SeltaVo.View.Controls.IconActionButton.IconActionButton)instance).PressedStateBackground;
		}
		private void set_1284_IconActionButton_PressedStateBackground(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.IconActionButton.IconActionButton)instance).PressedStateBackground = (global::Microsoft.UI.Xaml.Media.Brush)Value;
		}
		private object get_1285_BarChartTemplateTemplateSelector_SingleColumnTemplate(object instance)
		{
			return ((global::SeltaVo.View.Controls.KOLProfile.BarChartTemplateTemplateSelector)instance).SingleColumnTemplate;
		}
		private void set_1285_BarChartTemplateTemplateSelector_SingleColumnTemplate(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.KOLProfile.BarChartTemplateTemplateSelector)instance).SingleColumnTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
		}
		private object get_1286_BarChartTemplateTemplateSelector_MultiColumnTemplate(object instance)
		{
			return ((global::SeltaVo.View.Controls.KOLProfile.BarChartTemplateTemplateSelector)instance).MultiColumnTemplate;
		}
		private void set_1286_BarChartTemplateTemplateSelector_MultiColumnTemplate(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.KOLProfile.BarChartTemplateTemplateSelector)instance).MultiColumnTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
		}
		private object get_1287_LookupAcctCycle_SelectedData(object instance)
		{
			return ((global::SeltaVo.View.Controls.LookupAcctCycle)instance).SelectedData;
		}
		private void set_1287_LookupAcctCycle_SelectedData(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.LookupAcctCycle)instance).SelectedData = (global::SeltaVo.View.Controls.GenLookupData)Value;
		}
		private object get_1288_LookupAcctCycle_SearchDetail(object instance)
		{
			return ((global::SeltaVo.View.Controls.LookupAcctCycle)instance).SearchDetail;
		}
		private void set_1288_LookupAcctCycle_SearchDetail(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.LookupAcctCycle)instance).SearchDetail = (global::System.String)Value;
		}
		private object get_1289_LookupControlAcct_SelectedData(object instance)
		{
			return ((global::SeltaVo.View.Controls.LookupControlAcct)instance).SelectedData;
		}
		private void set_1289_LookupControlAcct_SelectedData(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.LookupControlAcct)instance).SelectedData = (global::SeltaVo.View.Controls.GenLookupData)Value;
		}
		private object get_1290_LookupControlAcct_VerifySelection(object instance)
		{
			return ((global::SeltaVo.View.Controls.LookupControlAcct)instance).VerifySelection;
		}
		private void set_1290_LookupControlAcct_VerifySelection(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.LookupControlAcct)instance).VerifySelection = (global::SeltaVo.View.Controls.LookupControlAcct.VerifySelectionDelegate)Value;
		}
		private object get_1291_LookupControlAcct_VMCLM(object instance)
		{
			return ((global::SeltaVo.View.Controls.LookupControlAcct)instance).VMCLM;
		}
		private void set_1291_LookupControlAcct_VMCLM(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.LookupControlAcct)instance).VMCLM = (global::SeltaVo.ViewModel.CLM.VMCLM)Value;
		}
		private object get_1292_LookupControlAcct_IsRecordTypeSelectorEnabled(object instance)
		{
			return ((global::SeltaVo.View.Controls.LookupControlAcct)instance).IsRecordTypeSelectorEnabled;
		}
		private void set_1292_LookupControlAcct_IsRecordTypeSelectorEnabled(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.LookupControlAcct)instance).IsRecordTypeSelectorEnabled = (global::System.Boolean)Value;
		}
		private object get_1293_LookupControlAcct_IsCallLocationSelectorEnabled(object instance)
		{
			return ((global::SeltaVo.View.Controls.LookupControlAcct)instance).IsCallLocationSelectorEnabled;
		}
		private void set_1293_LookupControlAcct_IsCallLocationSelectorEnabled(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.LookupControlAcct)instance).IsCallLocationSelectorEnabled = (global::System.Boolean)Value;
		}
		private object get_1294_LookupControlAcct_ParentPopup(object instance)
		{
			return ((global::SeltaVo.View.Controls.LookupControlAcct)instance).ParentPopup;
		}
		private void set_1294_LookupControlAcct_ParentPopup(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.LookupControlAcct)instance).ParentPopup = (global::Microsoft.UI.Xaml.Controls.Primitives.Popup)Value;
		}
		private object get_1295_LookupControlAcctLocation_SelectedData(object instance)
		{
			return ((global::SeltaVo.View.Controls.LookupControlAcctLocation)instance).SelectedData;
		}
		private void set_1295_LookupControlAcctLocation_SelectedData(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.LookupControlAcctLocation)instance).SelectedData = (global::SeltaVo.View.Controls.GenLookupData)Value;
		}
		private object get_1296_LookupControlCycle_SelectedData(object instance)
		{
			return ((global::SeltaVo.View.Controls.LookupControlCycle)instance).SelectedData;
		}
		private void set_1296_LookupControlCycle_SelectedData(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.LookupControlCycle)instance).SelectedData = (global::SeltaVo.View.Controls.GenLookupData)Value;
		}
		private object get_1297_MCCPProductItemDataTemplateSelector_SingleProductTemplate(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPProductItemDataTemplateSelector)instance).SingleProductTemplate;
		}
		private void set_1297_MCCPProductItemDataTemplateSelector_SingleProductTemplate(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MCCP.MCCPProductItemDataTemplateSelector)instance).SingleProductTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
		}
		private object get_1298_MCCPProductItemDataTemplateSelector_ProductGroupTemplate(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPProductItemDataTemplateSelector)instance).ProductGroupTemplate;
		}
		private void set_1298_MCCPProductItemDataTemplateSelector_ProductGroupTemplate(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MCCP.MCCPProductItemDataTemplateSelector)instance).ProductGroupTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
		}
		private object get_1299_MCCPFieldItemDataTemplateSelector_SingleFieldTemplate(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPFieldItemDataTemplateSelector)instance).SingleFieldTemplate;
		}
		private void set_1299_MCCPFieldItemDataTemplateSelector_SingleFieldTemplate(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MCCP.MCCPFieldItemDataTemplateSelector)instance).SingleFieldTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
		}
		private object get_1300_MCCPFieldItemDataTemplateSelector_FieldGroupTemplate(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPFieldItemDataTemplateSelector)instance).FieldGroupTemplate;
		}
		private void set_1300_MCCPFieldItemDataTemplateSelector_FieldGroupTemplate(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MCCP.MCCPFieldItemDataTemplateSelector)instance).FieldGroupTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
		}
		private object get_1301_MCCPFieldContainerItemStyleSelector_GroupHeaderStyle(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPFieldContainerItemStyleSelector)instance).GroupHeaderStyle;
		}
		private void set_1301_MCCPFieldContainerItemStyleSelector_GroupHeaderStyle(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MCCP.MCCPFieldContainerItemStyleSelector)instance).GroupHeaderStyle = (global::Microsoft.UI.Xaml.Style)Value;
		}
		private object get_1302_MCCPFieldContainerItemStyleSelector_SelectableItemStyle(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPFieldContainerItemStyleSelector)instance).SelectableItemStyle;
		}
		private void set_1302_MCCPFieldContainerItemStyleSelector_SelectableItemStyle(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MCCP.MCCPFieldContainerItemStyleSelector)instance).SelectableItemStyle = (global::Microsoft.UI.Xaml.Style)Value;
		}
		private object get_1303_MCCPProductContainerItemStyleSelector_GroupHeaderStyle(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPProductContainerItemStyleSelector)instance).GroupHeaderStyle;
		}
		private void set_1303_MCCPProductContainerItemStyleSelector_GroupHeaderStyle(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MCCP.MCCPProductContainerItemStyleSelector)instance).GroupHeaderStyle = (global::Microsoft.UI.Xaml.Style)Value;
		}
		private object get_1304_MCCPProductContainerItemStyleSelector_SelectableItemStyle(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPProductContainerItemStyleSelector)instance).SelectableItemStyle;
		}
		private void set_1304_MCCPProductContainerItemStyleSelector_SelectableItemStyle(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MCCP.MCCPProductContainerItemStyleSelector)instance).SelectableItemStyle = (global::Microsoft.UI.Xaml.Style)Value;
		}
		private object get_1305_MCCPScoreBarControl_Score(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPScoreBarControl)instance).Score;
		}
		private void set_1305_MCCPScoreBarControl_Score(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MCCP.MCCPScoreBarControl)instance).Score = (global::System.Decimal)Value;
		}
		private object get_1306_MCCPScoreBarControl_FormattedScore(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPScoreBarControl)instance).FormattedScore;
		}
		private object get_1307_MCCPScoreBarControl_NoGoals(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPScoreBarControl)instance).NoGoals;
		}
		private void set_1307_MCCPScoreBarControl_NoGoals(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MCCP.MCCPScoreBarControl)instance).NoGoals = (global::System.Boolean)Value;
		}
		private object get_1308_MCCPScoreBarControl_NoGoalsLabel(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPScoreBarControl)instance).NoGoalsLabel;
		}
		private void set_1308_MCCPScoreBarControl_NoGoalsLabel(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MCCP.MCCPScoreBarControl)instance).NoGoalsLabel = (global::System.String)Value;
		}
		private object get_1309_MCCPScoreBarControl_Status(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPScoreBarControl)instance).Status;
		}
		private void set_1309_MCCPScoreBarControl_Status(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MCCP.MCCPScoreBarControl)instance).Status = (global::SeltaVo.View.Controls.MCCP.MCCP_Status)Value;
		}
		private object get_1310_MCCPScoreBarControl_InnerScoreThreshold(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPScoreBarControl)instance).InnerScoreThreshold;
		}
		private void set_1310_MCCPScoreBarControl_InnerScoreThreshold(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MCCP.MCCPScoreBarControl)instance).InnerScoreThreshold = (global::System.Decimal)Value;
		}
		private object get_1311_MCCPStatusTodayBar_UnderReached(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPStatusTodayBar)instance).UnderReached;
		}
		private void set_1311_MCCPStatusTodayBar_UnderReached(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MCCP.MCCPStatusTodayBar)instance).UnderReached = (global::System.Int32)Value;
		}
		private object get_1312_MCCPStatusTodayBar_OverReached(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPStatusTodayBar)instance).OverReached;
		}
		private void set_1312_MCCPStatusTodayBar_OverReached(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MCCP.MCCPStatusTodayBar)instance).OverReached = (global::System.Int32)Value;
		}
		private object get_1313_MCCPStatusTodayBar_WedgeDisplayToggle(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPStatusTodayBar)instance).WedgeDisplayToggle;
		}
		private void set_1313_MCCPStatusTodayBar_WedgeDisplayToggle(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MCCP.MCCPStatusTodayBar)instance).WedgeDisplayToggle = (global::System.Boolean)Value;
		}
		private object get_1314_MCCPStatusTodayBar_StartDate(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPStatusTodayBar)instance).StartDate;
		}
		private void set_1314_MCCPStatusTodayBar_StartDate(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MCCP.MCCPStatusTodayBar)instance).StartDate = (global::System.Nullable<global::System.DateTime>)Value;
		}
		private object get_1315_MCCPStatusTodayBar_EndDate(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPStatusTodayBar)instance).EndDate;
		}
		private void set_1315_MCCPStatusTodayBar_EndDate(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MCCP.MCCPStatusTodayBar)instance).EndDate = (global::System.Nullable<global::System.DateTime>)Value;
		}
		private object get_1316_MCCPStatusTodayBar_MaxBarWidth(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPStatusTodayBar)instance).MaxBarWidth;
		}
		private void set_1316_MCCPStatusTodayBar_MaxBarWidth(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MCCP.MCCPStatusTodayBar)instance).MaxBarWidth = (global::System.Double)Value;
		}
		private object get_1317_MCCPTargets_ToggleSwitchHeight(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPTargets)instance).ToggleSwitchHeight;
		}
		private object get_1318_MCCPTargets_TargetsListView(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPTargets)instance).TargetsListView;
		}
		private object get_1319_MCCPTimelineCtrl_LastCalcDate(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPTimelineCtrl)instance).LastCalcDate;
		}
		private void set_1319_MCCPTimelineCtrl_LastCalcDate(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MCCP.MCCPTimelineCtrl)instance).LastCalcDate = (global::System.String)Value;
		}
		private object get_1320_MCCPTimelineCtrl_StartDate(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPTimelineCtrl)instance).StartDate;
		}
		private void set_1320_MCCPTimelineCtrl_StartDate(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MCCP.MCCPTimelineCtrl)instance).StartDate = (global::System.Nullable<global::System.DateTime>)Value;
		}
		private object get_1321_MCCPTimelineCtrl_EndDate(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPTimelineCtrl)instance).EndDate;
		}
		private void set_1321_MCCPTimelineCtrl_EndDate(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MCCP.MCCPTimelineCtrl)instance).EndDate = (global::System.Nullable<global::System.DateTime>)Value;
		}
		private object get_1322_MCCPTimelineCtrl_TodayLabel(object instance)
		{
			return ((global::SeltaVo.View.Controls.MCCP.MCCPTimelineCtrl)instance).TodayLabel;
		}
		private void set_1322_MCCPTimelineCtrl_TodayLabel(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MCCP.MCCPTimelineCtrl)instance).TodayLabel = (global::System.String)Value;
		}
		private object get_1323_SelectMedicalEventAccount_ErrorMessage(object instance)
		{
			return ((global::SeltaVo.View.Controls.MedicalEvent.SelectMedicalEventAccount)instance).ErrorMessage;
		}
		private object get_1324_SelectMedicalEventAccount_Accounts(object instance)
		{
			return ((global::SeltaVo.View.Controls.MedicalEvent.SelectMedicalEventAccount)instance).Accounts;
		}
		private void set_1324_SelectMedicalEventAccount_Accounts(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MedicalEvent.SelectMedicalEventAccount)instance).Accounts = (global::System.Collections.Generic.IList<global::SeltaVo.ViewModel.Call.VMCallEntity>)Value;
		}
		private object get_1325_SelectMedicalEventAccount_HasAccounts(object instance)
		{
			return ((global::SeltaVo.View.Controls.MedicalEvent.SelectMedicalEventAccount)instance).HasAccounts;
		}
		private object get_1326_AccountViewsDataTemplateSelector_AccountViewTemplate(object instance)
		{
			return ((global::SeltaVo.View.Controls.MyAccounts.AccountViewsDataTemplateSelector)instance).AccountViewTemplate;
		}
		private void set_1326_AccountViewsDataTemplateSelector_AccountViewTemplate(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MyAccounts.AccountViewsDataTemplateSelector)instance).AccountViewTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
		}
		private object get_1327_AccountViewsDataTemplateSelector_AccountListTemplate(object instance)
		{
			return ((global::SeltaVo.View.Controls.MyAccounts.AccountViewsDataTemplateSelector)instance).AccountListTemplate;
		}
		private void set_1327_AccountViewsDataTemplateSelector_AccountListTemplate(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MyAccounts.AccountViewsDataTemplateSelector)instance).AccountListTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
		}
		private object get_1328_AccountViewsDataTemplateSelector_TitleTemplate(object instance)
		{
			return ((global::SeltaVo.View.Controls.MyAccounts.AccountViewsDataTemplateSelector)instance).TitleTemplate;
		}
		private void set_1328_AccountViewsDataTemplateSelector_TitleTemplate(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MyAccounts.AccountViewsDataTemplateSelector)instance).TitleTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
		}
		private object get_1329_ReactiveUserControl_BindingRoot(object instance)
		{
			return ((global::ReactiveUI.ReactiveUserControl<global::SeltaVo.ViewModel.MyAccounts.CreateAccountListVM>)instance).BindingRoot;
		}
		private object get_1330_ReactiveUserControl_ViewModel(object instance)
		{
			return ((global::ReactiveUI.ReactiveUserControl<global::SeltaVo.ViewModel.MyAccounts.CreateAccountListVM>)instance).ViewModel;
		}
		private void set_1330_ReactiveUserControl_ViewModel(object instance, object Value)
		{
			((global::ReactiveUI.ReactiveUserControl<global::SeltaVo.ViewModel.MyAccounts.CreateAccountListVM>)instance).ViewModel = (global::SeltaVo.ViewModel.MyAccounts.CreateAccountListVM)Value;
		}
		private object get_1331_ReactiveUserControl_BindingRoot(object instance)
		{
			return ((global::ReactiveUI.ReactiveUserControl<global::SeltaVo.ViewModel.MyAccounts.EditAccountListVM>)instance).BindingRoot;
		}
		private object get_1332_ReactiveUserControl_ViewModel(object instance)
		{
			return ((global::ReactiveUI.ReactiveUserControl<global::SeltaVo.ViewModel.MyAccounts.EditAccountListVM>)instance).ViewModel;
		}
		private void set_1332_ReactiveUserControl_ViewModel(object instance, object Value)
		{
			((global::ReactiveUI.ReactiveUserControl<global::SeltaVo.ViewModel.MyAccounts.EditAccountListVM>)instance).ViewModel = (global::SeltaVo.ViewModel.MyAccounts.EditAccountListVM)Value;
		}
		private object get_1333_GenericBooleanToValueConverter_TrueValue(object instance)
		{
			return ((global::Tortenex.CrmDesktop.Views.Converters.GenericBooleanToValueConverter<global::Microsoft.UI.Xaml.Thickness>)instance).TrueValue;
		}
		private void set_1333_GenericBooleanToValueConverter_TrueValue(object instance, object Value)
		{
			((global::Tortenex.CrmDesktop.Views.Converters.GenericBooleanToValueConverter<global::Microsoft.UI.Xaml.Thickness>)instance).TrueValue = (global::Microsoft.UI.Xaml.Thickness)Value;
		}
		private object get_1334_GenericBooleanToValueConverter_FalseValue(object instance)
		{
			return ((global::Tortenex.CrmDesktop.Views.Converters.GenericBooleanToValueConverter<global::Microsoft.UI.Xaml.Thickness>)instance).FalseValue;
		}
		private void set_1334_GenericBooleanToValueConverter_FalseValue(object instance, object Value)
		{
			((global::Tortenex.CrmDesktop.Views.Converters.GenericBooleanToValueConverter<global::Microsoft.UI.Xaml.Thickness>)instance).FalseValue = (global::Microsoft.UI.Xaml.Thickness)Value;
		}
		private object get_1335_MyAccountsTableView_TableViewShownBefore(object instance)
		{
			return ((global::SeltaVo.View.Controls.MyAccounts.MyAccountsTableView)instance).TableViewShownBefore;
		}
		private void set_1335_MyAccountsTableView_TableViewShownBefore(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.MyAccounts.MyAccountsTableView)instance).TableViewShownBefore = (global::System.Boolean)Value;
		}
		private object get_1336_ReactiveUserControl_BindingRoot(object instance)
		{
			return ((global::ReactiveUI.ReactiveUserControl<global::SeltaVo.ViewModel.MyAccounts.SelectAccountsVM>)instance).BindingRoot;
		}
		private object get_1337_ReactiveUserControl_ViewModel(object instance)
		{
			return ((global::ReactiveUI.ReactiveUserControl<global::SeltaVo.ViewModel.MyAccounts.SelectAccountsVM>)instance).ViewModel;
		}
		private void set_1337_ReactiveUserControl_ViewModel(object instance, object Value)
		{
			((global::ReactiveUI.ReactiveUserControl<global::SeltaVo.ViewModel.MyAccounts.SelectAccountsVM>)instance).ViewModel = (global::SeltaVo.ViewModel.MyAccounts.SelectAccountsVM)Value;
		}
		private object get_1338_NullableCheckboxBehavior_IsChecked(object instance)
		{
			return ((global::Tortenex.CrmDesktop.Views.Behaviors.NullableCheckboxBehavior)instance).IsChecked;
		}
		private void set_1338_NullableCheckboxBehavior_IsChecked(object instance, object Value)
		{
			((global::Tortenex.CrmDesktop.Views.Behaviors.NullableCheckboxBehavior)instance).IsChecked = Value;
		}
		private object get_1339_NullableCheckboxBehavior_AssociatedObject(object instance)
		{
			return ((global::Tortenex.CrmDesktop.Views.Behaviors.NullableCheckboxBehavior)instance).AssociatedObject;
		}
		private void set_1339_NullableCheckboxBehavior_AssociatedObject(object instance, object Value)
		{
			((global::Tortenex.CrmDesktop.Views.Behaviors.NullableCheckboxBehavior)instance).AssociatedObject = (global::Microsoft.UI.Xaml.DependencyObject)Value;
		}
		private object get_1340_CaseControl_TotalValue(object instance)
		{
			return ((global::SeltaVo.View.Controls.CaseControl)instance).TotalValue;
		}
		private void set_1340_CaseControl_TotalValue(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.CaseControl)instance).TotalValue = (global::System.Int64)Value;
		}
		private object get_1341_CaseControl_BoxesPerCase(object instance)
		{
			return ((global::SeltaVo.View.Controls.CaseControl)instance).BoxesPerCase;
		}
		private void set_1341_CaseControl_BoxesPerCase(object instance, object Value)
		{
			((global::SeltaVo.View.Controls.CaseControl)instance).BoxesPerCase = (global::System.Int32)Value;
		}
		private object get_1342_CaseControl_UMText(object instance)
		{
			return ((global::SeltaVo.View.Controls.CaseControl)instance).UMText;
		}
    }
}
