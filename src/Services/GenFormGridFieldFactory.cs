/*
 * Builds one grid-field definition for each public instance property of T. The caption,
 * visibility, primary-key flag, format and aggregation come from attributes on the property, and
 * every other setting takes a fixed default.
 */
using FennoRen.AspNetCore.Tools.DynamicGrid.Attributes;
using FennoRen.AspNetCore.Tools.DynamicGrid.Dtos;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Services;

public static class GenFormGridFieldFactory
{
    public static List<GenFormGridFieldCreateDto> CreateFrom<T>(int? gridId, string formName, string gridName, int? fkfSystem)
    {
        var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
        // The lambda captures this counter and increments it while ToList enumerates, so fields
        // are numbered 1, 2, 3 in reflection order.
        short rowNumber = 1;

        return properties.Select(p =>
        {
            var display = p.GetCustomAttribute<DisplayAttribute>();
            var visibleAttr = p.GetCustomAttribute<VisibleAttribute>();
            var pkfAttr = p.GetCustomAttribute<PkfAttribute>();
            var formatAttr = p.GetCustomAttribute<DisplayFormatAttribute>();
            var aggAttr = p.GetCustomAttribute<AggregationAttribute>();

            // A missing gridId becomes 0, and a property without VisibleAttribute is hidden.
            return new GenFormGridFieldCreateDto
            {
                GenFormGridId = gridId ?? 0,
                MergeColumn = false,
                RightToLeft = true,

                FieldName = p.Name,
                Caption = display?.Name ?? p.Name,
                Type = MapType(p.PropertyType),
                Format = formatAttr?.DataFormatString ?? "",
                Visible = visibleAttr?.Visible ?? false,
                Width = "100",
                RowNumber = rowNumber++,
                Style = null,
                Mandatory = true,
                IsPkf = pkfAttr?.IsPkf ?? false,
                AggType = aggAttr?.Type,
                IsColorable = false,
                IsFixed = false,
                EditType = string.Empty,
                FormName = formName,
                GridName = gridName,
                FkfSystem = fkfSystem,
            };
        }).ToList();
    }

    /// <summary>
    /// Nullable types are unwrapped first, so int? maps like int. Unmatched types such as Guid fall
    /// back to "text".
    /// </summary>
    private static string MapType(Type type)
    {
        var t = Nullable.GetUnderlyingType(type) ?? type;

        if (t == typeof(string)) return "text";
        if (t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte)) return "number";
        if (t == typeof(float) || t == typeof(double) || t == typeof(decimal)) return "decimal";
        if (t == typeof(bool)) return "checkbox";
        if (t == typeof(DateTime) || t == typeof(DateOnly)) return "date";

        return "text";
    }
}
