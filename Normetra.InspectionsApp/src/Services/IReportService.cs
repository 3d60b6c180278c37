namespace Normetra.InspectionsApp.Services
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using ApplicationUtils;
    using Normetra.InspectionsApp.Data;

    public interface IReportService
    {
        /// <summary>
        /// Makes the Word report of a finished inspection and keeps it, with the attachments, as a
        /// package pending upload.
        /// </summary>
        ActionResult<ReportPackage> Submit(Inspection inspection);

        IList<ReportPackage> GetReportPackages();

        Task<ActionResult> Upload(ReportPackage reportPackage);
    }
}
