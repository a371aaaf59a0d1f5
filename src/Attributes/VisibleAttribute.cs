/*
 * Flags a property as visible or not with a settable boolean attribute.
 */
namespace FennoRen.AspNetCore.Tools.DynamicGrid.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class VisibleAttribute(bool visible) : Attribute
    {
        public bool Visible { get; set; } = visible;
    }
}
