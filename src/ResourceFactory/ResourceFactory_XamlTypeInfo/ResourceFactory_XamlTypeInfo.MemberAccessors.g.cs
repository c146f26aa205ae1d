namespace ResourceFactory.ResourceFactory_XamlTypeInfo
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2609")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal partial class XamlTypeInfoProvider
    {
        private global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> _otherProviders;
        private global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> OtherProviders
        {
            get
            {
                if(_otherProviders is not null)
                {
                    return _otherProviders;
                }
                _otherProviders = new ()
                {
                    new Microsoft.UI.Xaml.XamlTypeInfo.XamlControlsXamlMetaDataProvider(),
                    new global::CommunityToolkit.WinUI.Controls.SizersRns.CommunityToolkit_WinUI_Controls_Sizers_XamlTypeInfo.XamlMetaDataProvider(),
                    new global::CommunityToolkit.WinUI.UI.Controls.CommunityToolkit_WinUI_UI_Controls_DataGrid_XamlTypeInfo.XamlMetaDataProvider(),
                    new global::CRMDesktopResources.CRMDesktopResources_XamlTypeInfo.XamlMetaDataProvider(),
                    new global::Tortenex.CrmDesktop.DisplayFunctions.DisplayFunctions_XamlTypeInfo.XamlMetaDataProvider(),
                    new global::Tortenex.CrmDesktop.Views.Views_XamlTypeInfo.XamlMetaDataProvider(),
                    new global::MelneDor.Common.MelneDor_Common_XamlTypeInfo.XamlMetaDataProvider(),
                    new global::SeltaVo.VelreVo_XamlTypeInfo.XamlMetaDataProvider(),
                    new global::WinUIEx.WinUIEx_XamlTypeInfo.XamlMetaDataProvider(),
                };
                return _otherProviders;
            }
        }
        private global::Microsoft.UI.Xaml.Markup.IXamlType CheckOtherMetadataProvidersForName(string typeName)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType = null;
            global::Microsoft.UI.Xaml.Markup.IXamlType itemType = null;
            for(int i = 0; i < OtherProviders.Count; i++)
            {
                xamlType = OtherProviders[i].GetXamlType(typeName);
                if(xamlType is not null)
                {
                    if(xamlType.IsConstructible)
                    {
                        return xamlType;
                    }
                    itemType = xamlType;
                }
            }
            return itemType;
        }
        private global::Microsoft.UI.Xaml.Markup.IXamlType CheckOtherMetadataProvidersForType(global::System.Type type)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType = null;
            global::Microsoft.UI.Xaml.Markup.IXamlType itemType = null;
            for(int i = 0; i < OtherProviders.Count; i++)
            {
                xamlType = OtherProviders[i].GetXamlType(type);
                if(xamlType is not null)
                {
                    if(xamlType.IsConstructible)
                    {
                        return xamlType;
                    }
                    itemType = xamlType;
                }
            }
            return itemType;
        }

        // Get accessor for Tortenex.CrmDesktop.Views.Converters.ColorSetOpacityExtension.Color
        static private object get_0_ColorSetOpacityExtension_Color(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Converters.ColorSetOpacityExtension)instance).Color;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Converters.ColorSetOpacityExtension.Color
        static private void set_0_ColorSetOpacityExtension_Color(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Converters.ColorSetOpacityExtension)instance).Color = (string)Value;
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Converters.ColorSetOpacityExtension.Opacity
        static private object get_1_ColorSetOpacityExtension_Opacity(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Converters.ColorSetOpacityExtension)instance).Opacity;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Converters.ColorSetOpacityExtension.Opacity
        static private void set_1_ColorSetOpacityExtension_Opacity(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Converters.ColorSetOpacityExtension)instance).Opacity = (string)(Value);
        }
        // Get accessor for Windows.UI.Color.A
        static private object get_2_Color_A(object instance)
        {
            return ((global::Windows.UI.Color)instance).A;
        }
        // Set accessor for Windows.UI.Color.A
        static private void set_2_Color_A(object instance, object Value)
        {
            var instanceAsT = ((global::Windows.UI.Color)instance);
            instanceAsT.A = (byte)(Value);
        }
        // Get accessor for Windows.UI.Color.R
        static private object get_3_Color_R(object instance)
        {
            return ((global::Windows.UI.Color)instance).R;
        }
        // Set accessor for Windows.UI.Color.R
        static private void set_3_Color_R(object instance, object Value)
        {
            var instanceAsT = ((global::Windows.UI.Color)instance);
            instanceAsT.R = (byte)(Value);
        }
        // Get accessor for Windows.UI.Color.G
        static private object get_4_Color_G(object instance)
        {
            return ((global::Windows.UI.Color)instance).G;
        }
        // Set accessor for Windows.UI.Color.G
        static private void set_4_Color_G(object instance, object Value)
        {
            var instanceAsT = ((global::Windows.UI.Color)instance);
            instanceAsT.G = (byte)(Value);
        }
        // Get accessor for Windows.UI.Color.B
        static private object get_5_Color_B(object instance)
        {
            return ((global::Windows.UI.Color)instance).B;
        }
        // Set accessor for Windows.UI.Color.B
        static private void set_5_Color_B(object instance, object Value)
        {
            var instanceAsT = ((global::Windows.UI.Color)instance);
            instanceAsT.B = (byte)(Value);
        }
        // Get accessor for SeltaVo.View.Controls.TopMenuRadioButton.CornerRadius
        static private object get_6_TopMenuRadioButton_CornerRadius(object instance)
        {
            return ((global::SeltaVo.View.Controls.TopMenuRadioButton)instance).CornerRadius;
        }
        // Set accessor for SeltaVo.View.Controls.TopMenuRadioButton.CornerRadius
        static private void set_6_TopMenuRadioButton_CornerRadius(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.TopMenuRadioButton)instance).CornerRadius = (global::Microsoft.UI.Xaml.CornerRadius)Value;
        }
        // Get accessor for SeltaVo.View.Controls.TortenexListView.AlternateBackground
        static private object get_7_TortenexListView_AlternateBackground(object instance)
        {
            return ((global::SeltaVo.View.Controls.TortenexListView)instance).AlternateBackground;
        }
        // Set accessor for SeltaVo.View.Controls.TortenexListView.AlternateBackground
        static private void set_7_TortenexListView_AlternateBackground(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.TortenexListView)instance).AlternateBackground = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }
        // Get accessor for SeltaVo.View.Controls.TortenexListView.PrimaryBackground
        static private object get_8_TortenexListView_PrimaryBackground(object instance)
        {
            return ((global::SeltaVo.View.Controls.TortenexListView)instance).PrimaryBackground;
        }
        // Set accessor for SeltaVo.View.Controls.TortenexListView.PrimaryBackground
        static private void set_8_TortenexListView_PrimaryBackground(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.TortenexListView)instance).PrimaryBackground = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }
        // Get accessor for SeltaVo.View.Controls.TortenexListView.TopLeftContent
        static private object get_9_TortenexListView_TopLeftContent(object instance)
        {
            return ((global::SeltaVo.View.Controls.TortenexListView)instance).TopLeftContent;
        }
        // Set accessor for SeltaVo.View.Controls.TortenexListView.TopLeftContent
        static private void set_9_TortenexListView_TopLeftContent(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.TortenexListView)instance).TopLeftContent = (object)Value;
        }
        // Get accessor for SeltaVo.View.Controls.TortenexListView.TopContent
        static private object get_10_TortenexListView_TopContent(object instance)
        {
            return ((global::SeltaVo.View.Controls.TortenexListView)instance).TopContent;
        }
        // Set accessor for SeltaVo.View.Controls.TortenexListView.TopContent
        static private void set_10_TortenexListView_TopContent(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.TortenexListView)instance).TopContent = (object)Value;
        }
        // Get accessor for SeltaVo.View.Controls.TortenexListView.LeftColumnTemplate
        static private object get_11_TortenexListView_LeftColumnTemplate(object instance)
        {
            return ((global::SeltaVo.View.Controls.TortenexListView)instance).LeftColumnTemplate;
        }
        // Set accessor for SeltaVo.View.Controls.TortenexListView.LeftColumnTemplate
        static private void set_11_TortenexListView_LeftColumnTemplate(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.TortenexListView)instance).LeftColumnTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        // Get accessor for SeltaVo.View.Controls.TortenexListView.LeftColumnTemplateSelector
        static private object get_12_TortenexListView_LeftColumnTemplateSelector(object instance)
        {
            return ((global::SeltaVo.View.Controls.TortenexListView)instance).LeftColumnTemplateSelector;
        }
        // Set accessor for SeltaVo.View.Controls.TortenexListView.LeftColumnTemplateSelector
        static private void set_12_TortenexListView_LeftColumnTemplateSelector(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.TortenexListView)instance).LeftColumnTemplateSelector = (global::Microsoft.UI.Xaml.Controls.DataTemplateSelector)Value;
        }
        // Get accessor for SeltaVo.View.Controls.TortenexListView.UseAlternateColor
        static private object get_13_TortenexListView_UseAlternateColor(object instance)
        {
            return ((global::SeltaVo.View.Controls.TortenexListView)instance).UseAlternateColor;
        }
        // Set accessor for SeltaVo.View.Controls.TortenexListView.UseAlternateColor
        static private void set_13_TortenexListView_UseAlternateColor(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.TortenexListView)instance).UseAlternateColor = (bool)Value;
        }
        // Get accessor for SeltaVo.View.Controls.TortenexListView.IsFixedColumnSetup
        static private object get_14_TortenexListView_IsFixedColumnSetup(object instance)
        {
            return ((global::SeltaVo.View.Controls.TortenexListView)instance).IsFixedColumnSetup;
        }
        // Get accessor for SeltaVo.View.Controls.TortenexListView.NoLines
        static private object get_15_TortenexListView_NoLines(object instance)
        {
            return ((global::SeltaVo.View.Controls.TortenexListView)instance).NoLines;
        }
        // Set accessor for SeltaVo.View.Controls.TortenexListView.NoLines
        static private void set_15_TortenexListView_NoLines(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.TortenexListView)instance).NoLines = (bool)Value;
        }
        // Get accessor for SeltaVo.View.Controls.TortenexListViewEx.BindableSelectedItems
        static private object get_16_TortenexListViewEx_BindableSelectedItems(object instance)
        {
            return ((global::SeltaVo.View.Controls.TortenexListViewEx)instance).BindableSelectedItems;
        }
        // Set accessor for SeltaVo.View.Controls.TortenexListViewEx.BindableSelectedItems
        static private void set_16_TortenexListViewEx_BindableSelectedItems(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.TortenexListViewEx)instance).BindableSelectedItems = (global::System.Collections.IList)Value;
        }
        // Get accessor for SeltaVo.View.Converter.GenericBooleanToValueConverter<Microsoft.UI.Xaml.Media.Brush>.TrueValue
        static private object get_17_GenericBooleanToValueConverter_TrueValue(object instance)
        {
            return ((global::SeltaVo.View.Converter.GenericBooleanToValueConverter<global::Microsoft.UI.Xaml.Media.Brush>)instance).TrueValue;
        }
        // Set accessor for SeltaVo.View.Converter.GenericBooleanToValueConverter<Microsoft.UI.Xaml.Media.Brush>.TrueValue
        static private void set_17_GenericBooleanToValueConverter_TrueValue(object instance, object Value)
        {
            ((global::SeltaVo.View.Converter.GenericBooleanToValueConverter<global::Microsoft.UI.Xaml.Media.Brush>)instance).TrueValue = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }
        // Get accessor for SeltaVo.View.Converter.GenericBooleanToValueConverter<Microsoft.UI.Xaml.Media.Brush>.FalseValue
        static private object get_18_GenericBooleanToValueConverter_FalseValue(object instance)
        {
            return ((global::SeltaVo.View.Converter.GenericBooleanToValueConverter<global::Microsoft.UI.Xaml.Media.Brush>)instance).FalseValue;
        }
        // Set accessor for SeltaVo.View.Converter.GenericBooleanToValueConverter<Microsoft.UI.Xaml.Media.Brush>.FalseValue
        static private void set_18_GenericBooleanToValueConverter_FalseValue(object instance, object Value)
        {
            ((global::SeltaVo.View.Converter.GenericBooleanToValueConverter<global::Microsoft.UI.Xaml.Media.Brush>)instance).FalseValue = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSIcon.DSIconType
        static private object get_19_DSIcon_DSIconType(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSIcon)instance).DSIconType;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSIcon.DSIconType
        static private void set_19_DSIcon_DSIconType(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSIcon)instance).DSIconType = (global::Tortenex.CrmDesktop.Common.Features.DSIconType)Value;
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSIcon.SecondaryBrush
        static private object get_20_DSIcon_SecondaryBrush(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSIcon)instance).SecondaryBrush;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSIcon.SecondaryBrush
        static private void set_20_DSIcon_SecondaryBrush(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSIcon)instance).SecondaryBrush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }
        // Get accessor for SeltaVo.View.Controls.ValidationErrorLine.ErrorText
        static private object get_21_ValidationErrorLine_ErrorText(object instance)
        {
            return ((global::SeltaVo.View.Controls.ValidationErrorLine)instance).ErrorText;
        }
        // Set accessor for SeltaVo.View.Controls.ValidationErrorLine.ErrorText
        static private void set_21_ValidationErrorLine_ErrorText(object instance, object Value)
        {
            ((global::SeltaVo.View.Controls.ValidationErrorLine)instance).ErrorText = (string)Value;
        }
        // Get accessor for Microsoft.UI.Xaml.Controls.AnimatedIcon.Source
        static private object get_22_AnimatedIcon_Source(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.AnimatedIcon)instance).Source;
        }
        // Set accessor for Microsoft.UI.Xaml.Controls.AnimatedIcon.Source
        static private void set_22_AnimatedIcon_Source(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.AnimatedIcon)instance).Source = (global::Microsoft.UI.Xaml.Controls.IAnimatedVisualSource2)Value;
        }
        // Get accessor for Microsoft.UI.Xaml.Controls.AnimatedIcon.FallbackIconSource
        static private object get_23_AnimatedIcon_FallbackIconSource(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.AnimatedIcon)instance).FallbackIconSource;
        }
        // Set accessor for Microsoft.UI.Xaml.Controls.AnimatedIcon.FallbackIconSource
        static private void set_23_AnimatedIcon_FallbackIconSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.AnimatedIcon)instance).FallbackIconSource = (global::Microsoft.UI.Xaml.Controls.IconSource)Value;
        }
        // Get accessor for Microsoft.UI.Xaml.Controls.AnimatedIcon.MirroredWhenRightToLeft
        static private object get_24_AnimatedIcon_MirroredWhenRightToLeft(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.AnimatedIcon)instance).MirroredWhenRightToLeft;
        }
        // Set accessor for Microsoft.UI.Xaml.Controls.AnimatedIcon.MirroredWhenRightToLeft
        static private void set_24_AnimatedIcon_MirroredWhenRightToLeft(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.AnimatedIcon)instance).MirroredWhenRightToLeft = (bool)Value;
        }
        // Get accessor for Microsoft.UI.Xaml.Controls.AnimatedIcon.State
        static private object get_25_AnimatedIcon_State(object instance)
        {
            return (global::Microsoft.UI.Xaml.Controls.AnimatedIcon.GetState((global::Microsoft.UI.Xaml.DependencyObject)instance));
        }
        // Set accessor for Microsoft.UI.Xaml.Controls.AnimatedIcon.State
        static private void set_25_AnimatedIcon_State(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.AnimatedIcon.SetState((global::Microsoft.UI.Xaml.DependencyObject)instance, (string)Value);
        }
        // Get accessor for Microsoft.UI.Xaml.Controls.AnimatedVisuals.AnimatedAcceptVisualSource.Markers
        static private object get_26_AnimatedAcceptVisualSource_Markers(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.AnimatedVisuals.AnimatedAcceptVisualSource)instance).Markers;
        }
        // Get accessor for Microsoft.UI.Xaml.Controls.AnimatedVisuals.AnimatedChevronDownSmallVisualSource.Markers
        static private object get_27_AnimatedChevronDownSmallVisualSource_Markers(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.AnimatedVisuals.AnimatedChevronDownSmallVisualSource)instance).Markers;
        }
        // Get accessor for Microsoft.UI.Xaml.CornerRadius.TopLeft
        static private object get_28_CornerRadius_TopLeft(object instance)
        {
            return ((global::Microsoft.UI.Xaml.CornerRadius)instance).TopLeft;
        }
        // Set accessor for Microsoft.UI.Xaml.CornerRadius.TopLeft
        static private void set_28_CornerRadius_TopLeft(object instance, object Value)
        {
            var instanceAsT = ((global::Microsoft.UI.Xaml.CornerRadius)instance);
            instanceAsT.TopLeft = (double)Value;
        }
        // Get accessor for Microsoft.UI.Xaml.CornerRadius.TopRight
        static private object get_29_CornerRadius_TopRight(object instance)
        {
            return ((global::Microsoft.UI.Xaml.CornerRadius)instance).TopRight;
        }
        // Set accessor for Microsoft.UI.Xaml.CornerRadius.TopRight
        static private void set_29_CornerRadius_TopRight(object instance, object Value)
        {
            var instanceAsT = ((global::Microsoft.UI.Xaml.CornerRadius)instance);
            instanceAsT.TopRight = (double)Value;
        }
        // Get accessor for Microsoft.UI.Xaml.CornerRadius.BottomRight
        static private object get_30_CornerRadius_BottomRight(object instance)
        {
            return ((global::Microsoft.UI.Xaml.CornerRadius)instance).BottomRight;
        }
        // Set accessor for Microsoft.UI.Xaml.CornerRadius.BottomRight
        static private void set_30_CornerRadius_BottomRight(object instance, object Value)
        {
            var instanceAsT = ((global::Microsoft.UI.Xaml.CornerRadius)instance);
            instanceAsT.BottomRight = (double)Value;
        }
        // Get accessor for Microsoft.UI.Xaml.CornerRadius.BottomLeft
        static private object get_31_CornerRadius_BottomLeft(object instance)
        {
            return ((global::Microsoft.UI.Xaml.CornerRadius)instance).BottomLeft;
        }
        // Set accessor for Microsoft.UI.Xaml.CornerRadius.BottomLeft
        static private void set_31_CornerRadius_BottomLeft(object instance, object Value)
        {
            var instanceAsT = ((global::Microsoft.UI.Xaml.CornerRadius)instance);
            instanceAsT.BottomLeft = (double)Value;
        }
        // Get accessor for Microsoft.UI.Xaml.Thickness.Left
        static private object get_32_Thickness_Left(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Thickness)instance).Left;
        }
        // Set accessor for Microsoft.UI.Xaml.Thickness.Left
        static private void set_32_Thickness_Left(object instance, object Value)
        {
            var instanceAsT = ((global::Microsoft.UI.Xaml.Thickness)instance);
            instanceAsT.Left = (double)Value;
        }
        // Get accessor for Microsoft.UI.Xaml.Thickness.Top
        static private object get_33_Thickness_Top(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Thickness)instance).Top;
        }
        // Set accessor for Microsoft.UI.Xaml.Thickness.Top
        static private void set_33_Thickness_Top(object instance, object Value)
        {
            var instanceAsT = ((global::Microsoft.UI.Xaml.Thickness)instance);
            instanceAsT.Top = (double)Value;
        }
        // Get accessor for Microsoft.UI.Xaml.Thickness.Right
        static private object get_34_Thickness_Right(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Thickness)instance).Right;
        }
        // Set accessor for Microsoft.UI.Xaml.Thickness.Right
        static private void set_34_Thickness_Right(object instance, object Value)
        {
            var instanceAsT = ((global::Microsoft.UI.Xaml.Thickness)instance);
            instanceAsT.Right = (double)Value;
        }
        // Get accessor for Microsoft.UI.Xaml.Thickness.Bottom
        static private object get_35_Thickness_Bottom(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Thickness)instance).Bottom;
        }
        // Set accessor for Microsoft.UI.Xaml.Thickness.Bottom
        static private void set_35_Thickness_Bottom(object instance, object Value)
        {
            var instanceAsT = ((global::Microsoft.UI.Xaml.Thickness)instance);
            instanceAsT.Bottom = (double)Value;
        }
        // Get accessor for Microsoft.UI.Xaml.Controls.CommandBarFlyout.PrimaryCommands
        static private object get_36_CommandBarFlyout_PrimaryCommands(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.CommandBarFlyout)instance).PrimaryCommands;
        }
        // Get accessor for Microsoft.UI.Xaml.Controls.CommandBarFlyout.AlwaysExpanded
        static private object get_37_CommandBarFlyout_AlwaysExpanded(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.CommandBarFlyout)instance).AlwaysExpanded;
        }
        // Set accessor for Microsoft.UI.Xaml.Controls.CommandBarFlyout.AlwaysExpanded
        static private void set_37_CommandBarFlyout_AlwaysExpanded(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.CommandBarFlyout)instance).AlwaysExpanded = (bool)Value;
        }
        // Get accessor for Microsoft.UI.Xaml.Controls.CommandBarFlyout.SecondaryCommands
        static private object get_38_CommandBarFlyout_SecondaryCommands(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.CommandBarFlyout)instance).SecondaryCommands;
        }
        // Get accessor for Microsoft.UI.Xaml.Controls.XamlControlsResources.UseCompactResources
        static private object get_39_XamlControlsResources_UseCompactResources(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance).UseCompactResources;
        }
        // Set accessor for Microsoft.UI.Xaml.Controls.XamlControlsResources.UseCompactResources
        static private void set_39_XamlControlsResources_UseCompactResources(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance).UseCompactResources = (bool)Value;
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.DSButtonStyle
        static private object get_40_DSButton_DSButtonStyle(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).DSButtonStyle;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.DSButtonStyle
        static private void set_40_DSButton_DSButtonStyle(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).DSButtonStyle = (global::Tortenex.CrmDesktop.Common.Features.DSButtonStyle)Value;
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.DSButtonType
        static private object get_41_DSButton_DSButtonType(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).DSButtonType;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.DSButtonType
        static private void set_41_DSButton_DSButtonType(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).DSButtonType = (global::Tortenex.CrmDesktop.Common.Features.DSButtonType)Value;
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.DSIconType
        static private object get_42_DSButton_DSIconType(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).DSIconType;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.DSIconType
        static private void set_42_DSButton_DSIconType(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).DSIconType = (global::Tortenex.CrmDesktop.Common.Features.DSIconType)Value;
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.TextBlockStyle
        static private object get_43_DSButton_TextBlockStyle(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).TextBlockStyle;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.TextBlockStyle
        static private void set_43_DSButton_TextBlockStyle(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).TextBlockStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.DSIconStyle
        static private object get_44_DSButton_DSIconStyle(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).DSIconStyle;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.DSIconStyle
        static private void set_44_DSButton_DSIconStyle(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).DSIconStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.LogoIconImageSource
        static private object get_45_DSButton_LogoIconImageSource(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).LogoIconImageSource;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.LogoIconImageSource
        static private void set_45_DSButton_LogoIconImageSource(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).LogoIconImageSource = (global::Microsoft.UI.Xaml.Media.ImageSource)Value;
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.LogoIconStyle
        static private object get_46_DSButton_LogoIconStyle(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).LogoIconStyle;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.LogoIconStyle
        static private void set_46_DSButton_LogoIconStyle(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).LogoIconStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.FontIconGlyph
        static private object get_47_DSButton_FontIconGlyph(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).FontIconGlyph;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.FontIconGlyph
        static private void set_47_DSButton_FontIconGlyph(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).FontIconGlyph = (string)Value;
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.FontIconType
        static private object get_48_DSButton_FontIconType(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).FontIconType;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.FontIconType
        static private void set_48_DSButton_FontIconType(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).FontIconType = (global::Tortenex.CrmDesktop.Common.Features.FontIconType)Value;
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.FontIconFamily
        static private object get_49_DSButton_FontIconFamily(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).FontIconFamily;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.FontIconFamily
        static private void set_49_DSButton_FontIconFamily(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).FontIconFamily = (global::Microsoft.UI.Xaml.Media.FontFamily)Value;
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.FontIconWeight
        static private object get_50_DSButton_FontIconWeight(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).FontIconWeight;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.FontIconWeight
        static private void set_50_DSButton_FontIconWeight(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).FontIconWeight = (global::Windows.UI.Text.FontWeight)Value;
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.FontIconSize
        static private object get_51_DSButton_FontIconSize(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).FontIconSize;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.FontIconSize
        static private void set_51_DSButton_FontIconSize(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).FontIconSize = (double)Value;
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.DSButtonChevronType
        static private object get_52_DSButton_DSButtonChevronType(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).DSButtonChevronType;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.DSButtonChevronType
        static private void set_52_DSButton_DSButtonChevronType(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).DSButtonChevronType = (global::Tortenex.CrmDesktop.Common.Features.DSButtonChevronType)Value;
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.ShowChevron
        static private object get_53_DSButton_ShowChevron(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).ShowChevron;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.ShowChevron
        static private void set_53_DSButton_ShowChevron(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).ShowChevron = (bool)Value;
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.Text
        static private object get_54_DSButton_Text(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).Text;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.Text
        static private void set_54_DSButton_Text(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).Text = (string)Value;
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.SecondaryContent
        static private object get_55_DSButton_SecondaryContent(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).SecondaryContent;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.SecondaryContent
        static private void set_55_DSButton_SecondaryContent(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).SecondaryContent = (object)Value;
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.BindableFlyoutIsOpen
        static private object get_56_DSButton_BindableFlyoutIsOpen(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).BindableFlyoutIsOpen;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton.BindableFlyoutIsOpen
        static private void set_56_DSButton_BindableFlyoutIsOpen(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSButton)instance).BindableFlyoutIsOpen = (bool)Value;
        }
        // Get accessor for CommunityToolkit.WinUI.Controls.UniformGrid.Columns
        static private object get_57_UniformGrid_Columns(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.UniformGrid)instance).Columns;
        }
        // Set accessor for CommunityToolkit.WinUI.Controls.UniformGrid.Columns
        static private void set_57_UniformGrid_Columns(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.UniformGrid)instance).Columns = (int)Value;
        }
        // Get accessor for CommunityToolkit.WinUI.Controls.UniformGrid.FirstColumn
        static private object get_58_UniformGrid_FirstColumn(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.UniformGrid)instance).FirstColumn;
        }
        // Set accessor for CommunityToolkit.WinUI.Controls.UniformGrid.FirstColumn
        static private void set_58_UniformGrid_FirstColumn(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.UniformGrid)instance).FirstColumn = (int)Value;
        }
        // Get accessor for CommunityToolkit.WinUI.Controls.UniformGrid.Orientation
        static private object get_59_UniformGrid_Orientation(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.UniformGrid)instance).Orientation;
        }
        // Set accessor for CommunityToolkit.WinUI.Controls.UniformGrid.Orientation
        static private void set_59_UniformGrid_Orientation(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.UniformGrid)instance).Orientation = (global::Microsoft.UI.Xaml.Controls.Orientation)Value;
        }
        // Get accessor for CommunityToolkit.WinUI.Controls.UniformGrid.Rows
        static private object get_60_UniformGrid_Rows(object instance)
        {
            return ((global::CommunityToolkit.WinUI.Controls.UniformGrid)instance).Rows;
        }
        // Set accessor for CommunityToolkit.WinUI.Controls.UniformGrid.Rows
        static private void set_60_UniformGrid_Rows(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Controls.UniformGrid)instance).Rows = (int)Value;
        }
        // Get accessor for CommunityToolkit.WinUI.Controls.UniformGrid.AutoLayout
        static private object get_61_UniformGrid_AutoLayout(object instance)
        {
            return (global::CommunityToolkit.WinUI.Controls.UniformGrid.GetAutoLayout((global::Microsoft.UI.Xaml.FrameworkElement)instance));
        }
        // Set accessor for CommunityToolkit.WinUI.Controls.UniformGrid.AutoLayout
        static private void set_61_UniformGrid_AutoLayout(object instance, object Value)
        {
            global::CommunityToolkit.WinUI.Controls.UniformGrid.SetAutoLayout((global::Microsoft.UI.Xaml.FrameworkElement)instance, (bool?)Value);
        }
        // Get accessor for SeltaVo.View.Converter.GenericBooleanToValueConverter<Microsoft.UI.Xaml.Thickness>.TrueValue
        static private object get_62_GenericBooleanToValueConverter_TrueValue(object instance)
        {
            return ((global::SeltaVo.View.Converter.GenericBooleanToValueConverter<global::Microsoft.UI.Xaml.Thickness>)instance).TrueValue;
        }
        // Set accessor for SeltaVo.View.Converter.GenericBooleanToValueConverter<Microsoft.UI.Xaml.Thickness>.TrueValue
        static private void set_62_GenericBooleanToValueConverter_TrueValue(object instance, object Value)
        {
            ((global::SeltaVo.View.Converter.GenericBooleanToValueConverter<global::Microsoft.UI.Xaml.Thickness>)instance).TrueValue = (global::Microsoft.UI.Xaml.Thickness)Value;
        }
        // Get accessor for SeltaVo.View.Converter.GenericBooleanToValueConverter<Microsoft.UI.Xaml.Thickness>.FalseValue
        static private object get_63_GenericBooleanToValueConverter_FalseValue(object instance)
        {
            return ((global::SeltaVo.View.Converter.GenericBooleanToValueConverter<global::Microsoft.UI.Xaml.Thickness>)instance).FalseValue;
        }
        // Set accessor for SeltaVo.View.Converter.GenericBooleanToValueConverter<Microsoft.UI.Xaml.Thickness>.FalseValue
        static private void set_63_GenericBooleanToValueConverter_FalseValue(object instance, object Value)
        {
            ((global::SeltaVo.View.Converter.GenericBooleanToValueConverter<global::Microsoft.UI.Xaml.Thickness>)instance).FalseValue = (global::Microsoft.UI.Xaml.Thickness)Value;
        }
        // Get accessor for SeltaVo.View.Utility.ButtonFlyoutHelper.ParentButton
        static private object get_64_ButtonFlyoutHelper_ParentButton(object instance)
        {
            return (global::SeltaVo.View.Utility.ButtonFlyoutHelper.GetParentButton((global::Microsoft.UI.Xaml.DependencyObject)instance));
        }
        // Set accessor for SeltaVo.View.Utility.ButtonFlyoutHelper.ParentButton
        static private void set_64_ButtonFlyoutHelper_ParentButton(object instance, object Value)
        {
            global::SeltaVo.View.Utility.ButtonFlyoutHelper.SetParentButton((global::Microsoft.UI.Xaml.DependencyObject)instance, (global::Microsoft.UI.Xaml.Controls.Button)Value);
        }
        // Get accessor for SeltaVo.View.Utility.ButtonFlyoutHelper.IsOpen
        static private object get_65_ButtonFlyoutHelper_IsOpen(object instance)
        {
            return (global::SeltaVo.View.Utility.ButtonFlyoutHelper.GetIsOpen((global::Microsoft.UI.Xaml.DependencyObject)instance));
        }
        // Set accessor for SeltaVo.View.Utility.ButtonFlyoutHelper.IsOpen
        static private void set_65_ButtonFlyoutHelper_IsOpen(object instance, object Value)
        {
            global::SeltaVo.View.Utility.ButtonFlyoutHelper.SetIsOpen((global::Microsoft.UI.Xaml.DependencyObject)instance, (bool)Value);
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Utils.TranslationZAttachedHelper.TranslationZ
        static private object get_66_TranslationZAttachedHelper_TranslationZ(object instance)
        {
            return (global::Tortenex.CrmDesktop.Views.Utils.TranslationZAttachedHelper.GetTranslationZ((global::Microsoft.UI.Xaml.DependencyObject)instance));
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Utils.TranslationZAttachedHelper.TranslationZ
        static private void set_66_TranslationZAttachedHelper_TranslationZ(object instance, object Value)
        {
            global::Tortenex.CrmDesktop.Views.Utils.TranslationZAttachedHelper.SetTranslationZ((global::Microsoft.UI.Xaml.DependencyObject)instance, (double)Value);
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSSplitButton.TextBlockStyle
        static private object get_67_DSSplitButton_TextBlockStyle(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSSplitButton)instance).TextBlockStyle;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSSplitButton.TextBlockStyle
        static private void set_67_DSSplitButton_TextBlockStyle(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSSplitButton)instance).TextBlockStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSSplitButton.DSIconStyle
        static private object get_68_DSSplitButton_DSIconStyle(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSSplitButton)instance).DSIconStyle;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSSplitButton.DSIconStyle
        static private void set_68_DSSplitButton_DSIconStyle(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSSplitButton)instance).DSIconStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSSplitButton.Text
        static private object get_69_DSSplitButton_Text(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSSplitButton)instance).Text;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSSplitButton.Text
        static private void set_69_DSSplitButton_Text(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSSplitButton)instance).Text = (string)Value;
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSSplitButton.DSIconType
        static private object get_70_DSSplitButton_DSIconType(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSSplitButton)instance).DSIconType;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSSplitButton.DSIconType
        static private void set_70_DSSplitButton_DSIconType(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSSplitButton)instance).DSIconType = (global::Tortenex.CrmDesktop.Common.Features.DSIconType)Value;
        }
        // Get accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSSplitButton.DSSplitButtonType
        static private object get_71_DSSplitButton_DSSplitButtonType(object instance)
        {
            return ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSSplitButton)instance).DSSplitButtonType;
        }
        // Set accessor for Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSSplitButton.DSSplitButtonType
        static private void set_71_DSSplitButton_DSSplitButtonType(object instance, object Value)
        {
            ((global::Tortenex.CrmDesktop.Views.Controls.DesignSystem.DSSplitButton)instance).DSSplitButtonType = (global::Tortenex.CrmDesktop.Common.Features.DSSplitButtonType)Value;
        }
    }
}
