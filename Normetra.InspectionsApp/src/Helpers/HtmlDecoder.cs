/*
 * Turns HTML entities in an inspection's customer and address text back into plain characters,
 * changing the passed object in place.
 */
namespace Normetra.InspectionsApp.Helpers
{
    using Data;
    using System.Net;

    public class HtmlDecoder
    {
        public static void HtmlDecodeInspection(Inspection inspection)
        {
            inspection.Customer = WebUtility.HtmlDecode(inspection.Customer);
	        inspection.Address  = WebUtility.HtmlDecode(inspection.Address);
        }
    }
}
