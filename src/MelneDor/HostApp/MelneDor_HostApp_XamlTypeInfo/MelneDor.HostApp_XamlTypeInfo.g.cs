#pragma warning disable 1591

namespace MelneDor.HostApp.MelneDor_HostApp_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private global::Microsoft.UI.Xaml.Markup.IXamlType CreateXamlType(int typeIndex)
        {
            XamlSystemBaseType xamlType = null;
            XamlUserType userType;
            string typeName = _typeNameTable[typeIndex];
            global::System.Type type = _typeTable[typeIndex];

            switch (typeIndex)
            {
                case 0:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_0_BoolToVisConverter;
                    userType.StaticInitializer = StaticInitializer_0_BoolToVisConverter;
                    userType.AddMemberName("FalseValue");
                    xamlType = userType;
                    break;
                case 1:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 2:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 3:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 4:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("MelneDor.HostApp.Presentation.Views.VaultLogInViewBase"));
                    userType.Activator = Activate_4_VaultLogInView;
                    userType.StaticInitializer = StaticInitializer_4_VaultLogInView;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 5:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("ReactiveUI.ReactiveUserControl`1<Tortenex.CrmDesktop.ViewModels.Core.VaultLogInVM>"));
                    userType.StaticInitializer = StaticInitializer_5_VaultLogInViewBase;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 6:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_6_ReactiveUserControl;
                    userType.StaticInitializer = StaticInitializer_6_ReactiveUserControl;
                    userType.AddMemberName("BindingRoot");
                    userType.AddMemberName("ViewModel");
                    xamlType = userType;
                    break;
                case 7:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 8:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.ViewModels.Core.ViewModelBase"));
                    userType.StaticInitializer = StaticInitializer_8_VaultLogInVM;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 9:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("ReactiveUI.ReactiveObject"));
                    userType.StaticInitializer = StaticInitializer_9_ViewModelBase;
                    xamlType = userType;
                    break;
                case 10:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_10_ReactiveObject;
                    userType.StaticInitializer = StaticInitializer_10_ReactiveObject;
                    xamlType = userType;
                    break;
                case 11:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.StaticInitializer = StaticInitializer_11_Color;
                    userType.AddMemberName("A");
                    userType.AddMemberName("R");
                    userType.AddMemberName("G");
                    userType.AddMemberName("B");
                    xamlType = userType;
                    break;
                case 12:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.StaticInitializer = StaticInitializer_12_ValueType;
                    xamlType = userType;
                    break;
                case 13:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.StaticInitializer = StaticInitializer_13_Byte;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 14:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("CommunityToolkit.WinUI.AttachedShadowBase"));
                    userType.Activator = Activate_14_AttachedCardShadow;
                    userType.StaticInitializer = StaticInitializer_14_AttachedCardShadow;
                    userType.AddMemberName("CornerRadius");
                    userType.AddMemberName("InnerContentClipMode");
                    xamlType = userType;
                    break;
                case 15:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userType.StaticInitializer = StaticInitializer_15_AttachedShadowBase;
                    userType.AddMemberName("BlurRadius");
                    userType.AddMemberName("Opacity");
                    userType.AddMemberName("Offset");
                    userType.AddMemberName("Color");
                    xamlType = userType;
                    break;
                case 16:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 17:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 18:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_18_InnerContentClipMode;
                    userType.AddEnumValue("None", global::CommunityToolkit.WinUI.Media.InnerContentClipMode.None);
                    userType.AddEnumValue("CompositionMaskBrush", global::CommunityToolkit.WinUI.Media.InnerContentClipMode.CompositionMaskBrush);
                    userType.AddEnumValue("CompositionGeometricClip", global::CommunityToolkit.WinUI.Media.InnerContentClipMode.CompositionGeometricClip);
                    xamlType = userType;
                    break;
                case 19:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.StaticInitializer = StaticInitializer_19_Enum;
                    xamlType = userType;
                    break;
                case 20:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 21:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_21_BooleanToVisibilityConverter;
                    userType.StaticInitializer = StaticInitializer_21_BooleanToVisibilityConverter;
                    xamlType = userType;
                    break;
                case 22:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_22_InvertedBooleanToVisibilityConverter;
                    userType.StaticInitializer = StaticInitializer_22_InvertedBooleanToVisibilityConverter;
                    xamlType = userType;
                    break;
                case 23:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 24:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_24_ApplicationWindowItemView;
                    userType.StaticInitializer = StaticInitializer_24_ApplicationWindowItemView;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 25:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    userType.StaticInitializer = StaticInitializer_25_WindowBase;
                    userType.SetContentPropertyName("Tortenex.CrmDesktop.Views.Windows.WindowBase.WindowBaseContent");
                    userType.AddMemberName("WindowBaseContent");
                    userType.AddMemberName("Size");
                    userType.AddMemberName("Position");
                    userType.AddMemberName("WindowStyle");
                    userType.AddMemberName("WindowState");
                    userType.AddMemberName("DataContext");
                    userType.AddMemberName("AllowClickThrough");
                    userType.AddMemberName("ResizeMode");
                    userType.AddMemberName("Owner");
                    userType.AddMemberName("WindowHandle");
                    userType.AddMemberName("WindowId");
                    userType.AddMemberName("AppWindowEx");
                    userType.AddMemberName("IsFullScreen");
                    userType.AddMemberName("XamlRoot");
                    userType.AddMemberName("TopMost");
                    userType.AddMemberName("ShowInTaskBar");
                    userType.AddMemberName("IsVisible");
                    userType.AddMemberName("Width");
                    userType.AddMemberName("Height");
                    userType.AddMemberName("MinWidth");
                    userType.AddMemberName("MinHeight");
                    userType.AddMemberName("MaxWidth");
                    userType.AddMemberName("MaxHeight");
                    userType.AddMemberName("IsMinimizable");
                    userType.AddMemberName("IsMaximizable");
                    userType.AddMemberName("IsResizable");
                    userType.AddMemberName("IsAlwaysOnTop");
                    userType.AddMemberName("HasModalOpen");
                    xamlType = userType;
                    break;
                case 26:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 27:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.StaticInitializer = StaticInitializer_27_SizeInt32;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 28:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.StaticInitializer = StaticInitializer_28_PointInt32;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 29:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_29_WindowStyle;
                    userType.AddEnumValue("None", global::Tortenex.CrmDesktop.Views.Windows.WindowStyle.None);
                    userType.AddEnumValue("SingleBorderWindow", global::Tortenex.CrmDesktop.Views.Windows.WindowStyle.SingleBorderWindow);
                    userType.AddEnumValue("ThreeDBorderWindow", global::Tortenex.CrmDesktop.Views.Windows.WindowStyle.ThreeDBorderWindow);
                    userType.AddEnumValue("ToolWindow", global::Tortenex.CrmDesktop.Views.Windows.WindowStyle.ToolWindow);
                    xamlType = userType;
                    break;
                case 30:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_30_WindowState;
                    userType.AddEnumValue("Restored", global::Tortenex.CrmDesktop.Views.Windows.WindowState.Restored);
                    userType.AddEnumValue("Minimized", global::Tortenex.CrmDesktop.Views.Windows.WindowState.Minimized);
                    userType.AddEnumValue("Maximized", global::Tortenex.CrmDesktop.Views.Windows.WindowState.Maximized);
                    userType.AddEnumValue("FullScreen", global::Tortenex.CrmDesktop.Views.Windows.WindowState.FullScreen);
                    userType.AddEnumValue("Compact", global::Tortenex.CrmDesktop.Views.Windows.WindowState.Compact);
                    xamlType = userType;
                    break;
                case 31:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 32:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_32_ResizeMode;
                    userType.AddEnumValue("NoResize", global::Tortenex.CrmDesktop.Views.Windows.ResizeMode.NoResize);
                    userType.AddEnumValue("CanMinimize", global::Tortenex.CrmDesktop.Views.Windows.ResizeMode.CanMinimize);
                    userType.AddEnumValue("CanResize", global::Tortenex.CrmDesktop.Views.Windows.ResizeMode.CanResize);
                    xamlType = userType;
                    break;
                case 33:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.StaticInitializer = StaticInitializer_33_IntPtr;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 34:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.StaticInitializer = StaticInitializer_34_WindowId;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 35:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.StaticInitializer = StaticInitializer_35_AppWindow;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 36:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 37:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 38:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Markup.MarkupExtension"));
                    userType.Activator = Activate_38_Localization;
                    userType.StaticInitializer = StaticInitializer_38_Localization;
                    userType.AddMemberName("LocalizedMessage");
                    userType.SetIsMarkupExtension();
                    xamlType = userType;
                    break;
                case 39:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 40:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_40_LocalizedMessageType;
                    userType.AddEnumValue("VERSION", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.VERSION);
                    userType.AddEnumValue("UpdateApp", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.UpdateApp);
                    userType.AddEnumValue("CanNotStartMeeting", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.CanNotStartMeeting);
                    userType.AddEnumValue("ScreenSharingWindowTitle", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.ScreenSharingWindowTitle);
                    userType.AddEnumValue("ShareComputerSound", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.ShareComputerSound);
                    userType.AddEnumValue("OptimizeForFullScreenVideoClip", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.OptimizeForFullScreenVideoClip);
                    userType.AddEnumValue("ShareScreen", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.ShareScreen);
                    userType.AddEnumValue("PleaseLogIntoCrm", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.PleaseLogIntoCrm);
                    userType.AddEnumValue("ThankyouForInstalling", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.ThankyouForInstalling);
                    userType.AddEnumValue("Installed", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.Installed);
                    userType.AddEnumValue("Copyright", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.Copyright);
                    userType.AddEnumValue("UnknownError", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.UnknownError);
                    userType.AddEnumValue("MeetingInProgressTitle", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MeetingInProgressTitle);
                    userType.AddEnumValue("MeetingInProgressMessage", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MeetingInProgressMessage);
                    userType.AddEnumValue("EndMeeting", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.EndMeeting);
                    userType.AddEnumValue("Cancel", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.Cancel);
                    userType.AddEnumValue("NoTortenexMessagesCantOpen", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.NoTortenexMessagesCantOpen);
                    userType.AddEnumValue("OpenMediaRemoteMeetingInProgress", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.OpenMediaRemoteMeetingInProgress);
                    userType.AddEnumValue("FetchingMediaPresentations", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.FetchingMediaPresentations);
                    userType.AddEnumValue("Media", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.Media);
                    userType.AddEnumValue("Desktop", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.Desktop);
                    userType.AddEnumValue("InstallWebview2", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.InstallWebview2);
                    userType.AddEnumValue("StartCallFailDataSync", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.StartCallFailDataSync);
                    userType.AddEnumValue("MEETING_SUCCESS", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_SUCCESS);
                    userType.AddEnumValue("MEETING_FAIL_NETWORK_ERR", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_FAIL_NETWORK_ERR);
                    userType.AddEnumValue("MEETING_FAIL_RECONNECT_ERR", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_FAIL_RECONNECT_ERR);
                    userType.AddEnumValue("MEETING_FAIL_MMR_ERR", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_FAIL_MMR_ERR);
                    userType.AddEnumValue("MEETING_FAIL_PASSWORD_ERR", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_FAIL_PASSWORD_ERR);
                    userType.AddEnumValue("MEETING_FAIL_SESSION_ERR", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_FAIL_SESSION_ERR);
                    userType.AddEnumValue("MEETING_FAIL_MEETING_OVER", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_FAIL_MEETING_OVER);
                    userType.AddEnumValue("MEETING_FAIL_MEETING_NOT_START", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_FAIL_MEETING_NOT_START);
                    userType.AddEnumValue("MEETING_FAIL_MEETING_NOT_EXIST", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_FAIL_MEETING_NOT_EXIST);
                    userType.AddEnumValue("MEETING_FAIL_MEETING_USER_FULL", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_FAIL_MEETING_USER_FULL);
                    userType.AddEnumValue("MEETING_FAIL_CLIENT_INCOMPATIBLE", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_FAIL_CLIENT_INCOMPATIBLE);
                    userType.AddEnumValue("MEETING_FAIL_NO_MMR", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_FAIL_NO_MMR);
                    userType.AddEnumValue("MEETING_FAIL_CONFLOCKED", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_FAIL_CONFLOCKED);
                    userType.AddEnumValue("MEETING_FAIL_MEETING_RESTRICTED", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_FAIL_MEETING_RESTRICTED);
                    userType.AddEnumValue("MEETING_FAIL_MEETING_RESTRICTED_JBH", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_FAIL_MEETING_RESTRICTED_JBH);
                    userType.AddEnumValue("MEETING_FAIL_CANNOT_EMIT_WEBREQUEST", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_FAIL_CANNOT_EMIT_WEBREQUEST);
                    userType.AddEnumValue("MEETING_FAIL_CANNOT_START_TOKENEXPIRE", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_FAIL_CANNOT_START_TOKENEXPIRE);
                    userType.AddEnumValue("SESSION_VIDEO_ERR", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.SESSION_VIDEO_ERR);
                    userType.AddEnumValue("SESSION_AUDIO_AUTOSTARTERR", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.SESSION_AUDIO_AUTOSTARTERR);
                    userType.AddEnumValue("MEETING_FAIL_REGISTERWEBINAR_FULL", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_FAIL_REGISTERWEBINAR_FULL);
                    userType.AddEnumValue("MEETING_FAIL_REGISTERWEBINAR_HOSTREGISTER", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_FAIL_REGISTERWEBINAR_HOSTREGISTER);
                    userType.AddEnumValue("MEETING_FAIL_REGISTERWEBINAR_PANELISTREGISTER", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_FAIL_REGISTERWEBINAR_PANELISTREGISTER);
                    userType.AddEnumValue("MEETING_FAIL_REGISTERWEBINAR_DENIED_EMAIL", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_FAIL_REGISTERWEBINAR_DENIED_EMAIL);
                    userType.AddEnumValue("MEETING_FAIL_ENFORCE_LOGIN", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_FAIL_ENFORCE_LOGIN);
                    userType.AddEnumValue("CONF_FAIL_ZC_CERTIFICATE_CHANGED", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.CONF_FAIL_ZC_CERTIFICATE_CHANGED);
                    userType.AddEnumValue("CONF_FAIL_VANITY_NOT_EXIST", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.CONF_FAIL_VANITY_NOT_EXIST);
                    userType.AddEnumValue("CONF_FAIL_JOIN_WEBINAR_WITHSAMEEMAIL", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.CONF_FAIL_JOIN_WEBINAR_WITHSAMEEMAIL);
                    userType.AddEnumValue("CONF_FAIL_DISALLOW_HOST_MEETING", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.CONF_FAIL_DISALLOW_HOST_MEETING);
                    userType.AddEnumValue("MEETING_FAIL_WRITE_CONFIG_FILE", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_FAIL_WRITE_CONFIG_FILE);
                    userType.AddEnumValue("MEETING_FAIL_FORBID_TO_JOIN_INTERNAL_MEETING", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_FAIL_FORBID_TO_JOIN_INTERNAL_MEETING);
                    userType.AddEnumValue("CONF_FAIL_REMOVED_BY_HOST", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.CONF_FAIL_REMOVED_BY_HOST);
                    userType.AddEnumValue("MeetingPassword", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MeetingPassword);
                    userType.AddEnumValue("MEETING_STATUS_FAILED", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MEETING_STATUS_FAILED);
                    userType.AddEnumValue("OK", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.OK);
                    userType.AddEnumValue("Windows_7_Support_Ending", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.Windows_7_Support_Ending);
                    userType.AddEnumValue("Windows_7_Support_Ended", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.Windows_7_Support_Ended);
                    userType.AddEnumValue("Windows_Version_Not_Supported", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.Windows_Version_Not_Supported);
                    userType.AddEnumValue("Warning", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.Warning);
                    userType.AddEnumValue("CanNotJoinMeeting", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.CanNotJoinMeeting);
                    userType.AddEnumValue("SharingDisabled", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.SharingDisabled);
                    userType.AddEnumValue("SharingPermissionDisabled", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.SharingPermissionDisabled);
                    userType.AddEnumValue("Zoom_SDK_Initialization_Failed", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.Zoom_SDK_Initialization_Failed);
                    userType.AddEnumValue("Zoom_Authorization_Failed", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.Zoom_Authorization_Failed);
                    userType.AddEnumValue("SignIn", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.SignIn);
                    userType.AddEnumValue("NotNow", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.NotNow);
                    userType.AddEnumValue("AddConnection", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.AddConnection);
                    userType.AddEnumValue("Host", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.Host);
                    userType.AddEnumValue("Label", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.Label);
                    userType.AddEnumValue("Save", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.Save);
                    userType.AddEnumValue("LOG_OUT", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.LOG_OUT);
                    userType.AddEnumValue("UPDATE_APP_REQUIRED_TITLE", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.UPDATE_APP_REQUIRED_TITLE);
                    userType.AddEnumValue("UPDATE_APP_REQUIRED_MESSAGE", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.UPDATE_APP_REQUIRED_MESSAGE);
                    userType.AddEnumValue("UPDATE_APP_NOW", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.UPDATE_APP_NOW);
                    userType.AddEnumValue("UPDATE_APP_LATER", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.UPDATE_APP_LATER);
                    userType.AddEnumValue("UPDATE_APP_AVAILABLE_TITLE", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.UPDATE_APP_AVAILABLE_TITLE);
                    userType.AddEnumValue("upgrade_app_message__v", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.upgrade_app_message__v);
                    userType.AddEnumValue("Production", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.Production);
                    userType.AddEnumValue("Sandbox", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.Sandbox);
                    userType.AddEnumValue("SignInFailTitle", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.SignInFailTitle);
                    userType.AddEnumValue("SignInFailDescription", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.SignInFailDescription);
                    userType.AddEnumValue("SIGNED_IN_DIFFERENT_USER", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.SIGNED_IN_DIFFERENT_USER);
                    userType.AddEnumValue("Error", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.Error);
                    userType.AddEnumValue("SaveErrorDescription", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.SaveErrorDescription);
                    userType.AddEnumValue("ENSURE_SAME_CREDENTIALS", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.ENSURE_SAME_CREDENTIALS);
                    userType.AddEnumValue("SIGN_IN_AGAIN", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.SIGN_IN_AGAIN);
                    userType.AddEnumValue("SIGN_IN_TO_MICROSOFT_365", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.SIGN_IN_TO_MICROSOFT_365);
                    userType.AddEnumValue("SIGN_IN_TO_MICROSOFT_365_BODY", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.SIGN_IN_TO_MICROSOFT_365_BODY);
                    userType.AddEnumValue("DOWNLOAD_ALL_MEDIA", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.DOWNLOAD_ALL_MEDIA);
                    userType.AddEnumValue("SYNC", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.SYNC);
                    userType.AddEnumValue("QUIT_TORTENEX_CRM_DESKTOP", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.QUIT_TORTENEX_CRM_DESKTOP);
                    userType.AddEnumValue("NEW_PRESENTATION", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.NEW_PRESENTATION);
                    userType.AddEnumValue("STANDARD_SEARCH", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.STANDARD_SEARCH);
                    userType.AddEnumValue("ADVANCED_TEXT_SEARCH", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.ADVANCED_TEXT_SEARCH);
                    userType.AddEnumValue("FILE_CLM", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.FILE_CLM);
                    userType.AddEnumValue("ALERT_APP_NOT_READY", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.ALERT_APP_NOT_READY);
                    userType.AddEnumValue("ALERT_INITIAL_SYNC", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.ALERT_INITIAL_SYNC);
                    userType.AddEnumValue("HIDE_CALL_BANNER", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.HIDE_CALL_BANNER);
                    userType.AddEnumValue("SHOW_CALL_BANNER", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.SHOW_CALL_BANNER);
                    userType.AddEnumValue("END_CALL_BUTTON", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.END_CALL_BUTTON);
                    userType.AddEnumValue("ACCOUNT_NAME", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.ACCOUNT_NAME);
                    userType.AddEnumValue("CALL_NAME", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.CALL_NAME);
                    userType.AddEnumValue("MSG_COMMON_SELECT", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MSG_COMMON_SELECT);
                    userType.AddEnumValue("MSG_TABLET_CONTINUE", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MSG_TABLET_CONTINUE);
                    userType.AddEnumValue("MSG_TABLET_LOGIN_FAILED", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MSG_TABLET_LOGIN_FAILED);
                    userType.AddEnumValue("MSG_TABLET_USER_NAME", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MSG_TABLET_USER_NAME);
                    userType.AddEnumValue("CantConnectToVault", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.CantConnectToVault);
                    userType.AddEnumValue("MyVaults", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.MyVaults);
                    userType.AddEnumValue("NotSynced", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.NotSynced);
                    userType.AddEnumValue("SelectAVaultToContinue", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.SelectAVaultToContinue);
                    userType.AddEnumValue("Synced", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.Synced);
                    userType.AddEnumValue("UsernameInvalid", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.UsernameInvalid);
                    userType.AddEnumValue("VAULT_NOT_SYNCED", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.VAULT_NOT_SYNCED);
                    userType.AddEnumValue("REFRESH", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.REFRESH);
                    userType.AddEnumValue("DOWNLOADING_DATABASE", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.DOWNLOADING_DATABASE);
                    userType.AddEnumValue("DOWNLOADING_DATABASE_WILL_OPEN_GRID_LOADER", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.DOWNLOADING_DATABASE_WILL_OPEN_GRID_LOADER);
                    userType.AddEnumValue("INITIAL_DOWNLOAD_FAILED", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.INITIAL_DOWNLOAD_FAILED);
                    userType.AddEnumValue("INITIAL_DOWNLOAD_FAILED_MESSAGE", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.INITIAL_DOWNLOAD_FAILED_MESSAGE);
                    userType.AddEnumValue("UNABLE_REFRESH_ENGAGE_APP_CONTENT", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.UNABLE_REFRESH_ENGAGE_APP_CONTENT);
                    userType.AddEnumValue("SYNCHRONIZING", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.SYNCHRONIZING);
                    userType.AddEnumValue("WAITING", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.WAITING);
                    userType.AddEnumValue("YES", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.YES);
                    userType.AddEnumValue("NO", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.NO);
                    userType.AddEnumValue("DOWNLOADED_RECORDS", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.DOWNLOADED_RECORDS);
                    userType.AddEnumValue("SYNC_FAILED", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.SYNC_FAILED);
                    userType.AddEnumValue("DOWNLOADING_DATA", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.DOWNLOADING_DATA);
                    userType.AddEnumValue("REFRESHING_DB", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.REFRESHING_DB);
                    userType.AddEnumValue("REFRESH_FAILED", global::Tortenex.CrmDesktop.Common.Localization.LocalizedMessageType.REFRESH_FAILED);
                    xamlType = userType;
                    break;
                case 41:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.Views.Windows.WindowBase"));
                    userType.Activator = Activate_41_AppScreenSharingWindow;
                    userType.StaticInitializer = StaticInitializer_41_AppScreenSharingWindow;
                    userType.SetContentPropertyName("Tortenex.CrmDesktop.Views.Windows.WindowBase.WindowBaseContent");
                    userType.AddMemberName("WindowId");
                    userType.AddMemberName("GetVisible");
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 42:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("ReactiveUI.ReactivePage`1<MelneDor.HostApp.Applications.ViewModels.CallModeVM>"));
                    userType.Activator = Activate_42_CallModeWindowBase;
                    userType.StaticInitializer = StaticInitializer_42_CallModeWindowBase;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 43:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userType.Activator = Activate_43_ReactivePage;
                    userType.StaticInitializer = StaticInitializer_43_ReactivePage;
                    userType.AddMemberName("BindingRoot");
                    userType.AddMemberName("ViewModel");
                    xamlType = userType;
                    break;
                case 44:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 45:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.ViewModels.Core.ViewModelBase"));
                    userType.StaticInitializer = StaticInitializer_45_CallModeVM;
                    userType.SetIsReturnTypeStub();
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 46:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.IconElement"));
                    userType.Activator = Activate_46_AnimatedIcon;
                    userType.StaticInitializer = StaticInitializer_46_AnimatedIcon;
                    userType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.AnimatedIcon.Source");
                    userType.AddMemberName("Source");
                    userType.AddMemberName("FallbackIconSource");
                    userType.AddMemberName("MirroredWhenRightToLeft");
                    userType.AddMemberName("State");
                    xamlType = userType;
                    break;
                case 47:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 48:
                    userType = new XamlUserType(this, typeName, type, null);
                    userType.StaticInitializer = StaticInitializer_48_IAnimatedVisualSource2;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 49:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 50:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.StaticInitializer = StaticInitializer_50_Effects;
                    userType.AddMemberName("Shadow");
                    xamlType = userType;
                    break;
                case 51:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 52:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("MelneDor.HostApp.Presentation.Views.CallModeWindowBase"));
                    userType.Activator = Activate_52_CallModeWindow;
                    userType.StaticInitializer = StaticInitializer_52_CallModeWindow;
                    userType.AddMemberName("WindowHandle");
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 53:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_53_ErrorView;
                    userType.StaticInitializer = StaticInitializer_53_ErrorView;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 54:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_54_FooterView;
                    userType.StaticInitializer = StaticInitializer_54_FooterView;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 55:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_55_SyncSuccessfulView;
                    userType.StaticInitializer = StaticInitializer_55_SyncSuccessfulView;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 56:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.ResourceDictionary"));
                    userType.Activator = Activate_56_XamlControlsResources;
                    userType.StaticInitializer = StaticInitializer_56_XamlControlsResources;
                    userType.DictionaryAdd = MapAdd_56_XamlControlsResources;
                    userType.AddMemberName("UseCompactResources");
                    xamlType = userType;
                    break;
                case 57:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 58:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_58_InvertedBoolConverter;
                    userType.StaticInitializer = StaticInitializer_58_InvertedBoolConverter;
                    xamlType = userType;
                    break;
                case 59:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Media.XamlCompositionBrushBase"));
                    userType.Activator = Activate_59_BackdropBlurBrush;
                    userType.StaticInitializer = StaticInitializer_59_BackdropBlurBrush;
                    userType.AddMemberName("BlurAmount");
                    xamlType = userType;
                    break;
                case 60:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 61:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("CommunityToolkit.WinUI.Controls.GridSplitter"));
                    userType.Activator = Activate_61_GridSplitterWithHover;
                    userType.StaticInitializer = StaticInitializer_61_GridSplitterWithHover;
                    xamlType = userType;
                    break;
                case 62:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("CommunityToolkit.WinUI.Controls.SizerBase"));
                    userType.Activator = Activate_62_GridSplitter;
                    userType.StaticInitializer = StaticInitializer_62_GridSplitter;
                    userType.AddMemberName("ResizeDirection");
                    userType.AddMemberName("ResizeBehavior");
                    userType.AddMemberName("ParentLevel");
                    xamlType = userType;
                    break;
                case 63:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userType.StaticInitializer = StaticInitializer_63_SizerBase;
                    userType.AddMemberName("Cursor");
                    userType.AddMemberName("DragIncrement");
                    userType.AddMemberName("KeyboardIncrement");
                    userType.AddMemberName("Orientation");
                    userType.AddMemberName("IsThumbVisible");
                    xamlType = userType;
                    break;
                case 64:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 65:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_65_GridResizeDirection;
                    userType.AddEnumValue("Auto", global::CommunityToolkit.WinUI.Controls.GridSplitter.GridResizeDirection.Auto);
                    userType.AddEnumValue("Columns", global::CommunityToolkit.WinUI.Controls.GridSplitter.GridResizeDirection.Columns);
                    userType.AddEnumValue("Rows", global::CommunityToolkit.WinUI.Controls.GridSplitter.GridResizeDirection.Rows);
                    xamlType = userType;
                    break;
                case 66:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_66_GridResizeBehavior;
                    userType.AddEnumValue("BasedOnAlignment", global::CommunityToolkit.WinUI.Controls.GridSplitter.GridResizeBehavior.BasedOnAlignment);
                    userType.AddEnumValue("CurrentAndNext", global::CommunityToolkit.WinUI.Controls.GridSplitter.GridResizeBehavior.CurrentAndNext);
                    userType.AddEnumValue("PreviousAndCurrent", global::CommunityToolkit.WinUI.Controls.GridSplitter.GridResizeBehavior.PreviousAndCurrent);
                    userType.AddEnumValue("PreviousAndNext", global::CommunityToolkit.WinUI.Controls.GridSplitter.GridResizeBehavior.PreviousAndNext);
                    xamlType = userType;
                    break;
                case 67:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 68:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_68_InputSystemCursorShape;
                    userType.AddEnumValue("Arrow", global::Microsoft.UI.Input.InputSystemCursorShape.Arrow);
                    userType.AddEnumValue("Cross", global::Microsoft.UI.Input.InputSystemCursorShape.Cross);
                    userType.AddEnumValue("Hand", global::Microsoft.UI.Input.InputSystemCursorShape.Hand);
                    userType.AddEnumValue("Help", global::Microsoft.UI.Input.InputSystemCursorShape.Help);
                    userType.AddEnumValue("IBeam", global::Microsoft.UI.Input.InputSystemCursorShape.IBeam);
                    userType.AddEnumValue("SizeAll", global::Microsoft.UI.Input.InputSystemCursorShape.SizeAll);
                    userType.AddEnumValue("SizeNortheastSouthwest", global::Microsoft.UI.Input.InputSystemCursorShape.SizeNortheastSouthwest);
                    userType.AddEnumValue("SizeNorthSouth", global::Microsoft.UI.Input.InputSystemCursorShape.SizeNorthSouth);
                    userType.AddEnumValue("SizeNorthwestSoutheast", global::Microsoft.UI.Input.InputSystemCursorShape.SizeNorthwestSoutheast);
                    userType.AddEnumValue("SizeWestEast", global::Microsoft.UI.Input.InputSystemCursorShape.SizeWestEast);
                    userType.AddEnumValue("UniversalNo", global::Microsoft.UI.Input.InputSystemCursorShape.UniversalNo);
                    userType.AddEnumValue("UpArrow", global::Microsoft.UI.Input.InputSystemCursorShape.UpArrow);
                    userType.AddEnumValue("Wait", global::Microsoft.UI.Input.InputSystemCursorShape.Wait);
                    userType.AddEnumValue("Pin", global::Microsoft.UI.Input.InputSystemCursorShape.Pin);
                    userType.AddEnumValue("Person", global::Microsoft.UI.Input.InputSystemCursorShape.Person);
                    userType.AddEnumValue("AppStarting", global::Microsoft.UI.Input.InputSystemCursorShape.AppStarting);
                    xamlType = userType;
                    break;
                case 69:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 70:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userType.Activator = Activate_70_ClmPlayerPage;
                    userType.StaticInitializer = StaticInitializer_70_ClmPlayerPage;
                    userType.AddMemberName("IsPresentationEditMode");
                    xamlType = userType;
                    break;
                case 71:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userType.Activator = Activate_71_ClmPlayerContainerPage;
                    userType.StaticInitializer = StaticInitializer_71_ClmPlayerContainerPage;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 72:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_72_ClmFullWindowPopupsControl;
                    userType.StaticInitializer = StaticInitializer_72_ClmFullWindowPopupsControl;
                    xamlType = userType;
                    break;
                case 73:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_73_ClmContentBlurCtrl;
                    userType.StaticInitializer = StaticInitializer_73_ClmContentBlurCtrl;
                    xamlType = userType;
                    break;
                case 74:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_74_SendPresentationControl;
                    userType.StaticInitializer = StaticInitializer_74_SendPresentationControl;
                    xamlType = userType;
                    break;
                case 75:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("ReactiveUI.TransitioningContentControl"));
                    userType.Activator = Activate_75_ViewModelViewHost;
                    userType.StaticInitializer = StaticInitializer_75_ViewModelViewHost;
                    userType.AddMemberName("ViewModel");
                    userType.AddMemberName("ViewContractObservable");
                    userType.AddMemberName("DefaultContent");
                    userType.AddMemberName("ViewContract");
                    userType.AddMemberName("ContractFallbackByPass");
                    userType.AddMemberName("ViewLocator");
                    xamlType = userType;
                    break;
                case 76:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    userType.Activator = Activate_76_TransitioningContentControl;
                    userType.StaticInitializer = StaticInitializer_76_TransitioningContentControl;
                    xamlType = userType;
                    break;
                case 77:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 78:
                    userType = new XamlUserType(this, typeName, type, null);
                    userType.StaticInitializer = StaticInitializer_78_IObservable;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 79:
                    userType = new XamlUserType(this, typeName, type, null);
                    userType.StaticInitializer = StaticInitializer_79_IViewLocator;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 80:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.Views.Windows.WindowBase"));
                    userType.Activator = Activate_80_ClmPlayerMainWindow;
                    userType.StaticInitializer = StaticInitializer_80_ClmPlayerMainWindow;
                    userType.SetContentPropertyName("Tortenex.CrmDesktop.Views.Windows.WindowBase.WindowBaseContent");
                    userType.AddMemberName("ViewModel");
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 81:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("ClmPlayer.ViewModel.VMBase"));
                    userType.StaticInitializer = StaticInitializer_81_VMClmPlayerMainWindow;
                    userType.SetIsReturnTypeStub();
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 82:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("MelneDor.Common.Applications.Infrastructure.BindableBaseThreadSafe"));
                    userType.Activator = Activate_82_VMBase;
                    userType.StaticInitializer = StaticInitializer_82_VMBase;
                    xamlType = userType;
                    break;
                case 83:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Prism.Mvvm.BindableBase"));
                    userType.Activator = Activate_83_BindableBaseThreadSafe;
                    userType.StaticInitializer = StaticInitializer_83_BindableBaseThreadSafe;
                    xamlType = userType;
                    break;
                case 84:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.StaticInitializer = StaticInitializer_84_BindableBase;
                    xamlType = userType;
                    break;
                case 85:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_85_DvmWindowCaptureView;
                    userType.StaticInitializer = StaticInitializer_85_DvmWindowCaptureView;
                    userType.AddMemberName("ContainerListView");
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 86:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 87:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Button"));
                    userType.Activator = Activate_87_DSButton;
                    userType.StaticInitializer = StaticInitializer_87_DSButton;
                    userType.AddMemberName("DSButtonStyle");
                    userType.AddMemberName("DSButtonType");
                    userType.AddMemberName("DSIconType");
                    userType.AddMemberName("Text");
                    userType.AddMemberName("TextBlockStyle");
                    userType.AddMemberName("DSIconStyle");
                    userType.AddMemberName("LogoIconImageSource");
                    userType.AddMemberName("LogoIconStyle");
                    userType.AddMemberName("FontIconGlyph");
                    userType.AddMemberName("FontIconType");
                    userType.AddMemberName("FontIconFamily");
                    userType.AddMemberName("FontIconWeight");
                    userType.AddMemberName("FontIconSize");
                    userType.AddMemberName("DSButtonChevronType");
                    userType.AddMemberName("ShowChevron");
                    userType.AddMemberName("SecondaryContent");
                    userType.AddMemberName("BindableFlyoutIsOpen");
                    xamlType = userType;
                    break;
                case 88:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_88_DSButtonStyle;
                    userType.AddEnumValue("Default", global::Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Default);
                    userType.AddEnumValue("Custom", global::Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Custom);
                    userType.AddEnumValue("Accent", global::Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Accent);
                    userType.AddEnumValue("Borderless", global::Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Borderless);
                    userType.AddEnumValue("Flyout", global::Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Flyout);
                    userType.AddEnumValue("PageField", global::Tortenex.CrmDesktop.Common.Features.DSButtonStyle.PageField);
                    xamlType = userType;
                    break;
                case 89:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_89_DSButtonType;
                    userType.AddEnumValue("TextOnly", global::Tortenex.CrmDesktop.Common.Features.DSButtonType.TextOnly);
                    userType.AddEnumValue("IconBefore", global::Tortenex.CrmDesktop.Common.Features.DSButtonType.IconBefore);
                    userType.AddEnumValue("IconAfter", global::Tortenex.CrmDesktop.Common.Features.DSButtonType.IconAfter);
                    userType.AddEnumValue("IconOnly", global::Tortenex.CrmDesktop.Common.Features.DSButtonType.IconOnly);
                    userType.AddEnumValue("IconAbove", global::Tortenex.CrmDesktop.Common.Features.DSButtonType.IconAbove);
                    userType.AddEnumValue("IconBelow", global::Tortenex.CrmDesktop.Common.Features.DSButtonType.IconBelow);
                    xamlType = userType;
                    break;
                case 90:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_90_DSIconType;
                    userType.AddEnumValue("_None", global::Tortenex.CrmDesktop.Common.Features.DSIconType._None);
                    userType.AddEnumValue("AcknowledgementOfContent", global::Tortenex.CrmDesktop.Common.Features.DSIconType.AcknowledgementOfContent);
                    userType.AddEnumValue("Add", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Add);
                    userType.AddEnumValue("Approved", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Approved);
                    userType.AddEnumValue("ArrowLeft", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ArrowLeft);
                    userType.AddEnumValue("ArrowDown", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ArrowDown);
                    userType.AddEnumValue("Attach", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Attach);
                    userType.AddEnumValue("Avatar", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Avatar);
                    userType.AddEnumValue("BookmarkEmpty", global::Tortenex.CrmDesktop.Common.Features.DSIconType.BookmarkEmpty);
                    userType.AddEnumValue("BookmarkFilled", global::Tortenex.CrmDesktop.Common.Features.DSIconType.BookmarkFilled);
                    userType.AddEnumValue("Calendar", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Calendar);
                    userType.AddEnumValue("CalendarToday", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CalendarToday);
                    userType.AddEnumValue("CallChannelChatOrText", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CallChannelChatOrText);
                    userType.AddEnumValue("CallChannelInPerson", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CallChannelInPerson);
                    userType.AddEnumValue("CallChannelOther", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CallChannelOther);
                    userType.AddEnumValue("CallChannelVideo", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CallChannelVideo);
                    userType.AddEnumValue("CaseActivity", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CaseActivity);
                    userType.AddEnumValue("CallDetail", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CallDetail);
                    userType.AddEnumValue("CellPhone", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CellPhone);
                    userType.AddEnumValue("CheckmarkCircle", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CheckmarkCircle);
                    userType.AddEnumValue("Chevron", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Chevron);
                    userType.AddEnumValue("ChevronDown", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ChevronDown);
                    userType.AddEnumValue("ChevronRight", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ChevronRight);
                    userType.AddEnumValue("ChevronUp", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ChevronUp);
                    userType.AddEnumValue("ConsentCapture", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ConsentCapture);
                    userType.AddEnumValue("Copy", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Copy);
                    userType.AddEnumValue("CreateContract", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CreateContract);
                    userType.AddEnumValue("CreateInventoryMonitoring", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CreateInventoryMonitoring);
                    userType.AddEnumValue("CreateMedicalInquiry", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CreateMedicalInquiry);
                    userType.AddEnumValue("CreateMedicalInsight", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CreateMedicalInsight);
                    userType.AddEnumValue("CreateOrder", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CreateOrder);
                    userType.AddEnumValue("Delete", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Delete);
                    userType.AddEnumValue("Dismiss", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Dismiss);
                    userType.AddEnumValue("Download", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Download);
                    userType.AddEnumValue("Draft", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Draft);
                    userType.AddEnumValue("Edit", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Edit);
                    userType.AddEnumValue("Email", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Email);
                    userType.AddEnumValue("EmailOptIn", global::Tortenex.CrmDesktop.Common.Features.DSIconType.EmailOptIn);
                    userType.AddEnumValue("EmptyList", global::Tortenex.CrmDesktop.Common.Features.DSIconType.EmptyList);
                    userType.AddEnumValue("Error", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Error);
                    userType.AddEnumValue("ErrorExclamation", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ErrorExclamation);
                    userType.AddEnumValue("Eye", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Eye);
                    userType.AddEnumValue("FavoriteOff", global::Tortenex.CrmDesktop.Common.Features.DSIconType.FavoriteOff);
                    userType.AddEnumValue("FavoriteOn", global::Tortenex.CrmDesktop.Common.Features.DSIconType.FavoriteOn);
                    userType.AddEnumValue("Favorite", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Favorite);
                    userType.AddEnumValue("Filter", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Filter);
                    userType.AddEnumValue("Gear", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Gear);
                    userType.AddEnumValue("InfoBadgeCircle", global::Tortenex.CrmDesktop.Common.Features.DSIconType.InfoBadgeCircle);
                    userType.AddEnumValue("InfoBadgeAttention", global::Tortenex.CrmDesktop.Common.Features.DSIconType.InfoBadgeAttention);
                    userType.AddEnumValue("InfoBadgeCaution", global::Tortenex.CrmDesktop.Common.Features.DSIconType.InfoBadgeCaution);
                    userType.AddEnumValue("InfoBadgeCritical", global::Tortenex.CrmDesktop.Common.Features.DSIconType.InfoBadgeCritical);
                    userType.AddEnumValue("InfoBadgeInformational", global::Tortenex.CrmDesktop.Common.Features.DSIconType.InfoBadgeInformational);
                    userType.AddEnumValue("InfoBadgeSuccess", global::Tortenex.CrmDesktop.Common.Features.DSIconType.InfoBadgeSuccess);
                    userType.AddEnumValue("Invitation", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Invitation);
                    userType.AddEnumValue("Label", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Label);
                    userType.AddEnumValue("LabelsManage", global::Tortenex.CrmDesktop.Common.Features.DSIconType.LabelsManage);
                    userType.AddEnumValue("Language", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Language);
                    userType.AddEnumValue("MediaLibraryBulletList", global::Tortenex.CrmDesktop.Common.Features.DSIconType.MediaLibraryBulletList);
                    userType.AddEnumValue("MediaLibraryTile", global::Tortenex.CrmDesktop.Common.Features.DSIconType.MediaLibraryTile);
                    userType.AddEnumValue("More", global::Tortenex.CrmDesktop.Common.Features.DSIconType.More);
                    userType.AddEnumValue("NavMedia", global::Tortenex.CrmDesktop.Common.Features.DSIconType.NavMedia);
                    userType.AddEnumValue("NavMyAccounts", global::Tortenex.CrmDesktop.Common.Features.DSIconType.NavMyAccounts);
                    userType.AddEnumValue("NavSettings", global::Tortenex.CrmDesktop.Common.Features.DSIconType.NavSettings);
                    userType.AddEnumValue("OpenExternal", global::Tortenex.CrmDesktop.Common.Features.DSIconType.OpenExternal);
                    userType.AddEnumValue("Presentation", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Presentation);
                    userType.AddEnumValue("PresentRemote", global::Tortenex.CrmDesktop.Common.Features.DSIconType.PresentRemote);
                    userType.AddEnumValue("Prohibited", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Prohibited);
                    userType.AddEnumValue("ProjectionScreen", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ProjectionScreen);
                    userType.AddEnumValue("Recent", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Recent);
                    userType.AddEnumValue("RecordCall", global::Tortenex.CrmDesktop.Common.Features.DSIconType.RecordCall);
                    userType.AddEnumValue("Redo", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Redo);
                    userType.AddEnumValue("RemoteMeeting", global::Tortenex.CrmDesktop.Common.Features.DSIconType.RemoteMeeting);
                    userType.AddEnumValue("ReOrderDots", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ReOrderDots);
                    userType.AddEnumValue("ReviewOrder", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ReviewOrder);
                    userType.AddEnumValue("SampleOptIn", global::Tortenex.CrmDesktop.Common.Features.DSIconType.SampleOptIn);
                    userType.AddEnumValue("SamplePending", global::Tortenex.CrmDesktop.Common.Features.DSIconType.SamplePending);
                    userType.AddEnumValue("SamplePill", global::Tortenex.CrmDesktop.Common.Features.DSIconType.SamplePill);
                    userType.AddEnumValue("Share", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Share);
                    userType.AddEnumValue("Search", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Search);
                    userType.AddEnumValue("SendEmail", global::Tortenex.CrmDesktop.Common.Features.DSIconType.SendEmail);
                    userType.AddEnumValue("Sign", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Sign);
                    userType.AddEnumValue("Sort", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Sort);
                    userType.AddEnumValue("StartMedia", global::Tortenex.CrmDesktop.Common.Features.DSIconType.StartMedia);
                    userType.AddEnumValue("SurveyTarget", global::Tortenex.CrmDesktop.Common.Features.DSIconType.SurveyTarget);
                    userType.AddEnumValue("Tag", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Tag);
                    userType.AddEnumValue("Undo", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Undo);
                    userType.AddEnumValue("TimelineNote", global::Tortenex.CrmDesktop.Common.Features.DSIconType.TimelineNote);
                    userType.AddEnumValue("TimelineOutboundAttempt", global::Tortenex.CrmDesktop.Common.Features.DSIconType.TimelineOutboundAttempt);
                    userType.AddEnumValue("TimelineWarning", global::Tortenex.CrmDesktop.Common.Features.DSIconType.TimelineWarning);
                    userType.AddEnumValue("Upgrade", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Upgrade);
                    userType.AddEnumValue("Upload", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Upload);
                    userType.AddEnumValue("User", global::Tortenex.CrmDesktop.Common.Features.DSIconType.User);
                    userType.AddEnumValue("ViewCall", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ViewCall);
                    userType.AddEnumValue("ViewGrid", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ViewGrid);
                    userType.AddEnumValue("ViewList", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ViewList);
                    userType.AddEnumValue("ViewAgentic", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ViewAgentic);
                    userType.AddEnumValue("ViewForm", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ViewForm);
                    userType.AddEnumValue("WarningCircle", global::Tortenex.CrmDesktop.Common.Features.DSIconType.WarningCircle);
                    userType.AddEnumValue("WarningTriangle", global::Tortenex.CrmDesktop.Common.Features.DSIconType.WarningTriangle);
                    userType.AddEnumValue("Website", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Website);
                    userType.AddEnumValue("RecordCallAssociated", global::Tortenex.CrmDesktop.Common.Features.DSIconType.RecordCallAssociated);
                    xamlType = userType;
                    break;
                case 91:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 92:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 93:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_93_FontIconType;
                    userType.AddEnumValue("None", global::Tortenex.CrmDesktop.Common.Features.FontIconType.None);
                    userType.AddEnumValue("Add", global::Tortenex.CrmDesktop.Common.Features.FontIconType.Add);
                    userType.AddEnumValue("ChevronDown", global::Tortenex.CrmDesktop.Common.Features.FontIconType.ChevronDown);
                    userType.AddEnumValue("ChevronLeft", global::Tortenex.CrmDesktop.Common.Features.FontIconType.ChevronLeft);
                    userType.AddEnumValue("ChevronRight", global::Tortenex.CrmDesktop.Common.Features.FontIconType.ChevronRight);
                    userType.AddEnumValue("ChevronUp", global::Tortenex.CrmDesktop.Common.Features.FontIconType.ChevronUp);
                    userType.AddEnumValue("ClosePane", global::Tortenex.CrmDesktop.Common.Features.FontIconType.ClosePane);
                    userType.AddEnumValue("Completed", global::Tortenex.CrmDesktop.Common.Features.FontIconType.Completed);
                    userType.AddEnumValue("Delete", global::Tortenex.CrmDesktop.Common.Features.FontIconType.Delete);
                    userType.AddEnumValue("Error", global::Tortenex.CrmDesktop.Common.Features.FontIconType.Error);
                    userType.AddEnumValue("Info", global::Tortenex.CrmDesktop.Common.Features.FontIconType.Info);
                    userType.AddEnumValue("KnowledgeArticle", global::Tortenex.CrmDesktop.Common.Features.FontIconType.KnowledgeArticle);
                    userType.AddEnumValue("OpenPane", global::Tortenex.CrmDesktop.Common.Features.FontIconType.OpenPane);
                    userType.AddEnumValue("People", global::Tortenex.CrmDesktop.Common.Features.FontIconType.People);
                    userType.AddEnumValue("PrintAllPages", global::Tortenex.CrmDesktop.Common.Features.FontIconType.PrintAllPages);
                    userType.AddEnumValue("Unknown", global::Tortenex.CrmDesktop.Common.Features.FontIconType.Unknown);
                    userType.AddEnumValue("Up", global::Tortenex.CrmDesktop.Common.Features.FontIconType.Up);
                    userType.AddEnumValue("Warning", global::Tortenex.CrmDesktop.Common.Features.FontIconType.Warning);
                    xamlType = userType;
                    break;
                case 94:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 95:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.StaticInitializer = StaticInitializer_95_FontWeight;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 96:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_96_DSButtonChevronType;
                    userType.AddEnumValue("Up", global::Tortenex.CrmDesktop.Common.Features.DSButtonChevronType.Up);
                    userType.AddEnumValue("Down", global::Tortenex.CrmDesktop.Common.Features.DSButtonChevronType.Down);
                    userType.AddEnumValue("Left", global::Tortenex.CrmDesktop.Common.Features.DSButtonChevronType.Left);
                    userType.AddEnumValue("Right", global::Tortenex.CrmDesktop.Common.Features.DSButtonChevronType.Right);
                    xamlType = userType;
                    break;
                case 97:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_97_EditLabelControl;
                    userType.StaticInitializer = StaticInitializer_97_EditLabelControl;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 98:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_98_PercentCompleteProgressBarConverter;
                    userType.StaticInitializer = StaticInitializer_98_PercentCompleteProgressBarConverter;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 99:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_99_FooterBackgroundConverter;
                    userType.StaticInitializer = StaticInitializer_99_FooterBackgroundConverter;
                    xamlType = userType;
                    break;
                case 100:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_100_ThumbnailConverter;
                    userType.StaticInitializer = StaticInitializer_100_ThumbnailConverter;
                    userType.AddMemberName("RenderHeight");
                    xamlType = userType;
                    break;
                case 101:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_101_NavigationModeToIconConverter;
                    userType.StaticInitializer = StaticInitializer_101_NavigationModeToIconConverter;
                    xamlType = userType;
                    break;
                case 102:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.DataTemplateSelector"));
                    userType.Activator = Activate_102_NavigationViewItemTemplateSelector;
                    userType.StaticInitializer = StaticInitializer_102_NavigationViewItemTemplateSelector;
                    userType.AddMemberName("WithIconTemplate");
                    userType.AddMemberName("WithoutIconTemplate");
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 103:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 104:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 105:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_105_CountToVisibility;
                    userType.StaticInitializer = StaticInitializer_105_CountToVisibility;
                    userType.AddMemberName("DisplayWhenZero");
                    xamlType = userType;
                    break;
                case 106:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    userType.Activator = Activate_106_Expander;
                    userType.StaticInitializer = StaticInitializer_106_Expander;
                    userType.AddMemberName("IsExpanded");
                    userType.AddMemberName("Header");
                    userType.AddMemberName("ExpandDirection");
                    userType.AddMemberName("HeaderTemplate");
                    userType.AddMemberName("HeaderTemplateSelector");
                    userType.AddMemberName("TemplateSettings");
                    xamlType = userType;
                    break;
                case 107:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_107_ExpandDirection;
                    userType.AddEnumValue("Down", global::Microsoft.UI.Xaml.Controls.ExpandDirection.Down);
                    userType.AddEnumValue("Up", global::Microsoft.UI.Xaml.Controls.ExpandDirection.Up);
                    xamlType = userType;
                    break;
                case 108:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userType.StaticInitializer = StaticInitializer_108_ExpanderTemplateSettings;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 109:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ListViewItem"));
                    userType.Activator = Activate_109_TreeViewItem;
                    userType.StaticInitializer = StaticInitializer_109_TreeViewItem;
                    userType.AddMemberName("IsExpanded");
                    userType.AddMemberName("ItemsSource");
                    userType.AddMemberName("GlyphBrush");
                    userType.AddMemberName("CollapsedGlyph");
                    userType.AddMemberName("ExpandedGlyph");
                    userType.AddMemberName("GlyphOpacity");
                    userType.AddMemberName("GlyphSize");
                    userType.AddMemberName("HasUnrealizedChildren");
                    userType.AddMemberName("TreeViewItemTemplateSettings");
                    xamlType = userType;
                    break;
                case 110:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 111:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 112:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userType.StaticInitializer = StaticInitializer_112_TreeViewItemTemplateSettings;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 113:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.DataTemplateSelector"));
                    userType.Activator = Activate_113_AiChatItemTemplateSelector;
                    userType.StaticInitializer = StaticInitializer_113_AiChatItemTemplateSelector;
                    userType.AddMemberName("UserPromptTemplate");
                    userType.AddMemberName("MediaAiResponseTemplate");
                    userType.AddMemberName("ThinkingTemplate");
                    userType.AddMemberName("RetryTemplate");
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 114:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.DataTemplateSelector"));
                    userType.Activator = Activate_114_FiltersDataTemplateSelector;
                    userType.StaticInitializer = StaticInitializer_114_FiltersDataTemplateSelector;
                    userType.AddMemberName("DateFilterTemplate");
                    userType.AddMemberName("FilterTemplate");
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 115:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.StaticInitializer = StaticInitializer_115_Thickness;
                    userType.AddMemberName("Left");
                    userType.AddMemberName("Top");
                    userType.AddMemberName("Right");
                    userType.AddMemberName("Bottom");
                    xamlType = userType;
                    break;
                case 116:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 117:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userType.Activator = Activate_117_MarkdownTextBlock;
                    userType.StaticInitializer = StaticInitializer_117_MarkdownTextBlock;
                    userType.AddMemberName("Text");
                    userType.AddMemberName("UsePipeTables");
                    userType.AddMemberName("Config");
                    userType.AddMemberName("UseEmphasisExtras");
                    userType.AddMemberName("UseListExtras");
                    userType.AddMemberName("UseTaskLists");
                    userType.AddMemberName("UseAutoLinks");
                    userType.AddMemberName("DisableHtml");
                    userType.AddMemberName("DisableLinks");
                    userType.AddMemberName("UseSoftlineBreakAsHardlineBreak");
                    userType.AddMemberName("MarkdownDocument");
                    userType.AddMemberName("IsTextSelectionEnabled");
                    xamlType = userType;
                    break;
                case 118:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.StaticInitializer = StaticInitializer_118_MarkdownConfig;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 119:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Markdig.Syntax.ContainerBlock"));
                    userType.StaticInitializer = StaticInitializer_119_MarkdownDocument;
                    userType.SetIsReturnTypeStub();
                    userType.CollectionAdd = VectorAdd_119_MarkdownDocument;
                    xamlType = userType;
                    break;
                case 120:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Markdig.Syntax.Block"));
                    userType.StaticInitializer = StaticInitializer_120_ContainerBlock;
                    userType.CollectionAdd = VectorAdd_120_ContainerBlock;
                    xamlType = userType;
                    break;
                case 121:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Markdig.Syntax.MarkdownObject"));
                    userType.StaticInitializer = StaticInitializer_121_Block;
                    userType.AddMemberName("Parent");
                    userType.AddMemberName("Parser");
                    userType.AddMemberName("IsOpen");
                    userType.AddMemberName("IsBreakable");
                    userType.AddMemberName("NewLine");
                    userType.AddMemberName("RemoveAfterProcessInlines");
                    userType.AddMemberName("TriviaBefore");
                    userType.AddMemberName("TriviaAfter");
                    userType.AddMemberName("LinesBefore");
                    userType.AddMemberName("LinesAfter");
                    xamlType = userType;
                    break;
                case 122:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.StaticInitializer = StaticInitializer_122_MarkdownObject;
                    userType.AddMemberName("Column");
                    userType.AddMemberName("Line");
                    xamlType = userType;
                    break;
                case 123:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Markdig.Parsers.ParserBase`1<Markdig.Parsers.BlockProcessor>"));
                    userType.StaticInitializer = StaticInitializer_123_BlockParser;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 124:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.StaticInitializer = StaticInitializer_124_ParserBase;
                    xamlType = userType;
                    break;
                case 125:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_125_NewLine;
                    userType.AddEnumValue("None", global::Markdig.Helpers.NewLine.None);
                    userType.AddEnumValue("CarriageReturn", global::Markdig.Helpers.NewLine.CarriageReturn);
                    userType.AddEnumValue("LineFeed", global::Markdig.Helpers.NewLine.LineFeed);
                    userType.AddEnumValue("CarriageReturnLineFeed", global::Markdig.Helpers.NewLine.CarriageReturnLineFeed);
                    xamlType = userType;
                    break;
                case 126:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.StaticInitializer = StaticInitializer_126_StringSlice;
                    userType.AddMemberName("Start");
                    userType.AddMemberName("End");
                    userType.AddMemberName("Length");
                    userType.AddMemberName("CurrentChar");
                    userType.AddMemberName("CurrentRune");
                    userType.AddMemberName("IsEmpty");
                    xamlType = userType;
                    break;
                case 127:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.StaticInitializer = StaticInitializer_127_List;
                    userType.SetIsReturnTypeStub();
                    userType.CollectionAdd = VectorAdd_127_List;
                    xamlType = userType;
                    break;
                case 128:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.StaticInitializer = StaticInitializer_128_Char;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 129:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.StaticInitializer = StaticInitializer_129_Rune;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 130:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userType.Activator = Activate_130_InfoBar;
                    userType.StaticInitializer = StaticInitializer_130_InfoBar;
                    userType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.InfoBar.Content");
                    userType.AddMemberName("Content");
                    userType.AddMemberName("IsOpen");
                    userType.AddMemberName("IsClosable");
                    userType.AddMemberName("Severity");
                    userType.AddMemberName("Message");
                    userType.AddMemberName("ActionButton");
                    userType.AddMemberName("CloseButtonCommand");
                    userType.AddMemberName("CloseButtonCommandParameter");
                    userType.AddMemberName("CloseButtonStyle");
                    userType.AddMemberName("ContentTemplate");
                    userType.AddMemberName("IconSource");
                    userType.AddMemberName("IsIconVisible");
                    userType.AddMemberName("TemplateSettings");
                    userType.AddMemberName("Title");
                    xamlType = userType;
                    break;
                case 131:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_131_InfoBarSeverity;
                    userType.AddEnumValue("Informational", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Informational);
                    userType.AddEnumValue("Success", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Success);
                    userType.AddEnumValue("Warning", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Warning);
                    userType.AddEnumValue("Error", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Error);
                    xamlType = userType;
                    break;
                case 132:
                    userType = new XamlUserType(this, typeName, type, null);
                    userType.StaticInitializer = StaticInitializer_132_ICommand;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 133:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userType.StaticInitializer = StaticInitializer_133_InfoBarTemplateSettings;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 134:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.FrameworkElement"));
                    userType.Activator = Activate_134_ItemsRepeater;
                    userType.StaticInitializer = StaticInitializer_134_ItemsRepeater;
                    userType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTemplate");
                    userType.AddMemberName("ItemTemplate");
                    userType.AddMemberName("ItemsSource");
                    userType.AddMemberName("Layout");
                    userType.AddMemberName("Background");
                    userType.AddMemberName("HorizontalCacheLength");
                    userType.AddMemberName("ItemTransitionProvider");
                    userType.AddMemberName("ItemsSourceView");
                    userType.AddMemberName("VerticalCacheLength");
                    xamlType = userType;
                    break;
                case 135:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userType.StaticInitializer = StaticInitializer_135_Layout;
                    userType.AddMemberName("IndexBasedLayoutOrientation");
                    xamlType = userType;
                    break;
                case 136:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.StaticInitializer = StaticInitializer_136_ItemCollectionTransitionProvider;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 137:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.StaticInitializer = StaticInitializer_137_ItemsSourceView;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 138:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.VirtualizingLayout"));
                    userType.Activator = Activate_138_UniformGridLayout;
                    userType.StaticInitializer = StaticInitializer_138_UniformGridLayout;
                    userType.AddMemberName("MaximumRowsOrColumns");
                    userType.AddMemberName("MinItemWidth");
                    userType.AddMemberName("Orientation");
                    userType.AddMemberName("MinColumnSpacing");
                    userType.AddMemberName("MinRowSpacing");
                    userType.AddMemberName("MinItemHeight");
                    userType.AddMemberName("ItemsStretch");
                    userType.AddMemberName("ItemsJustification");
                    xamlType = userType;
                    break;
                case 139:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Layout"));
                    userType.Activator = Activate_139_VirtualizingLayout;
                    userType.StaticInitializer = StaticInitializer_139_VirtualizingLayout;
                    xamlType = userType;
                    break;
                case 140:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_140_UniformGridLayoutItemsStretch;
                    userType.AddEnumValue("None", global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch.None);
                    userType.AddEnumValue("Fill", global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch.Fill);
                    userType.AddEnumValue("Uniform", global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch.Uniform);
                    xamlType = userType;
                    break;
                case 141:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_141_UniformGridLayoutItemsJustification;
                    userType.AddEnumValue("Start", global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification.Start);
                    userType.AddEnumValue("Center", global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification.Center);
                    userType.AddEnumValue("End", global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification.End);
                    userType.AddEnumValue("SpaceAround", global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification.SpaceAround);
                    userType.AddEnumValue("SpaceBetween", global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification.SpaceBetween);
                    userType.AddEnumValue("SpaceEvenly", global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification.SpaceEvenly);
                    xamlType = userType;
                    break;
                case 142:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_142_IndexBasedLayoutOrientation;
                    userType.AddEnumValue("None", global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.None);
                    userType.AddEnumValue("TopToBottom", global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.TopToBottom);
                    userType.AddEnumValue("LeftToRight", global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.LeftToRight);
                    xamlType = userType;
                    break;
                case 143:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userType.Activator = Activate_143_ProgressRing;
                    userType.StaticInitializer = StaticInitializer_143_ProgressRing;
                    userType.AddMemberName("IsActive");
                    userType.AddMemberName("IsIndeterminate");
                    userType.AddMemberName("Maximum");
                    userType.AddMemberName("Minimum");
                    userType.AddMemberName("TemplateSettings");
                    userType.AddMemberName("Value");
                    xamlType = userType;
                    break;
                case 144:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userType.StaticInitializer = StaticInitializer_144_ProgressRingTemplateSettings;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 145:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 146:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase"));
                    userType.Activator = Activate_146_NavigationViewItem;
                    userType.StaticInitializer = StaticInitializer_146_NavigationViewItem;
                    userType.AddMemberName("Icon");
                    userType.AddMemberName("CompactPaneLength");
                    userType.AddMemberName("HasUnrealizedChildren");
                    userType.AddMemberName("InfoBadge");
                    userType.AddMemberName("IsChildSelected");
                    userType.AddMemberName("IsExpanded");
                    userType.AddMemberName("MenuItems");
                    userType.AddMemberName("MenuItemsSource");
                    userType.AddMemberName("SelectsOnInvoked");
                    xamlType = userType;
                    break;
                case 147:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    userType.StaticInitializer = StaticInitializer_147_NavigationViewItemBase;
                    userType.AddMemberName("IsSelected");
                    xamlType = userType;
                    break;
                case 148:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userType.Activator = Activate_148_InfoBadge;
                    userType.StaticInitializer = StaticInitializer_148_InfoBadge;
                    userType.AddMemberName("Value");
                    userType.AddMemberName("IconSource");
                    userType.AddMemberName("TemplateSettings");
                    xamlType = userType;
                    break;
                case 149:
                    userType = new XamlUserType(this, typeName, type, null);
                    userType.StaticInitializer = StaticInitializer_149_IList;
                    userType.SetIsReturnTypeStub();
                    userType.CollectionAdd = VectorAdd_149_IList;
                    xamlType = userType;
                    break;
                case 150:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.IconElement"));
                    userType.Activator = Activate_150_ImageIcon;
                    userType.StaticInitializer = StaticInitializer_150_ImageIcon;
                    userType.AddMemberName("Source");
                    xamlType = userType;
                    break;
                case 151:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userType.Activator = Activate_151_SelectorBar;
                    userType.StaticInitializer = StaticInitializer_151_SelectorBar;
                    userType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.SelectorBar.Items");
                    userType.AddMemberName("Items");
                    userType.AddMemberName("SelectedItem");
                    xamlType = userType;
                    break;
                case 152:
                    userType = new XamlUserType(this, typeName, type, null);
                    userType.StaticInitializer = StaticInitializer_152_IList;
                    userType.SetIsReturnTypeStub();
                    userType.CollectionAdd = VectorAdd_152_IList;
                    xamlType = userType;
                    break;
                case 153:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemContainer"));
                    userType.Activator = Activate_153_SelectorBarItem;
                    userType.StaticInitializer = StaticInitializer_153_SelectorBarItem;
                    userType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ItemContainer.Child");
                    userType.AddMemberName("Icon");
                    userType.AddMemberName("Text");
                    xamlType = userType;
                    break;
                case 154:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userType.Activator = Activate_154_ItemContainer;
                    userType.StaticInitializer = StaticInitializer_154_ItemContainer;
                    userType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ItemContainer.Child");
                    userType.AddMemberName("Child");
                    userType.AddMemberName("IsSelected");
                    xamlType = userType;
                    break;
                case 155:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 156:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("MelneDor.HostApp.Presentation.Views.MediaLibraryTopBarBase"));
                    userType.Activator = Activate_156_MediaLibraryTopBar;
                    userType.StaticInitializer = StaticInitializer_156_MediaLibraryTopBar;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 157:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("ReactiveUI.ReactiveUserControl`1<MelneDor.HostApp.Applications.ViewModels.MediaLibraryTopBarViewModel>"));
                    userType.StaticInitializer = StaticInitializer_157_MediaLibraryTopBarBase;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 158:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_158_ReactiveUserControl;
                    userType.StaticInitializer = StaticInitializer_158_ReactiveUserControl;
                    userType.AddMemberName("BindingRoot");
                    userType.AddMemberName("ViewModel");
                    xamlType = userType;
                    break;
                case 159:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.ViewModels.Core.ViewModelBase"));
                    userType.StaticInitializer = StaticInitializer_159_MediaLibraryTopBarViewModel;
                    userType.SetIsReturnTypeStub();
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 160:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    userType.Activator = Activate_160_NavigationView;
                    userType.StaticInitializer = StaticInitializer_160_NavigationView;
                    userType.AddMemberName("MenuItemsSource");
                    userType.AddMemberName("SelectedItem");
                    userType.AddMemberName("IsPaneToggleButtonVisible");
                    userType.AddMemberName("IsBackButtonVisible");
                    userType.AddMemberName("IsTitleBarAutoPaddingEnabled");
                    userType.AddMemberName("IsSettingsVisible");
                    userType.AddMemberName("PaneDisplayMode");
                    userType.AddMemberName("MenuItemTemplateSelector");
                    userType.AddMemberName("AlwaysShowHeader");
                    userType.AddMemberName("AutoSuggestBox");
                    userType.AddMemberName("CompactModeThresholdWidth");
                    userType.AddMemberName("CompactPaneLength");
                    userType.AddMemberName("ContentOverlay");
                    userType.AddMemberName("DisplayMode");
                    userType.AddMemberName("ExpandedModeThresholdWidth");
                    userType.AddMemberName("FooterMenuItems");
                    userType.AddMemberName("FooterMenuItemsSource");
                    userType.AddMemberName("Header");
                    userType.AddMemberName("HeaderTemplate");
                    userType.AddMemberName("IsBackEnabled");
                    userType.AddMemberName("IsPaneOpen");
                    userType.AddMemberName("IsPaneVisible");
                    userType.AddMemberName("MenuItemContainerStyle");
                    userType.AddMemberName("MenuItemContainerStyleSelector");
                    userType.AddMemberName("MenuItemTemplate");
                    userType.AddMemberName("MenuItems");
                    userType.AddMemberName("OpenPaneLength");
                    userType.AddMemberName("OverflowLabelMode");
                    userType.AddMemberName("PaneCustomContent");
                    userType.AddMemberName("PaneFooter");
                    userType.AddMemberName("PaneHeader");
                    userType.AddMemberName("PaneTitle");
                    userType.AddMemberName("PaneToggleButtonStyle");
                    userType.AddMemberName("SelectionFollowsFocus");
                    userType.AddMemberName("SettingsItem");
                    userType.AddMemberName("ShoulderNavigationEnabled");
                    userType.AddMemberName("TemplateSettings");
                    xamlType = userType;
                    break;
                case 161:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_161_NavigationViewBackButtonVisible;
                    userType.AddEnumValue("Collapsed", global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Collapsed);
                    userType.AddEnumValue("Visible", global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Visible);
                    userType.AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Auto);
                    xamlType = userType;
                    break;
                case 162:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_162_NavigationViewPaneDisplayMode;
                    userType.AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Auto);
                    userType.AddEnumValue("Left", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Left);
                    userType.AddEnumValue("Top", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Top);
                    userType.AddEnumValue("LeftCompact", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.LeftCompact);
                    userType.AddEnumValue("LeftMinimal", global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.LeftMinimal);
                    xamlType = userType;
                    break;
                case 163:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 164:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_164_NavigationViewDisplayMode;
                    userType.AddEnumValue("Minimal", global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Minimal);
                    userType.AddEnumValue("Compact", global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Compact);
                    userType.AddEnumValue("Expanded", global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Expanded);
                    xamlType = userType;
                    break;
                case 165:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 166:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_166_NavigationViewOverflowLabelMode;
                    userType.AddEnumValue("MoreLabel", global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode.MoreLabel);
                    userType.AddEnumValue("NoLabel", global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode.NoLabel);
                    xamlType = userType;
                    break;
                case 167:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_167_NavigationViewSelectionFollowsFocus;
                    userType.AddEnumValue("Disabled", global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus.Disabled);
                    userType.AddEnumValue("Enabled", global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus.Enabled);
                    xamlType = userType;
                    break;
                case 168:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_168_NavigationViewShoulderNavigationEnabled;
                    userType.AddEnumValue("WhenSelectionFollowsFocus", global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.WhenSelectionFollowsFocus);
                    userType.AddEnumValue("Always", global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.Always);
                    userType.AddEnumValue("Never", global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.Never);
                    xamlType = userType;
                    break;
                case 169:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userType.StaticInitializer = StaticInitializer_169_NavigationViewTemplateSettings;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 170:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_170_MediaLibraryView;
                    userType.StaticInitializer = StaticInitializer_170_MediaLibraryView;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 171:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userType.Activator = Activate_171_TreeView;
                    userType.StaticInitializer = StaticInitializer_171_TreeView;
                    userType.AddMemberName("ItemsSource");
                    userType.AddMemberName("ItemContainerStyle");
                    userType.AddMemberName("SelectionMode");
                    userType.AddMemberName("ItemTemplate");
                    userType.AddMemberName("CanDragItems");
                    userType.AddMemberName("CanReorderItems");
                    userType.AddMemberName("ItemContainerStyleSelector");
                    userType.AddMemberName("ItemContainerTransitions");
                    userType.AddMemberName("ItemTemplateSelector");
                    userType.AddMemberName("RootNodes");
                    userType.AddMemberName("SelectedItem");
                    userType.AddMemberName("SelectedItems");
                    userType.AddMemberName("SelectedNode");
                    userType.AddMemberName("SelectedNodes");
                    xamlType = userType;
                    break;
                case 172:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_172_TreeViewSelectionMode;
                    userType.AddEnumValue("None", global::Microsoft.UI.Xaml.Controls.TreeViewSelectionMode.None);
                    userType.AddEnumValue("Single", global::Microsoft.UI.Xaml.Controls.TreeViewSelectionMode.Single);
                    userType.AddEnumValue("Multiple", global::Microsoft.UI.Xaml.Controls.TreeViewSelectionMode.Multiple);
                    xamlType = userType;
                    break;
                case 173:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 174:
                    userType = new XamlUserType(this, typeName, type, null);
                    userType.StaticInitializer = StaticInitializer_174_IList;
                    userType.SetIsReturnTypeStub();
                    userType.CollectionAdd = VectorAdd_174_IList;
                    xamlType = userType;
                    break;
                case 175:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userType.Activator = Activate_175_TreeViewNode;
                    userType.StaticInitializer = StaticInitializer_175_TreeViewNode;
                    userType.AddMemberName("Children");
                    userType.AddMemberName("Content");
                    userType.AddMemberName("Depth");
                    userType.AddMemberName("HasChildren");
                    userType.AddMemberName("HasUnrealizedChildren");
                    userType.AddMemberName("IsExpanded");
                    userType.AddMemberName("Parent");
                    userType.SetIsBindable();
                    xamlType = userType;
                    break;
                case 176:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("CommunityToolkit.WinUI.AttachedShadowBase"));
                    userType.Activator = Activate_176_AttachedDropShadow;
                    userType.StaticInitializer = StaticInitializer_176_AttachedDropShadow;
                    userType.AddMemberName("CastTo");
                    userType.AddMemberName("CornerRadius");
                    userType.AddMemberName("IsMasked");
                    xamlType = userType;
                    break;
                case 177:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Panel"));
                    userType.Activator = Activate_177_TortenexWrapPanel;
                    userType.StaticInitializer = StaticInitializer_177_TortenexWrapPanel;
                    userType.AddMemberName("HorizontalContentAlignment");
                    userType.AddMemberName("Orientation");
                    xamlType = userType;
                    break;
                case 178:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 179:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 180:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_180_MediaLibraryControl;
                    userType.StaticInitializer = StaticInitializer_180_MediaLibraryControl;
                    userType.AddMemberName("ViewModel");
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 181:
                    userType = new XamlUserType(this, typeName, type, null);
                    userType.StaticInitializer = StaticInitializer_181_IMediaLibraryRootVM;
                    userType.SetIsReturnTypeStub();
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 182:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_182_SelectedCountToVisibilityConverter;
                    userType.StaticInitializer = StaticInitializer_182_SelectedCountToVisibilityConverter;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 183:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_183_SelectedCountToColumnSpanConverter;
                    userType.StaticInitializer = StaticInitializer_183_SelectedCountToColumnSpanConverter;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 184:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_184_FilterBackgroundConverter;
                    userType.StaticInitializer = StaticInitializer_184_FilterBackgroundConverter;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 185:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_185_MediaLibraryFilters;
                    userType.StaticInitializer = StaticInitializer_185_MediaLibraryFilters;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 186:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userType.Activator = Activate_186_MediaLibraryPlaceholderPage;
                    userType.StaticInitializer = StaticInitializer_186_MediaLibraryPlaceholderPage;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 187:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_187_DataViewModeToBoolConverter;
                    userType.StaticInitializer = StaticInitializer_187_DataViewModeToBoolConverter;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 188:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_188_FilterButtonImageConverter;
                    userType.StaticInitializer = StaticInitializer_188_FilterButtonImageConverter;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 189:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_189_FilterButtonBackgroundConverter;
                    userType.StaticInitializer = StaticInitializer_189_FilterButtonBackgroundConverter;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 190:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Panel"));
                    userType.Activator = Activate_190_DockPanel;
                    userType.StaticInitializer = StaticInitializer_190_DockPanel;
                    userType.AddMemberName("LastChildFill");
                    userType.AddMemberName("Padding");
                    userType.AddMemberName("HorizontalSpacing");
                    userType.AddMemberName("VerticalSpacing");
                    userType.AddMemberName("Dock");
                    xamlType = userType;
                    break;
                case 191:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_191_Dock;
                    userType.AddEnumValue("Left", global::CommunityToolkit.WinUI.Controls.Dock.Left);
                    userType.AddEnumValue("Top", global::CommunityToolkit.WinUI.Controls.Dock.Top);
                    userType.AddEnumValue("Right", global::CommunityToolkit.WinUI.Controls.Dock.Right);
                    userType.AddEnumValue("Bottom", global::CommunityToolkit.WinUI.Controls.Dock.Bottom);
                    xamlType = userType;
                    break;
                case 192:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Button"));
                    userType.Activator = Activate_192_DropDownButton;
                    userType.StaticInitializer = StaticInitializer_192_DropDownButton;
                    xamlType = userType;
                    break;
                case 193:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.MenuFlyoutItem"));
                    userType.Activator = Activate_193_RadioMenuFlyoutItem;
                    userType.StaticInitializer = StaticInitializer_193_RadioMenuFlyoutItem;
                    userType.AddMemberName("GroupName");
                    userType.AddMemberName("IsChecked");
                    userType.AddMemberName("AreCheckStatesEnabled");
                    xamlType = userType;
                    break;
                case 194:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 195:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 196:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_196_ApprovedStatusToImageConverter;
                    userType.StaticInitializer = StaticInitializer_196_ApprovedStatusToImageConverter;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 197:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_197_StatusToDownloadButtonVisibilityConverter;
                    userType.StaticInitializer = StaticInitializer_197_StatusToDownloadButtonVisibilityConverter;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 198:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_198_StatusToDownloadingSpinnerVisibilityConverter;
                    userType.StaticInitializer = StaticInitializer_198_StatusToDownloadingSpinnerVisibilityConverter;
                    xamlType = userType;
                    break;
                case 199:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_199_StatusToDownloadDisabledImgVisibilityConverter;
                    userType.StaticInitializer = StaticInitializer_199_StatusToDownloadDisabledImgVisibilityConverter;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 200:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_200_DataGridSelectionModeConverter;
                    userType.StaticInitializer = StaticInitializer_200_DataGridSelectionModeConverter;
                    xamlType = userType;
                    break;
                case 201:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_201_ItemsViewSelectionModeConverter;
                    userType.StaticInitializer = StaticInitializer_201_ItemsViewSelectionModeConverter;
                    xamlType = userType;
                    break;
                case 202:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_202_DataViewModeToVisibilityConverter;
                    userType.StaticInitializer = StaticInitializer_202_DataViewModeToVisibilityConverter;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 203:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_203_DynamicFieldDataValueConverter;
                    userType.StaticInitializer = StaticInitializer_203_DynamicFieldDataValueConverter;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 204:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_204_DynamicFieldLinkToNavigateUriConverter;
                    userType.StaticInitializer = StaticInitializer_204_DynamicFieldLinkToNavigateUriConverter;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 205:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_205_InvertedBoolToBorderThicknessConverter;
                    userType.StaticInitializer = StaticInitializer_205_InvertedBoolToBorderThicknessConverter;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 206:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_206_BoldedTextBlock;
                    userType.StaticInitializer = StaticInitializer_206_BoldedTextBlock;
                    userType.AddMemberName("IsSearchResult");
                    userType.AddMemberName("SearchText");
                    userType.AddMemberName("BoldedTextGroups");
                    userType.AddMemberName("TextWrapping");
                    userType.AddMemberName("MaxLines");
                    xamlType = userType;
                    break;
                case 207:
                    userType = new XamlUserType(this, typeName, type, null);
                    userType.StaticInitializer = StaticInitializer_207_IObservableCollection;
                    userType.SetIsReturnTypeStub();
                    userType.CollectionAdd = VectorAdd_207_IObservableCollection;
                    xamlType = userType;
                    break;
                case 208:
                    userType = new XamlUserType(this, typeName, type, null);
                    userType.StaticInitializer = StaticInitializer_208_ITextRun;
                    userType.AddMemberName("Text");
                    userType.AddMemberName("FontWeight");
                    userType.AddMemberName("ForegroundColor");
                    xamlType = userType;
                    break;
                case 209:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_209_TextRunFontWeight;
                    userType.AddEnumValue("SemiBold", global::Tortenex.CrmDesktop.Views.Interfaces.TextRunFontWeight.SemiBold);
                    userType.AddEnumValue("Normal", global::Tortenex.CrmDesktop.Views.Interfaces.TextRunFontWeight.Normal);
                    userType.AddEnumValue("Bold", global::Tortenex.CrmDesktop.Views.Interfaces.TextRunFontWeight.Bold);
                    xamlType = userType;
                    break;
                case 210:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_210_TextRunColor;
                    userType.AddEnumValue("Black", global::Tortenex.CrmDesktop.Views.Interfaces.TextRunColor.Black);
                    userType.AddEnumValue("Orange", global::Tortenex.CrmDesktop.Views.Interfaces.TextRunColor.Orange);
                    xamlType = userType;
                    break;
                case 211:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 212:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.Views.MediaLibrary.SlideListViewBase"));
                    userType.Activator = Activate_212_SlideListView;
                    userType.StaticInitializer = StaticInitializer_212_SlideListView;
                    xamlType = userType;
                    break;
                case 213:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("ReactiveUI.ReactiveUserControl`1<Tortenex.CrmDesktop.ViewModels.MediaLibrary.SlideListVM>"));
                    userType.StaticInitializer = StaticInitializer_213_SlideListViewBase;
                    xamlType = userType;
                    break;
                case 214:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_214_ReactiveUserControl;
                    userType.StaticInitializer = StaticInitializer_214_ReactiveUserControl;
                    userType.AddMemberName("BindingRoot");
                    userType.AddMemberName("ViewModel");
                    xamlType = userType;
                    break;
                case 215:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.ViewModels.Core.ViewModelBase"));
                    userType.StaticInitializer = StaticInitializer_215_SlideListVM;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 216:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.StaticInitializer = StaticInitializer_216_Interaction;
                    userType.AddMemberName("Behaviors");
                    xamlType = userType;
                    break;
                case 217:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObjectCollection"));
                    userType.StaticInitializer = StaticInitializer_217_BehaviorCollection;
                    userType.SetIsReturnTypeStub();
                    userType.CollectionAdd = VectorAdd_217_BehaviorCollection;
                    xamlType = userType;
                    break;
                case 218:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 219:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.Xaml.Interactivity.Trigger"));
                    userType.Activator = Activate_219_EventTriggerBehavior;
                    userType.StaticInitializer = StaticInitializer_219_EventTriggerBehavior;
                    userType.SetContentPropertyName("Microsoft.Xaml.Interactivity.Trigger.Actions");
                    userType.AddMemberName("EventName");
                    userType.AddMemberName("SourceObject");
                    xamlType = userType;
                    break;
                case 220:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.Xaml.Interactivity.Behavior"));
                    userType.StaticInitializer = StaticInitializer_220_Trigger;
                    userType.SetContentPropertyName("Microsoft.Xaml.Interactivity.Trigger.Actions");
                    userType.AddMemberName("Actions");
                    xamlType = userType;
                    break;
                case 221:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userType.StaticInitializer = StaticInitializer_221_Behavior;
                    userType.AddMemberName("AssociatedObject");
                    xamlType = userType;
                    break;
                case 222:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObjectCollection"));
                    userType.StaticInitializer = StaticInitializer_222_ActionCollection;
                    userType.SetIsReturnTypeStub();
                    userType.CollectionAdd = VectorAdd_222_ActionCollection;
                    xamlType = userType;
                    break;
                case 223:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userType.Activator = Activate_223_InvokeCommandAction;
                    userType.StaticInitializer = StaticInitializer_223_InvokeCommandAction;
                    userType.AddMemberName("Command");
                    userType.AddMemberName("CommandParameter");
                    userType.AddMemberName("InputConverter");
                    userType.AddMemberName("InputConverterParameter");
                    userType.AddMemberName("InputConverterLanguage");
                    xamlType = userType;
                    break;
                case 224:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 225:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userType.Activator = Activate_225_ItemsView;
                    userType.StaticInitializer = StaticInitializer_225_ItemsView;
                    userType.AddMemberName("ItemsSource");
                    userType.AddMemberName("ItemTemplate");
                    userType.AddMemberName("SelectionMode");
                    userType.AddMemberName("Layout");
                    userType.AddMemberName("CurrentItemIndex");
                    userType.AddMemberName("IsItemInvokedEnabled");
                    userType.AddMemberName("ItemTransitionProvider");
                    userType.AddMemberName("ScrollView");
                    userType.AddMemberName("SelectedItem");
                    userType.AddMemberName("SelectedItems");
                    userType.AddMemberName("VerticalScrollController");
                    xamlType = userType;
                    break;
                case 226:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 227:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_227_ItemsViewSelectionMode;
                    userType.AddEnumValue("None", global::Microsoft.UI.Xaml.Controls.ItemsViewSelectionMode.None);
                    userType.AddEnumValue("Single", global::Microsoft.UI.Xaml.Controls.ItemsViewSelectionMode.Single);
                    userType.AddEnumValue("Multiple", global::Microsoft.UI.Xaml.Controls.ItemsViewSelectionMode.Multiple);
                    userType.AddEnumValue("Extended", global::Microsoft.UI.Xaml.Controls.ItemsViewSelectionMode.Extended);
                    xamlType = userType;
                    break;
                case 228:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userType.StaticInitializer = StaticInitializer_228_ScrollView;
                    userType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ScrollView.Content");
                    userType.AddMemberName("Content");
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 229:
                    userType = new XamlUserType(this, typeName, type, null);
                    userType.StaticInitializer = StaticInitializer_229_IReadOnlyList;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 230:
                    userType = new XamlUserType(this, typeName, type, null);
                    userType.StaticInitializer = StaticInitializer_230_IScrollController;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 231:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userType.Activator = Activate_231_DataGrid;
                    userType.StaticInitializer = StaticInitializer_231_DataGrid;
                    userType.AddMemberName("HorizontalScrollBarVisibility");
                    userType.AddMemberName("VerticalScrollBarVisibility");
                    userType.AddMemberName("RowBackground");
                    userType.AddMemberName("AreRowDetailsFrozen");
                    userType.AddMemberName("AreRowGroupHeadersFrozen");
                    userType.AddMemberName("AutoGenerateColumns");
                    userType.AddMemberName("CanUserSortColumns");
                    userType.AddMemberName("CanUserReorderColumns");
                    userType.AddMemberName("CanUserResizeColumns");
                    userType.AddMemberName("ColumnHeaderHeight");
                    userType.AddMemberName("FrozenColumnCount");
                    userType.AddMemberName("GridLinesVisibility");
                    userType.AddMemberName("HeadersVisibility");
                    userType.AddMemberName("IsReadOnly");
                    userType.AddMemberName("SelectionMode");
                    userType.AddMemberName("SelectedItem");
                    userType.AddMemberName("Columns");
                    userType.AddMemberName("AlternatingRowBackground");
                    userType.AddMemberName("AlternatingRowForeground");
                    userType.AddMemberName("CellStyle");
                    userType.AddMemberName("ClipboardCopyMode");
                    userType.AddMemberName("ColumnHeaderStyle");
                    userType.AddMemberName("ColumnWidth");
                    userType.AddMemberName("DataFetchSize");
                    userType.AddMemberName("DragIndicatorStyle");
                    userType.AddMemberName("DropLocationIndicatorStyle");
                    userType.AddMemberName("HorizontalGridLinesBrush");
                    userType.AddMemberName("IsValid");
                    userType.AddMemberName("IncrementalLoadingThreshold");
                    userType.AddMemberName("IncrementalLoadingTrigger");
                    userType.AddMemberName("ItemsSource");
                    userType.AddMemberName("MaxColumnWidth");
                    userType.AddMemberName("MinColumnWidth");
                    userType.AddMemberName("RowDetailsTemplate");
                    userType.AddMemberName("RowDetailsVisibilityMode");
                    userType.AddMemberName("RowForeground");
                    userType.AddMemberName("RowHeight");
                    userType.AddMemberName("RowHeaderWidth");
                    userType.AddMemberName("RowHeaderStyle");
                    userType.AddMemberName("RowStyle");
                    userType.AddMemberName("SelectedIndex");
                    userType.AddMemberName("VerticalGridLinesBrush");
                    userType.AddMemberName("CurrentColumn");
                    userType.AddMemberName("RowGroupHeaderPropertyNameAlternative");
                    userType.AddMemberName("RowGroupHeaderStyles");
                    userType.AddMemberName("SelectedItems");
                    xamlType = userType;
                    break;
                case 232:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 233:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_233_DataGridGridLinesVisibility;
                    userType.AddEnumValue("None", global::CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility.None);
                    userType.AddEnumValue("Horizontal", global::CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility.Horizontal);
                    userType.AddEnumValue("Vertical", global::CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility.Vertical);
                    userType.AddEnumValue("All", global::CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility.All);
                    xamlType = userType;
                    break;
                case 234:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_234_DataGridHeadersVisibility;
                    userType.AddEnumValue("None", global::CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility.None);
                    userType.AddEnumValue("Column", global::CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility.Column);
                    userType.AddEnumValue("Row", global::CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility.Row);
                    userType.AddEnumValue("All", global::CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility.All);
                    xamlType = userType;
                    break;
                case 235:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_235_DataGridSelectionMode;
                    userType.AddEnumValue("Extended", global::CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode.Extended);
                    userType.AddEnumValue("Single", global::CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode.Single);
                    xamlType = userType;
                    break;
                case 236:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<CommunityToolkit.WinUI.UI.Controls.DataGridColumn>"));
                    userType.StaticInitializer = StaticInitializer_236_ObservableCollection;
                    userType.SetIsReturnTypeStub();
                    userType.CollectionAdd = VectorAdd_236_ObservableCollection;
                    xamlType = userType;
                    break;
                case 237:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_237_Collection;
                    userType.StaticInitializer = StaticInitializer_237_Collection;
                    userType.CollectionAdd = VectorAdd_237_Collection;
                    xamlType = userType;
                    break;
                case 238:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userType.StaticInitializer = StaticInitializer_238_DataGridColumn;
                    userType.AddMemberName("ActualWidth");
                    userType.AddMemberName("CanUserReorder");
                    userType.AddMemberName("CanUserResize");
                    userType.AddMemberName("CanUserSort");
                    userType.AddMemberName("CellStyle");
                    userType.AddMemberName("ClipboardContentBinding");
                    userType.AddMemberName("DisplayIndex");
                    userType.AddMemberName("DragIndicatorStyle");
                    userType.AddMemberName("HeaderStyle");
                    userType.AddMemberName("Header");
                    userType.AddMemberName("IsAutoGenerated");
                    userType.AddMemberName("IsFrozen");
                    userType.AddMemberName("IsReadOnly");
                    userType.AddMemberName("MaxWidth");
                    userType.AddMemberName("MinWidth");
                    userType.AddMemberName("SortDirection");
                    userType.AddMemberName("Tag");
                    userType.AddMemberName("Visibility");
                    userType.AddMemberName("Width");
                    xamlType = userType;
                    break;
                case 239:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 240:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.SetBoxedType(GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection"));
                    userType.BoxInstance = userType.BoxType<global::CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection>;
                    userType.StaticInitializer = StaticInitializer_240_Nullable;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 241:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_241_DataGridSortDirection;
                    userType.AddEnumValue("Ascending", global::CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection.Ascending);
                    userType.AddEnumValue("Descending", global::CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection.Descending);
                    xamlType = userType;
                    break;
                case 242:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.StaticInitializer = StaticInitializer_242_DataGridLength;
                    userType.CreateFromStringMethod = (x) => {
                        return global::CommunityToolkit.WinUI.UI.Controls.DataGridLength.ConvertFromString(x);
                    };
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 243:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_243_DataGridClipboardCopyMode;
                    userType.AddEnumValue("None", global::CommunityToolkit.WinUI.UI.Controls.DataGridClipboardCopyMode.None);
                    userType.AddEnumValue("ExcludeHeader", global::CommunityToolkit.WinUI.UI.Controls.DataGridClipboardCopyMode.ExcludeHeader);
                    userType.AddEnumValue("IncludeHeader", global::CommunityToolkit.WinUI.UI.Controls.DataGridClipboardCopyMode.IncludeHeader);
                    xamlType = userType;
                    break;
                case 244:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 245:
                    userType = new XamlUserType(this, typeName, type, null);
                    userType.StaticInitializer = StaticInitializer_245_IEnumerable;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 246:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_246_DataGridRowDetailsVisibilityMode;
                    userType.AddEnumValue("VisibleWhenSelected", global::CommunityToolkit.WinUI.UI.Controls.DataGridRowDetailsVisibilityMode.VisibleWhenSelected);
                    userType.AddEnumValue("Visible", global::CommunityToolkit.WinUI.UI.Controls.DataGridRowDetailsVisibilityMode.Visible);
                    userType.AddEnumValue("Collapsed", global::CommunityToolkit.WinUI.UI.Controls.DataGridRowDetailsVisibilityMode.Collapsed);
                    xamlType = userType;
                    break;
                case 247:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<Microsoft.UI.Xaml.Style>"));
                    userType.StaticInitializer = StaticInitializer_247_ObservableCollection;
                    userType.SetIsReturnTypeStub();
                    userType.CollectionAdd = VectorAdd_247_ObservableCollection;
                    xamlType = userType;
                    break;
                case 248:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_248_Collection;
                    userType.StaticInitializer = StaticInitializer_248_Collection;
                    userType.CollectionAdd = VectorAdd_248_Collection;
                    xamlType = userType;
                    break;
                case 249:
                    userType = new XamlUserType(this, typeName, type, null);
                    userType.StaticInitializer = StaticInitializer_249_IList;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 250:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn"));
                    userType.Activator = Activate_250_DataGridTemplateColumn;
                    userType.StaticInitializer = StaticInitializer_250_DataGridTemplateColumn;
                    userType.AddMemberName("CellTemplate");
                    userType.AddMemberName("CellEditingTemplate");
                    xamlType = userType;
                    break;
                case 251:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    userType.Activator = Activate_251_DataGridColumnHeader;
                    userType.StaticInitializer = StaticInitializer_251_DataGridColumnHeader;
                    userType.AddMemberName("SeparatorBrush");
                    userType.AddMemberName("SeparatorVisibility");
                    xamlType = userType;
                    break;
                case 252:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_252_UpdateTimeToImageConverter;
                    userType.StaticInitializer = StaticInitializer_252_UpdateTimeToImageConverter;
                    xamlType = userType;
                    break;
                case 253:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_253_UpdateTimeToTextColorConverter;
                    userType.StaticInitializer = StaticInitializer_253_UpdateTimeToTextColorConverter;
                    xamlType = userType;
                    break;
                case 254:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.DataTemplateSelector"));
                    userType.Activator = Activate_254_NavigationItemTemplateSelector;
                    userType.StaticInitializer = StaticInitializer_254_NavigationItemTemplateSelector;
                    userType.AddMemberName("ImageNavigationItemTemplate");
                    userType.AddMemberName("BitmapNavigationItemTemplate");
                    userType.AddMemberName("TextNavigationItemTemplate");
                    xamlType = userType;
                    break;
                case 255:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userType.StaticInitializer = StaticInitializer_255_InfoBadgeTemplateSettings;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 256:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView"));
                    userType.Activator = Activate_256_NavigationViewEx;
                    userType.StaticInitializer = StaticInitializer_256_NavigationViewEx;
                    xamlType = userType;
                    break;
                case 257:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_257_CreateLabelControl;
                    userType.StaticInitializer = StaticInitializer_257_CreateLabelControl;
                    xamlType = userType;
                    break;
                case 258:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.Views.Controls.Labels.AddLabelsControlBase"));
                    userType.Activator = Activate_258_AddLabelsControl;
                    userType.StaticInitializer = StaticInitializer_258_AddLabelsControl;
                    xamlType = userType;
                    break;
                case 259:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("ReactiveUI.ReactiveUserControl`1<Tortenex.CrmDesktop.ViewModels.Controls.Labels.AddLabelVM>"));
                    userType.StaticInitializer = StaticInitializer_259_AddLabelsControlBase;
                    xamlType = userType;
                    break;
                case 260:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_260_ReactiveUserControl;
                    userType.StaticInitializer = StaticInitializer_260_ReactiveUserControl;
                    userType.AddMemberName("BindingRoot");
                    userType.AddMemberName("ViewModel");
                    xamlType = userType;
                    break;
                case 261:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.ViewModels.Core.ViewModelBase"));
                    userType.StaticInitializer = StaticInitializer_261_AddLabelVM;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 262:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userType.Activator = Activate_262_AppSettingsControl;
                    userType.StaticInitializer = StaticInitializer_262_AppSettingsControl;
                    xamlType = userType;
                    break;
                case 263:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.Views.Windows.WindowBase"));
                    userType.StaticInitializer = StaticInitializer_263_MediaLibraryWindow;
                    userType.SetContentPropertyName("Tortenex.CrmDesktop.Views.Windows.WindowBase.WindowBaseContent");
                    userType.AddMemberName("AllowClose");
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 264:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("ReactiveUI.ReactiveUserControl`1<Tortenex.CrmDesktop.ViewModels.Core.MS365SignInVM>"));
                    userType.StaticInitializer = StaticInitializer_264_MS365SignInViewBase;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 265:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_265_ReactiveUserControl;
                    userType.StaticInitializer = StaticInitializer_265_ReactiveUserControl;
                    userType.AddMemberName("BindingRoot");
                    userType.AddMemberName("ViewModel");
                    xamlType = userType;
                    break;
                case 266:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.ViewModels.Core.ViewModelBase"));
                    userType.StaticInitializer = StaticInitializer_266_MS365SignInVM;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 267:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_267_BoolToVisibilityInvertConverter;
                    userType.StaticInitializer = StaticInitializer_267_BoolToVisibilityInvertConverter;
                    userType.AddMemberName("Invert");
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 268:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("MelneDor.HostApp.Presentation.Views.MS365SignInViewBase"));
                    userType.Activator = Activate_268_MS365SignInView;
                    userType.StaticInitializer = StaticInitializer_268_MS365SignInView;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 269:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    userType.Activator = Activate_269_MSAuthResult;
                    userType.StaticInitializer = StaticInitializer_269_MSAuthResult;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 270:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
                case 271:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    userType.Activator = Activate_271_MSSignInModal;
                    userType.StaticInitializer = StaticInitializer_271_MSSignInModal;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 272:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_272_RemoteMeetingView;
                    userType.StaticInitializer = StaticInitializer_272_RemoteMeetingView;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 273:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_273_ScreenshotWindowCaptureView;
                    userType.StaticInitializer = StaticInitializer_273_ScreenshotWindowCaptureView;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 274:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("MelneDor.HostApp.Presentation.Views.VaultSelectionViewBase"));
                    userType.Activator = Activate_274_VaultSelectionView;
                    userType.StaticInitializer = StaticInitializer_274_VaultSelectionView;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 275:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("ReactiveUI.ReactiveUserControl`1<Tortenex.CrmDesktop.ViewModels.Core.VaultSelectionVM>"));
                    userType.StaticInitializer = StaticInitializer_275_VaultSelectionViewBase;
                    userType.SetIsLocalType();
                    xamlType = userType;
                    break;
                case 276:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_276_ReactiveUserControl;
                    userType.StaticInitializer = StaticInitializer_276_ReactiveUserControl;
                    userType.AddMemberName("BindingRoot");
                    userType.AddMemberName("ViewModel");
                    xamlType = userType;
                    break;
                case 277:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.ViewModels.Core.ViewModelBase"));
                    userType.StaticInitializer = StaticInitializer_277_VaultSelectionVM;
                    userType.SetIsReturnTypeStub();
                    xamlType = userType;
                    break;
                case 278:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.Xaml.Interactivity.Trigger"));
                    userType.Activator = Activate_278_DataTriggerBehavior;
                    userType.StaticInitializer = StaticInitializer_278_DataTriggerBehavior;
                    userType.SetContentPropertyName("Microsoft.Xaml.Interactivity.Trigger.Actions");
                    userType.AddMemberName("Binding");
                    userType.AddMemberName("Value");
                    userType.AddMemberName("ComparisonCondition");
                    xamlType = userType;
                    break;
                case 279:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = StaticInitializer_279_ComparisonConditionType;
                    userType.AddEnumValue("Equal", global::Microsoft.Xaml.Interactivity.ComparisonConditionType.Equal);
                    userType.AddEnumValue("NotEqual", global::Microsoft.Xaml.Interactivity.ComparisonConditionType.NotEqual);
                    userType.AddEnumValue("LessThan", global::Microsoft.Xaml.Interactivity.ComparisonConditionType.LessThan);
                    userType.AddEnumValue("LessThanOrEqual", global::Microsoft.Xaml.Interactivity.ComparisonConditionType.LessThanOrEqual);
                    userType.AddEnumValue("GreaterThan", global::Microsoft.Xaml.Interactivity.ComparisonConditionType.GreaterThan);
                    userType.AddEnumValue("GreaterThanOrEqual", global::Microsoft.Xaml.Interactivity.ComparisonConditionType.GreaterThanOrEqual);
                    xamlType = userType;
                    break;
                case 280:
                    userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userType.Activator = Activate_280_ChangePropertyAction;
                    userType.StaticInitializer = StaticInitializer_280_ChangePropertyAction;
                    userType.AddMemberName("PropertyName");
                    userType.AddMemberName("Value");
                    userType.AddMemberName("TargetObject");
                    xamlType = userType;
                    break;
                case 281:
                    xamlType = new XamlSystemBaseType(typeName, type);
                    break;
            }
            return xamlType;
        }
    }
}

#pragma warning restore 1591
