/*
 * Builds Stimulsoft reports from a grid's rows and either returns them to a web viewer or exports
 * them as PDF or Excel bytes. Two private builders sit behind the public methods. BuildReport
 * loads an .mrt layout, fills its header texts from GenFormPrint settings and adds one
 * right-to-left column per printed detail. BuildSimpleGridReport draws a blank landscape page with
 * equal-width columns taken from field metadata. Both builders load the license first, register
 * dataSource.Data under the name "viewdynamicType" and bind their text expressions to it. Each
 * public method builds a new report, renders it, then returns or exports the result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using Stimulsoft.Base;
using Stimulsoft.Base.Drawing;
using Stimulsoft.Report;
using Stimulsoft.Report.Components;
using Stimulsoft.Report.Components.TextFormats;
using Stimulsoft.Report.Export;
using Stimulsoft.Report.Mvc;
using Stimulsoft.Report.Web;
using FennoRen.AspNetCore.Tools.DynamicGrid.Models;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Services
{
    /// <summary>
    /// Prints grids with Stimulsoft.
    /// Loads the .mrt template and fills it with dynamic data.
    /// </summary>
    public static class StimulsoftGridPrinter
    {
        /// <summary>
        /// Manifest name of the embedded license key, used by LoadLicense only when webRootPath
        /// holds no stimulSoft_license.key file.
        /// </summary>
        private const string LicenseResourceName = "FennoRen.AspNetCore.Tools.DynamicGrid.Resources.stimulSoft_license.key";
        /// <summary>
        /// Manifest name of the embedded layout, used by LoadTemplate when webRootPath has no
        /// Reports/tempateReport.mrt; if this resource is also missing, LoadTemplate throws.
        /// </summary>
        private const string TemplateResourceName = "FennoRen.AspNetCore.Tools.DynamicGrid.Resources.tempateReport.mrt";

        // ──────────── Public API ────────────

        public static StiNetCoreActionResult PrintDataGrid(
            DataSourceResult dataSource,
            GenFormPrint genFormPrint,
            string reportTitle,
            string titleReport2,
            string reportTitleCompany,
            string mandeh,
            string mandehL,
            DateTime reportDate,
            string webRootPath)
        {
            // BuildReport counts and loops over genFormPrint.GenFormPrintDetails, so that list
            // must not be null.
            var report = BuildReport(dataSource, genFormPrint, reportTitle, titleReport2, reportTitleCompany,
                mandeh, mandehL, reportDate, webRootPath);
            // Rendering happens before the response is built, so the document carries the finished
            // pages rather than the bare layout.
            report.Render(false);
            // Returns the rendered pages as a document in Stimulsoft's Mdc format.
            return StiNetCoreReportResponse.ResponseAsDocument(report, StiDocumentType.Mdc, "123456");
        }

        /// <summary>
        /// Follows the same build and render steps as PrintDataGrid, but exports the rendered
        /// report to a PDF byte array.
        /// </summary>
        public static byte[] PrintDataGridAsPdf(
            DataSourceResult dataSource,
            GenFormPrint genFormPrint,
            string reportTitle,
            string titleReport2,
            string reportTitleCompany,
            string mandeh,
            string mandehL,
            DateTime reportDate,
            string webRootPath)
        {
            var report = BuildReport(dataSource, genFormPrint, reportTitle, titleReport2, reportTitleCompany,
                mandeh, mandehL, reportDate, webRootPath);
            report.Render(false);

            using var ms = new MemoryStream();
            // EmbeddedFonts writes the fonts used into the PDF, including the per-column fonts
            // parsed from FontName, so the file looks the same on machines without those fonts.
            report.ExportDocument(StiExportFormat.Pdf, ms, new StiPdfExportSettings { EmbeddedFonts = true });
            // ToArray copies the written bytes out, so the result stays valid after the stream is
            // disposed.
            return ms.ToArray();
        }

        /// <summary>
        /// Follows the same build and render steps as PrintDataGrid, but exports the rendered
        /// report to an Excel workbook as bytes.
        /// </summary>
        public static byte[] PrintDataGridAsExcel(
            DataSourceResult dataSource,
            GenFormPrint genFormPrint,
            string reportTitle,
            string titleReport2,
            string reportTitleCompany,
            string mandeh,
            string mandehL,
            DateTime reportDate,
            string webRootPath)
        {
            var report = BuildReport(dataSource, genFormPrint, reportTitle, titleReport2, reportTitleCompany,
                mandeh, mandehL, reportDate, webRootPath);
            report.Render(false);

            using var ms = new MemoryStream();
            // Excel2007 writes an .xlsx workbook with the default export settings.
            report.ExportDocument(StiExportFormat.Excel2007, ms, new StiExcel2007ExportSettings());
            return ms.ToArray();
        }

        /// <summary>
        /// Exports the grid to Excel using the grid field metadata
        /// </summary>
        public static byte[] ExportGridAsExcel(
            DataSourceResult dataSource,
            List<GenFormGridField> metaData,
            string webRootPath)
        {
            // This path uses the metadata layout and needs no .mrt template; only the license is
            // loaded.
            var report = BuildSimpleGridReport(dataSource, metaData, webRootPath);
            report.Render(false);

            using var ms = new MemoryStream();
            report.ExportDocument(StiExportFormat.Excel2007, ms, new StiExcel2007ExportSettings());
            return ms.ToArray();
        }

        /// <summary>
        /// Exports the grid to PDF using the grid field metadata
        /// </summary>
        public static byte[] ExportGridAsPdf(
            DataSourceResult dataSource,
            List<GenFormGridField> metaData,
            string webRootPath)
        {
            // Uses the same metadata layout as ExportGridAsExcel, but exports the result to PDF
            // with embedded fonts.
            var report = BuildSimpleGridReport(dataSource, metaData, webRootPath);
            report.Render(false);

            using var ms = new MemoryStream();
            report.ExportDocument(StiExportFormat.Pdf, ms, new StiPdfExportSettings { EmbeddedFonts = true });
            return ms.ToArray();
        }

        /// <summary>
        /// Builds a simple grid report with basic styling
        /// </summary>
        private static StiReport BuildSimpleGridReport(
            DataSourceResult dataSource,
            List<GenFormGridField> metaData,
            string webRootPath)
        {
            // The license is loaded on every build, and a key file under webRootPath takes
            // precedence over the embedded one.
            LoadLicense(webRootPath);

            var report = new StiReport();
            // Centimeters make every size that follows, for the page and the bands alike, read as
            // centimeters.
            report.ReportUnit = StiReportUnitType.Centimeters;
            
            // A new StiReport starts with a single page, and index 0 refers to it.
            var page = report.Pages.Items[0];
            // Landscape by default
            page.PageWidth = 29.7;
            // 29.7 by 21 centimeters is an A4 sheet turned on its side.
            page.PageHeight = 21.0;
            page.Orientation = StiPageOrientation.Landscape;
            
            // The same name is used for the registered source, for the band's DataSourceName and
            // inside every expression, so all three must stay in step.
            var fieldNameData = "dynamicType";

            // RegData registers the rows, and Synchronize then builds the dictionary data source
            // and its columns from them; the {viewdynamicType.Field} expressions need those
            // columns when the report renders.
            report.RegData("view" + fieldNameData, dataSource.Data);
            report.Dictionary.Synchronize();
            
            // Header band
            var headerBand = new StiHeaderBand();
            headerBand.Height = 0.7f;
            headerBand.Name = "HeaderBand";
            // The header band is added ahead of the data band, in the order the two stack on the
            // page.
            page.Components.Add(headerBand);
            
            // Data band
            var dataBand = new StiDataBand();
            // Binding the band to the registered source makes it repeat once for each row of
            // dataSource.Data.
            dataBand.DataSourceName = "view" + fieldNameData;
            dataBand.Height = 0.6f;
            dataBand.Name = "DataBand";
            page.Components.Add(dataBand);
            
            // Filter visible fields and order by RowNumber
            var visibleFields = metaData.Where(f => f.Visible).OrderBy(f => f.RowNumber).ToList();
            if (visibleFields.Count == 0)
            {
                // When no field is marked Visible, every field is shown instead, still ordered by
                // RowNumber, so any non-empty metadata list yields columns.
                visibleFields = metaData.OrderBy(f => f.RowNumber).ToList();
            }
            
            // An empty metaData list leaves both bands without texts, so the report has no
            // columns.
            if (visibleFields.Count > 0)
            {
                // Columns share the printable width evenly and run from left to right. For
                // example, four fields each get page.Width / 4 and start at 0, 1/4, 1/2 and 3/4 of
                // that width.
                double colWidth = page.Width / visibleFields.Count;
                double xPos = 0;
                
                foreach (var field in visibleFields)
                {
                    // Header text
                    var headerText = new StiText(new RectangleD(xPos, 0, colWidth, headerBand.Height));
                    // A null Caption falls back to FieldName; an empty Caption is kept as it is.
                    headerText.Text.Value = field.Caption ?? field.FieldName;
                    // The "Head" suffix keeps the header's name apart from the data text, which
                    // takes the bare FieldName.
                    headerText.Name = field.FieldName + "Head";
                    headerText.HorAlignment = StiTextHorAlignment.Center;
                    headerText.TextOptions.WordWrap = true;
                    headerText.Border.Side = StiBorderSides.All;
                    headerBand.Components.Add(headerText);
                    
                    // Data text
                    var dataText = new StiText(new RectangleD(xPos, 0, colWidth, dataBand.Height));
                    // A field named "Price" becomes "{viewdynamicType.Price}", which is read from
                    // the registered source at render time.
                    dataText.Text.Value = "{view" + fieldNameData + "." + field.FieldName + "}";
                    dataText.Name = field.FieldName;
                    // Right-to-left is set per field here, whereas BuildReport sets it on every
                    // column.
                    dataText.TextOptions.RightToLeft = field.RightToLeft;
                    dataText.Border.Side = StiBorderSides.All;
                    dataBand.Components.Add(dataText);
                    
                    // The header and data texts share xPos and the width, so each header sits
                    // directly over its column.
                    xPos += colWidth;
                }
            }
            
            return report;
        }

        // ──────────── Core report builder ────────────

        private static StiReport BuildReport(
            DataSourceResult dataSource,
            GenFormPrint genFormPrint,
            string reportTitle,
            string titleReport2,
            string reportTitleCompany,
            string mandeh,
            string mandehL,
            DateTime reportDate,
            string webRootPath)
        {
            // The license is loaded before the template, and the template supplies the named texts
            // that the steps below fetch with GetComponents.
            LoadLicense(webRootPath);

            var report = new StiReport();
            LoadTemplate(report, webRootPath);

            // Expressions in the layout and in the added texts are compiled as C#.
            report.ScriptLanguage = StiReportLanguageType.CSharp;

            // Register data
            var fieldNameData = "dynamicType";

            // The source is registered after the template is loaded, so it is added to the
            // template's own dictionary.
            report.RegData("view" + fieldNameData, dataSource.Data);
            report.Dictionary.Synchronize();
            // The bands below are appended to the template's first page, after any components the
            // template already has there.
            var page = report.Pages.Items[0];

            // Add header and detail bands
            var headerBand = new StiHeaderBand();
            // The header, detail and footer rows are each 0.5 tall, in the template's report unit.
            headerBand.Height = 0.5;
            headerBand.Name = "HeaderBand";
            page.Components.Add(headerBand);

            var detailBand = new StiDataBand();
            detailBand.DataSourceName = "view" + fieldNameData;
            detailBand.Height = 0.5;
            detailBand.Name = "DataBand";

            // "Line_Color" gives odd rows the style named "Odd" from the layout's styles; any
            // other value leaves every row alike.
            if (genFormPrint.RowSeparator == "Line_Color")
            {
                detailBand.OddStyle = "Odd";
            }

            page.Components.Add(detailBand);

            // Set paper size
            if (genFormPrint.PaperSize == "A4")
            {
                // Any PaperSize other than "A4", "A5" or "A3" keeps the page size set in the
                // template.
                page.PageWidth = 21;
                page.PageHeight = 29.7;
            }
            else if (genFormPrint.PaperSize == "A5")
            {
                page.PageWidth = 14.8;
                page.PageHeight = 21;
            }
            else if (genFormPrint.PaperSize == "A3")
            {
                page.PageWidth = 29.7;
                page.PageHeight = 42;
            }

            // Set paper direction
            if (genFormPrint.PaperDirection == false)
            {
                // PaperDirection false gives portrait; any other value gives landscape.
                page.Orientation = StiPageOrientation.Portrait;
            }
            else
            {
                page.Orientation = StiPageOrientation.Landscape;
            }

            // Signatures
            if (genFormPrint.Signature == true)
            {
                ((StiText)report.GetComponents()["txtfirstSignature"]).Text = genFormPrint.FirstSignature;
                ((StiText)report.GetComponents()["txttwoSignature"]).Text = genFormPrint.TwoSignature;
                ((StiText)report.GetComponents()["txtthreeSignature"]).Text = genFormPrint.ThreeSignature;
                ((StiText)report.GetComponents()["txtfourSignature"]).Text = genFormPrint.FourSignature;
            }
            else
            {
                ((StiText)report.GetComponents()["txtfirstSignature"]).Text = "";
                ((StiText)report.GetComponents()["txttwoSignature"]).Text = "";
                ((StiText)report.GetComponents()["txtthreeSignature"]).Text = "";
                ((StiText)report.GetComponents()["txtfourSignature"]).Text = "";
            }

            // ISO
            if (genFormPrint.Iso == true)
            {
                ((StiText)report.GetComponents()["txtformNo"]).Text = "شماره فرم: " + genFormPrint.FormNo;
                ((StiText)report.GetComponents()["txtreviwDate"]).Text = "تاریخ بازنگری: " + genFormPrint.ReviwDate;
                ((StiText)report.GetComponents()["txtreviwNo"]).Text = "شماره بازنگری: " + genFormPrint.ReviwNo;
            }
            else
            {
                ((StiText)report.GetComponents()["txtformNo"]).Text = "";
                ((StiText)report.GetComponents()["txtreviwDate"]).Text = "";
                ((StiText)report.GetComponents()["txtreviwNo"]).Text = "";
            }

            // Date
            if (genFormPrint.PrintCreateDate == true)
            {
                ((StiText)report.GetComponents()["txtDate"]).Text = ToPersianDate(reportDate);
            }
            else
            {
                ((StiText)report.GetComponents()["txtDate"]).Text = "";
                ((StiText)report.GetComponents()["Text1"]).Text = "";
            }

            // Title formatting + page-aware width
            var txtTitle = (StiText)report.GetComponents()["txtTitle"];
            // The first matching branch sets the title's font from FontNameTitle and
            // FontSizeTitle. The (float) cast needs FontSizeTitle to have a value in these
            // branches, whereas the regular-style case below checks for one first.
            if (genFormPrint.FontBoldTitle == true && genFormPrint.FontItalicTitle == true)
            {
                txtTitle.Font = new Font(genFormPrint.FontNameTitle, (float)genFormPrint.FontSizeTitle, FontStyle.Bold | FontStyle.Italic);
            }
            else if (genFormPrint.FontBoldTitle == true)
            {
                txtTitle.Font = new Font(genFormPrint.FontNameTitle, (float)genFormPrint.FontSizeTitle, FontStyle.Bold);
            }
            else if (genFormPrint.FontItalicTitle == true)
            {
                txtTitle.Font = new Font(genFormPrint.FontNameTitle, (float)genFormPrint.FontSizeTitle, FontStyle.Italic);
            }

            // A title that is neither bold nor italic takes the layout's font in the regular style.
            if (genFormPrint.FontBoldTitle == false && genFormPrint.FontItalicTitle == false && genFormPrint.FontSizeTitle != null)
            {
                txtTitle.Font = new Font(genFormPrint.FontNameTitle, (float)genFormPrint.FontSizeTitle);
            }

            // txtTitle is used outside any try block, unlike txtTitle2, txtM1, txtM2 and
            // txtTitleCompany, so any exception here ends the build.
            txtTitle.Text = reportTitle;

            // An exception thrown anywhere in this block is swallowed, and the steps after it
            // still run.
            try
            {
                // txtTitle2 gets the same font rules as txtTitle.
                var txtTitle2 = (StiText)report.GetComponents()["txtTitle2"];
                if (genFormPrint.FontBoldTitle == true && genFormPrint.FontItalicTitle == true)
                {
                    txtTitle2.Font = new Font(genFormPrint.FontNameTitle, (float)genFormPrint.FontSizeTitle, FontStyle.Bold | FontStyle.Italic);
                }
                else if (genFormPrint.FontBoldTitle == true)
                {
                    txtTitle2.Font = new Font(genFormPrint.FontNameTitle, (float)genFormPrint.FontSizeTitle, FontStyle.Bold);
                }
                else if (genFormPrint.FontItalicTitle == true)
                {
                    txtTitle2.Font = new Font(genFormPrint.FontNameTitle, (float)genFormPrint.FontSizeTitle, FontStyle.Italic);
                }

                if (genFormPrint.FontBoldTitle == false && genFormPrint.FontItalicTitle == false && genFormPrint.FontSizeTitle != null)
                {
                    txtTitle2.Font = new Font(genFormPrint.FontNameTitle, (float)genFormPrint.FontSizeTitle);
                }

                // titleReport2 is placed in the template's second title text.
                txtTitle2.Text = titleReport2;
                // Fit Title2 to the page width
                txtTitle2.Width = page.Width - 4;
            }
            catch { }

            // Mandeh
            try
            {
                ((StiText)report.GetComponents()["txtM1"]).Text = mandeh;
                ((StiText)report.GetComponents()["txtM2"]).Text = mandehL;
            }
            catch { }

            // Company
            try
            {
                // Fetching and casting txtTitleCompany inside the try means a failure here only
                // skips the company line.
                var txtTitleCompany = (StiText)report.GetComponents()["txtTitleCompany"];
                txtTitleCompany.Text = reportTitleCompany;
                txtTitleCompany.Left = 0;
                // The company line spans the full paper width from left 0, using page.PageWidth,
                // whereas both titles use page.Width minus 4.
                txtTitleCompany.Width = page.PageWidth;
            }
            catch { }

            // Fit Title to the page width
            txtTitle.Width = page.Width - 4;

            // ──────── Build grid band ────────
            double columnWidth = 0, positionLeft = 0, totalWidth = 0;
            // These hold the controls of the column built most recently, so that the overflow step
            // can stretch that column once a later column no longer fits.
            StiText txtHead = null, txtValue = null;
            StiCheckBox checkBoxValue = null;
            StiText txtAggregate = null;
            StiFooterBand footerBand = null;
            // i counts printed columns only, just as numberHeadColumn does, so i ==
            // numberHeadColumn - 1 marks the last printed column.
            int i = 0;
            // footer records that the footer band already exists; lastCheckBox records whether the
            // previous column was drawn as a checkbox.
            bool footer = false, lastCheckBox = false;
            int numberHeadColumn = genFormPrint.GenFormPrintDetails.Count(d => d.Rprint == true);

            // The Font converter parses FontName strings such as "Tahoma, 9pt" into Font objects.
            var fontConverter = TypeDescriptor.GetConverter(typeof(Font));

            // Details are placed in list order, from the right edge of the page toward the left.
            foreach (var item in genFormPrint.GenFormPrintDetails)
            {
                if (item.Rprint == true)
                {
                    // Rwidth is cast directly to double, so every printed detail needs a width.
                    columnWidth = (double)item.Rwidth;
                    totalWidth = totalWidth + columnWidth;
                    // With page.Width 19 and widths 8, 7 and 3, the running totals are 8, 15 and
                    // 18, which give left edges of 11, 4 and 1.
                    positionLeft = page.Width - totalWidth;

                    // A column whose left edge reaches or passes the page edge is not drawn, and
                    // the loop ends, so later details are dropped as well.
                    if (positionLeft <= 0)
                    {
                        if (i == 0)
                        {
                            // If even the first printed column does not fit, the loop stops with
                            // no columns and no footer.
                            break;
                        }
                        else
                        {
                            // Otherwise the previous column is widened to reach left 0. With
                            // widths 8, 7 and 6 on a width of 19, the third total is 21, so the
                            // second column moves from left 4 and width 7 to left 0 and width 11.
                            txtHead.Width = txtHead.Width + txtHead.Left;
                            txtHead.Left = 0;

                            if (lastCheckBox)
                            {
                                // When the previous column is a checkbox, its checkbox control is
                                // stretched.
                                checkBoxValue.Width = checkBoxValue.Width + checkBoxValue.Left;
                                checkBoxValue.Left = 0;
                                break;
                            }
                            else
                            {
                                // When the previous column is text, its value text is stretched.
                                txtValue.Width = txtValue.Width + txtValue.Left;
                                txtValue.Left = 0;
                                break;
                            }
                        }
                    }

                    // The footer band is created once, at the first printed column whose
                    // RaggregateFunction is anything other than "None" (null included). Every
                    // later aggregate is added to that same band.
                    if (footer == false)
                    {
                        if (item.RaggregateFunction != "None")
                        {
                            footer = true;
                            footerBand = new StiFooterBand();
                            footerBand.Height = 0.5;
                            footerBand.Name = "FooterBand";
                            page.Components.Add(footerBand);
                        }
                    }

                    // numberHeadColumn and i both count printed columns only, so the last printed
                    // column is widened to the left margin.
                    if (i == numberHeadColumn - 1)
                    {
                        // Adding positionLeft to the width makes the last column cover the leftover
                        // gap, so the row reaches the left margin exactly.
                        txtHead = new StiText(new RectangleD(0, 0, columnWidth + positionLeft, 0.5));
                        // Only one of checkBoxValue and txtValue is replaced for each column; the
                        // other keeps the control from an earlier column.
                        if (item.ColumnCheckBox)
                            checkBoxValue = new StiCheckBox(new RectangleD(0, 0, columnWidth + positionLeft, 0.5));
                        else
                            txtValue = new StiText(new RectangleD(0, 0, columnWidth + positionLeft, 0.5));
                    }
                    else
                    {
                        // Every column except the last keeps its own width at the computed left
                        // edge; in the example above, the second column sits at left 4 with width
                        // 7.
                        txtHead = new StiText(new RectangleD(positionLeft, 0, columnWidth, 0.5));
                        if (item.ColumnCheckBox)
                            checkBoxValue = new StiCheckBox(new RectangleD(positionLeft, 0, columnWidth, 0.5));
                        else
                            txtValue = new StiText(new RectangleD(positionLeft, 0, columnWidth, 0.5));
                    }

                    // This is recorded for the next iteration, which uses it to decide whether to
                    // stretch the checkbox or the value text.
                    lastCheckBox = item.ColumnCheckBox;

                    if (item.RaggregateFunction != "None")
                    {
                        // The aggregate text takes the header's position and width, so it lines up
                        // with a widened last column too.
                        txtAggregate = new StiText(new RectangleD(txtHead.Left, 0, txtHead.Width, 0.5));
                    }

                    if (!item.ColumnCheckBox)
                    {
                        // FontName is parsed separately for the head, the value and the aggregate,
                        // giving each its own Font object. Checkbox columns keep the default
                        // fonts.
                        txtHead.Font = (Font)fontConverter.ConvertFromString(item.FontName);
                        txtValue.Font = (Font)fontConverter.ConvertFromString(item.FontName);
                        if (item.RaggregateFunction != "None")
                        {
                            txtAggregate.Font = (Font)fontConverter.ConvertFromString(item.FontName);
                        }
                    }

                    // The header shows Rtitle as literal text, not as an expression.
                    txtHead.Text.Value = item.Rtitle;

                    // A ColumnKey of "teyRadif" shows {Line}, the band's running row number,
                    // instead of a data column, and its aggregate text is never filled or added to
                    // the footer.
                    if (item.ColumnKey == "teyRadif")
                    {
                        txtValue.Text.Value = "{Line}";
                    }
                    else if (!item.ColumnCheckBox)
                    {
                        // Binds the value text to the column of the registered source that is
                        // named by ColumnKey.
                        txtValue.Text.Value = "{view" + fieldNameData + "." + item.ColumnKey + "}";

                        if (item.RaggregateFunction != "None")
                        {
                            // "Sum", "Average", "Count", "Max" and "Min" map to Stimulsoft's Sum,
                            // Avg, Count, Max and Min over the column. Any other non-"None" value
                            // leaves the aggregate text empty but still adds it to the footer.
                            if (item.RaggregateFunction == "Sum")
                            {
                                txtAggregate.Text.Value = "{Sum(view" + fieldNameData + "." + item.ColumnKey + ")}";
                            }
                            else if (item.RaggregateFunction == "Average")
                            {
                                txtAggregate.Text.Value = "{Avg(view" + fieldNameData + "." + item.ColumnKey + ")}";
                            }
                            else if (item.RaggregateFunction == "Count")
                            {
                                txtAggregate.Text.Value = "{Count(view" + fieldNameData + "." + item.ColumnKey + ")}";
                            }
                            else if (item.RaggregateFunction == "Max")
                            {
                                txtAggregate.Text.Value = "{Max(view" + fieldNameData + "." + item.ColumnKey + ")}";
                            }
                            else if (item.RaggregateFunction == "Min")
                            {
                                txtAggregate.Text.Value = "{Min(view" + fieldNameData + "." + item.ColumnKey + ")}";
                            }

                            // The "Aggregate" suffix keeps the footer text's name apart from the
                            // value text, which takes the bare ColumnKey.
                            txtAggregate.Name = item.ColumnKey + "Aggregate";
                            txtAggregate.Border.Side = StiBorderSides.All;
                            // Aggregates always read right to left, like the value texts.
                            txtAggregate.TextOptions.RightToLeft = true;
                            footerBand.Components.Add(txtAggregate);
                        }
                    }
                    else
                    {
                        // A checkbox column binds its Checked expression to the same source column
                        // instead of setting a text.
                        checkBoxValue.Checked.Value = "{view" + fieldNameData + "." + item.ColumnKey + "}";
                    }

                    // Headers are always centered, right to left and bordered, and they grow with
                    // wrapped text so long titles stay visible.
                    txtHead.Name = item.ColumnKey + "Head";
                    txtHead.CanGrow = true;
                    txtHead.CanShrink = true;
                    txtHead.TextOptions.WordWrap = true;
                    txtHead.GrowToHeight = true;
                    txtHead.TextOptions.RightToLeft = true;
                    txtHead.HorAlignment = StiTextHorAlignment.Center;
                    txtHead.Border.Side = StiBorderSides.All;

                    if (!item.ColumnCheckBox)
                    {
                        txtValue.Name = item.ColumnKey;
                        txtValue.TextOptions.RightToLeft = true;
                        txtValue.Border.Side = StiBorderSides.All;
                        txtValue.CanGrow = true;
                        txtValue.CanShrink = true;
                        txtValue.TextOptions.WordWrap = true;
                        txtValue.GrowToHeight = true;
                    }
                    else
                    {
                        checkBoxValue.Name = item.ColumnKey;
                        // A checkbox column gets only a top border and a fixed height, whereas
                        // text columns grow to fit wrapped text.
                        checkBoxValue.Border.Side = StiBorderSides.Top;
                        checkBoxValue.CanGrow = false;
                        checkBoxValue.CanShrink = false;
                        checkBoxValue.GrowToHeight = false;
                    }

                    // The value and aggregate texts take the opposite Stimulsoft alignment to
                    // RalignmentH: "Right" sets Left and "Left" sets Right, while RightToLeft is
                    // set on both texts. "Center" stays centered, and the header keeps Center
                    // whatever the setting.
                    if (item.RalignmentH == "Right")
                    {
                        if (!item.ColumnCheckBox)
                        {
                            txtValue.HorAlignment = StiTextHorAlignment.Left;
                            if (item.RaggregateFunction != "None")
                            {
                                txtAggregate.HorAlignment = StiTextHorAlignment.Left;
                            }
                        }
                    }
                    else if (item.RalignmentH == "Left")
                    {
                        if (!item.ColumnCheckBox)
                        {
                            txtValue.HorAlignment = StiTextHorAlignment.Right;
                            if (item.RaggregateFunction != "None")
                            {
                                txtAggregate.HorAlignment = StiTextHorAlignment.Right;
                            }
                        }
                    }
                    else if (item.RalignmentH == "Center")
                    {
                        if (!item.ColumnCheckBox)
                        {
                            txtValue.HorAlignment = StiTextHorAlignment.Center;
                            if (item.RaggregateFunction != "None")
                            {
                                txtAggregate.HorAlignment = StiTextHorAlignment.Center;
                            }
                        }
                    }

                    // Vertical alignment also applies to the header, and to the value and
                    // aggregate texts of non-checkbox columns.
                    if (item.RalignmentV == "Top")
                    {
                        txtHead.VertAlignment = StiVertAlignment.Top;
                        if (!item.ColumnCheckBox)
                        {
                            txtValue.VertAlignment = StiVertAlignment.Top;
                            if (item.RaggregateFunction != "None")
                            {
                                txtAggregate.VertAlignment = StiVertAlignment.Top;
                            }
                        }
                    }
                    else if (item.RalignmentV == "Bottom")
                    {
                        txtHead.VertAlignment = StiVertAlignment.Bottom;
                        if (!item.ColumnCheckBox)
                        {
                            txtValue.VertAlignment = StiVertAlignment.Bottom;
                            if (item.RaggregateFunction != "None")
                            {
                                txtAggregate.VertAlignment = StiVertAlignment.Bottom;
                            }
                        }
                    }
                    else if (item.RalignmentV == "Center")
                    {
                        txtHead.VertAlignment = StiVertAlignment.Center;
                        if (!item.ColumnCheckBox)
                        {
                            txtValue.VertAlignment = StiVertAlignment.Center;
                            if (item.RaggregateFunction != "None")
                            {
                                txtAggregate.VertAlignment = StiVertAlignment.Center;
                            }
                        }
                    }

                    if (!item.ColumnCheckBox)
                    {
                        // With RthousandSeparator true, the digits after the point follow
                        // RdecimalPlace (0, 1 or 2) and groups of three digits are separated by a
                        // comma. Any other RdecimalPlace leaves the default text format.
                        if (item.RthousandSeparator == true)
                        {
                            if (item.RdecimalPlace == 0)
                            {
                                txtValue.TextFormat = new StiNumberFormatService(0, ".", 0, ",", 3, true, false, " ");
                                if (item.RaggregateFunction != "None")
                                {
                                    txtAggregate.TextFormat = new StiNumberFormatService(0, ".", 0, ",", 3, true, false, " ");
                                }
                            }
                            else if (item.RdecimalPlace == 1)
                            {
                                txtValue.TextFormat = new StiNumberFormatService(0, ".", 1, ",", 3, true, false, " ");
                                if (item.RaggregateFunction != "None")
                                {
                                    txtAggregate.TextFormat = new StiNumberFormatService(0, ".", 1, ",", 3, true, false, " ");
                                }
                            }
                            else if (item.RdecimalPlace == 2)
                            {
                                txtValue.TextFormat = new StiNumberFormatService(0, ".", 2, ",", 3, true, false, " ");
                                if (item.RaggregateFunction != "None")
                                {
                                    txtAggregate.TextFormat = new StiNumberFormatService(0, ".", 2, ",", 3, true, false, " ");
                                }
                            }
                        }
                        else
                        {
                            // Without the separator, only 1 or 2 decimal places set a format; 0 or
                            // any other value leaves the default text format.
                            if (item.RdecimalPlace == 1)
                            {
                                txtValue.TextFormat = new StiNumberFormatService(0, ".", 1, ",", 3, false, false, " ");
                                if (item.RaggregateFunction != "None")
                                {
                                    txtAggregate.TextFormat = new StiNumberFormatService(0, ".", 1, ",", 3, false, false, " ");
                                }
                            }
                            else if (item.RdecimalPlace == 2)
                            {
                                txtValue.TextFormat = new StiNumberFormatService(0, ".", 2, ",", 3, false, false, " ");
                                if (item.RaggregateFunction != "None")
                                {
                                    txtAggregate.TextFormat = new StiNumberFormatService(0, ".", 2, ",", 3, false, false, " ");
                                }
                            }
                        }
                    }

                    // Add header text
                    headerBand.Components.Add(txtHead);

                    // Duplicates handling
                    if (!item.ColumnCheckBox)
                    {
                        // "Merge" and "Hide" act on equal values in consecutive rows; any other
                        // value, null included, prints every value.
                        if (item.Duplicates == "Merge")
                        {
                            txtValue.ProcessingDuplicates = StiProcessingDuplicatesType.Merge;
                        }
                        else if (item.Duplicates == "Hide")
                        {
                            txtValue.ProcessingDuplicates = StiProcessingDuplicatesType.Hide;
                        }
                        else
                        {
                            txtValue.ProcessingDuplicates = StiProcessingDuplicatesType.None;
                        }
                    }

                    // Exactly one value control, a text or a checkbox, is added to the detail band
                    // for each printed column.
                    if (!item.ColumnCheckBox)
                    {
                        detailBand.Components.Add(txtValue);
                    }
                    else
                    {
                        detailBand.Components.Add(checkBoxValue);
                    }

                    // i advances only after a printed column has been fully added, which keeps it
                    // in step with numberHeadColumn.
                    i++;
                }
            }

            // The template's own texts plus the added bands make up the report that the callers
            // render.
            return report;
        }

        // ──────────── Helpers ────────────

        private static string ToPersianDate(DateTime date)
        {
            // PersianCalendar maps the DateTime to its year, month and day in that calendar.
            var pc = new System.Globalization.PersianCalendar();
            int y = pc.GetYear(date);
            int m = pc.GetMonth(date);
            int d = pc.GetDayOfMonth(date);
            // The year is written as it is, and the month and day are padded to two digits, joined
            // by slashes.
            return $"{y}/{m:00}/{d:00}";
        }

        private static void LoadLicense(string webRootPath)
        {
            // A null or empty webRootPath skips the file check and goes straight to the embedded
            // key.
            var filePath = string.IsNullOrEmpty(webRootPath) ? null : Path.Combine(webRootPath, "stimulSoft_license.key");
            if (filePath != null && File.Exists(filePath))
            {
                // A key file found on disk is used, and the embedded key is not read.
                StiLicense.LoadFromFile(filePath);
                return;
            }

            // Fallback: embedded library resource
            StiLicense.LoadFromAssembly(
                typeof(StimulsoftGridPrinter).Assembly,
                LicenseResourceName);
        }

        /// <summary>
        /// Loads the layout into the given report, preferring a file under webRootPath over the
        /// embedded resource.
        /// </summary>
        private static void LoadTemplate(StiReport report, string webRootPath)
        {
            // Priority 1: configured webRoot file (operator override)
            var filePath = string.IsNullOrEmpty(webRootPath) ? null : Path.Combine(webRootPath, "Reports", "tempateReport.mrt");
            if (filePath != null && File.Exists(filePath))
            {
                // Loading from the path fills the new report with the layout from the file.
                report.Load(filePath);
                return;
            }

            // Priority 2: embedded library resource
            var assembly = typeof(StimulsoftGridPrinter).Assembly;
            // A missing resource throws an InvalidOperationException that names the resource;
            // using disposes the stream once Load has read it.
            using var stream = assembly.GetManifestResourceStream(TemplateResourceName)
                ?? throw new InvalidOperationException(
                    $"Embedded resource '{TemplateResourceName}' not found.");

            // The embedded layout is read directly from the resource stream.
            report.Load(stream);
        }
    }
}
