/*
 * Turns a tree of grid filter descriptors into one System.Linq.Dynamic.Core predicate string plus
 * a list of positional values. ToDynamicLinq creates the shared values list, and Build walks the
 * tree depth first, so each leaf's placeholder number equals the list length at the moment it is
 * visited. Leaves that cannot be used become the neutral "1=1". Comparison values are first
 * coerced to the property's type by ConvertValue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace FennoRen.AspNetCore.Tools.DynamicGrid
{
    public class Filter
    {
        /// <summary>
        /// Accepts dot-separated identifiers such as Customer.Name; anything with spaces or
        /// operators fails, and the leaf becomes neutral.
        /// </summary>
        private static readonly Regex MemberPathPattern =
            new Regex(@"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)*$", RegexOptions.Compiled);

        public string Field { get; set; }
        public string Operator { get; set; }
        public object Value { get; set; }
        public string Logic { get; set; }
        public IEnumerable<Filter> Filters { get; set; }

        /// <summary>
        /// Builds a System.Linq.Dynamic.Core expression (and a parallel list of values)
        /// equivalent to this filter tree, targeting the given entity type.
        /// Every value occurrence uses a positional placeholder (<c>@0</c>,
        /// <c>@1</c>, ...).
        /// </summary>
        public (string Expression, List<object> Values) ToDynamicLinq(Type entityType)
        {
            var values = new List<object>();
            var expression = Build(this, entityType, values);

            return (expression, values);
        }

        internal static bool IsValidMemberPath(string field)
            => !string.IsNullOrWhiteSpace(field) && MemberPathPattern.IsMatch(field);

        private static string Build(Filter filter, Type entityType, List<object> values)
        {
            // A node with child filters is a composite: its own Field and Operator are ignored,
            // and the children are joined with OR only when Logic is "or", otherwise with AND. For
            // example, children Price eq 5 then Name contains "Ab" give (Price == @0) AND
            // (Name.ToLower().Contains(@1)), with values holding the converted 5 and "ab".
            if (filter.Filters != null && filter.Filters.Any())
            {
                var logic = string.Equals(filter.Logic, "or", StringComparison.OrdinalIgnoreCase) ? " OR " : " AND ";
                var parts = filter.Filters.Select(f => $"({Build(f, entityType, values)})");

                return string.Join(logic, parts);
            }

            if (string.IsNullOrWhiteSpace(filter.Field) || string.IsNullOrWhiteSpace(filter.Operator) || !IsValidMemberPath(filter.Field))
                return "1=1";

            // Read before this leaf adds its value, so it is the index that value will occupy.
            int index = values.Count;
            string op = filter.Operator.Trim().ToLowerInvariant();

            // These checks add no value, so they leave the list and later indices unchanged.
            switch (op)
            {
                case "isnull":
                    return $"{filter.Field} == null";
                case "isnotnull":
                    return $"{filter.Field} != null";
                case "isempty":
                    return $"{filter.Field} == \"\"";
                case "isnotempty":
                    return $"{filter.Field} != \"\"";
            }

            if (op == "contains" || op == "doesnotcontain" || op == "startswith" || op == "endswith")
            {
                // Both sides are lowercased, so these text matches ignore case; a null value
                // becomes the empty string.
                values.Add((filter.Value?.ToString() ?? "").ToLowerInvariant());

                // Non-string properties are compared through their string form.
                var prop = entityType.GetProperty(filter.Field);
                // A nested path or an unknown name finds no property here, so it is also wrapped
                // and compared through its string form.
                string lhs = (prop != null && prop.PropertyType == typeof(string))
                    ? filter.Field
                    : $"(\"\" + {filter.Field})";

                return op switch
                {
                    "contains" => $"{lhs}.ToLower().Contains(@{index})",
                    "doesnotcontain" => $"!{lhs}.ToLower().Contains(@{index})",
                    "startswith" => $"{lhs}.ToLower().StartsWith(@{index})",
                    "endswith" => $"{lhs}.ToLower().EndsWith(@{index})",
                    _ => "1=1"
                };
            }

            object converted = ConvertValue(filter.Field, filter.Value, entityType);
            values.Add(converted);

            return op switch
            {
                "eq" => $"{filter.Field} == @{index}",
                "neq" => $"{filter.Field} != @{index}",
                "lt" => $"{filter.Field} < @{index}",
                "lte" => $"{filter.Field} <= @{index}",
                "gt" => $"{filter.Field} > @{index}",
                "gte" => $"{filter.Field} >= @{index}",
                _ => "1=1"
            };
        }

        /// <summary>
        /// Coerces the raw filter value to the CLR type of the targeted entity
        /// property. If the property is unknown or the conversion fails, the raw
        /// value is returned unchanged.
        /// </summary>
        private static object ConvertValue(string field, object rawValue, Type entityType)
        {
            // A null value is kept as null, so eq and neq compare the field against null.
            if (rawValue == null) return null;

            var prop = entityType.GetProperty(field);
            if (prop == null) return rawValue; // not a real column – let the expression handle it

            var targetType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;

            try
            {
                // Enum values are read as integers first, so 2 or "2" both map to the member with
                // value 2; a name such as "Red" fails to convert and falls back to the raw value.
                if (targetType.IsEnum)
                    return Enum.ToObject(targetType, Convert.ToInt64(rawValue));

                if (targetType == typeof(Guid))
                    return Guid.Parse(rawValue.ToString());

                return Convert.ChangeType(rawValue, targetType, CultureInfo.InvariantCulture);
            }
            catch
            {
                return rawValue;
            }
        }
    }
}
