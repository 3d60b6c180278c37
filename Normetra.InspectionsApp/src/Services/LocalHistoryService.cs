/*
 * Keeps one list of strings for each HistoryField in the cache. Each submit reads the whole
 * dictionary, puts the inspection's values in front and writes it back.
 */
namespace Normetra.InspectionsApp.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using Normetra.InspectionsApp.Data;

    /// <summary>
    /// Remembers the machine types, serial numbers and part numbers of submitted inspections,
    /// newest first and each once.
    /// </summary>
    public class LocalHistoryService : ILocalHistoryService
    {
        private readonly ICacheService _cacheService;

        public LocalHistoryService(ICacheService cacheService)
        {
            _cacheService = cacheService;
        }

        public IEnumerable<string> GetSuggestions(HistoryField field)
        {
            // A field with no entry yet gives an empty sequence instead of null.
            return _cacheService.GetHistory().TryGetValue(field, out var values) ? values : Enumerable.Empty<string>();
        }

        public void AddToHistory(Inspection inspection)
        {
            var history = _cacheService.GetHistory();
            Add(history, HistoryField.MachineType, new[] { inspection.MachineType });
            Add(history, HistoryField.SerialNumber, new[] { inspection.SerialNumber });
            Add(history, HistoryField.PartNumber, inspection.Parts.Select(p => p.PartNumber));
            _cacheService.StoreHistory(history);
        }

        private static void Add(Dictionary<HistoryField, List<string>> history, HistoryField field, IEnumerable<string> values)
        {
            history.TryGetValue(field, out var earlier);
            // New values go before the earlier ones, and Distinct keeps each value at its first
            // place, so earlier ["A", "B"] plus "B" gives ["B", "A"]. Blank values are dropped,
            // and the comparison is case-sensitive.
            history[field] = values.Where(v => !string.IsNullOrWhiteSpace(v)).Concat(earlier ?? new List<string>()).Distinct().ToList();
        }
    }
}
