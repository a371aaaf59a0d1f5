namespace FennoRen.AspNetCore.Tools.DynamicGrid.Attributes
{
    /// <summary>
    /// Flags a property through a boolean Type value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PkfAttribute(bool type) : Attribute
    {
        public bool Type { get; set; } = type;
    }
}
