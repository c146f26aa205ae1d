using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Features;

namespace Tortenex.CrmDesktop.Common.Extensions
{
    public static class LinqExtension
    {
        /// <summary>
        /// Unlike ToDictionary, a repeated key overwrites: (a,1),(a,2) gives {a:2}. A null key
        /// still throws.
        /// </summary>
        public static Dictionary<TKey, TElement> ToDictionarySafe<TSource, TKey, TElement>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector,
            Func<TSource, TElement> elementSelector)
        {
            var result = new Dictionary<TKey, TElement>();

            foreach (var element in source)
            {
                var key = keySelector.Invoke(element);
                var value = elementSelector.Invoke(element);
                result[key] = value;
            }

            return result;
        }

        /// <summary>
        /// Add all the items from the source to the destination.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        public static IList<T> AddAll<T>(this IList<T> list, params T[] items)
        {
            // A null list comes back as is, so chained calls do not throw here.
            if (list != null && items != null)
            {
                // Null items are skipped, not added.
                foreach (var item in from T item in items where item != null select item)
                {
                    list.Add(item);
                }
            }

            return list;
        }

        public static IEnumerable<TResult> Choose<TSource, TResult>(this IEnumerable<TSource> source,
            Func<TSource, TResult> selector) where TResult : class
        {
            // Drops nulls and strings that IsSomething rejects, and all other values pass. The
            // selector runs lazily, once per enumeration.
            return source.Select(selector).Where(x => x switch
            {
                string s => s.IsSomething(true),
                null => false,
                _ => true
            }).Cast<TResult>();
        }

        public static LinkedList<T> ToLinkedList<T>(this IEnumerable<T> source)
        {
            return new LinkedList<T>(source);
        }

        /// <summary>
        /// Passes the value to the function and returns its result, so an expression can go on
        /// from a value; with ?. the function is skipped for null.
        /// </summary>
        public static TResult Let<T, TResult>(this T value, Func<T, TResult> func)
        {
            return func(value);
        }
    }
}
