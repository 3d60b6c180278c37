/*
 * Identifies a report by id, name and order number, and records how many attachments it has.
 */
using System;

namespace Normetra.InspectionsApp.Data
{
    public class ReportSignature
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string OrderNumber { get; set; }
        public int AttachmentCount { get; set; }
    }
}
