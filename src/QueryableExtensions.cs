/*
 * Runs a grid request against an IQueryable and packages the outcome. The filter is applied first.
 * The total and the overall aggregates are then taken from the filtered data before any paging.
 * Sorting comes next, with group fields placed ahead of the requested sort. Grouped requests are
 * materialized whole and passed to GroupByMany, while ungrouped ones are paged and listed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;

namespace FennoRen.AspNetCore.Tools.DynamicGrid
{
    public static class QueryableExtensions
    {
        public static DataSourceResult ToDataSourceResult<T>(this IQueryable<T> queryable, DataSourceRequest request)
            => queryable.ToDataSourceResult(
                request.Take,
                request.Skip,
                request.Sort,
                request.Filter,
                request.Aggregate,
                request.Group
            );

        public static DataSourceResult ToDataSourceResult<T>(
            this IQueryable<T> queryable,
            int take,
            int skip,
            IEnumerable<Sort> sort,
            Filter filter,
            IEnumerable<Aggregator> aggregates,
            IEnumerable<Group> group)
        {
            queryable = ApplyFilter(queryable, filter);

            // Counted after filtering but before paging, so Total is the full match count rather
            // than the page size.
            int total = queryable.Count();

            // When aggregates are requested, this loads the whole filtered query into memory,
            // because ComputeAggregates lists any source that is not already an IList.
            var aggregateResults = ComputeAggregates(queryable, aggregates);

            var groupList = group?.ToList();
            var sortList = sort?.ToList() ?? new List<Sort>();

            IEnumerable<Sort> effectiveSort = sortList;

            // Group fields lead so rows stay contiguous by group; for example, group Region desc
            // with sort Name orders by Region descending, then Name ascending.
            if (groupList != null && groupList.Count > 0)
            {
                // Desired final order: group1 → group2 → group3 → existing sort fields
                effectiveSort = groupList
                    .Select(g => new Sort { Field = g.Field, Dir = g.Dir })
                    .Concat(effectiveSort);
            }

            queryable = ApplySort(queryable, effectiveSort);

            var result = new DataSourceResult { Total = total, Aggregates = aggregateResults };

            // On the grouped path skip and take are not used, so every filtered row is loaded.
            if (groupList != null && groupList.Count > 0)
            {
                // Grouping applies to the full filtered and sorted data set.
                result.Groups = queryable.ToList().GroupByMany(groupList);
            }
            else
            {
                // A take of zero or less disables paging; for example, skip 20 with take 10
                // returns rows 21 to 30 of the sorted set.
                if (take > 0)
                    queryable = queryable.Skip(skip).Take(take);

                result.Data = queryable.ToList();
            }

            return result;
        }

        private static IQueryable<T> ApplyFilter<T>(IQueryable<T> queryable, Filter filter)
        {
            if (filter == null)
                return queryable;

            // Build a parameterized Dynamic LINQ expression and pass the filter
            // values positionally.
            var (expression, values) = filter.ToDynamicLinq(typeof(T));

            // A lone neutral leaf adds no Where clause, but a composite still yields parenthesized
            // text and is applied.
            if (string.IsNullOrWhiteSpace(expression) || expression == "1=1")
                return queryable;

            return queryable.Where(expression, values.ToArray());
        }

        private static IQueryable<T> ApplySort<T>(IQueryable<T> queryable, IEnumerable<Sort> sort)
        {
            // Entries with blank or non-path fields are dropped. The rest are joined into text
            // such as "Region descending,Name ascending" for a single OrderBy call.
            var sorts = sort?.Where(s => !string.IsNullOrWhiteSpace(s.Field) && Filter.IsValidMemberPath(s.Field)).ToList();

            if (sorts == null || !sorts.Any())
                return queryable;

            var expression = string.Join(",", sorts.Select(s => s.ToExpression()));

            return queryable.OrderBy(expression);
        }

        public static Dictionary<string, Dictionary<string, object>> ComputeAggregates<T>(
            IEnumerable<T> source,
            IEnumerable<Aggregator> aggregates)
        {
            // Returns null when no descriptor names a field, and also when every metric yields
            // null, so callers never receive an empty dictionary.
            var list = aggregates?.Where(a => !string.IsNullOrWhiteSpace(a.Field)).ToList();

            if (list == null || !list.Any())
                return null;

            var items = source as IList<T> ?? source.ToList();

            var result = new Dictionary<string, Dictionary<string, object>>();

            foreach (var agg in list)
            {
                var property = typeof(T).GetProperty(agg.Field, BindingFlags.Public | BindingFlags.Instance);
                var metric = (agg.Aggregate ?? "").Trim().ToLowerInvariant();

                // count needs no property and counts every item. The other metrics need a public
                // instance property named by Field, and unknown metrics give null and are skipped.
                object val = metric switch
                {
                    "count" => items.Count,
                    "sum" => property != null ? Sum(items, property) : null,
                    "average" => property != null ? Average(items, property) : null,
                    "min" => property != null ? Min(items, property) : null,
                    "max" => property != null ? Max(items, property) : null,
                    _ => null
                };

                if (val == null)
                    continue;

                // Results are keyed by field and then by lowercased metric, e.g. Price maps to sum
                // and max; a repeated field and metric keeps the last value.
                if (!result.TryGetValue(agg.Field, out var fieldDict))
                    result[agg.Field] = fieldDict = new Dictionary<string, object>();

                fieldDict[metric] = val;
            }

            return result.Count > 0 ? result : null;
        }

        private static IEnumerable<double> Numbers<T>(IEnumerable<T> items, PropertyInfo property)
        {
            foreach (var item in items)
            {
                var value = property.GetValue(item);

                // Null values are skipped, so they count toward neither sums nor averages; all
                // other values are converted using the invariant culture.
                if (value != null)
                    yield return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
        }

        private static object Sum<T>(IEnumerable<T> items, PropertyInfo property)
            => Numbers(items, property).Sum();

        private static object Average<T>(IEnumerable<T> items, PropertyInfo property)
        {
            var numbers = Numbers(items, property).ToList();

            // An empty set averages to 0, as Sum also gives 0, while Min and Max return null so
            // their entries are left out.
            return numbers.Count > 0 ? numbers.Average() : 0d;
        }

        private static object Min<T>(IEnumerable<T> items, PropertyInfo property)
        {
            var numbers = Numbers(items, property).ToList();

            return numbers.Count > 0 ? numbers.Min() : null;
        }

        private static object Max<T>(IEnumerable<T> items, PropertyInfo property)
        {
            var numbers = Numbers(items, property).ToList();

            return numbers.Count > 0 ? numbers.Max() : null;
        }
    }
}
