/*
 * Calls IDynamicGridService from a host scope to export, print through saved or default layouts,
 * and choose output by type. It then calls PrintDataGridAsPdf directly to pin column placement,
 * alignment, number formats and template choice. Documents are read back as UTF-8 text. Cells and
 * Cell pick out the lines that start with a cell name and a bracketed box.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using FennoRen.AspNetCore.Tools.DynamicGrid;
using FennoRen.AspNetCore.Tools.DynamicGrid.Common;
using FennoRen.AspNetCore.Tools.DynamicGrid.Data;
using FennoRen.AspNetCore.Tools.DynamicGrid.Dtos;
using FennoRen.AspNetCore.Tools.DynamicGrid.Dtos.Crm;
using FennoRen.AspNetCore.Tools.DynamicGrid.Enums;
using FennoRen.AspNetCore.Tools.DynamicGrid.Models;
using FennoRen.AspNetCore.Tools.DynamicGrid.Services;

namespace DynamicGrid.Tests;

/// <summary>
/// Jobs 7-9 through IDynamicGridService as the example host builds it: export, print through a
/// layout and output by type; then the printer's layout rules. The report engine is the stand-in
/// of stubs/Stimulsoft, whose documents are plain text with one line per rendered cell.
/// </summary>
[Collection("host")]
public class PrintTests(HostFixture host)
{
    private static string Text(byte[] document) => Encoding.UTF8.GetString(document);

    /// <summary>The text of each cell with this name, in order.</summary>
    private static List<string> Cells(string document, string name)
        => Regex.Matches(document, $@"^{name} \[.*?\].*?: (.*)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToList();

    /// <summary>
    /// Returns the whole first line for the name, box included, or an empty string. The space after
    /// the name keeps Amount from matching AmountHead, and the name goes into the pattern
    /// unescaped.
    /// </summary>
    private static string Cell(string document, string name)
        => Regex.Match(document, $@"^{name} \[.*$", RegexOptions.Multiline).Value;

    /// <summary>
    /// Seeds the three contacts and makes a system. The caller owns the returned scope and must
    /// dispose it.
    /// </summary>
    private async Task<(IServiceScope Scope, IDynamicGridService Service, int System)> StartAsync(string formName)
    {
        await host.SeedAsync(HostFixture.Contacts);
        var (system, _, _) = await host.CreateFormAsync(formName + "-system");
        var scope = host.Services.CreateScope();
        return (scope, scope.ServiceProvider.GetRequiredService<IDynamicGridService>(), system);
    }

    [Fact]
    public async Task Grid_exports_hold_the_visible_captions_and_the_rows()
    {
        var (scope, service, system) = await StartAsync("export");
        using var _ = scope;
        GenFormGridFieldMetaDataDto Request() => new() { formName = "export", gridName = "main", fkfSystem = system };

        // Both exports carry only visible captions, so the hidden PKFContact has no header, and
        // both list all three rows.
        var pdf = Text(await service.DynamicGridV2PdfAsync<CRMAllContactForDynamicGridV2Dto>(Request(), 100, 2026, ""));
        var excel = Text(await service.DynamicGridV2ExcelAsync<CRMAllContactForDynamicGridV2Dto>(Request(), 100, 2026, ""));

        Assert.Contains("format=Pdf", pdf);
        Assert.Contains("format=Excel2007", excel);
        foreach (var document in new[] { pdf, excel })
        {
            Assert.Equal(["نام"], Cells(document, "FullNameHead"));
            Assert.Empty(Cells(document, "PKFContactHead"));
            Assert.Equal(["Ali Rezaei", "Reza Karimi", "Sara Ahmadi"], Cells(document, "FullName"));
        }
    }

    [Fact]
    public async Task Print_through_a_saved_layout_fills_the_template_and_formats_the_columns()
    {
        var (scope, service, system) = await StartAsync("print");
        using var _ = scope;
        var request = new GenFormPrintFieldMetaDataDto { formName = "print", gridName = "main", fkfSystem = system };
        // The grid call makes the form's grid settings, whose key the layout below takes as
        // fkfForm.
        await service.DynamicGridV2Async<CRMAllContactForDynamicGridV2Dto>(request.ToGridFieldMetaDataDto(), 100, 2026);
        var grid = scope.ServiceProvider.GetRequiredService<AppDbContext>().GenFormGrids
            .Single(g => g.FkfFormNavigation.FormName == "print").PkfFormGrid;
        // With its defaults the column is printed, width 3, with no aggregate, duplicate handling
        // or decimals.
        object Column(string key, bool print = true, decimal width = 3, string aggregate = "None", string duplicates = "None",
            bool separator = false, int places = 0) => new
        {
            columnKey = key, rtitle = key + " title", rprint = print, rwidth = width, fontName = "Tahoma, 9pt",
            raggregateFunction = aggregate, duplicates, rthousandSeparator = separator, rdecimalPlace = places,
            ralignmentH = "Right", ralignmentV = "Center"
        };
        var layout = await host.SendAsync(HttpMethod.Post, "api/v1/genFormPrint/CreateWithDetails", new
        {
            fkfForm = grid, reportTitle = "Contacts", reportName = "contacts", paperSize = "A4", paperDirection = false,
            fontNameTitle = "Tahoma", fontSizeTitle = 14, fontBoldTitle = true, fontItalicTitle = true, signature = true, firstSignature = "Manager",
            iso = true, formNo = "F-12", printCreateDate = true,
            genFormPrintDetails = new[]
            {
                Column("teyRadif", width: 1), Column("City", duplicates: "Merge"), Column("FullName", print: false),
                Column("PKFContact", aggregate: "Sum", separator: true, places: 2)
            }
        });
        // The saved layout's key selects it for printing.
        request.reportId = (int)layout["data"]["pkfFormPrint"];

        var document = Text(await service.DynamicGridV2PrintPdfAsync<CRMAllContactForDynamicGridV2Dto>(request, 100, 2026, ""));

        var persian = new PersianCalendar();
        var today = DateTime.Now;
        // Title, font, signature, form number and today's Persian-calendar date in yyyy/MM/dd all
        // come from the layout.
        Assert.Contains("TRIAL", document);
        Assert.Equal(["Contacts"], Cells(document, "txtTitle"));
        Assert.Contains("font=Tahoma 14pt Bold Italic", Cell(document, "txtTitle"));
        Assert.Equal(["Manager"], Cells(document, "txtfirstSignature"));
        Assert.Equal(["شماره فرم: F-12"], Cells(document, "txtformNo"));
        Assert.Equal([$"{persian.GetYear(today)}/{persian.GetMonth(today):00}/{persian.GetDayOfMonth(today):00}"], Cells(document, "txtDate"));
        // Only printed columns get headers, in layout order, so FullName is absent.
        Assert.Equal(["teyRadif title", "City title", "PKFContact title"],
            Regex.Matches(document, @"^\w+Head \[.*?: (.*)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value));
        // teyRadif cells hold 1, 2 and 3, one per row.
        Assert.Equal(["1", "2", "3"], Cells(document, "teyRadif"));
        // Merge makes the two consecutive Tehran rows one cell, so only two City cells appear.
        Assert.Equal(["Tehran", "Shiraz"], Cells(document, "City"));
        Assert.Contains("height=1]", Cell(document, "City"));
        // Thousand separators and two places give 1,200.00, and the Sum is 1200 + 1300 + 1400 =
        // 3,900.00.
        Assert.Equal(["1,200.00", "1,300.00", "1,400.00"], Cells(document, "PKFContact"));
        Assert.Equal(["3,900.00"], Cells(document, "PKFContactAggregate"));
    }

    [Fact]
    public async Task Print_without_a_layout_makes_and_saves_a_default_one_from_the_field_settings()
    {
        var (scope, service, system) = await StartAsync("default-print");
        using var _ = scope;
        GenFormPrintFieldMetaDataDto Request() => new() { formName = "default-print", gridName = "main", fkfSystem = system };

        // With no reportId, a layout is built from the field settings and saved. The second call
        // finds it, leaving exactly one saved layout.
        var excel = Text(await service.DynamicGridV2PrintExcelAsync<CRMAllContactForDynamicGridV2Dto>(Request(), 100, 2026, ""));
        var mdc = (FileContentResult)await service.DynamicGridV2PrintAsync<CRMAllContactForDynamicGridV2Dto>(Request(), 100, 2026, "");

        var layout = scope.ServiceProvider.GetRequiredService<AppDbContext>().GenFormPrints
            .Where(p => p.FkfFormNavigation.FormName == "default-print").Select(p => p.ReportName).ToList();
        Assert.Equal(["CRMStpAllContactForDynamicGridV2"], layout);
        Assert.Contains("format=Excel2007", excel);
        // The default title is the form name, and hidden fields stay out of the header.
        Assert.Equal(["default-print"], Cells(excel, "txtTitle"));
        Assert.Equal(["نام"], Cells(excel, "FullNameHead"));
        Assert.Empty(Cells(excel, "PKFContactHead"));
        Assert.Equal(["Ali Rezaei", "Reza Karimi", "Sara Ahmadi"], Cells(Text(mdc.FileContents), "FullName"));
        // The general print returns a download with the .mdc extension.
        Assert.EndsWith(".mdc", mdc.FileDownloadName);
    }

    [Fact]
    public async Task Output_type_chooses_JSON_PDF_Excel_or_the_Mdc_document()
    {
        var (scope, service, system) = await StartAsync("output");
        using var _ = scope;
        Task<IActionResult> Output(DynamicGridOutputType type) => service.DynamicGridV2OutputAsync<CRMAllContactForDynamicGridV2Dto>(
            new GenFormGridFieldMetaDataDto { formName = "output", gridName = "main", fkfSystem = system, outputType = type }, 100, 2026, "");

        // Json wraps the grid response in OkObjectResult. The other types return a file whose
        // content type, name and format follow the type, with Mrt giving the Mdc document.
        var json = (DynamicGridResponse<GenFormGridFieldResponse>)((OkObjectResult)await Output(DynamicGridOutputType.Json)).Value;
        var pdf = (FileContentResult)await Output(DynamicGridOutputType.Pdf);
        var excel = (FileContentResult)await Output(DynamicGridOutputType.Excel);
        var mdc = (FileContentResult)await Output(DynamicGridOutputType.Mrt);

        Assert.Equal(3, json.Data.GridData.Total);
        Assert.Equal(("application/pdf", "report.pdf"), (pdf.ContentType, pdf.FileDownloadName));
        Assert.Contains("format=Pdf", Text(pdf.FileContents));
        Assert.Equal(("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "grid.xlsx"), (excel.ContentType, excel.FileDownloadName));
        Assert.Contains("format=Excel2007", Text(excel.FileContents));
        Assert.Contains("format=Mdc", Text(mdc.FileContents));
    }

    public record Row(string Name, decimal Amount, bool Active);

    /// <summary>
    /// Prints two rows with the given details. Both rows have Name a, so duplicate handling shows
    /// on the second, and the amounts cover fractional and negative values.
    /// </summary>
    private static string Print(string webRoot, params GenFormPrintDetail[] details)
    {
        var layout = new GenFormPrint { PaperSize = "A4", PaperDirection = false, ReportTitle = "T", GenFormPrintDetails = details };
        var rows = new DataSourceResult { Data = new[] { new Row("a", 1234.56m, true), new Row("a", -5m, false) } };
        return Text(StimulsoftGridPrinter.PrintDataGridAsPdf(rows, layout, "T", "", "", "0", "0", DateTime.Now, webRoot));
    }

    /// <summary>
    /// Columns default to printed, centred and top-aligned, with no aggregate or duplicate
    /// handling.
    /// </summary>
    private static GenFormPrintDetail Detail(string key, decimal width, bool print = true, string alignment = "Center") => new()
    {
        ColumnKey = key, Rtitle = key, Rprint = print, Rwidth = width, FontName = "Tahoma, 9pt", RaggregateFunction = "None",
        RalignmentH = alignment, RalignmentV = "Top", Duplicates = "None"
    };

    [Fact]
    public void Columns_are_placed_right_to_left_and_the_last_fills_the_row()
    {
        // The row spans 0 to 19: Name, width 3, sits at 19 - 3 = 16. Amount, the last printed
        // column, stretches from 0 to 16 instead of keeping width 4. A column with print false is
        // not counted as the last one.
        var all = Print("", Detail("Name", 3), Detail("Amount", 4));
        var hidden = Print("", Detail("Name", 3), Detail("Amount", 4), Detail("Active", 2, print: false));

        Assert.StartsWith("NameHead [left=16, top=3, width=3,", Cell(all, "NameHead"));
        Assert.StartsWith("AmountHead [left=0, top=3, width=16,", Cell(all, "AmountHead"));
        Assert.StartsWith("Amount [left=0, top=3.5, width=16,", Cell(all, "Amount"));
        Assert.StartsWith("AmountHead [left=0, top=3, width=16,", Cell(hidden, "AmountHead"));
        Assert.Empty(Cells(hidden, "ActiveHead"));
    }

    [Fact]
    public void Columns_that_overflow_the_page_are_dropped_and_the_previous_one_reaches_the_margin()
    {
        // 3 + 4 + 15 = 22 exceeds 19, so Active is dropped and Amount, now last, reaches the
        // margin. A first column of width 20 already overflows, and then no column is printed at
        // all, Amount included.
        var overflow = Print("", Detail("Name", 3), Detail("Amount", 4), Detail("Active", 15));
        var first = Print("", Detail("Name", 20), Detail("Amount", 4));

        Assert.StartsWith("AmountHead [left=0, top=3, width=16,", Cell(overflow, "AmountHead"));
        Assert.StartsWith("Amount [left=0, top=3.5, width=16,", Cell(overflow, "Amount"));
        Assert.Empty(Cells(overflow, "ActiveHead"));
        Assert.DoesNotMatch(@"(?m)^\w*Head \[", first);
    }

    [Fact]
    public void Alignment_is_mirrored_for_values_while_headers_stay_centred()
    {
        // Value cells swap Right and Left while Center and the vertical Top stay. Headers are
        // centred whatever the detail says.
        var document = Print("", Detail("Name", 3, alignment: "Right"), Detail("Amount", 3, alignment: "Left"), Detail("Active", 3));

        Assert.Contains("] Left Top", Cell(document, "Name"));
        Assert.Contains("] Right Top", Cell(document, "Amount"));
        Assert.Contains("] Center Top", Cell(document, "Active"));
        Assert.Contains("] Center Top", Cell(document, "NameHead"));
    }

    [Fact]
    public void Number_formats_duplicates_and_check_boxes_follow_the_details()
    {
        // One place with separators rounds 1234.56 to 1,234.6 and pads -5 to -5.0. Two places
        // alone give 1234.56 and -5.00. Without RdecimalPlace set, values print as they are.
        var grouped = Detail("Amount", 3);
        (grouped.RthousandSeparator, grouped.RdecimalPlace) = (true, 1);
        var plain = Detail("Amount", 3);
        plain.RdecimalPlace = 2;
        var hidden = Detail("Name", 3);
        hidden.Duplicates = "Hide";
        var check = Detail("Active", 3);
        check.ColumnCheckBox = true;

        Assert.Equal(["1,234.6", "-5.0"], Cells(Print("", grouped), "Amount"));
        Assert.Equal(["1234.56", "-5.00"], Cells(Print("", plain), "Amount"));
        Assert.Equal(["1234.56", "-5"], Cells(Print("", Detail("Amount", 3)), "Amount"));
        // Hide blanks the repeated a, and a check box column shows [x] for true and [ ] for false.
        Assert.Equal(["a", ""], Cells(Print("", hidden), "Name"));
        Assert.Equal(["[x]", "[ ]"], Cells(Print("", check), "Active"));
    }

    [Fact]
    public void A_web_root_template_overrides_the_embedded_one_and_a_licence_file_changes_nothing()
    {
        // A new temp directory serves as web root. It holds a licence file and
        // Reports/tempateReport.mrt, copied from the source template with its report name changed
        // to webRoot.
        var webRoot = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(webRoot, "Reports"));
        File.WriteAllText(Path.Combine(webRoot, "stimulSoft_license.key"), "any key");
        File.WriteAllText(Path.Combine(webRoot, "Reports", "tempateReport.mrt"),
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "src", "Resources", "tempateReport.mrt"))
                .Replace("Name=\"tempateReport\"", "Name=\"webRoot\""));

        var document = Print(webRoot, Detail("Name", 3));

        // report=webRoot shows the web-root template was used, and the TRIAL mark stays despite
        // the licence file.
        Assert.Contains("report=webRoot", document);
        Assert.Contains("TRIAL", document);
    }
}
