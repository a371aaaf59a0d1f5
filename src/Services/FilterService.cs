/*
 * Turns a list of filter descriptors into a SQL condition fragment. Each filter's field is
 * bracket-quoted and its operation chosen, and its value is written into the text as a literal.
 * Comparisons take values from FormatValue, LIKE patterns from Escape, IN lists from a JSON
 * integer array and ranges from CalcForBetween. Non-empty clauses are joined with AND. No state is
 * kept between calls.
 */
using System.Globalization;
using Newtonsoft.Json;
using FennoRen.AspNetCore.Tools.DynamicGrid.Dtos;
using FennoRen.AspNetCore.Tools.DynamicGrid.Enums;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Services;

public class FilterService : IFilterService
{
    /// <summary>
    /// An empty list gives an empty string, and an unknown operation throws NotSupportedException.
    /// For example, Equals on field Code with value "abc" gives "[Code] = 'abc' ".
    /// </summary>
    public string BuildFilterClause(List<Filters> filters)
    {
        var clauses = new List<string>();

        foreach (var filter in filters)
        {
            var value = FormatValue(filter.Value);
            var field = QuoteIdentifier(filter.Field);

            // For In and NotIn the value must be a JSON array of integers, so "[1,2]" gives "[Id]
            // IN ( 1 , 2) ". IncludeAll and IncludeAny split the value on spaces, so "red big"
            // gives "([F] LIKE N'%red%' AND [F] LIKE N'%big%')".
            string clause = filter.Type switch
            {
                FilterOperation.Equals => $"{field} = {value} ",
                FilterOperation.NotEquals => $"{field} <> {value} ",
                FilterOperation.GreaterThan => $"{field} > {value} ",
                FilterOperation.GreaterThanOrEqual => $"{field} >= {value} ",
                FilterOperation.LessThan => $"{field} < {value} ",
                FilterOperation.LessThanOrEqual => $"{field} <= {value} ",
                FilterOperation.Contains => $"{field} LIKE N'%{Escape(filter.Value)}%' ",
                FilterOperation.NotContains => $"{field} NOT LIKE N'%{Escape(filter.Value)}%' ",
                FilterOperation.StartWith => $"{field} LIKE N'{Escape(filter.Value)}%' ",
                FilterOperation.EndWith => $"{field} LIKE N'%{Escape(filter.Value)}' ",
                FilterOperation.In => field + " IN ( " + string.Join(" , ", JsonConvert.DeserializeObject<List<int>>(filter.Value.ToString())) + ") ",
                FilterOperation.NotIn => field + " NOT IN( " + string.Join(",", JsonConvert.DeserializeObject<List<int>>(filter.Value.ToString())) + ") ",
                FilterOperation.Between => CalcForBetween(filter),
                FilterOperation.IsNull => field + " IS NULL ",
                FilterOperation.IsNotNull => field + " IS NOT NULL ",
                FilterOperation.IncludeAll => "(" + string.Join(" AND ",
                    filter.Value.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries)
                        .Select(x => $"{field} LIKE N'%{x.Replace("'", "''")}%'")) + ")",
                FilterOperation.IncludeAny => "(" + string.Join(" OR ",
                    filter.Value.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries)
                        .Select(x => $"{field} LIKE N'%{x.Replace("'", "''")}%'")) + ")",
                _ => throw new NotSupportedException($"عملگر فیلتر پشتیبانی نمی‌شود: {filter.Type}")
            };

            // CalcForBetween returns an empty string when it can't build a range. Skipping that
            // result keeps an empty term out of the AND join.
            if (clause != "")
                clauses.Add(clause);
        }

        return string.Join(" AND ", clauses);
    }

    /// <summary>
    /// Doubles each single quote so the value stays inside a quoted literal. A null value stays
    /// null.
    /// </summary>
    private static string Escape(object value)
        => value?.ToString()?.Replace("'", "''");

    /// <summary>
    /// Each dot-separated part is trimmed, stripped of outer brackets, has any inner "]" doubled
    /// and is wrapped in brackets. So "dbo.Name]x" becomes "[dbo].[Name]]x]", and a null name gives
    /// "[]".
    /// </summary>
    private static string QuoteIdentifier(string name)
        => string.Join(".", (name ?? string.Empty).Split('.')
            .Select(part => "[" + part.Trim().Trim('[', ']').Replace("]", "]]") + "]"));

    /// <summary>
    /// Numbers use the invariant culture so the decimal separator is always a dot. Dates are
    /// written in ISO form with milliseconds, and bools as 1 or 0. Any other type falls back to a
    /// quoted, escaped string.
    /// </summary>
    private static string FormatValue(object value)
    {
        switch (value)
        {
            case null:
                return "NULL";
            case string s:
                return $"'{Escape(s)}'";
            case bool b:
                return b ? "1" : "0";
            case DateTime dt:
                return $"'{dt.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture)}'";
            case byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal:
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            default:
                return $"'{Escape(value)}'";
        }
    }

    /// <summary>
    /// The value is read as a JSON array and must hold exactly two entries, else the result is
    /// empty. Json.NET yields long or double for numbers. With [10, 20] the result is "[F] BETWEEN
    /// 10 AND 20". With [null, 5] it is "[F] &lt;= 5".
    /// </summary>
    private static string CalcForBetween(Filters filter)
    {
        // A null value is read as "[]", which fails the count check below.
        var items = JsonConvert.DeserializeObject<List<object>>(filter.Value?.ToString() ?? "[]") ?? [];

        if (items.Count != 2)
            return "";

        var first = items[0];
        var second = items[1];
        var field = QuoteIdentifier(filter.Field);

        // عدد
        if (first != null && second != null &&
            (first is long || first is int || first is double) &&
            (second is long || second is int || second is double))
        {
            // Two numbers skip quoting and are written in invariant culture.
            var num1 = FormatValue(first);
            var num2 = FormatValue(second);

            return $"{field} BETWEEN {num1} AND {num2}";
        }

        // رشته یا تاریخ
        if (first is string or DateTime && second is string or DateTime)
        {
            // Strings and dates may be mixed here, and both are written as quoted literals.
            return $"{field} BETWEEN {FormatValue(first)} AND {FormatValue(second)}";
        }

        // فقط از مقدار اول
        if (first != null && second == null)
        {
            // A lone lower bound must be an integer, string or date; any other type reaches the
            // empty result.
            if (first is long or int or string or DateTime)
            {
                return $"{field} >= {FormatValue(first)}";
            }
        }

        // فقط از مقدار دوم
        if (first == null && second != null)
        {
            // An upper bound alone follows the same type rule as a lower bound alone.
            if (second is long or int or string or DateTime)
            {
                return $"{field} <= {FormatValue(second)}";
            }
        }

        return "";
    }
}
