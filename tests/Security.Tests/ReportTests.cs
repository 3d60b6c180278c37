/*
 * Tests WordReportGeneratorOpenXml.CreateReport against the shipped Word template. Samples
 * provides template bytes, optionally edited through the Open XML SDK, a filled Inspection, and a
 * way to reopen the generated bytes as a Body, and ReportTests reads table cells by their row
 * label. The main test first makes the template harder in ways Word produces: a token split across
 * runs, a token sharing its text with other text, and a cell without a paragraph. It then checks
 * which tokens are replaced and how values are formatted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ApplicationUtils;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Normetra.InspectionsApp.Data;
using Normetra.InspectionsApp.Reports;
using Xunit;
using Document = Normetra.InspectionsApp.Data.Document;

namespace Security.Tests
{
    /// <summary>
    /// The shipped report template and an inspection that fills it.
    /// </summary>
    internal static class Samples
    {
        /// <summary>
        /// The template is read from the Templates folder under the test output directory.
        /// </summary>
        public static readonly string TemplatePath = Path.Combine(AppContext.BaseDirectory, "Templates", "InspectionReport.docx");

        /// <summary>
        /// The shipped template less its two signature paragraphs: their pictures need WPF's
        /// imaging, which does not run here.
        /// </summary>
        public static byte[] Template(Action<Body> edit = null)
        {
            // The bytes go into an expandable MemoryStream because the package is edited in place.
            // Disposing the WordprocessingDocument before ToArray writes the edits back into the
            // stream.
            using (var stream = new MemoryStream())
            {
                var bytes = File.ReadAllBytes(TemplatePath);
                stream.Write(bytes, 0, bytes.Length);
                using (var document = WordprocessingDocument.Open(stream, true))
                {
                    var body = document.MainDocumentPart.Document.Body;
                    // ToList takes a snapshot so that removing paragraphs does not disturb the
                    // enumeration.
                    foreach (var paragraph in body.Elements<Paragraph>().Where(p => p.InnerText.EndsWith("Signature}")).ToList())
                        paragraph.Remove();
                    edit?.Invoke(body);
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Customer holds a literal "&amp;amp;", which the file-name assertion expects to pass
        /// through unchanged. The second part leaves Quantity and UnitPrice unset, and
        /// EngineersReport contains a CRLF line break.
        /// </summary>
        public static Inspection Inspection()
        {
            return new Inspection
            {
                Customer = "Acme &amp; Sons", Address = "1 High Street", Contact = "Jo", OrderNumber = "ORD-1", MachineType = "Press", CycleCount = "1000",
                Date = new DateTime(2026, 3, 4), Time = "09:30", SerialNumber = "SN-9", Engineer = "Sam", EngineersReport = "Line one\r\nLine two",
                Parts = new List<Part>
                {
                    new Part { Description = "Seal", Quantity = 2, Source = "Stock", PartNumber = "P-1", UnitPrice = 1234.5m, Price = 2469m },
                    new Part { Description = "Labour", Source = "", PartNumber = "", Price = 80m }
                },
                TotalPartsLabour = 2549m, InvoiceTotal = 3058.8m, CustomerName = "Jo Bloggs", CustomerPosition = "Manager", EngineerName = "Sam Smith", OrderNumber2 = "ORD-1 again",
                Attachments = new List<IFileContent> { new Document { FileName = "photo.jpg", Content = new byte[] { 1, 2, 3 } } }
            };
        }

        /// <summary>
        /// Opens the package read-only over the generated bytes.
        /// </summary>
        public static Body Open(byte[] content)
        {
            return WordprocessingDocument.Open(new MemoryStream(content), false).MainDocumentPart.Document.Body;
        }
    }

    public class ReportTests
    {
        /// <summary>
        /// Finds the first row whose first cell text equals label and returns the cell at the
        /// zero-based column. The default of 1 is the cell right after the label, and a missing
        /// label throws.
        /// </summary>
        private static string RowValue(Body body, string label, int column = 1)
        {
            return body.Descendants<TableRow>().First(r => r.Elements<TableCell>().First().InnerText == label).Elements<TableCell>().ElementAt(column).InnerText;
        }

        [Fact]
        public void CreateReportFillsEveryTokenOfTheTemplate()
        {
            var template = Samples.Template(body =>
            {
                // Word often splits a token over runs, and leaves cells without a paragraph.
                var contact = body.Descendants<Text>().Single(t => t.Text == "{Contact}");
                // "{Contact}" becomes "{Con" in one run and "tact}" in the next, so the generator
                // has to join runs to find the token.
                contact.Text = "{Con";
                contact.Parent.InsertAfterSelf(new Run(new Text("tact}")));
                // A multi-line value can share its Text with other text and tokens.
                body.Descendants<Text>().Single(t => t.Text == "{EngineersReport}").Text = "Notes: {EngineersReport} by {Engineer}";
                // A new TableCell has no paragraph, and the final assertion expects the report to
                // give every cell one.
                body.Descendants<TableRow>().First().AppendChild(new TableCell());
            });

            var result = new WordReportGeneratorOpenXml().CreateReport(new Document { Content = template }, Samples.Inspection());

            Assert.Equal(ActionStatus.Success, result.Status);
            // The name is built from the order number, the customer, the date as dd-MM-yyyy and
            // .docx.
            Assert.Equal("ORD-1 Acme &amp; Sons 04-03-2026.docx", result.Entity.FileName);
            Assert.Equal("application/vnd.openxmlformats-officedocument.wordprocessingml.document", result.Entity.ContentType);

            var report = Samples.Open(result.Entity.Content);
            // With two parts filled, the tokens still left are those of part rows 3, 4 and 5: six
            // keys each, 18 in all, in document order.
            var leftTokens = Regex.Matches(report.InnerText, @"\{\w+(\.\d+)?\}").Select(m => m.Value);
            Assert.Equal(Enumerable.Range(3, 3).SelectMany(n => new[] { "Description", "Qty", "Source", "PartNumber", "UnitPrice", "Price" }.Select(k => $"{{{k}.{n}}}")), leftTokens);
            Assert.Equal("Jo", RowValue(report, "Contact"));
            Assert.Equal("04-03-2026", RowValue(report, "Date"));
            // Money is shown in pounds with thousands separators and two decimals, so 2549m reads
            // as £2,549.00. VAT is not set in the sample, so its cell comes out empty.
            Assert.Equal("£2,549.00", RowValue(report, "Total parts and labour"));
            Assert.Equal("", RowValue(report, "VAT"));
            Assert.Equal("£3,058.80", RowValue(report, "Invoice total"));
            // Column 4 of the Seal row holds its unit price, 1234.5m, shown as £1,234.50. The
            // Labour row has no Quantity, so its column 1 is empty.
            Assert.Equal("£1,234.50", RowValue(report, "Seal", 4));
            Assert.Equal("", RowValue(report, "Labour", 1));
            Assert.Contains("ORD-1 again", report.InnerText);

            var reportRun = report.Descendants<Run>().Single(r => r.InnerText.StartsWith("Notes: Line one"));
            // The CRLF becomes a Break between two Texts, and the {Engineer} token that shares the
            // same Text is also filled: "Notes: Line one", the break, then "Line two by Sam".
            Assert.Equal(new[] { "Notes: Line one", "", "Line two by Sam" }, reportRun.ChildElements.Where(e => e is Text || e is Break).Select(e => e.InnerText));
            Assert.All(report.Descendants<TableCell>(), cell => Assert.NotEmpty(cell.Elements<Paragraph>()));
        }

        [Fact]
        public void CreateReportLeavesUnsetFieldsAndMissingSignaturesBlank()
        {
            var inspection = Samples.Inspection();
            // OrderNumber2 is set to null, and the unedited template keeps its signature
            // paragraphs, so both cases must still leave no token behind.
            inspection.OrderNumber2 = null;

            var result = new WordReportGeneratorOpenXml().CreateReport(new Document { Content = File.ReadAllBytes(Samples.TemplatePath) }, inspection);

            Assert.Equal(ActionStatus.Success, result.Status);
            var text = Samples.Open(result.Entity.Content).InnerText;
            Assert.DoesNotContain("{OrderNumber2}", text);
            Assert.DoesNotContain("Signature}", text);
        }

        [Fact]
        public void CreateReportGivesAFailureForATemplateThatIsNoDocument()
        {
            // Three bytes are no package at all, and the generator is expected to report Failure
            // with no entity instead of throwing.
            var result = new WordReportGeneratorOpenXml().CreateReport(new Document { Content = new byte[] { 1, 2, 3 } }, Samples.Inspection());

            Assert.Equal(ActionStatus.Failure, result.Status);
            Assert.Null(result.Entity);
        }
    }
}
