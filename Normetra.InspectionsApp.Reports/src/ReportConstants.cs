/*
 * Holds MIME types for Word, Excel and CSV files; the Word type labels each generated report
 * document.
 */
namespace Normetra.InspectionsApp.Reports
{
    internal static class ReportConstants
    {
        internal static string docxMimeType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
        internal static string xlsxMimeType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        internal static string csvMimeType = "text/csv";
    }
}
