/*
 * Summarises a generated report by id, timestamp and customer details, and carries its PDF as an
 * IFileContent.
 */
using System;

namespace Normetra.InspectionsApp.Data
{
    public class Report
    {
        public Guid Id { get; set; }
        public DateTime Timestamp { get; set; }
        public string Customer { get; set; }
        public string Address { get; set; }
        public string OrderNumber { get; set; }
        public IFileContent ReportPdf { get; set; }
    }
}
