// Stand-in for the XAML metadata providers that the CommunityToolkit.WinUI.Controls.Sizers,
// CommunityToolkit.WinUI.UI.Controls.DataGrid and WinUIEx packages (not served) generate for their own XAML. The
// app's generated XamlTypeInfo lists them as "other providers" and asks them only about types it does not
// describe itself. These stand-ins ship no XAML of their own (their controls build their visuals in code), and
// every stand-in type that the app's XAML names is described by the app's own provider, so they describe no
// further type and declare no xmlns.
using Microsoft.UI.Xaml.Markup;

namespace CommunityToolkit.WinUI.Controls.SizersRns.CommunityToolkit_WinUI_Controls_Sizers_XamlTypeInfo
{
    public sealed class XamlMetaDataProvider : IXamlMetadataProvider
    {
        public IXamlType GetXamlType(Type type) => null;

        public IXamlType GetXamlType(string fullName) => null;

        public XmlnsDefinition[] GetXmlnsDefinitions() => Array.Empty<XmlnsDefinition>();
    }
}

namespace CommunityToolkit.WinUI.UI.Controls.CommunityToolkit_WinUI_UI_Controls_DataGrid_XamlTypeInfo
{
    public sealed class XamlMetaDataProvider : IXamlMetadataProvider
    {
        public IXamlType GetXamlType(Type type) => null;

        public IXamlType GetXamlType(string fullName) => null;

        public XmlnsDefinition[] GetXmlnsDefinitions() => Array.Empty<XmlnsDefinition>();
    }
}

namespace WinUIEx.WinUIEx_XamlTypeInfo
{
    public sealed class XamlMetaDataProvider : IXamlMetadataProvider
    {
        public IXamlType GetXamlType(Type type) => null;

        public IXamlType GetXamlType(string fullName) => null;

        public XmlnsDefinition[] GetXmlnsDefinitions() => Array.Empty<XmlnsDefinition>();
    }
}
