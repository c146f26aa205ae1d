#pragma warning disable 1591

namespace ResourceFactory.ResourceFactory_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private void StaticInitializer_189_SampleDistribStatusImageSourceConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.SampleDistribStatusImageSourceConverter).TypeHandle);
        }
        private void StaticInitializer_190_SampleQuantityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.SampleQuantityConverter).TypeHandle);
        }
        private void StaticInitializer_191_VMValueToViewConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.VMValueToViewConverter).TypeHandle);
        }
        private void StaticInitializer_192_HtmlStripperConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.HtmlStripperConverter).TypeHandle);
        }
        private void StaticInitializer_193_VMValueToAccountPlanStatusConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.VMValueToAccountPlanStatusConverter).TypeHandle);
        }
        private void StaticInitializer_194_AccountPlanPercentTextColorConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.AccountPlanPercentTextColorConverter).TypeHandle);
        }
        private void StaticInitializer_195_AccountPlanPercentBorderBushConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.AccountPlanPercentBorderBushConverter).TypeHandle);
        }
        private void StaticInitializer_196_AccountPlanPercentToBackgroundConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.AccountPlanPercentToBackgroundConverter).TypeHandle);
        }
        private void StaticInitializer_197_StringToGridLengthConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.StringToGridLengthConverter).TypeHandle);
        }
        private void StaticInitializer_198_StringTruncateConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.StringTruncateConverter).TypeHandle);
        }
        private void StaticInitializer_199_CountToVisibility()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.CountToVisibility).TypeHandle);
        }
        private void StaticInitializer_200_CountToCollapsed()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.CountToCollapsed).TypeHandle);
        }
        private void StaticInitializer_201_CountGreaterThanOneToVisibility()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.CountGreaterThanOneToVisibility).TypeHandle);
        }
        private void StaticInitializer_202_CountGreaterThanVisibility()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.CountGreaterThanVisibility).TypeHandle);
        }
        private void StaticInitializer_203_CountGreaterThanCollapsed()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.CountGreaterThanCollapsed).TypeHandle);
        }
        private void StaticInitializer_204_CountOneToVisibility()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.CountOneToVisibility).TypeHandle);
        }
        private void StaticInitializer_205_ValueToViewOnRelatedListEdit()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.ValueToViewOnRelatedListEdit).TypeHandle);
        }
        private void StaticInitializer_206_ItalicColorEBlockStyle()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.ItalicColorEBlockStyle).TypeHandle);
        }
        private void StaticInitializer_207_SubItalicColorEBlockStyle()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.SubItalicColorEBlockStyle).TypeHandle);
        }
        private void StaticInitializer_208_CountToBoolean()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.CountToBoolean).TypeHandle);
        }
        private void StaticInitializer_209_ZeroCountToBoolean()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.ZeroCountToBoolean).TypeHandle);
        }
        private void StaticInitializer_210_LastItemInContainerToVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.LastItemInContainerToVisibilityConverter).TypeHandle);
        }
        private void StaticInitializer_211_EmptyToVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.EmptyToVisibilityConverter).TypeHandle);
        }
        private void StaticInitializer_212_InvertedEmptyToVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.InvertedEmptyToVisibilityConverter).TypeHandle);
        }
        private void StaticInitializer_213_EmptyProductToVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.EmptyProductToVisibilityConverter).TypeHandle);
        }
        private void StaticInitializer_214_RemainingFieldColorConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.RemainingFieldColorConverter).TypeHandle);
        }
        private void StaticInitializer_215_ContractLineTotalOrderConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.ContractLineTotalOrderConverter).TypeHandle);
        }
        private void StaticInitializer_216_ContractLineTotalOrderConverter2()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.ContractLineTotalOrderConverter2).TypeHandle);
        }
        private void StaticInitializer_217_ContractLineEnabledConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.ContractLineEnabledConverter).TypeHandle);
        }
        private void StaticInitializer_218_RLPageAddButtonStyleConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.RLPageAddButtonStyleConverter).TypeHandle);
        }
        private void StaticInitializer_219_ObjectToVisible()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.ObjectToVisible).TypeHandle);
        }
        private void StaticInitializer_220_ObjectToCollapsed()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.ObjectToCollapsed).TypeHandle);
        }
        private void StaticInitializer_221_SelectedLineToAppbarWidth()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.SelectedLineToAppbarWidth).TypeHandle);
        }
        private void StaticInitializer_222_EmailPageAlertSeverityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.EmailPageAlertSeverityConverter).TypeHandle);
        }
        private void StaticInitializer_223_EmailPageAlertColorConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.EmailPageAlertColorConverter).TypeHandle);
        }
        private void StaticInitializer_224_EmailPageAlertForeColorConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.EmailPageAlertForeColorConverter).TypeHandle);
        }
        private void StaticInitializer_225_EmailPageAlertImageConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.EmailPageAlertImageConverter).TypeHandle);
        }
        private void StaticInitializer_226_FileSizeConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.FileSizeConverter).TypeHandle);
        }
        private void StaticInitializer_227_DateTimeToDateConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.DateTimeToDateConverter).TypeHandle);
        }
        private void StaticInitializer_228_DateTimeToStringConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.DateTimeToStringConverter).TypeHandle);
        }
        private void StaticInitializer_229_DateTimeToDateTimeOffsetConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.DateTimeToDateTimeOffsetConverter).TypeHandle);
        }
        private void StaticInitializer_230_SampleStatusBooleanConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.SampleStatusBooleanConverter).TypeHandle);
        }
        private void StaticInitializer_231_NullableBooleanToVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.NullableBooleanToVisibilityConverter).TypeHandle);
        }
        private void StaticInitializer_232_InvertedNullableBooleanToVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.InvertedNullableBooleanToVisibilityConverter).TypeHandle);
        }
        private void StaticInitializer_233_DoubleToGridLengthConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.DoubleToGridLengthConverter).TypeHandle);
        }
        private void StaticInitializer_234_DoubleToGridLengthInPixelConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.DoubleToGridLengthInPixelConverter).TypeHandle);
        }
        private void StaticInitializer_235_GridLengthToVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.GridLengthToVisibilityConverter).TypeHandle);
        }
        private void StaticInitializer_236_FullAddressConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.FullAddressConverter).TypeHandle);
        }
        private void StaticInitializer_237_NullToBooleanConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.NullToBooleanConverter).TypeHandle);
        }
        private void StaticInitializer_238_NullToFalseBooleanConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.NullToFalseBooleanConverter).TypeHandle);
        }
        private void StaticInitializer_239_ModuleNameToColor()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.ModuleNameToColor).TypeHandle);
        }
        private void StaticInitializer_240_IconToVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.IconToVisibilityConverter).TypeHandle);
        }
        private void StaticInitializer_241_AttendeeStatusValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.AttendeeStatusValueConverter).TypeHandle);
        }
        private void StaticInitializer_242_NotAvailableStringVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.NotAvailableStringVisibilityConverter).TypeHandle);
        }
        private void StaticInitializer_243_LimitBooleanToForegroundConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.LimitBooleanToForegroundConverter).TypeHandle);
        }
        private void StaticInitializer_244_StringToThicknessConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.StringToThicknessConverter).TypeHandle);
        }
        private void StaticInitializer_245_InvertedVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.InvertedVisibilityConverter).TypeHandle);
        }
        private void StaticInitializer_246_InvertedBooleanConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.InvertedBooleanConverter).TypeHandle);
        }
        private void StaticInitializer_247_SurveyTargetAlertColorConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.SurveyTargetAlertColorConverter).TypeHandle);
        }
        private void StaticInitializer_248_BooleanToFontWeightConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.BooleanToFontWeightConverter).TypeHandle);
        }
        private void StaticInitializer_249_BooleanToYesNoConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.BooleanToYesNoConverter).TypeHandle);
        }
        private void StaticInitializer_250_ValueToGridLengthConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.ValueToGridLengthConverter).TypeHandle);
        }
        private void StaticInitializer_251_ValueToViewOnAlignList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.ValueToViewOnAlignList).TypeHandle);
        }
        private void StaticInitializer_252_DecimalToCurrencyStringConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.DecimalToCurrencyStringConverter).TypeHandle);
        }
        private void StaticInitializer_253_IntToVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.IntToVisibilityConverter).TypeHandle);
        }
        private void StaticInitializer_254_EventListViewShowExpenseErrorConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.EventListViewShowExpenseErrorConverter).TypeHandle);
        }
        private void StaticInitializer_255_BooleanToEnabledParameterOverrideConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.BooleanToEnabledParameterOverrideConverter).TypeHandle);
        }
        private void StaticInitializer_256_PasswordErrorRedColorConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.PasswordErrorRedColorConverter).TypeHandle);
        }
        private void StaticInitializer_257_LineIconToImageConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.OrderManagement.LineIconToImageConverter).TypeHandle);
        }
        private void StaticInitializer_258_LineIconToVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.OrderManagement.LineIconToVisibilityConverter).TypeHandle);
        }
        private void StaticInitializer_259_LineIconToImageSelectedConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.OrderManagement.LineIconToImageSelectedConverter).TypeHandle);
        }
        private void StaticInitializer_260_ActiveToStringConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.ActiveToStringConverter).TypeHandle);
        }
        private void StaticInitializer_261_CachedSVGImageConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.CachedSVGImageConverter).TypeHandle);
        }
        private void StaticInitializer_262_AttachmentFileExtensionDisplayConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.AttachmentFileExtensionDisplayConverter).TypeHandle);
        }
        private void StaticInitializer_263_TextIsEnabledConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.TextIsEnabledConverter).TypeHandle);
        }
        private void StaticInitializer_264_OrderLineStringToMaxLinesConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Converter.OrderLineStringToMaxLinesConverter).TypeHandle);
        }
        private void StaticInitializer_265_MetricsIndexToBrushConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.AccountProfiling.Converters.MetricsIndexToBrushConverter).TypeHandle);
        }
        private void StaticInitializer_266_AgendaItemToBrushConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Controls.Scheduler.Converters.AgendaItemToBrushConverter).TypeHandle);
        }
        private void StaticInitializer_267_AgendaItemToSideBarBorderConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.View.Controls.Scheduler.Converters.AgendaItemToSideBarBorderConverter).TypeHandle);
        }
        private void StaticInitializer_268_Effects()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Effects).TypeHandle);
        }
        private void StaticInitializer_269_AttachedShadowBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.AttachedShadowBase).TypeHandle);
        }
        private void StaticInitializer_270_AttachedDropShadow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.AttachedDropShadow).TypeHandle);
        }
        private void StaticInitializer_274_ProgressRing()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressRing).TypeHandle);
        }
        private void StaticInitializer_275_ProgressRingTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings).TypeHandle);
        }
        private void StaticInitializer_277_TreeViewNode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TreeViewNode).TypeHandle);
        }
        private void StaticInitializer_278_IList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.TreeViewNode>).TypeHandle);
        }
        private void MapAdd_58_SunriseComboBoxStyle(object instance, object key, object item)
        {
            ((global::System.Collections.Generic.IDictionary<object,object>)instance).Add(key, item);
        }
        private void VectorAdd_67_IObservableVector(object instance, object item)
        {
            ((global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Controls.ICommandBarElement>)instance).Add((global::Microsoft.UI.Xaml.Controls.ICommandBarElement)item);
        }
        private void MapAdd_69_XamlControlsResources(object instance, object key, object item)
        {
            ((global::System.Collections.Generic.IDictionary<object,object>)instance).Add(key, item);
        }
        private void MapAdd_99_CardResources(object instance, object key, object item)
        {
            ((global::System.Collections.Generic.IDictionary<object,object>)instance).Add(key, item);
        }
        private void VectorAdd_143_BehaviorCollection(object instance, object item)
        {
            ((global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.DependencyObject>)instance).Add((global::Microsoft.UI.Xaml.DependencyObject)item);
        }
        private void VectorAdd_148_ActionCollection(object instance, object item)
        {
            ((global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.DependencyObject>)instance).Add((global::Microsoft.UI.Xaml.DependencyObject)item);
        }
        private void VectorAdd_278_IList(object instance, object item)
        {
            ((global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Controls.TreeViewNode>)instance).Add((global::Microsoft.UI.Xaml.Controls.TreeViewNode)item);
        }
    }
}
#pragma warning restore 1591
