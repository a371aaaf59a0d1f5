namespace FennoRen.AspNetCore.Tools.DynamicGrid.Attributes
{
    /// <summary>
    /// Flags whether a property is the row's key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PkfAttribute(bool isPkf) : Attribute
    {
        public bool IsPkf { get; set; } = isPkf;
    }
}
