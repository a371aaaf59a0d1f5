/*
 * Attaches a settable name string to a class through an attribute.
 */
namespace FennoRen.AspNetCore.Tools.DynamicGrid.Attributes
{


    [AttributeUsage(AttributeTargets.Class)]
    public class SpNameAttribute(string name) : Attribute
    {
        public string Name { get; set; } = name;
    }
}
