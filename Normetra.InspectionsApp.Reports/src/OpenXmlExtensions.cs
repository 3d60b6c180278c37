/*
 * Finds the nearest Paragraph that encloses a Text element, returning null when there is none.
 */
using DocumentFormat.OpenXml.Wordprocessing;
using System.Linq;

namespace Normetra.InspectionsApp.Reports
{
    public static class OpenXmlExtensions
    {
        public static Paragraph ContainingPara(this Text text)
        {
            return text.Ancestors<Paragraph>().FirstOrDefault();
        }
    }
}
