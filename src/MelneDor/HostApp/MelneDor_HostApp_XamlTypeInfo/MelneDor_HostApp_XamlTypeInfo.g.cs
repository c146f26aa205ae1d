#pragma warning disable 1591

namespace MelneDor.HostApp.MelneDor_HostApp_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private void StaticInitializer_219_EventTriggerBehavior()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.EventTriggerBehavior).TypeHandle);
        }

        private void StaticInitializer_220_Trigger()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.Trigger).TypeHandle);
        }

        private void StaticInitializer_221_Behavior()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.Behavior).TypeHandle);
        }

        private void StaticInitializer_222_ActionCollection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.ActionCollection).TypeHandle);
        }

        private void StaticInitializer_223_InvokeCommandAction()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.InvokeCommandAction).TypeHandle);
        }

        private void StaticInitializer_225_ItemsView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ItemsView).TypeHandle);
        }

        private void StaticInitializer_227_ItemsViewSelectionMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ItemsViewSelectionMode).TypeHandle);
        }

        private void StaticInitializer_228_ScrollView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ScrollView).TypeHandle);
        }

        private void StaticInitializer_229_IReadOnlyList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IReadOnlyList<object>).TypeHandle);
        }

        private void StaticInitializer_230_IScrollController()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.Primitives.IScrollController).TypeHandle);
        }

        private void StaticInitializer_231_DataGrid()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGrid).TypeHandle);
        }

        private void StaticInitializer_233_DataGridGridLinesVisibility()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility).TypeHandle);
        }

        private void StaticInitializer_234_DataGridHeadersVisibility()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility).TypeHandle);
        }

        private void StaticInitializer_235_DataGridSelectionMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode).TypeHandle);
        }

        private void StaticInitializer_236_ObservableCollection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>).TypeHandle);
        }

        private void StaticInitializer_237_Collection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>).TypeHandle);
        }

        private void StaticInitializer_238_DataGridColumn()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn).TypeHandle);
        }

        private void StaticInitializer_240_Nullable()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Nullable<global::CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection>).TypeHandle);
        }

        private void StaticInitializer_241_DataGridSortDirection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection).TypeHandle);
        }

        private void StaticInitializer_242_DataGridLength()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridLength).TypeHandle);
        }

        private void StaticInitializer_243_DataGridClipboardCopyMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridClipboardCopyMode).TypeHandle);
        }

        private void StaticInitializer_245_IEnumerable()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.IEnumerable).TypeHandle);
        }

        private void StaticInitializer_246_DataGridRowDetailsVisibilityMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridRowDetailsVisibilityMode).TypeHandle);
        }

        private void StaticInitializer_247_ObservableCollection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::Microsoft.UI.Xaml.Style>).TypeHandle);
        }

        private void StaticInitializer_248_Collection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::Microsoft.UI.Xaml.Style>).TypeHandle);
        }

        private void StaticInitializer_249_IList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.IList).TypeHandle);
        }

        private void StaticInitializer_250_DataGridTemplateColumn()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridTemplateColumn).TypeHandle);
        }

        private void StaticInitializer_251_DataGridColumnHeader()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.Primitives.DataGridColumnHeader).TypeHandle);
        }

        private void StaticInitializer_252_UpdateTimeToImageConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Converters.UpdateTimeToImageConverter).TypeHandle);
        }

        private void StaticInitializer_253_UpdateTimeToTextColorConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Converters.UpdateTimeToTextColorConverter).TypeHandle);
        }

        private void StaticInitializer_254_NavigationItemTemplateSelector()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SeltaVo.ViewModel.NavigationItemTemplateSelector).TypeHandle);
        }

        private void StaticInitializer_255_InfoBadgeTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBadgeTemplateSettings).TypeHandle);
        }

        private void StaticInitializer_256_NavigationViewEx()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.NavigationViewEx).TypeHandle);
        }

        private void StaticInitializer_257_CreateLabelControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.Labels.CreateLabelControl).TypeHandle);
        }

        private void StaticInitializer_258_AddLabelsControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.Labels.AddLabelsControl).TypeHandle);
        }

        private void StaticInitializer_259_AddLabelsControlBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.Labels.AddLabelsControlBase).TypeHandle);
        }

        private void StaticInitializer_260_ReactiveUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ReactiveUI.ReactiveUserControl<global::Tortenex.CrmDesktop.ViewModels.Controls.Labels.AddLabelVM>).TypeHandle);
        }

        private void StaticInitializer_261_AddLabelVM()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.ViewModels.Controls.Labels.AddLabelVM).TypeHandle);
        }

        private void StaticInitializer_262_AppSettingsControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.Views.Controls.AppSettingsControl).TypeHandle);
        }

        private void StaticInitializer_263_MediaLibraryWindow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MelneDor.HostApp.Presentation.Views.MediaLibraryWindow).TypeHandle);
        }

        private void StaticInitializer_264_MS365SignInViewBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MelneDor.HostApp.Presentation.Views.MS365SignInViewBase).TypeHandle);
        }

        private void StaticInitializer_265_ReactiveUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ReactiveUI.ReactiveUserControl<global::Tortenex.CrmDesktop.ViewModels.Core.MS365SignInVM>).TypeHandle);
        }

        private void StaticInitializer_266_MS365SignInVM()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.ViewModels.Core.MS365SignInVM).TypeHandle);
        }

        private void StaticInitializer_267_BoolToVisibilityInvertConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MelneDor.HostApp.Presentation.Converters.BoolToVisibilityInvertConverter).TypeHandle);
        }

        private void StaticInitializer_268_MS365SignInView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MelneDor.HostApp.Presentation.Views.MS365SignInView).TypeHandle);
        }

        private void StaticInitializer_269_MSAuthResult()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MelneDor.HostApp.Presentation.Views.MSAuthResult).TypeHandle);
        }

        private void StaticInitializer_271_MSSignInModal()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MelneDor.HostApp.Presentation.Views.MSSignInModal).TypeHandle);
        }

        private void StaticInitializer_272_RemoteMeetingView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MelneDor.HostApp.Presentation.Views.RemoteMeetingView).TypeHandle);
        }

        private void StaticInitializer_273_ScreenshotWindowCaptureView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MelneDor.HostApp.Presentation.Views.ScreenshotWindowCaptureView).TypeHandle);
        }

        private void StaticInitializer_274_VaultSelectionView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MelneDor.HostApp.Presentation.Views.VaultSelectionView).TypeHandle);
        }

        private void StaticInitializer_275_VaultSelectionViewBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MelneDor.HostApp.Presentation.Views.VaultSelectionViewBase).TypeHandle);
        }

        private void StaticInitializer_276_ReactiveUserControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ReactiveUI.ReactiveUserControl<global::Tortenex.CrmDesktop.ViewModels.Core.VaultSelectionVM>).TypeHandle);
        }

        private void StaticInitializer_277_VaultSelectionVM()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Tortenex.CrmDesktop.ViewModels.Core.VaultSelectionVM).TypeHandle);
        }

        private void StaticInitializer_278_DataTriggerBehavior()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.DataTriggerBehavior).TypeHandle);
        }

        private void StaticInitializer_279_ComparisonConditionType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.ComparisonConditionType).TypeHandle);
        }

        private void StaticInitializer_280_ChangePropertyAction()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Xaml.Interactivity.ChangePropertyAction).TypeHandle);
        }

        void MapAdd_56_XamlControlsResources(object instance, object key , object item)
        {
           global::System.Collections.Generic.IDictionary<object, object> collection = (global::System.Collections.Generic.IDictionary<object, object>)instance;
           object newKey = (object)key;
           object newItem = (object)item;
collection.Add(newKey, newItem);
        }

        void VectorAdd_119_MarkdownDocument(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::Markdig.Syntax.Block>)instance;
            var newItem = (global::Markdig.Syntax.Block)item;
