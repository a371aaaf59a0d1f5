/*
 * One print layout for a form, linked by FkfForm: title font and style, paper settings, up to four
 * signatures, ISO header fields, a procedure name with four default parameter strings, and its
 * column details. Every text field except the navigation is nullable, unlike the create DTO, which
 * defaults these strings to empty.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Models;

public partial class GenFormPrint
{
    public int PkfFormPrint { get; set; }

    public int FkfForm { get; set; }

    public string? ReportTitle { get; set; }

    public string? ReportName { get; set; }

    public string? PaperSize { get; set; }

    public bool? PaperDirection { get; set; }

    public string? RowSeparator { get; set; }

    public string? FontNameTitle { get; set; }

    public bool FontBoldTitle { get; set; }

    public bool FontItalicTitle { get; set; }

    public double? FontSizeTitle { get; set; }

    public bool FontUnderlineTitle { get; set; }

    public bool FontStrikethroughTitle { get; set; }

    public bool ReportDefault { get; set; }

    public bool Signature { get; set; }

    public string? FirstSignature { get; set; }

    public string? TwoSignature { get; set; }

    public string? ThreeSignature { get; set; }

    public string? FourSignature { get; set; }

    public bool Iso { get; set; }

    public string? FormNo { get; set; }

    public string? ReviwDate { get; set; }

    public string? ReviwNo { get; set; }

    public bool PrintCreateDate { get; set; }

    public string? ProcedureName { get; set; }

    public string? DefaultParameters1 { get; set; }

    public string? DefaultParameters2 { get; set; }

    public string? DefaultParameters3 { get; set; }

    public bool PrintAdvance { get; set; }

    public string? DefaultParameters4 { get; set; }

    /// <summary>
    /// Skipped by System.Text.Json and by MVC validation, so a posted print needs no form object.
    /// This also keeps the GenForm to GenFormPrints to GenForm back-reference out of the output.
    /// </summary>
    [ValidateNever]
    [JsonIgnore]
    public virtual GenForm FkfFormNavigation { get; set; } = null!;

    /// <summary>
    /// Starts as an empty list, so a new instance never has a null details collection.
    /// </summary>
    public virtual ICollection<GenFormPrintDetail> GenFormPrintDetails { get; set; } = new List<GenFormPrintDetail>();
}
