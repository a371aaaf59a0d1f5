/*
 * System record with an optional parent id and active flag; it owns the forms whose FkfSystem
 * points here.
 */
using System.Collections.Generic;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Models;

public partial class GenSystem
{
    public int PkfSystem { get; set; }

    public string System { get; set; } = null!;

    public bool? IsActive { get; set; }

    public int? FkfParent { get; set; }

    public virtual ICollection<GenForm> GenForms { get; set; } = new List<GenForm>();
}
