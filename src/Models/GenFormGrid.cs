/*
 * One grid on a form, linked through FkfForm to GenForm. It can carry a binary layout, a user, a
 * procedure name and input parameters.
 */
namespace FennoRen.AspNetCore.Tools.DynamicGrid.Models;

public partial class GenFormGrid
{
    public int PkfFormGrid { get; set; }

    public int FkfForm { get; set; }

    public byte[]? LayoutGrid { get; set; }

    public string GridName { get; set; } = null!;

    public byte TypeId { get; set; }

    public string? Style { get; set; }

    public int? UserId { get; set; }

    public string? SpName { get; set; }

    public string? InputParams { get; set; }

    public int? GridId { get; set; }

    public virtual GenForm FkfFormNavigation { get; set; } = null!;
}
