#pragma warning disable 1591

namespace Tortenex.CrmDesktop.Views.Views_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> OtherProviders
        {
            get
            {
                if(_otherProviders == null)
                {
                    _otherProviders= new global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider>();
                    global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider p;
                    p = new global::Microsoft.UI.Xaml.XamlTypeInfo.XamlControlsXamlMetaDataProvider();
                    _otherProviders.Add(p);
                    p = new global::CommunityToolkit.WinUI.Controls.SizersRns.CommunityToolkit_WinUI_Controls_Sizers_XamlTypeInfo.XamlMetaDataProvider();
                    _otherProviders.Add(p);
                    p = new global::CommunityToolkit.WinUI.UI.Controls.CommunityToolkit_WinUI_UI_Controls_DataGrid_XamlTypeInfo.XamlMetaDataProvider();
                    _otherProviders.Add(p);
                    p = new global::Tortenex.CrmDesktop.DisplayFunctions.DisplayFunctions_XamlTypeInfo.XamlMetaDataProvider();
                    _otherProviders.Add(p);
                    p = new global::MelneDor.Common.MelneDor_Common_XamlTypeInfo.XamlMetaDataProvider();
                    _otherProviders.Add(p);
                    p = new global::WinUIEx.WinUIEx_XamlTypeInfo.XamlMetaDataProvider();
                    _otherProviders.Add(p);
                 }
                return _otherProviders;
            }
        }

        private global::Microsoft.UI.Xaml.Markup.IXamlType CheckOtherMetadataProvidersForName(string typeName)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType = null;
            global::Microsoft.UI.Xaml.Markup.IXamlType returnIfNoCtor = null;
            foreach(global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider prov in OtherProviders)
            {
                xamlType = prov.GetXamlType(typeName);
                if(xamlType != null)
                {
                    if (xamlType.IsConstructible)
                    {
                       return xamlType;
                    }
                    else
                    {
                        returnIfNoCtor = xamlType;
                    }
                }
            }
            return returnIfNoCtor;
        }

        private global::Microsoft.UI.Xaml.Markup.IXamlType CheckOtherMetadataProvidersForType(global::System.Type type)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType = null;
            global::Microsoft.UI.Xaml.Markup.IXamlType returnIfNoCtor = null;
            foreach(global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider prov in OtherProviders)
            {
                xamlType = prov.GetXamlType(type);
                if(xamlType != null)
                {
                    if (xamlType.IsConstructible)
                    {
                       return xamlType;
                    }
                    else
                    {
                        returnIfNoCtor = xamlType;
                    }
                }
            }
            return returnIfNoCtor;
        }

        private object get_0_ReactiveUserControl_BindingRoot(object instance)
        {
            return ((global::ReactiveUI.ReactiveUserControl<global::Tortenex.CrmDesktop.ViewModels.MediaLibrary.SlideListVM>)instance).BindingRoot;
        }

        private object get_1_ReactiveUserControl_ViewModel(object instance)
        {
            return ((global::ReactiveUI.ReactiveUserControl<global::Tortenex.CrmDesktop.ViewModels.MediaLibrary.SlideListVM>)instance).ViewModel;
        }

        private void set_1_ReactiveUserControl_ViewModel(object instance, object Value)
        {
            ((global::ReactiveUI.ReactiveUserControl<global::Tortenex.CrmDesktop.ViewModels.MediaLibrary.SlideListVM>)instance).ViewModel = (global::Tortenex.CrmDesktop.ViewModels.MediaLibrary.SlideListVM)Value;
        }

        private object get_2_ThumbnailConverter_RenderHeight(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Converters.ThumbnailConverter)instance).RenderHeight;
        }

        private void set_2_ThumbnailConverter_RenderHeight(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Converters.ThumbnailConverter)instance).RenderHeight = (int)Value;
        }

        private object get_3_ItemsView_ItemsSource(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).ItemsSource;
        }

        private void set_3_ItemsView_ItemsSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).ItemsSource = Value;
        }

        private object get_4_ItemsView_Layout(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).Layout;
        }

        private void set_4_ItemsView_Layout(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).Layout = (global::Microsoft.UI.Xaml.Controls.Layout)Value;
        }

        private object get_5_ItemsView_ItemTemplate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).ItemTemplate;
        }

        private void set_5_ItemsView_ItemTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).ItemTemplate = (global::Microsoft.UI.Xaml.IElementFactory)Value;
        }

        private object get_6_ItemsView_CurrentItemIndex(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).CurrentItemIndex;
        }

        private object get_7_ItemsView_IsItemInvokedEnabled(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).IsItemInvokedEnabled;
        }

        private void set_7_ItemsView_IsItemInvokedEnabled(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).IsItemInvokedEnabled = (bool)Value;
        }

        private object get_8_ItemsView_ItemTransitionProvider(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).ItemTransitionProvider;
        }

        private void set_8_ItemsView_ItemTransitionProvider(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).ItemTransitionProvider = (global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider)Value;
        }

        private object get_9_ItemsView_ScrollView(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).ScrollView;
        }

        private object get_10_ScrollView_Content(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ScrollView)instance).Content;
        }

        private void set_10_ScrollView_Content(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ScrollView)instance).Content = (global::Microsoft.UI.Xaml.UIElement)Value;
        }

        private object get_11_ItemsView_SelectedItem(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).SelectedItem;
        }

        private object get_12_ItemsView_SelectedItems(object instance)
        {
            return (global::System.Collections.Generic.IReadOnlyList<object>)((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).SelectedItems;
        }

        private object get_13_ItemsView_SelectionMode(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).SelectionMode;
        }

        private void set_13_ItemsView_SelectionMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).SelectionMode = (global::Microsoft.UI.Xaml.Controls.ItemsViewSelectionMode)Value;
        }

        private object get_14_ItemsView_VerticalScrollController(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).VerticalScrollController;
        }

        private void set_14_ItemsView_VerticalScrollController(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsView)instance).VerticalScrollController = (global::Microsoft.UI.Xaml.Controls.Primitives.IScrollController)Value;
        }

        private object get_15_ItemContainer_Child(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemContainer)instance).Child;
        }

        private void set_15_ItemContainer_Child(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemContainer)instance).Child = (global::Microsoft.UI.Xaml.UIElement)Value;
        }

        private object get_16_ItemContainer_IsSelected(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemContainer)instance).IsSelected;
        }

        private void set_16_ItemContainer_IsSelected(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemContainer)instance).IsSelected = (bool)Value;
        }

        private object get_17_UniformGridLayout_ItemsStretch(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).ItemsStretch;
        }

        private void set_17_UniformGridLayout_ItemsStretch(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).ItemsStretch = (global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch)Value;
        }

        private object get_18_UniformGridLayout_MinItemWidth(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).MinItemWidth;
        }

        private void set_18_UniformGridLayout_MinItemWidth(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).MinItemWidth = (double)Value;
        }

        private object get_19_UniformGridLayout_MinColumnSpacing(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).MinColumnSpacing;
        }

        private void set_19_UniformGridLayout_MinColumnSpacing(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).MinColumnSpacing = (double)Value;
        }

        private object get_20_UniformGridLayout_MinRowSpacing(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).MinRowSpacing;
        }

        private void set_20_UniformGridLayout_MinRowSpacing(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).MinRowSpacing = (double)Value;
        }

        private object get_21_UniformGridLayout_ItemsJustification(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).ItemsJustification;
        }

        private void set_21_UniformGridLayout_ItemsJustification(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).ItemsJustification = (global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification)Value;
        }

        private object get_22_UniformGridLayout_MaximumRowsOrColumns(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).MaximumRowsOrColumns;
        }

        private void set_22_UniformGridLayout_MaximumRowsOrColumns(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).MaximumRowsOrColumns = (int)Value;
        }

        private object get_23_UniformGridLayout_MinItemHeight(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).MinItemHeight;
        }

        private void set_23_UniformGridLayout_MinItemHeight(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).MinItemHeight = (double)Value;
        }

        private object get_24_UniformGridLayout_Orientation(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).Orientation;
        }

        private void set_24_UniformGridLayout_Orientation(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.UniformGridLayout)instance).Orientation = (global::Microsoft.UI.Xaml.Controls.Orientation)Value;
        }

        private object get_25_Layout_IndexBasedLayoutOrientation(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Layout)instance).IndexBasedLayoutOrientation;
        }

        private object get_26_ProgressRing_IsActive(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsActive;
        }

        private void set_26_ProgressRing_IsActive(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsActive = (bool)Value;
        }

        private object get_27_ProgressRing_IsIndeterminate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsIndeterminate;
        }

        private void set_27_ProgressRing_IsIndeterminate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsIndeterminate = (bool)Value;
        }

        private object get_28_ProgressRing_Maximum(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Maximum;
        }

        private void set_28_ProgressRing_Maximum(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Maximum = (double)Value;
        }

        private object get_29_ProgressRing_Minimum(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Minimum;
        }

        private void set_29_ProgressRing_Minimum(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Minimum = (double)Value;
        }

        private object get_30_ProgressRing_TemplateSettings(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).TemplateSettings;
        }

        private object get_31_ProgressRing_Value(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Value;
        }

        private void set_31_ProgressRing_Value(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Value = (double)Value;
        }

        private object get_32_DataGrid_HorizontalScrollBarVisibility(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).HorizontalScrollBarVisibility;
        }

        private void set_32_DataGrid_HorizontalScrollBarVisibility(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).HorizontalScrollBarVisibility = (global::Microsoft.UI.Xaml.Controls.ScrollBarVisibility)Value;
        }

        private object get_33_DataGrid_VerticalScrollBarVisibility(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).VerticalScrollBarVisibility;
        }

        private void set_33_DataGrid_VerticalScrollBarVisibility(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).VerticalScrollBarVisibility = (global::Microsoft.UI.Xaml.Controls.ScrollBarVisibility)Value;
        }

        private object get_34_DataGrid_AlternatingRowBackground(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).AlternatingRowBackground;
        }

        private void set_34_DataGrid_AlternatingRowBackground(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).AlternatingRowBackground = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_35_DataGrid_AreRowDetailsFrozen(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).AreRowDetailsFrozen;
        }

        private void set_35_DataGrid_AreRowDetailsFrozen(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).AreRowDetailsFrozen = (bool)Value;
        }

        private object get_36_DataGrid_AreRowGroupHeadersFrozen(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).AreRowGroupHeadersFrozen;
        }

        private void set_36_DataGrid_AreRowGroupHeadersFrozen(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).AreRowGroupHeadersFrozen = (bool)Value;
        }

        private object get_37_DataGrid_AutoGenerateColumns(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).AutoGenerateColumns;
        }

        private void set_37_DataGrid_AutoGenerateColumns(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).AutoGenerateColumns = (bool)Value;
        }

        private object get_38_DataGrid_CanUserSortColumns(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).CanUserSortColumns;
        }

        private void set_38_DataGrid_CanUserSortColumns(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).CanUserSortColumns = (bool)Value;
        }

        private object get_39_DataGrid_CanUserReorderColumns(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).CanUserReorderColumns;
        }

        private void set_39_DataGrid_CanUserReorderColumns(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).CanUserReorderColumns = (bool)Value;
        }

        private object get_40_DataGrid_CanUserResizeColumns(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).CanUserResizeColumns;
        }

        private void set_40_DataGrid_CanUserResizeColumns(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).CanUserResizeColumns = (bool)Value;
        }

        private object get_41_DataGrid_ColumnHeaderHeight(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).ColumnHeaderHeight;
        }

        private void set_41_DataGrid_ColumnHeaderHeight(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).ColumnHeaderHeight = (double)Value;
        }

        private object get_42_DataGrid_FrozenColumnCount(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).FrozenColumnCount;
        }

        private void set_42_DataGrid_FrozenColumnCount(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).FrozenColumnCount = (int)Value;
        }

        private object get_43_DataGrid_GridLinesVisibility(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).GridLinesVisibility;
        }

        private void set_43_DataGrid_GridLinesVisibility(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).GridLinesVisibility = (global::CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility)Value;
        }

        private object get_44_DataGrid_HeadersVisibility(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).HeadersVisibility;
        }

        private void set_44_DataGrid_HeadersVisibility(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).HeadersVisibility = (global::CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility)Value;
        }

        private object get_45_DataGrid_IsReadOnly(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).IsReadOnly;
        }

        private void set_45_DataGrid_IsReadOnly(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).IsReadOnly = (bool)Value;
        }

        private object get_46_DataGrid_SelectionMode(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).SelectionMode;
        }

        private void set_46_DataGrid_SelectionMode(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).SelectionMode = (global::CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode)Value;
        }

        private object get_47_DataGrid_ColumnHeaderStyle(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).ColumnHeaderStyle;
        }

        private void set_47_DataGrid_ColumnHeaderStyle(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).ColumnHeaderStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }

        private object get_48_DataGrid_ItemsSource(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).ItemsSource;
        }

        private void set_48_DataGrid_ItemsSource(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).ItemsSource = (global::System.Collections.IEnumerable)Value;
        }

        private object get_49_DataGrid_SelectedItem(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).SelectedItem;
        }

        private void set_49_DataGrid_SelectedItem(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).SelectedItem = Value;
        }

        private object get_50_DataGrid_RowHeight(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowHeight;
        }

        private void set_50_DataGrid_RowHeight(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowHeight = (double)Value;
        }

        private object get_51_DataGrid_Columns(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).Columns;
        }

        private object get_52_DataGridColumn_ActualWidth(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).ActualWidth;
        }

        private object get_53_DataGridColumn_CanUserReorder(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).CanUserReorder;
        }

        private void set_53_DataGridColumn_CanUserReorder(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).CanUserReorder = (bool)Value;
        }

        private object get_54_DataGridColumn_CanUserResize(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).CanUserResize;
        }

        private void set_54_DataGridColumn_CanUserResize(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).CanUserResize = (bool)Value;
        }

        private object get_55_DataGridColumn_CanUserSort(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).CanUserSort;
        }

        private void set_55_DataGridColumn_CanUserSort(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).CanUserSort = (bool)Value;
        }

        private object get_56_DataGridColumn_CellStyle(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).CellStyle;
        }

        private void set_56_DataGridColumn_CellStyle(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).CellStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }

        private object get_57_DataGridColumn_ClipboardContentBinding(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).ClipboardContentBinding;
        }

        private void set_57_DataGridColumn_ClipboardContentBinding(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).ClipboardContentBinding = (global::Microsoft.UI.Xaml.Data.Binding)Value;
        }

        private object get_58_DataGridColumn_DisplayIndex(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).DisplayIndex;
        }

        private void set_58_DataGridColumn_DisplayIndex(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).DisplayIndex = (int)Value;
        }

        private object get_59_DataGridColumn_DragIndicatorStyle(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).DragIndicatorStyle;
        }

        private void set_59_DataGridColumn_DragIndicatorStyle(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).DragIndicatorStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }

        private object get_60_DataGridColumn_HeaderStyle(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).HeaderStyle;
        }

        private void set_60_DataGridColumn_HeaderStyle(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).HeaderStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }

        private object get_61_DataGridColumn_Header(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).Header;
        }

        private void set_61_DataGridColumn_Header(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).Header = (object)Value;
        }

        private object get_62_DataGridColumn_IsAutoGenerated(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).IsAutoGenerated;
        }

        private object get_63_DataGridColumn_IsFrozen(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).IsFrozen;
        }

        private object get_64_DataGridColumn_IsReadOnly(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).IsReadOnly;
        }

        private void set_64_DataGridColumn_IsReadOnly(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).IsReadOnly = (bool)Value;
        }

        private object get_65_DataGridColumn_MaxWidth(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).MaxWidth;
        }

        private void set_65_DataGridColumn_MaxWidth(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).MaxWidth = (double)Value;
        }

        private object get_66_DataGridColumn_MinWidth(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).MinWidth;
        }

        private void set_66_DataGridColumn_MinWidth(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).MinWidth = (double)Value;
        }

        private object get_67_DataGridColumn_SortDirection(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).SortDirection;
        }

        private void set_67_DataGridColumn_SortDirection(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).SortDirection = (global::CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection?)Value;
        }

        private object get_68_DataGridColumn_Tag(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).Tag;
        }

        private void set_68_DataGridColumn_Tag(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).Tag = (object)Value;
        }

        private object get_69_DataGridColumn_Visibility(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).Visibility;
        }

        private void set_69_DataGridColumn_Visibility(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).Visibility = (global::Microsoft.UI.Xaml.Visibility)Value;
        }

        private object get_70_DataGridColumn_Width(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).Width;
        }

        private void set_70_DataGridColumn_Width(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).Width = (global::CommunityToolkit.WinUI.UI.Controls.DataGridLength)Value;
        }

        private object get_71_DataGrid_AlternatingRowForeground(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).AlternatingRowForeground;
        }

        private void set_71_DataGrid_AlternatingRowForeground(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).AlternatingRowForeground = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }

        private object get_72_DataGrid_CellStyle(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).CellStyle;
        }

        private void set_72_DataGrid_CellStyle(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).CellStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }

        private object get_73_DataGrid_ClipboardCopyMode(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).ClipboardCopyMode;
        }

        private void set_73_DataGrid_ClipboardCopyMode(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).ClipboardCopyMode = (global::CommunityToolkit.WinUI.UI.Controls.DataGridClipboardCopyMode)Value;
        }

        private object get_74_DataGrid_ColumnWidth(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).ColumnWidth;
        }

        private void set_74_DataGrid_ColumnWidth(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).ColumnWidth = (global::CommunityToolkit.WinUI.UI.Controls.DataGridLength)Value;
        }

        private object get_75_DataGrid_DataFetchSize(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).DataFetchSize;
        }

        private void set_75_DataGrid_DataFetchSize(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).DataFetchSize = (double)Value;
        }

        private object get_76_DataGrid_DragIndicatorStyle(object instance)
        {
            return ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).DragIndicatorStyle;
        }

        private void set_76_DataGrid_DragIndicatorStyle(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).DragIndicatorStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }

    }
}
#pragma warning restore 1591
