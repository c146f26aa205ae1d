#pragma warning disable 1591

namespace SeltaVo.VelreVo_XamlTypeInfo
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2609")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal partial class XamlTypeInfoProvider
    {
        private void StaticInitializer_1165_HyperlinkStringAppendConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.HomePage.HyperlinkStringAppendConverter).TypeHandle);
        }

        private void StaticInitializer_1166_HPAlertItem()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPAlertItem).TypeHandle);
        }

        private void StaticInitializer_1167_IsNewContentTitleConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.HomePage.IsNewContentTitleConverter).TypeHandle);
        }

        private void StaticInitializer_1168_IsNewContentMessageConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.HomePage.IsNewContentMessageConverter).TypeHandle);
        }

        private void StaticInitializer_1169_ContentAlertCLMDateConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.HomePage.ContentAlertCLMDateConverter).TypeHandle);
        }

        private void StaticInitializer_1170_ContentAlertProductNameConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.HomePage.ContentAlertProductNameConverter).TypeHandle);
        }

        private void StaticInitializer_1171_ContentAlertProductNameBottleIconConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.HomePage.ContentAlertProductNameBottleIconConverter).TypeHandle);
        }

        private void StaticInitializer_1172_HPContentAlertItem()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPContentAlertItem).TypeHandle);
        }

        private void StaticInitializer_1173_HPCustomerLogo()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPCustomerLogo).TypeHandle);
        }

        private void StaticInitializer_1174_IHomePageVM()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.HomePage.IHomePageVM).TypeHandle);
        }

        private void StaticInitializer_1176_HPSectionCyclePlan()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPSectionCyclePlan).TypeHandle);
        }

        private void StaticInitializer_1177_HPDataCyclePlanPage()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPDataCyclePlanPage).TypeHandle);
        }

        private void StaticInitializer_1178_DCRLineStatusToSvgImageSourceConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.HomePage.DCRLineStatusToSvgImageSourceConverter).TypeHandle);
        }

        private void StaticInitializer_1179_HPDCRAlertItem()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPDCRAlertItem).TypeHandle);
        }

        private void StaticInitializer_1180_HPEmailContentAlertTitleConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.HomePage.HPEmailContentAlertTitleConverter).TypeHandle);
        }

        private void StaticInitializer_1181_HPEmailContentAlertMessageConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.HomePage.HPEmailContentAlertMessageConverter).TypeHandle);
        }

        private void StaticInitializer_1182_HPEmailContentAlertCreatedDateConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.HomePage.HPEmailContentAlertCreatedDateConverter).TypeHandle);
        }

        private void StaticInitializer_1183_HPEmailContentAlertProductNameConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.HomePage.HPEmailContentAlertProductNameConverter).TypeHandle);
        }

        private void StaticInitializer_1184_HPEmailContentAlertItem()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPEmailContentAlertItem).TypeHandle);
        }

        private void StaticInitializer_1185_HomePageContentConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.HomePage.HomePageContentConverter).TypeHandle);
        }

        private void StaticInitializer_1186_HomePageZoomContentConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.HomePage.HomePageZoomContentConverter).TypeHandle);
        }

        private void StaticInitializer_1187_TileHeightConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.TileHeightConverter).TypeHandle);
        }

        private void StaticInitializer_1188_TileMarginConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.TileMarginConverter).TypeHandle);
        }

        private void StaticInitializer_1189_HPContentWidthConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPContentWidthConverter).TypeHandle);
        }

        private void StaticInitializer_1190_HPMainActive()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPMainActive).TypeHandle);
        }

        private void StaticInitializer_1191_VHomePage()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.VHomePage).TypeHandle);
        }

        private void StaticInitializer_1192_HPMainInactive()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPMainInactive).TypeHandle);
        }

        private void StaticInitializer_1193_HPSectionMultiChannel()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.MultiChannel.HPSectionMultiChannel).TypeHandle);
        }

        private void StaticInitializer_1194_FlyoutIsOpenBehavior()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Behaviors.FlyoutIsOpenBehavior).TypeHandle);
        }

        private void StaticInitializer_1195_Behavior()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.Behavior<global::Microsoft.UI.Xaml.Controls.Flyout>).TypeHandle);
        }

        private void StaticInitializer_1197_HPMultiChannelFilter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.MultiChannel.HPMultiChannelFilter).TypeHandle);
        }

        private void StaticInitializer_1198_HPMultiChannelPage()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPMultiChannelPage).TypeHandle);
        }

        private void StaticInitializer_1199_HPMyAlertsFilter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPMyAlertsFilter).TypeHandle);
        }

        private void StaticInitializer_1200_HPSectionAlert()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPSectionAlert).TypeHandle);
        }

        private void StaticInitializer_1201_List()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.List<global::SeltaVo.ViewModel.HomePage.IHomePageWidgetWithNotification>).TypeHandle);
        }

        private void StaticInitializer_1202_IHomePageWidgetWithNotification()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.HomePage.IHomePageWidgetWithNotification).TypeHandle);
        }

        private void StaticInitializer_1203_HPMyAlertsPage()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPMyAlertsPage).TypeHandle);
        }

        private void StaticInitializer_1204_HPSectionTask()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPSectionTask).TypeHandle);
        }

        private void StaticInitializer_1205_HPMyTasksPage()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPMyTasksPage).TypeHandle);
        }

        private void StaticInitializer_1206_HPSectionAccountDelta()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPSectionAccountDelta).TypeHandle);
        }

        private void StaticInitializer_1207_AlertTemplateSelector()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.AlertTemplateSelector).TypeHandle);
        }

        private void StaticInitializer_1208_BooleanToHyperlinkStyleConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.HomePage.BooleanToHyperlinkStyleConverter).TypeHandle);
        }

        private void StaticInitializer_1209_HPSectionCallObjectives()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPSectionCallObjectives).TypeHandle);
        }

        private void StaticInitializer_1210_AttainmentToBrushConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.Converters.AttainmentToBrushConverter).TypeHandle);
        }

        private void StaticInitializer_1211_AttainmentToTrailBrushConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.Converters.AttainmentToTrailBrushConverter).TypeHandle);
        }

        private void StaticInitializer_1213_AttainmentToNeedleIconPathConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.Converters.AttainmentToNeedleIconPathConverter).TypeHandle);
        }

        private void StaticInitializer_1214_BoolToGridRowHeightConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.Converters.BoolToGridRowHeightConverter).TypeHandle);
        }

        private void StaticInitializer_1215_HPSectionSuggestions()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPSectionSuggestions).TypeHandle);
        }

        private void StaticInitializer_1216_BooleanToForegroundConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.HomePage.BooleanToForegroundConverter).TypeHandle);
        }

        private void StaticInitializer_1217_HPSectionSurveys()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPSectionSurveys).TypeHandle);
        }

        private void StaticInitializer_1218_HPSectionSyncStat()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPSectionSyncStat).TypeHandle);
        }

        private void StaticInitializer_1219_HPSyncIcon()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPSyncIcon).TypeHandle);
        }

        private void StaticInitializer_1220_HPTerritoryAddsDropsPage()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPTerritoryAddsDropsPage).TypeHandle);
        }

        private void StaticInitializer_1221_AutoSyncIconConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.Converters.AutoSyncIconConverter).TypeHandle);
        }

        private void StaticInitializer_1222_HPWidgetContainer()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.WidgetTypes.HPWidgetContainer).TypeHandle);
        }

        private void StaticInitializer_1223_HPTileAutoSync()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPTileAutoSync).TypeHandle);
        }

        private void StaticInitializer_1224_HPZoom()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPZoom).TypeHandle);
        }

        private void StaticInitializer_1225_HPZoomIconAccountDeltaAdd()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPZoomIconAccountDeltaAdd).TypeHandle);
        }

        private void StaticInitializer_1226_HPZoomIconAccountDeltaDrop()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPZoomIconAccountDeltaDrop).TypeHandle);
        }

        private void StaticInitializer_1227_HPZoomIconAlertImportant()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPZoomIconAlertImportant).TypeHandle);
        }

        private void StaticInitializer_1228_HPZoomIconAlertNormal()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPZoomIconAlertNormal).TypeHandle);
        }

        private void StaticInitializer_1229_HPZoomIconAlertUrgent()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPZoomIconAlertUrgent).TypeHandle);
        }

        private void StaticInitializer_1230_Speedometer()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.Speedometer).TypeHandle);
        }

        private void StaticInitializer_1231_HPZoomIconCyclePlan()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPZoomIconCyclePlan).TypeHandle);
        }

        private void StaticInitializer_1232_HPZoomIconNone()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPZoomIconNone).TypeHandle);
        }

        private void StaticInitializer_1233_HPZoomIconSyncStat()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPZoomIconSyncStat).TypeHandle);
        }

        private void StaticInitializer_1234_HPZoomIconTask()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPZoomIconTask).TypeHandle);
        }

        private void StaticInitializer_1235_HPZoomTile()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPZoomTile).TypeHandle);
        }

        private void StaticInitializer_1236_HPRecordCountWidget()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.WidgetTypes.HPRecordCountWidget).TypeHandle);
        }

        private void StaticInitializer_1237_HPZoomTileAccountDelta()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPZoomTileAccountDelta).TypeHandle);
        }

        private void StaticInitializer_1238_HPZoomTileAlert()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPZoomTileAlert).TypeHandle);
        }

        private void StaticInitializer_1239_HPZoomTileCallObjectives()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPZoomTileCallObjectives).TypeHandle);
        }

        private void StaticInitializer_1240_HPZoomTileCyclePlan()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPZoomTileCyclePlan).TypeHandle);
        }

        private void StaticInitializer_1241_HPZoomTileSuggestions()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPZoomTileSuggestions).TypeHandle);
        }

        private void StaticInitializer_1242_TaskIconContentConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.TaskIconContentConverter).TypeHandle);
        }

        private void StaticInitializer_1243_HPZoomTileSurveys()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPZoomTileSurveys).TypeHandle);
        }

        private void StaticInitializer_1244_SyncIconConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.Converters.SyncIconConverter).TypeHandle);
        }

        private void StaticInitializer_1245_HPZoomTileSyncStat()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPZoomTileSyncStat).TypeHandle);
        }

        private void StaticInitializer_1246_HPZoomTileTask()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPZoomTileTask).TypeHandle);
        }

        private void StaticInitializer_1247_IconAlertImportant()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.IconAlertImportant).TypeHandle);
        }

        private void StaticInitializer_1248_IconAlertNormal()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.IconAlertNormal).TypeHandle);
        }

        private void StaticInitializer_1249_IconAlertUrgent()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.IconAlertUrgent).TypeHandle);
        }

        private void StaticInitializer_1250_HPBounceAE()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.MultiChannel.HPBounceAE).TypeHandle);
        }

        private void StaticInitializer_1251_HPCustomMC()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.MultiChannel.HPCustomMC).TypeHandle);
        }

        private void StaticInitializer_1252_MultiChannelAlertIconConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.HomePage.MultiChannelAlertIconConverter).TypeHandle);
        }

        private void StaticInitializer_1253_MCEngagedLineToIconConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.HomePage.MCEngagedLineToIconConverter).TypeHandle);
        }

        private void StaticInitializer_1254_MCEngagedLineToMarginConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.HomePage.MCEngagedLineToMarginConverter).TypeHandle);
        }

        private void StaticInitializer_1255_HPEngage()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.MultiChannel.HPEngage).TypeHandle);
        }

        private void StaticInitializer_1256_MCOpenedSubActivityToIconConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.HomePage.MCOpenedSubActivityToIconConverter).TypeHandle);
        }

        private void StaticInitializer_1257_HPOpenedAE()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.MultiChannel.HPOpenedAE).TypeHandle);
        }

        private void StaticInitializer_1258_HPRejectedAE()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.MultiChannel.HPRejectedAE).TypeHandle);
        }

        private void StaticInitializer_1259_HPUnsubscribeAE()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.MultiChannel.HPUnsubscribeAE).TypeHandle);
        }

        private void StaticInitializer_1260_MultiChannelTemplateSelector()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.MultiChannel.MultiChannelTemplateSelector).TypeHandle);
        }

        private void StaticInitializer_1261_HPZoomTileMultiChannel()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.HPZoomTileMultiChannel).TypeHandle);
        }

        private void StaticInitializer_1262_PopupAccountDeltaRemoved()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.PopupAccountDeltaRemoved).TypeHandle);
        }

        private void StaticInitializer_1263_UpdatePasswordDialog()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.UpdatePasswordDialog).TypeHandle);
        }

        private void StaticInitializer_1264_RecordCountToColumnWidthConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HomePage.Converters.RecordCountToColumnWidthConverter).TypeHandle);
        }

        private void StaticInitializer_1265_VMRelatedList()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.VMRelatedList).TypeHandle);
        }

        private void StaticInitializer_1266_RelayCommand()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.Mvvm.Input.RelayCommand<global::SeltaVo.Model.SObject>).TypeHandle);
        }

        private void StaticInitializer_1267_HorizontalSectionPage()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.HorizontalSectionPage).TypeHandle);
        }

        private void StaticInitializer_1268_LineInfoTemplateSelector()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.OrderManagement.LineInfoTemplateSelector).TypeHandle);
        }

        private void StaticInitializer_1269_InvMonLineEntry()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.InventoryMonitor.InvMonLineEntry).TypeHandle);
        }

        private void StaticInitializer_1270_ViewInvMonLine()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.InventoryMonitor.ViewInvMonLine).TypeHandle);
        }

        private void StaticInitializer_1271_KOLProfile()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.KOLProfile).TypeHandle);
        }

        private void StaticInitializer_1272_MasterDetailSectionPage()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.MasterDetailSectionPage).TypeHandle);
        }

        private void StaticInitializer_1273_TortenexPage()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.TortenexPage).TypeHandle);
        }

        private void StaticInitializer_1274_MCCPPage()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.MCCP.MCCPPage).TypeHandle);
        }

        private void StaticInitializer_1275_MedicalEventMergeStartEndDateConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.MedicalEventMergeStartEndDateConverter).TypeHandle);
        }

        private void StaticInitializer_1276_ColumnHeaderStringToColumnWidthConverter()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.ColumnHeaderStringToColumnWidthConverter).TypeHandle);
        }

        private void StaticInitializer_1277_ColumnHeaderButton()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Controls.ColumnHeaderButton.ColumnHeaderButton).TypeHandle);
        }

        private void StaticInitializer_1278_MedicalEventListPage()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.MedicalEventListPage).TypeHandle);
        }

        private void StaticInitializer_1279_VMMedicalEventList()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.MedicalEvent.VMMedicalEventList).TypeHandle);
        }

        private void StaticInitializer_1280_VMManageAttendees()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.MedicalEvent.VMManageAttendees).TypeHandle);
        }

        private void StaticInitializer_1281_AccountViewListCache()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.MedicalEvent.AccountViewListCache).TypeHandle);
        }

        private void StaticInitializer_1282_RelayCommand()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.Mvvm.Input.RelayCommand<global::SeltaVo.ViewModel.MedicalEvent.VMManageAttendees.AccountViewItem>).TypeHandle);
        }

        private void StaticInitializer_1283_ObservableCollection()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::SeltaVo.Model.SObject>).TypeHandle);
        }

        private void StaticInitializer_1284_Collection()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::SeltaVo.Model.SObject>).TypeHandle);
        }

        private void StaticInitializer_1285_ObservableCollection()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::SeltaVo.ViewModel.MedicalEvent.VMManageAttendees.AccountViewItem>).TypeHandle);
        }

        private void StaticInitializer_1286_Collection()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::SeltaVo.ViewModel.MedicalEvent.VMManageAttendees.AccountViewItem>).TypeHandle);
        }

        private void StaticInitializer_1287_AccountViewItem()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.MedicalEvent.VMManageAttendees.AccountViewItem).TypeHandle);
        }

        private void StaticInitializer_1288_MEventAttendee()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.Model.MEventAttendee).TypeHandle);
        }

        private void StaticInitializer_1289_MyAccountsData()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.MyAccountsData).TypeHandle);
        }

        private void StaticInitializer_1290_ObservableCollection()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::SeltaVo.ViewModel.MyAccountsView>).TypeHandle);
        }
    }
}

#pragma warning restore 1591
