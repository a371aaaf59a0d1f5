// Stand-in for the Stimulsoft report engine, which NuGet does not serve: the renderer, the text
// output and the template reader behind the members in Stimulsoft.cs, which holds only what this
// library calls. The output is a PLAIN TEXT document, not real PDF, Excel or Mdc. The licence is
// never accepted, so every rendered page carries the trial mark.
//
// Output format: UTF-8 without BOM, "\n" line ends, numbers in invariant culture rounded to two
// places ("0.##"). Positions are in cm from the top-left corner of the printable area (inside the
// margins), so a cell's left is the Left its component was given.
//   Stimulsoft stand-in document: format=<Pdf|Excel2007|Mdc>, report=<ReportName>, pages=<N>
// then for each page an empty line and
//   Page <n> of <N>: <PageWidth> x <PageHeight> cm, <Portrait|Landscape>
//   TRIAL: unlicensed report engine
// and one line per cell, in render order (page headers, column headers, data rows, footer, page
// footers):
//   <Name> [left=<l>, top=<t>, width=<w>, height=<h>] <HorAlignment> <VertAlignment>[ font=<family> <size>pt[ <styles>]][ style=<style>]: <text>
// A checkbox writes "CheckBox" in place of the two alignments and "[x]" or "[ ]" as its text. The
// font part is left out when no font was set. Line breaks inside a text are written as "\n".
// Texts: {source.Field} (current row), {Line} (row number), {Sum|Avg|Count|Max|Min(source.Field)}
// (all rows) are replaced; a text that is one expression uses its TextFormat. Merge/Hide act on
// equal adjacent values of a data band, per page. Without Render the document has no pages.
// Sample:
//   Stimulsoft stand-in document: format=Pdf, report=tempateReport, pages=1
//
//   Page 1 of 1: 21 x 29.7 cm, Portrait
//   TRIAL: unlicensed report engine
//   txtTitle [left=2, top=0.6, width=15, height=0.7] Center Center: Sales
//   AmountHead [left=16, top=3, width=3, height=0.5] Center Top font=Tahoma 9pt: Amount
//   Amount [left=16, top=3.5, width=3, height=0.5] Left Top font=Tahoma 9pt style=Odd: 1,234.00
//   Active [left=13, top=3.5, width=3, height=0.5] CheckBox style=Odd: [x]

using System.Drawing;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Stimulsoft.Base;
using Stimulsoft.Base.Drawing;
using Stimulsoft.Report.Components;
using Stimulsoft.Report.Components.TextFormats;
using Stimulsoft.Report.Dictionary;

namespace Stimulsoft.Report
{
    internal sealed record RenderedPage(double Width, double Height, StiPageOrientation Orientation)
    {
        public List<RenderedCell> Cells { get; } = new List<RenderedCell>();
    }

    internal sealed class RenderedCell
    {
        public string Name, Alignment, Font, Style, Text;
        public double Left, Top, Width, Height;
    }

    internal sealed record RowContext(DataSource Source, object Row, int Line);

    /// <summary>Lays out the bands of each page and evaluates the texts of their components.</summary>
    internal sealed class ReportRenderer
    {
        private static readonly Regex ExpressionPattern = new Regex(@"\{([^{}]*)\}");
        private static readonly Regex AggregatePattern = new Regex(@"^(Sum|Avg|Count|Max|Min)\(\s*([^.()\s]+)\.([^()\s]+)\s*\)$");
        private static readonly Regex FieldPattern = new Regex(@"^([^.\s]+)\.(\S+)$");

        private readonly StiReport report;
        private readonly List<RenderedPage> pages = new List<RenderedPage>();
        // The open run of equal values of each Merge/Hide text in the current data band and page.
        private readonly Dictionary<StiText, (RenderedCell Cell, string Text)> runs = new();
        private StiPage page;
        private double y, bodyBottom;
        private int bodyBandsOnPage;

        private ReportRenderer(StiReport report) => this.report = report;

        public static List<RenderedPage> Render(StiReport report)
        {
            var renderer = new ReportRenderer(report);
            foreach (var page in report.Pages.Items)
                renderer.RenderPage(page);
            return renderer.pages;
        }

        internal static bool IsNumber(object value) =>
            value is byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal;

        internal static string Number(double value)
        {
            var rounded = Math.Round(value, 2);
            return (rounded == 0 ? 0 : rounded).ToString("0.##", CultureInfo.InvariantCulture);
        }

        private void RenderPage(StiPage stiPage)
        {
            page = stiPage;
            StartPage();
            foreach (var band in page.Components.OfType<StiBand>())
            {
                if (band is StiDataBand dataBand)
                    RenderRows(dataBand);
                else if (band is StiFooterBand)
                    PlaceBodyBand(band, null, null);
            }
            FinishPage();
        }

        private void RenderRows(StiDataBand band)
        {
            var source = report.Dictionary.Find(band.DataSourceName);
            var rows = source?.Rows ?? new List<object>();
            bool oddStyle = report.Styles.Contains(band.OddStyle);
            runs.Clear();
            for (int i = 0; i < rows.Count; i++)
                PlaceBodyBand(band, new RowContext(source, rows[i], i + 1), oddStyle && i % 2 == 0 ? band.OddStyle : null);
        }

