// Stand-in for the CommunityToolkit.WinUI.* packages (not served): namespaces that first-commit files import
// with a using directive but take no member from. A namespace exists only where a type is declared in it, so
// each holds one internal, member-less marker.
namespace CommunityToolkit.WinUI.Helpers
{
    internal static class NamespaceMarker
    {
    }
}

namespace CommunityToolkit.WinUI.Extensions
{
    internal static class NamespaceMarker
    {
    }
}

namespace CommunityToolkit.WinUI.UI
{
    internal static class NamespaceMarker
    {
    }
}

namespace CommunityToolkit.WinUI.UI.Animations
{
    internal static class NamespaceMarker
    {
    }
}

namespace CommunityToolkit.WinUI.Animations
{
    internal static class NamespaceMarker
    {
    }
}

namespace CommunityToolkit.WinUI.Converters
{
    internal static class NamespaceMarker
    {
    }
}

namespace CommunityToolkit.WinUI.Controls.Primitives
{
    internal static class NamespaceMarker
    {
    }
}

namespace CommunityToolkit.WinUI.UI.Controls.Primitives
{
    internal static class NamespaceMarker
    {
    }
}

namespace CommunityToolkit.WinUI.UI.Controls.DataGridInternals
{
    internal static class NamespaceMarker
    {
    }
}

namespace CommunityToolkit.WinUI.Notifications.RawNotifications
{
    internal static class NamespaceMarker
    {
    }
}
