// Stand-in for CommunityToolkit.Common (package CommunityToolkit.Common, not served): a first-commit file imports
// the namespace with a using directive but takes no member from it. A namespace exists only where a type is
// declared in it, so it holds one internal, member-less marker.
namespace CommunityToolkit.Common
{
    internal static class NamespaceMarker
    {
    }
}
