/*
 * Marks a property with one AggType value, kept in the read-only Type property.
 */
using FennoRen.AspNetCore.Tools.DynamicGrid.Enums;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class AggregationAttribute(AggType type) : Attribute
    {
        public AggType Type { get; } = type;
    }
}
