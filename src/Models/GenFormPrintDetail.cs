/*
 * One column in a print layout, linked by FkfFormPrint: font styling, title, order, visibility,
 * width, alignment, decimal places, thousand separator, aggregate function, grouping key, checkbox
 * display and duplicate handling.
 */
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Models;

public partial class GenFormPrintDetail
{
    public int PkfFormPrintDetail { get; set; }

    public int FkfFormPrint { get; set; }

    public string FontName { get; set; } = null!;

    public bool FontBold { get; set; }

    public bool FontItalic { get; set; }

    public double FontSize { get; set; }

    public bool FontUnderline { get; set; }

    public bool FontStrikethrough { get; set; }

    public string ColumnName { get; set; } = null!;

    public int Rorder { get; set; }

    public string Rtitle { get; set; } = null!;

    public bool Rprint { get; set; }

    public decimal Rwidth { get; set; }

    public string? RaggregateFunction { get; set; }

    public string RalignmentH { get; set; } = null!;

    public string RalignmentV { get; set; } = null!;

    public int RdecimalPlace { get; set; }

    public bool RthousandSeparator { get; set; }

    public string ColumnKey { get; set; } = null!;

    public bool ColumnCheckBox { get; set; }

    /// <summary>
    /// null! only silences the nullable warning, so the value stays null until it is assigned.
    /// </summary>
    public string Duplicates { get; set; } = null!;

    /// <summary>
    /// Ignored for System.Text.Json and validation, so serialization does not follow the link back
    /// to the parent print.
    /// </summary>
    [ValidateNever]
    [JsonIgnore]
    public virtual GenFormPrint FkfFormPrintNavigation { get; set; } = null!;
}
