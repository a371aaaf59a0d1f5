/*
 * Stores one grid column: caption, type, format, width, visibility and flags for merging, key,
 * colour and fixing. It is linked by GenFormGridId and optionally by form name, grid name and
 * system.
 */
using System;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Models;

public partial class GenFormGridField
{
    public int PkfFormGridField { get; set; }

    public int RowNumber { get; set; }

    public string? FormName { get; set; }

    public string? GridName { get; set; }

    public int? FkfSystem { get; set; }

    public string FieldName { get; set; } = null!;

    public string Caption { get; set; } = null!;

    public string? Type { get; set; }

    public string? Format { get; set; }

    public bool Visible { get; set; }

    public bool MergeColumn { get; set; }

    public string Width { get; set; } = null!;

    public bool Mandatory { get; set; }

    public string? EditType { get; set; }

    public bool RightToLeft { get; set; }

    public int GenFormGridId { get; set; }

    public string? Style { get; set; }

    public bool IsPkf { get; set; }

    /// <summary>
    /// Stored as a nullable byte, while GenFormGridFieldCreateDto uses the AggType enum and
    /// AggTypeExtensions names it.
    /// </summary>
    public byte? AggType { get; set; }

    public int? UserId { get; set; }

    public bool IsColorable { get; set; }

    public bool IsFixed { get; set; }
}
