using System;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Swagger
{
    /// <summary>
    /// Marks a property on a parameter model (e.g. <see cref="DataSourceRequest"/>)
    /// so that <see cref="SwaggerParameterIgnoreFilter"/> removes it from the generated
    /// Swagger document. The attribute does not affect model binding.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SwaggerParameterIgnoreAttribute : Attribute
    {
    }
}
