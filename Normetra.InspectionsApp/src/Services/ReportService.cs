/*
 * Turns a finished inspection into a Word report and a report package on disk, then sends packages
 * to the API. Submit builds the report from the template and tags each mapped attachment with the
 * report's id. Only after the package is stored does it clear the in-progress inspection and
 * record history. Upload sends the package with the current user's credentials, and only when the
 * API allows it marks the package Uploaded and stores it again, which moves its file.
 */
namespace Normetra.InspectionsApp.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using ApplicationUtils;
    using AutoMapper;
    using Normetra.InspectionsApp.Data;
    using Normetra.InspectionsApp.Endpoints;
    using Normetra.InspectionsApp.Helpers;
    using Normetra.InspectionsApp.Reports;

    public class ReportService : IReportService
    {
        private readonly IMapper _mapper;
        private readonly ICacheService _cacheService;
        private readonly IReportEndpoint _reportEndpoint;
        private readonly IUserService _userService;
        private readonly ILocalHistoryService _historyService;
        private readonly WordReportGeneratorOpenXml _reportGenerator;

        public ReportService(IMapper mapper, ICacheService cacheService, IReportEndpoint reportEndpoint, IUserService userService, ILocalHistoryService historyService, WordReportGeneratorOpenXml reportGenerator)
        {
            _mapper = mapper;
            _cacheService = cacheService;
            _reportEndpoint = reportEndpoint;
            _userService = userService;
            _historyService = historyService;
            _reportGenerator = reportGenerator;
        }

        /// <summary>
        /// The Word template the report is made from; it ships in the app's Templates folder.
        /// </summary>
        public string TemplateFileName { get; set; } = Path.Combine(AppContext.BaseDirectory, "Templates", "InspectionReport.docx");

        public ActionResult<ReportPackage> Submit(Inspection inspection)
        {
            HtmlDecoder.HtmlDecodeInspection(inspection);

            // The template is read from disk on every submit, so a changed template applies to the
            // next report.
            var template = new Document { FileName = Path.GetFileName(TemplateFileName), Content = File.ReadAllBytes(TemplateFileName) };
            var report = _reportGenerator.CreateReport(template, inspection);
            // On failure nothing is stored or cleared, so the in-progress inspection stays for
            // another try.
            if (report.Status == ActionStatus.Failure)
                return ActionResult<ReportPackage>.Failure("Could not create the report: " + report.Message);

            // One new id links the parts: Report.Id and every attachment's ReportId get the same
            // value.
            var reportId = Guid.NewGuid();
            // Null attachments count as none; each is mapped to Attachment and then cast back to
            // IFileContent for the package.
            var attachments = (inspection.Attachments ?? new List<IFileContent>()).Select(a => _mapper.Map<Attachment>(a)).ToList();
            attachments.ForEach(a => a.ReportId = reportId);
            var reportPackage = new ReportPackage
            {
                Report = new Report { Id = reportId, Timestamp = DateTime.Now, Customer = inspection.Customer, Address = inspection.Address, OrderNumber = inspection.OrderNumber, ReportPdf = report.Entity },
                Status = ReportStatus.PendingUpload,
                Attachments = attachments.Cast<IFileContent>().ToList()
            };
            InspectionIdHelper.AssignIds(reportPackage);

            // The package is stored before the cached inspection is cleared, so if storing throws,
            // the inspection is not lost.
            _cacheService.StoreReportPackage(reportPackage);
            _cacheService.ClearCachedInspection();
            _historyService.AddToHistory(inspection);

            return ActionResult<ReportPackage>.Success(reportPackage);
        }

        public IList<ReportPackage> GetReportPackages()
        {
            return _cacheService.GetReportPackages();
        }

        /// <summary>
        /// On success the package becomes Uploaded and moves to the finished folder.
        /// </summary>
        public async Task<ActionResult> Upload(ReportPackage reportPackage)
        {
            var response = await _reportEndpoint.Upload(_userService.CurrentUser.Credentials, reportPackage);
            // Either failure leaves the package's status and file unchanged, so it stays pending
            // and can be uploaded again.
            if (!response.Success)
                return ActionResult.Failure("Could not upload the report: " + response.Error);
            if (response.Data.SecurityResultStatus != SecurityResultStatus.Allowed)
                return ActionResult.Failure("The report was refused: " + response.Data.SecurityResultStatus);

            // The status is set before storing because it picks the folder: the package is written
            // to the finished folder and the pending copy is removed.
            reportPackage.Status = ReportStatus.Uploaded;
            reportPackage.UploadedTimestamp = DateTime.Now;
            _cacheService.StoreReportPackage(reportPackage);
            return ActionResult.Success();
        }
    }
}
