/*
 * Adds list helpers: appending a sequence item by item, and picking the key value that occurs most
 * often in a collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeZo.Core
{
    public static class ListExtensions
    {
        public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach(T item in items)
            {
                list.Add(item);
            }
        }

        /// <summary>
        /// Groups by the selected key and returns the key of the largest group. On a tie, the key
        /// seen first wins, because GroupBy keeps the order of first appearance and
        /// OrderByDescending is stable; for example, ["A","B","A"] gives "A". An empty input gives
        /// default(R).
        /// </summary>
        public static R SelectMostPopular<T, R>(this IEnumerable<T> list, Func<T, R> selector)
        {
            var group = list.GroupBy(selector)
                .OrderByDescending(g => g.Count())
                .FirstOrDefault();
            return group == null ? default(R) : group.Key;
        }

        /// <summary>
        /// Same as above, but groups keys with the given comparer, for example byte arrays compared
        /// by content.
        /// </summary>
        public static R SelectMostPopular<T, R>(this IList<T> list, Func<T, R> selector, IEqualityComparer<R> comparer)
        {
            var group = list.GroupBy(selector, comparer)
                .OrderByDescending(g => g.Count())
                .FirstOrDefault();
            return group == null ? default(R) : group.Key;
        }
    }
}
