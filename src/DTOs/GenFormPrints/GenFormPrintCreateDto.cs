using System.Collections.Generic;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Dtos.GenFormPrints;

/// <summary>
/// The empty-string defaults keep the non-null string fields from being null when a client leaves
/// them out.
/// </summary>
public class GenFormPrintCreateDto
{
    public int FkfForm { get; set; }   //فرم مورد نظر
    public string? ReportTitle { get; set; }   //عنوان گزارش
    public string ReportName { get; set; } = "";   //نام فایل گزارش
    public string? PaperSize { get; set; }   //سایز کاغذ
    /// <summary>
    /// Nullable, so a missing value stays null and is not saved as false.
    /// </summary>
    public bool? PaperDirection { get; set; }   //طول و عرض کاغذ
    public string? RowSeparator { get; set; }   //شروع خطوط گزارش برای نمایش
    public string? FontNameTitle { get; set; }   //نام فونت عنوان گزارش
    public bool FontBoldTitle { get; set; }   //پر رنگ عنوان گزارش
    public bool FontItalicTitle { get; set; }   //مورب عنوان گزارش
    public double? FontSizeTitle { get; set; }   //سایز عنوان گزارش
    public bool FontUnderlineTitle { get; set; }   //زیر خط دار عنوان گزارش
    public bool FontStrikethroughTitle { get; set; }   //خط خورده عنوان گزارش
    public bool ReportDefault { get; set; }   //گزارش پیش فرض
    public bool Signature { get; set; }   //استفاده از امضا در گزارش
    /// <summary>
    /// The signature fields default to empty strings, while the entity lets them be null.
    /// </summary>
    public string FirstSignature { get; set; } = "";   //امضا
    public string TwoSignature { get; set; } = "";   //امضا
    public string ThreeSignature { get; set; } = "";   //امضا
    public string FourSignature { get; set; } = "";   // امضا
    public bool Iso { get; set; }   //استفاده از قالب آیزو
    public string FormNo { get; set; } = "";   //شماره گزارش
    public string ReviwDate { get; set; } = "";   //تاریخ بازنگری
    public string ReviwNo { get; set; } = "";   //شماره بازنگری
    public bool PrintCreateDate { get; set; }   //پرینت تاریخ ساخت گزارش گزارش
    /// <summary>
    /// Stored procedure name, kept as plain text.
    /// </summary>
    public string ProcedureName { get; set; } = "";   //پروسیجر
    public string DefaultParameters1 { get; set; } = "";   //پارامترها
    public string DefaultParameters2 { get; set; } = "";   //پارامترها
    public string DefaultParameters3 { get; set; } = "";   //پارامترها
    public bool PrintAdvance { get; set; }   //پرینت پیشرفته
    public string DefaultParameters4 { get; set; } = "";   //پارامترها


    /// <summary>
    /// Starts as an empty list, so adding details never needs a null check.
    /// </summary>
    public List<GenFormPrintDetailCreateDto> GenFormPrintDetails { get; set; } = new();
}