        private void PlaceBodyBand(StiBand band, RowContext row, string style)
        {
            // A band taller than a whole page is still placed on a fresh page rather than looping.
            if (bodyBandsOnPage > 0 && y + band.Height > bodyBottom)
            {
                FinishPage();
                StartPage();
            }
            Place(band, row, style);
            bodyBandsOnPage++;
        }

        private void StartPage()
        {
            pages.Add(new RenderedPage(page.PageWidth, page.PageHeight, page.Orientation));
            runs.Clear();
            y = 0;
            bodyBandsOnPage = 0;
            var footerHeight = page.Components.OfType<StiPageFooterBand>().Sum(b => b.Height);
            bodyBottom = page.PageHeight - page.MarginTop - page.MarginBottom - footerHeight;
            foreach (var band in page.Components.OfType<StiPageHeaderBand>())
                Place(band, null, null);
            foreach (var band in page.Components.OfType<StiHeaderBand>())
                Place(band, null, null);
        }

        private void FinishPage()
        {
            y = bodyBottom;
            foreach (var band in page.Components.OfType<StiPageFooterBand>())
                Place(band, null, null);
        }

        private void Place(StiBand band, RowContext row, string style)
        {
            foreach (var component in band.Components)
            {
                var cell = component switch
                {
                    StiText text => TextCell(text, row),
                    StiCheckBox checkBox => NewCell(checkBox, "CheckBox", null, IsTrue(Evaluate(checkBox.Checked.Value, null, row).Value) ? "[x]" : "[ ]"),
                    _ => null,
                };
                if (cell == null)
                    continue;
                cell.Style = style;
                pages[^1].Cells.Add(cell);
            }
            y += band.Height;
        }

        /// <summary>The cell of a text, or null when it merges into the cell above.</summary>
        private RenderedCell TextCell(StiText text, RowContext row)
        {
            var shown = Evaluate(text.Text.Value, text.TextFormat, row).Text;
            var cell = NewCell(text, $"{text.HorAlignment} {text.VertAlignment}", FontText(text.Font), shown);
            if (row == null || text.ProcessingDuplicates == StiProcessingDuplicatesType.None)
                return cell;
            if (!runs.TryGetValue(text, out var run) || run.Text != shown)
                runs[text] = (cell, shown);
            else if (text.ProcessingDuplicates == StiProcessingDuplicatesType.Hide)
                cell.Text = "";
            else
            {
                run.Cell.Height = cell.Top + cell.Height - run.Cell.Top;
                return null;
            }
            return cell;
        }

        private RenderedCell NewCell(StiComponent component, string alignment, string font, string text) => new RenderedCell
        {
            Name = component.Name, Left = component.Left, Top = y + component.Top, Width = component.Width,
            Height = component.Height, Alignment = alignment, Font = font, Text = text,
        };

        /// <summary>
        /// Replaces each {...} by its value. A text that is exactly one expression is formatted by
        /// the format when there is one, and gives its raw value; otherwise the value is the text.
        /// </summary>
        private (string Text, object Value) Evaluate(string text, StiFormatService format, RowContext row)
        {
            var match = ExpressionPattern.Match(text);
            if (match.Success && match.Length == text.Length)
            {
                var value = EvaluateExpression(match.Groups[1].Value, row);
                return (format != null ? format.Format(value) : Invariant(value), value);
            }
            var result = ExpressionPattern.Replace(text, m => Invariant(EvaluateExpression(m.Groups[1].Value, row)));
            return (result, result);
        }

        private object EvaluateExpression(string expression, RowContext row)
        {
            expression = expression.Trim();
            if (expression == "Line")
                return row?.Line;
            var aggregate = AggregatePattern.Match(expression);
            if (aggregate.Success)
                return Aggregate(aggregate.Groups[1].Value, report.Dictionary.Find(aggregate.Groups[2].Value), aggregate.Groups[3].Value);
            var field = FieldPattern.Match(expression);
            return field.Success && string.Equals(row?.Source?.Name, field.Groups[1].Value, StringComparison.OrdinalIgnoreCase)
                ? row.Source.GetValue(row.Row, field.Groups[2].Value)
                : null;
        }

        private static object Aggregate(string function, DataSource source, string column)
        {
            var rows = source?.Rows ?? new List<object>();
            var values = rows.Select(r => source.GetValue(r, column)).Where(v => v != null && v is not DBNull).ToList();
            var numbers = values.Where(IsNumber).Select(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture)).ToList();
            return function switch
            {
                "Count" => rows.Count,
                "Sum" => numbers.Sum(),
                "Avg" => numbers.Count == 0 ? 0m : numbers.Average(),
                "Max" => values.Max(),
                _ => values.Min(),
            };
        }

