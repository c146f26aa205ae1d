namespace SeltaVo.VelreVo_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private int LookupTypeIndexByName(string typeName)
        {
            if (_typeNameTable == null)
            {
                InitTypeTables();
            }

            for (int i = 0; i < _typeNameTable.Length; i++)
            {
                if (global::System.String.CompareOrdinal(_typeNameTable[i], typeName) == 0)
                {
                    return i;
                }
            }

            return -1;
        }

        private int LookupTypeIndexByType(global::System.Type type)
        {
            if (_typeTable == null)
            {
                InitTypeTables();
            }

            for (int i = 0; i < _typeTable.Length; i++)
            {
                if (type == _typeTable[i])
                {
                    return i;
                }
            }

            return -1;
        }

        // Activator methods

        private object Activate_0_AutomationMasterWindow() { return new global::SeltaVo.AutomationMasterWindow(); }
        private object Activate_3_WindowEx() { return new global::WinUIEx.WindowEx(); }
        private object Activate_15_ProgressRing() { return new global::Microsoft.UI.Xaml.Controls.ProgressRing(); }
        private object Activate_19_BusyWindow() { return new global::SeltaVo.CustomWindows.BusyWindow(); }
        private object Activate_20_MainPage() { return new global::SeltaVo.MainPage(); }
        private object Activate_23_XPageHostControl() { return new global::SeltaVo.View.MyInsights.XPageHostControl(); }
        private object Activate_25_AccountCustomReports() { return new global::SeltaVo.View.AccountDetail.AccountCustomReports(); }
        private object Activate_26_MyInsightsCustomAccountProfile() { return new global::SeltaVo.View.AccountDetail.MyInsightsCustomAccountProfile(); }
        private object Activate_27_StringToVisibility() { return new global::SeltaVo.View.Converter.StringToVisibility(); }
        private object Activate_28_BooleanToBrushConverter() { return new global::SeltaVo.View.Converter.BooleanToBrushConverter(); }
        private object Activate_29_GenericBooleanToValueConverter() { return new global::SeltaVo.View.Converter.GenericBooleanToValueConverter<global::Microsoft.UI.Xaml.Media.Brush>(); }
        private object Activate_31_DSButton() { return new global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton(); }
        private object Activate_43_InfoBadge() { return new global::Microsoft.UI.Xaml.Controls.InfoBadge(); }
        private object Activate_46_InfoBadgeTemplateSettings() { return new global::Microsoft.UI.Xaml.Controls.InfoBadgeTemplateSettings(); }
        private object Activate_47_DSProgressRing() { return new global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSProgressRing(); }
        private object Activate_48_TerritoryToggleControl() { return new global::SeltaVo.View.Controls.SphereOfInfluence.TerritoryToggleControl(); }
        private object Activate_49_PagingCtrl() { return new global::SeltaVo.View.Controls.PagingCtrl(); }
        private object Activate_50_VMPagingCtrl() { return new global::SeltaVo.ViewModel.VMPagingCtrl(); }
        private object Activate_51_TortenexObservableObject() { return new global::SeltaVo.ViewModel.TortenexObservableObject(); }
        private object Activate_55_UniformGrid() { return new global::CommunityToolkit.WinUI.Controls.UniformGrid(); }
        private object Activate_61_SearchCtrl() { return new global::SeltaVo.View.Controls.SearchCtrl(); }
        private object Activate_62_AccountHierarchy() { return new global::SeltaVo.View.AccountHierarchy(); }
        private object Activate_63_AccountPlanDashboard() { return new global::SeltaVo.View.AccountPlan.AccountPlanDashboard(); }
        private object Activate_66_TortenexListView() { return new global::SeltaVo.View.Controls.TortenexListView(); }
        private object Activate_72_BehaviorCollection() { return new global::Microsoft.Xaml.Interactivity.BehaviorCollection(); }
        private object Activate_74_EventTriggerBehavior() { return new global::Microsoft.Xaml.Interactivity.EventTriggerBehavior(); }
        private object Activate_77_ActionCollection() { return new global::Microsoft.Xaml.Interactivity.ActionCollection(); }
        private object Activate_78_InvokeCommandAction() { return new global::Microsoft.Xaml.Interactivity.InvokeCommandAction(); }
        private object Activate_81_AccountPlanFilter() { return new global::SeltaVo.View.AccountPlan.AccountPlanFilter(); }
        private object Activate_83_TortenexSunrisebar() { return new global::SeltaVo.View.Controls.TortenexSunrisebar(); }
        private object Activate_84_NoSearchResultControl() { return new global::SeltaVo.View.Controls.NoSearchResultControl(); }
        private object Activate_85_AccountPlanListPage() { return new global::SeltaVo.View.AccountPlan.AccountPlanListPage(); }
        private object Activate_86_ProfilingCellControl() { return new global::SeltaVo.View.AccountProfiling.ProfilingCellControl(); }
        private object Activate_90_ItemContainer() { return new global::Microsoft.UI.Xaml.Controls.ItemContainer(); }
        private object Activate_92_ProfilingFilterPane() { return new global::SeltaVo.View.AccountProfiling.ProfilingFilterPane(); }
        private object Activate_93_RichTextBlockHelper() { return new global::SeltaVo.View.Controls.Suggestions.RichTextBlockHelper(); }
        private object Activate_94_TortenexTextBox() { return new global::SeltaVo.View.Controls.TortenexTextBox(); }
        private object Activate_96_ProfilingInfoPane() { return new global::SeltaVo.View.AccountProfiling.ProfilingInfoPane(); }
        private object Activate_100_ProfilingColorToBrushConverter() { return new global::SeltaVo.View.AccountProfiling.Converters.ProfilingColorToBrushConverter(); }
        private object Activate_101_DataGridCell() { return new global::CommunityToolkit.WinUI.UI.Controls.DataGridCell(); }
        private object Activate_102_DataGridColumnHeader() { return new global::CommunityToolkit.WinUI.UI.Controls.Primitives.DataGridColumnHeader(); }
        private object Activate_104_DSIcon() { return new global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSIcon(); }
        private object Activate_105_InfoBar() { return new global::Microsoft.UI.Xaml.Controls.InfoBar(); }
        private object Activate_107_InfoBarTemplateSettings() { return new global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings(); }
        private object Activate_108_DataGrid() { return new global::CommunityToolkit.WinUI.UI.Controls.DataGrid(); }
        private object Activate_118_ObservableCollection() { return new global::System.Collections.ObjectModel.ObservableCollection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>(); }
        private object Activate_119_Collection() { return new global::System.Collections.ObjectModel.Collection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>(); }
        private object Activate_124_ObservableCollection() { return new global::System.Collections.ObjectModel.ObservableCollection<global::Microsoft.UI.Xaml.Style>(); }
        private object Activate_125_Collection() { return new global::System.Collections.ObjectModel.Collection<global::Microsoft.UI.Xaml.Style>(); }
        private object Activate_127_ProfilingSheetPage() { return new global::SeltaVo.View.AccountProfiling.ProfilingSheetPage(); }
        private object Activate_128_VMProfilingSheet() { return new global::SeltaVo.ViewModel.AccountProfiling.VMProfilingSheet(); }
        private object Activate_129_VMBase() { return new global::SeltaVo.ViewModel.VMBase(); }
        private object Activate_130_ItemsRepeater() { return new global::Microsoft.UI.Xaml.Controls.ItemsRepeater(); }
        private object Activate_132_ItemCollectionTransitionProvider() { return new global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider(); }
        private object Activate_134_TextBlockUtils() { return new global::MelneDor.Common.Applications.Utils.TextBlockUtils(); }
        private object Activate_135_UniformGridLayout() { return new global::Microsoft.UI.Xaml.Controls.UniformGridLayout(); }
        private object Activate_136_VirtualizingLayout() { return new global::Microsoft.UI.Xaml.Controls.VirtualizingLayout(); }
        private object Activate_140_ProfilingTemplatePage() { return new global::SeltaVo.View.AccountProfiling.ProfilingTemplatePage(); }
        private object Activate_145_WebView2() { return new global::Microsoft.UI.Xaml.Controls.WebView2(); }
        private object Activate_148_AlignWebView() { return new global::SeltaVo.View.Align.AlignWebView(); }
        private object Activate_149_VMAlignWebView() { return new global::SeltaVo.ViewModel.Align.VMAlignWebView(); }
        private object Activate_150_TerritoryAssignments() { return new global::SeltaVo.View.Controls.Align.TerritoryAssignments(); }
        private object Activate_151_TerritoryGeographies() { return new global::SeltaVo.View.Controls.Align.TerritoryGeographies(); }
        private object Activate_152_BusyIndicator1() { return new global::SeltaVo.View.Controls.BusyIndicator1(); }
        private object Activate_155_CancellationTokenSource() { return new global::System.Threading.CancellationTokenSource(); }
        private object Activate_156_TerritoryAlignmentFilterPopup() { return new global::SeltaVo.View.Controls.Align.TerritoryAlignmentFilterPopup(); }
        private object Activate_157_ChallengePopup() { return new global::SeltaVo.View.Controls.Align.ChallengePopup(); }
        private object Activate_158_ChallengeSaveErrorPopup() { return new global::SeltaVo.View.Controls.Align.ChallengeSaveErrorPopup(); }
        private object Activate_159_ChallengeSavingPopup() { return new global::SeltaVo.View.Controls.Align.ChallengeSavingPopup(); }
        private object Activate_160_VTerritoryDetailPage() { return new global::SeltaVo.View.Align.VTerritoryDetailPage(); }
        private object Activate_161_VTerritoryProjectsList() { return new global::SeltaVo.View.Align.VTerritoryProjectsList(); }
        private object Activate_162_VTerritoryTreePage() { return new global::SeltaVo.View.Align.VTerritoryTreePage(); }
        private object Activate_163_SelectorCloseFlyoutBehavior() { return new global::SeltaVo.View.Behaviors.SelectorCloseFlyoutBehavior(); }
        private object Activate_164_AOCSignaturePage() { return new global::SeltaVo.View.AOC.AOCSignaturePage(); }
        private object Activate_165_AppBar() { return new global::SeltaVo.View.AppBar(); }
        private object Activate_166_VMAppBar() { return new global::SeltaVo.ViewModel.VMAppBar(); }
        private object Activate_167_BoolToStyleConverter() { return new global::SeltaVo.View.Converter.BoolToStyleConverter(); }
        private object Activate_168_GenericBooleanToValueConverter() { return new global::SeltaVo.View.Converter.GenericBooleanToValueConverter<global::Microsoft.UI.Xaml.Style>(); }
        private object Activate_169_BoolToDSIconTypeConverter() { return new global::SeltaVo.View.Converter.BoolToDSIconTypeConverter(); }
        private object Activate_170_GenericBooleanToValueConverter() { return new global::SeltaVo.View.Converter.GenericBooleanToValueConverter<global::Tortenex.CrmDesktop.Common.Features.DSIconType>(); }
        private object Activate_171_CallObjectivesPage() { return new global::SeltaVo.View.CallObjectivesPage(); }
        private object Activate_172_BooleanToDoubleConverter() { return new global::SeltaVo.View.Converter.BooleanToDoubleConverter(); }
        private object Activate_173_GenericBooleanToValueConverter() { return new global::SeltaVo.View.Converter.GenericBooleanToValueConverter<double>(); }
        private object Activate_174_BoolToThicknessConverter() { return new global::SeltaVo.View.Converter.BoolToThicknessConverter(); }
        private object Activate_175_GenericBooleanToValueConverter() { return new global::SeltaVo.View.Converter.GenericBooleanToValueConverter<global::Microsoft.UI.Xaml.Thickness>(); }
        private object Activate_176_BoolToVisibilityConverter() { return new global::CommunityToolkit.WinUI.Converters.BoolToVisibilityConverter(); }
        private object Activate_177_BoolToObjectConverter() { return new global::CommunityToolkit.WinUI.Converters.BoolToObjectConverter(); }
        private object Activate_178_AgenticCallSectionTemplateSelector() { return new global::SeltaVo.View.Call.AgenticCallSectionTemplateSelector(); }
        private object Activate_179_StackLayout() { return new global::Microsoft.UI.Xaml.Controls.StackLayout(); }
        private object Activate_180_VerticalColumnFlowPanel() { return new global::SeltaVo.View.Controls.VerticalColumnFlowPanel(); }
        private object Activate_182_ActivityRemainingForegroundConverter() { return new global::SeltaVo.ViewModel.Call.ActivityRemainingForegroundConverter(); }
        private object Activate_183_TortenexSunriseHeader() { return new global::SeltaVo.View.Controls.TortenexSunriseHeader(); }
        private object Activate_188_ButtonFlyoutHelper() { return new global::SeltaVo.View.Utility.ButtonFlyoutHelper(); }
        private object Activate_189_MCCPCallDetailSubSection() { return new global::SeltaVo.View.Call.MCCP.MCCPCallDetailSubSection(); }
        private object Activate_190_SignatureStatusToImgVisibilityConverter() { return new global::SeltaVo.View.Call.SignatureStatusToImgVisibilityConverter(); }
        private object Activate_191_SignatureCaptureMethodToImgVisibilityConverter() { return new global::SeltaVo.View.Call.SignatureCaptureMethodToImgVisibilityConverter(); }
        private object Activate_192_SignatureMethodOptionTextColorConverter() { return new global::SeltaVo.View.Call.SignatureMethodOptionTextColorConverter(); }
        private object Activate_193_EnabledToCheckSvgImageSourceConverter() { return new global::SeltaVo.View.Call.EnabledToCheckSvgImageSourceConverter(); }
        private object Activate_195_MIRemoteSignaturePage() { return new global::SeltaVo.View.Call.MIRemoteSignaturePage(); }
        private object Activate_196_ShareLinkQRCodeModal() { return new global::SeltaVo.View.Controls.Call.ShareLinkQRCodeModal(); }
        private object Activate_197_RemoteSignaturePage() { return new global::SeltaVo.View.Call.RemoteSignaturePage(); }
        private object Activate_198_ValidationErrorInfoBar() { return new global::SeltaVo.View.Controls.ValidationErrorInfoBar(); }
        private object Activate_199_SamplesOptInPage() { return new global::SeltaVo.View.Call.SamplesOptInPage(); }
        private object Activate_200_SearchCallDetailProductsViewBase() { return new global::SeltaVo.View.Call.SearchCallDetailProductsViewBase(); }
        private object Activate_202_ReactiveUserControl() { return new global::ReactiveUI.ReactiveUserControl<global::SeltaVo.ViewModel.Call.VMSearchCallDetailProducts>(); }
        private object Activate_206_ReactiveObject() { return new global::ReactiveUI.ReactiveObject(); }
        private object Activate_207_DialogTwoButtonControl() { return new global::Tortenex.CrmDesktop.Views.Controls.DialogTwoButtonControl(); }
        private object Activate_208_VDetailProducts() { return new global::SeltaVo.View.Controls.Call.VDetailProducts(); }
        private object Activate_209_SearchCallDetailProducts() { return new global::SeltaVo.View.Call.SearchCallDetailProducts(); }
        private object Activate_210_LookupContainerStyleSelector() { return new global::SeltaVo.View.Controls.LookupContainerStyleSelector(); }
        private object Activate_213_ValidationErrorLine() { return new global::SeltaVo.View.Controls.ValidationErrorLine(); }
        private object Activate_214_SignaturePage() { return new global::SeltaVo.View.Call.SignaturePage(); }
        private object Activate_215_SignatureStatusToVisibilityConverter() { return new global::SeltaVo.View.Converter.SignatureStatusToVisibilityConverter(); }
        private object Activate_216_BooleanToBrushConverter() { return new global::Tortenex.CrmDesktop.Views.Converters.BooleanToBrushConverter(); }
        private object Activate_217_GenericBooleanToValueConverter() { return new global::Tortenex.CrmDesktop.Views.Converters.GenericBooleanToValueConverter<global::Microsoft.UI.Xaml.Media.Brush>(); }
        private object Activate_218_UACallAttendeeAccountItem() { return new global::SeltaVo.View.Controls.UACallAttendeeAccountItem(); }
        private object Activate_219_UACallAttendeeUserItem() { return new global::SeltaVo.View.Controls.UACallAttendeeUserItem(); }
        private object Activate_221_AdvCoachingReportsPage() { return new global::SeltaVo.View.CoachReporting.AdvCoachingReportsPage(); }
        private object Activate_222_VMAdvCoachingReportsPage() { return new global::SeltaVo.ViewModel.CoachingReports.VMAdvCoachingReportsPage(); }
        private object Activate_223_AdvCoachingReportSurveyPage() { return new global::SeltaVo.View.CoachReporting.AdvCoachingReportSurveyPage(); }
        private object Activate_224_VMValueToViewConverter() { return new global::SeltaVo.View.Converter.VMValueToViewConverter(); }
        private object Activate_225_CoachReport() { return new global::SeltaVo.View.CoachReporting.CoachReport(); }
        private object Activate_226_CommercialInsightListPage() { return new global::SeltaVo.View.CommercialInsights.CommercialInsightListPage(); }
        private object Activate_227_ConsentSummaryItemBorderThicknessConverter() { return new global::SeltaVo.View.Controls.ConsentCapture.ConsentSummaryItemBorderThicknessConverter(); }
        private object Activate_228_ConsentSourceBorderThicknessConverter() { return new global::SeltaVo.View.Controls.ConsentCapture.ConsentSourceBorderThicknessConverter(); }
        private object Activate_229_ConsentEditDataTemplateSelector() { return new global::SeltaVo.View.ConsentCapture.ConsentEditDataTemplateSelector(); }
        private object Activate_230_ConsentTypeDataTemplateSelector() { return new global::SeltaVo.View.ConsentCapture.ConsentTypeDataTemplateSelector(); }
        private object Activate_231_ConsentTypeEditControl() { return new global::SeltaVo.View.Controls.ConsentCapture.ConsentTypeEditControl(); }
        private object Activate_232_ConsentSource() { return new global::SeltaVo.View.Controls.ConsentCapture.ConsentSource(); }
        private object Activate_233_ConsentLineControl() { return new global::SeltaVo.View.Controls.ConsentCapture.ConsentLineControl(); }
        private object Activate_234_ConsentGroupLine() { return new global::SeltaVo.View.Controls.ConsentCapture.ConsentGroupLine(); }
        private object Activate_235_ConsentGroupStartGap() { return new global::SeltaVo.View.Controls.ConsentCapture.ConsentGroupStartGap(); }
        private object Activate_236_ConsentGroupGap() { return new global::SeltaVo.View.Controls.ConsentCapture.ConsentGroupGap(); }
        private object Activate_237_ConsentCaptureGap() { return new global::SeltaVo.View.Controls.ConsentCapture.ConsentCaptureGap(); }
        private object Activate_238_ConsentCaptureControl() { return new global::SeltaVo.View.ConsentCapture.ConsentCaptureControl(); }
        private object Activate_239_VConsentCapture() { return new global::SeltaVo.View.ConsentCapture.VConsentCapture(); }
        private object Activate_240_DCRButtonStyleConverter() { return new global::SeltaVo.View.ConsentCapture.DCRButtonStyleConverter(); }
        private object Activate_241_ConsentDCRNotesPopupCtrl() { return new global::SeltaVo.View.Controls.ConsentCapture.ConsentDCRNotesPopupCtrl(); }
        private object Activate_242_ViewEditConsentSource() { return new global::SeltaVo.View.ConsentCapture.ViewEditConsentSource(); }
        private object Activate_243_ContractAttachments() { return new global::SeltaVo.View.Contract.ContractAttachments(); }
        private object Activate_244_DragBar() { return new global::SeltaVo.View.Controls.DragBar(); }
        private object Activate_246_ContractPartnerSignaturePage() { return new global::SeltaVo.View.Contract.ContractPartnerSignaturePage(); }
        private object Activate_247_TortenexListViewEx() { return new global::SeltaVo.View.Controls.TortenexListViewEx(); }
        private object Activate_249_ModalBackgroundGrid() { return new global::Tortenex.CrmDesktop.Views.Controls.ModalBackgroundGrid(); }
        private object Activate_252_TerritoryLinkFlyout() { return new global::SeltaVo.View.Controls.AccountDetail.TerritoryLinkFlyout(); }
        private object Activate_253_AccountOverviewSummary() { return new global::SeltaVo.View.Controls.AccountOverview.AccountOverviewSummary(); }
        private object Activate_254_AccountOverviewExpander() { return new global::SeltaVo.View.Controls.AccountOverview.AccountOverviewExpander(); }
        private object Activate_255_AccountOverviewSummaryItem() { return new global::SeltaVo.View.Controls.AccountOverview.AccountOverviewSummaryItem(); }
        private object Activate_256_AccountOverviewWrapPanel() { return new global::SeltaVo.View.Controls.AccountOverview.AccountOverviewWrapPanel(); }
        private object Activate_257_ActivityImageTemplateSelector() { return new global::SeltaVo.View.Controls.AccountOverview.ActivityImageTemplateSelector(); }
        private object Activate_258_TranslationZAttachedHelper() { return new global::Tortenex.CrmDesktop.Views.Utils.TranslationZAttachedHelper(); }
        private object Activate_259_OverviewActivity() { return new global::SeltaVo.View.Controls.AccountOverview.OverviewActivity(); }
        private object Activate_260_ActivityDetailsItemView() { return new global::SeltaVo.View.Controls.AccountOverview.ActivityDetailsItemView(); }
        private object Activate_261_CallObjectivesAtRiskIndicator() { return new global::SeltaVo.View.Controls.AccountOverview.CallObjectivesAtRiskIndicator(); }
        private object Activate_262_CallObjectivesHeaderSection() { return new global::SeltaVo.View.Controls.AccountOverview.CallObjectivesHeaderSection(); }
        private object Activate_263_CallObjectivesOnScheduleIndicator() { return new global::SeltaVo.View.Controls.AccountOverview.CallObjectivesOnScheduleIndicator(); }
        private object Activate_264_CallObjectivesOnScheduleIndicator1() { return new global::SeltaVo.View.Controls.AccountOverview.CallObjectivesOnScheduleIndicator1(); }
        private object Activate_265_CallObjectivesOnScheduleIndicator2() { return new global::SeltaVo.View.Controls.AccountOverview.CallObjectivesOnScheduleIndicator2(); }
        private object Activate_266_ObservableCollection() { return new global::System.Collections.ObjectModel.ObservableCollection<double>(); }
        private object Activate_267_Collection() { return new global::System.Collections.ObjectModel.Collection<double>(); }
        private object Activate_268_CallObjectivesOnScheduleIndicator3() { return new global::SeltaVo.View.Controls.AccountOverview.CallObjectivesOnScheduleIndicator3(); }
        private object Activate_269_CallObjectivesOverdueIndicator() { return new global::SeltaVo.View.Controls.AccountOverview.CallObjectivesOverdueIndicator(); }
        private object Activate_270_CallObjectivesDataTemplateSelector() { return new global::SeltaVo.View.Controls.AccountOverview.CallObjectivesDataTemplateSelector(); }
        private object Activate_271_JumpToButton() { return new global::SeltaVo.View.Controls.AccountOverview.JumpToButton(); }
        private object Activate_272_ObservableCollection() { return new global::System.Collections.ObjectModel.ObservableCollection<global::SeltaVo.View.Controls.AccountOverview.SectionNavigatorIndicator>(); }
        private object Activate_273_Collection() { return new global::System.Collections.ObjectModel.Collection<global::SeltaVo.View.Controls.AccountOverview.SectionNavigatorIndicator>(); }
        private object Activate_274_SectionNavigatorIndicator() { return new global::SeltaVo.View.Controls.AccountOverview.SectionNavigatorIndicator(); }
        private object Activate_275_CallObjectivesSection() { return new global::SeltaVo.View.Controls.AccountOverview.CallObjectivesSection(); }
        private object Activate_276_DailyActivitesDisplay() { return new global::SeltaVo.View.Controls.AccountOverview.DailyActivitesDisplay(); }
        private object Activate_278_MCColorImageConverter() { return new global::SeltaVo.View.Controls.AccountOverview.MCColorImageConverter(); }
        private object Activate_279_SubActivityTypeToImageConverter() { return new global::SeltaVo.View.Converter.SubActivityTypeToImageConverter(); }
        private object Activate_280_BooleanToBoldConverter() { return new global::SeltaVo.View.Converter.BooleanToBoldConverter(); }
        private object Activate_281_BooleanToItalicConverter() { return new global::SeltaVo.View.Converter.BooleanToItalicConverter(); }
        private object Activate_282_BooleanToObjectConverter() { return new global::SeltaVo.View.Converter.BooleanToObjectConverter(); }
        private object Activate_283_SubActivityTemplateSelector() { return new global::SeltaVo.ViewModel.Account.Overview.SubActivityTemplateSelector(); }
        private object Activate_284_MCCustomColumnSpanConverter() { return new global::SeltaVo.View.Controls.AccountOverview.MCCustomColumnSpanConverter(); }
        private object Activate_285_MCActivityImageTemplateSelector() { return new global::SeltaVo.View.Controls.AccountOverview.MCActivityImageTemplateSelector(); }
        private object Activate_286_OverviewSettings() { return new global::SeltaVo.View.Controls.AccountOverview.OverviewSettings(); }
        private object Activate_288_SectionNavigator() { return new global::SeltaVo.View.Controls.AccountOverview.SectionNavigator(); }
        private object Activate_290_TimeLineObjectSelector() { return new global::SeltaVo.ViewModel.Account.Overview.TimeLineObjectSelector(); }
        private object Activate_291_TimelineListView() { return new global::SeltaVo.View.Controls.AccountOverview.TimelineListView(); }
        private object Activate_292_Timeline() { return new global::SeltaVo.View.Controls.AccountOverview.Timeline(); }
        private object Activate_294_TimelineProductFilter() { return new global::SeltaVo.View.Controls.AccountOverview.TimelineProductFilter(); }
        private object Activate_295_InfoLine() { return new global::SeltaVo.View.Controls.InfoLine(); }
        private object Activate_297_ActionItemListCtrl() { return new global::SeltaVo.View.Controls.ActionItemListCtrl(); }
        private object Activate_298_TerritoryErrors() { return new global::SeltaVo.ViewModel.Align.TerritoryErrors(); }
        private object Activate_299_TortenexDateTimePicker() { return new global::SeltaVo.View.Controls.TortenexDateTimePicker(); }
        private object Activate_303_DataTriggerBehavior() { return new global::Microsoft.Xaml.Interactivity.DataTriggerBehavior(); }
        private object Activate_305_ChangePropertyAction() { return new global::Microsoft.Xaml.Interactivity.ChangePropertyAction(); }
        private object Activate_307_WrapPanel() { return new global::SeltaVo.View.Controls.Suggestions.WrapPanel(); }
        private object Activate_308_AltSearchCtrl() { return new global::SeltaVo.View.Controls.AltSearchCtrl(); }
        private object Activate_313_AttachmentViewRelatedList() { return new global::SeltaVo.View.Controls.Attachments.AttachmentViewRelatedList(); }
        private object Activate_314_TortenexRelatedList() { return new global::SeltaVo.View.TortenexRelatedList(); }
        private object Activate_316_VEditDescription() { return new global::SeltaVo.View.Controls.Attachments.VEditDescription(); }
        private object Activate_317_BusyIndicator() { return new global::SeltaVo.View.Controls.BusyIndicator(); }
        private object Activate_318_CallLocationSelector() { return new global::SeltaVo.View.Controls.CallLocationSelector(); }
        private object Activate_324_AddOtherCallObjectivesViewBase() { return new global::SeltaVo.View.Controls.Call.AddOtherCallObjectivesViewBase(); }
        private object Activate_326_ReactiveUserControl() { return new global::ReactiveUI.ReactiveUserControl<global::SeltaVo.ViewModel.Call.VMAddOtherCallObjectives>(); }
        private object Activate_328_AddOtherCallObjectives() { return new global::SeltaVo.View.Controls.Call.AddOtherCallObjectives(); }
        private object Activate_329_StickyCheckbox() { return new global::SeltaVo.View.Controls.Call.StickyCheckbox(); }
        private object Activate_330_CallAttendeeAccountItem() { return new global::SeltaVo.View.Controls.CallAttendeeAccountItem(); }
        private object Activate_331_CallAttendeeUserItem() { return new global::SeltaVo.View.Controls.CallAttendeeUserItem(); }
        private object Activate_332_BooleanToThemeBrushConverter() { return new global::Tortenex.CrmDesktop.Views.Converters.BooleanToThemeBrushConverter(); }
        private object Activate_334_NullToValueConverter() { return new global::Tortenex.CrmDesktop.Views.Converters.NullToValueConverter(); }
        private object Activate_335_CallChannelOptionsCtrl() { return new global::SeltaVo.View.Controls.Call.CallChannelOptionsCtrl(); }
        private object Activate_336_CallChannelCtrl() { return new global::SeltaVo.View.Controls.Call.CallChannelCtrl(); }
        private object Activate_338_TortenexListBox() { return new global::SeltaVo.View.Controls.TortenexListBox(); }
        private object Activate_340_CallRelatedOrderList() { return new global::SeltaVo.View.Controls.Call.CallRelatedOrderList(); }
        private object Activate_341_SampleTemplateSelector() { return new global::SeltaVo.View.Controls.Call.SampleTemplateSelector(); }
        private object Activate_342_CallSampleItemControl() { return new global::SeltaVo.View.Controls.Call.CallSampleItemControl(); }
        private object Activate_343_CallSampleLotControl() { return new global::SeltaVo.View.Controls.Call.CallSampleLotControl(); }
        private object Activate_344_CallSampleProductControl() { return new global::SeltaVo.View.Controls.Call.CallSampleProductControl(); }
        private object Activate_345_ViewTypesEnumToBooleanConverter() { return new global::SeltaVo.View.Controls.Call.ViewTypesEnumToBooleanConverter(); }
        private object Activate_346_ViewTypesEnumToVisibilityConverter() { return new global::SeltaVo.View.Controls.Call.ViewTypesEnumToVisibilityConverter(); }
        private object Activate_347_ExtCtrNumber() { return new global::SeltaVo.View.Controls.ExtCtrNumber(); }
        private object Activate_351_ExtField() { return new global::SeltaVo.View.Controls.ExtField(); }
        private object Activate_352_CallSampleQuantityControl() { return new global::SeltaVo.View.Controls.Call.CallSampleQuantityControl(); }
        private object Activate_353_CallSampleRecipientControl() { return new global::SeltaVo.View.Controls.Call.CallSampleRecipientControl(); }
        private object Activate_354_CallSampleShipToAddressControl() { return new global::SeltaVo.View.Controls.Call.CallSampleShipToAddressControl(); }
        private object Activate_355_CallSampleShipToLocationControl() { return new global::SeltaVo.View.Controls.Call.CallSampleShipToLocationControl(); }
    }
}
