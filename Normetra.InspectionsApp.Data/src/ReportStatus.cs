/*
 * The upload state of a report package: pending upload or uploaded.
 */
namespace Normetra.InspectionsApp.Data
{
    public enum ReportStatus
    {
        PendingUpload,
        Uploaded
    }
}
