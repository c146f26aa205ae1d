// Stand-in for CommunityToolkit.Common (package CommunityToolkit.Common, not served): first-commit files import
// the namespace with a using directive (StringExtensions.cs holds the one member they call). A namespace exists only where a type is
// declared in it, so it holds one internal, member-less marker.
namespace CommunityToolkit.Common
{
    internal static class NamespaceMarker
    {
    }
}
