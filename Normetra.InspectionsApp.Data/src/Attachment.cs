/*
 * An attachment document linked to its report by the report's Guid.
 */
using System;

namespace Normetra.InspectionsApp.Data
{
    public class Attachment : Document
    {
        public Guid ReportId { get; set; }
    }
}