        private static bool IsTrue(object value) => value switch
        {
            bool flag => flag,
            string text => string.Equals(text.Trim(), "True", StringComparison.OrdinalIgnoreCase)
                || (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) && number != 0),
            _ => IsNumber(value) && Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0,
        };

        private static string Invariant(object value) =>
            value == null || value is DBNull ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);

        private static string FontText(Font font) => font == null ? null
            : $"{font.OriginalFontName ?? font.Name} {Number(font.SizeInPoints)}pt"
                + (font.Style == FontStyle.Regular ? "" : " " + font.Style.ToString().Replace(", ", " "));
    }

    /// <summary>Writes the rendered pages as the plain text document described at the top.</summary>
    internal static class DocumentWriter
    {
        public static byte[] Write(StiReport report, string format)
        {
            var pages = report.RenderedPages;
            var text = new StringBuilder($"Stimulsoft stand-in document: format={format}, report={report.ReportName}, pages={pages.Count}\n");
            for (int i = 0; i < pages.Count; i++)
            {
                var page = pages[i];
                text.Append($"\nPage {i + 1} of {pages.Count}: {N(page.Width)} x {N(page.Height)} cm, {page.Orientation}\n");
                text.Append(StiLicense.TrialMark).Append('\n');
                foreach (var cell in page.Cells)
                {
                    text.Append($"{cell.Name} [left={N(cell.Left)}, top={N(cell.Top)}, width={N(cell.Width)}, height={N(cell.Height)}] {cell.Alignment}");
                    text.Append(cell.Font == null ? "" : " font=" + cell.Font).Append(cell.Style == null ? "" : " style=" + cell.Style);
                    text.Append(": ").Append(cell.Text.Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n")).Append('\n');
                }
            }
            return new UTF8Encoding(false).GetBytes(text.ToString());
        }

        private static string N(double value) => ReportRenderer.Number(value);
    }

    /// <summary>
    /// Reads the template: a &lt;Report Name&gt; root holding &lt;Styles&gt;&lt;Style Name/&gt;&lt;/Styles&gt; and
    /// &lt;Page PageWidth PageHeight MarginLeft MarginRight MarginTop MarginBottom&gt; elements, whose
    /// &lt;PageHeaderBand&gt; and &lt;PageFooterBand&gt; (Name, Height) hold &lt;Text&gt; elements (Name, Left,
    /// Top, Width, Height, HorAlignment, VertAlignment, Text). Sizes are in cm.
    /// </summary>
    internal static class TemplateReader
    {
        public static void Read(StiReport report, Stream stream)
        {
            var root = XDocument.Load(stream).Root;
            if (root?.Name.LocalName != "Report")
                throw new InvalidDataException("A report template must have a <Report> root element.");
            report.ReportName = (string)root.Attribute("Name") ?? report.ReportName;
            report.Styles.Clear();
            report.Styles.UnionWith(root.Elements("Styles").Elements("Style").Select(e => (string)e.Attribute("Name")));
            report.Pages.Items.Clear();
            foreach (var pageElement in root.Elements("Page"))
            {
                var page = new StiPage
                {
                    PageWidth = Number(pageElement, "PageWidth", 21),
                    PageHeight = Number(pageElement, "PageHeight", 29.7),
                    MarginLeft = Number(pageElement, "MarginLeft", 1),
                    MarginRight = Number(pageElement, "MarginRight", 1),
                    MarginTop = Number(pageElement, "MarginTop", 1),
                    MarginBottom = Number(pageElement, "MarginBottom", 1),
                };
                page.Orientation = page.PageWidth > page.PageHeight ? StiPageOrientation.Landscape : StiPageOrientation.Portrait;
                foreach (var bandElement in pageElement.Elements())
                {
                    StiBand band = bandElement.Name.LocalName switch
                    {
                        "PageHeaderBand" => new StiPageHeaderBand(),
                        "PageFooterBand" => new StiPageFooterBand(),
                        _ => throw new InvalidDataException($"Unknown band <{bandElement.Name}> in the report template."),
                    };
                    band.Name = (string)bandElement.Attribute("Name") ?? "";
                    band.Height = Number(bandElement, "Height", 0);
                    band.Components.AddRange(bandElement.Elements("Text").Select(ReadText));
                    page.Components.Add(band);
                }
                report.Pages.Items.Add(page);
            }
        }

        private static StiText ReadText(XElement e) => new StiText(new RectangleD(
            Number(e, "Left", 0), Number(e, "Top", 0), Number(e, "Width", 0), Number(e, "Height", 0)))
        {
            Name = (string)e.Attribute("Name") ?? "",
            HorAlignment = Enum.Parse<StiTextHorAlignment>((string)e.Attribute("HorAlignment") ?? "Left"),
            VertAlignment = Enum.Parse<StiVertAlignment>((string)e.Attribute("VertAlignment") ?? "Top"),
            Text = (string)e.Attribute("Text"),
        };

        private static double Number(XElement element, string attribute, double fallback) =>
            (string)element.Attribute(attribute) is string value ? double.Parse(value, CultureInfo.InvariantCulture) : fallback;
    }
}
