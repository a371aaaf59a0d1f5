/*
 * Carries the input for one grid column definition, matching GenFormGridField except that AggType
 * is the enum rather than a byte.
 */
using FennoRen.AspNetCore.Tools.DynamicGrid.Enums;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Dtos;

public class GenFormGridFieldCreateDto
{
    public int GenFormGridId { get; set; }
    public bool MergeColumn { get; set; }
    public string FieldName { get; set; }
    public string Caption { get; set; }
    public string Type { get; set; }
    public bool Visible { get; set; }
    /// <summary>
    /// When a value is omitted, right-to-left and mandatory are on, the width is the string "100",
    /// and format and edit type are empty.
    /// </summary>
    public bool RightToLeft { get; set; } = true;
    public string Format { get; set; } = "";
    public string Width { get; set; } = "100";
    public bool Mandatory { get; set; } = true;
    public string EditType { get; set; } = "";
    public short RowNumber { get; set; }
    public string Style { get; set; }
    public bool IsPkf { get; set; }
    public AggType? AggType { get; set; }
    public bool IsColorable { get; set; }
    public bool IsFixed { get; set; }
    public string FormName { get; set; }
    public string GridName { get; set; }
    public int? FkfSystem { get; set; }
}
