/*
 * Base-information row with a title, optional system, type and parent links, ordering, colour,
 * code, two extra data strings, an active flag and optional add, edit and delete timestamps.
 */
using System;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Models;

public partial class PayTblBaseInfo
{
    public int Pkid { get; set; }

    public string FldTitle { get; set; } = null!;

    public int? FkSystem { get; set; }

    public short? FkType { get; set; }

    public int? FkParent { get; set; }

    public string? FldDesc { get; set; }

    public int? FldSign { get; set; }

    public string? FldExtraData1 { get; set; }

    public string? FldExtraData2 { get; set; }

    public short? FldOrder { get; set; }

    public string? FldColColor { get; set; }

    public bool? IsActive { get; set; }

    public DateTime? FldAddDate { get; set; }

    public DateTime? FldEditDate { get; set; }

    public DateTime? FldDelDate { get; set; }

    public string? FldCode { get; set; }
}
