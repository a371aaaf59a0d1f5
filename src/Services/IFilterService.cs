/*
 * Declares a single method that turns a possibly null filter list into a clause string.
 */
using FennoRen.AspNetCore.Tools.DynamicGrid.Dtos;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Services
{
    public interface IFilterService
    {
        string BuildFilterClause(List<Filters>? filters);
    }
}
