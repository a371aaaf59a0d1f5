/*
 * Describes one filter control on a form, linked by FkfForm, with optional type, field, title and
 * endpoint.
 */
namespace FennoRen.AspNetCore.Tools.DynamicGrid.Models;

public partial class GenFormFilter
{
    public int Id { get; set; }

    public int FkfForm { get; set; }

    public string? ComponentType { get; set; }

    public string? FieldName { get; set; }

    public string? Title { get; set; }

    public bool? IsBasic { get; set; }

    public string? Endpoint { get; set; }
}
