using System.Runtime.InteropServices;

// The WinRT type details that the C#/WinRT AOT generator made for this part's XAML classes in its first build, and that
// the first-commit XAML classes name in their [WinRTExposedType] attributes: the WinRT interfaces a class built from
// XAML exposes to the XAML framework beyond its base class, here the XAML compiler's IComponentConnector.
namespace WinRT.Tortenex_CrmDesktop_ViewsVtableClasses
{
    internal sealed class Tortenex_CrmDesktop_Views_Windows_DialogWindowWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        public ComWrappers.ComInterfaceEntry[] GetExposedInterfaces()
        {
            return new ComWrappers.ComInterfaceEntry[]
            {
                new ComWrappers.ComInterfaceEntry
                {
                    IID = global::ABI.Microsoft.UI.Xaml.Markup.IComponentConnectorMethods.IID,
                    Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IComponentConnectorMethods.AbiToProjectionVftablePtr
                }
            };
        }
    }

    internal sealed class Tortenex_CrmDesktop_Views_Controls_BoldedTextBlockWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        public ComWrappers.ComInterfaceEntry[] GetExposedInterfaces()
        {
            return new ComWrappers.ComInterfaceEntry[]
            {
                new ComWrappers.ComInterfaceEntry
                {
                    IID = global::ABI.Microsoft.UI.Xaml.Markup.IComponentConnectorMethods.IID,
                    Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IComponentConnectorMethods.AbiToProjectionVftablePtr
                }
            };
        }
    }
}
