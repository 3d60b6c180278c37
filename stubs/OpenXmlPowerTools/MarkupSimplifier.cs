// Stand-in for OpenXmlPowerTools' markup simplifier, which is not served: only what the report generator calls.
// It drops proofing marks and bookmarks when asked, then merges neighbouring runs that carry the
// same run properties, so text Word split over several runs becomes one Text.
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace OpenXmlPowerTools
{
    public class SimplifyMarkupSettings
    {
        public bool RemoveProof { get; set; }
        public bool RemoveBookmarks { get; set; }
    }

    public static class MarkupSimplifier
    {
        public static void SimplifyMarkup(WordprocessingDocument document, SimplifyMarkupSettings settings)
        {
            var root = document.MainDocumentPart.Document;

            if (settings.RemoveProof)
                Remove<ProofError>(root);

            if (settings.RemoveBookmarks)
            {
                Remove<BookmarkStart>(root);
                Remove<BookmarkEnd>(root);
            }

            foreach (var run in root.Descendants<Run>().ToList())
            {
                var next = run.NextSibling() as Run;
                // Earlier merges may already have taken this run out of the document.
                if (run.Parent == null || next == null)
                    continue;

                while (next != null && IsPlainText(run) && IsPlainText(next) && run.RunProperties?.OuterXml == next.RunProperties?.OuterXml)
                {
                    var text = run.Elements<Text>().Last();
                    text.Text += string.Concat(next.Elements<Text>().Select(t => t.Text));
                    text.Space = SpaceProcessingModeValues.Preserve;
                    next.Remove();
                    next = run.NextSibling() as Run;
                }
            }

            root.Save();
        }

        private static void Remove<T>(OpenXmlElement root) where T : OpenXmlElement
        {
            foreach (var element in root.Descendants<T>().ToList())
                element.Remove();
        }

        /// <summary>
        /// A run holding only text (and its properties) can take in the next one's text.
        /// </summary>
        private static bool IsPlainText(Run run)
        {
            return run.Elements<Text>().Any() && run.ChildElements.All(e => e is Text || e is RunProperties);
        }
    }
}
