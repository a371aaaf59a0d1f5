namespace FennoRen.AspNetCore.Tools.DynamicGrid.Dtos.GenFormPrints;

/// <summary>
/// One column of a report being created; the fields match GenFormPrintDetail except the keys.
/// </summary>
public class GenFormPrintDetailCreateDto
{
    public string FontName { get; set; } = "";   //نام فونت فیلد
    public bool FontBold { get; set; }   //پر رنگ فیلد
    public bool FontItalic { get; set; }   //مورب فیلد
    public double FontSize { get; set; }   //سایز فیلد
    public bool FontUnderline { get; set; }   //زیر خط دار فیلد
    public bool FontStrikethrough { get; set; }   //خط خورده فیلد
    public string ColumnName { get; set; } = "";   //نام فیلد
    /// <summary>
    /// Display position among the report's columns.
    /// </summary>
    public int Rorder { get; set; }   //ترتیب نمایش
    public string Rtitle { get; set; } = "";   //عنوان نمایش
    public bool Rprint { get; set; }   //قابل نمایش یا پنهان باشد
    public decimal Rwidth { get; set; }   //پهنای فیلد
    public string RaggregateFunction { get; set; } = "";   //تابع تجمعی
    public string RalignmentH { get; set; } = "";   //تراز افقی
    public string RalignmentV { get; set; } = "";   //تراز عمودی
    public int RdecimalPlace { get; set; }   //تعداد رقم اعشار
    public bool RthousandSeparator { get; set; }   //جدا کننده هزارگان
    public string ColumnKey { get; set; } = "";   //کلید گروه
    public bool ColumnCheckBox { get; set; }   //نمایش چک باکس
    /// <summary>
    /// Free text picking which of the repeated values to show.
    /// </summary>
    public string Duplicates { get; set; } = "";   //نمایش از بین موارد تکراری اول-آخر-همه
}
