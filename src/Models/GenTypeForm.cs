/*
 * Form type name tied to a system by FkfSystem.
 */
namespace FennoRen.AspNetCore.Tools.DynamicGrid.Models;

public partial class GenTypeForm
{
    public int PkfTypeForm { get; set; }

    public string TypeForm { get; set; } = null!;

    public int FkfSystem { get; set; }
}
