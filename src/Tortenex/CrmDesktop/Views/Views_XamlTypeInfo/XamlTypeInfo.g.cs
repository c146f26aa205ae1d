#pragma warning disable 1591

namespace Tortenex.CrmDesktop.Views.Views_XamlTypeInfo
{
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.Reflection;
    using global::System.Runtime.CompilerServices;
    using global::System.Runtime.InteropServices;
    using global::System.Collections.Concurrent;
    using global::System.CodeDom.Compiler;

    internal partial class XamlTypeInfoProvider
    {

    // Runs the static constructors of types that XAML may need initialized.
    #pragma warning disable 414
    private void StaticInitializer_100_Interaction() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.Interaction).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_101_BehaviorCollection() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.BehaviorCollection).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_103_DataTriggerBehavior() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.DataTriggerBehavior).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_104_Trigger() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.Trigger).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_105_Behavior() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.Behavior).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_106_ActionCollection() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.ActionCollection).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_107_ComparisonConditionType() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.ComparisonConditionType).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_108_ChangePropertyAction() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.ChangePropertyAction).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_110_GridHeader() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.GridHeader).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_111_AddLabelsControlBase() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.Labels.AddLabelsControlBase).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_112_ReactiveUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ReactiveUI.ReactiveUserControl<global::Tortenex.CrmDesktop.ViewModels.Controls.Labels.AddLabelVM>).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_113_AddLabelVM() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.ViewModels.Controls.Labels.AddLabelVM).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_114_NullableCheckboxBehavior() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Behaviors.NullableCheckboxBehavior).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_115_AddLabelsControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.Labels.AddLabelsControl).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_116_CreateLabelControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.Labels.CreateLabelControl).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_117_Path2ImageConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Converters.Path2ImageConverter).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_118_InvertedBoolConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Converters.InvertedBoolConverter).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_120_MessageTemplatesControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.MessageTemplatesControl).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_121_MultiSelectComboBox() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.MultiSelectComboBox.MultiSelectComboBox).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_122_AccountSelectorModalViewBase() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.Modal.AccountSelectorModalViewBase).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_123_ViewBase() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.ViewBase<global::Tortenex.CrmDesktop.ViewModels.Controls.AccountSelectorModalVM>).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_124_ReactiveUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ReactiveUI.ReactiveUserControl<global::Tortenex.CrmDesktop.ViewModels.Controls.AccountSelectorModalVM>).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_125_AccountSelectorModalVM() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.ViewModels.Controls.AccountSelectorModalVM).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_126_ModalVM() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.ViewModels.Core.ModalVM).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_127_AccountSelectorControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.AccountSelectorControl).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_128_AccountSelectorModal() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.Modal.AccountSelectorModal).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_129_ActivateMediaLibraryModalViewBase() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.Modal.ActivateMediaLibraryModalViewBase).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_130_ViewBase() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.ViewBase<global::Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary.ActivateMediaLibraryModalVM>).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_131_ReactiveUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ReactiveUI.ReactiveUserControl<global::Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary.ActivateMediaLibraryModalVM>).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_132_ActivateMediaLibraryModalVM() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary.ActivateMediaLibraryModalVM).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_133_ActivateMediaLibraryModal() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.Modal.ActivateMediaLibraryModal).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_134_ClmObjectTypeSelectorViewBase() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.Modal.ClmObjectTypeSelectorViewBase).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_135_ViewBase() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.ViewBase<global::Tortenex.CrmDesktop.ViewModels.Modals.ClmObjectTypeSelectorVm>).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_136_ReactiveUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ReactiveUI.ReactiveUserControl<global::Tortenex.CrmDesktop.ViewModels.Modals.ClmObjectTypeSelectorVm>).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_137_ClmObjectTypeSelectorVm() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.ViewModels.Modals.ClmObjectTypeSelectorVm).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_138_RadioButtons() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.RadioButtons).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_139_IList() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<global::System.Object>).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_140_ClmObjectTypeSelectorModal() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.Modal.ClmObjectTypeSelectorModal).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_141_SpinnerModalViewBase() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.Modal.SpinnerModalViewBase).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_142_ViewBase() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.ViewBase<global::Tortenex.CrmDesktop.ViewModels.Modals.SpinnerModalVM>).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_143_ReactiveUserControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ReactiveUI.ReactiveUserControl<global::Tortenex.CrmDesktop.ViewModels.Modals.SpinnerModalVM>).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_144_SpinnerModalVM() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.ViewModels.Modals.SpinnerModalVM).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_145_SpinnerModal() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.Modal.SpinnerModal).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_146_QRCodeControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.QRCodeControl).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_147_SharePresentation() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.SharePresentation).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_148_SendPresentationControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.SendPresentationControl).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_149_TailContainer() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.TailContainer).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_150_TailPlacement() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.TailPlacement).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_151_Effects() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Effects).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_152_AttachedShadowBase() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.AttachedShadowBase).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_154_AttachedCardShadow() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Media.AttachedCardShadow).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_155_Color() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.UI.Color).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_156_InnerContentClipMode() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Media.InnerContentClipMode).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_157_BooleanToVisibilityConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Converters.BooleanToVisibilityConverter).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_158_InvertedBooleanToVisibilityConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Converters.InvertedBooleanToVisibilityConverter).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_159_QRCodeURL2ImageConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Converters.QRCodeURL2ImageConverter).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_160_DialogTwoButtonControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.DialogTwoButtonControl).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_161_RelayCommand() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.Mvvm.Input.RelayCommand).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_162_RoundActionButton() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.RoundActionButton).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_163_BoolToListViewMultiSelectConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Converters.BoolToListViewMultiSelectConverter).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_165_EventTriggerBehavior() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.EventTriggerBehavior).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_166_InvokeCommandAction() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.InvokeCommandAction).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_167_ICommand() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Windows.Input.ICommand).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_169_WrapPanel() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Controls.WrapPanel).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_171_Thickness() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Thickness).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_172_StretchChild() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Controls.StretchChild).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_173_LinedFlowLayout() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.LinedFlowLayout).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_174_LinedFlowLayoutItemsStretch() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.LinedFlowLayoutItemsStretch).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_175_LinedFlowLayoutItemsJustification() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.LinedFlowLayoutItemsJustification).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_176_CachedSvgImage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.CachedSvgImage).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_177_SvgImageName() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Common.Features.SvgImageName).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_178_BoolToVisConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Converters.BoolToVisConverter).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_179_PresentationStatusDisplayConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Converters.PresentationStatusDisplayConverter).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_180_PresentationStatusToImageConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Converters.PresentationStatusToImageConverter).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_181_TileViewThumbBackgroundColorConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Converters.TileViewThumbBackgroundColorConverter).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_183_WindowBase() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Windows.WindowBase).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_185_WindowStyle() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Windows.WindowStyle).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_186_ResizeMode() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Windows.ResizeMode).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_187_SizeInt32() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.Graphics.SizeInt32).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_188_PointInt32() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.Graphics.PointInt32).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_189_WindowState() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Windows.WindowState).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_190_IntPtr() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.IntPtr).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_191_WindowId() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.WindowId).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_192_AppWindow() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Windowing.AppWindow).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_194_WebView2() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.WebView2).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_195_Uri() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Uri).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_196_CoreWebView2() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Web.WebView2.Core.CoreWebView2).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_197_AuthBrowserWindow() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Windows.AuthBrowserWindow).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_198_DialogWindow() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Windows.DialogWindow).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_199_TaskCompletionSource() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Threading.Tasks.TaskCompletionSource<global::System.Boolean>).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_200_ShareLinkWindow() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Windows.ShareLinkWindow).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_201_SignInWindow() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Windows.SignInWindow).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_202_TransparentWindow() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Windows.TransparentWindow).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_203_Nullable() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Nullable<global::System.Int32>).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_204_TreeViewNode() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TreeViewNode).TypeHandle);
    #pragma warning restore 414
    #pragma warning disable 414
    private void StaticInitializer_205_IList() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<Microsoft.UI.Xaml.Controls.TreeViewNode>).TypeHandle);
    #pragma warning restore 414

    private void VectorAdd_42_ObservableCollection(object instance, object item) => ((global::System.Collections.Generic.ICollection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>)instance).Add((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)(item));
    private void VectorAdd_43_Collection(object instance, object item) => ((global::System.Collections.Generic.ICollection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>)instance).Add((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)(item));
    private void VectorAdd_55_ObservableCollection(object instance, object item) => ((global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Style>)instance).Add((global::Microsoft.UI.Xaml.Style)(item));
    private void VectorAdd_56_Collection(object instance, object item) => ((global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Style>)instance).Add((global::Microsoft.UI.Xaml.Style)(item));
    private void MapAdd_71_XamlControlsResources(object instance, object key, object item) => ((global::System.Collections.Generic.IDictionary<object, object>)instance).Add((object)(key), (object)(item));
    private void VectorAdd_75_IObservableCollection(object instance, object item) => ((global::System.Collections.Generic.ICollection<global::Tortenex.CrmDesktop.Views.Interfaces.ITextRun>)instance).Add((global::Tortenex.CrmDesktop.Views.Interfaces.ITextRun)(item));
    private void VectorAdd_101_BehaviorCollection(object instance, object item) => ((global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.DependencyObject>)instance).Add((global::Microsoft.UI.Xaml.DependencyObject)(item));
    private void VectorAdd_106_ActionCollection(object instance, object item) => ((global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.DependencyObject>)instance).Add((global::Microsoft.UI.Xaml.DependencyObject)(item));
    private void VectorAdd_139_IList(object instance, object item) => ((global::System.Collections.Generic.ICollection<global::System.Object>)instance).Add((global::System.Object)(item));
    private void VectorAdd_205_IList(object instance, object item) => ((global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Controls.TreeViewNode>)instance).Add((global::Microsoft.UI.Xaml.Controls.TreeViewNode)(item));
    }
}

#pragma warning restore 1591
