namespace ClmPlayer.ClmPlayer_XamlTypeInfo
{
    /// <summary>
    /// XamlTypeInfoProvider
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2609")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal partial class XamlTypeInfoProvider
    {
        private void StaticInitializer_92_TextBlockUtils()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MelneDor.Common.Applications.Utils.TextBlockUtils).TypeHandle);
        }

        private void StaticInitializer_93_CreateLabelControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.Labels.CreateLabelControl).TypeHandle);
        }

        private void StaticInitializer_94_AddLabelsControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.Labels.AddLabelsControl).TypeHandle);
        }

        private void StaticInitializer_95_AddLabelsControlBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.Labels.AddLabelsControlBase).TypeHandle);
        }

        private void StaticInitializer_96_ReactiveUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ReactiveUI.ReactiveUserControl<global::Tortenex.CrmDesktop.ViewModels.Controls.Labels.AddLabelVM>).TypeHandle);
        }

        private void StaticInitializer_97_AddLabelVM()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.ViewModels.Controls.Labels.AddLabelVM).TypeHandle);
        }

        private void StaticInitializer_98_ViewModelBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.ViewModels.Core.ViewModelBase).TypeHandle);
        }

        private void StaticInitializer_99_ReactiveObject()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ReactiveUI.ReactiveObject).TypeHandle);
        }

        private void StaticInitializer_100_DockPanel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Controls.DockPanel).TypeHandle);
        }

        private void StaticInitializer_102_Thickness()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Thickness).TypeHandle);
        }

        private void StaticInitializer_103_Dock()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Controls.Dock).TypeHandle);
        }

        private void StaticInitializer_104_MultiSelectComboBox()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.MultiSelectComboBox.MultiSelectComboBox).TypeHandle);
        }

        private void StaticInitializer_105_IEnumerable()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.IEnumerable).TypeHandle);
        }

        private void StaticInitializer_106_IList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.IList).TypeHandle);
        }

        private void StaticInitializer_107_ClmFullWindowPopupsControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.ClmFullWindowPopupsControl).TypeHandle);
        }

        private void StaticInitializer_108_DoneSelectionModalViewBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.DoneSelectionModalViewBase).TypeHandle);
        }

        private void StaticInitializer_109_ViewBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.ViewBase<global::ClmPlayer.ViewModel.VMDoneSelectionModal>).TypeHandle);
        }

        private void StaticInitializer_110_ReactiveUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ReactiveUI.ReactiveUserControl<global::ClmPlayer.ViewModel.VMDoneSelectionModal>).TypeHandle);
        }

        private void StaticInitializer_111_VMDoneSelectionModal()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.ViewModel.VMDoneSelectionModal).TypeHandle);
        }

        private void StaticInitializer_112_ModalVM()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.ViewModels.Core.ModalVM).TypeHandle);
        }

        private void StaticInitializer_113_DoneSelectionModal()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.DoneSelectionModal).TypeHandle);
        }

        private void StaticInitializer_114_MirrorClmContentControlBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.MirrorClmContentControlBase).TypeHandle);
        }

        private void StaticInitializer_115_ReactiveUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ReactiveUI.ReactiveUserControl<global::ClmPlayer.ViewModel.IVMMirrorClmContentControl>).TypeHandle);
        }

        private void StaticInitializer_116_IVMMirrorClmContentControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.ViewModel.IVMMirrorClmContentControl).TypeHandle);
        }

        private void StaticInitializer_117_SharingEngage2MirrorBorderThickness()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.SharingEngage2MirrorBorderThickness).TypeHandle);
        }

        private void StaticInitializer_118_SharingEngage2MirrorBorderCornerRadius()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.SharingEngage2MirrorBorderCornerRadius).TypeHandle);
        }

        private void StaticInitializer_119_SharingEngage2MirrorBorderColor()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.SharingEngage2MirrorBorderColor).TypeHandle);
        }

        private void StaticInitializer_120_MirrorClmContentControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.MirrorClmContentControl).TypeHandle);
        }

        private void StaticInitializer_121_WindowBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Windows.WindowBase).TypeHandle);
        }

        private void StaticInitializer_123_NoSlidesZeroDataStateControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.NoSlidesZeroDataStateControl).TypeHandle);
        }

        private void StaticInitializer_124_Overlay()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.Overlay).TypeHandle);
        }

        private void StaticInitializer_125_VRemoteClmContentViewer()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.VRemoteClmContentViewer).TypeHandle);
        }

        private void StaticInitializer_126_MenuBar()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.MenuBar).TypeHandle);
        }

        private void StaticInitializer_127_IList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.MenuBarItem>).TypeHandle);
        }

        private void StaticInitializer_128_RemoteClmPlayerPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.RemoteClmPlayerPage).TypeHandle);
        }

        private void StaticInitializer_129_VRemoteClmThumbnailPane()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.VRemoteClmThumbnailPane).TypeHandle);
        }

        private void StaticInitializer_130_RemoteClmSlideTrayUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.RemoteClmSlideTrayUserControl).TypeHandle);
        }

        private void StaticInitializer_131_CallMethodAction()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.CallMethodAction).TypeHandle);
        }

        private void StaticInitializer_132_ComboBoxItemTemplateSelector()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Selectors.ComboBoxItemTemplateSelector).TypeHandle);
        }

        private void StaticInitializer_134_SlideActionsControlBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.SlideActionsControlBase).TypeHandle);
        }

        private void StaticInitializer_135_ReactiveUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ReactiveUI.ReactiveUserControl<global::ClmPlayer.ViewModel.IVMSlideActions>).TypeHandle);
        }

        private void StaticInitializer_136_IVMSlideActions()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.ViewModel.IVMSlideActions).TypeHandle);
        }

        private void StaticInitializer_137_SlideActionsControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.SlideActionsControl).TypeHandle);
        }

        private void StaticInitializer_138_WebView2()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.WebView2).TypeHandle);
        }

        private void StaticInitializer_139_CoreWebView2()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Web.WebView2.Core.CoreWebView2).TypeHandle);
        }

        private void StaticInitializer_140_Color()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.UI.Color).TypeHandle);
        }

        private void StaticInitializer_141_Uri()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Uri).TypeHandle);
        }

        private void StaticInitializer_142_SlideNotesUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.SlideNotesUserControl).TypeHandle);
        }

        private void StaticInitializer_143_SlideTrayUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.SlideTrayUserControl).TypeHandle);
        }

        private void StaticInitializer_144_ContentGridToVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.ContentGridToVisibilityConverter).TypeHandle);
        }

        private void StaticInitializer_145_NullToDependencyPropertyUnsetConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.NullToDependencyPropertyUnsetConverter).TypeHandle);
        }

        private void StaticInitializer_146_ZoomAndPanCtrl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.ZoomAndPanCtrl).TypeHandle);
        }

        private void StaticInitializer_147_PointerPoint()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Input.PointerPoint).TypeHandle);
        }

        private void StaticInitializer_148_RotationState()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.RotationState).TypeHandle);
        }

        private void StaticInitializer_149_VPresenterViewThumbnailPaneBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.VPresenterViewThumbnailPaneBase).TypeHandle);
        }

        private void StaticInitializer_150_ReactiveUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ReactiveUI.ReactiveUserControl<global::ClmPlayer.ViewModel.VMPresenterViewThumbnailPane>).TypeHandle);
        }

        private void StaticInitializer_151_VMPresenterViewThumbnailPane()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.ViewModel.VMPresenterViewThumbnailPane).TypeHandle);
        }

        private void StaticInitializer_152_SelectedToIndexFontWeightConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.SelectedToIndexFontWeightConverter).TypeHandle);
        }

        private void StaticInitializer_153_ThumbState2SlideNumberVisibility()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.ThumbState2SlideNumberVisibility).TypeHandle);
        }

        private void StaticInitializer_154_ThumbState2GroupedImageHeight()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.ThumbState2GroupedImageHeight).TypeHandle);
        }

        private void StaticInitializer_155_Boolean2PresenterViewSlideOpacity()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.Boolean2PresenterViewSlideOpacity).TypeHandle);
        }

        private void StaticInitializer_156_SubPresSlideBorder2Visibility()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.SubPresSlideBorder2Visibility).TypeHandle);
        }

        private void StaticInitializer_157_SubPresSlideBorder2CornerRadius()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.SubPresSlideBorder2CornerRadius).TypeHandle);
        }

        private void StaticInitializer_158_ThumbMargingThicknesConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.ThumbMargingThicknesConverter).TypeHandle);
        }

        private void StaticInitializer_159_Path2Thumb()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.Path2Thumb).TypeHandle);
        }

        private void StaticInitializer_160_ThumbBorderConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.ThumbBorderConverter).TypeHandle);
        }

        private void StaticInitializer_161_MaxLinesConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Converters.MaxLinesConverter).TypeHandle);
        }

        private void StaticInitializer_162_Double2ThicknessConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Converters.Double2ThicknessConverter).TypeHandle);
        }

        private void StaticInitializer_165_WrapPanel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Controls.WrapPanel).TypeHandle);
        }

        private void StaticInitializer_166_StretchChild()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Controls.StretchChild).TypeHandle);
        }

        private void StaticInitializer_167_VPresenterViewThumbnailPane()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.VPresenterViewThumbnailPane).TypeHandle);
        }

        private void StaticInitializer_168_LeftDropIndicatorToColor()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.LeftDropIndicatorToColor).TypeHandle);
        }

        private void StaticInitializer_169_RightDropIndicatorToColor()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.RightDropIndicatorToColor).TypeHandle);
        }

        private void StaticInitializer_170_TopDropIndicatorToColor()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.TopDropIndicatorToColor).TypeHandle);
        }

        private void StaticInitializer_171_BottomDropIndicatorToColor()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.BottomDropIndicatorToColor).TypeHandle);
        }

        private void StaticInitializer_172_SlideSorterModeToRightDropIndicatorMargin()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.SlideSorterModeToRightDropIndicatorMargin).TypeHandle);
        }

        private void StaticInitializer_173_LeftDropIndicatorMargin()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.LeftDropIndicatorMargin).TypeHandle);
        }

        private void StaticInitializer_174_TopBottomDropIndicatorMargin()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.TopBottomDropIndicatorMargin).TypeHandle);
        }

        private void StaticInitializer_175_ThemeToTextForegroundConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.ThemeToTextForegroundConverter).TypeHandle);
        }

        private void StaticInitializer_176_ThemeToPaneBackgroundConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.ThemeToPaneBackgroundConverter).TypeHandle);
        }

        private void StaticInitializer_177_EventTriggerBehavior()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.EventTriggerBehavior).TypeHandle);
        }

        private void StaticInitializer_178_SlideListSelectionModeConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Converter.SlideListSelectionModeConverter).TypeHandle);
        }

        private void StaticInitializer_179_ListViewEx()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MultiSelectionDragger.ListViewEx).TypeHandle);
        }

        private void StaticInitializer_181_WindowStyle()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Windows.WindowStyle).TypeHandle);
        }

        private void StaticInitializer_182_WindowState()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Windows.WindowState).TypeHandle);
        }

        private void StaticInitializer_183_SizeInt32()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.Graphics.SizeInt32).TypeHandle);
        }

        private void StaticInitializer_184_PointInt32()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.Graphics.PointInt32).TypeHandle);
        }

        private void StaticInitializer_185_ResizeMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Windows.ResizeMode).TypeHandle);
        }

        private void StaticInitializer_186_IntPtr()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.IntPtr).TypeHandle);
        }

        private void StaticInitializer_187_WindowId()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.WindowId).TypeHandle);
        }

        private void StaticInitializer_188_AppWindow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Windowing.AppWindow).TypeHandle);
        }

        private void StaticInitializer_190_PresentBackgroundWindow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Windows.PresentBackgroundWindow).TypeHandle);
        }

        private void StaticInitializer_191_PresenterViewImageButton()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Controls.PresenterViewImageButton).TypeHandle);
        }

        private void StaticInitializer_192_ViewModelViewHost()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ReactiveUI.ViewModelViewHost).TypeHandle);
        }

        private void StaticInitializer_193_TransitioningContentControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ReactiveUI.TransitioningContentControl).TypeHandle);
        }

        private void StaticInitializer_194_IObservable()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.IObservable<string>).TypeHandle);
        }

        private void StaticInitializer_195_IViewLocator()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ReactiveUI.IViewLocator).TypeHandle);
        }

        private void StaticInitializer_196_BackdropBlurBrush()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.BackdropBlurBrush).TypeHandle);
        }

        private void StaticInitializer_198_PresenterWindow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Windows.PresenterWindow).TypeHandle);
        }

        private void StaticInitializer_199_RemoteClmPlayerMainWindow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Windows.RemoteClmPlayerMainWindow).TypeHandle);
        }

        private void StaticInitializer_200_VMRemoteClmPlayerMainWindow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.ViewModel.VMRemoteClmPlayerMainWindow).TypeHandle);
        }

        private void StaticInitializer_201_VMBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.ViewModel.VMBase).TypeHandle);
        }

        private void StaticInitializer_202_BindableBaseThreadSafe()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MelneDor.Common.Applications.Infrastructure.BindableBaseThreadSafe).TypeHandle);
        }

        private void StaticInitializer_203_BindableBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Prism.Mvvm.BindableBase).TypeHandle);
        }

        private void StaticInitializer_204_VirtualCursorWindow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ClmPlayer.View.Windows.VirtualCursorWindow).TypeHandle);
        }

        private void StaticInitializer_205_TreeViewNode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TreeViewNode).TypeHandle);
        }

        private void StaticInitializer_206_IList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.TreeViewNode>).TypeHandle);
        }

        private void MapAdd_18_XamlControlsResources(object instance, object key, object item)
        {
            global::System.Collections.Generic.IDictionary<
                            object,object> collection = 
                            (global::System.Collections.Generic.IDictionary<
                            object,object>)instance;
            collection.Add(key, item);
        }

        private void VectorAdd_38_IList(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<
                            global::Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase> collection = 
                            (global::System.Collections.Generic.ICollection<
                            global::Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase>)instance;
            collection.Add((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItemBase)item);
        }

        private void VectorAdd_76_IList(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<
                            global::Microsoft.UI.Xaml.Controls.SelectorBarItem> collection = 
                            (global::System.Collections.Generic.ICollection<
                            global::Microsoft.UI.Xaml.Controls.SelectorBarItem>)instance;
            collection.Add((global::Microsoft.UI.Xaml.Controls.SelectorBarItem)item);
        }

        private void VectorAdd_81_BehaviorCollection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<
                            global::Microsoft.UI.Xaml.DependencyObject> collection = 
                            (global::System.Collections.Generic.ICollection<
                            global::Microsoft.UI.Xaml.DependencyObject>)instance;
            collection.Add((global::Microsoft.UI.Xaml.DependencyObject)item);
        }

        private void VectorAdd_86_ActionCollection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<
                            global::Microsoft.UI.Xaml.DependencyObject> collection = 
                            (global::System.Collections.Generic.ICollection<
                            global::Microsoft.UI.Xaml.DependencyObject>)instance;
            collection.Add((global::Microsoft.UI.Xaml.DependencyObject)item);
        }

        private void VectorAdd_127_IList(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<
                            global::Microsoft.UI.Xaml.Controls.MenuBarItem> collection = 
                            (global::System.Collections.Generic.ICollection<
                            global::Microsoft.UI.Xaml.Controls.MenuBarItem>)instance;
            collection.Add((global::Microsoft.UI.Xaml.Controls.MenuBarItem)item);
        }

        private void VectorAdd_206_IList(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<
                            global::Microsoft.UI.Xaml.Controls.TreeViewNode> collection = 
                            (global::System.Collections.Generic.ICollection<
                            global::Microsoft.UI.Xaml.Controls.TreeViewNode>)instance;
            collection.Add((global::Microsoft.UI.Xaml.Controls.TreeViewNode)item);
        }
    }
}
