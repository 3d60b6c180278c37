namespace Normetra.InspectionsApp.Services
{
    /// <summary>
    /// The inspection fields whose earlier values the form suggests.
    /// </summary>
    public enum HistoryField
    {
        MachineType,
        SerialNumber,
        PartNumber
    }
}
