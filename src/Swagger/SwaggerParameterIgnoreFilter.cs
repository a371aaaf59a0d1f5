/*
 * Removes documented operation parameters whose names match properties marked with
 * SwaggerParameterIgnoreAttribute on any of the action's parameter types.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Swagger
{
    /// <summary>
    /// A Swashbuckle <see cref="IOperationFilter"/> that strips any properties
    /// decorated with <see cref="SwaggerParameterIgnoreAttribute"/> from the documented
    /// parameters of an operation.
    /// </summary>
    public class SwaggerParameterIgnoreFilter : IOperationFilter
    {
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            if (operation.Parameters == null || operation.Parameters.Count == 0)
                return;

            // Only the direct public instance properties of each parameter type are inspected, and
            // the names from all parameter types go into one shared set.
            var ignoredNames = context.MethodInfo
                .GetParameters()
                .SelectMany(p => p.ParameterType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                .Where(p => p.GetCustomAttribute<SwaggerParameterIgnoreAttribute>() != null)
                .Select(p => p.Name)
                .ToHashSet();

            if (ignoredNames.Count == 0)
                return;

            // Names must match exactly, so ignoring Filter removes Filter and Filter.Field but not
            // Filters. The matches are copied first, because removing items while enumerating
            // Parameters would throw.
            foreach (var parameter in operation.Parameters.Where(p => ignoredNames.Any(name =>
                         p.Name == name ||                 // flattened property
                         p.Name.StartsWith(name + "."))) // flattened nested property
                         .ToList())
            {
                operation.Parameters.Remove(parameter);
            }
        }
    }
}
