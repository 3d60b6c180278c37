/*
 * One part line on an inspection: description, quantity, source, part number, and nullable unit
 * and line prices.
 */
namespace Normetra.InspectionsApp.Data
{
    public class Part
    {
        public string Description { get; set; }
        public int? Quantity { get; set; }
        public string Source { get; set; }
        public string PartNumber { get; set; }
        public decimal? UnitPrice { get; set; }
        public decimal? Price { get; set; }
    }
}
