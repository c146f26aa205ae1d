/*
 * Flattens a tree lazily in depth-first pre-order: each item is yielded before all of its
 * descendants. The selector must return a non-null sequence, and a cycle in the tree would make
 * the recursion run forever.
 */
namespace MelneDor.HostApp.Presentation.Extensions
{
    public static class LinqTreeExtension
    {
        public static IEnumerable<T> SelectNestedChildren<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> selector)
        {
            foreach (var item in source)
            {
                yield return item;

                foreach (var child in selector(item).SelectNestedChildren(selector))
                {
                    yield return child;
                }
            }
        }
    }
}
