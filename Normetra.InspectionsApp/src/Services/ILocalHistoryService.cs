/*
 * Records values from submitted inspections and offers them back as suggestions for each field.
 */
namespace Normetra.InspectionsApp.Services
{
    using System.Collections.Generic;
    using Normetra.InspectionsApp.Data;

    public interface ILocalHistoryService
    {
        IEnumerable<string> GetSuggestions(HistoryField field);

        void AddToHistory(Inspection inspection);
    }
}
