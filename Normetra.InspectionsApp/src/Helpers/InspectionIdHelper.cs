/*
 * Gives new GUIDs to a report package's attachments and report PDF wherever the Id is still empty.
 * Returns true only if at least one Id was assigned.
 */
using Normetra.InspectionsApp.Data;
using System;
using System.Linq;

namespace Normetra.InspectionsApp.Helpers
{
    public static class InspectionIdHelper
    {
        public static bool AssignIds(ReportPackage reportPackage)
        {
            // This query is deferred, so Any and the loop below each run it again.
            var anonAttachments = reportPackage.Attachments.Where(t => t.Id == Guid.Empty);
            var anonReport      = reportPackage.Report.ReportPdf.Id == Guid.Empty;
            
            if (anonAttachments.Any() || anonReport)
            {
                foreach (var attachment in anonAttachments)
                    attachment.Id = Guid.NewGuid();

                if(anonReport)
                    reportPackage.Report.ReportPdf.Id = Guid.NewGuid();

                return true;
            }

            return false;
        }
    }
}
