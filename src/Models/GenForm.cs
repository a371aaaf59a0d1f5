/*
 * Form record belonging to one GenSystem, with an optional binary layout and collections of its
 * grids and print definitions. The collections start as empty lists.
 */
using System.Collections.Generic;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Models;

public partial class GenForm
{
    public int PkfForm { get; set; }

    public string FormName { get; set; } = null!;

    public int FkfSystem { get; set; }

    public byte[]? LayoutFile { get; set; }

    public int FkftypeForm { get; set; }

    public string? SkChar { get; set; }

    public int? FkfKeyType { get; set; }

    public virtual GenSystem FkfSystemNavigation { get; set; } = null!;

    public virtual ICollection<GenFormGrid> GenFormGrids { get; set; } = new List<GenFormGrid>();

    public virtual ICollection<GenFormPrint> GenFormPrints { get; set; } = new List<GenFormPrint>();
}
