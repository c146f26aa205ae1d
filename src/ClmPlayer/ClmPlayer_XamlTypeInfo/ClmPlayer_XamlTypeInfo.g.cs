#pragma warning disable 1591

namespace ClmPlayer.ClmPlayer_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private int LookupTypeIndexByName(string typeName)
        {
            if (_typeNameTable == null)
            {
                InitTypeTables();
            }
            for (int i=0; i<_typeNameTable.Length; i++)
            {
                if(string.CompareOrdinal(_typeNameTable[i], typeName) == 0)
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
            for(int i=0; i<_typeTable.Length; i++)
            {
                if(type == _typeTable[i])
                {
                    return i;
                }
            }
            return -1;
        }
        
        private object Activate_0_NotificationBar() { return new global::ClmPlayer.View.Controls.NotificationBar(); }
        private object Activate_1_InfoBar() { return new global::Microsoft.UI.Xaml.Controls.InfoBar(); }
        private object Activate_15_InfoBarTemplateSettings() { return new global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings(); }
        private object Activate_18_XamlControlsResources() { global::Microsoft.UI.Xaml.Controls.XamlControlsResources obj = new global::Microsoft.UI.Xaml.Controls.XamlControlsResources(); return obj; }
        private object Activate_20_InvertedBoolConverter() { return new global::Tortenex.CrmDesktop.Views.Converters.InvertedBoolConverter(); }
        private object Activate_21_SlideNotesMaxHeightConverter() { return new global::ClmPlayer.View.Converter.SlideNotesMaxHeightConverter(); }
        private object Activate_23_AddColonToStringConverter() { return new global::ClmPlayer.View.Converter.AddColonToStringConverter(); }
        private object Activate_24_BooleanToForegroundBrushConverter() { return new global::ClmPlayer.View.Converter.BooleanToForegroundBrushConverter(); }
        private object Activate_25_ViewStateToMaximizeBtnVisibilityConverter() { return new global::ClmPlayer.View.Converter.ViewStateToMaximizeBtnVisibilityConverter(); }
        private object Activate_26_ViewStateToRestoreBtnVisibilityConverter() { return new global::ClmPlayer.View.Converter.ViewStateToRestoreBtnVisibilityConverter(); }
        private object Activate_27_ViewStateToTitleBarVisibilityConverter() { return new global::ClmPlayer.View.Converter.ViewStateToTitleBarVisibilityConverter(); }
        private object Activate_28_SharingBorderThicknessConverter() { return new global::ClmPlayer.View.Converter.SharingBorderThicknessConverter(); }
        private object Activate_29_SharingBorderColorConverter() { return new global::ClmPlayer.View.Converter.SharingBorderColorConverter(); }
        private object Activate_30_SharingBorderGridColumn() { return new global::ClmPlayer.View.Converter.SharingBorderGridColumn(); }
        private object Activate_31_SharingBorderGridRow() { return new global::ClmPlayer.View.Converter.SharingBorderGridRow(); }
        private object Activate_32_SharingBorderGridRowSpan() { return new global::ClmPlayer.View.Converter.SharingBorderGridRowSpan(); }
        private object Activate_33_DoubleToGridLength() { return new global::ClmPlayer.View.Converter.DoubleToGridLength(); }
        private object Activate_34_ThumbnailPaneWidthToGridLength() { return new global::ClmPlayer.View.Converter.ThumbnailPaneWidthToGridLength(); }
        private object Activate_35_BooleanToVisibilityConverter() { return new global::Tortenex.CrmDesktop.Views.Converters.BooleanToVisibilityConverter(); }
        private object Activate_36_IsPreviewPaneVisibleToGridLength() { return new global::ClmPlayer.View.Converter.IsPreviewPaneVisibleToGridLength(); }
        private object Activate_37_MenuBarItem() { return new global::Microsoft.UI.Xaml.Controls.MenuBarItem(); }
        private object Activate_40_DSButton() { return new global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton(); }
        private object Activate_51_GridSplitterWithHover() { return new global::Tortenex.CrmDesktop.Views.Controls.GridSplitterWithHover(); }
        private object Activate_52_GridSplitter() { return new global::CommunityToolkit.WinUI.Controls.GridSplitter(); }
        private object Activate_59_VClmContentViewer() { return new global::ClmPlayer.View.Controls.VClmContentViewer(); }
        private object Activate_61_LayoutTransformControl() { return new global::CommunityToolkit.WinUI.Controls.LayoutTransformControl(); }
        private object Activate_64_BottomNavBar() { return new global::ClmPlayer.View.Controls.BottomNavBar(); }
        private object Activate_65_VThumbnailPane() { return new global::ClmPlayer.View.Controls.VThumbnailPane(); }
        private object Activate_67_ClmPlayerPage() { return new global::ClmPlayer.View.ClmPlayerPage(); }
        private object Activate_69_ThumbToolTipToPercentageConverter() { return new global::Tortenex.CrmDesktop.Views.Converters.ThumbToolTipToPercentageConverter(); }
        private object Activate_70_FooterBackgroundConverter() { return new global::Tortenex.CrmDesktop.Views.Converters.FooterBackgroundConverter(); }
        private object Activate_71_SplitButton() { return new global::Microsoft.UI.Xaml.Controls.SplitButton(); }
        private object Activate_73_DSIcon() { return new global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSIcon(); }
        private object Activate_75_SelectorBar() { return new global::Microsoft.UI.Xaml.Controls.SelectorBar(); }
        private object Activate_77_SelectorBarItem() { return new global::Microsoft.UI.Xaml.Controls.SelectorBarItem(); }
        private object Activate_78_ItemContainer() { return new global::Microsoft.UI.Xaml.Controls.ItemContainer(); }
        private object Activate_81_BehaviorCollection() { global::Microsoft.Xaml.Interactivity.BehaviorCollection obj = new global::Microsoft.Xaml.Interactivity.BehaviorCollection(); return obj; }
        private object Activate_83_DataTriggerBehavior() { return new global::Microsoft.Xaml.Interactivity.DataTriggerBehavior(); }
        private object Activate_86_ActionCollection() { return new global::Microsoft.Xaml.Interactivity.ActionCollection(); }
        private object Activate_88_ChangePropertyAction() { return new global::Microsoft.Xaml.Interactivity.ChangePropertyAction(); }
        private object Activate_90_ClmContentBlurCtrl() { return new global::ClmPlayer.View.Controls.ClmContentBlurCtrl(); }
        private object Activate_91_SavePresentationControl() { return new global::ClmPlayer.View.Controls.SavePresentationControl(); }
        private object Activate_92_TextBlockUtils() { return new global::MelneDor.Common.Applications.Utils.TextBlockUtils(); }
        private object Activate_93_CreateLabelControl() { return new global::Tortenex.CrmDesktop.Views.Controls.Labels.CreateLabelControl(); }
        private object Activate_94_AddLabelsControl() { return new global::Tortenex.CrmDesktop.Views.Controls.Labels.AddLabelsControl(); }
        private object Activate_96_ReactiveUserControl() { return new global::ReactiveUI.ReactiveUserControl<global::Tortenex.CrmDesktop.ViewModels.Controls.Labels.AddLabelVM>(); }
        private object Activate_99_ReactiveObject() { global::ReactiveUI.ReactiveObject obj = new global::ReactiveUI.ReactiveObject(); return obj; }
        private object Activate_100_DockPanel() { return new global::CommunityToolkit.WinUI.Controls.DockPanel(); }
        private object Activate_104_MultiSelectComboBox() { return new global::Tortenex.CrmDesktop.Views.Controls.MultiSelectComboBox.MultiSelectComboBox(); }
        private object Activate_107_ClmFullWindowPopupsControl() { return new global::ClmPlayer.View.Controls.ClmFullWindowPopupsControl(); }
        private object Activate_108_DoneSelectionModalViewBase() { return new global::ClmPlayer.View.Controls.DoneSelectionModalViewBase(); }
        private object Activate_110_ReactiveUserControl() { return new global::ReactiveUI.ReactiveUserControl<global::ClmPlayer.ViewModel.VMDoneSelectionModal>(); }
        private object Activate_111_VMDoneSelectionModal() { return new global::ClmPlayer.ViewModel.VMDoneSelectionModal(); }
        private object Activate_113_DoneSelectionModal() { return new global::ClmPlayer.View.Controls.DoneSelectionModal(); }
        private object Activate_115_ReactiveUserControl() { return new global::ReactiveUI.ReactiveUserControl<global::ClmPlayer.ViewModel.IVMMirrorClmContentControl>(); }
        private object Activate_117_SharingEngage2MirrorBorderThickness() { return new global::ClmPlayer.View.Converter.SharingEngage2MirrorBorderThickness(); }
        private object Activate_118_SharingEngage2MirrorBorderCornerRadius() { return new global::ClmPlayer.View.Converter.SharingEngage2MirrorBorderCornerRadius(); }
        private object Activate_119_SharingEngage2MirrorBorderColor() { return new global::ClmPlayer.View.Converter.SharingEngage2MirrorBorderColor(); }
        private object Activate_120_MirrorClmContentControl() { return new global::ClmPlayer.View.Controls.MirrorClmContentControl(); }
        private object Activate_123_NoSlidesZeroDataStateControl() { global::ClmPlayer.View.Controls.NoSlidesZeroDataStateControl obj = new global::ClmPlayer.View.Controls.NoSlidesZeroDataStateControl(); return obj; }
        private object Activate_124_Overlay() { return new global::ClmPlayer.View.Controls.Overlay(); }
        private object Activate_125_VRemoteClmContentViewer() { return new global::ClmPlayer.View.Controls.VRemoteClmContentViewer(); }
        private object Activate_126_MenuBar() { return new global::Microsoft.UI.Xaml.Controls.MenuBar(); }
        private object Activate_128_RemoteClmPlayerPage() { return new global::ClmPlayer.View.Controls.RemoteClmPlayerPage(); }
        private object Activate_129_VRemoteClmThumbnailPane() { return new global::ClmPlayer.View.Controls.VRemoteClmThumbnailPane(); }
        private object Activate_130_RemoteClmSlideTrayUserControl() { return new global::ClmPlayer.View.Controls.RemoteClmSlideTrayUserControl(); }
        private object Activate_131_CallMethodAction() { return new global::Microsoft.Xaml.Interactivity.CallMethodAction(); }
        private object Activate_132_ComboBoxItemTemplateSelector() { return new global::Tortenex.CrmDesktop.Views.Selectors.ComboBoxItemTemplateSelector(); }
        private object Activate_135_ReactiveUserControl() { return new global::ReactiveUI.ReactiveUserControl<global::ClmPlayer.ViewModel.IVMSlideActions>(); }
        private object Activate_137_SlideActionsControl() { return new global::ClmPlayer.View.Controls.SlideActionsControl(); }
        private object Activate_138_WebView2() { return new global::Microsoft.UI.Xaml.Controls.WebView2(); }
        private object Activate_142_SlideNotesUserControl() { return new global::ClmPlayer.View.Controls.SlideNotesUserControl(); }
        private object Activate_143_SlideTrayUserControl() { return new global::ClmPlayer.View.Controls.SlideTrayUserControl(); }
        private object Activate_144_ContentGridToVisibilityConverter() { return new global::ClmPlayer.View.Converter.ContentGridToVisibilityConverter(); }
        private object Activate_145_NullToDependencyPropertyUnsetConverter() { return new global::ClmPlayer.View.Converter.NullToDependencyPropertyUnsetConverter(); }
        private object Activate_146_ZoomAndPanCtrl() { return new global::ClmPlayer.View.Controls.ZoomAndPanCtrl(); }
        private object Activate_150_ReactiveUserControl() { return new global::ReactiveUI.ReactiveUserControl<global::ClmPlayer.ViewModel.VMPresenterViewThumbnailPane>(); }
        private object Activate_152_SelectedToIndexFontWeightConverter() { return new global::ClmPlayer.View.Converter.SelectedToIndexFontWeightConverter(); }
        private object Activate_153_ThumbState2SlideNumberVisibility() { return new global::ClmPlayer.View.Converter.ThumbState2SlideNumberVisibility(); }
        private object Activate_154_ThumbState2GroupedImageHeight() { return new global::ClmPlayer.View.Converter.ThumbState2GroupedImageHeight(); }
        private object Activate_155_Boolean2PresenterViewSlideOpacity() { return new global::ClmPlayer.View.Converter.Boolean2PresenterViewSlideOpacity(); }
        private object Activate_156_SubPresSlideBorder2Visibility() { return new global::ClmPlayer.View.Converter.SubPresSlideBorder2Visibility(); }
        private object Activate_157_SubPresSlideBorder2CornerRadius() { return new global::ClmPlayer.View.Converter.SubPresSlideBorder2CornerRadius(); }
        private object Activate_158_ThumbMargingThicknesConverter() { return new global::ClmPlayer.View.Converter.ThumbMargingThicknesConverter(); }
        private object Activate_159_Path2Thumb() { return new global::ClmPlayer.View.Converter.Path2Thumb(); }
        private object Activate_160_ThumbBorderConverter() { return new global::ClmPlayer.View.Converter.ThumbBorderConverter(); }
        private object Activate_161_MaxLinesConverter() { return new global::Tortenex.CrmDesktop.Views.Converters.MaxLinesConverter(); }
        private object Activate_162_Double2ThicknessConverter() { return new global::Tortenex.CrmDesktop.Views.Converters.Double2ThicknessConverter(); }
        private object Activate_165_WrapPanel() { return new global::CommunityToolkit.WinUI.Controls.WrapPanel(); }
        private object Activate_167_VPresenterViewThumbnailPane() { return new global::ClmPlayer.View.Controls.VPresenterViewThumbnailPane(); }
        private object Activate_168_LeftDropIndicatorToColor() { return new global::ClmPlayer.View.Converter.LeftDropIndicatorToColor(); }
        private object Activate_169_RightDropIndicatorToColor() { return new global::ClmPlayer.View.Converter.RightDropIndicatorToColor(); }
        private object Activate_170_TopDropIndicatorToColor() { return new global::ClmPlayer.View.Converter.TopDropIndicatorToColor(); }
        private object Activate_171_BottomDropIndicatorToColor() { return new global::ClmPlayer.View.Converter.BottomDropIndicatorToColor(); }
        private object Activate_172_SlideSorterModeToRightDropIndicatorMargin() { return new global::ClmPlayer.View.Converter.SlideSorterModeToRightDropIndicatorMargin(); }
        private object Activate_173_LeftDropIndicatorMargin() { return new global::ClmPlayer.View.Converter.LeftDropIndicatorMargin(); }
        private object Activate_174_TopBottomDropIndicatorMargin() { return new global::ClmPlayer.View.Converter.TopBottomDropIndicatorMargin(); }
        private object Activate_175_ThemeToTextForegroundConverter() { return new global::ClmPlayer.View.Converter.ThemeToTextForegroundConverter(); }
        private object Activate_176_ThemeToPaneBackgroundConverter() { return new global::ClmPlayer.View.Converter.ThemeToPaneBackgroundConverter(); }
        private object Activate_177_EventTriggerBehavior() { return new global::Microsoft.Xaml.Interactivity.EventTriggerBehavior(); }
        private object Activate_178_SlideListSelectionModeConverter() { return new global::ClmPlayer.View.Converter.SlideListSelectionModeConverter(); }
        private object Activate_179_ListViewEx() { return new global::MultiSelectionDragger.ListViewEx(); }
        private object Activate_191_PresenterViewImageButton() { return new global::ClmPlayer.View.Controls.PresenterViewImageButton(); }
        private object Activate_192_ViewModelViewHost() { return new global::ReactiveUI.ViewModelViewHost(); }
        private object Activate_193_TransitioningContentControl() { return new global::ReactiveUI.TransitioningContentControl(); }
        private object Activate_196_BackdropBlurBrush() { return new global::Tortenex.CrmDesktop.Views.Controls.BackdropBlurBrush(); }
        private object Activate_199_RemoteClmPlayerMainWindow() { return new global::ClmPlayer.View.Windows.RemoteClmPlayerMainWindow(); }
        private object Activate_201_VMBase() { global::ClmPlayer.ViewModel.VMBase obj = new global::ClmPlayer.ViewModel.VMBase(); return obj; }
        private object Activate_202_BindableBaseThreadSafe() { global::MelneDor.Common.Applications.Infrastructure.BindableBaseThreadSafe obj = new global::MelneDor.Common.Applications.Infrastructure.BindableBaseThreadSafe(); return obj; }
        private object Activate_204_VirtualCursorWindow() { return new global::ClmPlayer.View.Windows.VirtualCursorWindow(); }
        private object Activate_205_TreeViewNode() { return new global::Microsoft.UI.Xaml.Controls.TreeViewNode(); }
        private void StaticInitializer_0_NotificationBar() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.NotificationBar).TypeHandle); }
        private void StaticInitializer_1_InfoBar() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBar).TypeHandle); }
        private void StaticInitializer_5_TimeSpan() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.TimeSpan).TypeHandle); }
        private void StaticInitializer_6_ValueType() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.ValueType).TypeHandle); }
        private void StaticInitializer_8_ICommand() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Windows.Input.ICommand).TypeHandle); }
        private void StaticInitializer_13_InfoBarSeverity() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBarSeverity).TypeHandle); }
        private void StaticInitializer_14_Enum() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Enum).TypeHandle); }
        private void StaticInitializer_15_InfoBarTemplateSettings() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings).TypeHandle); }
        private void StaticInitializer_18_XamlControlsResources() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.XamlControlsResources).TypeHandle); }
        private void StaticInitializer_20_InvertedBoolConverter() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Converters.InvertedBoolConverter).TypeHandle); }
        private void StaticInitializer_21_SlideNotesMaxHeightConverter() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.SlideNotesMaxHeightConverter).TypeHandle); }
        private void StaticInitializer_23_AddColonToStringConverter() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.AddColonToStringConverter).TypeHandle); }
        private void StaticInitializer_24_BooleanToForegroundBrushConverter() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.BooleanToForegroundBrushConverter).TypeHandle); }
        private void StaticInitializer_25_ViewStateToMaximizeBtnVisibilityConverter() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.ViewStateToMaximizeBtnVisibilityConverter).TypeHandle); }
        private void StaticInitializer_26_ViewStateToRestoreBtnVisibilityConverter() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.ViewStateToRestoreBtnVisibilityConverter).TypeHandle); }
        private void StaticInitializer_27_ViewStateToTitleBarVisibilityConverter() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.ViewStateToTitleBarVisibilityConverter).TypeHandle); }
        private void StaticInitializer_28_SharingBorderThicknessConverter() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.SharingBorderThicknessConverter).TypeHandle); }
        private void StaticInitializer_29_SharingBorderColorConverter() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.SharingBorderColorConverter).TypeHandle); }
        private void StaticInitializer_30_SharingBorderGridColumn() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.SharingBorderGridColumn).TypeHandle); }
        private void StaticInitializer_31_SharingBorderGridRow() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.SharingBorderGridRow).TypeHandle); }
        private void StaticInitializer_32_SharingBorderGridRowSpan() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.SharingBorderGridRowSpan).TypeHandle); }
        private void StaticInitializer_33_DoubleToGridLength() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.DoubleToGridLength).TypeHandle); }
        private void StaticInitializer_34_ThumbnailPaneWidthToGridLength() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.ThumbnailPaneWidthToGridLength).TypeHandle); }
        private void StaticInitializer_35_BooleanToVisibilityConverter() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Converters.BooleanToVisibilityConverter).TypeHandle); }
        private void StaticInitializer_36_IsPreviewPaneVisibleToGridLength() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.IsPreviewPaneVisibleToGridLength).TypeHandle); }
        private void StaticInitializer_37_MenuBarItem() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.MenuBarItem).TypeHandle); }
        private void StaticInitializer_38_IList() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase>).TypeHandle); }
        private void StaticInitializer_40_DSButton() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton).TypeHandle); }
        private void StaticInitializer_42_DSButtonStyle() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Common.Features.DSButtonStyle).TypeHandle); }
        private void StaticInitializer_43_DSButtonType() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Common.Features.DSButtonType).TypeHandle); }
        private void StaticInitializer_44_DSIconType() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Common.Features.DSIconType).TypeHandle); }
        private void StaticInitializer_46_FontIconType() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Common.Features.FontIconType).TypeHandle); }
        private void StaticInitializer_48_FontWeight() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.UI.Text.FontWeight).TypeHandle); }
        private void StaticInitializer_49_DSButtonChevronType() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Common.Features.DSButtonChevronType).TypeHandle); }
        private void StaticInitializer_51_GridSplitterWithHover() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.GridSplitterWithHover).TypeHandle); }
        private void StaticInitializer_52_GridSplitter() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Controls.GridSplitter).TypeHandle); }
        private void StaticInitializer_53_SizerBase() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Controls.SizerBase).TypeHandle); }
        private void StaticInitializer_54_GridResizeDirection() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Controls.GridSplitter.GridResizeDirection).TypeHandle); }
        private void StaticInitializer_55_InputSystemCursorShape() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Input.InputSystemCursorShape).TypeHandle); }
        private void StaticInitializer_56_GridResizeBehavior() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Controls.GridSplitter.GridResizeBehavior).TypeHandle); }
        private void StaticInitializer_59_VClmContentViewer() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.VClmContentViewer).TypeHandle); }
        private void StaticInitializer_61_LayoutTransformControl() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Controls.LayoutTransformControl).TypeHandle); }
        private void StaticInitializer_64_BottomNavBar() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.BottomNavBar).TypeHandle); }
        private void StaticInitializer_65_VThumbnailPane() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.VThumbnailPane).TypeHandle); }
        private void StaticInitializer_67_ClmPlayerPage() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.ClmPlayerPage).TypeHandle); }
        private void StaticInitializer_69_ThumbToolTipToPercentageConverter() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Converters.ThumbToolTipToPercentageConverter).TypeHandle); }
        private void StaticInitializer_70_FooterBackgroundConverter() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Converters.FooterBackgroundConverter).TypeHandle); }
        private void StaticInitializer_71_SplitButton() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.SplitButton).TypeHandle); }
        private void StaticInitializer_73_DSIcon() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSIcon).TypeHandle); }
        private void StaticInitializer_75_SelectorBar() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.SelectorBar).TypeHandle); }
        private void StaticInitializer_76_IList() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.SelectorBarItem>).TypeHandle); }
        private void StaticInitializer_77_SelectorBarItem() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.SelectorBarItem).TypeHandle); }
        private void StaticInitializer_78_ItemContainer() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ItemContainer).TypeHandle); }
        private void StaticInitializer_80_Interaction() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.Interaction).TypeHandle); }
        private void StaticInitializer_81_BehaviorCollection() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.BehaviorCollection).TypeHandle); }
        private void StaticInitializer_83_DataTriggerBehavior() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.DataTriggerBehavior).TypeHandle); }
        private void StaticInitializer_84_Trigger() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.Trigger).TypeHandle); }
        private void StaticInitializer_85_Behavior() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.Behavior).TypeHandle); }
        private void StaticInitializer_86_ActionCollection() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.ActionCollection).TypeHandle); }
        private void StaticInitializer_87_ComparisonConditionType() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.ComparisonConditionType).TypeHandle); }
        private void StaticInitializer_88_ChangePropertyAction() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.ChangePropertyAction).TypeHandle); }
        private void StaticInitializer_90_ClmContentBlurCtrl() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.ClmContentBlurCtrl).TypeHandle); }
        private void StaticInitializer_91_SavePresentationControl() { global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.SavePresentationControl).TypeHandle); }
    }
}
#pragma warning restore 1591
