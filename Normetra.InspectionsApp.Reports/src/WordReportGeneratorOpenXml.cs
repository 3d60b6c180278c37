/*
 * Fills a Word template with an inspection's data and returns the finished .docx as a file result.
 * CreateReport copies the template bytes into a memory stream and opens it for editing. It then
 * simplifies the markup and replaces text placeholders from the dictionary that
 * GetQuestionnaireTextReplacements builds. Next it swaps the two signature placeholders for
 * pictures, gives each table cell that lacks a paragraph an empty one, and saves. The _id counter,
 * reset per call, supplies the drawing ids that AddImageToDocument stamps on each picture. Any
 * exception along the way becomes a failed result carrying its message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Normetra.InspectionsApp.Data;
using DocumentFormat.OpenXml.Drawing.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.IO;
using DocumentFormat.OpenXml;
using ApplicationUtils;
using OpenXmlPowerTools;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Windows.Media;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using A = DocumentFormat.OpenXml.Drawing;

namespace Normetra.InspectionsApp.Reports
{
    public class WordReportGeneratorOpenXml
    {
        /// <summary>
        /// Next id for drawing properties. CreateReport resets it to 1000, and each inserted
        /// picture takes two values (1000 and 1001 for the first signature, 1002 and 1003 for the
        /// second), so the ids stay distinct within one report.
        /// </summary>
        private uint _id = 0;

        /// <summary>
        /// Returns Success with a new Data.Document holding the generated bytes, or Failure with an
        /// exception message. The template's Content array is only read; every edit happens on the
        /// in-memory copy.
        /// </summary>
        public ActionResult<IFileContent> CreateReport(IFileContent templateDocument, Inspection inspection)
        {
            _id = 1000;
            try
            {
                using (MemoryStream memStream = new MemoryStream())
                {
                    // Copy template into memory stream
                    memStream.Write(templateDocument.Content, 0, templateDocument.Content.Length);
                    // Ensure data is ready for Open Xml processing
                    var openSettings = new OpenSettings
                    {
                        MarkupCompatibilityProcessSettings =
                        new MarkupCompatibilityProcessSettings(
                            MarkupCompatibilityProcessMode.NoProcess, FileFormatVersions.None),
                    };

                    // Opened writable over the copy; NoProcess leaves markup-compatibility content
                    // as it is instead of processing it on load.
                    using (var wordProcessingDocument = WordprocessingDocument.Open(memStream, true, openSettings))
                    {
                        // Tidy up resulting document
                        var settings = new SimplifyMarkupSettings
                        {
                            RemoveProof = true,
                            RemoveBookmarks = true
                        };
                        // Proofing marks and bookmarks are removed before any search, because
                        // ReplaceText and FindText only match a placeholder that lies within a
                        // single Text element.
                        MarkupSimplifier.SimplifyMarkup(wordProcessingDocument, settings);

                        var body = wordProcessingDocument.MainDocumentPart.Document.Body;

                        // Replace text placeholders
                        var textReplacements = GetQuestionnaireTextReplacements(inspection);
                        // Text replacement runs before the picture search, and neither signature
                        // token is a dictionary key, so both signature placeholders survive it.
                        // The closing brace in every key also keeps {Customer} from matching
                        // inside {CustomerSignature} or {CustomerName}.
                        ReplaceText(body, textReplacements);

                        // Replace image placeholders
                        ReplacePhotos(wordProcessingDocument.MainDocumentPart, body, "{EngineerSignature}", inspection.EngineerSignature);
                        ReplacePhotos(wordProcessingDocument.MainDocumentPart, body, "{CustomerSignature}", inspection.CustomerSignature);

                        // Runs after the picture replacement so its check sees the final body; the
                        // WordprocessingML schema requires a table cell to contain at least one
                        // paragraph.
                        EnsureTableCellsAreNotEmpty(body);

                        wordProcessingDocument.Save();
                    }

                    // The file name joins order number, customer and this dd-MM-yyyy date with
                    // single spaces, then adds .docx.
                    string dateString = inspection.Date.ToString("dd-MM-yyyy");
                    // The bytes are read only after the using block has disposed the document,
                    // because disposing writes the package fully into memStream; ToArray still
                    // works on the stream after that.
                    var document = new Data.Document
                    {
                        Content = memStream.ToArray(),
                        ContentType = ReportConstants.docxMimeType,
                        FileName = $"{inspection.OrderNumber} {inspection.Customer} {dateString}.docx",
                        DateAddedUtc = DateTime.UtcNow
                    };
                    return ActionResult<IFileContent>.Success(document);
                }
            }
            catch (Exception e)
            {
                // Any exception from parsing, image decoding or saving ends here. It becomes a
                // Failure carrying only its message, so callers receive a result instead of an
                // exception.
                return ActionResult<IFileContent>.Failure(e.Message);
            }
        }

        /// <summary>
        /// Walks both elements up one parent at a time, in step, and returns the first node they
        /// share, or null. Because they climb together, a shared ancestor is found only when both
        /// start at the same depth. Two sibling Text elements meet at their Run after one step,
        /// whereas a Text and a Run of the same paragraph pass each other and the method returns
        /// null.
        /// </summary>
        private OpenXmlElement GetCommonParentFor(OpenXmlElement element1, OpenXmlElement element2)
        {
            OpenXmlElement ancestorElement = element1;
            OpenXmlElement secondElement = element2;

            while (ancestorElement != null && secondElement != null && ancestorElement != secondElement)
            {
                ancestorElement = ancestorElement.Parent;
                secondElement = secondElement.Parent;
            }

            if (ancestorElement != null && secondElement != null && ancestorElement == secondElement)
                return ancestorElement;

            return null;
        }

        /// <summary>
        /// Returns the Text whose whole content equals the token, checking the element itself
        /// before its descendants in document order. A token that shares its Text with other
        /// characters is not found, and only the first match is returned.
        /// </summary>
        private Text FindText(OpenXmlElement element, string text)
        {
            if (element is Text t && t.Text == text)
                return t;
            else
            {
                var texts = element.Descendants<Text>();
                return texts.FirstOrDefault(t => t.Text == text);
            }
        }

        /// <summary>
        /// Checks every Text under the element against every key, so a Text holding several
        /// placeholders has each replaced in turn, in dictionary order. Matching is by substring,
        /// unlike the exact match in FindText.
        /// </summary>
        private void ReplaceText(OpenXmlElement element, Dictionary<string, string> replacements)
        {
            var texts = element.Descendants<Text>();
            foreach (var text in texts)
            {
                foreach (var pair in replacements)
                {
                    if (text.Text.Contains(pair.Key))
                    {
                        ReplaceTextInTextElementWithNewLines(text, pair);
                    }
                }
            }
        }

        /// <summary>
        /// A value with line breaks takes the token's place; the Text keeps what comes before the
        /// token and the value's first line, and the text after the token follows the last line. A
        /// value that is not set removes the token.
        /// </summary>
        private void ReplaceTextInTextElementWithNewLines(Text textElement, KeyValuePair<string, string> token)
        {
            // Only a CRLF in the value triggers line splitting; a value with bare \n line feeds
            // takes the else branch and goes unchanged into one Text. A null value makes the test
            // false.
            if (token.Value?.Contains("\r\n") == true)
            {
                var parentRun = textElement.Parent as Run;
                // Example: Text "Notes: {EngineersReport}." with value "A\r\nB" becomes "Notes:
                // A\nB.". It is split so that "Notes: A" stays here and "B." is added after a
                // Break.
                string newValue = textElement.Text.Replace(token.Key, token.Value.Replace("\r\n", "\n"));
                string[] textLines = newValue.Split(new string[]{"\n"}, StringSplitOptions.None);
                textElement.Text = textLines.First();
                for (int i=1; i<textLines.Length; i++)
                {
                    // Each Break and Text pair is appended at the end of the parent Run, so every
                    // later line follows the one before it.
                    parentRun.AppendChild(new Break());
                    parentRun.AppendChild(new Text(textLines[i]));
                }
            }
            else
            {
                // With a null value string.Replace removes the token; any other value without CRLF
                // replaces it in place.
                textElement.Text = textElement.Text.Replace(token.Key, token.Value);
            }
        }

        private void ReplacePhotos(MainDocumentPart mainDocPart, OpenXmlElement element, string token, byte[] imageContent)
        {
            // Only the first Text exactly equal to the token is used; if none exists, the document
            // is left unchanged.
            var photoText = FindText(element, token);
            if (photoText != null)
            {
                // The whole paragraph holding the placeholder is replaced: an empty paragraph
                // inserted before it receives the picture, another empty one is left after it, and
                // the original is removed along with any other text it held.
                var para = photoText.ContainingPara();
                var newPara = new Paragraph();
                para.InsertBeforeSelf(newPara);
                para.InsertAfterSelf(new Paragraph());
                // Both inserts need para to be attached to the tree, so Remove comes last.
                para.Remove();

                // Without a signature the placeholder paragraph is still removed, and no picture
                // is added.
                if (imageContent != null)
                    AddImageToDocument(mainDocPart, imageContent, newPara);

                return;
            }
        }

        /// <summary>
        /// Stores the image bytes as a new image part. It then builds an inline drawing whose Blip
        /// points to that part by relationship id, and appends the drawing to the given paragraph,
        /// followed by a run holding one space.
        /// </summary>
        private void AddImageToDocument(MainDocumentPart mainDocPart, byte[] imageContent, Paragraph containingPara)
        {
            ImagePart imagePart = mainDocPart.AddImagePart(ImagePartType.Jpeg);

            // WPF decodes the bytes only to read their pixel dimensions. Bytes that cannot be
            // decoded throw here, before FeedData runs, and CreateReport turns that into a
            // Failure.
            var imageSource = (BitmapSource)new ImageSourceConverter().ConvertFrom(imageContent);
            // Width is fixed in EMUs, and height follows the pixel aspect ratio using integer
            // arithmetic: an 800 × 600 image gives 1609200 / 800 = 2011 (truncated), times 600 =
            // 1206600.
            long fileWidth = 1609200;
            long fileHeight = fileWidth / imageSource.PixelWidth * imageSource.PixelHeight;

            // FeedData copies the original bytes into the part, not the decoded bitmap.
            using (var stream = new MemoryStream(imageContent))
            {
                imagePart.FeedData(stream);
            }

            // This id is what Blip.Embed below refers to; it links the drawing to the stored image
            // data.
            string relationshipId = mainDocPart.GetIdOfPart(imagePart);

            // The same width and height go into both Extent and Transform2D Extents, and the two
            // ids are drawn from _id, which advances it by two.
            var run = new Run(
                new DocumentFormat.OpenXml.Wordprocessing.Drawing(
                   new DW.Inline(
                        new DW.Extent { Cx = fileWidth, Cy = fileHeight },
                        new DW.EffectExtent
                        {
                            LeftEdge = 0L,
                            TopEdge = 0L,
                            RightEdge = 0L,
                            BottomEdge = 0L
                        },
                        new DW.DocProperties()
                        {
                            Id = _id++,
                            Name = "Picture 1"
                        },
                        new DW.NonVisualGraphicFrameDrawingProperties(
                            new A.GraphicFrameLocks() { NoChangeAspect = true }),
                        new A.Graphic(
                            new A.GraphicData(
                                new PIC.Picture(
                                    new PIC.NonVisualPictureProperties(
                                        new PIC.NonVisualDrawingProperties
                                        {
                                            Id = _id++,
                                            Name = "New Bitmap Image.jpg"
                                        },
                                        new PIC.NonVisualPictureDrawingProperties()),
                                    new PIC.BlipFill(
                                        new A.Blip(
                                            new A.BlipExtensionList(
                                                new A.BlipExtension()
                                                {
                                                    Uri =
                                                      "{28A0092B-C50C-407E-A947-70E740481C1C}"
                                                })
                                        )
                                        {
                                            Embed = relationshipId,
                                            CompressionState =
                                            A.BlipCompressionValues.Print
                                        },
                                        new A.Stretch(
                                            new A.FillRectangle())),
                                    new PIC.ShapeProperties(
                                        new A.Transform2D(
                                            new A.Offset { X = 0L, Y = 0L },
                                            new A.Extents { Cx = fileWidth, Cy = fileHeight }),
                                        new A.PresetGeometry(
                                            new A.AdjustValueList()
                                        )
                                        { Preset = A.ShapeTypeValues.Rectangle }))
                            )
                            { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" })
                    )
                    {
                        DistanceFromTop = 72000U,
                        DistanceFromBottom = 0U,
                        DistanceFromLeft = 0U,
                        DistanceFromRight = 0U,
                        EditId = "50D07946"
                    }
                )
            );

            // The picture run goes at the end of the new, empty paragraph. Space = Preserve on the
            // trailing run keeps its lone space from being dropped as insignificant whitespace.
            containingPara.AppendChild(run);
            containingPara.AppendChild(new Run(new Text(" ") { Space = SpaceProcessingModeValues.Preserve }));
        }

        /// <summary>
        /// Checks descendants, so a cell whose only paragraphs lie inside a nested table counts as
        /// filled.
        /// </summary>
        private void EnsureTableCellsAreNotEmpty(Body body)
        {
            // Add a paragraph to each table cell that has none
            var tableCells = body.Descendants<TableCell>();
            foreach (var tableCell in tableCells)
            {
                if (!tableCell.Descendants<Paragraph>().Any())
                    tableCell.AppendChild(new Paragraph());
            }
        }

        /// <summary>
        /// Maps each placeholder token to its display text. Dictionary.Add throws on a duplicate
        /// key, so every key must stay unique. String fields pass through as they are, so a null
        /// field later removes its token, while null amounts become empty strings.
        /// </summary>
        private Dictionary<string, string> GetQuestionnaireTextReplacements(Inspection inspection)
        {
            var replacements = new Dictionary<string, string>
            {
                { "{Customer}",inspection.Customer },
                { "{CustomerAddress}", inspection.Address },
                { "{Contact}", inspection.Contact },
                { "{MachineType}", inspection.MachineType },
                { "{CycleCount}", inspection.CycleCount },
                { "{OrderNumber}", inspection.OrderNumber },
                { "{SerialNumber}", inspection.SerialNumber },
                { "{Engineer}", inspection.Engineer }
            };

            replacements.Add("{Date}", inspection.Date.ToString("dd-MM-yyyy"));
            replacements.Add("{Time}", inspection.Time);
            replacements.Add("{EngineersReport}", inspection.EngineersReport);
            // Amounts get a pound sign, thousands grouping and two decimals: 1234.5 becomes
            // "£1,234.50", with the grouping and decimal symbols taken from the current culture.
            replacements.Add("{TotalPartsLabour}",inspection.TotalPartsLabour?.ToString("£#,0.00") ?? "" );
            replacements.Add("{Vat}", inspection.Vat?.ToString("£#,0.00") ?? "");
            replacements.Add("{InvoiceTotal}", inspection.InvoiceTotal?.ToString("£#,0.00") ?? "" );
            replacements.Add("{CustomerName}", inspection.CustomerName);
            replacements.Add("{CustomerPosition}", inspection.CustomerPosition);
            replacements.Add("{EngineerName}", inspection.EngineerName);
            replacements.Add("{OrderNumber2}", inspection.OrderNumber2);

            // Parts are numbered from 1 in list order, so the second part fills {Description.2},
            // {Qty.2} and so on. The closing brace keeps {Description.1} from matching inside
            // {Description.10}. Template slots beyond the number of parts get no key and keep
            // their placeholder text.
            int partNum = 1;
            foreach (var part in inspection.Parts)
            {
                replacements.Add("{Description." + partNum.ToString() + "}", part.Description);
                replacements.Add("{Qty."+ partNum.ToString() + "}",part.Quantity?.ToString() ?? "");
                replacements.Add("{Source."+ partNum.ToString() + "}",part.Source);
                replacements.Add("{PartNumber."+ partNum.ToString() + "}",part.PartNumber);
                replacements.Add("{UnitPrice."+ partNum.ToString() + "}",part.UnitPrice?.ToString("£#,0.00") ?? "");
                replacements.Add("{Price."+ partNum.ToString() + "}",part.Price?.ToString("£#,0.00") ?? "");

                partNum++;
            }

            return replacements;
        }
    }
}
