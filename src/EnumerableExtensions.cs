/*
 * Builds a nested group tree from an in-memory sequence, with one level per grouping descriptor.
 * GroupByMany starts at level zero. Each level reads its key by reflection, orders the groups with
 * CompareKeys, and recurses on each group's materialized items for the next descriptor. Leaves
 * therefore hold the items and inner nodes hold child GroupResults. Each group's aggregates come
 * from QueryableExtensions.ComputeAggregates, using that level's descriptor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FennoRen.AspNetCore.Tools.DynamicGrid
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<GroupResult> GroupByMany<T>(this IEnumerable<T> source, IList<Group> groupings)
            => GroupByManyInternal(source, groupings, 0);

        private static IEnumerable<GroupResult> GroupByManyInternal<T>(IEnumerable<T> source, IList<Group> groupings, int level)
        {
            if (groupings.Count == 0)
                yield break;

            var current = groupings[level];
            var property = typeof(T).GetProperty(current.Field, BindingFlags.Public | BindingFlags.Instance);

            bool descending = string.Equals(current.Dir, "desc", StringComparison.OrdinalIgnoreCase);

            // A field that is not a public instance property of T leaves property null, so every
            // item gets a null key and they all fall into a single group.
            IEnumerable<IGrouping<object, T>> grouped = source.GroupBy(item => property?.GetValue(item));

            // With CompareKeys, null keys sort first when ascending and last when descending.
            grouped = descending
                ? grouped.OrderByDescending(g => g.Key, Comparer<object>.Create(CompareKeys))
                : grouped.OrderBy(g => g.Key, Comparer<object>.Create(CompareKeys));

            foreach (var group in grouped)
            {
                // Materialized once so Count, the aggregates and the recursive call all see the
                // same items.
                var items = group.ToList();
                bool hasSubgroups = level + 1 < groupings.Count;

                var result = new GroupResult
                {
                    Value = group.Key,
                    Field = current.Field,
                    Count = items.Count,
                    HasSubgroups = hasSubgroups,
                    Items = hasSubgroups
                        ? (IEnumerable)GroupByManyInternal(items, groupings, level + 1).ToList()
                        : items,
                    Aggregates = QueryableExtensions.ComputeAggregates(items, current.Aggregates)
                };

                yield return result;
            }
        }

        /// <summary>
        /// Compares two group keys. Null keys are treated as "less than" non-null keys;
        /// non-null keys are compared with the default comparer.
        /// </summary>
        private static int CompareKeys(object x, object y)
        {
            if (x == null && y == null) return 0;
            if (x == null) return -1;
            if (y == null) return 1;

            return Comparer<object>.Default.Compare(x, y);
        }
    }
}
