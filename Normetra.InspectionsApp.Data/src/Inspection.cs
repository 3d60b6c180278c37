/*
 * Holds the data for one inspection: customer, contact and machine details, the engineer's report,
 * the parts used with money totals, the names and positions of both parties with their signatures
 * as raw bytes, and any file attachments.
 */
using System;
using System.Collections.Generic;

namespace Normetra.InspectionsApp.Data
{
    public class Inspection
    {
        public string Customer { get; set; }
        public string Address { get; set; }
        public string Contact { get; set; }
        public string OrderNumber { get; set; }
        public string MachineType { get; set; }
        /// <summary>
        /// CycleCount and Time are plain strings, so no number or time format is enforced here.
        /// </summary>
        public string CycleCount { get; set; }
        public DateTime Date { get; set; }
        public string Time { get; set; }
        public string SerialNumber { get; set; }
        public string Engineer { get; set; }
        public string EngineersReport { get; set; }
        public IList<Part> Parts { get; set; }
        /// <summary>
        /// The totals are nullable decimals, so an unset total stays null rather than zero.
        /// </summary>
        public decimal? TotalPartsLabour { get; set; }
        public decimal? Vat { get; set; }
        public decimal? InvoiceTotal { get; set; }
        public string CustomerName { get; set; }
        public string CustomerPosition { get; set; }
        public byte[] CustomerSignature { get; set; }
        public string EngineerName { get; set; }
        public string OrderNumber2 { get; set; }
        public byte[] EngineerSignature { get; set; }
        public IList<IFileContent> Attachments { get; set; }
    }
}