collection.Add(newItem);
        }

        void VectorAdd_120_ContainerBlock(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::Markdig.Syntax.Block>)instance;
            var newItem = (global::Markdig.Syntax.Block)item;
collection.Add(newItem);
        }

        void VectorAdd_127_List(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::Markdig.Helpers.StringSlice>)instance;
            var newItem = (global::Markdig.Helpers.StringSlice)item;
collection.Add(newItem);
        }

        void VectorAdd_149_IList(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<object>)instance;
            var newItem = (object)item;
collection.Add(newItem);
        }

        void VectorAdd_152_IList(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Controls.SelectorBarItem>)instance;
            var newItem = (global::Microsoft.UI.Xaml.Controls.SelectorBarItem)item;
collection.Add(newItem);
        }

        void VectorAdd_174_IList(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Controls.TreeViewNode>)instance;
            var newItem = (global::Microsoft.UI.Xaml.Controls.TreeViewNode)item;
collection.Add(newItem);
        }

        void VectorAdd_207_IObservableCollection(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::Tortenex.CrmDesktop.Views.Interfaces.ITextRun>)instance;
            var newItem = (global::Tortenex.CrmDesktop.Views.Interfaces.ITextRun)item;
collection.Add(newItem);
        }

        void VectorAdd_217_BehaviorCollection(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.DependencyObject>)instance;
            var newItem = (global::Microsoft.UI.Xaml.DependencyObject)item;
collection.Add(newItem);
        }

        void VectorAdd_222_ActionCollection(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.DependencyObject>)instance;
            var newItem = (global::Microsoft.UI.Xaml.DependencyObject)item;
collection.Add(newItem);
        }

        void VectorAdd_236_ObservableCollection(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>)instance;
            var newItem = (global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)item;
collection.Add(newItem);
        }

        void VectorAdd_237_Collection(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>)instance;
            var newItem = (global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)item;
collection.Add(newItem);
        }

        void VectorAdd_247_ObservableCollection(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Style>)instance;
            var newItem = (global::Microsoft.UI.Xaml.Style)item;
collection.Add(newItem);
        }

        void VectorAdd_248_Collection(object instance, object item)
        {
            var collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Style>)instance;
            var newItem = (global::Microsoft.UI.Xaml.Style)item;
collection.Add(newItem);
        }
    }
}
