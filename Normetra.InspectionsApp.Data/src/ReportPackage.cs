/*
 * Wraps a Report with its upload status, upload time and attachments. Id, Customer, OrderNumber
 * and Timestamp read straight through to Report, so Report must be set before they are read, or
 * they throw.
 */
using System;
using System.Collections.Generic;

namespace Normetra.InspectionsApp.Data
{
    public class ReportPackage
    {
        public Guid Id => Report.Id;
        public string Customer => Report.Customer;
        public string OrderNumber => Report.OrderNumber;
        public DateTime Timestamp => Report.Timestamp;
        public Report Report { get; set; }
        public ReportStatus Status { get; set; }
        public DateTime? UploadedTimestamp { get; set; }
        public IList<IFileContent> Attachments { get; set; }

        public ReportPackage()
        {
            // A new package starts with an empty attachment list rather than null.
            Attachments = new List<IFileContent>();
        }
    }
}
